/*
 * Wraps each Object element of the model extract as a BomItem, or as a subclass for its object
 * type. The constructor copies every XML attribute into a case-insensitive dictionary, and each
 * typed property reads from it on demand through S (text, "" when absent) or D (an
 * invariant-culture number with a fallback). Main parts, assemblies and bolt connections are
 * separate holder classes that link items by id. Quantity and UpdReqUsedIds are the only values
 * set at construction that can change later; UpdReqUsedIds grows when report lines cumulate items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// One object of the model extract: an Object element whose attributes hold the object's values
    /// (Id, Type, Name, Num, MainPartId, Quantity, Weight, ...). The typed properties read them.
    /// </summary>
    public class BomItem
    {
        /// <summary>
        /// Case-insensitive keys, so "weight" and "Weight" are one value. A later attribute
        /// overwrites an earlier one that differs only in case.
        /// </summary>
        protected readonly Dictionary<string, string> m_attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static BomSorting SPSorting = new BomSorting(null, false);
        public static BomSorting DSorting = new BomSorting(null, true);

        /// <summary>
        /// Filled by fillLexSort, with one value per key of the sorting.
        /// </summary>
        public string[] strLexSort;
        public bool m_bQuantityIsUsedAsSPQuantInModel;
        public string SummaryName;

        public BomItem(XmlElement element)
        {
            foreach (XmlAttribute a in element.Attributes)
                m_attrs[a.Name] = a.Value;
            // Always four entries, "" when absent, because the writers index 0 to 3 without
            // checks.
            External = new string[] { S("External1"), S("External2"), S("External3"), S("External4") };
            // Starts as the item's own id. cumulate appends the ids of merged items, separated by
            // commas.
            UpdReqUsedIds = Id;
            // Defaults to 1 when absent or unparsable. The cast truncates, so "2.7" gives 2.
            Quantity = (int)D("Quantity", 1);
            // True when the item has no main part id.
            m_bQuantityIsUsedAsSPQuantInModel = string.IsNullOrEmpty(MainPartId);
        }

        public string S(string name) => m_attrs.TryGetValue(name, out string v) ? v : "";
        /// <summary>
        /// Invariant culture makes "1.5" parse the same in every locale. "1,5" or "" gives the
        /// fallback.
        /// </summary>
        public double D(string name, double fallback = 0) =>
            double.TryParse(S(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : fallback;

        public string Id => S("Id");
        public string Name => S("Name");
        public string Num => S("Num");
        /// <summary>
        /// Falls back to Num when PosNum is absent or empty.
        /// </summary>
        public string PosNum => S("PosNum").Length > 0 ? S("PosNum") : Num;
        public string ItemClass => S("Type");
        public string MainPartId => S("MainPartId");
        /// <summary>
        /// A main part either has MainPart set to "1" or its own id equals its MainPartId. An empty
        /// id never matches.
        /// </summary>
        public bool IsMainPart => S("MainPart") == "1" || (Id.Length > 0 && Id == MainPartId);
        public string NCFile => S("NCFile");
        public string[] External { get; }
        public string UpdReqUsedIds { get; set; }
        public string JointName => S("JointName");
        public string Assembly => S("Assembly");
        public string Material => S("Material");
        public string Coating => S("Coating");
        public string Standard => S("Standard");
        public string Annotation => S("Annotation");
        public string Commodity => S("Commodity");
        public string Denotation => S("Denotation");
        public double Length => D("Length");
        public double Weight => D("Weight");
        /// <summary>
        /// Falls back to Weight when ExactWeight is absent.
        /// </summary>
        public double ExactWeight => D("ExactWeight", Weight);
        public double Paint => D("Paint");
        public int Quantity { get; set; }
        /// <summary>
        /// Reads UserAttr1, UserAttr2, ... by number.
        /// </summary>
        public string getUserAttrList(int i) => S("UserAttr" + i.ToString(CultureInfo.InvariantCulture));

        /// <summary>The sort key values in the order of the sorting's keys.</summary>
        public void fillLexSort(BomSorting sorting, Func<string, string> valueOf)
        {
            // Slot i holds valueOf(Keys[i]), so items can be compared key by key in the sorting's
            // order.
            strLexSort = new string[sorting.Keys.Count];
            for (int i = 0; i < strLexSort.Length; i++)
                strLexSort[i] = valueOf(sorting.Keys[i]);
        }
    }

    public class BomBeamItem : BomItem
    {
        public BomBeamItem(XmlElement e) : base(e) { }
        /// <summary>
        /// SawLength and SysLength fall back to Length when absent.
        /// </summary>
        public double SawLength => D("SawLength", Length);
        public string webSawCutBitmapFilename => S("WebSawCut");
        public string flageSawCutBitmapFilename => S("FlangeSawCut");
        public double SysLength => D("SysLength", Length);
        public double AngleX1 => D("AngleX1");
        public double AngleY1 => D("AngleY1");
        public double AngleX2 => D("AngleX2");
        public double AngleY2 => D("AngleY2");
        public double Radius => D("Radius");
        public double MetreWeight => D("MetreWeight");
        public double MetrePaint => D("MetrePaint");
        public string BevelledNote => S("BevelledNote");
        public double Ef => D("Ef");
        public double Ew => D("Ew");
        public double Df => D("Df");
        public double Dw => D("Dw");
        public double Bf => D("Bf");
        public double Bw => D("Bw");
        public double Cf => D("Cf");
        public double Cw => D("Cw");
    }

    public class BomBentBeamItem : BomItem
    {
        public BomBentBeamItem(XmlElement e) : base(e) { }
        public double SysLength => D("SysLength", Length);
        public double BentRadius => D("Radius");
        public double MetreWeight => D("MetreWeight");
        public double MetrePaint => D("MetrePaint");
    }

    public class BomCompoundBeamItem : BomBeamItem
    {
        public BomCompoundBeamItem(XmlElement e) : base(e) { }
        public string behavior => S("Behavior");
    }

    public class BomPlateItem : BomItem
    {
        public BomPlateItem(XmlElement e) : base(e) { }
        public double Thickness => D("Thickness");
        public double Width => D("Width");
        public double Area1 => D("Area");
        public double ContourLength => D("ContourLength");
    }

    public class BomGratingItem : BomPlateItem
    {
        public BomGratingItem(XmlElement e) : base(e) { }
        public string BarGratingSeries => S("BarGratingSeries");
        public string BearingBarThicknessName => S("BearingBarThickness");
        public string BearingBarWidthName => S("BearingBarWidth");
        public string CrossBarName => S("CrossBar");
        public string ProductName => S("Product");
        public string ConnectorName => S("Connector");
        /// <summary>
        /// The cast truncates a fractional count.
        /// </summary>
        public int totalNumberOfGratingConnectors => (int)D("ConnectorQuantity");
        public double EDValue => D("EDValue");
        public double WidthExtensionLeft => D("WidthExtensionLeft");
        public double WidthExtensionRight => D("WidthExtensionRight");
        public double BarSpacing => D("BarSpacing");
        public double CrossBarSpacing => D("CrossBarSpacing");
        public double BarQuantity => D("BarQuantity");
        public double CrossBarQuantity => D("CrossBarQuantity");
        public double ExactPaintArea => D("ExactPaintArea");
    }

    public class BomBoltItem : BomItem
    {
        public BomBoltItem(XmlElement e) : base(e)
        {
            connectedElements = new BomBoltConnectedElements(e);
        }
        public string SetName => S("Set");
        public string NameBolt => S("ScrewName");
        public double Diameter => D("Diameter");
        /// <summary>
        /// -1 marks an absent length, unlike the connector pattern's 0. Two bolts without a length
        /// are therefore still equal in isEqualTo.
        /// </summary>
        public double BoltLength => D("Length", -1.0);
        public double Radius => D("Radius");
        public string MaterialName => Material;
        public string CoatingName => Coating;
        public string ConnectedMainparts => S("ConnectedMainparts");
        /// <summary>
        /// Only Site exactly "1" means a site bolt. A missing attribute counts as a shop bolt.
        /// </summary>
        public bool ShopBolt => S("Site") != "1";
        public BomBoltConnectedElements connectedElements;
        public bool isExplodable() => S("Exploded") == "1";

        /// <summary>Same bolt: same set, standard, diameter, length, material and coating.</summary>
        public bool isEqualTo(BomBoltItem other) =>
            SetName == other.SetName && Standard == other.Standard && Diameter == other.Diameter &&
            BoltLength == other.BoltLength && Material == other.Material && Coating == other.Coating;
    }

    public class BomAnchorItem : BomBoltItem
    {
        public BomAnchorItem(XmlElement e) : base(e) { }
        public double UnfoldedLength => D("UnfoldedLength");
    }

    public class BomConnectorPatternItem : BomItem
    {
        public BomConnectorPatternItem(XmlElement e) : base(e) { }
        public string DStV => S("DStV");
        public string StandardKey => Standard;
        public string NameBolt => S("ScrewName");
        public double Diameter => D("Diameter");
        public double BoltLength => D("Length");
        public double Radius => D("Radius");
        public string MaterialName => Material;
        public string CoatingName => Coating;
    }

    public class BomDetailObject : BomItem
    {
        public BomDetailObject(XmlElement e) : base(e) { }
        public string Title => S("Title");
        public string DetailScale => S("Scale");
        public string Status => S("Status");
        public string ChangedOn => S("ChangedOn");
        public string DrawingTypeName => S("DrawingType");
        public string DrawingStyle => S("DrawingStyle");
        public string ProcessName => S("ProcessName");
        /// <summary>
        /// Null when the attribute is absent and "" when it is present but empty, so callers can
        /// tell the two cases apart.
        /// </summary>
        public string ObjectMPNum => m_attrs.ContainsKey("ObjectMPNum") ? S("ObjectMPNum") : null;
        public string ObjectSPNum => m_attrs.ContainsKey("ObjectSPNum") ? S("ObjectSPNum") : null;
        public string ParentDrawingName => S("DrawingName");
        public string ParentDrawingNumber => S("DrawingNumber");
    }

    /// <summary>A main part with the parts attached to it; equal main parts (same number) are counted.</summary>
    public class BomMainPart
    {
        public static BomSorting MPSorting = new BomSorting(null, true);
        /// <summary>
        /// BasePart starts as the main item's id.
        /// </summary>
        public BomMainPart(BomItem item) { MainItem = item; BasePart = item.Id; }
        public BomItem MainItem { get; }
        public string BasePart;
        public string Num => MainItem.Num;
        public string Name => MainItem.Name;
        public string Assembly => MainItem.Assembly;
        /// <summary>
        /// Starts at 1 and counts the equal main parts that share this number.
        /// </summary>
        public int Quantity = 1;
        public List<string> m_strAttachedPartsIDs = new List<string>();
        public List<BomItem> Parts = new List<BomItem>();
        /// <summary>Parts of the further main parts with this number.</summary>
        public List<BomItem> CopyParts = new List<BomItem>();
        public string[] m_strMPLexSort;
        /// <summary>
        /// True only when the main item's Immaterial attribute is "1".
        /// </summary>
        public bool IsImmaterial => MainItem.S("Immaterial") == "1";
    }

    /// <summary>An assembly (lot) and its main parts.</summary>
    public class BomAssembly
    {
        public BomAssembly(string name) { Name = name; }
        public string Name { get; }
        public List<BomMainPart> MainParts = new List<BomMainPart>();
    }

    /// <summary>A part a bolt connects: its own id (SpId) and its main part's id (MpId).</summary>
    public class BomBoltConnectedElement
    {
        public BomBoltConnectedElement(string spId, string mpId) { SpId = spId; MpId = mpId; }
        public string SpId { get; }
        public string MpId { get; }
    }

    /// <summary>The parts a bolt connects, from its Connected attribute "sp:mp,sp:mp".</summary>
    public class BomBoltConnectedElements
    {
        public List<BomBoltConnectedElement> Elements { get; } = new List<BomBoltConnectedElement>();

        public BomBoltConnectedElements(XmlElement e)
        {
            // Entries are split on commas, with empty entries dropped, and then on ':'. "12:5,7"
            // gives the pairs (12,5) and (7,7), because an id without a colon serves as both SpId
            // and MpId. A missing attribute gives an empty list.
            foreach (string pair in e.GetAttribute("Connected").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] ids = pair.Split(':');
                Elements.Add(new BomBoltConnectedElement(ids[0], ids.Length > 1 ? ids[1] : ids[0]));
            }
        }

        /// <summary>
        /// "" when the bolt connects nothing.
        /// </summary>
        public string getFirstMainpartId() => Elements.Count > 0 ? Elements[0].MpId : "";
    }
}
