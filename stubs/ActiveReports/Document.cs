// Stand-in for the report engine DataDynamics.ActiveReports: the rendered document (pages of laid out
// section instances), its printer settings and its file format (RDF here is this stand-in's own XML).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Xml;

namespace DataDynamics.ActiveReports.Document
{
    public enum RdfFormat { ARNet, AR20 }

    public class Printer
    {
        public string PrinterName { get; set; }
        public PaperSize PaperSize { get; set; }
    }

    public class RenderedItem
    {
        public float Left, Top, Width, Height;
        public string Text;
        public Image Image;
        public int PageIndex;
    }

    public class RenderedSection
    {
        public string Name;
        public float Top, Height;
        public List<RenderedItem> Items = new List<RenderedItem>();
    }

    public partial class Page
    {
        public Page(float width, float height) { Width = width; Height = height; }
        public float Width { get; }
        public float Height { get; }
        public List<RenderedSection> Sections { get; } = new List<RenderedSection>();
        public List<RenderedItem> Items
        {
            get { var l = new List<RenderedItem>(); foreach (var s in Sections) l.AddRange(s.Items); return l; }
        }

        /// <summary>Draws the page's texts and pictures scaled into bounds.</summary>
        public void Draw(Graphics g, RectangleF bounds)
        {
            float sx = bounds.Width / Width, sy = bounds.Height / Height;
            // All texts are drawn in one black generic sans-serif font whose pixel size is 0.12
            // page units scaled by the page height. ActiveReports draws each control with its own
            // font and colours.
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(1f, 0.12f * sy), GraphicsUnit.Pixel))
                foreach (var it in Items)
                {
                    var r = new RectangleF(bounds.X + it.Left * sx, bounds.Y + it.Top * sy, it.Width * sx, it.Height * sy);
                    if (it.Image != null) g.DrawImage(it.Image, r);
                    else if (!string.IsNullOrEmpty(it.Text)) g.DrawString(it.Text, font, Brushes.Black, r);
                }
        }
    }

    public class Pages : IEnumerable
    {
        readonly List<Page> m_list = new List<Page>();
        public int Count => m_list.Count;
        public Page this[int index] => m_list[index];
        public void Add(Page p) => m_list.Add(p);
        public void Clear() => m_list.Clear();
        public IEnumerator GetEnumerator() => m_list.GetEnumerator();
    }

    public partial class Document
    {
        public Printer Printer { get; } = new Printer();
        public Pages Pages { get; } = new Pages();

        static string F(float f) => f.ToString(CultureInfo.InvariantCulture);
        static float P(XmlElement e, string n) => float.Parse(e.GetAttribute(n), CultureInfo.InvariantCulture);

        /// <summary>Writes the pages, their sections and texts as XML.</summary>
        public void Save(string fileName, RdfFormat format)
        {
            using (var w = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartElement("Document");
                w.WriteAttributeString("Format", format.ToString());
                foreach (Page p in Pages)
                {
                    w.WriteStartElement("Page");
                    w.WriteAttributeString("Width", F(p.Width));
                    w.WriteAttributeString("Height", F(p.Height));
                    foreach (var s in p.Sections)
                    {
                        w.WriteStartElement("Section");
                        w.WriteAttributeString("Name", s.Name ?? "");
                        w.WriteAttributeString("Top", F(s.Top));
                        w.WriteAttributeString("Height", F(s.Height));
                        foreach (var it in s.Items)
                        {
                            // Only texts are written, so pictures are left out and a saved and
                            // reloaded document has no images. An RDF file from ActiveReports
                            // keeps them.
                            if (it.Text == null) continue;
                            w.WriteStartElement("Text");
                            w.WriteAttributeString("Left", F(it.Left));
                            w.WriteAttributeString("Top", F(it.Top));
                            w.WriteAttributeString("Width", F(it.Width));
                            w.WriteAttributeString("Height", F(it.Height));
                            w.WriteString(it.Text);
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
        }

        /// <summary>Reads a document written by Save.</summary>
        public void Load(string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            Pages.Clear();
            foreach (XmlElement pe in doc.SelectNodes("/Document/Page"))
            {
                var page = new Page(P(pe, "Width"), P(pe, "Height"));
                int index = Pages.Count;
                foreach (XmlElement se in pe.SelectNodes("Section"))
                {
                    var s = new RenderedSection { Name = se.GetAttribute("Name"), Top = P(se, "Top"), Height = P(se, "Height") };
                    foreach (XmlElement te in se.SelectNodes("Text"))
                        s.Items.Add(new RenderedItem { Left = P(te, "Left"), Top = P(te, "Top"), Width = P(te, "Width"), Height = P(te, "Height"), Text = te.InnerText, PageIndex = index });
                    page.Sections.Add(s);
                }
                Pages.Add(page);
            }
        }

        /// <summary>
        /// Each laid out section instance as one row of cell texts, left to right. inColumns puts each
        /// text in its column, one column a left edge in the document, and leaves the others empty.
        /// </summary>
        internal IEnumerable<List<string>> Rows(bool inColumns = false)
        {
            var columns = new List<float>();
            if (inColumns)
            {
                foreach (Page p in Pages)
                    foreach (var i in p.Items)
                        if (i.Text != null && !columns.Contains(i.Left))
                            columns.Add(i.Left);
                columns.Sort();
            }
            foreach (Page p in Pages)
                foreach (var s in p.Sections)
                {
                    var items = s.Items.FindAll(i => i.Text != null);
                    if (items.Count == 0) continue;
                    items.Sort((a, b) => a.Left != b.Left ? a.Left.CompareTo(b.Left) : a.Top.CompareTo(b.Top));
                    if (!inColumns)
                    {
                        yield return items.ConvertAll(i => i.Text);
                        continue;
                    }
                    var row = new List<string>();
                    foreach (var i in items)
                    {
                        while (row.Count < columns.IndexOf(i.Left))
                            row.Add("");
                        row.Add(i.Text);
                    }
                    while (row.Count < columns.Count) row.Add("");
                    yield return row;
                }
        }
    }
}
