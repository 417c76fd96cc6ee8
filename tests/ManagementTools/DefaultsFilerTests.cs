/*
 * Checks DefaultsFiler's two file formats: an export written by WriteTableToFile and read back by
 * ReadTableFromFile, and a hand-written legacy text file. The static constructor installs an
 * AssemblyResolve handler so that the PresentationFramework reference resolves to a dynamic
 * assembly. That constructor runs once per process, before the first test, and
 * ManagementToolsRulesTests forces it to run as well. Each test works in a fresh temp folder with
 * tables built by ProfileTables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using ManagementTools.Defaults;
using Xunit;

namespace SteelAddOns.Tests.ManagementTools
{
    /// <summary>
    /// Export and import of a defaults profile through DefaultsFiler (the Defaults editor's file
    /// format). DefaultsFiler names DefaultsWindow.DefaultDb, an enum nested in a WPF UserControl;
    /// Mono has no WPF, so for loading that type only, PresentationFramework is answered with an
    /// assembly that holds an empty System.Windows.Controls.UserControl.
    /// </summary>
    public class DefaultsFilerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "defaults_" + Guid.NewGuid().ToString("N"));

        static DefaultsFilerTests()
        {
            // AssemblyBuilderAccess.Run keeps the assembly in memory only; nothing is written to
            // disk.
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
            // CreateType must be called, or the type would not exist in the built assembly when it
            // is loaded.
            assembly.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Controls.UserControl", TypeAttributes.Public).CreateType();
            // The trailing comma matches only the full name "PresentationFramework, ..." and not
            // other assemblies whose names begin the same way; returning null leaves every other
            // failed load as it was.
            AppDomain.CurrentDomain.AssemblyResolve += (s, a) => a.Name.StartsWith("PresentationFramework,") ? assembly : null;
        }

        public DefaultsFilerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // The columns of Default_INT/DBL/STR in the order the legacy reader fills them.
        private static DataTable ValueTable(string name)
        {
            DataTable table = new DataTable(name);
            // All eleven columns are strings. For example, the legacy line in the second test
            // becomes Key C1_Count, Value 3, Short Count, Long Number, Tab tab, TypeValue 0,
            // UnitValueType 1, KeyGroupAssignment 7, GeneralBitmap bmp, Extra1 x, Extra2 b1.
            foreach (string column in new[] { "Key", "Value", "Short", "Long", "Tab", "TypeValue", "UnitValueType", "KeyGroupAssignment", "GeneralBitmap", "Extra1", "Extra2" })
                table.Columns.Add(column, typeof(string));
            return table;
        }

        private static List<DataTable> ProfileTables()
        {
            DataTable groups = new DataTable("Default_Groups");
            groups.Columns.Add("KodGroup", typeof(int));
            groups.Columns.Add("GroupName", typeof(string));
            groups.Rows.Add(1, "Beams");
            // The group table comes fourth and keeps its name on import; only the three value
            // tables get the profile suffix.
            return new List<DataTable> { ValueTable("Default_INT"), ValueTable("Default_DBL"), ValueTable("Default_STR"), groups };
        }

        [Fact]
        public void ExportedProfileImportsUnderTheNewProfileName()
        {
            List<DataTable> exported = ProfileTables();
            // Rows.Add with fewer values than columns leaves the remaining columns null.
            exported[0].Rows.Add("C1_Count", "3", "Count", "Number of bolts");
            exported[2].Rows.Add("C2_Name", "He said \"x\"", "Name");
            DataSet set = new DataSet();
            foreach (DataTable table in exported) set.Tables.Add(table);
            string file = Path.Combine(_dir, "profile.xml");

            DefaultsFiler.WriteTableToFile(set, file);
            List<DataTable> imported = new List<DataTable>();
            // imported starts empty and is filled through ref; the profile name "Site" becomes the
            // "_Site" suffix asserted below.
            DefaultsFiler.ReadTableFromFile(ref imported, file, "Site");

            Assert.Equal(new[] { "Default_INT_Site", "Default_DBL_Site", "Default_STR_Site", "Default_Groups" },
                imported.ConvertAll(t => t.TableName).ToArray());
            Assert.Equal("3", imported[0].Rows[0]["Value"]);
            Assert.Equal("He said \"x\"", imported[2].Rows[0]["Value"]);
            Assert.Equal("Beams", imported[3].Rows[0]["GroupName"]);
            // A text file is the older format: it is read, never written.
            DefaultsFiler.WriteTableToFile(set, Path.Combine(_dir, "profile.txt"));
            Assert.False(File.Exists(Path.Combine(_dir, "profile.txt")));
        }

        [Fact]
        public void LegacyTextFileFillsTheTablesOfItsTypes()
        {
            string file = Path.Combine(_dir, "old.txt");
            // The file is written in code page 1252. The third line holds a value with doubled
            // quotes and a comma, and a field broken by a CRLF inside its quotes.
            File.WriteAllText(file,
                "\"P:\",\"Old\"\r\n" +
                "\"I:\",\"C1_Count\",\"INT\",\"3\",\"b1\",\"tab\",\"bmp\",\"1\",\"7\",\"0\",\"Count\",\"Number\",\"x\"\r\n" +
                "\"I:\",\"C2_Name\",\"STR\",\"say \"\"hi\"\", ok\",\"b2\",\"tab\",\"\",\"0\",\"7\",\"0\",\"Name\",\"A long\r\n" +
                "name\",\"y\"\r\n", Encoding.GetEncoding(1252));
            List<DataTable> tables = ProfileTables();
            // A stale row that must not survive: the count of 1 asserted below shows the INT table
            // is cleared before it is filled.
            tables[0].Rows.Add("stale");

            DefaultsFiler.ReadTableFromFile(ref tables, file, "Old");

            Assert.Equal("Default_INT_Old", tables[0].TableName);
            // The "INT" field only chooses the table and is not stored, and the file's field order
            // differs from the table's column order.
            Assert.Equal(new object[] { "C1_Count", "3", "Count", "Number", "tab", "0", "1", "7", "bmp", "x", "b1" }, tables[0].Rows[0].ItemArray);
            Assert.Equal(1, tables[0].Rows.Count);
            // The file has no DBL line, so that table stays empty.
            Assert.Empty(tables[1].Rows);
            // Doubled quotes of a text value become one; a value broken over lines is joined.
            Assert.Equal("say \"hi\", ok", tables[2].Rows[0]["Value"]);
            Assert.Equal("A longname", tables[2].Rows[0]["Long"]);
        }
    }
}
