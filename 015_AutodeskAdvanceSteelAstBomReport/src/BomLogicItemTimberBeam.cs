/*
 * Timber beams reuse beam BOM behavior unchanged; only a constructor is declared.
 */
using DSCROOTSCOMLib;

namespace Autodesk.AdvanceSteel.AstBomReport
{
  internal class BomLogicItemTimberBeam : BomLogicItemBeam
  {
    public BomLogicItemTimberBeam(LogicItemType nType, BomItem bomItem)
        : base(nType, bomItem)
    { }
  }
}
