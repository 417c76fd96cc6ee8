/*
 * Turns an anchor bill-of-materials item into report output, both as XML elements and as DSTV text
 * records. fillAttributes builds the attribute set that writeDstv evaluates against the template's
 * tags. When a DSTV template is active, fillAttributes also looks the anchor up in the static
 * BomDstvGlobalItemTracker by its length, standard, set, diameter, unfolded length and two
 * external fields, so matching anchors share one number. writeDstv clears m_bExists before calling
 * fillAttributes, which sets it for a match, and the flag decides whether the S record is written.
 * The shop and site subclasses add no behaviour of their own.
 */
using System.Collections.Generic;
using System.Linq;
using DSCROOTSCOMLib;
namespace Autodesk.AdvanceSteel.AstBomReport
{
	/// <summary>
	/// Represents logic item corresponding to Advance Steel Anchor Item.
	/// </summary>
  public class BomLogicItemAnchor : BomLogicItemBolt
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="nType">One of BomLogicItemBase static variable</param>
    /// <param name="bomItem">AstBomItem of item</param>
    public BomLogicItemAnchor(LogicItemType nType, BomItem bomItem) : base(nType, bomItem) { }
      /// <summary>
      /// Write this logic item to the xml.
      /// </summary>
      /// <param name="writer">XmlTextWriter used to write xml</param>
      /// <param name="ParentInfo">LogicSummaryInformation of hierarchy parent of this item</param>
    public override void writeXml(ref System.Xml.XmlTextWriter writer,
      ref LogicSummaryInfo ParentInfo)
    {
      // The base elements are written first, so the unfolded length comes after them in the
      // output.
      base.writeXml(ref writer, ref ParentInfo);
      // The cast requires m_myItem to be a BomAnchorItem; any other item type throws
      // InvalidCastException here.
      BomAnchorItem anchorItem = (BomAnchorItem)m_myItem;
      // XmlConvert writes the raw number in invariant form, unlike the unit-formatted display
      // strings that fillAttributes builds.
      writer.WriteElementString("IUnfoldedLength",
      System.Xml.XmlConvert.ToString(anchorItem.UnfoldedLength));
    }

