/*
 * Static pass-throughs that ask native code whether a sync is in progress and tell it to resume
 * publishing.
 */
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel.InteropServices
{
    public partial class AstFilesFunctionalities
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isSyncInProgress()
        {
            return AstFilesFunctionalitiesNative2MgdProxy_isSyncInProgress();
        }
        public static void resumePublish()
        { 
            AstFilesFunctionalitiesNative2MgdProxy_resumePublish();
        }
    } 
}
