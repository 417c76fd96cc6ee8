/*
 * Turns a plate BOM item into XML elements, into a set of unit-formatted attributes, and into DSTV
 * text records. The constructor caches Area1 in the inherited m_area field. writeXml appends raw
 * plate dimensions after the base item's elements, and fillAttributes adds display strings in the
 * current distance and area units. writeDstv builds its attribute set through the virtual
 * fillAttributes, so subclasses that override it feed their own tokens into the same H, W, N and A
 * records.
 */
using DSCROOTSCOMLib;
using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
  public class BomLogicItemPlate : BomLogicItem
  {
    public BomLogicItemPlate(LogicItemType nType, BomItem bomItem)
        : base(nType, bomItem)
    {
      // The cast throws InvalidCastException unless the item is a BomPlateItem, so every subclass
      // must be constructed with such an item.
      BomPlateItem pBomPlateItem = (BomPlateItem)m_myItem;
      m_area = pBomPlateItem.Area1;
    }

    // write an item in XML format
    public override void writeXml(ref XmlTextWriter writer, ref LogicSummaryInfo ParentInfo)
    {
      // Base elements come first, so the plate elements follow them in the output.
      base.writeXml(ref writer, ref ParentInfo);

      BomPlateItem bomPlate = (BomPlateItem)m_myItem;
      // Thickness is written twice, under IThick and IThickness, with the same value.
      writer.WriteElementString("IThick", XmlConvert.ToString(bomPlate.Thickness));
      writer.WriteElementString("IThickness", XmlConvert.ToString(bomPlate.Thickness));
      writer.WriteElementString("IWidth", XmlConvert.ToString(bomPlate.Width));
      writer.WriteElementString("IArea1", XmlConvert.ToString(bomPlate.Area1));
      writer.WriteElementString("IContourLength", XmlConvert.ToString(bomPlate.ContourLength));
    }

    //write an item in DSTV format
    public override void writeDstv(ref string writer, BomLogicAttributeSet parentAttrs, ref BomUnits bomUnits, ref BomDstvTemplate _dstvTemplate)
    {
      BomLogicAttributeSet attrSet = new BomLogicAttributeSet(parentAttrs);
      // fillAttributes is virtual, so a subclass override runs here and its tokens are available
      // to the tags.
      fillAttributes(ref attrSet, ref bomUnits);

      GenericString dstvTokens;
      attrSet.FillTokens(out dstvTokens);

      // Main parts not from an immaterial main part get an H header record; every other part gets
      // W and A records. In both cases an N record follows only if NCFile is non-empty.
      if (m_myItem.IsMainPart && !isFromImmaterialMainpart())
      {
        DstvTag[] pTagsH = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagH_Plate);

        writer += "\nH";
        for (int j = 0; j < pTagsH.Length; j++)
        {
          string itemInDSTV = attrSet.EvaluateDstvTagItem(ref dstvTokens, ref pTagsH[j], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + itemInDSTV;
        }

        // N - cut contour
        if (!string.IsNullOrEmpty(m_myItem.NCFile))
        {
          DstvTag[] pTagsN = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagN_Beam);
          writer += "\nN";
          for (int j = 0; j < pTagsN.Length; j++)
          {
            string itemInDSTV = attrSet.EvaluateDstvTagItem(ref dstvTokens, ref pTagsN[j], _dstvTemplate.PutSpaceForEmptyValues);
            writer += _dstvTemplate.Separator + itemInDSTV;
          }
        }
      }
      else
      {
        // W
        writer += "\nW";
        DstvTag[] pTagsW;
        pTagsW = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagW_Plate);
        for (int j = 0; j < pTagsW.Length; j++)
        {
          string itemInDSTV = attrSet.EvaluateDstvTagItem(ref dstvTokens, ref pTagsW[j], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + itemInDSTV;
        }

        // N - cut contour
        if (!string.IsNullOrEmpty(m_myItem.NCFile))
        {
          DstvTag[] pTagsN;
          pTagsN = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagN_Beam);
          writer += "\nN";
          for (int j = 0; j < pTagsN.Length; j++)
          {
            string itemInDSTV = attrSet.EvaluateDstvTagItem(ref dstvTokens, ref pTagsN[j], _dstvTemplate.PutSpaceForEmptyValues);
            writer += _dstvTemplate.Separator + itemInDSTV;
          }
        }

        // A
        writer += "\nA";
        DstvTag[] pTagsA;
        pTagsA = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_Plate);
        for (int j = 0; j < pTagsA.Length; j++)
        {
          string itemInDSTV = attrSet.EvaluateDstvTagItem(ref dstvTokens, ref pTagsA[j], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + itemInDSTV;
        }
      }

      // Records the tokens evaluated while writing these records against this item.
      BomUpdReqUsedObjDataTracker.addTokensFromItem(m_myItem, attrSet.EvaluatedDstvTokens);
    }

    //fill the attributes with the values for an item
    public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
    {
      //first fill the attributes of the standard BOM item which contains the attributes of all the BOM items
      base.fillAttributes(ref attrSet, ref bomUnits);

      BomPlateItem bomPlate = (BomPlateItem)m_myItem;

      // Lengths use astUnitOfDistance and Area1 uses astUnitOfArea, each honoring TrimLastZeros.
      attrSet.AddAttr("IThickness", bomUnits.astUnitOfDistance.GetDisplayString(bomPlate.Thickness, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IWidth", bomUnits.astUnitOfDistance.GetDisplayString(bomPlate.Width, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IArea1", bomUnits.astUnitOfArea.GetDisplayString(bomPlate.Area1, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IContourLength", bomUnits.astUnitOfDistance.GetDisplayString(bomPlate.ContourLength, bomUnits.TrimLastZeros, false));
      // IContour and IContourLength both carry the contour length, so a template can use either
      // token name.
      attrSet.AddAttr("IContour", bomUnits.astUnitOfDistance.GetDisplayString(bomPlate.ContourLength, bomUnits.TrimLastZeros, false));

      // set attributes
      BomDbAccess.FillEmptyTokens(ref attrSet, false);
    }
  }
}
