/*
 * Records what a DSTV run used and numbers equal connection items. BomUpdReqUsedObjDataTracker
 * stores, per object id, the report tokens read from that object, along with the header tokens
 * that writeDstv adds. BomDstvGlobalItemTracker hands out numbers shared by equal bolts, anchors
 * and connectors. Both keep static state until their resetAll is called.
 */
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>An object the report used, with the report fields (tokens) read from it.</summary>
    public class UpdReqUsedObjData
    {
        public string id = "";
        public string MainPartId = "";
        /// <summary>
        /// Token names read from this object, each kept once.
        /// </summary>
        public ArrayList tokens = new ArrayList();
        public bool m_bHasGeometryTokens;
        public bool m_bQuantityIsUsedAsSPQuantInModel;
    }

    /// <summary>The objects and header fields a DSTV run used, gathered while the lines are written.</summary>
    public static class BomUpdReqUsedObjDataTracker
    {
        /// <summary>
        /// Keyed by object id; an entry is created the first time an id is seen.
        /// </summary>
        public static Dictionary<string, UpdReqUsedObjData> m_ObjsInfo = new Dictionary<string, UpdReqUsedObjData>();
        public static ArrayList m_UsedHeaderTokens = new ArrayList();

        public static void addTokensFromItem(BomItem item, ArrayList tokens)
        {
            // The item's ids are comma-separated, as MakeLines joins them for copies of a main
            // part, so each copy's object gets the same tokens.
            foreach (string id in item.UpdReqUsedIds.Split(','))
            {
                if (!m_ObjsInfo.TryGetValue(id, out UpdReqUsedObjData data))
                {
                    // The main part id and quantity flag come from the item that first names the
                    // id and are not updated later.
                    data = new UpdReqUsedObjData { id = id, MainPartId = item.MainPartId, m_bQuantityIsUsedAsSPQuantInModel = item.m_bQuantityIsUsedAsSPQuantInModel };
                    m_ObjsInfo.Add(id, data);
                }
                foreach (string token in tokens)
                    if (!data.tokens.Contains(token)) data.tokens.Add(token);
            }
        }

        public static void resetAll()
        {
            // Both collections are static, so without this they keep growing from one run to the
            // next.
            m_ObjsInfo.Clear();
            m_UsedHeaderTokens.Clear();
        }
    }

    /// <summary>
    /// DSTV numbers shared by equal bolts, anchors and connectors: the first of a kind gets the next
    /// number, later equal ones reuse it.
    /// </summary>
    public static class BomDstvGlobalItemTracker
    {
        public struct AnchorData { public double dBoltLength; public string sStandard; public string sSetName; public double dDiameter; public string sExternal1; public string sExternal3; public double dUnfoldedLength; public long nNumber; }
        public struct BoltData { public double dBoltLength; public string sStandard; public string sSetName; public double dDiameter; public string sExternal1; public string sExternal3; public long nNumber; }
        public struct ConnectorData { public string sStandard; public double dDiameter; public double dLength; public long nNumber; }

        /// <summary>
        /// Counters for the next number of each kind; site bolts count separately from shop bolts.
        /// </summary>
        public static long AnchorNumber, BoltNumber, BoltSiteNumber, ConnectorNumber;
        static readonly List<AnchorData> s_anchors = new List<AnchorData>();
        static readonly List<BoltData> s_bolts = new List<BoltData>();
        static readonly List<BoltData> s_boltsSite = new List<BoltData>();
        static readonly List<ConnectorData> s_connectors = new List<ConnectorData>();

        /// <summary>
        /// Bolts match only on exactly equal fields; the doubles are compared with ==, so 20.0 and
        /// 20.0000001 differ.
        /// </summary>
        static bool Same(BoltData a, BoltData b) => a.dBoltLength == b.dBoltLength && a.sStandard == b.sStandard && a.sSetName == b.sSetName && a.dDiameter == b.dDiameter && a.sExternal1 == b.sExternal1 && a.sExternal3 == b.sExternal3;

        /// <summary>
        /// Anchors match like bolts and must also have an equal unfolded length; the result is the
        /// number of the first match, or -1 when none matches.
        /// </summary>
        public static long IsAnchorUsed(AnchorData d) { int i = s_anchors.FindIndex(a => a.dBoltLength == d.dBoltLength && a.sStandard == d.sStandard && a.sSetName == d.sSetName && a.dDiameter == d.dDiameter && a.sExternal1 == d.sExternal1 && a.sExternal3 == d.sExternal3 && a.dUnfoldedLength == d.dUnfoldedLength); return i < 0 ? -1 : s_anchors[i].nNumber; }
        public static long IsBoltUsed(BoltData d) { int i = s_bolts.FindIndex(b => Same(b, d)); return i < 0 ? -1 : s_bolts[i].nNumber; }
        public static long IsBoltSiteUsed(BoltData d) { int i = s_boltsSite.FindIndex(b => Same(b, d)); return i < 0 ? -1 : s_boltsSite[i].nNumber; }
        /// <summary>
        /// Connectors match on standard, diameter and length only.
        /// </summary>
        public static long IsConnectorUsed(ConnectorData d) { int i = s_connectors.FindIndex(c => c.sStandard == d.sStandard && c.dDiameter == d.dDiameter && c.dLength == d.dLength); return i < 0 ? -1 : s_connectors[i].nNumber; }

        /// <summary>
        /// The Add methods append without checking, so callers look up with the matching Is...Used
        /// first; if duplicates exist, the lookups return the earliest entry.
        /// </summary>
        public static void AddUsedAnchor(AnchorData d) => s_anchors.Add(d);
        public static void AddUsedBolt(BoltData d) => s_bolts.Add(d);
        public static void AddUsedBoltSite(BoltData d) => s_boltsSite.Add(d);
        public static void AddUsedConnector(ConnectorData d) => s_connectors.Add(d);

        public static void resetAll()
        {
            // Sets every counter back to 0 and empties all four lists.
            AnchorNumber = BoltNumber = BoltSiteNumber = ConnectorNumber = 0;
            s_anchors.Clear(); s_bolts.Clear(); s_boltsSite.Clear(); s_connectors.Clear();
        }
    }
}
