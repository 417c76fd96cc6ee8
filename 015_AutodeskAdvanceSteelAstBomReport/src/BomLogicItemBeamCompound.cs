using System.Linq;
using DSCROOTSCOMLib;
namespace Autodesk.AdvanceSteel.AstBomReport
{
	/// <summary>
	/// Represents logic item corresponding to Advance Steel compound beam.
	/// </summary>
	public class BomLogicItemBeamCompound : BomLogicItemBeam
	{
    /// <summary>
    /// Main constructor.
    /// </summary>
    /// <param name="nType">One of BomLogicItemBase static variable</param>
    /// <param name="bomItem">AstBomItem of item</param>
    public BomLogicItemBeamCompound(LogicItemType nType, BomItem bomItem) : base(nType, bomItem)
    {
    }

    /// <summary>
    /// The derived classes that wish to serialize should write the xml inside
    /// this function.
    /// </summary>
    /// <param name="writer">The current XmlTextWriter</param>
    public override void writeXml(ref System.Xml.XmlTextWriter writer,
      ref LogicSummaryInfo ParentInfo)
    {
      // The base here is BomLogicItemBeam, so all straight-beam elements come before the M
      // elements. writeDstv is inherited from the straight beam without change.
      base.writeXml(ref writer, ref ParentInfo);
      // The item must be a BomCompoundBeamItem, or this cast throws.
      BomCompoundBeamItem lBeanBentItem = (BomCompoundBeamItem)m_myItem;
      writer.WriteElementString("MNum", lBeanBentItem.Num);
      writer.WriteElementString("MName", lBeanBentItem.Name);
      writer.WriteElementString("MQuantity", lBeanBentItem.Quantity.ToString());
      writer.WriteElementString("behavior", lBeanBentItem.behavior);
    }
    /// <summary>
    /// Populates ordered list of attributes with data from logic item.
    /// </summary>
    /// <param name="attrSet">Attributes of logic item found by reflection</param>
    /// <param name="bomUnits">Unit information</param>
    public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
    {
      // The straight-beam attributes, including its FillEmptyTokens call, come first. The M
      // attributes are added after them, and FillEmptyTokens then runs again.
      base.fillAttributes(ref attrSet, ref bomUnits);
      BomCompoundBeamItem lBeanBentItem = (BomCompoundBeamItem)m_myItem;
      attrSet.AddAttr("MNum", lBeanBentItem.Num);
      attrSet.AddAttr("MName", lBeanBentItem.Name);
      attrSet.AddAttr("MQuantity", lBeanBentItem.Quantity);
      attrSet.AddAttr("behavior", lBeanBentItem.behavior);
      BomDbAccess.FillEmptyTokens(ref attrSet, false);
    }
  }
}
