using System.Collections.Generic;
using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// The sort keys of a template: ReportType/Sorting (parts) or ReportType/MPSorting (main parts),
    /// each Sort element with key (data field), dir (Up or Down as frmSorting writes it; read as it
    /// does: Up in any letter case or no dir is up, else down) and an optional type (eSortType).
    /// Without a template the parts sort by number.
    /// </summary>
    public class BomSorting
    {
        public List<string> Keys = new List<string>();
        public List<eSortType> SortType = new List<eSortType>();
        public List<eSortingDirection> SortDirection = new List<eSortingDirection>();

        public BomSorting(XmlNode reportTypeNode, bool bMainPartSorting)
        {
            XmlNodeList sorts = reportTypeNode?.SelectNodes((bMainPartSorting ? "MPSorting" : "Sorting") + "/Sort");
            if (sorts != null)
                foreach (XmlElement sort in sorts)
                {
                    Keys.Add(sort.GetAttribute("key"));
                    string dir = sort.GetAttribute("dir");
                    SortDirection.Add(!sort.HasAttribute("dir") || dir.ToUpperInvariant() == "UP" ? eSortingDirection.kUp : eSortingDirection.kDown);
                    SortType.Add(int.TryParse(sort.GetAttribute("type"), out int t) ? (eSortType)t : eSortType.kAlphaNumeric);
                }
            if (Keys.Count == 0)
            {
                Keys.Add(bMainPartSorting ? "MNum" : "INum");
                SortDirection.Add(eSortingDirection.kUp);
                SortType.Add(eSortType.kAlphaNumeric);
            }
        }
    }
}
