/*
 * Managed front end for the native assert proxy: each call fetches the native singleton and
 * forwards to it a mode change, an ignore entry or a reset.
 */
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel.DevUtilities;

public partial class AssertProxy
{
    public enum eOperationMode
    {
        kAssertDisabled,
        kAssertToVSOutput,
        kAssertToExtHandler
    }

    static unsafe AssertNative2MgdProxy* m_spProxy = null;

    public static unsafe void SetOperationMode(AssertProxy.eOperationMode op)
    {
        // The mode is converted by numeric value, so this enum's order must match
        // AstAssertImpl.eOperationMode.
        AssertNative2MgdProxy_SetOperMode(AssertNative2MgdProxy_GetInstance(), (AstAssertImpl.eOperationMode)op);
    }

    public static unsafe void IgnoreError(string strFile, uint nLine)
    {
        char* p_nativeStr;
        // The file name is copied into unmanaged UTF-16 memory for the native call and freed right
        // after it.
        IntPtr hGlobalStr = Marshal.StringToHGlobalUni(strFile);
        p_nativeStr = (char*)(hGlobalStr.ToPointer());

        AssertNative2MgdProxy_IgnoreError(AssertNative2MgdProxy_GetInstance(), p_nativeStr, nLine);

        Marshal.FreeHGlobal((nint)p_nativeStr);

    }

    public static unsafe void ResetIgnored()
    {
        AssertNative2MgdProxy_ResetIgnoreList(AssertNative2MgdProxy_GetInstance());

    }
}
