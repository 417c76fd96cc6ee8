// Stand-in for the report engine DataDynamics.ActiveReports: the exports. Each writes the rows of the
// laid out document (one row per section instance, cells left to right): text (tab-separated), HTML
// (one table per page) and Excel (SpreadsheetML workbook), these two with each cell in its column.
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;

namespace DataDynamics.ActiveReports.Export.Text
{
    public class TextExport
    {
        public string TextDelimiter { get; set; } = "\t";
        public void Export(DataDynamics.ActiveReports.Document.Document document, string filePath)
        {
            var sb = new StringBuilder();
            foreach (var row in document.Rows()) sb.Append(string.Join(TextDelimiter, row)).Append("\r\n");
            File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
        }
    }
}

namespace DataDynamics.ActiveReports.Export.Html
{
    public class HtmlExport
    {
        public void Export(DataDynamics.ActiveReports.Document.Document document, string filePath)
        {
            var sb = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body>\n");
            for (int p = 0; p < document.Pages.Count; p++)
            {
                sb.Append("<table border=\"1\">\n");
                var single = new DataDynamics.ActiveReports.Document.Document();
                single.Pages.Add(document.Pages[p]);
                foreach (var row in single.Rows(true))
                {
                    sb.Append("<tr>");
                    foreach (string cell in row) sb.Append("<td>").Append(WebUtility.HtmlEncode(cell)).Append("</td>");
                    sb.Append("</tr>\n");
                }
                sb.Append("</table>\n");
            }
            sb.Append("</body></html>\n");
            File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
        }
    }
}

namespace DataDynamics.ActiveReports.Export.Xls
{
    public class XlsExport
    {
        public void Export(DataDynamics.ActiveReports.Document.Document document, string filePath)
        {
            // This stub writes a SpreadsheetML XML workbook, unlike ActiveReports, whose XlsExport
            // writes a binary Excel (.xls) file.
            var sb = new StringBuilder("<?xml version=\"1.0\"?>\n<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n<Worksheet ss:Name=\"Report\"><Table>\n");
            foreach (var row in document.Rows(true))
            {
                sb.Append("<Row>");
                foreach (string cell in row)
                {
                    bool num = double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
                    sb.Append("<Cell><Data ss:Type=\"").Append(num ? "Number" : "String").Append("\">").Append(WebUtility.HtmlEncode(cell)).Append("</Data></Cell>");
                }
                sb.Append("</Row>\n");
            }
            sb.Append("</Table></Worksheet>\n</Workbook>\n");
            File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
        }
    }
}
