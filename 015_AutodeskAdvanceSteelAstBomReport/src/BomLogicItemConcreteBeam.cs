/*
 * Concrete beam items reuse the beam logic unchanged; writeXml only calls the base writer and
 * casts the item to BomBeamItem, which throws if the item is of another type.
 */
using Microsoft.Win32;
using Autodesk.AdvanceSteel;
using DSCROOTSCOMLib;

using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    class BomLogicItemConcreteBeam : BomLogicItemBeam
    {
        //===========================================================
        public BomLogicItemConcreteBeam(LogicItemType nType, BomItem bomItem)
            : base(nType, bomItem)
        {

        }

        public override void writeXml(ref XmlTextWriter writer, ref LogicSummaryInfo ParentInfo)
        {
            base.writeXml(ref writer, ref ParentInfo);
            BomBeamItem myItem = (BomBeamItem)m_myItem;
        }
    }
}
