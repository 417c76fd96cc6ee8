/*
 * Edits bolt and nut/washer data held in DataTables read once through the shared AstorBase
 * instance, then saves changes back through that same instance. On the bolt tab, picking a name
 * selects the first matching grade. The grade handler selects a diameter, the diameter handler
 * selects source and set and calls loadBoltSettings, and the set handler reads hole settings, grip
 * lengths and set parameters. The IsNewBolt flag is shared by these handlers and stops the lookups
 * while a bolt that has no rows yet is being created. The nut/washer tab cascades the same way
 * from type to grade to diameter, with the nut or washer kind carried in WasherNutTab.Tag. Each
 * Apply checks its inputs, writes, reloads and reselects the saved values, which replays the
 * cascade.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace ManagementTools
{
    /// <summary>
    /// Bolt editor: the constructor, the tables it edits, its prompts and the selection, "new" and
    /// apply handlers of the bolt and nut/washer tabs.
    /// </summary>
    public partial class WindowBE : UserControl
    {
        /// <summary>
        /// Every read and save in this editor goes through this shared instance.
        /// </summary>
        private AstorBase astBase;
        /// <summary>
        /// Owner key from the settings; it is passed when bolt, grade and nut/washer rows are
        /// created or saved here.
        /// </summary>
        private string author;
        /// <summary>
        /// True from btnNewBoltName_Click until a bolt Apply succeeds or a name is picked from the
        /// list. While it is true, the bolt name comes from cboBoltName.Text, and the grade and
        /// diameter handlers do not look rows up.
        /// </summary>
        private bool IsNewBolt;

        /// <summary>
        /// SetOfBolts rows that FirstBolt and the duplicate-name check filter. They are re-read
        /// after each bolt Apply.
        /// </summary>
        private DataTable Bolts;
        private DataTable BoltSettings;
        /// <summary>
        /// Rows of the set-bolt table in the current display units. On Apply,
        /// ConvertSetBoltsTableRows is called with this table and BoltSettings before BoltSettings
        /// is saved.
        /// </summary>
        private DataTable BoltSettingsConv;
        /// <summary>
        /// Set by cboSetName_SelectionChanged for a full name, grade, diameter and set selection,
        /// and null otherwise. The same holds for SetParametersData.
        /// </summary>
        private DataTable BoltGripLengths;
        /// <summary>
        /// Must exist before the set handler runs, because that handler clears its rows when the
        /// selection is incomplete.
        /// </summary>
        private DataTable BoltLengthsCalculation;
        private DataTable SetParametersData;
        /// <summary>
        /// Nut and washer rows of both kinds, told apart by the Type column (NutType or
        /// WasherType).
        /// </summary>
        private DataTable NutsWashersTable;
        /// <summary>
        /// Sources, diameters and grades feed the combos of both tabs. Adding an entry saves the
        /// table and reloads both combos.
        /// </summary>
        private DataTable NutsWashersSources;
        private DataTable NutsWashersDiameters;
        private DataTable NutsWashersGrades;
        private DataTable Sets;

        /// <summary>
        /// The nut and washer lists carry their kind in Tag. After a nut/washer Apply, the list of
        /// the saved kind is refilled.
        /// </summary>
        private ListBox BoltListBox;
        private ListBox NutListBox;
        private ListBox WasherListBox;

        // Kinds of SetNutsBolts rows (NutWasherTypes).
        private readonly int NutType = 1;
        /// <summary>
        /// Code that compares a kind with WasherType treats every other value as a nut, both for
        /// the image and for the list that is refilled.
        /// </summary>
        private readonly int WasherType = 2;

        #region prompt keys
        /// <summary>
        /// Keys passed to OleDbReader.ReadPrompt with PromptClass.MTControl. The text shown to the
        /// user is whatever that lookup returns.
        /// </summary>
        private string sA = "IDS_ANCHORS_A";
        private string sB = "IDS_ANCHORS_B";
        private string sANCHORNAME = "IDS_ANCHORS_ANCHORNAME";
        private string sAPPLY = "IDS_ANCHORS_APPLY";
        private string sBOLT = "IDS_BOLTS_BOLT";
        private string sBOLTASSEMBLY = "IDS_BOLTS_ASSEMBLY";
        private string sCANCEL = "IDS_SIZES_CANCEL";
        private string sCOPYFROM = "IDS_BOLTS_COPYFROM";
        private string sDBFILES = "IDS_DATABASE_FILES";
        private string sDELETE = "IDS_SIZES_DELETE";
        private string sDELETEMSG = "IDS_ANCHORS_DELETEMSG";
        private string sDIAMETER = "IDS_ANCHORS_DIAMETER";
        private string sDUPLICATE = "IDS_SIZES_DUPLICATE";
        private string sERROR = "IDS_ANCHORS_ERROR";
        private string sEXPORTFILE = "IDS_ANCHORS_EXPORT_FILE";
        private string sGRADE = "IDS_ANCHORS_GRADE";
        private string sIMPORTFILE = "IDS_ANCHORS_IMPORT_FILE";
        private string sINVALID = "IDS_ANCHORS_INVALID";
        private string sINVALIDDIAMETER = "IDS_ANCHORS_INVALID_DIAMETER";
        private string sINVALIDGRADE = "IDS_ANCHORS_INVALID_GRADE";
        private string sINVALIDNAME = "IDS_ANCHORS_INVALID_NAME";
        private string sINVALIDSET = "IDS_ANCHORS_INVALID_SET";
        private string sINVALIDSOURCE = "IDS_ANCHORS_INVALID_SOURCE";
        private string sMENUNEW = "IDS_SIZES_NEW";
        private string sNAME = "IDS_ANCHORS_NAME";
        /// <summary>
        /// Shown when a new bolt name is longer than 32 characters.
        /// </summary>
        private string sNAMEERROR = "IDS_BOLTS_NAME_LENGTH_ERROR";
        private string sNEW = "IDS_ANCHORS_NEW";
        private string sNEWNAME = "IDS_ANCHORS_NEWNAME";
        private string sNUMCORNERS = "IDS_ANCHORS_NUMCORNERS";
        private string sOK = "IDS_SIZES_OK";
        private string sRENAME = "IDS_SIZES_RENAME";
        /// <summary>
        /// Shown when an export is asked for while no saved bolt is selected.
        /// </summary>
        private string sSAVE = "IDS_ANCHORS_INVALID_SAVE";
        private string sSOURCE = "IDS_ANCHORS_SOURCE";
        private string sTYPE = "IDS_ANCHORS_TYPE";
        private string sWEIGHT = "IDS_ANCHORS_WEIGHT";
        private string sPARTNAME = "IDS_ANCHORS_PARTNAME";
        private string sAUTOLENGTH = "IDS_BOLTS_AUTOLENGTH";
        private string sGENERAL = "IDS_ANCHORS_GENERAL";
        private string sBOLTLENGTHS = "IDS_BOLTS_LENGTHS";
        private string sGRIPLENGTHS = "IDS_BOLTS_GRIPLENGTHS";
        private string sHOLES = "IDS_BOLTS_HOLES";
        private string sHOLELOCATION = "IDS_BOLTS_HOLELOCATION";
        private string sHOLETYPE = "IDS_BOLTS_HOLETYPE";
        private string sHOLETOLERANCE = "IDS_BOLTS_HOLETOLERANCE";
        private string sHOLEDEPTH = "IDS_BOLTS_HOLEDEPTH";
        private string sHOLEANGLE = "IDS_BOLTS_HOLEANGLE";
        private string sHOLEHEADDIAM = "IDS_BOLTS_HOLEHEADDIAM";
        private string sIMPORT = "IDS_BOLTS_IMPORT";
        private string sEXPORTSINGLE = "IDS_BOLTS_EXPORT_SINGLE";
        private string sEXPORTFULL = "IDS_BOLTS_EXPORT_FULL";
        #endregion

        public WindowBE()
        {
            // Must run first so the named controls used below exist.
            InitializeComponent();

            astBase = AstorBase.Instance;
            // The owner key is read once and reused for every save made by this control.
            author = AstorSettings.Instance.GetDefaultString("ODBC_OwnerKey");

            // The tables are read before the side bar, whose lists and combos use them.
            Bolts = astBase.GetSetOfBoltsTable();
            BoltSettings = astBase.GetSetBoltsTable();
            // The converted copy uses the units active at construction, and the same units are
            // used to convert back on Apply.
            BoltSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);
            NutsWashersTable = astBase.GetSetNutsBoltsTable();
            NutsWashersSources = astBase.GetSourcesTable();
            NutsWashersDiameters = astBase.GetDiametersTable();
            NutsWashersGrades = astBase.GetGradeTable();
            Sets = astBase.GetSetsTable();

            // Prompts are set before the combos are filled, so labels show text from the start.
            InitializePrompts();
            initBoltLengthsCalc();
            loadSideBar();

            // Both tabs share the grade, diameter and source tables, so each pair of combos is
            // filled from the same source.
            LoadGrade(cboBoltGrade);
            LoadGrade(cboWNGrade);
            LoadDiameters(cboBoltDiameter);
            LoadDiameters(cboWNDiameter);
            LoadSources(cboBoltSource);
            LoadSources(cboWNSource);
            LoadSets(cboSetName);
            LoadHoleLocations();
            LoadHoleTypes();
            // Sets the name combo's columns, which the side list's delete reads, before any pick.
            loadBoltNames("");

            // The editor starts with no bolt and no exportable selection. The export buttons are
            // turned on after a successful bolt Apply and off again by a new bolt or a new
            // nut/washer.
            IsNewBolt = false;
            ExportFullButton.IsEnabled = false;
            ExportSingleButton.IsEnabled = false;
        }

        private void InitializePrompts()
        {
            // The "new" and "copy from" texts are read once and reused on every matching button.
            string sPromptNew = OleDbReader.ReadPrompt(sNEW, OleDbReader.PromptClass.MTControl);
            string sPromptCopy = OleDbReader.ReadPrompt(sCOPYFROM, OleDbReader.PromptClass.MTControl);

            lblBoltName.Content = OleDbReader.ReadPrompt(sANCHORNAME, OleDbReader.PromptClass.MTControl);
            lblBoltGrade.Content = OleDbReader.ReadPrompt(sGRADE, OleDbReader.PromptClass.MTControl);
            lblBoltDiameter.Content = OleDbReader.ReadPrompt(sDIAMETER, OleDbReader.PromptClass.MTControl);
            lblSets.Content = OleDbReader.ReadPrompt(sBOLTASSEMBLY, OleDbReader.PromptClass.MTControl);
            lblBoltSource.Content = OleDbReader.ReadPrompt(sSOURCE, OleDbReader.PromptClass.MTControl);
            chkAutoLength.Content = OleDbReader.ReadPrompt(sAUTOLENGTH, OleDbReader.PromptClass.MTControl);
            btnNewBoltName.Content = sPromptNew;
            btnNewBoltGrade.Content = sPromptNew;
            btnBoltNewDiam.Content = sPromptNew;
            btnNewSet.Content = sPromptNew;
            btnBoltNewSource.Content = sPromptNew;
            btnCopyBoltGrade.Content = sPromptCopy;
            btnBoltCopyDiam.Content = sPromptCopy;
            btnCopySet.Content = sPromptCopy;
            btnBoltApply.Content = OleDbReader.ReadPrompt(sAPPLY, OleDbReader.PromptClass.MTControl);

            lblBoltsA.Content = OleDbReader.ReadPrompt(sA, OleDbReader.PromptClass.MTControl);
            lblBoltsB.Content = OleDbReader.ReadPrompt(sB, OleDbReader.PromptClass.MTControl);
            lblBoltsCorners.Content = OleDbReader.ReadPrompt(sNUMCORNERS, OleDbReader.PromptClass.MTControl);

            BoltParamTab.Header = OleDbReader.ReadPrompt(sGENERAL, OleDbReader.PromptClass.MTControl);
            BoltLengthsTab.Header = OleDbReader.ReadPrompt(sBOLTLENGTHS, OleDbReader.PromptClass.MTControl);
            BoltBoltsTab.Header = OleDbReader.ReadPrompt(sGRIPLENGTHS, OleDbReader.PromptClass.MTControl);
            BoltHolesTab.Header = OleDbReader.ReadPrompt(sHOLES, OleDbReader.PromptClass.MTControl);
            lblHoleLocation.Content = OleDbReader.ReadPrompt(sHOLELOCATION, OleDbReader.PromptClass.MTControl);
            lblHoleType.Content = OleDbReader.ReadPrompt(sHOLETYPE, OleDbReader.PromptClass.MTControl);
            lblHoleTolerance.Content = OleDbReader.ReadPrompt(sHOLETOLERANCE, OleDbReader.PromptClass.MTControl);
            lblHoleDepth.Content = OleDbReader.ReadPrompt(sHOLEDEPTH, OleDbReader.PromptClass.MTControl);
            lblHoleAngle.Content = OleDbReader.ReadPrompt(sHOLEANGLE, OleDbReader.PromptClass.MTControl);
            lblHoleHeadDiam.Content = OleDbReader.ReadPrompt(sHOLEHEADDIAM, OleDbReader.PromptClass.MTControl);

            lblWNType.Content = OleDbReader.ReadPrompt(sTYPE, OleDbReader.PromptClass.MTControl);
            // The nut/washer labels copy the bolt tab's content, so the bolt labels above must be
            // set first.
            lblGrade.Content = lblBoltGrade.Content;
            lblDiameter.Content = lblBoltDiameter.Content;
            lblSource.Content = lblBoltSource.Content;
            lblPartName.Content = OleDbReader.ReadPrompt(sPARTNAME, OleDbReader.PromptClass.MTControl);
            lblA.Content = lblBoltsA.Content;
            lblB.Content = lblBoltsB.Content;
            lblCorners.Content = lblBoltsCorners.Content;
            lblWeight.Content = OleDbReader.ReadPrompt(sWEIGHT, OleDbReader.PromptClass.MTControl);
            btnNewWNType.Content = sPromptNew;
            btnNewGrade.Content = sPromptNew;
            btnNewDiam.Content = sPromptNew;
            btnNewSource.Content = sPromptNew;
            // The nut/washer Apply button reuses the bolt Apply text.
            btnApply.Content = btnBoltApply.Content;

            ImportButton.ToolTip = OleDbReader.ReadPrompt(sIMPORT, OleDbReader.PromptClass.MTControl);
            ExportSingleButton.ToolTip = OleDbReader.ReadPrompt(sEXPORTSINGLE, OleDbReader.PromptClass.MTControl);
            ExportFullButton.ToolTip = OleDbReader.ReadPrompt(sEXPORTFULL, OleDbReader.PromptClass.MTControl);
        }

        #region side menu of nuts and washers

        /// <summary>The context menu shared by the nut and washer lists: new, delete.</summary>
        private ContextMenu createWasherNutMenu()
        {
            // Each call builds a fresh menu. Both items find their list through PlacementTarget,
            // so the same kind of menu can serve the nut list and the washer list.
            ContextMenu ctxMenu = new ContextMenu();

            MenuItem mnuNew = new MenuItem();
            mnuNew.Header = OleDbReader.ReadPrompt(sMENUNEW, OleDbReader.PromptClass.MTControl);
            mnuNew.Click += mnuWNAdd_Click;

            MenuItem mnuDelete = new MenuItem();
            mnuDelete.Header = OleDbReader.ReadPrompt(sDELETE, OleDbReader.PromptClass.MTControl);
            mnuDelete.Click += mnuWNDelete_Click;

            ctxMenu.Items.Add(mnuNew);
            ctxMenu.Items.Add(mnuDelete);
            return ctxMenu;
        }

        /// <summary>Opens an empty nut/washer tab for the kind of the list the menu was opened on.</summary>
        private void mnuWNAdd_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Parent is the context menu, and its PlacementTarget is the list the
            // menu was opened on. A casting failure in this chain throws rather than returning
            // null.
            ListBox listBox = (ListBox)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
            if (listBox == null)
            {
                return;
            }

            // The list's Tag holds the kind (NutType 1, WasherType 2). It is copied to the tab so
            // btnApply_Click later saves the row with that kind.
            int type = Convert.ToInt32(listBox.Tag);
            WasherNutTab.Tag = listBox.Tag;
            // An empty type name is passed, so no type is preselected on the fresh tab.
            LoadNutsWashersType("", type);
            resetWNTab();
            WasherNutTab.IsSelected = true;
            // A washer list shows the washer image. Any other kind shows the nut image.
            imgWN.Source = (System.Windows.Media.ImageSource)Application.Current.MainWindow.Resources[type == WasherType ? "IMG_AE_WASHER" : "IMG_AE_NUT"];
            ExportFullButton.IsEnabled = false;
            ExportSingleButton.IsEnabled = false;
        }

        #endregion

        #region bolt tab

        /// <summary>
        /// getBoltStandard also returns the names of the display and value columns. The view is
        /// sorted by the display column in ascending order and bound with those paths. If no table
        /// is returned, the combo keeps its previous items.
        /// </summary>
        private void loadBoltNames(string key)
        {
            string displayColumn, valueColumn;
            DataTable table = astBase.getBoltStandard(out displayColumn, out valueColumn);
            if (table != null)
            {
                table.DefaultView.Sort = displayColumn + " ASC";
                cboBoltName.ItemsSource = table.DefaultView;
                cboBoltName.DisplayMemberPath = displayColumn;
                cboBoltName.SelectedValuePath = valueColumn;
                // The selection is cleared first, so a key with no matching row leaves the combo
                // unselected instead of keeping the old pick.
                cboBoltName.SelectedIndex = -1;
                cboBoltName.SelectedValue = key;
            }
        }

        /// <summary>
        /// Reads the value-path column of the selected DataRowView. It requires a selection,
        /// because Items[-1] throws, and each caller checks SelectedIndex before calling it.
        /// </summary>
        private string SelectedKey(ComboBox cb)
        {
            return ((DataRowView)cb.Items[cb.SelectedIndex])[cb.SelectedValuePath].ToString();
        }

        /// <summary>First bolt row (SetOfBolts) of the name, grade, diameter and set given so far.</summary>
        private DataRow FirstBolt(string name, string grade, double diameter, string set)
        {
            // Callers pass "" and -1 for the parts not chosen yet. For example, the name handler
            // passes (name, "", -1, "") to find any row of that name. Returns null when nothing
            // matches.
            DataRow[] rows = Bolts.Select(astBase.GetSetOfBoltsFilterCriteria(name, grade, diameter, set));
            return rows.Length == 0 ? null : rows[0];
        }

        /// <summary>Name chosen: its first grade is selected, which selects diameter and set in turn.</summary>
        private void cboBoltName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking an existing name ends new-bolt mode before the grade is set, so the grade
            // handler does its lookup.
            if (cboBoltName.SelectedIndex != -1)
            {
                IsNewBolt = false;
                tbBoltGrade.IsChecked = false;
                tbBoltDiameter.IsChecked = false;
                tbSet.IsChecked = false;
                DataRow row = FirstBolt(SelectedKey(cboBoltName), "", -1, "");
                // Clearing first means setting the grade always raises the grade handler, even
                // when the grade equals the previous one. Example: name X with rows (X, G1, 12,
                // S1) and (X, G1, 16, S2) selects G1, then 12, then source and set S1.
                cboBoltGrade.SelectedIndex = -1;
                if (row != null)
                {
                    cboBoltGrade.SelectedValue = row["Material"].ToString();
                }
            }
            else
            {
                cboBoltGrade.SelectedIndex = -1;
            }
            // Marks the routed SelectionChanged event handled so it does not bubble on to
            // enclosing selectors such as the tab control.
            e.Handled = true;
        }

        private void cboBoltGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A bolt being created has no rows yet; its grade and diameter are only picked.
            if (!IsNewBolt)
            {
                // The diameter is cleared first so the diameter handler always runs again for the
                // new grade.
                cboBoltDiameter.SelectedIndex = -1;
                if (cboBoltGrade.SelectedIndex != -1 && cboBoltName.SelectedIndex != -1)
                {
                    DataRow row = FirstBolt(SelectedKey(cboBoltName), SelectedKey(cboBoltGrade), -1, "");
                    if (row != null)
                    {
                        cboBoltDiameter.SelectedValue = Utilities.ConvertToDouble(row["Diameter"]);
                    }
                }
                // When no diameter was found, the set and source are cleared and loadBoltSettings
                // is called with empty arguments.
                if (cboBoltDiameter.SelectedIndex == -1)
                {
                    cboSetName.SelectedIndex = -1;
                    cboBoltSource.SelectedIndex = -1;
                    loadBoltSettings("", "", -1);
                }
            }
            e.Handled = true;
        }

        private void cboBoltDiameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsNewBolt)
            {
                cboSetName.SelectedIndex = -1;
                if (cboBoltDiameter.SelectedIndex != -1 && cboBoltGrade.SelectedIndex != -1 && cboBoltName.SelectedIndex != -1)
                {
                    string name = SelectedKey(cboBoltName);
                    string grade = SelectedKey(cboBoltGrade);
                    // The diameter is read through the value path of the selected row, so it is
                    // the stored number, not the displayed text.
                    double diameter = Utilities.ConvertToDouble(((DataRowView)cboBoltDiameter.Items[cboBoltDiameter.SelectedIndex])[cboBoltDiameter.SelectedValuePath]);
                    DataRow row = FirstBolt(name, grade, diameter, "");
                    if (row != null)
                    {
                        // Source and set come from the first row of this name, grade and diameter
                        // in any set. Setting the set runs its handler before loadBoltSettings
                        // below.
                        cboBoltSource.SelectedValue = row["Source"].ToString();
                        cboSetName.SelectedValue = row["Assembly"].ToString();
                    }
                    loadBoltSettings(name, grade, diameter);
                }
                else
                {
                    cboBoltSource.SelectedIndex = -1;
                    loadBoltSettings("", "", -1);
                }
            }
            e.Handled = true;
        }

        /// <summary>Set chosen: hole settings, grip lengths and the set's nuts and washers of the bolt are read.</summary>
        private void cboSetName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A bolt being created has no selected item, so its typed name is used. Otherwise the
            // key of the selected name is used, and "" stops the lookups.
            string name = IsNewBolt ? cboBoltName.Text : (cboBoltName.SelectedIndex != -1 ? SelectedKey(cboBoltName) : "");
            if (cboSetName.SelectedIndex != -1 && cboBoltGrade.SelectedIndex != -1 && cboBoltDiameter.SelectedIndex != -1 && name != "")
            {
                string grade = cboBoltGrade.SelectedValue.ToString();
                double diameter = Utilities.ConvertToDouble(cboBoltDiameter.SelectedValue);
                string set = SelectedKey(cboSetName);
                LoadBoltHoleSettings(name, grade, diameter, set);
                // Grip lengths depend on the full key including the set, while the set parameters
                // depend only on set, grade and diameter.
                BoltGripLengths = astBase.GetBoltGripLengths(name, grade, diameter, set);
                SetParametersData = astBase.GetSetParameterTable(set, grade, diameter);
            }
            else
            {
                LoadBoltHoleSettings("", "", -1, "");
                BoltGripLengths = null;
                SetParametersData = null;
                BoltLengthsCalculation.Rows.Clear();
            }
            // The lengths table is recomputed right away only when the grip-length tab is showing.
            if (BoltBoltsTab.IsSelected)
            {
                CalculateBoltLengthsTable();
            }
            e.Handled = true;
        }

        private void btnNewBoltName_Click(object sender, RoutedEventArgs e)
        {
            InputDialog dlg = new InputDialog();
            dlg.Owner = Application.Current.MainWindow;
            dlg.Title = OleDbReader.ReadPrompt(sNEWNAME, OleDbReader.PromptClass.MTControl);
            dlg.NameLabel.Text = OleDbReader.ReadPrompt(sNAME, OleDbReader.PromptClass.MTControl);
            dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
            dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);
            // Cancel leaves the editor unchanged.
            if (dlg.DoModal() != InputDialog.IDOK)
            {
                return;
            }

            string name = dlg.InputName.Text.ToString();
            // A quote would break the filter expression, and the || stops Select from ever seeing
            // one. A name already used by any SetOfBolts row is rejected as a duplicate.
            if (name.Contains("'") || Bolts.Select(astBase.GetSetOfBoltsFilterCriteria(name, "", -1, "")).Length != 0)
            {
                ShowError(sINVALIDNAME);
                return;
            }
            // Runs after the duplicate check, so a long name that already exists gets the
            // invalid-name message instead.
            if (name.Length > 32)
            {
                ShowError(sNAMEERROR);
                return;
            }
            // An empty name is ignored silently.
            if (name != "")
            {
                // The flag is set before the name is shown, so the grade and diameter handlers do
                // not look up rows of a bolt that has none.
                IsNewBolt = true;
                // The index is cleared before the text is set, so the combo shows the typed name
                // with no list item behind it.
                cboBoltName.SelectedIndex = -1;
                cboBoltName.Text = name;
                cboBoltGrade.SelectedIndex = -1;
                cboBoltDiameter.SelectedIndex = -1;
                cboSetName.SelectedIndex = -1;
                cboBoltSource.SelectedIndex = -1;
                chkAutoLength.IsChecked = false;
                // Only the name is known at this point, so grade and diameter are passed as "" and
                // -1.
                loadBoltSettings(name, "", -1);
                BoltTab.IsSelected = true;
                ExportFullButton.IsEnabled = false;
                ExportSingleButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Saves the bolt: its standard, its (grade, diameter, set, source) row, the lengths edited in
        /// the grid with A, B and corners, and its hole settings.
        /// </summary>
        private void btnBoltApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same name rule as the set handler applies: typed text for a new bolt, the
                // selected value otherwise.
                string name = IsNewBolt ? cboBoltName.Text : (cboBoltName.SelectedIndex != -1 ? cboBoltName.SelectedValue.ToString() : "");
                string grade = cboBoltGrade.SelectedIndex != -1 ? cboBoltGrade.SelectedValue.ToString() : "";
                double diameter = cboBoltDiameter.SelectedIndex != -1 ? Utilities.ConvertToDouble(cboBoltDiameter.SelectedValue) : -1;
                string set = cboSetName.SelectedIndex != -1 ? cboSetName.SelectedValue.ToString() : "";
                string source = cboBoltSource.SelectedIndex != -1 ? cboBoltSource.SelectedValue.ToString() : "";

                // Checks run in this order, and the first failure shows its message and stops
                // before anything is written.
                if (name == "") { ShowError(sINVALIDNAME); return; }
                if (grade == "") { ShowError(sINVALIDGRADE); return; }
                if (diameter <= 0) { ShowError(sINVALIDDIAMETER); return; }
                if (set == "") { ShowError(sINVALIDSET); return; }
                if (source == "") { ShowError(sINVALIDSOURCE); return; }

                // The wait cursor is reset at the end and in the catch block. The early returns
                // above happen before it is set.
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

                // The boxes A, B and corners go into the shown length rows before they are converted
                // back to stored units.
                ModifyBoltLengthGridValues();
                // The standard row is written first, then the SetOfBolts row, then the converted
                // settings are copied back and saved.
                astBase.AddBoltToStandard(name, author, chkAutoLength.IsChecked == true, set);
                astBase.AddBoltToSetOfBolts(name, grade, diameter, set, source, author);
                astBase.ConvertSetBoltsTableRows(BoltSettingsConv, BoltSettings, MTUnits.Instance.Units);
                astBase.SaveSetBoltsTable(BoltSettings);

                // Hole settings are saved only when both location and type are chosen. A blank box
                // is stored as 0; for example, an empty depth saves depth 0. Angles are parsed
                // with the angle unit and the rest with the distance unit.
                if (cboHoleLocation.SelectedIndex != -1 && cboHoleType.SelectedIndex != -1)
                {
                    Unit distance = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kUTDistance);
                    Unit angle = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kUTAngle);
                    astBase.SetHoleSettings(name, grade, diameter, set,
                        Convert.ToInt32(cboHoleLocation.SelectedValue), Convert.ToInt32(cboHoleType.SelectedValue),
                        txtHoleTolerance.Text == "" ? 0 : distance.GetDoubleValue(txtHoleTolerance.Text),
                        txtHoleDepth.Text == "" ? 0 : distance.GetDoubleValue(txtHoleDepth.Text),
                        txtHoleAngle.Text == "" ? 0 : angle.GetDoubleValue(txtHoleAngle.Text),
                        txtHoleHeadDiam.Text == "" ? 0 : distance.GetDoubleValue(txtHoleHeadDiam.Text));
                }

                IsNewBolt = false;
                // The tables are re-read so the combos and FirstBolt see the rows just written.
                Bolts = astBase.GetSetOfBoltsTable();
                BoltSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);

                LoadBolts();
                // Reselecting the name replays the cascade, which picks the first grade, diameter
                // and set of the bolt. The three lines that follow then restore the combination
                // that was just saved.
                loadBoltNames(name);
                cboBoltGrade.SelectedValue = grade;
                cboBoltDiameter.SelectedValue = diameter;
                cboSetName.SelectedValue = set;
                // The saved bolt now exists, so it can be exported.
                ExportFullButton.IsEnabled = true;
                ExportSingleButton.IsEnabled = true;
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                // A failure is logged and the cursor is restored. No message box is shown.
                Utilities.LogException(ex);
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void ShowError(string promptKey)
        {
            // Both the message and the caption are prompt lookups.
            string msg = OleDbReader.ReadPrompt(promptKey, OleDbReader.PromptClass.MTControl);
            string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
            MTMessageBox.Show(msg, caption, MessageBoxImage.Error);
        }

        #endregion

        #region new grade, diameter, source, set, nut/washer type

        /// <summary>
        /// Returns "" on cancel, on an empty entry and on a name containing a quote (after showing
        /// the error). Every caller treats "" as "do nothing".
        /// </summary>
        private string AskName(string titleKey)
        {
            InputDialog dlg = new InputDialog();
            dlg.Owner = Application.Current.MainWindow;
            dlg.Title = OleDbReader.ReadPrompt(titleKey, OleDbReader.PromptClass.MTControl);
            dlg.NameLabel.Text = OleDbReader.ReadPrompt(sNAME, OleDbReader.PromptClass.MTControl);
            dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
            dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);
            if (dlg.DoModal() != InputDialog.IDOK)
            {
                return "";
            }
            string name = dlg.InputName.Text.ToString();
            if (name.Contains("'"))
            {
                ShowError(sINVALIDNAME);
                return "";
            }
            return name;
        }

        private void btnNewGrade_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves both tabs. The button that was clicked decides which grade combo
            // takes the new value.
            ComboBox cb = sender == btnNewBoltGrade ? cboBoltGrade : cboWNGrade;
            string grade = AskName(sGRADE);
            if (grade != "")
            {
                // A grade is added only if it is not found. In both cases the chosen combo then
                // selects it.
                if (NutsWashersGrades.Select(astBase.CreateSearchParameters4Grade(grade)).Length == 0)
                {
                    DataRow row = NutsWashersGrades.NewRow();
                    astBase.CreateGradeRow(row, grade, author);
                    NutsWashersGrades.Rows.Add(row);
                    astBase.SaveGradeTable(NutsWashersGrades);
                    // Both combos are reloaded because they share the grade table.
                    LoadGrade(cboBoltGrade);
                    LoadGrade(cboWNGrade);
                }
                cb.SelectedValue = grade;
            }
        }

        private void btnNewDiam_Click(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender == btnBoltNewDiam ? cboBoltDiameter : cboWNDiameter;
            string text = AskName(sDIAMETER);
            // Text the distance unit cannot parse is dropped without a message. A zero or negative
            // value gets the diameter error.
            if (text == "" || !MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).IsValid(text))
            {
                return;
            }
            double diameter = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(text);
            if (diameter <= 0)
            {
                ShowError(sINVALIDDIAMETER);
                return;
            }
            if (NutsWashersDiameters.Select(astBase.CreateSearchParameters4Diameters(diameter)).Length == 0)
            {
                DataRow row = NutsWashersDiameters.NewRow();
                astBase.CreateDiametersRow(row, diameter);
                NutsWashersDiameters.Rows.Add(row);
                astBase.SaveDiametersTable(NutsWashersDiameters);
                LoadDiameters(cboBoltDiameter);
                LoadDiameters(cboWNDiameter);
            }
            // The value is a double, which matches the diameter combo's value type.
            cb.SelectedValue = diameter;
        }

        private void btnNewSource_Click(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender == btnBoltNewSource ? cboBoltSource : cboWNSource;
            string source = AskName(sSOURCE);
            if (source != "")
            {
                // Same pattern as grades: add if absent, save, reload both combos, then select.
                if (NutsWashersSources.Select(astBase.CreateSearchParameters4Sources(source)).Length == 0)
                {
                    DataRow row = NutsWashersSources.NewRow();
                    astBase.CreateSourcesRow(row, source, "");
                    NutsWashersSources.Rows.Add(row);
                    astBase.SaveSourcesTable(NutsWashersSources);
                    LoadSources(cboBoltSource);
                    LoadSources(cboWNSource);
                }
                cb.SelectedValue = source;
            }
        }

        private void btnNewSet_Click(object sender, RoutedEventArgs e)
        {
            string set = AskName(sBOLTASSEMBLY);
            if (set != "")
            {
                // Sets are used only on the bolt tab, so only cboSetName is reloaded.
                if (Sets.Select(astBase.CreateSearchParameters4Sets(set)).Length == 0)
                {
                    DataRow row = Sets.NewRow();
                    astBase.CreateSetsRow(row, set);
                    Sets.Rows.Add(row);
                    astBase.SaveSetsTable(Sets);
                    LoadSets(cboSetName);
                }
                cboSetName.SelectedValue = set;
            }
        }

        /// <summary>A new type name is added to the type list; it is stored with its first Apply.</summary>
        private void btnNewWNType_Click(object sender, RoutedEventArgs e)
        {
            string typeName = AskName(sTYPE);
            DataView types = cboWNTypes.ItemsSource as DataView;
            if (typeName != "" && types != null)
            {
                // The combo's own table is checked, so a type that was already added but not yet
                // saved is not added twice.
                if (types.Table.Select(astBase.GetSetNutsBoltsFilterCriteria(typeName, "", -1)).Length == 0)
                {
                    // The name fills both columns, so it serves as both the display text and the
                    // key.
                    types.Table.Rows.Add(typeName, typeName);
                }
                cboWNTypes.SelectedValue = typeName;
            }
        }

        #endregion

        #region nut/washer tab

        /// <summary>Type chosen: its first grade is selected, which selects the diameter and fills the values.</summary>
        private void WNTypeChange()
        {
            // The grade is cleared first so the grade handler always runs. It is then set to the
            // grade of the first row of this type.
            cboWNGrade.SelectedIndex = -1;
            if (cboWNTypes.SelectedIndex != -1)
            {
                DataRow[] rows = NutsWashersTable.Select(astBase.GetSetNutsBoltsFilterCriteria(SelectedKey(cboWNTypes), "", -1));
                if (rows.Length != 0)
                {
                    cboWNGrade.SelectedValue = rows[0]["Material"].ToString();
                }
            }
        }

        private void cboWNTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WNTypeChange();
            e.Handled = true;
        }

        private void cboWNGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The diameter is cleared and then set to the first row of this type and grade, which
            // in turn runs the diameter handler.
            cboWNDiameter.SelectedIndex = -1;
            if (cboWNTypes.SelectedIndex != -1 && cboWNGrade.SelectedIndex != -1)
            {
                DataRow[] rows = NutsWashersTable.Select(astBase.GetSetNutsBoltsFilterCriteria(SelectedKey(cboWNTypes), SelectedKey(cboWNGrade), -1));
                if (rows.Length != 0)
                {
                    cboWNDiameter.SelectedValue = Utilities.ConvertToDouble(rows[0]["Diameter"]);
                }
            }
            e.Handled = true;
        }

        /// <summary>Diameter chosen: the values of the nut/washer row are shown (empty for a new combination).</summary>
        private void cboWNDiameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRow row = null;
            if (cboWNTypes.SelectedIndex != -1 && cboWNGrade.SelectedIndex != -1 && cboWNDiameter.SelectedIndex != -1)
            {
                string filter = astBase.CreateSearchParameters4SetNutsBolts(SelectedKey(cboWNTypes), SelectedKey(cboWNGrade),
                    Utilities.ConvertToDouble(cboWNDiameter.SelectedValue));
                DataRow[] rows = NutsWashersTable.Select(filter);
                // The row is null when the selection is incomplete or the combination has no row
                // yet, and then every box below is blanked.
                row = rows.Length == 0 ? null : rows[0];
            }
            Unit linear = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kLinearNoTol);
            Unit weight = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kWeightPerLen);
            // A and B are shown through the linear unit without tolerance.
            txtA.Text = row == null ? "" : linear.GetDisplayString(Utilities.ConvertToDouble(row["A"]), false, false, false, false, ' ', false, false);
            txtB.Text = row == null ? "" : linear.GetDisplayString(Utilities.ConvertToDouble(row["B"]), false, false, false, false, ' ', false, false);
            txtCorners.Text = row == null ? "" : row["Corners"].ToString();
            // The weight is stored per 1000 of the entered unit (see Apply).
            txtWeight.Text = row == null ? "" : weight.GetDisplayString(Utilities.ConvertToDouble(row["Weight"]) * 1000, false, false, false, false, ' ', false, false);
            txtWNPartName.Text = row == null ? "" : row["PartName"].ToString();
            // With no row, the current source choice is kept.
            if (row != null)
            {
                cboWNSource.SelectedValue = row["Source"].ToString();
            }
            e.Handled = true;
        }

        /// <summary>Saves the nut or washer row of type, grade and diameter (added or updated).</summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The combo text is used, so a type added by btnNewWNType_Click but not yet stored
                // can be saved.
                string setType = cboWNTypes.Text.ToString();
                string grade = cboWNGrade.SelectedIndex != -1 ? cboWNGrade.SelectedValue.ToString() : "";
                double dia = cboWNDiameter.SelectedIndex != -1 ? Utilities.ConvertToDouble(cboWNDiameter.SelectedValue) : -1;
                string source = cboWNSource.SelectedIndex != -1 ? cboWNSource.SelectedValue.ToString() : "";

                // Checks run in this order, and the first failure shows its message and writes
                // nothing.
                if (setType == "") { ShowError("IDS_ANCHORS_INVALID_TYPE"); return; }
                if (grade == "") { ShowError(sINVALIDGRADE); return; }
                if (dia <= 0) { ShowError(sINVALIDDIAMETER); return; }
                if (txtA.Text == "" || txtB.Text == "" || txtCorners.Text == "" || txtWeight.Text == "") { ShowError(sINVALID); return; }
                if (source == "") { ShowError(sINVALIDSOURCE); return; }
                if (txtWNPartName.Text == "") { ShowError("IDS_ANCHORS_INVALID_PARTNAME"); return; }

                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                Unit linear = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kLinearNoTol);
                double a = linear.GetDoubleValue(txtA.Text);
                double b = linear.GetDoubleValue(txtB.Text);
                // This is the inverse of the display: an entry that parses to 2 is stored as
                // 0.002.
                double weight = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kWeightPerLen).GetDoubleValue(txtWeight.Text) / 1000;
                // Text that is not an integer throws. The catch block logs it and resets the
                // cursor.
                int corners = Convert.ToInt32(txtCorners.Text);
                // The kind comes from the tab's Tag, set when the tab was opened from a list menu.
                int type = Convert.ToInt32(WasherNutTab.Tag);

                // Type is added to the filter so a nut and a washer with the same name, grade and
                // diameter stay separate rows.
                DataRow[] rows = NutsWashersTable.Select(astBase.CreateSearchParameters4SetNutsBolts(setType, grade, dia) + " AND [Type] = " + type);
                // An existing row is overwritten in place. A new row is added to the table only
                // after CreateSetNutsBoltsRow has filled it.
                DataRow row = rows.Length == 0 ? NutsWashersTable.NewRow() : rows[0];
                astBase.CreateSetNutsBoltsRow(row, setType, grade, dia, b, corners, a, txtWNPartName.Text, weight, author, source, type);
                if (rows.Length == 0)
                {
                    NutsWashersTable.Rows.Add(row);
                }
                astBase.SaveSetNutsBoltsTable(NutsWashersTable);

                // The type list and the list of this kind are reloaded, and grade and diameter are
                // reselected so the saved values are shown again.
                LoadNutsWashersType(setType, type);
                LoadWashersNuts(type, type == WasherType ? WasherListBox : NutListBox);
                cboWNGrade.SelectedValue = grade;
                cboWNDiameter.SelectedValue = dia;
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion

        #region export

        /// <summary>
        /// Exports the selected bolt (full: every grade, diameter and set; else the selected ones) to
        /// a database file, created from the embedded template when it does not exist.
        /// </summary>
        private void saveExportDB(bool full)
        {
            try
            {
                // Only a bolt that exists in the tables and is selected by name can be exported.
                if (IsNewBolt || cboBoltName.SelectedIndex == -1)
                {
                    ShowError(sSAVE);
                    return;
                }

                // The file extension comes from the database factory and is used both for the
                // dialog filter and for the template resource name.
                string ext = ASRepository.DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = string.Format("Database File (.{0})|*.{0}", ext);
                dlg.Title = OleDbReader.ReadPrompt(sEXPORTFILE, OleDbReader.PromptClass.MTControl);
                dlg.ShowDialog();
                // The dialog's result is not checked; a cancelled dialog leaves FileName empty, so
                // this returns.
                if (dlg.FileName == "")
                {
                    return;
                }

                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                // A new file is seeded from the manifest resource "ManagementTools.Export." plus
                // the extension. If the resource is not found, no file is created here and the
                // export call still runs.
                if (!File.Exists(dlg.FileName))
                {
                    using (Stream template = GetType().Module.Assembly.GetManifestResourceStream("ManagementTools.Export." + ext))
                    {
                        if (template != null)
                        {
                            // CreateNew cannot overwrite an existing file, and the File.Exists
                            // check above keeps it from being reached in that case.
                            using (FileStream file = new FileStream(dlg.FileName, FileMode.CreateNew))
                            {
                                template.CopyTo(file);
                            }
                        }
                    }
                }

                string name = cboBoltName.SelectedValue.ToString();
                // A full export passes "", 0.0 and "" for grade, diameter and set. A single export
                // passes the current picks, or "" and -1 where nothing is picked.
                if (full)
                {
                    astBase.ExportBoltEditorBolts(dlg.FileName, name, "", 0.0, "");
                }
                else
                {
                    string grade = cboBoltGrade.SelectedIndex != -1 ? cboBoltGrade.SelectedValue.ToString() : "";
                    double diameter = cboBoltDiameter.SelectedIndex != -1 ? Utilities.ConvertToDouble(cboBoltDiameter.SelectedValue) : -1;
                    string set = cboSetName.SelectedIndex != -1 ? cboSetName.SelectedValue.ToString() : "";
                    astBase.ExportBoltEditorBolts(dlg.FileName, name, grade, diameter, set);
                }
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion
    }
}
