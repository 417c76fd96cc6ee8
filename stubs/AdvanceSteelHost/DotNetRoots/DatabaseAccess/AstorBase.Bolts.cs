// Stand-in for the bolt, nut/washer and shared lookup members of the host's AstorBase
// (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess), working on these tables of eDatabase.AstorBase:
//   Grades ([Key] PK, [RunName], [Author]), Diameters ([Diameter] REAL PK), Sources ([Key] PK, [RunName]),
//   Sets ([Key] PK, [RunName]), HoleLocations / HoleTypes ([ID] INT PK, [RunName]),
//   BoltStandards ([Standard] PK, [RunName], [StandardSet], [AutoLength] INT, [Author]),
//   SetOfBolts ([Standard], [Material], [Diameter], [Assembly], [Source], [Author]; PK the first four),
//   SetBolts ([Standard], [Material], [Diameter], [Length], [A], [B], [Corners] INT, [Source], [Author];
//     PK the first four; studs share it),
//   BoltGripLengths ([Standard], [Material], [Diameter], [Assembly], [Row] INT, [Grip1], [Grip2], [Grip3];
//     rows 0-3 = min grip, max grip, length at min grip, length step),
//   BoltHoles ([Standard], [Material], [Diameter], [Assembly], [HoleLocation] INT, [HoleType] INT,
//     [Tolerance], [Depth], [Angle], [HeadDiam]),
//   SetNutsBolts ([TypeName], [Material], [Diameter], [A], [B] (height), [Corners] INT, [PartName], [Weight],
//     [Author], [Source], [Type] INT; PK TypeName, Material, Diameter, Type),
//   NutWasherTypes ([Type] INT PK, [RunName]),
//   SetParameters ([Assembly], [Position] INT (0 above, 1 below, 2 bottom), [Order] INT, [Type] INT, [TypeName]).
// Filters are DataTable.Select expressions; "" and -1 match any value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using ASRepository;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstorBase
    {
        #region filters

        internal static string Quote(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        internal static string Number(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>Joins "[column] = value" terms of the given values; "" and -1 are left out.</summary>
        internal static string Criteria(params object[] columnValues)
        {
            List<string> terms = new List<string>();
            for (int i = 0; i < columnValues.Length; i += 2)
            {
                string column = (string)columnValues[i];
                object value = columnValues[i + 1];
                if (value is string text)
                {
                    if (text != "") terms.Add("[" + column + "] = " + Quote(text));
                }
                else if (Convert.ToDouble(value) != -1)
                {
                    terms.Add("[" + column + "] = " + Number(Convert.ToDouble(value)));
                }
            }
            return terms.Count == 0 ? "" : string.Join(" AND ", terms);
        }

        #endregion

        #region shared lookups

        public DataTable getGrades(out string idColumn, out string nameColumn) { idColumn = "Key"; nameColumn = "RunName"; return ReadTable("Grades"); }
        public DataTable GetGradeTable() => ReadTable("Grades");
        public string CreateSearchParameters4Grade(string grade) => Criteria("Key", grade);
        public void CreateGradeRow(DataRow row, string grade, string author) { row["Key"] = grade; row["RunName"] = grade; row["Author"] = author; }
        public void SaveGradeTable(DataTable table) => SaveTable(table);

        public DataTable getDiameters(out string idColumn, out string nameColumn) { idColumn = "Diameter"; nameColumn = "Diameter"; return ReadTable("Diameters"); }
        public DataTable GetDiametersTable() => ReadTable("Diameters");
        public string CreateSearchParameters4Diameters(double diameter) => "[Diameter] = " + Number(diameter);
        public void CreateDiametersRow(DataRow row, double diameter) { row["Diameter"] = diameter; }
        public void SaveDiametersTable(DataTable table) => SaveTable(table);

        public DataTable getSources(out string idColumn, out string nameColumn) { idColumn = "Key"; nameColumn = "RunName"; return ReadTable("Sources"); }
        public DataTable GetSourcesTable() => ReadTable("Sources");
        public string CreateSearchParameters4Sources(string source) => Criteria("Key", source);
        public void CreateSourcesRow(DataRow row, string source, string description) { row["Key"] = source; row["RunName"] = description == "" ? source : description; }
        public void SaveSourcesTable(DataTable table) => SaveTable(table);

        public DataTable getSetsNames(out string idColumn, out string nameColumn) { idColumn = "Key"; nameColumn = "RunName"; return ReadTable("Sets"); }
        public DataTable GetSetsTable() => ReadTable("Sets");
        public string CreateSearchParameters4Sets(string set) => Criteria("Key", set);
        public void CreateSetsRow(DataRow row, string set) { row["Key"] = set; row["RunName"] = set; }
        public void SaveSetsTable(DataTable table) => SaveTable(table);

        public DataTable getHoleLocation(out string idColumn, out string nameColumn) { idColumn = "ID"; nameColumn = "RunName"; return ReadTable("HoleLocations"); }
        public DataTable getHoleType(out string idColumn, out string nameColumn) { idColumn = "ID"; nameColumn = "RunName"; return ReadTable("HoleTypes"); }

        /// <summary>The grades (Key, RunName) used by the rows; anchorRows: the rows are anchor names ([Grade]), else [Material].</summary>
        public DataTable GetFilteredGrades(DataTable rows, bool anchorRows)
        {
            return FilterLookup(ReadTable("Grades"), "Key", rows, anchorRows ? "Grade" : "Material");
        }

        /// <summary>The sets (Key, RunName) used by the rows ([Assembly]); anchorRows as for GetFilteredGrades.</summary>
        public DataTable GetFilteredSets(DataTable rows, bool anchorRows)
        {
            return FilterLookup(ReadTable("Sets"), "Key", rows, "Assembly");
        }

        /// <summary>The distinct diameters of the rows, in a [Diameter] column.</summary>
        public DataTable GetFilteredDiameters(DataTable rows)
        {
            if (rows == null || !rows.Columns.Contains("Diameter")) return null;
            DataTable result = rows.DefaultView.ToTable(true, "Diameter");
            result.DefaultView.Sort = "Diameter ASC";
            return result.DefaultView.ToTable();
        }

        private static DataTable FilterLookup(DataTable lookup, string keyColumn, DataTable rows, string rowColumn)
        {
            HashSet<string> used = new HashSet<string>(rows.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[rowColumn])));
            DataTable result = lookup.Clone();
            foreach (DataRow row in lookup.Rows)
            {
                if (used.Contains(Convert.ToString(row[keyColumn]))) result.ImportRow(row);
            }
            return result;
        }

        #endregion

        #region bolt standards

        public DataTable getBoltStandard(out string displayColumn, out string keyColumn) { displayColumn = "RunName"; keyColumn = "Standard"; return ReadTable("BoltStandards"); }
        public DataTable GetBoltFromStandard(string standard) => ReadWhere("BoltStandards", "Standard", standard);
        public string GetBoltAutoCalcColName() => "AutoLength";

        /// <summary>Adds the standard, or sets its auto-length flag when it exists.</summary>
        public void AddBoltToStandard(string standard, string author, bool autoLength, string standardSet)
        {
            if (Execute("UPDATE [BoltStandards] SET [AutoLength] = @p0 WHERE [Standard] = @p1", autoLength ? 1 : 0, standard) == 0)
            {
                Execute("INSERT INTO [BoltStandards] ([Standard], [RunName], [StandardSet], [AutoLength], [Author]) VALUES (@p0, @p0, @p1, @p2, @p3)",
                    standard, standardSet, autoLength ? 1 : 0, author);
            }
        }

        public void DeleteBoltFromStandard(string standard)
        {
            Execute("DELETE FROM [BoltStandards] WHERE [Standard] = @p0", standard);
        }

        /// <summary>Renames the standard in all bolt tables.</summary>
        public void RenameBoltFromStandard(string standard, string newName)
        {
            Execute("UPDATE [BoltStandards] SET [Standard] = @p0, [RunName] = @p0 WHERE [Standard] = @p1", newName, standard);
            foreach (string table in new[] { "SetOfBolts", "SetBolts", "BoltGripLengths", "BoltHoles" })
            {
                Execute("UPDATE [" + table + "] SET [Standard] = @p0 WHERE [Standard] = @p1", newName, standard);
            }
        }

        #endregion

        #region set of bolts (standard, grade, diameter, set)

        public DataTable GetSetOfBoltsTable() => ReadTable("SetOfBolts");
        public void SaveSetOfBoltsTable(DataTable table) => SaveTable(table);

        public string GetSetOfBoltsFilterCriteria(string standard, string material, double diameter, string set)
        {
            return Criteria("Standard", standard, "Material", material, "Diameter", diameter, "Assembly", set);
        }

        public void ModifyBoltStandard(DataRow row, string standard) { row["Standard"] = standard; }
        public void ModifyBoltGrade(DataRow row, string material) { row["Material"] = material; }
        public void ModifyBoltDiameter(DataRow row, double diameter) { row["Diameter"] = diameter; }
        public void ModifyBoltSet(DataRow row, string set) { row["Assembly"] = set; }

        /// <summary>Adds the (standard, grade, diameter, set) row unless present, with its source.</summary>
        public void AddBoltToSetOfBolts(string standard, string material, double diameter, string set, string source, string author)
        {
            if (Execute("UPDATE [SetOfBolts] SET [Source] = @p0 WHERE [Standard] = @p1 AND [Material] = @p2 AND [Diameter] = @p3 AND [Assembly] = @p4",
                    source, standard, material, diameter, set) == 0)
            {
                Execute("INSERT INTO [SetOfBolts] ([Standard], [Material], [Diameter], [Assembly], [Source], [Author]) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    standard, material, diameter, set, source, author);
            }
        }

        #endregion

        #region set bolts (bolt lengths)

        private static readonly string[] SetBoltsDistanceColumns = { "Length", "A", "B" };

        public DataTable GetSetBoltsTable() => ReadTable("SetBolts");
        public void SaveSetBoltsTable(DataTable table) => SaveTable(table);
        public string GetSetBoltsFilterCriteria(string standard, string material, double diameter) => Criteria("Standard", standard, "Material", material, "Diameter", diameter);
        public string GetSetBoltsSortColumn() => "Length ASC";
        public string GetSetBoltsLengthColName() => "Length";

        /// <summary>The grid columns (bindings) and, in prompts, their header prompt keys.</summary>
        public ArrayList GetSetBoltsColumns(out ArrayList prompts)
        {
            prompts = new ArrayList { "IDS_BOLTS_BOLTLENGTH" };
            return new ArrayList { "Length" };
        }

        /// <summary>A, B and corners of the first length row of the bolt (0 when it has none).</summary>
        public void GetSetBoltsParameters(string standard, string material, double diameter, out double a, out double b, out int corners)
        {
            DataRow[] rows = GetSetBoltsTable().Select(GetSetBoltsFilterCriteria(standard, material, diameter));
            a = rows.Length == 0 ? 0 : ToDouble(rows[0]["A"]);
            b = rows.Length == 0 ? 0 : ToDouble(rows[0]["B"]);
            corners = rows.Length == 0 ? 0 : Convert.ToInt32(rows[0]["Corners"] == DBNull.Value ? 0 : rows[0]["Corners"]);
        }

        /// <summary>The length table with Length, A and B as display strings in the units.</summary>
        public DataTable GetConvertedSetBoltsTable(UnitsSet units)
        {
            DataTable raw = GetSetBoltsTable();
            DataTable conv = raw.Clone();
            foreach (string column in SetBoltsDistanceColumns) conv.Columns[column].DataType = typeof(string);
            Unit unit = units.GetUnit(Unit.eUnitType.kDistance);
            foreach (DataRow row in raw.Rows)
            {
                DataRow newRow = conv.NewRow();
                foreach (DataColumn column in raw.Columns)
                {
                    newRow[column.ColumnName] = SetBoltsDistanceColumns.Contains(column.ColumnName) && row[column] != DBNull.Value
                        ? unit.GetDisplayString(ToDouble(row[column]), false, false, false, false, ' ', false, false)
                        : row[column];
                }
                conv.Rows.Add(newRow);
            }
            conv.AcceptChanges();
            return conv;
        }

        /// <summary>Writes the key fields, A, B (display strings) and corners into a row of the converted table.</summary>
        public void ModifySetBoltsRow(DataRow row, string standard, string material, double diameter, double a, double b, int corners, string author, string source, UnitsSet units)
        {
            Unit unit = units.GetUnit(Unit.eUnitType.kDistance);
            row["Standard"] = standard;
            row["Material"] = material;
            row["Diameter"] = diameter;
            row["A"] = unit.GetDisplayString(a, false, false, false, false, ' ', false, false);
            row["B"] = unit.GetDisplayString(b, false, false, false, false, ' ', false, false);
            row["Corners"] = corners;
            row["Source"] = source;
            if (author != "") row["Author"] = author;
        }

        /// <summary>Carries the added, changed and deleted rows of the converted table over to the raw one.</summary>
        public void ConvertSetBoltsTableRows(DataTable conv, DataTable raw, UnitsSet units)
        {
            Unit unit = units.GetUnit(Unit.eUnitType.kDistance);
            WriteBackConverted(conv, raw, units, SetBoltsDistanceColumns, row => raw.Select(
                Criteria("Standard", (string)row["Standard", DataRowVersion.Original], "Material", (string)row["Material", DataRowVersion.Original],
                    "Diameter", ToDouble(row["Diameter", DataRowVersion.Original])) + " AND [Length] = " + Number(unit.GetDoubleValue(Convert.ToString(row["Length", DataRowVersion.Original])))).FirstOrDefault());
        }

        /// <summary>
        /// Carries the added, changed and deleted rows of a table shown in display units over to its raw
        /// table, distances back in internal units; findOriginal finds the raw row of a changed one.
        /// </summary>
        private static void WriteBackConverted(DataTable conv, DataTable raw, UnitsSet units, string[] distanceColumns, Func<DataRow, DataRow> findOriginal)
        {
            Unit unit = units.GetUnit(Unit.eUnitType.kDistance);
            foreach (DataRow row in conv.Rows)
            {
                if (row.RowState == DataRowState.Unchanged) continue;
                DataRow target = row.RowState == DataRowState.Added ? null : findOriginal(row);
                if (row.RowState == DataRowState.Deleted)
                {
                    target?.Delete();
                    continue;
                }
                if (target == null)
                {
                    target = raw.NewRow();
                    raw.Rows.Add(target);
                }
                foreach (DataColumn column in conv.Columns)
                {
                    object value = row[column];
                    if (distanceColumns.Contains(column.ColumnName) && value != DBNull.Value)
                        value = unit.GetDoubleValue(Convert.ToString(value));
                    target[column.ColumnName] = value;
                }
            }
            conv.AcceptChanges();
        }

        public void CopySetBoltsRow(DataRow target, DataRow source)
        {
            target.ItemArray = source.ItemArray;
        }

        #endregion

        #region grip lengths and holes

        private static readonly string[] GripColumns = { "Grip1", "Grip2", "Grip3" };

        /// <summary>The grip columns (names) and, in prompts, the prompt keys of their sections; column 0 is the row label.</summary>
        public ArrayList GetBoltGripLengthsColumns(out ArrayList prompts)
        {
            prompts = new ArrayList { "" };
            ArrayList columns = new ArrayList { "Row" };
            foreach (string column in GripColumns)
            {
                prompts.Add("IDS_BOLTS_GRIPLENGTH");
                columns.Add(column);
            }
            return columns;
        }

        /// <summary>The four grip rows (Row 0-3, Grip1-3) of the bolt; empty cells when none are stored.</summary>
        public DataTable GetBoltGripLengths(string standard, string material, double diameter, string set)
        {
            DataTable stored = ReadTable("BoltGripLengths");
            DataTable result = new DataTable("BoltGripLengths");
            result.Columns.Add("Row", typeof(int));
            foreach (string column in GripColumns) result.Columns.Add(column, typeof(string));
            for (int i = 0; i < 4; i++)
            {
                DataRow row = result.Rows.Add(i);
                DataRow found = stored.Select(GetSetOfBoltsFilterCriteria(standard, material, diameter, set) + " AND [Row] = " + i).FirstOrDefault();
                foreach (string column in GripColumns)
                    row[column] = found == null ? "" : Convert.ToString(found[column], CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>The grip rows with their cells as numbers (in the database's length unit, mm); empty cells stay "".</summary>
        public DataTable GetGripLengthsConvert(DataTable gripLengths, UnitsSet units)
        {
            DataTable result = gripLengths.Clone();
            foreach (DataColumn column in result.Columns) column.DataType = typeof(object);
            foreach (DataRow row in gripLengths.Rows)
            {
                DataRow newRow = result.Rows.Add();
                foreach (DataColumn column in gripLengths.Columns)
                {
                    string text = Convert.ToString(row[column], CultureInfo.InvariantCulture);
                    newRow[column.ColumnName] = text == "" ? (object)"" : double.Parse(text, CultureInfo.InvariantCulture);
                }
            }
            return result;
        }

        /// <summary>Total height of the nuts and washers of a set table (GetSetParameterTable).</summary>
        public double GetHeightFromSetParameterTable(DataTable setParameters)
        {
            if (setParameters == null) return 0;
            return setParameters.Rows.Cast<DataRow>().Sum(r => r["Height"] == DBNull.Value ? 0 : ToDouble(r["Height"]));
        }

        /// <summary>
        /// The elements of a set (SetParameters rows, ordered) with the height (B) of the nut or washer
        /// of the grade and diameter in [Height].
        /// </summary>
        public DataTable GetSetParameterTable(string set, string material, double diameter)
        {
            DataTable result = ReadWhere("SetParameters", "Assembly", set);
            result.Columns.Add("Height", typeof(double));
            DataTable nuts = GetSetNutsBoltsTable();
            foreach (DataRow row in result.Rows)
            {
                DataRow nut = nuts.Select(Criteria("TypeName", Convert.ToString(row["TypeName"]), "Material", material, "Diameter", diameter)
                    + " AND [Type] = " + Convert.ToInt32(row["Type"])).FirstOrDefault();
                if (nut != null && nut["B"] != DBNull.Value) row["Height"] = ToDouble(nut["B"]);
            }
            result.DefaultView.Sort = "[Position] ASC, [Order] ASC";
            return result.DefaultView.ToTable();
        }

        public DataTable GetSetParametersTable() => ReadTable("SetParameters");
        public void SaveSetParametersTable(DataTable table) => SaveTable(table);

        public void getHoleSettings(string standard, string material, double diameter, string set, out int location, out int type,
            out double tolerance, out double depth, out double angle, out double headDiam)
        {
            DataRow row = ReadTable("BoltHoles").Select(GetSetOfBoltsFilterCriteria(standard, material, diameter, set)).FirstOrDefault();
            ReadHoleRow(row, out location, out type, out tolerance, out depth, out angle, out headDiam);
        }

        /// <summary>Stores the hole settings of the bolt (one row per standard, grade, diameter, set).</summary>
        public void SetHoleSettings(string standard, string material, double diameter, string set, int location, int type,
            double tolerance, double depth, double angle, double headDiam)
        {
            Execute("DELETE FROM [BoltHoles] WHERE [Standard] = @p0 AND [Material] = @p1 AND [Diameter] = @p2 AND [Assembly] = @p3", standard, material, diameter, set);
            Execute("INSERT INTO [BoltHoles] ([Standard], [Material], [Diameter], [Assembly], [HoleLocation], [HoleType], [Tolerance], [Depth], [Angle], [HeadDiam]) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", standard, material, diameter, set, location, type, tolerance, depth, angle, headDiam);
        }

        internal static void ReadHoleRow(DataRow row, out int location, out int type, out double tolerance, out double depth, out double angle, out double headDiam)
        {
            location = row == null ? -1 : Convert.ToInt32(row["HoleLocation"]);
            type = row == null ? -1 : Convert.ToInt32(row["HoleType"]);
            tolerance = row == null ? 0 : ToDouble(row["Tolerance"]);
            depth = row == null ? 0 : ToDouble(row["Depth"]);
            angle = row == null ? 0 : ToDouble(row["Angle"]);
            headDiam = row == null ? 0 : ToDouble(row["HeadDiam"]);
        }

        /// <summary>Deletes the grip and hole rows of the bolt ("" and -1 match any value).</summary>
        public void deleteGripsAndHoles(string standard, string material, double diameter, string set)
        {
            foreach (string name in new[] { "BoltGripLengths", "BoltHoles" })
            {
                DataTable table = ReadTable(name);
                string filter = GetSetOfBoltsFilterCriteria(standard, material, diameter, set);
                foreach (DataRow row in table.Select(filter)) row.Delete();
                SaveTable(table);
            }
        }

        /// <summary>Copies the grip and hole rows of the source bolt under the target; "" and -1 targets keep the source value.</summary>
        public void dupeAndSaveGripsAndHoles(string standard, string material, double diameter, string set,
            string toStandard, string toMaterial, double toDiameter, string toSet)
        {
            foreach (string name in new[] { "BoltGripLengths", "BoltHoles" })
            {
                DataTable table = ReadTable(name);
                foreach (DataRow row in table.Select(GetSetOfBoltsFilterCriteria(standard, material, diameter, set)))
                {
                    DataRow copy = table.NewRow();
                    copy.ItemArray = row.ItemArray;
                    if (toStandard != "") copy["Standard"] = toStandard;
                    if (toMaterial != "") copy["Material"] = toMaterial;
                    if (toDiameter != -1) copy["Diameter"] = toDiameter;
                    if (toSet != "") copy["Assembly"] = toSet;
                    if (table.Select(KeyFilter(copy, "Row")).Length == 0) table.Rows.Add(copy);
                }
                SaveTable(table);
            }
        }

        private static string KeyFilter(DataRow row, string extraColumn)
        {
            string filter = Criteria("Standard", (string)row["Standard"], "Material", (string)row["Material"], "Assembly", (string)row["Assembly"])
                + " AND [Diameter] = " + Number(ToDouble(row["Diameter"]));
            if (row.Table.Columns.Contains(extraColumn)) filter += " AND [" + extraColumn + "] = " + Convert.ToInt32(row[extraColumn]);
            return filter;
        }

        internal static double ToDouble(object value)
        {
            return value == DBNull.Value ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region nuts and washers

        public DataTable GetSetNutsBoltsTable() => ReadTable("SetNutsBolts");
        public void SaveSetNutsBoltsTable(DataTable table) => SaveTable(table);
        public string GetSetNutsBoltsFilterCriteria(string typeName, string material, double diameter) => Criteria("TypeName", typeName, "Material", material, "Diameter", diameter);

        /// <summary>Exact match of a nut/washer row (type name, grade, diameter).</summary>
        public string CreateSearchParameters4SetNutsBolts(string typeName, string material, double diameter)
        {
            return "[TypeName] = " + Quote(typeName) + " AND [Material] = " + Quote(material) + " AND [Diameter] = " + Number(diameter);
        }

        public void CreateSetNutsBoltsRow(DataRow row, string typeName, string material, double diameter, double b, int corners, double a,
            string partName, double weight, string author, string source, int type)
        {
            row["TypeName"] = typeName;
            row["Material"] = material;
            row["Diameter"] = diameter;
            row["B"] = b;
            row["Corners"] = corners;
            row["A"] = a;
            row["PartName"] = partName;
            row["Weight"] = weight;
            row["Author"] = author;
            row["Source"] = source;
            row["Type"] = type;
        }

        /// <summary>The type names of one kind (nut or washer), in two equal columns (TypeName, RunName).</summary>
        public DataTable getWashersOrNutTable(int type, out string idColumn, out string nameColumn)
        {
            idColumn = "TypeName";
            nameColumn = "RunName";
            return ReadTable("SetNutsBolts", "SELECT DISTINCT [TypeName], [TypeName] AS [RunName] FROM [SetNutsBolts] WHERE [Type] = @p0", type);
        }

        public string getWashersOrNutName(int type)
        {
            return Convert.ToString(Scalar("SELECT [RunName] FROM [NutWasherTypes] WHERE [Type] = @p0", type));
        }

        public DataTable getWashersNutTypeTable(out string valueColumn, out string displayColumn)
        {
            valueColumn = "Type";
            displayColumn = "RunName";
            return ReadTable("NutWasherTypes");
        }

        /// <summary>The rows of a nut/washer type name of one kind; the grade column is named in gradeColumn.</summary>
        public DataTable GetSetNutsBoltsGradeCol(string typeName, int type, out string gradeColumn)
        {
            gradeColumn = "Material";
            return GetSetNutsBoltsTable().Select(Criteria("TypeName", typeName) + " AND [Type] = " + type).CopyToDataTable(GetSetNutsBoltsTable());
        }

        public DataTable GetSetNutsBoltsDiamCol(string typeName, int type, string material, out string diameterColumn)
        {
            diameterColumn = "Diameter";
            DataTable rows = GetSetNutsBoltsTable();
            return GetFilteredDiameters(rows.Select(Criteria("TypeName", typeName, "Material", material) + " AND [Type] = " + type).CopyToDataTable(rows));
        }

        #endregion
    }

    internal static class DataRowArrayExtensions
    {
        /// <summary>The rows copied into a table shaped like shape (also when there are none).</summary>
        public static DataTable CopyToDataTable(this DataRow[] rows, DataTable shape)
        {
            DataTable table = shape.Clone();
            foreach (DataRow row in rows) table.ImportRow(row);
            return table;
        }
    }
}
