// Stand-in for the host's Ole32 helpers (Autodesk.AdvanceSteel.DotNetRoots.Ole32): the running object
// table and bind contexts of ole32. ole32 does not exist here; the table is the file-backed stand-in
// RunningObjectTable (Ole32.Rot.cs), shared between processes.
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.AdvanceSteel.DotNetRoots
{
    public static partial class Ole32
    {
        public static IRunningObjectTable GetRunningObjectTable(int reserved) => new RunningObjectTable();

        public static IBindCtx CreateBindCtx(int reserved) => new BindCtx();
    }
}
