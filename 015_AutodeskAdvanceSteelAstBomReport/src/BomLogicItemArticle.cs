using DSCROOTSCOMLib;

namespace Autodesk.AdvanceSteel.AstBomReport
{
	/// <summary>
	/// Represents logic item corresponding to Advance Steel article plate
	/// </summary>
	public class BomLogicItemArticle : BomLogicItem
	{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="nType">One of BomLogicItemBase static variable</param>
    /// <param name="bomItem">AstBomItem of item</param>
    public BomLogicItemArticle(LogicItemType nType, BomItem bomItem) : base(nType, bomItem)
    {
    }

    public override void writeDstv(ref string writer, BomLogicAttributeSet parentAttrs,
    ref BomUnits bomUnits, ref BomDstvTemplate _dstvTemplate)
    {
      // Attributes and tokens are built, but nothing is appended to the writer, so an article adds
      // no DSTV lines.
      BomLogicAttributeSet logicAttrSet = new BomLogicAttributeSet(parentAttrs);
      fillAttributes(ref logicAttrSet, ref bomUnits);
      GenericString tokens;
      logicAttrSet.FillTokens(out tokens);
    }
  }
}
