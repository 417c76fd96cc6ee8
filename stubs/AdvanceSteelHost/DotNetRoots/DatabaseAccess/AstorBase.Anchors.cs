// Stand-in for the anchor members of the host's AstorBase (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess), and for
// the export/import of anchors and bolts to another database file, working on these tables of eDatabase.AstorBase
// (the shared and bolt tables are listed in AstorBase.Bolts.cs):
//   AnchorStandards ([Standard] PK, [RunName], [Author]), AnchorTypes ([ID] INT PK, [RunName]),
//   AnchorNames ([ID] INT PK, [Standard], [Grade], [Diameter], [Assembly], [Type] INT, [Source], [Explode] INT, [Author]),
//   AnchorDefinitions ([ID] INT PK, [NameID] INT, [Length], [ThreadLength], [A], [B], [Author]),
//   AnchorHoles ([AnchorID] INT PK, [HoleLocation] INT, [HoleType] INT, [Tolerance], [Depth], [Angle], [HeadDiam]).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ASRepository;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstorBase
    {
        private static readonly string[] AnchorDefinitionDistanceColumns = { "Length", "ThreadLength", "A", "B" };

        #region anchor standards

        public DataTable getAnchorsStandard(out string displayColumn, out string keyColumn) { displayColumn = "RunName"; keyColumn = "Standard"; return ReadTable("AnchorStandards"); }

        public void AddAnchorToStandard(string standard, string author)
        {
            if (ReadWhere("AnchorStandards", "Standard", standard).Rows.Count == 0)
            {
                Execute("INSERT INTO [AnchorStandards] ([Standard], [RunName], [Author]) VALUES (@p0, @p0, @p1)", standard, author);
            }
        }

        public void DeleteAnchorFromStandard(string standard)
        {
            Execute("DELETE FROM [AnchorStandards] WHERE [Standard] = @p0", standard);
        }

        /// <summary>Renames the standard and its anchor rows; false when the new name is taken.</summary>
        public bool RenameAnchorFromStandard(string standard, string newName)
        {
            if (ReadWhere("AnchorStandards", "Standard", newName).Rows.Count != 0 ||
                ReadWhere("AnchorStandards", "RunName", newName).Rows.Count != 0)
            {
                return false;
            }
            Execute("UPDATE [AnchorStandards] SET [Standard] = @p0, [RunName] = @p0 WHERE [Standard] = @p1", newName, standard);
            Execute("UPDATE [AnchorNames] SET [Standard] = @p0 WHERE [Standard] = @p1", newName, standard);
            return true;
        }

        #endregion

        #region anchor names (standard, grade, diameter, set)

        public DataTable GetAnchorsNameTable() => ReadTable("AnchorNames");
        public void SaveAnchorsNameTable(DataTable table) => SaveTable(table);

        public string GetAnchorsNameFilterCriteria(string standard, string grade, double diameter, string set)
        {
            return Criteria("Standard", standard, "Grade", grade, "Diameter", diameter, "Assembly", set);
        }

        public int GetAnchorsNameCurrentID(DataRow row) => Convert.ToInt32(row["ID"]);
        public int GetAnchorsNameNextID(DataTable table) => NextID(table, "ID");
        public void ModifyAnchorStandard(DataRow row, string standard) { row["Standard"] = standard; }
        public void ModifyAnchorNameID(DataRow row, int id) { row["ID"] = id; }

        public void CreateAnchorsNameRow(DataRow row, int id, string standard, string grade, double diameter, string set,
            int type, string source, bool explode, string author)
        {
            row["ID"] = id;
            row["Standard"] = standard;
            row["Grade"] = grade;
            row["Diameter"] = diameter;
            row["Assembly"] = set;
            row["Type"] = type;
            row["Source"] = source;
            row["Explode"] = explode ? 1 : 0;
            row["Author"] = author;
        }

        /// <summary>Largest ID of the rows (deleted ones included, so ids are not reused before saving) + 1.</summary>
        private static int NextID(DataTable table, string column)
        {
            int max = 0;
            foreach (DataRow row in table.Rows)
            {
                object value = row.RowState == DataRowState.Deleted ? row[column, DataRowVersion.Original] : row[column];
                if (value != DBNull.Value) max = Math.Max(max, Convert.ToInt32(value));
            }
            return max + 1;
        }

        #endregion

        #region anchor definitions (parameters)

        public DataTable GetAnchorsDefinitionTable() => ReadTable("AnchorDefinitions");
        public void SaveAnchorsDefinitionTable(DataTable table) => SaveTable(table);
        public string GetAnchorsDefinitionFilterCriteria(int nameId) => "[NameID] = " + nameId;
        public int GetAnchorsDefinitionNextID(DataTable table) => NextID(table, "ID");
        public void CopyAnchorsDefinitionRow(DataRow target, DataRow source) { target.ItemArray = source.ItemArray; }

        public void SetIDsInDefinition(DataRow row, int id, int nameId, string author)
        {
            row["ID"] = id;
            row["NameID"] = nameId;
            row["Author"] = author;
        }

        /// <summary>The definitions with their lengths as display strings in the units.</summary>
        public DataTable GetConvertedAnchorsDefinitionTable(UnitsSet units)
        {
            DataTable raw = GetAnchorsDefinitionTable();
            DataTable conv = raw.Clone();
            foreach (string column in AnchorDefinitionDistanceColumns) conv.Columns[column].DataType = typeof(string);
            Unit unit = units.GetUnit(Unit.eUnitType.kDistance);
            foreach (DataRow row in raw.Rows)
            {
                DataRow newRow = conv.Rows.Add();
                foreach (DataColumn column in raw.Columns)
                {
                    newRow[column.ColumnName] = AnchorDefinitionDistanceColumns.Contains(column.ColumnName) && row[column] != DBNull.Value
                        ? unit.GetDisplayString(ToDouble(row[column]), false, false, false, false, ' ', false, false)
                        : row[column];
                }
            }
            conv.AcceptChanges();
            return conv;
        }

        /// <summary>Carries the changed, added and deleted rows of the converted definitions over to the raw table (by ID).</summary>
        public void ConvertAnchorsDefinitionRows(DataTable conv, DataTable raw, UnitsSet units)
        {
            WriteBackConverted(conv, raw, units, AnchorDefinitionDistanceColumns,
                row => raw.Select("[ID] = " + Convert.ToInt32(row["ID", DataRowVersion.Original])).FirstOrDefault());
        }

        #endregion

        #region anchor holes

        public void getAnchorHoleSettings(int id, out int location, out int type, out double tolerance, out double depth, out double angle, out double headDiam)
        {
            DataRow row = ReadWhere("AnchorHoles", "AnchorID", id).Rows.Cast<DataRow>().FirstOrDefault();
            ReadHoleRow(row, out location, out type, out tolerance, out depth, out angle, out headDiam);
        }

        public void SetAnchorHoleSettings(int id, int location, int type, double tolerance, double depth, double angle, double headDiam)
        {
            deleteAnchorHoles(id);
            Execute("INSERT INTO [AnchorHoles] ([AnchorID], [HoleLocation], [HoleType], [Tolerance], [Depth], [Angle], [HeadDiam]) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                id, location, type, tolerance, depth, angle, headDiam);
        }

        public void deleteAnchorHoles(int id)
        {
            Execute("DELETE FROM [AnchorHoles] WHERE [AnchorID] = @p0", id);
        }

        public void dupeAnchorHoles(int id, int newId)
        {
            Execute("INSERT INTO [AnchorHoles] ([AnchorID], [HoleLocation], [HoleType], [Tolerance], [Depth], [Angle], [HeadDiam]) " +
                "SELECT @p0, [HoleLocation], [HoleType], [Tolerance], [Depth], [Angle], [HeadDiam] FROM [AnchorHoles] WHERE [AnchorID] = @p1", newId, id);
        }

        #endregion

        #region export / import

        /// <summary>
        /// Writes the anchor rows of the standard (narrowed by grade, diameter and set when given) with
        /// their definitions and holes, and the lookups they use, into the database file.
        /// </summary>
        public void ExportAnchorEditorAnchor(string file, string standard, string grade, double diameter, string set)
        {
            // 0.0 (a full export) and -1 both mean any diameter.
            string nameFilter = GetAnchorsNameFilterCriteria(standard, grade, diameter == 0.0 ? -1 : diameter, set);
            DataRow[] names = GetAnchorsNameTable().Select(nameFilter);
            string ids = names.Length == 0 ? "-1" : string.Join(", ", names.Select(r => Convert.ToString(r["ID"])));
            using (DbConnection target = OpenFile(file))
            {
                CopyRows(target, "AnchorStandards", Criteria("Standard", standard));
                CopyRows(target, "AnchorNames", nameFilter);
                CopyRows(target, "AnchorDefinitions", "[NameID] IN (" + ids + ")");
                CopyRows(target, "AnchorHoles", "[AnchorID] IN (" + ids + ")");
                foreach (string table in new[] { "AnchorTypes", "Grades", "Diameters", "Sources", "Sets", "SetParameters", "SetNutsBolts", "NutWasherTypes" })
                    CopyRows(target, table, "");
            }
        }

        /// <summary>Adds the anchors of the database file (and the lookups they use) to the base database; ids are renumbered.</summary>
        public void ImportAnchorEditorAnchor(string file)
        {
            using (DbConnection source = OpenFile(file))
            {
                foreach (string table in new[] { "AnchorTypes", "Grades", "Diameters", "Sources", "Sets", "SetParameters", "SetNutsBolts", "NutWasherTypes", "AnchorStandards" })
                    ImportRows(source, table);

                DataTable names = GetAnchorsNameTable();
                DataTable definitions = GetAnchorsDefinitionTable();
                DataTable holes = ReadFrom(source, "AnchorHoles");
                DataTable fileDefinitions = ReadFrom(source, "AnchorDefinitions");
                foreach (DataRow fileName in ReadFrom(source, "AnchorNames").Rows)
                {
                    int oldId = Convert.ToInt32(fileName["ID"]);
                    int newId = GetAnchorsNameNextID(names);
                    DataRow name = names.NewRow();
                    CopyMatching(fileName, name);
                    name["ID"] = newId;
                    names.Rows.Add(name);
                    foreach (DataRow fileDefinition in fileDefinitions.Select("[NameID] = " + oldId))
                    {
                        DataRow definition = definitions.NewRow();
                        CopyMatching(fileDefinition, definition);
                        definition["ID"] = GetAnchorsDefinitionNextID(definitions);
                        definition["NameID"] = newId;
                        definitions.Rows.Add(definition);
                    }
                    foreach (DataRow hole in holes.Select("[AnchorID] = " + oldId))
                    {
                        SetAnchorHoleSettings(newId, Convert.ToInt32(hole["HoleLocation"]), Convert.ToInt32(hole["HoleType"]), ToDouble(hole["Tolerance"]),
                            ToDouble(hole["Depth"]), ToDouble(hole["Angle"]), ToDouble(hole["HeadDiam"]));
                    }
                }
                SaveAnchorsNameTable(names);
                SaveAnchorsDefinitionTable(definitions);
            }
        }

        /// <summary>Writes the bolt rows of the standard (narrowed by grade, diameter and set when given) and the lookups they use into the database file.</summary>
        public void ExportBoltEditorBolts(string file, string standard, string material, double diameter, string set)
        {
            double anyDiameter = diameter == 0.0 ? -1 : diameter;
            using (DbConnection target = OpenFile(file))
            {
                CopyRows(target, "BoltStandards", Criteria("Standard", standard));
                CopyRows(target, "SetOfBolts", GetSetOfBoltsFilterCriteria(standard, material, anyDiameter, set));
                CopyRows(target, "SetBolts", GetSetBoltsFilterCriteria(standard, material, anyDiameter));
                CopyRows(target, "BoltGripLengths", GetSetOfBoltsFilterCriteria(standard, material, anyDiameter, set));
                CopyRows(target, "BoltHoles", GetSetOfBoltsFilterCriteria(standard, material, anyDiameter, set));
                foreach (string table in new[] { "Grades", "Diameters", "Sources", "Sets", "SetParameters", "SetNutsBolts", "NutWasherTypes", "HoleLocations", "HoleTypes" })
                    CopyRows(target, table, "");
            }
        }

        /// <summary>Adds the bolts of the database file (rows whose key is not there yet) to the base database.</summary>
        public void ImportBoltEditorBolts(string file)
        {
            using (DbConnection source = OpenFile(file))
            {
                foreach (string table in new[] { "Grades", "Diameters", "Sources", "Sets", "SetParameters", "SetNutsBolts", "NutWasherTypes",
                    "BoltStandards", "SetOfBolts", "SetBolts", "BoltGripLengths", "BoltHoles" })
                    ImportRows(source, table);
            }
        }

        private static DbConnection OpenFile(string file)
        {
            DbConnection connection = DatabaseFactory.CreateDatabase().CreateConnection(new DbFile(file));
            connection.Open();
            return connection;
        }

        private static DataTable ReadFrom(DbConnection connection, string table)
        {
            DataTable result = new DataTable(table);
            if (!HasTable(connection, table)) return result;
            DbDataAdapter adapter = DatabaseFactory.CreateDatabase().CreateDataAdapter("SELECT * FROM [" + table + "]", connection);
            adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            adapter.Fill(result);
            return result;
        }

        private static bool HasTable(DbConnection connection, string table)
        {
            return connection.GetSchema("Tables").Select("TABLE_TYPE = " + DatabaseFactory.CreateDatabase().GetTableSchema)
                .Any(r => string.Equals((string)r["TABLE_NAME"], table, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds the rows of the base table that match the filter to the file's table (created when missing), skipping keys it has.</summary>
        private void CopyRows(DbConnection target, string table, string filter)
        {
            DataTable rows;
            using (DbConnection connection = Open())
            {
                rows = ReadFrom(connection, table);
            }
            if (!HasTable(target, table))
            {
                IDatabase db = DatabaseFactory.CreateDatabase();
                List<string> columns = rows.Columns.Cast<DataColumn>()
                    .Select(c => new ColumnInfo { Name = c.ColumnName, DataType = c.DataType.ToString() }.GetFormatedString(db)).ToList();
                db.CreateTable(target, table, columns, rows.PrimaryKey.Select(c => c.ColumnName).ToList());
            }
            MergeRows(rows.Select(filter), target, table);
        }

        /// <summary>Adds the rows of the file's table to the base table, skipping keys it has.</summary>
        private void ImportRows(DbConnection source, string table)
        {
            DataTable rows = ReadFrom(source, table);
            using (DbConnection connection = Open())
            {
                MergeRows(rows.Select(), connection, table);
            }
        }

        private static void MergeRows(DataRow[] rows, DbConnection connection, string table)
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            DataTable existing = ReadFrom(connection, table);
            foreach (DataRow row in rows)
            {
                if (existing.PrimaryKey.Length > 0 && existing.Rows.Find(existing.PrimaryKey.Select(c => row[c.ColumnName]).ToArray()) != null)
                    continue;
                DataRow newRow = existing.NewRow();
                CopyMatching(row, newRow);
                existing.Rows.Add(newRow);
            }
            DbDataAdapter adapter = db.CreateDataAdapter("SELECT * FROM [" + table + "]", connection);
            DbCommandBuilder builder = db.CreateCommandBuilder(adapter);
            builder.QuotePrefix = "[";
            builder.QuoteSuffix = "]";
            adapter.Update(existing);
        }

        private static void CopyMatching(DataRow source, DataRow target)
        {
            foreach (DataColumn column in target.Table.Columns)
            {
                if (source.Table.Columns.Contains(column.ColumnName)) target[column] = source[column.ColumnName];
            }
        }

        #endregion
    }
}
