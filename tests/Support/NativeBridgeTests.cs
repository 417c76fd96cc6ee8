/*
 * Checks that managed wrappers reach shared state. The assembly locator resolves by file name from
 * added search paths, and assert settings made through AssertProxy show up on NativeState. The
 * exchange utilities keep a command flag, hand out queue wrappers and turn a native string into a
 * managed one. The dsc alias reaches the exchange types of the assembly referenced under that
 * name.
 */
extern alias dsc;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.AdvanceSteel;
using Autodesk.AdvanceSteel.DevUtilities;
using dsc::Autodesk.AdvanceSteel.DscExchange;
using Autodesk.AdvanceSteel.InteropServices;
using Xunit;

namespace SteelAddOns.Tests.Support
{
    public class NativeBridgeTests
    {
        [Fact]
        public void AssemblyIsResolvedFromTheSearchPaths()
        {
            string dir = Path.Combine(Path.GetTempPath(), "locator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Copied under another file name, so only the search path can find it; its assembly
            // name stays SettingsProbe.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "probe", "SettingsProbe.exe"), Path.Combine(dir, "ProbeCopy.dll"));
            // The leading and trailing separators yield empty entries, which must not stop the
            // folder from being added.
            ASAssemblyLocator.AddSearchPaths(";" + dir + ";");
            ASServicesMgd.InitializeManagedComponents();

            Assert.Equal("SettingsProbe", ASAssemblyLocator.LoadFromAssemblyPath("ProbeCopy").GetName().Name);
            // A plain Assembly.Load by the file name must also succeed after the initialization
            // call.
            Assert.Equal("SettingsProbe", Assembly.Load("ProbeCopy, Version=1.0.0.0").GetName().Name);
            // An unknown name returns null rather than throwing.
            Assert.Null(ASAssemblyLocator.LoadFromAssemblyPath("NoSuchAssembly"));
        }

        [Fact]
        public void AssertModeAndIgnoredErrorsReachTheNativeSide()
        {
            AssertProxy.SetOperationMode(AssertProxy.eOperationMode.kAssertToExtHandler);
            AssertProxy.IgnoreError("joint.cpp", 42);
            Assert.Equal(2, NativeState.AssertOperationMode);
            // Ignored asserts are kept as file(line) text.
            Assert.Contains("joint.cpp(42)", NativeState.IgnoredAsserts);

            AssertProxy.ResetIgnored();
            Assert.Empty(NativeState.IgnoredAsserts);

            NativeState.SyncInProgress = true;
            Assert.True(AstFilesFunctionalities.isSyncInProgress());
        }

        [Fact]
        public unsafe void ExchangeQueueFlagAndStringsCrossTheBridge()
        {
            AstExchangeUtilitiesMgd.setCommandStartedInternal(true);
            Assert.True(AstExchangeUtilitiesMgd.hasCommandStartedInternal());
            AstExchangeUtilitiesMgd.setCommandStartedInternal(false);
            Assert.False(AstExchangeUtilitiesMgd.hasCommandStartedInternal());

            using (var queue = AstExchangeUtilitiesMgd.getGlobalQueue())
                Assert.NotSame(queue, AstExchangeUtilitiesMgd.getGlobalQueue());

            IntPtr text = Marshal.StringToHGlobalUni("HEA 200");
            var native = new dsc::AstString();
            *(IntPtr*)&native = text;
            Assert.Equal("HEA 200", AstExchangeUtilitiesMgd.ManagedString(&native));
            // A null pointer gives null.
            Assert.Null(AstExchangeUtilitiesMgd.ManagedString(null));
            Marshal.FreeHGlobal(text);
        }
    }
}
