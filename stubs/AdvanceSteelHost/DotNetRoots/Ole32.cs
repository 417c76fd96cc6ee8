// Stand-in for the host's Ole32 helpers (Autodesk.AdvanceSteel.DotNetRoots.Ole32): the running object
// table and bind contexts of ole32.
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.AdvanceSteel.DotNetRoots
{
    public static partial class Ole32
    {
        [DllImport("ole32.dll", PreserveSig = false)]
        public static extern IRunningObjectTable GetRunningObjectTable(int reserved);

        [DllImport("ole32.dll", PreserveSig = false)]
        public static extern IBindCtx CreateBindCtx(int reserved);
    }
}
