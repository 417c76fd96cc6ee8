using System.Collections.Generic;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Structure that contains a composition of connected pieces and the bolts that belong to them
    /// </summary>
    public class PhysicalBoltedConnection
    {
        // public properties
        public int Quantity { get; private set; }
        public BomBoltConnectedElements ConnectedPieces { get { return connectedPieces; } }
        public List<BomBoltItem> Bolts { get { return bolts; } }

        // private fields
        private List<BomBoltItem> bolts = new List<BomBoltItem>();
        /// <summary>
        /// Filled once in the constructor; CompareConnections reads this cached value and does not
        /// look the main part up again.
        /// </summary>
        private BomMainPart ownerMainpart; // optimization field
        private BomBoltConnectedElements connectedPieces;

        // public constructors
        public PhysicalBoltedConnection(BomBoltItem bolt)
        {
            // A new connection counts once; each later similar connection raises it through
            // IncrementQuantity.
            Quantity = 1;
            connectedPieces = bolt.connectedElements;
            bolts.Add(bolt);
            ownerMainpart = GetOwnerMainpart();
        }

        // public methods
        public void AppendBolt(BomBoltItem bolt )
        {
            // A bolt that isEqualTo one already held adds its quantity to that entry, and the
            // passed object is dropped, so the list keeps one entry per distinct bolt.
            BomBoltItem foundBolt = FindBolt(bolt);
            if (foundBolt != null)
                foundBolt.Quantity += bolt.Quantity;
            else
                bolts.Add(bolt);
        }
        public BomMainPart GetOwnerMainpart()
        {
            BomMainPart ownerMainpart = null;
            // Null when there are no connected pieces or no main part has the first main part id.
            if (connectedPieces != null)
                ownerMainpart = BomModelExtractRepr.getMainPartWithId(connectedPieces.getFirstMainpartId());
            return ownerMainpart;
        }
        public static int CompareConnections(PhysicalBoltedConnection conn1, PhysicalBoltedConnection conn2) // used for sorting
        {
            int comparison = 0;
            // If either owner main part is null the two connections compare as equal.
            if (conn1.ownerMainpart != null && conn2.ownerMainpart != null)
            {
                comparison = conn1.ownerMainpart.Num.CompareTo(conn2.ownerMainpart.Num); // compare owner mainpart
                if (comparison == 0) // compare quantity
                    comparison = conn1.Quantity.CompareTo(conn2.Quantity);
            }
            return comparison;
        }

        // private helpers
        private BomBoltItem FindBolt(BomBoltItem boltToSearch)
        {
            BomBoltItem foundBolt = null;
            foreach(BomBoltItem bolt in bolts)
            {
                if (bolt.isEqualTo(boltToSearch))
                {
                    foundBolt = bolt;
                    break;
                }
            }
            return foundBolt;
        }

        // public interface for stuff that streamlines get sections
        internal bool isSimilarWith(PhysicalBoltedConnection otherConnection)
        {
            // same quantity of elements
            bool isSimilar = (connectedPieces.Elements.Count == otherConnection.connectedPieces.Elements.Count);            
            // Elements are paired by position, so the same pieces in another order do not count as
            // similar.
            for (int i = 0; isSimilar && (i < connectedPieces.Elements.Count); ++i)
            {
                BomBoltConnectedElement thisConnectedElem = connectedPieces.Elements[i];
                BomBoltConnectedElement otherConnectedElem = otherConnection.connectedPieces.Elements[i];

                // check if same support. It means the same document or the same exec time
                // we fairly assume it's enough to check only the top support
                if (thisConnectedElem.SpId == otherConnectedElem.SpId)
                {
                    // multiple parts can be mainparts with the same num, so we can bolt them
                    // as virtual mainparts (only the mainpart of each element in teh connection)
                    if (thisConnectedElem.MpId != otherConnectedElem.MpId)
                    {
                        // major bottleneck compared with all the other checks
                        BomMainPart thisMainPart = BomModelExtractRepr.getMainPartWithId(thisConnectedElem.MpId);
                        BomMainPart otherMainPart = BomModelExtractRepr.getMainPartWithId(otherConnectedElem.MpId);
                        // Two different main parts with the same Num count as the same piece.
                        if (thisMainPart!= null && otherMainPart != null && thisMainPart.Num == otherMainPart.Num)
                            continue;
                    }
                    else
                        continue;
                }
                isSimilar = false;
            }
            return isSimilar;
        }
        internal void IncrementQuantity()
        {
            // Counts one more similar connection; the bolts of that connection are not appended
            // here.
            ++Quantity;
        }
    }
}
