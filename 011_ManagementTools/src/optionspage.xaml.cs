/*
 * An options page for choosing the default author and a startup content flag. Authors come from
 * the AstorBase authors table, where column 0 holds the key and column 1 the display text. Only
 * the text is listed in the combo, so the add, delete and selection handlers scan the table to map
 * text back to a key. Choosing an author persists its key and text as AstorSettings defaults and
 * in the static owner fields, and the constructor fills the combo and then reselects the stored
 * default. The content checkbox properties lazily read a DoNotShowOnStartup DWORD from the current
 * user's registry and write it back when the value changes.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.Win32;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for OptionsPage.xaml
    /// </summary>
    public partial class OptionsPage : UserControl
    {
        #region Properties

        /// <summary>
        /// Static, so the default owner is shared by every OptionsPage instance and exposed through
        /// OwnerKey and OwnerText. It is set when the stored default is found in the combo and when another author is chosen.
        /// </summary>
        static private string ownerKey = string.Empty;
        /// <summary>
        /// This is the display text of the default owner, which matches column 1 of an authors row.
        /// </summary>
        static private string ownerText = string.Empty;     

        /// <summary>
        /// These are prompt identifiers resolved by InitializePrompts.
        /// </summary>
        private string IDS_NEW_AUTHOR_TOOLTIP = "IDS_NEW_AUTHOR_TOOLTIP";
        private string IDS_DELETE_AUTHOR_TOOLTIP = "IDS_DELETE_AUTHOR_TOOLTIP";
        private string IDS_AUTHOR = "IDS_AUTHOR";

        private string IDS_WND_CONFIRM_TITLE = "IDS_WND_CONFIRM_TITLE";
        private string IDS_WND_CONFIRM_LABEL = "IDS_WND_CONFIRM_LABEL";

        // New String
        private string IDS_OPTION_S_DATABASE = "IDS_OPTION_S_DATABASE";

        private string ID_SHOW_SWITCH_CONTENT = "ID_SHOW_SWITCH_CONTENT";
        private string IDS_GRBOX_SWITCH_CONTENT = "IDS_GRBOX_SWITCH_CONTENT";

        /// <summary>
        /// Both values are empty until a stored default is matched in the combo or another author
        /// is chosen.
        /// </summary>
        public static string OwnerKey
        {
            get
            {
                return ownerKey;
            }
        }

        public static string OwnerText
        {
            get
            {
                return ownerText;
            }
        }

        /// <summary>
        /// These settings values are copied once into static readonly fields when the type is
        /// initialized, so later changes to the settings are not seen through them.
        /// </summary>
        public static readonly string MTXPosition = ManagementTools.Properties.Settings.Default._Reg_MT_XPosition;
        public static readonly string MTYPosition = ManagementTools.Properties.Settings.Default._Reg_MT_YPosition;
        public static readonly string MTSizeX = ManagementTools.Properties.Settings.Default._Reg_MT_SizeX;
        public static readonly string MTSizeY = ManagementTools.Properties.Settings.Default._Reg_MT_SizeY;
        public static readonly string MTRegistryPath = ManagementTools.Properties.Settings.Default._Reg_MT_HKCU_Key_General;
        /// <summary>
        /// InitializePrompts fills these, and DelAuthorClick uses them for its confirmation box.
        /// </summary>
        string textConfirmTitle = string.Empty;
        string textConfirmLabel = string.Empty;
        #endregion


        #region Constructors and Destructors

        public OptionsPage()
        {
            // DataContext is set before InitializeComponent so that bindings in the markup resolve
            // against this page's properties.
            this.DataContext = this;
            InitializeComponent();
            InitializePrompts();

            // The combo must be filled first, because SetDefaultAuthorInCombo looks up the stored
            // default among its items.
            UpdateAuthorsCombo();
            SetDefaultAuthorInCombo();
        }
        #endregion


        #region Methods
        private void UpdateAuthorsCombo()
        {
            // The combo is rebuilt from scratch and the authorsTable field is refreshed at the
            // same time, so later key lookups see the same rows the combo shows.
            CbbAuthors.Items.Clear();

            AstorBase astorBase = AstorBase.Instance;
            authorsTable = astorBase.getAuthorsTable();

            foreach (DataRow datarow in authorsTable.Rows)
            {
                // Only column 1 is listed, and rows whose text is empty or not a string are
                // skipped, so such authors cannot be picked or deleted from this page.
                string author = datarow.ItemArray[1] as string;
                if (!String.IsNullOrEmpty(author))
                {
                    CbbAuthors.Items.Add(author);
                }
            }

            // An empty property name sorts the strings by their own value, so combo indexes follow
            // alphabetical order rather than table order. This is why selection elsewhere goes
            // through IndexOf on the text.
            CbbAuthors.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
        }

        private void SetDefaultAuthorInCombo()
        {
            // Stored defaults are applied only when their display text is present in the combo;
            // otherwise the statics and the selection are left unchanged.
            if (CbbAuthors.Items.Count != 0)
            {
                AstorSettings methodMngAstorSettings = AstorSettings.Instance;
                string keyVal = methodMngAstorSettings.GetDefaultString("ODBC_OwnerKey");
                string textVal = methodMngAstorSettings.GetDefaultString("ODBC_OwnerText");

                // Matching is by display text only, and the stored key is taken as is without
                // checking it against that row.
                int index = CbbAuthors.Items.IndexOf(textVal);
                if (index != -1)
                {
                    // The statics are set before SelectedIndex, so AuthorChanged, when raised by
                    // this selection, finds the value equal to ownerText and returns without
                    // rewriting the same defaults.
                    ownerKey = keyVal;
                    ownerText = textVal;

                    CbbAuthors.SelectedIndex = index;
                }
            }
        }

        private void InitShowCountryAndContentCheckbox()
        {
            // This is the base registry path, and the language id is appended to it after a colon.
            string hkcuKeyStr = "Software\\Autodesk\\AutoCAD\\R25.1\\ACAD-9126";
            string languageId = Autodesk.AdvanceSteel.ASSettings.ASSettingsUtils.GetLastProductLanguageId();

            // The comparison against the two language ids ignores case. For any other id the
            // checkbox is hidden and showContent stays null.
            if (string.Compare(languageId, "409", true) == 0 || string.Compare(languageId, "40C", true) == 0)
            {
                string stringForKOR = $"{hkcuKeyStr}:{languageId}\\ProductSpecific\\Content";

                // A missing key leaves doNotShow at 0, which means unchecked.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(stringForKOR, true);
                int doNotShow = 0;

                if (key != null)
                {
                    // A value stored as anything other than a 32-bit integer, such as a string,
                    // becomes null through `as int?`, so the default of 0 is kept.
                    int? storedValue = key.GetValue("DoNotShowOnStartup", doNotShow) as int?;
                    if (storedValue.HasValue)
                    {
                        doNotShow = storedValue.Value;
                    }
                    key.Close();
                }

                // The box is checked only when the stored value is exactly 1; a stored 2, for
                // example, gives unchecked.
                showContent = doNotShow == 1;
                showContentVisibility = Visibility.Visible;
                return;
            }

            showContentVisibility = Visibility.Hidden;
        }
        #endregion

        #region User Strings

        /// <summary>
        /// Page texts come from the MTOptions prompt class, while the confirmation texts come from
        /// MTApplications.
        /// </summary>
        private void InitializePrompts()
        {
            BnAddAuthor.ToolTip = OleDbReader.ReadPrompt(IDS_NEW_AUTHOR_TOOLTIP, OleDbReader.PromptClass.MTOptions);
            BnDelAuthor.ToolTip = OleDbReader.ReadPrompt(IDS_DELETE_AUTHOR_TOOLTIP, OleDbReader.PromptClass.MTOptions);
            LblAuthor.Text = OleDbReader.ReadPrompt(IDS_AUTHOR, OleDbReader.PromptClass.MTOptions);

            textConfirmTitle = OleDbReader.ReadPrompt(IDS_WND_CONFIRM_TITLE, OleDbReader.PromptClass.MTApplications);
            textConfirmLabel = OleDbReader.ReadPrompt(IDS_WND_CONFIRM_LABEL, OleDbReader.PromptClass.MTApplications);

            // New Prompt
            grpSteelDatabase.Header = OleDbReader.ReadPrompt(IDS_OPTION_S_DATABASE, OleDbReader.PromptClass.MTOptions);

            showSwitchContent.Header = OleDbReader.ReadPrompt(IDS_GRBOX_SWITCH_CONTENT, OleDbReader.PromptClass.MTOptions);
            ChkShowSwitchContent.Content = OleDbReader.ReadPrompt(ID_SHOW_SWITCH_CONTENT, OleDbReader.PromptClass.MTOptions); 

        }
        #endregion

        #region Events

        private void AddAuthorClick(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current table so it can reject a key that is already in use.
            OptionsAuthors newAuthor = new OptionsAuthors(authorsTable);
            newAuthor.Owner = Application.Current.MainWindow;
            newAuthor.ShowDialog();

            // Status is true only when a non-blank, unused key was accepted with OK.
            if (newAuthor.Status == true)
            {
                string keyVal = newAuthor.EditKey.Text as string;
                string textVal = newAuthor.EditText.Text as string;


                AstorBase astorBase = AstorBase.Instance;
                // The write is followed by ResetCache and then a rebuild, so the combo is refilled
                // from getAuthorsTable after the change.
                astorBase.writeToAuthorsTable(keyVal, textVal);
                astorBase.ResetCache();

                UpdateAuthorsCombo();

                // The new author is selected by its text because sorting makes combo indexes
                // differ from table order. The resulting selection change runs AuthorChanged,
                // which stores the new author as the default.
                CbbAuthors.SelectedIndex = CbbAuthors.Items.IndexOf(textVal);
            }
        }

        private void DelAuthorClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(CbbAuthors.Text))
            {
                return;
            }

            // Any answer other than Yes leaves the table unchanged.
            if (MTMessageBox.Show(textConfirmLabel, textConfirmTitle, MessageBoxImage.Warning, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                string valToDel = CbbAuthors.SelectedValue as string;
                if (string.IsNullOrEmpty(valToDel))
                {
                    return;
                }

                string strToDel = string.Empty;
                // The display text is mapped back to its key using the first row with that text.
                // If no row matches, strToDel stays empty.
                foreach (DataRow row in authorsTable.Rows)
                {
                    if (row.ItemArray[1] as string == valToDel)
                    {
                        strToDel = row.ItemArray[0] as string;
                        break;
                    }
                }

                AstorBase astorBase = AstorBase.Instance;
                astorBase.deleteFromAuthorsTable(strToDel);
                astorBase.ResetCache();

                // The index is captured before the rebuild, and the same position is reselected
                // afterwards, or 0 if that position is now past the end. For example, deleting the
                // last of 4 items (index 3) leaves 3 items, so index 0 is selected.
                int selIndex = CbbAuthors.SelectedIndex;
                UpdateAuthorsCombo();
                CbbAuthors.SelectedIndex = (selIndex >= CbbAuthors.Items.Count) ? 0 : selIndex;
            }
        }

        private void AuthorChanged(object sender, SelectionChangedEventArgs e)
        {
            string valToModify = CbbAuthors.SelectedValue as string;
            // The handler returns early when the selection equals the current default, which
            // includes the selection made by SetDefaultAuthorInCombo.
            if (valToModify == ownerText) // No change
            {
                return;
            }

            // The value is null or empty when nothing is selected, such as while the combo is
            // being rebuilt, and the defaults are left untouched in that case.
            if (string.IsNullOrEmpty(valToModify))
            {
                return;
            }

            string strToModify = string.Empty;
            // With duplicate display texts, the earliest matching row supplies the key.
            foreach (DataRow row in authorsTable.Rows)
            {
                if (row.ItemArray[1] as string == valToModify)
                {
                    strToModify = row.ItemArray[0] as string;
                    break;
                }
            }

            AstorSettings methodMngAstorSettings = AstorSettings.Instance;
            // Key and text are persisted as the defaults that SetDefaultAuthorInCombo reads the
            // next time a page is constructed.
            methodMngAstorSettings.SetStringValueInTable("ODBC_OwnerKey", strToModify, "Default_STR");
            methodMngAstorSettings.SetStringValueInTable("ODBC_OwnerText", valToModify, "Default_STR");
            methodMngAstorSettings.ResetCache();

            ownerKey = strToModify;
            ownerText = valToModify;
        }

        #endregion
        public bool ShowContentChecked
        {
            get
            {
                // The first get runs the registry check. For unsupported language ids showContent
                // stays null, so every later get repeats the check and returns false.
                if (!showContent.HasValue)
                {
                    this.InitShowCountryAndContentCheckbox();
                }

                return showContent.GetValueOrDefault();
            }
            set
            {
                // The registry is written only when the value differs from the cached one. A set
                // before any get compares against null, so it always writes.
                if (value != showContent)
                {
                    showContent = value;
                    SetSwitchContentStatus(value);
                }
            }
        }

        public Visibility ContentVisibility
        {
            get
            {
                // Visibility is initialized lazily in the same way, and the page stays hidden
                // unless the language check made it Visible.
                if (!showContentVisibility.HasValue)
                {
                    this.InitShowCountryAndContentCheckbox();
                }

                return showContentVisibility == null ? Visibility.Hidden : showContentVisibility.GetValueOrDefault();
            }

            set
            {
                //do nothing; for binding only
            }
        }

        /// <summary>
        /// Writes 1 or 0 as a DWORD. If the Content key is absent, ProductSpecific and Content are
        /// created under the language key, which is created too when it does not exist yet.
        /// </summary>
        private void SetSwitchContentStatus(bool bVal)
        {
            int val = bVal == true ? 1 : 0;

            string hkcuKeyStr = "Software\\Autodesk\\AutoCAD\\R25.1\\ACAD-9126";
            string languageId = Autodesk.AdvanceSteel.ASSettings.ASSettingsUtils.GetLastProductLanguageId();

            // Unlike the reader, this path is built for any language id, so the key can be created
            // even for a language whose checkbox is hidden.
            string stringForENU_KRKU = $"{hkcuKeyStr}:{languageId}";
            string stringForKOR = $"{hkcuKeyStr}:{languageId}\\ProductSpecific\\Content";

            RegistryKey key = Registry.CurrentUser.OpenSubKey(stringForKOR, true);

            // When the key exists, the value is overwritten in place. Otherwise CreateSubKey opens
            // or creates each level, and the using blocks close all three handles.
            if (key != null) // key exist
            {
                key.SetValue("DoNotShowOnStartup", val, RegistryValueKind.DWord);
                key.Close();
            }
            else // Create key
            {
                using (RegistryKey markupKey = Registry.CurrentUser.CreateSubKey(stringForENU_KRKU))
                {
                    using (RegistryKey subKey = markupKey.CreateSubKey("ProductSpecific"))
                    {
                        using (RegistryKey customKey = subKey.CreateSubKey("Content"))
                        {
                            customKey.SetValue("DoNotShowOnStartup", val, RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }
        #region Other members

        /// <summary>
        /// Every UpdateAuthorsCombo call refreshes this table, and the add, delete and selection
        /// handlers read it to map between keys and texts.
        /// </summary>
        private DataTable authorsTable;
        /// <summary>
        /// Both fields are nullable so the getters can tell "not loaded yet" apart from false or
        /// Hidden.
        /// </summary>
        Nullable<bool> showContent;
        Nullable<Visibility> showContentVisibility;

        #endregion Other members
    }
}
