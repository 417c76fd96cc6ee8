// Stand-in for the host's document management (Autodesk.AdvanceSteel.DocumentManagement): the current
// document, its open database (units) and its project data.
using System.Collections.Generic;
using Autodesk.AdvanceSteel.DerivedDocuments;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Modelling;
using HostStandIn;

namespace Autodesk.AdvanceSteel.DocumentManagement
{
    public static class DocumentManager
    {
        public static Document GetCurrentDocument() => ServedDocument.Current;
    }

    public class Document
    {
        internal UnitsSet Units = new UnitsSet();
        internal ProjectData ProjectData = new ProjectData();
        internal readonly List<DerivedDocument> DerivedDocuments = new List<DerivedDocument>();

        /// <summary>The document's database, opened for the caller; disposing it leaves the document open.</summary>
        public OpenDatabase CurrentDatabase => new OpenDatabase(this);
    }

    public class OpenDatabase : System.IDisposable
    {
        internal readonly Document Document;

        internal OpenDatabase(Document document) { Document = document; }

        public UnitsSet Units => Document.Units;

        public void Dispose() { }
    }

    public static class ProjectDataManager
    {
        public static ProjectData GetProjectData() => ServedDocument.Current.ProjectData;
    }
}
