/*
 * One node of a case-insensitive tree of named keys, each holding subkeys and typed string values,
 * shaped like registry keys in XML. Add, Get, Remove and both GetAllChildKeyNames take a
 * backslash-separated path relative to the node. Each peels off the first segment with GetNextKey
 * and recurses into the matching subkey until no segment is left. Add also creates any subkey that
 * is missing. The Subkeys2 and Values2 array properties let XmlSerializer read and write the
 * dictionaries as repeated Key and Value elements.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace Autodesk.AdvanceSteel.ASSettings
{
    public class ASSettingsKey
    {
        /// <summary>
        /// Serialized by name in the Type attribute. Unknown marks absent or unconvertible values;
        /// RelativePath and ExpandableString are plain text that is resolved when read.
        /// </summary>
        public enum ValueType
        {
            Unknown = 0,
            String = 1,
            Binary = 2,
            DWORD32 = 3,
            DWORD64 = 4,
            MultiString = 5,
            ExpandableString = 6,
            RelativePath = 7,
        }

        /// <summary>
        /// Value holds the text form produced by ASSettingsData.Add, such as 42 for DWORD32 or
        /// Base64 for Binary.
        /// </summary>
        public struct Entry
        {
            [XmlAttribute]
            public string Name;
            [XmlAttribute]
            public ASSettingsKey.ValueType Type;
            [XmlText]
            public string Value;
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. Both constructors create
        /// case-insensitive dictionaries, so Software and SOFTWARE name the same key.
        /// </summary>
        public ASSettingsKey()
        {
            Name = "";
            Subkeys = new Dictionary<string, ASSettingsKey>(StringComparer.OrdinalIgnoreCase);
            Values = new Dictionary<string, ASSettingsKey.Entry>(StringComparer.OrdinalIgnoreCase);
        }

        public ASSettingsKey(string strName)
        {
            Name = strName;
            Subkeys = new Dictionary<string, ASSettingsKey>(StringComparer.OrdinalIgnoreCase);
            Values = new Dictionary<string, ASSettingsKey.Entry>(StringComparer.OrdinalIgnoreCase);
        }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// On deserialization the setter rebuilds the dictionary. Two elements whose names differ
        /// only by case make Dictionary.Add throw, and the whole read fails.
        /// </summary>
        [XmlElement("Key")]
        public ASSettingsKey[] Subkeys2
        {
            get { return Subkeys.Values.ToArray(); }
            set
            {
                Subkeys = new Dictionary<string, ASSettingsKey>(StringComparer.OrdinalIgnoreCase);
                if (value is not null)
                {
                    foreach (var val in value)
                        Subkeys.Add(val.Name, val);
                }
            }
        }

        [XmlElement("Value")]
        public ASSettingsKey.Entry[] Values2
        {
            get { return Values.Values.ToArray(); }
            set
            {
                Values = new Dictionary<string, ASSettingsKey.Entry>(StringComparer.OrdinalIgnoreCase);
                if (value is not null)
                {
                    foreach (var val in value)
                        Values.Add(val.Name, val);
                }
            }
        }
        [XmlIgnore]
        public Dictionary<string, ASSettingsKey.Entry> Values { get; set; }
        [XmlIgnore]
        public Dictionary<string, ASSettingsKey> Subkeys { get; set; }


        /// <summary>
        /// Creates missing keys along the path, then stores or overwrites the entry in the last
        /// key. Example: path Software\App with value Color creates Software, then App below it,
        /// and sets App's Color entry.
        /// </summary>
        internal void Add(string strKey, string strValue, ValueType type, string val)
        {
            List<string> words = strKey.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0)
            {
                // Backslashes are removed from the value name, so A\B is stored as AB. Get applies
                // the same rule, so lookups match.
                strValue = strValue.Replace(@"\", "");
                ASSettingsKey.Entry ent = new ASSettingsKey.Entry() { Name = strValue, Type = type, Value = val };
                Values[strValue] = ent;
                return;
            }
            else
            {

                if (Subkeys.ContainsKey(words[0]))
                {
                    ASSettingsKey ks = Subkeys[words[0]];
                    string strNextKey = GetNextKey(strKey, words[0]);
                    ks.Add(strNextKey, strValue, type, val);
                }
                else//create the key
                {
                    ASSettingsKey k = new ASSettingsKey(words[0]);
                    Subkeys.Add(words[0], k);

                    string strNextKey = GetNextKey(strKey, words[0]);
                    k.Add(strNextKey, strValue, type, val);
                }
            }
        }


        /// <summary>
        /// Returns the rest of the path after its first segment: for \Software\App and Software it
        /// gives App. Only backslashes can come before the first segment, so the first match of its
        /// name is that segment.
        /// </summary>
        private static string GetNextKey(string strFullKey, string strFirstKeyName)
        {
            int ind = strFullKey.IndexOf(strFirstKeyName);
            string strNewKey = strFullKey.Substring(ind + strFirstKeyName.Length);
            return strNewKey.TrimStart('\\');
        }

        /// <summary>
        /// Returns the stored text and its type, or null with vt Unknown when any key on the path
        /// or the value is missing.
        /// </summary>
        internal string Get(string strKey, string strValue, out ValueType vt)
        {
            vt = ValueType.Unknown;
            List<string> words = strKey.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0)
            {
                strValue = strValue.Replace(@"\", "");
                if (Values.ContainsKey(strValue))
                {
                    var ent = Values[strValue];
                    vt = ent.Type;
                    return ent.Value;
                }
                else
                    return null;
            }
            else//Go Deeper
            {
                if (Subkeys.ContainsKey(words[0]))
                {
                    ASSettingsKey ks = Subkeys[words[0]]; string strNextKey = GetNextKey(strKey, words[0]);
                    return ks.Get(strNextKey, strValue, out vt);
                }
                else//Not found
                    return null;
            }
        }

        /// <summary>
        /// The last segment is removed both as a subkey and as a value of that name, so one path
        /// can delete either. The path needs at least one segment; an empty one reaches words[0]
        /// and throws ArgumentOutOfRangeException. A missing intermediate key ends the call without
        /// a change.
        /// </summary>
        internal void Remove(string strKey)
        {
            List<string> words = strKey.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 1) // found it
            {
                if (Subkeys.ContainsKey(words[0]))
                    Subkeys.Remove(words[0]);
                if (Values.ContainsKey(words[0]))
                    Values.Remove(words[0]);
            }
            else//go deeper
            {

                if (Subkeys.ContainsKey(words[0]))
                {
                    ASSettingsKey ks = Subkeys[words[0]];
                    string strNextKey = GetNextKey(strKey, words[0]);
                    ks.Remove(strNextKey);
                }
            }
        }

        /// <summary>
        /// At the end of the path, returns value names when bLeafs is true and subkey names
        /// otherwise. An unknown segment gives an empty list.
        /// </summary>
        internal List<string> GetAllChildKeyNames(string strKey, bool bLeafs)
        {
            List<string> words = strKey.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0)
            {
                if (bLeafs)
                    return Values.Keys.ToList();
                else
                    return Subkeys.Keys.ToList();
            }
            //We are not at the target keys yet
            else if (Subkeys.ContainsKey(words[0]))
            {
                ASSettingsKey ks = Subkeys[words[0]];
                string strNextKey = GetNextKey(strKey, words[0]);
                return ks.GetAllChildKeyNames(strNextKey, bLeafs);
            }
            else
                return new List<string>();
        }

        /// <summary>
        /// Walks depth first from the target key, adding an entry for each key that has values,
        /// mapped from its full path to its value names. Children are added before their parent,
        /// and keys without values are walked but not listed. strFullPath grows by one segment per
        /// level.
        /// </summary>
        internal void GetAllChildKeyNames(string strKey, string strFullPath, ref Dictionary<string, List<string>> dict)
        {
            List<string> words = strKey.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0)
            {
                foreach (var kk in Subkeys.Keys)
                {
                    var ks = Subkeys[kk];
                    string strNextKey = "";
                    string newFullStrPath = strFullPath + @"\" + kk;
                    ks.GetAllChildKeyNames(strNextKey, newFullStrPath, ref dict);
                }
                if (Values.Keys.Count > 0)
                {
                    dict.Add(strFullPath, Values.Keys.ToList());
                }
            }
            else//We are not at the target keys yet
            if (Subkeys.ContainsKey(words[0]))
            {
                ASSettingsKey ks = Subkeys[words[0]];
                string strNextKey = GetNextKey(strKey, words[0]);
                string newFullStrPath = strFullPath + @"\" + words[0];
                ks.GetAllChildKeyNames(strNextKey, newFullStrPath, ref dict);
            }
        }
    }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
