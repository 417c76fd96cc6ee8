/*
 * Provides a WPF editor for stud standards: a sidebar list of standard names, combo boxes for
 * name, grade, diameter and source, text boxes for parameters and a grid of setting rows. The
 * constructor caches tables from the AstorBase singleton. StudSettings holds the stored rows and
 * StudSettingsConv holds the same rows in the current units, and the grid edits the latter.
 * Choosing a name cascades through SelectionChanged handlers: name picks a grade, grade picks a
 * diameter, and diameter fills the text boxes and grid through loadBoltSettings. Apply writes the
 * text box values into the converted rows, converts them back into StudSettings and saves. The
 * IsNewStud flag decides whether the name is typed or selected, and it suppresses the cascade.
 */
using ManagementTools.Properties;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using Microsoft.Win32;
using ASRepository;
using ASRepository.Migration;
using static ManagementTools.MTMessageBox;

namespace ManagementTools
{
  /// <summary>
  /// Interaction logic for WindowSS.xaml
  /// </summary>
  public partial class WindowSS : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Source of every table, filter expression, save, import and export used here; the instance is
    /// taken once in the constructor and kept.
    /// </summary>
    private AstorBase astBase;
    private AstorSettings astSettings;
    /// <summary>
    /// Built in code by CreateExpanderListForBolt rather than declared in XAML, so LoadBolts must
    /// not run before loadSideBar has created it.
    /// </summary>
    private ListBox StudListBox;
    /// <summary>
    /// Stored setting rows; delete, duplicate and save work on this table, and the cascade handlers
    /// filter its DefaultView to find grades and diameters for a name.
    /// </summary>
    private DataTable StudSettings;
    /// <summary>
    /// Setting rows converted to the current units. The grid binds to its DefaultView and grid
    /// edits land here, so it is reloaded after every save to stay in step with StudSettings.
    /// </summary>
    private DataTable StudSettingsConv;
    /// <summary>
    /// Owner key read from settings in the constructor and passed on when new standards, grades and
    /// grid rows are created.
    /// </summary>
    private string author;
    /// <summary>
    /// True after btnNewBoltName accepts a typed name that is not yet saved. While set, the name is
    /// read from cboStudName.Text instead of SelectedValue, the grade and diameter cascades and
    /// filter toggles do nothing, and export is refused; list selection, BoltNameChange and a
    /// successful apply clear it.
    /// </summary>
    private bool IsNewStud;
    private DataTable StudSources;
    private DataTable StudDiameters;
    private DataTable StudGrades;

    /// <summary>
    /// Each of these strings is a prompt key passed to OleDbReader.ReadPrompt, which returns the
    /// text actually shown; the values themselves never appear on screen.
    /// </summary>
    private string sA = "IDS_ANCHORS_A";
    private string sB = "IDS_ANCHORS_B";
    private string sACROSS = "IDS_ANCHORS_ACROSS";
    private string sALONG = "IDS_ANCHORS_ALONG";
    private string sANCHORNAME = "IDS_ANCHORS_ANCHORNAME";
    private string sAPPLY = "IDS_ANCHORS_APPLY";
    private string sDELETEMSG = "IDS_ANCHORS_DELETEMSG";
    private string sDESCR = "IDS_ANCHORS_DESCRIPTION";
    private string sDIAMETER = "IDS_ANCHORS_DIAMETER";
    private string sDIAMETERDLG = "IDS_ANCHORS_DIAMETERDLG";
    private string sGEOMETRY = "IDS_ANCHORS_GEOMETRY";
    private string sGENERAL = "IDS_ANCHORS_GENERAL";
    private string sGRADE = "IDS_ANCHORS_GRADE";
    private string sINCREMENT = "IDS_ANCHORS_INCREMENT";
    private string sINVALID = "IDS_ANCHORS_INVALID";
    private string sNAME = "IDS_ANCHORS_NAME";
    private string sNEW = "IDS_ANCHORS_NEW";
    private string sNUMCORNERS = "IDS_ANCHORS_NUMCORNERS";
    private string sRENAME = "IDS_ANCHORS_RENAME";
    private string sSOURCE = "IDS_ANCHORS_SOURCE";
    private string sTYPE = "IDS_ANCHORS_TYPE";
    private string sDUPLICATE = "IDS_SIZES_DUPLICATE";
    private string sDELETE = "IDS_SIZES_DELETE";
    private string sOK = "IDS_SIZES_OK";
    private string sCANCEL = "IDS_SIZES_CANCEL";
    private string sNEWSOURCE = "IDS_ANCHORS_NEWSOURCE";
    private string sNEWNAME = "IDS_ANCHORS_NEWNAME";
    private string sMENUNEW = "IDS_SIZES_NEW";
    private string sINVALIDNAME = "IDS_ANCHORS_INVALID_NAME";
    private string sINVALIDGRADE = "IDS_ANCHORS_INVALID_GRADE";
    private string sINVALIDDIAMETER = "IDS_ANCHORS_INVALID_DIAMETER";
    private string sINVALIDSOURCE = "IDS_ANCHORS_INVALID_SOURCE";
    private string sERROR = "IDS_ANCHORS_ERROR";
    private string sNEWGRADE = "IDS_ANCHORS_NEWGRADE";
    private string sENTERGRADE = "IDS_ANCHORS_ENTERGRADE";
    private string sSAVE = "IDS_ANCHORS_INVALID_SAVE";
    private string sEXPORTFILE = "IDS_ANCHORS_EXPORT_FILE";
    private string sIMPORTFILE = "IDS_ANCHORS_IMPORT_FILE";
    private string sDISPLAYDIAMETER = "IDS_ANCHORS_DIAMETER_DISPLAY";

    private string sSTUDS = "IDS_STUDS_STUD";
    private string sIMPORT = "IDS_STUDS_IMPORT";
    private string sEXPORTSINGLE = "IDS_STUDS_EXPORT_SINGLE";
    private string sEXPORTFULL = @"IDS_STUDS_EXPORT_FULL";

    private string sCONFIRM = "IDS_WND_CONFIRM_TITLE";
    private string sNAMEERROR = "IDS_BOLTS_NAME_LENGTH_ERROR";
    private string sDBFILES = "IDS_DATABASE_FILES";

    /// <summary>
    /// InitializeComponent must run first because InitializePrompts and the loaders write to the
    /// named XAML controls. loadSideBar then creates and fills StudListBox before the tables are
    /// cached and the three lookup combos are bound. Both export buttons stay disabled until a
    /// standard is picked in the sidebar list.
    /// </summary>
    public WindowSS()
    {
      InitializeComponent();

      astBase = AstorBase.Instance;
      astSettings = AstorSettings.Instance;
      author = astSettings.GetDefaultString("ODBC_OwnerKey");
      InitializePrompts();
      loadSideBar();

      StudSettings = astBase.GetSetBoltsTable();
      StudSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);
      StudSources = astBase.GetSourcesTable();
      StudDiameters = astBase.GetStudDiametersTable();
      StudGrades = astBase.GetStudGradeTable();

      LoadDiameters(cboStudDiameter);
      LoadGrade(cboStudGrade);
      LoadSources(cboStudSource);

