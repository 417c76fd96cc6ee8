/*
 * Connector-pattern items in the bill of materials: the code combines quantities, writes XML
 * elements and builds DSTV records. writeDstv clears m_bExists and calls fillAttributesDstv rather
 * than the virtual fillAttributes. When a DSTV template is active, fillAttributesDstv numbers the
 * connector through BomDstvGlobalItemTracker, keyed by standard, diameter and length, and sets
 * m_bExists for a repeat. writeDstv then writes both an S and an A record for the first connector
 * with given data, and only an A record for later matches, always using the "Other" tag sets.
 * fillAttributes adds display attributes on top of the base set, without numbering or externals.
 */
using System;
using Microsoft.Win32;
using Autodesk.AdvanceSteel;
using DSCROOTSCOMLib;

using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    public class BomLogicItemConnectorPattern : BomLogicItem
    {
        /// <summary>
        /// Cleared at the start of writeDstv and set in fillAttributesDstv when the tracker already
        /// numbered matching connector data.
        /// </summary>
        private bool m_bExists;
        //===========================================================
        public BomLogicItemConnectorPattern(LogicItemType nType, BomItem bomItem) : base(nType, bomItem)
        {
        }
        /// <summary>
        /// Merges quantities as follows: explicit 0 takes the item quantity, and any other explicit
        /// value is multiplied by it. For example, 3 with quantity 5 gives 15, and the group
        /// quantity is then 15 times the main-part count.
        /// </summary>
        public override void calculateQuantities()
        {
            if (m_nExplicitQuantity == 0)
                m_nExplicitQuantity = m_nQuantity;
            else
                m_nExplicitQuantity *= m_nQuantity;
            m_nQuantity = m_nExplicitQuantity;

            // For example, 15 connectors on a main part occurring 2 times gives a group quantity
            // of 30.
            m_nGroupQuantity = m_nQuantity * m_nMainPartQuantity;
        }

        public override void writeXml(ref XmlTextWriter writer, ref LogicSummaryInfo ParentInfo)
        {
            // The cast throws InvalidCastException if the wrapped item is not a
            // BomConnectorPatternItem.
            BomConnectorPatternItem myItem = (BomConnectorPatternItem)m_myItem;
            // Unlike the bolt writer, this one also writes the item Id and the DStV value.
            writer.WriteElementString("id", myItem.Id);
            writer.WriteElementString("IName", myItem.Name);
            writer.WriteElementString("IClass", myItem.ItemClass);
            writer.WriteElementString("INum", myItem.Num);
            writer.WriteElementString("IPNum", myItem.Num);
            writer.WriteElementString("IDStV", myItem.DStV);
            // IStandard takes StandardKey here, not a Standard property.
            writer.WriteElementString("IStandard", myItem.StandardKey);
            writer.WriteElementString("IScrewName", myItem.NameBolt);
            writer.WriteElementString("IDiameter", XmlConvert.ToString(myItem.Diameter));
            // ILength is always written, with no check for a -1.0 length.
            writer.WriteElementString("ILength", XmlConvert.ToString(myItem.BoltLength));
            writer.WriteElementString("IRadius", XmlConvert.ToString(myItem.Radius));
            writer.WriteElementString("IMaterial", myItem.MaterialName);
            writer.WriteElementString("IAnnotation", myItem.Annotation);
            writer.WriteElementString("ICommodity", myItem.Commodity);
            writer.WriteElementString("IDenotation", myItem.Denotation);
            writer.WriteElementString("ICoating", myItem.CoatingName);
            writer.WriteElementString("IIsMP", (myItem.IsMainPart) ? "1" : "0");
            writer.WriteElementString("IQuantity", m_nQuantity.ToString());
            writer.WriteElementString("IWeight", XmlConvert.ToString(m_dfWeight));
            writer.WriteElementString("ITotalWeight", XmlConvert.ToString(m_dfTotalWeight));
            writer.WriteElementString("ITotalExactWeight", XmlConvert.ToString(m_dfTotalExactWeight));
            writer.WriteElementString("IUnitWeight", XmlConvert.ToString(m_dfWeight));
            writer.WriteElementString("IUnitExactWeight", XmlConvert.ToString(m_dfExactWeight));
            writer.WriteElementString("IGlobalWeight", XmlConvert.ToString(m_dfGroupWeight));
            writer.WriteElementString("IGlobalExactWeight", XmlConvert.ToString(m_dfGroupExactWeight));
            writer.WriteElementString("IGlobalQuantity", m_nGroupQuantity.ToString());

            // External must hold at least four entries, since indices 0 to 3 are read.
            writer.WriteElementString("IExternal1", m_myItem.External[0]);
            writer.WriteElementString("IExternal2", m_myItem.External[1]);
            writer.WriteElementString("IExternal3", m_myItem.External[2]);
            writer.WriteElementString("IExternal4", m_myItem.External[3]);
            writer.WriteElementString("UpdReqUsedIds", m_myItem.UpdReqUsedIds);
            // The inclusive bounds give IUserAttr1 through IUserAttr10.
            for (int i = 1; i <= 10; i++)
            {
                string strElementName = "IUserAttr" + i.ToString();
                writer.WriteElementString(strElementName, m_myItem.getUserAttrList(i));
            }
            writer.WriteElementString("IJointName", m_myItem.JointName);

            // Mapping keys are written as element names with every '#' replaced by "XXX", since
            // '#' is not allowed in an XML name. For example, "A#B" becomes "AXXXB".
            foreach (var attrs in m_EvaluatedMappingAttrs.getDictionary())
            {
                string strElementName = attrs.Key.Replace("#", "XXX");
                writer.WriteElementString(strElementName, attrs.Value.ToString());
            }
        }

        //===========================================================
        public override void writeDstv(ref string writer, BomLogicAttributeSet parentAttrs, ref BomUnits bomUnits, ref BomDstvTemplate _dstvTemplate)
        {
            // The flag is reset before fillAttributesDstv runs, so a value from an earlier call
            // cannot carry over.
            m_bExists = false;
            // A new set is built from the parent's attributes, so this item's tags can use the
            // parent values.
            BomLogicAttributeSet attrSetLocal = new BomLogicAttributeSet(parentAttrs);
            // This is the non-virtual DSTV filler, which numbers the connector and may set
            // m_bExists.
            fillAttributesDstv(ref attrSetLocal, ref bomUnits);
            GenericString EvaluatedFormatTokens;
            attrSetLocal.FillTokens(out EvaluatedFormatTokens);

            // A first occurrence gets an S record followed by an A record; a repeat falls to the
            // else branch and gets only the A record.
            if (!m_bExists)
            {
                // Each value is appended after the template separator. For example, with "," the
                // line reads "S,v1,v2".
                writer += "\nS";
                DstvTag[] sDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagS_Other);
                for (int index = 0; index < sDstvTagTypes.Length; index++)
                {
                    string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref sDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sDstvAttrValue;
                }

                writer += "\nA";
                DstvTag[] aDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_Other);
                for (int index = 0; index < aDstvTagTypes.Length; index++)
                {
                    string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref aDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sDstvAttrValue;
                }
            }
            else
            {
                // A repeated connector still gets its own A record, built from the same Other tag
                // set.
                writer += "\nA";
                DstvTag[] aDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_Other);
                for (int index = 0; index < aDstvTagTypes.Length; index++)
                {
                    string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref aDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sDstvAttrValue;
                }
            }
            // The evaluated tokens are registered for this item after all records have been
            // written.
            BomUpdReqUsedObjDataTracker.addTokensFromItem(m_myItem, attrSetLocal.EvaluatedDstvTokens);
        }
        //===========================================================
        public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
        {
            // The base attributes are added first, and the connector-specific values are added on
            // top of them.
            base.fillAttributes(ref attrSet, ref bomUnits);

            BomConnectorPatternItem myItem = (BomConnectorPatternItem)m_myItem;
            attrSet.AddAttr("id", myItem.Id);
            attrSet.AddAttr("IName", myItem.Name);
            attrSet.AddAttr("IClass", myItem.ItemClass);
            attrSet.AddAttr("IDStV", myItem.DStV);
            attrSet.AddAttr("IStandard", myItem.StandardKey);

            attrSet.AddAttr("IScrewName", myItem.NameBolt);
            // Distances are shown in the current distance unit, with trailing zeros trimmed when
            // TrimLastZeros is set.
            attrSet.AddAttr("IDiameter", bomUnits.astUnitOfDistance.GetDisplayString(myItem.Diameter, bomUnits.TrimLastZeros, false));
            // ILength is set with SetAttr, while its neighbours use AddAttr.
            attrSet.SetAttr("ILength", bomUnits.astUnitOfDistance.GetDisplayString(myItem.BoltLength, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IRadius", bomUnits.astUnitOfDistance.GetDisplayString(myItem.Radius, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IMaterial", myItem.MaterialName);
            attrSet.AddAttr("ICoating", myItem.CoatingName);
            // This is the quantity after calculateQuantities.
            attrSet.AddAttr("IQuantity", m_nQuantity);

            // Weights are formatted in the current weight unit; IWeight and IUnitWeight both come
            // from m_dfWeight.
            attrSet.AddAttr("IWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("ITotalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("ITotalExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalExactWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IUnitWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IUnitExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfExactWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupExactWeight, bomUnits.TrimLastZeros, false));
            // This method adds no DSTV numbering and no external attributes.
            attrSet.AddAttr("IGlobalQuantity", m_nGroupQuantity);
        }

        //===========================================================
        public void fillAttributesDstv(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
        {
            // Adds the same display attributes as fillAttributes but without calling the base. It
            // then adds the four external values and, when a DSTV template is active, the tracker
            // number.
            BomConnectorPatternItem myItem = (BomConnectorPatternItem)m_myItem;
            attrSet.AddAttr("id", myItem.Id);
            attrSet.AddAttr("IName", myItem.Name);
            attrSet.AddAttr("IClass", myItem.ItemClass);
            attrSet.AddAttr("IDStV", myItem.DStV);
            attrSet.AddAttr("IStandard", myItem.StandardKey);

            attrSet.AddAttr("IScrewName", myItem.NameBolt);
            attrSet.AddAttr("IDiameter", bomUnits.astUnitOfDistance.GetDisplayString(myItem.Diameter, bomUnits.TrimLastZeros, false));
            attrSet.SetAttr("ILength", bomUnits.astUnitOfDistance.GetDisplayString(myItem.BoltLength, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IRadius", bomUnits.astUnitOfDistance.GetDisplayString(myItem.Radius, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IMaterial", myItem.MaterialName);
            attrSet.AddAttr("ICoating", myItem.CoatingName);
            attrSet.AddAttr("IQuantity", m_nQuantity);

            attrSet.AddAttr("IWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("ITotalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("ITotalExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalExactWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IUnitWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IUnitExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfExactWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupExactWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalQuantity", m_nGroupQuantity);

            //userAttrValues
            attrSet.AddAttr("IExternal1", m_myItem.External[0]);
            // External indices 0 to 3 become IExternal1 to IExternal4.
            attrSet.AddAttr("IExternal2", m_myItem.External[1]);
            attrSet.AddAttr("IExternal3", m_myItem.External[2]);
            attrSet.AddAttr("IExternal4", m_myItem.External[3]);

            // Numbering applies only to DSTV template output.
            if (BomModelExtractRepr.IsDstvTemplate())
            {
                // Connector identity is standard key, diameter and length, so two patterns that
                // match on all three share one number.
                BomDstvGlobalItemTracker.ConnectorData cData;
                cData.sStandard = myItem.StandardKey;
                cData.dDiameter = myItem.Diameter;
                cData.dLength = myItem.BoltLength;
                cData.nNumber = 0;
                // The tracker returns -1 when no match is registered, or else the stored number.
                long nUniqueBoltNumber = BomDstvGlobalItemTracker.IsConnectorUsed(cData);
                if (-1 == nUniqueBoltNumber)
                {
                    //not used
                    BomDstvGlobalItemTracker.ConnectorNumber++;
                    // The counter is incremented before being read. Starting from 0, the first
                    // distinct connector gets 1 and the next gets 2.
                    nUniqueBoltNumber = BomDstvGlobalItemTracker.ConnectorNumber;
                    cData.nNumber = nUniqueBoltNumber;
                    BomDstvGlobalItemTracker.AddUsedConnector(cData);
                }
                else
                {
                    // Matching data already has a number, so writeDstv will skip the S record.
                    m_bExists = true;
                }
                // IOrder, INum and IPNum go through SetAttr; INum and IPNum both carry the tracker
                // number.
                attrSet.SetAttr("IOrder", m_nDstvItemOrder.ToString());
                attrSet.SetAttr("INum", nUniqueBoltNumber.ToString());
                attrSet.SetAttr("IPNum", nUniqueBoltNumber.ToString());
            }

        }
    }
}
