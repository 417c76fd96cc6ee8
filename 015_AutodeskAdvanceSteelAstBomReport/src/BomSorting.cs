using System.Collections.Generic;
using System.Xml;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// The sort keys of a template: ReportType/Sorting (parts) or ReportType/MPSorting (main parts),
    /// each Sort element with key (data field), dir (0 up, 1 down) and an optional type (eSortType).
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
                    SortDirection.Add(dir == "1" || dir.ToLowerInvariant() == "down" ? eSortingDirection.kDown : eSortingDirection.kUp);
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
