// Stand-in for ole32's running object table (ROT), which the BOM program searches for the host
// application by display name ("**AdvanceSteel_IPC**<host pid>"), and for the host application object
// registered there (AstSTEELAUTOMATIONLib.IAdvanceSteelApplication). The table is kept in files, so that
// it is shared between processes: each registration is a file "<cookie>.rot" in %TEMP%\AdvanceSteelROT
// holding two lines, the display name and the host's record file. The host application object found
// there appends every derived object it is given to that record file (XML, root <Updates>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Xml;
using AstSTEELAUTOMATIONLib;

namespace Autodesk.AdvanceSteel.DotNetRoots
{
    /// <summary>The file-backed table: Register writes an entry, Revoke deletes it.</summary>
    public class RunningObjectTable : IRunningObjectTable
    {
        public static string Folder => Path.Combine(Path.GetTempPath(), "AdvanceSteelROT");

        static string EntryFile(int cookie) => Path.Combine(Folder, cookie + ".rot");

        /// <summary>Only a host application object (with its record file) can be registered.</summary>
        public int Register(int grfFlags, object punkObject, IMoniker pmkObjectName)
        {
            // Unlike the system table, which holds any object in memory and hands out its own
            // cookie, this stub writes the display name and record file to the first free numbered
            // file, so the cookie is that number, and any other object type throws
            // InvalidCastException.
            pmkObjectName.GetDisplayName(null, null, out string name);
            Directory.CreateDirectory(Folder);
            int cookie = 1;
            while (File.Exists(EntryFile(cookie))) cookie++;
            File.WriteAllLines(EntryFile(cookie), new[] { name, ((AdvanceSteelApplication)punkObject).RecordFile });
            return cookie;
        }

        /// <summary>
        /// Revoking a cookie with no entry file raises no error here while the folder exists,
        /// whereas the system table rejects an unregistered cookie.
        /// </summary>
        public void Revoke(int dwRegister) => File.Delete(EntryFile(dwRegister));

        static string[] Find(IMoniker moniker)
        {
            moniker.GetDisplayName(null, null, out string name);
            if (Directory.Exists(Folder))
                foreach (string file in Directory.GetFiles(Folder, "*.rot"))
                {
                    string[] lines = File.ReadAllLines(file);
                    if (lines.Length > 1 && lines[0] == name) return lines;
                }
            return null;
        }

        public int IsRunning(IMoniker pmkObjectName) => Find(pmkObjectName) != null ? 0 : 1;

        /// <summary>0 (S_OK) with the host application, or MK_E_UNAVAILABLE.</summary>
        public int GetObject(IMoniker pmkObjectName, out object ppunkObject)
        {
            string[] entry = Find(pmkObjectName);
            // The system table returns the registered object itself; this stub builds a new
            // AdvanceSteelApplication over the recorded file on each call.
            ppunkObject = entry == null ? null : new AdvanceSteelApplication(entry[1]);
            return entry == null ? unchecked((int)0x800401E3) : 0;
        }

        /// <summary>
        /// Change times are not kept: NoteChangeTime does nothing, and GetTimeOfLastChange gives a
        /// zero time with 1 (S_FALSE).
        /// </summary>
        public void NoteChangeTime(int dwRegister, ref FILETIME pfiletime) { }

        public int GetTimeOfLastChange(IMoniker pmkObjectName, out FILETIME pfiletime)
        {
            pfiletime = new FILETIME();
            return 1;
        }

        public void EnumRunning(out IEnumMoniker ppenumMoniker)
        {
            var monikers = new List<IMoniker>();
            if (Directory.Exists(Folder))
                foreach (string file in Directory.GetFiles(Folder, "*.rot"))
                    monikers.Add(new ItemMoniker(File.ReadAllLines(file)[0]));
            ppenumMoniker = new MonikerEnumerator(monikers);
        }
    }

    class MonikerEnumerator : IEnumMoniker
    {
        readonly List<IMoniker> m_monikers;
        int m_next;
        public MonikerEnumerator(List<IMoniker> monikers) { m_monikers = monikers; }

        /// <summary>0 (S_OK) when celt monikers were fetched, 1 (S_FALSE) when fewer.</summary>
        public int Next(int celt, IMoniker[] rgelt, IntPtr pceltFetched)
        {
            int n = 0;
            while (n < celt && m_next < m_monikers.Count) rgelt[n++] = m_monikers[m_next++];
            if (pceltFetched != IntPtr.Zero) System.Runtime.InteropServices.Marshal.WriteInt32(pceltFetched, n);
            return n == celt ? 0 : 1;
        }
        public int Skip(int celt) { m_next += celt; return m_next <= m_monikers.Count ? 0 : 1; }
        public void Reset() => m_next = 0;
        public void Clone(out IEnumMoniker ppenum) => ppenum = new MonikerEnumerator(m_monikers) { m_next = m_next };
    }

