/*
 * Builds a left sidebar of three expanders (anchors, nuts, washers) and handles the commands and
 * edits that start from them. Each side list carries a Tag, and listBox_SelectionChanged uses that
 * Tag to open either the anchor tab or the washer/nut tab. The anchor context menu renames,
 * duplicates or deletes a standard. It does so by changing the in-memory AnchorNames and
 * AnchorDefinitions tables through astBase, saving them, then rebinding the lists. btnApply_Click
 * checks the washer/nut form and inserts or updates one NutsWashersTable row keyed by type, grade
 * and diameter. It then saves the table and rebinds the combos and side lists. The AnchorListBox,
 * NutListBox and WasherListBox fields and the tab Tags are shared between these steps.
 */
#nullable disable

using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace ManagementTools;

public partial class WindowAE : UserControl
{
    #region Private utility functions

    /// <summary>
    /// Builds the anchor list's context menu with four commands, each headed by a prompt read from
    /// the MTControl prompt class. CreateExpanderListForAnchor attaches it to AnchorListBox, and
    /// each handler finds that list again through the menu's PlacementTarget.
    /// </summary>
    private System.Windows.Controls.ContextMenu createAnchorMenu()
    {
        System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();

        //
        // Add command
        //
        var contextMenuItem = new System.Windows.Controls.MenuItem();
        contextMenuItem.Header = OleDbReader.ReadPrompt(sMENUNEW, OleDbReader.PromptClass.MTControl);
        contextMenuItem.Click += mnuAnchorAdd_Click;
        
        //
        // Duplicate command
        //
        var contextMenuItemDup = new System.Windows.Controls.MenuItem();
        contextMenuItemDup.Header = OleDbReader.ReadPrompt(sDUPLICATE, OleDbReader.PromptClass.MTControl);
        contextMenuItemDup.Click += mnuAnchorDupe_Click;
        
        //
        // Rename command
        //
        var contextMenuItemRename = new System.Windows.Controls.MenuItem();
        contextMenuItemRename.Header = OleDbReader.ReadPrompt(sRENAME, OleDbReader.PromptClass.MTControl);
        contextMenuItemRename.Click += mnuAnchorRename_Click;
        
        //
        // Delete command
        //
        var contextMenuItemDelete = new System.Windows.Controls.MenuItem();
        contextMenuItemDelete.Header = OleDbReader.ReadPrompt(sDELETE, OleDbReader.PromptClass.MTControl);
        contextMenuItemDelete.Click += mnuAnchorDelete_Click;

        // The menu shows items in the order they are added here (add, rename, duplicate, delete),
        // not the order they were created above.
        contextMenu.Items.Add(contextMenuItem);
        contextMenu.Items.Add(contextMenuItemRename);
        contextMenu.Items.Add(contextMenuItemDup);
        contextMenu.Items.Add(contextMenuItemDelete);

        return contextMenu;
    }

    #endregion

    #region Control events

    /// <summary>
    /// Export full command
    /// </summary>
    private void ExportFullButton_Click(object sender, RoutedEventArgs e)
    {
        // The full export passes true and the single export passes false. listBox_SelectionChanged
        // enables both export buttons when an anchor is picked and disables them when a nut or
        // washer is picked.
        saveExportDB(true);
    }

    /// <summary>
    /// Export single command
    /// </summary>
    private void ExportSingleButton_Click(object sender, RoutedEventArgs e)
    {
        saveExportDB(false);
    }

    /// <summary>
    /// Import command
    /// </summary>
    private void ImportButton_Click(object sender, RoutedEventArgs e)
    {
        openExportDB();
    }

    /// <summary>
    /// Add anchor context menu command
    /// </summary>
    private void mnuAnchorAdd_Click(object sender, RoutedEventArgs e)
    {
        // Clears the anchor editor before showing it. The "anchor" Tag is the same marker that
        // listBox_SelectionChanged writes when an existing anchor is picked.
        resetAnchorTab();
        AnchorTab.IsSelected = true;
        AnchorTab.Tag = "anchor";
    }

