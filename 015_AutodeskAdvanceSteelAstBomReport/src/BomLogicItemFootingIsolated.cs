/*
 * Isolated footing items are handled exactly as plate items; the class adds no behavior of its
 * own.
 */
using Microsoft.Win32;
using Autodesk.AdvanceSteel;
using DSCROOTSCOMLib;


namespace Autodesk.AdvanceSteel.AstBomReport
{
    class BomLogicItemFootingIsolated : BomLogicItemPlate
    {
        //===========================================================
        public BomLogicItemFootingIsolated(LogicItemType nType, BomItem bomItem) : base(nType, bomItem)
        {
        }
    }
}
