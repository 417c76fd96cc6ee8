// Stand-in for the native half of the host's AdvanceSteel services module (C++): component start-up,
// the assert handler and the files-functionality proxy. Linked into 009's assembly, it keeps the
// state the calls set and returns it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AdvanceSteel.DevUtilities;

namespace Autodesk.AdvanceSteel
{
    /// <summary>What the native side was told, readable by the host's own tools.</summary>
    public static class NativeState
    {
        public static bool ComponentsInitialized { get; internal set; }
        public static int AssertOperationMode { get; internal set; }
        public static List<string> IgnoredAsserts { get; } = new List<string>();
        public static bool SyncInProgress { get; set; }
        public static int PublishResumed { get; internal set; }
    }

    public partial class ASServicesMgd
    {
        private static void InitializeComponents_Managed()
        {
            // The native start-up hands assembly resolution to the locator.
            if (!NativeState.ComponentsInitialized)
                AppDomain.CurrentDomain.AssemblyResolve += ASAssemblyLocator.OnAssemblyResolve;
            NativeState.ComponentsInitialized = true;
        }

        /// <summary>The native string's first field points to its null-terminated UTF-16 buffer.</summary>
        private static unsafe char* ASServices_ManagedString(AstString* str) => str == null ? null : *(char**)str;
    }
}

namespace Autodesk.AdvanceSteel.DevUtilities
{
    public partial class AssertProxy
    {
        private static unsafe AssertNative2MgdProxy* AssertNative2MgdProxy_GetInstance()
        {
            if (m_spProxy == null)
                m_spProxy = (AssertNative2MgdProxy*)Marshal.AllocHGlobal(sizeof(AssertNative2MgdProxy));
            return m_spProxy;
        }

        private static unsafe void AssertNative2MgdProxy_SetOperMode(AssertNative2MgdProxy* p, AstAssertImpl.eOperationMode mode)
            => NativeState.AssertOperationMode = (int)mode;

        private static unsafe void AssertNative2MgdProxy_IgnoreError(AssertNative2MgdProxy* p, char* file, uint line)
            => NativeState.IgnoredAsserts.Add(new string(file) + "(" + line + ")");

        private static unsafe void AssertNative2MgdProxy_ResetIgnoreList(AssertNative2MgdProxy* p)
            => NativeState.IgnoredAsserts.Clear();
    }
}

namespace Autodesk.AdvanceSteel.InteropServices
{
    public partial class AstFilesFunctionalities
    {
        private static bool AstFilesFunctionalitiesNative2MgdProxy_isSyncInProgress() => NativeState.SyncInProgress;

        private static void AstFilesFunctionalitiesNative2MgdProxy_resumePublish() => NativeState.PublishResumed++;
    }
}
