// Stand-in for host namespaces that the add-ins import but use nothing from
// (Autodesk.AdvanceSteel.Documentation, .Scheduling, .Units, .DotNetRoots.Extension, and the host's COM
// type library ASFilerLib). A namespace exists only with a type in it.
namespace Autodesk.AdvanceSteel.Documentation { internal static class NamespaceMarker { } }
namespace Autodesk.AdvanceSteel.Scheduling { internal static class NamespaceMarker { } }
namespace Autodesk.AdvanceSteel.Units { internal static class NamespaceMarker { } }
namespace Autodesk.AdvanceSteel.DotNetRoots.Extension { internal static class NamespaceMarker { } }
namespace ASFilerLib { internal static class NamespaceMarker { } }
