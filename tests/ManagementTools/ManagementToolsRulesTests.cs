using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AdvanceSteel.ASSettings;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using ManagementTools;
using ManagementTools.Classes;
using ManagementTools.Defaults;
using Xunit;

namespace SteelAddOns.Tests.ManagementTools
{
    /// <summary>
    /// Rules of the Management Tools outside WPF: which units file MTUnits reads (run in an
    /// application domain of its own, as MTUnits reads its files once per process), the order of
    /// the grating menus, and odd lines of a legacy defaults file.
    /// </summary>
    [Collection("ASSettings")]
    public class ManagementToolsRulesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mtr_" + Guid.NewGuid().ToString("N"));

        public ManagementToolsRulesTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static string Keys(UnitsSet units, Unit.eUnitType type)
        {
            units.GetUnit(type).getKeys(out int representation, out int basis, out int precision);
            return representation + "/" + basis + "/" + precision;
        }

        private static string UnitsFile(params string[] entries)
        {
            return "<?xml version=\"1.0\"?><ManagementTools><Units>" + string.Concat(entries.Select(e =>
                "<Unit Name=\"" + e.Split('=')[0] + "\">" + e.Split('=')[1] + "</Unit>")) + "</Units></ManagementTools>";
        }

        /// <summary>Runs in a fresh domain: the first MTUnits reads the files of the data path given.</summary>
        private static void ReadUnitsInAFreshProcess()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", (string)domain.GetData("data"));
            string mt = Utilities.GetMTDataPath();
            Directory.CreateDirectory(mt);
            List<string> seen = new List<string>();

            // neither file: the factory units are written as the user file and used
            UnitsSet units = MTUnits.Instance.Units;
            seen.Add(File.Exists(mt + "MTUnits_User.xml") ? File.ReadAllText(mt + "MTUnits_User.xml") : "");
            seen.AddRange(new[] { Keys(units, Unit.eUnitType.kLength), Keys(units, Unit.eUnitType.kWeight), Keys(units, Unit.eUnitType.kAngle) });

            // a user file beside the shipped one: the user file counts
            File.WriteAllText(mt + "MTUnits.xml", UnitsFile("Length format=5", "Length precision=1"));
            File.WriteAllText(mt + "MTUnits_User.xml", UnitsFile("Length format=4", "Length precision=2", "Weight format=1003", "Weight precision=112",
                "Angle format=2006", "Angle basis unit=2006", "Angle precision=81"));
            units = ((MTUnits)Activator.CreateInstance(typeof(MTUnits), true)).Units;
            seen.AddRange(new[] { Keys(units, Unit.eUnitType.kLength), Keys(units, Unit.eUnitType.kWeight), Keys(units, Unit.eUnitType.kAngle) });
            domain.SetData("seen", seen.ToArray());
        }

        [Fact]
        public void Units_FactoryUnitsWhenNoFile_ThenTheUserFileOverTheShippedOne()
        {
            AppDomain domain = AppDomain.CreateDomain("mtunits", null, AppDomain.CurrentDomain.SetupInformation);
            string[] seen;
            try
            {
                domain.SetData("data", Path.Combine(_dir, "data"));
                domain.DoCallBack(ReadUnitsInAFreshProcess);
                seen = (string[])domain.GetData("seen");
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            Assert.Contains("Name=\"Length format\">3<", seen[0]);
            Assert.Contains("Name=\"Volume factor\">", seen[0]);
            // keys as representation/basis/precision: the weight precision entry is the precision,
            // the weight format the representation
            Assert.Equal(new[] { "3/5/3", "1009/1009/111", "2006/2000/82" }, seen.Skip(1).Take(3).ToArray());
            // the user file's values; an angle basis equal to the angle format keeps basis 2000
            Assert.Equal(new[] { "4/5/2", "1003/1009/112", "2006/2000/81" }, seen.Skip(4).ToArray());
        }

        [Fact]
        public void GratingMenus_OrderRunsOfDigitsByNumber()
        {
            string[] values = { "30x3", "B", "10x2", "5x10", "a", "025", "5x2", "5X2", "100" };

            string[] ignoringCase = values.OrderBy(v => v, new AlphaNumericComparer<string>(true)).ToArray();
            string[] withCase = values.OrderBy(v => v, new AlphaNumericComparer<string>(false)).ToArray();

            Assert.Equal(new[] { "5x2", "5X2", "5x10", "10x2", "025", "30x3", "100", "a", "B" }, ignoringCase);
            Assert.Equal(new[] { "5X2", "5x2", "5x10", "10x2", "025", "30x3", "100", "B", "a" }, withCase);
            Assert.True(new AlphaNumericComparer<string>(true).Compare(null, "1") < 0);
            Assert.True(new AlphaNumericComparer<string>(true).Compare("12345678901234567890", "9") > 0);
        }

        [Fact]
        public void LegacyDefaults_UnquotedFieldsAndQuotesAtTheEndOfAText()
        {
            // DefaultsFiler needs the WPF stand-in DefaultsFilerTests sets up
            RuntimeHelpers.RunClassConstructor(typeof(DefaultsFilerTests).TypeHandle);
            string file = Path.Combine(_dir, "OLD.TXT");
            File.WriteAllText(file,
                "\"P:\",\"Old\"\r\n" +
                "\"X:\",\"ignored\"\r\n" +
                "\"I:\",\"C3_Gap\",\"DBL\",2.5,\"b3\",\"tab\",\"\",0,7,0,\"Gap\",\"The gap\",\"\"\r\n" +
                "\"I:\",\"C4_Mark\",\"STR\",\"\"\"A\"\" or \"\"B\"\"\",\"b4\",\"tab\",\"\",0,7,0,\"Mark\",\"\",\"z\"\r\n");
            List<DataTable> tables = new List<DataTable>();
            foreach (string name in new[] { "Default_INT", "Default_DBL", "Default_STR" })
            {
                DataTable table = new DataTable(name);
                foreach (string column in new[] { "Key", "Value", "Short", "Long", "Tab", "TypeValue", "UnitValueType", "KeyGroupAssignment", "GeneralBitmap", "Extra1", "Extra2" })
                    table.Columns.Add(column, typeof(string));
                tables.Add(table);
            }

            DefaultsFiler.ReadTableFromFile(ref tables, file, "Old");

            Assert.Equal("Default_DBL_Old", tables[1].TableName);
            Assert.Empty(tables[0].Rows);
            Assert.Equal(new object[] { "C3_Gap", "2.5", "Gap", "The gap", "tab", "0", "0", "7", "", "", "b3" }, tables[1].Rows[0].ItemArray);
            Assert.Equal(new object[] { "C4_Mark", "\"A\" or \"B\"", "Mark", "", "tab", "0", "0", "7", "", "z", "b4" }, tables[2].Rows[0].ItemArray);
            // an upper-case .TXT is the legacy format too: never written
            DefaultsFiler.WriteTableToFile(new DataSet(), Path.Combine(_dir, "NEW.TXT"));
            Assert.False(File.Exists(Path.Combine(_dir, "NEW.TXT")));
        }
    }
}
