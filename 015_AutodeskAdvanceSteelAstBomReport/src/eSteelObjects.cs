namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// For compatibility with older version of the Bom Report
    /// Matches the 'item types' that are also parameters for the managed beams.
    /// </summary>
    public enum eSteelObjects : System.Int32
    {
        /// <summary>
        /// Values are implicit from 0 in declaration order; inserting or moving a member shifts
        /// every value after it.
        /// </summary>
        kBeam,
        kBentBeam,
        kPlate,
        kBoltPattern,
        kBoltPatternOnSite,
        kExplodedBolt,
        kConnectorPattern,
        kArticle,
        kExplodedAnchor,
        kAnchorPattern,
        kWall,
        kSlab,
        kFootingIsolated,
        kMappingBolt,
        kConcreteBeam,
        kCompoundBeam,
        kIssuedDrawing,
        kNotIssuedDrawings,
        kSinglePartObject,
        kMainPartObject,
        kOverviewObject,
        kGrating,
        kBeamWithSawCuts,
        kBeamWithHoles,
        kAnchorPatternOnSite,
        kConcreteBeamBent,
        kTimberBeam,
        kFoldedElement,
        /// <summary>
        /// Members after kLastFromTable are placeholders and bolt or anchor parts, not table item
        /// types.
        /// </summary>
        kLastFromTable,

        kDetailDrawing,  // placeholder type needed by the extract mechanics
        kDetail,                                        // detail place holder

        kNut , // for bolts
        kBolt, // for bolts
        kWasher, // for bolts
        kAnchor, // for anchors

        /// <summary>
        /// kLast equals the member count, so it can size arrays or bound loops.
        /// </summary>
        kLast
    }
}
