/*
 * Exports a grating as a plate with extra grating fields, both as XML and as DSTV text. writeXml
 * lets the plate version write its elements first, then appends the grating elements in
 * culture-independent XmlConvert form. fillAttributes builds the token set used by DSTV templates,
 * and there distances and areas become display strings in the current BOM units. writeDstv calls
 * fillAttributes, so every H, W, N or A tag can read both plate and grating tokens. The item in
 * m_myItem must cast to BomGratingItem here, and the plate constructor also casts it to
 * BomPlateItem.
 */
using DSCROOTSCOMLib;
using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
  internal class BomLogicItemGrating : BomLogicItemPlate
  {
    public BomLogicItemGrating(LogicItemType nType, BomItem bomItem)
        : base(nType, bomItem)
    { }


    /// <summary>
    /// Output order matters to XML readers: the base call writes the plate elements and those of
    /// BomLogicItem before any grating element.
    /// </summary>
    public override void writeXml(ref XmlTextWriter writer, ref LogicSummaryInfo ParentInfo)
    {
      base.writeXml(ref writer, ref ParentInfo);

      // Throws InvalidCastException unless the item is a BomGratingItem; every following line
      // relies on this cast.
      BomGratingItem bomGrating = (BomGratingItem)m_myItem;

      writer.WriteElementString("IBarGratingSeries", bomGrating.BarGratingSeries); // B21-15432 B21-15431
      writer.WriteElementString("IBearingBarThicknessName", bomGrating.BearingBarThicknessName); // B21-15432 B21-15431
      writer.WriteElementString("IBearingBarWidthName", bomGrating.BearingBarWidthName);// B21-15432 B21-15431
      writer.WriteElementString("ICrossBarName", bomGrating.CrossBarName);// B21-15432 B21-15431
      writer.WriteElementString("IProductName", bomGrating.ProductName); // B21-15432 B21-15431
      writer.WriteElementString("IGratingConnectorName", bomGrating.ConnectorName); // B21-15432 B21-15431
      writer.WriteElementString("IGratingConnectorQuantity", bomGrating.totalNumberOfGratingConnectors.ToString());
      // Distances here are written as raw numbers through XmlConvert, not passed through BomUnits
      // as in fillAttributes, so XML and DSTV output can show the same value in different forms.
      writer.WriteElementString("IEDValue", XmlConvert.ToString(bomGrating.EDValue));
      writer.WriteElementString("IWidthExtensionLeft", XmlConvert.ToString(bomGrating.WidthExtensionLeft));// B19-06828
      writer.WriteElementString("IWidthExtensionRight", XmlConvert.ToString(bomGrating.WidthExtensionRight));// B19-06828
      writer.WriteElementString("IBarSpacing", XmlConvert.ToString(bomGrating.BarSpacing));
      writer.WriteElementString("ICrossBarSpacing", XmlConvert.ToString(bomGrating.CrossBarSpacing));
      writer.WriteElementString("IBarQuantity", XmlConvert.ToString(bomGrating.BarQuantity));
      writer.WriteElementString("ICrossBarQuantity", XmlConvert.ToString(bomGrating.CrossBarQuantity));

      writer.WriteElementString("IExactPaintArea", XmlConvert.ToString(bomGrating.ExactPaintArea));// B21-17969
    }

    public override void writeDstv(ref string writer, BomLogicAttributeSet parentAttrs, ref BomUnits bomUnits, ref BomDstvTemplate _dstvTemplate)
    {
      // Starts from a set constructed from the parent's attributes, then the call below adds this
      // item's plate and grating values to it.
      BomLogicAttributeSet attrSet = new BomLogicAttributeSet(parentAttrs);
      fillAttributes(ref attrSet, ref bomUnits);

      GenericString dstvTokens;
      // Tokens are filled once and reused for every tag in every record below, so all records see
      // the same values.
      attrSet.FillTokens(out dstvTokens);

      // Main parts not coming from an immaterial main part write an H header record; all other
      // parts write W and A records instead. Both branches add an N record only when an NC file
      // name is present.
      if (m_myItem.IsMainPart && !isFromImmaterialMainpart())
      {
        DstvTag[] pTagsH = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagH_Plate);

        // Each record starts on a new line with its letter, then each tag's value follows a
        // separator; with Separator "," and H tags evaluating to "A1" and "10", this appends
        // "\nH,A1,10".
        writer += "\nH";
        for (int j = 0; j < pTagsH.Length; j++)
        {
          string itemInDSTV = attrSet.EvaluateDstvTagItem(ref dstvTokens, ref pTagsH[j], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + itemInDSTV;
        }

        // N - cut contour
        if (!string.IsNullOrEmpty(m_myItem.NCFile))
        {
          // The cut-contour record uses the beam N tag list rather than a plate one, so its layout
          // matches that of beams.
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

      // Runs after either branch and records the tokens the tags actually evaluated for this item.
      BomUpdReqUsedObjDataTracker.addTokensFromItem(m_myItem, attrSet.EvaluatedDstvTokens);
    }


    /// <summary>
    /// Runs the plate and base fills first, then adds the grating attributes; distances and the
    /// paint area become display strings in the configured units with TrimLastZeros applied, while
    /// counts stay plain numbers.
    /// </summary>
    public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
    {
      base.fillAttributes(ref attrSet, ref bomUnits);

      BomGratingItem bomGrating = (BomGratingItem)m_myItem;

      attrSet.AddAttr("IBarGratingSeries", bomGrating.BarGratingSeries); // B21-15431 B21-15432
      attrSet.AddAttr("IBearingBarThicknessName", bomGrating.BearingBarThicknessName); // B21-15431 B21-15432
      attrSet.AddAttr("IBearingBarWidthName", bomGrating.BearingBarWidthName); // B21-15431 B21-15432
      attrSet.AddAttr("ICrossBarName", bomGrating.CrossBarName);// B21-15431 B21-15432
      attrSet.AddAttr("IProductName", bomGrating.ProductName);// B21-15431 B21-15432

      attrSet.AddAttr("IBarGratingSeries", bomGrating.BarGratingSeries);// B21-15432 B21-15431
      attrSet.AddAttr("IBearingBarThicknessName", bomGrating.BearingBarThicknessName);// B21-15432 B21-15431
      attrSet.AddAttr("IBearingBarWidthName", bomGrating.BearingBarWidthName);// B21-15432 B21-15431
      attrSet.AddAttr("ICrossBarName", bomGrating.CrossBarName);// B21-15432 B21-15431
      attrSet.AddAttr("IProductName", bomGrating.ProductName);// B21-15432 B21-15431
      attrSet.AddAttr("IGratingConnectorName", bomGrating.ConnectorName);// B21-15432 B21-15431
      attrSet.AddAttr("IGratingConnectorQuantity", bomGrating.totalNumberOfGratingConnectors.ToString());
      // EDValue, the width extensions and both spacings all go through astUnitOfDistance, so their
      // text follows the distance unit chosen in bomUnits.
      attrSet.AddAttr("IEDValue", bomUnits.astUnitOfDistance.GetDisplayString(bomGrating.EDValue, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IWidthExtensionLeft", bomUnits.astUnitOfDistance.GetDisplayString(bomGrating.WidthExtensionLeft, bomUnits.TrimLastZeros, false));// B19-06828
      attrSet.AddAttr("IWidthExtensionRight", bomUnits.astUnitOfDistance.GetDisplayString(bomGrating.WidthExtensionRight, bomUnits.TrimLastZeros, false));// B19-06828
      attrSet.AddAttr("IBarSpacing", bomUnits.astUnitOfDistance.GetDisplayString(bomGrating.BarSpacing, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("ICrossBarSpacing", bomUnits.astUnitOfDistance.GetDisplayString(bomGrating.CrossBarSpacing, bomUnits.TrimLastZeros, false));
      attrSet.AddAttr("IBarQuantity", XmlConvert.ToString(bomGrating.BarQuantity));
      attrSet.AddAttr("ICrossBarQuantity", XmlConvert.ToString(bomGrating.CrossBarQuantity));
      attrSet.AddAttr("IExactPaintArea", bomUnits.astUnitOfArea.GetDisplayString(bomGrating.ExactPaintArea, bomUnits.TrimLastZeros, false));

      // Runs last so it sees every attribute added by this class and by its bases.
      BomDbAccess.FillEmptyTokens(ref attrSet, false);
    }
  }
}
