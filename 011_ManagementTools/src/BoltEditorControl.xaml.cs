/*
 * Runs the side bar and context menus of the bolt, nut and washer editor. It builds expanders
 * whose lists are bound to tables from astBase, and when a list item is picked it fills either the
 * bolt tab or the washer/nut tab. Delete, rename and duplicate actions change the Bolts and
 * BoltSettings tables in memory, save them through astBase, update the bolt standard and reload
 * the bolt list. Context menu handlers find the list they act on through the menu's
 * PlacementTarget, and each list's Tag says what it holds: "bolt" or a washer/nut type number. The
 * combo box loaders share one pattern: fetch a table with its id and name columns, sort its
 * default view and bind the combo to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using MTUtilities;
using System.Data;

using MTControls;
using MTUtilities.Forms;
using MTUtilities.Parameters;
using MTUtilities.Messages;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for WindowBE.xaml
    /// </summary>
    public partial class WindowBE : UserControl
    {
        #region WasherNut methods

        /// <summary>
        /// Deletes the washer or nut selected in the list that opened the shared context menu,
        /// after a yes/no confirmation that shows its key. Every matching row in NutsWashersTable
        /// is deleted and the table is saved. The list is then reloaded for its type and the
        /// washer/nut tab is cleared.
        /// </summary>
        private void mnuWNDelete_Click(System.Object sender, RoutedEventArgs e)
        {
            // The nut and washer lists share one context menu, so PlacementTarget is the only way
            // to tell which of them was right-clicked.
            ListBox listBox = (ListBox)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;

            if ( listBox != null && listBox.SelectedValue != null)
            {
                string key = listBox.SelectedValue.ToString();

                if (MTMessageBox.Show(string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), key), "Confirmation", MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                    string filter = astBase.GetSetNutsBoltsFilterCriteria(key, "", -1);

                    // Select returns an array of rows, so deleting inside the loop does not change
                    // the sequence being walked. Deleted rows stay in the table marked Deleted
                    // until the save, except rows added since the last accept, which
                    // DataRow.Delete removes at once.
                    foreach (DataRow row in NutsWashersTable.Select(filter))
                    {
                        row.Delete();
                    }

                    astBase.SaveSetNutsBoltsTable(NutsWashersTable);

                    // The list's Tag holds the washer/nut type number as a string, set when the
                    // list was built, which lets this one handler serve both lists.
                    int type = System.Convert.ToInt32(listBox.Tag);
                    LoadWashersNuts(type, listBox);

                    // The tab is cleared afterwards so it no longer shows the fields of the
                    // deleted entry.
                    resetWNTab();

                    Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }

        }

        #endregion

        #region Forms helper methods

        /// <summary>
        /// Reset the fields of the washer and nut tab
        /// </summary>
        private void resetWNTab()
        {
            cboWNTypes.SelectedIndex = -1;
            cboWNGrade.SelectedIndex = -1;
            cboWNDiameter.SelectedIndex = -1;
            // The source combo is cleared through its value instead of its index. It ends up on an
            // entry whose value is -1 if one exists, and with no selection otherwise.
            cboWNSource.SelectedValue = -1;
            txtWNPartName.Text = "";
            txtA.Text = "";
            txtB.Text = "";
            txtCorners.Text = "";
            txtWeight.Text = "";
        }

        /// <summary>
        /// Reset the fields of the bolt tab
        /// </summary>
        private void resetBoltTab()
        {
            cboBoltName.SelectedIndex = -1;
            cboBoltGrade.SelectedIndex = -1;
            cboBoltDiameter.SelectedIndex = -1;
            cboBoltSource.SelectedValue = -1;
            cboSetName.SelectedIndex = -1;
        }

        #endregion

        #region Side Menu 

        /// <summary>
        /// Create the bolt context menu
        /// </summary>
        private ContextMenu createBoltMenu()
        {
            // Builds the bolt list's context menu. Each header is a prompt text read through
            // OleDbReader, and each item is wired to one of the bolt handlers below.
            ContextMenu ctxMenu = new ContextMenu();

            //create the menus
            MenuItem mnuNew = new MenuItem();
            mnuNew.Header = OleDbReader.ReadPrompt(sMENUNEW, OleDbReader.PromptClass.MTControl);
            mnuNew.Click += mnuBoltAdd_Click;

            MenuItem mnuDupe = new MenuItem();
            mnuDupe.Header = OleDbReader.ReadPrompt(sDUPLICATE, OleDbReader.PromptClass.MTControl);
            mnuDupe.Click += mnuBoltDupe_Click;

            MenuItem mnuRename = new MenuItem();
            mnuRename.Header = OleDbReader.ReadPrompt(sRENAME, OleDbReader.PromptClass.MTControl);
            mnuRename.Click += mnuBoltRename_Click;

            MenuItem mnuDelete = new MenuItem();
            mnuDelete.Header = OleDbReader.ReadPrompt(sDELETE, OleDbReader.PromptClass.MTControl);
            mnuDelete.Click += mnuBoltDelete_Click;


            // add the menus
            ctxMenu.Items.Add(mnuNew);
            // The items appear as New, Rename, Duplicate, Delete, which is the order they are
            // added here, not the order they are created above.
            ctxMenu.Items.Add(mnuRename);
            ctxMenu.Items.Add(mnuDupe);
            ctxMenu.Items.Add(mnuDelete);

            return ctxMenu;
        }

        #endregion

        #region Export-Import button methods

        /// <summary>
        /// The full and single export buttons pass true and false to saveExportDB.
        /// listBox_SelectionChanged enables both only while a bolt is selected and disables them
        /// when a nut or washer is picked.
        /// </summary>
        private void ExportFullButton_Click(object sender, RoutedEventArgs e)
        {           
            saveExportDB(true);
        }

        private void ExportSingleButton_Click(object sender, RoutedEventArgs e)
        {
            saveExportDB(false);
        }

        /// <summary>
        /// Import goes straight to openExportDB, with no check of the current selection.
        /// </summary>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            openExportDB();
        }

        #endregion

        #region Bolt menu items methods


        /// <summary>
        /// Prepares the bolt tab for a new entry by clearing its combos and selecting the tab. The
        /// tab's Tag is set to "bolt", the same tag the bolt list carries.
        /// </summary>
        private void mnuBoltAdd_Click(System.Object sender, RoutedEventArgs e)
        {
            // switch to bolt tab
            resetBoltTab();
            BoltTab.IsSelected = true;
            BoltTab.Tag = "bolt";
       }

        /// <summary>
        /// Bolt's rename menu
        /// </summary>
        private void mnuBoltRename_Click(System.Object sender, RoutedEventArgs e)
        {
            // Renames the selected bolt after asking for a new name. The name is refused with an
            // error if it contains a single quote or matches an existing entry in Bolts. An empty
            // name or a cancelled dialog does nothing.
            ListBox listBox = (ListBox)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
            if ( listBox != null && listBox.SelectedValue != null)
            {
                InputDialog inputDialog = new InputDialog();    

                inputDialog.Owner = Application.Current.MainWindow;
                inputDialog.Title = OleDbReader.ReadPrompt(sNEWNAME, OleDbReader.PromptClass.MTControl);
                inputDialog.NameLabel.Text = OleDbReader.ReadPrompt(sNAME, OleDbReader.PromptClass.MTControl);
                inputDialog.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
                inputDialog.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);

                if (inputDialog.DoModal() == (int)InputDialog.IDOK)
                {
                    string newName = inputDialog.InputName.Text.ToString();

                    // The quote check runs before the name is used to build any filter expression
                    // below.
                    if (newName.Contains("'"))
                    {
                        string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                        MTMessageBox.Show(msg, caption, MessageBoxImage.Error);
                        return;
                    }
                    
                    if ( ! string.IsNullOrEmpty( newName ) )
                    {
                        string boltFilter = astBase.GetSetOfBoltsFilterCriteria(newName, "", -1, "");

                        // Any matching row means the name is already taken, so the rename is
                        // refused.
                        if (Bolts.Select(boltFilter).Length != 0)
                        {
                            string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                            string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                            MTMessageBox.Show(msg, caption, MessageBoxImage.Error);
                            return;
                        }

                        // The bolt list's selected value is the current bolt's key, taken from the
                        // column that LoadBolts binds as its SelectedValuePath.
                        string boltName = listBox.SelectedValue.ToString();  
                        astBase.RenameBoltFromStandard( boltName , newName);

                        // The list is reloaded so it shows the new name. loadBoltNames then gets
                        // the new name, the same call the selection handler makes with a selected
                        // bolt's key.
                        LoadBolts();
                        loadBoltNames(newName);
                    }
                }
            }


        }

        /// <summary>
        /// Bolt's delete menu
        /// </summary>
        private void mnuBoltDelete_Click(System.Object sender, RoutedEventArgs e)
        {
            // Deletes the selected bolt after confirmation: its rows in Bolts and BoltSettings,
            // its grips and holes, and its entry in the bolt standard. Both tables are saved
            // before the standard entry is removed.
            ListBox listBox = (ListBox)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
            if ( listBox != null && listBox.SelectedValue != null)
            {
                string key = listBox.SelectedValue.ToString();
                string msg = OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl);
                // The confirmation shows the bolt's display name, read from the selected row using
                // the column the bolt name combo displays. The deletion itself uses the key.
                string boltName = (listBox.Items[listBox.SelectedIndex] as DataRowView)[cboBoltName.DisplayMemberPath].ToString();
                
                if (MTMessageBox.Show(string.Format(msg, boltName), "Confirmation", MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

                    // delete from Bolts
                    string boltFilter = astBase.GetSetOfBoltsFilterCriteria(key, "", -1, "");

                    // Select returns a fixed array, so rows can be deleted while looping over it.
                    foreach (DataRow row in Bolts.Select(boltFilter))
                    {
                        row.Delete();
                    }

                    //  delete from BoltSettings
                    string boltSetFilter = astBase.GetSetBoltsFilterCriteria(key, "", -1);
                    foreach (DataRow row in BoltSettings.Select(boltSetFilter))
                    {
                        row.Delete();
                    }
                    astBase.deleteGripsAndHoles(key, "", -1, "");
                    //  saving the tables
                    astBase.SaveSetOfBoltsTable(Bolts);
                    astBase.SaveSetBoltsTable(BoltSettings);

                    astBase.DeleteBoltFromStandard(key);
                    // The unit-converted copy of the bolt settings is rebuilt after the save, so
                    // it no longer holds the deleted bolt's rows.
                    BoltSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);
 
                    // update lstBox
                    LoadBolts();
                    resetBoltTab();

                    Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }

        }


        /// <summary>
        /// Bolt duplicate 
        /// </summary>
        private void mnuBoltDupe_Click(System.Object sender, RoutedEventArgs e)
        {
            // Duplicates the selected bolt under a new name. The name must not contain a single
            // quote, must not match an existing entry in Bolts, and must be at most 32 characters;
            // an empty name or a cancel does nothing. The copy covers the Bolts rows, the
            // BoltSettings rows, the grips and holes, and an entry in the bolt standard.
            ListBox listBox = (ListBox)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
            if ( listBox != null && listBox.SelectedValue != null)
            {
                InputDialog inputDialog = new InputDialog();

                inputDialog.Owner = Application.Current.MainWindow;
                inputDialog.Title = OleDbReader.ReadPrompt(sNEWNAME, OleDbReader.PromptClass.MTControl);
                inputDialog.NameLabel.Text = OleDbReader.ReadPrompt(sNAME, OleDbReader.PromptClass.MTControl);
                inputDialog.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
                inputDialog.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);

                if (inputDialog.DoModal() == (int)InputDialog.IDOK)
                {
                    string newName = inputDialog.InputName.Text.ToString();

                    if (newName.Contains("'"))
                    {
                        string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                        MTMessageBox.Show(msg, caption, MessageBoxImage.Error);
                        return;
                    }
                    

                    if (!string.IsNullOrEmpty(newName))
                    {
                        string boltFilter = astBase.GetSetOfBoltsFilterCriteria(newName, "", -1, "");

                        // checks for Name pecularities
                        if (Bolts.Select(boltFilter).Length != 0)
                        {
                            string msg = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                            string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                            MTMessageBox.Show(msg, caption, MessageBoxImage.Error);
                            return;
                        }
                        // Example: a 32-character name passes, while a 33-character name is
                        // refused with the name-error prompt.
                        if (newName.Length > 32)
                        {
                            string msg = OleDbReader.ReadPrompt(sNAMEERROR, OleDbReader.PromptClass.MTControl);
                            string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                            MTMessageBox.Show(msg, caption, MessageBoxImage.Error);
                            return;
                        }

                       
                        // The wait cursor is set only after every name check has passed, so the
                        // early returns above leave the cursor unchanged.
                        Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

                        //Copy the Bolt data
                        string key = listBox.SelectedValue.ToString();
                        string boltfilter = astBase.GetSetOfBoltsFilterCriteria(key, "", -1, "");
       
                        
                        // Each source row is copied value by value and renamed through
                        // ModifyBoltStandard before it is added. The table therefore never holds
                        // the copy under the source's name.
                        foreach (DataRow row in Bolts.Select(boltfilter))
                        {
                            DataRow newRow = Bolts.NewRow();
                            newRow.ItemArray = row.ItemArray;
                            astBase.ModifyBoltStandard(newRow, newName);
                            Bolts.Rows.Add(newRow);
                        }
                        
                        // Copy the BoltSettings data
                        string boltSetFilter = astBase.GetSetBoltsFilterCriteria(key, "", -1);
                        
                        foreach (DataRow row in BoltSettings.Select(boltSetFilter))
                        {
                            DataRow newRow = BoltSettings.NewRow();
                            // BoltSettings rows are copied through CopySetBoltsRow, not through
                            // ItemArray as the Bolts rows above are.
                            astBase.CopySetBoltsRow(newRow, row);
                            astBase.ModifyBoltStandard(newRow, newName);
                            BoltSettings.Rows.Add(newRow);

                        }
                        
                        // Copy the Threads and Holes data
                        astBase.dupeAndSaveGripsAndHoles(key, "", -1, "", newName, "", -1, "");


                        // saving the tables
                        astBase.SaveSetOfBoltsTable(Bolts);
                        astBase.SaveSetBoltsTable(BoltSettings);
                        
                        // add the bolt to the standard
                        string bundleName = "";
                        // The new bolt joins the same standard set as its source. When the source
                        // has no standard entry, the bundle name stays empty.
                        var boltStandard = astBase.GetBoltFromStandard(key);

                        if (boltStandard.Rows.Count > 0)
                        {
                            bundleName = boltStandard.Rows[0]["StandardSet"].ToString();
                        }
                        // The new bolt's auto-length flag comes from the current checkbox state,
                        // not from the source row.
                        astBase.AddBoltToStandard(newName, author, chkAutoLength.IsChecked.Value, bundleName);
                        BoltSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);
 
                        // update lstBox
                        LoadBolts();
                        // As after a rename, the list is reloaded and loadBoltNames is given the
                        // new name.
                        loadBoltNames(newName);

                        Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                    }
                }
            }
        }

        #endregion

        #region List controls methods

        /// <summary>
        /// create the side menu expanders and their content lists
        /// </summary>
        private void loadSideBar()
        {
 
            //create bolt list
            string boltTabName = OleDbReader.ReadPrompt(sBOLT, OleDbReader.PromptClass.MTControl);

            // The bolt expander is added first and the nut and washer expanders after it, which
            // fixes their order in RootStackPanel.
            Expander BoltExpander = CreateDynamicExpanderPanel(boltTabName);
            CreateExpanderListForBolt(BoltExpander);
            RootStackPanel.Items.Add(BoltExpander);

            // One context menu instance is shared by the nut and washer lists. Its handlers tell
            // the two apart through PlacementTarget and the list's Tag.
            ContextMenu WasherNutContextMenu = createWasherNutMenu();

            //Create Nut and WasherList

            // Nut,
            string name = astBase.getWashersOrNutName(NutType);
            // The nut and washer headers come from astBase by type, while the bolt header comes
            // from a prompt.
            Expander NutExpander = CreateDynamicExpanderPanel(name);
            // The returned lists are kept in NutListBox and WasherListBox.
            NutListBox = CreateExpanderListForNutsWashers(NutExpander, NutType, WasherNutContextMenu);
            RootStackPanel.Items.Add(NutExpander);

            // Washer
            name = astBase.getWashersOrNutName(WasherType);
            Expander WasherExpander = CreateDynamicExpanderPanel(name);
            WasherListBox = CreateExpanderListForNutsWashers(WasherExpander,WasherType, WasherNutContextMenu);
            RootStackPanel.Items.Add(WasherExpander);

        }

        /// <summary>
        /// create the expander based on a template
        /// </summary>
        /// <param name="name"></param>
        private Expander CreateDynamicExpanderPanel(string name)
        {
            // Builds an expander whose header is a horizontal StackPanel holding one TextBlock
            // with the given text. Both styles are looked up by key in the main window's
            // resources.
            Expander ItemExpander = new Expander();
            ItemExpander.Style = (Style)Application.Current.MainWindow.Resources["PreffSizesExpanderMaster"];


            StackPanel stkPaneExpanderTitle = new StackPanel();
            stkPaneExpanderTitle.Orientation = System.Windows.Controls.Orientation.Horizontal;
            
            TextBlock expanderText = new TextBlock();
            expanderText.Style = (Style)Application.Current.MainWindow.Resources["TextBlockPreffSizesMasterHeader"];
            expanderText.Text = name;
            
            stkPaneExpanderTitle.Children.Add(expanderText);        
            
            ItemExpander.Header = stkPaneExpanderTitle;

            return ItemExpander;
        }

        /// <summary>
        /// create the list for bolt expander based on template
        /// </summary>
        /// <param name="expander"></param>
        private void CreateExpanderListForBolt(Expander expander)
        {
            // BoltListBox is assigned before LoadBolts is called, because LoadBolts binds that
            // field rather than a list passed to it.
            BoltListBox = new ListBox();

            BoltListBox.Style = (Style)Application.Current.MainWindow.Resources["ListBoxPreffSizes"];
            BoltListBox.LostFocus += listBox_LostFocus;
            BoltListBox.SelectionChanged += listBox_SelectionChanged;
            // listBox_SelectionChanged checks for the "bolt" tag to take the bolt path instead of
            // the washer/nut path.
            BoltListBox.Tag = "bolt";

            //  and the context menu
            ContextMenu BoltContextMenu = createBoltMenu();
            BoltListBox.ContextMenu = BoltContextMenu;

            // Load the bolts
            LoadBolts();

            expander.Content = BoltListBox;
        }

        /// <summary>
        /// create the lists for nuts and washers based on template
        /// </summary>
        /// <param name="expander"></param>
        /// <param name="WasherNutType"></param>
        /// <param name="WasherNutContextMenu"></param>
        private ListBox? CreateExpanderListForNutsWashers(Expander expander, int WasherNutType, ContextMenu WasherNutContextMenu)
        {
            // Builds a nut or washer list, loads it for the given type and returns it. The type is
            // stored in Tag as a string, and listBox_SelectionChanged and the delete handler
            // convert it back to an int.
            ListBox wnListBox = new ListBox();

            wnListBox.Style = (Style)Application.Current.MainWindow.Resources["ListBoxPreffSizes"];

            wnListBox.LostFocus += listBox_LostFocus;
            wnListBox.SelectionChanged += listBox_SelectionChanged;
            wnListBox.Tag = WasherNutType.ToString();

            // Load the nuts or washers
            LoadWashersNuts(WasherNutType, wnListBox);

            //  and the context menu
            wnListBox.ContextMenu = WasherNutContextMenu;

            expander.Content = wnListBox;

            return wnListBox;
        }

        /// <summary>
        /// selecting an item in a list triggers edit mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBox_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Fills the editing tab for the picked item. A bolt loads the bolt tab, enables export
            // and sets the auto-length box from its row. A nut or washer loads the type combo,
            // shows the matching image and disables export. A null SelectedValue, as after
            // listBox_LostFocus clears the selection, changes nothing.
            ListBox listBox = (ListBox)e.Source;
            if ( listBox != null)
            {
                string tagValue = (string)listBox.Tag;
                if (listBox.SelectedValue != null)
                {
                    // special case for bolts
                    if (tagValue == "bolt")
                    {
                        IsNewBolt = false;
                        loadBoltNames(listBox.SelectedValue.ToString()!);
                        BoltTab.IsSelected = true;
                        BoltTab.Tag = tagValue;
                        ExportFullButton.IsEnabled = true;
                        ExportSingleButton.IsEnabled = true;

                        // The auto-length flag is read from the selected DataRowView under the
                        // column name astBase reports, so the checkbox follows this bolt's stored
                        // value.
                        var row = listBox.Items[listBox.SelectedIndex] as DataRowView;
                        var pName = astBase.GetBoltAutoCalcColName();
                        bool isChecked = System.Convert.ToBoolean(row[(string)pName]);
                        chkAutoLength.IsChecked = isChecked;

                        return;
                    }

                    // The tag is parsed as an int here, so every list not tagged "bolt" must carry
                    // a numeric tag.
                    LoadNutsWashersType(listBox.SelectedValue.ToString()!, System.Convert.ToInt32(tagValue));
                    WasherNutTab.IsSelected = true;
                    WasherNutTab.Tag = tagValue;
                    ExportFullButton.IsEnabled = false;
                    ExportSingleButton.IsEnabled = false;

                    // Only WasherType shows the washer image; any other type shows the nut image.
                    if (System.Convert.ToInt32(tagValue) == WasherType)
                    {
                        imgWN.Source = (System.Windows.Media.ImageSource)Application.Current.MainWindow.Resources["IMG_AE_WASHER"];
                    }
                    else
                    {
                        imgWN.Source = (System.Windows.Media.ImageSource)Application.Current.MainWindow.Resources["IMG_AE_NUT"];
                    }
                }
            }
        }

        /// <summary>
        /// unselect item from list if it looses focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the selection on focus loss means that picking the same entry later raises
            // SelectionChanged again and reloads the tab. That event fires only when the selection
            // changes.
            ListBox currentListBox = (ListBox)sender;
            if (currentListBox != null)
            {
                currentListBox.SelectedItem = null;
            }
        }

        /// <summary>
        /// Loading a washers / nuts list
        /// </summary>
        /// <param name="type"></param>
        /// <param name="listBox"></param>
        private void LoadWashersNuts(int type, ListBox listBox)
        {
            // Binds a nut or washer list to the table for the given type. The list is shown and
            // sorted ascending by the name column and keyed by the id column. A null table leaves
            // the list as it was.
            string endIdColumn, endNameColumn;
            DataTable? table = astBase.getWashersOrNutTable(type, out endIdColumn, out endNameColumn);
            if (table != null)
            {
                table.DefaultView.Sort = endNameColumn + " ASC";
                listBox.ItemsSource = table.DefaultView;
                listBox.DisplayMemberPath = endNameColumn;
                listBox.SelectedValuePath = endIdColumn;
            }
        }

        
        /// <summary>
        /// Loading a list of bolts
        /// </summary>
        private void LoadBolts()
        {
            string endIdColumn, endNameColumn;
            // Binds the bolt list to the standard table. The list is shown and sorted by the first
            // column returned (endIdColumn) and keyed by the second (endNameColumn), the reverse
            // of how LoadWashersNuts uses its two columns.
            DataTable? table = astBase.getBoltStandard(out endIdColumn, out endNameColumn);
            if (table != null)
            {
                table.DefaultView.Sort = endIdColumn + " ASC";
                BoltListBox.ItemsSource = table.DefaultView;
                BoltListBox.DisplayMemberPath = endIdColumn;
                BoltListBox.SelectedValuePath = endNameColumn;
            }
        }

        /// <summary>
        /// load washer or nut settings to fields
        /// </summary>
        /// <param name="key"></param>
        /// <param name="type"></param>
        private void LoadNutsWashersType(string key, int type)
        {
            // Fills cboWNTypes with the type's table so the combo can show the entry picked in the
            // side list. If the key is not in the sorted view, Find returns -1 and the combo is
            // left with no selection.
            string endIdColumn, endNameColumn;
            // The out arguments are given in the opposite order from LoadWashersNuts. Here
            // endNameColumn holds the column the side list uses as its value path, and endIdColumn
            // holds the one it displays.
            DataTable table = astBase.getWashersOrNutTable(type, out endNameColumn, out endIdColumn);

            if (table != null)
            {
                table.DefaultView.Sort = endNameColumn + " ASC";
                cboWNTypes.ItemsSource = table.DefaultView;
                cboWNTypes.DisplayMemberPath = endNameColumn;
                cboWNTypes.SelectedValuePath = endIdColumn;
                // Selecting the key makes the combo show the item picked in the side list. The key
                // is a value of the shown column, so it is found in the view sorted by it.
                cboWNTypes.SelectedIndex = table.DefaultView.Find(key);
            }
        }

        /// <summary>
        /// Binds a combo to the grades table, shown and sorted ascending by name and keyed by id. A
        /// null table leaves the combo untouched.
        /// </summary>
        private void LoadGrade(ComboBox cb)
        {
            string endIdColumn, endNameColumn;
            DataTable? table = astBase.getGrades(out endIdColumn, out endNameColumn);
            if (table != null)
            {
                table.DefaultView.Sort = endNameColumn + " ASC";
                cb.ItemsSource = table.DefaultView;
                cb.DisplayMemberPath = endNameColumn;
                cb.SelectedValuePath = endIdColumn;
            }
        }

        /// <summary>
        /// Same binding steps as LoadGrade, applied to the set names table.
        /// </summary>
        private void LoadSets(ComboBox cb)
        {
            string endIdColumn, endNameColumn;
            DataTable? table = astBase.getSetsNames(out endIdColumn, out endNameColumn);
            if (table != null)
            {
                table.DefaultView.Sort = endNameColumn + " ASC";
                cb.ItemsSource = table.DefaultView;
                cb.DisplayMemberPath = endNameColumn;
                cb.SelectedValuePath = endIdColumn;
            }
        }

        /// <summary>
        /// Same binding steps as LoadGrade, applied to the sources table.
        /// </summary>
        private void LoadSources(ComboBox cb)
        {
            string endIdColumn, endNameColumn;
            DataTable? table = astBase.getSources(out endIdColumn, out endNameColumn);
            if (table != null)
            {
                table.DefaultView.Sort = endNameColumn + " ASC";
                cb.ItemsSource = table.DefaultView;
                cb.DisplayMemberPath = endNameColumn;
                cb.SelectedValuePath = endIdColumn;
            }
        }
        
        /// <summary>
        /// Binds a diameter combo whose entries show each diameter in the current length unit. A
        /// string column named Display is added to the table and filled row by row. The combo
        /// displays Display and keeps the raw value as its selected value.
        /// </summary>
        private void LoadDiameters(ComboBox cb)
        {
            string endIdColumn, endNameColumn;
            DataTable? table = astBase.getDiameters(out endIdColumn, out endNameColumn);
            if (table != null)
            {
                // We need to add an new Column "Display" which will contain the converted value
                DataColumn column = new DataColumn();
                column.DataType = System.Type.GetType("System.String");
                endNameColumn = "Display";
                column.ColumnName = endNameColumn;
                // Add the column to table
                table.Columns.Add(column);

                foreach (DataRow row in table.Rows)
                {
                    // Each stored diameter is read as a double and formatted with the length
                    // unit's GetDisplayString. The boolean flags and the space separator are
                    // passed as fixed options.
                    double disz = Utilities.ConvertToDouble(row[endIdColumn]);
                    String stringValue = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTLength).GetDisplayString(disz, false, false, false, false, ' ', false, false);
                    row[endNameColumn] = stringValue;
                }
                // Sorting on the raw value column instead of Display keeps the order of the stored
                // values. Compared as strings, the display text would put "12" before "8".
                table.DefaultView.Sort = endIdColumn + " ASC";
                cb.ItemsSource = table.DefaultView;
                cb.DisplayMemberPath = endNameColumn;
                cb.SelectedValuePath = endIdColumn;
            }
        }
        #endregion
    }
}
