/*
 * Lets a user browse database tables in a tree, edit one table at a time in a DataGrid and write
 * the edits back. Opening a file, or the fixed list of named databases, fills MasterTreeView with
 * one root per database and one child per table. Selecting a child saves and closes the previous
 * table, loads the new one into CurrentTable through tableAdapter and binds the grid with combo,
 * check box or text columns. Key handlers, menu commands, paste and find-and-replace change
 * CurrentTable, and updateTable sends those changes. IsODBC and CurrentDBName decide how every
 * connection is opened.
 */
namespace ManagementTools
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using System.Data.Common;
  using System.IO;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;
  using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
  // The prompt reader and message box of this part were named by their older namespaces.
  using ASDbBrowser = ManagementTools;
  using ASMenuWindow = ManagementTools;

  /// <summary>
  /// Interaction logic for TableEditor.xaml
  /// </summary>
  public partial class TableEditor : UserControl
  {
    /// <summary>
    /// Shared settings instance, read once in the constructor for the default owner key.
    /// </summary>
    private AstorSettings astSettings;
    private string author;
    /// <summary>
    /// Table loaded by openTable and bound to the grid through its default view. Every edit path
    /// writes into its rows, and updateTable sends its pending row states; closeTable disposes it
    /// before the next table is opened.
    /// </summary>
    private DataTable CurrentTable;
    /// <summary>
    /// Adapter for the open table, rebuilt by each openTable call with a command builder attached
    /// so Update can generate insert, update and delete commands. While it is null no table has
    /// been opened and closeTable does nothing.
    /// </summary>
    private DbDataAdapter tableAdapter;
    /// <summary>
    /// Connection used by tableAdapter; created in openTable and closed in closeTable, while lookup
    /// and relation queries open their own short-lived connections.
    /// </summary>
    private DbConnection tableConnection;
    /// <summary>
    /// Relation rules of the open table from InfoTableRelations, read by position: 0 column name, 1
    /// referred database, 2 referred table, 3 bound column, 4 displayed column, 5 property value.
    /// Column generation turns a matching column into a combo box column.
    /// </summary>
    private DataTable ColumnLookup;
    /// <summary>
    /// Default-value rules of the open table, with the column name at 0 and the value at 1; they
    /// are applied once to CurrentTable when the table is opened.
    /// </summary>
    private DataTable ColumnDefault;
    /// <summary>
    /// Single find-and-replace window created in configureFindDlg; its events are wired once and it
    /// is shown again on each Find request.
    /// </summary>
    private FindAndReplace FindWindow;
    /// <summary>
    /// False after a file is opened, true after the named-database list is loaded. It decides
    /// whether CurrentDBName is a file path or a database name, and so how openTable, ReadTable and
    /// ReadLookupTable create their connections.
    /// </summary>
    private bool IsODBC;
    /// <summary>
    /// Re-entry guard for HandleDataGridCellEditEnding, whose CommitEdit call raises the
    /// edit-ending events again while the flag is set.
    /// </summary>
    private bool isManualEditCommit;
    /// <summary>
    /// Set while PasteData2 runs, so the edit-ending handlers neither commit nor save per cell and
    /// show no error box.
    /// </summary>
    private bool isPaste;
    /// <summary>
    /// Set when pasting a cell throws and cleared before each cell; a following Commit in
    /// grdTable_CellEditEnding then cancels the cell edit instead of saving.
    /// </summary>
    private bool isPasteError;

    /// <summary>
    /// Database names loaded by OBDCButton_Click. Each is mapped through getDatabase and becomes
    /// the header of a root tree node, which tableItemSelected later copies into CurrentDBName, so
    /// every name here needs a case in getDatabase.
    /// </summary>
    private List<string> steelTableList = new List<string>()
    {
      "AstorRules",
      "AstorDetails",
      "AstorBase",
      "AstorProfiles",
      "AstorSettings",
      "AstorControlStructure",
      "AstorBitmaps",
      "AstorProject",
      "AstorCurrentProject",
      "AstorCurrentAddIn",
      "AstorDetailsBase",
      "AstorKernelEnvironment",
      "AstorJointsCalculation",
      "AstorGratings"
    };

    /// <summary>
    /// Full path of the opened file, or the database name taken from a root node header when IsODBC
    /// is true; empty until something is opened, which openTable treats as nothing to load.
    /// </summary>
    private string CurrentDBName = "";
    /// <summary>
    /// These strings are prompt keys, not display text; each is passed to ReadPrompt to get the
    /// caption that is shown.
    /// </summary>
    private string IDS_IODLG_ERROR = "IDS_IODLG_ERROR";
    private string sWHOLEFIELD = "IDS_WHOLE_FIELD";
    private string sANYFIELD = "IDS_ANY_FIELD";
    private string sSTARTFIELD = "IDS_START_FIELD";
    private string sMATCH = "IDS_MATCH";
    private string sFINDREPLACE = "IDS_FIND_REPLACE";
    private string sFIND = "IDS_FIND";
    private string sFINDWHAT = "IDS_FIND_WHAT";
    private string sLOOKIN = "IDS_LOOK_IN";
    private string sFINDNEXT = "IDS_FIND_NEXT";
    private string sREPLACE = "IDS_REPLACE";
    private string sREPLACEWITH = "IDS_REPLACE_WITH";
    private string sREPLACEALL = "IDS_REPLACE_ALL";
    private string sENTIRETABLE = "IDS_ENTIRE_TABLE";
    private string sCOPY = "IDS_COPY";
    private string sPASTE = "IDS_PASTE";
    private string sDELETEROW = "IDS_DELETE_ROW";
    private string sCLEAR = "IDS_CLEAR";
    private string sNOTFOUND = "IDS_TEXT_NOT_FOUND";
    private string sCANCEL = "IDS_SIZES_CANCEL";
    private string sOPENODBC = "IDS_OPEN_ODBC";
    private string sOPENDB = "IDS_OPEN_DATABASE";
    private string sLAST = "IDS_TE_LAST";
    private string IDS_FILTER = "IDS_FILTER";

    public TableEditor()
    {
      // InitializeComponent must run first so the named elements used below exist.
      this.InitializeComponent();
      this.MasterTreeView.Items.Clear();
      this.astSettings = AstorSettings.Instance;
      this.author = this.astSettings.GetDefaultString("ODBC_OwnerKey");
      this.IsODBC = false;
      // Ctrl+F is bound to the static CtrlFCommand on this control, so the shortcut works wherever
      // focus is inside it.
      KeyGesture fkg = new KeyGesture(Key.F, ModifierKeys.Control);
      KeyBinding findkb = new KeyBinding(CtrlFCommand, fkg);
      this.InputBindings.Add(findkb);
      string sFindReplace = ASDbBrowser.OleDbReader.ReadPrompt(sFINDREPLACE, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string sODBC = ASDbBrowser.OleDbReader.ReadPrompt(sOPENODBC, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string sDB = ASDbBrowser.OleDbReader.ReadPrompt(sOPENDB, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string sLast = ASDbBrowser.OleDbReader.ReadPrompt(sLAST, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      this.textFilter.Content = ASDbBrowser.OleDbReader.ReadPrompt(IDS_FILTER, ASDbBrowser.OleDbReader.PromptClass.MTDefaults);
      this.DBOpenButton.ToolTip = sDB;
      this.OBDCButton.ToolTip = sODBC;
      this.FindButton.ToolTip = sFindReplace;
      // Find stays disabled until tableItemSelected binds a table.
      this.FindButton.IsEnabled = false;
      this.buttonLast.Content = sLast;
      this.MenuCopy.Content = ASDbBrowser.OleDbReader.ReadPrompt(sCOPY, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      this.MenuPaste.Content = ASDbBrowser.OleDbReader.ReadPrompt(sPASTE, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      this.MenuClear.Content = ASDbBrowser.OleDbReader.ReadPrompt(sCLEAR, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      this.MenuDelete.Content = ASDbBrowser.OleDbReader.ReadPrompt(sDELETEROW, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      // The find window is built once here and reused for the lifetime of the control.
      this.configureFindDlg();
    }

    /// <summary>
    /// Creates the find window owned by the main window, sets its captions from prompt keys,
    /// subscribes this control's four handlers and fills the match-type list.
    /// </summary>
    private void configureFindDlg()
    {
      this.FindWindow = new FindAndReplace();
      this.FindWindow.Owner = Application.Current.MainWindow;
      string findreplace = ASDbBrowser.OleDbReader.ReadPrompt(sFINDREPLACE, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string findnext = ASDbBrowser.OleDbReader.ReadPrompt(sFINDNEXT, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string replace = ASDbBrowser.OleDbReader.ReadPrompt(sREPLACE, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string replaceall = ASDbBrowser.OleDbReader.ReadPrompt(sREPLACEALL, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string cancel = ASDbBrowser.OleDbReader.ReadPrompt(sCANCEL, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string match = ASDbBrowser.OleDbReader.ReadPrompt(sMATCH, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string findwhat = ASDbBrowser.OleDbReader.ReadPrompt(sFINDWHAT, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string lookin = ASDbBrowser.OleDbReader.ReadPrompt(sLOOKIN, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string replacewith = ASDbBrowser.OleDbReader.ReadPrompt(sREPLACEWITH, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string find = ASDbBrowser.OleDbReader.ReadPrompt(sFIND, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      this.FindWindow.Title = findreplace;
      this.FindWindow.buttonFind.Content = findnext;
      this.FindWindow.buttonReplace.Content = replace;
      this.FindWindow.buttonReplaceAll.Content = replaceall;
      this.FindWindow.buttonCancel.Content = cancel;
      this.FindWindow.FindLabel.Text = findwhat;
      this.FindWindow.LocationLabel.Text = lookin;
      this.FindWindow.TypeLabel.Text = match;
      this.FindWindow.ReplaceLabel.Text = replacewith;
      this.FindWindow.FindTab.Header = find;
      this.FindWindow.ReplaceTab.Header = replace;
      // The find window only raises events; the searching and replacing is done by the handlers of
      // this control.
      this.FindWindow.FindNext += new FindNextEventHandler(this.FindWindow_FindNext);
      this.FindWindow.Replace += new ReplaceEventHandler(this.FindWindow_Replace);
      this.FindWindow.ReplaceAll += new ReplaceAllEventHandler(this.FindWindow_ReplaceAll);
      this.FindWindow.GetFocus += new GetFocusEventHandler(this.FindWindow_GetFocus);
      string wholefield = ASDbBrowser.OleDbReader.ReadPrompt(sWHOLEFIELD, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string anyfield = ASDbBrowser.OleDbReader.ReadPrompt(sANYFIELD, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      string startfield = ASDbBrowser.OleDbReader.ReadPrompt(sSTARTFIELD, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      // The order of these three entries matters: FindNextRowCol and FindWindow_ReplaceAll read
      // index 0 as whole-field equality, 1 as contains and 2 as starts-with, and index 0 is
      // preselected.
      this.FindWindow.cboType.Items.Add(wholefield);
      this.FindWindow.cboType.Items.Add(anyfield);
      this.FindWindow.cboType.Items.Add(startfield);
      this.FindWindow.cboType.SelectedIndex = 0;
    }

    // Special - For Delete Key
    private void grdTable_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Delete clears every selected cell, Backspace only the first one. Each cell is resolved to
      // its row through the cell's non-public RowDataItem property, read by reflection; a cell
      // whose content is not realized as a FrameworkElement, such as one in a row scrolled out of
      // view, is passed over.
      DataGrid grid = (DataGrid)sender;
      if (e.Key == Key.Delete)
      {
        bool bChanges = false;
        for (int i = 0; i < grid.SelectedCells.Count; i++)
        {
          DataGridCellInfo selectedcellInfo = grid.SelectedCells[i];
          if (selectedcellInfo.Column.GetCellContent(selectedcellInfo.Item) is FrameworkElement cellCont)
          {
            DataGridCell cell = (DataGridCell)cellCont.Parent;
            var cellPropertyInfo = cell.GetType().GetProperty("RowDataItem", BindingFlags.Instance | BindingFlags.NonPublic);
            // The row index in the grid's items is used to find the cell on screen, while the
            // table row is taken from the row view itself.
            int row = grdTable.Items.IndexOf(cellPropertyInfo.GetValue(cell, null));
            DataRow dataRow = (cellPropertyInfo.GetValue(cell, null) as DataRowView)?.Row;
            // DisplayIndex is used as the index into the data row, so the on-screen column order
            // has to match the column order of the table.
            int column = grdTable.SelectedCells[i].Column.DisplayIndex;

            // TextBox content means the cell is being edited; then the value is nulled only when
            // at most one character remains, so Delete on the last character gives DBNull, while
            // with longer text the key keeps its normal text-box action.
            if (this.GetCell(row, this.grdTable.SelectedCells[i].Column.DisplayIndex).Content is TextBox)
            {
              TextBox tb = this.GetCell(row, this.grdTable.SelectedCells[i].Column.DisplayIndex).Content as TextBox;
              if (tb.Text.Length <= 1)
              {
                try
                {
                  // A column that rejects DBNull, such as one that does not allow nulls, throws
                  // here; the error is logged and shown and the loop goes on with the next cell.
                  dataRow[column] = DBNull.Value;
                }
                catch (Exception ex)
                {
                  Utilities.LogException(ex);
                  string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
                  ASMenuWindow.MTMessageBox.Show(ex.Message, error, MessageBoxImage.Error);
                  Application.Current.MainWindow.Cursor = Cursors.Arrow;
                }
              }
            }
            else
            {
              // A cell not in edit mode is cleared directly and marks the table for saving.
              try
              {
                dataRow[column] = DBNull.Value;
                bChanges = true;
              }
              catch (Exception ex)
              {
                Utilities.LogException(ex);
                string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
                ASMenuWindow.MTMessageBox.Show(ex.Message, error, MessageBoxImage.Error);
                Application.Current.MainWindow.Cursor = Cursors.Arrow;
              }
            }
          }
        }

        // All cleared cells are saved with a single updateTable call; three selected cells give
        // three nulls and one update.
        if (bChanges)
        {
          this.updateTable();
        }
      }
      else if (e.Key == Key.Back)
      {
        // Backspace acts only on the first selected cell and writes through CurrentTable.Rows
        // using the grid item index, with no save of its own; the change goes out with the next
        // updateTable call.
        if (this.grdTable.SelectedCells.Count > 0)
        {
          DataGridCellInfo selectedcellInfo = this.grdTable.SelectedCells[0];
          if (selectedcellInfo.Column.GetCellContent(selectedcellInfo.Item) is FrameworkElement cellCont)
          {
            DataGridCell cell = (DataGridCell)cellCont.Parent;
            var cellPropertyInfo = cell.GetType().GetProperty("RowDataItem", BindingFlags.Instance | BindingFlags.NonPublic);
            int row = grdTable.Items.IndexOf(cellPropertyInfo.GetValue(cell, null));
            int column = this.grdTable.SelectedCells[0].Column.DisplayIndex;

            if (this.GetCell(row, column).Content is TextBox)
            {
              TextBox tb = this.GetCell(row, column).Content as TextBox;
              if (tb.Text.Length <= 1)
              {
                try
                {
                  this.CurrentTable.Rows[row][column] = DBNull.Value;
                }
                catch (Exception ex)
                {
                  Utilities.LogException(ex);
                  string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
                  ASMenuWindow.MTMessageBox.Show(ex.Message, error, MessageBoxImage.Error);
                  Application.Current.MainWindow.Cursor = Cursors.Arrow;
                }
              }
            }
          }
        }
      }
    }

    private void grdTable_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
    {
    }

    // Binds footers to comboboxes
    private void grdTable_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
      // Runs once per column while the grid generates columns from CurrentTable, so ColumnLookup
      // must already hold the open table's rules. The header goes into the Select filter with
      // apostrophes doubled, so a'b becomes 'a''b', and only the first matching rule is used. A
      // matching rule whose referred table returns rows replaces the generated column with a combo
      // box column.
      bool foundLookup = false;
      var columnHeader = e.Column.Header.ToString();
      var grid = (DataGrid)sender;
      if (this.ColumnLookup.Rows.Count > 0)
      {
        var fs = this.ColumnLookup.Select(string.Format("[ColumnName]='{0}'", columnHeader.Replace("'", "''")));
        if (fs != null && fs.Length > 0)
        {
          var row = fs[0];
          string referToDb = row[1] as string;
          string referToTable = row[2] as string;
          string referToColumnBind = row[3] as string;
          string referToColumShow = row[4] as string;
          string propertyValue = row[5] as string;

          if (!string.IsNullOrWhiteSpace(referToTable))
          {
            // ReadLookupTable returns an empty table on failure, so a broken rule falls back to
            // the plain generated column.
            DataTable dt = this.ReadLookupTable(referToDb, referToTable, referToColumnBind, referToColumShow, propertyValue);

            if (dt.Rows.Count > 0)
            {
              var dgcs = new DataGridComboBoxColumn();
              dgcs.ItemsSource = ((IListSource)dt).GetList();
              // With one lookup column the same column is both stored and shown; with two or more
              // the first is stored and the second shown. For a lookup returning Id and Name the
              // cell keeps the Id while the list shows the Name.
              if (dt.Columns.Count == 1)
              {
                dgcs.SelectedValuePath = dt.Columns[0].Caption;
                dgcs.DisplayMemberPath = dt.Columns[0].Caption;
              }
              else
              {
                dgcs.SelectedValuePath = dt.Columns[0].Caption;
                dgcs.DisplayMemberPath = dt.Columns[1].Caption;
              }

              dgcs.Header = columnHeader;
              // Binding by the column name makes the combo write the selected value back into the
              // same DataRowView field the generated column would have used.
              Binding b = new Binding(columnHeader);
              dgcs.SelectedValueBinding = b;
              dgcs.EditingElementStyle = this.TryFindResource("DataGridComboBoxStyle") as Style;
              e.Column = dgcs;
              foundLookup = true;
            }
          }
        }
      }

      // Columns without a usable lookup keep the generated column and only get styles from
      // resources; a bool property yields a check box column, other types a text column.
      if (!foundLookup)
      {
        if (e.PropertyType == typeof(bool))
        {
          DataGridCheckBoxColumn col = e.Column as DataGridCheckBoxColumn;
          if (col != null)
          {
            col.EditingElementStyle = this.TryFindResource("DataGridCheckBoxStyle") as Style;
            col.ElementStyle = this.TryFindResource("DGElementStyleCkBox") as Style;
          }
        }
        else
        {
          DataGridTextColumn col = e.Column as DataGridTextColumn;
          if (col != null)
          {
            col.EditingElementStyle = this.TryFindResource("DataGridEditBox") as Style;
          }
        }
      }
    }

    /// <summary>
    /// Sets every realized selected cell to DBNull through CurrentTable.Rows, using the grid item
    /// index as row and DisplayIndex as column. Nothing is saved here; ContextMenu_Closed and other
    /// callers of updateTable send the change. Each failing cell, such as one in a non-null column,
    /// is logged and shown without stopping the loop.
    /// </summary>
    private void mnuClear_Click(object sender, RoutedEventArgs e)
    {
      for (int i = 0; i < grdTable.SelectedCells.Count; i++)
      {
        var cellInfo = grdTable.SelectedCells[i];
        if (cellInfo.Column.GetCellContent(cellInfo.Item) is FrameworkElement cellCont)
        {
          DataGridCell cell = (DataGridCell)cellCont.Parent;
          var cellPropertyInfo = cell.GetType().GetProperty("RowDataItem", BindingFlags.Instance | BindingFlags.NonPublic);
          int row = this.grdTable.Items.IndexOf(cellPropertyInfo.GetValue(cell, null));
          int column = this.grdTable.SelectedCells[i].Column.DisplayIndex;
          try
          {
            this.CurrentTable.Rows[row][column] = DBNull.Value;
          }
          catch (Exception ex)
          {
            Utilities.LogException(ex);
            string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
            ASMenuWindow.MTMessageBox.Show(ex.Message, error, MessageBoxImage.Error);
            Application.Current.MainWindow.Cursor = Cursors.Arrow;
          }
        }
      }
    }

    /// <summary>
    /// Asks for a database file and builds its tree. The filter comes from the extension the
    /// database layer reports; for an extension abc it reads Database File (.abc)|*.abc. Returns
    /// the file name without folder on success, and an empty string when the dialog is cancelled,
    /// the file is missing, the tree cannot be built or anything throws; DBOpenButton_Click resets
    /// the grid state only on a non-empty result.
    /// </summary>
    private string openDB()
    {
      string strDatabase = "";
      try
      {
        var database = ASRepository.DatabaseFactory.CreateDatabase();
        string extension = database.GetDatabaseFileExtension();

        Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
        openDialog.Filter = string.Format("Database File (.{0})|*.{0}", extension);
        openDialog.ValidateNames = false;
        openDialog.ShowDialog();

        if (File.Exists(openDialog.FileName) && File.Exists(openDialog.FileName))
        {
          // The wait cursor is restored on every exit path, including the failure return and the
          // catch.
          Application.Current.MainWindow.Cursor = Cursors.Wait;
          // CurrentDBName takes the new path before the tree is built and keeps it even if
          // building the tree fails.
          this.CurrentDBName = openDialog.FileName;
          strDatabase = Path.GetFileName(this.CurrentDBName);
          var dbFile = new ASRepository.DbFile(this.CurrentDBName);
          if (!this.getTableListFromDB(dbFile, strDatabase))
          {
            Application.Current.MainWindow.Cursor = Cursors.Arrow;
            return "";
          }

          Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }
      }
      catch (Exception ex)
      {
        Utilities.LogException(ex);
        Application.Current.MainWindow.Cursor = Cursors.Arrow;
        return "";
      }

      return strDatabase;
    }

    /// <summary>
    /// Opens a database file: CreateDBBackupForOldSQLVersions is run on its path before the
    /// connection is created, then the connection overload builds the tree.
    /// </summary>
    private bool getTableListFromDB(ASRepository.DbFile dbFile, string strDatabase)
    {
      var database = ASRepository.DatabaseFactory.CreateDatabase();
      ASRepository.Migration.DatabaseMigration.CreateDBBackupForOldSQLVersions(dbFile.Path);
      return this.getTableListFromDB(database.CreateConnection(dbFile), strDatabase);
    }

    /// <summary>
    /// Opens one of the named databases and builds its tree through the connection overload; the
    /// root shows the name passed in.
    /// </summary>
    private bool getTableListFromDB(ASRepository.eDatabase connstr, string strDatabase)
    {
      var database = ASRepository.DatabaseFactory.CreateDatabase();
      return this.getTableListFromDB(database.CreateConnection(connstr), strDatabase);
    }

    /// <summary>
    /// Builds one root node with a child per table and adds it to MasterTreeView; the connection is
    /// owned here and disposed by the using block. Schema rows are filtered on TABLE_TYPE against
    /// database.GetTableSchema, appended unquoted, so it must already be a valid filter literal,
    /// and sorted by TABLE_NAME. Returns false after logging any failure, and then no root is
    /// added.
    /// </summary>
    private bool getTableListFromDB(System.Data.Common.DbConnection dbConnection, string strDatabase)
    {
      var database = ASRepository.DatabaseFactory.CreateDatabase();
      using (dbConnection)
      {
        try
        {
          TreeViewItem dbItem = new TreeViewItem();
          dbItem.Style = this.TryFindResource("DefaultsMasterGroupTreeStyle") as Style;
          dbItem.Header = strDatabase;
          dbItem.Foreground = this.TryFindResource("BrushHover") as System.Windows.Media.Brush;
          TreeViewItem root = dbItem;
          dbConnection.Open();
          DataTable dt = dbConnection.GetSchema("Tables");
          foreach (DataRow row in dt.Select("TABLE_TYPE = " + database.GetTableSchema, "TABLE_NAME"))
          {
            string table = row["TABLE_NAME"].ToString();

            // Empty names are skipped, as is a table whose name equals the current filter text,
            // compared without case.
            if (table == string.Empty || string.Compare(table, this.editFilter.Text, true) == 0)
            {
              continue;
            }

            TreeViewItem newTableItem = new TreeViewItem();
            newTableItem.Style = this.TryFindResource("DefaultsSubGroupTreeStyle") as Style;
            newTableItem.Header = table;
            newTableItem.Foreground = this.TryFindResource("BrushHover") as System.Windows.Media.Brush;
            TreeViewItem treeTable = newTableItem;
            // Only child nodes get the Selected handler; tableItemSelected relies on this and on
            // the root being the parent of each child.
            treeTable.Selected += new RoutedEventHandler(this.tableItemSelected);
            root.Items.Add(treeTable);
          }

          // closeTable saves and closes whatever table was open before the new root appears, so
          // edits to a previous table are written out when a new database is loaded.
          this.closeTable();
          this.MasterTreeView.Items.Add(root);
        }
        catch (Exception ex)
        {
          Utilities.LogException(ex);
          Application.Current.MainWindow.Cursor = Cursors.Arrow;
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Escapes a name for use inside square brackets by doubling each closing bracket; callers add
    /// the brackets themselves. For example a]b becomes a]]b, written as [a]]b].
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
      return name.Replace("]", "]]");
    }

    /// <summary>
    /// Loads tableName from the current database into a new CurrentTable and prepares tableAdapter
    /// for saving. Errors are only logged and the cursor restored; no message is shown.
    /// </summary>
    private void openTable(string tableName)
    {
      try
      {
        // The connection follows IsODBC: a named database looked up from CurrentDBName, or the
        // file at that path.
        var database = ASRepository.DatabaseFactory.CreateDatabase();
        if (this.IsODBC == true)
        {
          var dbName = this.getDatabase(this.CurrentDBName);
          this.tableConnection = database.CreateConnection(dbName);
          _ = database.CreateConnection(dbName);
        }
        else
        {
          var fileName = new ASRepository.DbFile(this.CurrentDBName);
          this.tableConnection = database.CreateConnection(fileName);
          _ = database.CreateConnection(fileName);
        }

        // An empty CurrentDBName means no database is open, and a file that has gone since the
        // tree was built is skipped; in both cases CurrentTable is not replaced.
        if (this.CurrentDBName != "")
        {
          if (!this.IsODBC && !File.Exists(this.CurrentDBName))
          {
            return;
          }

          Application.Current.MainWindow.Cursor = Cursors.Wait;

          try
          {
            this.CurrentTable = new DataTable(tableName);
            string sql = string.Format("SELECT * FROM [{0}]", QuoteIdentifier(tableName));

            this.tableAdapter = database.CreateDataAdapter();
            this.tableAdapter.SelectCommand = database.CreateCommand(sql, this.tableConnection);
            // The command builder generates the insert, update and delete commands that
            // updateTable needs, and its bracket quote characters match the ones used in the
            // select statement.
            var builder = database.CreateCommandBuilder(this.tableAdapter);
            builder.QuotePrefix = "[";
            builder.QuoteSuffix = "]";

            // FillSchema before Fill loads primary keys, types and auto-increment flags from the
            // source; the builder needs a key to generate update and delete commands, and
            // GenerateColumnsForEmptyTable reads AutoIncrement.
            this.tableAdapter.FillSchema(this.CurrentTable, SchemaType.Source);
            this.tableAdapter.Fill(this.CurrentTable);
            try
            {
              // Failures while reading relations and defaults are ignored, so the table still
              // opens with plain columns.
              this.fillLookupFieldsAndDefaults(tableName);
            }
            catch
            {
            }
          }
          catch (Exception exc)
          {
            Utilities.LogException(exc);
            Application.Current.MainWindow.Cursor = Cursors.Arrow;
          }

          Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }
      }
      catch (Exception ex)
      {
        Utilities.LogException(ex);
        Application.Current.MainWindow.Cursor = Cursors.Arrow;
      }
    }

    private void fillLookupFieldsAndDefaults(string tableName)
    {
      Dictionary<string, string> dicParams = new Dictionary<string, string>();
      dicParams.Add("@tableName", tableName);
      string query =
        "SELECT [ColumnName],[ReferToDb],[ReferToTable],[ReferToBindedColumn],[ReferToDisplayedColumn],[PropertyValue] FROM [InfoTableRelations] "
        + "WHERE [TableName]=@tableName AND [TypeProperty]='Relations'";
      this.ColumnLookup = this.ReadTable("InfoTableRelations", query, dicParams);

      query = "SELECT [ColumnName],[PropertyValue] FROM [InfoTableRelations] "
              + "WHERE [TableName]=@tableName AND [TypeProperty]='DefaultValue'";
      this.ColumnDefault = this.ReadTable("InfoTableRelations", query, dicParams);
      foreach (DataRow row in this.ColumnDefault.Rows)
      {
        var columnName = row[0] as string;
        var propertyValue = row[1] as string;
        // Surrounding double quotes are removed, so a stored value "ABC" becomes ABC; rules for
        // columns the table lacks and blank values are skipped.
        propertyValue = propertyValue.Trim('\"');
        if (!this.CurrentTable.Columns.Contains(columnName))
        {
          continue;
        }

        if (string.IsNullOrWhiteSpace(propertyValue))
        {
          continue;
        }

        // The value is converted by the column's type name: strings are used as they are, Int32
        // and Int16 go through int.TryParse, Double and Boolean through their own TryParse. A
        // value that fails to parse, or a column of any other type, keeps its existing default;
        // 12.5 on an Int32 column is ignored.
        var columnType = this.CurrentTable.Columns[columnName].DataType.Name;
        switch (columnType)
        {
          case "String":
            this.CurrentTable.Columns[columnName].DefaultValue = propertyValue;
            break;
          case "Int32":
          case "Int16":
            int valueint = 0;
            if (int.TryParse(propertyValue, out valueint))
            {
              this.CurrentTable.Columns[columnName].DefaultValue = valueint;
            }

            break;
          case "Double":
            double valuedouble = 0;
            if (double.TryParse(propertyValue, out valuedouble))
            {
              this.CurrentTable.Columns[columnName].DefaultValue = valuedouble;
            }

            break;
          case "Boolean":
            bool valuebool = false;
            if (bool.TryParse(propertyValue, out valuebool))
            {
              this.CurrentTable.Columns[columnName].DefaultValue = valuebool;
            }

            break;
        }
      }

      // Bool columns still without a default get false, so rows added in the grid start with an
      // unchecked box instead of DBNull.
      foreach (DataColumn col in this.CurrentTable.Columns)
      {
        if (col.DataType == typeof(bool))
        {
          if (col.DefaultValue == DBNull.Value)
          {
            col.DefaultValue = false;
          }
        }
      }
    }

    // Updates the Database with any new changes
    private void updateTable()
    {
      // Deleted rows are sent first, then modified ones, then added ones, so removals reach the
      // database before inserts that could reuse their keys; the last call covers any row still
      // pending. Update stops at the first failing row, so that row and those not yet sent keep
      // their state and are tried again by the next call; the error is logged and shown.
      try
      {
        this.tableAdapter.Update(this.CurrentTable.Select(null, null, DataViewRowState.Deleted));
        this.tableAdapter.Update(this.CurrentTable.Select(null, null, DataViewRowState.ModifiedCurrent));
        this.tableAdapter.Update(this.CurrentTable.Select(null, null, DataViewRowState.Added));
        this.tableAdapter.Update(this.CurrentTable);
      }
      catch (Exception ex)
      {
        Utilities.LogException(ex);
        string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
        ASMenuWindow.MTMessageBox.Show(ex.Message, error, MessageBoxImage.Error);
        Application.Current.MainWindow.Cursor = Cursors.Arrow;
      }
    }

    // Closes the Database connection
    private void closeTable()
    {
      // Saves pending changes of the open table, then closes its connection and disposes the
      // adapter and the table; before the first table is opened it does nothing.
      if (this.tableAdapter != null)
      {
        this.updateTable();
        this.tableConnection.Close();
        this.tableAdapter.Dispose();
        if (this.CurrentTable != null)
        {
          this.CurrentTable.Dispose();
        }
      }
    }

    /// <summary>
    /// Runs a parameterized query against the current database on a fresh connection, opened the
    /// same way as in openTable, and returns the rows. Each dictionary entry becomes a parameter
    /// named by its key with the string as value. The result is never null: on failure the error is
    /// logged and the empty or partly filled table is returned. tableName only names the returned
    /// DataTable.
    /// </summary>
    private DataTable ReadTable(string tableName, string query, Dictionary<string, string> paramDic)
    {
      DataTable dt = new DataTable(tableName);

      DbConnection connection = null;
      var database = ASRepository.DatabaseFactory.CreateDatabase();
      if (this.IsODBC == true)
      {
        var dbName = this.getDatabase(this.CurrentDBName);
        connection = database.CreateConnection(dbName);
      }
      else
      {
        var fileName = new ASRepository.DbFile(this.CurrentDBName);
        connection = database.CreateConnection(fileName);
      }

      using (connection)
      {
        try
        {
          using (var command = connection.CreateCommand())
          {
            command.CommandText = query;
            foreach (var par in paramDic)
            {
              DbParameter p = command.CreateParameter();
              p.ParameterName = par.Key;
              p.Value = par.Value;
              command.Parameters.Add(p);
            }

            using (var adapter = database.CreateDataAdapter())
            {
              adapter.SelectCommand = command;
              adapter.FillSchema(dt, SchemaType.Source);
              adapter.Fill(dt);
            }
          }
        }
        catch (Exception exc)
        {
          Utilities.LogException(exc);
        }
      }

      return dt;
    }

    // Handles OBDC Button click events, populates
    // a master list of all Steel Databases
    private void OBDCButton_Click(object sender, RoutedEventArgs e)
    {
      // Rebuilds the tree from steelTableList, one root per named database. Names that map to
      // AstorControlStructureReadOnly, the fallback of getDatabase, and AstorCurrentProject are
      // left out. A database that fails to open adds no root, since getTableListFromDB returns
      // false first.
      this.MasterTreeView.Items.Clear();
      foreach (string s in this.steelTableList)
      {
        var db = this.getDatabase(s);
        if (db != ASRepository.eDatabase.AstorControlStructureReadOnly
            && db != ASRepository.eDatabase.AstorCurrentProject)
        {
          _ = this.getTableListFromDB(db, s);
        }
      }

      // IsODBC is set only after the tree is built; the grid is cleared and Find disabled until a
      // table is chosen.
      this.grdTable.ItemsSource = null;
      this.IsODBC = true;
      this.FindButton.IsEnabled = false;
    }

    // Handles Database Open Button click events, populates a list with Database tables
    private void DBOpenButton_Click(object sender, RoutedEventArgs e)
    {
      // The tree is cleared before the dialog opens; the grid, IsODBC and Find are reset only when
      // openDB returns a file name.
      this.MasterTreeView.Items.Clear();
      if (this.openDB() != "")
      {
        this.grdTable.ItemsSource = null;
        this.IsODBC = false;
        this.FindButton.IsEnabled = false;
      }
    }

    // Handles Tree view Item selected events
    private void tableItemSelected(object sender, RoutedEventArgs e)
    {
      // Handles Selected on a table node. Selected bubbles, so the checks on the sender and on a
      // TreeViewItem parent keep root nodes out.
      if (!(sender is TreeViewItem item))
      {
        return;
      }

      if (!(item.Parent is TreeViewItem parent))
      {
        return;
      }

      // With named databases the root header is the database name that getDatabase maps; with a
      // file, CurrentDBName already holds the path.
      if (this.IsODBC)
      {
        this.CurrentDBName = parent.Header.ToString();
      }

      // The previous table is saved and closed before openTable replaces CurrentTable,
      // tableAdapter and tableConnection.
      this.closeTable();
      string selectedTablename = item.Header.ToString();
      this.openTable(selectedTablename);
      if (this.CurrentTable != null)
      {
        // ItemsSource is cleared and the columns removed before rebinding, so the columns are
        // generated afresh for the new table through grdTable_AutoGeneratingColumn.
        this.grdTable.ItemsSource = null;
        this.grdTable.AutoGenerateColumns = true;
        this.grdTable.Columns.Clear();
        // For a table without rows, GenerateColumnsForEmptyTable builds the columns itself and
        // turns auto-generation off, so binding the view below keeps them.
        if (this.CurrentTable.Rows.Count == 0)
        {
          this.GenerateColumnsForEmptyTable(this.grdTable, this.CurrentTable);
        }

        this.grdTable.ItemsSource = this.CurrentTable.AsDataView();
        this.FindButton.IsEnabled = true;
      }
      else
      {
        this.grdTable.ItemsSource = null;
        this.FindButton.IsEnabled = false;
      }
    }

    /// <summary>
    /// Maps a database name to its enum value; AstCrtlDb and AstorControlStructure give the same
    /// value. Any other name, including a file path, gives AstorControlStructureReadOnly, which
    /// OBDCButton_Click and ReadLookupTable treat as no named database. AstorRules gives
    /// AstorRules, an unknown name gives the fallback.
    /// </summary>
    private ASRepository.eDatabase getDatabase(string dbName)
    {
      ASRepository.eDatabase curdb = ASRepository.eDatabase.AstorControlStructureReadOnly;
      switch (dbName)
      {
        case "AstorRules":
          curdb = ASRepository.eDatabase.AstorRules;
          break;
        case "AstorDetails":
          curdb = ASRepository.eDatabase.AstorDetails;
          break;
        case "AstorBase":
          curdb = ASRepository.eDatabase.AstorBase;
          break;
        case "AstorProfiles":
          curdb = ASRepository.eDatabase.AstorProfiles;
          break;
        case "AstorSettings":
          curdb = ASRepository.eDatabase.AstorSettings;
          break;
        case "AstCrtlDb":
        case "AstorControlStructure":
          curdb = ASRepository.eDatabase.AstorControlStructure;
          break;
        case "AstorBitmaps":
          curdb = ASRepository.eDatabase.AstorBitmaps;
          break;
        case "AstorProject":
          curdb = ASRepository.eDatabase.AstorProject;
          break;
        case "AstorCurrentProject":
          curdb = ASRepository.eDatabase.AstorCurrentProject;
          break;
        case "AstorCurrentAddIn":
          curdb = ASRepository.eDatabase.AstorCurrentAddIn;
          break;
        case "AstorDetailsBase":
          curdb = ASRepository.eDatabase.AstorDetailsBase;
          break;
        case "AstorKernelEnvironment":
          curdb = ASRepository.eDatabase.AstorKernelEnvironment;
          break;
        case "AstorJointsCalculation":
          curdb = ASRepository.eDatabase.AstorJointsCalculation;
          break;
        case "AstorGratings":
          curdb = ASRepository.eDatabase.AstorGratings;
          break;
        case "AstorDetailsCurrent":
          curdb = ASRepository.eDatabase.AstorDetailsCurrent;
          break;
      }

      return curdb;
    }

    /// <summary>
    /// Scrolls the last grid item into view without changing the selection; an empty grid is left
    /// alone.
    /// </summary>
    private void buttonLast_Click(object sender, RoutedEventArgs e)
    {
      if (this.grdTable.Items.Count > 0)
      {
        this.grdTable.ScrollIntoView(this.grdTable.Items[this.grdTable.Items.Count - 1]);
      }
    }

    /// <summary>
    /// The location list is refreshed from the current selection before the window is shown; Show
    /// is modeless, so the grid stays usable while the window is open.
    /// </summary>
    private void FindButton_Click(object sender, RoutedEventArgs e)
    {
      if (this.CurrentTable != null)
      {
        this.SetFindWindowLocation();
        this.FindWindow.Show();
      }
    }

    // Sets the find location if the cells have been selected
    private void SetFindWindowLocation()
    {
      // The first comboBox selection does not change
      if (this.FindWindow.cboLocation.Items.Count > 1)
      {
        // if the selected cell is same as one of the selections - don't do anything.
        if (this.grdTable.SelectedCells.Count > 0)
        {
          // cboLocation holds at most two entries: index 0 the entire-table caption, index 1 the
          // header of the first selected cell's column. When index 1 already names that column the
          // list is left as it is, keeping the user's choice.
          if (this.grdTable.SelectedCells[0].Column.Header.ToString() == this.FindWindow.cboLocation.Items[1].ToString())
          {
            return;
          }
        }
      }

      // The earlier index is kept so a column search follows the selection: if the second entry
      // was chosen for a column Name and the user now selects a cell in Weight, the list becomes
      // entire table and Weight, with Weight chosen. With no cell selected only the entire-table
      // entry remains.
      int currentSelected = this.FindWindow.cboLocation.SelectedIndex;
      this.FindWindow.cboLocation.Items.Clear();
      string entireTable = ASDbBrowser.OleDbReader.ReadPrompt(sENTIRETABLE, ASDbBrowser.OleDbReader.PromptClass.MTControl);
      this.FindWindow.cboLocation.Items.Add(entireTable);
      this.FindWindow.cboLocation.SelectedIndex = 0;
      if (this.grdTable.SelectedCells.Count > 0)
      {
        string cellSelected = this.grdTable.SelectedCells[0].Column.Header.ToString();
        this.FindWindow.cboLocation.Items.Add(cellSelected);
        if (currentSelected == 0)
        {
          this.FindWindow.cboLocation.SelectedIndex = 0;
        }
        else
        {
          this.FindWindow.cboLocation.SelectedIndex = 1;
        }
      }
    }

    /// <summary>
    /// Replaces every occurrence of pattern without regard to case, searching upper-case copies but
    /// copying characters from original, so the text around each match keeps its case. The buffer
    /// allows for the most matches that fit, original.Length / pattern.Length, each growing by the
    /// length difference. For abab, b and xyz, inc is 4 * 2 = 8, the buffer holds 12 characters and
    /// the result is axyzaxyz. With no match position1 stays 0 and original is returned.
    /// </summary>
    private static string ReplaceEx(string original, string pattern, string replacement)
    {
      int count, position0, position1;
      count = position0 = position1 = 0;
      string upperString = original.ToUpper();
      string upperPattern = pattern.ToUpper();
      int inc = (original.Length / pattern.Length) * (replacement.Length - pattern.Length);
      char[] chars = new char[original.Length + Math.Max(0, inc)];
      while ((position0 = upperString.IndexOf(upperPattern, position1)) != -1)
      {
        for (int i = position1; i < position0; ++i)
        {
          chars[count++] = original[i];
        }

        for (int i = 0; i < replacement.Length; ++i)
        {
          chars[count++] = replacement[i];
        }

        position1 = position0 + pattern.Length;
      }

      if (position1 == 0)
      {
        return original;
      }

      for (int i = position1; i < original.Length; ++i)
      {
        chars[count++] = original[i];
      }

      return new string(chars, 0, count);
    }

    // Replace all executed in Find and Replace window
    private void FindWindow_ReplaceAll(object sender, EventArgs e)
    {
      // Replaces the find text in every matching cell and saves once at the end, using the same
      // lowered match test as FindNextRowCol. Location 0 scans the whole table from the first
      // cell, row by row across all columns; location 1 scans only the selected column, from the
      // selected row down to the last row without wrapping. Any exception ends the operation
      // silently.
      int rowDIPos, colDIPos;
      rowDIPos = colDIPos = 0;
      int typeMatch = this.FindWindow.cboType.SelectedIndex;
      string currentSearch = this.FindWindow.cboFind.Text.ToLower();
      int locationSearch = this.FindWindow.cboLocation.SelectedIndex;
      try
      {
        if (this.CurrentTable != null)
        {
          bool endOfTable = false;
          if (locationSearch == 1)
          {
            if (this.grdTable.SelectedCells.Count > 0)
            {
              DataGridCellInfo selectedcellInfo = this.grdTable.SelectedCells[0];
              if (selectedcellInfo.Column.GetCellContent(selectedcellInfo.Item) is FrameworkElement cellCont)
              {
                DataGridCell cell = (DataGridCell)cellCont.Parent;
                var cellPropertyInfo = cell.GetType().GetProperty("RowDataItem", BindingFlags.Instance | BindingFlags.NonPublic);
                rowDIPos = grdTable.Items.IndexOf(cellPropertyInfo.GetValue(cell, null));
                colDIPos = this.grdTable.SelectedCells[0].Column.DisplayIndex;
              }
            }
          }

          while (!endOfTable)
          {
            // An empty search text ends the loop at once, so nothing is replaced.
            if (currentSearch != "")
            {
              bool found = false;
              string selectedItem = this.CurrentTable.Rows[rowDIPos].ItemArray[colDIPos].ToString().ToLower();
              // For a combo box column the test uses the text the combo shows when its row is
              // realized, while the replacement below is applied to the stored value.
              if (this.grdTable.Columns[colDIPos] is DataGridComboBoxColumn)
              {
                DataGridRow dataGridRow = this.grdTable.ItemContainerGenerator.ContainerFromIndex(rowDIPos) as DataGridRow;
                if (dataGridRow != null)
                {
                  ComboBox comboBox = this.grdTable.Columns[colDIPos].GetCellContent(dataGridRow) as ComboBox;
                  if (comboBox != null)
                  {
                    selectedItem = comboBox.Text.ToLower();
                  }
                }
              }

              if (typeMatch == 0)
              {
                found = selectedItem == currentSearch;
              }
              else if (typeMatch == 1)
              {
                found = selectedItem.Contains(currentSearch);
              }
              else if (typeMatch == 2)
              {
                found = selectedItem.StartsWith(currentSearch);
              }

              if (found)
              {
                // ReplaceEx uses the find text as typed and matches without case; in contains
                // mode, with find ab and replace Q, the cell xABy becomes xQy.
                string orig = this.CurrentTable.Rows[rowDIPos].ItemArray[colDIPos].ToString();
                string s = this.FindWindow.cboFind.Text;
                string r = this.FindWindow.cboReplace.Text;
                string newOrig = ReplaceEx(orig, s, r);
                this.CurrentTable.Rows[rowDIPos][colDIPos] = newOrig;
              }

              if (locationSearch == 0)
              {
                colDIPos++;
                if (colDIPos >= this.grdTable.Columns.Count)
                {
                  colDIPos = 0;
                  rowDIPos++;
                  if (rowDIPos >= this.CurrentTable.Rows.Count)
                  {
                    endOfTable = true;
                  }
                }
              }
              else
              {
                rowDIPos++;
                if (rowDIPos >= this.CurrentTable.Rows.Count)
                {
                  endOfTable = true;
                }
              }
            }
            else
            {
              endOfTable = true;
            }
          }

          // All replacements are sent in one updateTable call.
          this.updateTable();
        }
      }
      catch
      {
      }
    }

    // Replace executed in Find and Replace window
    private void FindWindow_Replace(object sender, EventArgs e)
    {
      // Replaces in the cell found by FindNextRowCol with true, which starts testing at the
      // selected cell itself, so a cell just found by Find Next is the one replaced. The cell is
      // then scrolled into view, focused and selected, and the change saved. A miss shows the
      // not-found message; exceptions are swallowed.
      try
      {
        if (this.CurrentTable != null)
        {
          bool found = this.FindNextRowCol(true, out int idx, out int colIdx);
          if (found)
          {
            string orig = this.CurrentTable.Rows[idx].ItemArray[colIdx].ToString();
            string s = this.FindWindow.cboFind.Text;
            string r = this.FindWindow.cboReplace.Text;
            string newOrig = ReplaceEx(orig, s, r);
            this.CurrentTable.Rows[idx][colIdx] = newOrig;
            this.grdTable.ScrollIntoView(this.grdTable.Items[idx]);
            DataGridCell curCell = this.GetCell(idx, colIdx);
            if (curCell != null)
            {
              curCell.Focus();
              this.grdTable.SelectedCells.Clear();
              this.grdTable.SelectedCells.Add(new DataGridCellInfo(curCell));
            }

            this.updateTable();
          }
          else
          {
            string notfound = ASDbBrowser.OleDbReader.ReadPrompt(sNOTFOUND, ASDbBrowser.OleDbReader.PromptClass.MTControl);
            string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
            ASMenuWindow.MTMessageBox.Show(notfound, error, MessageBoxImage.Error);
          }
        }
        else
        {
          string notfound = ASDbBrowser.OleDbReader.ReadPrompt(sNOTFOUND, ASDbBrowser.OleDbReader.PromptClass.MTControl);
          string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
          ASMenuWindow.MTMessageBox.Show(notfound, error, MessageBoxImage.Error);
        }
      }
      catch
      {
      }
    }

    // Find Next executed in Find and Replace window
    private void FindWindow_FindNext(object sender, EventArgs e)
    {
      // Searches from the cell after the current selection, passing false so the cell found last
      // time is not found again, then scrolls to the match and makes it the only selected cell,
      // which becomes the start of the next search. A miss, or no open table, shows the not-found
      // message.
      try
      {
        if (this.CurrentTable != null)
        {
          bool found = this.FindNextRowCol(false, out int idx, out int colIdx);
          if (found)
          {
            // Scrolling first realizes the row, so GetCell can usually find its container
            // directly.
            this.grdTable.ScrollIntoView(this.grdTable.Items[idx]);

            DataGridCell curCell = this.GetCell(idx, colIdx);
            if (curCell != null)
            {
              curCell.Focus();
              this.grdTable.SelectedCells.Clear();
              this.grdTable.SelectedCells.Add(new DataGridCellInfo(curCell));
            }
          }
          else
          {
            string notfound = ASDbBrowser.OleDbReader.ReadPrompt(sNOTFOUND, ASDbBrowser.OleDbReader.PromptClass.MTControl);
            string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
            ASMenuWindow.MTMessageBox.Show(notfound, error, MessageBoxImage.Error);
          }
        }
        else
        {
          string notfound = ASDbBrowser.OleDbReader.ReadPrompt(sNOTFOUND, ASDbBrowser.OleDbReader.PromptClass.MTControl);
          string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
          ASMenuWindow.MTMessageBox.Show(notfound, error, MessageBoxImage.Error);
        }
      }
      catch
      {
      }
    }

    // This method finds the next Row or next Column
    private bool FindNextRowCol(bool useSelectionWithoutIncrementingValues, out int row, out int column)
    {
      // Finds the next cell matching the find window's text and mode and returns true with its row
      // and column; the outputs are 0 when nothing is found. The start is the first selected cell,
      // or row 0 and column 0 with no selection. With useSelectionWithoutIncrementingValues false
      // the start first moves one step: in entire-table mode to the next column, wrapping to
      // column 0 of the next row and from the last row to row 0; in column mode to the next row,
      // wrapping to row 0.
      bool isFound = false;
      bool hasMatch = false;
      row = 0;
      column = 0;

      try
      {
        if (this.grdTable.SelectedCells.Count > 0)
        {
          DataGridCellInfo selectedcellInfo = this.grdTable.SelectedCells[0];
          if (selectedcellInfo.Column.GetCellContent(selectedcellInfo.Item) is FrameworkElement cellCont)
          {
            DataGridCell cell = (DataGridCell)cellCont.Parent;
            var cellPropertyInfo = cell.GetType().GetProperty("RowDataItem", BindingFlags.Instance | BindingFlags.NonPublic);
            row = grdTable.Items.IndexOf(cellPropertyInfo.GetValue(cell, null));
            column = this.grdTable.SelectedCells[0].Column.DisplayIndex;
            if (useSelectionWithoutIncrementingValues == false)
            {
              if (this.FindWindow.cboLocation.SelectedIndex == 0)
              {
                column++;
                if (column >= this.grdTable.Columns.Count)
                {
                  column = 0;
                }

                if (column == 0)
                {
                  row++;
                  if (row >= this.CurrentTable.Rows.Count)
                  {
                    row = 0;
                  }
                }
              }
              else
              {
                row++;
                if (row >= this.CurrentTable.Rows.Count)
                {
                  row = 0;
                }
              }
            }
          }
          else
          {
            row = 0;
          }
        }

        // The start position is remembered so the scan can stop after wrapping around instead of
        // looping forever.
        int origColumn = column;
        int origRow = row;

        int typeMatch = this.FindWindow.cboType.SelectedIndex;
        string currentSearch = this.FindWindow.cboFind.Text.ToLower();
        int locationSearch = this.FindWindow.cboLocation.SelectedIndex;

        // Each pass tests one cell and steps as above. In entire-table mode the scan stops when it
        // wraps back to the starting row at column 0 or reaches the starting column in the
        // starting row; in column mode when it returns to the starting row. With 3 columns, 2 rows
        // and start 0,0 it tests 0,0, 0,1, 0,2, 1,0, 1,1, 1,2 and stops.
        while (!hasMatch)
        {
          if (currentSearch != "")
          {
            bool found = false;
            string selectedItem = this.CurrentTable.Rows[row].ItemArray[column].ToString().ToLower();
            if (this.grdTable.Columns[column] is DataGridComboBoxColumn)
            {
              DataGridRow dataGridRow = this.grdTable.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
              if (dataGridRow != null)
              {
                ComboBox comboBox = this.grdTable.Columns[column].GetCellContent(dataGridRow) as ComboBox;
                if (comboBox != null)
                {
                  selectedItem = comboBox.Text.ToLower();
                }
              }
            }

            if (typeMatch == 0)
            {
              found = selectedItem == currentSearch;
            }
            else if (typeMatch == 1)
            {
              found = selectedItem.Contains(currentSearch);
            }
            else if (typeMatch == 2)
            {
              found = selectedItem.StartsWith(currentSearch);
            }

            if (found)
            {
              isFound = true;
              hasMatch = true;
            }
            else
            {
              if (locationSearch == 0)
              {
                column++;
                if (column >= this.grdTable.Columns.Count)
                {
                  column = 0;
                  row++;
                  if (row >= this.CurrentTable.Rows.Count)
                  {
                    row = 0;
                  }

                  if (row == origRow)
                  {
                    hasMatch = true;
                  }
                }

                if (column == origColumn)
                {
                  if (row >= this.CurrentTable.Rows.Count)
                  {
                    row = 0;
                  }

                  if (row == origRow)
                  {
                    hasMatch = true;
                  }
                }
              }
              else
              {
                row++;
                if (row >= this.CurrentTable.Rows.Count)
                {
                  row = 0;
                }

                if (row == origRow)
                {
                  hasMatch = true;
                }
              }
            }
          }
          else
          {
            hasMatch = true;
          }
        }
      }
      catch (Exception exc)
      {
        // Any error, such as indexing an empty table, is logged and reported as no match.
        Utilities.LogException(exc);
        return isFound;
      }

      return isFound;
    }

    /// <summary>
    /// Depth-first search of the visual tree: each child is tested before its own subtree, and the
    /// first element of type T is returned, or the default value when none exists.
    /// </summary>
    public static T GetVisualChild<T>(Visual parent) where T : Visual
    {
      T child = default(T);
      int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
      for (int i = 0; i < numVisuals; i++)
      {
        Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
        child = v as T;
        if (child == null)
        {
          child = GetVisualChild<T>(v);
        }

        if (child != null)
        {
          break;
        }
      }

      return child;
    }

    /// <summary>
    /// Returns the cell container at a row index and column index, or null. Rows and cells are
    /// virtualized, so when a container does not exist yet the row or column is scrolled into view
    /// and the generator is asked again. Any exception, such as a row index out of range or a
    /// missing cells presenter, also gives null.
    /// </summary>
    public DataGridCell GetCell(int row, int column)
    {
      try
      {
        DataGridRow rowContainer = (DataGridRow)this.grdTable.ItemContainerGenerator.ContainerFromIndex(row);
        if (rowContainer == null)
        {
          this.grdTable.ScrollIntoView(this.grdTable.Items[row]);
          rowContainer = (DataGridRow)this.grdTable.ItemContainerGenerator.ContainerFromIndex(row);
        }

        if (rowContainer != null)
        {
          DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
          DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
          if (cell == null)
          {
            this.grdTable.ScrollIntoView(rowContainer, this.grdTable.Columns[column]);
            cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
          }

          return cell;
        }
      }
      catch
      {
        return null;
      }

      return null;
    }

    /// <summary>
    /// Keeps the location list in line with the grid selection each time the find window gets
    /// focus.
    /// </summary>
    private void FindWindow_GetFocus(object sender, EventArgs e)
    {
      this.SetFindWindowLocation();
    }

    /// <summary>
    /// Ctrl+F is always allowed; FindButton_Click checks that a table is open.
    /// </summary>
    private void FindButton_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// RaiseEvent runs the Click handlers whether or not the button is enabled, so the CurrentTable
    /// test in FindButton_Click is what stops a search before a table is loaded.
    /// </summary>
    private void FindButton_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      this.FindButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    /// <summary>
    /// Resizes the tree panel by the drag's horizontal change, ignoring a change that would bring
    /// its width to zero or below: width 200 and change -250 gives -50 and is ignored. The test
    /// needs a numeric Width; with an automatic width the sum is NaN and nothing changes.
    /// </summary>
    private void ResizeColumnsDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      double xadjust = e.HorizontalChange;
      if (this.TableTreeCapsule.Width + xadjust > 0)
      {
        var temp = this.TableTreeCapsule;
        temp.Width += xadjust;
      }
    }

    /// <summary>
    /// Takes mouse capture for this control when a drag enters the resize area.
    /// </summary>
    private void ResizeColumnsDragEnter(object sender, DragEventArgs e)
    {
      this.CaptureMouse();
    }

    /// <summary>
    /// Shows only table nodes whose header contains the filter text, compared without case, and
    /// hides a database node when all its children are hidden, which includes a database with no
    /// tables. The filter prof keeps Profiles and hides Rules; an empty filter shows every table.
    /// </summary>
    private void editFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
      var count1 = this.MasterTreeView.Items.Count;
      for (int i = 0; i < count1; i++)
      {
        if (!(this.MasterTreeView.Items[i] is TreeViewItem parent1))
        {
          continue;
        }

        int count = 0;
        var count2 = parent1.Items.Count;
        for (int j = 0; j < count2; j++)
        {
          if (!(parent1.Items[j] is TreeViewItem tableItem1))
          {
            continue;
          }

          if (!tableItem1.Header.ToString().ToLower().Contains(this.editFilter.Text.ToLower()))
          {
            tableItem1.Visibility = Visibility.Collapsed;
            count++;
          }
          else
          {
            tableItem1.Visibility = Visibility.Visible;
          }
        }

        if (count == count2)
        {
          parent1.Visibility = Visibility.Collapsed;
        }
        else
        {
          parent1.Visibility = Visibility.Visible;
        }
      }
    }

    /// <summary>
    /// A cancelled edit is let through with e.Cancel false and nothing is saved. On commit, a
    /// pending paste error cancels the cell edit and skips the save; otherwise a row backed by a
    /// DataRowView is committed and saved through HandleDataGridCellEditEnding. Errors are shown
    /// only outside a paste.
    /// </summary>
    private void grdTable_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
      try
      {
        if (e.EditAction == DataGridEditAction.Cancel)
        {
          e.Cancel = false;
          return;
        }

        if (e.EditAction == DataGridEditAction.Commit)
        {
          DataRowView row = e.Row.Item as DataRowView;
          if (row != null)
          {
            var colType = e.Column.GetType();
            if (this.isPasteError)
            {
              row = null;

              // Fix for paste error if it occurs, cancel the edit
              this.grdTable.CancelEdit(DataGridEditingUnit.Cell);
            }
            else if (colType.Name == "DataGridTextColumn")
            {
              if (!this.isPaste)
              {
                string data = (e.EditingElement as TextBox).Text.ToString();
              }
            }
          }

          if (row != null)
          {
            this.HandleDataGridCellEditEnding(sender, e);
          }
        }
      }
      catch (Exception exc)
      {
        if (!this.isPaste)
        {
          Utilities.LogException(exc);
          string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
          ASMenuWindow.MTMessageBox.Show(exc.Message, error, MessageBoxImage.Error);
          Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }
      }
    }

    private void grdTable_CurrentCellChanged(object sender, EventArgs e)
    {
    }

    private void grdTable_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    // Menu Update occurs
    private void mnuUpdate_Click(object sender, RoutedEventArgs e)
    {
      // Saves all pending changes on request and redraws the grid.
      this.updateTable();
      this.grdTable.InvalidateVisual();
    }

    /// <summary>
    /// Commits the whole row edit so the cell value reaches the DataRow, then saves it. CommitEdit
    /// raises CellEditEnding again, and isManualEditCommit makes that nested call return without
    /// committing or saving a second time. Nothing happens during a paste.
    /// </summary>
    private void HandleDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
      try
      {
        if (!this.isManualEditCommit && !this.isPaste)
        {
          this.isManualEditCommit = true;
          var dataGrid = (DataGrid)sender;
          dataGrid.CommitEdit(DataGridEditingUnit.Row, false);
          this.updateTable();

          //
          // DataGridComboBox will call CommitEdit as ComboBox loses focus. We don't want this because
          // it will wipe out the the value we've set manually, so flag to ignore it.
          //
          this.isManualEditCommit = false;
        }
      }
      catch (Exception exc)
      {
        if (!this.isPaste)
        {
          Utilities.LogException(exc);
          string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
          ASMenuWindow.MTMessageBox.Show(exc.Message, error, MessageBoxImage.Error);
          Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }
      }
    }

    /// <summary>
    /// Writes clipboard text straight into CurrentTable, starting at the current item and current
    /// column, or column 0 under full-row selection. Empty clipboard cells leave the value
    /// unchanged and a failing cell is only logged. With a 2 by 2 clipboard, start at row 3 column
    /// 1, 4 table rows and 5 grid items, row 3 is updated and one new row is added.
    /// </summary>
    private void PasteData(object sender, RoutedEventArgs e)
    {
      try
      {
        List<string[]> pasteData = ClipboardHelper.ParseClipboardData();
        if (pasteData == null)
        {
          return;
        }

        int rowIndex = this.grdTable.Items.IndexOf(this.grdTable.CurrentItem);
        int maxRowIndex = this.grdTable.Items.Count - 1;
        int colIndex = this.grdTable.SelectionUnit != DataGridSelectionUnit.FullRow ? this.grdTable.Columns.IndexOf(this.grdTable.CurrentColumn) : 0;
        int maxColIndex = this.grdTable.Columns.Count - 1;

        for (int row = 0, ri = rowIndex; ri <= maxRowIndex; row++, ri++)
        {
          if (row >= pasteData.Count)
          {
            break;
          }

          // newRowIndex is the last existing table row, so any grid index beyond it, such as the
          // new-item row, gets a new DataRow that is added after its cells are set.
          int newRowIndex = this.CurrentTable.Rows.Count - 1;
          int cellNumberInRow = 0;
          DataRow newRow = null;
          bool isNewRow = false;
          for (int rc = colIndex; rc <= maxColIndex; rc++)
          {
            if (cellNumberInRow >= pasteData[row].Length)
            {
              break;
            }

            try
            {
              if (ri > newRowIndex && isNewRow == false)
              {
                newRow = this.CurrentTable.NewRow();
                isNewRow = true;
              }

              if (pasteData[row][cellNumberInRow].ToString() != string.Empty)
              {
                if (isNewRow)
                {
                  newRow[rc] = pasteData[row][cellNumberInRow];
                }
                else
                {
                  this.CurrentTable.Rows[ri][rc] = pasteData[row][cellNumberInRow];
                }
              }
            }
            catch (Exception exc)
            {
              Utilities.LogException(exc);
            }

            cellNumberInRow++;
          }

          if (isNewRow)
          {
            this.CurrentTable.Rows.Add(newRow);
          }
        }
      }
      catch (Exception exc)
      {
        Utilities.LogException(exc);
        string error = ASDbBrowser.OleDbReader.ReadPrompt(this.IDS_IODLG_ERROR, ASDbBrowser.OleDbReader.PromptClass.MTApplications);
        ASMenuWindow.MTMessageBox.Show(exc.Message, error, MessageBoxImage.Error);
        Application.Current.MainWindow.Cursor = Cursors.Arrow;
      }
    }

    /// <summary>
    /// Pastes through each column's OnPastingCellClipboardContent, so values pass through the
    /// column bindings, including combo columns. Rows start at the current item and columns at the
    /// current column by display index; empty clipboard cells are skipped. isPaste is held for the
    /// whole paste so edit-ending handlers do not save per cell, and nothing is saved here.
    /// </summary>
    private void PasteData2(object sender, RoutedEventArgs e)
    {
      List<string[]> pasteData = ClipboardHelper.ParseClipboardData();
      if (pasteData == null)
      {
        return;
      }

      bool newrow = false;
      this.isPaste = true;
      int minRowIndex = this.grdTable.Items.IndexOf(this.grdTable.CurrentItem);
      int maxRowIndex = this.grdTable.Items.Count - 1;
      int minColIndex = this.grdTable.SelectionUnit != DataGridSelectionUnit.FullRow ? this.grdTable.Columns.IndexOf(this.grdTable.CurrentColumn) : 0;
      int maxColIndex = this.grdTable.Columns.Count - 1;

      for (int itemc = 0, ri = minRowIndex; ri <= maxRowIndex && itemc < pasteData.Count; ri++, itemc++)
      {
        // At the last item, when the grid can add rows, AddNew on the editable view creates a row;
        // if more clipboard rows remain, maxRowIndex is recomputed so the loop reaches the new
        // placeholder. When rows cannot be added the last item is passed over.
        if (this.grdTable.CanUserAddRows && ri == maxRowIndex)
        {
          if (CollectionViewSource.GetDefaultView(this.grdTable.Items) is IEditableCollectionView currentCollection)
          {
            newrow = true;
            currentCollection.AddNew();

            // if the last itemcount is going to be updated then
            // increment it again so that we do not get out of ranch exception!
            if (itemc + 1 < pasteData.Count)
            {
              maxRowIndex = this.grdTable.Items.Count - 1;
            }
          }
        }
        else if (ri == maxRowIndex)
        {
          continue;
        }

        int colc = 0;
        for (int cindex = minColIndex; cindex <= maxColIndex && colc < pasteData[itemc].Length; cindex++, colc++)
        {
          DataGridColumn col = this.grdTable.ColumnFromDisplayIndex(cindex);

          // If there's data in the buffer to be pasted
          try
          {
            // isPasteError is reset before each cell, so after the loop it reflects only the last
            // pasted cell.
            this.isPasteError = false;
            if (pasteData[itemc][colc].ToString() != string.Empty)
            {
              col.OnPastingCellClipboardContent(this.grdTable.Items[ri], pasteData[itemc][colc]);
            }
          }
          catch (Exception)
          {
            this.isPasteError = true;
          }
        }
      }

      // After rows were added the selection is reset to the starting item, as a row or as the
      // starting cell depending on the selection unit.
      if (newrow == true)
      {
        this.grdTable.UnselectAll();
        this.grdTable.UnselectAllCells();
        this.grdTable.CurrentItem = this.grdTable.Items[minRowIndex];
        if (this.grdTable.SelectionUnit == DataGridSelectionUnit.FullRow)
        {
          this.grdTable.SelectedItem = this.grdTable.Items[minRowIndex];
        }
        else if (this.grdTable.SelectionUnit == DataGridSelectionUnit.CellOrRowHeader || this.grdTable.SelectionUnit == DataGridSelectionUnit.Cell)
        {
          this.grdTable.SelectedCells.Add(new DataGridCellInfo(this.grdTable.Items[minRowIndex], this.grdTable.Columns[minColIndex]));
        }
      }

      this.isPaste = false;
    }

    // Handles when there are no rows in the table
    private void GenerateColumnsForEmptyTable(CustomDataGrid dg, DataTable dt)
    {
      // Builds the columns of an empty table by hand, in table column order, with the same choices
      // as grdTable_AutoGeneratingColumn: a combo box column for a usable relation rule, a check
      // box column for bool, a text column otherwise. Auto-generation is turned off first so
      // binding the view keeps these columns. Each column binds by the DataColumn's string form,
      // which is its name for an ordinary column.
      dg.AutoGenerateColumns = false;
      for (int i = 0; i < dt.Columns.Count; i++)
      {
        bool foundLookup = false;
        string headertext = dt.Columns[i].ToString();
        Type type = dt.Columns[i].DataType;
        if (this.ColumnLookup.Rows.Count > 0)
        {
          var fs = this.ColumnLookup.Select(string.Format("[ColumnName]='{0}'", headertext.Replace("'", "''")));
          if (fs != null && fs.Length > 0)
          {
            var row = fs[0];
            string referToDb = row[1] as string;
            string referToTable = row[2] as string;
            string referToColumnBind = row[3] as string;
            string referToColumShow = row[4] as string;
            string propertyValue = row[5] as string;

            if (!string.IsNullOrWhiteSpace(referToTable))
            {
              DataTable dtlookup = this.ReadLookupTable(referToDb, referToTable, referToColumnBind, referToColumShow, propertyValue);

              if (dtlookup.Rows.Count > 0)
              {
                var dgcs = new DataGridComboBoxColumn();
                dgcs.ItemsSource = ((IListSource)dtlookup).GetList();
                if (dtlookup.Columns.Count == 1)
                {
                  dgcs.SelectedValuePath = dtlookup.Columns[0].Caption;
                  dgcs.DisplayMemberPath = dtlookup.Columns[0].Caption;
                }
                else
                {
                  dgcs.SelectedValuePath = dtlookup.Columns[0].Caption;
                  dgcs.DisplayMemberPath = dtlookup.Columns[1].Caption;
                }

                dgcs.Header = headertext;
                Binding b = new Binding(headertext);
                dgcs.SelectedValueBinding = b;
                dgcs.EditingElementStyle = this.TryFindResource("DataGridComboBoxStyle") as Style;
                dg.Columns.Add(dgcs);
                foundLookup = true;
              }
            }
          }
        }

        if (!foundLookup)
        {
          if (type == typeof(bool))
          {
            DataGridCheckBoxColumn ctcheck = new DataGridCheckBoxColumn();
            ctcheck.EditingElementStyle = this.TryFindResource("DataGridCheckBoxStyle") as Style;
            ctcheck.ElementStyle = this.TryFindResource("DGElementStyleCkBox") as Style;
            ctcheck.Header = headertext;
            Binding binding = new Binding(headertext);
            ctcheck.Binding = binding;
            dg.Columns.Add(ctcheck);
          }
          else
          {
            DataGridTextColumn ct = new DataGridTextColumn();
            ct.EditingElementStyle = this.TryFindResource("DataGridEditBox") as Style;
            ct.Header = headertext;
            Binding b = new Binding(headertext);
            // Auto-increment columns are bound one way so the grid never writes a value the
            // database assigns.
            if (dt.Columns[i].AutoIncrement == true)
            {
              b.Mode = BindingMode.OneWay;
            }

            ct.Binding = b;
            dg.Columns.Add(ct);
          }
        }
      }
    }

    /// <summary>
    /// Loads the rows for a lookup combo box. A table name wrapped in square brackets is unwrapped,
    /// since it is bracketed again below. A blank ReferToDb, or one getDatabase does not know,
    /// means the current database, opened as for the main table; otherwise the named database is
    /// used. Returns an empty table after logging any failure.
    /// </summary>
    private DataTable ReadLookupTable(string referToDb, string referToTable, string referToColumnBind, string referToColumShow, string propertyValue)
    {
      if (referToTable.StartsWith("[") && referToTable.EndsWith("]"))
      {
        referToTable = referToTable.TrimStart('[').TrimEnd(']');
      }

      DataTable dt = new DataTable(referToTable);
      var database = ASRepository.DatabaseFactory.CreateDatabase();
      ASRepository.eDatabase db = ASRepository.eDatabase.AstorControlStructureReadOnly;
      DbConnection connection = null;
      if (!string.IsNullOrWhiteSpace(referToDb))
      {
        db = this.getDatabase(referToDb);
      }

      if (db == ASRepository.eDatabase.AstorControlStructureReadOnly)
      {
        if (this.IsODBC == true)
        {
          db = this.getDatabase(this.CurrentDBName);
          connection = database.CreateConnection(db);
        }
        else
        {
          var dbfile = new ASRepository.DbFile(this.CurrentDBName);
          connection = database.CreateConnection(dbfile);
        }
      }
      else
      {
        connection = database.CreateConnection(db);
      }

      using (connection)
      {
        try
        {
          // The select list follows the rule: bound and displayed columns Id and Name on table t
          // give SELECT [Id],[Name] FROM [t]; a bound column alone without * selects just that
          // column; otherwise all columns. The first selected column becomes the combo's value and
          // the second its display text.
          string sqlstring = string.Format("SELECT * FROM [{0}]", QuoteIdentifier(referToTable.Trim()));
          if (!string.IsNullOrWhiteSpace(referToColumnBind))
          {
            if (string.IsNullOrWhiteSpace(referToColumShow))
            {
              if (!referToColumnBind.Contains("*"))
              {
                sqlstring = string.Format("SELECT [{0}] FROM [{1}]", QuoteIdentifier(referToColumnBind.Trim()), QuoteIdentifier(referToTable.Trim()));
              }
            }
            else
            {
              sqlstring = string.Format("SELECT [{0}],[{1}] FROM [{2}]", QuoteIdentifier(referToColumnBind.Trim()), QuoteIdentifier(referToColumShow.Trim()), QuoteIdentifier(referToTable.Trim()));
            }
          }

          using (var adapter = database.CreateDataAdapter(sqlstring, connection))
          {
            adapter.FillSchema(dt, SchemaType.Source);
            adapter.Fill(dt);
          }
        }
        catch (Exception exc)
        {
          Utilities.LogException(exc);
        }
      }

      return dt;
    }

    /// <summary>
    /// Every context menu close saves pending changes, so edits made through its items are written
    /// without a separate command.
    /// </summary>
    private void ContextMenu_Closed(object sender, RoutedEventArgs e)
    {
      this.updateTable();
    }

    /// <summary>
    /// Static, so it exists before any instance is built; the constructor binds Ctrl+F to it.
    /// </summary>
    public static System.Windows.Input.RoutedCommand CtrlFCommand = new System.Windows.Input.RoutedCommand();
    public static System.Windows.Input.RoutedCommand CtrlVCommand = new System.Windows.Input.RoutedCommand();
  }
}
