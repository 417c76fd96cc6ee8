/*
 * Holds one settings tree in memory under a root key name such as HKEY_CURRENT_USER. Full
 * registry-style paths are turned into paths relative to that root before they reach
 * ASSettingsKey. Values are stored as strings: Add converts typed values to text (bytes as
 * Base64), and Get converts them back, expanding environment variables or resolving relative paths
 * on the way out. Deleted and Modified record pending local changes as full paths. SyncMemoryWith
 * replays those changes onto a freshly read copy of the file and then adopts that copy's tree, so
 * both edits made elsewhere and local edits survive.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace Autodesk.AdvanceSteel.ASSettings
{
    public class ASSettingsData
    {
        private ASSettingsKey _Root;

        /// <summary>
        /// Full paths removed locally since the last reset. They are not serialized, so they live
        /// only in this process's memory.
        /// </summary>
        [XmlIgnore]
        public HashSet<string> Deleted { get; set; }
        /// <summary>
        /// Full key\valueName paths written locally since the last reset. SyncMemoryWith splits
        /// each one at its last backslash to recover the key and the value name.
        /// </summary>
        [XmlIgnore]
        public HashSet<string> Modified { get; set; }
        public ASSettingsKey Root
        {
            get { return _Root; }
            set
            {
                this._Root = value;
            }
        }

        #region ASSettings members
        /// <summary>
        /// Name of the root node, or empty if Root is null. Every public path must begin with it,
        /// and that many leading characters are cut off before the tree is walked.
        /// </summary>
        [XmlIgnore]
        private string RootKey
        {
            get
            {
                if (Root != null)
                    return Root.Name;
                return "";
            }
        }
        #endregion

        /// <summary>
        /// XmlSerializer uses this constructor. Deleted and Modified are left null here, and Root
        /// is filled from the XML.
        /// </summary>
        public ASSettingsData()
        {
            _Root = new ASSettingsKey("");
        }

        public ASSettingsData(string strRoot)
        {
            _Root = new ASSettingsKey(strRoot);
            Deleted = new HashSet<string>();
            Modified = new HashSet<string>();
        }

        #region ASSettings
        /// <summary>
        /// Merges this instance's pending changes into fileData and then takes over fileData's
        /// tree. Deletions are applied before modifications, so a value set again after its key was
        /// deleted is restored.
        /// </summary>
        public void SyncMemoryWith(ASSettingsData fileData, bool bResetChanges)
        {
            if (fileData is null)
                return;
            try
            {
                foreach (var deletedItem in Deleted)
                {
                    fileData.Remove(deletedItem);
                }
                foreach (var modifiedItem in Modified)
                {
                    // For HKEY_CURRENT_USER\Software\App\Color: strSubKey is
                    // HKEY_CURRENT_USER\Software\App and strValuename is Color. strKeyFromRoot
                    // drops the first segment to give Software\App, the path relative to _Root.
                    string strkey = modifiedItem.TrimStart('\\');
                    strkey = strkey.TrimEnd('\\');
                    string strSubKey = strkey.Substring(0, strkey.LastIndexOf('\\'));
                    string strValuename = strkey.Substring(strkey.LastIndexOf('\\') + 1);
                    string strKeyFromRoot = strSubKey.Substring(strkey.IndexOf('\\') + 1);
                    ASSettingsKey.ValueType vt = ASSettingsKey.ValueType.Unknown;
                    object val = _Root.Get(strKeyFromRoot, strValuename, out vt);
                    // Binary values are held as Base64 text. They are decoded here because
                    // fileData.Add expects a byte array and encodes it again.
                    if (vt == ASSettingsKey.ValueType.Binary && val != null)
                        val = Convert.FromBase64String((string)val);
                    // strSubKey still carries the root name, which fileData.Add strips itself.
                    fileData.Add(strSubKey, strValuename, vt, val);
                }
                // The writer passes true because it saves the merged tree right afterwards.
                // Readers pass false so the pending changes are still written later.
                if (bResetChanges)
                {
                    Deleted = new HashSet<string>();
                    Modified = new HashSet<string>();
                }

                // Memory now holds the file's content overlaid with local changes. An exception
                // anywhere above leaves _Root as it was.
                _Root = fileData.Root;
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Stores a value under a full path. Null values, Unknown types and paths under another
        /// root are ignored. Example: with root HKEY_CURRENT_USER, key
        /// HKEY_CURRENT_USER\Software\App and the int 5 of type DWORD32 become an entry in
        /// Software\App with the text 5.
        /// </summary>
        public void Add(string strKey, string strValueName, ASSettingsKey.ValueType vt, object value)
        {
            if (value is null)
                return;
            try
            {
                bool bAdd = true;
                string strVal = "";
                if (strKey.StartsWith(RootKey))
                {
                    switch (vt)
                    {
                        case ASSettingsKey.ValueType.DWORD32:
                            strVal = Convert.ToInt32(value).ToString();
                            break;
                        case ASSettingsKey.ValueType.DWORD64:
                            strVal = Convert.ToInt64(value).ToString();
                            break;
                        case ASSettingsKey.ValueType.String:
                            strVal = value.ToString();
                            break;
                        case ASSettingsKey.ValueType.MultiString:
                            strVal = value.ToString();
                            break;
                        case ASSettingsKey.ValueType.ExpandableString:
                            strVal = value.ToString();
                            break;
                        case ASSettingsKey.ValueType.RelativePath:
                            strVal = value.ToString();
                            break;
                        case ASSettingsKey.ValueType.Binary:
                            // The cast throws unless value is a byte array; the catch below then
                            // drops the value.
                            strVal = Convert.ToBase64String((byte[])(value));
                            break;
                        case ASSettingsKey.ValueType.Unknown:
                        default:
                            bAdd = false;
                            break;
                    }
                    if (bAdd)
                    {
                        // RootKey is removed and then any leading backslash, so the remaining path
                        // is relative to _Root.
                        var strmodifiedKey = strKey.Substring(RootKey.Length);
                        strmodifiedKey = strmodifiedKey.TrimStart('\\');
                        _Root.Add(strmodifiedKey, strValueName, vt, strVal);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the typed value, or null when the path lies outside this root, the key or value
        /// is missing, or the type is Unknown. Callers substitute their own default.
        /// </summary>
        public object Get(string strKey, string strValue, object defaultValue, out ASSettingsKey.ValueType vt)
        {
            object ret = null;
            vt = ASSettingsKey.ValueType.Unknown;
            if (strKey.StartsWith(RootKey))
            {
                string strKey1 = strKey.Substring(RootKey.Length);
                strKey1 = strKey1.TrimStart('\\');
                string val = _Root.Get(strKey1, strValue, out vt);
                switch (vt)
                {
                    case ASSettingsKey.ValueType.Unknown:
                        break;
                    case ASSettingsKey.ValueType.DWORD32:
                        // Parse throws on text that is not a number, and no catch here stops that
                        // exception.
                        ret = int.Parse(val);
                        break;
                    case ASSettingsKey.ValueType.DWORD64:
                        ret = long.Parse(val);
                        break;
                    case ASSettingsKey.ValueType.String:
                        ret = val;
                        break;
                    case ASSettingsKey.ValueType.MultiString:
                        ret = val;
                        break;
                    case ASSettingsKey.ValueType.ExpandableString:
                        // Expansion happens at read time, so the stored text keeps its %VAR% form.
                        ret = Environment.ExpandEnvironmentVariables(val);
                        break;
                    case ASSettingsKey.ValueType.RelativePath:
                        ret = GetFullPath(val);
                        break;
                    case ASSettingsKey.ValueType.Binary:
                        ret = Convert.FromBase64String(val);
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Resolves a semicolon-separated list: relative entries are joined to this assembly's
        /// directory, and rooted ones are kept as they are. Example: Data;Lib becomes
        /// AppDir\Data;AppDir\Lib. Empty input, or input made only of separators, yields AppDir
        /// alone.
        /// </summary>
        private object GetFullPath(string strRelativePath)
        {
            string AppDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(strRelativePath))
                return AppDir;
            var path = "";
            var paths = strRelativePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var item in paths)
            {
                if (!string.IsNullOrEmpty(path))
                    path += ";";
                if (!Path.IsPathRooted(item))
                {
                    path += Path.Combine(AppDir, item);
                }
                else
                {
                    path += item;
                }
            }
            if (string.IsNullOrEmpty(path))
                path = AppDir;
            return path;
        }

        /// <summary>
        /// Removes the subkey or value named by the last segment of a full path. Paths outside this
        /// root are ignored.
        /// </summary>
        public void Remove(string strKey)
        {
            if (strKey.StartsWith(RootKey))
            {
                string keyForDelete = strKey.Substring(RootKey.Length);
                keyForDelete = keyForDelete.TrimStart('\\');
                _Root.Remove(keyForDelete);
            }
        }

        /// <summary>
        /// Lists the direct subkey names of the key at a full path, or its value names when bLeafs
        /// is true. A path that is unknown or outside this root gives an empty list.
        /// </summary>
        internal List<string> GetAllChildKeyNames(string strKey, bool bLeafs)
        {
            if (strKey.StartsWith(RootKey))
            {
                string strChildKey = strKey.Substring(RootKey.Length);
                strChildKey = strChildKey.TrimStart('\\');
                return _Root.GetAllChildKeyNames(strChildKey, bLeafs);
            }
            return new List<string>();
        }

        /// <summary>
        /// Fills dict with every key at or below strKey that holds values, mapped to its value
        /// names. Example: HKEY_LOCAL_MACHINE\Environment maps to [BinPath]. The walk starts with
        /// strFullPath set to the root name, so the keys come out as full paths.
        /// </summary>
        internal void GetAllChildKeyNames(string strKey, ref Dictionary<string, List<string>> dict)
        {
            if (strKey.StartsWith(RootKey))
            {
                string strFullPath = RootKey;
                string strChildKey = strKey.Substring(RootKey.Length);
                strChildKey = strChildKey.TrimStart('\\');
                _Root.GetAllChildKeyNames(strChildKey, strFullPath, ref dict);
            }
        }
        #endregion

    }

}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
