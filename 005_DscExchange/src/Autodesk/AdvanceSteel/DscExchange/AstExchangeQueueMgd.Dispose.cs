using System;

namespace Autodesk.AdvanceSteel.DscExchange
{
public partial class AstExchangeQueueMgd
{
  /// <summary>
  /// The wrapped queue is the native global one, so disposing only lets go of the pointer.
  /// </summary>
  protected virtual unsafe void Dispose(bool disposing)
  {
    m_pAstExchangeQueue = null;
  }
}
}
