/*
 * Runs the StartASMetal command in a separate mono process for each run and checks only what it
 * prints. Run writes a document that holds only registry values (DataPath, BinPath, the user's
 * language and the content name), and RunRunner launches the runner on it, isolated in that run's
 * folder. The test runs once with content 'rus', whose menu and program both exist, and once with
 * 'ENU' after the program has been deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SteelAddOns.Tests.AddIns
{
    /// <summary>
    /// 018 loaded and its command run by the host runner in a child process whose Mono registry (HOME,
    /// MONO_REGISTRY_PATH) lives in a folder of its own.
    /// </summary>
    public class AsMetalPluginTests
    {
        /// <summary>
        /// Product key under both hives; the content key below appends ':419' to it, the same
        /// number as LastUsedProdLang.
        /// </summary>
        const string Product = @"SOFTWARE\Autodesk\AutoCAD\R22.0\ACAD-1026";

        static string Run(string dir, string content)
        {
            string input = Path.Combine(dir, "document.xml");
            // The content parameter becomes the machine's Current value under the content key.
            File.WriteAllText(input, "<Document name='Hall.dwg'><Registry>"
                + $"<Value key='HKEY_LOCAL_MACHINE\\{Product}' name='DataPath' value='{{dir}}/data/' />"
                + $"<Value key='HKEY_LOCAL_MACHINE\\{Product}' name='BinPath' value='{{dir}}/bin/' />"
                + $"<Value key='HKEY_CURRENT_USER\\{Product}' name='LastUsedProdLang' value='419' />"
                + $"<Value key='HKEY_LOCAL_MACHINE\\{Product}:419\\ProductSpecific\\Content' name='Current' value='{content}' />"
                + "</Registry></Document>");
            return RunRunner(dir, input);
        }

        /// <summary>Runs StartASMetal through the host runner with the run's own registry folders.</summary>
        internal static string RunRunner(string dir, string input)
        {
            string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
            var start = new ProcessStartInfo("mono", $"\"{bin}/HostRunner.exe\" run \"{bin}/ASMetalPlugin.dll\" \"{input}\" StartASMetal")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Giving each run its own HOME and MONO_REGISTRY_PATH keeps both Mono registry stores
            // inside dir, apart from other runs.
            start.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "machine");
            // MONO_IOMAP=all lets Mono open Windows-style paths with backslashes, like the one in
            // the expected menu line.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // The output is read to the end before waiting, so a full pipe cannot block the
                // child; a run longer than 60 s fails the test.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void RussianContentLoadsTheMenuAndTheCommandStartsTheProgramFromTheBinFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "asmetal-" + Guid.NewGuid().ToString("N"));
            string program = Path.Combine(dir, "bin", "SteelRussia", "Bin", "All_info10.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            // The script prints its own path ($0), which shows the file that was started.
            File.WriteAllText(program, "#!/bin/sh\necho \"started $0\"\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();

            string menu = Path.Combine(dir, "data", "rus", "Steel", "Support", "Toolbars", "asmet.cui");
            Directory.CreateDirectory(Path.GetDirectoryName(menu));
            File.WriteAllText(menu, "<CustSection />");

            // The machine's content choice counts when the user has none; the content name is
            // appended to DataPath.
            string output = Run(dir, "rus");
            // The expected path is DataPath plus 'rus/', followed by the menu's
            // backslash-separated relative part.
            Assert.Contains("host: partial menu loaded: " + dir + "/data/rus/Steel\\Support\\Toolbars\\asmet.cui", output);
            Assert.Contains("started " + dir + "/bin/SteelRussia/Bin/All_info10.exe", output);

            File.Delete(program);
            // Neither files for 'ENU' content nor the program exist now, so nothing is loaded or
            // started.
            output = Run(dir, "ENU");
            Assert.DoesNotContain("partial menu", output);
            Assert.DoesNotContain("started", output);
        }
    }
}
