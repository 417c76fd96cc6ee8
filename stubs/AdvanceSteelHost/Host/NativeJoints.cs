// Stand-in for the host's native joint framework objects that the managed rule bridge (001) holds by
// pointer: the UI (IAstUI: pick prompts and their class filter) and the filer (IFiler: a joint's saved
// items). A "native pointer" here is a handle to the object; releasing the pointer frees the handle.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.Geometry;

namespace HostStandIn
{
    public static class NativePointers
    {
        public static IntPtr AddRef(object nativeObject) => GCHandle.ToIntPtr(GCHandle.Alloc(nativeObject));

        public static T Get<T>(IntPtr pointer) => (T)GCHandle.FromIntPtr(pointer).Target;

        public static void Release(IntPtr pointer) { GCHandle.FromIntPtr(pointer).Free(); }
    }

    public class NativeUI
    {
        public ClassTypeFilter ClassFilter { get; } = new ClassTypeFilter();

        /// <summary>
        /// Prompts for an object; the user's picks come from the served document. Picks of objects the
        /// class filter rejects are refused, as the host does; with no pick left the prompt is cancelled.
        /// </summary>
        public ObjectId AcquireSingleObjectWithPoint(int promptId, out eUIErrorCodes errorCode, out Point3d pickedPoint)
        {
            HostLog.Record("prompt " + promptId + ": " + AstCrtlDb.Instance.readUPS_PRP(promptId));
            while (ServedDocument.Picks.Count > 0)
            {
                Tuple<ObjectId, Point3d> pick = ServedDocument.Picks.Dequeue();
                FilerObject obj = DatabaseManager.Open(pick.Item1);
                if (obj != null && ClassFilter.Accepts(obj))
                {
                    HostLog.Record("picked " + pick.Item1 + " " + obj + " at " + pick.Item2);
                    errorCode = eUIErrorCodes.kUINoError;
                    pickedPoint = pick.Item2;
                    return pick.Item1;
                }
                HostLog.Record("pick of " + pick.Item1 + " refused by the class filter");
            }
            errorCode = eUIErrorCodes.kUICancel;
            pickedPoint = null;
            return ObjectId.kNull;
        }
    }

    public class NativeFiler
    {
        public int Version { get; private set; }

        public Dictionary<string, object> Items { get; } = new Dictionary<string, object>();

        public void WriteVersion(int version) { Version = version; }

        public void WriteItem(object item, string name) { Items[name] = item; }

        public int ReadVersion() => Version;

        /// <summary>A missing item reads as null.</summary>
        public object ReadItem(string name)
        {
            object item;
            return Items.TryGetValue(name, out item) ? item : null;
        }
    }
}