    /// <summary>A moniker that is just its display name.</summary>
    public class ItemMoniker : IMoniker
    {
        readonly string m_name;
        public ItemMoniker(string name) { m_name = name; }

        public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) => ppszDisplayName = m_name;
        public int IsEqual(IMoniker pmkOtherMoniker)
        {
            string other = null;
            pmkOtherMoniker?.GetDisplayName(null, null, out other);
            return other == m_name ? 0 : 1;
        }
        public void Hash(out int pdwHash) => pdwHash = m_name.GetHashCode();
        public void GetClassID(out Guid pClassID) => pClassID = Guid.Empty;
        public int IsDirty() => 1;
        /// <summary>
        /// Persisting, binding, composing and parsing throw NotSupportedException here, where the
        /// system item moniker performs them.
        /// </summary>
        public void Load(IStream pStm) => throw new NotSupportedException();
        public void Save(IStream pStm, bool fClearDirty) => throw new NotSupportedException();
        public void GetSizeMax(out long pcbSize) => pcbSize = 0;
        public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult) => throw new NotSupportedException();
        public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) => throw new NotSupportedException();
        public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) => ppmkReduced = this;
        public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) => throw new NotSupportedException();
        public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) => ppenumMoniker = null;
        public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) => new RunningObjectTable().IsRunning(this);
        public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out FILETIME pFileTime) => pFileTime = new FILETIME();
        public void Inverse(out IMoniker ppmk) => throw new NotSupportedException();
        public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) => throw new NotSupportedException();
        public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) => throw new NotSupportedException();
        public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) => throw new NotSupportedException();
        public int IsSystemMoniker(out int pdwMksys) { pdwMksys = 0; return 1; }
    }

    /// <summary>A bind context carries nothing the table needs.</summary>
    public class BindCtx : IBindCtx
    {
        readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
        public void RegisterObjectBound(object punk) { }
        public void RevokeObjectBound(object punk) { }
        public void ReleaseBoundObjects() { }
        /// <summary>
        /// Bind options are ignored: setting does nothing and getting leaves the caller's structure
        /// unchanged.
        /// </summary>
        public void SetBindOptions(ref BIND_OPTS pbindopts) { }
        public void GetBindOptions(ref BIND_OPTS pbindopts) { }
        public void GetRunningObjectTable(out IRunningObjectTable pprot) => pprot = new RunningObjectTable();
        public void RegisterObjectParam(string pszKey, object punk) => m_params[pszKey] = punk;
        public void GetObjectParam(string pszKey, out object ppunk) => m_params.TryGetValue(pszKey, out ppunk);
        public void EnumObjectParam(out IEnumString ppenum) => throw new NotSupportedException();
        public int RevokeObjectParam(string pszKey) => m_params.Remove(pszKey) ? 0 : 1;
    }

    /// <summary>The host application as the BOM program reaches it: it records each derived object.</summary>
    public class AdvanceSteelApplication : IAdvanceSteelApplication
    {
        public AdvanceSteelApplication(string recordFile) { RecordFile = recordFile; }
        public string RecordFile { get; }

        /// <summary>
        /// Appends &lt;Update FullModelName RelativeDocName RunName TemplateKey TemplateLocation&gt; with an
        /// &lt;Object Id&gt; (its &lt;Token&gt;s) per used object and a &lt;Selection Id&gt; per selected object.
        /// </summary>
        public void CreateUpdForExternalBom(string fullModelName, string relativeDocName, string runName, int templateKey, int templateLocation, IUpdReqDerivedObject derivedObject)
        {
            var doc = new XmlDocument();
            if (File.Exists(RecordFile)) doc.Load(RecordFile);
            else doc.AppendChild(doc.CreateElement("Updates"));
            XmlElement update = doc.CreateElement("Update");
            update.SetAttribute("FullModelName", fullModelName);
            update.SetAttribute("RelativeDocName", relativeDocName);
            update.SetAttribute("RunName", runName);
            update.SetAttribute("TemplateKey", templateKey.ToString());
            update.SetAttribute("TemplateLocation", templateLocation.ToString());
            for (int i = 0; i < derivedObject.UsedObjLength; i++)
            {
                XmlElement obj = doc.CreateElement("Object");
                obj.SetAttribute("Id", derivedObject.get_UsedObjId(i));
                for (int t = 0; t < derivedObject.get_UsedObjTokensLength(i); t++)
                    obj.AppendChild(doc.CreateElement("Token")).InnerText = derivedObject.get_UsedObjToken(i, t);
                update.AppendChild(obj);
            }
            for (int i = 0; i < derivedObject.SelectionLength; i++)
                ((XmlElement)update.AppendChild(doc.CreateElement("Selection"))).SetAttribute("Id", derivedObject.get_SelectionObj(i));
            doc.DocumentElement.AppendChild(update);
            doc.Save(RecordFile);
        }
    }
}
