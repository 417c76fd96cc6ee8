/*
 * Edits the named defaults profiles kept in the settings database and shows their values in a
 * group tree and a property list. At startup RefreshDatabases reads the integer, double and string
 * tables of every profile, of the Original baseline and of the unsuffixed current set into
 * _defaultsDatabaseCache, plus the shared group, subgroup, assignment and bitmap tables. Selecting
 * a subgroup builds one editing control per key, and control events write the new value to the
 * profile's tables and to the cache. Profile actions queue their arguments in tempThreadingData,
 * run through a ProgressWindow, and post UI changes back through the Dispatcher.
 */
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.DocumentManager;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using ExternalResources.Properties;
using ManagementTools.Defaults;
using ManagementTools.UserControls.Defaults;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ASRepository;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ManagementTools
{
    /// <summary>
    /// Interaktionslogik für DefaultsWindow.xaml
    /// </summary>
    public partial class DefaultsWindow : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed window. The constructor assigns it, and Instance
        /// hands it to callers that have no reference of their own.
        /// </summary>
        private static DefaultsWindow _instanceThis;
        public static DefaultsWindow Instance
        {
            get
            {
                return _instanceThis;
            }
        }

        /// <summary>
        /// Set by RefreshDatabases when the subgroup table cannot be read. While it is true,
        /// subgroup codes are not read from the assignment table and subgroup names resolve to
        /// empty. The current profile is then kept in the per-user application settings instead of
        /// AstorSettings.
        /// </summary>
        private bool IsPreCastorDatabase = false;

        /// <summary>
        /// Shared tables read once from the unsuffixed Default_GroupAssignment, Default_Groups,
        /// Default_SubGroups and Default_Bitmaps tables; none of them is per profile. ImportProfile
        /// replaces the first three with the imported tables. _defaultsSubGroupsCache can stay null
        /// when reading it fails.
        /// </summary>
        private DataTable _defaultsAssignCache;
        private DataTable _defaultsGroupsCache;
        private DataTable _defaultsSubGroupsCache;
        private DataTable _defaultsBitmaps;

        /// <summary>
        /// Column names of the group assignment table. Each row links an assignment number to a
        /// group code and, when IsPreCastorDatabase is false, also to a subgroup code.
        /// </summary>
        private readonly string DEFAULT_GROUPASSIGNMENT_KEYGROUPASSIGNMENT = "KeyGroupAssignment";
        private readonly string DEFAULT_GROUPASSIGNMENT_KODGROUP = "KodGroup";
        private readonly string DEFAULT_GROUPASSIGNMENT_CODESUBGROUP = "CodeSubGroup";

        /// <summary>
        /// Column names of the groups table. GetGroupFromId only matches rows whose Hidden column
        /// is 0.
        /// </summary>
        private readonly string DEFAULT_GROUPS_KEY = "KodGroup";
        private readonly string DEFAULT_GROUPS_GROUPNAME = "GroupName";
        private readonly string DEFAULT_GROUPS_HIDDEN = "Hidden";

        private readonly string DEFAULT_SUBGROUPS_KEY = "Key";
        private readonly string DEFAULT_SUBGROUPS_SUBGROUPNAME = "SubGroupName";

        /// <summary>
        /// Column names shared by Default_INT, Default_DBL, Default_STR and their profile copies.
        /// Each row describes one key: its value, short and long names, linked table, control type,
        /// unit code, assignment number and bitmap key.
        /// </summary>
        private readonly string DEFAULT_KEY = "Key";
        private readonly string DEFAULT_VALUE = "Value";
        private readonly string DEFAULT_SHORT = "Short";
        private readonly string DEFAULT_LONG = "Long";
        private readonly string DEFAULT_TAB = "Tab";
        private readonly string DEFAULT_TYPEVALUE = "TypeValue";
        private readonly string DEFAULT_UNITVALUE = "UnitValueType";
        private readonly string DEFAULT_ASSIGNMENT = "KeyGroupAssignment";
        private readonly string DEFAULT_BITMAP = "GeneralBitmap";

        /// <summary>
        /// Column names used in linked tables. The RunName text is what the combo boxes show, while
        /// the Key text is what gets stored as the property value.
        /// </summary>
        private readonly string GENERAL_RUNNAME = "RunName";
        private readonly string GENERAL_KEY = "Key";

        #region Data structures
        /// <summary>
        /// The member names double as base table names through ToString, so Default_INT names the
        /// table Default_INT and, for a profile Steel, Default_INT_Steel. Renaming a member changes
        /// which tables are read and written.
        /// </summary>
        public enum DefaultDb
        {
            Default_INT,
            Default_DBL,
            Default_STR,
            Default_Groups,
            Default_SubGroups,
            Default_GroupAssignment,
            Default_Bitmaps
        }

        /// <summary>
        /// One profile's three value tables as read from the database. The profile name is the
        /// table suffix: an empty name stands for the unsuffixed current set, and Original stands
        /// for the baseline copy.
        /// </summary>
        private struct ProfileData
		{
            public string profileName;
            public DataTable defaultInt;
            public DataTable defaultDbl;
            public DataTable defaultStr;
        }

        /// <summary>
        /// Says where the filter text is matched: the short name, the long name, or both. None
        /// turns filtering off.
        /// </summary>
        private enum Filter
        {
            None,
            ShortName,
            LongName,
            ShortAndLongName
        }

        /// <summary>
        /// Member order matters here. The integer in a row's TypeValue column is cast straight to
        /// this enum, so 0 is InputBox, 3 is UnitSettings and 9 is GridFromTable.
        /// </summary>
        private enum TypeValue
        {
            InputBox,
            BoolField,
            TableLink,
            UnitSettings,
            Color,
            Linetype,
            Lineweight,
            Section,
            Grating,
            GridFromTable
        }
        #endregion Data structures

        /// <summary>
        /// Passes arguments from a click handler to the worker it starts through ProgressWindow.
        /// Each handler appends values in a fixed order, and the worker reads them by index and
        /// then clears the list. Both sides must agree on the positions, and the list must be empty
        /// before a handler adds to it.
        /// </summary>
        List<string> tempThreadingData = new List<string>();
        /// <summary>
        /// A single balloon shared by all property editors. SetMaster moves it to whichever control
        /// holds an invalid value.
        /// </summary>
        private MTInfoBaloon _errorBaloon = new MTInfoBaloon(MessageBoxImage.Error);

        #region IDs for prompts
        /// <summary>
        /// Each field starts out as a prompt ID. InitializePrompts overwrites the message fields,
        /// such as IDS_DATABASE_ERROR, IDS_NAMING_ERROR, IDS_MESSAGE_RESET, IDS_MESSAGE_DELETE and
        /// IDS_DELETE_ERROR, with translated text. After that call they hold text to show, not IDs
        /// to look up.
        /// </summary>
        private string IDS_BALOON_EROR = "IDS_BALOON_EROR";
        private string IDS_COLUMN_PROPERTY = "IDS_COLUMN_PROPERTY";
        private string IDS_COLUMN_VALUE = "IDS_COLUMN_VALUE";
        private string IDS_DATABASE_ERROR = "IDS_DATABASE_ERROR";
        private string IDS_FILTER = "IDS_FILTER";
        private string IDS_FILTER_LONG = "IDS_FILTER_LONG";
        private string IDS_FILTER_SHORT = "IDS_FILTER_SHORT";
        private string IDS_FILTER_SHORT_LONG = "IDS_FILTER_SHORT_LONG";
        private string IDS_RELOAD = "IDS_RELOAD";
        private string IDS_TT_COPY = "IDS_TT_COPY";
        private string IDS_TT_DELETE = "IDS_TT_DELETE";
        private string IDS_TT_EXPORT = "IDS_TT_EXPORT";
        private string IDS_TT_IMPORT = "IDS_TT_IMPORT";
        private string IDS_TT_MCURRENT = "IDS_TT_MCURRENT";
        private string IDS_TT_NEW = "IDS_TT_NEW";
        private string IDS_TT_PROFILE = "IDS_TT_PROFILE";
        private string IDS_TT_RENAME = "IDS_TT_RENAME";
        private string IDS_TT_RESET = "IDS_TT_RESET";
        private string IDS_TT_SELECTION = "IDS_TT_SELECTION";
        private string IDS_NAMING_ERROR = "IDS_NAMING_ERROR";
        private string IDS_MESSAGE_RESET = "IDS_MESSAGE_RESET";
        private string IDS_MESSAGE_DELETE = "IDS_MESSAGE_DELETE";
        private string IDS_DELETE_ERROR = "IDS_DELETE_ERROR";

        /// <summary>
        /// Reads every caption, tooltip and message from the prompt tables. The three filter modes
        /// are added in a fixed order that IsFilterEnabled relies on: index 0 is short name, 1 is
        /// long name and 2 is both.
        /// </summary>
        private void InitializePrompts()
        {
            //Intialize messages
            _errorBaloon.SetInformation(OleDbReader.ReadPrompt(IDS_BALOON_EROR, OleDbReader.PromptClass.MTControl));

            ColumnProperty.Header = OleDbReader.ReadPrompt(IDS_COLUMN_PROPERTY, OleDbReader.PromptClass.MTDefaults);
            ColumnValue.Header = OleDbReader.ReadPrompt(IDS_COLUMN_VALUE, OleDbReader.PromptClass.MTDefaults);
            IDS_DATABASE_ERROR = OleDbReader.ReadPrompt(IDS_DATABASE_ERROR, OleDbReader.PromptClass.MTDefaults);
            ChkFilter.Content = OleDbReader.ReadPrompt(IDS_FILTER, OleDbReader.PromptClass.MTDefaults);
            // Clearing first keeps the filter combo at exactly three entries if the prompts are
            // loaded again.
            CbFilterUsage.Items.Clear();
            CbFilterUsage.Items.Add(OleDbReader.ReadPrompt(IDS_FILTER_SHORT, OleDbReader.PromptClass.MTDefaults));
            CbFilterUsage.Items.Add(OleDbReader.ReadPrompt(IDS_FILTER_LONG, OleDbReader.PromptClass.MTDefaults));
            CbFilterUsage.Items.Add(OleDbReader.ReadPrompt(IDS_FILTER_SHORT_LONG, OleDbReader.PromptClass.MTDefaults));
            BnLoadProfile.ToolTip = OleDbReader.ReadPrompt(IDS_RELOAD, OleDbReader.PromptClass.MTDefaults);
            BnCopyProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_COPY, OleDbReader.PromptClass.MTDefaults);
            BnDeleteProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_DELETE, OleDbReader.PromptClass.MTDefaults);
            BnExportProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_EXPORT, OleDbReader.PromptClass.MTDefaults);
            BnImportProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_IMPORT, OleDbReader.PromptClass.MTDefaults);
            BnSetCurrentProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_MCURRENT, OleDbReader.PromptClass.MTDefaults);
            BnNewProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_NEW, OleDbReader.PromptClass.MTDefaults);
            TxtCurrentProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_PROFILE, OleDbReader.PromptClass.MTDefaults);
            BnRenameProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_RENAME, OleDbReader.PromptClass.MTDefaults);
            BnResetProfile.ToolTip = OleDbReader.ReadPrompt(IDS_TT_RESET, OleDbReader.PromptClass.MTDefaults);
            CbProfileList.ToolTip = OleDbReader.ReadPrompt(IDS_TT_SELECTION, OleDbReader.PromptClass.MTDefaults);
            IDS_NAMING_ERROR = OleDbReader.ReadPrompt(IDS_NAMING_ERROR, OleDbReader.PromptClass.MTDefaults);
            IDS_MESSAGE_RESET = OleDbReader.ReadPrompt(IDS_MESSAGE_RESET, OleDbReader.PromptClass.MTDefaults);
            IDS_MESSAGE_DELETE = OleDbReader.ReadPrompt(IDS_MESSAGE_DELETE, OleDbReader.PromptClass.MTDefaults);
            IDS_DELETE_ERROR = OleDbReader.ReadPrompt(IDS_DELETE_ERROR, OleDbReader.PromptClass.MTDefaults);
        }
        #endregion IDs for prompts

        /// <summary>
        /// Holds one entry per profile, plus Original and the unsuffixed current set.
        /// RefreshDatabases fills it and the profile actions keep it in step. Lookups match on
        /// profileName and take the first match.
        /// </summary>
        private List<ProfileData> _defaultsDatabaseCache = new List<ProfileData>();

        #region XAML related events
        /// <summary>
        /// Startup order matters. The caches must be filled before the profile combo is populated
        /// and the prompts applied, because the selected profile is looked up in
        /// _defaultsDatabaseCache whenever the view is built.
        /// </summary>
        public DefaultsWindow()
        {
            InitializeComponent();
            // Keeps the error balloon placed next to its control while the main window moves.
            Application.Current.MainWindow.LocationChanged += new EventHandler(MainWindow_LocationChanged);
            _instanceThis = this;

            // Initial connection
            _ = AstorBase.Instance;
            // Reading both instances creates the database singletons before RefreshDatabases uses
            // them.
            _ = AstorSettings.Instance;

            // RefreshDatabases runs under a ProgressWindow and fills every cache that the
            // following initialization steps read.
            new ProgressWindow(this.RefreshDatabases, true);

            this.InitializeControls();
            this.InitializePrompts();
        }

        private void InitializeControls()
        {
            InitializeComboProfiles();
        }

        /// <summary>
        /// Fills the profile combo and chooses the profile to show. It prefers the current profile
        /// from AstorSettings. When IsPreCastorDatabase is set, or that value is empty, it uses the
        /// name saved in the per-user settings under Management Tools, Position, ActualProfile.
        /// TxtCurrentProfile mirrors the choice and later marks which profile owns the unsuffixed
        /// tables.
        /// </summary>
        private void InitializeComboProfiles()
        {
            foreach (var item in AstorSettings.Instance.GetDefaultsProfiles())
            {
                // Names that are already listed are skipped, so calling this again adds no
                // duplicates.
                if (!CbProfileList.Items.Contains(item))
                {
                    CbProfileList.Items.Add(item);
                }
            }

            // Set AST current defaults
            var defaultsProfile = string.Empty;
            if (!IsPreCastorDatabase)
            {
                defaultsProfile = AstorSettings.Instance.GetDefaultsCurrentProfile();
            }

            if (string.IsNullOrEmpty(defaultsProfile))
            {
                // Set AS MT value
                var actualProfile = Microsoft.VisualBasic.Interaction.GetSetting("Management Tools", "Position", "ActualProfile", string.Empty);
                CbProfileList.SelectedItem = actualProfile;
            }
            else
            {
                CbProfileList.SelectedItem = defaultsProfile;
            }

            // The label must hold the old value before SetProfileClick runs, because that method
            // returns early when the selection already equals the label.
            TxtCurrentProfile.Text = CbProfileList.SelectedItem as string;
            // No usable current profile was found. The first entry becomes current and its tables
            // are copied onto the unsuffixed set. With no profile at all, nothing is selected.
            if(CbProfileList.SelectedItem == null)
            {
                if(CbProfileList.Items.Count > 0 && !string.IsNullOrEmpty(CbProfileList.Items[0] as string))
                {
                    CbProfileList.SelectedIndex = 0;
                }
                this.SetProfileClick(BnSetCurrentProfile, new RoutedEventArgs());
            }
        }
        #endregion XAML related events

        #region Main UI fillers
        /// <summary>
        /// Adds one tree node per row of the groups table, hidden rows included, before any
        /// subgroups are attached under them.
        /// </summary>
        private void GenerateDefaultsGroups()
        {
            foreach (DataRow row in _defaultsGroupsCache.Rows)
            {
                MasterGroupControl.InsertGroup(row[DEFAULT_GROUPS_GROUPNAME] as string);
            }
        }

        /// <summary>
        /// Adds one tree entry per key of a value table, once for each group assignment of that
        /// key, and skips rows the filter rejects. When an assignment has no subgroup name, the
        /// key's short name labels the entry. The key and table type are stored on the entry so
        /// TreeViewSubGroupSelected can find the row again.
        /// </summary>
        private void GenerateDefaultsSubGroups(DataTable table, DefaultDb tableType, Filter filter)
        {
            string filterString = string.Empty;
            // The filter text is read only when a mode is active. With Filter.None an empty string
            // is passed, and IsDataFiltered never compares it.
            if (filter != Filter.None)
            {
                filterString = EditFilter.Text;
            }

            foreach (DataRow row in table.Rows)
            {
                var shortName = row[DEFAULT_SHORT] as string;
                var longName = row[DEFAULT_LONG] as string;
                if (IsDataFiltered(filter, filterString, shortName, longName))
                {
                    // Hidden goup
                    continue;
                }

                var key = row[DEFAULT_KEY] as string;
                // This is a direct cast, so the column must hold an int; a DBNull or any other
                // type throws here.
                int keyAssignment = (int)row[DEFAULT_ASSIGNMENT];

                List<List<string>> groupSubGroupMap = new List<List<string>>();
                GetGroupsFromAssignment(keyAssignment, ref groupSubGroupMap);
                for (int i = 0; i < groupSubGroupMap.Count; i++)
                {
                    List<string> values = groupSubGroupMap[i];

                    // Index 0 is the group name and index 1 the subgroup name, the order in which
                    // GetGroupsFromAssignment builds each pair.
                    var group = values[0] as string;
                    var subGroup = values[1] as string;

                    if (string.IsNullOrEmpty(subGroup))
                    {
                        MasterGroupControl.InsertSubGroup(shortName, group, key, tableType);
                    }
                    else
                    {
                        MasterGroupControl.InsertSubGroup(subGroup, group, key, tableType);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the editor for one property from its control type and wires the event that saves
        /// changes. valueOfProperty is the stored value, already turned into a display string for
        /// unit inputs. tableName names the linked table for TableLink, and key chooses the grating
        /// editor. Types outside the handled cases return null, so that row has no editor.
        /// </summary>
        private object GenerateListViewControls(TypeValue type, object valueOfProperty, string tableName, string key)
        {
            switch (type)
            {
                case TypeValue.BoolField:
                {
                    // Convert.ToBoolean treats any nonzero number as true, so a stored 1 checks
                    // the box. Saving writes back 1 or 0.
                    var boolValue = Convert.ToBoolean(valueOfProperty);

                    CheckBox control = new CheckBox();
                    control.IsChecked = boolValue;
                    control.Click += this.PropertyBool_Click;

                    return control;
                }
                case TypeValue.Color:
                {
                    MTAciColorControl control = new MTAciColorControl();
                    control.AciColor = Convert.ToInt32(valueOfProperty);
                    control.AciValueChanged += this.PropertyColor_Changed;

                    return control;
                }
                case TypeValue.InputBox:
                {
                    TextBox control = new TextBox();
                    control.Text = Convert.ToString(valueOfProperty);
                    // TextChanged validates and saves on every keystroke. LostFocus either reverts
                    // an invalid entry or reformats a valid unit value.
                    control.TextChanged += this.PropertyInput_TextChanged;
                    control.LostFocus += this.PropertyInput_LostFocus;

                    return control;
                }
                case TypeValue.TableLink:
                {
                    // tableName has the form Database.Table and is resolved by
                    // GetDatabaseFromString. The combo lists every RunName of that table.
                    DataTable table = GetDatabaseFromString(tableName);
                    List<string> tableNames = new List<string>();
                    if (table != null)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            tableNames.Add(row[GENERAL_RUNNAME] as string);
                        }

                        // The stored value is a Key of the linked table. Single quotes are doubled
                        // for the DataTable.Select filter syntax, so A'B becomes 'A''B'. When a
                        // row matches, its RunName replaces the key so the combo can select it.
                        // When nothing matches, the raw key is passed and no item is selected.
                        string keyString = Convert.ToString(valueOfProperty).Replace("'", "''");
                        DataRow[] foundRows = table.Select(DEFAULT_KEY + " = '" + keyString + "'");
                        if ((foundRows != null) &&
                                (foundRows.Length > 0))
                        {
                            valueOfProperty = foundRows[0][GENERAL_RUNNAME];
                        }
                    }

                    ComboBox control = new ComboBox();
                    control.ItemsSource = tableNames;
                    control.SelectedValue = valueOfProperty as string;
                    control.Foreground = this.TryFindResource("BrushHover") as System.Windows.Media.Brush;
                    control.SelectionChanged += this.PropertyCombo_SelectionChanged;

                    return control;
                }
                case TypeValue.UnitSettings:
                {
                    var stringValue = Convert.ToString(valueOfProperty); 

                    MTUnitsControl control = new MTUnitsControl();
                    control.SelectedUnits = stringValue;
                    control.UnitsChanged += this.UnitsControl_UnitsChanged;

                    return control;
                }
                case TypeValue.Linetype:
                {
                    string stringValue = Convert.ToString(valueOfProperty);

                    MTLinetypeControl control = new MTLinetypeControl(stringValue);
                    control.linetypeValueChanged += this.LinetypeControl_LinetypeValueChanged;

                    return control;
                }
                case TypeValue.Lineweight:
                {
                    MTLineweightControl control = new MTLineweightControl();

                    return control;
                }
                case TypeValue.Section:
                {
                    var stringValue = Convert.ToString(valueOfProperty);

                    DefaultsSectionControl control = new DefaultsSectionControl(stringValue);
                    control.SectionStringChanged += this.SectionInput_SectionStringChanged;

                    return control;
                }
                case TypeValue.Grating:
                {
                    var stringValue = Convert.ToString(valueOfProperty);

                    // Keys containing C315_NameBar get the bar grating editor, and every other
                    // grating key gets the general one. Both editors receive the key and report
                    // changes through GratingStringChanged.
                    if (key.Contains("C315_NameBar"))
                    {
                        DefaultsBarGratingsControl control = new DefaultsBarGratingsControl(key, stringValue);
                        control.GratingStringChanged += this.GratingInput_GratingStringChanged;

                        return control;
                    }
                    else
                    {
                        DefaultsGratingsControl control = new DefaultsGratingsControl(key, stringValue);
                        control.GratingStringChanged += this.GratingInput_GratingStringChanged;

                        return control;
                    }
                }
                case TypeValue.GridFromTable:
                {
                    // Passes the stored value as text to the grid editor, which reports a new key
                    // through AnchorsKeyChanged.
                    DefaultsAnchKeyControl control = new DefaultsAnchKeyControl(valueOfProperty.ToString());
                    control.AnchorsKeyChanged += this.AnchControl_AnchorsKeyChanged;

                    return control;
                }
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree for the selected profile. It clears the property list and the tree and
        /// adds all groups. It then adds subgroups from the profile's integer, double and string
        /// tables using the current filter, and sorts the tree. If the selected profile has no
        /// cache entry, only the groups appear.
        /// </summary>
        private void RefreshDefaultsUI()
        {
            // Clear
            if (MasterGroupControl == null)
            {
                return;
            }

            this.PropertyListView.Items.Clear();
            MasterGroupControl.ResetControl();

            string selectedProfile = CbProfileList.SelectedItem as string;

            // Generate groups
            GenerateDefaultsGroups();

            // Get data
            foreach (ProfileData cacheItem in _defaultsDatabaseCache)
            {
                if (cacheItem.profileName == selectedProfile)
                {
                    var int32Table = cacheItem.defaultInt;
                    var doubleTable = cacheItem.defaultDbl;
                    var stringTable = cacheItem.defaultStr;

                    var filter = this.IsFilterEnabled();

                    GenerateDefaultsSubGroups(int32Table, DefaultDb.Default_INT, filter);
                    GenerateDefaultsSubGroups(doubleTable, DefaultDb.Default_DBL, filter);
                    GenerateDefaultsSubGroups(stringTable, DefaultDb.Default_STR, filter);

                    // Passes the profile's linetype file name, stored under key
                    // C40_LinetypeFilename, to MTLinetypeControl. This happens only when exactly
                    // one row matches.
                    var rows = stringTable.Select("Key = 'C40_LinetypeFilename'");
                    if (rows.Length == 1)
                    {
                        MTLinetypeControl.SetProfileLinetype(rows[0]["Value"] as string);
                    }
                    break;
                }
            }

            MasterGroupControl.SortTreeViewAlphabetically();
        }

        /// <summary>
        /// Returns the active filter mode. A checked box with empty text leaves filtering off, and
        /// an unselected mode combo (index -1) also gives Filter.None.
        /// </summary>
        private Filter IsFilterEnabled()
        {
            if (ChkFilter.IsChecked == true)
            {
                if (string.IsNullOrEmpty(EditFilter.Text))
                {
                    return Filter.None;
                }

                switch (CbFilterUsage.SelectedIndex)
                {
                    case 0:
                        return Filter.ShortName;
                    case 1:
                        return Filter.LongName;
                    case 2:
                        return Filter.ShortAndLongName;
                    default:
                        return Filter.None;
                }
            }

            return Filter.None;
        }

        /// <summary>
        /// Returns true when the row should be hidden. Rows with an empty short or long name are
        /// never hidden. Matching is a case-insensitive substring test. With filter text bolt and
        /// short name Bolt size, ShortName mode shows the row. ShortAndLongName hides a row only
        /// when neither name contains the text.
        /// </summary>
        private bool IsDataFiltered(Filter filter, string filterString, string name, string longName)
        {
            if (filter == Filter.None
                    || string.IsNullOrEmpty(name)
                    || string.IsNullOrEmpty(longName))
            {
                return false;
            }

            filterString = filterString.ToLower();
            name = name.ToLower();
            longName = longName.ToLower();

            var result = !name.Contains(filterString);
            var resultLong = true;
            if (!string.IsNullOrEmpty(longName))
            {
                resultLong = !longName.Contains(filterString);
            }

            switch (filter)
            {
                case Filter.ShortName:
                {
                    return result;
                }
                case Filter.LongName:
                {
                    return resultLong;
                }
                case Filter.ShortAndLongName:
                {
                    return result && resultLong;
                }
                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends one pair of group name and subgroup name to groupSubGroupMap for each assignment
        /// row with this number. A hidden or unknown group gives an empty group name. A missing or
        /// unknown subgroup gives an empty subgroup name. The list is only appended to, so callers
        /// pass a fresh one.
        /// </summary>
        private void GetGroupsFromAssignment(int assignment, ref List<List<string>> groupSubGroupMap)
        {
            // The assignment number is numeric, so it is compared unquoted in the filter
            // expression.
            foreach (DataRow item in _defaultsAssignCache.Select(DEFAULT_GROUPASSIGNMENT_KEYGROUPASSIGNMENT + " = " + assignment.ToString()))
            {
                var group = (int)item[DEFAULT_GROUPASSIGNMENT_KODGROUP];
                var subGroup = 0;

                if (!IsPreCastorDatabase)
                {
                    // Only do this on Castor or higher
                    // because assignment table doesn't have this field.
                    subGroup = (int)item[DEFAULT_GROUPASSIGNMENT_CODESUBGROUP];
                }
                else
                {
                    // -1 means no subgroup, and GetSubGroupFromId returns an empty name for it.
                    subGroup = -1;
                }

                List<string> currentValue = new List<string>();
                currentValue.Add(GetGroupFromId(group));
                currentValue.Add(GetSubGroupFromId(subGroup));
                groupSubGroupMap.Add(currentValue);
            }
        }

        /// <summary>
        /// Returns the name of the visible group with this code. It returns an empty string when
        /// the code is unknown or the group is hidden.
        /// </summary>
        private string GetGroupFromId(int idGroup)
        {
            // The Hidden = 0 condition keeps only visible groups, and the first match wins if a
            // code repeats.
            DataRow[] foundRows = _defaultsGroupsCache.Select(DEFAULT_GROUPS_KEY + " = " + idGroup.ToString() + " AND " + DEFAULT_GROUPS_HIDDEN + " = 0");
            if ((foundRows != null) &&
                    (foundRows.Length > 0))
            {
                return foundRows[0][DEFAULT_GROUPS_GROUPNAME] as string;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the subgroup name for a code. It returns an empty string when
        /// IsPreCastorDatabase is set, when the code is -1, when the table is not loaded, or when
        /// no row matches.
        /// </summary>
        private string GetSubGroupFromId(int idSubGroup)
        {
            if (IsPreCastorDatabase)
            {
                return string.Empty;
            }

            if ((idSubGroup == -1) ||
                    (_defaultsSubGroupsCache == null))
            {
                return string.Empty;
            }

            DataRow[] foundRows = _defaultsSubGroupsCache.Select(DEFAULT_SUBGROUPS_KEY + " = " + idSubGroup.ToString());
            if ((foundRows != null) &&
                    (foundRows.Length > 0))
            {
                return foundRows[0][DEFAULT_SUBGROUPS_SUBGROUPNAME] as string;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sorts the list's default view by the Name property of PropertyData, which returns the
        /// short name.
        /// </summary>
        private void SortListViewAlphabetically()
        {
            var dataView = CollectionViewSource.GetDefaultView(PropertyListView.Items);
            if (dataView != null)
            {
                dataView.SortDescriptions.Clear();

                SortDescription sd = new SortDescription("Name", ListSortDirection.Ascending);
                dataView.SortDescriptions.Add(sd);
                dataView.Refresh();
            }
        }

        /// <summary>
        /// Makes the grid columns fit their new content. Setting a column that is already NaN to
        /// NaN again would not remeasure it. So the column is first pinned to its actual width and
        /// then switched back to automatic width.
        /// </summary>
        private void AutoSizeColumns()
        {
            var castView = PropertyListView.View as GridView;
            if (castView == null)
            {
                return;
            }

            foreach (var column in castView.Columns)
            {
                if (double.IsNaN(column.Width))
                {
                    column.Width = column.ActualWidth;
                }
                column.Width = double.NaN;
            }
        }
        #endregion Main UI fillers

        #region Data validation
        /// <summary>
        /// Checks an edited value against its table and shows or hides the error balloon on owner.
        /// Integer tables need int.TryParse to succeed. Double tables with a unit use that unit's
        /// IsValid. Double tables without a unit need double.TryParse. Empty text, and text equal
        /// to infinity or NaN, always fails. For string tables any non-empty string passes.
        /// </summary>
        private bool IsPropertyValueValid(ref object value, UIElement owner, DefaultDb dataType, Unit.eUnitType unitType)
        {
            var result = false;

            var convertedValue = false;
            if (dataType == DefaultDb.Default_DBL ||
                    dataType == DefaultDb.Default_INT)
            {
                convertedValue = true;
            }

            if (convertedValue)
            {
                var convertedString = value.ToString();
                // These comparisons use the current culture's text for infinity and NaN, the same
                // culture double.TryParse uses. Those values are refused before parsing could
                // accept them.
                if (convertedString == double.NegativeInfinity.ToString() ||
                        convertedString == double.PositiveInfinity.ToString() ||
                        convertedString == Double.NaN.ToString() ||
                        String.IsNullOrEmpty(convertedString))
                {
                    result = false;
                }
                else
                {
                    double convertedActual;
                    if (dataType == DefaultDb.Default_INT)
                    {
                        int convertedInt;
                        result = int.TryParse(convertedString, out convertedInt);
                    }
                    else if (unitType != Unit.eUnitType.kNone)
                    {
                        result = MTUnits.Instance.Units.GetUnit(unitType).IsValid(convertedString);
                    }
                    else
                    {
                        result = double.TryParse(convertedString, out convertedActual);
                    }
                }
            }
            else
            {
                result = !string.IsNullOrEmpty(value as string);
            }

            if (result)
            {
                HideErrorBaloon();
            }
            else
            {
                this.ShowErrorBaloon(owner);
            }
            return result;
        }

        private bool IsFractionalNumberValid(string value)
        {
            if (value.Contains("/"))
            {
                string[] fraction = value.Split('/');
                if (fraction.Length > 2)
                {
                    return false;
                }

                int numerator;
                int denominator;
                return ((int.TryParse(fraction[0], out numerator)) &&
                        (int.TryParse(fraction[1], out denominator)));
            }
            else
            {
                int resultInt = 0;
                if (int.TryParse(value, out resultInt))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks a profile name typed for new, rename, copy or import. It rejects empty names,
        /// names already listed, names over 128 characters, and names containing a space or any of
        /// the listed punctuation characters. Duplicates and bad characters also post an error
        /// message; an over-long name fails silently. For example, Shop A fails on the space, and
        /// the message ends with that character.
        /// </summary>
        private bool IsNamingStringValid(string newProfile)
        {
            if (string.IsNullOrEmpty(newProfile))
            {
                return false;
            }

            if (CbProfileList.Items.Contains(newProfile))
            {
                // The message is posted at Background priority, so it appears after the click
                // handler has returned rather than during it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    MTMessageBox.Show(OleDbReader.ReadPrompt("IDS_OBJPROP_ENTRYEXISTS", OleDbReader.PromptClass.MTControl), Application.Current.MainWindow.Title, MessageBoxImage.Error);
                }, null);

                return false;
            }
            if (newProfile.Length > 128)
            {
                return false;
            }

            var invalidCharList = "[],.~!@$%^&*()+-=|:;'<>?/`{}\\\" ";
            var enumChar = invalidCharList.GetEnumerator();

            while (enumChar.MoveNext())
            {
                if (newProfile.Contains(enumChar.Current))
                {
                    // The anonymous object captures the offending character and the translated
                    // error prefix for the posted delegate.
                    var values = new { thisCharacter = enumChar.Current, repeatErrorString = IDS_NAMING_ERROR };
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                    {
                        MTMessageBox.Show(values.repeatErrorString + values.thisCharacter.ToString(), Application.Current.MainWindow.Title, MessageBoxImage.Error);
                    }, null);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a text editor's text red, attaches the shared balloon to it, and returns focus to
        /// it so the user keeps editing the bad value.
        /// </summary>
        private void ShowErrorBaloon(UIElement owner)
        {
            var castText = owner as TextBox;
            if (castText != null)
            {
                castText.Foreground = new SolidColorBrush(Colors.Red);
            }

            _errorBaloon.SetMaster(owner);
            _errorBaloon.Show();

            owner.Focus();
        }

        /// <summary>
        /// Restores white text on the editor the balloon was attached to, then hides the balloon.
        /// </summary>
        private void HideErrorBaloon()
        {
            var castText = _errorBaloon.Master as TextBox;
            if (castText != null)
            {
                castText.Foreground = System.Windows.Media.Brushes.White;
            }

            _errorBaloon.Hide();
        }
        #endregion Data validation

        #region UI Events
        private void ProfileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshDefaultsUI();
        }

        /// <summary>
        /// Fills the property list for the clicked subgroup. Each entry of PropertyKeys maps a key
        /// to the table that holds it. The row is read from the selected profile's cached table,
        /// its value is formatted, and an editor and an optional tooltip image are built before a
        /// PropertyData item is added. Keys with no row in that table are skipped. The list is then
        /// sorted by short name and the columns are refitted.
        /// </summary>
        public void TreeViewSubGroupSelected(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

            var castSubGroup = sender as DefaultsTreeViewItemSubGroup;

            this.PropertyListView.SelectedValue = 0;
            this.PropertyListView.Items.Clear();

            string selectedProfile = CbProfileList.SelectedItem as string;

            // Get data
            foreach (ProfileData cacheItem in _defaultsDatabaseCache)
            {
                if (cacheItem.profileName == selectedProfile)
                {
                    foreach (var item in castSubGroup.PropertyKeys)
                    {
                        string key = item.Key;

                        string keyName = DEFAULT_KEY + " = '" + key + "'";
                        DataRow[] searchResult = GetDatabaseFromProfileCache(cacheItem, item.Value).Select(keyName);
                        if ((searchResult != null) &&
                                (searchResult.Length > 0))
                        {
                            DataRow values = searchResult[0];

                            string shortName = values[DEFAULT_SHORT] as string;
                            object value1 = values[DEFAULT_VALUE];
                            string value3 = values[DEFAULT_LONG] as string;
                            string table = values[DEFAULT_TAB] as string;
                            string bitmapKey = values[DEFAULT_BITMAP] as string;

                            // Both columns are converted rather than cast, so numeric column types
                            // other than int also work. The unit code chooses both the display
                            // unit and the unitType stored on the item.
                            var controlType = (TypeValue)Convert.ToInt32(values[DEFAULT_TYPEVALUE]);
                            var convertedValueType = Convert.ToInt32(values[DEFAULT_UNITVALUE]);

                            // Only text inputs show unit values. Codes 1 to 5 turn the stored
                            // number into the display string for length, area, volume, mass or
                            // force. Any other code keeps the raw value.
                            if (controlType == TypeValue.InputBox)
                            {
                                switch (convertedValueType)
                                {
                                    case 1:
                                        value1 = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kLength).GetDisplayString(Utilities.ConvertToDouble(value1), false, false, false, false, ' ', false, false);
                                        break;
                                    case 2:
                                        value1 = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kArea).GetDisplayString(Utilities.ConvertToDouble(value1), false, false, false, false, ' ', false, false);
                                        break;
                                    case 3:
                                        value1 = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kVolume).GetDisplayString(Utilities.ConvertToDouble(value1), false, false, false, false, ' ', false, false);
                                        break;
                                    case 4:
                                        value1 = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kMass).GetDisplayString(Utilities.ConvertToDouble(value1), false, false, false, false, ' ', false, false);
                                        break;
                                    case 5:
                                        value1 = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kForce).GetDisplayString(Utilities.ConvertToDouble(value1), false, false, false, false, ' ', false, false);
                                        break;
                                    default:
                                        break;
                                }
                            }

                            var control = GenerateListViewControls(controlType, value1, table, key);

                            // The GeneralBitmap column names a row of the bitmap table, and that
                            // row's ID column names a bitmap in the external resources. The bitmap
                            // is re-encoded into a memory stream so WPF can load it as a
                            // BitmapImage. Any exception is logged, and the item then has no
                            // image.
                            ImageSource image = null;
                            if (!string.IsNullOrEmpty(bitmapKey))
                            {
                                try
                                {
                                    // bitmapKey goes into the filter without quotes, so Select
                                    // reads it as part of the expression rather than as quoted
                                    // text.
                                    DataRow[] foundRows = _defaultsBitmaps.Select(DEFAULT_KEY + " = " + bitmapKey);
                                    // Exactly one match is required; no match or several matches
                                    // leave the image empty.
                                    if (foundRows.Length == 1)
                                    {
                                        string resourceStringForThis = foundRows[0]["ID"] as string;
                                        var readFromResources = ExternalResources.Properties.Resources.ResourceManager.GetObject(resourceStringForThis) as Bitmap;
                                        if (readFromResources != null)
                                        {
                                            MemoryStream ms = new MemoryStream();
                                            readFromResources.Save(ms, readFromResources.RawFormat);
                                            ms.Position = 0;

                                            var bmp = new System.Windows.Media.Imaging.BitmapImage();
                                            bmp.BeginInit();
                                            // The BitmapImage gets its own copy of the bytes,
                                            // separate from ms, which is closed next.
                                            bmp.StreamSource = new MemoryStream(ms.ToArray());
                                            bmp.EndInit();
                                            ms.Close();

                                            image = bmp;
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    Utilities.LogException(ex);
                                }
                            }

                            // Maps the unit code to Unit.eUnitType. Codes up to 3 are reduced by
                            // one, and larger codes are cast unchanged: code 1 gives (eUnitType)0,
                            // code 3 gives 2 and code 4 gives 4. The validation and save handlers
                            // read this value back from the item.
                            if (convertedValueType <= 3)
                            {
                                this.PropertyListView.Items.Add(new PropertyData()
                                {
                                    propertyKey = key,
                                    propertyValue = value1,
                                    propertyDb = item.Value,
                                    propertyTable = table,
                                    propertyName = shortName,
                                    propertyTooltip = value3,
                                    propertyImage = image,
                                    unitType = (Unit.eUnitType)(convertedValueType - 1),
                                    controlContent = control,
                                });
                            }
                            else
                            {
                                this.PropertyListView.Items.Add(new PropertyData()
                                {
                                    propertyKey = key,
                                    propertyValue = value1,
                                    propertyDb = item.Value,
                                    propertyTable = table,
                                    propertyName = shortName,
                                    propertyTooltip = value3,
                                    propertyImage = image,
                                    unitType = (Unit.eUnitType)convertedValueType,
                                    controlContent = control,
                                });
                            }
                        }
                    }

                    break;
                }
            }

            this.SortListViewAlphabetically();
            this.AutoSizeColumns();
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// One row of the property list. The fields keep what the save handlers need: the key, the
        /// table holding it, the linked table and the unit type. The read-only properties expose
        /// the short name, the long-name tooltip, the image and the editor for display and for the
        /// Name sort. Handlers find the row for a sender by comparing controlContent with the
        /// sending control.
        /// </summary>
        private struct PropertyData
        {
            public string propertyKey;
            public object propertyValue;

            public DefaultDb propertyDb;
            public string propertyTable;

            public string propertyName;
            public string propertyTooltip;
            public ImageSource propertyImage;

            public object controlContent;

            public Unit.eUnitType unitType;

            public string Name
            {
                get
                {
                    return propertyName;
                }
            }

            public string Tooltip
            {
                get
                {
                    return propertyTooltip;
                }
            }

            public ImageSource TooltipImage
            {
                get
                {
                    return propertyImage;
                }
            }

            public object Content
            {
                get
                {
                    return controlContent;
                }
            }
        }

        /// <summary>
        /// Saves 1 when the box is checked and 0 otherwise, for the row whose editor raised the
        /// click.
        /// </summary>
        private void PropertyBool_Click(object sender, RoutedEventArgs e)
        {
            var castCheckBox = sender as CheckBox;

            // Handlers find their row by a linear search for the item whose controlContent is the
            // sender, and only the first match is used.
            for (int count = 0; count < PropertyListView.Items.Count; count++)
            {
                var itemCast = (PropertyData)PropertyListView.Items[count];
                if (itemCast.controlContent == sender)
                {
                    var valueToChange = (castCheckBox.IsChecked == true) ? 1 : 0;

                    SavePropertyToDatabase(itemCast.propertyKey, valueToChange, itemCast.propertyDb);

                    itemCast.propertyValue = valueToChange;
                    break;
                }
            }
        }

        /// <summary>
        /// Validates the text on every change and saves only valid input. Double values with a unit
        /// are converted from the displayed text to a number by that unit. Double values without a
        /// unit are parsed, and integers and strings are saved as typed. The last saved text is
        /// kept in Tag so LostFocus can restore it.
        /// </summary>
        private void PropertyInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            var castTextBox = sender as TextBox;

            for (int count = 0; count < PropertyListView.Items.Count; count++)
            {
                var itemCast = (PropertyData)PropertyListView.Items[count];
                if (itemCast.controlContent == sender)
                {
                    object value = castTextBox.Text;

                    if (!IsPropertyValueValid(ref value, castTextBox, itemCast.propertyDb, itemCast.unitType))
                    {
                        break;
                    }
                    else
                    {
                        if (itemCast.propertyDb == DefaultDb.Default_DBL
                                    && itemCast.unitType != Unit.eUnitType.kNone)
                        {
                            value = MTUnits.Instance.Units.GetUnit(itemCast.unitType).GetDoubleValue(value as string);
                        }
                        else if (itemCast.propertyDb == DefaultDb.Default_DBL
                                    && itemCast.unitType == Unit.eUnitType.kNone)
                        {
                            double converted = 0;
                            if (double.TryParse(value as string, out converted))
                            {
                                value = converted;
                            }
                        }
                    }

                    SavePropertyToDatabase(itemCast.propertyKey, value, itemCast.propertyDb);
                    castTextBox.Tag = castTextBox.Text;

                    break;
                }
            }
        }

        /// <summary>
        /// A visible balloon means the last input was invalid. In that case the text is reset to
        /// the last saved text in Tag, or to the value the row was built with when nothing has been
        /// saved yet, and the balloon is hidden. Otherwise unit doubles are rewritten in the unit's
        /// display form.
        /// </summary>
        private void PropertyInput_LostFocus(object sender, RoutedEventArgs e)
        {
            var castTextBox = sender as TextBox;

            for (int count = 0; count < PropertyListView.Items.Count; count++)
            {
                var itemCast = (PropertyData)PropertyListView.Items[count];
                if (itemCast.controlContent == sender)
                {
                    if (_errorBaloon.IsVisible)
                    {
                        // TextChanged is detached while the text is replaced, so restoring or
                        // reformatting does not validate and save again.
                        castTextBox.TextChanged -= this.PropertyInput_TextChanged;
                        castTextBox.Text = castTextBox.Tag as string ?? Convert.ToString(itemCast.propertyValue);
                        castTextBox.TextChanged += this.PropertyInput_TextChanged;
                        HideErrorBaloon();
                        break;
                    }

                    if (itemCast.propertyDb == DefaultDb.Default_DBL
                                && itemCast.unitType != Unit.eUnitType.kNone)
                    {
                        // Not nice, but it converts to string blabl meters, 5 meters for example. Then we convert it to double - 5 and format it back to 0.000m for example
                        string value = castTextBox.Text;
                        var valueConv = MTUnits.Instance.Units.GetUnit(itemCast.unitType).GetDoubleValue(value);

                        castTextBox.TextChanged -= this.PropertyInput_TextChanged;
                        castTextBox.Text = MTUnits.Instance.Units.GetUnit(itemCast.unitType).GetDisplayString(valueConv, false, false, false, false, ' ', false, false);
                        castTextBox.TextChanged += this.PropertyInput_TextChanged;
                    }

                    itemCast.propertyValue = castTextBox.Text;
                    break;
                }
            }
        }

        /// <summary>
        /// Maps the chosen RunName back to its Key in the linked table and saves that key. Quotes
        /// are doubled for the filter, and the first matching row is used.
        /// </summary>
        private void PropertyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var castComboBox = sender as ComboBox;

            for (int count = 0; count < PropertyListView.Items.Count; count++)
            {
                var itemCast = (PropertyData)PropertyListView.Items[count];
                if (itemCast.controlContent == sender)
                {
                    var table = GetDatabaseFromString(itemCast.propertyTable);
                    string value = castComboBox.SelectedValue as string;
                    value = value.Replace("'", "''");

                    string nameSearch = GENERAL_RUNNAME + " = '" + value + "'";
                    var defaultString = table.Select(nameSearch)[0][GENERAL_KEY];

                    SavePropertyToDatabase(itemCast.propertyKey, defaultString, itemCast.propertyDb);

                    break;
                }
            }
        }

        /// <summary>
        /// This handler and the ones below save through SaveChangedProperty, which finds the row by
        /// its control and writes the new value.
        /// </summary>
        private void PropertyColor_Changed(object sender, EventArgs e)
        {
            var castControl = sender as MTAciColorControl;

            SaveChangedProperty(sender, castControl.AciColor);
        }

        private void LinetypeControl_LinetypeValueChanged(object sender, EventArgs e)
        {
            var castControl = sender as MTLinetypeControl;

            SaveChangedProperty(sender, castControl.Linetype);
        }

        private void SectionInput_SectionStringChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveChangedProperty(sender, e.NewValue);
        }

        private void AnchControl_AnchorsKeyChanged(object sender, PropertyChangedEventArgs args)
        {
            SaveChangedProperty(sender, args.NewValue);
        }

        private void GratingInput_GratingStringChanged(object sender, PropertyChangedEventArgs args)
        {
            SaveChangedProperty(sender, args.NewValue);
        }

        private void UnitsControl_UnitsChanged(object sender, EventArgs e)
        {
            var castControl = sender as MTUnitsControl;

            SaveChangedProperty(sender, castControl.SelectedUnits);
        }
        #endregion UI Events

        #region Other events
        /// <summary>
        /// Widens or narrows the group pane by the splitter's horizontal drag. A change that would
        /// bring the width to zero or below is ignored: at width 200, a drag of -250 leaves the
        /// width at 200.
        /// </summary>
        private void ResizeColumnsDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var value = e.HorizontalChange;
            if (GroupControlCapsule.Width + value <= 0)
            {
                return;
            }

            GroupControlCapsule.Width += value;
        }

        private void ResizeColumnsDragEnter(object sender, DragEventArgs e)
        {
            this.CaptureMouse();
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            _errorBaloon.RefreshPosition();
        }
        #endregion Other events

        #region Profile control
        /// <summary>
        /// Builds every cache. Missing tables are created first: Original is copied from the
        /// unsuffixed current tables, and any profile without a Default_INT table gets a copy of
        /// the current set. Only the Default_INT table decides whether a copy is made. Each
        /// profile, then Original, then the current set are read into _defaultsDatabaseCache in
        /// that order, followed by the shared tables.
        /// </summary>
        private void RefreshDatabases(IProgressContext progressContext)
        {
            _defaultsDatabaseCache.Clear();

            // Check if each profile has a table
            var profileList = AstorSettings.Instance.GetDefaultsProfiles();
            // Counts three steps per profile from AddTablesToCache, three for Original, three for
            // the current set and one for the shared tables. With two profiles that is 2 * 3 + 7 =
            // 13 steps, plus one more when Original has to be created.
            double workload = profileList.Length * 3 + 7;
            progressContext.SetSteps(workload);

            // Prepare Original
            var database = AstorSettings.Instance.GetDatabase();
            DefaultDb table = DefaultDb.Default_INT;
            // Only Default_INT_Original is checked. When it is absent, all three Original tables
            // are copied from the unsuffixed set and one progress step is added for that work.
            if (!ASRepository.DatabaseAccess.DoesTableExists(database, (table.ToString() + "_Original")))
            {
                workload++;
                progressContext.SetSteps(workload);
                CreateTablesCopyTo(string.Empty, "Original");
                progressContext.Step("Original");
            }

            foreach (var item in profileList)
            {
                database = AstorSettings.Instance.GetDatabase();
                table = DefaultDb.Default_INT;
                if (!ASRepository.DatabaseAccess.DoesTableExists(database, (table.ToString() + "_" + item)))
                {
                    CreateTablesCopyTo(string.Empty, item);
                }
            }

            // Create list
            foreach (var item in profileList)
            {
                // Cache order is the profiles, then Original, then the current set. ImportProfile
                // later copies entry 0 as its templates.
                AddTablesToCache(progressContext, item);
            }

            // Update before production
            AddTablesToCache(progressContext, "Original");

            // Update clone/current
            AddTablesToCache(progressContext, string.Empty);

            // Other
            _defaultsAssignCache = GetDefaultTable(DefaultDb.Default_GroupAssignment, string.Empty);
            _defaultsGroupsCache = GetDefaultTable(DefaultDb.Default_Groups, string.Empty);

            // A failed read of the subgroup table sets IsPreCastorDatabase, which switches
            // subgroup lookup and current-profile storage to their fallbacks. The error is logged
            // and the bitmap table is still read.
            try
            {
                _defaultsSubGroupsCache = GetDefaultTable(DefaultDb.Default_SubGroups, string.Empty);
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);

                IsPreCastorDatabase = true;
            }

            _defaultsBitmaps = GetDefaultTable(DefaultDb.Default_Bitmaps, string.Empty);
            progressContext.Step();

            progressContext.Finish();
        }

        /// <summary>
        /// Reads a profile's three value tables, stepping the progress once per table, and appends
        /// them to _defaultsDatabaseCache. It does not remove an older entry with the same name, so
        /// ResetProfile removes the old entry before calling it.
        /// </summary>
        private void AddTablesToCache(IProgressContext progressContext, string profile)
        {
            var tableInt = GetDefaultTable(DefaultDb.Default_INT, profile);
            progressContext.Step(profile);

            var tableDbl = GetDefaultTable(DefaultDb.Default_DBL, profile);
            progressContext.Step(profile);

            var tableStr = GetDefaultTable(DefaultDb.Default_STR, profile);
            progressContext.Step(profile);

            ProfileData cacheData = new ProfileData()
            {
                profileName = profile,
                defaultInt = tableInt,
                defaultDbl = tableDbl,
                defaultStr = tableStr
            };

            _defaultsDatabaseCache.Add(cacheData);
        }

        /// <summary>
        /// Copies the three value tables from one suffix to another through AstorSettings. An empty
        /// suffix means the unsuffixed current tables, and any other suffix gets an underscore. So
        /// Original to Steel copies Default_INT_Original to Default_INT_Steel, and Steel to empty
        /// copies Default_INT_Steel to Default_INT. The same holds for the DBL and STR tables.
        /// </summary>
        private void CreateTablesCopyTo(string originalTableSuffix, string targetTableSuffix)
        {
            var table_int = DefaultDb.Default_INT.ToString();
            var table_dbl = DefaultDb.Default_DBL.ToString();
            var table_str = DefaultDb.Default_STR.ToString();

            if (string.IsNullOrEmpty(targetTableSuffix))
            {
                targetTableSuffix = string.Empty;
            }
            else
            {
                targetTableSuffix = "_" + targetTableSuffix;
            }

            if (string.IsNullOrEmpty(originalTableSuffix))
            {
                originalTableSuffix = string.Empty;
            }
            else
            {
                originalTableSuffix = "_" + originalTableSuffix;
            }

            AstorSettings.Instance.CopyTable(table_int + originalTableSuffix, table_int + targetTableSuffix, false);
            AstorSettings.Instance.CopyTable(table_dbl + originalTableSuffix, table_dbl + targetTableSuffix, false);
            AstorSettings.Instance.CopyTable(table_str + originalTableSuffix, table_str + targetTableSuffix, false);
        }

        /// <summary>
        /// Reads the table for masterDb with an optional profile suffix: Default_STR for an empty
        /// name and Default_STR_Steel for Steel.
        /// </summary>
        private DataTable GetDefaultTable(DefaultDb masterDb, string profileName)
        {
            var table = masterDb.ToString();
            if (!string.IsNullOrEmpty(profileName))
            {
                table = table + "_" + profileName;
            }
            return AstorSettings.Instance.ReadTable(table);
        }

        /// <summary>
        /// Reads a table by its full name, with no suffix added.
        /// </summary>
        private DataTable GetDefaultTable(string table)
        {
            return AstorSettings.Instance.ReadTable(table);
        }

        /// <summary>
        /// Resolves a linked table name. Without a dot, the whole string is read from the settings
        /// database. Otherwise the part before the first dot chooses a database singleton and the
        /// rest is the table name, so AstorProfiles.X reads table X from AstorProfiles. A database
        /// name not listed below returns null.
        /// </summary>
        private DataTable GetDatabaseFromString(string dbTable)
        {
            var separator = dbTable.IndexOf(".");
            DataTable cache = null;

            if (separator < 0)
            {
                cache = GetDefaultTable(dbTable);
                return cache;
            }

            var database = dbTable.Substring(0, separator);
            var table = dbTable.Substring(separator + 1, dbTable.Length - (separator + 1));

            switch (database)
            {
                case "AstCrtlDb":
                {
                    cache = AstCrtlDb.Instance.ReadTable(table);
                    break;
                }
                case "AstorBase":
                {
                    cache = AstorBase.Instance.ReadTable(table);
                    break;
                }
                case "AstorCurrentAddIn":
                {
                    cache = AstorCurrentAddIn.Instance.ReadTable(table);
                    break;
                }
                case "AstorCurrentProject":
                {
                    cache = AstorCurrentProject.Instance.ReadTable(table);
                    break;
                }
                case "AstorDetails":
                {
                    cache = AstorDetails.Instance.ReadTable(table);
                    break;
                }
                case "AstorDetailsBase":
                {
                    cache = AstorDetailsBase.Instance.ReadTable(table);
                    break;
                }
                case "AstorDetailsCurrent":
                {
                    cache = AstorDetailsCurrent.Instance.ReadTable(table);
                    break;
                }
                case "AstorGratings":
                {
                    cache = AstorGratings.Instance.ReadTable(table);
                    break;
                }
                case "AstorJointsCalculation":
                {
                    cache = AstorJointsCalculation.Instance.ReadTable(table);
                    break;
                }
                case "AstorKernelEnvironment":
                {
                    cache = AstorKernelEnvironment.Instance.ReadTable(table);
                    break;
                }
                case "AstorProfiles":
                {
                    cache = AstorProfiles.Instance.ReadTable(table);
                    break;
                }
                case "AstorProject":
                {
                    cache = AstorProject.Instance.ReadTable(table);
                    break;
                }
                case "AstorRules":
                {
                    cache = AstorRules.Instance.ReadTable(table);
                    break;
                }
            }

            return cache;
        }

        /// <summary>
        /// Returns the profile's cached table for the given value table type. The group, subgroup,
        /// assignment and bitmap types have no per-profile table and give null.
        /// </summary>
        private DataTable GetDatabaseFromProfileCache(ProfileData profile, DefaultDb table)
        {
            switch (table)
            {
                case DefaultDb.Default_DBL:
                {
                    return profile.defaultDbl;
                }
                case DefaultDb.Default_INT:
                {
                    return profile.defaultInt;
                }
                case DefaultDb.Default_STR:
                {
                    return profile.defaultStr;
                }
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Finds the row whose editor is uiControl and saves the new value under that row's key and
        /// table. A control with no row is ignored.
        /// </summary>
        private void SaveChangedProperty(object uiControl, object changedData)
        {
            for (int count = 0; count < PropertyListView.Items.Count; count++)
            {
                var itemCast = (PropertyData)PropertyListView.Items[count];
                if (itemCast.controlContent == uiControl)
                {
                    SavePropertyToDatabase(itemCast.propertyKey, changedData, itemCast.propertyDb);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes one value. Integer and double tables go through SetNumberValueInTable, and string
        /// tables through SetStringValueInTable. When the profile shown in the combo is also the
        /// current profile named in TxtCurrentProfile, the unsuffixed current table is written too.
        /// The profile's own table is always written, and the matching row of that profile's cache
        /// entry is updated, with the text NULL stored as DBNull.
        /// </summary>
        private void SavePropertyToDatabase(string key, object value, DefaultDb table)
        {
            var isDouble = false;
            if (table == DefaultDb.Default_DBL ||
                    table == DefaultDb.Default_INT)
            {
                isDouble = true;
            }

            string comboboxProfile = CbProfileList.SelectedValue as string;
            string textProfile = TxtCurrentProfile.Text;

            if (comboboxProfile == textProfile)
            {
                // Current
                if (isDouble)
                {
                    AstorSettings.Instance.SetNumberValueInTable(key, value, table.ToString());
                }
                else
                {
                    AstorSettings.Instance.SetStringValueInTable(key, value as string, table.ToString());
                }
            }

            // Copy
            if (isDouble)
            {
                AstorSettings.Instance.SetNumberValueInTable(key, value, (table.ToString() + "_" + comboboxProfile));
            }
            else
            {
                AstorSettings.Instance.SetStringValueInTable(key, value as string, (table.ToString() + "_" + comboboxProfile));
            }

            // Cache
            foreach (var cacheItem in _defaultsDatabaseCache)
            {
                if (cacheItem.profileName == comboboxProfile)
                {
                    // Updates the first row with this key in the cached table the editor's row was
                    // built from.
                    var result = GetDatabaseFromProfileCache(cacheItem, table).Select(DEFAULT_KEY + " = '" + key + "'");
                    if ((value as string) == "NULL")
                    {
                        result[0][DEFAULT_VALUE] = DBNull.Value;
                    }
                    else
                    {
                        result[0][DEFAULT_VALUE] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the selected profile current unless it already is, and queues its name for
        /// SetProfile.
        /// </summary>
        private void SetProfileClick(object sender, RoutedEventArgs e)
        {
            if ((CbProfileList.SelectedItem as string) == TxtCurrentProfile.Text)
            {
                return;
            }

            tempThreadingData.Add((CbProfileList.SelectedItem as string));
            new ProgressWindow(this.SetProfile, true);
        }

        /// <summary>
        /// Records the selected profile as current, in the per-user settings when
        /// IsPreCastorDatabase is set and through AstorSettings otherwise. It then copies the
        /// profile's tables over the unsuffixed current set, using two progress steps. Any
        /// exception is logged, and the label keeps its old text.
        /// </summary>
        private void SetProfile(IProgressContext progressContext)
        {
            progressContext.SetSteps(2);
            var selectedProfile = tempThreadingData[0];
            tempThreadingData.Clear();

            try
            {
                if (IsPreCastorDatabase)
                {
                    Microsoft.VisualBasic.Interaction.SaveSetting("Management Tools", "Position", "ActualProfile", selectedProfile);
                }
                else
                {
                    AstorSettings.Instance.SetProfileAsDefault(selectedProfile);
                }
                progressContext.Step();
                CreateTablesCopyTo(selectedProfile, string.Empty);
                progressContext.Step();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    // The label changes only after the copy has succeeded, so it keeps naming the
                    // profile that owns the unsuffixed tables.
                    TxtCurrentProfile.SetValue(TextBlock.TextProperty, selectedProfile);
                }, null);
            }
            catch (System.Exception ex)
            {
                Utilities.LogException(ex);
            }

            progressContext.Finish();
        }

        /// <summary>
        /// Asks for a name, validates it and queues it for NewProfile.
        /// </summary>
        private void NewProfileClick(object sender, RoutedEventArgs e)
        {
            MTInputDlg renameDialog = new MTInputDlg();
            if (renameDialog.DoModal() == MTInputDlg.IDCANCEL)
            {
                return;
            }

            // Check empty and other not allowed characters
            if (!IsNamingStringValid(renameDialog.InputText))
            {
                return;
            }

            tempThreadingData.Add(renameDialog.InputText);
            new ProgressWindow(this.NewProfile);
        }

        /// <summary>
        /// Creates a profile from the Original baseline. It copies the tables, caches them,
        /// registers the name, and then adds the name to the combo and selects it. One step here
        /// plus three from AddTablesToCache make up the four steps set.
        /// </summary>
        private void NewProfile(IProgressContext progressContext)
        {
            var newProfile = tempThreadingData[0];
            tempThreadingData.Clear();

            progressContext.SetSteps(4);
            try
            {
                CreateTablesCopyTo("Original", newProfile);

                progressContext.Step();
                AddTablesToCache(progressContext, newProfile);

                AstorSettings.Instance.AddProfile(newProfile);

                // Adding and selecting are posted separately and in this order, so the item
                // already exists when the selection is set.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.Items.Add(newProfile);
                }, null);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.SetValue(Selector.SelectedItemProperty, newProfile);
                }, null);
            }
            catch (System.Exception ex)
            {
                Utilities.LogException(ex);
            }

            progressContext.Finish();
        }

        /// <summary>
        /// Queues the new name, the selected profile and the current profile, in that order, for
        /// RenameProfile.
        /// </summary>
        private void RenameProfileClick(object sender, RoutedEventArgs e)
        {
            MTInputDlg renameDialog = new MTInputDlg();
            if (renameDialog.DoModal() == MTInputDlg.IDCANCEL)
            {
                return;
            }

            // Check empty and other not allowed characters
            if (!IsNamingStringValid(renameDialog.InputText))
            {
                return;
            }

            tempThreadingData.Add(renameDialog.InputText);
            tempThreadingData.Add(CbProfileList.SelectedItem as string);
            tempThreadingData.Add(TxtCurrentProfile.Text);
            new ProgressWindow(this.RenameProfile);
        }

        /// <summary>
        /// Renames the profile's three tables and its registered name, then renames its cache
        /// entry. The entry is a struct held in a list, so it is copied, changed, removed and
        /// appended again, which moves the renamed profile to the end of the cache. Uses five
        /// progress steps.
        /// </summary>
        private void RenameProfile(IProgressContext progressContext)
        {
            var newProfile = tempThreadingData[0];
            var oldProfile = tempThreadingData[1];
            var currentProfile = tempThreadingData[2];
            tempThreadingData.Clear();

            progressContext.SetSteps(5);

            var table_int = DefaultDb.Default_INT.ToString();
            var table_dbl = DefaultDb.Default_DBL.ToString();
            var table_str = DefaultDb.Default_STR.ToString();

            var newTable = "_" + newProfile;
            var oldTable = "_" + oldProfile;

            try
            {
                AstorSettings.Instance.RenameTable(table_int + oldTable, table_int + newTable);
                progressContext.Step();
                AstorSettings.Instance.RenameTable(table_dbl + oldTable, table_dbl + newTable);
                progressContext.Step();
                AstorSettings.Instance.RenameTable(table_str + oldTable, table_str + newTable);
                progressContext.Step();
                AstorSettings.Instance.RenameProfile(oldProfile, newProfile);
                progressContext.Step();
                
                for (int index = 0; index < _defaultsDatabaseCache.Count; index++)
                {
                    if (_defaultsDatabaseCache[index].profileName == oldProfile)
                    {
                        ProfileData update = _defaultsDatabaseCache[index];
                        update.profileName = newProfile;
                        _defaultsDatabaseCache.RemoveAt(index);
                        _defaultsDatabaseCache.Add(update);
                        break;
                    }
                }

                progressContext.Step();

                // Removal, addition and selection are posted in this order, so the combo ends up
                // with the new name selected.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.Items.Remove(oldProfile);
                }, null);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.Items.Add(newProfile);
                }, null);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.SetValue(Selector.SelectedItemProperty, newProfile);
                }, null);

                // When IsPreCastorDatabase is set, the current profile lives in the per-user
                // settings and is rewritten only if the renamed profile was current. Otherwise the
                // label is read again from AstorSettings after its rename.
                if (IsPreCastorDatabase)
                {
                    if (currentProfile == oldProfile)
                    {
                        Microsoft.VisualBasic.Interaction.SaveSetting("Management Tools", "Position", "ActualProfile", newProfile);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                        {
                            TxtCurrentProfile.Text = newProfile;
                        }, null);
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                    {
                        TxtCurrentProfile.Text = AstorSettings.Instance.GetDefaultsCurrentProfile();
                    }, null);
                }
            }
            catch (System.Exception ex)
            {
                Utilities.LogException(ex);
            }

            progressContext.Finish();
        }

        /// <summary>
        /// Queues the new name and the source profile, in that order, for CopyProfile.
        /// </summary>
        private void CopyProfileClick(object sender, RoutedEventArgs e)
        {
            MTInputDlg renameDialog = new MTInputDlg();
            if (renameDialog.DoModal() == MTInputDlg.IDCANCEL)
            {
                return;
            }

            // Check empty and other not allowed characters
            if (!IsNamingStringValid(renameDialog.InputText))
            {
                return;
            }

            tempThreadingData.Add(renameDialog.InputText);
            tempThreadingData.Add(CbProfileList.SelectedItem as string);
            new ProgressWindow(this.CopyProfile);
        }

        /// <summary>
        /// Works like NewProfile but copies the selected profile's tables instead of Original.
        /// </summary>
        private void CopyProfile(IProgressContext progressContext)
        {
            var newProfile = tempThreadingData[0];
            var oldProfile = tempThreadingData[1];
            tempThreadingData.Clear();

            progressContext.SetSteps(4);
            try
            {
                CreateTablesCopyTo(oldProfile, newProfile);

                progressContext.Step();

                AddTablesToCache(progressContext, newProfile);

                AstorSettings.Instance.AddProfile(newProfile);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.Items.Add(newProfile);
                }, null);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.SetValue(Selector.SelectedItemProperty, newProfile);
                }, null);
            }
            catch (System.Exception ex)
            {
                Utilities.LogException(ex);
            }

            progressContext.Finish();
        }

        /// <summary>
        /// Asks for confirmation, then queues the selected profile and the current profile for
        /// ResetProfile.
        /// </summary>
        private void ResetProfileClick(object sender, RoutedEventArgs e)
        {
            if (MTMessageBox.Show(IDS_MESSAGE_RESET, Application.Current.MainWindow.Title, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            tempThreadingData.Add(CbProfileList.SelectedItem as string);
            tempThreadingData.Add(TxtCurrentProfile.Text);

            new ProgressWindow(this.ResetProfile);
        }

        /// <summary>
        /// Invoked by ProgressWindow.
        /// </summary>
        /// <param name="progressContext">ProgressWindow context.</param>
        private void ResetProfile(IProgressContext progressContext)
        {
            // Overwrites the profile's tables with the Original baseline, and the unsuffixed
            // current set as well when this profile is current. The profile's cache entry is then
            // replaced by a fresh read, which moves it to the end of the list. The view is rebuilt
            // through the Dispatcher.
            var resetedProfile = tempThreadingData[0];
            var currentProfile = tempThreadingData[1];
            tempThreadingData.Clear();
            progressContext.SetSteps(4);

            CreateTablesCopyTo("Original", resetedProfile);
            if (resetedProfile == currentProfile)
            {
                CreateTablesCopyTo("Original", "");
            }

            progressContext.Step();

            for (int index = 0; index < _defaultsDatabaseCache.Count; index++)
            {
                if (_defaultsDatabaseCache[index].profileName == resetedProfile)
                {
                    _defaultsDatabaseCache.RemoveAt(index);
                    AddTablesToCache(progressContext, resetedProfile);
                    break;
                }
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
            {
                RefreshDefaultsUI();
            }, null);

            progressContext.Finish();
        }

        /// <summary>
        /// Refuses to delete the only profile and asks for confirmation. The selected profile is
        /// removed from the combo before queuing, so Items[0] is a remaining profile. That name is
        /// queued as the replacement, after the deleted profile and the current profile.
        /// </summary>
        private void DeleteProfileClick(object sender, RoutedEventArgs e)
        {
            if (CbProfileList.Items.Count == 1)
            {
                MTMessageBox.Show(IDS_DELETE_ERROR, Application.Current.MainWindow.Title, MessageBoxImage.Information);
                return;
            }

            if (MTMessageBox.Show(IDS_MESSAGE_DELETE, Application.Current.MainWindow.Title, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            tempThreadingData.Add(CbProfileList.SelectedItem as string);
            tempThreadingData.Add(TxtCurrentProfile.Text);
            CbProfileList.Items.Remove(CbProfileList.SelectedItem);
            tempThreadingData.Add(CbProfileList.Items[0] as string);

            new ProgressWindow(this.DeleteProfile);
        }

        /// <summary>
        /// Drops the profile's three tables, then removes its cache entry and its registration. If
        /// it was the current profile, the replacement becomes current in the store chosen by
        /// IsPreCastorDatabase, and its tables are copied to the unsuffixed set. Finally the first
        /// profile in the combo is selected. Uses four progress steps.
        /// </summary>
        private void DeleteProfile(IProgressContext progressContext)
        {
            var profileToDelete = tempThreadingData[0];
            var profileCurrent = tempThreadingData[1];
            var profileToReplace = tempThreadingData[2];
            tempThreadingData.Clear();
            progressContext.SetSteps(4);

            //Drop database
            var table_int = DefaultDb.Default_INT.ToString();
            var table_dbl = DefaultDb.Default_DBL.ToString();
            var table_str = DefaultDb.Default_STR.ToString();
            var profileTable = "_" + profileToDelete;

            AstorSettings.Instance.DropTable(table_int + profileTable);

            progressContext.Step();

            AstorSettings.Instance.DropTable(table_dbl + profileTable);

            progressContext.Step();

            AstorSettings.Instance.DropTable(table_str + profileTable);

            progressContext.Step();

            for (int index = 0; index < _defaultsDatabaseCache.Count; index++)
            {
                if (_defaultsDatabaseCache[index].profileName == profileToDelete)
                {
                    _defaultsDatabaseCache.RemoveAt(index);
                    break;
                }
            }
                
            AstorSettings.Instance.DeleteProfile(profileToDelete);

            progressContext.Step();

            if (profileToDelete == profileCurrent)
            {
                if (IsPreCastorDatabase)
                {
                    Microsoft.VisualBasic.Interaction.SaveSetting("Management Tools", "Position", "ActualProfile", profileToReplace);
                }
                else
                {
                    AstorSettings.Instance.SetProfileAsDefault(profileToReplace);
                }

                CreateTablesCopyTo(profileToReplace, string.Empty);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    TxtCurrentProfile.Text = profileToReplace;
                }, null);
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
            {
                CbProfileList.SetValue(Selector.SelectedIndexProperty, 0);
            }, null);
            progressContext.Finish();
        }

        /// <summary>
        /// Asks for a target file and queues it, together with the selected profile, for
        /// ExportProfile.
        /// </summary>
        private void ExportProfileClick(object sender, RoutedEventArgs e)
        {
            string path = DefaultsFiler.GetFileLocation(true);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            tempThreadingData.Add(path);
            tempThreadingData.Add(CbProfileList.SelectedItem as string);

            new ProgressWindow(this.ExportProfile);
        }

        /// <summary>
        /// Writes the selected profile to a file as one DataSet of six tables: its INT, DBL and STR
        /// tables, then subgroups, groups and assignments. Errors are logged and shown with the
        /// translated database error text.
        /// </summary>
        private void ExportProfile(IProgressContext progressContext)
        {
            try
            {
                var path = tempThreadingData[0];
                var selectedProfile = tempThreadingData[1];
                tempThreadingData.Clear();

                ProfileData cacheData = new ProfileData();
                foreach (ProfileData cacheItem in _defaultsDatabaseCache)
                {
                    if (cacheItem.profileName == selectedProfile)
                    {
                        cacheData = cacheItem;
                        break;
                    }
                }
                
                // The cached tables themselves are renamed to the base names, so the file holds
                // Default_INT rather than Default_INT_Steel whatever the profile. An empty table
                // fills the subgroup position when subgroups could not be read.
                cacheData.defaultInt.TableName = DefaultDb.Default_INT.ToString();
                cacheData.defaultDbl.TableName = DefaultDb.Default_DBL.ToString();
                cacheData.defaultStr.TableName = DefaultDb.Default_STR.ToString();

                DataSet tablePack = new DataSet()
                {
                    Tables =
                    {
                        cacheData.defaultInt.Copy(),
                        cacheData.defaultDbl.Copy(),
                        cacheData.defaultStr.Copy(),
                        _defaultsSubGroupsCache != null ? _defaultsSubGroupsCache.Copy() : new DataTable(),
                        _defaultsGroupsCache.Copy(),
                        _defaultsAssignCache.Copy()
                    }
                };

                progressContext.SetSteps(6);

                DefaultsFiler.WriteTableToFile(tablePack, path);

                progressContext.Finish();
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);

                progressContext.Finish();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    MTMessageBox.Show(IDS_DATABASE_ERROR + ex.Message, Application.Current.MainWindow.Title, MessageBoxImage.Error);
                }, null);
            }
        }

        /// <summary>
        /// Asks for a source file and a new profile name, validates the name, and queues both for
        /// ImportProfile.
        /// </summary>
        private void ImportProfileClick(object sender, RoutedEventArgs e)
        {
            string path = DefaultsFiler.GetFileLocation(false);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            MTInputDlg renameDialog = new MTInputDlg();
            if (renameDialog.DoModal() == MTInputDlg.IDCANCEL)
            {
                return;
            }

            // Check empty and other not allowed characters
            if (!IsNamingStringValid(renameDialog.InputText))
            {
                return;
            }

            tempThreadingData.Add(path);
            tempThreadingData.Add(renameDialog.InputText);
            new ProgressWindow(this.ImportProfile);
        }

        /// <summary>
        /// Reads a profile file into copies of the first cache entry's tables and of the shared
        /// tables, in the same six-table order that ExportProfile writes. The three value tables go
        /// to AddDefaultsTable with their base names. Groups and assignments go to AddTable, and
        /// subgroups do too when IsPreCastorDatabase is false. The new profile is cached and
        /// selected, and the shared caches are replaced by the imported tables. Uses nine progress
        /// steps.
        /// </summary>
        private void ImportProfile(IProgressContext progressContext)
        {
            try
            {
                var path = tempThreadingData[0];
                var newProfile = tempThreadingData[1];
                tempThreadingData.Clear();

                progressContext.SetSteps(9);
                var filedTables = new List<DataTable>()
                {
                    _defaultsDatabaseCache[0].defaultInt.Copy(),
                    _defaultsDatabaseCache[0].defaultDbl.Copy(),
                    _defaultsDatabaseCache[0].defaultStr.Copy(),
                    _defaultsSubGroupsCache != null ? _defaultsSubGroupsCache.Copy() : new DataTable(),
                    _defaultsGroupsCache.Copy(),
                    _defaultsAssignCache.Copy()
                };

                // The list is passed by ref together with the file path and the new profile name,
                // and its six positions are read back afterwards.
                DefaultsFiler.ReadTableFromFile(ref filedTables, path, newProfile);

                // Add to local cache
                ProfileData cacheData = new ProfileData()
                {
                    profileName = newProfile,
                    defaultInt = filedTables[0],
                    defaultDbl = filedTables[1],
                    defaultStr = filedTables[2]
                };

                progressContext.Step();
                AstorSettings.Instance.AddDefaultsTable(filedTables[0], DefaultDb.Default_INT.ToString());
                progressContext.Step();
                AstorSettings.Instance.AddDefaultsTable(filedTables[1], DefaultDb.Default_DBL.ToString());
                progressContext.Step();
                AstorSettings.Instance.AddDefaultsTable(filedTables[2], DefaultDb.Default_STR.ToString());
                progressContext.Step();

                if (!IsPreCastorDatabase)
                {
                    AstorSettings.Instance.AddTable(filedTables[3]);
                }
                progressContext.Step();
                AstorSettings.Instance.AddTable(filedTables[4]);
                progressContext.Step();
                AstorSettings.Instance.AddTable(filedTables[5]);
                progressContext.Step();
                AstorSettings.Instance.AddProfile(newProfile);

                progressContext.Step();

                _defaultsDatabaseCache.Add(cacheData);

                _defaultsSubGroupsCache = filedTables[3];
                _defaultsGroupsCache = filedTables[4];
                _defaultsAssignCache = filedTables[5];

                progressContext.Step();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.Items.Add(newProfile);
                }, null);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    CbProfileList.SetValue(Selector.SelectedItemProperty, newProfile);
                }, null);

                progressContext.Finish();
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);

                progressContext.Finish();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    MTMessageBox.Show(IDS_DATABASE_ERROR + ex.Message, Application.Current.MainWindow.Title, MessageBoxImage.Error);
                }, null);
            }
        }

        /// <summary>
        /// Delegates to Utilities.callReopenDatabaseCommand.
        /// </summary>
        private void LoadProfileClick(object sender, RoutedEventArgs e)
        {
            Utilities.callReopenDatabaseCommand();
        }
        #endregion Profile control

        #region Filtering
        /// <summary>
        /// Focuses and empties the filter box when filtering is turned on. With empty text
        /// IsFilterEnabled still returns None, so nothing is hidden until text is typed.
        /// </summary>
        private void FilterChecked(object sender, RoutedEventArgs e)
        {
            this.EditFilter.Focus();
            this.EditFilter.Clear();
        }

        /// <summary>
        /// Unchecking makes IsFilterEnabled return None, so the rebuilt tree shows every key.
        /// </summary>
        private void FilterUnchecked(object sender, RoutedEventArgs e)
        {
            RefreshDefaultsUI();
        }

        /// <summary>
        /// Every keystroke rebuilds the whole tree with the new filter text. Marking the event
        /// handled stops it from bubbling to parent handlers.
        /// </summary>
        private void EditFilterChanged(object sender, TextChangedEventArgs e)
        {
            RefreshDefaultsUI();
            e.Handled = true;
        }

        /// <summary>
        /// Changing the mode rebuilds the tree with the new matching rule. Marking the event
        /// handled stops it from bubbling further.
        /// </summary>
        private void ComboFilterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshDefaultsUI();
            e.Handled = true;
        }
        #endregion Filtering
    }
}
