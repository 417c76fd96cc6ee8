namespace Autodesk.AdvanceSteel.AstBomReport
{
    public enum LogicGroupType
    {
        /// <summary>
        /// Only the first value is set; all others follow in order, e.g. kMainPart is 19.
        /// </summary>
        kTopGroup = 0,
        kCategAll, // all
                        // for beams
        kCategAllBeams,
        kCategAllBentBeams,
        kCategAllCompoundBeams,
        // for plates
        kCategAllPlates, 
        kCategAllFoldedElements,
        kCategAllGratings,
        // concrete
        kCategAllConcreteBeams,
        kCategAllConcreteBeamsBent,
        // timebr
        kCategAllTimberBeams,
        // slabs
        kCategAllWalls,
        kCategAllSlabs,
        kCategAllFootingsIsolated,
        // bolts and anchors
        kCategAllBolts,
        kCategAllAnchors,
        // articles
        kCategAllArticles,
        // connectors
        kCategAllConnectorPatterns,
        // assemblies
        kAssembly, // conditional with article and not mainpart - for future use
        // mainpart
        kMainPart,
        // categories for summaries
        kCategAllWithSummaryBeams,          // 20
        /// <summary>
        /// The numbers in the trailing comments hold only while nothing is added or removed above;
        /// kCategAllWithSummaryFootingsIsolated is 30.
        /// </summary>
        kCategAllWithSummaryBentBeams,
        kCategAllWithSummaryCompoundBeams,
        /// <summary>
        /// Folded elements have no summary category, so the summary block is not a one-to-one shift
        /// of the plain categories.
        /// </summary>
        kCategAllWithSummaryPlates,
        kCategAllWithSummaryGratings,
        kCategAllWithSummaryConcreteBeams,
        kCategAllWithSummaryConcreteBeamsBent,
        kCategAllWithSummaryTimberBeams,
        kCategAllWithSummaryWalls,
        kCategAllWithSummarySlabs,
        kCategAllWithSummaryFootingsIsolated,  // 30
        kCategAllWithSummaryBolts,
        kCategAllWithSummaryAnchors,
        kCategAllWithSummaryArticles,
        kCategAllWithSummaryConnectors,
        kCategAllWithSummaryDstv,
        kCategAllWithSummaryDstvBeam,
        kCategAllWithSummaryDstvPlate,
        kCategAllWithSummaryDstvGrating,
        kCategCompoundBeam, // compund beam parts - not the compound beam object itself (only for report 14)
        kCategDetailDrawing, // category for a detaildrawing
        // specific categories deependent on the detail drawing
        kCategDetailDrawingsForObject,
        kCategDetailDrawingWithMGroup,
        kCategDetailDrawingWithSections,
        kCategAllDetails,
        kCategAllObjectsCustom, // CustomPropertySets that contains the Stampable attribute
        // connected elements
        kConnectedElements, // for obrject-less reports
    }
}
