/*
 * Checks how ASAssemblyLocator finds assemblies: a full path loads that file whatever its name,
 * and a bare name is looked up through search paths given as one semicolon-separated list. Both
 * folders are made under the temp path with a fresh GUID, so runs never share files.
 */
using System;
using System.IO;
using Autodesk.AdvanceSteel;
using Xunit;

namespace SteelAddOns.Tests.Support
{
    /// <summary>
    /// The search paths are one static list that every assembly resolution of the process reads:
    /// they are added while no other test runs.
    /// </summary>
    [CollectionDefinition("AssemblyLocator", DisableParallelization = true)]
    public class AssemblyLocatorCollection { }

    [Collection("AssemblyLocator")]
    public class AssemblyLocatorRulesTests
    {
        [Fact]
        public void FullPathsLoadAsTheyAreAndNamesTakeTheFirstSearchPathThatHasThem()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string first = Path.Combine(Path.GetTempPath(), "locator-" + Guid.NewGuid().ToString("N"));
            string second = first + "-2";
            Directory.CreateDirectory(first);
            Directory.CreateDirectory(second);
            // Twin.dll holds a different assembly in each folder, so the assembly name that loads
            // shows which search path was tried first; Only.dll sits in the second folder alone.
            File.Copy(Path.Combine(bin, "probe", "SettingsProbe.exe"), Path.Combine(first, "Twin.dll"));
            File.Copy(Path.Combine(bin, "DscExchange.dll"), Path.Combine(second, "Twin.dll"));
            File.Copy(Path.Combine(bin, "DscExchange.dll"), Path.Combine(second, "Only.dll"));

            // 002 passes full paths, with any file name
            string full = Path.Combine(second, "Only.dll");
            Assert.Equal("DscExchange", ASAssemblyLocator.LoadFromAssemblyPath(full).GetName().Name);
            // A full path to a file that does not exist yields null rather than an exception.
            Assert.Null(ASAssemblyLocator.LoadFromAssemblyPath(Path.Combine(first, "Missing.dll")));

            // The list carries an empty entry and a trailing separator; first is listed before
            // second.
            ASAssemblyLocator.AddSearchPaths(first + ";;" + second + ";");
            Assert.Equal("SettingsProbe", ASAssemblyLocator.LoadFromAssemblyPath("Twin").GetName().Name);
            Assert.Equal("DscExchange", ASAssemblyLocator.LoadFromAssemblyPath("Only").GetName().Name);
            // a resolve request without version part
            Assert.Equal("SettingsProbe", ASAssemblyLocator.OnAssemblyResolve(null, new ResolveEventArgs("Twin")).GetName().Name);
            // A name found on no search path resolves to null, even with a version part.
            Assert.Null(ASAssemblyLocator.OnAssemblyResolve(null, new ResolveEventArgs("Absent, Version=1.0.0.0")));
        }
    }
}
