// Stand-in for the host's namespace Autodesk.AdvanceSteel.DotNetRoots.PersistentStorage, which the
// BOM report imports without using any of its types.
namespace Autodesk.AdvanceSteel.DotNetRoots.PersistentStorage
{
    internal static class PersistentStorageNamespace
    {
    }
}
