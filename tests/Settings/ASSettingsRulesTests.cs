/*
 * Exercises the settings handler in two ways. In this process, it calls SetValue, GetValue,
 * DeleteKey and GetAllChildKeyNames on a machine key unique to each test, and it merges two
 * ASSettingsData stores directly. Through Setup, Write and Run, it builds a private install folder
 * whose bin holds the probe and a machine settings file. Each such test then adds user,
 * third-party or registry data and starts the probe under Mono. Run splits the probe's output on
 * newlines and '|', so a paths command fills slots 0 to 6 and later commands follow.
 */
using System;
using System.Diagnostics;
using System.IO;
using Autodesk.AdvanceSteel.ASSettings;
using Microsoft.Win32;
using Xunit;

namespace SteelAddOns.Tests.Settings
{
    // Machine values of this process (memory only), then user/third-party/content rules in probe processes.
    [Collection("ASSettings")]
    public class ASSettingsRulesTests
    {
        /// <summary>
        /// One handler instance serves every test in the class, and the per-test key below keeps
        /// their values apart.
        /// </summary>
        private static readonly ASSettingsHandler H = ASSettingsHandler.Instance;
        /// <summary>
        /// xUnit builds a new instance per test, so each test writes under its own GUID-named
        /// machine key.
        /// </summary>
        private readonly string _key = @"HKEY_LOCAL_MACHINE\RulesTest_" + Guid.NewGuid().ToString("N");

        [Fact]
        public void ValuesKeepTheirTypeAndUnsupportedOnesAreNotStored()
        {
            // Set before the ExpandString value is stored and read, so %ASRULES_DIR%/bin comes
            // back as /opt/steel/bin.
            Environment.SetEnvironmentVariable("ASRULES_DIR", "/opt/steel");
            H.SetValue(_key, "Text", "plate");
            H.SetValue(_key, "Int", 5);
            H.SetValue(_key, "Double", 2.5);
            H.SetValue(_key, "Bytes", new byte[] { 1, 2, 3 }, RegistryValueKind.Binary);
            H.SetValue(_key, "Expand", "%ASRULES_DIR%/bin", RegistryValueKind.ExpandString);
            H.SetValue(_key, "None", "x", RegistryValueKind.None);
            // A DWORD32 value given as text is stored as a number when it parses: "42" reads back
            // as the int 42, while "abc" is not stored.
            H.SetValue(_key, "Number", "42", ASSettingsKey.ValueType.DWORD32);
            H.SetValue(_key, "NotNumber", "abc", ASSettingsKey.ValueType.DWORD32);
            // Each ';'-separated part of a RelativePath is resolved on its own: Data is joined to
            // the folder of the ASSettings assembly, and /abs/x is kept as given.
            H.SetValue(_key, "Rel", "Data;/abs/x", ASSettingsKey.ValueType.RelativePath);

            bool found = false;
            ASSettingsKey.ValueType vt;
            // Both the key path (upper-cased here) and the value name match without regard to
            // case; this overload also sets found and reports the stored type.
            Assert.Equal("plate", H.GetValue(_key.ToUpperInvariant(), "TEXT", null, ref found, out vt));
            Assert.True(found);
            Assert.Equal(ASSettingsKey.ValueType.String, vt);
            Assert.Equal(5, H.GetValue(_key, "Int", null));
            Assert.Equal(new byte[] { 1, 2, 3 }, H.GetValue(_key, "Bytes", null));
            Assert.Equal("/opt/steel/bin", H.GetValue(_key, "Expand", null));
            Assert.Equal(42, H.GetValue(_key, "Number", null));
            string appDir = Path.GetDirectoryName(typeof(ASSettingsHandler).Assembly.Location);
            Assert.Equal(Path.Combine(appDir, "Data") + ";/abs/x", H.GetValue(_key, "Rel", null));
            // found is still true from the first read, so these assertions show that each failed
            // lookup sets it back to false and returns the given default.
            foreach (string name in new[] { "Double", "None", "NotNumber" })
            {
                Assert.Equal("default", H.GetValue(_key, name, "default", ref found));
                Assert.False(found);
            }

            // a hive other than the two of the store: nothing stored, nothing listed
            H.SetValue(@"HKEY_CLASSES_ROOT\RulesTest", "V", "1");
            Assert.Equal("default", H.GetValue(@"HKEY_CLASSES_ROOT\RulesTest", "V", "default"));
            Assert.Empty(H.GetAllChildKeyNames(@"HKEY_CLASSES_ROOT", false));
        }

