using System.Collections;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>A node of the report tree: report lines and sub groups, with the values of its level.</summary>
    public class BomLogicGroup
    {
        readonly ArrayList m_items = new ArrayList();
        readonly ArrayList m_groups = new ArrayList();

        public BomLogicGroup(LogicGroupType type, string name) { GroupType = type; Name = name; }

        public LogicGroupType GroupType { get; }
        public string Name { get; }
        /// <summary>Element name and values written for this level (MAssembly, MName, MGroup, ...).</summary>
        public string XmlName;
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> Values = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
        public LogicSummaryInfo Summary = new LogicSummaryInfo();

        public ArrayList getItems() => m_items;
        public ArrayList getGroups() => m_groups;
        public void AddItem(BomLogicItem item) => m_items.Add(item);
        public void AddGroup(BomLogicGroup group) => m_groups.Add(group);
    }

    public class BomLogicGroupTop : BomLogicGroup
    {
        public BomLogicGroupTop() : base(LogicGroupType.kTopGroup, "report") { }
    }

    /// <summary>The group of one detail drawing; sorted by the drawing item's sort key.</summary>
    public class BomLogicGroupDetailDrawing : BomLogicGroup
    {
        public BomLogicGroupDetailDrawing(BomItem drawing) : base(LogicGroupType.kCategDetailDrawing, drawing.Name) { DetailDrawing = drawing; }
        public BomItem DetailDrawing { get; }
    }
}
