/*
 * Converts a straight beam bill-of-materials item into XML elements, an attribute set and DSTV
 * records. The constructor copies the item's saw length into m_sawLength. fillAttributes extends
 * the base attributes with unit-formatted lengths, angles, per-metre values and the Ef–Cw
 * dimensions, then fills empty tokens. writeDstv evaluates the template tags against that set. A
 * material main part produces an H record, and any other beam produces W then A records; both
 * cases add an N record between them when an NC file is set. writeXml writes the same quantities
 * as raw numbers.
 */
using System.Linq;
using DSCROOTSCOMLib;
namespace Autodesk.AdvanceSteel.AstBomReport
{
	/// <summary>
	/// Represents logic item corresponding to Advance Steel straight beam.
	/// </summary>
	public class BomLogicItemBeam : BomLogicItem
	{
    /// <summary>
    /// Main constructor.
    /// </summary>
    /// <param name="nType">One of BomLogicItemBase static variable</param>
    /// <param name="bomItem">AstBomItem of item</param>
    public BomLogicItemBeam(LogicItemType nType, BomItem bomItem)
      : base(nType, bomItem)
    {
      // The cast makes construction fail with InvalidCastException when the item is not a
      // BomBeamItem.
      BomBeamItem bb = (BomBeamItem)m_myItem;
      m_sawLength = bb.SawLength;
    }

