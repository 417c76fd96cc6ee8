// Stand-in for the report engine DataDynamics.ActiveReports: the report itself. LoadLayout reads an RPX
// layout; Run binds the XML data source, raises ReportStart, DataInitialize, FetchData and each
// section's Format event, and lays the formatted sections out on pages of the Document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using DataDynamics.ActiveReports.DataSources;
using DataDynamics.ActiveReports.Document;

namespace DataDynamics.ActiveReports
{
    public partial class ActiveReport : IDisposable
    {
        public class FetchEventArgs : EventArgs
        {
            public bool EOF { get; set; }
        }
        public delegate void FetchEventHandler(object sender, FetchEventArgs eArgs);

        public event EventHandler ReportStart;
        public event EventHandler DataInitialize;
        public event FetchEventHandler FetchData;

        public Sections Sections { get; private set; } = new Sections();
        public FieldCollection Fields { get; } = new FieldCollection();
        public object DataSource { get; set; }
        public Document.Document Document { get; private set; } = new Document.Document();
        public PageSettings PageSettings { get; private set; } = new PageSettings();
        public float PrintWidth { get; set; } = 6.5f;
        /// <summary>
        /// Watermark, WatermarkAlignment and WatermarkSizeMode are only stored in this stub, and no
        /// page drawing or layout here uses them. ActiveReports paints the watermark on each page
        /// it renders.
        /// </summary>
        public Image Watermark { get; set; }
        public PictureAlignment WatermarkAlignment { get; set; }
        public SizeModes WatermarkSizeMode { get; set; }

        const float Twips = 1440f;

        static float Inches(XmlElement e, string name, float fallback)
        {
            string v = e.GetAttribute(name);
            return float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f / Twips : fallback;
        }

        static T EnumAttr<T>(XmlElement e, string name) where T : struct
        {
            string v = e.GetAttribute(name);
            if (int.TryParse(v, out int n)) return (T)(object)n;
            return Enum.TryParse(v, true, out T t) ? t : default(T);
        }

        /// <summary>Reads ActiveReportsLayout/PageSettings and Sections/Section/Control (AR.Field, AR.Label, AR.Picture).</summary>
        public void LoadLayout(XmlReader reader)
        {
            var doc = new XmlDocument();
            doc.Load(reader);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "ActiveReportsLayout")
                throw new ReportException("Not a report layout: " + (root == null ? "empty" : root.Name));
            Sections = new Sections();
            PageSettings = new PageSettings();
            if (root.HasAttribute("PrintWidth")) PrintWidth = Inches(root, "PrintWidth", PrintWidth);
            if (root.SelectSingleNode("PageSettings") is XmlElement ps)
            {
                PageSettings.Margins.Left = Inches(ps, "LeftMargin", PageSettings.Margins.Left);
                PageSettings.Margins.Right = Inches(ps, "RightMargin", PageSettings.Margins.Right);
                PageSettings.Margins.Top = Inches(ps, "TopMargin", PageSettings.Margins.Top);
                PageSettings.Margins.Bottom = Inches(ps, "BottomMargin", PageSettings.Margins.Bottom);
                PageSettings.PaperWidth = Inches(ps, "PaperWidth", PageSettings.PaperWidth);
                PageSettings.PaperHeight = Inches(ps, "PaperHeight", PageSettings.PaperHeight);
                PageSettings.Orientation = EnumAttr<PageOrientation>(ps, "Orientation");
            }
            foreach (XmlElement se in root.SelectNodes("Sections/Section"))
            {
                SectionType type = EnumAttr<SectionType>(se, "Type");
                Section section = type == SectionType.GroupHeader ? new GroupHeader { DataField = NullIfEmpty(se.GetAttribute("DataField")) } : new Section(type);
                section.Name = se.GetAttribute("Name");
                section.Height = Inches(se, "Height", 0.25f);
                foreach (XmlElement ce in se.SelectNodes("Control"))
                {
                    ARControl ctrl;
                    switch (ce.GetAttribute("Type"))
                    {
                        case "AR.Field":
                            var tb = new TextBox { Text = ce.GetAttribute("Text"), SummaryType = EnumAttr<SummaryType>(ce, "SummaryType"), SummaryRunning = EnumAttr<SummaryRunning>(ce, "SummaryRunning"), OutputFormat = NullIfEmpty(ce.GetAttribute("OutputFormat")) };
                            ctrl = tb;
                            break;
                        case "AR.Label":
                            ctrl = new Label { Text = ce.GetAttribute("Caption") };
                            break;
                        case "AR.Image":
                        case "AR.Picture":
                            ctrl = new Picture();
                            break;
                        // Controls of any other type, such as lines, shapes or check boxes, are
                        // skipped here and never reach the section. ActiveReports loads them along
                        // with the fields, labels and pictures.
                        default:
                            continue;
                    }
                    ctrl.Name = ce.GetAttribute("Name");
                    ctrl.DataField = NullIfEmpty(ce.GetAttribute("DataField"));
                    ctrl.Tag = NullIfEmpty(ce.GetAttribute("Tag"));
                    ctrl.Left = Inches(ce, "Left", 0);
                    ctrl.Top = Inches(ce, "Top", 0);
                    ctrl.Width = Inches(ce, "Width", 1);
                    ctrl.Height = Inches(ce, "Height", 0.2f);
                    section.Controls.Add(ctrl);
                }
                Sections.Add(section);
            }
        }

