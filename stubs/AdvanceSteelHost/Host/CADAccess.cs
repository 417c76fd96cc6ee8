// Stand-in for the host's model database access (Autodesk.AdvanceSteel.CADAccess): model objects, the
// model of the current document, class filters, the user's selection and the current UCS.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.Geometry;
using HostStandIn;

namespace Autodesk.AdvanceSteel.CADAccess
{
    public class FilerObject
    {
        public enum eObjectType { kFilerObject, kModelObject, kInterface, kAtomicElement, kPart, kBeam, kPlate, kFeature, kJoint }

        public enum eFilletTypes { kFillet, kChamfer }

        public ObjectId Id { get; internal set; }

        /// <summary>The classes this object belongs to, the most derived last.</summary>
        internal virtual eObjectType[] Kinds => new[] { eObjectType.kFilerObject };

        internal bool IsKindOf(eObjectType type) => Kinds.Contains(type);

        /// <summary>Adds the object to the current document's model; the id is kNull when that fails.</summary>
        public ObjectId WriteToDb()
        {
            DatabaseManager.Add(this);
            HostLog.Record("written to the model: " + Id + " " + this);
            return Id;
        }
    }

    public class AtomicElement : FilerObject
    {
        internal override eObjectType[] Kinds => new[] { eObjectType.kFilerObject, eObjectType.kModelObject, eObjectType.kAtomicElement, eObjectType.kPart };

        public bool IsMainPart { get; internal set; }

        internal string Mark = "";

        /// <summary>Writes the feature to the model as a feature of this element.</summary>
        public void AddFeature(FilerObject feature)
        {
            DatabaseManager.Add(feature);
            HostLog.Record("written to the model: " + feature.Id + " " + feature + " on " + Id);
        }
    }

    public static class DatabaseManager
    {
        static readonly Dictionary<ObjectId, FilerObject> _objects = new Dictionary<ObjectId, FilerObject>();
        static long _lastHandle;

        internal static void Add(FilerObject obj)
        {
            obj.Id = new ObjectId(++_lastHandle);
            _objects.Add(obj.Id, obj);
        }

        internal static void Clear()
        {
            _objects.Clear();
            _lastHandle = 0;
        }

        public static FilerObject Open(ObjectId id)
        {
            FilerObject obj;
            return _objects.TryGetValue(id, out obj) ? obj : null;
        }

        public static void GetModelObjectIds(ref ObjectId[] ids, ClassTypeFilter filter)
        {
            ids = _objects.Values.Where(filter.Accepts).Select(o => o.Id).ToArray();
        }
    }

    public class ClassTypeFilter
    {
        readonly List<FilerObject.eObjectType> _accepted = new List<FilerObject.eObjectType>();
        readonly List<FilerObject.eObjectType> _rejected = new List<FilerObject.eObjectType>();

        public void Reset()
        {
            _accepted.Clear();
            _rejected.Clear();
        }

        public void AppendAcceptedBaseClass(FilerObject.eObjectType type) { _accepted.Add(type); }

        public void AppendRejectedBaseClass(FilerObject.eObjectType type) { _rejected.Add(type); }

        /// <summary>An object passes when it is of an accepted class (any class if none is) and of no rejected class.</summary>
        internal bool Accepts(FilerObject obj) =>
            (_accepted.Count == 0 || _accepted.Any(obj.IsKindOf)) && !_rejected.Any(obj.IsKindOf);
    }

    public static class UserInteraction
    {
        /// <summary>The objects selected in the current document before the command started.</summary>
        public static List<ObjectId> getSelectedObjects() => new List<ObjectId>(ServedDocument.Selection);
    }

    public static class CADDocumentManager
    {
        public static Matrix3d CurrentUCS() => ServedDocument.Ucs;
    }

    /// <summary>Locks the current document for writing; Commit keeps what was written.</summary>
    public class DocumentAccess : System.IDisposable
    {
        public void Commit()
        {
            HostLog.Record("document changes committed");
        }

        public void Dispose() { }
    }
}