        [Fact]
        public void KeysNestAreListedAndDeletedKeysOrValuesComeBackWhenSetAgain()
        {
            // Setting a value under a path that does not exist creates every key along it, here
            // Bolts and Bolts\M12.
            H.SetValue(_key + @"\Bolts\M12", "Grade", "8.8");
            // The empty segments from the doubled and trailing backslashes are dropped, so Count
            // lands in the same Bolts key and the list below holds a single Bolts.
            H.SetValue(_key + @"\\Bolts\", "Count", 4);
            // With false, the call lists subkey names; with true, it lists the key's value names.
            Assert.Equal(new[] { "Bolts" }, H.GetAllChildKeyNames(_key, false));
            Assert.Equal(new[] { "M12" }, H.GetAllChildKeyNames(_key + @"\Bolts", false));
            Assert.Equal(new[] { "Count" }, H.GetAllChildKeyNames(_key + @"\Bolts", true));
            Assert.Equal("8.8", H.GetValue(_key + @"\bolts\m12", "grade", null));

            // Deleting M12 removes its values and its entry under Bolts, but leaves Bolts and
            // Bolts' own Count value.
            H.DeleteKey(_key + @"\Bolts\M12");
            Assert.Null(H.GetValue(_key + @"\Bolts\M12", "Grade", null));
            Assert.Empty(H.GetAllChildKeyNames(_key + @"\Bolts", false));
            Assert.Equal(4, H.GetValue(_key + @"\Bolts", "Count", null));

            // the last segment of a deleted path may name a value
            H.DeleteKey(_key + @"\Bolts\Count");
            Assert.Null(H.GetValue(_key + @"\Bolts", "Count", null));

            // Deleted keys and values are created again by a later set, holding the new values.
            H.SetValue(_key + @"\Bolts\M12", "Grade", "10.9");
            H.SetValue(_key + @"\Bolts", "Count", 6);
            Assert.Equal("10.9", H.GetValue(_key + @"\Bolts\M12", "Grade", null));
            Assert.Equal(6, H.GetValue(_key + @"\Bolts", "Count", null));
        }

        [Fact]
        public void LocalEditsOfAnyTypeSurviveAMergeWithTheFile()
        {
            var memory = new ASSettingsData("HKEY_CURRENT_USER");
            memory.Add(@"HKEY_CURRENT_USER\Settings", "Bytes", ASSettingsKey.ValueType.Binary, new byte[] { 1, 2, 3 });
            // Modified records the local edit by key path plus value name; the merge must keep
            // Bytes even though the file store has no such value.
            memory.Modified.Add(@"HKEY_CURRENT_USER\Settings\Bytes");
            var file = new ASSettingsData("HKEY_CURRENT_USER");
            file.Add(@"HKEY_CURRENT_USER\Settings", "Other", ASSettingsKey.ValueType.String, "x");

            // After the merge, the memory store holds both its edited binary value and the file's
            // Other string.
            memory.SyncMemoryWith(file, true);

            Assert.Equal(new byte[] { 1, 2, 3 }, memory.Get(@"HKEY_CURRENT_USER\Settings", "Bytes", null, out _));
            Assert.Equal("x", memory.Get(@"HKEY_CURRENT_USER\Settings", "Other", null, out _));
        }

        private readonly string _root = Path.Combine(Path.GetTempPath(), "asrules-" + Guid.NewGuid().ToString("N"));
        private string Bin => Path.Combine(_root, "bin");
        private string Data => Path.Combine(_root, "data");

        /// <summary>
        /// Builds the private install: empty data and home folders, plus a bin folder holding the
        /// probe and the two libraries it loads (overwriting any earlier copies). It also writes a
        /// machine settings file whose Environment key names these folders; machineExtra is
        /// appended inside that key.
        /// </summary>
        private void Setup(string machineExtra)
        {
            Directory.CreateDirectory(Data);
            Directory.CreateDirectory(Path.Combine(_root, "home"));
            Directory.CreateDirectory(Bin);
            string probe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "probe");
            foreach (string f in new[] { "SettingsProbe.exe", "ASSettings.dll", "AdvanceSteel.dll" })
                File.Copy(Path.Combine(probe, f), Path.Combine(Bin, f), true);
            Write(Path.Combine(Bin, "ASSettings_Advance.xml"), "HKEY_LOCAL_MACHINE",
                $"<Key Name=\"Environment\"><Value Name=\"DataPath\" Type=\"String\">{Data}</Value>" +
                $"<Value Name=\"BinPath\" Type=\"String\">{Bin}</Value>" +
                $"<Value Name=\"DataConfigFilePath\" Type=\"String\">{Data}/Configuration</Value>{machineExtra}</Key>");
        }

