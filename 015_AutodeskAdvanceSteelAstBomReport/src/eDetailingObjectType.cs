namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Drawing type of the Bom 1605 Detail Drawings
    /// </summary>
    public enum eDetailingObjectType
    {
        /// <summary>
        /// Same order as the first three members of eDrawingType.
        /// </summary>
        kOverview,
        kSinglePart,
        kMainPart
    }
}
