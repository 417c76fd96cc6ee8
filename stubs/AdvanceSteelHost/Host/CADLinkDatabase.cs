// Stand-in for the host's model object ids (Autodesk.AdvanceSteel.CADLink.Database).
namespace Autodesk.AdvanceSteel.CADLink.Database
{
    public struct ObjectId
    {
        internal readonly long Handle;

        internal ObjectId(long handle) { Handle = handle; }

        public static ObjectId kNull => new ObjectId(0);

        public static bool operator ==(ObjectId a, ObjectId b) => a.Handle == b.Handle;
        public static bool operator !=(ObjectId a, ObjectId b) => a.Handle != b.Handle;

        public override bool Equals(object obj) => obj is ObjectId id && id.Handle == Handle;
        public override int GetHashCode() => Handle.GetHashCode();
        public override string ToString() => "#" + Handle;
    }
}
