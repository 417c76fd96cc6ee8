/*
 * A report line starts from one BomItem and copies its quantity and unit weights. Equal items are
 * merged through cumulate. Then calculateQuantities and calculateWeights must run in that order,
 * because the group weights read m_nGroupQuantity. writeXml emits the data-source values as
 * invariant numbers in internal units and adds totals to the parent group's summary.
 * fillAttributes puts the same values, formatted in report units, into a BomLogicAttributeSet,
 * which DSTV tags then read through EvaluateDstvTagItem, falling back along the parent chain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// A report line: one extract item, or equal items cumulated, with the quantities and weights
    /// the report shows. Derived classes add the values of their object type.
    /// </summary>
    public class BomLogicItem
    {
        public BomItem m_myItem;
        protected LogicItemType m_nType;
        public long m_nQuantity;
        public long m_nGroupQuantity;
        /// <summary>
        /// Defaults to 1, so the group quantity equals the line quantity unless a main part
        /// multiplier is set.
        /// </summary>
        public long m_nMainPartQuantity = 1;
        public long m_nExplicitQuantity;
        public long m_nDstvItemOrder;
        public double m_dfWeight;
        public double m_dfTotalWeight;
        public double m_dfTotalExactWeight;
        public double m_dfGroupWeight;
        public double m_dfGroupExactWeight;
        public double m_dfExactWeight;
        public double m_sawLength;
        public double m_area;
        /// <summary>
        /// A root set with no parent, holding the evaluated mapping values that writeXml emits.
        /// </summary>
        public BomLogicAttributeSet m_EvaluatedMappingAttrs = new BomLogicAttributeSet(null);

        public BomLogicItem(LogicItemType nType, BomItem bomItem)
        {
            m_nType = nType;
            m_myItem = bomItem;
            m_nQuantity = bomItem.Quantity;
            m_dfWeight = bomItem.Weight;
            m_dfExactWeight = bomItem.ExactWeight;
        }

        public LogicItemType getType() => m_nType;
        public BomItem getItem() => m_myItem;

        /// <summary>True when the item's main part is not a physical part.</summary>
        public bool isFromImmaterialMainpart()
        {
            // An unknown main part id gives null, so the result is false.
            BomMainPart mp = BomModelExtractRepr.getMainPartWithId(m_myItem.MainPartId);
            return mp != null && mp.IsImmaterial;
        }

        /// <summary>Quantity over all copies of the main part.</summary>
        public virtual void calculateQuantities()
        {
            // With 3 pieces per main part and 4 copies of the main part, the group quantity is 12.
            m_nGroupQuantity = m_nQuantity * m_nMainPartQuantity;
        }

        /// <summary>Weights from the unit weights and the quantities.</summary>
        internal void calculateWeights()
        {
            // With a unit weight of 2.5 and quantities 3 and 12, the total is 7.5 and the group
            // weight is 30.
            m_dfTotalWeight = m_dfWeight * m_nQuantity;
            m_dfTotalExactWeight = m_dfExactWeight * m_nQuantity;
            m_dfGroupWeight = m_dfWeight * m_nGroupQuantity;
            m_dfGroupExactWeight = m_dfExactWeight * m_nGroupQuantity;
        }

        /// <summary>Adds an equal item: its quantity, its weight and its ids.</summary>
        public virtual void cumulate(BomLogicItem other)
        {
            // a summary line joins parts of other weights: its unit weights become their mean, so that its totals are their sums
            long quantity = m_nQuantity + other.m_nQuantity;
            // Skipped when the quantities sum to zero, which would divide by zero, and when the
            // weights already match. With 2 at 10 and 3 at 15, the mean is (20 + 45) / 5 = 13, and
            // 13 × 5 keeps the total of 65.
            if (quantity != 0 && (other.m_dfWeight != m_dfWeight || other.m_dfExactWeight != m_dfExactWeight))
            {
                m_dfWeight = (m_dfWeight * m_nQuantity + other.m_dfWeight * other.m_nQuantity) / quantity;
                m_dfExactWeight = (m_dfExactWeight * m_nQuantity + other.m_dfExactWeight * other.m_nQuantity) / quantity;
            }
            // Updated only after the mean, which needs the old quantity.
            m_nQuantity = quantity;
            // The other item's ids are appended after a comma, for example "4" and "9" give "4,9".
            if (!string.IsNullOrEmpty(other.m_myItem.UpdReqUsedIds))
                m_myItem.UpdReqUsedIds += "," + other.m_myItem.UpdReqUsedIds;
        }

        /// <summary>Writes the values every item has; numbers invariant, in internal units.</summary>
        public virtual void writeXml(ref XmlTextWriter writer, ref LogicSummaryInfo ParentInfo)
        {
            BomItem it = m_myItem;
            writer.WriteElementString("id", it.Id);
            writer.WriteElementString("IName", it.Name);
            writer.WriteElementString("IClass", it.ItemClass);
            writer.WriteElementString("INum", it.Num);
            writer.WriteElementString("IPNum", BomModelExtractRepr.PosNumOf(it));
            // "" when the main part is not found.
            writer.WriteElementString("IMainPartNum", BomModelExtractRepr.getMainPartWithId(it.MainPartId)?.Num ?? "");
            writer.WriteElementString("IMaterial", it.Material);
            writer.WriteElementString("ICoating", it.Coating);
            writer.WriteElementString("IStandard", it.Standard);
            writer.WriteElementString("IIsMP", it.IsMainPart ? "1" : "0");
            // XmlConvert writes invariant culture text, whatever the host's locale.
            writer.WriteElementString("ILength", XmlConvert.ToString(it.Length));
            writer.WriteElementString("IQuantity", m_nQuantity.ToString());
            writer.WriteElementString("IGlobalQuantity", m_nGroupQuantity.ToString());
            writer.WriteElementString("IWeight", XmlConvert.ToString(m_dfWeight));
            writer.WriteElementString("IExactWeight", XmlConvert.ToString(m_dfExactWeight));
            writer.WriteElementString("ITotalWeight", XmlConvert.ToString(m_dfTotalWeight));
            writer.WriteElementString("ITotalExactWeight", XmlConvert.ToString(m_dfTotalExactWeight));
            writer.WriteElementString("IGlobalWeight", XmlConvert.ToString(m_dfGroupWeight));
            writer.WriteElementString("IGlobalExactWeight", XmlConvert.ToString(m_dfGroupExactWeight));
            writer.WriteElementString("IPaint", XmlConvert.ToString(it.Paint));
            // Paint totals are derived from the unit paint and the quantities, not stored on the
            // line.
            writer.WriteElementString("ITotalPaint", XmlConvert.ToString(it.Paint * m_nQuantity));
            writer.WriteElementString("IGlobalPaint", XmlConvert.ToString(it.Paint * m_nGroupQuantity));
            for (int i = 0; i < 4; i++)
                writer.WriteElementString("IExternal" + (i + 1), it.External[i]);
            writer.WriteElementString("UpdReqUsedIds", it.UpdReqUsedIds);
            writer.WriteElementString("IJointName", it.JointName);
            for (int i = 1; i <= 10; i++)
                writer.WriteElementString("IUserAttr" + i, it.getUserAttrList(i));
            foreach (var attrs in m_EvaluatedMappingAttrs.getDictionary())
                writer.WriteElementString(attrs.Key.Replace("#", "XXX"), attrs.Value.ToString());
            // Adds this line's values to the parent group's summary under the same names as the
            // elements.
            ParentInfo.AddChildValue("IQuantity", m_nQuantity);
            ParentInfo.AddChildValue("IWeight", m_dfWeight);
            ParentInfo.AddChildValue("ITotalWeight", m_dfTotalWeight);
            ParentInfo.AddChildValue("ITotalExactWeight", m_dfTotalExactWeight);
            ParentInfo.AddChildValue("IGlobalWeight", m_dfGroupWeight);
            ParentInfo.AddChildValue("IGlobalQuantity", (double)m_nGroupQuantity);
        }

        /// <summary>Items without DSTV lines of their own write nothing.</summary>
        public virtual void writeDstv(ref string writer, BomLogicAttributeSet parentAttrs, ref BomUnits bomUnits, ref BomDstvTemplate _dstvTemplate)
        {
        }

        /// <summary>The values every item has, formatted in the report's units.</summary>
        public virtual void fillAttributes(ref BomLogicAttributeSet attrSet, ref BomUnits bomUnits)
        {
            BomItem it = m_myItem;
            attrSet.AddAttr("id", it.Id);
            attrSet.AddAttr("IName", it.Name);
            attrSet.AddAttr("IClass", it.ItemClass);
            attrSet.AddAttr("INum", it.Num);
            attrSet.AddAttr("IPNum", BomModelExtractRepr.PosNumOf(it));
            // IOrder comes from m_nDstvItemOrder, which is 0 unless set.
            attrSet.AddAttr("IOrder", m_nDstvItemOrder.ToString());
            attrSet.AddAttr("IMaterial", it.Material);
            attrSet.AddAttr("ICoating", it.Coating);
            attrSet.AddAttr("IStandard", it.Standard);
            attrSet.AddAttr("ILength", bomUnits.astUnitOfDistance.GetDisplayString(it.Length, bomUnits.TrimLastZeros, false));
            // Quantities are stored as numbers. EvaluateDstvTagItem later turns them into
            // invariant text.
            attrSet.AddAttr("IQuantity", m_nQuantity);
            attrSet.AddAttr("IGlobalQuantity", m_nGroupQuantity);
            attrSet.AddAttr("IWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("ITotalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfTotalWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IGlobalWeight", bomUnits.astUnitOfWeight.GetDisplayString(m_dfGroupWeight, bomUnits.TrimLastZeros, false));
            attrSet.AddAttr("IPaint", bomUnits.astUnitOfArea.GetDisplayString(it.Paint, bomUnits.TrimLastZeros, false));
            for (int i = 0; i < 4; i++)
                attrSet.AddAttr("IExternal" + (i + 1), it.External[i]);
            for (int i = 1; i <= 10; i++)
                attrSet.AddAttr("IUserAttr" + i, it.getUserAttrList(i));
        }
    }

    /// <summary>
    /// Named values of one report line, looked up in its parent set (the main part's, the header's)
    /// when missing. Records which tokens DSTV tags read.
    /// </summary>
    public class BomLogicAttributeSet
    {
        readonly BomLogicAttributeSet m_parent;
        readonly Dictionary<string, object> m_attrs = new Dictionary<string, object>();
        public ArrayList EvaluatedDstvTokens = new ArrayList();

        public BomLogicAttributeSet(BomLogicAttributeSet parent) { m_parent = parent; }

        /// <summary>
        /// Null is stored as "", so GetAttr returns null only for a name missing from the whole
        /// chain. AddAttr and SetAttr both overwrite an existing value.
        /// </summary>
        public void AddAttr(string name, object value) => m_attrs[name] = value ?? "";
        public void SetAttr(string name, object value) => m_attrs[name] = value ?? "";
        public Dictionary<string, object> getDictionary() => m_attrs;
        /// <summary>
        /// Searches this set first and then each parent in turn.
        /// </summary>
        public bool Contains(string name) => m_attrs.ContainsKey(name) || (m_parent != null && m_parent.Contains(name));

        public object GetAttr(string name)
        {
            // An own value shadows any parent value of the same name.
            if (m_attrs.TryGetValue(name, out object v)) return v;
            return m_parent?.GetAttr(name);
        }

        /// <summary>The names of all values, own first, then the parents'.</summary>
        public void FillTokens(out DSCROOTSCOMLib.GenericString tokens)
        {
            tokens = new DSCROOTSCOMLib.GenericString();
            // Walks from this set up to the root. A name is added only when IndexOf does not find
            // it already, so each name appears once, at its nearest level.
            for (BomLogicAttributeSet s = this; s != null; s = s.m_parent)
                foreach (string name in s.m_attrs.Keys)
                    if (tokens.IndexOf(name) < 0) tokens.Add(name);
        }

        /// <summary>
        /// The value of the tag's token, cut or padded to the tag's length; an empty value is " "
        /// when putSpaceForEmpty. A token not in the list gives an empty value.
        /// </summary>
        public string EvaluateDstvTagItem(ref DSCROOTSCOMLib.GenericString tokens, ref DSCROOTSCOMLib.DstvTag tag, bool putSpaceForEmpty)
        {
            string value = "";
            // A token missing from the list gives "", even when the set holds a value for it.
            if (tokens.IndexOf(tag.Token) >= 0)
            {
                value = System.Convert.ToString(GetAttr(tag.Token), System.Globalization.CultureInfo.InvariantCulture) ?? "";
                // Each token read is recorded once.
                if (!EvaluatedDstvTokens.Contains(tag.Token)) EvaluatedDstvTokens.Add(tag.Token);
            }
            if (tag.Length > 0)
                value = value.Length > tag.Length ? value.Substring(0, tag.Length) : value.PadRight(tag.Length);
            // The value can only still be empty here when the tag has no length, because padding
            // makes it non-empty otherwise.
            if (value.Length == 0 && putSpaceForEmpty)
                value = " ";
            return value;
        }
    }
}
