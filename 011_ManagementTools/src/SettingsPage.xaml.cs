/*
 * Implements a settings page whose buttons each open a tool view as a tab in a separate taskbar
 * tab control, or bring that tab forward if it is already open. On construction the page records
 * itself as a static instance and reads every button's title and main text through
 * OleDbReader.ReadPrompt. On the first click, the page finds the taskbar by walking up its own
 * visual parents. Later clicks reuse that control. Each click handler checks a static flag on
 * AstTaskbarControls: if the flag is set, SelectExistingItem finds the tab by identifier;
 * otherwise CreateItem builds the tab, adds and selects it, and sets the flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class AstSettingsPage : UserControl, IComponentConnector
    {
        #region PROPERTIES

        /// <summary>
        /// Holds the most recently constructed page; the constructor overwrites it, and the
        /// Instance property returns it to other views.
        /// </summary>
        static AstSettingsPage _instanceThis;

        /// <summary>
        /// Taskbar tab control that receives new tool tabs. It stays null until the first button
        /// click calls FindTaskbarControl, so CreateItem and SelectExistingItem depend on a handler
        /// having filled it first.
        /// </summary>
        TabControl TaskbarControl;

        #endregion

        #region LOCALIZATION PROPERTIES

        /// <summary>
        /// Prompt keys, not display text; InitializePrompts turns each one into a string through
        /// OleDbReader.ReadPrompt with the MTControl prompt class.
        /// </summary>
        string anchorsTitle = "IDS_ANCHORS_TITLE";
        string anchorsMain = "IDS_ANCHORS_MAIN";
        string prefferedTitle = "IDS_SIZES_TITLE";
        string prefferedMain = "IDS_SIZES_MAIN";
        string optionsTitle = "IDS_OPTIONS_TITLE";
        string optionsMain = "IDS_OPTIONS_MAIN";
        string selectorTitle = "IDS_SELECTOR_TITLE";
        string selectorMain = "IDS_SELECTOR_MAIN";
        string defaultsTitle = "IDS_DEFAULTS_TITLE";
        string defaultsMain = "IDS_DEFAULTS_MAIN";
        string boltsTitle = "IDS_BOLTS_TITLE";
        string boltsMain = "IDS_BOLTS_MAIN";
        string studsTitle = "IDS_STUDS_STUD";
        string studsMain = "IDS_STUDS_MAIN";
        string editTableTitle = "IDS_TABLE_EDITOR";
        string editTableMain = "IDS_TABLE_EDITOR_MAIN";
        string objsPropTitle = "IDS_OBJ_PROP_EDITOR";
        string objsPropMain = "IDS_OBJ_PROP_MAIN";
        string convertTitle = "IDS_CONVERT_DB";
        string convertMain = "IDS_CONVERT_MAIN";

        #endregion

        #region PROMPTS

        /// <summary>
        /// Initialize prompts on localization files
        /// </summary>
        private void InitializePrompts()
        {
            //1st column initialization
            BN_ANCHORS.ButtonTextTitle = OleDbReader.ReadPrompt(this.anchorsTitle, OleDbReader.PromptClass.MTControl);
            // Each button gets its title and main text from separate keys. Only the title is later
            // copied into the taskbar header by CreateItem, so the title must already be set
            // before any click.
            BN_ANCHORS.ButtonTextMain = OleDbReader.ReadPrompt(this.anchorsMain, OleDbReader.PromptClass.MTControl);

            BN_PREFERRED_SIZES.ButtonTextTitle = OleDbReader.ReadPrompt(this.prefferedTitle, OleDbReader.PromptClass.MTControl);
            BN_PREFERRED_SIZES.ButtonTextMain = OleDbReader.ReadPrompt(this.prefferedMain, OleDbReader.PromptClass.MTControl);

            BN_OPTIONS.ButtonTextTitle = OleDbReader.ReadPrompt(this.optionsTitle, OleDbReader.PromptClass.MTControl);
            BN_OPTIONS.ButtonTextMain = OleDbReader.ReadPrompt(this.optionsMain, OleDbReader.PromptClass.MTControl);

            BN_UNITS_SELECTOR.ButtonTextTitle = OleDbReader.ReadPrompt(this.selectorTitle, OleDbReader.PromptClass.MTControl);
            BN_UNITS_SELECTOR.ButtonTextMain = OleDbReader.ReadPrompt(this.selectorMain, OleDbReader.PromptClass.MTControl);

            //2nd Column initialization
            BN_DEFAULTS.ButtonTextTitle = OleDbReader.ReadPrompt(this.defaultsTitle, OleDbReader.PromptClass.MTControl);
            BN_DEFAULTS.ButtonTextMain = OleDbReader.ReadPrompt(this.defaultsMain, OleDbReader.PromptClass.MTControl);

            BN_BOLTS.ButtonTextTitle = OleDbReader.ReadPrompt(this.boltsTitle, OleDbReader.PromptClass.MTControl);
            BN_BOLTS.ButtonTextMain = OleDbReader.ReadPrompt(this.boltsMain, OleDbReader.PromptClass.MTControl);

            BN_STUDS.ButtonTextTitle = OleDbReader.ReadPrompt(this.studsTitle, OleDbReader.PromptClass.MTControl);
            BN_STUDS.ButtonTextMain = OleDbReader.ReadPrompt(this.studsMain, OleDbReader.PromptClass.MTControl);

            BN_TABLE_EDITOR.ButtonTextTitle = OleDbReader.ReadPrompt(this.editTableTitle, OleDbReader.PromptClass.MTControl);
            BN_TABLE_EDITOR.ButtonTextMain = OleDbReader.ReadPrompt(this.editTableMain, OleDbReader.PromptClass.MTControl);

            BN_OBJ_PROP_EDITOR.ButtonTextTitle = OleDbReader.ReadPrompt(this.objsPropTitle, OleDbReader.PromptClass.MTControl);
            BN_OBJ_PROP_EDITOR.ButtonTextMain = OleDbReader.ReadPrompt(this.objsPropMain, OleDbReader.PromptClass.MTControl);

            this.BN_CONVERT_DB.ButtonTextTitle = OleDbReader.ReadPrompt(this.convertTitle, OleDbReader.PromptClass.MTControl);
            this.BN_CONVERT_DB.ButtonTextMain = OleDbReader.ReadPrompt(this.convertMain, OleDbReader.PromptClass.MTControl);
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Instance to call from other Views
        /// </summary>
        public static AstSettingsPage Instance
        {
            // Returns null until a page has been constructed. After that it returns whichever page
            // ran its constructor last.
            get { return _instanceThis; }
        }

        /// <summary>
        /// Find Taskbar control on view
        /// </summary>
        void FindTaskbarControl()
        {
            // Walks five levels up from this page: TabItem, TabControl, Grid, TabItem, then the
            // taskbar TabControl. The null checks end the walk early when a level has no parent,
            // which leaves TaskbarControl unchanged.
            TabItem parent = (TabItem)Parent;
            if (parent != null)
            {
                TabControl currentTab = (TabControl)parent.Parent;
                if (currentTab != null)
                {
                    Grid changingChildrenContainer = (Grid)currentTab.Parent;
                    if (changingChildrenContainer != null)
                    {
                        // The Grid's parent is the tab item that hosts the settings area. Its
                        // parent is the taskbar that new tool tabs are added to.
                        TabItem taskbarItem = (TabItem)changingChildrenContainer.Parent;
                        TabControl taskbarControl = (TabControl)taskbarItem.Parent;
                        if (taskbarControl != null)
                        {
                            // Stored once, so later clicks skip the walk because the handlers test
                            // TaskbarControl for null first.
                            TaskbarControl = taskbarControl;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new tabItem on Taskbar
        /// </summary>
        /// <param name="identifier"></param>
        void CreateItem(AstTaskbarControls.ControlId identifier)
        {
            // A fresh TabItem is built on every call. Duplicates are avoided only by the click
            // handlers checking the Is*Active flags before calling this method.
            TabItem newTab = new TabItem();
            // The tab style comes from the main window's resources by key. The resource is looked
            // up in the main window, not in this page.
            newTab.Style = (Style)Application.Current.MainWindow.Resources["AstTabItemTaskbarStyle"];

            //ItemContainer
            AstTaskbarControls itemContainer = new AstTaskbarControls();
            // The identifier stored on the header control is what SelectExistingItem compares
            // against when reopening a tool. Each tab's header must therefore carry the ControlId
            // that created it.
            itemContainer.Identifier = identifier;

            // The database conversion case leaves here before any tab is built. It constructs
            // ConvertDatabasesToMDF, returns without adding a tab, and sets no Is*Active flag.
            if (identifier == AstTaskbarControls.ControlId.ConvertDatabases)
            {
                ConvertDatabasesToMDF convertToMDF = new ConvertDatabasesToMDF();
                return;
            }

            #region ANCHORS
            if (identifier == AstTaskbarControls.ControlId.Anchors)
            {
                // The header reuses the button's localized title for both its main text and its
                // tooltip. The icon is taken from the button's hover image.
                itemContainer.ButtonTextMain = this.BN_ANCHORS.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_ANCHORS.IMG_ICON_HOVER.Source;
                itemContainer.ButtonTextTooltip = this.BN_ANCHORS.ButtonTextTitle;

                // Every tool view is given the same bottom margin of 36, applied to the view
                // placed inside the tab.
                WindowAE windowAE = new WindowAE();
                windowAE.Margin = new Thickness(0,0,0,36);

                newTab.Content = windowAE;
                // The static flag is what the click handler tests next time. Once it is true, the
                // handler selects the existing tab instead of calling this method again.
                AstTaskbarControls.IsAnchorsActive = true;
            }
            #endregion

            #region PREFERRED SIZES
            else if (identifier == AstTaskbarControls.ControlId.PrefferedSizes)
            {
                itemContainer.ButtonTextMain = this.BN_PREFERRED_SIZES.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_PREFERRED_SIZES.IMG_ICON_HOVER.Source;
                itemContainer.ButtonTextTooltip = this.BN_PREFERRED_SIZES.ButtonTextTitle;

                WindowPS windowPS = new WindowPS();
                windowPS.Margin = new Thickness(0, 0, 0, 36);

                newTab.Content = windowPS;
                AstTaskbarControls.IsPrefferedSizesActive = true;
            }
            #endregion

            #region DEFAULTS

            else if (identifier == AstTaskbarControls.ControlId.Defaults)
            {
                // Unlike the other branches, this one sets no tooltip on the header control, so
                // ButtonTextTooltip keeps whatever default AstTaskbarControls gives it.
                itemContainer.ButtonTextMain = this.BN_DEFAULTS.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_DEFAULTS.IMG_ICON_HOVER.Source;

                DefaultsWindow windowDF = new DefaultsWindow();
                windowDF.Margin = new Thickness(0, 0, 0, 36);

                newTab.Content = windowDF;
                AstTaskbarControls.IsDefaultsActive = true;
            }
            #endregion

            #region BOLTS

            else if (identifier == AstTaskbarControls.ControlId.Bolts)
            {
                itemContainer.ButtonTextMain = this.BN_BOLTS.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_BOLTS.IMG_ICON_HOVER.Source;
                itemContainer.ButtonTextTooltip = this.BN_BOLTS.ButtonTextTitle;

                WindowBE windowBE = new WindowBE();
                windowBE.Margin = new Thickness(0, 0, 0, 36);

                newTab.Content = windowBE;
                AstTaskbarControls.IsBoltsActive = true;
            }
            #endregion

            #region STUDS

            else if (identifier == AstTaskbarControls.ControlId.Studs)
            {
                itemContainer.ButtonTextMain = this.BN_STUDS.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_STUDS.IMG_ICON_HOVER.Source;
                itemContainer.ButtonTextTooltip = this.BN_STUDS.ButtonTextTitle;

                // The local is named windowSE, but it holds a WindowSS view.
                WindowSS windowSE = new WindowSS();
                windowSE.Margin = new Thickness(0, 0, 0, 36);

                newTab.Content = windowSE;
                AstTaskbarControls.IsStudsActive = true;
            }
            #endregion

            #region UNIT SELECTOR
            else if (identifier == AstTaskbarControls.ControlId.UnitSelector)
            {
                itemContainer.ButtonTextMain = this.BN_UNITS_SELECTOR.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_UNITS_SELECTOR.IMG_ICON_HOVER.Source;
                itemContainer.ButtonTextTooltip = this.BN_UNITS_SELECTOR.ButtonTextTitle;

                UnitSelectionWindow unitSelectionWindow = new UnitSelectionWindow();
                unitSelectionWindow.Margin = new Thickness(0, 0, 0, 36);

                newTab.Content = unitSelectionWindow;
                AstTaskbarControls.IsUnitSelectorActive = true;
            }
            #endregion

            #region EDIT TABLE
            else if (identifier == AstTaskbarControls.ControlId.TableEditor)
            {
                itemContainer.ButtonTextMain = this.BN_TABLE_EDITOR.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_TABLE_EDITOR.IMG_ICON_HOVER.Source;
                itemContainer.ButtonTextTooltip = this.BN_TABLE_EDITOR.ButtonTextTitle;

                TableEditor tableEditor = new TableEditor();
                tableEditor.Margin = new Thickness(0, 0, 0, 36);

                newTab.Content = tableEditor;
                AstTaskbarControls.IsTableEditorActive = true;
            }
            #endregion

            #region OBJS PROPERTIES EDITOR
            else if (identifier == AstTaskbarControls.ControlId.ObjPropEditor)
            {
                itemContainer.ButtonTextMain = this.BN_OBJ_PROP_EDITOR.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_OBJ_PROP_EDITOR.IMG_ICON_HOVER.Source;
                itemContainer.ButtonTextTooltip = this.BN_OBJ_PROP_EDITOR.ButtonTextTitle;

                ObjPropEditor objPropEditor = new ObjPropEditor();
                objPropEditor.Margin = new Thickness(0, 0, 0, 36);

                newTab.Content = objPropEditor;
                AstTaskbarControls.IsObjPropEditorActive = true;
            }
            #endregion

            #region OPTIONS
            else if (identifier == AstTaskbarControls.ControlId.Options)
            {
                itemContainer.ButtonTextMain = this.BN_OPTIONS.ButtonTextTitle;
                itemContainer.ButtonIconSource = this.BN_OPTIONS.IMG_ICON_HOVER.Source;
                itemContainer.ButtonTextTooltip = this.BN_OPTIONS.ButtonTextTitle;

                OptionsPage optionsPage = new OptionsPage();
                optionsPage.Margin = new Thickness(0, 0, 0, 36);

                newTab.Content = optionsPage;
                // After the matching branch, the shared finishing steps set the header to
                // itemContainer, add the tab to TaskbarControl and select it. An identifier
                // matching no branch still gets an empty tab with a header.
                AstTaskbarControls.IsOptionsActive = true;
            }
            #endregion


            #region FINISHING CREATION

            //Add itemContainer to its parent
            newTab.Header = itemContainer;

            //Add new item to Taskbar
            this.TaskbarControl.Items.Add(newTab);
            //Select this new tab
            this.TaskbarControl.SelectedItem = newTab;
                #endregion


            }

        /// <summary>
        /// Select an item on Taskbar that has the same identifier
        /// </summary>
        /// <param name="identifier"></param>
        void SelectExistingItem(AstTaskbarControls.ControlId identifier)
        {
            // Scans the tabs in order and selects the first whose header identifier matches. If
            // none matches, the method returns without changing the selection.
            foreach (object obj in this.TaskbarControl.Items)
            {
                TabItem item = obj as TabItem;
                // Every item is assumed to be a TabItem whose Header is an AstTaskbarControls, as
                // CreateItem builds them.
                AstTaskbarControls itemContainer = item.Header as AstTaskbarControls;
                if (itemContainer.Identifier == identifier)
                {
                    this.TaskbarControl.SelectedItem = item;
                    return;
                }
            }
        }

        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// InitializeComponent must run first, because it assigns the named BN_ buttons that
        /// InitializePrompts writes to.
        /// </summary>
        public AstSettingsPage()
        {
            InitializeComponent();

            // Each new page replaces the previous static instance, so Instance always refers to
            // the latest page.
            _instanceThis = this;            
            InitializePrompts();
        }
        #endregion

        #region EVENTS

        #region 1ST COLUMN
        private void OnPrefferedSizesClick(object sender, MouseButtonEventArgs e)
        {
            // The taskbar lookup is deferred to the first click. At that point the page has been
            // placed inside its tab hierarchy, so the parent walk can reach the taskbar.
            if (TaskbarControl == null)
                FindTaskbarControl();

            // The flag set by CreateItem means the tab was already created. In that case the
            // existing tab is focused and no second tab is built.
            if (AstTaskbarControls.IsPrefferedSizesActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.PrefferedSizes);
                // This early return exits before e.Handled is set, so the event is marked handled
                // only when a new tab was created.
                return;
            }

            // Example: on the first click the flag is false, so CreateItem adds a WindowPS tab and
            // sets IsPrefferedSizesActive. On the second click the flag is true, so
            // SelectExistingItem selects that same tab.
            CreateItem(AstTaskbarControls.ControlId.PrefferedSizes);
            e.Handled = true;
        }

        private void OnAnchorsClick(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            if (AstTaskbarControls.IsAnchorsActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.Anchors);
                return;
            }

            CreateItem(AstTaskbarControls.ControlId.Anchors);
            e.Handled = true;
        }

        /// <summary>
        /// Follows the same lookup, flag check, then select-or-create sequence as the other
        /// handlers, keyed to UnitSelector.
        /// </summary>
        private void UnitSelectorClick(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            if (AstTaskbarControls.IsUnitSelectorActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.UnitSelector);
                return;
            }

            CreateItem(AstTaskbarControls.ControlId.UnitSelector);
            e.Handled = true;
        }

        /// <summary>
        /// Handles the options button with the same sequence, using IsOptionsActive and
        /// ControlId.Options.
        /// </summary>
        void OnOptionsClick(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            if (AstTaskbarControls.IsOptionsActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.Options);
                return;
            }

            CreateItem(AstTaskbarControls.ControlId.Options);
            e.Handled = true;
        }
        #endregion

        #region 2ND COLUMN
        /// <summary>
        /// Handles the second column's buttons with the same pattern; each pairs one Is*Active flag
        /// with one ControlId.
        /// </summary>
        private void DefaultsClick(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            if (AstTaskbarControls.IsDefaultsActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.Defaults);
                return;
            }

            CreateItem(AstTaskbarControls.ControlId.Defaults);
            e.Handled = true;
        }

        private void BoltsClick(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            if (AstTaskbarControls.IsBoltsActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.Bolts);
                return;
            }

            CreateItem(AstTaskbarControls.ControlId.Bolts);
            e.Handled = true;
        }

        /// <summary>
        /// The studs tool tab holds a WindowSS view and is tracked by IsStudsActive.
        /// </summary>
        private void StudsClick(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            if (AstTaskbarControls.IsStudsActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.Studs);
                return;
            }

            CreateItem(AstTaskbarControls.ControlId.Studs);
            e.Handled = true;
        }

        private void TableEditorClick(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            if (AstTaskbarControls.IsTableEditorActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.TableEditor);
                return;
            }

            CreateItem(AstTaskbarControls.ControlId.TableEditor);
            e.Handled = true;
        }

        /// <summary>
        /// The object property editor tab is tracked by IsObjPropEditorActive and found again by
        /// ControlId.ObjPropEditor.
        /// </summary>
        void ObjPropEditorClick(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            if (AstTaskbarControls.IsObjPropEditorActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.ObjPropEditor);
                return;
            }

            CreateItem(AstTaskbarControls.ControlId.ObjPropEditor);
            e.Handled = true;
        }

        /// <summary>
        /// Runs on mouse left button up and follows the same sequence as the other handlers.
        /// </summary>
        void ConvertDbMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TaskbarControl == null)
                FindTaskbarControl();

            // This path tests IsConvertDbActive, but CreateItem's conversion branch never sets
            // that flag, so it stays as other code leaves it.
            if (AstTaskbarControls.IsConvertDbActive)
            {
                SelectExistingItem(AstTaskbarControls.ControlId.ConvertDatabases);
                return;
            }

            // For this identifier, CreateItem only constructs ConvertDatabasesToMDF and returns,
            // so no taskbar tab is added or selected.
            CreateItem(AstTaskbarControls.ControlId.ConvertDatabases);
            e.Handled = true;
        }
        #endregion

        #endregion


    }
}
