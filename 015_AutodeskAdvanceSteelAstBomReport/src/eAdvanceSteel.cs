namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Dicrects what sort to use
    /// </summary>
    public enum eSortingDirection
    {
        kUp,
        kDown
    }

    /// <summary>
    /// All type of objects
    /// </summary>
    // ItemType equ.: (eSteelObjects == f(ItemType)) 
    public enum LogicItemType
    {
        /// <summary>
        /// Zero, so a default item type is unknown.
        /// </summary>
        kUnknown,

        kArticle,

        kBeam,
        kBeamBent,
        kBeamCompound,

        kBolt,
        kBoltShop,
        kBoltSite,

        kAnchor,
        kAnchorShop,
        kAnchorSite,

        kConnectorPattern,
        kPlate,

        kDetailDrawing, // Information Item Container
        kDetail, // Information Item
        kGrating,
        kConcreteBeam,
        kConcreteBeamBent,
        kTimberBeam,
        kWall,
        kSlab,
        kFootingIsolated
    }

    /// <summary>
    /// all type of tempates
    /// </summary>
    public enum eTemplateType
    {
        /// <summary>
        /// -1 keeps kDstv at 0, so the list types run from 1 to 14, with kPointToPointBoltList as
        /// 14.
        /// </summary>
        kNormal = -1, // regular \At_??\mass\standard> - defined by the name
        kDstv = 0,
        kGeneralList,
        kPartsList,
        kStructuredList,
        kSummaryList,
        kMainPartsList,
        kTypesList,
        kSummaryTypesList,
        kCompoundBeamsList,
        kGeneralPartsList, // used only by the detail drawings (1605)
        kDerivedDocumentsList,
        kDerivedDocumentsSectionsList,
        kDerivedDocumentsStructuredList,
        kDerivedDocumentsObjectsList,
        kPointToPointBoltList //used only by the detail drawings (migraton)
    }

    /// <summary>
    /// the report category
    /// </summary>
    public enum eReportCategory
    {
        /// <summary>
        /// Starts at 1, so a default value of 0 is not a named category.
        /// </summary>
        kBom = 1,
        kDstv,
        kDrawing,
        kDerivedDocuments
    }

    // the bolt type
    internal enum eBoltType
    {
        /// <summary>
        /// Starts at 1, so 0 is not a bolt type.
        /// </summary>
        kBolt = 1,
        kShearStud,
        kTieBolt
    }

    /// <summary>
    /// the reporting location
    /// </summary>
    public enum eReportLocation
    {
        /// <summary>
        /// kUser is 1 and kProject is 2.
        /// </summary>
        kAdvance = 0,   // same dir
        kUser,            // user dir
        kProject          // project dir
    }

    // the behaviour when a report file already exists
    public enum eBehaviour : System.Int32
    {
        kSkipImport = 0,
        kCreateNew,
        kOverwriteOld
    }

    // used for sorting
    public enum eSortType { kAlphaNumeric = 0, kLexicographic = 1, kNumericOnly = 2 };

    // the 3 versions of which the Bom API uses to extract the BOM model
    public enum eModelExtractOptions : System.Int32
    {
        kUseFromDb              = 0,
        kUseDetailDwg           = 1,
        kUseExtractExample      = 2
    }

    // the oper for the document generation wmf, viewer report, excel etc
    public enum eOperation
    {
        kWmf            = 1,
        kRdf            = 2,
        kExcel          = 3,
        kHtml           = 4,
        /// <summary>
        /// No member has the value 5; kViewer lies far outside the file-output values.
        /// </summary>
        kTxt            = 6,
        kViewer         = 1001
    }
}
