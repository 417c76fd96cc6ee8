using DSCROOTSCOMLib;


namespace Autodesk.AdvanceSteel.AstBomReport
{
    // BomLogicItemSlab
    internal class BomLogicItemSlab : BomLogicItemPlate
    {
        // Constructor
        public BomLogicItemSlab(LogicItemType nType, BomItem bomItem) :
            base(nType, bomItem)
        { }
    }
}