        static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

        /// <summary>Runs the report over the data source's records and fills Document.Pages.</summary>
        public void Run(bool syncDocument)
        {
            Document.Pages.Clear();
            ReportStart?.Invoke(this, EventArgs.Empty);
            var ds = DataSource as XMLDataSource;
            if (ds != null) ds.Open();
            DataInitialize?.Invoke(this, EventArgs.Empty);
            foreach (Section s in Sections)
                foreach (ARControl c in s.Controls)
                    if (c is TextBox tb) { tb.LayoutText = tb.LayoutText ?? tb.Text; }

            var runner = new ReportRunner(this, ds);
            runner.Execute();
        }

        public void Dispose()
        {
            Watermark?.Dispose();
        }

        /// <summary>The value a data field has for the current record: an unbound Field, or the data source's node.</summary>
        internal object FieldValue(XMLDataSource ds, string dataField)
        {
            if (Fields.Contains(dataField)) return Fields[dataField].Value;
            return ds?.Field(dataField, false);
        }

        internal void RaiseFetch(FetchEventArgs args) => FetchData?.Invoke(this, args);
    }

    /// <summary>One pass over the records: group breaks, summaries, page breaks, page numbers.</summary>
    class ReportRunner
    {
        readonly ActiveReport m_rpt;
        readonly XMLDataSource m_ds;
        readonly Dictionary<TextBox, double> m_grand = new Dictionary<TextBox, double>();
        readonly Dictionary<TextBox, double> m_page = new Dictionary<TextBox, double>();
        readonly List<TextBox> m_summaries = new List<TextBox>();
        readonly List<(RenderedItem item, TextBox box)> m_pageCounts = new List<(RenderedItem, TextBox)>();
        Page m_current;
        float m_y;
        float m_bottom;
        Section m_pageHeader, m_pageFooter;

        public ReportRunner(ActiveReport rpt, XMLDataSource ds)
        {
            m_rpt = rpt;
            m_ds = ds;
            foreach (Section s in rpt.Sections)
            {
                if (s.Type == SectionType.PageHeader) m_pageHeader = s;
                if (s.Type == SectionType.PageFooter) m_pageFooter = s;
                foreach (ARControl c in s.Controls)
                    if (c is TextBox tb && (tb.SummaryType == SummaryType.GrandTotal || tb.SummaryType == SummaryType.PageTotal || tb.SummaryType == SummaryType.SubTotal))
                    { m_summaries.Add(tb); m_grand[tb] = 0; m_page[tb] = 0; }
            }
        }

        List<Section> Of(SectionType t)
        {
            var l = new List<Section>();
            foreach (Section s in m_rpt.Sections) if (s.Type == t) l.Add(s);
            return l;
        }

        public void Execute()
        {
            var headers = Of(SectionType.GroupHeader);
            var footers = Of(SectionType.GroupFooter);
            footers.Reverse(); // footers are laid out innermost first; footers[i] closes headers[i]
            // the report header comes first on the first page, above its page header
            NewPage(false);
            foreach (Section s in Of(SectionType.ReportHeader)) Emit(s);
            if (m_pageHeader != null) Place(m_pageHeader);

            string[] lastKeys = null;
            // With no XMLDataSource the count is 0, so FetchData is never raised and no detail
            // section is laid out. ActiveReports in unbound mode raises FetchData again and again
            // until the handler sets EOF to true.
            int count = m_ds == null ? 0 : m_ds.NodeList.Count;
            int pos;
            for (pos = 0; pos < count; pos++)
            {
                m_ds.CurrentPosition = pos;
                var args = new ActiveReport.FetchEventArgs { EOF = false };
                m_rpt.RaiseFetch(args);
                if (args.EOF) break;

                string[] keys = new string[headers.Count];
                for (int i = 0; i < headers.Count; i++)
                {
                    string df = ((GroupHeader)headers[i]).DataField;
                    keys[i] = df == null ? "" : Convert.ToString(m_rpt.FieldValue(m_ds, df), CultureInfo.InvariantCulture);
                }
                int brk = 0;
                if (lastKeys != null)
                {
                    for (brk = 0; brk < keys.Length && keys[brk] == lastKeys[brk]; brk++) { }
                    if (brk < keys.Length)
                    {
                        m_ds.CurrentPosition = pos - 1;
                        for (int i = keys.Length - 1; i >= brk; i--)
                            if (i < footers.Count) Emit(footers[i]);
                        m_ds.CurrentPosition = pos;
                    }
                }
                for (int i = brk; i < headers.Count && (lastKeys == null || brk < keys.Length); i++) Emit(headers[i]);
                lastKeys = keys;

                foreach (TextBox tb in m_summaries)
                {
                    if (tb.DataField == null) continue;
                    object v = m_rpt.FieldValue(m_ds, tb.DataField);
                    if (double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    { m_grand[tb] += d; m_page[tb] += d; }
                }
                foreach (Section s in Of(SectionType.Detail)) Emit(s);
            }
            if (lastKeys != null)
            {
                if (m_ds != null) m_ds.CurrentPosition = Math.Max(0, pos - 1);
                for (int i = footers.Count - 1; i >= 0; i--) Emit(footers[i]);
            }
            foreach (Section s in Of(SectionType.ReportFooter)) Emit(s);
            EndPage();

            int total = m_rpt.Document.Pages.Count;
            foreach (var (item, box) in m_pageCounts)
                item.Text = box.SummaryRunning == SummaryRunning.All ? (item.PageIndex + 1).ToString(CultureInfo.InvariantCulture) : total.ToString(CultureInfo.InvariantCulture);
        }

        void NewPage(bool withPageHeader = true)
        {
            var ps = m_rpt.PageSettings;
            m_current = new Page(ps.PaperWidth, ps.PaperHeight);
            m_rpt.Document.Pages.Add(m_current);
            m_y = ps.Margins.Top;
            m_bottom = ps.PaperHeight - ps.Margins.Bottom - (m_pageFooter == null ? 0 : m_pageFooter.Height);
            foreach (TextBox tb in m_summaries) if (tb.SummaryType == SummaryType.PageTotal) m_page[tb] = 0;
            if (withPageHeader && m_pageHeader != null) Place(m_pageHeader);
        }

        void EndPage()
        {
            if (m_pageFooter != null)
            {
                m_y = Math.Max(m_y, m_bottom);
                Place(m_pageFooter);
            }
        }

        void Emit(Section s)
        {
            if (!s.Visible) return;
            Bind(s);
            s.OnFormat();
            if (m_y + s.Height > m_bottom && m_current.Items.Count > 0 && m_y > m_rpt.PageSettings.Margins.Top + (m_pageHeader?.Height ?? 0))
            {
                EndPage();
                NewPage();
            }
            Snapshot(s);
        }

        void Place(Section s)
        {
            Bind(s);
            s.OnFormat();
            Snapshot(s);
        }

        /// <summary>Sets each text box's Value and Text from its data field or its summary.</summary>
        void Bind(Section s)
        {
            // OutputFormat is not applied here: data values and sums become invariant-culture
            // text. ActiveReports formats a text box's value with its OutputFormat.
            foreach (ARControl c in s.Controls)
            {
                if (!(c is TextBox tb)) continue;
                tb.Text = tb.LayoutText ?? tb.Text;
                tb.Value = null;
                if (m_grand.ContainsKey(tb))
                {
                    // A SubTotal reads the same running sum as a GrandTotal and is never reset at
                    // a group break in this stub. ActiveReports restarts a subtotal at each break
                    // of its summary group.
                    double sum = tb.SummaryType == SummaryType.PageTotal ? m_page[tb] : m_grand[tb];
                    tb.Value = sum.ToString(CultureInfo.InvariantCulture);
                    tb.Text = (string)tb.Value;
                }
                else if (tb.DataField != null && tb.SummaryType != SummaryType.PageCount && m_ds != null && m_ds.CurrentPosition < m_ds.NodeList.Count)
                {
                    object v = m_rpt.FieldValue(m_ds, tb.DataField);
                    if (v != null)
                    {
                        tb.Value = v;
                        tb.Text = Convert.ToString(v, CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        void Snapshot(Section s)
        {
            var line = new RenderedSection { Name = s.Name, Top = m_y, Height = s.Height };
            foreach (ARControl c in s.Controls)
            {
                var item = new RenderedItem { Left = c.Left, Top = m_y + c.Top, Width = c.Width, Height = c.Height, PageIndex = m_rpt.Document.Pages.Count - 1 };
                if (c is Picture pic)
                {
                    object v = c.DataField == null ? null : m_rpt.FieldValue(m_ds, c.DataField);
                    item.Image = v as Image ?? pic.Image;
                }
                else
                    item.Text = c.RenderText;
                if (c is TextBox tb && tb.SummaryType == SummaryType.PageCount) m_pageCounts.Add((item, tb));
                line.Items.Add(item);
            }
            m_current.Sections.Add(line);
            m_y += s.Height;
        }
    }
}
