// Namespaces that the files name in usings only (an empty namespace exists only in the
// assembly that declares it, so the host's ones are declared here too).
namespace ManagementTools.AutocorrectControl.Common { }
namespace ManagementTools.Data.Collections { }
namespace ManagementTools.Data.Constants { }
namespace MTUtilities { }
namespace MTUtilities.Forms { }
namespace MTUtilities.Parameters { }
namespace MTUtilities.Messages { }
namespace MTControls { }
namespace Autodesk.AdvanceSteel.DotNetRoots.Utility { }
namespace Autodesk.AdvanceSteel.DotNetRoots.DocumentManager { }
namespace Autodesk.AdvanceSteel.DotNetRoots.RPC { }
namespace Autodesk.AdvanceSteel.DotNetRoots.RPCv1 { }
namespace Autodesk.AdvanceSteel.DotNetRoots.General { }
