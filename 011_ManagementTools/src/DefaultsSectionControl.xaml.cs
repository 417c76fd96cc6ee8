/*
 * Provides a breadcrumb-style editor for picking a section profile. It has a group menu, a class
 * menu inside the chosen group and a section menu inside the chosen class, plus a history menu of
 * visited class\section pairs. Construction loads the group descriptions and the master section
 * table, reads any preferred-size limits for selected profiles, and then splits the incoming
 * section string to set the three headers and fill the lower menus. Items built by NewMenuItem
 * share one click handler. It dispatches on the item's MenuTag, refills the lower menus, maps the
 * chosen standard name back to an internal section name and writes the result to SectionString.
 */
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;

namespace ManagementTools
{
    public partial class DefaultsSectionControl : UserControl
    {
        /// <summary>
        /// Names of the tables read through _extAstProfiles and _extAstAddin; the preferred-size
        /// tables hold the optional limits on which groups and classes appear at the top level.
        /// </summary>
        private struct TableNames
        {
            public static readonly string PrefSizeProfiles = @"PreferredSizesProfiles";
            public static readonly string PrefSizeItems = @"PreferredSizesItems";
            public static readonly string SectionGroup = @"ProfileSubtypes";
            public static readonly string SectionClass = @"ProfileMasterTable";
        }

        /// <summary>
        /// Column names, prefixed by the table they belong to: PSProf for the preferred-size
        /// profiles, PSItems for their items, SecGrp for the group table, MSecTbl for the master
        /// table and SecTbl for a per-class shapes table.
        /// </summary>
        private struct ColumnNames
        {
            public static readonly string PSProf_Selected = @"Selected";
            public static readonly string PSProf_ID = @"ID";

            public static readonly string PSItems_ProfileID = @"ProfileID";
            public static readonly string PSItems_TableID = @"TableID";
            public static readonly string PSItems_TypeID = @"TypeID";
            public static readonly string PSItems_KeyValue = @"KeyValue";

            public static readonly string SecGrp_SubtypeName = @"SubtypeName";
            public static readonly string SecGrp_Description = @"Description";

            public static readonly string MSecTbl_SubTypeName = @"SubTypeName";
            public static readonly string MSecTbl_TypeName = @"TypeName";
            public static readonly string MSecTbl_RunName = @"RunName";
            public static readonly string MSecTbl_TableName = @"TableName";

            public static readonly string SecTbl_SectionName = @"SectionName";
            public static readonly string SecTbl_StandardName = @"StandardName";
        }

        /// <summary>
        /// Stored in each generated menu item's Tag so that menuItem_Click can tell which
        /// breadcrumb level, or the history list, was clicked.
        /// </summary>
        enum MenuTag
        {
            Group,
            Class,
            Section,
            History
        }

        public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs data);

        /// <summary>
        /// Holds the current section string; the public setter pushes it to editSection and reports
        /// changes, while the constructor writes the field directly so that no event fires during
        /// setup.
        /// </summary>
        private string _sectionString = string.Empty;
        public string SectionString
        {
            get { return _sectionString; }
            set
            {
                // The old value is kept so the change can be detected after the field is
                // overwritten and passed to listeners.
                string val = _sectionString;
                _sectionString = value;
                // The edit box is refreshed on every set, even when the value is unchanged.
                editSection.Text = _sectionString;

                // The event is raised only on a real change, so re-selecting the same section
                // notifies no one.
                if ( val != value)
                {
                    // SectionString already returns the new value here, so the first argument
                    // carries the new string, followed by the old and new values.
                    PropertyChangedEventArgs eArgs = new PropertyChangedEventArgs(this.SectionString.ToString(), val, value);
                    OnSectionStringChanged(this, eArgs);
                }
            }
        }