      /// <summary>
      /// Populates ordered list of attributes with data from logic item.
      /// </summary>
      /// <param name="attrSet">[in] list of attributes</param>
      /// <param name="bomUnits">[in] unit information</param>
    public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
    {
      BomAnchorItem anchorItem = (BomAnchorItem)m_myItem;
      // The name is stored with a leading "@", so a name M20 becomes "@M20".
      string sTmp = "@" + anchorItem.Name;
      attrSet.AddAttr("IName", sTmp);
      attrSet.AddAttr("IClass", anchorItem.ItemClass);
      attrSet.AddAttr("ISet", anchorItem.SetName);
      attrSet.AddAttr("IStandard", anchorItem.Standard);
      attrSet.AddAttr("IScrewName", anchorItem.NameBolt);
      attrSet.AddAttr("IMaterial", anchorItem.MaterialName);
      attrSet.AddAttr("ICoating", anchorItem.CoatingName);
      // Diameter, length and radius are converted through the distance unit, and
      // bomUnits.TrimLastZeros decides whether trailing zeros are dropped.
      attrSet.AddAttr("IDiameter", bomUnits.astUnitOfDistance.GetDisplayString(anchorItem.Diameter, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("ILength", bomUnits.astUnitOfDistance.GetDisplayString(anchorItem.BoltLength, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("IRadius", bomUnits.astUnitOfDistance.GetDisplayString(anchorItem.Radius, bomUnits.TrimLastZeros, false));
    // The quantity is added as a raw number with no unit formatting.
    attrSet.AddAttr("IQuantity", m_nQuantity);
    // IWeight and IUnitWeight are both built from m_dfWeight, so they always hold the same text.
    attrSet.AddAttr("IWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("ITotalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalWeight, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("ITotalExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalExactWeight, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("IUnitWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("IUnitExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfExactWeight, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("IGlobalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupWeight, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("IGlobalExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupExactWeight, bomUnits.TrimLastZeros, false));
    attrSet.AddAttr("IGlobalQuantity", m_nGroupQuantity);
    // The unfolded length is added raw here, while the other lengths above go through the distance
    // unit.
    attrSet.AddAttr("IUnfoldedLength", anchorItem.UnfoldedLength);
    // Numbering and the external fields apply only when the active template is DSTV; otherwise the
    // attribute set ends after IUnfoldedLength.
    if (BomModelExtractRepr.IsDstvTemplate())
    {
      // AnchorData is filled field by field without new, so it is a value type and every field
      // must be assigned before it is passed on.
      BomDstvGlobalItemTracker.AnchorData nSearch;
      nSearch.dBoltLength = anchorItem.BoltLength;
      nSearch.sStandard = anchorItem.Standard;
      nSearch.sSetName = anchorItem.SetName;
      nSearch.dDiameter = anchorItem.Diameter;
      nSearch.sExternal1 = anchorItem.External[0];
      nSearch.sExternal3 = anchorItem.External[2];
      nSearch.dUnfoldedLength = anchorItem.UnfoldedLength;
      // nNumber is 0 in the lookup key; it gets a real value only when a new entry is added.
      nSearch.nNumber = 0;
      // A result of -1 means no stored anchor matched the key.
      long lnNumb = BomDstvGlobalItemTracker.IsAnchorUsed(nSearch);
      if (-1 == lnNumb)
      {
        // The shared counter is raised before use, so numbering starts one above its current
        // value: with the counter at 0, the first new anchor gets 1 and the next distinct one gets
        // 2.
        BomDstvGlobalItemTracker.AnchorNumber++;
        lnNumb = BomDstvGlobalItemTracker.AnchorNumber;
        nSearch.nNumber = lnNumb;
        BomDstvGlobalItemTracker.AddUsedAnchor(nSearch);
      }
      else
        m_bExists = true;

      // INum and IPNum both hold the tracker number.
      attrSet.AddAttr("IOrder", m_nDstvItemOrder.ToString());
      attrSet.AddAttr("INum", lnNumb.ToString());
      attrSet.AddAttr("IPNum", lnNumb.ToString());
      // External[0] through External[3] are read by index, so the array needs at least four
      // entries; IExternal1 gets the same "@" prefix as IName.
      sTmp = "@" + anchorItem.External[0];
      attrSet.AddAttr("IExternal1", sTmp);
      attrSet.AddAttr("IExternal2", anchorItem.External[1]);
      attrSet.AddAttr("IExternal3", anchorItem.External[2]);
      attrSet.AddAttr("IExternal4", anchorItem.External[3]);
    }
  }

    /// <summary>
    /// Appends DSTV records to writer: an S record unless the anchor was already listed, then an A
    /// record in every case. The tag parts come from the BoltE set for explodable anchors, the
    /// BoltS set for kBoltSite items, and the plain Bolt set otherwise.
    /// </summary>
    public override void writeDstv(ref string writer, BomLogicAttributeSet parentAttrs, ref BomUnits bomUnits, ref BomDstvTemplate _dstvTemplate)
    {
      BomLogicAttributeSet logicAttrSet = new BomLogicAttributeSet(parentAttrs);
      // The flag is reset first so that a true value left by an earlier call cannot hide the S
      // record of a new anchor.
      m_bExists = false;
      fillAttributes(ref logicAttrSet, ref bomUnits);
      GenericString tokens;
      logicAttrSet.FillTokens(out tokens);
      // The explodable test is checked before the site type, so an explodable site anchor uses the
      // BoltE tags.
      if (((BomAnchorItem)m_myItem).isExplodable())
      {
        // Only the first occurrence of a matching anchor writes the S record.
        if (!m_bExists)
        {
          // Each record starts on a new line with its letter, and each tag is preceded by the
          // separator: with ";" and tags "a" and "b" the output is "\nS;a;b".
          writer += "\nS";
          DstvTag[] TagsS = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagS_BoltE);
          for (int i = 0; i < TagsS.Length; i++)
          {
            string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref TagsS[i], _dstvTemplate.PutSpaceForEmptyValues);
            writer += _dstvTemplate.Separator + sTag;
          }
        }
        // The A record is written for every anchor, repeats included.
        writer += "\nA";
        DstvTag[] aTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_BoltE);
        for (int i = 0; i < aTag.Length; i++)
        {
          string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref aTag[i], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + sTag;
        }
      }
      else if (getType() == LogicItemType.kBoltSite)
      {
        if (!m_bExists)
        {
          writer += "\nS";
          DstvTag[] TagsS = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagS_BoltS);
          for (int i = 0; i < TagsS.Length; i++)
          {
            string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref TagsS[i], _dstvTemplate.PutSpaceForEmptyValues);
            writer += _dstvTemplate.Separator + sTag;
          }
        }
        writer += "\nA";
        DstvTag[] aTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_BoltS);
        for (int i = 0; i < aTag.Length; i++)
        {
          string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref aTag[i], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + sTag;
        }
      }
      else
      {
        if (!m_bExists)
        {
          writer += "\nS";
          DstvTag[] TagsS = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagS_Bolt);
          for (int i = 0; i < TagsS.Length; i++)
          {
            string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref TagsS[i], _dstvTemplate.PutSpaceForEmptyValues);
            writer += _dstvTemplate.Separator + sTag;
          }
        }

        writer += "\nA";
        DstvTag[] aTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_Bolt);
        for (int i = 0; i < aTag.Length; i++)
        {
          string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref aTag[i], _dstvTemplate.PutSpaceForEmptyValues);
          writer += _dstvTemplate.Separator + sTag;
        }
      }
      // After both records, the evaluated tokens are registered against the item.
      BomUpdReqUsedObjDataTracker.addTokensFromItem(m_myItem, logicAttrSet.EvaluatedDstvTokens);
    }
  }

	/// <summary>
	/// Represents logic item corresponding to Advance Steel Anchor for shop objects.
	/// </summary>
	public class BomLogicItemAnchorShop : BomLogicItemAnchor
	{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="nType">One of BomLogicItemBase static variable</param>
    /// <param name="bomItem">AstBomItem of item</param>
    public BomLogicItemAnchorShop(LogicItemType nType, BomItem bomItem)
      : base(nType, bomItem)
    {
    }
  }

	/// <summary>
	/// Represents logic item corresponding to Advance Steel Anchor for site objects.
	/// </summary>
	public class BomLogicItemAnchorSite : BomLogicItemAnchor
	{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="nType">One of BomLogicItemBase static variable</param>
    /// <param name="bomItem">AstBomItem of item</param>
    public BomLogicItemAnchorSite(LogicItemType nType, BomItem bomItem)
      : base(nType, bomItem)
    {
    }
  }
}