      IsNewStud = false;
      ExportFullButton.IsEnabled = false;
      ExportSingleButton.IsEnabled = false;
    }

    /// <summary>
    /// Shared prompts such as the "new" text are read once and reused for several labels and for
    /// all four new-item buttons.
    /// </summary>
    private void InitializePrompts()
    {
      string sPromptGrade = OleDbReader.ReadPrompt(sGRADE);
      string sPromptType = OleDbReader.ReadPrompt(sTYPE);
      string sPromptDiameter = OleDbReader.ReadPrompt(sDIAMETER);
      string sPromptSource = OleDbReader.ReadPrompt(sSOURCE);
      string sPromptNew = OleDbReader.ReadPrompt(sNEW);
      string sPromptApply = OleDbReader.ReadPrompt(sAPPLY);

      lblBoltsA.Content = OleDbReader.ReadPrompt(sA);
      lblBoltsB.Content = OleDbReader.ReadPrompt(sB);
      lblBoltsCorners.Content = OleDbReader.ReadPrompt(sNUMCORNERS);
      lblBoltName.Content = OleDbReader.ReadPrompt(sANCHORNAME);

      lblBoltGrade.Content = sPromptGrade;
      lblBoltDiameter.Content = sPromptDiameter;
      lblBoltSource.Content = sPromptSource;

      btnBoltNewDiam.Content = sPromptNew;
      btnBoltNewSource.Content = sPromptNew;
      btnNewBoltName.Content = sPromptNew;
      btnNewBoltGrade.Content = sPromptNew;
      btnBoltApply.Content = sPromptApply;

      ParamTab.Header = OleDbReader.ReadPrompt(sGENERAL);
      GeometryTab.Header = OleDbReader.ReadPrompt(sGEOMETRY);

      ImportButton.ToolTip = OleDbReader.ReadPrompt(sIMPORT);
      ExportSingleButton.ToolTip = OleDbReader.ReadPrompt(sEXPORTSINGLE);
      ExportFullButton.ToolTip = OleDbReader.ReadPrompt(sEXPORTFULL);
    }

    /// <summary>
    /// Clearing the name combo raises its SelectionChanged whenever a name was selected, and
    /// BoltNameChange then empties the grade, diameter and source choices and the grid as well.
    /// </summary>
    private void resetStudTab()
    {
      cboStudName.SelectedIndex = -1;
      cboStudGrade.SelectedIndex = -1;
      cboStudDiameter.SelectedIndex = -1;
      cboStudSource.SelectedValue = -1;
    }

    /// <summary>
    /// The handlers are attached here in creation order, but the items are added as New, Rename,
    /// Duplicate, Delete. Each handler finds the list through the menu's PlacementTarget, so the
    /// same menu works for whichever list it is attached to.
    /// </summary>
    private ContextMenu createBoltMenu()
    {
      ContextMenu mnu = new ContextMenu();
      MenuItem mnu1 = new MenuItem();
      mnu1.Header = OleDbReader.ReadPrompt(sMENUNEW);
      mnu1.Click += new System.Windows.RoutedEventHandler(this.mnuBoltAdd_Click);

      MenuItem mnu2 = new MenuItem();
      mnu2.Header = OleDbReader.ReadPrompt(sDUPLICATE);
      mnu2.Click += new System.Windows.RoutedEventHandler(this.mnuBoltDupe_Click);

      MenuItem mnu3 = new MenuItem();
      mnu3.Header = OleDbReader.ReadPrompt(sRENAME);
      mnu3.Click += new System.Windows.RoutedEventHandler(this.mnuBoltRename_Click);

      MenuItem mnu4 = new MenuItem();
      mnu4.Header = OleDbReader.ReadPrompt(sDELETE);
      mnu4.Click += new System.Windows.RoutedEventHandler(this.mnuBoltDelete_Click);

      mnu.Items.Add(mnu1);
      mnu.Items.Add(mnu3);
      mnu.Items.Add(mnu2);
      mnu.Items.Add(mnu4);
      return mnu;
    }

    private void ExportFullButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      saveExportDB(true);
    }

    private void ExportSingleButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      saveExportDB(false);
    }

    private void ImportButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      openExportDB();
    }

    /// <summary>
    /// Only clears the editor and shows the studs tab; IsNewStud is left as it is and nothing is
    /// written.
    /// </summary>
    private void mnuBoltAdd_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      resetStudTab();
      StudsTab.IsSelected = true;
      StudsTab.Tag = "stud";
    }

    /// <summary>
    /// Renames the standard selected in the list that opened the menu. Input with a single quote is
    /// rejected, empty input does nothing, and a name that already has rows in StudSettings is
    /// rejected with the invalid-name message.
    /// </summary>
    private void mnuBoltRename_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      MenuItem mnu = (MenuItem)sender;
      ListBox lb = (ListBox)((ContextMenu)mnu.Parent).PlacementTarget;
      if (lb != null)
      {
        if (lb.SelectedValue != null)
        {
          InputDialog dlg = new InputDialog();
          dlg.Owner = System.Windows.Application.Current.MainWindow;
          dlg.Title = OleDbReader.ReadPrompt(sNEWNAME);
          dlg.NameLabel.Text = OleDbReader.ReadPrompt(sNAME);
          dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL);
          dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK);
          if (dlg.DoModal() == ManagementTools.InputDialog.IDOK)
          {
            string s = dlg.InputName.Text.ToString();

            if (s.Contains("'"))
            {
              string msg = OleDbReader.ReadPrompt(sINVALIDNAME);
              string title = OleDbReader.ReadPrompt(sERROR);
              MTMessageBox.Show(msg, title, MessageBoxImage.Error);
              return;
            }

            if (s != "")
            {
              // Empty grade and -1 diameter are the values this class passes when a criterion is
              // not chosen, so this matches rows of the new name under any grade and diameter; any
              // hit means the name is taken.
              string str = astBase.GetSetBoltsFilterCriteria(s, "", -1);
              if (StudSettings.Select(str).Length != 0)
              {
                string msg = OleDbReader.ReadPrompt(sINVALIDNAME);
                string title = OleDbReader.ReadPrompt(sERROR);
                MTMessageBox.Show(msg, title, MessageBoxImage.Error);
                System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
              }
              // The old name is read only after every check has passed. The rename is then done on
              // the standard, the cached settings are reloaded under the new name, and the list is
              // reloaded with the new name selected.
              string selItem = lb.SelectedValue.ToString();
              astBase.RenameStudFromStandard(selItem, s);
              StudSettings = astBase.GetSetBoltsTable();
              StudSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);

              LoadBolts();
              loadBoltNames(s);
            }
          }
        }
      }
    }

    /// <summary>
    /// Deletes the selected standard after a Yes/No confirmation. The name shown in the question is
    /// read from the selected DataRowView through cboStudName.DisplayMemberPath, which works
    /// because LoadBolts and loadBoltNames bind both controls to the same getStudStandard columns.
    /// Filtering and deletion use the list's SelectedValue.
    /// </summary>
    private void mnuBoltDelete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      MenuItem mnu = (MenuItem)sender;
      ListBox lb = (ListBox)((ContextMenu)mnu.Parent).PlacementTarget;
      if (lb != null)
      {
        if (lb.SelectedValue != null)
        {
          string selItem = lb.SelectedValue.ToString();
          string msg = OleDbReader.ReadPrompt(sDELETEMSG);
          string name = ((DataRowView)lb.Items[lb.SelectedIndex])[cboStudName.DisplayMemberPath].ToString();
          string message = String.Format(msg, name);
          string title = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          if (MTMessageBox.Show(message, title, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
          {
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

            string str = astBase.GetSetBoltsFilterCriteria(selItem, "", -1);
            // DataTable.Select returns an array, so deleting rows inside the loop does not disturb
            // the enumeration. Delete marks the rows and the following save writes the change.
            foreach ( DataRow dr in StudSettings.Select(str))
            {
              dr.Delete();
            }

            // Rows are saved before the standard entry is removed; StudSettingsConv is then
            // reloaded so the grid no longer shows the deleted rows.
            astBase.SaveSetBoltsTable(StudSettings);
            astBase.DeleteStudFromStandard(selItem);
            StudSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);

            LoadBolts();
            resetStudTab();
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
          }
        }
      }
    }

    /// <summary>
    /// Copies every setting row of the selected standard under a new name. The checks run in this
    /// order: single quote, empty input (which does nothing), a name already in StudSettings, then
    /// a length over 32. For example, a 33-character name reaches the length check and is rejected
    /// with the name-length message.
    /// </summary>
    private void mnuBoltDupe_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      MenuItem mnu = (MenuItem)sender;
      ListBox lb = (ListBox)((ContextMenu)mnu.Parent).PlacementTarget;
      if (lb != null)
      {
        if (lb.SelectedValue != null)
        {
          InputDialog dlg1 = new InputDialog();
          dlg1.Owner = System.Windows.Application.Current.MainWindow;
          dlg1.Title = OleDbReader.ReadPrompt(sNEWNAME);
          dlg1.NameLabel.Text = OleDbReader.ReadPrompt(sNAME);
          dlg1.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL);
          dlg1.buttonOK.Content = OleDbReader.ReadPrompt(sOK);
          if (dlg1.DoModal() == ManagementTools.InputDialog.IDOK)
          {
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

            string s1 = dlg1.InputName.Text.ToString();
            if (s1.Contains("'"))
            {
              string msg = OleDbReader.ReadPrompt(sINVALIDNAME);
              string title = OleDbReader.ReadPrompt(sERROR);
              MTMessageBox.Show(msg, title, MessageBoxImage.Error);
              return;
            }

            if (s1 != "")
            {
              string str = astBase.GetSetBoltsFilterCriteria(s1, "", -1);
              if (StudSettings.Select(str).Length != 0)
              {
                string msg = OleDbReader.ReadPrompt(sINVALIDNAME);
                string title = OleDbReader.ReadPrompt(sERROR);
                MTMessageBox.Show(msg, title, MessageBoxImage.Error);
                System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
              }

              if (s1.Length > 32)
              {
                string msg = OleDbReader.ReadPrompt(sNAMEERROR);
                string title = OleDbReader.ReadPrompt(sERROR);
                MTMessageBox.Show(msg, title, MessageBoxImage.Error);
                System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
              }

              string selItem = lb.SelectedValue.ToString();
              string str2 = astBase.GetSetBoltsFilterCriteria(selItem, "", -1);
              // Select returns a snapshot array, so the copies added inside the loop are not
              // revisited. For example, a standard with five rows gains five new rows, each copied
              // with CopySetBoltsRow and then moved to the new standard name s1.
              foreach (DataRow row in StudSettings.Select(str2))
              {
                DataRow dr1 = StudSettings.NewRow();
                astBase.CopySetBoltsRow(dr1, row);
                astBase.ModifyBoltStandard(dr1, s1);
                StudSettings.Rows.Add(dr1);
              }
              // The rows are saved before the new standard is registered with the author key. The
              // converted table is then reloaded and the name combo selects the copy, which starts
              // the cascade.
              astBase.SaveSetBoltsTable(StudSettings);
              astBase.AddStudToStandard(s1, author);
              StudSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);

              LoadBolts();
              loadBoltNames(s1);
            }
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
          }
        }
      }
    }

    /// <summary>
    /// Builds the single sidebar section: an expander titled with the studs prompt that holds
    /// StudListBox, and is opened at once.
    /// </summary>
    private void loadSideBar()
    {
      Expander expander;
      string prompt = OleDbReader.ReadPrompt(sSTUDS);
      expander = this.CreateDynamicExpanderPanel(prompt);
      this.CreateExpanderListForBolt(expander);

      RootStackPanel.Items.Add(expander);
      expander.IsExpanded = true;
    }

    private Expander CreateDynamicExpanderPanel(string name)
    {
      // TryFindResource returns null for a missing key, which leaves the expander and text block
      // with their default styles rather than throwing.
      Expander expander = new Expander() { Style = (Style)this.TryFindResource("PreffSizesExpanderMaster") };
      StackPanel sp = new StackPanel();
      sp.Orientation = Orientation.Horizontal;

      TextBlock tblock = new TextBlock() { Style = (Style)this.TryFindResource("TextBlockPreffSizesMasterHeader") };
      tblock.Text = name;
      sp.Children.Add(tblock);
      expander.Header = sp;
      return expander;
    }

    private void CreateExpanderListForBolt(Expander expander)
    {
      // The Tag value "stud" is what listBox_SelectionChanged checks before acting. The context
      // menu is attached before the items are loaded, and the height is fixed at 400.
      StudListBox = new ListBox { Style = (Style)this.TryFindResource("ListBoxPreffSizes") };
      StudListBox.LostFocus += new System.Windows.RoutedEventHandler(this.listBox_LostFocus);
      StudListBox.SelectionChanged += new SelectionChangedEventHandler(this.listBox_SelectionChanged);
      StudListBox.Tag = "stud";
      ContextMenu mnu = createBoltMenu();

      StudListBox.ContextMenu = mnu;
      LoadBolts();
      StudListBox.Height = 400;
      expander.Content = StudListBox;
    }

    /// <summary>
    /// Picking a standard clears IsNewStud and loads the name combo with that value, which starts
    /// the name, grade and diameter cascade. Both export buttons are then enabled, and nothing in
    /// this class disables them again.
    /// </summary>
    private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ListBox lb = (ListBox)e.Source;
      if (lb != null)
      {
        string selItem = (string)lb.Tag;
        if ((lb.SelectedValue != null) && (selItem == "stud"))
        {
          IsNewStud = false;
          loadBoltNames(lb.SelectedValue.ToString());
          StudsTab.IsSelected = true;
          StudsTab.Tag = selItem;
          ExportFullButton.IsEnabled = true;
          ExportSingleButton.IsEnabled = true;
        }
      }
    }

    /// <summary>
    /// Clearing the selection when focus leaves means that clicking the same standard again is a
    /// real selection change and reloads it. The SelectionChanged raised by this clearing has a
    /// null SelectedValue, and the selection handler ignores it.
    /// </summary>
    private void listBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
    {
      ListBox lb = (ListBox)sender;
      if (lb != null)
      {
        lb.SelectedItem = null;
      }
    }

    /// <summary>
    /// Note the out order: getStudStandard yields the display column first and the value column
    /// second, unlike the grade, source and diameter getters below. A null table leaves the list
    /// bound as before.
    /// </summary>
    private void LoadBolts()
    {
      string DisplayMember;
      string ValueMember;
      DataTable dt = astBase.getStudStandard(out DisplayMember, out ValueMember);
      if (dt != null)
      {
        dt.DefaultView.Sort = DisplayMember + " ASC";
        StudListBox.ItemsSource = dt.DefaultView;
        StudListBox.DisplayMemberPath = DisplayMember;
        StudListBox.SelectedValuePath = ValueMember;
      }
    }

    /// <summary>
    /// getStudGrades yields the value column first and the display column second; the view is
    /// sorted by the display text.
    /// </summary>
    private void LoadGrade(System.Windows.Controls.ComboBox cb)
    {
      string ValueMember;
      string DisplayMember;
      DataTable dt = astBase.getStudGrades(out ValueMember, out DisplayMember);

      if (dt != null)
      {
        dt.DefaultView.Sort = DisplayMember + " ASC";
        cb.ItemsSource = dt.DefaultView;
        cb.DisplayMemberPath = DisplayMember;
        cb.SelectedValuePath = ValueMember;
      }
    }

    private void LoadSources(System.Windows.Controls.ComboBox cb)
    {
      string ValueMember;
      string DisplayMember;
      DataTable dt = astBase.getSources(out ValueMember, out DisplayMember);

      if (dt != null)
      {
        dt.DefaultView.Sort = DisplayMember + " ASC";
        cb.ItemsSource = dt.DefaultView;
        cb.DisplayMemberPath = DisplayMember;
        cb.SelectedValuePath = ValueMember;
      }
    }

    /// <summary>
    /// Adds a string column named Display that holds each diameter formatted by the distance unit,
    /// and binds the combo to it. The returned table therefore must not already have a column of
    /// that name. Sorting uses the value column rather than the formatted text; if that column is
    /// numeric, 8, 10 and 12 keep that order, whereas sorting the strings would put "10" ahead of
    /// "8".
    /// </summary>
    private void LoadDiameters(System.Windows.Controls.ComboBox cb)
    {
      string ValueMember;
      string DisplayMember;
      DataTable dt = astBase.getStudDiameters(out ValueMember, out DisplayMember);

      if (dt != null)
      {
        DataColumn dc = new DataColumn();
        dc.DataType = Type.GetType("System.String");
        DisplayMember = "Display";
        dc.ColumnName = DisplayMember;
        dt.Columns.Add(dc);

        foreach (DataRow row in dt.Rows)
        {
          double dValue = Utilities.ConvertToDouble(row[ValueMember]);
          string szDisplay = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(dValue);
          row[DisplayMember] = szDisplay;
        }

        dt.DefaultView.Sort = ValueMember + " ASC";
        cb.ItemsSource = dt.DefaultView;
        cb.DisplayMemberPath = DisplayMember;
        cb.SelectedValuePath = ValueMember;
      }
    }

    /// <summary>
    /// Adds a source with a description. Input with a single quote is rejected and empty input does
    /// nothing. If a source with that name already exists, no row is added but it is still
    /// selected. A new row is saved and the combo is reloaded before selection, so the value exists
    /// in its items.
    /// </summary>
    private void btnNewSource_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      string btnName = (sender as Button).Tag.ToString();
      SourceInputDlg dlg = new SourceInputDlg();
      dlg.Owner = System.Windows.Application.Current.MainWindow;
      dlg.Title =OleDbReader.ReadPrompt(sNEWSOURCE);
      dlg.NameLabel.Text = OleDbReader.ReadPrompt(sNAME);
      dlg.DescLabel.Text = OleDbReader.ReadPrompt(sDESCR);
      dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL);
      dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK);
      if (dlg.DoModal() == ManagementTools.SourceInputDlg.IDOK)
      {
        string s = dlg.InputName.Text.ToString();

        if (s.Contains("'"))
        {
          string msg = OleDbReader.ReadPrompt(sINVALIDSOURCE);
          string title = OleDbReader.ReadPrompt(sERROR);
          MTMessageBox.Show(msg, title, MessageBoxImage.Error);
          return;
        }

        if (s != "")
        {
          string str = astBase.CreateSearchParameters4Sources(s);
          if (StudSources.Select(str).Length == 0)
          {
            DataRow dr = StudSources.NewRow();
            string d = dlg.InputDesc.Text.ToString();
            astBase.CreateSourcesRow(dr, s, d);

            StudSources.Rows.Add(dr);
            astBase.SaveSourcesTable(StudSources);
            LoadSources(cboStudSource);
          }
          cboStudSource.SelectedValue = s;
            }
      }
    }

    /// <summary>
    /// Values are parsed with the distance unit, so the user types them in display units. Diameter
    /// and increment must both be above zero, otherwise the dialog result is dropped without a
    /// message. Any exception thrown while parsing or saving is logged.
    /// </summary>
    private void btnNewDiam_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      string btnName = (sender as Button).Tag.ToString();
      DiameterInputDlg dlg = new DiameterInputDlg();
      dlg.Owner = System.Windows.Application.Current.MainWindow;
      dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL);
      dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK);
      dlg.lblAcross.Text = OleDbReader.ReadPrompt(sACROSS);
      dlg.lblAlong.Text = OleDbReader.ReadPrompt(sALONG);
      dlg.lblDiameter.Text = OleDbReader.ReadPrompt(sDIAMETER);
      dlg.lblIncrement.Text = OleDbReader.ReadPrompt(sINCREMENT);
      dlg.Title = OleDbReader.ReadPrompt(sDIAMETERDLG);
      dlg.lblDisplayDiameter.Text = OleDbReader.ReadPrompt(sDISPLAYDIAMETER);

      if (dlg.DoModal() == ManagementTools.DiameterInputDlg.IDOK)
      {
        try
        {
          double d = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(dlg.txtDiameter.Text);
          if (d > 0)
          {
            double f = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(dlg.txtIncrement.Text);
            if (f > 0)
            {
              string str = astBase.CreateSearchParameters4StudDiameters(d);
              // A diameter that already exists is only selected; its parameters table is not
              // touched even if the increment differs. A new diameter is saved first, then a
              // parameters row keyed by diameter and increment is added if the freshly read
              // parameter table has none.
              if (StudDiameters.Select(str).Length == 0)
              {
                string szDispl = dlg.txtDisplDiameter.Text;
                DataRow dr = StudDiameters.NewRow();
                astBase.CreateStudDiametersRow(dr, d, szDispl);
                StudDiameters.Rows.Add(dr);
                astBase.SaveStudDiametersTable(StudDiameters);

                DataTable dt = astBase.GetStudDiameterParametersTable();
                str = astBase.CreateSearchParameters4StudDiameterParameters(d, f);
                if (dt.Select(str).Length == 0)
                {
                  DataRow dr1 = dt.NewRow();
                  double a = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(dlg.txtAlong.Text);
                  double ac = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(dlg.txtAcross.Text);
                  astBase.CreateStudDiameterParametersRow(dr1, d, f, a, ac);
                  dt.Rows.Add(dr1);
                  astBase.SaveStudDiameterParametersTable(dt);
                }
                // The combo is reloaded before SelectedValue is set, so the new diameter is among
                // its items.
                LoadDiameters(cboStudDiameter);
                cboStudDiameter.SelectedValue = d;
              }
              else
              {
                cboStudDiameter.SelectedValue = d;
              }
            }
          }
        }
        catch (Exception ex)
        {
          Utilities.LogException(ex);
        }
      }
    }

    /// <summary>
    /// Rebinds the name combo to a freshly read standards table and selects key. The resulting
    /// SelectionChanged runs BoltNameChange; a key not in the table leaves no selection, and
    /// BoltNameChange then clears the editor.
    /// </summary>
    private void loadBoltNames(string key)
    {
      string ValueMember;
      string DisplayMember;
      DataTable dt = astBase.getStudStandard(out DisplayMember, out ValueMember);

      if (dt != null)
      {
        dt.DefaultView.Sort = DisplayMember + " ASC";
        cboStudName.ItemsSource = dt.DefaultView;
        cboStudName.DisplayMemberPath = DisplayMember;
        cboStudName.SelectedValuePath = ValueMember;
        cboStudName.SelectedValue = key;
      }
    }

    /// <summary>
    /// Marking the event handled stops this routed SelectionChanged from bubbling on to ancestors
    /// that also listen for SelectionChanged.
    /// </summary>
    private void cboStudName_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      BoltNameChange();
      e.Handled = true;
    }

    /// <summary>
    /// First step of the cascade. The name filter is applied to the shared StudSettings view,
    /// copied out with ToTable, and removed at once, because other handlers reuse the same view.
    /// The grade of the first matching row is selected, which runs the grade handler and from there
    /// the diameter handler. With no rows for the name, or no name at all, the three combos and the
    /// grid are cleared.
    /// </summary>
    private void BoltNameChange()
    {
      if (cboStudName.SelectedIndex != -1)
      {
        DataTable dt = StudSettings;
        string s1 = ((DataRowView)cboStudName.Items[cboStudName.SelectedIndex])[cboStudName.SelectedValuePath].ToString();
        dt.DefaultView.RowFilter = astBase.GetSetBoltsFilterCriteria(s1, "", -1);
        DataTable fdt = dt.DefaultView.ToTable();
        dt.DefaultView.RowFilter = "";
        if (fdt.Rows.Count > 0)
        {
          // Unchecking the filter toggles raises their Unchecked handlers when they were checked,
          // which restores the full grade and diameter lists before a grade is chosen.
          tbStudGrade.IsChecked = false;
          tbStudDiameter.IsChecked = false;

          string  g;
          string ss;
          double  b;
          double  d;
          double  f;
          int     c;
          string val1;
          // In GetStudSetBoltsRowValues the outputs after the row are standard, grade and
          // diameter, followed by three values not used here and then the source.
          astBase.GetStudSetBoltsRowValues(fdt.Rows[0], out val1, out g, out b, out d, out f, out c, out ss);

          // Resetting to -1 first makes the following assignment a real change even when the same
          // grade was already selected, so the grade handler always runs for the new name.
          cboStudGrade.SelectedIndex = -1;
          cboStudGrade.SelectedValue = g;
        }
        else
        {
          cboStudGrade.SelectedIndex = -1;
          cboStudDiameter.SelectedIndex = -1;
          cboStudSource.SelectedIndex = -1;
          loadBoltSettings("", "", -1);
        }
        IsNewStud = false;
      }
      else
      {
        cboStudGrade.SelectedIndex = -1;
        cboStudDiameter.SelectedIndex = -1;
        cboStudSource.SelectedIndex = -1;
        loadBoltSettings("", "", -1);
      }
    }

    /// <summary>
    /// Second step of the cascade; it does nothing while IsNewStud is set. Name and grade filter
    /// StudSettings through GetSetOfBoltsFilterCriteria, and the first matching row's diameter, the
    /// third output, is selected with the same reset-to -1 step. Any missing choice clears
    /// diameter, source and the grid.
    /// </summary>
    private void cboStudGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!IsNewStud)
      {
        if (cboStudGrade.SelectedIndex != -1)
        {
          if (cboStudName.SelectedIndex != -1)
          {
            DataTable dt = StudSettings;
            string s1 = ((DataRowView)cboStudName.Items[cboStudName.SelectedIndex])[cboStudName.SelectedValuePath].ToString();
            string s2 = ((DataRowView)cboStudGrade.Items[cboStudGrade.SelectedIndex])[cboStudGrade.SelectedValuePath].ToString();
            dt.DefaultView.RowFilter = astBase.GetSetOfBoltsFilterCriteria(s1, s2, -1,"");
            DataTable fdt = dt.DefaultView.ToTable();
            dt.DefaultView.RowFilter = "";
            if (fdt.Rows.Count > 0)
            {
              string a;
              string g;
              string ss;
              double b;
              double d;
              double f;
              int c;
              astBase.GetStudSetBoltsRowValues(fdt.Rows[0], out a, out g, out b, out d, out f, out c, out ss);
              cboStudDiameter.SelectedIndex = -1;
              cboStudDiameter.SelectedValue = b;
            }
            else
            {
              cboStudDiameter.SelectedIndex = -1;
              cboStudSource.SelectedIndex = -1;
              loadBoltSettings("", "", -1);
            }
          }
          else
          {
            cboStudDiameter.SelectedIndex = -1;
            cboStudSource.SelectedIndex = -1;
            loadBoltSettings("", "", -1);
          }
        }
        else
        {
          cboStudDiameter.SelectedIndex = -1;
          cboStudSource.SelectedIndex = -1;
          loadBoltSettings("", "", -1);
        }
      }
      e.Handled = true;
    }

    /// <summary>
    /// Last step of the cascade: it needs name, grade and diameter. The first matching row supplies
    /// the source and the key passed to loadBoltSettings. For example, name S, grade G and diameter
    /// 10 show the parameters and grid rows stored for exactly that combination.
    /// </summary>
    private void cboStudDiameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!IsNewStud)
      {
        if (cboStudDiameter.SelectedIndex != -1)
        {
          if ((cboStudName.SelectedIndex != -1) && (cboStudGrade.SelectedIndex != -1))
          {
            DataTable dt = StudSettings;
            string s1 = ((DataRowView)cboStudName.Items[cboStudName.SelectedIndex])[cboStudName.SelectedValuePath].ToString();
            string s2 = ((DataRowView)cboStudGrade.Items[cboStudGrade.SelectedIndex])[cboStudGrade.SelectedValuePath].ToString();
            double d = Utilities.ConvertToDouble(((DataRowView)cboStudDiameter.Items[cboStudDiameter.SelectedIndex])[cboStudDiameter.SelectedValuePath]);
            dt.DefaultView.RowFilter = astBase.GetSetOfBoltsFilterCriteria(s1, s2, d,"");
            DataTable fdt = dt.DefaultView.ToTable();
            dt.DefaultView.RowFilter = "";
            if (fdt.Rows.Count > 0)
            {
              string a;
              string g;
              string ss;
              double b;
              double f;
              int c;
              // The row's own standard, grade and diameter are what loadBoltSettings receives, so
              // the grid filter uses the stored values rather than the combo text.
              astBase.GetStudSetBoltsRowValues(fdt.Rows[0], out a, out g, out b, out d, out f, out c, out ss);
              cboStudSource.SelectedValue = ss;
              loadBoltSettings(a, g, b);
            }
            else
            {
              cboStudSource.SelectedIndex = -1;
              loadBoltSettings("", "", -1);
            }
          }
          else
          {
            loadBoltSettings("", "", -1);
          }
        }
        else
        {
          loadBoltSettings("", "", -1);
        }
      }
      e.Handled = true;
    }

    /// <summary>
    /// Saves the current combination. The name comes from the combo text for a new standard and
    /// from its selected value otherwise. Missing values are reported in the order name, grade,
    /// diameter, source. A diameter of exactly 0 passes the d &lt; 0 check but fails d &gt; 0 and
    /// gets the general invalid message.
    /// </summary>
    private void btnBoltApply_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (StudSettings != null)
      {
        try
        {
          string szName = "";
          if (IsNewStud)
          {
            szName = cboStudName.Text.ToString();
          }
          else
          {
            szName = cboStudName.SelectedValue.ToString();
          }

          string szGrade = "";
          if (cboStudGrade.SelectedIndex != -1)
          {
            szGrade = cboStudGrade.SelectedValue.ToString();
          }

          double d = -1;
          if (cboStudDiameter.SelectedIndex != -1)
          {
            d = Utilities.ConvertToDouble(cboStudDiameter.SelectedValue);
          }

          string szSource = "";
          if (cboStudSource.SelectedIndex != -1)
          {
            szSource = cboStudSource.SelectedValue.ToString();
          }

          if (szName == "")
          {
            string msg = OleDbReader.ReadPrompt(sINVALIDNAME);
            string title = OleDbReader.ReadPrompt(sERROR);
            MTMessageBox.Show(msg, title, MessageBoxImage.Error);
            return;
          }

          if (szGrade == "")
          {
            string msg = OleDbReader.ReadPrompt(sINVALIDGRADE);
            string title = OleDbReader.ReadPrompt(sERROR);
            MTMessageBox.Show(msg, title, MessageBoxImage.Error);
            return;
          }

          if (d < 0)
          {
            string msg = OleDbReader.ReadPrompt(sINVALIDDIAMETER);
            string title = OleDbReader.ReadPrompt(sERROR);
            MTMessageBox.Show(msg, title, MessageBoxImage.Error);
            return;
          }

          if (szSource == "")
          {
            string msg = OleDbReader.ReadPrompt(sINVALIDSOURCE);
            string title = OleDbReader.ReadPrompt(sERROR);
            MTMessageBox.Show(msg, title, MessageBoxImage.Error);
            return;
          }

          if ((szName != "") && (szGrade != "") && (d > 0))
          {
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
            // The order matters: text box values are first written into the matching converted
            // rows, the standard is registered, the converted rows are carried back into
            // StudSettings, and only then is StudSettings saved and the name, grade and diameter
            // relation added.
            ModifyBoltLengthGridValues();
            astBase.AddStudToStandard(szName, author);

            astBase.ConvertSetBoltsTableRows(StudSettingsConv, StudSettings, MTUnits.Instance.Units);
            astBase.SaveSetBoltsTable(StudSettings);

            astBase.AddStudToRelation(szName, szGrade, d);
            IsNewStud = false;

            // After saving, the converted table is reloaded and the combos are rebound. LoadGrade
            // also replaces a grade list narrowed by the filter toggle. Re-selecting name, grade
            // and diameter reruns the cascade, so the grid shows the saved rows.
            StudSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);

            LoadBolts();
            loadBoltNames(szName);
            cboStudName.SelectedValue = szName;
            LoadGrade(cboStudGrade);
            cboStudGrade.SelectedValue = szGrade;
            cboStudDiameter.SelectedValue = d;
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
          }
          else
          {
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
            string msg = OleDbReader.ReadPrompt(sINVALID);
            string title = OleDbReader.ReadPrompt(sERROR);
            MTMessageBox.Show(msg, title, MessageBoxImage.Error);
          }
        }
        catch (Exception ex)
        {
          Utilities.LogException(ex);
          System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
        }
      }
    }

    /// <summary>
    /// Adds a grade with the author key. Input with a single quote is rejected and empty input does
    /// nothing. An existing grade is not added again but is selected. The full grade list is always
    /// reloaded before selection, so the grade is present even if the filter toggle had narrowed
    /// the list.
    /// </summary>
    private void btnNewGrade_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      string btnName = (sender as Button).Tag.ToString();
      InputDialog dlg = new InputDialog();
      dlg.Owner = System.Windows.Application.Current.MainWindow;
      dlg.Title = OleDbReader.ReadPrompt(sNEWGRADE);
      dlg.NameLabel.Text = OleDbReader.ReadPrompt(sENTERGRADE);
      dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL);
      dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK);
      if (dlg.DoModal() == ManagementTools.InputDialog.IDOK)
      {
        string s = dlg.InputName.Text.ToString();
        if (s.Contains("'"))
        {
          string msg = OleDbReader.ReadPrompt(sINVALIDGRADE);
          string title = OleDbReader.ReadPrompt(sERROR);
          MTMessageBox.Show(msg, title, MessageBoxImage.Error);
          return;
        }

        if (s != "")
        {
          try
          {
            string str = astBase.CreateSearchParameters4StudGrade(s);
            if (StudGrades.Select(str).Length == 0)
            {
              DataRow dr = StudGrades.NewRow();
              astBase.CreateStudGradeRow(dr, s, author);
              StudGrades.Rows.Add(dr);
              astBase.SaveStudGradeTable(StudGrades);
            }
            LoadGrade(cboStudGrade);
            cboStudGrade.SelectedValue = s;
          }
          catch (Exception ex)
          {
            Utilities.LogException(ex);
          }
        }
      }
    }

    /// <summary>
    /// Writes nothing to the database: it puts the typed name into the combo and sets IsNewStud,
    /// and Apply stores it later. If the name already has rows, the first row's grade is selected,
    /// but because IsNewStud is set by then, the grade handler does not load diameters or the grid.
    /// </summary>
    private void btnNewBoltName_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      string btnName = (sender as Button).Tag.ToString();
      InputDialog dlg = new InputDialog();
      dlg.Owner = System.Windows.Application.Current.MainWindow;
      dlg.Title = OleDbReader.ReadPrompt(sNEWNAME);
      dlg.NameLabel.Text = OleDbReader.ReadPrompt(sNAME);
      dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL);
      dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK);

      if (dlg.DoModal() == ManagementTools.InputDialog.IDOK)
      {
        string s = dlg.InputName.Text.ToString();
        if (s.Contains("'"))
        {
          string msg = OleDbReader.ReadPrompt(sINVALIDNAME);
          string title = OleDbReader.ReadPrompt(sERROR);
          MTMessageBox.Show(msg, title, MessageBoxImage.Error);
          return;
        }

        if (s != "")
        {
          try
          {
            // IsNewStud is set only after the text is assigned, because changing the text of the
            // name combo can change its selection and run BoltNameChange, which clears the flag.
            cboStudName.Text = s;
            DataTable dt = StudSettings;
            dt.DefaultView.RowFilter = astBase.GetSetBoltsFilterCriteria(s, "", -1);
            DataTable fdt = dt.DefaultView.ToTable();

            IsNewStud = true;
            dt.DefaultView.RowFilter = "";
            if (fdt.Rows.Count > 0)
            {
              string g;
              string ss;
              double b;
              double d;
              double f;
              int c;
              string val1;
              astBase.GetStudSetBoltsRowValues(fdt.Rows[0], out val1, out g, out b, out d, out f, out c, out ss);

              cboStudGrade.SelectedIndex = -1;
              cboStudGrade.SelectedValue = g;
            }
            else
            {
              cboStudGrade.SelectedIndex = -1;
              cboStudDiameter.SelectedIndex = -1;
              cboStudSource.SelectedIndex = -1;
              loadBoltSettings("", "", -1);
            }
          }
          catch (Exception ex)
          {
            Utilities.LogException(ex);
          }
        }
      }
    }

    /// <summary>
    /// Exports the selected standard to a database file and is refused while IsNewStud is set. The
    /// dialog's return value is not checked; an empty FileName is what signals cancel. The file
    /// extension comes from the database factory, so the target matches the database type in use.
    /// </summary>
    private void saveExportDB(bool full)
    {
      try
      {
        if (!IsNewStud)
        {
          string extension = DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();

          SaveFileDialog exportFileOpenDialog = new SaveFileDialog
          {
            Filter = String.Format("Database File (.{0})|*.{0}", extension),
            Title = OleDbReader.ReadPrompt(sEXPORTFILE)
          };

          exportFileOpenDialog.ShowDialog();
          if (exportFileOpenDialog.FileName != "")
          {
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
            FileInfo importfileInfo = new FileInfo(exportFileOpenDialog.FileName);
            // A new target file is first created from the resource named
            // ManagementTools.ExportStuds plus the extension. FileMode.CreateNew throws if the
            // file exists, which is why this runs only when File.Exists is false; an existing file
            // is exported into as it is.
            if (!File.Exists(exportFileOpenDialog.FileName))
            {
              var streamObj = GetType().Module.Assembly.GetManifestResourceStream(@"ManagementTools.ExportStuds." + extension);

              if (streamObj != null)
              {
                var readerObj = new BinaryReader(streamObj);
                var writerObj = new BinaryWriter(new FileStream(importfileInfo.FullName, FileMode.CreateNew));

                while (readerObj.BaseStream.Position < readerObj.BaseStream.Length)
                {
                  writerObj.Write(readerObj.ReadBytes(32), 0, 32);
                }

                writerObj.Flush();
                writerObj.Close();
                readerObj.Close();
                streamObj.Close();
              }
            }
            // A full export passes an empty grade and a diameter of 0 with the name. A single
            // export passes the selected grade, or empty, and the selected diameter, or -1 when
            // none is chosen.
            if (full)
            {
              string szName = "";
              szName = cboStudName.SelectedValue.ToString();

              astBase.ExportStudEditorStuds(exportFileOpenDialog.FileName, szName, "", 0);
            }
            else
            {
              string szName = "";
              szName = cboStudName.SelectedValue.ToString();


              string szGrade = "";
              if (cboStudGrade.SelectedIndex != -1)
              {
                szGrade = cboStudGrade.SelectedValue.ToString();
              }

              double d = -1;
              if (cboStudDiameter.SelectedIndex != -1)
              {
                d = Utilities.ConvertToDouble(cboStudDiameter.SelectedValue);
              }
              astBase.ExportStudEditorStuds(exportFileOpenDialog.FileName, szName, szGrade, d);
            }
          }
        }
        else
        {
          string msg = OleDbReader.ReadPrompt(sSAVE);
          string title = OleDbReader.ReadPrompt(sERROR);
          MTMessageBox.Show(msg, title, MessageBoxImage.Error);
        }
        // The cursor is reset on both the success and the refusal paths, and the catch resets it
        // again when an exception ends the export.
        System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
      }
      catch (Exception ex)
      {
        Utilities.LogException(ex);
        System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
      }
    }

    /// <summary>
    /// Imports standards from a database file of the current type or an .mdb file. The return value
    /// of the dialog is ignored; a cancelled dialog leaves FileName empty, File.Exists is false,
    /// and nothing happens.
    /// </summary>
    private void openExportDB()
    {
      try
      {
        string extension = DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();
        string filters = OleDbReader.ReadPrompt(sDBFILES);

        OpenFileDialog exportFileOpenDialog = new OpenFileDialog
        {
          Filter = $@"{filters} (*.{extension};*.mdb)|*.{extension};*.mdb",
          Title = OleDbReader.ReadPrompt(sIMPORTFILE)
        };

        exportFileOpenDialog.ShowDialog();
        if (File.Exists(exportFileOpenDialog.FileName))
        {
          System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

          // A path whose extension ends in mdb is first passed to MigrateMdb, and the path it
          // returns replaces the chosen one, which is why existence is checked again before
          // importing.
          if (System.IO.Path.GetExtension(exportFileOpenDialog.FileName).EndsWith("mdb"))
          {
            exportFileOpenDialog.FileName = DatabaseMigration.MigrateMdb(exportFileOpenDialog.FileName, false);
          }

          FileInfo importfileInfo = new FileInfo(exportFileOpenDialog.FileName);
          if (File.Exists(exportFileOpenDialog.FileName))
          {
            // The import reads from the copy that CreateFileCopy returns, not from the chosen
            // path.
            exportFileOpenDialog.FileName = DatabaseMigration.CreateFileCopy(exportFileOpenDialog.FileName);
            astBase.ImportStudEditorStuds(exportFileOpenDialog.FileName);

            // All five cached tables are reloaded and the lists rebound, because every handler
            // here reads from these caches rather than from the database.
            StudSources = astBase.GetSourcesTable();
            StudDiameters = astBase.GetStudDiametersTable();
            StudGrades = astBase.GetStudGradeTable();
            StudSettings = astBase.GetSetBoltsTable();
            StudSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);

            LoadBolts();
            LoadDiameters(cboStudDiameter);
            LoadGrade(cboStudGrade);
            LoadSources(cboStudSource);

            if (cboStudName.SelectedValue != null)
            {
              loadBoltNames(cboStudName.SelectedValue.ToString());
            }
          }
        }
        System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
      }
      catch (Exception ex)
      {
        Utilities.LogException(ex);
        System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
      }
      finally
      {
        // Runs after success, failure and a cancelled dialog alike, so migrated databases are
        // cleaned up on every path.
        DatabaseMigration.CleanupSQLUpgradedDatabases();
      }
    }

    /// <summary>
    /// Only ItemsSource is replaced; DisplayMemberPath and SelectedValuePath stay as set by
    /// LoadGrade, so the filtered table must use the same column names.
    /// </summary>
    private void LoadBoltFilteredGrade(DataTable table)
    {
      DataTable dt = astBase.GetFilteredStudGrades(table);
      cboStudGrade.ItemsSource = dt.DefaultView;
    }

    /// <summary>
    /// Narrows the grade list to grades used by the current name's rows and keeps the prior grade
    /// where possible. If rebinding loses the selection, the remembered grade is set again. While
    /// IsNewStud is set, or when the name has no rows, the list is emptied. With no name selected
    /// the list is left alone.
    /// </summary>
    private void tbStudGrade_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
      if (!IsNewStud)
      {
        if (cboStudName.SelectedIndex != -1)
        {
          string s3 = "";
          if (cboStudGrade.SelectedIndex != -1)
          {
            s3 = cboStudGrade.SelectedValue.ToString();
          }

          DataTable dt = StudSettings;
          string s1 = ((DataRowView)cboStudName.Items[cboStudName.SelectedIndex])[cboStudName.SelectedValuePath].ToString();
          dt.DefaultView.RowFilter = astBase.GetSetBoltsFilterCriteria(s1, "", -1);
          DataTable fdt = dt.DefaultView.ToTable();
          dt.DefaultView.RowFilter = "";
          if (fdt.Rows.Count > 0)
          {
            LoadBoltFilteredGrade(fdt);
            if (cboStudGrade.SelectedIndex == -1)
            {
              cboStudGrade.SelectedValue = s3;
            }
          }
          else
          {
            cboStudGrade.ItemsSource = null;
          }
        }
      }
      else
      {
        cboStudGrade.ItemsSource = null;
      }
    }

    /// <summary>
    /// Restores the full grade list and sets the previous grade again if rebinding dropped the
    /// selection; an empty remembered value selects nothing.
    /// </summary>
    private void tbStudGrade_Unchecked(object sender, System.Windows.RoutedEventArgs e)
    {
      string s3 = "";
      if (cboStudGrade.SelectedIndex != -1)
      {
        s3 = cboStudGrade.SelectedValue.ToString();
      }

      LoadGrade(cboStudGrade);

      if (cboStudGrade.SelectedIndex == -1)
      {
        cboStudGrade.SelectedValue = s3;
      }
    }

    /// <summary>
    /// Uses the combo's current SelectedValuePath as the value column, so LoadDiameters must have
    /// run before to set it. The added Display column matches the DisplayMemberPath that
    /// LoadDiameters left behind.
    /// </summary>
    private void LoadBoltFilteredDiameter(DataTable table)
    {
      DataTable dt = astBase.GetFilteredStudDiameters(table);
      if (dt != null)
      {
        string ValueMember = cboStudDiameter.SelectedValuePath;
        DataColumn dc = new DataColumn();
        dc.DataType = Type.GetType("System.String");
        string DisplayMember = "Display";
        dc.ColumnName = DisplayMember;
        dt.Columns.Add(dc);

        foreach (DataRow row in dt.Rows)
        {
          double dValue = Utilities.ConvertToDouble(row[ValueMember]);
          string szDisplay = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(dValue);
          row[DisplayMember] = szDisplay;
        }
      }
      cboStudDiameter.ItemsSource = dt.DefaultView;
    }

    /// <summary>
    /// Needs both name and grade selected. The rows passed on are filtered by name alone, so the
    /// list holds every diameter used by that name. The previous diameter, or 0 when none was
    /// chosen, is set again if rebinding lost the selection.
    /// </summary>
    private void tbStudDiameter_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
      if (!IsNewStud)
      {
        if (cboStudName.SelectedIndex != -1 && cboStudGrade.SelectedIndex != -1)
        {
          double d = 0;
          if (cboStudDiameter.SelectedIndex != -1)
          {
            d = Utilities.ConvertToDouble(cboStudDiameter.SelectedValue);
          }

          DataTable dt = StudSettings;
          string s1 = ((DataRowView)cboStudName.Items[cboStudName.SelectedIndex])[cboStudName.SelectedValuePath].ToString();
          string s2 = ((DataRowView)cboStudGrade.Items[cboStudGrade.SelectedIndex])[cboStudGrade.SelectedValuePath].ToString();
          dt.DefaultView.RowFilter = astBase.GetSetBoltsFilterCriteria(s1, "", -1);
          DataTable fdt = dt.DefaultView.ToTable();
          dt.DefaultView.RowFilter = "";
          if (fdt.Rows.Count > 0)
          {

            LoadBoltFilteredDiameter(fdt);
            if (cboStudDiameter.SelectedIndex == -1)
            {
              cboStudDiameter.SelectedValue = d;
            }
          }
          else
          {
            cboStudDiameter.ItemsSource = null;
          }
        }
      }
      else
      {
        cboStudDiameter.ItemsSource = null;
      }
    }

    /// <summary>
    /// Rebuilds the full diameter list and restores the previous diameter, or 0 when none was
    /// chosen, if the selection was dropped.
    /// </summary>
    private void tbStudDiameter_Unchecked(object sender, System.Windows.RoutedEventArgs e)
    {
      double d = 0;
      if (cboStudDiameter.SelectedIndex != -1)
      {
        d = Utilities.ConvertToDouble(cboStudDiameter.SelectedValue);
      }

      LoadDiameters(cboStudDiameter);
      if (cboStudDiameter.SelectedIndex == -1)
      {
        cboStudDiameter.SelectedValue = d;
      }
    }

    /// <summary>
    /// Shows the parameters and grid rows for one standard, grade and diameter. An empty standard
    /// clears the three text boxes. Passing ("", "", -1) is this class's call for "nothing chosen",
    /// and the same criteria also filter the grid.
    /// </summary>
    private void loadBoltSettings(string standard, string material, double diameter)
    {
      double dA;
      double dB;
      int numCorners;
      if (standard != "")
      {
        astBase.GetSetBoltsParameters(standard, material, diameter, out dA, out dB, out numCorners);
        txtBoltsA.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(dA);
        txtBoltsB.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(dB);
        txtBoltsCorners.Text = numCorners.ToString();
      }
      else
      {
        txtBoltsA.Text = "";
        txtBoltsB.Text = "";
        txtBoltsCorners.Text = "";
      }

      ArrayList cols;
      // GetSetBoltsColumns returns binding paths and fills cols with the matching prompt keys for
      // headers; both lists are read by the same index i, so they must be the same length and in
      // the same order.
      ArrayList vals = astBase.GetSetBoltsColumns(out cols);
      if (grdBoltLengths.ItemsSource != null)
      {
        grdBoltLengths.ItemsSource = null;
      }

      // The grid shows StudSettingsConv through its DefaultView, so this filter and sort decide
      // which converted rows are visible and edited.
      StudSettingsConv.DefaultView.RowFilter = astBase.GetSetBoltsFilterCriteria(standard, material, diameter);
      StudSettingsConv.DefaultView.Sort = astBase.GetSetBoltsSortColumn();

      this.grdBoltLengths.RowEditEnding += new System.EventHandler<DataGridRowEditEndingEventArgs>(this.grdBoltLengths_RowEditEnding);
      grdBoltLengths.CanUserAddRows = true;
      grdBoltLengths.CanUserDeleteRows = true;
      grdBoltLengths.Columns.Clear();
      for (int i = 0; i < cols.Count; i++)
      {
        string prompt = OleDbReader.ReadPrompt(cols[i].ToString());
        this.grdBoltLengths.Columns.Add(new DataGridTextColumn()
        {
          Header = prompt,
          Binding = new System.Windows.Data.Binding(vals[i].ToString())
        });
      }
      if (StudSettingsConv != null)
      {
        grdBoltLengths.ItemsSource = StudSettingsConv.DefaultView;
      }
      else
      {
        grdBoltLengths.ItemsSource = null;
      }
    }

    /// <summary>
    /// On commit, a row whose first column is still empty is treated as newly added: it is filled
    /// from the current name, grade, diameter, source and text box values with the author key. A
    /// cancel leaves the event uncancelled.
    /// </summary>
    private void grdBoltLengths_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
    {
      if (e.EditAction == DataGridEditAction.Cancel)
      {
        e.Cancel = false;
      }
      else
      {
        if (e.EditAction == DataGridEditAction.Commit)
        {
          DataRowView drow = (e.Row.DataContext as DataRowView);
          if (drow != null)
          {
            DataRow dr = drow.Row;
            if (dr[0].ToString() == "")
            {
              try
              {
                string szName = "";
                if (IsNewStud)
                {
                  szName = cboStudName.Text.ToString();
                }
                else
                {
                  szName = cboStudName.SelectedValue.ToString();
                }

                // Without both a grade and a diameter selected, the new row is left as typed and
                // is not tied to a standard.
                if (cboStudGrade.SelectedIndex != -1)
                {
                  string szGrade = cboStudGrade.SelectedValue.ToString();
                  if (cboStudDiameter.SelectedIndex != -1)
                  {
                    double d = Utilities.ConvertToDouble(cboStudDiameter.SelectedValue);
                    string szSource = "";
                    if (cboStudSource.SelectedIndex != -1)
                    {
                      szSource = cboStudSource.SelectedValue.ToString();
                    }

                    double dA = 0;
                    if (txtBoltsA.Text != "")
                    {
                      dA = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(txtBoltsA.Text);
                    }
                    double dB = 0;
                    if (txtBoltsB.Text != "")
                    {
                      dB = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(txtBoltsB.Text);
                    }
                    int numCorners = 0;
                    if (txtBoltsCorners.Text != "")
                    {
                      numCorners = Convert.ToInt32(txtBoltsCorners.Text);
                    }

                    astBase.ModifySetBoltsStudRow(dr, szName, szGrade, d, dA, dB, numCorners, author, szSource, MTUnits.Instance.Units);

                    // Re-applying the filter with the values just written keeps the completed row
                    // visible in the grid.
                    StudSettingsConv.DefaultView.RowFilter = astBase.GetSetBoltsFilterCriteria(szName, szGrade, d);
                  }
                }
              }
              catch (Exception ex)
              {
                Utilities.LogException(ex);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Called by Apply before saving: writes the text box values into every converted row for the
    /// current name, grade and diameter, passing an empty author. Empty text boxes become 0. For
    /// example, corners "6" becomes 6, while "6.5" makes Convert.ToInt32 throw; that exception is
    /// logged here and Apply still continues.
    /// </summary>
    private void ModifyBoltLengthGridValues()
    {
      try
      {
        string s;
        if (IsNewStud)
        {
          s = cboStudName.Text.ToString();
        }
        else
        {
          s = cboStudName.SelectedValue.ToString();
        }

        if (cboStudGrade.SelectedIndex != -1)
        {
          string g = cboStudGrade.SelectedValue.ToString();
          if (cboStudDiameter.SelectedIndex != -1)
          {
            double d = Utilities.ConvertToDouble(cboStudDiameter.SelectedValue);
            string src;
            src = "";
            if (cboStudSource.SelectedIndex != -1)
            {
              src = cboStudSource.SelectedValue.ToString();
            }

            double dA = 0;
            if (txtBoltsA.Text != "")
            {
              dA = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(txtBoltsA.Text);
            }
            double dB = 0;
            if (txtBoltsB.Text != "")
            {
              dB = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDoubleValue(txtBoltsB.Text);
            }
            int numCorners = 0;
            if (txtBoltsCorners.Text != "")
            {
              numCorners = Convert.ToInt32(txtBoltsCorners.Text);
            }

            if (StudSettingsConv != null)
            {
              string str = astBase.GetSetBoltsFilterCriteria(s, g, d);
              foreach (DataRow row in StudSettingsConv.Select(str))
              {
                astBase.ModifySetBoltsStudRow(row, s, g, d, dA, dB, numCorners, "", src, MTUnits.Instance.Units);
              }
            }

          }
        }
      }
      catch (Exception ex)
      {
        Utilities.LogException(ex);
      }
    }

    /// <summary>
    /// Widens or narrows the left panel by the horizontal drag distance, but refuses any change
    /// that would reach zero or below. For example, a width of 120 with a drag of -150 is ignored,
    /// while a drag of -100 leaves 20.
    /// </summary>
    private void ResizeColumns_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      var distanceMovedX = e.HorizontalChange;
      if ((LeftPanel.Width + distanceMovedX) <= 0)
      {
        return;
      }
      LeftPanel.Width = LeftPanel.Width + distanceMovedX;
    }

    /// <summary>
    /// Capturing the mouse on this control sends the following mouse input to it while the drag
    /// goes on.
    /// </summary>
    private void ResizeColumns_DragEnter(object sender, DragEventArgs e)
    {
      this.CaptureMouse();
    }

  }
}