        /// <summary>
        /// Creates the folder first, so third-party subfolders can be named freely, then wraps the
        /// keys in one Root element for the given hive.
        /// </summary>
        private static void Write(string path, string root, string keys)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, $"<?xml version=\"1.0\"?><ASSettingsData><Root Name=\"{root}\">{keys}</Root></ASSettingsData>");
        }

        /// <summary>
        /// Each argument is quoted; HOME and MONO_REGISTRY_PATH point into this test's root, so the
        /// child's user and machine registry are its own.
        /// </summary>
        private string[] Run(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "SettingsProbe.exe") + "\" \"" + string.Join("\" \"", args) + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["HOME"] = Path.Combine(_root, "home");
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "machine");
            using (var p = Process.Start(psi))
                return p.StandardOutput.ReadToEnd().Trim().Split('\n', '|');
        }

        [Fact]
        public void UserEnvironmentOverridesMachineDataPathAndLanguage()
        {
            Setup("<Value Name=\"Language\" Type=\"DWORD32\">7</Value>");
            string userData = Path.Combine(_root, "userdata");
            // The user settings file is read from the machine DataPath folder, even though its
            // content moves DataPath elsewhere.
            Write(Path.Combine(Data, "ASSettings_User.xml"), "HKEY_CURRENT_USER",
                $"<Key Name=\"Environment\"><Value Name=\"DataPath\" Type=\"String\">{userData}</Value>" +
                "<Value Name=\"Language\" Type=\"DWORD32\">12</Value></Key>");
            string[] paths = Run("paths");
            Assert.Equal(userData, paths[0]);
            // The user file names no DataConfigFilePath, so the machine value stays; Language 12
            // beats the machine's 7.
            Assert.Equal(Data + "/Configuration", paths[1]);
            Assert.Equal("12", paths[3]);
        }

        [Fact]
        public void ThirdPartyMachineValuesOverrideResolveAndSkipBadFilesAndOtherHives()
        {
            Setup("");
            // Files in subfolders of bin/ThirdPartySettings are read as extra machine settings: a
            // overrides one value and adds a RelativePath, b is malformed, and c targets the user
            // hive.
            string tp = Path.Combine(Bin, "ThirdPartySettings");
            Write(Path.Combine(tp, "a", "override.xml"), "HKEY_LOCAL_MACHINE",
                "<Key Name=\"Environment\"><Value Name=\"DataConfigFilePath\" Type=\"String\">/vendor/config</Value>" +
                "<Value Name=\"XSLTTransformPath\" Type=\"RelativePath\">xslt;/abs/t</Value></Key>");
            Directory.CreateDirectory(Path.Combine(tp, "b"));
            // A truncated file must be skipped without keeping the other files from loading.
            File.WriteAllText(Path.Combine(tp, "b", "broken.xml"), "<ASSettingsData><Root Name=");
            Write(Path.Combine(tp, "c", "user.xml"), "HKEY_CURRENT_USER",
                "<Key Name=\"Vendor\"><Value Name=\"Mode\" Type=\"String\">user</Value></Key>");

            // Output slots: 0 to 6 are the paths fields, 7 is the user-hive get and 8 is the
            // machine-hive get.
            string[] output = Run("paths", "get", @"HKEY_CURRENT_USER\Vendor", "Mode", "get", @"HKEY_LOCAL_MACHINE\Vendor", "Mode");
            Assert.Equal("/vendor/config", output[1]);
            // The relative part of XSLTTransformPath resolves against bin, the folder of the
            // copied libraries; the absolute part is kept.
            Assert.Equal(Path.Combine(Bin, "xslt") + ";/abs/t", output[2]);
            Assert.Equal(new[] { "<none>", "<none>" }, new[] { output[7], output[8] });
        }

        [Fact]
        public void MachineContentWithoutConfigurationFolderSwitchesDataPathButReportsFalse()
        {
            Setup("<Value Name=\"Language\" Type=\"DWORD32\">7</Value>");
            // GBR gets a Shared/Support/Transformations folder but no Configuration folder.
            string gbr = Path.Combine(Data, "GBR");
            // The expected XSLT path keeps the backslashes exactly as this string holds them.
            string xslt = Path.Combine(gbr, "Shared\\Support\\Transformations");
            Directory.CreateDirectory(Path.Combine(gbr, "Shared", "Support", "Transformations"));
            string content = @"HKEY_LOCAL_MACHINE\Software\Autodesk\AutoCAD\R25.1\ACAD-9126:809\ProductSpecific\Content";
            // only the machine hive names the current content; a text Language is not taken
            string[] output = Run("reg", @"HKEY_CURRENT_USER\Software\Autodesk\AutoCAD\R25.1\ACAD-9126", "LastUsedProdLang", "809",
                "reg", content, "Current", "GBR",
                "reg", content + @"\GBR", "Country", "GBR",
                "reg", content + @"\GBR", "Language", "2057",
                "suffix", "paths");

            // Slot 0 is the suffix result, False because GBR has no Configuration folder. Slots 1
            // to 6 are paths: DataPath moved to GBR, the configuration path unchanged, XSLT under
            // GBR, Language still the machine file's 7, and 809 as the last product language.
            Assert.Equal(new[] { "False", gbr, Data + "/Configuration", xslt, "7", "809" },
                new[] { output[0], output[1], output[2], output[3], output[4], output[5] });
        }
    }
}
