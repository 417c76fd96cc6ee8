using DSCROOTSCOMLib;


namespace Autodesk.AdvanceSteel.AstBomReport
{
    // BomLogicItemWall
    internal class BomLogicItemWall : BomLogicItemPlate
    {
        // Constructor
        public BomLogicItemWall(LogicItemType nType, BomItem bomItem) :
            base(nType, bomItem)
        { }
    }
}
