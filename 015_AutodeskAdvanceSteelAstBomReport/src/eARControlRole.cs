namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// to identify the control by role (was used to identify the stamps section)
    /// </summary>
    public enum eARControlRole
    {
        /// <summary>
        /// A default role of 0 is unknown; kPicture is 8.
        /// </summary>
        kUnknown = 0,
        kUserText,  // Static text
        kCurrentPageNumber,
        kNumberOfPages,
        kStandardToken,  // a field from our desin time $field$s
        kMapping,  // same ase the Standard Token
        kFormula,  // components - in the new beams stamps header
        kSummary, // in the new Beams Stamps header
        kPicture, // an image
    }
}
