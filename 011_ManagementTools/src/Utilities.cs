/*
 * Shared helpers for the management tools: paths under the product data folder, a text exception
 * log, a small file of id-keyed setting records, a request to a running host application to reopen
 * its database, a tolerant double conversion, and wrappers around the product settings handler.
 * Many of these methods catch exceptions, pass them to LogException and return a fallback (an
 * empty string, 0.0 or null) instead of throwing. Callers therefore see a failure only through
 * that value. InitializeFiler must run before ClearSettings, SaveSettings or ReadSettings, because
 * all three use the path it chooses.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AdvanceSteel.ASSettings;
using Autodesk.AdvanceSteel.DotNetRoots;
using Microsoft.Win32;

namespace ManagementTools
{
    public class Utilities
    {
        /// <summary>
        /// Fixed key names grouped by quantity; every group has a basis unit and a factor entry,
        /// plus some of unit, format, precision and type.
        /// </summary>
        public static readonly string LengthUnit = "Length unit";
        public static readonly string LengthFormat = "Length format";
        public static readonly string LengthPrec = "Length precision";
        public static readonly string LengthBU = "Length basis unit";
        public static readonly string LengthFactor = "Length factor";

        public static readonly string AngleFormat = "Angle format";
        public static readonly string AnglePrec = "Angle precision";
        public static readonly string AngleType = "Angle type";
        public static readonly string AngleBU = "Angle basis unit";
        public static readonly string AngleFactor = "Angle factor";

        public static readonly string AreaUnit = "Area unit";
        public static readonly string AreaFormat = "Area format";
        public static readonly string AreaPrec = "Area precision";
        public static readonly string AreaBU = "Area basis unit";
        public static readonly string AreaFactor = "Area factor";

        public static readonly string AreaLengthUnit = "Area length unit";
        public static readonly string AreaLengthPrec = "Area length precision";
        public static readonly string AreaLengthType = "Area length type";
        public static readonly string AreaLengthBU = "Area length basis unit";
        public static readonly string AreaLengthFactor = "Area length factor";

        public static readonly string WeightFormat = "Weight format";
        public static readonly string WeightUnit = "Weight unit";
        public static readonly string WeightPrec = "Weight precision";
        public static readonly string WeightBU = "Weight basis unit";
        public static readonly string WeightFactor = "Weight factor";

        public static readonly string WeightLengthUnit = "Weight length unit";
        public static readonly string WeightLengthPrec = "Weight length precision";
        public static readonly string WeightLengthType = "Weight length type";
        public static readonly string WeightLengthBU = "Weight length basis unit";
        public static readonly string WeightLengthFactor = "Weight length factor";

        public static readonly string StressFormat = "Stress format";
        public static readonly string StressPrec = "Stress precision";
        public static readonly string StressType = "Stress type";
        public static readonly string StressBU = "Stress basis unit";
        public static readonly string StressFactor = "Stress factor";

        public static readonly string DensityFormat = "Density format";
        public static readonly string DensityPrec = "Density precision";
        public static readonly string DensityType = "Density type";
        public static readonly string DensityBU = "Density basis unit";
        public static readonly string DensityFactor = "Density factor";

        public static readonly string VolumeFormat = "Volume format";
        public static readonly string VolumePrec = "Volume precision";
        public static readonly string VolumeUnit = "Volume unit";
        public static readonly string VolumeBU = "Volume basis unit";
        public static readonly string VolumeFactor = "Volume factor";

        private enum RegistryTarget
        {
            kMachine = 0,
            kUser = 1,
        }

        public static string GetMTDataPath()
        {
            // The result ends with a backslash, so callers append bare file names such as
            // MTLog.bin or MTConfig.ini.
            return ASSettingsUtils.AdvanceSteelDataPath + "\\Management Tools\\";
        }

        public static string GetProductLanguageFolder()
        {
            // Converts the native string pointer returned by the host into a managed string; a
            // null pointer yields null.
            return Marshal.PtrToStringAuto(NativeMethods.acudGetProductUILanguage());
        }

        private static string GetLogFileLocation()
        {
            // The path is built on first use and cached in _LogFileLocation for later calls.
            if (string.IsNullOrWhiteSpace(_LogFileLocation))
            {
                _LogFileLocation = GetMTDataPath() + "MTLog.bin";
            }

            return _LogFileLocation;
        }

        public static void LogClear()
        {
            // Opening without append truncates the log to zero length; the writer is closed at
            // once.
            var file = new StreamWriter(GetLogFileLocation(), false);
            file.Close();
        }

        public static void LogException(Exception ex)
        {
            var file = new StreamWriter(GetLogFileLocation(), true);
            // Each entry is one text line holding the local time, a colon and the exception
            // message; the stack trace is not recorded.
            file.WriteLine(System.DateTime.Now.ToString() + ": " + ex.Message);
            file.Close();
        }

        private static string _LogFileLocation = "";

        #region filer methods

        public static string IdentityFileName = "identity.ini";
        private static string _configFilePath = string.Empty;

        public static void InitializeFiler()
        {
            // Uses MTConfig.ini in the data folder if it exists; otherwise uses the bare name,
            // which file calls resolve against the current working directory. Until this runs the
            // path is empty: ClearSettings then throws, and SaveSettings and ReadSettings log the
            // error.
            var configFile = "MTConfig.ini";
            var configFilePath = Utilities.GetMTDataPath() + configFile;
            if (File.Exists(configFilePath))
            {
                _configFilePath = configFilePath;
            }
            else
            {
                _configFilePath = configFile;
            }
        }

        public static void ClearSettings()
        {
            // File.Create empties an existing file or creates a new one, which removes every
            // stored record.
            var file = File.Create(_configFilePath);
            file.Close();
        }

        /// <summary>
        /// Appends one record: the id as a 32-bit integer, then the encoded text as a
        /// length-prefixed string. Records are never replaced, so saving the same id twice without
        /// ClearSettings leaves two records, and ReadSettings returns the first.
        /// </summary>
        public static void SaveSettings(int id, string data)
        {
            try
            {
                var file = File.Open(_configFilePath, FileMode.Append);
                var binaryWriter = new BinaryWriter(file);

                string codedData = string.Empty;
                CharEnumerator cEnum = data.GetEnumerator();
                while (cEnum.MoveNext())
                {
                    // Each character code is multiplied by 77, so 'A' (65) becomes 5005. A code
                    // above 851 gives more than 65535, so Convert.ToChar throws and the exception
                    // is logged before anything is written for this id.
                    int ascii = Convert.ToInt32(cEnum.Current);
                    ascii *= 77;
                    codedData += Convert.ToChar(ascii).ToString();
                }

                binaryWriter.Write(id);
                binaryWriter.Write(codedData);

                binaryWriter.Close();
                file.Close();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Reads records from the start, skipping each string until the id matches, then decodes
        /// that string. An empty file gives an empty string. An id that is absent makes the reader
        /// run past the end; that exception is logged and the empty string is returned.
        /// </summary>
        public static string ReadSettings(int id)
        {
            FileStream file = null;
            BinaryReader binaryReader = null;
            string data = string.Empty;
            try
            {
                file = File.OpenRead(_configFilePath);
                binaryReader = new BinaryReader(file);

                if (file.Length > 0)
                {
                    while (binaryReader.ReadInt32() != id)
                    {
                        binaryReader.ReadString();
                    }

                    string codedData = binaryReader.ReadString();
                    CharEnumerator cEnum = codedData.GetEnumerator();
                    while (cEnum.MoveNext())
                    {
                        int ascii = Convert.ToInt32(cEnum.Current);
                        // Integer division reverses the encoding: 5005 / 77 gives 65, which is
                        // 'A'.
                        ascii /= 77;
                        data += Convert.ToChar(ascii).ToString();
                    }
                }

                binaryReader.Close();
                file.Close();
            }
            catch (Exception ex)
            {
                // The reader and file are closed on this path too, so a failed read does not leave
                // the file open.
                if (binaryReader != null)
                {
                    binaryReader.Close();
                }

                if (file != null)
                {
                    file.Close();
                }

                LogException(ex);
            }

            return data;
        }

        /// <summary>
        /// Asks a running host application to execute the Astm4ReopenDatabase command. Two COM
        /// ProgIDs are tried in turn, each in its own try block, so a missing or failing one does
        /// not stop the other, and both receive the command if both are running.
        /// </summary>
        public static void callReopenDatabaseCommand()
        {
            object acadObj = null;
            try
            {
                acadObj = Marshal2.GetActiveObject("Autocad.Application");
                if (acadObj != null)
                {
                    // Late binding through reflection reads the activeDocument property, then
                    // passes the command string to that document's sendcommand method.
                    object acadDocument = acadObj.GetType().InvokeMember("activeDocument", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.DeclaredOnly, null, acadObj, null);
                    if (acadDocument != null)
                    {
                        acadDocument.GetType().InvokeMember("sendcommand", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.DeclaredOnly, null, acadDocument, new object[] { "Astm4ReopenDatabase " });
                    }
                }
            }
            catch
            {
                // not a concern
            }

            try
            {
                acadObj = Marshal2.GetActiveObject("Icad.Application");
                if (acadObj != null)
                {
                    // For this application the command goes straight to the RunCommand method on
                    // the application object.
                    acadObj.GetType().InvokeMember("RunCommand", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.DeclaredOnly, null, acadObj, new object[] { "Astm4ReopenDatabase " });
                }
            }
            catch
            {
                // not a concern
            }
        }

        #endregion // filer methods

        #region math methods

        /// <summary>
        /// Returns 0.0 when conversion fails: the text abc raises a FormatException, which is
        /// logged, so a real zero and a failure look the same to the caller. A null argument
        /// converts to 0.0 without an exception.
        /// </summary>
        public static Double ConvertToDouble(Object obj)
        {
            double result = 0.0;

            try
            {
                result = Convert.ToDouble(obj);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return result;
        }

        #endregion // math methods

        #region settings management methods

        /// <summary>
        /// Reads through the product settings handler with a null default; a failure is logged and
        /// also gives null, so callers must treat null as missing.
        /// </summary>
        public static object ReadSettingsEntry(string keyName, string valueName)
        {
            try
            {
                return ASSettingsHandler.Instance.GetValue(keyName, valueName, null);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so the caller cannot tell that a write failed.
        /// </summary>
        public static void WriteSettingsEntry(string keyName, string valueName, object value)
        {
            try
            {
                ASSettingsHandler.Instance.SetValue(keyName, valueName, value);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Like the overload above, but also passes the given RegistryValueKind to the handler.
        /// </summary>
        public static void WriteSettingsEntry(string keyName, string valueName, object value, RegistryValueKind type)
        {
            try
            {
                ASSettingsHandler.Instance.SetValue(keyName, valueName, value, type);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        #endregion //  settings management methods
    }
}
