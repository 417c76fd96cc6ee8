/*
 * Turns a model extract XML into report data. FillModelExtractRepr loads the header attributes,
 * the selected handles and the objects into static lists and links each item to its main part. It
 * must run first, because every other method reads that shared static state. WriteXml then builds
 * a tree of assemblies, main parts and groups, whose lines cumulate equal items, and writes that
 * tree as the report XML. writeDstv instead walks the main parts by number and appends DSTV text
 * lines for each item, and the template type stored at fill time decides the tree shape and
 * element names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// The model extract as the report sees it. FillModelExtractRepr reads the extract
    /// (ModelExtract/Header attributes, Selection/Handle, Objects/Object elements); WriteXml groups and
    /// counts the items and writes the report data file, report/header + assembly/mainpart/group/item;
    /// writeDstv writes the DSTV lines instead.
    /// </summary>
    public static class BomModelExtractRepr
    {
        /// <summary>
        /// Handle texts of the selected objects; each fill puts a new list here rather than
        /// clearing the old one.
        /// </summary>
        public static List<string> m_SelectionObjs = new List<string>();
        /// <summary>
        /// One entry per main-part item, created during the fill; getMainPartWithId searches it by
        /// base part id.
        /// </summary>
        public static List<BomMainPart> MainParts = new List<BomMainPart>();
        /// <summary>
        /// Every object of the extract in document order, as built by CreateItem.
        /// </summary>
        static List<BomItem> s_items = new List<BomItem>();
        /// <summary>
        /// Header attributes as name/value pairs in document order; they become the header elements
        /// of the XML and the DSTV header tokens.
        /// </summary>
        static readonly List<KeyValuePair<string, string>> s_header = new List<KeyValuePair<string, string>>();
        static eTemplateType s_type = eTemplateType.kNormal;
        static bool s_assemblyLevel = true;
        static bool s_useIPNumFromMp;
        /// <summary>
        /// Summary name patterns per item kind; "%IName" gives each item its own name.
        /// </summary>
        static string s_sumBeam = "%IName", s_sumPlate = "%IName", s_sumGrating = "%IName";
        /// <summary>
        /// Template mappings; MakeLines casts each value to string, so every value must be a
        /// string.
        /// </summary>
        static Dictionary<string, object> s_mappings = new Dictionary<string, object>();

        public static void FillModelExtractRepr(string extractPath, XmlDocument modelXml, int presentItemMask, eTemplateType templateType,
            bool assemblyLevelPresent, bool useIPNumFromMp, string sumBeam, string sumPlate, string sumGrating,
            ref Dictionary<string, object> templateMappings, string tag)
        {
            // The options are kept in static fields because BuildTree, MakeLines and the writers
            // read them later without parameters.
            s_type = templateType;
            s_assemblyLevel = assemblyLevelPresent;
            s_useIPNumFromMp = useIPNumFromMp;
            s_sumBeam = sumBeam; s_sumPlate = sumPlate; s_sumGrating = sumGrating;
            s_mappings = templateMappings;
            // These lists are replaced by new ones, while the readonly header list is cleared in
            // place.
            m_SelectionObjs = new List<string>();
            MainParts = new List<BomMainPart>();
            s_items = new List<BomItem>();
            s_header.Clear();
            // The file is read only when the given document is still empty, so a caller may pass
            // an already loaded extract, and extractPath is then ignored.
            if (modelXml.DocumentElement == null)
                modelXml.Load(extractPath);

            // Without a Header element the header simply stays empty.
            if (modelXml.SelectSingleNode("/ModelExtract/Header") is XmlElement header)
                foreach (XmlAttribute a in header.Attributes)
                    s_header.Add(new KeyValuePair<string, string>(a.Name, a.Value));
            foreach (XmlNode handle in modelXml.SelectNodes("/ModelExtract/Selection/Handle"))
                m_SelectionObjs.Add(handle.InnerText);
            foreach (XmlElement e in modelXml.SelectNodes("/ModelExtract/Objects/Object"))
                s_items.Add(CreateItem(e));
            // Main parts are collected in a pass of their own first, so the next pass finds an
            // item's main part whatever the document order of the two.
            foreach (BomItem item in s_items)
                if (item.IsMainPart) MainParts.Add(new BomMainPart(item));
            foreach (BomItem item in s_items)
            {
                // Items whose main part id is empty or matches no main part join no main part:
                // flat lists and the DSTV leftovers still include them, but assembly lists do not.
                BomMainPart mp = getMainPartWithId(item.MainPartId);
                if (mp == null) continue;
                mp.Parts.Add(item);
                // The base item is put in Parts but is not counted as attached; if the base item
                // and two other items name this main part, Parts holds 3 items and the attached
                // ids 2.
                if (item.Id != mp.BasePart) mp.m_strAttachedPartsIDs.Add(item.Id);
            }
        }

        /// <summary>
        /// Picks the item class from the Type attribute; related types share a class, so Wall, Slab
        /// and FootingIsolated are all read as plates, and any unknown type becomes a plain
        /// BomItem.
        /// </summary>
        static BomItem CreateItem(XmlElement e)
        {
            switch (e.GetAttribute("Type"))
            {
                case "Beam": case "ConcreteBeam": case "TimberBeam": return new BomBeamItem(e);
                case "BentBeam": case "ConcreteBeamBent": return new BomBentBeamItem(e);
                case "CompoundBeam": return new BomCompoundBeamItem(e);
                case "Plate": case "FoldedPlate": case "Wall": case "Slab": case "FootingIsolated": return new BomPlateItem(e);
                case "Grating": return new BomGratingItem(e);
                case "Bolt": return new BomBoltItem(e);
                case "Anchor": return new BomAnchorItem(e);
                case "Connector": return new BomConnectorPatternItem(e);
                case "Detail": return new BomDetailObject(e);
                default: return new BomItem(e);
            }
        }

        /// <summary>
        /// Picks the logic item by ItemClass, which splits more finely than CreateItem: Wall, Slab
        /// and FootingIsolated each get their own logic type although they share one item class.
        /// </summary>
        static BomLogicItem CreateLogicItem(BomItem item)
        {
            // Only a Site value of exactly "1" makes bolts and anchors site items; any other
            // value, empty included, makes them shop items.
            bool site = item.S("Site") == "1";
            switch (item.ItemClass)
            {
                case "Beam": return new BomLogicItemBeam(LogicItemType.kBeam, item);
                case "ConcreteBeam": return new BomLogicItemConcreteBeam(LogicItemType.kConcreteBeam, item);
                case "TimberBeam": return new BomLogicItemTimberBeam(LogicItemType.kTimberBeam, item);
                case "BentBeam": case "ConcreteBeamBent": return new BomLogicItemBeamBent(LogicItemType.kBeamBent, item);
                case "CompoundBeam": return new BomLogicItemBeamCompound(LogicItemType.kBeamCompound, item);
                case "Plate": case "FoldedPlate": return new BomLogicItemPlate(LogicItemType.kPlate, item);
                case "Wall": return new BomLogicItemWall(LogicItemType.kWall, item);
                case "Slab": return new BomLogicItemSlab(LogicItemType.kSlab, item);
                case "FootingIsolated": return new BomLogicItemFootingIsolated(LogicItemType.kFootingIsolated, item);
                case "Grating": return new BomLogicItemGrating(LogicItemType.kGrating, item);
                case "Bolt": return site ? new BomLogicItemBoltSite(LogicItemType.kBoltSite, item) : (BomLogicItem)new BomLogicItemBoltShop(LogicItemType.kBoltShop, item);
                case "Anchor": return site ? new BomLogicItemAnchorSite(LogicItemType.kAnchorSite, item) : (BomLogicItem)new BomLogicItemAnchorShop(LogicItemType.kAnchorShop, item);
                case "Connector": return new BomLogicItemConnectorPattern(LogicItemType.kConnectorPattern, item);
                case "Detail": return new BomLogicItemDetail(LogicItemType.kDetail, item);
                case "DetailDrawing": return new BomLogicItemDetailDrawing(LogicItemType.kDetailDrawing, item);
                default: return new BomLogicItemArticle(LogicItemType.kArticle, item);
            }
        }

        public static void SetTemplateName(string name)
        {
            // Removing first keeps a single TemplateName entry however often this is called; the
            // entry moves to the end of the header, and null is stored as an empty value.
            s_header.RemoveAll(kv => kv.Key == "TemplateName");
            s_header.Add(new KeyValuePair<string, string>("TemplateName", name ?? ""));
        }

        public static bool IsDstvTemplate() => s_type == eTemplateType.kDstv;
        public static bool isTemplateStructured() => s_type == eTemplateType.kStructuredList || s_type == eTemplateType.kMainPartsList;
        /// <summary>
        /// The main-part level exists for every assembly list type, and the assembly level also
        /// needs the flag passed at fill time.
        /// </summary>
        public static bool isMainPartLevelPresent() => IsAssemblyList;
        public static bool isAssemblyLevelPresent() => IsAssemblyList && s_assemblyLevel;

        /// <summary>
        /// Any type not listed here, summary lists among them, takes BuildTree's flat branch with
        /// one unnamed assembly and main part.
        /// </summary>
        static bool IsAssemblyList => s_type == eTemplateType.kGeneralList || s_type == eTemplateType.kStructuredList || s_type == eTemplateType.kMainPartsList
            || s_type == eTemplateType.kCompoundBeamsList || s_type == eTemplateType.kGeneralPartsList || s_type == eTemplateType.kDerivedDocumentsStructuredList;

        static bool IsSummaryList => s_type == eTemplateType.kSummaryList || s_type == eTemplateType.kSummaryTypesList;

        /// <summary>
        /// Null or empty ids give null without a search; otherwise the result is the first main
        /// part whose base part equals id, or null.
        /// </summary>
        public static BomMainPart getMainPartWithId(string id) => string.IsNullOrEmpty(id) ? null : MainParts.Find(mp => mp.BasePart == id);

        /// <summary>The position number shown: the main part's number when the template asks for it (NodesD key IPNUM).</summary>
        internal static string PosNumOf(BomItem item) => s_useIPNumFromMp && getMainPartWithId(item.MainPartId) != null ? getMainPartWithId(item.MainPartId).Num : item.PosNum;

        /// <summary>Summary names of the items from the template's patterns: "%IName %IThickness" takes the item's Name and Thickness.</summary>
        public static void FillSummaryNameForGlobalObjects(ref BomUnits bomUnits)
        {
            // Sets SummaryName on every item; run it before WriteXml for summary lists, because
            // LineKey groups their lines by this name.
            foreach (BomItem item in s_items)
            {
                // Types are tested in this order and the first match picks the pattern; any other
                // item uses "%IName".
                string pattern = item is BomGratingItem ? s_sumGrating : item is BomPlateItem ? s_sumPlate : item is BomBeamItem ? s_sumBeam : "%IName";
                // Each "%" with an optional "I" is replaced by the item field named by the word
                // characters after it, so "%IName x %ILength" with Name "HEA200" and Length "3000"
                // gives "HEA200 x 3000"; a null pattern gives an empty name, and Trim drops spaces
                // left at either end by empty fields.
                item.SummaryName = Regex.Replace(pattern ?? "", @"%I?(\w+)", m => item.S(m.Groups[1].Value)).Trim();
            }
        }

        /// <summary>Raw value of a sort key: INum reads Num, ILength reads Length.</summary>
        static string SortValue(BomItem item, string key)
        {
            // INum and IName read the item's own properties instead of the field lookup.
            if (key == "INum" || key == "IName") return key == "INum" ? item.Num : item.Name;
            return item.S(key.StartsWith("I") || key.StartsWith("M") ? key.Substring(1) : key);
        }

        /// <summary>Items with the same key are one report line: same class and number (summary lists: summary name).</summary>
        static string LineKey(BomItem item)
        {
            // Numbered items group by number, and unnumbered ones need equal name, length and
            // weight: two unnumbered items with "PL10", "200" and "15.7" share one line. Summary
            // lists group by summary name instead.
            string what = IsSummaryList ? item.SummaryName : item.Num.Length > 0 ? item.Num : item.Name + "|" + item.Length + "|" + item.Weight;
            // Class and Site are part of every key, so a shop bolt and a site bolt with the same
            // number stay on separate lines.
            return item.ItemClass + "|" + item.S("Site") + "|" + what;
        }

        /// <summary>Cumulates equal items into report lines and sorts them.</summary>
        static ArrayList MakeLines(IEnumerable<BomItem> items, long mainPartQuantity, IEnumerable<BomItem> copies = null)
        {
            // Lines keep the order in which their first item was met until the sort at the end.
            var lines = new ArrayList();
            var byKey = new Dictionary<string, BomLogicItem>();
            foreach (BomItem item in items)
            {
                BomLogicItem li = CreateLogicItem(item);
                // Each line carries its main part's count: flat lists pass 1, and assembly lists
                // pass the number of equal main parts.
                li.m_nMainPartQuantity = mainPartQuantity;
                foreach (var kv in s_mappings)
                {
                    string kernel = (string)kv.Value;
                    // The mapping's source field is read from the item through SortValue, mapped,
                    // and stored under the mapping's value name.
                    string source = TemplateMapping.FindMappingValue(kernel, 0);
                    li.m_EvaluatedMappingAttrs.AddAttr(kernel, TemplateMapping.Map(kernel, SortValue(item, source)));
                }
                string key = LineKey(item);
                // A later item with an existing key is cumulated into the first item's line and
                // not listed itself; only the first item of a line gets sort values.
                if (byKey.TryGetValue(key, out BomLogicItem first))
                    first.cumulate(li);
                else
                {
                    byKey.Add(key, li);
                    item.fillLexSort(BomItem.SPSorting, k => SortValue(item, k));
                    lines.Add(li);
                }
            }
            // parts of further copies of a main part are counted by the main part's quantity; the lines list their ids
            foreach (BomItem copy in copies ?? new BomItem[0])
                if (byKey.TryGetValue(LineKey(copy), out BomLogicItem line))
                    line.m_myItem.UpdReqUsedIds += "," + copy.UpdReqUsedIds;
            // Quantities and weights are computed only after every item has been cumulated, so
            // they cover the line totals.
            foreach (BomLogicItem li in lines)
            {
                li.calculateQuantities();
                li.calculateWeights();
            }
            // Sorting comes last and uses the values that fillLexSort filled for the first item of
            // each line.
            BomUtils.QSortBomLogicItems(lines, 0, lines.Count - 1);
            return lines;
        }

        /// <summary>Builds the report tree: assemblies, main parts and groups of report lines.</summary>
        static BomLogicGroupTop BuildTree()
        {
            // For flat lists, one unnamed assembly and one unnamed main part hold one group per
            // item class, with classes in order of first appearance and each line counted with
            // main part quantity 1.
            var top = new BomLogicGroupTop();
            if (!IsAssemblyList)
            {
                var assembly = new BomLogicGroup(LogicGroupType.kAssembly, "") { XmlName = "assembly" };
                var mainpart = new BomLogicGroup(LogicGroupType.kMainPart, "") { XmlName = "mainpart" };
                top.AddGroup(assembly);
                assembly.AddGroup(mainpart);
                var classes = new List<string>();
                foreach (BomItem item in s_items) if (!classes.Contains(item.ItemClass)) classes.Add(item.ItemClass);
                foreach (string cls in classes)
                {
                    var group = new BomLogicGroup(LogicGroupType.kCategAll, cls) { XmlName = "group" };
                    group.Values.Add(new KeyValuePair<string, string>("MGroup", cls));
                    foreach (BomLogicItem li in MakeLines(s_items.FindAll(i => i.ItemClass == cls), 1)) group.AddItem(li);
                    mainpart.AddGroup(group);
                }
                return top;
            }
            // equal main parts (same number) are listed once, with their count
            var distinct = new List<BomMainPart>();
            foreach (BomMainPart mp in MainParts)
            {
                // Main parts are equal when both number and assembly match: three main parts
                // numbered "12" in assembly "A" give one entry with Quantity 3, whose CopyParts
                // hold the parts of the other two.
                BomMainPart same = distinct.Find(d => d.Num == mp.Num && d.Assembly == mp.Assembly);
                if (same != null)
                {
                    same.Quantity++;
                    same.CopyParts.AddRange(mp.Parts);
                }
                else
                {
                    // Quantity and CopyParts are reset on the first of each number, so a second
                    // BuildTree over the same main parts starts counting afresh instead of adding
                    // to the last count.
                    mp.Quantity = 1;
                    mp.CopyParts.Clear();
                    // One sort value per MPSorting key is taken from the main item before
                    // QSortMainParts reads them.
                    mp.m_strMPLexSort = new string[BomMainPart.MPSorting.Keys.Count];
                    for (int i = 0; i < mp.m_strMPLexSort.Length; i++)
                        mp.m_strMPLexSort[i] = SortValue(mp.MainItem, BomMainPart.MPSorting.Keys[i]);
                    distinct.Add(mp);
                }
            }
            BomMainPart swapMp = null;
            BomUtils.QSortMainParts(distinct, 0, distinct.Count - 1, ref swapMp);
            var assemblies = new List<BomAssembly>();
            // Assemblies are formed in sorted main-part order and then sorted themselves; each
            // main part joins the assembly whose name equals its Assembly value.
            foreach (BomMainPart mp in distinct)
            {
                BomAssembly a = assemblies.Find(x => x.Name == mp.Assembly);
                if (a == null) assemblies.Add(a = new BomAssembly(mp.Assembly));
                a.MainParts.Add(mp);
            }
            BomAssembly swapA = null;
            BomUtils.QSortAssemblies(assemblies, 0, assemblies.Count - 1, ref swapA);
            foreach (BomAssembly a in assemblies)
            {
                var ag = new BomLogicGroup(LogicGroupType.kAssembly, a.Name) { XmlName = "assembly" };
                ag.Values.Add(new KeyValuePair<string, string>("MAssembly", a.Name));
                top.AddGroup(ag);
                foreach (BomMainPart mp in a.MainParts)
                {
                    var mg = new BomLogicGroup(LogicGroupType.kMainPart, mp.Num) { XmlName = "mainpart" };
                    mg.Values.Add(new KeyValuePair<string, string>("MName", mp.Name));
                    mg.Values.Add(new KeyValuePair<string, string>("MNum", mp.Num));
                    mg.Values.Add(new KeyValuePair<string, string>("MQuantity", mp.Quantity.ToString()));
                    // Counts only the attached parts of the first main part with this number, not
                    // those of its copies.
                    mg.Values.Add(new KeyValuePair<string, string>("MAttachedParts", mp.m_strAttachedPartsIDs.Count.ToString()));
                    ag.AddGroup(mg);
                    var group = new BomLogicGroup(LogicGroupType.kCategAll, mp.Num) { XmlName = "group" };
                    group.Values.Add(new KeyValuePair<string, string>("MGroup", mp.Num));
                    // the items read their main part's and assembly's fields one level up ("../MName", "../MQuantity")
                    group.Values.AddRange(mg.Values);
                    group.Values.AddRange(ag.Values);
                    // Lines are built from the first copy's parts with the main part's count, and
                    // the other copies' parts only add their ids to the matching lines.
                    foreach (BomLogicItem li in MakeLines(mp.Parts, mp.Quantity, mp.CopyParts)) group.AddItem(li);
                    mg.AddGroup(group);
                }
            }
            return top;
        }

        /// <summary>Writes the report data file (BomUtils.GetProcessXMLFullPath) and returns the report tree.</summary>
        public static BomLogicGroupTop WriteXml(ref BomUnits bomUnits)
        {
            BomLogicGroupTop top = BuildTree();
            // The output is indented UTF-8 at the process path; the using block closes the file
            // even if a write throws.
            using (var writer = new XmlTextWriter(BomUtils.GetProcessXMLFullPath(), Encoding.UTF8) { Formatting = Formatting.Indented })
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("report");
                writer.WriteStartElement("header");
                // Each header field becomes a child element named after its attribute, in header
                // order.
                foreach (var kv in s_header) writer.WriteElementString(kv.Key, kv.Value);
                writer.WriteEndElement();
                foreach (BomLogicGroup g in top.getGroups()) WriteGroup(writer, g);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return top;
        }

        static void WriteGroup(XmlTextWriter writer, BomLogicGroup group)
        {
            // A group writes its own values, then its item lines, then its child groups nested
            // inside it.
            writer.WriteStartElement(group.XmlName);
            foreach (var kv in group.Values) writer.WriteElementString(kv.Key, kv.Value);
            // Structured and main-parts lists name their item elements SItem; all other lists use
            // item.
            string itemName = isTemplateStructured() ? "SItem" : "item";
            foreach (BomLogicItem li in group.getItems())
            {
                writer.WriteStartElement(itemName);
                // The group's Summary is handed by reference to each item in turn.
                li.writeXml(ref writer, ref group.Summary);
                writer.WriteEndElement();
            }
            foreach (BomLogicGroup g in group.getGroups()) WriteGroup(writer, g);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the DSTV text: the header line, the Z line, then per main part its own line and the
        /// lines of its parts; parts without a main part come last.
        /// </summary>
        public static BomLogicGroupTop writeDstv(ref BomUnits bomUnits, ref BomDstvTemplate dstvTemplate, out string result)
        {
            result = "";
            var top = new BomLogicGroupTop();
            var headerAttrs = new BomLogicAttributeSet(null);
            foreach (var kv in s_header) headerAttrs.AddAttr(kv.Key, kv.Value);
            BomDbAccess.FillEmptyTokens(ref headerAttrs, true);
            headerAttrs.FillTokens(out DSCROOTSCOMLib.GenericString headerTokens);
            string line = "";
            foreach (DSCROOTSCOMLib.DstvTag tag in dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTag_Header))
            {
                DSCROOTSCOMLib.DstvTag t = tag;
                // Values are joined by the template separator with none before the first, so tags
                // a, b and c give "a;b;c" when the separator is ";".
                line += (line.Length > 0 ? dstvTemplate.Separator : "") + headerAttrs.EvaluateDstvTagItem(ref headerTokens, ref t, dstvTemplate.PutSpaceForEmptyValues);
            }
            result += line;
            DSCROOTSCOMLib.DstvTag[] zTags = dstvTemplate.getDstvTagAt(eDstvTemplatePart.kDstvTagZ_Header);
            if (zTags.Length > 0)
            {
                // The Z line goes on a new line, starts with "Z" and puts a separator before every
                // value, giving "Z;a;b" with the same separator.
                result += "\nZ";
                for (int i = 0; i < zTags.Length; i++)
                    result += dstvTemplate.Separator + headerAttrs.EvaluateDstvTagItem(ref headerTokens, ref zTags[i], dstvTemplate.PutSpaceForEmptyValues);
            }
            // Header tokens are added to what the static tracker already holds; only its resetAll
            // empties it.
            BomUpdReqUsedObjDataTracker.m_UsedHeaderTokens.AddRange(headerAttrs.EvaluatedDstvTokens);

            var done = new HashSet<BomItem>();
            // A copy is sorted, so MainParts keeps its order; every main part is written, equal
            // ones included, ordered by number alone because its sort values are replaced by just
            // Num.
            var mainParts = new List<BomMainPart>(MainParts);
            foreach (BomMainPart mp in mainParts)
                mp.m_strMPLexSort = new[] { mp.Num };
            BomMainPart swap = null;
            BomUtils.QSortMainParts(mainParts, 0, mainParts.Count - 1, ref swap);
            foreach (BomMainPart mp in mainParts)
            {
                var group = new BomLogicGroup(LogicGroupType.kCategAllWithSummaryDstv, mp.Num);
                top.AddGroup(group);
                var parts = new List<BomItem>(mp.Parts);
                // Moving the main item to the front writes it with order 1, and the other parts
                // follow in Parts order as 2, 3 and so on.
                parts.Remove(mp.MainItem);
                parts.Insert(0, mp.MainItem);
                long order = 0;
                foreach (BomItem item in parts)
                {
                    done.Add(item);
                    WriteDstvItem(item, ++order, group, headerAttrs, ref bomUnits, ref dstvTemplate, ref result);
                }
            }
            // Items written under no main part come last at the top level, with their own order
            // counting again from 1.
            long rest = 0;
            foreach (BomItem item in s_items)
                if (!done.Contains(item))
                    WriteDstvItem(item, ++rest, top, headerAttrs, ref bomUnits, ref dstvTemplate, ref result);
            return top;
        }

        static void WriteDstvItem(BomItem item, long order, BomLogicGroup group, BomLogicAttributeSet headerAttrs, ref BomUnits bomUnits, ref BomDstvTemplate dstvTemplate, ref string result)
        {
            BomLogicItem li = CreateLogicItem(item);
            li.m_nDstvItemOrder = order;
            // An item without a main part counts with quantity 1.
            li.m_nMainPartQuantity = getMainPartWithId(item.MainPartId)?.Quantity ?? 1;
            li.calculateQuantities();
            li.calculateWeights();
            // Each item line is appended to the same result string, after the header lines.
            li.writeDstv(ref result, headerAttrs, ref bomUnits, ref dstvTemplate);
            group.AddItem(li);
        }
    }
}