    /// <summary>
    /// The derived classes that wish to serialize should write the xml inside
    /// this function.
    /// </summary>
    /// <param name="writer">The current XmlTextWriter</param>
    public override void writeXml(ref System.Xml.XmlTextWriter writer,
      ref LogicSummaryInfo ParentInfo)
    {
      // Base elements are written first, and the beam-specific elements follow them.
      base.writeXml(ref writer, ref ParentInfo);
      BomBeamItem bi = (BomBeamItem)m_myItem;
      // The bitmap file names are written as text, without conversion.
      writer.WriteElementString("IWebSawCutBitmapFilename", bi.webSawCutBitmapFilename);
      writer.WriteElementString("IFlangeSawCutBitmapFilename", bi.flageSawCutBitmapFilename);
      // XmlConvert writes each number in invariant form without units, while fillAttributes builds
      // unit-formatted strings for the same values.
      writer.WriteElementString("ISysLength",
        System.Xml.XmlConvert.ToString(bi.SysLength));
      writer.WriteElementString("ISawLength",
        System.Xml.XmlConvert.ToString(bi.SawLength));
      writer.WriteElementString("IAngleX1",
        System.Xml.XmlConvert.ToString(bi.AngleX1));
      writer.WriteElementString("IAngleY1",
        System.Xml.XmlConvert.ToString(bi.AngleY1));
      writer.WriteElementString("IAngleX2",
        System.Xml.XmlConvert.ToString(bi.AngleX2));
      writer.WriteElementString("IAngleY2",
        System.Xml.XmlConvert.ToString(bi.AngleY2));
      writer.WriteElementString("IRadius",
        System.Xml.XmlConvert.ToString(bi.Radius));
      writer.WriteElementString("IWeightMetre",
        System.Xml.XmlConvert.ToString(bi.MetreWeight));
      writer.WriteElementString("IPaintMetre",
        System.Xml.XmlConvert.ToString(bi.MetrePaint));
      writer.WriteElementString("IBevelledNote", bi.BevelledNote);
      // Ef through Cw are written raw here; fillAttributes gives the same eight values in distance
      // units.
      writer.WriteElementString("IEf", System.Xml.XmlConvert.ToString(bi.Ef));
      writer.WriteElementString("IEw", System.Xml.XmlConvert.ToString(bi.Ew));
      writer.WriteElementString("IDf", System.Xml.XmlConvert.ToString(bi.Df));
      writer.WriteElementString("IDw", System.Xml.XmlConvert.ToString(bi.Dw));
      writer.WriteElementString("IBf", System.Xml.XmlConvert.ToString(bi.Bf));
      writer.WriteElementString("IBw", System.Xml.XmlConvert.ToString(bi.Bw));
      writer.WriteElementString("ICf", System.Xml.XmlConvert.ToString(bi.Cf));
      writer.WriteElementString("ICw", System.Xml.XmlConvert.ToString(bi.Cw));
    }
    /// <summary>
    /// Writes the logic item and its children in the DSTV documentt.
    /// </summary>
    /// <param name="writer">Contains the DSTV doc when writer exits</param>
    /// <param name="parentAttrs">Attributes of the 'parent' logic item</param>
    /// <param name="bomUnits">Unit information</param>
    /// <param name="_dstvTemplate">DSTV template</param>
    public override void writeDstv(ref string writer, BomLogicAttributeSet parentAttrs, ref BomUnits bomUnits, ref BomDstvTemplate _dstvTemplate)
    {
      // A fresh attribute set is built on the parent's attributes for each call, so nothing
      // carries over between items.
      BomLogicAttributeSet logicAttrSet = new BomLogicAttributeSet(parentAttrs);
      fillAttributes(ref logicAttrSet, ref bomUnits);
      GenericString tokens;
      logicAttrSet.FillTokens(out tokens);
      // A part counts as a main part only when it is flagged as one and isFromImmaterialMainpart
      // returns false; every other beam takes the W/A path.
      if (m_myItem.IsMainPart && !isFromImmaterialMainpart())
      {
        // The main-part path writes only H, plus an optional N, and no A record.
        DstvTag[] hTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagH_Beam);
        writer += "\nH";
        for (int i = 0; i < hTag.Length; i++)
        {
          string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref hTag[i], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + sTag;
        }

        // The N record is written only when NCFile is neither null nor empty.
        if (!string.IsNullOrEmpty(m_myItem.NCFile))
        {
          DstvTag[] nTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagN_Beam);
          writer += "\nN";
          for (int i = 0; i < nTag.Length; i++)
          {
            string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref nTag[i], _dstvTemplate.PutSpaceForEmptyValues);
            writer += _dstvTemplate.Separator + sTag;
          }
        }
      }
      else
      {
        
        // Record order for other beams is W, then an optional N, then A.
        writer += "\nW";
        DstvTag[] wTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagW_Beam);
        for (int i = 0; i < wTag.Length; i++)
        {
          string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref wTag[i], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + sTag;
        }
        
        if (!string.IsNullOrEmpty(m_myItem.NCFile))
        {
          // The same N tag part is used as in the main-part branch.
          DstvTag[] nTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagN_Beam);
          writer += "\nN";
          for (int i = 0; i < nTag.Length; i++)
          {
            string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref nTag[i], _dstvTemplate.PutSpaceForEmptyValues);
            writer += _dstvTemplate.Separator + sTag;
          }
        }
        // The A record is written for every beam that is not a main part, whether or not an NC
        // file exists.
        writer += "\nA";
        DstvTag[] aTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_Beam);
        for (int i = 0; i < aTag.Length; i++)
        {
          string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref aTag[i], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + sTag;
        }
      }
      // The evaluated tokens are registered after the records are written, whichever branch ran.
      BomUpdReqUsedObjDataTracker.addTokensFromItem(m_myItem, logicAttrSet.EvaluatedDstvTokens);
    }
    /// <summary>
    /// Populates ordered list of attributes with data from logic item.
    /// </summary>
    /// <param name="attrSet">Attributes of logic item found by reflection</param>
    /// <param name="bomUnits">Unit information</param>
    public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
    {
      // The base attributes come first, and the beam attributes are added after them.
      base.fillAttributes(ref attrSet, ref bomUnits);
      BomBeamItem lBeanItem = (BomBeamItem)m_myItem;
      attrSet.AddAttr("ISysLength", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.SysLength, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("ISawLength", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.SawLength, bomUnits.TrimLastZeros, false));
      // The four end angles are formatted through the angle unit, not the distance unit.
      attrSet.AddAttr("IAngleX1", bomUnits.astUnitOfAngle.GetDisplayString(lBeanItem.AngleX1, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IAngleY1", bomUnits.astUnitOfAngle.GetDisplayString(lBeanItem.AngleY1, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IAngleX2", bomUnits.astUnitOfAngle.GetDisplayString(lBeanItem.AngleX2, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IAngleY2", bomUnits.astUnitOfAngle.GetDisplayString(lBeanItem.AngleY2, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IRadius", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Radius, bomUnits.TrimLastZeros, false));
      // The per-metre weight and paint use the compound units weight-per-distance and
      // area-per-distance.
      attrSet.AddAttr("IWeightMetre", bomUnits.astUnitOfWeightPerDistance.GetDisplayString(lBeanItem.MetreWeight, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IPaintMetre", bomUnits.astUnitOfAreaPerDistance.GetDisplayString(lBeanItem.MetrePaint, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IEf", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Ef, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IEw", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Ew, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IDf", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Df, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IDw", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Dw, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IBf", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Bf, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IBw", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Bw, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("ICf", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Cf, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("ICw", bomUnits.astUnitOfDistance.GetDisplayString(lBeanItem.Cw, bomUnits.TrimLastZeros, false));
      // Empty tokens are filled only after all beam attributes have been added.
      BomDbAccess.FillEmptyTokens(ref attrSet, false);
    }
  }
}
