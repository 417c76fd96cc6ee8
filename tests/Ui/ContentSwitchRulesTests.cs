using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SteelAddOns.Tests.Ui
{
    /// <summary>
    /// 006's fallbacks when a value is missing or of another type, run through the host runner's
    /// "com contentswitch" in a child process with a Mono registry of its own; the user's values are
    /// laid down as Mono keeps them (typed values.xml), since the runner seeds strings only.
    /// </summary>
    public class ContentSwitchRulesTests
    {
        private const string Product = @"Software\Autodesk\AutoCAD\R25.1\ACAD-9126:409";

        private static string Machine(params string[] contents)
        {
            string values = $"<Value key=\"HKEY_CURRENT_USER\\Software\\Autodesk\\AutoCAD\\R25.1\\ACAD-9126\" name=\"LastUsedProdLang\" value=\"409\" />"
                + $"<Value key=\"HKEY_LOCAL_MACHINE\\{Product}\\ProductSpecific\\Content\" name=\"DoNotShowOnStartup\" value=\"0\" />";
            foreach (string id in contents)
                values += $"<Value key=\"HKEY_LOCAL_MACHINE\\{Product}\\ProductSpecific\\Content\\{id}\" name=\"Country\" value=\"{id}\" />";
            return values;
        }

        /// <summary>Runs the runner on a new registry; userValues are the user's content key values (Mono's values.xml).</summary>
        private static string Run(string registry, string userValues, string content, out string userFile)
        {
            string root = Path.Combine(Path.GetTempPath(), "contentrules-" + Guid.NewGuid().ToString("N"));
            string userContent = Path.Combine(root, "home/.mono/registry/CurrentUser", Product.ToLowerInvariant().Replace('\\', '/'), "productspecific/content");
            userFile = Path.Combine(userContent, "values.xml");
            Directory.CreateDirectory(userContent);
            if (userValues != null)
                File.WriteAllText(userFile, "<values>" + userValues + "</values>");
            string input = Path.Combine(root, "registry.xml");
            File.WriteAllText(input, "<Document><Registry>" + registry + "</Registry></Document>");
            string runner = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin", "HostRunner.exe"));
            var start = new ProcessStartInfo("mono", "\"" + runner + "\" com contentswitch \"" + input + "\" " + content)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "machine");
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                if (File.Exists(userFile))
                    userFile = File.ReadAllText(userFile);
                Directory.Delete(root, true);
                return output;
            }
        }

        [Fact]
        public void MissingOrMistypedValuesFallBackInOrder()
        {
            // No current content anywhere: the first content listed, shown by its key name when the
            // resources have no name for it. The machine's flag is a string: not read, the default stays.
            string output = Run(Machine("XYZ"), null, "", out _);
            Assert.Contains("contents: xyz (xyz)", output);
            Assert.Contains("current: xyz", output);
            Assert.Contains("do not show on startup: True", output);

            // The user's typed values win, and OK writes the flag back as 0.
            output = Run(Machine("FRA", "GBR"),
                "<value name=\"Current\" type=\"string\">GBR</value><value name=\"DoNotShowOnStartup\" type=\"int\">0</value>", "FRA", out string written);
            Assert.Contains("current: GBR", output);
            Assert.Contains("do not show on startup: False", output);
            Assert.Contains("type=\"int\">0<", written);
            Assert.Contains(">FRA<", written);

            // Any flag other than 1 is false.
            output = Run(Machine("FRA"), "<value name=\"DoNotShowOnStartup\" type=\"int\">2</value>", "", out _);
            Assert.Contains("current: fra", output);
            Assert.Contains("do not show on startup: False", output);

            // A current content that is not a string: no content chosen, and the flag is not read.
            output = Run(Machine("FRA"),
                "<value name=\"Current\" type=\"int\">5</value><value name=\"DoNotShowOnStartup\" type=\"int\">0</value>", "", out _);
            Assert.Contains("current: " + Environment.NewLine, output);
            Assert.Contains("do not show on startup: True", output);
        }
    }
}
