/*
 * Checks the settings store end to end through separate probe processes. It reads a machine value
 * together with a third-party file, merges user values written by two runs into the user file
 * under nested keys and then deletes them, and feeds the path helpers from values seeded in the
 * Mono registry. It also checks a content choice that moves the data paths to a country folder.
 * Run returns the probe's whole trimmed output, one line per printing command.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SteelAddOns.Tests.Settings
{
    /// <summary>
    /// Each test gives ASSettings its own folder: a copy of the assembly with its ASSettings_Advance.xml,
    /// a data folder and a Mono registry, and runs the settings calls in separate processes.
    /// </summary>
    public class ASSettingsTests
    {
        /// <summary>
        /// A new folder is made for each test instance, so File.Copy below never meets an existing
        /// file.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "assettings-" + Guid.NewGuid().ToString("N"));
        private readonly string _bin, _data;

        public ASSettingsTests()
        {
            _bin = Path.Combine(_root, "bin");
            _data = Path.Combine(_root, "data");
            Directory.CreateDirectory(_data);
            Directory.CreateDirectory(Path.Combine(_root, "home"));
            string probe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "probe");
            Directory.CreateDirectory(_bin);
            foreach (string f in new[] { "SettingsProbe.exe", "ASSettings.dll", "AdvanceSteel.dll" })
                File.Copy(Path.Combine(probe, f), Path.Combine(_bin, f));
            WriteSettings(Path.Combine(_bin, "ASSettings_Advance.xml"), "HKEY_LOCAL_MACHINE",
                $"<Key Name=\"Environment\"><Value Name=\"DataPath\" Type=\"String\">{_data}</Value>" +
                $"<Value Name=\"BinPath\" Type=\"String\">{_bin}</Value>" +
                $"<Value Name=\"DataConfigFilePath\" Type=\"String\">{_data}/Configuration</Value>" +
                "<Value Name=\"Language\" Type=\"DWORD32\">7</Value></Key>");
        }

        private static void WriteSettings(string path, string root, string keys)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, $"<?xml version=\"1.0\"?><ASSettingsData><Root Name=\"{root}\">{keys}</Root></ASSettingsData>");
        }

        /// <summary>
        /// Reads all output before waiting for exit, then trims it; several printing commands come
        /// back joined by newlines.
        /// </summary>
        private string Run(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(_bin, "SettingsProbe.exe") + "\" \"" + string.Join("\" \"", args) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["HOME"] = Path.Combine(_root, "home");
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "machine");
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }

        [Fact]
        public void MachineValueIsReadAndMergedWithThirdPartySettings()
        {
            // Nested Key elements build the key path Vendor\Tool.
            WriteSettings(Path.Combine(_bin, "ThirdPartySettings", "vendor", "extra.xml"), "HKEY_LOCAL_MACHINE",
                "<Key Name=\"Vendor\"><Key Name=\"Tool\"><Value Name=\"Mode\" Type=\"String\">fast</Value></Key></Key>");

            Assert.Equal(_data + "\nfast", Run("get", @"HKEY_LOCAL_MACHINE\Environment", "DataPath",
                "get", @"HKEY_LOCAL_MACHINE\Vendor\Tool", "Mode"));
        }

        [Fact]
        public void UserValuesOfTwoProcessesAreBothKeptNestedByKey()
        {
            // Two processes each write and exit; the second must add to the user file the first
            // one saved, not replace it.
            Run("set", @"HKEY_CURRENT_USER\Settings\BOM", "Template", "plates");
            Run("set", @"HKEY_CURRENT_USER\Settings\BOM", "Mode", "dsc", "set", @"HKEY_CURRENT_USER\Settings\Other", "X", "1");

            string file = File.ReadAllText(Path.Combine(_data, "ASSettings_User.xml"));
            // The file keeps one Key element per path segment, not the full path as a single name.
            Assert.Contains("<Key Name=\"Settings\">", file);
            Assert.Contains("<Key Name=\"BOM\">", file);
            Assert.Equal("plates\ndsc", Run("get", @"HKEY_CURRENT_USER\Settings\BOM", "Template", "get", @"HKEY_CURRENT_USER\Settings\BOM", "Mode"));
            Assert.Equal("BOM,Other", Run("children", @"HKEY_CURRENT_USER\Settings", "false"));

            // The deletion is saved at exit, so the next process finds no Mode and only Other
            // left.
            Run("delete", @"HKEY_CURRENT_USER\Settings\BOM");
            Assert.Equal("<none>\nOther", Run("get", @"HKEY_CURRENT_USER\Settings\BOM", "Mode", "children", @"HKEY_CURRENT_USER\Settings", "false"));
        }

        [Fact]
        public void PathHelpersReadTheStoreAndTheRegistry()
        {
            string asc = Path.Combine(_root, "asc");
            Directory.CreateDirectory(asc);
            // Values seeded here are kept in the private Mono registry folders and read by the
            // next process.
            Run("reg", @"HKEY_CURRENT_USER\Software\Autodesk\AutoCAD\R25.1\ACAD-9126", "LastUsedProdLang", "409",
                "reg", @"HKEY_LOCAL_MACHINE\Software\Autodesk\AutoCAD\R25.1\ACAD-9126\Install", "INSTALLDIR", "/opt/host",
                "reg", @"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\SharedComponents\2026", "InstallPath", asc,
                "reg", @"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\SharedComponents\2026", "Version", "2.1");

            // Fields in order: DataPath; the configuration path; an empty XSLT path, since the
            // machine file names none; Language 7; last product language 409; the install folder;
            // and InstallPath joined with Version.
            Assert.Equal($"{_data}|{_data}/Configuration||7|409|/opt/host|{Path.Combine(asc, "2.1")}", Run("paths"));
        }

        [Fact]
        public void ChosenContentSwitchesToItsCountryFolders()
        {
            // The user hive's Current names FRA, while the machine key lists FRA with its Country.
            string content = @"HKEY_LOCAL_MACHINE\Software\Autodesk\AutoCAD\R25.1\ACAD-9126:409\ProductSpecific\Content";
            // FRA has a Configuration folder, so the suffix call prints True.
            Directory.CreateDirectory(Path.Combine(_data, "FRA", "Configuration"));
            Run("reg", @"HKEY_CURRENT_USER\Software\Autodesk\AutoCAD\R25.1\ACAD-9126", "LastUsedProdLang", "409",
                "reg", content.Replace("HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER"), "Current", "FRA",
                "reg", content + @"\FRA", "Country", "FRA",
                "reg", content + @"\FRA", "Region Key", "fr");

            string fra = Path.Combine(_data, "FRA");
            // DataPath and the configuration path now point into FRA; the last two fields are
            // empty because no install values are seeded.
            Assert.Equal($"True\n{fra}|{fra}/Configuration||7|409||", Run("suffix", "paths"));
        }
    }
}