        /// <summary>
        /// Master table rows link a group key (SubTypeName), a class display name (RunName), a
        /// class key (TypeName) and the shapes table holding that class (TableName).
        /// </summary>
        private DataTable _masterSectionTable;
        /// <summary>
        /// Mirrors the entries of menuHistory, so that UpdateHistory adds each class\section path
        /// only once.
        /// </summary>
        private List<string> _listHistory = new List<string>();
        private AstorProfiles _extAstProfiles = AstorProfiles.Instance;
        private AstorCurrentAddIn _extAstAddin = AstorCurrentAddIn.Instance;
        /// <summary>
        /// Maps group key (SubtypeName) to display text (Description); GetGroupKeyFromRunName
        /// searches it in reverse.
        /// </summary>
        private Dictionary<string, string> _mapSectionGroup = new Dictionary<string, string>();
        /// <summary>
        /// Sorted, de-duplicated KeyValue strings from preferred-size items, used as group keys;
        /// empty means no limit.
        /// </summary>
        private List<string> _listPreffGroups = new List<string>();
        /// <summary>
        /// Sorted, de-duplicated KeyValue strings from preferred-size items, compared with
        /// master-table TypeName; empty means no limit.
        /// </summary>
        private List<string> _listPreffClass = new List<string>();

        // Prompts
        private string IDS_ALL = @"IDS_ALL";                                 // "All"
        private string IDS_DBERROR = @"IDS_DBERROR";                         // "A database inconsistency has been encountered. Please restart Defaults Editor"
        /// <summary>
        /// Caption of the "All" submenu; it keeps this text until InitializePrompts replaces it
        /// with the prompt read from the database.
        /// </summary>
        private string _strALL = @"All";

        /// <summary>
        /// Raised by the SectionString setter whenever a user choice or history pick produces a
        /// different section string.
        /// </summary>
        public event PropertyChangedHandler SectionStringChanged;
        protected void OnSectionStringChanged(object sender, PropertyChangedEventArgs data)
        {
            if (SectionStringChanged != null)
            {
                SectionStringChanged(sender, data);
            }
        }

        /// <summary>
        /// Must run before FillGroupSection and FillClassSection, because those use _strALL as the
        /// header of the "All" submenu.
        /// </summary>
        private void InitializePrompts()
        {
            _strALL = OleDbReader.ReadPrompt(IDS_ALL, OleDbReader.PromptClass.MTControl);

            // The error prompt is set to fixed English text rather than read through OleDbReader
            // as the "All" caption is.
            IDS_DBERROR = @"A database inconsistency has been encountered. Please restart Defaults Editor; if problem persists, please restart Contoso Management Tools";
        }

        /// <summary>
        /// This constructor skips InitializePrompts and FillGroupSection, so the group menu gets no
        /// items, "All" keeps its default text, and the editor starts from an empty section string.
        /// </summary>
        private DefaultsSectionControl()
        {
            InitializeComponent();
            InitializeSectionCache();
            InitializeSectionEditor();
            UpdateHistory();
        }

        /// <summary>
        /// Order matters: the prompts and the cache are needed by FillGroupSection, and the editor
        /// must set the class and section headers before UpdateHistory reads them.
        /// </summary>
        public DefaultsSectionControl(string sectionString)
        {
            InitializeComponent();
            _sectionString = sectionString;
            InitializePrompts();
            InitializeSectionCache();
            FillGroupSection();
            InitializeSectionEditor();
            UpdateHistory();
        }

