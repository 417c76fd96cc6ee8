/*
 * Drives a panel for editing sets of preferred sizes. The user picks a country and a profile set,
 * then an entry in a side bar of nested expanders built from category data in addIn. Selecting an
 * entry fills AvailableItemsList from one of the Astor databases and stores an ItemsStruct in
 * AvailableItemsList.Tag. The same selection filters the in-memory selectedItems table through its
 * DefaultView.RowFilter to fill shortList. Add and Remove change only selectedItems, using the
 * context in that Tag, and nothing is written until Save calls SetPreferredSizesItems. Reload,
 * New, Duplicate, Delete and a profile change re-filter selectedItems from the stored Tag and
 * empty both lists, so the user has to pick a side-bar entry again.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for WindowPS.xaml
    /// </summary>
    public partial class WindowPS : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Context that travels in the Tag of side-bar list boxes and items and is then copied into
        /// AvailableItemsList.Tag. Because it is a struct, every (ItemsStruct) cast unboxes a copy.
        /// Changing fields on that copy, as lbItem_Selected and the selection handlers do, never
        /// alters the Tag it came from; the changed values live on only if the copy is stored
        /// again.
        /// </summary>
        struct ItemsStruct
        {
            /// <summary>
            /// Type id passed first to GetPreferredSizesItemsFormat, CreateSearchParametersPS and
            /// CreatePreferredSizesItemsRow. lbItem_Selected and AddItem also resolve it to a table
            /// id through getPreferredSizesTypeTable.
            /// </summary>
            public int TypeID;
            /// <summary>
            /// Id of the top-level side-bar category whose expander holds the entry, as passed to
            /// CreateExpanderList.
            /// </summary>
            public int CategoryID;
            /// <summary>
            /// Table id used to filter and to create selected item rows. Entries without a group-by
            /// table get -1 here; lbItem_Selected resolves the real id from TypeID instead of
            /// reading this one.
            /// </summary>
            public int TableID;
            /// <summary>
            /// Compared with "AstorProfiles" and "AstorGratings" to choose which Astor singleton
            /// serves a list; it is an empty string for plain entries without a group-by table.
            /// </summary>
            public string databaseName;

            /// <summary>
            /// Table the MasterKeyValue was picked from. It is 0 while no upper-level choice has
            /// been made; listBox2_SelectionChanged moves the previous TableID here.
            /// </summary>
            public int MasterTableID;
            /// <summary>
            /// Key of the row picked in an upper-level list; "-" until listBox_SelectionChanged or
            /// listBox2_SelectionChanged stores the selected value.
            /// </summary>
            public string MasterKeyValue;
        };

        /// <summary>
        /// Singleton references set once in the constructor. Every loader and handler below reads
        /// them, so they must be assigned before loadCountries runs.
        /// </summary>
        private AstorCurrentAddIn addIn;
        private AstorProfiles astProfiles;
        private AstorBase astBase;
        private AstorGratings astGratings;
        private AstorSettings astSettings;

        /// <summary>
        /// All preferred-size item rows loaded by loadSelectedItems. Its DefaultView.RowFilter is
        /// rewritten on each selection so that ToTable() returns just the rows for the current
        /// type, category, profile and table. AddItem and RemoveButton_Click edit it in place, and
        /// only saveSelectedItems writes it back. Reloading replaces the whole table, discarding
        /// unsaved edits and the old filter.
        /// </summary>
        private System.Data.DataTable selectedItems;

        //string of prompt used in program
        private string sAdd        = "IDS_SIZES_ADD";
        private string sRemove     = "IDS_SIZES_REMOVE";
        private string sAvailable  = "IDS_SIZES_AVAILABLE";
        private string sPreferred  = "IDS_SIZES_PREFERRED";
        private string sNew        = "IDS_SIZES_NEW";
        private string sDuplicate  = "IDS_SIZES_DUPLICATE";
        private string sDelete     = "IDS_SIZES_DELETE";
        private string sReload     = "IDS_SIZES_RELOAD";
        private string sApply      = "IDS_SIZES_APPLY";
        private string sReloadSet  = "IDS_SIZES_RELOADSET";
        private string sDelProf    = "IDS_SIZES_DEL_PROFILE2";
        private string sDelProfQuestion = "IDS_SIZES_DEL_PROFILE";
        /// <summary>
        /// Name of the extra Int32 column that MergeAddInTables and MergeSelectedItemsTables
        /// append. AddItem and RemoveButton_Click read it back to replace ic.TableID as the table
        /// index for rows that came from the add-in tables.
        /// </summary>
        private string sID4MERGE      = "ID";

        public WindowPS()
        {
            // Runs outside the try so the named controls exist before InitializePrompts and the
            // loaders touch them.
            InitializeComponent();

            try
            {           
                // Prompts depend only on OleDbReader, so they are set before the singletons are
                // fetched.
                InitializePrompts();

                addIn       = AstorCurrentAddIn.Instance;
                astProfiles = AstorProfiles.Instance;
                astBase     = AstorBase.Instance;
                astGratings = AstorGratings.Instance;
                astSettings = AstorSettings.Instance;

                // The order matters: loadProfiles reads cboCountry.SelectedValue, so countries
                // must be loaded first. loadSideBar needs addIn, and loadSelectedItems must run
                // before any side-bar handler can filter selectedItems.
                loadCountries();
                loadProfiles();
                loadSideBar();
                loadSelectedItems();
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so the control still opens with whatever was loaded
                // up to that point, and selectedItems may stay null.
                Utilities.LogException(ex);
            }
        }

        /// <summary>
        /// Fills the fixed texts from prompt keys through OleDbReader.ReadPrompt in the MTControl
        /// class. The Add and Remove buttons and the two list captions get visible text, while the
        /// icon buttons get only tooltips.
        /// </summary>
        private void InitializePrompts()
        {
            this.AddButton.Content    = OleDbReader.ReadPrompt(sAdd, OleDbReader.PromptClass.MTControl);
            this.RemoveButton.Content = OleDbReader.ReadPrompt(sRemove, OleDbReader.PromptClass.MTControl);
            this.txtAvailable.Text    = OleDbReader.ReadPrompt(sAvailable, OleDbReader.PromptClass.MTControl);
            this.txtPreferred.Text    = OleDbReader.ReadPrompt(sPreferred, OleDbReader.PromptClass.MTControl);

            this.NewButton.ToolTip       = OleDbReader.ReadPrompt(sNew, OleDbReader.PromptClass.MTControl);
            this.DuplicateButton.ToolTip = OleDbReader.ReadPrompt(sDuplicate, OleDbReader.PromptClass.MTControl);
            this.DeleteButton.ToolTip    = OleDbReader.ReadPrompt(sDelete, OleDbReader.PromptClass.MTControl);
            this.ReloadButton.ToolTip    = OleDbReader.ReadPrompt(sReload, OleDbReader.PromptClass.MTControl);
            this.SaveButton.ToolTip      = OleDbReader.ReadPrompt(sApply, OleDbReader.PromptClass.MTControl);
        }

        /// <summary>
        /// Fills cboCountry and selects the first country. When the default string "ODBC_OwnerKey"
        /// differs from "DSC", it passes false to getPreferredSizesProfileCountries and disables
        /// the combo box, so index 0 stays the only country used. Otherwise it passes true and
        /// leaves the combo box enabled.
        /// </summary>
        private void loadCountries()
        {
            System.Data.DataTable tb;
            string resultKeyColumnCountry;
           
            System.Data.DataTable tbCountries;

            if (astSettings.GetDefaultString("ODBC_OwnerKey") != "DSC")
            {
                tbCountries = addIn.getPreferredSizesProfileCountries(false, out resultKeyColumnCountry);
                cboCountry.IsEnabled = false;
            }
            else
            {
                tbCountries = addIn.getPreferredSizesProfileCountries(true, out resultKeyColumnCountry);
            }

            string KeyColumn;
            string RunNameColumn;
            // The raw country table goes through astBase.getFilteredCountryTableForPS, which also
            // returns the key and display column names used for binding below.
            tb = astBase.getFilteredCountryTableForPS(tbCountries, resultKeyColumnCountry, out KeyColumn, out RunNameColumn);

            // For a DataTable, IListSource.GetList returns its DefaultView, so the combo box shows
            // that view. The same cast is used for every list in this class, which is why sorting
            // DefaultView before binding changes the display order.
            cboCountry.ItemsSource = ((IListSource)tb).GetList();
            cboCountry.DisplayMemberPath = RunNameColumn;
            cboCountry.SelectedValuePath = KeyColumn;

            // The first country is selected before the SelectionChanged handler is attached, so
            // this does not trigger loadProfiles; the constructor calls loadProfiles itself right
            // after.
            cboCountry.SelectedIndex = 0;
            cboCountry.SelectionChanged += cboCountry_SelectionChanged;
        }

        private void cboCountry_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            loadProfiles();
        }

        /// <summary>
        /// Rebinds cboProfile to the profile sets of the selected country and selects the first one
        /// when any exist. It runs at start-up, after a country change, and after New, Duplicate
        /// and Delete have changed the sets.
        /// </summary>
        private void loadProfiles()
        {
            System.Data.DataTable tb;

            // Convert.ToInt32 turns a null SelectedValue into 0, so an empty country list yields
            // country id 0 rather than an exception.
            int CountryID = Convert.ToInt32(cboCountry.SelectedValue);

            string KeyColumn;
            string RunNameColumn;
            tb = addIn.getPreferredSizesProfiles(CountryID, out KeyColumn, out RunNameColumn);

            cboProfile.ItemsSource = ((IListSource)tb).GetList();
            cboProfile.DisplayMemberPath = RunNameColumn;
            cboProfile.SelectedValuePath = KeyColumn;

            // With no rows the selection is left unset. Every later
            // Convert.ToInt32(cboProfile.SelectedValue) then yields 0 as the profile id.
            if (tb.Rows.Count > 0) { cboProfile.SelectedIndex = 0; }

            cboProfile.SelectionChanged += cboProfile_SelectionChanged;
        }

        /// <summary>
        /// Acts only after a side-bar entry has stored its context in AvailableItemsList.Tag. It
        /// re-filters selectedItems for the newly chosen profile using that stored context, with 0
        /// as the last argument, then empties both lists. The shortList is not rebuilt, so the user
        /// must pick the entry again to see the new profile's items.
        /// </summary>
        private void cboProfile_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (AvailableItemsList.Tag != null) 
            {
                ItemsStruct oldItems = (ItemsStruct)AvailableItemsList.Tag;

                //refresh the selected items list - filter according to the new profile ID
               selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(oldItems.TypeID, oldItems.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), oldItems.TableID, oldItems.MasterTableID, oldItems.MasterKeyValue, 0);

                shortList.ItemsSource = null;
                AvailableItemsList.ItemsSource = null;
               
            }//if
        }

        /// <summary>
        /// Replaces selectedItems with a fresh table from addIn. Any rows added or deleted since
        /// the last save are dropped, and callers must re-apply a RowFilter to the new table's
        /// DefaultView.
        /// </summary>
        private void loadSelectedItems()
        {
            selectedItems = addIn.GetPreferredSizesItems();
        }

        /// <summary>
        /// Writes the complete selectedItems table, including rows marked deleted by
        /// RemoveButton_Click, and then calls Utilities.callReopenDatabaseCommand.
        /// </summary>
        private void saveSelectedItems()
        {
            addIn.SetPreferredSizesItems(selectedItems);
            Utilities.callReopenDatabaseCommand();
        }

        /// <summary>
        /// Gives the parent ListBox a fixed height after an expander collapses. It expects the
        /// expander to sit in a ListBoxItem inside a ListBox and to have a ListBox as Content; any
        /// other layout fails on the casts. UpdateLayout first makes ActualHeight reflect the
        /// collapsed state. The parent height is then the sum of every item's ActualHeight, plus
        /// the expander's height, minus twice its inner list height. For example, items of 30 and
        /// 50, an expander of 50 and an inner list of 10 give 30+50+50-20 = 110.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander ex = sender as Expander;
            ex.UpdateLayout();//refreshes height of panel
            ListBox parent = ((ex.Parent as ListBoxItem).Parent) as ListBox;
            double newHeight = 0.0;
            for (int i = 0; i < parent.Items.Count; i++)
            {
                ListBoxItem lbp = parent.Items[i] as ListBoxItem;
                newHeight = newHeight + lbp.ActualHeight;  
            }
           
            parent.Height = newHeight + ex.ActualHeight - 2*(ex.Content as ListBox).ActualHeight;//reduces height of all expanders

        }

        /// <summary>
        /// NaN returns the parent ListBox to automatic sizing, undoing the fixed height set by
        /// Expander_Collapsed.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            (((sender as Expander).Parent as ListBoxItem).Parent as ListBox).Height = System.Double.NaN;
        }
    
        /// <summary>
        /// Builds one master expander per category, for indexes 0 up to
        /// getPreferredSizesCategoryCount()-1, and fills each through CreateExpanderList with that
        /// category's type id. A count of zero leaves the side bar empty.
        /// </summary>
        private void loadSideBar()
        {
            int NoOfCategories = addIn.getPreferredSizesCategoryCount();

            for (int i = 0; i < NoOfCategories; i++)
            {
                string CategoryName;
                int CategoryTypeID;
                addIn.getPreferredSizesCategory(i, out CategoryTypeID, out CategoryName);                
               
                Expander ex = CreateDynamicExpanderPanel(CategoryName, false, true); //creates master expander grid
       
               CreateExpanderList(ex, CategoryTypeID); 

               RootStackPanel.Items.Add(ex);
            }//for
          }

       //creates master expander grid
       //for custom side panel
        private Expander CreateDynamicExpanderPanel(string name, bool toggle, bool master)
        {
            Expander panel = new Expander();

            if (master)
            {
                panel.Style = this.TryFindResource("PreffSizesExpanderMaster") as Style;
            }
            else
            {
                panel.Style = this.TryFindResource("PreffSizesExpanderSlave") as Style;
            }

            panel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            
            Grid panelContent = new Grid();
            panelContent.MinHeight = 14;

            TextBlock bk = new TextBlock();

            if (master)
            {
                bk.Style = TryFindResource("TextBlockPreffSizesMasterHeader") as Style;
                bk.Text = name;
                panelContent.Children.Add(bk);
            }
            else
                if (!master && !toggle)
                {
                    bk.Style = TryFindResource("TextBlockPreffSizesSlaveHeader") as Style;
                    bk.Text = name;
                    panelContent.Children.Add(bk);
                }

            if (!master && toggle == true)
            {
                ColumnDefinition col1 = new ColumnDefinition();
                col1.Width = new GridLength(1, GridUnitType.Star);
                panelContent.ColumnDefinitions.Add(col1);

                ColumnDefinition col2 = new ColumnDefinition();
                col2.Width = new GridLength(14, GridUnitType.Pixel);
                panelContent.ColumnDefinitions.Add(col2);

                bk.Style = TryFindResource("TextBlockPreffSizesSlaveHeader") as Style;
                bk.Text = name;
                panelContent.Children.Add(bk);
                Grid.SetColumn(bk, 0);

                // Checking the button runs tb_Checked, which narrows the expander's list to stored
                // selections; unchecking runs tb_Unchecked, which restores the full list.
                ToggleButton tb = new ToggleButton();
                tb.Width = 14;
                tb.Height = 14;
                tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                tb.Checked += tb_Checked;
                tb.Unchecked += tb_Unchecked;

                panelContent.Children.Add(tb);
                Grid.SetColumn(tb, 1);
            }

            // tb_Checked and tb_Unchecked walk from the ToggleButton to its Parent Grid and then
            // to the Grid's Parent Expander, so the header must stay this Grid and the button must
            // stay its direct child.
            panel.Header = panelContent;

            return panel;
        }

        /// <summary>
        /// Restores the full content of a toggle expander's list. Lists without a Tag are left
        /// untouched. For AstorProfiles with the sections type id, which CreateSubList2 stores, it
        /// reloads getSectionTableForPSList sorted by the key column. For other AstorProfiles lists
        /// it finds the section group table through getPreferredSizesSectionGpID,
        /// getPreferredSizesTypeTable and getPreferredSizesTableInfo, then loads it sorted by the
        /// link field. For AstorGratings it loads the table found from ic.TableID.
        /// DisplayMemberPath and SelectedValuePath are not changed, so the bindings set when the
        /// list was created still apply.
        /// </summary>
        private void tb_Unchecked(object sender, RoutedEventArgs e)
        {
            ListBox lb = (ListBox)(((e.Source as ToggleButton).Parent as Grid).Parent as Expander).Content;

            if (lb.Tag != null)
            {
                ItemsStruct ic = (ItemsStruct)lb.Tag;

                if (ic.databaseName == "AstorProfiles")
                {
                    if (ic.TypeID == this.addIn.getPreferredSizesSectionsID())
                    {
                        string KeyColumn;
                        string RunNameColumn;
                        System.Data.DataTable tb = astProfiles.getSectionTableForPSList(out KeyColumn, out RunNameColumn);
                        if (tb != null)
                        {
                            // Sorting the DefaultView before GetList makes the bound view appear
                            // in ascending key order.
                            tb.DefaultView.Sort = KeyColumn + " ASC";

                            lb.ItemsSource = ((IListSource)tb).GetList();                          
                        }
                    }
                    else
                    {
                        //find all profiles - so Grouby Table has to be found and therfore tabel ID
                        string categoryName;
                        int CategoryTypeID = this.addIn.getPreferredSizesSectionGpID(out categoryName);
                        int CategoryClassID = this.addIn.getPreferredSizesTypeTable(CategoryTypeID); 

                        string KeyColumn;
                        string RunNameColumn;
                        string RunFieldOrder;
                        string TableName;
                        string LinkFieldName;
                        
                        bool found = this.addIn.getPreferredSizesTableInfo(CategoryClassID, out TableName , out KeyColumn, out RunNameColumn, out RunFieldOrder, out LinkFieldName);

                        // If the table info lookup fails, the list keeps its current, possibly
                        // filtered, items.
                        if (found)
                        {
                            System.Data.DataTable tb = astProfiles.getTableForPS(TableName);
                            
                            if (tb != null)
                            {
                                tb.DefaultView.Sort = LinkFieldName + " ASC";

                                lb.ItemsSource = ((IListSource)tb).GetList();                           
                            }                        
                        }//if found
                    }
                }
                else  
                if (ic.databaseName == "AstorGratings")
                {

                    //find the table - so Grouby Table has to be filtered for Members
                    string KeyColumn;
                    string RunNameColumn;
                    string RunFieldOrder;
                    string TableName;
                    string LinkFieldName;

                    this.addIn.getPreferredSizesTableInfo(ic.TableID, out TableName , out KeyColumn, out RunNameColumn, out RunFieldOrder, out LinkFieldName);

                    string resultKey;
                    System.Data.DataTable tb = astGratings.getGratingTableForPS(TableName, out resultKey);

                    if (tb != null)
                    {
                        tb.DefaultView.Sort = LinkFieldName + " ASC";

                        lb.ItemsSource = ((IListSource)tb).GetList();
                    }
                }//if table -> astor databases
            }//if lb.Tag
        }

        /// <summary>
        /// Narrows a toggle expander's list to the entries already stored for the current profile.
        /// It copies selectedItems and filters the copy's own DefaultView, so the filter that
        /// shortList depends on in selectedItems.DefaultView is left alone. It then turns the
        /// filtered view into a table with ToTable and hands it to the matching Astor singleton to
        /// obtain the rows to show. The three branches match those of tb_Unchecked.
        /// </summary>
        private void tb_Checked(object sender, RoutedEventArgs e)
        {
            ListBox lb = (ListBox)(((e.Source as ToggleButton).Parent as Grid).Parent as Expander).Content;

            if (lb.Tag != null)
            {
                ItemsStruct ic = (ItemsStruct)lb.Tag;

                if (ic.databaseName == "AstorProfiles")
                {
                    if (ic.TypeID == this.addIn.getPreferredSizesSectionsID())
                    {
                        // In the sections branch both the type and its table come from
                        // getPreferredSizesSectionClassID, not from the type stored in the list's
                        // Tag.
                        int CategoryTypeID = this.addIn.getPreferredSizesSectionClassID();

                        //find the table - so Grouby Table has to be filtered for Members
                        int CategoryClassID = this.addIn.getPreferredSizesTypeTable(CategoryTypeID);
                                          

                        DataTable tb    = new DataTable();
                        DataTable tbNew = new DataTable();
                        // Copy duplicates both the schema and the rows, so the filter set on tbNew
                        // does not touch selectedItems.
                        tbNew = selectedItems.Copy();
                        tbNew.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(CategoryTypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), CategoryClassID, ic.MasterTableID, ic.MasterKeyValue, 0);
                        tb = tbNew.DefaultView.ToTable();

                        string KeyColumn;
                        string RunNameColumn;
                        string RunFieldOrder;
                        string TableName;
                        string LinkFieldName;

                        // The filtered item rows and the name of their key column, from
                        // GetPreferredSizesItemsKeyColumn, are passed on. The resulting section
                        // rows are then sorted by the link field of the section class table.
                        DataTable tbNewPart = astProfiles.getFilteredSectionTableForPSList(tb, addIn.GetPreferredSizesItemsKeyColumn());
                        this.addIn.getPreferredSizesTableInfo(CategoryClassID, out TableName, out KeyColumn, out RunNameColumn, out RunFieldOrder, out LinkFieldName);
                        tbNewPart.DefaultView.Sort = LinkFieldName + " ASC";
                        lb.ItemsSource = ((IListSource)tbNewPart).GetList();
                    }
                    else
                    {


                        //find the groupby table to have a link field
                        string CategoryName;
                        int CategoryTypeID = this.addIn.getPreferredSizesSectionGpID(out CategoryName);
                        int CategoryClassID = this.addIn.getPreferredSizesTypeTable(CategoryTypeID);
                        //and both table names
                        string TableName;
                        string KeyColumn;
                        string RunNameColumn;
                        string RunFieldOrder;
                        string LinkFieldName;

                        DataTable tb    = new DataTable();
                        DataTable tbNew = new DataTable();
                        tbNew = selectedItems.Copy();
                        // Unlike the sections branch, this filter passes 0 and an empty string as
                        // master table and key, so stored items are not limited to one upper-level
                        // choice.
                        tbNew.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(CategoryTypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), CategoryClassID, 0, "", 0);
                        tb = tbNew.DefaultView.ToTable();

                        bool found = this.addIn.getPreferredSizesTableInfo(CategoryClassID, out TableName, out KeyColumn, out RunNameColumn, out RunFieldOrder, out LinkFieldName);

                        if (found)
                        {
                     
                            // The result is built from the stored rows, using the group table's
                            // link and run-name columns, and shown only when the table info was
                            // found.
                            DataTable tbNewPart = astProfiles.getSelectionForPSList(tb, addIn.GetPreferredSizesItemsKeyColumn(), LinkFieldName, "", 0, RunNameColumn);
                            
                            tbNewPart.DefaultView.Sort = LinkFieldName + " ASC";

                            lb.ItemsSource = ((IListSource)tbNewPart).GetList();
                        }
                    }
                }
                else if (ic.databaseName == "AstorGratings")
                {
                    string TableName;
                    string KeyColumn;
                    string RunNameColumn;
                    string RunFieldOrder;
                    string LinkFieldName;

                    //find the grouby-table for filtering the item
                    this.addIn.getPreferredSizesTableInfo(ic.TableID, out TableName, out KeyColumn, out RunNameColumn, out RunFieldOrder, out LinkFieldName);


                    DataTable tb    = new DataTable();
                    DataTable tbNew = new DataTable();
                    tbNew = selectedItems.Copy();
                    tbNew.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), ic.TableID, ic.MasterTableID, ic.MasterKeyValue, 0);
                    tb = tbNew.DefaultView.ToTable();

                    DataTable tbnew = astGratings.getFilteredGratingTableForPS(TableName, tb, addIn.GetPreferredSizesItemsKeyColumn());
                    lb.ItemsSource = ((IListSource)tbnew).GetList();
                }//if table -> astor databases
            }
        }

        //creates extra list on master expander grid
        //for custom side panel
        private void CreateExpanderList(Expander expander, int id)
        {
            ListBox listbox = new ListBox();
            listbox.Style = (Style)TryFindResource("ListBoxPreffSizes");
            // Clearing the selection on lost focus means a later click on the same entry selects
            // it again and raises Selected or SelectionChanged once more.
            listbox.LostFocus += new RoutedEventHandler(listBox_LostFocus);

            //get category assignments
            int count = addIn.getPreferredSizesCategoryAssignmentCount(id);
            for (int i = 0; i < count; i++)
            {
                int AssignID;
                string AssignName = addIn.getPreferredSizesCategoryAssignment(id, i, out AssignID);

                ListBoxItem itm = new ListBoxItem();

                //find the table with its "GroupBy" table
                int GroupByTableID;
                if (addIn.getPreferredSizesGroupByforCategoryTable(AssignID, out GroupByTableID))
                {
                   
                    //find the table
                    string KeyColumn;
                    string RunFieldOrder;
                    string TableName;
                    string DBName;
                    string LinkFieldName;

                    this.addIn.getPreferredSizesTableInfo(GroupByTableID, out TableName, out DBName, out KeyColumn, out RunFieldOrder, out LinkFieldName);

                    //if Profiles -> get the type of the Groubby Table
                    if (DBName == "AstorProfiles")
                    {
                        //first find all profiles - here only sections
                        string categoryName;
                        // The sections entry is typed with the section group id returned here, not
                        // with AssignID, so lbItem_Selected resolves it to the section group
                        // table.
                        int CategoryTypeID      = this.addIn.getPreferredSizesSectionGpID(out categoryName);
                       

                            Expander expPr           = new Expander();

                            ListBoxItem itemPr       = new ListBoxItem();               
                            expPr = CreateDynamicExpanderPanel(categoryName, false, false);

                            // The master values 0 and "-" mean that no upper-level key restricts
                            // the items filtered for this entry.
                            ItemsStruct ic;
                            ic.TypeID = CategoryTypeID;
                            ic.CategoryID = id;
                            ic.TableID = GroupByTableID;
                            ic.databaseName = DBName;
                            ic.MasterTableID = 0;
                            ic.MasterKeyValue = "-";

                            itemPr.Content = categoryName;
                            itemPr.Tag = ic;
                            itemPr.Selected += new RoutedEventHandler(lbItem_Selected);

                            ListBox lbPr = new ListBox();
                            lbPr.Style = (Style)TryFindResource("ListBoxPreffSizes");
                            lbPr.LostFocus += new RoutedEventHandler(listBox_LostFocus);
                            lbPr.Items.Add(itemPr);

                            expPr.Content = lbPr;
                        
                            itm.Content = expPr;
                            listbox.Items.Add(itm);

                            //create second expander for groupby table (for filtering)
                            Expander ex2    = new Expander();
                            ListBoxItem lbi = new ListBoxItem();
                       
                            // This header has a toggle button. CreateSubList gives its list a Tag
                            // with database AstorProfiles and TypeID AssignID, so tb_Checked and
                            // tb_Unchecked take their non-sections profile branch for it.
                            ex2 = CreateDynamicExpanderPanel(AssignName, true, false);

                            CreateSubList(ex2, GroupByTableID, AssignID, id);


                            lbi.Content = ex2;
                            listbox.Items.Add(lbi);
                    }
                    else //no profiles
                    {
                        //first make a expander with the assignment name
                        Expander EX         = new Expander();
                        ListBoxItem itGrBy  = new ListBoxItem();
                        // No toggle here, so for gratings CreateSubList fills a list whose only
                        // item carries the Tag and fires lbItem_Selected.
                        EX  = CreateDynamicExpanderPanel(AssignName,false,false);

                        CreateSubList(EX, GroupByTableID, AssignID, id);
                        itGrBy.Content = EX;
                        listbox.Items.Add(itGrBy);
                    }

                    // This third expander is added for every assignment that has a group-by table,
                    // whatever the database; its header is the assignment's subcategory name.
                    Expander exSub    = new Expander();
                    ListBoxItem lbiSub = new ListBoxItem();
                   
                    exSub    = CreateDynamicExpanderPanel(addIn.getPreferredSizesSubCategoryName(AssignID),true,false);

                    CreateSubList2(exSub, GroupByTableID, AssignID, id);


                    lbiSub.Content = exSub;
                    listbox.Items.Add(lbiSub);
                }
                else //also for gratings
                {
                    // Plain entry: TypeID is the assignment itself, and lbItem_Selected finds its
                    // table from that id, so the TableID placeholder of -1 is never used there.
                    ItemsStruct ic;
                    ic.TypeID = AssignID;
                    ic.CategoryID = id;
                    ic.TableID = -1;
                    ic.databaseName = "";
                    ic.MasterTableID = 0;
                    ic.MasterKeyValue = "-";

                    TextBlock tb = new TextBlock();
                    tb.Text = AssignName;
                    tb.Style = (Style)TryFindResource("TextBlockSlaveOption");
                    itm.Content = tb;
                    itm.Tag = ic;
                    itm.Selected += new RoutedEventHandler(lbItem_Selected);

                    listbox.Items.Add(itm);
                }
            }
            // The list is attached only after all assignments are added, replacing any earlier
            // content of the master expander.
            expander.Content = listbox; 
        }

        /// <summary>
        /// Fills both lists for a selected side-bar entry. The entry's TypeID is resolved to a
        /// table id and table info, whose second value selects the database and whose fifth value
        /// is used as the display and sort column. Available rows come from that database. The
        /// current context is stored in AvailableItemsList.Tag for AddItem and RemoveButton_Click.
        /// selectedItems is filtered for type, category, profile and table and passed to the same
        /// singleton to build shortList. In the AstorProfiles branch the stored Tag keeps the
        /// TableID the entry carried, while the AstorBase and AstorGratings branches first replace
        /// it with the resolved table id.
        /// </summary>
        private void lbItem_Selected(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = (ListBoxItem)e.Source;

            if (lbi != null)
            {
                ItemsStruct ic = (ItemsStruct)lbi.Tag;

                int TypeID = ic.TypeID;
                int CategoryID = ic.CategoryID;

                int TableID = addIn.getPreferredSizesTypeTable(TypeID);

                //find the table - so Grouby Table has to be filtered for Members
                string TableName;
                string DBName;
                string KeyColumn;
                string RunNameColumn;
                string RunFieldOrder;

                bool Found = this.addIn.getPreferredSizesTableInfo(TableID, out TableName, out DBName, out KeyColumn, out RunFieldOrder, out RunNameColumn);

                if (Found)
                {
                    if (DBName == "AstorProfiles")
                    {
                        //groupby or headertable
                        DataTable tb = astProfiles.getTableForPS(TableName);

                        if (tb != null)
                        {
                            // Rows are shown and sorted by the run-name column; the key column
                            // becomes SelectedValuePath, whose value AddItem stores for each added
                            // item.
                            tb.DefaultView.Sort = RunNameColumn + " ASC";

                            AvailableItemsList.ItemsSource = ((IListSource)tb).GetList();
                            AvailableItemsList.DisplayMemberPath = RunNameColumn;
                            AvailableItemsList.SelectedValuePath = KeyColumn;

                            // Scrolling to the first item resets a scroll offset that may remain
                            // from a previously shown table.
                            if (AvailableItemsList.Items.Count > 0)
                            {
                                AvailableItemsList.ScrollIntoView(AvailableItemsList.Items[0]);
                            }

                            AvailableItemsList.MouseDoubleClick += new MouseButtonEventHandler(AvailableItemsList_MouseDoubleClick);

                            // The Tag is set only when a table came back. If it is null, the list
                            // and Tag keep what the previous selection left, while shortList below
                            // is still refilled for this entry.
                            AvailableItemsList.Tag = ic;
                        }

                        //to get the wholle table and not only the filtered table
                        selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(TypeID, CategoryID, Convert.ToInt32(cboProfile.SelectedValue), TableID, ic.MasterTableID, ic.MasterKeyValue, 0);

                        // ToTable copies only the rows that pass the filter, giving the singleton
                        // just this entry's stored items.
                        DataTable tbTableID = selectedItems.DefaultView.ToTable();

                        DataTable tbnew = astProfiles.getSelectionForPSList(tbTableID, addIn.GetPreferredSizesItemsKeyColumn(), RunNameColumn, ic.MasterKeyValue, ic.MasterTableID, KeyColumn);
                        if (tbnew != null)
                        {
                            shortList.ItemsSource = ((IListSource)tbnew).GetList();
                        }

                        shortList.DisplayMemberPath = RunNameColumn;
                        shortList.SelectedValuePath = KeyColumn;

                    }//if profiles
                    else if (DBName == "AstorBase")
                    {
                        //groupby or headertable
                        //deliver databasetable
                        int MergeMatCoatMod = 0;
                        DataTable tb = astBase.getSelectionFromTable(TableName, KeyColumn, RunFieldOrder, RunNameColumn);

                        if (tb != null)
                        {
                           
                            if (TableName == "Material")
                            {
                                // The add-in table is read through addIn seen as
                                // DatabaseAccessBasis and appended by MergeAddInTables with the
                                // table's own id.
                                DataTable tbNew = ((DatabaseAccessBasis)addIn).GetMaterialTable();
                                MergeMatCoatMod = addIn.getPreferredSizesTableID(TableName);
                                MergeAddInTables(tb, tbNew, MergeMatCoatMod);
                            }
                            else if (TableName == "Coating")
                            {
                                DataTable tbNew = ((DatabaseAccessBasis)addIn).GetCoatingTable();
                                MergeMatCoatMod = addIn.getPreferredSizesTableID(TableName);
                                MergeAddInTables(tb, tbNew, MergeMatCoatMod);
                            }
                            else if (TableName == "ModelRole")
                            {
                                DataTable tbNew = ((DatabaseAccessBasis)addIn).GetModelRoleTable();
                                MergeMatCoatMod = addIn.getPreferredSizesTableID(TableName);
                                MergeAddInTables(tb, tbNew, MergeMatCoatMod);
                            }

                            tb.DefaultView.Sort = RunNameColumn + " ASC";

                            AvailableItemsList.ItemsSource = ((IListSource)tb).GetList();
                            AvailableItemsList.DisplayMemberPath = RunNameColumn;
                            AvailableItemsList.SelectedValuePath = KeyColumn;

                            // The resolved table id and database name replace those from the
                            // entry's Tag in this copy before it becomes the list context.
                            ic.TableID = TableID;
                            ic.databaseName = DBName;
                            AvailableItemsList.Tag = ic;

                            if (AvailableItemsList.Items.Count > 0)
                            {
                                AvailableItemsList.ScrollIntoView(AvailableItemsList.Items[0]);
                            }

                            AvailableItemsList.MouseDoubleClick += new MouseButtonEventHandler(AvailableItemsList_MouseDoubleClick);
                        }

                        //to get the wholle table and not only the filtered table
                        selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(TypeID, CategoryID, Convert.ToInt32(cboProfile.SelectedValue), TableID, ic.MasterTableID, ic.MasterKeyValue, MergeMatCoatMod);

                        DataTable tbTableID = selectedItems.DefaultView.ToTable();

                        DataTable tbnew = astBase.getSelectionForPSList(tbTableID, addIn.GetPreferredSizesItemsKeyColumn(), TableName, KeyColumn, RunFieldOrder, RunNameColumn);

                        // For Material, Coating and ModelRole the stored selections are looked up
                        // in the add-in tables as well and appended to shortList with the merge id
                        // in the ID column; RemoveButton_Click later reads that column.
                        if (MergeMatCoatMod > 0)
                        {
                            //merge from addin database
                            DataTable tbNewtemp = addIn.getSelectionForPSList(tbTableID, addIn.GetPreferredSizesItemsKeyColumn(), TableName, KeyColumn, RunFieldOrder, RunNameColumn);
                            MergeSelectedItemsTables(tbnew, tbNewtemp, RunNameColumn, KeyColumn, MergeMatCoatMod);
                        }//if merging

                        shortList.ItemsSource = ((IListSource)tbnew).GetList();
                        shortList.DisplayMemberPath = RunNameColumn;
                        shortList.SelectedValuePath = KeyColumn;


                    }//if interrims
                    else if (DBName == "AstorGratings")
                    {
                        //find grpby-table
                        string resultKeyColumn;
                        DataTable tb = astGratings.getGratingTableForPS(TableName, out resultKeyColumn);
                        if (tb != null)
                        {
                            tb.DefaultView.Sort = RunNameColumn + " ASC";

                            AvailableItemsList.ItemsSource = ((IListSource)tb).GetList();
                            AvailableItemsList.DisplayMemberPath = RunNameColumn;
                            AvailableItemsList.SelectedValuePath = resultKeyColumn;

                            ic.TableID = TableID;
                            ic.databaseName = DBName;

                            AvailableItemsList.Tag = ic;

                            if (AvailableItemsList.Items.Count > 0)
                            {
                                AvailableItemsList.ScrollIntoView(AvailableItemsList.Items[0]);
                            }

                            AvailableItemsList.MouseDoubleClick += new MouseButtonEventHandler(AvailableItemsList_MouseDoubleClick);
                        }

                        //to get the wholle table and not only the filtered table
                        selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(TypeID, CategoryID, Convert.ToInt32(cboProfile.SelectedValue), TableID, ic.MasterTableID, ic.MasterKeyValue, 0);

                        DataTable tbTableID = selectedItems.DefaultView.ToTable();

                        DataTable tbnew2 = astGratings.getSelectionForPSList(tbTableID, addIn.GetPreferredSizesItemsKeyColumn(), TableName, KeyColumn, RunFieldOrder, RunNameColumn, ic.MasterKeyValue, ic.MasterTableID);

                        shortList.ItemsSource = ((IListSource)tbnew2).GetList();
                        shortList.DisplayMemberPath = RunNameColumn;
                        shortList.SelectedValuePath = KeyColumn;


                    }//if interrims
                }//if found
            }

        }


        /// <summary>
        /// A double-click adds the selected available rows exactly as the Add button does.
        /// </summary>
        private void AvailableItemsList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {            
            AddItem();   
        }

        /// <summary>
        /// Builds the list inside the expander created for an assignment's group-by table. For
        /// AstorProfiles it lists the whole table, shown and sorted by the fifth table-info value,
        /// with the third value as selected value. Picking a row runs listBox_SelectionChanged. The
        /// list's Tag holds the group-by table of tableID as TableID and tableID itself as
        /// MasterTableID. For AstorGratings it holds a single fixed item, named after the
        /// subcategory and tagged with the given ids, that runs lbItem_Selected. If the info is not
        /// found, or the type is neither database, the expander gets an empty list without a Tag.
        /// </summary>
        private void CreateSubList(Expander expander, int tableID, int typeID, int categoryID)
        {
            ListBox listbox = new ListBox();
            listbox.Style = (Style)TryFindResource("ListBoxPreffSizes");

            string tableName;
            string TableType;
            string primaryKey;
            string RunName;
            string TableFieldOrder;

            bool Found = addIn.getPreferredSizesTableInfo(tableID, out tableName, out TableType, out primaryKey, out RunName, out TableFieldOrder);

            if (Found)
            {
                if (TableType == "AstorProfiles")
                {
                    DataTable tb = astProfiles.getTableForPS(tableName);

                    if (tb != null)
                    {
                        tb.DefaultView.Sort = TableFieldOrder + " ASC";

                        listbox.ItemsSource = ((IListSource)tb).GetList();
                        listbox.DisplayMemberPath = TableFieldOrder;
                        listbox.SelectedValuePath = primaryKey;

                        listbox.SelectionChanged += new SelectionChangedEventHandler(listBox_SelectionChanged);
                        listbox.LostFocus += new RoutedEventHandler(listBox_LostFocus);

                        ItemsStruct ic;
                        ic.TypeID = typeID;
                        ic.CategoryID = categoryID;
                        // The list offers the upper-level keys, so the table these rows point to
                        // is the one items are filed under, while this table becomes the master
                        // table.
                        ic.TableID = addIn.getPreferredSizesGroupByTable(tableID);
                        ic.databaseName = TableType;
                        ic.MasterTableID = tableID;
                        ic.MasterKeyValue = "-";

                        listbox.Tag = ic;
                    }//if tb
                }//if type - profiles
                else if (TableType == "AstorGratings")
                {
                    ItemsStruct ic;
                    ic.TypeID = typeID;
                    ic.CategoryID = categoryID;
                    ic.TableID = tableID;
                    ic.databaseName = TableType;
                    ic.MasterTableID = 0;
                    ic.MasterKeyValue = "-";

                    //FIXED SINGLE ENTRY for only dispaly name category assignments
                    ListBoxItem lbi = new ListBoxItem();
                    lbi.Content = addIn.getPreferredSizesSubCategoryName(typeID);
                    lbi.Tag = ic;
                    lbi.Selected += new RoutedEventHandler(lbItem_Selected);

                    listbox.LostFocus += new RoutedEventHandler(listBox_LostFocus);

                    lbi.Tag = ic;

                    listbox.Items.Add(lbi);
                }//if type - gratings
            }//if found

            // Both branches get the collapse and expand handlers that resize the parent list box.
            expander.Content = listbox;
            expander.Expanded += new RoutedEventHandler(Expander_Expanded);
            expander.Collapsed += new RoutedEventHandler(Expander_Collapsed);

        }

        /// <summary>
        /// Clearing the selection also raises SelectionChanged with a null SelectedValue, which the
        /// selection handlers ignore.
        /// </summary>
        private void listBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            if (lb != null)
            {
                lb.SelectedItem = null;
            }
        }

        /// <summary>
        /// Handles a pick in a profiles group list from CreateSubList. The picked key becomes
        /// MasterKeyValue in a copy of the list's Tag, and the sections belonging to that key are
        /// loaded into AvailableItemsList. The copy becomes the new list context, and selectedItems
        /// is filtered with the group table as master to rebuild shortList. This only happens when
        /// the sections table is not null.
        /// </summary>
        private void listBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)e.Source;

            if (lb != null)
            {
                //get tag
                ItemsStruct ic = (ItemsStruct)lb.Tag;

                // A null value, as after listBox_LostFocus clears the selection, leaves both lists
                // as they are.
                if (lb.SelectedValue != null)
                {
                    string MasterKeyValue = lb.SelectedValue.ToString();

                    //store the value to the structure for futher filltering of selected items
                    ic.MasterKeyValue = MasterKeyValue;

                    //find the sections based on filter above
                    string KeyColumn;
                    string RunNameColumn;

                    DataTable tb = astProfiles.getSectionTableForPS(MasterKeyValue, out KeyColumn, out RunNameColumn);
                    if (tb != null)
                    {
                        tb.DefaultView.Sort = KeyColumn + " ASC";

                        AvailableItemsList.ItemsSource = ((IListSource)tb).GetList();
                        // Here the column returned as KeyColumn is shown and sorted, and the
                        // RunNameColumn column supplies the selected value that AddItem stores.
                        AvailableItemsList.DisplayMemberPath = KeyColumn;
                        AvailableItemsList.SelectedValuePath = RunNameColumn;

                        AvailableItemsList.Tag = ic;

                        if (AvailableItemsList.Items.Count > 0)
                        {
                            AvailableItemsList.ScrollIntoView(AvailableItemsList.Items[0]);
                        }

                        AvailableItemsList.MouseDoubleClick += new MouseButtonEventHandler(AvailableItemsList_MouseDoubleClick);

                        //refresh selected items table - here header table - sections
                        selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), ic.TableID, ic.MasterTableID, ic.MasterKeyValue, 0);

                        DataTable selTB = selectedItems.DefaultView.ToTable();
                        DataTable tbnew = astProfiles.getSelectionForPSList(selTB, addIn.GetPreferredSizesItemsKeyColumn(), KeyColumn, ic.MasterKeyValue, ic.MasterTableID, RunNameColumn);

                        shortList.ItemsSource = ((IListSource)tbnew).GetList();
                        shortList.DisplayMemberPath = KeyColumn;
                        shortList.SelectedValuePath = RunNameColumn;
                    }

                }//if selected values
            }
        }

        /// <summary>
        /// Builds the list in the third expander of an assignment, headed by its subcategory name.
        /// For AstorProfiles it lists all sections and tags the list with the sections type id,
        /// which makes tb_Checked and tb_Unchecked take their sections branch, and with the type
        /// table of typeID. For AstorGratings it lists the grating table named by the table info
        /// and tags it with the given ids. Either way, picking a row runs
        /// listBox2_SelectionChanged. If there is no info, no table, or another type, the list
        /// stays empty and has no Tag.
        /// </summary>
        private void CreateSubList2(Expander expander, int tableID, int typeID, int categoryID)
        {
            ListBox listbox = new ListBox();
            listbox.Style = (Style)TryFindResource("ListBoxPreffSizes");

            string tableName;
            string TableType;
            string primaryKey;
            string RunName;
            string TableFieldOrder;

            bool Found = addIn.getPreferredSizesTableInfo(tableID, out tableName, out TableType, out primaryKey, out RunName, out TableFieldOrder);

            if (Found)
            {
                if (TableType == "AstorProfiles")
                {                   
                    string RunNameColumn;
                    string KeyColumn;

                    DataTable tb = astProfiles.getSectionTableForPSList(out KeyColumn, out RunNameColumn);

                    if (tb != null)
                    {
                        tb.DefaultView.Sort = KeyColumn + " ASC";

                        listbox.ItemsSource = ((IListSource)tb).GetList();
                        listbox.DisplayMemberPath = KeyColumn;
                        listbox.SelectedValuePath = RunNameColumn;

                        listbox.SelectionChanged += new SelectionChangedEventHandler(listBox2_SelectionChanged);
                        listbox.LostFocus += new RoutedEventHandler(listBox_LostFocus);

                        ItemsStruct ic;
                        ic.TypeID = addIn.getPreferredSizesSectionsID();
                        ic.CategoryID = categoryID;
                        ic.TableID = addIn.getPreferredSizesTypeTable(typeID);
                        ic.databaseName = TableType;
                        ic.MasterTableID = 0; 
                        ic.MasterKeyValue = "-";

                        listbox.Tag = ic;
                    }//if tb
                }
                else if (TableType == "AstorGratings")
                {
                    string resultKeyColumn;
                    DataTable tb = astGratings.getGratingTableForPS(tableName, out resultKeyColumn);
                    if (tb != null)
                    {
                        tb.DefaultView.Sort = TableFieldOrder + " ASC";

                        listbox.ItemsSource = ((IListSource)tb).GetList();
                        listbox.DisplayMemberPath = TableFieldOrder;
                        listbox.SelectedValuePath = resultKeyColumn;

                        listbox.SelectionChanged += new SelectionChangedEventHandler(listBox2_SelectionChanged);
                        listbox.LostFocus += new RoutedEventHandler(listBox_LostFocus);

                        ItemsStruct ic;
                        ic.TypeID = typeID;
                        ic.CategoryID = categoryID;
                        ic.TableID = tableID;
                        ic.MasterTableID = 0;
                        ic.MasterKeyValue = "-";
                        ic.databaseName = TableType;

                        listbox.Tag = ic;
                    }//if tb
                }//if type - gratings
            }//if found

            expander.Content = listbox;
            expander.Expanded += new RoutedEventHandler(Expander_Expanded);
            expander.Collapsed += new RoutedEventHandler(Expander_Collapsed);

        }

        /// <summary>
        /// Handles a pick in a CreateSubList2 list. The picked key loads the matching detail rows
        /// into AvailableItemsList: sections via getSectionsForPS for profiles, or gratings via
        /// getGratingsForPS on the type table for gratings. It then moves the context one level
        /// down and filters selectedItems with it to rebuild shortList. Other database names and
        /// null selections change nothing.
        /// </summary>
        private void listBox2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)e.Source;

            if (lb != null)
            {
                ItemsStruct ic = (ItemsStruct)lb.Tag;

                string MasterKeyValue = "";

                if (ic.databaseName == "AstorProfiles")
                {
                    if (lb.SelectedValue != null)
                    {
                        MasterKeyValue = lb.SelectedValue.ToString();

                        string resultKeyColumn;
                        string resultRunNameColumn;

                        //find sections and so keep this filter for beeing shown in available items
                        DataTable tb = astProfiles.getSectionsForPS(MasterKeyValue, out resultKeyColumn, out resultRunNameColumn);
                        if (tb != null)
                        {
                            tb.DefaultView.Sort = resultKeyColumn + " ASC";

                            AvailableItemsList.ItemsSource = ((IListSource)tb).GetList();
                            AvailableItemsList.DisplayMemberPath = resultKeyColumn;
                            AvailableItemsList.SelectedValuePath = resultRunNameColumn;

                            if (AvailableItemsList.Items.Count > 0)
                            {
                                AvailableItemsList.ScrollIntoView(AvailableItemsList.Items[0]);
                            }

                            AvailableItemsList.MouseDoubleClick += new MouseButtonEventHandler(AvailableItemsList_MouseDoubleClick);

                        }

                        // The next table is looked up while ic.TableID still holds the current
                        // table, before the assignments below overwrite it.
                        int NextInterimTable = addIn.getPreferredSizesTableRelationID(ic.TableID);

                        // Shifting the context one level: the current table becomes the master
                        // table with the picked key, and the related table becomes the target. For
                        // example, TableID 12 with a relation id of 13 and a picked key K ends as
                        // MasterTableID 12, MasterKeyValue K, TableID 13.
                        ic.MasterTableID = ic.TableID;
                        ic.MasterKeyValue = MasterKeyValue;
                        ic.TableID = NextInterimTable;

                        // The Tag is stored even if no detail rows came back, so Add and Remove
                        // use the shifted context.
                        AvailableItemsList.Tag = ic;

                        //filter selected items for filtered items (filtered based on profile and upper category) - second interim table here
                        selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), ic.TableID, ic.MasterTableID, ic.MasterKeyValue, 0);

                        DataTable selTB = selectedItems.DefaultView.ToTable();
                        DataTable tbnew = astProfiles.getSelectionForPSList(selTB, addIn.GetPreferredSizesItemsKeyColumn(), resultKeyColumn, ic.MasterKeyValue, ic.MasterTableID, resultRunNameColumn);

                        shortList.ItemsSource = ((IListSource)tbnew).GetList();
                        shortList.DisplayMemberPath = resultKeyColumn;
                        shortList.SelectedValuePath = resultRunNameColumn;
                        
                    }
                }
                else
                    if (ic.databaseName == "AstorGratings")
                    {
                        if (lb.SelectedValue != null)
                        {
                            MasterKeyValue = lb.SelectedValue.ToString();

                            //find current type-table with Filter query
                            int CategoryClassID = addIn.getPreferredSizesTypeTable(ic.TypeID);
                            string TableName;
                            string KeyColumn;
                            string RunNameColumn;
                            string RunFieldOrder;
                            string DBName;

                            addIn.getPreferredSizesTableInfo(CategoryClassID, out TableName, out DBName, out KeyColumn, out RunFieldOrder, out RunNameColumn);

                            string resultKeyColumn;
                            string resultRunNameColumn;

                            DataTable tb = astGratings.getGratingsForPS(MasterKeyValue, TableName, out resultKeyColumn, out resultRunNameColumn);
                            if (tb != null)
                            {
                                tb.DefaultView.Sort = resultKeyColumn + " ASC";

                                AvailableItemsList.ItemsSource = ((IListSource)tb).GetList();
                                AvailableItemsList.DisplayMemberPath = resultKeyColumn;
                                AvailableItemsList.SelectedValuePath = resultRunNameColumn;

                                if (AvailableItemsList.Items.Count > 0)
                                {
                                    AvailableItemsList.ScrollIntoView(AvailableItemsList.Items[0]);
                                }

                                AvailableItemsList.MouseDoubleClick += new MouseButtonEventHandler(AvailableItemsList_MouseDoubleClick);

                            }

                            int NextInterimTable = addIn.getPreferredSizesTableRelationID(ic.TableID);

                            ic.MasterTableID = ic.TableID;
                            ic.MasterKeyValue = MasterKeyValue;
                            ic.TableID = NextInterimTable;

                            AvailableItemsList.Tag = ic;

                            //filter selected items for filtered items (filtered based on profile and upper category) - second interim table here
                            selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), ic.TableID, ic.MasterTableID, ic.MasterKeyValue, 0);

                            DataTable selTB = selectedItems.DefaultView.ToTable();
                            DataTable tbnew = astGratings.getSelectionForPSList(selTB, addIn.GetPreferredSizesItemsKeyColumn(), TableName, KeyColumn, RunFieldOrder, RunNameColumn, ic.MasterKeyValue, ic.MasterTableID);

                            shortList.ItemsSource = ((IListSource)tbnew).GetList();
                            shortList.DisplayMemberPath = RunNameColumn;
                            shortList.SelectedValuePath = KeyColumn;
                        }
                    }//if
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddItem();
        }

        /// <summary>
        /// Removes the rows selected in shortList. The first pass deletes, for each selected row,
        /// the first matching row in selectedItems. The second pass deletes the same rows from
        /// shortList's own view. No database write happens until Save. Without a side-bar context
        /// in AvailableItemsList.Tag nothing is removed.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (AvailableItemsList.Tag != null)
            {
                ItemsStruct ic = (ItemsStruct)AvailableItemsList.Tag;

                if (shortList.SelectedItems != null)
                {
                    for (int i = 0; i < shortList.SelectedItems.Count; i++)
                    {
                        DataRowView drw = shortList.SelectedItems[i] as DataRowView;

                        // The value comes from the same column that the current SelectedValuePath
                        // names, so it must match the value AddItem stored through the available
                        // list.
                        string SelValue = drw[shortList.SelectedValuePath].ToString();

                        try
                        {
                            //delete selected items from add in table
                            string KeyColumn;
                            string TableType;
                            string primaryKey;
                            string RunName;
                            string TableFieldOrder;
                            // The first table-info value is compared with the names Material,
                            // Coating and ModelRole below, the same names lbItem_Selected compares
                            // TableName with.
                            bool Found = addIn.getPreferredSizesTableInfo(ic.TableID, out KeyColumn, out TableType, out primaryKey, out RunName, out TableFieldOrder);
        
                            int CategoryTableIndex = ic.TableID;

                            if (TableType == "AstorBase")
                            {
                                if (KeyColumn == "Material")
                                {
                                    // The ID column is read only when shortList's table has more
                                    // than two columns. Base rows with DBNull in ID keep
                                    // ic.TableID as their index; add-in rows use the merge id
                                    // stored by MergeSelectedItemsTables.
                                    if (((DataView)shortList.ItemsSource).Table.Columns.Count > 2)
                                    {
                                        if (drw[sID4MERGE] != DBNull.Value)
                                        {
                                            CategoryTableIndex = Convert.ToInt32(drw[sID4MERGE]);
                                        }
                                    }
                                }//if Material
                                else if (KeyColumn == "Coating")
                                {
                                    if (((DataView)shortList.ItemsSource).Table.Columns.Count > 2)
                                    {
                                        if (drw[sID4MERGE] != DBNull.Value)
                                        {
                                            CategoryTableIndex = Convert.ToInt32(drw[sID4MERGE]);
                                        }
                                    }
                                }//if Coating
                                else if (KeyColumn == "ModelRole")
                                {
                                    if (((DataView)shortList.ItemsSource).Table.Columns.Count > 2)
                                    {
                                        if (drw[sID4MERGE] != DBNull.Value)
                                        {
                                            CategoryTableIndex = Convert.ToInt32(drw[sID4MERGE]);
                                        }
                                    }
                                }
                            }

                            // The search expression is built from the same fields AddItem used
                            // when it created the row, so a row added in this session matches too.
                            string selPar = addIn.CreateSearchParametersPS(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), CategoryTableIndex, SelValue, ic.MasterTableID, ic.MasterKeyValue);
                            DataRow[] deleteItem = selectedItems.Select(selPar);

                            // Only the first match is deleted; when nothing matches, the row
                            // disappears from shortList below but selectedItems stays unchanged.
                            if (deleteItem.Length > 0)
                            {
                                // DataRow.Delete removes a row added since the last load outright
                                // and marks a loaded row as Deleted, leaving it for
                                // SetPreferredSizesItems to handle.
                                deleteItem[0].Delete(); //-> not ondatabase yet!! ->Write back for saving the new itemset
                            }//if delete
                        }
                        catch (System.Exception ex)
                        {
                            // A failure for one row is logged and the loop continues with the next
                            // selected row.
                            Utilities.LogException(ex);
                        }               
                    }//for

                    // Runs after the first pass because deleting from the view also removes rows
                    // from SelectedItems. Counting down keeps the remaining indexes valid while
                    // the collection shrinks.
                    for (int i = shortList.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        (shortList.SelectedItems[i] as DataRowView).Delete();
                    }
                }//if
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the synchronous write and database reopen in
            // saveSelectedItems.
            Cursor = Cursors.Wait;

            saveSelectedItems();

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// After a Yes/No confirmation, discards all unsaved edits by reloading selectedItems. The
        /// new table needs the current context's filter applied again, since its DefaultView starts
        /// unfiltered, and both lists are emptied until the user selects an entry again.
        /// </summary>
        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            string strPromptEditReload = OleDbReader.ReadPrompt(sReloadSet, OleDbReader.PromptClass.MTControl);
            string sReloadMBTitle      = OleDbReader.ReadPrompt(sReload, OleDbReader.PromptClass.MTControl);

            // Parsing "YesNo" gives MessageBoxButton.YesNo.
            MessageBoxButton btnMessageBox = (MessageBoxButton)Enum.Parse(typeof(MessageBoxButton), "YesNo");

            if (MTMessageBox.Show(strPromptEditReload, sReloadMBTitle, MessageBoxImage.Question, btnMessageBox) == MessageBoxResult.Yes)
            {
                loadSelectedItems();
                if (AvailableItemsList.Tag != null)
                {
                    ItemsStruct ic = (ItemsStruct)AvailableItemsList.Tag;

                    selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), ic.TableID, ic.MasterTableID, ic.MasterKeyValue, 0);
                    shortList.ItemsSource = null;
                    AvailableItemsList.ItemsSource = null;
                }
            }
        }

        /// <summary>
        /// Asks for a name in a modal dialog and, if it is not empty, adds a profile set for the
        /// current country. loadProfiles then rebinds the combo box and selects its first row, so
        /// the filter below uses whatever profile sits at index 0. selectedItems itself is not
        /// reloaded here.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            MTInputDlg ipDlg = new MTInputDlg();
            ipDlg.Owner = System.Windows.Application.Current.MainWindow;

            if (ipDlg.DoModal() == MTInputDlg.IDOK)
            {
                string stSetName = ipDlg.ProfileName.Text.ToString();
                if (stSetName != "")
                {
                    addIn.AddPreferredSizesProfile(stSetName, Convert.ToInt32(cboCountry.SelectedValue));
                    loadProfiles();
                    if (AvailableItemsList.Tag != null)
                    {
                        ItemsStruct ic = (ItemsStruct)AvailableItemsList.Tag;
                        selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), ic.TableID, ic.MasterTableID, ic.MasterKeyValue, 0);
                        shortList.ItemsSource = null;
                        AvailableItemsList.ItemsSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new profile set and copies the items of the profile that is selected when the
        /// button is pressed. The source id is read from cboProfile before loadProfiles resets the
        /// selection to the first row. selectedItems is reloaded afterwards so the copied rows are
        /// present in memory.
        /// </summary>
        private void DuplicateButton_Click(object sender, RoutedEventArgs e)
        {
            MTInputDlg ipDlg = new MTInputDlg();
            if (ipDlg.DoModal() == MTInputDlg.IDOK)
            {
                string strSetName = ipDlg.ProfileName.Text.ToString();
                if (strSetName != "")
                {
                    int strID = addIn.AddPreferredSizesProfile(strSetName, Convert.ToInt32(cboCountry.SelectedValue));
                    addIn.DuplicatePreferredSizesProfileItems(Convert.ToInt32(cboProfile.SelectedValue), strID);
                    loadProfiles();
                    loadSelectedItems();

                    if (AvailableItemsList.Tag != null)
                    {
                        ItemsStruct ic = (ItemsStruct)AvailableItemsList.Tag;
                        selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), ic.TableID, ic.MasterTableID, ic.MasterKeyValue, 0);
                        shortList.ItemsSource = null;
                        AvailableItemsList.ItemsSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Adds each selected row of AvailableItemsList to selectedItems, using the context in
        /// AvailableItemsList.Tag and the current profile. A row is added only when no row matches
        /// the search expression built from the same values, so repeated adds are ignored. After
        /// each row that is actually added, shortList is rebuilt from the filtered view, the way
        /// lbItem_Selected builds it for the type table's database.
        /// </summary>
        private void AddItem()
        {
            if (AvailableItemsList.Tag != null)
            {
                ItemsStruct ic = (ItemsStruct)AvailableItemsList.Tag;

                if (AvailableItemsList.SelectedItems != null)
                {
                    for (int i = 0; i < AvailableItemsList.SelectedItems.Count; i++)
                    {
                        DataRowView drw = AvailableItemsList.SelectedItems[i] as DataRowView;

                        string SelValue = drw[AvailableItemsList.SelectedValuePath].ToString();

                        //add selected items to add in table
                        DataRow sltRow = selectedItems.NewRow();

                        string KeyColumn;
                        string TableType;
                        string primaryKey;
                        string RunName;
                        string TableFieldOrder;
                        bool Found = addIn.getPreferredSizesTableInfo(ic.TableID, out KeyColumn, out TableType, out primaryKey, out RunName, out TableFieldOrder);
        
                        int CategoryTableIndex = ic.TableID;

                        // For Material, Coating and ModelRole, a row that MergeAddInTables
                        // appended carries its merge id in the ID column. That id replaces
                        // ic.TableID so the stored item records which table it came from.
                        if (TableType == "AstorBase")
                        {
                            if (KeyColumn == "Material")
                            {
                                if (drw[sID4MERGE] != DBNull.Value)
                                {
                                    CategoryTableIndex = Convert.ToInt32(drw[sID4MERGE]);
                                }
                            }//if Material
                            else if (KeyColumn == "Coating")
                            {
                                if (drw[sID4MERGE] != DBNull.Value)
                                {
                                    CategoryTableIndex = Convert.ToInt32(drw[sID4MERGE]);
                                }
                            }//if Coating
                            else if (KeyColumn == "ModelRole")
                            {
                                if (drw[sID4MERGE] != DBNull.Value)
                                {
                                    CategoryTableIndex = Convert.ToInt32(drw[sID4MERGE]);
                                }
                            }
                        }

                        
                        addIn.CreatePreferredSizesItemsRow(sltRow, ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), CategoryTableIndex, SelValue, ic.MasterTableID, ic.MasterKeyValue);

                        //fill selected items structure
                        try
                        {
                            string selPar = addIn.CreateSearchParametersPS(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), CategoryTableIndex, SelValue, ic.MasterTableID, ic.MasterKeyValue);

                            // An empty result means no identical item exists for this type,
                            // category, profile, table, value and master. Otherwise the prepared
                            // row is discarded silently.
                            if(selectedItems.Select(selPar).Length == 0) 
                            {
                                // Once added, the row is part of selectedItems.DefaultView if it
                                // passes the current filter, so the ToTable calls below include
                                // it.
                                selectedItems.Rows.Add(sltRow);
                              
                                int CategoryTypeID              = ic.TypeID;
                                int CategoryClassID             = addIn.getPreferredSizesTypeTable(CategoryTypeID);
                              
                                //find what the category table is and which
                                string TableName;
                                string DBName;
                                string TableFieldName;
                                string RunFieldOrder;
                                string LinkFieldName;
                                // Table info for the type's table supplies the database and
                                // columns for rebuilding shortList; the third and fifth values are
                                // used as key and link columns.
                                bool found = this.addIn.getPreferredSizesTableInfo(CategoryClassID, out TableName, out DBName, out TableFieldName, out RunFieldOrder, out LinkFieldName);
                                                              
                                if(found)
                                {
                                    if (DBName == "AstorBase")
                                    {
                                        int MergeMatCoatMod = 0;
                                        // The merge id is recomputed so the rebuilt shortList
                                        // again includes the add-in selections with their ID
                                        // column, which RemoveButton_Click reads.
                                        if (KeyColumn == "Material")
                                        {                                           
                                            MergeMatCoatMod = addIn.getPreferredSizesTableID(KeyColumn);//find new table number for addin tables
                                        }
                                        else if (KeyColumn == "Coating")
                                        {                                            
                                            MergeMatCoatMod = addIn.getPreferredSizesTableID(KeyColumn);//find new table number for addin tables
                                        }
                                        else if (KeyColumn == "ModelRole")
                                        {                                            
                                            MergeMatCoatMod = addIn.getPreferredSizesTableID(KeyColumn); //find new table number for addin tables
                                        }

                                        DataTable tbTableID = selectedItems.DefaultView.ToTable();
                                        DataTable tbnew = astBase.getSelectionForPSList(tbTableID, addIn.GetPreferredSizesItemsKeyColumn(), TableName, TableFieldName, RunFieldOrder, LinkFieldName);

                                        if (MergeMatCoatMod > 0)
                                        {
                                            //merge from addin database
                                            DataTable tbNewtemp = addIn.getSelectionForPSList(tbTableID, addIn.GetPreferredSizesItemsKeyColumn(), TableName, TableFieldName, RunFieldOrder, LinkFieldName);
                                            MergeSelectedItemsTables(tbnew, tbNewtemp, LinkFieldName, TableFieldName, MergeMatCoatMod);
                                        }//if merging

                                        // Only the ItemsSource changes here, so shortList keeps
                                        // the display and value columns set by the selection that
                                        // last filled it.
                                        this.shortList.ItemsSource  = ((IListSource)tbnew).GetList();

                                    }//if base
                                    else if (DBName == "AstorGratings")
                                    {
                                        DataTable tbTableID = selectedItems.DefaultView.ToTable();
                                        DataTable tbnew = astGratings.getSelectionForPSList(tbTableID, addIn.GetPreferredSizesItemsKeyColumn(), TableName, TableFieldName, RunFieldOrder, LinkFieldName, ic.MasterKeyValue, ic.MasterTableID);

                                        shortList.ItemsSource = ((IListSource)tbnew).GetList();
                                    }//gratings
                                    else if (DBName == "AstorProfiles")
                                    {
                                        DataTable tbTableID = selectedItems.DefaultView.ToTable();
                                        DataTable tbnew = astProfiles.getSelectionForPSList(tbTableID, addIn.GetPreferredSizesItemsKeyColumn(), LinkFieldName, ic.MasterKeyValue, ic.MasterTableID, TableFieldName);

                                        shortList.ItemsSource   = ((IListSource)tbnew).GetList();

                                        shortList.DisplayMemberPath = LinkFieldName;
                                        shortList.SelectedValuePath = TableFieldName;
                                    }//profiles
                                }//found                              
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.LogException(ex);
                        }               
                    }//for
                }//if
            }//if tag
        }
       
        /// <summary>
        /// After a Yes/No confirmation, deletes the selected profile set through addIn. It then
        /// reloads the profile list, which selects the first remaining profile, and reloads
        /// selectedItems. Finally it re-filters for the stored context and empties both lists.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            string strPromptProfDel = OleDbReader.ReadPrompt(sDelProfQuestion, OleDbReader.PromptClass.MTControl);
            string sDelProfTitle    = OleDbReader.ReadPrompt(sDelProf, OleDbReader.PromptClass.MTControl);

            MessageBoxButton btnMessageBox = (MessageBoxButton)Enum.Parse(typeof(MessageBoxButton), "YesNo");

            if (MTMessageBox.Show(strPromptProfDel, sDelProfTitle, MessageBoxImage.Question, btnMessageBox) == MessageBoxResult.Yes)
            {
                addIn.DeleteProfile(Convert.ToInt32(cboProfile.SelectedValue));
                loadProfiles();
                loadSelectedItems();
                if (AvailableItemsList.Tag != null)
                {
                    ItemsStruct ic = (ItemsStruct)AvailableItemsList.Tag;
                    selectedItems.DefaultView.RowFilter = addIn.GetPreferredSizesItemsFormat(ic.TypeID, ic.CategoryID, Convert.ToInt32(cboProfile.SelectedValue), ic.TableID, ic.MasterTableID, ic.MasterKeyValue, 0);
                    shortList.ItemsSource = null;
                    AvailableItemsList.ItemsSource = null;
                }
            }
        }

        /// <summary>
        /// Appends the rows of an add-in table to a base table, marking them with ID in a new Int32
        /// column; the base rows already present get DBNull there. tbBase must have "Key" and
        /// "RunName" columns. Columns.Add throws DuplicateNameException if an ID column already
        /// exists, so this can run only once per table. A row that fails to add, for example on a
        /// constraint violation, is skipped without a message; a null tbAddIn adds only the column.
        /// </summary>
        private void MergeAddInTables(DataTable tbBase, DataTable tbAddIn, int ID)
        {
            DataColumn dtIDColumn = new System.Data.DataColumn();
            dtIDColumn.DataType = System.Type.GetType("System.Int32");
            dtIDColumn.ColumnName = sID4MERGE;

            tbBase.Columns.Add(dtIDColumn);

            if (tbAddIn != null)
            {
                foreach (DataRow dr in tbAddIn.Rows)
                {
                    try
                    {
                        DataRow dtRw = tbBase.NewRow();

                        dtRw["Key"]     = dr["Key"];
                        dtRw["RunName"] = dr["RunName"];
                        dtRw[sID4MERGE] = ID;
                        tbBase.Rows.Add(dtRw);
                    }
                    catch
                    {
                        //no doubles
                    }
                }//for each
            }//if not null
        }

        /// <summary>
        /// Same merge as MergeAddInTables, but the key and run-name column names are supplied by
        /// the caller. This lets it work on the tables built for shortList, whose column names come
        /// from the table info.
        /// </summary>
        private void MergeSelectedItemsTables(DataTable tbBase, DataTable tbAddIn, string RunName, string KeyName, int ID)
        {
            DataColumn dtIDColumn = new System.Data.DataColumn();
            dtIDColumn.DataType = System.Type.GetType("System.Int32");
            dtIDColumn.ColumnName = sID4MERGE;

            tbBase.Columns.Add(dtIDColumn);

            if (tbAddIn != null)
            {
                foreach (DataRow dr in tbAddIn.Rows)
                {
                    try
                    {
                        DataRow dtRw = tbBase.NewRow();

                        dtRw[KeyName]    = dr[KeyName];
                        dtRw[RunName]    = dr[RunName];
                        dtRw[sID4MERGE]  = ID;
                        tbBase.Rows.Add(dtRw);
                    }
                    catch
                    {
                        //no doubles
                    }
                }//for each
            }//if not null
       }

        /// <summary>
        /// Changes the left panel's width by the horizontal drag distance and ignores any step that
        /// would make the width zero or negative. For example, a width of 100 with a change of -120
        /// would give -20 and is ignored, while a change of -30 gives 70.
        /// </summary>
        private void ResizeColumns_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double yadjust = e.HorizontalChange;

            if (LeftPanel.Width + yadjust <= 0)
            {
                return;
            }

            LeftPanel.Width += yadjust;
        }

        /// <summary>
        /// Captures the mouse for this control when a drag enters the resize area.
        /// </summary>
        private void ResizeColumns_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            this.CaptureMouse();
        }
    }
}
