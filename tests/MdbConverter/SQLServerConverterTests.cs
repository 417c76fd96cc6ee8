/*
 * Checks the CREATE TABLE text that SQLServerConverter.GetCreateTableSql builds from a DataTable,
 * with no server running: column types, identity, primary key and default constraints.
 */
using System.Data;
using MdbConverter;
using Xunit;

namespace SteelAddOns.Tests.MdbConverter
{
    /// <summary>
    /// The conversion needs SQL Server LocalDB; only the table DDL is made without a server.
    /// </summary>
    public class SQLServerConverterTests
    {
        [Fact]
        public void GetCreateTableSql_TypesKeysIdentityAndDefaults()
        {
            // The ']' in the table name is expected doubled inside brackets, as "[Bolt]]s]", in
            // every name built from it, the PK_ and DF_ constraint names included.
            var table = new DataTable("Bolt]s");
            var key = table.Columns.Add("Key", typeof(int));
            key.AutoIncrement = true;
            key.AutoIncrementSeed = 1;
            key.AllowDBNull = false;
            table.Columns.Add("Name", typeof(string)).MaxLength = 50;
            // Length 50 is expected as nvarchar(50) but 300 as nvarchar(max); Grade, with no
            // MaxLength set, is also expected as nvarchar(max).
            table.Columns.Add("Note", typeof(string)).MaxLength = 300;
            table.Columns.Add("Grade", typeof(string)).DefaultValue = "it's";
            table.Columns.Add("Count", typeof(short)).DefaultValue = (short)3;
            // This default gets no DEFAULT constraint in the expected text, which has only
            // Grade's, with its apostrophe doubled, and Count's.
            table.Columns.Add("Made", typeof(System.DateTime)).DefaultValue = new System.DateTime(2020, 1, 1);
            table.PrimaryKey = new[] { key };

            string sql = SQLServerConverter.GetCreateTableSql(table);

            Assert.Equal("CREATE TABLE [Bolt]]s] (\n\t[Key] int IDENTITY(1,1) NOT NULL UNIQUE,\n\t[Name] nvarchar(50),\n\t[Note] nvarchar(max)," +
                "\n\t[Grade] nvarchar(max),\n\t[Count] smallint,\n\t[Made] datetime,\n\tCONSTRAINT [PK_Bolt]]s] PRIMARY KEY ([Key])\n);\n" +
                "\nALTER TABLE [Bolt]]s] ADD CONSTRAINT [DF_Bolt]]s_Grade]  DEFAULT ('it''s') FOR [Grade];" +
                "\nALTER TABLE [Bolt]]s] ADD CONSTRAINT [DF_Bolt]]s_Count]  DEFAULT (3) FOR [Count];", sql);
        }
    }
}
