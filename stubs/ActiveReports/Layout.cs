// Stand-in for the report engine DataDynamics.ActiveReports: the layout model (sections and controls
// read from an RPX layout), the report's settings and its enums. Sizes are inches; RPX stores twips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace DataDynamics.ActiveReports
{
    public enum SectionType { ReportHeader, ReportFooter, PageHeader, PageFooter, GroupHeader, GroupFooter, Detail }
    public enum SummaryType { None, GrandTotal, PageTotal, SubTotal, PageCount }
    public enum SummaryRunning { None, Group, All }
    public enum PageOrientation { Default, Portrait, Landscape }
    public enum PictureAlignment { Center, TopLeft, TopRight, BottomLeft, BottomRight }
    public enum SizeModes { Clip, Stretch, Zoom }

    public class ReportException : Exception
    {
        public ReportException(string message) : base(message) { }
    }

    public abstract class ARControl
    {
        public string Name { get; set; }
        public string DataField { get; set; }
        public object Parent { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public object Tag { get; set; }
        internal abstract string RenderText { get; }
    }

    public partial class TextBox : ARControl
    {
        public string Text { get; set; }
        public object Value { get; set; }
        public SummaryType SummaryType { get; set; }
        public SummaryRunning SummaryRunning { get; set; }
        public Color BackColor { get; set; }
        public string OutputFormat { get; set; }
        internal string LayoutText;
        internal override string RenderText => Text;
    }

    public partial class Label : ARControl
    {
        public string Text { get; set; }
        internal override string RenderText => Text;
    }

    public partial class Picture : ARControl
    {
        public Image Image { get; set; }
        internal override string RenderText => null;
    }

    public class ControlCollection : IEnumerable
    {
        readonly List<ARControl> m_list = new List<ARControl>();
        readonly Section m_owner;
        internal ControlCollection(Section owner) { m_owner = owner; }
        public int Count => m_list.Count;
        public ARControl this[int index] => m_list[index];
        public void Add(ARControl control) { control.Parent = m_owner; m_list.Add(control); }
        public void Remove(ARControl control) => m_list.Remove(control);
        public IEnumerator GetEnumerator() => m_list.GetEnumerator();
    }

    public partial class Section
    {
        public Section(SectionType type) { Type = type; Controls = new ControlCollection(this); Visible = true; }
        public string Name { get; set; }
        public SectionType Type { get; }
        public float Height { get; set; }
        public bool Visible { get; set; }
        public Color BackColor { get; set; }
        public ControlCollection Controls { get; }
        public event EventHandler Format;
        internal void OnFormat() => Format?.Invoke(this, EventArgs.Empty);
    }

    public class GroupHeader : Section
    {
        public GroupHeader() : base(SectionType.GroupHeader) { }
        public string DataField { get; set; }
    }

    public class Sections : IEnumerable
    {
        readonly List<Section> m_list = new List<Section>();
        public int Count => m_list.Count;
        public Section this[int index] => m_list[index];
        public Section this[string name] => m_list.Find(s => s.Name == name);
        public void Add(Section section) => m_list.Add(section);
        public void RemoveAt(int index) => m_list.RemoveAt(index);
        public IEnumerator GetEnumerator() => m_list.GetEnumerator();
    }

    public class Margins
    {
        public float Left { get; set; } = 1f;
        public float Right { get; set; } = 1f;
        public float Top { get; set; } = 1f;
        public float Bottom { get; set; } = 1f;
    }

    public class PageSettings
    {
        public PageOrientation Orientation { get; set; }
        public float PaperWidth { get; set; } = 8.5f;
        public float PaperHeight { get; set; } = 11f;
        public PaperKind PaperKind { get; set; } = PaperKind.Letter;
        public Margins Margins { get; } = new Margins();
    }

    public class Field
    {
        public Field(string name) { Name = name; }
        public string Name { get; }
        public object Value { get; set; }
    }

    public class FieldCollection : IEnumerable
    {
        readonly Dictionary<string, Field> m_fields = new Dictionary<string, Field>();
        public int Count => m_fields.Count;
        public Field Add(string name) { var f = new Field(name); m_fields[name] = f; return f; }
        public Field this[string name] => m_fields.TryGetValue(name, out var f) ? f : null;
        public bool Contains(string name) => m_fields.ContainsKey(name);
        public IEnumerator GetEnumerator() => m_fields.Values.GetEnumerator();
    }
}
