/*
 * Process-wide entry point that reads and writes registry-style settings kept in XML files. Paths
 * beginning with HKEY_LOCAL_MACHINE go to a synchronizer for ASSettings_Advance.xml next to this
 * assembly; it is created at startup and extended with any third-party XML files. Paths beginning
 * with HKEY_CURRENT_USER go to ASSettings_User.xml in the folder named by the DataPath setting;
 * that synchronizer is created on first use, together with a background writer thread. Reads first
 * refresh memory from the file if it has changed. Writes update memory under the synchronizer's
 * EvData lock, record the change, and signal EvWrite so the writer thread saves it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace Autodesk.AdvanceSteel.ASSettings
{
    public class ASSettingsHandler : IDisposable
    {
        private const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER";
        private const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// Built on first access of the type, which runs the constructor and loads the Advance file
        /// and third-party settings.
        /// </summary>
        private static readonly ASSettingsHandler _instance = new ASSettingsHandler();
        private const string _strThirdPartyAdvanceSettingsFolder = "ThirdPartySettings";
        private const string _HKLM_AS_ENVIRONMENT = @"HKEY_LOCAL_MACHINE\Environment";
        /// <summary>
        /// Started by loadUserSettings. The user synchronizer is the only one given a writer
        /// thread, so UninitializeComponents joins just this one.
        /// </summary>
        private Thread _thUserFileWriter;
        private ASSettingsSynchronizer _AdvanceSync;
        private ASSettingsSynchronizer _UserSync;

        /// <summary>
        /// Exceptions during loading are caught, so Instance is still available if files or folders
        /// are missing. If the synchronizer constructor throws, _AdvanceSync stays null and
        /// HKEY_LOCAL_MACHINE reads return their defaults.
        /// </summary>
        private ASSettingsHandler()
        {
            try
            {
                string strAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (!strAssemblyPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
                    strAssemblyPath += Path.DirectorySeparatorChar;
                strAssemblyPath += "ASSettings_Advance.xml";
                _AdvanceSync = new ASSettingsSynchronizer(strAssemblyPath, true);
                addThirdPartyAdvanceSettings();
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Dispose(false) releases nothing, so synchronizer handles are freed only by an explicit
        /// Dispose.
        /// </summary>
        ~ASSettingsHandler()
        {
            Dispose(false);
        }

        public static ASSettingsHandler Instance
        {
            get
            {
                return _instance;
            }
        }

        public object GetValue(string keyName, string valueName, object defaultValue)
        {
            bool bDummy = false;
            ASSettingsKey.ValueType dummvt = ASSettingsKey.ValueType.Unknown;
            return GetValue(keyName, valueName, defaultValue, ref bDummy, out dummvt);
        }
        public object GetValue(string keyName, string valueName, object defaultValue, ref bool bFoundIt)
        {
            ASSettingsKey.ValueType dummvt = ASSettingsKey.ValueType.Unknown;
            return GetValue(keyName, valueName, defaultValue, ref bFoundIt, out dummvt);
        }

        /// <summary>
        /// Returns defaultValue in several cases: the root is not served, the full path is pending
        /// deletion, or the value is missing or of Unknown type. bFoundIt reports whether a stored
        /// value was found, and vt gives its type.
        /// </summary>
        public object GetValue(string keyName, string valueName, object defaultValue, ref bool bFoundIt, out ASSettingsKey.ValueType vt)
        {
            vt = ASSettingsKey.ValueType.Unknown;
            bFoundIt = false;
            var synch = GetSynchronizer(keyName);
            if (synch is null)
                return defaultValue;
            // Reloads from the file first if another process changed it. Pending local changes are
            // reapplied, not lost.
            synch.SynchronizeMemWithHDD();
            if (synch.Data.Deleted.Contains(keyName + '\\' + valueName))
                return defaultValue;

            object retobj = synch.Data.Get(keyName, valueName, defaultValue, out vt);
            if (retobj is not null)
                bFoundIt = true;
            return retobj ?? defaultValue;
        }

        /// <summary>
        /// Infers the stored type from the runtime type: string, int and long map to String,
        /// DWORD32 and DWORD64. Anything else, null included, stays Unknown; the path is still
        /// marked modified, but ASSettingsData.Add stores nothing.
        /// </summary>
        public void SetValue(string keyName, string valueName, object value)
        {
            ASSettingsKey.ValueType vt = ASSettingsKey.ValueType.Unknown;
            if (value is not null)
            {
                if (value is string stringVal)
                {
                    vt = ASSettingsKey.ValueType.String;
                }
                else if (value is int intVal)
                {
                    vt = ASSettingsKey.ValueType.DWORD32;
                }
                else if (value is long longVal)
                {
                    vt = ASSettingsKey.ValueType.DWORD64;
                }
            }
            SetValue(keyName, valueName, value, vt);
        }

        /// <summary>
        /// Maps registry value kinds onto stored types. Kinds without a case, such as None or
        /// Unknown, leave the type Unknown, so nothing is stored.
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        public void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            ASSettingsKey.ValueType vt = ASSettingsKey.ValueType.Unknown;
            switch (valueKind)
            {
                case RegistryValueKind.String:
                    vt = ASSettingsKey.ValueType.String;
                    break;
                case RegistryValueKind.ExpandString:
                    vt = ASSettingsKey.ValueType.ExpandableString;
                    break;
                case RegistryValueKind.Binary:
                    vt = ASSettingsKey.ValueType.Binary;
                    break;
                case RegistryValueKind.DWord:
                    vt = ASSettingsKey.ValueType.DWORD32;
                    break;
                case RegistryValueKind.MultiString:
                    vt = ASSettingsKey.ValueType.MultiString;
                    break;
                case RegistryValueKind.QWord:
                    vt = ASSettingsKey.ValueType.DWORD64;
                    break;
            }
            SetValue(keyName, valueName, value, vt);
        }

        public void SetValue(string keyName, string valueName, object value, ASSettingsKey.ValueType valueKind)
        {
            InternalSetValue(keyName, valueName, value, valueKind);
        }

        /// <summary>
        /// Removes a key or value from memory and queues the deletion for the next write. The path
        /// stays in Deleted until the writer merges it into the file. Taking EvData first stops the
        /// writer from merging while the tree and the sets are half updated.
        /// </summary>
        public void DeleteKey(string keyName)
        {
            var synch = GetSynchronizer(keyName);
            if (synch is null)
                return;
            synch.EvData.WaitOne();
            synch.Data.Remove(keyName);
            // Drops a pending set of exactly this path, so the next merge does not add it back
            // after deleting.
            synch.Data.Modified.Remove(keyName);
            synch.Data.Deleted.Add(keyName);//add for deletion
            synch.EvData.Set();
            synch.EvWrite.Set();//signal threads to write to HDD
        }

        /// <summary>
        /// Refreshes from disk, then lists the direct subkey names of keyName, or its value names
        /// when bLeafs is true.
        /// </summary>
        public List<string> GetAllChildKeyNames(string keyName, bool bLeafs)
        {
            List<string> retVal = new List<string>();
            var synch = GetSynchronizer(keyName);
            if (synch is null)
                return retVal;
            synch.SynchronizeMemWithHDD();
            return synch.Data.GetAllChildKeyNames(keyName, bLeafs);
        }

        /// <summary>
        /// Clears any pending deletion of the path and marks it modified before storing, so the
        /// next merge writes this value instead of removing it.
        /// </summary>
        private void InternalSetValue(string keyName, string valueName, object value, ASSettingsKey.ValueType valueKind)
        {
            var strFullKey = keyName + '\\' + valueName;
            var synch = GetSynchronizer(strFullKey);
            if (synch is null)
                return;
            try
            {
                // EvData is an AutoResetEvent used as a lock: WaitOne takes it, and Set gives it
                // back and lets one waiter in.
                synch.EvData.WaitOne();
                synch.Data.Deleted.Remove(strFullKey);//remove key if it's deleted already
                synch.Data.Modified.Add(strFullKey);
                synch.Data.Add(keyName, valueName, valueKind, value);
                synch.EvData.Set();
                synch.EvWrite.Set();//signal threads to write to HDD
            }
            catch (Exception ex)
            { }

        }

        /// <summary>
        /// Chooses the synchronizer by a case-insensitive prefix. The user synchronizer is created
        /// on the first HKEY_CURRENT_USER path; any other prefix gives null.
        /// </summary>
        private ASSettingsSynchronizer GetSynchronizer(string keyName)
        {
            ASSettingsSynchronizer synch = null;
            if (keyName.StartsWith(HKEY_LOCAL_MACHINE, StringComparison.OrdinalIgnoreCase))
                synch = _AdvanceSync;
            else if (keyName.StartsWith(HKEY_CURRENT_USER, StringComparison.OrdinalIgnoreCase))
            {
                if (_UserSync is null)
                    loadUserSettings();
                synch = _UserSync;
            }
            return synch;
        }
        /// <summary>
        /// Stops the writer loops. Each loop checks Run only after a 300 ms wait without a signal,
        /// so Join can take that long. Call this before Dispose, because the writer thread uses the
        /// user synchronizer's events and mutex.
        /// </summary>
        public void UninitializeComponents()
        {
            try
            {
                if (_AdvanceSync is not null)
                    _AdvanceSync.Run = false;
                if (_UserSync is not null)
                    _UserSync.Run = false;
                if (_thUserFileWriter is not null)
                {
                    _thUserFileWriter.Join();
                }
            }
            catch (Exception ex)
            { }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_AdvanceSync is not null)
                    _AdvanceSync.Dispose();
                if (_UserSync is not null)
                    _UserSync.Dispose();
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Copies every value under HKEY_LOCAL_MACHINE from each XML file below the
        /// ThirdPartySettings folder under BinPath into the Advance settings. It uses ordinary
        /// SetValue calls, so each copied value is marked modified. If BinPath is missing, the
        /// empty default makes the folder path relative to the current directory.
        /// </summary>
        private void addThirdPartyAdvanceSettings()
        {
            try
            {
                // Runs from the constructor after _AdvanceSync is set, so this read loads the
                // Advance file.
                string advanceInstallLocation = GetValue(_HKLM_AS_ENVIRONMENT, "BinPath", "").ToString();
                string fullPath = Path.Combine(advanceInstallLocation, _strThirdPartyAdvanceSettingsFolder);
                if (Directory.Exists(fullPath))
                {
                    var files = Directory.GetFiles(fullPath, "*.xml", SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        ASSettingsData data = null;
                        try
                        {
                            XmlSerializer x = new XmlSerializer(typeof(ASSettingsData));
                            using (StreamReader sr = new StreamReader(file))
                            {
                                // A file that fails to parse leaves data null and is skipped; the
                                // remaining files are still read.
                                data = x.Deserialize(sr) as ASSettingsData;
                            }
                        }
                        catch (Exception ex)
                        { }
                        if (data is not null)
                        {
                            Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
                            data.GetAllChildKeyNames(HKEY_LOCAL_MACHINE, ref dict);
                            foreach (var kv in dict)
                            {
                                foreach (var valueName in kv.Value)
                                {
                                    ASSettingsKey.ValueType vt;
                                    // Get resolves ExpandableString and RelativePath text and
                                    // decodes Binary. The copies therefore hold the resolved text
                                    // under the original type, and Add encodes the bytes again.
                                    var val = data.Get(kv.Key, valueName, null, out vt);
                                    SetValue(kv.Key, valueName, val, vt);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void loadUserSettings()
        {
            // An empty DataPath leaves just a separator before the file name.
            string strAdvanceAppDataPath = GetValue(_HKLM_AS_ENVIRONMENT, "DataPath", "").ToString();
            if (!strAdvanceAppDataPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
                strAdvanceAppDataPath += Path.DirectorySeparatorChar;
            strAdvanceAppDataPath += "ASSettings_User.xml";
            _UserSync = new ASSettingsSynchronizer(strAdvanceAppDataPath, false);
            _thUserFileWriter = new Thread(new ThreadStart(_UserSync.Write));
            // Runs as a background thread, so a running writer does not keep the process alive.
            _thUserFileWriter.IsBackground = true;
            _thUserFileWriter.Start();
        }

    }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
