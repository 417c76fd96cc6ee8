namespace Autodesk.AdvanceSteel.AstBomReport
{
    #region eDstv Template
    public enum eDstvPart
    {
        // dstv version >= 1.2
        kHeader,
        /// <summary>
        /// kHeader is 0, so kH to kA take 1 to 6 and kLast is 7, the member count.
        /// </summary>
        kH, // beam stamps
        kZ, // header stamps
        kW, // plate stamps
        kS, // bolt stamps
        kN, // beam cut stamps
        kA, // label stamps
        kLast
    }

    // diferrent stamps may exists in the same element 9at different sizes in the same template)
    public enum eDstvTemplatePart
    {
        /// <summary>
        /// Several parts share one stamp letter, e.g. kDstvTagS_Bolt, kDstvTagS_BoltS,
        /// kDstvTagS_BoltE and kDstvTagS_Other; kLast is 17.
        /// </summary>
        kDstvTag_Header,
        kDstvTagH_Beam,
        kDstvTagH_Plate,
        kDstvTagZ_Header,
        kDstvTagW_Beam,
        kDstvTagW_Plate,
        kDstvTagS_Bolt,
        kDstvTagS_BoltS,
        kDstvTagS_BoltE,
        kDstvTagS_Other,
        kDstvTagN_Beam,
        kDstvTagA_Beam,
        kDstvTagA_Plate,
        kDstvTagA_Bolt,
        kDstvTagA_BoltS,
        kDstvTagA_BoltE,
        kDstvTagA_Other,
        kLast
    }

    public enum eDstvDisplayContent
    {
        // level of details in the generic contents used in this pasrtition of the form
        kDstvTemplateSettings,
        kDstvTemplateChildList,
        kDstvTemplatePart
    }
    #endregion
}
