// Stand-in for the host's database access singleton AstorProfiles (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess),
// working on the tables of eDatabase.AstorProfiles:
//   ProfileSubtypes ([SubtypeName] PK, [Description]): the section groups,
//   ProfileMasterTable ([TypeName] PK, [SubTypeName], [RunName], [TableName], [OrderBy]): the section classes,
//   one section table a class ([SectionName] PK, [StandardName], ...).
// A section string is "<class TypeName>#@§@#<SectionName>".
using System;
using System.Collections.Generic;
using System.Data;
using ASRepository;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstorProfiles : DatabaseAccessBasis
    {
        private static AstorProfiles _instance;
        private static readonly string _separator = "#@§@#";

        private AstorProfiles() : base(eDatabase.AstorProfiles) { }

        public static AstorProfiles Instance
        {
            get { return _instance ?? (_instance = new AstorProfiles()); }
        }

        public DataTable getSectionsTable(string tableName) => ReadTable(tableName);
        public DataTable getProfileMasterTable() => ReadTable("ProfileMasterTable");
        public DataTable getTableForPS(string tableName) => ReadTable(tableName);

        /// <summary>The section classes.</summary>
        public DataTable getSectionTableForPSList(out string keyColumn, out string runNameColumn)
        {
            keyColumn = "TypeName";
            runNameColumn = "RunName";
            return getProfileMasterTable();
        }

        /// <summary>The section classes whose TypeName is one of the items' keys.</summary>
        public DataTable getFilteredSectionTableForPSList(DataTable items, string itemsKeyColumn)
        {
            return KeepRows(getProfileMasterTable(), "TypeName", Keys(items, itemsKeyColumn));
        }

        /// <summary>The sections of the class masterKeyValue (TypeName); keyColumn: the shown standard name, runNameColumn: the section name.</summary>
        public DataTable getSectionTableForPS(string masterKeyValue, out string keyColumn, out string runNameColumn)
        {
            keyColumn = "StandardName";
            runNameColumn = "SectionName";
            DataRow[] classRows = getProfileMasterTable().Select("[TypeName] = '" + masterKeyValue.Replace("'", "''") + "'");
            return classRows.Length == 0 ? null : ReadTable(Convert.ToString(classRows[0]["TableName"]));
        }

        public DataTable getSectionsForPS(string masterKeyValue, out string keyColumn, out string runNameColumn)
        {
            return getSectionTableForPS(masterKeyValue, out keyColumn, out runNameColumn);
        }

        /// <summary>
        /// The rows chosen by the items (valueColumn = the items' keys) with the display and value columns: sections of the
        /// class masterKeyValue, or section classes when masterKeyValue is empty.
        /// </summary>
        public DataTable getSelectionForPSList(DataTable items, string itemsKeyColumn, string displayColumn, string masterKeyValue, int masterTableId, string valueColumn)
        {
            DataTable source = string.IsNullOrEmpty(masterKeyValue) ? getProfileMasterTable() : getSectionTableForPS(masterKeyValue, out _, out _);
            DataTable rows = KeepRows(source, valueColumn, Keys(items, itemsKeyColumn));
            return displayColumn == valueColumn ? rows.DefaultView.ToTable(true, valueColumn) : rows.DefaultView.ToTable(true, displayColumn, valueColumn);
        }

        /// <summary>Group (subtype description), class run name and section name of a section string; "" when unknown.</summary>
        public void getSectionName(string sectionString, out string sectionSubtype, out string sectionName, out string internalName)
        {
            sectionSubtype = sectionName = internalName = string.Empty;
            string[] parts = (sectionString ?? "").Split(new[] { _separator }, StringSplitOptions.None);
            if (parts.Length != 2)
                return;
            DataRow[] classRows = getProfileMasterTable().Select("[TypeName] = '" + parts[0].Replace("'", "''") + "'");
            if (classRows.Length == 0)
                return;
            DataRow[] groups = ReadTable("ProfileSubtypes").Select("[SubtypeName] = '" + Convert.ToString(classRows[0]["SubTypeName"]).Replace("'", "''") + "'");
            sectionSubtype = groups.Length == 0 ? "" : Convert.ToString(groups[0]["Description"]);
            sectionName = Convert.ToString(classRows[0]["RunName"]);
            internalName = parts[1];
        }

        /// <summary>The section string of a section of the class shown as classRunName.</summary>
        public string getSectionInternalName(string classRunName, string sectionName)
        {
            DataRow[] classRows = getProfileMasterTable().Select("[RunName] = '" + classRunName.Replace("'", "''") + "'");
            return classRows.Length == 0 ? string.Empty : Convert.ToString(classRows[0]["TypeName"]) + _separator + sectionName;
        }

        private static HashSet<string> Keys(DataTable items, string column)
        {
            HashSet<string> keys = new HashSet<string>();
            foreach (DataRow item in items.Rows)
                keys.Add(Convert.ToString(item[column]));
            return keys;
        }

        private static DataTable KeepRows(DataTable table, string column, HashSet<string> keys)
        {
            DataTable kept = table.Clone();
            foreach (DataRow row in table.Rows)
            {
                if (keys.Contains(Convert.ToString(row[column])))
                    kept.ImportRow(row);
            }
            return kept;
        }
    }
}
