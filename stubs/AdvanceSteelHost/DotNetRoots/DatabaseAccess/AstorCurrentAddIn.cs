// Stand-in for the host's database access singleton AstorCurrentAddIn (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess),
// working on the tables of eDatabase.AstorCurrentAddIn (the user's add-in database):
//   the object property tables as in AstorBase (Material, Coating, ModelRole, BoltsCoating, Notes, ApprovalComment,
//     ApprovalStatus, Texts),
//   PreferredSizesProfiles ([ID] INT PK, [Name], [CountryID] INT, [Selected] INT),
//   PreferredSizesItems ([ProfileID] INT, [TypeID] INT, [CategoryID] INT, [TableID] INT, [KeyValue], [MasterTableID] INT,
//     [MasterKeyValue]; all PK),
//   PreferredSizesCategories ([Index] INT PK, [TypeID] INT, [Name]): the side bar's master groups,
//   PreferredSizesCategoryAssignment ([CategoryID] INT, [Index] INT, [AssignID] INT, [Name]): their entries (type ids),
//   PreferredSizesTypes ([TypeID] INT PK, [TableID] INT, [SubCategoryName], [GroupByTableID] INT, 0 = none),
//   PreferredSizesTables ([TableID] INT PK, [TableName], [DBName], [KeyColumn], [RunFieldOrder], [RunNameColumn],
//     [RelationTableID] INT),
//   PreferredSizesSpecial ([Name] PK, [TypeID] INT, [Text]): the type ids of 'Sections', 'SectionGroup', 'SectionClass'.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ASRepository;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstorCurrentAddIn : DatabaseAccessBasis
    {
        private static AstorCurrentAddIn _instance;

        private AstorCurrentAddIn() : base(eDatabase.AstorCurrentAddIn) { }

        public static AstorCurrentAddIn Instance
        {
            get { return _instance ?? (_instance = new AstorCurrentAddIn()); }
        }

        #region object properties

        public void ModifyMaterialTable(string key, string name, object group, string density, string norm, string author, string drawing, string fy, string fu, string e)
        {
            Upsert("Material", "Key", key, new[] { "Name", "GroupID", "Density", "Norm", "Author", "Drawing", "Fy", "Fu", "E" },
                name, group, density, norm, author, drawing, fy, fu, e);
        }

        public void ModifyCoatingTable(string key, string name, string author, string drawing) => Upsert("Coating", "Key", key, new[] { "Name", "Author", "Drawing" }, name, author, drawing);
        public void ModifyModelRoleTable(string key, string name, string author, object group) => Upsert("ModelRole", "Key", key, new[] { "Name", "Author", "GroupID" }, name, author, group);
        public void ModifyBoltsCoatingTable(string key, string name, string author) => Upsert("BoltsCoating", "Key", key, new[] { "Name", "Author" }, name, author);
        public void ModifyNotesTable(string name, string description) => Upsert("Notes", "Name", name, new[] { "Description" }, description);
        public void ModifyApprovalCommentTable(string name, string description) => Upsert("ApprovalComment", "Name", name, new[] { "Description" }, description);
        public void ModifyApprovalStatusTable(string name, string color) => Upsert("ApprovalStatus", "Name", name, new[] { "Color" }, color);
        public void ModifyTextsTable(string name, string description) => Upsert("Texts", "Name", name, new[] { "Description" }, description);

        public void DeleteFromMaterialTable(string key) => Execute("DELETE FROM [Material] WHERE [Key] = @p0", key);
        public void DeleteFromCoatingTable(string key) => Execute("DELETE FROM [Coating] WHERE [Key] = @p0", key);
        public void DeleteFromModelRoleTable(string key) => Execute("DELETE FROM [ModelRole] WHERE [Key] = @p0", key);
        public void DeleteFromBoltsCoatingTable(string key) => Execute("DELETE FROM [BoltsCoating] WHERE [Key] = @p0", key);
        public void DeleteFromNotesTable(string name) => Execute("DELETE FROM [Notes] WHERE [Name] = @p0", name);
        public void DeleteFromApprovalCommentTable(string name) => Execute("DELETE FROM [ApprovalComment] WHERE [Name] = @p0", name);
        public void DeleteFromApprovalStatusTable(string name) => Execute("DELETE FROM [ApprovalStatus] WHERE [Name] = @p0", name);
        public void DeleteFromTextsTable(string name) => Execute("DELETE FROM [Texts] WHERE [Name] = @p0", name);

        #endregion

        #region preferred sizes profiles and items

        /// <summary>The countries that have profiles (all), else only the country of the selected profile.</summary>
        public DataTable getPreferredSizesProfileCountries(bool all, out string keyColumn)
        {
            keyColumn = "CountryID";
            DataTable profiles = ReadTable("PreferredSizesProfiles");
            if (!all)
                profiles.DefaultView.RowFilter = "[Selected] <> 0";
            return profiles.DefaultView.ToTable(true, "CountryID");
        }

        public DataTable getPreferredSizesProfiles(int countryId, out string keyColumn, out string runNameColumn)
        {
            keyColumn = "ID";
            runNameColumn = "Name";
            DataTable profiles = ReadWhere("PreferredSizesProfiles", "CountryID", countryId);
            profiles.DefaultView.Sort = "[Name] ASC";
            return profiles.DefaultView.ToTable();
        }

        /// <summary>Adds a profile of the country; returns its new id.</summary>
        public int AddPreferredSizesProfile(string name, int countryId)
        {
            int id = Convert.ToInt32(Scalar("SELECT COALESCE(MAX([ID]), 0) + 1 FROM [PreferredSizesProfiles]"));
            Execute("INSERT INTO [PreferredSizesProfiles] ([ID], [Name], [CountryID], [Selected]) VALUES (@p0, @p1, @p2, 0)", id, name, countryId);
            return id;
        }

        public void DuplicatePreferredSizesProfileItems(int fromProfileId, int toProfileId)
        {
            Execute("INSERT INTO [PreferredSizesItems] ([ProfileID], [TypeID], [CategoryID], [TableID], [KeyValue], [MasterTableID], [MasterKeyValue]) " +
                "SELECT @p0, [TypeID], [CategoryID], [TableID], [KeyValue], [MasterTableID], [MasterKeyValue] FROM [PreferredSizesItems] WHERE [ProfileID] = @p1",
                toProfileId, fromProfileId);
        }

        public void DeleteProfile(int profileId)
        {
            Execute("DELETE FROM [PreferredSizesItems] WHERE [ProfileID] = @p0", profileId);
            Execute("DELETE FROM [PreferredSizesProfiles] WHERE [ID] = @p0", profileId);
        }

        public DataTable GetPreferredSizesItems() => ReadTable("PreferredSizesItems");

        /// <summary>Writes the added and deleted items.</summary>
        public void SetPreferredSizesItems(DataTable items) => SaveTable(items);

        public string GetPreferredSizesItemsKeyColumn() => "KeyValue";

        /// <summary>Filter of the items of one list; mergeTableId (not 0) also takes the items of the add-in's table of that id.</summary>
        public string GetPreferredSizesItemsFormat(int typeId, int categoryId, int profileId, int tableId, int masterTableId, string masterKeyValue, int mergeTableId)
        {
            string table = mergeTableId > 0 ? "([TableID] = " + tableId + " OR [TableID] = " + mergeTableId + ")" : "[TableID] = " + tableId;
            return "[TypeID] = " + typeId + " AND [CategoryID] = " + categoryId + " AND [ProfileID] = " + profileId + " AND " + table +
                " AND [MasterTableID] = " + masterTableId + " AND [MasterKeyValue] = " + Text(masterKeyValue);
        }

        /// <summary>Filter of one item.</summary>
        public string CreateSearchParametersPS(int typeId, int categoryId, int profileId, int tableId, string keyValue, int masterTableId, string masterKeyValue)
        {
            return GetPreferredSizesItemsFormat(typeId, categoryId, profileId, tableId, masterTableId, masterKeyValue, 0) + " AND [KeyValue] = " + Text(keyValue);
        }

        public void CreatePreferredSizesItemsRow(DataRow row, int typeId, int categoryId, int profileId, int tableId, string keyValue, int masterTableId, string masterKeyValue)
        {
            row["ProfileID"] = profileId;
            row["TypeID"] = typeId;
            row["CategoryID"] = categoryId;
            row["TableID"] = tableId;
            row["KeyValue"] = keyValue;
            row["MasterTableID"] = masterTableId;
            row["MasterKeyValue"] = masterKeyValue ?? "";
        }

        private static string Text(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        #endregion

        #region preferred sizes categories and tables

        public int getPreferredSizesCategoryCount() => ReadTable("PreferredSizesCategories").Rows.Count;

        public void getPreferredSizesCategory(int index, out int typeId, out string name)
        {
            DataRow row = ReadWhere("PreferredSizesCategories", "Index", index).Rows[0];
            typeId = Convert.ToInt32(row["TypeID"]);
            name = Convert.ToString(row["Name"]);
        }

        public int getPreferredSizesCategoryAssignmentCount(int categoryId) => ReadWhere("PreferredSizesCategoryAssignment", "CategoryID", categoryId).Rows.Count;

        /// <summary>The name of entry index of the category; assignId: its type id.</summary>
        public string getPreferredSizesCategoryAssignment(int categoryId, int index, out int assignId)
        {
            DataRow row = ReadWhere("PreferredSizesCategoryAssignment", "CategoryID", categoryId).Select("[Index] = " + index)[0];
            assignId = Convert.ToInt32(row["AssignID"]);
            return Convert.ToString(row["Name"]);
        }

        private DataRow TypeRow(int typeId)
        {
            DataTable types = ReadWhere("PreferredSizesTypes", "TypeID", typeId);
            return types.Rows.Count == 0 ? null : types.Rows[0];
        }

        public int getPreferredSizesTypeTable(int typeId)
        {
            DataRow row = TypeRow(typeId);
            return row == null ? 0 : Convert.ToInt32(row["TableID"]);
        }

        public string getPreferredSizesSubCategoryName(int typeId)
        {
            DataRow row = TypeRow(typeId);
            return row == null ? "" : Convert.ToString(row["SubCategoryName"]);
        }

        /// <summary>Whether the type's list is grouped by another table; groupByTableId: that table.</summary>
        public bool getPreferredSizesGroupByforCategoryTable(int typeId, out int groupByTableId)
        {
            DataRow row = TypeRow(typeId);
            groupByTableId = row == null || row["GroupByTableID"] == DBNull.Value ? 0 : Convert.ToInt32(row["GroupByTableID"]);
            return groupByTableId != 0;
        }

        /// <summary>The table the rows of a group-by table lead to.</summary>
        public int getPreferredSizesGroupByTable(int tableId)
        {
            DataRow row = TableRow(tableId);
            return row == null ? 0 : Convert.ToInt32(row["RelationTableID"]);
        }

        public int getPreferredSizesTableRelationID(int tableId) => getPreferredSizesGroupByTable(tableId);

        private DataRow TableRow(int tableId)
        {
            DataTable tables = ReadWhere("PreferredSizesTables", "TableID", tableId);
            return tables.Rows.Count == 0 ? null : tables.Rows[0];
        }

        /// <summary>Name, database, key column, run field order and run name column of a table; false when unknown.</summary>
        public bool getPreferredSizesTableInfo(int tableId, out string tableName, out string dbName, out string keyColumn, out string runFieldOrder, out string runNameColumn)
        {
            DataRow row = TableRow(tableId);
            tableName = row == null ? "" : Convert.ToString(row["TableName"]);
            dbName = row == null ? "" : Convert.ToString(row["DBName"]);
            keyColumn = row == null ? "" : Convert.ToString(row["KeyColumn"]);
            runFieldOrder = row == null ? "" : Convert.ToString(row["RunFieldOrder"]);
            runNameColumn = row == null ? "" : Convert.ToString(row["RunNameColumn"]);
            return row != null;
        }

        /// <summary>The id of the add-in database's table of that name (0 when it has none).</summary>
        public int getPreferredSizesTableID(string tableName)
        {
            DataRow[] rows = ReadWhere("PreferredSizesTables", "TableName", tableName).Select("[DBName] = 'AstorCurrentAddIn'");
            return rows.Length == 0 ? 0 : Convert.ToInt32(rows[0]["TableID"]);
        }

        private int SpecialType(string name, out string text)
        {
            DataTable rows = ReadWhere("PreferredSizesSpecial", "Name", name);
            text = rows.Rows.Count == 0 ? "" : Convert.ToString(rows.Rows[0]["Text"]);
            return rows.Rows.Count == 0 ? -1 : Convert.ToInt32(rows.Rows[0]["TypeID"]);
        }

        public int getPreferredSizesSectionsID() => SpecialType("Sections", out _);
        public int getPreferredSizesSectionGpID(out string name) => SpecialType("SectionGroup", out name);
        public int getPreferredSizesSectionClassID() => SpecialType("SectionClass", out _);

        #endregion
    }
}
