// Stand-in for the native half of the host's DscExchange module (C++): the global exchange queue,
// the "command started internally" flag and the AstString conversion. Linked into 005's assembly.
// It keeps the state the calls set and returns it.
using System;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel.DscExchange
{
  internal static unsafe class M_AstExchangeQueue
  {
    private static AstExchangeQueue* s_global;
    private static bool s_commandStartedInternal;

    public static AstExchangeQueue* global_Get()
    {
      if (s_global == null)
        s_global = (AstExchangeQueue*)Marshal.AllocHGlobal(sizeof(AstExchangeQueue));
      return s_global;
    }

    public static bool global_hasCommandStartedInternal() => s_commandStartedInternal;

    public static void global_setCommandStartedInternal(bool value) => s_commandStartedInternal = value;
  }

  internal static unsafe class M_ModuleLocal
  {
    /// <summary>The native string's first field points to its null-terminated UTF-16 buffer.</summary>
    public static char* AstStringToWide(AstString* str) => str == null ? null : *(char**)str;
  }
}
