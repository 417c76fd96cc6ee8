/*
 * Converts a bent beam bill-of-materials item into XML elements, an attribute set and DSTV
 * records. It follows the straight beam's scheme with a smaller field set: system length, bend
 * radius, and weight and paint per metre. writeDstv uses the beam tag parts. A material main part
 * produces H and an optional N record, and any other beam produces W, an optional N, then A.
 * Unlike the straight beam, fillAttributes here does not call FillEmptyTokens.
 */
using System.Linq;
using DSCROOTSCOMLib;
namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Represents logic item corresponding to Advance Steel bent beam.
    /// </summary>
    public class BomLogicItemBeamBent : BomLogicItem
    {
        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="nType">One of BomLogicItemBase static variable</param>
        /// <param name="bomItem">AstBomItem of item</param>
        public BomLogicItemBeamBent(LogicItemType nType, BomItem bomItem) : base(nType, bomItem)
        {
        }

        /// <summary>
        /// Writes the logic item and its children in the xml.
        /// </summary>
        /// <param name="writer">Ref to the current XmlTextWriter</param>
        /// <param name="ParentInfo">Summarized parent information</param>
        public override void writeXml(ref System.Xml.XmlTextWriter writer,
          ref LogicSummaryInfo ParentInfo)
        {
            // Base elements are written before the bent-beam values.
            base.writeXml(ref writer, ref ParentInfo);
            // The cast requires a BomBentBeamItem; any other item type throws
            // InvalidCastException.
            BomBentBeamItem bbi = (BomBentBeamItem)m_myItem;
            writer.WriteElementString("ISysLength",
              System.Xml.XmlConvert.ToString(bbi.SysLength));
            // The IRadius element takes the bend radius, so it has the same name as the straight
            // beam's radius element.
            writer.WriteElementString("IRadius",
              System.Xml.XmlConvert.ToString(bbi.BentRadius));
            writer.WriteElementString("IWeightMetre",
              System.Xml.XmlConvert.ToString(bbi.MetreWeight));
            writer.WriteElementString("IPaintMetre",
              System.Xml.XmlConvert.ToString(bbi.MetrePaint));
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
            // The attribute set is built fresh on the parent's attributes for each call.
            BomLogicAttributeSet logicAttrSet = new BomLogicAttributeSet(parentAttrs);
            fillAttributes(ref logicAttrSet, ref bomUnits);
            GenericString tokens;
            logicAttrSet.FillTokens(out tokens);

            // A material main part writes H and an optional N; every other bent beam writes W, an
            // optional N, then A.
            if (m_myItem.IsMainPart && !isFromImmaterialMainpart())
            {
                // Bent beams reuse the straight beam's H tag part.
                DstvTag[] hTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagH_Beam);
                writer += "\nH";
                for (int i = 0; i < hTag.Length; i++)
                {
                    string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref hTag[i], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sTag;
                }

                // The N record appears only when NCFile is neither null nor empty.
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
                // W comes first for parts that are not main parts.
                writer += "\nW";
                DstvTag[] wTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagW_Beam);
                for (int i = 0; i < wTag.Length; i++)
                {
                    string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref wTag[i], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sTag;
                }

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

                // The A record is written for every bent beam that is not a main part.
                writer += "\nA";
                DstvTag[] aTag = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_Beam);
                for (int i = 0; i < aTag.Length; i++)
                {
                    string sTag = logicAttrSet.EvaluateDstvTagItem(ref tokens, ref aTag[i], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sTag;
                }
            }

            // The evaluated tokens are registered after either branch.
            BomUpdReqUsedObjDataTracker.addTokensFromItem(m_myItem, logicAttrSet.EvaluatedDstvTokens);
        }
        /// <summary>
        /// Populates ordered list of attributes with data from logic item.
        /// </summary>
        /// <param name="attrSet">Attributes of logic item found by reflection</param>
        /// <param name="bomUnits">Unit information</param>
        public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
        {
            // The base attributes come first, and the four bent-beam values are added after them.
            base.fillAttributes(ref attrSet, ref bomUnits);
            BomBentBeamItem lBeanBentItem = (BomBentBeamItem)m_myItem;
            attrSet.AddAttr("ISysLength", bomUnits.astUnitOfDistance.GetDisplayString(lBeanBentItem.SysLength, bomUnits.TrimLastZeros, false));
            // IRadius holds the bend radius in distance units.
            attrSet.AddAttr("IRadius", bomUnits.astUnitOfDistance.GetDisplayString(lBeanBentItem.BentRadius, bomUnits.TrimLastZeros, false));
            // Per-metre values use the weight-per-distance and area-per-distance units, so they
            // are shown as rates rather than totals.
            attrSet.AddAttr("IWeightMetre", bomUnits.astUnitOfWeightPerDistance.GetDisplayString(lBeanBentItem.MetreWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IPaintMetre", bomUnits.astUnitOfAreaPerDistance.GetDisplayString(lBeanBentItem.MetrePaint, bomUnits.TrimLastZeros, false));

        }
    }
}
