// Stand-in for the host's derived documents (Autodesk.AdvanceSteel.DerivedDocuments, KernelServices in
// Autodesk.AdvanceSteel.Services): the drawings made from a model, their numbers, revisions and the
// details they show.
using System.Collections.Generic;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.DerivedDocuments
{
    public class DerivedDocument
    {
        public enum eDocType { kDocTypeLayout, kDocTypeNC }

        readonly eDocType _type;
        readonly string _fileName;
        readonly DerivedDocumentInfo _info;
        internal readonly List<DerivedObject> DerivedObjects = new List<DerivedObject>();

        internal DerivedDocument(eDocType type, string fileName, DerivedDocumentInfo info)
        {
            _type = type; _fileName = fileName; _info = info;
        }

        public new eDocType GetType() => _type;

        public string GetFullFileName() => _fileName;

        public DerivedDocumentInfo GetInfo() => _info;

        public DerivedObject[] GetDerivedObjects() => DerivedObjects.ToArray();
    }

    public class DerivedDocumentInfo
    {
        readonly string _number, _item;
        readonly string[][] _revisions;

        internal DerivedDocumentInfo(string number, string item, string[][] revisions)
        {
            _number = number; _item = item; _revisions = revisions;
        }

        /// <summary>One row a revision: mark, author, date, text, approval.</summary>
        public void GetRevisions(ref string[][] revisions) { revisions = _revisions; }

        public void GetDwgNo(ref string number, ref string item) { number = _number; item = _item; }
    }

    public class DerivedObject
    {
        readonly DerivedObjectInfo _info;

        internal DerivedObject(DerivedObjectInfo info) { _info = info; }

        public DerivedObjectInfo GetInfo() => _info;
    }

    public class DerivedObjectInfo
    {
    }

    public class DerivedObjectDetailInfo : DerivedObjectInfo
    {
        public enum DetailType { kSectionInfoType, kSinglePartInfoType, kRevisionListInfoType }

        readonly DetailType _type;
        readonly string[] _mainParts, _singleParts;

        internal DerivedObjectDetailInfo(DetailType type, string[] mainParts, string[] singleParts)
        {
            _type = type; _mainParts = mainParts; _singleParts = singleParts;
        }

        public DetailType GetDetailType() => _type;

        /// <summary>Marks of the main parts the detail shows.</summary>
        public string[] GetMainPartsDetailed() => _mainParts;

        /// <summary>Marks of the single parts the detail shows.</summary>
        public string[] GetSinglePartsDetailed() => _singleParts;
    }
}

namespace Autodesk.AdvanceSteel.Services
{
    using Autodesk.AdvanceSteel.DerivedDocuments;

    public static class KernelServices
    {
        /// <summary>The drawings made from the model of the database's document.</summary>
        public static DerivedDocument[] GetDerivedDocumentsForDwg(OpenDatabase database) => database.Document.DerivedDocuments.ToArray();
    }
}
