/*
 * Finds which product versions are installed by checking HKLM registry keys, and turns a version
 * into folders on disk. These are its base data path, its support-file subfolders, a migration log
 * folder, and database file paths read from DatabaseConfiguration.xml. VersionManager keeps a
 * fixed list of older versions for GetAvailableVersions, while CurrentVersion builds a fresh
 * descriptor for the newest one on every read. Older versions take their base path from a registry
 * value and the current one from ASSettingsUtils; the other paths are combined onto that base. The
 * class also reads the process command line for a /as flag and a UI language.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace MigrationCore
{
    public static class Utilities
    {
        /// <summary>
        /// Returns whatever ASSettingsUtils.AddCountrySuffixToPath reports.
        /// </summary>
        public static bool SetCurrentVersionContent()
        {
            return Autodesk.AdvanceSteel.ASSettings.ASSettingsUtils.AddCountrySuffixToPath();
        }
    }

    public class VersionManager
    {
        private static readonly string acadRegPath2023 = @"Software\Autodesk\AutoCAD\R24.2\ACAD-6126";
        private static readonly string acadRegPath2024 = @"Software\Autodesk\AutoCAD\R24.3\ACAD-7126";
        private static readonly string acadRegPath2025 = @"Software\Autodesk\AutoCAD\R25.0\ACAD-8126";
        private static readonly string acadRegPath2026 = @"Software\Autodesk\AutoCAD\R25.1\ACAD-9126";


        static string[] languageArray = { "en-US", "fr-FR", "de-DE", "cs-CZ", "en-GB", "es-ES", "ru-RU", "pt-BR", "ro-RO", "pl-PL", "it-IT" };


        /// <summary>
        /// Holds the older versions only and is filled by the constructor. The current version is
        /// kept out of this list and reached through CurrentVersion.
        /// </summary>
        List<Versions> allVersion = null;
        public VersionManager()
        {
            allVersion = new List<Versions>();
            allVersion.Add(new Versions()
            {
                Name = "Advance Steel 2023",
                ValidationRegistryItem = acadRegPath2023,
                Version = VersionsEnum.AutodeskAdvanceSteel2023,
                PathsRegistryKey = "DataPath",
                PathsRegistryItem = acadRegPath2023
            });

            allVersion.Add(new Versions()
            {
                Name = "Advance Steel 2024",
                ValidationRegistryItem = acadRegPath2024,
                Version = VersionsEnum.AutodeskAdvanceSteel2024,
                PathsRegistryKey = "DataPath",
                PathsRegistryItem = acadRegPath2024
            });
           allVersion.Add(new Versions()
           {
               Name = "Advance Steel 2025",
               ValidationRegistryItem = acadRegPath2025,
               Version = VersionsEnum.AutodeskAdvanceSteel2025,
               PathsRegistryKey = "DataPath",
               PathsRegistryItem = acadRegPath2025
           });
        }

        static string UICustomizationFilePath
        {
            get { return "Steel\\Support\\Toolbars"; }
        }

        /// <summary>
        /// A new Versions object is built on each read, so callers never share or change a stored
        /// instance.
        /// </summary>
        public static Versions CurrentVersion
        {
            get {
                return new Versions()
                {
                    Name = "Advance Steel 2026",
                    ValidationRegistryItem = acadRegPath2026,
                    Version = VersionsEnum.AutodeskAdvanceSteel2026,
                    PathsRegistryKey = "DataPath",
                    PathsRegistryItem = acadRegPath2026
                };
            }
        }
               

        /// <summary>
        /// Process.GetProcessesByName matches the process name without its .exe extension.
        /// </summary>
        public static bool IsACADStarted()
        {
            Process[] pname = Process.GetProcessesByName("acad");
            return pname.Length > 0;
        }

        public static bool DetectCurrentVersionKeys()
        {
            return DoesKeyExist(CurrentVersion.ValidationRegistryItem);
        }

        /// <summary>
        /// Keeps the constructor's order and includes a version only when its
        /// ValidationRegistryItem key opens under HKLM. An empty result means none of the older
        /// versions was found.
        /// </summary>
        public List<Versions> GetAvailableVersions()
        {
            List<Versions> availableVersions = new List<Versions>();
            foreach (var version in allVersion)
            {
                if (DoesKeyExist(version.ValidationRegistryItem))
                {
                    availableVersions.Add(version);
                }
            }
            return availableVersions;

        }

        /// <summary>
        /// OpenSubKey returns null for a missing key, which is the only false case. An opened key
        /// is closed straight away, since only its existence matters.
        /// </summary>
        private static bool DoesKeyExist(string key)
        {
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            if (registryKey == null)
                return false;
            registryKey.Close();
            return true;
        }

        /// <summary>
        /// The folder sits under the current version's base path. With create false, the path is
        /// returned even when the folder does not exist.
        /// </summary>
        public static string GetMigrationLogPath(bool create = true)
        {
            string APath = GetBasePath(CurrentVersion);
            string folderName = "Migration Logs";
            string path = System.IO.Path.Combine(APath, folderName);
            if (!Directory.Exists(path) & create)
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        public static string GetFilePath(SupportFileType type)
        {
            return GetFilePath(CurrentVersion, type);
        }

        public static string GetUICustomizationPath(Versions version)
        {
            return System.IO.Path.Combine(GetBasePath(version), UICustomizationFilePath);
        }
        /// <summary>
        /// All four versions share one layout, so the type alone picks the subfolder. A type or
        /// version not listed leaves customPath empty, and Path.Combine then returns the base path
        /// itself.
        /// </summary>
        public static string GetFilePath(Versions version, SupportFileType type)
        {
            string APath = GetBasePath(version);
            string customPath = "";
            switch (version.Version)
            {
                case VersionsEnum.AutodeskAdvanceSteel2026:
                case VersionsEnum.AutodeskAdvanceSteel2025:
                case VersionsEnum.AutodeskAdvanceSteel2024:
                case VersionsEnum.AutodeskAdvanceSteel2023:
                    switch (type)
                    {
                        case SupportFileType.BoM:
                            customPath = @"Shared\Support\BOMTemplates";
                            break;
                        case SupportFileType.Prototypes:
                            customPath = @"Shared\Support\Prototypes";
                            break;
                        case SupportFileType.Symbols:
                            customPath = @"Shared\Support\Symbols";
                            break;
                        case SupportFileType.Template:
                            customPath = @"Shared\Support\Templates";
                            break;
                        case SupportFileType.TransformationFiles:
                            customPath = @"Shared\Support\Transformations";
                            break;
                        case SupportFileType.ConnectionTemplate:
                            customPath = @"Shared\ConnectionTemplates";
                            break;
                        case SupportFileType.StandardPart:
                            customPath = @"Shared\StandardPartTemplate";
                            break;
                    }
                    break;
            }

            return System.IO.Path.Combine(APath, customPath);
        }
        /// <summary>
        /// For the three older versions, the code reads the registry value named by
        /// PathsRegistryKey under PathsRegistryItem. It then appends the last folder name of the
        /// current data path directly, with no separator added. For example, a registry value
        /// "D:\Data\" and a current data path ending in "\Content_x" give "D:\Data\Content_x". Any
        /// other version, including the current one, uses the current data path as is.
        /// </summary>
        public static string GetBasePath(Versions version)
        {
            if (VersionsEnum.AutodeskAdvanceSteel2023 == version.Version ||
                VersionsEnum.AutodeskAdvanceSteel2024 == version.Version ||
                VersionsEnum.AutodeskAdvanceSteel2025 == version.Version)
            {
                return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(version.PathsRegistryItem)
                    .GetValue(version.PathsRegistryKey).ToString() + GetContentFolder();
            }
            return Autodesk.AdvanceSteel.ASSettings.ASSettingsUtils.AdvanceSteelDataPath;
        }

        /// <summary>
        /// Takes the text after the last backslash. With no backslash, LastIndexOf gives -1 and the
        /// whole string is returned.
        /// </summary>
        static private string GetContentFolder()
        {
            string content = Autodesk.AdvanceSteel.ASSettings.ASSettingsUtils.AdvanceSteelDataPath;
            return content.Substring(content.LastIndexOf(@"\") + 1);
        }

        public static bool IsStartedFromAS()
        {
            bool IsStartedFromAS = false;
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                // The match ignores case, so /AS and /as both count, and the first match ends the
                // loop.
                if (!String.Equals(arg, "/as", StringComparison.CurrentCultureIgnoreCase))
                    continue;

                IsStartedFromAS = true;
                break;
            }

            return IsStartedFromAS;
        }

        /// <summary>
        /// Each argument has its leading slashes removed and must then equal a languageArray entry
        /// exactly, including case. So /fr-FR yields fr-FR, but /FR-fr is ignored. The first
        /// matching argument wins, and en-US is returned when none matches.
        /// </summary>
        public static string GetCurrentUILanguage()
        {
            string language = "en-US";
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                int languageIndex = Array.IndexOf(languageArray, arg.TrimStart('/'));
                if (languageIndex >= 0)
                {
                    language = languageArray[languageIndex];
                    break;
                }

            }
            return language;
        }

        /// <summary>
        /// This overload never copies the database file: it passes false where the other overload
        /// defaults to true.
        /// </summary>
        public static string GetDBPath(DBEnum dbtype)
        {
            return GetDBPath(dbtype, CurrentVersion, false);
        }


        /// <summary>
        /// Any failure while loading the XML, reading attributes or copying the file is caught and
        /// turns into a null result, so callers must check for null.
        /// </summary>
        public static string GetDBPath(DBEnum dbtype, Versions version, bool bCreateDbCopy = true)
        {
            string basePath = GetBasePath(version);

            try
            {
                string p1 = System.IO.Path.Combine(basePath, @"Configuration\DatabaseConfiguration.xml");
                string rawData = "";

                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(p1);

                // Only the first DataSource element whose Name attribute equals the enum name is
                // used, and its Value attribute becomes rawData. If none matches, rawData stays
                // empty and the result falls back to basePath through ExtractPath.
                foreach (System.Xml.XmlNode xnod in xmlDoc.GetElementsByTagName("DataSource"))
                {
                    bool bDMD = false;
                    foreach (System.Xml.XmlAttribute xatr in xnod.Attributes)
                    {
                        if (xatr.Name == "Name" && xatr.Value == dbtype.ToString())
                        {
                            bDMD = true;
                            break;
                        }
                    }
                    if (bDMD)
                    {
                        foreach (System.Xml.XmlAttribute xatr in xnod.Attributes)
                        {
                            if (xatr.Name == "Value")
                            {
                                rawData = xatr.Value;
                                break;
                            }
                        }

                        break;
                    }
                }

                string sPath = ExtractPath(basePath, rawData, version.Version);
                // When a copy is requested, the returned path is whatever CreateFileCopy gives
                // back, not the original file.
                if (bCreateDbCopy)
                {
                    sPath = ASRepository.Migration.DatabaseMigration.CreateFileCopy(sPath);
                }


                return sPath;


            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Picks the first semicolon-separated field that ends with the database extension and
        /// keeps the text after its last equals sign. For example, with an extension of .sldb,
        /// "AutoDetectProvider=True;DataSource=Database\DataMate.sldb" yields
        /// "Database\DataMate.sldb". That value is not rooted, so it is combined onto basePath; a
        /// rooted value is returned unchanged.
        /// </summary>
        private static string ExtractPath(string basePath, string rawData, VersionsEnum version)
        {
            string extension = "";
            string extractedPath = "";
            // For any version outside these four the extension stays empty. Every string ends with
            // an empty string, so the first field is then taken.
            switch (version)
            {
                case VersionsEnum.AutodeskAdvanceSteel2026:
                case VersionsEnum.AutodeskAdvanceSteel2025:
                case VersionsEnum.AutodeskAdvanceSteel2024:
                case VersionsEnum.AutodeskAdvanceSteel2023:
                    extension = DatabaseHandler.GetDBExtension();
                    break;
            }

            // examaple of 2023 raw data: AutoDetectProvider=True;DataSource=C:\Users\<user>\AppData\Roaming\Autodesk\ApplicationPlugins\AdvanceSteelContent_enu\Database\DataMate_enu.sldb
            string[] rawDataFiels = rawData.Split(';'); // AutoDetectProvider=True // DataSource=C:\Users\<user>\AppData\Roaming\Autodesk\ApplicationPlugins\AdvanceSteelContent_enu\Database\DataMate_enu.sldb
            string DataSourceValue = "";

            foreach (string dataField in rawDataFiels)
            {
                if (!dataField.EndsWith(extension))
                    continue;
                DataSourceValue = dataField.Split('=').Last(); // C:\Users\<user>\AppData\Roaming\Autodesk\ApplicationPlugins\AdvanceSteelContent_enu\Database\DataMate_enu.sldb
                break;
            }

            if (Path.IsPathRooted(DataSourceValue))
            {
                extractedPath = DataSourceValue;
            }
            else
            {
                extractedPath = System.IO.Path.Combine(basePath, DataSourceValue);
            }
            return extractedPath;
        }

        /// <summary>
        /// Any exception from the language lookup or registry read counts as a different language.
        /// </summary>
        public static bool IsSameLanguage(Versions version)
        {

            try
            {
                return GetVersionLanguage(version);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Checks whether an HKLM subkey exists whose name is ValidationRegistryItem, a colon and
        /// the current product language id. For a language id L, the key is "&lt;item&gt;:L".
        /// </summary>
        public static bool GetVersionLanguage(Versions version)
        {
            // read current language
            string currLang = Autodesk.AdvanceSteel.ASSettings.ASSettingsUtils.GetLastProductLanguageId();

            string validationPath = version.ValidationRegistryItem + ":" + currLang;
            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(validationPath) == null)
            {
                return false;
            }

            return true;
        }

    }

    /// <summary>
    /// Describes one version. ValidationRegistryItem is the key whose presence marks it installed,
    /// and the language check extends it. PathsRegistryItem and PathsRegistryKey locate the
    /// registry value that holds the data path of an older version.
    /// </summary>
    public class Versions
    {
        public string Name { get; set; }
        public string ValidationRegistryItem { get; set; }
        public string PathsRegistryItem { get; set; }
        public string PathsRegistryKey { get; set; }

        public VersionsEnum Version { get; set; }
    }
}
