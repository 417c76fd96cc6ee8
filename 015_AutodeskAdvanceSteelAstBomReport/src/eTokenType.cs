/*
 * Tells apart header and detail tokens for text and DstV, plus pictures.
 */
namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// enum
    /// </summary>
    public enum eTokenType
    {
        kTxtDetail,
        kTxtHeader,
        kDstVHeader,
        kDstVDetail,
        kPicture
    }
}
