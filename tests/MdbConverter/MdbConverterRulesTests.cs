/*
 * Checks SQLServerConverter's text output: the CREATE TABLE script that GetCreateTableSql builds
 * from a DataTable, and the exit code and error text of the converter's entry point on bad input.
 * The first test runs the generator under the de-DE culture and restores the previous culture in
 * finally, since CurrentCulture belongs to the test thread.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MdbConverter;
using Xunit;

namespace SteelAddOns.Tests.MdbConverter
{
    public class MdbConverterRulesTests
    {
        [Fact]
        public void GetCreateTableSql_NoKeyCompositeKeyOtherTypesAndNumbersInAnyCulture()
        {
            var sizes = new DataTable("Sizes");
            var id = sizes.Columns.Add("Id", typeof(long));
            id.AutoIncrement = true;
            // Seed 0 with the default step of 1 is expected as IDENTITY(0,1).
            id.AutoIncrementSeed = 0;
            // Each DefaultValue becomes its own ALTER TABLE ... DEFAULT statement after the CREATE
            // TABLE. Numbers are unquoted and use a point even under de-DE; bool and byte values
            // come out quoted.
            sizes.Columns.Add("Ratio", typeof(double)).DefaultValue = 2.5;
            sizes.Columns.Add("Price", typeof(decimal)).DefaultValue = 1.25m;
            sizes.Columns.Add("Flag", typeof(bool)).DefaultValue = true;
            sizes.Columns.Add("Level", typeof(byte)).DefaultValue = (byte)3;
            // Guid and other types without their own mapping are expected as nvarchar(max).
            sizes.Columns.Add("Ref", typeof(Guid));
            sizes.Columns.Add("Weight", typeof(float));
            var code = sizes.Columns.Add("Code", typeof(string));
            code.MaxLength = 255;
            // Unique adds UNIQUE to the column, and MaxLength 255 gives nvarchar(255).
            code.Unique = true;

            var pairs = new DataTable("Pairs");
            pairs.Columns.Add("A", typeof(int));
            pairs.Columns.Add("B", typeof(string)).MaxLength = 10;
            // Setting a primary key makes DataTable turn AllowDBNull off for its columns, hence
            // NOT NULL on A and B and the PK_Pairs constraint over both.
            pairs.PrimaryKey = new[] { pairs.Columns[0], pairs.Columns[1] };

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string sizesSql;
            try
            {
                // a decimal comma must not reach the SQL
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                sizesSql = SQLServerConverter.GetCreateTableSql(sizes);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal("CREATE TABLE [Sizes] (\n\t[Id] bigint IDENTITY(0,1),\n\t[Ratio] float,\n\t[Price] decimal(18, 6),\n\t[Flag] bit," +
                "\n\t[Level] tinyint,\n\t[Ref] nvarchar(max),\n\t[Weight] real,\n\t[Code] nvarchar(255) UNIQUE\n);\n" +
                "\nALTER TABLE [Sizes] ADD CONSTRAINT [DF_Sizes_Ratio]  DEFAULT (2.5) FOR [Ratio];" +
                "\nALTER TABLE [Sizes] ADD CONSTRAINT [DF_Sizes_Price]  DEFAULT (1.25) FOR [Price];" +
                "\nALTER TABLE [Sizes] ADD CONSTRAINT [DF_Sizes_Flag]  DEFAULT ('True') FOR [Flag];" +
                "\nALTER TABLE [Sizes] ADD CONSTRAINT [DF_Sizes_Level]  DEFAULT ('3') FOR [Level];", sizesSql);
            Assert.Equal("CREATE TABLE [Pairs] (\n\t[A] int NOT NULL,\n\t[B] nvarchar(10) NOT NULL," +
                "\n\tCONSTRAINT [PK_Pairs] PRIMARY KEY ([A],[B])\n);\n", SQLServerConverter.GetCreateTableSql(pairs));
        }

        [Fact]
        public void Main_WrongArgumentsOrNoServer_ReportsAndExitsWithOne()
        {
            // The assembly's entry point is the converter's Main; Invoke returns its int exit code
            // boxed.
            var main = typeof(SQLServerConverter).Assembly.EntryPoint;
            TextWriter error = Console.Error;
            var captured = new StringWriter();
            // Standard error is captured for the assert below and restored in finally even if an
            // assert fails.
            Console.SetError(captured);
            // A random path that does not exist, so neither call can find a source database.
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mdf");
            try
            {
                // One argument is the wrong count and gets the usage text; two arguments get past
                // that check but still end with exit code 1.
                Assert.Equal(1, main.Invoke(null, new object[] { new[] { source } }));
                Assert.Equal(1, main.Invoke(null, new object[] { new[] { source, source + ".mdf" } }));
            }
            finally { Console.SetError(error); }
            string[] lines = captured.ToString().Trim().Split('\n');
            Assert.Equal(new[] { "Usage: MdbConverter <source database file> <target .mdf file>" }, lines.Take(1));
            // Two lines in all: the usage line from the first call and one error line from the
            // second.
            Assert.Equal(2, lines.Length);
        }
    }
}