        /// <summary>
        /// Fills the group map, loads the master table and builds the preferred group and class
        /// lists; the early return makes repeat calls on the same instance do nothing.
        /// </summary>
        private void InitializeSectionCache()
        {
            if(_mapSectionGroup.Count != 0)
            {
                return;
            }

            DataTable tableGroup = _extAstProfiles.getSectionsTable(TableNames.SectionGroup);
            _masterSectionTable = _extAstProfiles.getSectionsTable(TableNames.SectionClass);
            
            if (tableGroup != null)
            {
                DataRowCollection rows = tableGroup.Rows;
                int nRows = rows.Count;

                for (int i = 0; i < nRows; i++)
                {
                    DataRow row = rows[i];
                    string aKey = row[ColumnNames.SecGrp_SubtypeName] as string;
                    string aValue = row[ColumnNames.SecGrp_Description] as string;
                    // Dictionary.Add throws on a repeated or null SubtypeName, so the group table
                    // must have unique, non-empty keys.
                    _mapSectionGroup.Add(aKey, aValue);
                }
            }

            //////////////////////////////////////////////////////
            // Collect group/class names limitations if any
            //////////////////////////////////////////////////////
            string selected = ColumnNames.PSProf_Selected + " <> " + 0;
            // Selects only the preferred-size profiles whose Selected column is non-zero, using
            // the query template from the settings.
            string sqlQry = string.Format(Properties.Settings.Default._SQL_Select_Clause, TableNames.PrefSizeProfiles, selected);
            DataTable tablePSProf = _extAstAddin.ReadTable(TableNames.PrefSizeProfiles, sqlQry);

            string clause = string.Empty;
            // Joins one equality test per selected profile ID with OR; for IDs 3 and 7 the clause
            // becomes the ProfileID test for 3, then " OR ", then the test for 7.
            foreach(DataRow row in tablePSProf.Rows)
            {
                if(clause != string.Empty)
                {
                    clause += " OR ";
                }

                string Id = row[ColumnNames.PSProf_ID].ToString();
                clause += string.Format(Properties.Settings.Default._SQL_Clause_NmEq, ColumnNames.PSItems_ProfileID, Id);
            }

            // With no selected profiles the clause stays empty, both preferred lists stay empty,
            // and every menu shows all entries without an "All" submenu.
            if (!string.IsNullOrEmpty(clause))
            {
                sqlQry = string.Format(Properties.Settings.Default._SQL_Select_Clause, TableNames.PrefSizeItems, clause);
                DataTable tablePSItms = _extAstAddin.ReadTable(TableNames.PrefSizeItems, sqlQry);

                // Items with TableID 1 and TypeID 1 supply the class limits; items with TableID 22
                // and TypeID 21, read below, supply the group limits.
                DataRow[] rowsGroupItems = tablePSItms.Select(ColumnNames.PSItems_TableID + " = 1" + " AND " + ColumnNames.PSItems_TypeID + " = 1");
                foreach (DataRow row in tablePSItms.Select(ColumnNames.PSItems_TableID + " = 22" + " AND " + ColumnNames.PSItems_TypeID + " = 21"))
                {
                    var Value = row[ColumnNames.PSItems_KeyValue].ToString();

                    if(!_listPreffGroups.Contains(Value))
                    {
                        _listPreffGroups.Add(Value);
                    }
                }

                for (int row = 0; row < rowsGroupItems.Length; row++)
                {
                    var Value = rowsGroupItems[row][ColumnNames.PSItems_KeyValue].ToString();

                    if(!_listPreffClass.Contains(Value))
                    {
                        _listPreffClass.Add(Value);
                    }
                }
            }

            // Sorting gives FillGroupSection a stable order; the Contains checks above already
            // removed duplicates.
            _listPreffGroups.Sort();
            _listPreffClass.Sort();
        }

