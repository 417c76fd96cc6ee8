/*
 * Static helpers that bridge managed callers to native exchange globals: they wrap the global
 * queue pointer, read or set a command-started flag, and convert native strings.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace Autodesk.AdvanceSteel.DscExchange
{
public class AstExchangeUtilitiesMgd
{
  /// <summary>
  /// Each call allocates a new wrapper.
  /// </summary>
  public static unsafe AstExchangeQueueMgd getGlobalQueue()
  {
    return new AstExchangeQueueMgd(M_AstExchangeQueue.global_Get());
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public static bool hasCommandStartedInternal()
  {
    return M_AstExchangeQueue.global_hasCommandStartedInternal();
  }

  public static void setCommandStartedInternal([MarshalAs(UnmanagedType.U1)] bool bCommandStartedInternal)
  {
    M_AstExchangeQueue.global_setCommandStartedInternal(bCommandStartedInternal);
  }

  public static unsafe string ManagedString(AstString * strToConvert)
  {
    // The wide buffer is read as a null-terminated UTF-16 string.
    return Marshal.PtrToStringUni((IntPtr) (void *) M_ModuleLocal.AstStringToWide(strToConvert));
  }
}
}
