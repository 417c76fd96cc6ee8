/*
 * Anchor editor: the constructor reads every table it edits from the shared AstorBase instance,
 * then fills the combos, prompts and side bar. On the anchor tab, choosing a name, grade or
 * diameter clears the next combo and picks the value from the first matching AnchorNames row. The
 * chain ends at the set, which shows that anchor's fields, parameter grid, holes and the set's nut
 * and washer lists. Apply validates, creates or rewrites the anchor row, saves the tables and
 * reselects the saved combination. The nut/washer tab runs a similar type, grade, diameter chain
 * over NutsWashersTable, and IsNewAnchor pauses the anchor chain while a new name is pending.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace ManagementTools
{
    /// <summary>
    /// Anchor editor: the constructor, the tables it edits, its prompts and the selection, "new",
    /// set and apply handlers that InitializeComponent (WindowAE.Controls.cs) joins.
    /// </summary>
    public partial class WindowAE : UserControl
    {
        /// <summary>
        /// Single source of every read and save here; the DataTables below come from it and go back
        /// to it whole.
        /// </summary>
        private AstorBase astBase;
        /// <summary>
        /// Owner key from the settings, written into the anchor, definition and grade rows created
        /// here.
        /// </summary>
        private string author;
        /// <summary>
        /// True from "new" until a successful Apply. While it is set, SelectedAnchor returns null,
        /// the grade and diameter handlers keep the user's later choices, and Apply reads the name
        /// from the combo's Text.
        /// </summary>
        private bool IsNewAnchor;

        /// <summary>
        /// One row per name, grade, diameter and set combination; FirstAnchor searches it, and
        /// Apply adds or rewrites a row and saves the whole table.
        /// </summary>
        private DataTable AnchorNames;
        /// <summary>
        /// Stored form of the anchor parameters; Apply fills it from the converted copy just before
        /// saving it.
        /// </summary>
        private DataTable AnchorDefinitions;
        /// <summary>
        /// The same parameters in the current display units, bound to the parameter grid; Apply
        /// replaces it with a freshly read table after saving.
        /// </summary>
        private DataTable AnchorDefinitionsConv;
        /// <summary>
        /// Nut and washer rows, found by type, grade ("Material") and diameter; deleting a type
        /// removes all of its rows.
        /// </summary>
        private DataTable NutsWashersTable;
        /// <summary>
        /// Lookup tables behind the grade, diameter, source and set combos; each "new" button adds
        /// a row and saves its table at once.
        /// </summary>
        private DataTable NutsWashersSources;
        private DataTable NutsWashersDiameters;
        private DataTable NutsWashersGrades;
        private DataTable Sets;

        private ListBox AnchorListBox;
        private ListBox NutListBox;
        private ListBox WasherListBox;

        // Kinds of SetNutsBolts rows (NutWasherTypes).
        private readonly int NutType = 1;
        /// <summary>
        /// These values are the Tag of the "+" menu items and are stored in the Type column of
        /// SetParameters rows; a list box's Tag holds one of them as well.
        /// </summary>
        private readonly int WasherType = 2;

        #region prompt keys
        /// <summary>
        /// Keys, not texts: each is turned into text by Prompt when shown, except sCONFIRM, which
        /// is read from the application prompt class.
        /// </summary>
        private string sANCHOR = "IDS_ANCHORS_ANCHOR";
        private string sCANCEL = "IDS_SIZES_CANCEL";
        private string sCONFIRM = "IDS_WND_CONFIRM_TITLE";
        private string sDELETE = "IDS_SIZES_DELETE";
        private string sDELETEMSG = "IDS_ANCHORS_DELETEMSG";
        private string sDUPLICATE = "IDS_SIZES_DUPLICATE";
        private string sERROR = "IDS_ANCHORS_ERROR";
        private string sINVALID = "IDS_ANCHORS_INVALID";
        private string sINVALIDA = "IDS_ANCHORS_INVALID_A";
        private string sINVALIDB = "IDS_ANCHORS_INVALID_B";
        private string sINVALIDDIAMETER = "IDS_ANCHORS_INVALID_DIAMETER";
        private string sINVALIDGRADE = "IDS_ANCHORS_INVALID_GRADE";
        private string sINVALIDNAME = "IDS_ANCHORS_INVALID_NAME";
        private string sINVALIDNUMCORNERS = "IDS_ANCHORS_INVALID_NUMCORNERS";
        private string sINVALIDPARTNAME = "IDS_ANCHORS_INVALID_PARTNAME";
        private string sINVALIDSOURCE = "IDS_ANCHORS_INVALID_SOURCE";
        private string sINVALIDTYPE = "IDS_ANCHORS_INVALID_TYPE";
        private string sINVALIDWEIGHT = "IDS_ANCHORS_INVALID_WEIGHT";
        private string sMENUNEW = "IDS_SIZES_NEW";
        private string sNAME = "IDS_ANCHORS_NAME";
        private string sNEWNAME = "IDS_ANCHORS_NEWNAME";
        private string sOK = "IDS_SIZES_OK";
        private string sRENAME = "IDS_SIZES_RENAME";
        private string sDBFILES = "IDS_DATABASE_FILES";
        private string sEXPORTFILE = "IDS_ANCHORS_EXPORT_FILE";
        private string sIMPORTFILE = "IDS_ANCHORS_IMPORT_FILE";
        private string sSAVE = "IDS_ANCHORS_INVALID_SAVE";
        #endregion

        /// <summary>
        /// Order matters: InitializeComponent creates the named controls, the tables are read
        /// before anything is bound to them, and the name combo is bound last so its columns exist
        /// before any selection.
        /// </summary>
        public WindowAE()
        {
            InitializeComponent();

            astBase = AstorBase.Instance;
            // Every row created by this editor carries this owner key.
            author = AstorSettings.Instance.GetDefaultString("ODBC_OwnerKey");

            // The tables are read before the side bar and combos that show them.
            AnchorNames = astBase.GetAnchorsNameTable();
            AnchorDefinitions = astBase.GetAnchorsDefinitionTable();
            // The grid edits this converted copy, so values appear in the user's units and are
            // converted back on Apply.
            AnchorDefinitionsConv = astBase.GetConvertedAnchorsDefinitionTable(MTUnits.Instance.Units);
            NutsWashersTable = astBase.GetSetNutsBoltsTable();
            NutsWashersSources = astBase.GetSourcesTable();
            NutsWashersDiameters = astBase.GetDiametersTable();
            NutsWashersGrades = astBase.GetGradeTable();
            Sets = astBase.GetSetsTable();

            InitializePrompts();
            loadSideBar();
            // A new anchor's name is shown in the name combo before it is in the list.
            cboAnchorName.IsEditable = true;
            // Together with IsEditable this lets code set a name that is not in the list (see
            // btnNewAnchorName_Click) while the user cannot type one.
            cboAnchorName.IsReadOnly = true;

            // The selected value is the numeric ID, which ShowAnchor sets from the row's Type and
            // Apply stores as an int.
            DataTable types = astBase.ReadTable("AnchorTypes");
            cboAnchorTypes.ItemsSource = types.DefaultView;
            cboAnchorTypes.DisplayMemberPath = "RunName";
            cboAnchorTypes.SelectedValuePath = "ID";
            // Grade, diameter and source lists feed both the anchor and the nut/washer tab; the
            // "new" handlers reload both combos so they stay alike.
            LoadGrade(cboAnchorGrade);
            LoadGrade(cboWNGrade);
            LoadDiameters(cboAnchorDiameter);
            LoadDiameters(cboWNDiameter);
            LoadSources(cboAnchorSource);
            LoadSources(cboWNSource);
            LoadSets(cboSetName);
            LoadHoleLocations();
            LoadHoleTypes();
            // Sets the name combo's columns, which the side list's delete reads, before any pick.
            loadAnchorNames("");

            // The ids that tie a definition to its anchor are not edited in the grid.
            grdParameters.AutoGeneratingColumn += (s, a) => a.Cancel = a.PropertyName == "ID" || a.PropertyName == "NameID" || a.PropertyName == "Author";

            // The exports stay off until an Apply succeeds, and "new" on either tab turns them off
            // again.
            IsNewAnchor = false;
            ExportFullButton.IsEnabled = false;
            ExportSingleButton.IsEnabled = false;
        }

        /// <summary>
        /// Prompt text for a key from the MTControl prompt class.
        /// </summary>
        private string Prompt(string key)
        {
            return OleDbReader.ReadPrompt(key, OleDbReader.PromptClass.MTControl);
        }

        /// <summary>
        /// Sets every visible caption from the prompts; several anchor-tab labels copy the
        /// nut/washer labels' text, so one key serves both tabs.
        /// </summary>
        private void InitializePrompts()
        {
            string sNew = Prompt("IDS_ANCHORS_NEW");
            ImportButton.Content = Prompt("IDS_ANCHORS_IMPORT");
            ExportSingleButton.Content = Prompt("IDS_ANCHORS_EXPORT_SINGLE");
            ExportFullButton.Content = Prompt("IDS_ANCHORS_EXPORT_FULL");
            lblWNType.Content = Prompt("IDS_ANCHORS_TYPE");
            lblGrade.Content = Prompt("IDS_ANCHORS_GRADE");
            lblDiameter.Content = Prompt("IDS_ANCHORS_DIAMETER");
            lblSource.Content = Prompt("IDS_ANCHORS_SOURCE");
            lblPartName.Content = Prompt("IDS_ANCHORS_PARTNAME");
            lblA.Content = Prompt("IDS_ANCHORS_A");
            lblB.Content = Prompt("IDS_ANCHORS_B");
            lblCorners.Content = Prompt("IDS_ANCHORS_NUMCORNERS");
            lblWeight.Content = Prompt("IDS_ANCHORS_WEIGHT");
            lblHeading1.Content = Prompt("IDS_ANCHORS_GENERAL");
            lblHeading2.Content = Prompt("IDS_ANCHORS_GEOMETRY");
            lblAnchorName.Content = Prompt("IDS_ANCHORS_ANCHORNAME");
            // Copies the text already read for the nut/washer labels instead of reading the same
            // keys again.
            lblAnchorType.Content = lblWNType.Content;
            lblAnchorGrade.Content = lblGrade.Content;
            lblAnchorDiameter.Content = lblDiameter.Content;
            lblAnchorSource.Content = lblSource.Content;
            lblExplode.Content = Prompt("IDS_ANCHORS_EXPLODE");
            lblSets.Content = Prompt("IDS_ANCHORS_SETS");
            lblHoleLocation.Content = Prompt("IDS_BOLTS_HOLELOCATION");
            lblHoleType.Content = Prompt("IDS_BOLTS_HOLETYPE");
            lblHoleTolerance.Content = Prompt("IDS_BOLTS_HOLETOLERANCE");
            lblHoleDepth.Content = Prompt("IDS_BOLTS_HOLEDEPTH");
            lblHoleAngle.Content = Prompt("IDS_BOLTS_HOLEANGLE");
            lblHoleHeadDiam.Content = Prompt("IDS_BOLTS_HOLEHEADDIAM");
            AnchorParamTab.Header = lblHeading1.Content;
            AnchorSetTab.Header = lblSets.Content;
            BoltHolesTab.Header = Prompt("IDS_BOLTS_HOLES");
            // All nine "new" buttons share one caption, read once.
            foreach (Button button in new[] { btnNewWNType, btnNewGrade, btnNewDiam, btnNewSource, btnNewAnchorName, btnNewAnchorGrade, btnAnchorNewDiam, btnAnchorNewSource, btnNewSet })
            {
                button.Content = sNew;
            }
            btnApply.Content = Prompt("IDS_ANCHORS_APPLY");
            btnAnchorApply.Content = btnApply.Content;
            // The list buttons get fixed symbols rather than prompts, so they look the same in
            // every language.
            foreach (Button button in new[] { btnAdd, btnAdd2, btnAdd3 }) button.Content = "+";
            foreach (Button button in new[] { btnDelete, btnDelete2, btnDelete3 }) button.Content = "-";
            foreach (Button button in new[] { btnUp, btnUp2, btnUp3 }) button.Content = "\u25B2";
            foreach (Button button in new[] { btnDown, btnDown2, btnDown3 }) button.Content = "\u25BC";
        }

        /// <summary>
        /// Message text comes from the given key and the title from sERROR, with an error icon.
        /// </summary>
        private void ShowError(string promptKey)
        {
            MTMessageBox.Show(Prompt(promptKey), Prompt(sERROR), MessageBoxImage.Error);
        }

        /// <summary>
        /// Reads the SelectedValuePath column of the DataRowView at SelectedIndex as a string. It
        /// needs a selection and items that are DataRowViews, so every caller checks SelectedIndex
        /// first; diameters go through ConvertToDouble instead because they are numeric.
        /// </summary>
        private static string SelectedKey(ComboBox cb)
        {
            return ((DataRowView)cb.Items[cb.SelectedIndex])[cb.SelectedValuePath].ToString();
        }

        #region anchor tab

        /// <summary>Clears the anchor tab (as for a new anchor, which then gets its name from "new").</summary>
        private void resetAnchorTab()
        {
            // Cleared first so the cascade below runs in full: clearing the name clears grade,
            // then diameter, then set, whose handler shows no anchor.
            IsNewAnchor = false;
            cboAnchorName.SelectedIndex = -1;
            cboAnchorTypes.SelectedIndex = -1;
            cboAnchorGrade.SelectedIndex = -1;
            cboAnchorDiameter.SelectedIndex = -1;
            cboAnchorSource.SelectedIndex = -1;
            cboSetName.SelectedIndex = -1;
            chkExplode.IsChecked = false;
            // Called again because type, source and explode are not touched by the cascade, and
            // the grid and holes are reloaded for id -1.
            ShowAnchor(null);
        }

        /// <summary>
        /// Binds the name combo to the standard table sorted by its display column. When the table
        /// is null the combo keeps its previous source and selection.
        /// </summary>
        private void loadAnchorNames(string key)
        {
            string displayColumn, valueColumn;
            DataTable table = astBase.getAnchorsStandard(out displayColumn, out valueColumn);
            if (table != null)
            {
                table.DefaultView.Sort = displayColumn + " ASC";
                cboAnchorName.ItemsSource = table.DefaultView;
                cboAnchorName.DisplayMemberPath = displayColumn;
                cboAnchorName.SelectedValuePath = valueColumn;
                // Cleared before the key is set so that reselecting the same key still raises
                // SelectionChanged and reruns the grade, diameter and set chain.
                cboAnchorName.SelectedIndex = -1;
                cboAnchorName.SelectedValue = key;
            }
        }

        /// <summary>
        /// Callers pass "" and -1 for parts not chosen yet. With several matches the first row in
        /// the table's order wins; no match gives null.
        /// </summary>
        private DataRow FirstAnchor(string name, string grade, double diameter, string set)
        {
            DataRow[] rows = AnchorNames.Select(astBase.GetAnchorsNameFilterCriteria(name, grade, diameter, set));
            return rows.Length == 0 ? null : rows[0];
        }

        /// <summary>The selected anchor row (name, grade, diameter, set), or null.</summary>
        private DataRow SelectedAnchor()
        {
            // A pending new anchor has no stored row, so nothing saved is shown for it.
            if (IsNewAnchor || cboAnchorName.SelectedIndex == -1 || cboAnchorGrade.SelectedIndex == -1 ||
                cboAnchorDiameter.SelectedIndex == -1 || cboSetName.SelectedIndex == -1)
            {
                return null;
            }
            // The diameter is read raw and converted to a double, because the filter takes a
            // number, not its text.
            return FirstAnchor(SelectedKey(cboAnchorName), SelectedKey(cboAnchorGrade),
                Utilities.ConvertToDouble(((DataRowView)cboAnchorDiameter.Items[cboAnchorDiameter.SelectedIndex])[cboAnchorDiameter.SelectedValuePath]),
                SelectedKey(cboSetName));
        }

        /// <summary>
        /// Picking a name picks the grade of that name's first row; that in turn picks a diameter,
        /// then a set, and the set handler shows the anchor. Example: a name stored with grades 4.6
        /// and 8.8 opens on whichever row comes first.
        /// </summary>
        private void cboAnchorName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the grade first clears diameter and set through their handlers, so no stale
            // choice from the previous name remains.
            cboAnchorGrade.SelectedIndex = -1;
            if (cboAnchorName.SelectedIndex != -1)
            {
                // Choosing an existing name ends any pending new anchor, so the later handlers
                // cascade again.
                IsNewAnchor = false;
                tbAnchorGrade.IsChecked = false;
                tbAnchorDiameter.IsChecked = false;
                tbSet.IsChecked = false;
                // Only the name is known here; the empty grade and set and the -1 diameter stand
                // for parts not yet chosen.
                DataRow row = FirstAnchor(SelectedKey(cboAnchorName), "", -1, "");
                if (row != null)
                {
                    cboAnchorGrade.SelectedValue = row["Grade"].ToString();
                }
            }
            // Marks the routed event handled so it does not bubble on to handlers of enclosing
            // elements.
            e.Handled = true;
        }

        private void cboAnchorTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The type is taken with the other fields on Apply.
            e.Handled = true;
        }

        /// <summary>
        /// Skipped for a new anchor, so the diameter and set the user already picked are not
        /// cleared.
        /// </summary>
        private void cboAnchorGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsNewAnchor)
            {
                cboAnchorDiameter.SelectedIndex = -1;
                if (cboAnchorName.SelectedIndex != -1 && cboAnchorGrade.SelectedIndex != -1)
                {
                    DataRow row = FirstAnchor(SelectedKey(cboAnchorName), SelectedKey(cboAnchorGrade), -1, "");
                    if (row != null)
                    {
                        // The diameter combo's values are numbers, so the selection is set with a
                        // double.
                        cboAnchorDiameter.SelectedValue = Utilities.ConvertToDouble(row["Diameter"]);
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same rule as the grade handler, one step further down: the set comes from the first row
        /// matching name, grade and diameter.
        /// </summary>
        private void cboAnchorDiameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsNewAnchor)
            {
                cboSetName.SelectedIndex = -1;
                if (cboAnchorName.SelectedIndex != -1 && cboAnchorGrade.SelectedIndex != -1 && cboAnchorDiameter.SelectedIndex != -1)
                {
                    DataRow row = FirstAnchor(SelectedKey(cboAnchorName), SelectedKey(cboAnchorGrade),
                        Utilities.ConvertToDouble(((DataRowView)cboAnchorDiameter.Items[cboAnchorDiameter.SelectedIndex])[cboAnchorDiameter.SelectedValuePath]), "");
                    if (row != null)
                    {
                        // The set of an anchor row is stored in its Assembly column.
                        cboSetName.SelectedValue = row["Assembly"].ToString();
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>Set chosen: the anchor row's fields, parameters and holes, and the set's nuts and washers are shown.</summary>
        private void cboSetName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // End of the chain; with no set selected, SelectedAnchor gives null and the three set
            // lists are emptied.
            ShowAnchor(SelectedAnchor());
            LoadSetElements(cboSetName.SelectedIndex != -1 ? SelectedKey(cboSetName) : "");
            e.Handled = true;
        }

        /// <summary>
        /// Shows the row's type, source and explode flag, filters the parameter grid to its id and
        /// loads its holes. For null the id is -1 and those three fields keep their values.
        /// </summary>
        private void ShowAnchor(DataRow row)
        {
            int id = row == null ? -1 : astBase.GetAnchorsNameCurrentID(row);
            if (row != null)
            {
                // Converted to int so it matches the int ID values of the type combo.
                cboAnchorTypes.SelectedValue = Convert.ToInt32(row["Type"]);
                cboAnchorSource.SelectedValue = row["Source"].ToString();
                chkExplode.IsChecked = Convert.ToInt32(row["Explode"]) != 0;
            }
            // Rows added in the grid have no anchor id until Apply, and stay shown.
            AnchorDefinitionsConv.DefaultView.RowFilter = astBase.GetAnchorsDefinitionFilterCriteria(id) + " OR [NameID] IS NULL";
            // Rebound every time because Apply replaces AnchorDefinitionsConv with a new table.
            grdParameters.ItemsSource = AnchorDefinitionsConv.DefaultView;
            LoadAnchorHoleSettings(id);
        }

        private void btnNewAnchorName_Click(object sender, RoutedEventArgs e)
        {
            // AskName returns "" on cancel or for a name with a quote, so the name placed in the
            // filter below never holds a quote.
            string name = AskName(sNEWNAME);
            if (name == "")
            {
                return;
            }
            string displayColumn, keyColumn;
            DataTable standards = astBase.getAnchorsStandard(out displayColumn, out keyColumn);
            // Compared with both the key and the display column, so a new name equal to either an
            // existing key or an existing display text is refused.
            if (standards.Select(keyColumn + " = '" + name + "' OR " + displayColumn + " = '" + name + "'").Length != 0)
            {
                ShowError(sINVALIDNAME);
                return;
            }
            resetAnchorTab();
            // Set after the reset: the grade and diameter handlers then keep the new anchor's choices.
            IsNewAnchor = true;
            // The name is not in the combo's list yet, so it only lives in Text until Apply saves
            // it.
            cboAnchorName.Text = name;
            AnchorTab.IsSelected = true;
            ExportFullButton.IsEnabled = false;
            ExportSingleButton.IsEnabled = false;
        }

        /// <summary>
        /// Saves the anchor row (name, grade, diameter, set with type, source, explode), its
        /// parameters, its hole settings and the set's nuts and washers.
        /// </summary>
        private void btnAnchorApply_Click(object sender, RoutedEventArgs e)
        {
            // Any exception is only logged and the cursor restored; no message is shown.
            try
            {
                // A new anchor's name comes from the combo's Text; an existing one's from the key
                // column of the selected item.
                string name = IsNewAnchor ? cboAnchorName.Text : (cboAnchorName.SelectedIndex != -1 ? cboAnchorName.SelectedValue.ToString() : "");
                string grade = cboAnchorGrade.SelectedIndex != -1 ? cboAnchorGrade.SelectedValue.ToString() : "";
                // -1 when none is chosen, which the diameter check below refuses.
                double diameter = cboAnchorDiameter.SelectedIndex != -1 ? Utilities.ConvertToDouble(cboAnchorDiameter.SelectedValue) : -1;
                string set = cboSetName.SelectedIndex != -1 ? cboSetName.SelectedValue.ToString() : "";
                string source = cboAnchorSource.SelectedIndex != -1 ? cboAnchorSource.SelectedValue.ToString() : "";

                // Checked in this order; the first failure shows its message and nothing is saved.
                // A missing set uses the generic invalid prompt.
                if (name == "") { ShowError(sINVALIDNAME); return; }
                if (cboAnchorTypes.SelectedIndex == -1) { ShowError(sINVALIDTYPE); return; }
                if (grade == "") { ShowError(sINVALIDGRADE); return; }
                if (diameter <= 0) { ShowError(sINVALIDDIAMETER); return; }
                if (set == "") { ShowError(sINVALID); return; }
                if (source == "") { ShowError(sINVALIDSOURCE); return; }

                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

                // An existing combination keeps its row and id and is rewritten; otherwise a new
                // row with the next id is added. Example: an existing name saved with another set
                // gives a second row.
                DataRow row = FirstAnchor(name, grade, diameter, set);
                int id = row == null ? astBase.GetAnchorsNameNextID(AnchorNames) : astBase.GetAnchorsNameCurrentID(row);
                if (row == null)
                {
                    row = AnchorNames.NewRow();
                    AnchorNames.Rows.Add(row);
                }
                // Fills every field of the row, so Apply also updates the type, source and explode
                // flag of an existing anchor.
                astBase.CreateAnchorsNameRow(row, id, name, grade, diameter, set, Convert.ToInt32(cboAnchorTypes.SelectedValue), source, chkExplode.IsChecked == true, author);

                // Rows added in the parameter grid get their ids here.
                foreach (DataRow definition in AnchorDefinitionsConv.Rows)
                {
                    // Only rows added in the grid and not yet given an ID are tied to this anchor;
                    // rows already stored keep their ids.
                    if (definition.RowState == DataRowState.Added && definition["ID"] == DBNull.Value)
                    {
                        astBase.SetIDsInDefinition(definition, astBase.GetAnchorsDefinitionNextID(AnchorDefinitionsConv), id, author);
                    }
                }

                // Order: the name joins the standard, the names are saved, then the converted
                // definitions are copied into the stored table and saved.
                astBase.AddAnchorToStandard(name, author);
                astBase.SaveAnchorsNameTable(AnchorNames);
                astBase.ConvertAnchorsDefinitionRows(AnchorDefinitionsConv, AnchorDefinitions, MTUnits.Instance.Units);
                astBase.SaveAnchorsDefinitionTable(AnchorDefinitions);
                // Holes are saved only when a location and a type are chosen; an empty text box
                // gives 0. Tolerance, depth and head diameter are read in the distance unit, the
                // angle in the angle unit.
                if (cboHoleLocation.SelectedIndex != -1 && cboHoleType.SelectedIndex != -1)
                {
                    Unit distance = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance);
                    astBase.SetAnchorHoleSettings(id, Convert.ToInt32(cboHoleLocation.SelectedValue), Convert.ToInt32(cboHoleType.SelectedValue),
                        txtHoleTolerance.Text == "" ? 0 : distance.GetDoubleValue(txtHoleTolerance.Text),
                        txtHoleDepth.Text == "" ? 0 : distance.GetDoubleValue(txtHoleDepth.Text),
                        txtHoleAngle.Text == "" ? 0 : MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kAngle).GetDoubleValue(txtHoleAngle.Text),
                        txtHoleHeadDiam.Text == "" ? 0 : distance.GetDoubleValue(txtHoleHeadDiam.Text));
                }
                // The nut and washer lists belong to the set, so every anchor using this set gets
                // the saved lists.
                SaveSetElements(set);

                IsNewAnchor = false;
                // Read again so the grid shows the saved rows with their ids in the current units.
                AnchorDefinitionsConv = astBase.GetConvertedAnchorsDefinitionTable(MTUnits.Instance.Units);
                LoadAnchors();
                // Reselecting the name cascades to that name's first row; the next three lines
                // then pick the saved grade, diameter and set, so the combination just saved is
                // shown even when it is not the first.
                loadAnchorNames(name);
                cboAnchorGrade.SelectedValue = grade;
                cboAnchorDiameter.SelectedValue = diameter;
                cboSetName.SelectedValue = set;
                ExportFullButton.IsEnabled = true;
                ExportSingleButton.IsEnabled = true;
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion

        #region set page: nuts and washers above, below and at the bottom

        /// <summary>
        /// Index equals the stored Position: 0 above, 1 below, 2 bottom. A new array is built on
        /// each use, holding the same three lists.
        /// </summary>
        private ListView[] SetLists => new[] { lsvAbove, lsvBelow, lsvBottom };

        /// <summary>Fills the three lists with the set's elements (SetParameters rows by position and order).</summary>
        private void LoadSetElements(string set)
        {
            // Cleared first so that no set, or a set without elements, leaves all three lists
            // empty.
            foreach (ListView list in SetLists) list.Items.Clear();
            if (set == "")
            {
                return;
            }
            DataTable elements = astBase.GetSetParametersTable();
            // Quotes in the set name are doubled for the filter expression; sorting by position
            // and order adds the items in their saved order.
            foreach (DataRow row in elements.Select("[Assembly] = '" + set.Replace("'", "''") + "'", "[Position] ASC, [Order] ASC"))
            {
                int position = Convert.ToInt32(row["Position"]);
                // Positions outside 0 to 2 have no list and are skipped.
                if (position >= 0 && position < 3)
                {
                    // Content holds the type name and Tag the nut or washer kind; SaveSetElements
                    // writes both back.
                    SetLists[position].Items.Add(new ListViewItem { Content = row["TypeName"].ToString(), Tag = Convert.ToInt32(row["Type"]) });
                }
            }
        }

        /// <summary>
        /// Deletes all rows of the set and writes the lists as they are now, with Order taken from
        /// the item's index. Example: Below holding a washer then a nut gives rows with position 1
        /// and orders 0 and 1.
        /// </summary>
        private void SaveSetElements(string set)
        {
            // Read fresh from the database each time, not kept in a field.
            DataTable elements = astBase.GetSetParametersTable();
            foreach (DataRow row in elements.Select("[Assembly] = '" + set.Replace("'", "''") + "'")) row.Delete();
            ListView[] lists = SetLists;
            for (int position = 0; position < lists.Length; position++)
            {
                for (int order = 0; order < lists[position].Items.Count; order++)
                {
                    ListViewItem item = (ListViewItem)lists[position].Items[order];
                    DataRow row = elements.NewRow();
                    row["Assembly"] = set;
                    row["Position"] = position;
                    row["Order"] = order;
                    // Every item is created with an int Tag, by LoadSetElements or by the "+"
                    // menu.
                    row["Type"] = (int)item.Tag;
                    row["TypeName"] = item.Content.ToString();
                    elements.Rows.Add(row);
                }
            }
            astBase.SaveSetParametersTable(elements);
        }

        /// <summary>Offers the nut and washer types; the one picked is added at the end of the list.</summary>
        private void AddSetElement(ListView list, Button button)
        {
            // The menu is built again on each click, so it lists the nut and washer types stored
            // at that moment, one submenu per kind.
            ContextMenu menu = new ContextMenu();
            foreach (int type in new[] { NutType, WasherType })
            {
                string idColumn, nameColumn;
                DataTable types = astBase.getWashersOrNutTable(type, out idColumn, out nameColumn);
                MenuItem kind = new MenuItem { Header = astBase.getWashersOrNutName(type) };
                foreach (DataRow row in types.Rows)
                {
                    MenuItem item = new MenuItem { Header = row[nameColumn].ToString(), Tag = type };
                    // The clicked item's header becomes the list text and its Tag the kind; the
                    // same type can be added more than once.
                    item.Click += (s, a) => list.Items.Add(new ListViewItem { Content = ((MenuItem)s).Header, Tag = (int)((MenuItem)s).Tag });
                    kind.Items.Add(item);
                }
                menu.Items.Add(kind);
            }
            // Opened at the "+" button that was clicked.
            menu.PlacementTarget = button;
            menu.IsOpen = true;
        }

        private static void DeleteSetElement(ListView list)
        {
            // Does nothing when no item is selected.
            if (list.SelectedIndex != -1) list.Items.RemoveAt(list.SelectedIndex);
        }

        /// <summary>
        /// Moves the selected item one place up (step -1) or down (step 1) and keeps it selected,
        /// so repeated clicks keep moving it. Example: index 1 of 3 with step 1 goes to 2; index 0
        /// with step -1 does nothing.
        /// </summary>
        private static void MoveSetElement(ListView list, int step)
        {
            int index = list.SelectedIndex;
            if (index == -1 || index + step < 0 || index + step >= list.Items.Count) return;
            object item = list.Items[index];
            list.Items.RemoveAt(index);
            list.Items.Insert(index + step, item);
            list.SelectedIndex = index + step;
        }

        /// <summary>
        /// Each list has its own four buttons; the suffixes 2 and 3 belong to the below and bottom
        /// lists.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e) => AddSetElement(lsvAbove, btnAdd);
        private void btnDelete_Click(object sender, RoutedEventArgs e) => DeleteSetElement(lsvAbove);
        private void btnUp_Click(object sender, RoutedEventArgs e) => MoveSetElement(lsvAbove, -1);
        private void btnDown_Click(object sender, RoutedEventArgs e) => MoveSetElement(lsvAbove, 1);
        private void btnAdd2_Click(object sender, RoutedEventArgs e) => AddSetElement(lsvBelow, btnAdd2);
        private void btnDelete2_Click(object sender, RoutedEventArgs e) => DeleteSetElement(lsvBelow);
        private void btnUp2_Click(object sender, RoutedEventArgs e) => MoveSetElement(lsvBelow, -1);
        private void btnDown2_Click(object sender, RoutedEventArgs e) => MoveSetElement(lsvBelow, 1);
        private void btnAdd3_Click(object sender, RoutedEventArgs e) => AddSetElement(lsvBottom, btnAdd3);
        private void btnDelete3_Click(object sender, RoutedEventArgs e) => DeleteSetElement(lsvBottom);
        private void btnUp3_Click(object sender, RoutedEventArgs e) => MoveSetElement(lsvBottom, -1);
        private void btnDown3_Click(object sender, RoutedEventArgs e) => MoveSetElement(lsvBottom, 1);

        #endregion

        #region new grade, diameter, source, set, nut/washer type

        /// <summary>
        /// Modal name dialog. Returns "" on cancel or for text with a quote (after an error);
        /// callers treat "" as no name. Refusing quotes keeps names out of the quoted filter
        /// expressions built from them.
        /// </summary>
        private string AskName(string titleKey)
        {
            InputDialog dlg = new InputDialog();
            dlg.Owner = Application.Current.MainWindow;
            dlg.Title = Prompt(titleKey);
            dlg.NameLabel.Text = Prompt(sNAME);
            dlg.buttonCancel.Content = Prompt(sCANCEL);
            dlg.buttonOK.Content = Prompt(sOK);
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
            // One handler serves both grade buttons; the sender decides which combo gets the new
            // grade.
            ComboBox cb = sender == btnNewAnchorGrade ? cboAnchorGrade : cboWNGrade;
            string grade = AskName("IDS_ANCHORS_NEWGRADE");
            if (grade != "")
            {
                // A grade that already exists is not added again but is still selected below.
                if (NutsWashersGrades.Select(astBase.CreateSearchParameters4Grade(grade)).Length == 0)
                {
                    DataRow row = NutsWashersGrades.NewRow();
                    astBase.CreateGradeRow(row, grade, author);
                    NutsWashersGrades.Rows.Add(row);
                    astBase.SaveGradeTable(NutsWashersGrades);
                    LoadGrade(cboAnchorGrade);
                    LoadGrade(cboWNGrade);
                }
                cb.SelectedValue = grade;
            }
        }

        private void btnNewDiam_Click(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender == btnAnchorNewDiam ? cboAnchorDiameter : cboWNDiameter;
            // The text is read in the current distance unit; text that is not a valid distance is
            // ignored without a message.
            Unit unit = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance);
            string text = AskName("IDS_ANCHORS_DIAMETER");
            if (text == "" || !unit.IsValid(text))
            {
                return;
            }
            double diameter = unit.GetDoubleValue(text);
            // Zero or negative diameters are refused, matching the check in Apply.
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
                LoadDiameters(cboAnchorDiameter);
                LoadDiameters(cboWNDiameter);
            }
            // Selected as a double, like every diameter value.
            cb.SelectedValue = diameter;
        }

        private void btnNewSource_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as grades: add only when missing, reload both source combos, select it
            // in the combo of the clicked button.
            ComboBox cb = sender == btnAnchorNewSource ? cboAnchorSource : cboWNSource;
            string source = AskName("IDS_ANCHORS_NEWSOURCE");
            if (source != "")
            {
                if (NutsWashersSources.Select(astBase.CreateSearchParameters4Sources(source)).Length == 0)
                {
                    DataRow row = NutsWashersSources.NewRow();
                    astBase.CreateSourcesRow(row, source, "");
                    NutsWashersSources.Rows.Add(row);
                    astBase.SaveSourcesTable(NutsWashersSources);
                    LoadSources(cboAnchorSource);
                    LoadSources(cboWNSource);
                }
                cb.SelectedValue = source;
            }
        }

        private void btnNewSet_Click(object sender, RoutedEventArgs e)
        {
            // Only the anchor tab has a set combo, so only it is reloaded and selected.
            string set = AskName("IDS_ANCHORS_SETS");
            if (set != "")
            {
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
            string typeName = AskName("IDS_ANCHORS_TYPE");
            DataView types = cboWNTypes.ItemsSource as DataView;
            if (typeName != "" && types != null)
            {
                // Searched by type name only; an existing type is just selected.
                if (types.Table.Select(astBase.GetSetNutsBoltsFilterCriteria(typeName, "", -1)).Length == 0)
                {
                    // The type name fills the first two columns, so it is both shown and used as
                    // the key, and exists only in memory for now.
                    types.Table.Rows.Add(typeName, typeName);
                }
                cboWNTypes.SelectedValue = typeName;
            }
        }

        #endregion

        #region nuts and washers

        /// <summary>The context menu shared by the nut and washer lists: new, delete.</summary>
        private ContextMenu createWasherNutMenu()
        {
            // Both handlers find their list through the menu's PlacementTarget, so one kind of
            // menu can serve the nut and the washer list.
            ContextMenu ctxMenu = new ContextMenu();
            MenuItem mnuNew = new MenuItem { Header = Prompt(sMENUNEW) };
            mnuNew.Click += mnuWNAdd_Click;
            MenuItem mnuDelete = new MenuItem { Header = Prompt(sDELETE) };
            mnuDelete.Click += mnuWNDelete_Click;
            ctxMenu.Items.Add(mnuNew);
            ctxMenu.Items.Add(mnuDelete);
            return ctxMenu;
        }

        private void mnuWNAdd_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's parent is the context menu, whose PlacementTarget is the list it was
            // opened on; any other target ends here.
            ListBox listBox = ((ContextMenu)((MenuItem)sender).Parent).PlacementTarget as ListBox;
            if (listBox == null)
            {
                return;
            }
            // The list's Tag holds NutType or WasherType; the tab keeps it for the new entry.
            int type = Convert.ToInt32(listBox.Tag);
            WasherNutTab.Tag = listBox.Tag;
            LoadNutsWashersType("", type);
            resetWNTab();
            WasherNutTab.IsSelected = true;
            // Washers get the washer image; any other kind gets the nut image.
            imgWN.Source = (System.Windows.Media.ImageSource)Application.Current.MainWindow.Resources[type == WasherType ? "IMG_AE_WASHER" : "IMG_AE_NUT"];
            ExportFullButton.IsEnabled = false;
            ExportSingleButton.IsEnabled = false;
        }

        /// <summary>Deletes every row of the selected nut/washer type.</summary>
        private void mnuWNDelete_Click(object sender, RoutedEventArgs e)
        {
            ListBox listBox = ((ContextMenu)((MenuItem)sender).Parent).PlacementTarget as ListBox;
            if (listBox == null || listBox.SelectedValue == null)
            {
                return;
            }
            string key = listBox.SelectedValue.ToString();
            // The selected key is formatted into the message; only a Yes deletes.
            if (MTMessageBox.Show(string.Format(Prompt(sDELETEMSG), key), OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications),
                    MessageBoxImage.Warning, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Grade "" and diameter -1 are passed, so the filter is built from the type alone
                // and every grade and diameter of it goes.
                foreach (DataRow row in NutsWashersTable.Select(astBase.GetSetNutsBoltsFilterCriteria(key, "", -1)))
                {
                    row.Delete();
                }
                astBase.SaveSetNutsBoltsTable(NutsWashersTable);
                // Reloaded with the list's own kind so the deleted type disappears from it.
                LoadWashersNuts(Convert.ToInt32(listBox.Tag), listBox);
                resetWNTab();
            }
        }

        private void resetWNTab()
        {
            cboWNTypes.SelectedIndex = -1;
            cboWNGrade.SelectedIndex = -1;
            cboWNDiameter.SelectedIndex = -1;
            cboWNSource.SelectedIndex = -1;
            txtWNPartName.Text = "";
            txtA.Text = "";
            txtB.Text = "";
            txtCorners.Text = "";
            txtWeight.Text = "";
        }

        /// <summary>Type chosen: its first grade is selected, which selects the diameter and fills the values.</summary>
        private void WNTypeChange()
        {
            // Clearing the grade first runs the grade handler, which clears the diameter and
            // blanks the values.
            cboWNGrade.SelectedIndex = -1;
            if (cboWNTypes.SelectedIndex != -1)
            {
                DataRow[] rows = NutsWashersTable.Select(astBase.GetSetNutsBoltsFilterCriteria(SelectedKey(cboWNTypes), "", -1));
                if (rows.Length != 0)
                {
                    // The grade of a nut/washer row is stored in its Material column; selecting it
                    // cascades to the diameter.
                    cboWNGrade.SelectedValue = rows[0]["Material"].ToString();
                }
            }
        }

        private void cboWNGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboWNDiameter.SelectedIndex = -1;
            // The first row of the chosen type and grade gives the diameter, which fills the
            // values.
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
                // Matches the exact type, grade and diameter combination, unlike the partial
                // filters above.
                DataRow[] rows = NutsWashersTable.Select(astBase.CreateSearchParameters4SetNutsBolts(SelectedKey(cboWNTypes), SelectedKey(cboWNGrade),
                    Utilities.ConvertToDouble(cboWNDiameter.SelectedValue)));
                row = rows.Length == 0 ? null : rows[0];
            }
            // A and B are shown in the linear unit without tolerance, the weight in weight per
            // length.
            Unit linear = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kLinearNoTol);
            Unit weight = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kWeightPerLen);
            txtA.Text = row == null ? "" : linear.GetDisplayString(Utilities.ConvertToDouble(row["A"]), false, false, false, false, ' ', false, false);
            txtB.Text = row == null ? "" : linear.GetDisplayString(Utilities.ConvertToDouble(row["B"]), false, false, false, false, ' ', false, false);
            txtCorners.Text = row == null ? "" : row["Corners"].ToString();
            // Apply stores the weight divided by 1000.
            txtWeight.Text = row == null ? "" : weight.GetDisplayString(Utilities.ConvertToDouble(row["Weight"]) * 1000, false, false, false, false, ' ', false, false);
            txtWNPartName.Text = row == null ? "" : row["PartName"].ToString();
            // With no row the source keeps its current choice, so a new combination starts from
            // it.
            if (row != null)
            {
                cboWNSource.SelectedValue = row["Source"].ToString();
            }
            e.Handled = true;
        }

        #endregion
    }
}