    /// <summary>
    /// Rename anchor command
    /// </summary>
    private void mnuAnchorRename_Click(object sender, RoutedEventArgs e)
    {
        // The clicked MenuItem's Parent is the context menu, and its PlacementTarget is the
        // control the menu was opened on. That lets one handler work on whichever ListBox raised
        // it.
        var contextMenu = ((System.Windows.Controls.MenuItem)sender).Parent as System.Windows.Controls.ContextMenu;

        var listBox = (System.Windows.Controls.ListBox)(contextMenu.PlacementTarget as System.Windows.Controls.ListBox);
        // The "as" cast yields null when the menu was opened on something other than a ListBox; in
        // that case nothing happens.
        if (listBox != null)
        {
            // With no selection the command does nothing. listBox_LostFocus clears the selection
            // whenever the list loses focus.
            if (listBox.SelectedValue != null)
            {
                InputDialog wndInput = new InputDialog();
                wndInput.Owner = System.Windows.Application.Current.MainWindow;
                wndInput.Title = OleDbReader.ReadPrompt(sNEWNAME, OleDbReader.PromptClass.MTControl);
                wndInput.NameLabel.Text = OleDbReader.ReadPrompt(sNAME, OleDbReader.PromptClass.MTControl);
                wndInput.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
                wndInput.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);

                // Only an OK result continues; any other result leaves the anchor unchanged.
                if (wndInput.DoModal() == InputDialog.IDOK)
                {
                    string inputText = wndInput.InputName.Text.ToString();

                    // Names containing a single quote are rejected up front. Anchor names end up
                    // inside quoted literals in DataTable.Select filters, such as the one built in
                    // mnuAnchorDupe_Click, and an apostrophe would end that literal early.
                    if (inputText.Contains("'"))
                    {
                        string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                        string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                        MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                        return;
                    }

                    // An empty name is ignored without any message.
                    if (inputText != "")
                    {
                        // SelectedValue comes from the column LoadAnchors sets as
                        // SelectedValuePath, so this is the anchor's key value rather than the
                        // displayed text.
                        string selectedAnchor = listBox.SelectedValue.ToString();
                        // When astBase refuses the rename, the invalid-name error is shown and the
                        // lists are not reloaded.
                        if (!astBase.RenameAnchorFromStandard(selectedAnchor, inputText))
                        {
                            string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                            string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                            MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                            return;
                        }
                        // LoadAnchors rebinds the side list to a fresh standards table.
                        // loadAnchorNames is then given the value captured before the rename, not
                        // inputText.
                        LoadAnchors();
                        loadAnchorNames(selectedAnchor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Delete anchor command
    /// </summary>
    private void mnuAnchorDelete_Click(object sender, RoutedEventArgs e)
    {
        // Locates the source ListBox through the context menu's PlacementTarget, the same way the
        // rename handler does.
        var contextMenu = ((System.Windows.Controls.MenuItem)sender).Parent as System.Windows.Controls.ContextMenu;

        var listBox = (System.Windows.Controls.ListBox)(contextMenu.PlacementTarget as System.Windows.Controls.ListBox);
        if (listBox != null)
        {
            if (listBox.SelectedValue != null)
            {                
                string selectedAnchor = listBox.SelectedValue.ToString();

                string messageDel = OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl);
                // The name shown in the confirmation is read from the selected DataRowView using
                // cboAnchorName's DisplayMemberPath, not the side list's own display column.
                string name = (listBox.Items[listBox.SelectedIndex] as DataRowView)[cboAnchorName.DisplayMemberPath].ToString();
                // The prompt is used as a composite format string, so the anchor name replaces its
                // {0} placeholder.
                messageDel = string.Format(messageDel, name);

                // Unlike the other prompts in this code, the confirmation header is read from the
                // MTApplications prompt class.
                string headerDel = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
                if (MTMessageBox.Show(messageDel, headerDel, MessageBoxImage.Warning, MessageBoxButton.YesNo)
                    == MessageBoxResult.Yes)
                {
                    Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

                    // Selects every AnchorNames row belonging to the chosen standard. Each of
                    // those rows owns its own definitions and holes, which the loop removes.
                    string filter = astBase.GetAnchorsNameFilterCriteria(selectedAnchor, "", -1, "");
                    DataRow[] rows = AnchorNames.Select(filter);

                    foreach (DataRow row in rows)
                    {
                        // The id is read before row.Delete(), because a deleted row's current
                        // values can no longer be read.
                        int id = astBase.GetAnchorsNameCurrentID(row);
                        row.Delete();
                        //
                        // Delete anchor definition with the same id
                        //
                        filter = astBase.GetAnchorsDefinitionFilterCriteria(id);
                        // Definitions are linked to a name row by its id. They are marked deleted
                        // in AnchorDefinitions and are removed from storage only by the save
                        // below.
                        DataRow[] defRows = AnchorDefinitions.Select(filter);
                        foreach (DataRow anchDef in defRows)
                        {
                            anchDef.Delete();
                        }

                        //
                        // Delete anchor holes
                        //
                        astBase.deleteAnchorHoles(id);
                    }

                    //
                    // Update tables in database (through settings)
                    //
                    astBase.SaveAnchorsNameTable(AnchorNames);
                    // Both tables are saved only after the loop, so every marked deletion is
                    // written in one pass per table.
                    astBase.SaveAnchorsDefinitionTable(AnchorDefinitions);

                    //
                    // Delete in "Standards"
                    //
                    astBase.DeleteAnchorFromStandard(selectedAnchor);

                    // Rebuilds the unit-converted copy of the definitions in the current units, so
                    // it no longer holds the deleted rows.
                    AnchorDefinitionsConv = astBase.GetConvertedAnchorsDefinitionTable(MTUnits.Instance.Units);

                    LoadAnchors();

                    // Clears the anchor editor, because the anchor it may have shown no longer
                    // exists.
                    resetAnchorTab();

                    Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }
    }

    /// <summary>
    /// Duplicate anchor command
    /// </summary>
    private void mnuAnchorDupe_Click(object sender, RoutedEventArgs e)
    {
        // Duplicates the selected standard under a new name. This copies every name row, its
        // definitions and its holes.
        var contextMenu = ((System.Windows.Controls.MenuItem)sender).Parent as System.Windows.Controls.ContextMenu;

        var listBox = (System.Windows.Controls.ListBox)(contextMenu.PlacementTarget as System.Windows.Controls.ListBox);
        if (listBox != null)
        {
            if (listBox.SelectedValue != null)
            {
                InputDialog wndInput = new InputDialog();
                wndInput.Owner = System.Windows.Application.Current.MainWindow;
                wndInput.Title = OleDbReader.ReadPrompt(sNEWNAME, OleDbReader.PromptClass.MTControl);
                wndInput.NameLabel.Text = OleDbReader.ReadPrompt(sNAME, OleDbReader.PromptClass.MTControl);
                wndInput.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
                wndInput.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);

                if (wndInput.DoModal() == InputDialog.IDOK)
                {
                    string inputText = wndInput.InputName.Text.ToString();

                    // Rejects names with a single quote, because inputText is placed directly
                    // inside the quoted Select filters below.
                    if (inputText.Contains("'"))
                    {
                        string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                        string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                        MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                        return;
                    }

                    if (inputText != "")
                    {
                        // The wait cursor is set before the name checks, so each early return
                        // below restores the arrow cursor itself.
                        Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                        //
                        // Check in standards if name exists
                        //
                        string anchorStdCol, anchorStdColLoc;
                        // The same table that LoadAnchors binds. The first out column is the
                        // displayed one and the second is the selected value. The new name is
                        // checked against both.
                        DataTable table = astBase.getAnchorsStandard(out anchorStdCol, out anchorStdColLoc);
                        // Any existing row whose first column equals the new name blocks the
                        // duplicate. For example, typing an existing standard's displayed name
                        // stops here with the invalid-name error.
                        DataRow[] anchRows = table.Select(anchorStdCol + " = '" + inputText + "'");
                        if (anchRows.Length != 0)
                        {
                            string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                            string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                            MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                            return;
                        }
                        // Runs the same test against the second column, so a name matching either
                        // column is refused.
                        anchRows = table.Select(anchorStdColLoc + " = '" + inputText + "'");
                        if (anchRows.Length != 0)
                        {
                            string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                            string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                            MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                            return;
                        }

                        string standardAnchor = listBox.SelectedValue.ToString();
                        string filter = astBase.GetAnchorsNameFilterCriteria(standardAnchor, "", -1, "");
                        // Select returns a fixed array. Rows added to AnchorNames inside the loop
                        // therefore do not join this iteration.
                        DataRow[] rows = AnchorNames.Select(filter);

                        foreach (DataRow row in rows)
                        {
                            DataRow localRow = AnchorNames.NewRow();

                            // Computed on each pass after the previous copy was added to
                            // AnchorNames, so the table it inspects already holds the earlier
                            // copies.
                            int nextId = astBase.GetAnchorsNameNextID(AnchorNames);
                            int crtId = astBase.GetAnchorsNameCurrentID(row);

                            // ItemArray copies every column value from the source row. Only the
                            // standard name and the id are overwritten afterwards.
                            localRow.ItemArray = row.ItemArray;
                            astBase.ModifyAnchorStandard(localRow, inputText);
                            astBase.ModifyAnchorNameID(localRow, nextId);

                            AnchorNames.Rows.Add(localRow);
                            //
                            // Duplicate anchor definition with the same id
                            //
                            filter = astBase.GetAnchorsDefinitionFilterCriteria(crtId);
                            // Clones each definition of the source id. Each clone gets its own
                            // next definition id and is linked to the new name row through nextId,
                            // with author recorded.
                            DataRow[] defRows = AnchorDefinitions.Select(filter);
                            foreach (DataRow anchDef in defRows)
                            {
                                DataRow anchDefLoc = AnchorDefinitions.NewRow();
                                astBase.CopyAnchorsDefinitionRow(anchDefLoc, anchDef);
                                int nextIdDef = astBase.GetAnchorsDefinitionNextID(AnchorDefinitions);
                                astBase.SetIDsInDefinition(anchDefLoc, nextIdDef, nextId, author);
                                AnchorDefinitions.Rows.Add(anchDefLoc);
                            }

                            //
                            // Duplicate anchor holes
                            //
                            astBase.dupeAnchorHoles(crtId, nextId);
                        }

                        //
                        // Update tables in database (through settings)
                        //
                        astBase.AddAnchorToStandard(inputText, author);
                        astBase.SaveAnchorsNameTable(AnchorNames);
                        astBase.SaveAnchorsDefinitionTable(AnchorDefinitions);

                        // Rebuilds the converted definitions so they include the copied rows.
                        AnchorDefinitionsConv = astBase.GetConvertedAnchorsDefinitionTable(MTUnits.Instance.Units);

                        LoadAnchors();
                        // Rebinds the side list and loads the names of the new copy, so the user
                        // lands on the duplicate.
                        loadAnchorNames(inputText);

                        Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                    }
                }
            }                
        }
    }
    #endregion

    #region Privates

    /// <summary>
    /// Creates dynamic left side expanders
    /// </summary>
    private void loadSideBar()
    {
        //
        // Create expander for anchors
        //
        string name =  OleDbReader.ReadPrompt(sANCHOR, OleDbReader.PromptClass.MTControl);
        // Anchors, nuts and washers are added to RootStackPanel in that order, each as a styled
        // expander holding one ListBox.
        var GenExpander = CreateDynamicExpanderPanel(name);
        CreateExpanderListForAnchor(GenExpander);

        RootStackPanel.Items.Add(GenExpander);

        //
        // Create nuts expander
        //
        System.Windows.Controls.ContextMenu cm = createWasherNutMenu();
        name = astBase.getWashersOrNutName(NutType);

        GenExpander = CreateDynamicExpanderPanel(name);
        // The returned list is kept in NutListBox so btnApply_Click can rebind it after a save.
        NutListBox = CreateExpanderListForNutsWashers(GenExpander, NutType, cm);
        
        RootStackPanel.Items.Add(GenExpander);

        //
        // Create washer expander
        //
        name = astBase.getWashersOrNutName(WasherType);

        GenExpander = CreateDynamicExpanderPanel(name);
        // Kept in WasherListBox for the same reload in btnApply_Click.
        WasherListBox = CreateExpanderListForNutsWashers(GenExpander, WasherType, cm);
        
        RootStackPanel.Items.Add(GenExpander);
    }
    
    /// <summary>
    /// Creates expander
    /// </summary>
    /// <param name="name">expander's name</param>
    private System.Windows.Controls.Expander CreateDynamicExpanderPanel(string name)
    {
        Expander exp = new Expander();

        // The expander and header styles are looked up by key in the main window's resources, so
        // that window must already hold these keys.
        exp.Style = (Style)Application.Current.MainWindow.Resources["PreffSizesExpanderMaster"];

        // StackPanel used as the Expander's Header
        var hp = new StackPanel();
        hp.Orientation = Orientation.Horizontal;

        //
        // Create expander header
        //
        var img = new Image();
        img.Width = 14;
        img.Height = 14;
        var imgSource = new System.Windows.Media.Imaging.BitmapImage();

        // The header is a horizontal StackPanel whose only child is this TextBlock.
        var tb = new TextBlock();
        tb.Style = (Style)Application.Current.MainWindow.Resources["TextBlockPreffSizesMasterHeader"];
        tb.Text = name;
        hp.Children.Add(tb);

        exp.Header = hp;

        return exp;
    }

    /// <summary>
    /// Creates expander and listbox for anchors
    /// </summary>
    /// <param name="expander">expander object to be populated</param>
    private void CreateExpanderListForAnchor(Expander expander)
    {
        // AnchorListBox has to exist before LoadAnchors runs, because LoadAnchors binds its items
        // to this field.
        AnchorListBox = new System.Windows.Controls.ListBox();
        AnchorListBox.Style = (Style)Application.Current.MainWindow.Resources["ListBoxPreffSizes"];

        AnchorListBox.LostFocus += new RoutedEventHandler(listBox_LostFocus);
        AnchorListBox.SelectionChanged += new SelectionChangedEventHandler(listBox_SelectionChanged);

        // The "anchor" Tag sends selections from this list down the anchor branch of
        // listBox_SelectionChanged.
        AnchorListBox.Tag = "anchor";

        var contextMenu = createAnchorMenu();
        AnchorListBox.ContextMenu = contextMenu;
        
        LoadAnchors();

        expander.Content = AnchorListBox;
    }

    /// <summary>
    /// Creates expander and listbox for nuts and washers
    /// </summary>
    /// <param name="expander">expander object to be populated</param>
    /// <param name="WasherNutType">nut or washer type</param>
    private System.Windows.Controls.ListBox CreateExpanderListForNutsWashers(Expander expander,
        int WasherNutType, System.Windows.Controls.ContextMenu WasherNutContextMenu)
    {
        ListBox listBox = new ListBox();
        listBox.Style = (Style)Application.Current.MainWindow.Resources["ListBoxPreffSizes"];

        listBox.LostFocus += new RoutedEventHandler(listBox_LostFocus);
        listBox.SelectionChanged += new SelectionChangedEventHandler(listBox_SelectionChanged);

        // The numeric type is stored as a string Tag. listBox_SelectionChanged reads it back with
        // Convert.ToInt32, and any Tag other than "anchor" is treated as such a number.
        listBox.Tag = WasherNutType.ToString();

        LoadWashersNuts(WasherNutType, listBox);

        listBox.ContextMenu = WasherNutContextMenu;
        
        expander.Content = listBox;
        return listBox;
    }

    /// <summary>
    /// Occurs when left side selection is changed
    /// </summary>
    private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Shared by all three side lists. The list's Tag decides which editor tab is loaded.
        System.Windows.Controls.ListBox listBox = e.Source as System.Windows.Controls.ListBox;

        if (listBox != null)
        {
            string type = (string)listBox.Tag;

            // A null SelectedValue arrives when listBox_LostFocus clears the selection; that
            // change is ignored.
            if (listBox.SelectedValue != null)
            {
                if (type == "anchor")
                {
                    // Marks the anchor tab as editing an existing standard rather than a new one.
                    IsNewAnchor = false;

                    loadAnchorNames(listBox.SelectedValue.ToString());

                    AnchorTab.IsSelected = true;

                    AnchorTab.Tag = type;

                    ExportFullButton.IsEnabled = true;
                    ExportSingleButton.IsEnabled = true;
                }
                else
                {
                    // The selected value is the id column that LoadWashersNuts set as
                    // SelectedValuePath. It is passed as the key that LoadNutsWashersType looks
                    // up.
                    LoadNutsWashersType(listBox.SelectedValue.ToString(), Convert.ToInt32(type));
                    WasherNutTab.IsSelected = true;

                    WasherNutTab.Tag = type;


                    ExportFullButton.IsEnabled = false;
                    ExportSingleButton.IsEnabled = false;

                    //
                    // If type = WasherType we show the washer image, otherwise the nut image
                    //

                    if (Convert.ToInt32(type) == WasherType)
                        imgWN.Source = (System.Windows.Media.ImageSource)Application.Current.MainWindow.Resources["IMG_AE_WASHER"];
                    else
                        imgWN.Source = (System.Windows.Media.ImageSource)Application.Current.MainWindow.Resources["IMG_AE_NUT"];
                }
            }
        }
    }

    /// <summary>
    /// Occurs when listbox is lost focus
    /// </summary>
    private void listBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // Clearing the selection means that clicking the same entry again raises SelectionChanged
        // and reloads its editor. Without this, reselecting the current item would do nothing.
        System.Windows.Controls.ListBox listBox = sender as System.Windows.Controls.ListBox;
        if (listBox != null)
        {
            listBox.SelectedItem = null;
        }
    }

    /// <summary>
    /// Load candidates for left side expanders
    /// </summary>
    /// <param name="type">nut or washer</param>
    /// <param name="listBox">listbox to be populated</param>
    private void LoadWashersNuts(int type, System.Windows.Controls.ListBox listBox)
    {
        string idColumn, nameColumn;
        // When the table is null, the list keeps whatever it was bound to before.
        DataTable table = astBase.getWashersOrNutTable(type, out idColumn, out nameColumn);

        if (table != null)
        {
            // The list shows the name column in ascending order and returns the id column as its
            // selected value.
            table.DefaultView.Sort = nameColumn + " ASC";

            listBox.ItemsSource = table.DefaultView;
            listBox.DisplayMemberPath = nameColumn;
            listBox.SelectedValuePath = idColumn;
        }
    }

    /// <summary>
    /// Load anchors in left side
    /// </summary>
    private void LoadAnchors()
    {
        string idColumn, nameColumn;
        // Sorts and displays by the first out column and returns the second as the selected value.
        // The anchor handlers read that second column through SelectedValue.
        DataTable table = astBase.getAnchorsStandard(out idColumn, out nameColumn);

        if (table != null)
        {
            table.DefaultView.Sort = idColumn + " ASC";

            AnchorListBox.ItemsSource = table.DefaultView;
            AnchorListBox.DisplayMemberPath = idColumn;
            AnchorListBox.SelectedValuePath = nameColumn;
        }
    }

    /// <summary>
    /// Load type specific parameters in textboxes
    /// </summary>
    /// <param name="key">washer/nut name</param>
    /// <param name="type">nut or washer</param>
    private void LoadNutsWashersType(string key, int type)
    {
        string idColumn, nameColumn;
        // The out parameters are taken in the opposite order from LoadWashersNuts, so here the id
        // column is displayed and the name column is the value; the key from the side list is an
        // id, so it is found in the view sorted by the displayed column.
        DataTable table = astBase.getWashersOrNutTable(type, out nameColumn, out idColumn);

        if (table != null)
        {
            table.DefaultView.Sort = nameColumn + " ASC";

            cboWNTypes.ItemsSource = table.DefaultView;
            cboWNTypes.DisplayMemberPath = nameColumn;
            cboWNTypes.SelectedValuePath = idColumn;

            // DataView.Find searches the view's sort column and returns the matching row index, or
            // -1 when there is no match. A -1 assigned to SelectedIndex leaves the combo with no
            // selection.
            cboWNTypes.SelectedIndex = table.DefaultView.Find(key);
        }
    }

    /// <summary>
    /// Load grades in WNTypes combobox
    /// </summary>
    /// <param name="cb">comobox in which to load grades</param>
    private void LoadGrade(System.Windows.Controls.ComboBox cb)
    {
        string nIDCol, nNameCol;
        // Same binding pattern as LoadWashersNuts: sorted and shown by name, with the id as the
        // value. A null table leaves the combo unchanged.
        DataTable table = astBase.getGrades(out nIDCol, out nNameCol);

        if (table != null)
        {
            table.DefaultView.Sort = nNameCol + " ASC";

            cb.ItemsSource = table.DefaultView;
            cb.DisplayMemberPath = nNameCol;
            cb.SelectedValuePath = nIDCol;
        }
    }

    /// <summary>
    /// Load sets in WNTypes combobox
    /// </summary>
    /// <param name="cb">combobox in which to load sets</param>
    private void LoadSets(System.Windows.Controls.ComboBox cb)
    {
        string nIDCol, nNameCol;
        // Binds the sets the same way, by name for display and id for value.
        DataTable table = astBase.getSetsNames(out nIDCol, out nNameCol);

        if (table != null)
        {
            table.DefaultView.Sort = nNameCol + " ASC";

            cb.ItemsSource = table.DefaultView;
            cb.DisplayMemberPath = nNameCol;
            cb.SelectedValuePath = nIDCol;
        }
    }

    /// <summary>
    /// Load sources in WNTypes combobox
    /// </summary>
    /// <param name="cb">cimobox in which to load sources</param>
    private void LoadSources(System.Windows.Controls.ComboBox cb)
    {
        string nIDCol, nNameCol;
        // Binds the sources the same way, by name for display and id for value.
        DataTable table = astBase.getSources(out nIDCol, out nNameCol);
        
        if (table != null)
        {
            table.DefaultView.Sort = nNameCol + " ASC";

            cb.ItemsSource = table.DefaultView;
            cb.DisplayMemberPath = nNameCol;
            cb.SelectedValuePath = nIDCol;
        }
    }

    /// <summary>
    /// Load diameters
    /// </summary>
    private void LoadDiameters(System.Windows.Controls.ComboBox cb)
    {
        string idColumn, nameColumn;
        DataTable table = astBase.getDiameters(out idColumn, out nameColumn);

        if (table != null)
        {
            // Adds a string "Display" column, so each diameter can be shown in the current units
            // while its stored number stays untouched.
            var nameDataColumn = new DataColumn();
            nameDataColumn.DataType = Type.GetType("System.String");
            nameColumn = "Display";
            nameDataColumn.ColumnName = nameColumn;
            
            table.Columns.Add(nameDataColumn);

            //
            // Convert to current units
            //
            foreach (DataRow row in table.Rows)
            {
                double val = Utilities.ConvertToDouble(row[idColumn]);
                // Formats the stored number as a linear length without tolerance in the user's
                // current units. The result is written into the new Display column of the same
                // row.
                string value = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kLinearNoTol).GetDisplayString(val, false, false, false, false, ' ', false, false);
                row[nameColumn] = value;
            }

            // Sorting and SelectedValue stay on the raw numeric column.
            // cboWNDiameter.SelectedValue in btnApply_Click is therefore the stored number, not
            // the displayed text.
            table.DefaultView.Sort = idColumn + " ASC";

            cb.ItemsSource = table.DefaultView;
            cb.DisplayMemberPath = nameColumn;
            cb.SelectedValuePath = idColumn;
        }
    }

    #endregion

    /// <summary>
    /// Apply settings command
    /// </summary>
    private void btnApply_Click(object sender, RoutedEventArgs e)
    {
        // Any exception in the body is logged and the cursor is reset, without showing a message
        // to the user.
        try
        {
            //
            // Verify input text
            //
            string setType = "";
            // Takes the combo's Text, which is the displayed or typed type name rather than a
            // SelectedValue.
            setType = cboWNTypes.Text.ToString();

            string grade = "";
            if (cboWNGrade.SelectedIndex != -1)
            {
                grade = cboWNGrade.SelectedValue.ToString();
            }
                
            // -1 marks "no diameter chosen" for the check below.
            double dia = -1;
            if (cboWNDiameter.SelectedIndex != -1)
            {
                dia = Utilities.ConvertToDouble(cboWNDiameter.SelectedValue);
            }

            string source = "";
            if (cboWNSource.SelectedIndex != -1)
            {
                source = cboWNSource.SelectedValue.ToString();
            }
                
            if (setType == "")
            {
                string msg = OleDbReader.ReadPrompt(sINVALIDTYPE, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                return;
            }

            if (grade == "")
            {
                string msg = OleDbReader.ReadPrompt(sINVALIDGRADE, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                return;
            }

            // Only a missing selection (-1) is caught here. A selected diameter of 0 passes this
            // check and is then rejected by the dia > 0 test further down.
            if (dia < 0)
            {
                string msg = OleDbReader.ReadPrompt(sINVALIDDIAMETER, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                return;
            }
            // These text checks test only for emptiness. Parsing happens later: a non-integer
            // corner count makes Convert.ToInt32 throw, and the catch block logs it and restores
            // the cursor.
            if (txtA.Text == "")
            {
                string msg = OleDbReader.ReadPrompt(sINVALIDA, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                return;
            }

            if (txtB.Text == "")
            {
                string msg = OleDbReader.ReadPrompt(sINVALIDB, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                return;
            }

            if (source == "")
            {
                string msg = OleDbReader.ReadPrompt(sINVALIDSOURCE, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                return;
            }

            if (txtWeight.Text == "")
            {
                string msg = OleDbReader.ReadPrompt(sINVALIDWEIGHT, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                return;
            }

            if (txtCorners.Text == "")
            {
                string msg = OleDbReader.ReadPrompt(sINVALIDNUMCORNERS, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
                return;
            }

            // Since setType and grade are already known to be non-empty, only dia == 0 can reach
            // the else branch. For example, a selected diameter of 0 shows the generic invalid
            // message.
            if (setType != "" && grade != "" && dia > 0)
            {
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

                double aDouble = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kLinearNoTol).GetDoubleValue(txtA.Text);
                double bDouble = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kLinearNoTol).GetDoubleValue(txtB.Text);
                // The weight-per-length text is converted from the current units and then divided
                // by 1000 before it is stored.
                double weight = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kWeightPerLen).GetDoubleValue(txtWeight.Text) / 1000;
                int corners = Convert.ToInt32(txtCorners.Text);
                string partName = txtWNPartName.Text;

                // The Tag was set in listBox_SelectionChanged to the picked list's numeric type
                // string.
                int type = Convert.ToInt32(WasherNutTab.Tag);

                // The part name is checked after the wait cursor is set, so this branch restores
                // the arrow cursor before showing the error.
                if (partName == "")
                {
                    Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                    string partMsg = OleDbReader.ReadPrompt(sINVALIDPARTNAME, OleDbReader.PromptClass.MTControl);
                    string partHeader = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                    MTMessageBox.Show(partMsg, partHeader, MessageBoxImage.Error);
                    return;
                }

                //
                // Check if record exist 
                //
                string filter = astBase.CreateSearchParameters4SetNutsBolts(setType, grade, dia);

                // If several rows match, only the first one is overwritten.
                DataRow[] row = NutsWashersTable.Select(filter);

                //
                // Create new row
                //
                if (row.Length == 0)
                {
                    DataRow localRow = NutsWashersTable.NewRow();

                    // The same astBase call fills the new row here and overwrites the matched row
                    // in the else branch. Only a new row is added to the table afterwards.
                    astBase.CreateSetNutsBoltsRow(localRow,
                        setType,
                        grade,
                        dia,
                        bDouble,
                        corners,
                        aDouble,
                        partName,
                        weight,
                        author,
                        source,
                        type);

                    NutsWashersTable.Rows.Add(localRow);
                }
                else
                {
                    //
                    // Update existing row
                    //
                    DataRow localRow = row[0];

                    astBase.CreateSetNutsBoltsRow(localRow,
                        setType,
                        grade,
                        dia,
                        bDouble,
                        corners,
                        aDouble,
                        partName,
                        weight,
                        author,
                        source,
                        type);
                }

                //
                // Update database
                //
                astBase.SaveSetNutsBoltsTable(NutsWashersTable);

                //
                // Load washer sets in left expander
                //
                LoadNutsWashersType(setType, type);

                // Reloads the side list that matches the edited type, so new sets appear in the
                // correct expander.
                int nwType = Convert.ToInt32(WasherNutTab.Tag);
                if (nwType == WasherType)
                    LoadWashersNuts(nwType, WasherListBox);
                else
                    LoadWashersNuts(nwType, NutListBox);

                // The type is set first, because changing the type selection runs WNTypeChange
                // through cboWNTypes_SelectionChanged. Grade and diameter are selected after that,
                // with the grade list rebound before its value is restored.
                cboWNTypes.SelectedValue = setType;
                LoadGrade(cboWNGrade);
                cboWNGrade.SelectedValue = grade;
                cboWNDiameter.SelectedValue = dia;
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            else
            {
                // Reached only when the diameter is exactly 0, as traced above.
                string msg = OleDbReader.ReadPrompt(sINVALID, OleDbReader.PromptClass.MTControl);
                string header = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                MTMessageBox.Show(msg, header, MessageBoxImage.Error);
            }
        }
        catch (Exception exception)
        {
            Utilities.LogException(exception);
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }

    /// <summary>
    /// WN type selection changed
    /// </summary>
    private void cboWNTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        WNTypeChange();
        // Marks the routed SelectionChanged as handled, so ancestor elements' SelectionChanged
        // handlers do not run for it.
        e.Handled = true;
    }
}
