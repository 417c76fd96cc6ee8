/*
 * Bolt items in the bill of materials: the code combines quantities, writes one XML element per
 * bolt field and builds DSTV text records. writeDstv first clears m_bExists and then calls the
 * virtual fillAttributes. When a DSTV template is active, fillAttributes looks the bolt up in
 * BomDstvGlobalItemTracker and either registers a new number or sets m_bExists for a bolt already
 * numbered. writeDstv reads that flag afterwards, so fillAttributes must run before the record
 * branches. A repeated bolt gets only an A record, while a first occurrence gets an S record
 * followed by an A record. The shop and site subclasses inherit all of this unchanged.
 */
using System;
using Autodesk.AdvanceSteel;
using DSCROOTSCOMLib;

using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    public class BomLogicItemBolt : BomLogicItem
    {
        /// <summary>
        /// Cleared at the start of writeDstv and set to true in fillAttributes when the tracker
        /// already holds a number for matching bolt data. When true, writeDstv skips the S record
        /// for this item.
        /// </summary>
        protected bool m_bExists;
        //===========================================================
        public BomLogicItemBolt(LogicItemType nType, BomItem bomItem) : base(nType, bomItem)
        {
        }
        /// <summary>
        /// Merges the explicit quantity with the computed one. For example, explicit 0 with
        /// quantity 4 gives 4, and explicit 2 with quantity 4 gives 8. A second call multiplies
        /// again, turning 8 into 64, so this is expected to run once per item.
        /// </summary>
        public override void calculateQuantities()
        {
            // A zero explicit quantity is replaced by the item quantity; any other value is
            // multiplied by it.
            if (m_nExplicitQuantity == 0)
                m_nExplicitQuantity = m_nQuantity;
            else
                m_nExplicitQuantity *= m_nQuantity;
            // From here on, m_nQuantity carries the combined value that writeXml and
            // fillAttributes report.
            m_nQuantity = m_nExplicitQuantity;

            // The group total scales by the main-part count. For example, 8 bolts on a main part
            // occurring 3 times gives 24.
            m_nGroupQuantity = m_nQuantity * m_nMainPartQuantity;
        }

        public override void writeXml(ref XmlTextWriter writer, ref LogicSummaryInfo ParentInfo)
        {
            // The cast throws InvalidCastException if the wrapped item is not a BomBoltItem.
            BomBoltItem myItem = (BomBoltItem)m_myItem;
            writer.WriteElementString("IName", myItem.Name);
            writer.WriteElementString("IClass", myItem.ItemClass);
            writer.WriteElementString("INum", myItem.Num);
            // IPNum receives the same Num as INum. In DSTV output, fillAttributes sets both to the
            // tracker number instead.
            writer.WriteElementString("IPNum", myItem.Num);
            writer.WriteElementString("ISet", myItem.SetName);
            writer.WriteElementString("IStandard", myItem.Standard);
            writer.WriteElementString("IScrewName", myItem.NameBolt);
            // XmlConvert formats doubles culture-invariantly, so the decimal separator does not
            // depend on the machine locale.
            writer.WriteElementString("IDiameter", XmlConvert.ToString(myItem.Diameter));
            // A BoltLength exactly equal to -1.0 produces no ILength element at all, rather than
            // an empty one.
            if (myItem.BoltLength != -1.0)
                writer.WriteElementString("ILength", XmlConvert.ToString(myItem.BoltLength));
            writer.WriteElementString("IRadius",   XmlConvert.ToString(myItem.Radius));
            writer.WriteElementString("IMaterial", myItem.MaterialName);
            writer.WriteElementString("ICoating", myItem.CoatingName);
            writer.WriteElementString("IAnnotation", myItem.Annotation);
            writer.WriteElementString("ICommodity", myItem.Commodity);
            writer.WriteElementString("IDenotation", myItem.Denotation);
            writer.WriteElementString("IIsMP", (myItem.IsMainPart) ? "1" : "0");
            // This is the value after calculateQuantities, not the raw per-item count.
            writer.WriteElementString("IQuantity", m_nQuantity.ToString());
            writer.WriteElementString("IWeight", XmlConvert.ToString(m_dfWeight));
            writer.WriteElementString("ITotalWeight", XmlConvert.ToString(m_dfTotalWeight));
            writer.WriteElementString("ITotalExactWeight", XmlConvert.ToString(m_dfTotalExactWeight));
            // IUnitWeight repeats the m_dfWeight value already written as IWeight.
            writer.WriteElementString("IUnitWeight", XmlConvert.ToString(m_dfWeight));
            writer.WriteElementString("IUnitExactWeight", XmlConvert.ToString(m_dfExactWeight));
            writer.WriteElementString("IGlobalWeight", XmlConvert.ToString(m_dfGroupWeight));
            writer.WriteElementString("IGlobalExactWeight", XmlConvert.ToString(m_dfGroupExactWeight));
            writer.WriteElementString("IGlobalQuantity", m_nGroupQuantity.ToString());
          
            //userAttrValues
            writer.WriteElementString("IExternal1", m_myItem.External[0]);
            // External is read at indices 0 through 3, so it must hold at least four entries or
            // this method throws.
            writer.WriteElementString("IExternal2", m_myItem.External[1]);
            writer.WriteElementString("IExternal3", m_myItem.External[2]);
            writer.WriteElementString("IExternal4", m_myItem.External[3]);
            writer.WriteElementString("UpdReqUsedIds", m_myItem.UpdReqUsedIds);
            writer.WriteElementString("IJointName", m_myItem.JointName);
            writer.WriteElementString("IMNumConnOnSite", myItem.ConnectedMainparts);
            // The same ConnectedMainparts string is written under two element names,
            // IMNumConnOnSite and this one.
            writer.WriteElementString("IConnectedAssembly", myItem.ConnectedMainparts);
            // The bounds are inclusive, so this writes IUserAttr1 through IUserAttr10 with the
            // values from getUserAttrList(1) through getUserAttrList(10).
            for (int i = 1; i <= 10; i++)
            {
                string strElementName = "IUserAttr" + i.ToString();
                writer.WriteElementString(strElementName, m_myItem.getUserAttrList(i));
            }
            foreach (var attrs in m_EvaluatedMappingAttrs.getDictionary())
            {
                // The '#' character is not allowed in an XML name, so it is rewritten. For
                // example, a key "Weight#1" becomes the element "WeightXXX1".
                string strElementName = attrs.Key.Replace("#", "XXX");
                writer.WriteElementString(strElementName, attrs.Value.ToString());
            }
        }

        //===========================================================
        public override void writeDstv(ref string writer, BomLogicAttributeSet parentAttrs, ref BomUnits bomUnits, ref BomDstvTemplate _dstvTemplate)
        {
            // The flag is reset here so that a value left over from a previous call cannot
            // suppress the S record; fillAttributes sets it again if needed.
            m_bExists = false;
            // A fresh set is built from the parent's attributes, so this item's values are
            // evaluated together with its parent's.
            BomLogicAttributeSet attrSetLocal = new BomLogicAttributeSet(parentAttrs);
            // This virtual call assigns the DSTV number and may set m_bExists, which the branches
            // below depend on.
            fillAttributes(ref attrSetLocal, ref bomUnits);
            GenericString EvaluatedFormatTokens;
            // These evaluated tokens are passed by reference into every tag evaluation below.
            attrSetLocal.FillTokens(out EvaluatedFormatTokens);

           
            // The tag sets are chosen in this order: explodable bolts use the BoltE templates,
            // then items of type kBoltSite use BoltS, and every other item uses Bolt. Because
            // explodability is checked first, an explodable site bolt takes the BoltE tags.
            if (((BomBoltItem)(m_myItem)).isExplodable())
            {
                // The S record header is written only for the first bolt with given tracker data.
                if (!m_bExists)
                {
                    // Each record starts on a new line and every tag value is preceded by the
                    // template separator. For example, a separator of ";" gives a line like
                    // "S;v1;v2".
                    writer += "\nS";
                    DstvTag[] sDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagS_BoltE); 
                    for (int index = 0; index < sDstvTagTypes.Length; index++)
                    {
                        string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref sDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                        writer += _dstvTemplate.Separator + sDstvAttrValue;
                    }


                }
                // The A record is written for every occurrence, repeated or not.
                writer += "\nA";
                DstvTag[] aDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_BoltE);
                for (int index = 0; index < aDstvTagTypes.Length; index++)
                {
                    string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref aDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sDstvAttrValue;
                }
            }
            else if (getType() == LogicItemType.kBoltSite)
            {
                // The S record is written only when fillAttributes found no existing number for
                // this bolt.
                if (!m_bExists)
                {
                    writer += "\nS";
                    DstvTag[] sDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagS_BoltS);
                    for (int index = 0; index < sDstvTagTypes.Length; index++)
                    {
                        string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref sDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                        writer += _dstvTemplate.Separator + sDstvAttrValue;
                    }

                }
                // As in the other branches, the A record is written whether or not the bolt is a
                // repeat.
                writer += "\nA";
                DstvTag[] aDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_BoltS);
                for (int index = 0; index < aDstvTagTypes.Length; index++)
                {
                    string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref aDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sDstvAttrValue;
                }
            }
            else
            {
                // This is the fallback branch for bolts that are neither explodable nor of site
                // type; the S record is again limited to first occurrences.
                if (!m_bExists)
                {
                    writer += "\nS";
                    DstvTag[] sDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagS_Bolt);
                    for (int index = 0; index < sDstvTagTypes.Length; index++)
                    {
                        string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref sDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                        writer += _dstvTemplate.Separator + sDstvAttrValue;
                    }
                }
                // The A record uses the plain Bolt tag set.
                writer += "\nA";
                DstvTag[] aDstvTagTypes = _dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagA_Bolt);
                for (int index = 0; index < aDstvTagTypes.Length; index++)
                {
                    string sDstvAttrValue = attrSetLocal.EvaluateDstvTagItem(ref EvaluatedFormatTokens, ref aDstvTagTypes[index], _dstvTemplate.PutSpaceForEmptyValues);
                    writer += _dstvTemplate.Separator + sDstvAttrValue;
                }
            }

            // The tokens evaluated for this item are handed to the tracker once all records have
            // been written.
            BomUpdReqUsedObjDataTracker.addTokensFromItem(m_myItem, attrSetLocal.EvaluatedDstvTokens);
        }



        /// <summary>
        /// Adds the display attributes, with distances and weights formatted through the unit
        /// settings. When a DSTV template is active, it also assigns the bolt's DSTV number, sets
        /// m_bExists and adds the IOrder, INum, IPNum and external attributes.
        /// </summary>
        public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
        {
            BomBoltItem myItem = (BomBoltItem)m_myItem;
            attrSet.AddAttr("IName", myItem.Name);
            attrSet.AddAttr("IClass", myItem.ItemClass);
            attrSet.AddAttr("ISet", myItem.SetName);
            attrSet.AddAttr("IStandard", myItem.Standard);
            attrSet.AddAttr("IScrewName", myItem.NameBolt);
            attrSet.AddAttr("IMaterial", myItem.MaterialName);
            attrSet.AddAttr("ICoating", myItem.CoatingName);
            // Distances are converted to display strings in the current distance unit, and
            // trailing zeros are trimmed when TrimLastZeros is set.
            attrSet.AddAttr("IDiameter", bomUnits.astUnitOfDistance.GetDisplayString(myItem.Diameter, bomUnits.TrimLastZeros, false));
            // Unlike writeXml, ILength is added even when BoltLength is -1.0.
            attrSet.AddAttr("ILength", bomUnits.astUnitOfDistance.GetDisplayString(myItem.BoltLength, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IRadius", bomUnits.astUnitOfDistance.GetDisplayString(myItem.Radius, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IQuantity", m_nQuantity);

            attrSet.AddAttr("IWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("ITotalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("ITotalExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalExactWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IUnitWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IUnitExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfExactWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalExactWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupExactWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalQuantity", m_nGroupQuantity);
            // Numbering and the external attributes apply only to DSTV template output.
            if (BomModelExtractRepr.IsDstvTemplate())
            {
                // The lookup key is length, standard, set name, diameter, External[0] and
                // External[2]. nNumber starts at 0 and is filled in only when a new entry is
                // registered.
                BomDstvGlobalItemTracker.BoltData boltData;
                boltData.dBoltLength = myItem.BoltLength;
                boltData.sStandard = myItem.Standard;
                boltData.sSetName = myItem.SetName;
                boltData.dDiameter = myItem.Diameter;
                boltData.sExternal1 = myItem.External[0];
                boltData.sExternal3 = myItem.External[2];
                boltData.nNumber = 0;
                // Site bolts (not ShopBolt) and shop bolts are numbered in separate sequences,
                // each with its own counter and its own used list.
                if (!myItem.ShopBolt)
                {
                    // The tracker returns -1 when no matching site bolt is registered; otherwise
                    // it returns that bolt's number.
                    long nUniqueBoltSiteNumber = BomDstvGlobalItemTracker.IsBoltSiteUsed(boltData);
                    if (-1 == nUniqueBoltSiteNumber)
                    {
                        //not used
                        BomDstvGlobalItemTracker.BoltSiteNumber++;
                        // The counter is incremented before it is read. Starting from 0, the first
                        // new site bolt gets 1 and the next distinct one gets 2, while a repeat
                        // reuses its stored number.
                        nUniqueBoltSiteNumber = BomDstvGlobalItemTracker.BoltSiteNumber;
                        boltData.nNumber = nUniqueBoltSiteNumber;
                        BomDstvGlobalItemTracker.AddUsedBoltSite(boltData);
                    }
                    else
                    {
                        // Matching data was already numbered, so writeDstv will emit only an A
                        // record for this item.
                        m_bExists = true;
                    }

                    // IOrder comes from m_nDstvItemOrder, which is not affected by the tracker
                    // lookup.
                    attrSet.AddAttr("IOrder", m_nDstvItemOrder.ToString());
                    // INum and IPNum both carry the tracker number, replacing the item's own Num.
                    attrSet.AddAttr("INum", nUniqueBoltSiteNumber.ToString());
                    attrSet.AddAttr("IPNum", nUniqueBoltSiteNumber.ToString());
                }
                else
                {
                    // The shop bolt path repeats the site logic, but uses the shop counter and
                    // list.
                    long nUniqueBoltNumber = BomDstvGlobalItemTracker.IsBoltUsed(boltData);
                    if (-1 == nUniqueBoltNumber)
                    {
                        //not used
                        BomDstvGlobalItemTracker.BoltNumber++;
                        // This uses the same increment-then-read rule as site bolts, but on
                        // BoltNumber.
                        nUniqueBoltNumber = BomDstvGlobalItemTracker.BoltNumber;
                        boltData.nNumber = nUniqueBoltNumber;
                        BomDstvGlobalItemTracker.AddUsedBolt(boltData);
                    }
                    else
                    {
                        m_bExists = true;
                    }
                    // These are the same three attributes as in the site branch, now carrying the
                    // shop number.
                    attrSet.AddAttr("IOrder", m_nDstvItemOrder.ToString());
                    attrSet.AddAttr("INum", nUniqueBoltNumber.ToString());
                    attrSet.AddAttr("IPNum", nUniqueBoltNumber.ToString());
                }

                // The external values are added only inside the DSTV branch; outside it,
                // fillAttributes adds none of them.
                attrSet.AddAttr("IExternal1", myItem.External[0]);
                attrSet.AddAttr("IExternal2", myItem.External[1]);
                attrSet.AddAttr("IExternal3", myItem.External[2]);
                attrSet.AddAttr("IExternal4", myItem.External[3]);

            }

        }
    }

    /// <summary>
    /// A shop bolt item whose fillAttributes only forwards to the base, so it behaves exactly like
    /// BomLogicItemBolt.
    /// </summary>
    public class BomLogicItemBoltShop : BomLogicItemBolt
    {
        //===========================================================
        public BomLogicItemBoltShop(LogicItemType nType, BomItem bomItem)
            : base(nType, bomItem)
        {
        }

        public override void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
        {
            base.fillAttributes(ref attrSet, ref bomUnits);
        }
    }

    /// <summary>
    /// A site bolt item that adds nothing; writeDstv uses the item type, not this class, to choose
    /// the site tags.
    /// </summary>
    public class BomLogicItemBoltSite : BomLogicItemBolt
    {
        //===========================================================
        public BomLogicItemBoltSite(LogicItemType nType, BomItem bomItem) : base(nType, bomItem)
        {
        }
    }
}