        /// <summary>
        /// Rebuilds the class and section menus from _sectionString; if any part of the split name
        /// is empty, or the group is unknown, it returns after clearing them and leaves the headers
        /// as they were.
        /// </summary>
        private void InitializeSectionEditor()
        {
            menuSectionClass.Items.Clear();
            menuSection.Items.Clear();

            string sectionSubtype; // Welded
            string sectionName;    // Welded Beam
            string internalName;   // WB
            // Splits the section string into group display text, class name and internal name, as
            // in the examples on the declarations.
            _extAstProfiles.getSectionName(_sectionString, out sectionSubtype, out sectionName, out internalName);

            string sectionGroupKey = string.Empty; // ProfileGroupWeldedSection
            if ((sectionSubtype != string.Empty) && (sectionName != string.Empty) && (internalName != string.Empty))
            {
                // Converts the group display text back to its key; on failure the error box has
                // already been shown, and both menus stay empty.
                if (!GetGroupKeyFromRunName(sectionSubtype, ref sectionGroupKey))
                {
                    return;
                }

                menuSectionGroup.Header = sectionSubtype;
            }
            else
            {
                return;
            }

            string tableName = FillClassSection(sectionGroupKey, sectionName);
            // The internal name is matched against StandardName entries to choose the section
            // header; if nothing matches, the header keeps its previous value.
            FillSection(tableName, internalName);
        }

