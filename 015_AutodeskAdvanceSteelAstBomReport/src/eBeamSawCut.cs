namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// used for the flags for extended beams
    /// </summary>
    public enum eBeamSawCut
    {
        /// <summary>
        /// kValid is 1, so a default of 0 means no shortening.
        /// </summary>
        kInvalid = -1,
        kNoShortening = 0,
        kValid
    }
}
