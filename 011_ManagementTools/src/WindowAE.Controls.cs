/*
 * Builds the WindowAE user control's whole visual tree in code and keeps each interactive element
 * in an internal field for the rest of the class. InitializeComponent assembles a DockPanel with a
 * three-button toolbar on top, a resizable list on the left and a tab control filling the rest.
 * The washer/nut tab and the anchor tab come from page builders. The anchor tab is split into
 * parameter, set and bolt-hole sub-tabs. Each builder creates its fields, hooks their events to
 * handler methods of the class, and lays the controls out on grids made by CreateFormGrid and
 * Place. In this file every field is assigned during InitializeComponent, so each one is null
 * until that method has run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ManagementTools
{
    public partial class WindowAE : UserControl
    {
        /// <summary>
        /// Toolbar buttons, stacked horizontally in a panel docked to the top of the root.
        /// </summary>
        internal Button ImportButton;
        internal Button ExportSingleButton;
        internal Button ExportFullButton;
        /// <summary>
        /// Wraps a dock panel that holds the resize thumb on its right edge and the scroll viewer
        /// filling the rest.
        /// </summary>
        internal Border LeftPanel;
        internal ScrollViewer scrollViewer;
        /// <summary>
        /// A ListView whose view is a one-column GridView, hosted inside scrollViewer.
        /// </summary>
        internal ListView RootStackPanel;
        /// <summary>
        /// Four units wide. Its DragDelta and DragEnter events go to handlers of this class.
        /// </summary>
        internal Thumb ResizeColumns;
        /// <summary>
        /// Its only child is tabCtrl. Because it is the root panel's last child, it takes whatever
        /// space the toolbar and left panel leave.
        /// </summary>
        internal Grid gridtop;
        internal TabControl tabCtrl;
        /// <summary>
        /// First of the three top-level tabs. It is given no content here.
        /// </summary>
        internal TabItem BlankTab;
        internal TabItem WasherNutTab;
        internal Label lblHeading1;
        /// <summary>
        /// Controls of the page inside WasherNutTab. On that page, column 0 holds labels, column 1
        /// toggles, column 2 inputs and column 3 the new-item buttons.
        /// </summary>
        internal Label lblWNType;
        internal ComboBox cboWNTypes;
        internal Button btnNewWNType;
        internal Label lblGrade;
        /// <summary>
        /// Toggle in column 1 beside the grade combo. Its Checked and Unchecked events have
        /// separate handlers.
        /// </summary>
        internal ToggleButton tbWNGrade;
        internal ComboBox cboWNGrade;
        internal Button btnNewGrade;
        internal Label lblDiameter;
        internal ToggleButton tbWNDiameter;
        internal ComboBox cboWNDiameter;
        internal Button btnNewDiam;
        internal Label lblSource;
        internal ComboBox cboWNSource;
        internal Button btnNewSource;
        internal Label lblPartName;
        internal TextBox txtWNPartName;
        internal Label lblHeading2;
        internal Label lblA;
        internal TextBox txtA;
        internal Label lblB;
        internal TextBox txtB;
        internal Label lblCorners;
        internal TextBox txtCorners;
        internal Label lblWeight;
        internal TextBox txtWeight;
        internal Image imgWN;
        internal Button btnApply;
        /// <summary>
        /// Holds a dock panel with tclAnchor filling it above btnAnchorApply.
        /// </summary>
        internal TabItem AnchorTab;
        internal TabControl tclAnchor;
        internal TabItem AnchorParamTab;
        /// <summary>
        /// Controls of the anchor parameters sub-tab. They use the same four-column convention as
        /// the washer/nut page.
        /// </summary>
        internal Label lblAnchorName;
        internal Label lblAnchorType;
        internal Label lblAnchorGrade;
        internal ToggleButton tbAnchorGrade;
        internal Label lblAnchorDiameter;
        internal ToggleButton tbAnchorDiameter;
        internal Label lblAnchorSource;
        internal Label lblExplode;
        internal ComboBox cboAnchorName;
        internal ComboBox cboAnchorTypes;
        internal ComboBox cboAnchorGrade;
        internal ComboBox cboAnchorDiameter;
        internal ComboBox cboAnchorSource;
        internal CheckBox chkExplode;
        internal Button btnNewAnchorName;
        internal Button btnNewAnchorGrade;
        internal Button btnAnchorNewDiam;
        internal Button btnAnchorNewSource;
        internal Image imgAnchor;
        /// <summary>
        /// Occupies the parameters grid's last row and spans all four columns.
        /// </summary>
        internal DataGrid grdParameters;
        internal TabItem AnchorSetTab;
        /// <summary>
        /// Controls of the anchor set sub-tab: one set selector and three list blocks.
        /// </summary>
        internal Label lblSets;
        internal ToggleButton tbSet;
        internal ComboBox cboSetName;
        internal Button btnNewSet;
        internal Button btnAdd;
        internal Button btnDelete;
        internal Button btnUp;
        internal Button btnDown;
        /// <summary>
        /// Each of the three lists has its own Add, Delete, Up and Down buttons with separate
        /// handlers, told apart by the suffixes 2 and 3.
        /// </summary>
        internal ListView lsvAbove;
        internal Button btnAdd2;
        internal Button btnDelete2;
        internal Button btnUp2;
        internal Button btnDown2;
        internal ListView lsvBelow;
        internal Button btnAdd3;
        internal Button btnDelete3;
        internal Button btnUp3;
        internal Button btnDown3;
        internal ListView lsvBottom;
        internal Image image1;
        internal TabItem BoltHolesTab;
        /// <summary>
        /// Controls of the bolt-holes sub-tab: labels in column 0 and inputs in column 1.
        /// </summary>
        internal Label lblHoleLocation;
        internal ComboBox cboHoleLocation;
        internal Label lblHoleType;
        internal ComboBox cboHoleType;
        internal Label lblHoleTolerance;
        internal TextBox txtHoleTolerance;
        internal Label lblHoleDepth;
        internal TextBox txtHoleDepth;
        internal Label lblHoleAngle;
        internal TextBox txtHoleAngle;
        internal Label lblHoleHeadDiam;
        internal TextBox txtHoleHeadDiam;
        internal Image imgHoles;
        /// <summary>
        /// A single Apply button below all three anchor sub-tabs, so it stays visible whichever
        /// sub-tab is selected.
        /// </summary>
        internal Button btnAnchorApply;

        /// <summary>
        /// Child order matters because a DockPanel's last child fills the remaining space. The
        /// toolbar and LeftPanel, docked top and left, are added before gridtop, and the thumb is
        /// added before the scroll viewer. Each page builder runs before its tab is added, so the
        /// fields it sets exist once the tabs are in place.
        /// </summary>
        private void InitializeComponent()
        {
            // tool bar
            this.ImportButton = new Button();
            this.ImportButton.Click += this.ImportButton_Click;
            this.ExportSingleButton = new Button();
            this.ExportSingleButton.Click += this.ExportSingleButton_Click;
            this.ExportFullButton = new Button();
            this.ExportFullButton.Click += this.ExportFullButton_Click;
            StackPanel toolBar = new StackPanel();
            toolBar.Orientation = Orientation.Horizontal;
            toolBar.Children.Add(this.ImportButton);
            toolBar.Children.Add(this.ExportSingleButton);
            toolBar.Children.Add(this.ExportFullButton);
            DockPanel.SetDock(toolBar, Dock.Top);

            // left tree
            this.RootStackPanel = new ListView();
            GridView rootView = new GridView();
            rootView.Columns.Add(new GridViewColumn());
            this.RootStackPanel.View = rootView;
            this.scrollViewer = new ScrollViewer();
            this.scrollViewer.Content = this.RootStackPanel;
            this.ResizeColumns = new Thumb();
            this.ResizeColumns.Width = 4.0;
            this.ResizeColumns.DragDelta += this.ResizeColumns_DragDelta;
            this.ResizeColumns.DragEnter += this.ResizeColumns_DragEnter;
            DockPanel leftDock = new DockPanel();
            DockPanel.SetDock(this.ResizeColumns, Dock.Right);
            leftDock.Children.Add(this.ResizeColumns);
            leftDock.Children.Add(this.scrollViewer);
            this.LeftPanel = new Border();
            this.LeftPanel.Child = leftDock;
            DockPanel.SetDock(this.LeftPanel, Dock.Left);

            // pages
            this.BlankTab = new TabItem();
            this.WasherNutTab = new TabItem();
            this.WasherNutTab.Content = this.CreateWasherNutPage();
            this.AnchorTab = new TabItem();
            this.AnchorTab.Content = this.CreateAnchorPage();

            this.tabCtrl = new TabControl();
            this.tabCtrl.Items.Add(this.BlankTab);
            this.tabCtrl.Items.Add(this.WasherNutTab);
            this.tabCtrl.Items.Add(this.AnchorTab);
            this.gridtop = new Grid();
            this.gridtop.Children.Add(this.tabCtrl);

            DockPanel root = new DockPanel();
            root.Children.Add(toolBar);
            root.Children.Add(this.LeftPanel);
            root.Children.Add(this.gridtop);
            this.Content = root;
        }

        /// <summary>
        /// Creates the washer/nut controls, wires their events and places them on a grid. The
        /// headings and the image span all four columns, with column 0 for labels, 1 for toggles, 2
        /// for inputs and 3 for the new-item buttons.
        /// </summary>
        private UIElement CreateWasherNutPage()
        {
            this.lblHeading1 = new Label();
            this.lblWNType = new Label();
            this.cboWNTypes = new ComboBox();
            this.cboWNTypes.SelectionChanged += this.cboWNTypes_SelectionChanged;
            this.btnNewWNType = new Button();
            this.btnNewWNType.Click += this.btnNewWNType_Click;

            this.lblGrade = new Label();
            this.tbWNGrade = new ToggleButton();
            this.tbWNGrade.Checked += this.tbWNGrade_Checked;
            this.tbWNGrade.Unchecked += this.tbWNGrade_Unchecked;
            this.cboWNGrade = new ComboBox();
            this.cboWNGrade.SelectionChanged += this.cboWNGrade_SelectionChanged;
            this.btnNewGrade = new Button();
            // Starts hidden and shares cboWNGrade's cell. A Grid draws later children above
            // earlier ones, so once shown it sits over the combo.
            this.btnNewGrade.Visibility = Visibility.Hidden;
            this.btnNewGrade.Click += this.btnNewGrade_Click;

            this.lblDiameter = new Label();
            this.tbWNDiameter = new ToggleButton();
            this.tbWNDiameter.Checked += this.tbWNDiameter_Checked;
            this.tbWNDiameter.Unchecked += this.tbWNDiameter_Unchecked;
            this.cboWNDiameter = new ComboBox();
            this.cboWNDiameter.SelectionChanged += this.cboWNDiameter_SelectionChanged;
            this.btnNewDiam = new Button();
            // Same arrangement as btnNewGrade: hidden, and sharing the diameter combo's cell.
            this.btnNewDiam.Visibility = Visibility.Hidden;
            this.btnNewDiam.Click += this.btnNewDiam_Click;

            this.lblSource = new Label();
            this.cboWNSource = new ComboBox();
            this.btnNewSource = new Button();
            this.btnNewSource.Click += this.btnNewSource_Click;

            this.lblPartName = new Label();
            this.txtWNPartName = new TextBox();

            this.lblHeading2 = new Label();
            this.lblA = new Label();
            this.txtA = new TextBox();
            this.lblB = new Label();
            this.txtB = new TextBox();
            this.lblCorners = new Label();
            this.txtCorners = new TextBox();
            this.lblWeight = new Label();
            this.txtWeight = new TextBox();

            this.imgWN = new Image();
            this.btnApply = new Button();
            this.btnApply.Click += this.btnApply_Click;

            // CreateFormGrid(14, 4) gives fourteen auto-height rows and four equal-width columns.
            // This page places controls in rows 0 to 12.
            Grid grid = CreateFormGrid(14, 4);
            Place(grid, this.lblHeading1, 0, 0);
            Grid.SetColumnSpan(this.lblHeading1, 4);
            Place(grid, this.lblWNType, 1, 0);
            Place(grid, this.cboWNTypes, 1, 2);
            Place(grid, this.btnNewWNType, 1, 3);
            Place(grid, this.lblGrade, 2, 0);
            Place(grid, this.tbWNGrade, 2, 1);
            Place(grid, this.cboWNGrade, 2, 2);
            // Added after cboWNGrade in the same cell, which puts it on top when visible.
            Place(grid, this.btnNewGrade, 2, 2);
            Place(grid, this.lblDiameter, 3, 0);
            Place(grid, this.tbWNDiameter, 3, 1);
            Place(grid, this.cboWNDiameter, 3, 2);
            Place(grid, this.btnNewDiam, 3, 2);
            Place(grid, this.lblSource, 4, 0);
            Place(grid, this.cboWNSource, 4, 2);
            Place(grid, this.btnNewSource, 4, 3);
            Place(grid, this.lblPartName, 5, 0);
            Place(grid, this.txtWNPartName, 5, 2);
            Place(grid, this.lblHeading2, 6, 0);
            Grid.SetColumnSpan(this.lblHeading2, 4);
            Place(grid, this.lblA, 7, 0);
            Place(grid, this.txtA, 7, 2);
            Place(grid, this.lblB, 8, 0);
            Place(grid, this.txtB, 8, 2);
            Place(grid, this.lblCorners, 9, 0);
            Place(grid, this.txtCorners, 9, 2);
            Place(grid, this.lblWeight, 10, 0);
            Place(grid, this.txtWeight, 10, 2);
            Place(grid, this.imgWN, 11, 0);
            Grid.SetColumnSpan(this.imgWN, 4);
            Place(grid, this.btnApply, 12, 3);
            return grid;
        }

        /// <summary>
        /// Nests a second tab control for the three anchor sub-pages. The Apply button is docked to
        /// the bottom and added first, so the sub-tab control fills the rest.
        /// </summary>
        private UIElement CreateAnchorPage()
        {
            this.AnchorParamTab = new TabItem();
            this.AnchorParamTab.Content = this.CreateAnchorParamPage();
            this.AnchorSetTab = new TabItem();
            this.AnchorSetTab.Content = this.CreateAnchorSetPage();
            this.BoltHolesTab = new TabItem();
            this.BoltHolesTab.Content = this.CreateBoltHolesPage();

            this.tclAnchor = new TabControl();
            this.tclAnchor.Items.Add(this.AnchorParamTab);
            this.tclAnchor.Items.Add(this.AnchorSetTab);
            this.tclAnchor.Items.Add(this.BoltHolesTab);

            this.btnAnchorApply = new Button();
            this.btnAnchorApply.HorizontalAlignment = HorizontalAlignment.Right;
            this.btnAnchorApply.Click += this.btnAnchorApply_Click;

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(this.btnAnchorApply, Dock.Bottom);
            panel.Children.Add(this.btnAnchorApply);
            panel.Children.Add(this.tclAnchor);
            return panel;
        }

        /// <summary>
        /// Eight auto rows and four columns. Rows 0 to 5 hold the selectors, row 6 the image and
        /// row 7 the parameter grid.
        /// </summary>
        private UIElement CreateAnchorParamPage()
        {
            this.lblAnchorName = new Label();
            this.lblAnchorType = new Label();
            this.lblAnchorGrade = new Label();
            this.tbAnchorGrade = new ToggleButton();
            this.tbAnchorGrade.Checked += this.tbAnchorGrade_Checked;
            this.tbAnchorGrade.Unchecked += this.tbAnchorGrade_Unchecked;
            this.lblAnchorDiameter = new Label();
            this.tbAnchorDiameter = new ToggleButton();
            this.tbAnchorDiameter.Checked += this.tbAnchorDiameter_Checked;
            this.tbAnchorDiameter.Unchecked += this.tbAnchorDiameter_Unchecked;
            this.lblAnchorSource = new Label();
            this.lblExplode = new Label();

            this.cboAnchorName = new ComboBox();
            this.cboAnchorName.SelectionChanged += this.cboAnchorName_SelectionChanged;
            this.cboAnchorTypes = new ComboBox();
            this.cboAnchorTypes.SelectionChanged += this.cboAnchorTypes_SelectionChanged;
            this.cboAnchorGrade = new ComboBox();
            this.cboAnchorGrade.SelectionChanged += this.cboAnchorGrade_SelectionChanged;
            this.cboAnchorDiameter = new ComboBox();
            this.cboAnchorDiameter.SelectionChanged += this.cboAnchorDiameter_SelectionChanged;
            this.cboAnchorSource = new ComboBox();
            this.chkExplode = new CheckBox();

            this.btnNewAnchorName = new Button();
            this.btnNewAnchorName.Click += this.btnNewAnchorName_Click;
            this.btnNewAnchorGrade = new Button();
            this.btnNewAnchorGrade.Visibility = Visibility.Hidden;
            // The anchor page's new-grade and new-diameter buttons use the same Click handlers as
            // the washer/nut page's buttons, so those handlers serve both pages.
            this.btnNewAnchorGrade.Click += this.btnNewGrade_Click;
            this.btnAnchorNewDiam = new Button();
            this.btnAnchorNewDiam.Visibility = Visibility.Hidden;
            this.btnAnchorNewDiam.Click += this.btnNewDiam_Click;
            this.btnAnchorNewSource = new Button();
            // Also shares the washer/nut page's source handler.
            this.btnAnchorNewSource.Click += this.btnNewSource_Click;

            this.imgAnchor = new Image();
            this.grdParameters = new DataGrid();

            Grid grid = CreateFormGrid(8, 4);
            Place(grid, this.lblAnchorName, 0, 0);
            Place(grid, this.cboAnchorName, 0, 2);
            Place(grid, this.btnNewAnchorName, 0, 3);
            Place(grid, this.lblAnchorType, 1, 0);
            Place(grid, this.cboAnchorTypes, 1, 2);
            Place(grid, this.lblAnchorGrade, 2, 0);
            Place(grid, this.tbAnchorGrade, 2, 1);
            Place(grid, this.cboAnchorGrade, 2, 2);
            // Added after cboAnchorGrade in the same cell, so it covers the combo when shown. The
            // diameter button below follows the same pattern.
            Place(grid, this.btnNewAnchorGrade, 2, 2);
            Place(grid, this.lblAnchorDiameter, 3, 0);
            Place(grid, this.tbAnchorDiameter, 3, 1);
            Place(grid, this.cboAnchorDiameter, 3, 2);
            Place(grid, this.btnAnchorNewDiam, 3, 2);
            Place(grid, this.lblAnchorSource, 4, 0);
            Place(grid, this.cboAnchorSource, 4, 2);
            Place(grid, this.btnAnchorNewSource, 4, 3);
            Place(grid, this.lblExplode, 5, 0);
            Place(grid, this.chkExplode, 5, 2);
            Place(grid, this.imgAnchor, 6, 0);
            Grid.SetColumnSpan(this.imgAnchor, 4);
            Place(grid, this.grdParameters, 7, 0);
            Grid.SetColumnSpan(this.grdParameters, 4);
            return grid;
        }

        /// <summary>
        /// Row 0 holds the set toggle and combo, with the hidden new-set button in the combo's
        /// cell. Rows 1 to 3 hold the three list blocks, each spanning all three columns, and row 4
        /// holds the image.
        /// </summary>
        private UIElement CreateAnchorSetPage()
        {
            this.lblSets = new Label();
            this.tbSet = new ToggleButton();
            this.tbSet.Checked += this.tbSet_Checked;
            this.tbSet.Unchecked += this.tbSet_Unchecked;
            this.cboSetName = new ComboBox();
            this.cboSetName.SelectionChanged += this.cboSetName_SelectionChanged;
            this.btnNewSet = new Button();
            this.btnNewSet.Visibility = Visibility.Hidden;
            this.btnNewSet.Click += this.btnNewSet_Click;

            this.btnAdd = new Button();
            this.btnAdd.Click += this.btnAdd_Click;
            this.btnDelete = new Button();
            this.btnDelete.Click += this.btnDelete_Click;
            this.btnUp = new Button();
            this.btnUp.Click += this.btnUp_Click;
            this.btnDown = new Button();
            this.btnDown.Click += this.btnDown_Click;
            this.lsvAbove = new ListView();

            this.btnAdd2 = new Button();
            this.btnAdd2.Click += this.btnAdd2_Click;
            this.btnDelete2 = new Button();
            this.btnDelete2.Click += this.btnDelete2_Click;
            this.btnUp2 = new Button();
            this.btnUp2.Click += this.btnUp2_Click;
            this.btnDown2 = new Button();
            this.btnDown2.Click += this.btnDown2_Click;
            this.lsvBelow = new ListView();

            this.btnAdd3 = new Button();
            this.btnAdd3.Click += this.btnAdd3_Click;
            this.btnDelete3 = new Button();
            this.btnDelete3.Click += this.btnDelete3_Click;
            this.btnUp3 = new Button();
            this.btnUp3.Click += this.btnUp3_Click;
            this.btnDown3 = new Button();
            this.btnDown3.Click += this.btnDown3_Click;
            this.lsvBottom = new ListView();

            this.image1 = new Image();

            // Rows 0 and 4 keep the auto height from CreateFormGrid. Only the list rows are
            // changed below.
            Grid grid = CreateFormGrid(5, 3);
            // The three list rows share the remaining page height so each list scrolls within it.
            for (int i = 1; i <= 3; i++)
            {
                grid.RowDefinitions[i].Height = new GridLength(1, GridUnitType.Star);
            }
            Place(grid, this.lblSets, 0, 0);
            Place(grid, this.tbSet, 0, 1);
            Place(grid, this.cboSetName, 0, 2);
            // Shares cboSetName's cell and draws over it when made visible.
            Place(grid, this.btnNewSet, 0, 2);
            UIElement aboveGroup = CreateListGroup(this.btnAdd, this.btnDelete, this.btnUp, this.btnDown, this.lsvAbove);
            Place(grid, aboveGroup, 1, 0);
            Grid.SetColumnSpan(aboveGroup, 3);
            UIElement belowGroup = CreateListGroup(this.btnAdd2, this.btnDelete2, this.btnUp2, this.btnDown2, this.lsvBelow);
            Place(grid, belowGroup, 2, 0);
            Grid.SetColumnSpan(belowGroup, 3);
            UIElement bottomGroup = CreateListGroup(this.btnAdd3, this.btnDelete3, this.btnUp3, this.btnDown3, this.lsvBottom);
            Place(grid, bottomGroup, 3, 0);
            Grid.SetColumnSpan(bottomGroup, 3);
            Place(grid, this.image1, 4, 0);
            Grid.SetColumnSpan(this.image1, 3);
            return grid;
        }

        /// <summary>
        /// Seven auto rows and two columns. Of these controls, only the hole-type combo has a
        /// handler attached.
        /// </summary>
        private UIElement CreateBoltHolesPage()
        {
            this.lblHoleLocation = new Label();
            this.cboHoleLocation = new ComboBox();
            this.lblHoleType = new Label();
            this.cboHoleType = new ComboBox();
            this.cboHoleType.SelectionChanged += this.cboHoleType_SelectionChanged;
            this.lblHoleTolerance = new Label();
            this.txtHoleTolerance = new TextBox();
            this.lblHoleDepth = new Label();
            this.txtHoleDepth = new TextBox();
            this.lblHoleAngle = new Label();
            this.txtHoleAngle = new TextBox();
            this.lblHoleHeadDiam = new Label();
            this.txtHoleHeadDiam = new TextBox();
            this.imgHoles = new Image();

            Grid grid = CreateFormGrid(7, 2);
            Place(grid, this.lblHoleLocation, 0, 0);
            Place(grid, this.cboHoleLocation, 0, 1);
            Place(grid, this.lblHoleType, 1, 0);
            Place(grid, this.cboHoleType, 1, 1);
            Place(grid, this.lblHoleTolerance, 2, 0);
            Place(grid, this.txtHoleTolerance, 2, 1);
            Place(grid, this.lblHoleDepth, 3, 0);
            Place(grid, this.txtHoleDepth, 3, 1);
            Place(grid, this.lblHoleAngle, 4, 0);
            Place(grid, this.txtHoleAngle, 4, 1);
            Place(grid, this.lblHoleHeadDiam, 5, 0);
            Place(grid, this.txtHoleHeadDiam, 5, 1);
            Place(grid, this.imgHoles, 6, 0);
            Grid.SetColumnSpan(this.imgHoles, 2);
            return grid;
        }

        /// <summary>
        /// The buttons sit in a horizontal row docked to the top. The list is added last, so it
        /// fills the rest of the group's height, which the star rows of the set page supply.
        /// </summary>
        private static UIElement CreateListGroup(Button add, Button delete, Button up, Button down, ListView list)
        {
            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.Children.Add(add);
            buttons.Children.Add(delete);
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel group = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Top);
            group.Children.Add(buttons);
            group.Children.Add(list);
            return group;
        }

        /// <summary>
        /// Every row is auto-height. A new ColumnDefinition defaults to one star width, so the
        /// columns split the width equally: four columns each get a quarter. Callers can still
        /// change rows afterwards, as CreateAnchorSetPage does.
        /// </summary>
        private static Grid CreateFormGrid(int rowCount, int columnCount)
        {
            Grid grid = new Grid();
            for (int i = 0; i < rowCount; i++)
            {
                RowDefinition row = new RowDefinition();
                row.Height = GridLength.Auto;
                grid.RowDefinitions.Add(row);
            }
            for (int i = 0; i < columnCount; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            return grid;
        }

        /// <summary>
        /// Row and column are attached properties, so callers can set a column span after this call
        /// and the Grid still honors it.
        /// </summary>
        private static void Place(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }
    }
}