        /// <summary>
        /// Without limits, every group description goes directly under the group menu. With limits,
        /// only the preferred groups found in the map are listed at the top level, and the full
        /// sorted list moves into an "All" submenu.
        /// </summary>
        private void FillGroupSection()
        {
            menuSectionGroup.Items.Clear();

            MenuItem menuAll = null;
            if(_listPreffGroups.Count == 0) // No limitations, add all
            {
                menuAll = menuSectionGroup;
            }
            else
            {
                for(int i = 0; i < _listPreffGroups.Count; i++)
                {
                    string value = "";
                    // Preferred keys that have no description in the group map are silently
                    // skipped.
                    if(_mapSectionGroup.TryGetValue(_listPreffGroups[i], out value))
                    {
                        menuSectionGroup.Items.Add(NewMenuItem(value, MenuTag.Group));
                    }
                }
                // The sort applies to the view of all items, so the "All" entry added next is
                // placed by its header among the preferred groups.
                menuSectionGroup.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));
                menuAll = NewMenuItem(_strALL, MenuTag.Group);
                menuSectionGroup.Items.Add(menuAll);
            }

            List<string> values = _mapSectionGroup.Values.ToList();
            values.Sort();
            for (int i = 0; i < values.Count; i++)
            {
                menuAll.Items.Add(NewMenuItem(values[i], MenuTag.Group));
            }
        }

        /// <summary>
        /// Fills menuSectionClass for one group, sets its header to the requested class (or to the
        /// first class by RunName when none is named), and returns that class's TableName, or an
        /// empty string if nothing matched. Callers must clear the menu first.
        /// </summary>
        private string FillClassSection(string keyGroup, string sectionClassName)
        {
            MenuItem menuAll = null;
            if(_listPreffClass.Count == 0) // No limitations, add all
            {
                menuAll = menuSectionClass;
            }
            else
            {
                DataRow tblRow = null;

                // Rows whose SubTypeName equals the group key; each one whose TypeName is a
                // preferred class is shown at the top level under its RunName.
                DataRow[] rowsTblSubGroup = _masterSectionTable.Select(
                    string.Format(Properties.Settings.Default._SQL_Clause_StrEq,
                    ColumnNames.MSecTbl_SubTypeName, keyGroup));

                foreach(DataRow row in rowsTblSubGroup)
                {
                    tblRow = row;

                    string runName = row[ColumnNames.MSecTbl_TypeName].ToString();
                    if(_listPreffClass.Contains(runName))
                    {
                        string sectionClass = row[ColumnNames.MSecTbl_RunName].ToString();
                        menuSectionClass.Items.Add(NewMenuItem(sectionClass, MenuTag.Class));
                    }
                }

                // If no class of this group is preferred, the method falls back to the
                // unrestricted layout instead of showing an empty menu with only "All".
                if(menuSectionClass.Items.IsEmpty == true)
                {
                    menuAll = menuSectionClass;
                }
                else
                {
                    menuAll = NewMenuItem(_strALL, MenuTag.Class);
                    menuSectionClass.Items.Add(menuAll);
                }
            }

            string sectionTableName = string.Empty;
            // Every class of the group, ordered by RunName, goes into the "All" submenu or,
            // without limits, directly into the class menu.
            DataRow[] rowsTableSubType = _masterSectionTable.Select(
                string.Format(Properties.Settings.Default._SQL_Clause_StrEq,
                ColumnNames.MSecTbl_SubTypeName, keyGroup), ColumnNames.MSecTbl_RunName + " ASC");

            for (int i = 0; i < rowsTableSubType.Length; i++)
            {
                DataRow row = rowsTableSubType[i];
                string sectionClass = row[ColumnNames.MSecTbl_RunName] as string;
                menuAll.Items.Add(NewMenuItem(sectionClass, MenuTag.Class));

                // When several rows match, the last one sets the header and table name; with an
                // empty name only index 0 is chosen, for example the alphabetically first class of
                // a newly chosen group.
                if (sectionClass == sectionClassName || ((sectionClassName == string.Empty) && i == 0))
                {
                    menuSectionClass.Header = sectionClass;
                    sectionTableName = row[ColumnNames.MSecTbl_TableName] as string;
                }
            }

            return sectionTableName;
        }

        /// <summary>
        /// Appends one item per shape in tableName to menuSection and sets the header to the shape
        /// whose StandardName equals sectionName, or to the first shape when sectionName is empty.
        /// Callers must clear the menu first.
        /// </summary>
        private void FillSection(string tableName, string sectionName)
        {
            // Read Shapes
            DataTable table = _extAstProfiles.getSectionsTable(tableName);
            DataTable tableProf = _extAstProfiles.getProfileMasterTable();

            if (table != null)
            {
                string sOrderBy = @"";
                if (tableProf != null)
                {
                    DataRow[] rowProfTables = tableProf.Select(ColumnNames.MSecTbl_TableName + @"= '" + tableName + @"'");

                    // The sort order is taken from the master table's OrderBy text only when
                    // exactly one row describes this table.
                    if (rowProfTables.Length == 1)
                    {
                        string sorter = (rowProfTables[0]["OrderBy"] as string) ?? string.Empty;
                        // An empty OrderBy still splits into one empty entry; that entry matches
                        // no column, so the default sort is used.
                        string[] splitSorter = sorter.Split(',');

                        if (splitSorter.Length != 0)
                        {
                            sOrderBy = "";

                            for (int i = 0; i < splitSorter.Length; i++)
                            {
                                string column = splitSorter[i];
                                column = column.Trim();

                                if (table.Columns.Contains(column))
                                {
                                    // A comma is added only after a column has already been
                                    // added, so skipped columns leave no stray separator.
                                    if (sOrderBy.Length > 0)
                                    {
                                        sOrderBy += @",";
                                    }

                                    // For OrderBy "Height, X ,Weight" with no X column, the result
                                    // is "[Height] ASC ,[Weight] ASC ", and the brackets allow
                                    // column names with spaces.
                                    sOrderBy += @"[" + column + @"]" + @" ASC ";
                                }
                            }
                        }
                    }
                }

                // If no order specified, default to StandardName ASC
                DataRow[] rows;
                if (sOrderBy.Length == 0)
                {
                    rows = table.Select(string.Empty, ColumnNames.SecTbl_StandardName + " ASC");
                }
                else
                {
                    rows = table.Select(string.Empty, sOrderBy);
                }

                for (int i = 0; i < rows.Length; i++)
                {
                    DataRow row = rows[i];

                    var shapeStandard = (row[ColumnNames.SecTbl_StandardName] as string);

                    menuSection.Items.Add(NewMenuItem(shapeStandard, MenuTag.Section));
                    // The menu shows standard names; the same text is later mapped back to an
                    // internal name by GetSectionFromStandard.
                    if (shapeStandard == sectionName || ((sectionName == string.Empty) && i == 0))
                    {
                        menuSection.Header = shapeStandard;
                    }
                }
            }

        }

        /// <summary>
        /// Reverse lookup from group description to group key; with repeated descriptions, the
        /// first pair in enumeration order wins. On failure it shows the database error, leaves
        /// sectionSubTypeKey unchanged and returns false.
        /// </summary>
        private bool GetGroupKeyFromRunName(string sectionSubTypeName, ref string sectionSubTypeKey)
        {
            if(_mapSectionGroup.ContainsValue(sectionSubTypeName))
            {
                using(Dictionary<string, string>.Enumerator enumerator = _mapSectionGroup.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var curr = enumerator.Current;

                        if( curr.Value == sectionSubTypeName)
                        {
                            sectionSubTypeKey = curr.Key;
                            return true;
                        }
                    }
                }
            }

            MTMessageBox.Show(IDS_DBERROR, "", MessageBoxImage.Information);
            return false;
        }

        ///
        /// Sections editing UI
        /// 

        private MenuItem NewMenuItem(string header, MenuTag tag)
        {
            // Each item stores its level in Tag and uses the shared click handler; the style is
            // null if the resource cannot be found.
            MenuItem aItem = new MenuItem();
            aItem.Header = header;
            aItem.Style = TryFindResource("MenuItemBreadcrumbStyle") as Style;
            aItem.Tag = tag;
            aItem.Click += new RoutedEventHandler(menuItem_Click);
            return aItem;
        }


        /// <summary>
        /// Records the current class and section headers as "Class\Section"; the History branch of
        /// menuItem_Click splits on the backslash, so a name containing one produces an entry that
        /// does nothing when clicked.
        /// </summary>
        private void UpdateHistory()
        {
            string currentPath = menuSectionClass.Header.ToString() + @"\" + menuSection.Header.ToString();
            if (!_listHistory.Contains(currentPath))
            {
                _listHistory.Add(currentPath);
                menuHistory.Items.Add(NewMenuItem(currentPath, MenuTag.History));
            }
        }

        /// <summary>
        /// Returns the SectionName of the first row whose StandardName equals standardName, or an
        /// empty string when the table is missing or nothing matches.
        /// </summary>
        private string GetSectionFromStandard(string standardName, string tableName )
        {
            string internalName =  @"";

            DataTable table = _extAstProfiles.getSectionsTable(tableName);
            if (table != null)
            {
                // Filter
                string criteria = ColumnNames.SecTbl_StandardName + @" = " + @"'" + (standardName ?? string.Empty).Replace("'", "''") + @"'";
                DataRow[] rows = table.Select(criteria);
                if (rows.Length != 0)
                {
                    // Use First in case more than one record per StandardName
                    internalName = rows[0][ColumnNames.SecTbl_SectionName] as string;
                }
            }

            return internalName;
        }

        /// <summary>
        /// Items that have children are submenus, such as "All", and their clicks are ignored; only
        /// leaf entries change the selection.
        /// </summary>
        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem aItem = sender as MenuItem;
            if(aItem == null || aItem.Items.Count != 0)
            {
                return;
            }

            MenuTag aTag = (MenuTag)aItem.Tag;
            switch (aTag)
            {
                case MenuTag.Group:

                    string groupName = aItem.Header as string;
                    menuSectionGroup.Header = groupName;

                    string subGroupKey = string.Empty;
                    // The header is changed before the lookup, so on failure it shows the clicked
                    // group while the class and section menus keep their old contents.
                    if(!GetGroupKeyFromRunName(groupName, ref subGroupKey))
                    {
                        return;
                    }

                    menuSectionClass.Items.Clear();
                    menuSection.Items.Clear();

                    // An empty class name and an empty section name select the first class of the
                    // group and the first shape of that class.
                    string internalTableName = FillClassSection(subGroupKey, string.Empty);
                    FillSection(internalTableName, string.Empty);

                    string internalSectionName = GetSectionFromStandard(menuSection.Header.ToString(), internalTableName);
                    // Assigning through the property updates the edit box and raises
                    // SectionStringChanged when the resulting string differs.
                    SectionString = _extAstProfiles.getSectionInternalName(menuSectionClass.Header.ToString(), internalSectionName);
                    break;

                case MenuTag.Class:

                    string classOption = aItem.Header as string;
                    menuSectionClass.Header = classOption;

                    // Empty current list
                    menuSection.Items.Clear();

                    // Update shapes
                    DataRow[] tableRow = _masterSectionTable.Select(string.Format(
                        Properties.Settings.Default._SQL_Clause_StrEq, 
                        ColumnNames.MSecTbl_RunName, classOption));

                    // The class display name must identify exactly one master-table row; zero or
                    // several rows are reported as a database inconsistency and leave the section
                    // menu empty.
                    if (tableRow.Length != 1)
                    {
                        MTMessageBox.Show(IDS_DBERROR, "", MessageBoxImage.Information);
                        return;
                    }

                    string classTable = tableRow[0][ColumnNames.MSecTbl_TableName] as string;

                    // Fill with default
                    FillSection(classTable, string.Empty);

                    string sectionName = GetSectionFromStandard(menuSection.Header.ToString(), classTable);
                    SectionString = _extAstProfiles.getSectionInternalName(menuSectionClass.Header.ToString(), sectionName);
                    break;

                case MenuTag.Section:
                    menuSection.Header = aItem.Header;

                    string sectionStandard = aItem.Header.ToString();

                    // The class is taken from the current class header, because a section item
                    // does not store which class it belongs to.
                    DataRow[] rowClass = _masterSectionTable.Select(string.Format(
                        Properties.Settings.Default._SQL_Clause_StrEq, 
                        ColumnNames.MSecTbl_RunName, menuSectionClass.Header));

                    if (rowClass.Length != 1)
                    {
                        MTMessageBox.Show(IDS_DBERROR, "", MessageBoxImage.Information);
                        return;
                    }

                    string tableLookUp = rowClass[0][ColumnNames.MSecTbl_TableName] as string;
                    string sectionNameTemp = GetSectionFromStandard(sectionStandard, tableLookUp);
                    SectionString = _extAstProfiles.getSectionInternalName(menuSectionClass.Header.ToString(), sectionNameTemp);
                    break;

                case MenuTag.History:

                    // Splits the stored "Class\Section" path; any other shape of entry is ignored.
                    string[] txtHeader = aItem.Header.ToString().Split('\\');
                    if (txtHeader.Length != 2)
                    {
                        return;
                    }

                    DataRow[] tableRow1 = _masterSectionTable.Select(string.Format(
                        Properties.Settings.Default._SQL_Clause_StrEq, 
                        ColumnNames.MSecTbl_RunName, txtHeader[0]));

                    if (tableRow1.Length != 1)
                    {
                        MTMessageBox.Show(IDS_DBERROR, "", MessageBoxImage.Information);
                        return;
                    }

                    string tableName = tableRow1[0][ColumnNames.MSecTbl_TableName] as string;
                    string sectionName2 = GetSectionFromStandard(txtHeader[1], tableName);
                    SectionString = _extAstProfiles.getSectionInternalName(txtHeader[0], sectionName2);
                    // Rebuilds the class and section menus and their headers from the new
                    // SectionString, so the breadcrumb matches the history entry.
                    InitializeSectionEditor();
                    break;
                default:
                    break;
            }

            // Reached only when a branch completes; early returns leave the history unchanged.
            UpdateHistory();
        }

        /// <summary>
        /// Has an empty body, so a double-click here changes nothing.
        /// </summary>
        private void menuSection_DoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Has an empty body, so typing in the edit box does not change the menus or SectionString.
        /// </summary>
        private void editSection_KeyUp(object sender, KeyEventArgs e)
        {

        }
    }
}
