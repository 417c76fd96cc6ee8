// Stand-in for the host's database access singleton AstorBase (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess),
// working on the tables of eDatabase.AstorBase. This file: the singleton, studs, object properties, units,
// authors and the preferred sizes lookups (bolts and anchors: AstorBase.Bolts.cs, AstorBase.Anchors.cs).
// Tables used here:
//   StudStandards ([Standard] PK, [RunName], [Author]); studs keep their length rows in SetBolts
//     ([Standard], [Material] = grade, [Diameter], [Length], [A], [B], [Corners], [Source], [Author]),
//   StudGrades ([Key] PK, [RunName], [Author]), StudDiameters ([Diameter] REAL PK, [DisplayDiameter]: the text the user gave to show),
//   StudDiameterParameters ([Diameter], [Increment], [Along], [Across]; PK the first two),
//   StudRelations ([Standard], [Material], [Diameter]; all PK),
//   Material ([Key] PK, [Name], [GroupID] INT, [Density], [Norm], [Author], [Drawing], [Fy], [Fu], [E]),
//   Coating ([Key] PK, [Name], [Author], [Drawing]), ModelRole ([Key] PK, [Name], [Author], [GroupID] INT),
//   BoltsCoating ([Key] PK, [Name], [Author]), Notes / ApprovalComment / Texts ([Name] PK, [Description]),
//   ApprovalStatus ([Name] PK, [Color]), MaterialGroups / ModelRoleGroups ([ID] INT PK, [Name]),
//   UnitsOfAngle, UnitsOfDistance, UnitsOfArea, UnitsOfAreaDistance, UnitsOfWeight, UnitsOfWeightDistance,
//     UnitsOfStress, UnitsOfDensity, UnitsOfVolume ([Key] INT PK, [RunName], [BasisUnit] INT, [Factor], [UnitsTypeKey] INT),
//   UnitsType ([Key] INT PK, [RunName], [BasisUnitKey] INT: the basis unit whose formats these are),
//   UnitsPrecision ([Key] INT PK, [RunName], [UnitsTypeKey] INT: the format; 0 = plain decimals),
//   Authors ([Key] PK, [Text]), Countries ([ID] INT PK, [RunName]).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ASRepository;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstorBase : DatabaseAccessBasis
    {
        private static AstorBase _instance;

        private AstorBase() : base(eDatabase.AstorBase) { }

        public static AstorBase Instance
        {
            get { return _instance ?? (_instance = new AstorBase()); }
        }

        /// <summary>Nothing is cached here: every read goes to the database.</summary>
        public void ResetCache()
        {
        }

        #region studs

        public DataTable getStudStandard(out string displayColumn, out string keyColumn) { displayColumn = "RunName"; keyColumn = "Standard"; return ReadTable("StudStandards"); }

        public void AddStudToStandard(string standard, string author)
        {
            if (Convert.ToInt32(Scalar("SELECT COUNT(*) FROM [StudStandards] WHERE [Standard] = @p0", standard)) == 0)
                Execute("INSERT INTO [StudStandards] ([Standard], [RunName], [Author]) VALUES (@p0, @p0, @p1)", standard, author);
        }

        /// <summary>Removes the stud standard and its relations (its length rows are deleted by the caller).</summary>
        public void DeleteStudFromStandard(string standard)
        {
            Execute("DELETE FROM [StudStandards] WHERE [Standard] = @p0", standard);
            Execute("DELETE FROM [StudRelations] WHERE [Standard] = @p0", standard);
        }

        public void RenameStudFromStandard(string standard, string newName)
        {
            Execute("UPDATE [StudStandards] SET [Standard] = @p0, [RunName] = @p0 WHERE [Standard] = @p1", newName, standard);
            foreach (string table in new[] { "SetBolts", "StudRelations" })
                Execute("UPDATE [" + table + "] SET [Standard] = @p0 WHERE [Standard] = @p1", newName, standard);
        }

        /// <summary>Records that the stud standard exists in the grade and diameter.</summary>
        public void AddStudToRelation(string standard, string grade, double diameter)
        {
            if (Convert.ToInt32(Scalar("SELECT COUNT(*) FROM [StudRelations] WHERE [Standard] = @p0 AND [Material] = @p1 AND [Diameter] = @p2", standard, grade, diameter)) == 0)
                Execute("INSERT INTO [StudRelations] ([Standard], [Material], [Diameter]) VALUES (@p0, @p1, @p2)", standard, grade, diameter);
        }

        /// <summary>Standard, grade, diameter, A, B, corners and source of a SetBolts row of a stud.</summary>
        public void GetStudSetBoltsRowValues(DataRow row, out string standard, out string grade, out double diameter, out double a, out double b, out int corners, out string source)
        {
            standard = Convert.ToString(row["Standard"]);
            grade = Convert.ToString(row["Material"]);
            diameter = ToDouble(row["Diameter"]);
            a = ToDouble(row["A"]);
            b = ToDouble(row["B"]);
            corners = row["Corners"] == DBNull.Value ? 0 : Convert.ToInt32(row["Corners"]);
            source = Convert.ToString(row["Source"]);
        }

        /// <summary>Writes the stud's key fields, A, B (display strings), corners and source into a row of the converted table.</summary>
        public void ModifySetBoltsStudRow(DataRow row, string standard, string grade, double diameter, double a, double b, int corners, string author, string source, UnitsSet units)
        {
            ModifySetBoltsRow(row, standard, grade, diameter, a, b, corners, author, source, units);
        }

        public DataTable GetStudGradeTable() => ReadTable("StudGrades");
        public DataTable getStudGrades(out string valueColumn, out string displayColumn) { valueColumn = "Key"; displayColumn = "RunName"; return ReadTable("StudGrades"); }
        public string CreateSearchParameters4StudGrade(string grade) => Criteria("Key", grade);
        public void CreateStudGradeRow(DataRow row, string grade, string author) { row["Key"] = grade; row["RunName"] = grade; row["Author"] = author; }
        public void SaveStudGradeTable(DataTable table) => SaveTable(table);

        public DataTable GetStudDiametersTable() => ReadTable("StudDiameters");
        public DataTable getStudDiameters(out string valueColumn, out string displayColumn) { valueColumn = "Diameter"; displayColumn = "DisplayDiameter"; return ReadTable("StudDiameters"); }
        public string CreateSearchParameters4StudDiameters(double diameter) => "[Diameter] = " + Number(diameter);
        public void CreateStudDiametersRow(DataRow row, double diameter, string display) { row["Diameter"] = diameter; row["DisplayDiameter"] = display; }
        public void SaveStudDiametersTable(DataTable table) => SaveTable(table);

        public DataTable GetStudDiameterParametersTable() => ReadTable("StudDiameterParameters");
        public string CreateSearchParameters4StudDiameterParameters(double diameter, double increment) => "[Diameter] = " + Number(diameter) + " AND [Increment] = " + Number(increment);
        public void CreateStudDiameterParametersRow(DataRow row, double diameter, double increment, double along, double across)
        {
            row["Diameter"] = diameter;
            row["Increment"] = increment;
            row["Along"] = along;
            row["Across"] = across;
        }
        public void SaveStudDiameterParametersTable(DataTable table) => SaveTable(table);

        /// <summary>The stud grades used by the rows ([Material]).</summary>
        public DataTable GetFilteredStudGrades(DataTable rows) => FilterLookup(ReadTable("StudGrades"), "Key", rows, "Material");

        /// <summary>The distinct diameters of the rows.</summary>
        public DataTable GetFilteredStudDiameters(DataTable rows) => GetFilteredDiameters(rows);

        /// <summary>Writes the stud's rows (narrowed by grade and diameter when given) and the stud lookups into the database file.</summary>
        public void ExportStudEditorStuds(string file, string standard, string grade, double diameter)
        {
            double anyDiameter = diameter == 0.0 ? -1 : diameter;
            using (DbConnection target = OpenFile(file))
            {
                CopyRows(target, "StudStandards", Criteria("Standard", standard));
                CopyRows(target, "SetBolts", GetSetBoltsFilterCriteria(standard, grade, anyDiameter));
                CopyRows(target, "StudRelations", GetSetBoltsFilterCriteria(standard, grade, anyDiameter));
                foreach (string table in new[] { "StudGrades", "StudDiameters", "StudDiameterParameters", "Sources" })
                    CopyRows(target, table, "");
            }
        }

        /// <summary>Adds the studs of the database file (rows whose key is not there yet) to the base database.</summary>
        public void ImportStudEditorStuds(string file)
        {
            using (DbConnection source = OpenFile(file))
            {
                foreach (string table in new[] { "StudGrades", "StudDiameters", "StudDiameterParameters", "Sources", "StudStandards", "SetBolts", "StudRelations" })
                    ImportRows(source, table);
            }
        }

        #endregion

        #region object properties


        public DataTable getMaterialGroups(out string valueColumn, out string displayColumn) { valueColumn = "ID"; displayColumn = "Name"; return ReadTable("MaterialGroups"); }
        public DataTable getModelRoleGroups(out string valueColumn, out string displayColumn) { valueColumn = "ID"; displayColumn = "Name"; return ReadTable("ModelRoleGroups"); }

        public void GetMaterialCols(out string valueColumn, out string nameColumn) { valueColumn = "Key"; nameColumn = "Name"; }
        public void GetCoatingCols(out string valueColumn, out string nameColumn) { valueColumn = "Key"; nameColumn = "Name"; }
        public void GetModelRoleCols(out string valueColumn, out string nameColumn) { valueColumn = "Key"; nameColumn = "Name"; }
        public void GetBoltsCoatingCols(out string valueColumn, out string nameColumn) { valueColumn = "Key"; nameColumn = "Name"; }
        public void GetNotesCols(out string valueColumn, out string nameColumn) { valueColumn = "Name"; nameColumn = "Name"; }
        public void GetApprovalCommentCols(out string valueColumn, out string nameColumn) { valueColumn = "Name"; nameColumn = "Name"; }
        public void GetTextsCols(out string valueColumn, out string nameColumn) { valueColumn = "Name"; nameColumn = "Name"; }
        public void GetApprovalStatusCols(out string valueColumn, out string nameColumn, out string colorColumn) { valueColumn = "Name"; nameColumn = "Name"; colorColumn = "Color"; }

        /// <summary>Key, name, group id, density, group name, drawing name, fy, fu and E of a material row.</summary>
        public void GetMaterialRowValues(DataRow row, out string value, out string name, out int groupId, out string density, out string group,
            out string drawing, out string fy, out string fu, out string e)
        {
            value = Convert.ToString(row["Key"]);
            name = Convert.ToString(row["Name"]);
            groupId = row["GroupID"] == DBNull.Value ? -1 : Convert.ToInt32(row["GroupID"]);
            density = Convert.ToString(row["Density"]);
            DataRow[] groups = ReadTable("MaterialGroups").Select("[ID] = " + groupId);
            group = groups.Length == 0 ? "" : Convert.ToString(groups[0]["Name"]);
            drawing = Convert.ToString(row["Drawing"]);
            fy = Convert.ToString(row["Fy"]);
            fu = Convert.ToString(row["Fu"]);
            e = Convert.ToString(row["E"]);
        }

        public void GetCoatingRowValues(DataRow row, out string value, out string name, out string drawing)
        {
            value = Convert.ToString(row["Key"]);
            name = Convert.ToString(row["Name"]);
            drawing = Convert.ToString(row["Drawing"]);
        }

        public void GetModelRoleRowValues(DataRow row, out string value, out string name, out int groupId)
        {
            value = Convert.ToString(row["Key"]);
            name = Convert.ToString(row["Name"]);
            groupId = row["GroupID"] == DBNull.Value ? -1 : Convert.ToInt32(row["GroupID"]);
        }

        public void GetBoltsCoatingRowValues(DataRow row, out string value, out string name)
        {
            value = Convert.ToString(row["Key"]);
            name = Convert.ToString(row["Name"]);
        }

        public void GetNotesRowValues(DataRow row, out string name, out string description) { name = Convert.ToString(row["Name"]); description = Convert.ToString(row["Description"]); }
        public void GetApprovalCommentRowValues(DataRow row, out string name, out string description) { name = Convert.ToString(row["Name"]); description = Convert.ToString(row["Description"]); }
        public void GetTextsRowValues(DataRow row, out string name, out string description) { name = Convert.ToString(row["Name"]); description = Convert.ToString(row["Description"]); }

        public void GetApprovalStatusRowValues(DataRow row, out string value, out string name, out string color)
        {
            value = Convert.ToString(row["Name"]);
            name = value;
            color = Convert.ToString(row["Color"]);
        }

        public void ChangeMaterialEntry(string key, string name, object group, string density, string norm, string author, string drawing, string fy, string fu, string e)
        {
            Upsert("Material", "Key", key, new[] { "Name", "GroupID", "Density", "Norm", "Author", "Drawing", "Fy", "Fu", "E" },
                name, group, density, norm, author, drawing, fy, fu, e);
        }

        public void ChangeCoatingEntry(string key, string name, string author, string drawing) => Upsert("Coating", "Key", key, new[] { "Name", "Author", "Drawing" }, name, author, drawing);
        public void ChangeModelRoleEntry(string key, string name, string author, object group) => Upsert("ModelRole", "Key", key, new[] { "Name", "Author", "GroupID" }, name, author, group);
        public void ChangeBoltsCoatingEntry(string key, string name, string author) => Upsert("BoltsCoating", "Key", key, new[] { "Name", "Author" }, name, author);
        public void ChangeNotesEntry(string name, string description) => Upsert("Notes", "Name", name, new[] { "Description" }, description);
        public void ChangeApprovalCommentEntry(string name, string description) => Upsert("ApprovalComment", "Name", name, new[] { "Description" }, description);
        public void ChangeApprovalStatusEntry(string name, string color) => Upsert("ApprovalStatus", "Name", name, new[] { "Color" }, color);
        public void ChangeTextsEntry(string name, string description) => Upsert("Texts", "Name", name, new[] { "Description" }, description);

        #endregion

        #region units

        public DataTable GetUnitsOfAngleTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfAngle", out displayColumn, out valueColumn);
        public DataTable GetUnitsOfDistanceTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfDistance", out displayColumn, out valueColumn);
        public DataTable GetUnitsOfAreaTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfArea", out displayColumn, out valueColumn);
        public DataTable GetUnitsOfAreaDistanceTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfAreaDistance", out displayColumn, out valueColumn);
        public DataTable GetUnitsOfWeightTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfWeight", out displayColumn, out valueColumn);
        public DataTable GetUnitsOfWeightDistanceTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfWeightDistance", out displayColumn, out valueColumn);
        public DataTable GetUnitsOfStressTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfStress", out displayColumn, out valueColumn);
        public DataTable GetUnitsOfDensityTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfDensity", out displayColumn, out valueColumn);
        public DataTable GetUnitsOfVolumeTable(out string displayColumn, out string valueColumn) => UnitsTable("UnitsOfVolume", out displayColumn, out valueColumn);

        private DataTable UnitsTable(string table, out string displayColumn, out string valueColumn)
        {
            displayColumn = "RunName";
            valueColumn = "Key";
            return ReadTable(table);
        }

        /// <summary>The formats (UnitsType) of the basis unit of a unit row.</summary>
        public DataTable GetUnitsFormatTable(DataRow unitRow, out string displayColumn, out string valueColumn)
        {
            displayColumn = "RunName";
            valueColumn = "Key";
            return ReadWhere("UnitsType", "BasisUnitKey", Convert.ToInt32(unitRow["BasisUnit"]));
        }

        /// <summary>The precisions of a format.</summary>
        public DataTable GetUnitsPrecision(int format, out string displayColumn, out string valueColumn)
        {
            displayColumn = "RunName";
            valueColumn = "Key";
            return ReadWhere("UnitsPrecision", "UnitsTypeKey", format);
        }

        /// <summary>The precisions of the format of a unit row.</summary>
        public DataTable GetUnitsPrecision(DataRow unitRow, out string displayColumn, out string valueColumn)
        {
            return GetUnitsPrecision(Convert.ToInt32(unitRow["UnitsTypeKey"]), out displayColumn, out valueColumn);
        }

        /// <summary>The plain decimal precisions.</summary>
        public DataTable GetUnitsPrecisionOther(out string displayColumn, out string valueColumn)
        {
            return GetUnitsPrecision(0, out displayColumn, out valueColumn);
        }

        public DataTable GetUnitsOfStressPrecision(DataRow unitRow, out string displayColumn, out string valueColumn)
        {
            return GetUnitsPrecision(unitRow, out displayColumn, out valueColumn);
        }

        public int GetUnitsBasisType(DataRow unitRow) => Convert.ToInt32(unitRow["BasisUnit"]);

        /// <summary>The factor of a unit row to its basis unit (basisType: the row's basis unit).</summary>
        public double GetUnitsFactor(DataRow unitRow, int basisType) => ToDouble(unitRow["Factor"]);

        #endregion

        #region authors

        public DataTable getAuthorsTable() => ReadTable("Authors");

        public void writeToAuthorsTable(string key, string text) => Upsert("Authors", "Key", key, new[] { "Text" }, text);

        public void deleteFromAuthorsTable(string key)
        {
            Execute("DELETE FROM [Authors] WHERE [Key] = @p0", key);
        }

        #endregion

        #region preferred sizes

        /// <summary>The countries (Countries: ID, RunName) whose ID is in the key column of the given rows.</summary>
        public DataTable getFilteredCountryTableForPS(DataTable countries, string countryKeyColumn, out string keyColumn, out string runNameColumn)
        {
            keyColumn = "ID";
            runNameColumn = "RunName";
            return FilterLookup(ReadTable("Countries"), "ID", countries, countryKeyColumn);
        }

        /// <summary>Key and run name columns of a table, in the run field order.</summary>
        public DataTable getSelectionFromTable(string tableName, string keyColumn, string runFieldOrder, string runNameColumn)
        {
            return SelectionTable(ReadTable(tableName), keyColumn, runFieldOrder, runNameColumn);
        }

        #endregion
    }
}
