/*
 * Holds a raw pointer to a native exchange queue behind a disposable managed wrapper.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace Autodesk.AdvanceSteel.DscExchange
{
public partial class AstExchangeQueueMgd : IDisposable
{
  private unsafe AstExchangeQueue * m_pAstExchangeQueue;

  public unsafe AstExchangeQueueMgd(AstExchangeQueue * param)
  {
    m_pAstExchangeQueue = param;
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize((object) this);
    // Keeps this object reachable until disposal has run, so it cannot be collected mid-call.
    GC.KeepAlive((object) this);
  }
}
}
