// Stand-in for the host's database access singleton AstorGratings (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess),
// working on the tables of eDatabase.AstorGratings:
//   BarGratingSeries ([Key] PK, [RunName]),
//   BarGratings ([Name] PK, [Series], [BearingBarSpacing] INT, [CrossBarSpacing] INT, [BarThickness], [BarWidth], [CrossBar]),
//   other grating tables read by name (their first column is their key).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASRepository;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstorGratings : DatabaseAccessBasis
    {
        private static AstorGratings _instance;

        private AstorGratings() : base(eDatabase.AstorGratings) { }

        public static AstorGratings Instance
        {
            get { return _instance ?? (_instance = new AstorGratings()); }
        }

        /// <summary>The series, key to run name.</summary>
        public Dictionary<string, string> getSeries()
        {
            return ReadTable("BarGratingSeries").Rows.Cast<DataRow>()
                .ToDictionary(r => Convert.ToString(r["Key"]), r => Convert.ToString(r["RunName"]));
        }

        public Dictionary<string, string> getBearingBarSpacingList(string series) => Distinct("BearingBarSpacing", series);
        public Dictionary<string, string> getCrossBarSpacingList(string series, int bearingBarSpacing) => Distinct("CrossBarSpacing", series, bearingBarSpacing);
        public Dictionary<string, string> getBearingBarThicknessList(string series, int bearingBarSpacing, int crossBarSpacing) => Distinct("BarThickness", series, bearingBarSpacing, crossBarSpacing);
        public Dictionary<string, string> getBearingBarWidthList(string series, int bearingBarSpacing, int crossBarSpacing, string thickness) => Distinct("BarWidth", series, bearingBarSpacing, crossBarSpacing, thickness);
        public Dictionary<string, string> getCrossBarList(string series, int bearingBarSpacing, int crossBarSpacing, string thickness, string width) => Distinct("CrossBar", series, bearingBarSpacing, crossBarSpacing, thickness, width);

        private static readonly string[] _levels = { "Series", "BearingBarSpacing", "CrossBarSpacing", "BarThickness", "BarWidth" };

        /// <summary>The distinct values of column among the gratings that match the given leading levels.</summary>
        private Dictionary<string, string> Distinct(string column, params object[] levels)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (DataRow row in ReadTable("BarGratings").Rows)
            {
                bool match = true;
                for (int i = 0; i < levels.Length && match; i++)
                    match = Convert.ToString(row[_levels[i]]) == Convert.ToString(levels[i]);
                string value = Convert.ToString(row[column]);
                if (match && !values.ContainsKey(value))
                    values.Add(value, value);
            }
            return values;
        }

        public DataTable getGratingTableForPS(string tableName, out string keyColumn)
        {
            DataTable table = ReadTable(tableName);
            keyColumn = table.Columns[0].ColumnName;
            return table;
        }

        /// <summary>The rows of the table whose key is one of the items' keys.</summary>
        public DataTable getFilteredGratingTableForPS(string tableName, DataTable items, string itemsKeyColumn)
        {
            string keyColumn;
            DataTable table = getGratingTableForPS(tableName, out keyColumn);
            HashSet<string> keys = new HashSet<string>(items.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[itemsKeyColumn])));
            DataTable kept = table.Clone();
            foreach (DataRow row in table.Rows)
            {
                if (keys.Contains(Convert.ToString(row[keyColumn])))
                    kept.ImportRow(row);
            }
            return kept;
        }

        /// <summary>The gratings of the series masterKeyValue.</summary>
        public DataTable getGratingsForPS(string masterKeyValue, string tableName, out string keyColumn, out string runNameColumn)
        {
            keyColumn = "Name";
            runNameColumn = "Name";
            return ReadWhere(tableName, "Series", masterKeyValue);
        }

        /// <summary>As the base list; the items are already those of the master key.</summary>
        public DataTable getSelectionForPSList(DataTable items, string itemsKeyColumn, string tableName, string keyColumn, string runFieldOrder, string runNameColumn, string masterKeyValue, int masterTableId)
        {
            return getSelectionForPSList(items, itemsKeyColumn, tableName, keyColumn, runFieldOrder, runNameColumn);
        }
    }
}
