/*
 * Tests what the Management Tools compute outside WPF. Each test points the DataPath setting at
 * its own temp folder and creates the Management Tools folder under it. Then one component is
 * exercised: OleDbReader against a prompts database built here through ASRepository, MTUnits
 * against units files written here, and Utilities' coded settings file and settings entries.
 */
using System;
using System.Data.Common;
using System.IO;
using ASRepository;
using Autodesk.AdvanceSteel.ASSettings;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using ManagementTools;
using Xunit;

namespace SteelAddOns.Tests.ManagementTools
{
    /// <summary>
    /// What the Management Tools compute outside WPF: the prompts OleDbReader reads from the
    /// prompt database, the units file of MTUnits and the settings of Utilities. Files live in
    /// the Management Tools folder of a data path of the test's own (Utilities.GetMTDataPath()).
    /// </summary>
    [Collection("ASSettings")]
    public class ManagementToolsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mt_" + Guid.NewGuid().ToString("N"));

        public ManagementToolsTests()
        {
            string data = Path.Combine(_dir, "data");
            Directory.CreateDirectory(data);
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", data);
            // This runs after SetValue, so the Management Tools folder is made under the data path
            // just set.
            Directory.CreateDirectory(Utilities.GetMTDataPath());
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static void Exec(DbConnection connection, string sql, params object[] values)
        {
            // Parameters are named @p0, @p1 and so on, matching the placeholders in the insert
            // statement below.
            using (DbCommand command = DatabaseFactory.CreateDatabase().CreateCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter p = command.CreateParameter();
                    p.ParameterName = "@p" + i;
                    // A null is sent as DBNull.Value because an ADO.NET parameter whose Value is
                    // null counts as not supplied, not as SQL NULL.
                    p.Value = values[i] ?? DBNull.Value;
                    command.Parameters.Add(p);
                }
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void Prompts_AreReadInTheInstalledLanguageWithFallbackAndFirstRowWins()
        {
            // The extension comes from the database factory, so the file name matches the storage
            // in use.
            string file = Utilities.GetMTDataPath() + "MTPrompts." + DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();
            using (DbConnection c = DatabaseFactory.CreateDatabase().CreateConnection(new DbFile(file)))
            {
                c.Open();
                Exec(c, "CREATE TABLE [Prompts] ([ObjAttribute] NVARCHAR(50), [PromptKey] NVARCHAR(50), [EnglishInternational] NVARCHAR(255), [Deutsch] NVARCHAR(255))");
                string insert = "INSERT INTO [Prompts] VALUES (@p0, @p1, @p2, @p3)";
                Exec(c, insert, "MT-Controls", "IDS_ANCHORS_TITLE", "Anchors", "Anker");
                // A second row with the same key, used to show that the first row read is the one
                // kept.
                Exec(c, insert, "MT-Controls", "IDS_ANCHORS_TITLE", "Anchors again", "Anker noch");
                // With no German text, the expected result is the English text.
                Exec(c, insert, "MT-Controls", "IDS_BOLTS_TITLE", "Bolts", null);
                Exec(c, insert, "MT-Controls", "IDS_EMPTY", "", "");
                // This key exists only under MT-Applications; asking for it as a control prompt
                // below gives "[DB Err]".
                Exec(c, insert, "MT-Applications", "IDS_OK", "OK", "Ja");
            }
            // Initialize runs with Language 1031, and the asserts expect the Deutsch column. The
            // prompts stay German after the setting goes back to 9, so they are read during
            // Initialize.
            ASSettingsHandler.Instance.SetValue(ASSettingsUtils.ASSettingsPath_MachineEnvironment, "Language", 1031);
            try
            {
                OleDbReader.Initialize();
            }
            finally
            {
                // The language is restored in finally so that later tests in the shared settings
                // never see 1031, even if Initialize throws.
                ASSettingsHandler.Instance.SetValue(ASSettingsUtils.ASSettingsPath_MachineEnvironment, "Language", 9);
            }

            Assert.Equal("Anker", OleDbReader.ReadPrompt("IDS_ANCHORS_TITLE", OleDbReader.PromptClass.MTControl));
            // WindowSS's one-argument form reads the control prompts.
            Assert.Equal("Anker", OleDbReader.ReadPrompt("IDS_ANCHORS_TITLE"));
            Assert.Equal("Bolts", OleDbReader.ReadPrompt("IDS_BOLTS_TITLE", OleDbReader.PromptClass.MTControl));
            Assert.Equal("Ja", OleDbReader.ReadPrompt("IDS_OK", OleDbReader.PromptClass.MTApplications));
            Assert.Equal("[DB Err]", OleDbReader.ReadPrompt("IDS_OK", OleDbReader.PromptClass.MTControl));
            Assert.Equal("[DB Err]", OleDbReader.ReadPrompt("IDS_EMPTY", OleDbReader.PromptClass.MTControl));
            Assert.Equal("[DB Err]", OleDbReader.ReadPrompt("IDS_NONE", OleDbReader.PromptClass.MTDefaults));
        }

        [Fact]
        public void Units_ShippedFileBecomesTheUserFileAndAChosenUnitFormatsValues()
        {
            string shipped = Utilities.GetMTDataPath() + "MTUnits.xml";
            string user = Utilities.GetMTDataPath() + "MTUnits_User.xml";
            // Lengths in cm (format 4) with 3 decimals, as the units file of an installation.
            File.WriteAllText(shipped,
                "<?xml version=\"1.0\"?><ManagementTools><Units>" +
                "<Unit Name=\"Length format\">4</Unit><Unit Name=\"Length precision\">3</Unit>" +
                "</Units></ManagementTools>");

            // The first use of MTUnits.Instance is expected to create the user file from the
            // shipped one.
            Unit length = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance);
            Assert.True(File.Exists(user));
            // With format 4 and precision 3, the value 250.0 is shown as 25.000, divided by 10
            // with three decimals.
            Assert.Equal("25.000", length.GetDisplayString(250.0));

            // What UnitSelectionWindow does on Apply: set, save the user file, apply.
            MTUnits.Instance.SetUnitValue(Utilities.LengthFormat, "5");
            // An entry MTUnits does not know is expected to be left out of the saved file.
            MTUnits.Instance.SetUnitValue("Unknown entry", "1");
            MTUnits.Instance.SerializeUnitsData(user);
            MTUnits.Instance.ReInitializeUnits();

            // After the reinitialization, format 5 shows 2500.0 as 2.500, divided by 1000.
            Assert.Equal("2.500", MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(2500.0));
            string saved = File.ReadAllText(user);
            Assert.Contains("Name=\"Length format\">5<", saved);
            Assert.DoesNotContain("Unknown entry", saved);
            // Saving writes only the user file; the shipped file still holds format 4.
            Assert.Contains(">4<", File.ReadAllText(shipped));
        }

        [Fact]
        public void Settings_FilerRoundTripsCodedAndSettingsEntriesPersist()
        {
            string config = Utilities.GetMTDataPath() + "MTConfig.ini";
            // An empty config file gives InitializeFiler a file to open; ClearSettings then starts
            // from no entries.
            File.WriteAllBytes(config, new byte[0]);
            Utilities.InitializeFiler();
            Utilities.ClearSettings();
            Utilities.SaveSettings(1, "Left");
            Utilities.SaveSettings(2, "Top");

            Assert.Equal("Top", Utilities.ReadSettings(2));
            Assert.Equal("Left", Utilities.ReadSettings(1));
            // The texts are stored coded (each character times 77), not as plain text.
            Assert.DoesNotContain("Top", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(config)));
            // An id that was never saved reads as empty; the error goes to the log.
            Assert.Equal("", Utilities.ReadSettings(3));
            // The failed read of id 3 is expected to create the log file.
            Assert.True(File.Exists(Utilities.GetMTDataPath() + "MTLog.bin"));

            // Settings entries (the main window keeps its place in them) go to the settings store.
            string key = @"HKEY_CURRENT_USER\Software\Autodesk\AdvanceSteel\Management Tools\General";
            Utilities.WriteSettingsEntry(key, "XPosition", "120");
            Assert.Equal("120", Utilities.ReadSettingsEntry(key, "XPosition"));
            // A value never written reads as null here, while ReadSettings gives "" for a missing
            // id.
            Assert.Null(Utilities.ReadSettingsEntry(key, "SizeY"));
        }
    }
}
