/*
 * Seeds a private Mono registry from a generated registry.xml and runs the host runner's content
 * switch command, with an optional content to choose. It checks both the printed output and the
 * user values file that Mono writes. Every run of a test uses the same root folder, so what one
 * run writes is seen by the next; the folder is removed at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SteelAddOns.Tests.Ui
{
    /// <summary>
    /// 006's content list and registry writes, run through the host runner's "com contentswitch" in a
    /// child process whose Mono registry (HOME, MONO_REGISTRY_PATH) lives in a folder of its own.
    /// </summary>
    public class ContentSwitchTests
    {
        private const string Product = @"Software\Autodesk\AutoCAD\R25.1\ACAD-9126:409";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "contentswitch-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The registry argument is a string of Value elements wrapped as Document/Registry; any
        /// extra args, such as a content to choose, follow the input path. A non-zero exit code
        /// fails the test.
        /// </summary>
        private string Run(string registry, params string[] args)
        {
            Directory.CreateDirectory(_root);
            string input = Path.Combine(_root, "registry.xml");
            File.WriteAllText(input, "<Document><Registry>" + registry + "</Registry></Document>");
            string runner = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin", "HostRunner.exe"));
            var start = new ProcessStartInfo("mono", "\"" + runner + "\" com contentswitch \"" + input + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["HOME"] = Path.Combine(_root, "home");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "machine");
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// One registry value element; an empty name and value are used only to create the key that
        /// holds them.
        /// </summary>
        private static string Value(string key, string name, string value) =>
            $"<Value key=\"{key}\" name=\"{name}\" value=\"{value}\" />";

        [Fact]
        public void ContentsComeFromTheProductKeyAndTheChoiceIsWrittenUnderTheUsersKey()
        {
            // Machine data: the last used product language, the machine's current content USA, and
            // three contents, each under its own key with a Country value.
            string machine = Value(@"HKEY_CURRENT_USER\Software\Autodesk\AutoCAD\R25.1\ACAD-9126", "LastUsedProdLang", "409")
                + Value(@"HKEY_LOCAL_MACHINE\" + Product + @"\ProductSpecific\Content", "Current", "USA");
            foreach (string id in new[] { "FRA", "USA", "GBR" })
                machine += Value(@"HKEY_LOCAL_MACHINE\" + Product + @"\ProductSpecific\Content\" + id, "Country", id);
            // Mono keeps CurrentUser keys as folders under home/.mono/registry/CurrentUser with
            // lower-case names, so this is where the user's Content values appear.
            string userContent = Path.Combine(_root, "home/.mono/registry/CurrentUser", Product.ToLowerInvariant().Replace('\\', '/'), "productspecific/content");
            try
            {
                // No user product key yet: the list (key names lower case under Mono) and the machine's
                // choice show, and OK writes nothing.
                string output = Run(machine, "FRA");
                // Each entry shows the lower-cased key name with its Country in parentheses.
                Assert.Contains("fra (FRA)", output);
                Assert.Contains("gbr (GBR)", output);
                Assert.Contains("current: USA", output);
                Assert.Contains("do not show on startup: True", output);
                Assert.False(Directory.Exists(userContent));

                // Adding the user product key is what lets OK write the choice FRA and the flag
                // under the user's Content key.
                string user = machine + Value(@"HKEY_CURRENT_USER\" + Product, "", "");
                Run(user, "FRA");
                string written = File.ReadAllText(Path.Combine(userContent, "values.xml"));
                Assert.Contains(">FRA<", written);
                // The flag is written as an int: 1 here, since the dialog showed it as True.
                Assert.Contains("type=\"int\">1<", written);

                // The user's choice now wins over the machine's.
                Assert.Contains("current: FRA", Run(user));
            }
            finally
            {
                Directory.Delete(_root, true);
            }
        }
    }
}
