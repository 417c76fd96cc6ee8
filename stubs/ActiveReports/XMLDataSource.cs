// Stand-in for the report engine DataDynamics.ActiveReports: the XML data source. Records are the nodes
// that RecordsetPattern selects in the file FileURL; fields are XPath expressions relative to the
// current record. A file that can't be loaded raises the engine's ReportException.
using System.Xml;

namespace DataDynamics.ActiveReports.DataSources
{
    public class XMLDataSource
    {
        public string FileURL { get; set; }
        public string RecordsetPattern { get; set; }
        public XmlDocument Document { get; private set; }
        public XmlNodeList NodeList { get; private set; }
        public int CurrentPosition { get; set; }

        internal void Open()
        {
            Document = new XmlDocument();
            try
            {
                Document.Load(FileURL);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is XmlException)
            {
                throw new ReportException(e.Message);
            }
            NodeList = Document.SelectNodes(RecordsetPattern);
            CurrentPosition = 0;
        }

        /// <summary>
        /// The node list the expression selects from the current record (wantNodeList), or the text
        /// of its first node; null when nothing matches.
        /// </summary>
        public object Field(string xpath, bool wantNodeList)
        {
            if (NodeList == null || CurrentPosition >= NodeList.Count) return null;
            XmlNodeList nodes;
            try { nodes = NodeList[CurrentPosition].SelectNodes(xpath); }
            catch (System.Xml.XPath.XPathException) { return null; }
            if (wantNodeList) return nodes;
            return nodes.Count == 0 ? null : nodes[0].InnerText;
        }
    }
}
