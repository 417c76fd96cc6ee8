/*
 * Lists drawing kinds: overview, single part, main part, or unknown.
 */
namespace Autodesk.AdvanceSteel.AstBomReport
{
    public enum eDrawingType
    {
        kOverview,
        kSinglepart,
        kMainPart,
        kUnknown
    }
}
