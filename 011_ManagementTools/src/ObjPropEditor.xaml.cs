/*
 * Runs an editor for eight property lists: materials, coatings, model roles, bolt coatings, notes,
 * approval comments, approval statuses and texts. Each list is shown as a ListBox in a side bar
 * and edited in its own tab. For every list it reads a base table and an add-in table and merges
 * them into one DataTable, whose extra Database column marks the add-in rows, then binds a sorted
 * view of that table to the list. Selecting an item fills the tab and clears the list's IsNew
 * flag, while New sets the flag and blanks the tab. Apply and Delete write through the add-in or
 * the base singleton, depending on the flag and the row's origin, then refetch, rebind and
 * reselect.
 */
#nullable disable
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System.Windows.Media.Imaging;
using System.Data;
using System.Linq;

namespace ManagementTools
{
  /// <summary>
  /// Interaction logic for ObjPropEditor.xaml
  /// </summary>
  public partial class ObjPropEditor : UserControl
  {
    #region Private Fields
    /// <summary>
    /// Base-store singleton. It supplies the first part of every merged table, the column names
    /// used for binding, the decoding of selected rows, the two group combos and the edits to rows
    /// that did not come from the add-in.
    /// </summary>
    private AstorBase astBase;
    /// <summary>
    /// Add-in singleton. It supplies the rows appended to each merged table, and it receives every
    /// new entry, every delete and every edit of a row stamped as add-in.
    /// </summary>
    private AstorCurrentAddIn astAddIn;
    private AstorSettings astSettings;

    /// <summary>
    /// The eight list boxes are created in code by loadSideBar, not declared in XAML. They are null
    /// until it runs, so every Load* binding method and every handler here depends on loadSideBar
    /// having run first.
    /// </summary>
    private ListBox MaterialListBox;
    private ListBox CoatingListBox;
    private ListBox ModelRoleListBox;
    private ListBox BoltCoatingListBox;
    private ListBox NotesListBox;
    private ListBox ApprovalCommentListBox;
    private ListBox TextsListBox;
    private ListBox ApprovalStatusListBox;

    /// <summary>
    /// Merged tables, one per list. Each Load*Table call replaces the field with a freshly fetched
    /// object, and the matching list box is bound to that object's DefaultView.
    /// </summary>
    private DataTable MaterialTable;
    private DataTable CoatingTable;
    private DataTable ModelRoleTable;
    private DataTable BoltCoatingTable;
    private DataTable NotesTable;
    private DataTable ApprovalCommentTable;
    private DataTable ApprovalStatusTable;
    private DataTable TextsTable;

    /// <summary>
    /// One flag per list. It is true after New or after a delete, and false after a list selection
    /// or a completed Apply. Apply reads true as adding an entry, and Delete reads true as only
    /// clearing the form. All flags start false.
    /// </summary>
    private bool IsNewMaterial;
    private bool IsNewCoating;
    private bool IsNewModelRole;
    private bool IsNewBoltCoating;
    private bool IsNewNotes;
    private bool IsNewApprovalComment;
    private bool IsNewTexts;
    private bool IsNewApprovalStatus;

    /// <summary>
    /// Text stamped into the Database column of every merged add-in row. Delete and Apply compare a
    /// row's Database value against it to decide which store owns the row.
    /// </summary>
    string sASTADDIN = "astAddIn";
    /// <summary>
    /// Owner value read from settings in the constructor. It is passed along with the material,
    /// coating, model role and bolt coating writes, but not with the notes, texts, comment or
    /// status writes.
    /// </summary>
    private string author;

    /// <summary>
    /// These fields hold prompt keys, not display text. Each is passed to OleDbReader.ReadPrompt to
    /// obtain the localized string at the point where it is shown.
    /// </summary>
    string sAPPLY = "IDS_ANCHORS_APPLY";
    string sNEW = "IDS_SIZES_NEW";
    string sDELETE = "IDS_SIZES_DELETE";
    string sERROR = "IDS_ANCHORS_ERROR";
    string sCONFIRM = "IDS_WND_CONFIRM_TITLE";

    string sMATERIALS = "IDS_OBJPROP_MATERIALS";
    string sCOATINGS = "IDS_OBJPROP_COATINGS";
    string sMODELROLES = "IDS_OBJPROP_MODELROLES";

    string sNAME = "IDS_ANCHORS_ANCHORNAME";
    string sGROUP = "IDS_OBJPROP_GROUP";
    string sDENSITY = "IDS_OBJPROP_DENSITY";
    string sDRAWING = "IDS_OBJPROP_DRAWING";
    string sFY = "IDS_OBJPROP_FY";
    string sFU = "IDS_OBJPROP_FU";
    string sE = "IDS_OBJPROP_E";

    string sINVALIDNAME = "IDS_ANCHORS_INVALID_NAME";
    string sDELETEMSG = "IDS_ANCHORS_DELETEMSG";
    string sINVALIDDRAWING = "IDS_OBJPROP_INVALIDDRAWING";
    string sENTRYEXISTS = "IDS_OBJPROP_ENTRYEXISTS";
    string sENTRYDELETE = "IDS_OBJPROP_ENTRYDELETE";

    string sTEXTS = "IDS_OBJPROP_TEXTS";
    string sNOTES = "IDS_OBJPROP_NOTES";
    string sAPPROVALCOMMENT = "IDS_OBJPROP_APPROVALCOMMENT";
    string sDESCR = "IDS_OBJPROP_DESCR";
    string sBOLTCOAT = "IDS_OBJPROP_BOLTCOAT";
    string sAPPROVALSTATUS = "IDS_OBJPROP_APPROVALSTATUS";
    /// <summary>
    /// Key of the error shown when an approval status would reuse a color index already held by
    /// another status.
    /// </summary>
    string sCOLORENTRYEXISTS = "IDS_OBJPROP_COLORENTRYEXISTS";
    string sCOLOR = "IDS_APP_STATUS_COLOR";
    #endregion
    /// <summary>
    /// Builds the whole editor in one pass: localized captions, the side bar, the merged tables,
    /// the group combos, then the list bindings.
    /// </summary>
    public ObjPropEditor()
    {
      InitializeComponent();

      astBase = AstorBase.Instance;
      astSettings = AstorSettings.Instance;
      astAddIn = AstorCurrentAddIn.Instance;

      author = astSettings.GetDefaultString("ODBC_OwnerKey");

      // The order matters here. loadSideBar creates the list boxes and LoadTables builds the
      // merged tables, and the Load* calls below can only bind one to the other after both have
      // run.
      InitializePrompts();
      loadSideBar();
      LoadTables();

      // The group combos are filled before any list is bound, so the first selection can already
      // set a group on the material or model-role tab.
      loadModelRoleGroupCombo();
      loadMaterialGroupCombo();

      // Each call binds one list box to the DefaultView of its merged table, sorted by that list's
      // display column.
      LoadMaterials();
      LoadModelRoles();
      LoadCoatings();
      LoadTexts();
      LoadNotes();
      LoadApprovalComment();
      LoadBoltsCoatings();
      LoadApprovalStatus();

      // Hides the color control's block and layer buttons; this editor only ever reads and writes
      // its AciColor value.
      custommAppStatusColor.HideBlockAndLayerButtons = true;
    }

    #region Private Methods
    /// <summary>
    /// Puts localized text on every button and field label. The locals reuse the names of the key
    /// fields: this.sX is the prompt key, and the bare name is the text read with it.
    /// </summary>
    private void InitializePrompts()
    {
      // Each shared caption is read once and then assigned to the matching button or label of
      // every tab.
      string sNEW = OleDbReader.ReadPrompt(this.sNEW, OleDbReader.PromptClass.MTControl);
      string sAPPLY = OleDbReader.ReadPrompt(this.sAPPLY, OleDbReader.PromptClass.MTControl);
      string sDELETE = OleDbReader.ReadPrompt(this.sDELETE, OleDbReader.PromptClass.MTControl);
      string sDRAWING = OleDbReader.ReadPrompt(this.sDRAWING, OleDbReader.PromptClass.MTControl);
      string sNAME = OleDbReader.ReadPrompt(this.sNAME, OleDbReader.PromptClass.MTControl);
      string sGROUP = OleDbReader.ReadPrompt(this.sGROUP, OleDbReader.PromptClass.MTControl);
      string sDESCR = OleDbReader.ReadPrompt(this.sDESCR, OleDbReader.PromptClass.MTControl);
      string sCOLOR = OleDbReader.ReadPrompt(this.sCOLOR, OleDbReader.PromptClass.MTControl);

      btnCoatingApply.Content = sAPPLY;
      btnCoatingDelete.Content = sDELETE;
      btnCoatingNew.Content = sNEW;

      btnMaterialApply.Content = sAPPLY;
      btnMaterialDelete.Content = sDELETE;
      btnMaterialNew.Content = sNEW;

      btnModelRoleApply.Content = sAPPLY;
      btnModelRoleDelete.Content = sDELETE;
      btnModelRoleNew.Content = sNEW;

      btnBoltCoatingApply.Content = sAPPLY;
      btnBoltCoatingDelete.Content = sDELETE;
      btnBoltCoatingNew.Content = sNEW;

      btnNotesApply.Content = sAPPLY;
      btnNotesDelete.Content = sDELETE;
      btnNotesNew.Content = sNEW;

      btnApprovalCommentApply.Content = sAPPLY;
      btnApprovalCommentDelete.Content = sDELETE;
      btnApprovalCommentNew.Content = sNEW;

      btnTextsApply.Content = sAPPLY;
      btnTextsDelete.Content = sDELETE;
      btnTextsNew.Content = sNEW;

      btnApprovalStatusApply.Content = sAPPLY;
      btnApprovalStatusDelete.Content = sDELETE;
      btnApprovalStatusNew.Content = sNEW;

      lblCoatingName.Content = sNAME;
      lblCoatingDrawing.Content = sDRAWING;

      lblModelRoleName.Content = sNAME;
      lblModelRoleGroup.Content = sGROUP;

      lblMaterialName.Content = sNAME;
      lblMaterialGroup.Content = sGROUP;
      lblMaterialDrawing.Content = sDRAWING;

      // The four material property labels are read inline because each caption is used on only one
      // label.
      lblMaterialE.Content = OleDbReader.ReadPrompt(this.sE, OleDbReader.PromptClass.MTControl);
      lblMaterialFu.Content = OleDbReader.ReadPrompt(this.sFU, OleDbReader.PromptClass.MTControl);
      lblMaterialFy.Content = OleDbReader.ReadPrompt(this.sFY, OleDbReader.PromptClass.MTControl);
      lblMaterialWeight.Content = OleDbReader.ReadPrompt(this.sDENSITY, OleDbReader.PromptClass.MTControl);

      lblBoltCoatingName.Content = sNAME;

      lblNotesName.Content = sNAME;
      lblNotesDescr.Content = sDESCR;

      lblApprovalCommentName.Content = sNAME;
      lblApprovalCommentDescr.Content = sDESCR;

      lblTextsName.Content = sNAME;
      lblTextsDescr.Content = sDESCR;

      lblApprovalStatusName.Content = sNAME;
      lblApprovalStatusColor.Content = sCOLOR;
    }

    /// <summary>
    /// Fetches and merges all eight lists. Each call is independent of the others, so their order
    /// among themselves has no effect.
    /// </summary>
    private void LoadTables()
    {
      LoadMaterialTable();
      LoadCoatingTable();
      LoadModelRoleTable();
      LoadNotesTable();
      LoadApprovalCommentTable();
      LoadBoltCoatingTable();
      LoadTextsTable();
      LoadApprovalStatusTable();
    }

    /// <summary>
    /// Replaces MaterialTable with a new base fetch and appends the add-in rows to it. In the
    /// merged table the base rows come first and the add-in rows follow.
    /// </summary>
    private void LoadMaterialTable()
    {
      MaterialTable = astBase.GetMaterialTable();
      DataTable tbAstoraAddIn = astAddIn.GetMaterialTable();

      MergeTables(MaterialTable, tbAstoraAddIn);
    }

    private void LoadCoatingTable()
    {
      // Same pattern as the material table: a fresh base fetch with the add-in rows appended and
      // stamped.
      CoatingTable = astBase.GetCoatingTable();
      DataTable tbAstoraAddIn = astAddIn.GetCoatingTable();

      MergeTables(CoatingTable, tbAstoraAddIn);
    }

    private void LoadModelRoleTable()
    {
      // Same fetch-and-merge pattern for model roles; the listed order is then set by
      // LoadModelRoles sorting the view.
      ModelRoleTable = astBase.GetModelRoleTable();
      DataTable tbAstoraAddIn = astAddIn.GetModelRoleTable();

      MergeTables(ModelRoleTable, tbAstoraAddIn);
    }

    private void LoadBoltCoatingTable()
    {
      // Bolt coatings use the same merge, so a delete or apply only has to call this method and
      // LoadBoltsCoatings to refresh the list.
      BoltCoatingTable = astBase.GetBoltsCoatingTable();
      DataTable tbAstoraAddIn = astAddIn.GetBoltsCoatingTable();

      MergeTables(BoltCoatingTable, tbAstoraAddIn);
    }

    private void LoadNotesTable()
    {
      // Notes use the same merge; duplicate checks in btnNotesApply_Click run against this
      // combined table.
      NotesTable = astBase.GetNotesTable();
      DataTable tbAstoraAddIn = astAddIn.GetNotesTable();

      MergeTables(NotesTable, tbAstoraAddIn);
    }

    private void LoadApprovalCommentTable()
    {
      // Approval comments use the same merge, refreshed after every apply or delete of a comment.
      ApprovalCommentTable = astBase.GetApprovalCommentTable();
      DataTable tbAstoraAddIn = astAddIn.GetApprovalCommentTable();

      MergeTables(ApprovalCommentTable, tbAstoraAddIn);
    }

    private void LoadApprovalStatusTable()
    {
      // Approval statuses use the same merge; both the name check and the color check in
      // btnApprovalStatusApply_Click search this combined table.
      ApprovalStatusTable = astBase.GetApprovalStatusTable();
      DataTable tbAstoraAddIn = astAddIn.GetApprovalStatusTable();

      MergeTables(ApprovalStatusTable, tbAstoraAddIn);
    }

    private void LoadTextsTable()
    {
      // Texts use the same merge, so a new text is checked against base and add-in entries
      // together.
      TextsTable = astBase.GetTextsTable();
      DataTable tbAstoraAddIn = astAddIn.GetTextsTable();

      MergeTables(TextsTable, tbAstoraAddIn);
    }

    /// <summary>
    /// Adds a string Database column to the base table, leaving it null in the base rows. Each
    /// add-in row is then copied into the base table by position and stamped with sASTADDIN.
    /// </summary>
    private void MergeTables(DataTable tbBase, DataTable tbAddIn)
    {
      DataColumn dataColumn = new DataColumn();
      dataColumn.DataType = System.Type.GetType("System.String");
      dataColumn.ColumnName = "Database";

      // The column is appended after the existing base columns. A copied ItemArray that is one
      // value shorter fills only the base columns and leaves Database for the stamp below.
      tbBase.Columns.Add(dataColumn);

      // A null add-in table leaves only base rows, each with a null Database value.
      if (tbAddIn != null)
      {
        foreach (DataRow r in tbAddIn.Rows)
        {
          try
          {
            DataRow newRow = tbBase.NewRow();
            // Values are copied by position, not by column name, so the add-in table's column
            // order has to match the base table's.
            newRow.ItemArray = r.ItemArray;

            newRow["Database"] = sASTADDIN;

            // A row that fails at any step of the copy is dropped by the empty catch, and the loop
            // goes on with the next add-in row.
            tbBase.Rows.Add(newRow);
          }
          catch (Exception)
          {
          }
        }
      }
    }

    /// <summary>
    /// Clears every material field and deselects the group. The list selection and IsNewMaterial
    /// are left as they are, so callers set the flag themselves.
    /// </summary>
    private void resetMaterialTab()
    {
      txtMaterialDrawing.Text = "";
      txtMaterialE.Text = "";
      txtMaterialFu.Text = "";
      txtMaterialFy.Text = "";
      txtMaterialName.Text = "";
      txtMaterialWeight.Text = "";
      cboMaterialGroup.SelectedIndex = -1;
    }

    /// <summary>
    /// Clears the coating name and drawing; the coating list keeps its selection.
    /// </summary>
    private void resetCoatingTab()
    {
      txtCoatingDrawing.Text = "";
      txtCoatingName.Text = "";
    }

    /// <summary>
    /// Clears the name and deselects the group, so an Apply without a new choice sends -1 as the
    /// group.
    /// </summary>
    private void resetModelRoleTab()
    {
      txtModelRoleName.Text = "";
      cboModelRoleGroup.SelectedIndex = -1;
    }

    /// <summary>
    /// Bolt coatings have only a name field to clear.
    /// </summary>
    private void resetBoltCoatingTab()
    {
      txtBoltCoatingName.Text = "";
    }

    /// <summary>
    /// Clears both note fields; an Apply on the empty form is then stopped by the empty-name check.
    /// </summary>
    private void resetNotesTab()
    {
      txtNotesName.Text = "";
      txtNotesDescr.Text = "";
    }

    /// <summary>
    /// Clears the comment name and description.
    /// </summary>
    private void resetApprovalCommentTab()
    {
      txtApprovalCommentName.Text = "";
      txtApprovalCommentDescr.Text = "";
    }

    /// <summary>
    /// Clears the status name and sets the color control to 5. A new status whose color is left
    /// unchanged is then checked as '5', and Apply refuses it if any existing row already holds
    /// that color.
    /// </summary>
    private void resetApprovalStatusTab()
    {
      txtApprovalStatusName.Text = "";
      custommAppStatusColor.AciColor = 5;
    }

    /// <summary>
    /// Clears the text name and description.
    /// </summary>
    private void resetTextsTab()
    {
      txtTextsName.Text = "";
      txtTextsDescr.Text = "";
    }

    /// <summary>
    /// Fills the model-role group combo from the base store and uses the returned column names for
    /// display and value. If the store returns null, the combo is left unbound and empty.
    /// </summary>
    private void loadModelRoleGroupCombo()
    {
      string colVal, colDisplay;
      DataTable dt = astBase.getModelRoleGroups(out colVal, out colDisplay);
      if (dt != null)
      {
        cboModelRoleGroup.ItemsSource = dt.DefaultView;
        cboModelRoleGroup.DisplayMemberPath = colDisplay;
        cboModelRoleGroup.SelectedValuePath = colVal;
        // No group is preselected; one is chosen only when a model role is selected or the user
        // picks it.
        cboModelRoleGroup.SelectedIndex = -1;
      }
    }

    /// <summary>
    /// Fills the material group combo in the same way. Here SelectedValue maps to the group id that
    /// LoadMaterialValues sets and that Apply reads back.
    /// </summary>
    private void loadMaterialGroupCombo()
    {
      string colVal, colDisplay;
      DataTable dt = astBase.getMaterialGroups(out colVal, out colDisplay);
      if (dt != null)
      {
        cboMaterialGroup.ItemsSource = dt.DefaultView;
        cboMaterialGroup.DisplayMemberPath = colDisplay;
        cboMaterialGroup.SelectedValuePath = colVal;
        cboMaterialGroup.SelectedIndex = -1;
      }
    }
    #endregion

    /// <summary>
    /// Builds the side bar with one expander per list. Each expander is titled by a localized
    /// prompt and holds a newly created ListBox. They are added to RootStackPanel in the order
    /// written here.
    /// </summary>
    private void loadSideBar()
    {
      Expander expander;
      string name;

      // Each block repeats three steps: read the localized title, build the expander, then create
      // the list box that becomes its content.
      name = OleDbReader.ReadPrompt(sMATERIALS, OleDbReader.PromptClass.MTControl);
      expander = CreateDynamicExpanderPanel(name);
      CreateExpanderListForMaterial(expander);

      RootStackPanel.Items.Add(expander);

      name = OleDbReader.ReadPrompt(sCOATINGS, OleDbReader.PromptClass.MTControl);
      expander = CreateDynamicExpanderPanel(name);
      CreateExpanderListForCoating(expander);

      RootStackPanel.Items.Add(expander);

      name = OleDbReader.ReadPrompt(sMODELROLES, OleDbReader.PromptClass.MTControl);
      expander = CreateDynamicExpanderPanel(name);
      CreateExpanderListForModelRole(expander);

      RootStackPanel.Items.Add(expander);

      name = OleDbReader.ReadPrompt(sBOLTCOAT, OleDbReader.PromptClass.MTControl);
      expander = CreateDynamicExpanderPanel(name);
      CreateExpanderListForBoltCoating(expander);

      RootStackPanel.Items.Add(expander);

      name = OleDbReader.ReadPrompt(sNOTES, OleDbReader.PromptClass.MTControl);
      expander = CreateDynamicExpanderPanel(name);
      CreateExpanderListForNotes(expander);

      RootStackPanel.Items.Add(expander);

      name = OleDbReader.ReadPrompt(sAPPROVALCOMMENT, OleDbReader.PromptClass.MTControl);
      expander = CreateDynamicExpanderPanel(name);
      CreateExpanderListForApprovalComment(expander);

      RootStackPanel.Items.Add(expander);

      name = OleDbReader.ReadPrompt(sAPPROVALSTATUS, OleDbReader.PromptClass.MTControl);
      expander = CreateDynamicExpanderPanel(name);
      CreateExpanderListForApprovalStatus(expander);

      RootStackPanel.Items.Add(expander);

      name = OleDbReader.ReadPrompt(sTEXTS, OleDbReader.PromptClass.MTControl);
      expander = CreateDynamicExpanderPanel(name);
      CreateExpanderListForTexts(expander);

      RootStackPanel.Items.Add(expander);
    }

    /// <summary>
    /// Returns an empty expander whose header is a horizontal stack holding a 14x14 image and the
    /// given title. The caller sets the content. The styles come from TryFindResource, which
    /// returns null when a key is not found, and that leaves the default style in place.
    /// </summary>
    private Expander CreateDynamicExpanderPanel(string name)
    {
      Image imageRight;
      BitmapImage bi;
      TextBlock textBlock;
      Expander expander;
      StackPanel stack;

      expander = new Expander();
      expander.Style = (Style)TryFindResource("PreffSizesExpanderMaster");
      expander.Margin = new System.Windows.Thickness { Bottom = 0, Left = 2, Right = 2, Top = 2 };

      stack = new StackPanel();
      stack.Orientation = System.Windows.Controls.Orientation.Horizontal;

      imageRight = new Image();
      imageRight.Width = 14;
      imageRight.Height = 14;

      bi = new BitmapImage();

      textBlock = new TextBlock();
      textBlock.Style = (Style)TryFindResource("TextBlockPreffSizesMasterHeader");
      textBlock.Text = name;
      textBlock.Margin = new System.Windows.Thickness { Bottom = 0, Left = 10, Right = 10, Top = 5 };

      stack.Children.Add(imageRight);
      stack.Children.Add(textBlock);

      // The stack becomes the whole header, so the title text shown is the TextBlock built above.
      expander.Header = stack;

      return expander;
    }

    /// <summary>
    /// Each list box gets the shared style, the shared SelectionChanged handler and a Tag string.
    /// listBox_SelectionChanged chooses the tab by that exact Tag, so the strings here and there
    /// must stay identical.
    /// </summary>
    private void CreateExpanderListForMaterial(Expander expander)
    {
      MaterialListBox = new ListBox();
      MaterialListBox.Style = (Style)TryFindResource("ListBoxPreffSizes");
      MaterialListBox.SelectionChanged += listBox_SelectionChanged;
      // This Tag value is the key that routes a selection in this list to the material tab.
      MaterialListBox.Tag = "material";

      expander.Content = MaterialListBox;
    }

    private void CreateExpanderListForCoating(Expander expander)
    {
      CoatingListBox = new ListBox();
      CoatingListBox.Style = (Style)TryFindResource("ListBoxPreffSizes");
      CoatingListBox.SelectionChanged += listBox_SelectionChanged;
      // This Tag routes a selection to the coating tab.
      CoatingListBox.Tag = "coating";

      expander.Content = CoatingListBox;
    }

    private void CreateExpanderListForModelRole(Expander expander)
    {
      ModelRoleListBox = new ListBox();
      ModelRoleListBox.Style = (Style)TryFindResource("ListBoxPreffSizes");
      ModelRoleListBox.SelectionChanged += listBox_SelectionChanged;
      // The string contains a space and must match the comparison in the handler character for
      // character.
      ModelRoleListBox.Tag = "model role";

      expander.Content = ModelRoleListBox;
    }

    private void CreateExpanderListForBoltCoating(Expander expander)
    {
      BoltCoatingListBox = new ListBox();
      BoltCoatingListBox.Style = (Style)TryFindResource("ListBoxPreffSizes");
      BoltCoatingListBox.SelectionChanged += listBox_SelectionChanged;
      // This Tag routes a selection to the bolt coating tab, which loads only a name.
      BoltCoatingListBox.Tag = "bolt coating";

      expander.Content = BoltCoatingListBox;
    }

    private void CreateExpanderListForNotes(Expander expander)
    {
      NotesListBox = new ListBox();
      NotesListBox.Style = (Style)TryFindResource("ListBoxPreffSizes");
      NotesListBox.SelectionChanged += listBox_SelectionChanged;
      // This Tag routes a selection to the notes tab.
      NotesListBox.Tag = "notes";

      expander.Content = NotesListBox;
    }

    private void CreateExpanderListForApprovalComment(Expander expander)
    {
      ApprovalCommentListBox = new ListBox();
      ApprovalCommentListBox.Style = (Style)TryFindResource("ListBoxPreffSizes");
      ApprovalCommentListBox.SelectionChanged += listBox_SelectionChanged;
      // This Tag routes a selection to the approval comment tab.
      ApprovalCommentListBox.Tag = "approval comment";

      expander.Content = ApprovalCommentListBox;
    }

    private void CreateExpanderListForApprovalStatus(Expander expander)
    {
      ApprovalStatusListBox = new ListBox();
      ApprovalStatusListBox.Style = (Style)TryFindResource("ListBoxPreffSizes");
      ApprovalStatusListBox.SelectionChanged += listBox_SelectionChanged;
      // This Tag routes a selection to the status tab, whose color control is set from the row.
      ApprovalStatusListBox.Tag = "approval status";

      expander.Content = ApprovalStatusListBox;
    }

    private void CreateExpanderListForTexts(Expander expander)
    {
      TextsListBox = new ListBox();
      TextsListBox.Style = (Style)TryFindResource("ListBoxPreffSizes");
      TextsListBox.SelectionChanged += listBox_SelectionChanged;
      // This Tag routes a selection to the texts tab.
      TextsListBox.Tag = "texts";

      expander.Content = TextsListBox;
    }

    /// <summary>
    /// Shared handler for all eight lists. It chooses the tab from the list's Tag, copies the
    /// selected row's values into that tab and marks the list as editing an existing entry. It also
    /// runs when Apply reselects an item by value, which refills the form from the refetched row.
    /// </summary>
    private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Only events whose source is a ListBox are handled; any other source is ignored.
      ListBox l = e.Source as ListBox;
      if (l != null)
      {
        string tag = l.Tag as string;

        // Rebinding ItemsSource, or reselecting a key that no longer exists, leaves SelectedValue
        // null. That case is skipped, so the tab keeps its current text and flag.
        if (l.SelectedValue != null)
        {
          DataRow row;

          if (tag == "material")
          {
            // Brings the material tab to the front. The tab's Tag records which list last filled
            // it.
            MaterialTab.IsSelected = true;
            MaterialTab.Tag = tag;
            // Items is the sorted DefaultView, so SelectedIndex counts in sorted order. .Row gives
            // back the underlying merged row, including its Database column.
            row = ((l.Items[l.SelectedIndex] as DataRowView).Row);
            LoadMaterialValues(row);
            IsNewMaterial = false;
          }
          else if (tag == "coating")
          {
            CoatingTab.IsSelected = true;
            CoatingTab.Tag = tag;
            row = ((l.Items[l.SelectedIndex] as DataRowView).Row);
            LoadCoatingValues(row);
            IsNewCoating = false;
          }
          else if (tag == "model role")
          {
            ModelRoleTab.IsSelected = true;
            ModelRoleTab.Tag = tag;
            row = ((l.Items[l.SelectedIndex] as DataRowView).Row);
            LoadModelRoleValues(row);
            IsNewModelRole = false;
          }
          else if (tag == "bolt coating")
          {
            BoltCoatingTab.IsSelected = true;
            BoltCoatingTab.Tag = tag;
            row = ((l.Items[l.SelectedIndex] as DataRowView).Row);
            LoadBoltsCoatingValues(row);
            IsNewBoltCoating = false;
          }
          else if (tag == "notes")
          {
            NotesTab.IsSelected = true;
            NotesTab.Tag = tag;
            row = ((l.Items[l.SelectedIndex] as DataRowView).Row);
            LoadNotesValues(row);
            IsNewNotes = false;
          }
          else if (tag == "approval comment")
          {
            ApprovalCommentTab.IsSelected = true;
            ApprovalCommentTab.Tag = tag;
            row = ((l.Items[l.SelectedIndex] as DataRowView).Row);
            LoadApprovalCommentValues(row);
            IsNewApprovalComment = false;
          }
          else if (tag == "approval status")
          {
            ApprovalStatusTab.IsSelected = true;
            ApprovalStatusTab.Tag = tag;
            row = ((l.Items[l.SelectedIndex] as DataRowView).Row);
            LoadApprovalStatusValues(row);
            IsNewApprovalStatus = false;
          }
          else if (tag == "texts")
          {
            TextsTab.IsSelected = true;
            TextsTab.Tag = tag;
            row = ((l.Items[l.SelectedIndex] as DataRowView).Row);
            LoadTextsValues(row);
            IsNewTexts = false;
          }
        }
      }
    }

    /// <summary>
    /// Decodes a material row through the base store into a name, a group id and text values, then
    /// fills the tab. The stress values and the density are converted into the current display
    /// unit, and an empty stored value clears its box.
    /// </summary>
    private void LoadMaterialValues(DataRow row)
    {
      string density, drawing, fy, fu, e, group;
      int groupid;
      string colName, colValue;

      astBase.GetMaterialRowValues(row, out colValue, out colName, out groupid, out density, out group, out drawing, out fy, out fu, out e);

      txtMaterialName.Text = colName;
      // The group id is matched against the combo's value column; an id that no combo row has
      // leaves no group selected.
      cboMaterialGroup.SelectedValue = groupid;

      if (fy != "")
      {
        // The stored text is parsed to a double and formatted by the stress unit for display.
        // Apply parses it back with GetDoubleValue, so the stored and displayed forms round-trip
        // through this unit.
        txtMaterialFy.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kStress).GetDisplayString(Utilities.ConvertToDouble(fy), false, false, false, false, ' ', false, false);
      }
      else
      {
        txtMaterialFy.Text = "";
      }

      if (fu != "")
      {
        // The tensile value goes through the same stress-unit formatting as the yield value above.
        txtMaterialFu.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kStress).GetDisplayString(Utilities.ConvertToDouble(fu), false, false, false, false, ' ', false, false);
      }
      else
      {
        txtMaterialFu.Text = "";
      }

      if (e != "")
      {
        // The modulus is shown with the stress unit as well, not with a separate unit type.
        txtMaterialE.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kStress).GetDisplayString(Utilities.ConvertToDouble(e), false, false, false, false, ' ', false, false);
      }
      else
      {
        txtMaterialE.Text = "";
      }

      txtMaterialDrawing.Text = drawing;
      
      // An empty density clears the box, like the stress fields.
      if (density != "")
      {
        // The stored density is multiplied by 1e9 before display, and Apply divides by 1e9 again.
        // A stored 7.85E-06 becomes 7850 here, before the specific-weight unit formats it.
        double dens = Utilities.ConvertToDouble(density) * 1e9;
        txtMaterialWeight.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kSpecific_Weight).GetDisplayString(dens, false, false, false, false, ' ', false, false);
      }
      else
      {
        txtMaterialWeight.Text = "";
      }
    }

    /// <summary>
    /// Sorts the merged table's view ascending by the display column and binds the list to it, so
    /// base and add-in entries appear interleaved alphabetically. A null table leaves the list
    /// bound to its previous source.
    /// </summary>
    private void LoadMaterials()
    {
      string colValue, colName;
      astBase.GetMaterialCols(out colValue, out colName);

      DataTable dt = MaterialTable;
      if (dt != null)
      {
        dt.DefaultView.Sort = colName + " ASC";

        // Assigning ItemsSource drops the current selection, which is why Apply and Delete
        // reselect or reset the form after calling this.
        MaterialListBox.ItemsSource = dt.DefaultView;
        MaterialListBox.DisplayMemberPath = colName;
        // SelectedValue is the value column. Delete and Apply hand it to the stores as the entry's
        // key.
        MaterialListBox.SelectedValuePath = colValue;
      }
    }

    /// <summary>
    /// Shows only the coating's name and drawing; the key returned in colValue is not displayed.
    /// </summary>
    private void LoadCoatingValues(DataRow row)
    {
      string colName, colValue, drawing;
      astBase.GetCoatingRowValues(row, out colValue, out colName, out drawing);

      txtCoatingName.Text = colName;
      txtCoatingDrawing.Text = drawing;
    }

    /// <summary>
    /// Binds the coating list in the same way: sorted by display name, with the value column as
    /// key.
    /// </summary>
    private void LoadCoatings()
    {
      string colValue, colName;
      astBase.GetCoatingCols(out colValue, out colName);

      DataTable dt = CoatingTable;
      if (dt != null)
      {
        dt.DefaultView.Sort = colName + " ASC";

        CoatingListBox.ItemsSource = dt.DefaultView;
        CoatingListBox.DisplayMemberPath = colName;
        CoatingListBox.SelectedValuePath = colValue;
      }
    }

    /// <summary>
    /// Fills the model-role tab. The group id is applied as the combo's position, not its value,
    /// and Apply reads it back with SelectedIndex, so the two agree only while the combo order
    /// lines up with the ids.
    /// </summary>
    private void LoadModelRoleValues(DataRow row)
    {
      string colName, colValue;
      int groupid;
      astBase.GetModelRoleRowValues(row, out colValue, out colName, out groupid);

      txtModelRoleName.Text = colName;
      cboModelRoleGroup.SelectedIndex = groupid;
    }

    /// <summary>
    /// Binds the model-role list sorted by display column, with the value column as the key used by
    /// Delete and Apply.
    /// </summary>
    private void LoadModelRoles()
    {
      string colValue, colName;
      astBase.GetModelRoleCols(out colValue, out colName);

      DataTable dt = ModelRoleTable;
      if (dt != null)
      {
        dt.DefaultView.Sort = colName + " ASC";

        ModelRoleListBox.ItemsSource = dt.DefaultView;
        ModelRoleListBox.DisplayMemberPath = colName;
        ModelRoleListBox.SelectedValuePath = colValue;
      }
    }

    /// <summary>
    /// For notes, the value column itself is shown as the name. Editing the name in the tab
    /// therefore changes the key that Apply compares against the selection.
    /// </summary>
    private void LoadNotesValues(DataRow row)
    {
      string colVal, colDescr;
      astBase.GetNotesRowValues(row, out colVal, out colDescr);

      txtNotesName.Text = colVal;
      txtNotesDescr.Text = colDescr;
    }

    /// <summary>
    /// Binds the notes list sorted by the second column, with the first column as SelectedValue.
    /// </summary>
    private void LoadNotes()
    {
      string colValue, colName;
      astBase.GetNotesCols(out colValue, out colName);

      DataTable dt = NotesTable;
      if (dt != null)
      {
        dt.DefaultView.Sort = colName + " ASC";

        NotesListBox.ItemsSource = dt.DefaultView;
        NotesListBox.DisplayMemberPath = colName;
        NotesListBox.SelectedValuePath = colValue;
      }
    }
    /// <summary>
    /// Like notes, the comment's value column is shown as its editable name next to the
    /// description.
    /// </summary>
    private void LoadApprovalCommentValues(DataRow row)
    {
      string colVal, colDescr;
      astBase.GetApprovalCommentRowValues(row, out colVal, out colDescr);

      txtApprovalCommentName.Text = colVal;
      txtApprovalCommentDescr.Text = colDescr;
    }

    /// <summary>
    /// Binds the approval comment list sorted by display column, keyed by the value column.
    /// </summary>
    private void LoadApprovalComment()
    {
      string colValue, colName;
      astBase.GetApprovalCommentCols(out colValue, out colName);

      DataTable dt = ApprovalCommentTable;
      if (dt != null)
      {
        dt.DefaultView.Sort = colName + " ASC";

        ApprovalCommentListBox.ItemsSource = dt.DefaultView;
        ApprovalCommentListBox.DisplayMemberPath = colName;
        ApprovalCommentListBox.SelectedValuePath = colValue;
      }
    }

    /// <summary>
    /// A status row decodes to a value, a name and a color index. Only the name and the color are
    /// shown, and the color text is converted to an int for the color control.
    /// </summary>
    private void LoadApprovalStatusValues(DataRow row)
    {
      string colVal = "";
      string colName = "";
      string colColor = "";
      astBase.GetApprovalStatusRowValues(row, out colVal, out colName, out colColor);

      txtApprovalStatusName.Text = colName;
      custommAppStatusColor.AciColor = Convert.ToInt32(colColor);
    }

    /// <summary>
    /// Unlike the other lists, both the display and the selected value use the name column.
    /// SelectedValue is therefore the status name, and Delete and Apply rely on that.
    /// </summary>
    private void LoadApprovalStatus()
    {
      string colVal, colName, colColor;
      astBase.GetApprovalStatusCols(out colVal, out colName, out colColor);

      DataTable dt = ApprovalStatusTable;
      if (dt != null)
      {
        dt.DefaultView.Sort = colName + " ASC";

        ApprovalStatusListBox.ItemsSource = dt.DefaultView;
        ApprovalStatusListBox.DisplayMemberPath = colName;
        // Because the value path is the name column, reselecting by name after Apply finds the
        // status again.
        ApprovalStatusListBox.SelectedValuePath = colName;
      }
    }

    /// <summary>
    /// Fills the texts tab with the value column as the name and the description beside it.
    /// </summary>
    private void LoadTextsValues(DataRow row)
    {
      string colVal;
      string colDescr;
      astBase.GetTextsRowValues(row, out colVal, out colDescr);

      txtTextsName.Text = colVal;
      txtTextsDescr.Text = colDescr;
    }

    /// <summary>
    /// Binds the texts list sorted by display column, with the value column as SelectedValue.
    /// </summary>
    private void LoadTexts()
    {
      string colValue;
      string colName;
      astBase.GetTextsCols(out colValue, out colName);

      DataTable dt = TextsTable;
      if (dt != null)
      {
        dt.DefaultView.Sort = colName + " ASC";

        TextsListBox.ItemsSource = dt.DefaultView;
        TextsListBox.DisplayMemberPath = colName;
        TextsListBox.SelectedValuePath = colValue;
      }
    }

    /// <summary>
    /// Only the display name is shown for a bolt coating; the value returned with it is not used
    /// here.
    /// </summary>
    private void LoadBoltsCoatingValues(DataRow row)
    {
      string colVal;
      string colName;
      astBase.GetBoltsCoatingRowValues(row, out colVal, out colName);

      txtBoltCoatingName.Text = colName;
    }

    /// <summary>
    /// Binds the bolt coating list the same way as the other lists: sorted, displayed by name,
    /// keyed by value.
    /// </summary>
    private void LoadBoltsCoatings()
    {
      string colValue;
      string colName;
      astBase.GetBoltsCoatingCols(out colValue, out colName);

      DataTable dt = BoltCoatingTable;
      if (dt != null)
      {
        dt.DefaultView.Sort = colName + " ASC";

        BoltCoatingListBox.ItemsSource = dt.DefaultView;
        BoltCoatingListBox.DisplayMemberPath = colName;
        BoltCoatingListBox.SelectedValuePath = colValue;
      }
    }

    #region Button Clicked Event Handlers
    /// <summary>
    /// Puts the material tab into add mode and blanks it. The list selection stays, but Apply
    /// ignores it while the flag is set.
    /// </summary>
    private void btnMaterialNew_Click(object sender, RoutedEventArgs e)
    {
      IsNewMaterial = true;
      resetMaterialTab();
    }

    /// <summary>
    /// Same add-mode switch for coatings; the next Apply goes through the duplicate check and the
    /// add-in.
    /// </summary>
    private void btnCoatingNew_Click(object sender, RoutedEventArgs e)
    {
      IsNewCoating = true;
      resetCoatingTab();
    }

    /// <summary>
    /// Enters add mode for model roles and clears the name and group.
    /// </summary>
    private void btnModelRoleNew_Click(object sender, RoutedEventArgs e)
    {
      IsNewModelRole = true;
      resetModelRoleTab();
    }

    /// <summary>
    /// Enters add mode for bolt coatings.
    /// </summary>
    private void btnBoltCoatingNew_Click(object sender, RoutedEventArgs e)
    {
      IsNewBoltCoating = true;
      resetBoltCoatingTab();
    }

    /// <summary>
    /// Enters add mode for notes; an unchanged selection no longer matters to Apply.
    /// </summary>
    private void btnNotesNew_Click(object sender, RoutedEventArgs e)
    {
      IsNewNotes = true;
      resetNotesTab();
    }

    /// <summary>
    /// Enters add mode for approval comments.
    /// </summary>
    private void btnApprovalCommentNew_Click(object sender, RoutedEventArgs e)
    {
      IsNewApprovalComment = true;
      resetApprovalCommentTab();
    }

    /// <summary>
    /// Enters add mode for texts.
    /// </summary>
    private void btnTextsNew_Click(object sender, RoutedEventArgs e)
    {
      IsNewTexts = true;
      resetTextsTab();
    }

    /// <summary>
    /// Enters add mode for statuses and resets the color to the default checked by Apply.
    /// </summary>
    private void btnApprovalStatusNew_Click(object sender, RoutedEventArgs e)
    {
      IsNewApprovalStatus = true;
      resetApprovalStatusTab();
    }

    /// <summary>
    /// Deletes the selected material after a Yes/No confirmation, but only if the row came from the
    /// add-in. A base row raises an error and is left untouched. In add mode the handler only
    /// clears the form.
    /// </summary>
    private void btnMaterialDelete_Click(object sender, RoutedEventArgs e)
    {
      if (IsNewMaterial)
      {
        resetMaterialTab();
        return;
      }

      // With no selected item nothing happens, not even a reset.
      if (MaterialListBox.SelectedIndex > -1)
      {
        DataRow row = ((MaterialListBox.Items[MaterialListBox.SelectedIndex] as DataRowView).Row);
        // Base rows hold a null Database value, which ToString turns into an empty string, so only
        // rows stamped with sASTADDIN pass this check.
        if (row["Database"].ToString() == sASTADDIN)
        {
          // The display name is inserted into the confirmation prompt by string.Format; the store
          // receives the value key instead.
          string name = row[MaterialListBox.DisplayMemberPath.ToString()].ToString();
          string message = string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), name);
          string caption = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          // Answering No skips the delete but still falls through to the reload and reset below.
          if (MTMessageBox.Show(message, caption, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            astAddIn.DeleteFromMaterialTable(MaterialListBox.SelectedValue.ToString());
        }
        else
        {
          // Base entries cannot be deleted from this editor. The early return skips the reload, so
          // the form and the selection stay as they were.
          string message = OleDbReader.ReadPrompt(sENTRYDELETE, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        // Refetch and rebind so the removed row disappears. The form is then blank and in add
        // mode, ready for a new entry.
        LoadMaterialTable();
        LoadMaterials();
        resetMaterialTab();
        IsNewMaterial = true;
      }
    }

    /// <summary>
    /// Same rules as the material delete: add-mode clear, add-in rows only, confirm, then refresh.
    /// </summary>
    private void btnCoatingDelete_Click(object sender, RoutedEventArgs e)
    {
      if (IsNewCoating)
      {
        resetCoatingTab();
        return;
      }

      if (CoatingListBox.SelectedIndex > -1)
      {
        DataRow row = ((CoatingListBox.Items[CoatingListBox.SelectedIndex] as DataRowView).Row);
        // Only coatings stamped as add-in reach the confirmation; any other row gets the error
        // prompt.
        if (row["Database"].ToString() == sASTADDIN)
        {
          string name = row[CoatingListBox.DisplayMemberPath.ToString()].ToString();
          string message = string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), name);
          string caption = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          if (MTMessageBox.Show(message, caption, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            astAddIn.DeleteFromCoatingTable(CoatingListBox.SelectedValue.ToString());
        }
        else
        {
          string message = OleDbReader.ReadPrompt(sENTRYDELETE, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        // Rebinding drops the selection, and the reset and the flag leave the tab ready for a new
        // coating.
        LoadCoatingTable();
        LoadCoatings();
        resetCoatingTab();
        IsNewCoating = true;
      }
    }

    /// <summary>
    /// Deletes an add-in model role by its value key after confirmation; base roles are refused.
    /// </summary>
    private void btnModelRoleDelete_Click(object sender, RoutedEventArgs e)
    {
      if (IsNewModelRole)
      {
        resetModelRoleTab();
        return;
      }

      if (ModelRoleListBox.SelectedIndex > -1)
      {
        DataRow row = ((ModelRoleListBox.Items[ModelRoleListBox.SelectedIndex] as DataRowView).Row);
        if (row["Database"].ToString() == sASTADDIN)
        {
          string name = row[ModelRoleListBox.DisplayMemberPath.ToString()].ToString();
          string message = string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), name);
          string caption = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          if (MTMessageBox.Show(message, caption, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            astAddIn.DeleteFromModelRoleTable(ModelRoleListBox.SelectedValue.ToString());
        }
        else
        {
          string message = OleDbReader.ReadPrompt(sENTRYDELETE, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        // Refresh the merged roles and return the tab to add mode.
        LoadModelRoleTable();
        LoadModelRoles();
        resetModelRoleTab();
        IsNewModelRole = true;
      }
    }

    /// <summary>
    /// Deletes an add-in bolt coating after confirmation. In add mode it only clears the name.
    /// </summary>
    private void btnBoltCoatingDelete_Click(object sender, RoutedEventArgs e)
    {
      if (IsNewBoltCoating)
      {
        resetBoltCoatingTab();
        return;
      }

      if (BoltCoatingListBox.SelectedIndex > -1)
      {
        DataRow row = ((BoltCoatingListBox.Items[BoltCoatingListBox.SelectedIndex] as DataRowView).Row);
        if (row["Database"].ToString() == sASTADDIN)
        {
          string name = row[BoltCoatingListBox.DisplayMemberPath.ToString()].ToString();
          string message = string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), name);
          string caption = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          if (MTMessageBox.Show(message, caption, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            astAddIn.DeleteFromBoltsCoatingTable(BoltCoatingListBox.SelectedValue.ToString());
        }
        else
        {
          string message = OleDbReader.ReadPrompt(sENTRYDELETE, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        LoadBoltCoatingTable();
        LoadBoltsCoatings();
        resetBoltCoatingTab();
        IsNewBoltCoating = true;
      }
    }

    /// <summary>
    /// Deletes an add-in note by its key. A base note shows the error and leaves the list
    /// unchanged.
    /// </summary>
    private void btnNotesDelete_Click(object sender, RoutedEventArgs e)
    {
      if (IsNewNotes)
      {
        resetNotesTab();
        return;
      }

      if (NotesListBox.SelectedIndex > -1)
      {
        DataRow row = ((NotesListBox.Items[NotesListBox.SelectedIndex] as DataRowView).Row);
        if (row["Database"].ToString() == sASTADDIN)
        {
          string name = row[NotesListBox.DisplayMemberPath.ToString()].ToString();
          string message = string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), name);
          string caption = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          if (MTMessageBox.Show(message, caption, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            astAddIn.DeleteFromNotesTable(NotesListBox.SelectedValue.ToString());
        }
        else
        {
          string message = OleDbReader.ReadPrompt(sENTRYDELETE, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        LoadNotesTable();
        LoadNotes();
        resetNotesTab();
        IsNewNotes = true;
      }
    }

    /// <summary>
    /// Deletes an add-in approval comment after confirmation; base comments are refused.
    /// </summary>
    private void btnApprovalCommentDelete_Click(object sender, RoutedEventArgs e)
    {
      if (IsNewApprovalComment)
      {
        resetApprovalCommentTab();
        return;
      }

      if (ApprovalCommentListBox.SelectedIndex > -1)
      {
        DataRow row = ((ApprovalCommentListBox.Items[ApprovalCommentListBox.SelectedIndex] as DataRowView).Row);
        if (row["Database"].ToString() == sASTADDIN)
        {
          string name = row[ApprovalCommentListBox.DisplayMemberPath.ToString()].ToString();
          string message = string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), name);
          string caption = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          if (MTMessageBox.Show(message, caption, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            astAddIn.DeleteFromApprovalCommentTable(ApprovalCommentListBox.SelectedValue.ToString());
        }
        else
        {
          string message = OleDbReader.ReadPrompt(sENTRYDELETE, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        LoadApprovalCommentTable();
        LoadApprovalComment();
        resetApprovalCommentTab();
        IsNewApprovalComment = true;
      }
    }

    /// <summary>
    /// Deletes an add-in approval status. It follows the same origin check and confirmation as the
    /// other lists.
    /// </summary>
    private void btnApprovalStatusDelete_Click(object sender, RoutedEventArgs e)
    {
      if (IsNewApprovalStatus)
      {
        resetApprovalStatusTab();
        return;
      }

      if (ApprovalStatusListBox.SelectedIndex > -1)
      {
        DataRow row = ((ApprovalStatusListBox.Items[ApprovalStatusListBox.SelectedIndex] as DataRowView).Row);
        if (row["Database"].ToString() == sASTADDIN)
        {
          string name = row[ApprovalStatusListBox.DisplayMemberPath.ToString()].ToString();
          string message = string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), name);
          string caption = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          // The status name is passed as the key. For this list it equals SelectedValue, because
          // both paths use the name column.
          if (MTMessageBox.Show(message, caption, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            astAddIn.DeleteFromApprovalStatusTable(name);
        }
        else
        {
          string message = OleDbReader.ReadPrompt(sENTRYDELETE, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        LoadApprovalStatusTable();
        LoadApprovalStatus();
        resetApprovalStatusTab();
        IsNewApprovalStatus = true;
      }
    }

    /// <summary>
    /// Deletes an add-in text after confirmation, then refetches and clears the tab.
    /// </summary>
    private void btnTextsDelete_Click(object sender, RoutedEventArgs e)
    {
      if (IsNewTexts)
      {
        resetTextsTab();
        return;
      }

      if (TextsListBox.SelectedIndex > -1)
      {
        DataRow row = ((TextsListBox.Items[TextsListBox.SelectedIndex] as DataRowView).Row);
        if (row["Database"].ToString() == sASTADDIN)
        {
          string name = row[TextsListBox.DisplayMemberPath.ToString()].ToString();
          string message = string.Format(OleDbReader.ReadPrompt(sDELETEMSG, OleDbReader.PromptClass.MTControl), name);
          string caption = OleDbReader.ReadPrompt(sCONFIRM, OleDbReader.PromptClass.MTApplications);
          if (MTMessageBox.Show(message, caption, MessageBoxImage.Question, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            astAddIn.DeleteFromTextsTable(TextsListBox.SelectedValue.ToString());
        }
        else
        {
          string message = OleDbReader.ReadPrompt(sENTRYDELETE, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        LoadTextsTable();
        LoadTexts();
        resetTextsTab();
        IsNewTexts = true;
      }
    }
    #endregion

    /// <summary>
    /// Validates the name and drawing and converts the unit fields back to stored text. It then
    /// either adds a new add-in entry after a duplicate check, or updates the selected row in the
    /// store it came from. It ends by refetching, rebinding and reselecting the entry.
    /// </summary>
    private void btnMaterialApply_Click(object sender, RoutedEventArgs args)
    {

      // An empty name or an empty drawing stops the method with an error before anything is
      // converted or written.
      string name;
      //assign value to name
      if (txtMaterialName.Text != "")
      {
        name = txtMaterialName.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }
      string drawing;
      //assign value to drawing
      if (txtMaterialDrawing.Text != "")
      {
        drawing = txtMaterialDrawing.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDDRAWING, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }

      // With no group selected, SelectedValue is null, and Convert.ToInt32 turns null into 0.
      int materialgroup = Convert.ToInt32(cboMaterialGroup.SelectedValue);
      string fy = txtMaterialFy.Text;
      if (fy != "")
      {
        // Text typed in display units is parsed back to a double by the stress unit and kept as
        // its default string form. An empty box stays empty and is written as empty.
        double fyvalue = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kStress).GetDoubleValue(fy);
        fy = fyvalue.ToString();
      }

      string fu = txtMaterialFu.Text;
      if (fu != "")
      {
        double fuvalue = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kStress).GetDoubleValue(fu);
        fu = fuvalue.ToString();
      }

      string e = txtMaterialE.Text;
      if (e != "")
      {
        double evalue = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kStress).GetDoubleValue(e);
        e = evalue.ToString();
      }

      string weight = txtMaterialWeight.Text;
      if (weight != "")
      {
        // Parses the weight in the specific-weight unit; the scaling back to stored form follows.
        double weightvalue = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kSpecific_Weight).GetDoubleValue(weight);
        weight = weightvalue.ToString();
        // Reverses the 1e9 display scaling, so 7850 becomes 7.85E-06 as stored text.
        weight = (Utilities.ConvertToDouble(weight) / 1e9).ToString();
      }

      string val;
      if (IsNewMaterial)
      {
        //check if the entry exist in the database
        string selection = MaterialListBox.SelectedValuePath + " = '" + name.Replace("'", "''") + "' OR " + MaterialListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "'";
        // The filter matches either the value column or the display column, with single quotes
        // doubled as DataTable filter syntax requires: St'1 becomes 'St''1'. Because the table is
        // merged, a clash with a base entry or an add-in entry is refused alike.
        if (MaterialTable.Select(selection).Length > 0)
        {
          string message = OleDbReader.ReadPrompt(sENTRYEXISTS, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }
        val = name;
        // A new entry goes only to the add-in, with the typed name as both its key and its display
        // name.
        astAddIn.ModifyMaterialTable(val, name, materialgroup, weight, "-", author, drawing, fy, fu, e);
      }
      else
      {
        // In edit mode with no selection nothing is written. val falls back to the typed name only
        // for the reselect below.
        if (MaterialListBox.SelectedValue != null)
        {
          val = MaterialListBox.SelectedValue.ToString();
          DataRow row = ((MaterialListBox.Items[MaterialListBox.SelectedIndex] as DataRowView).Row);
          // The row's origin decides the store: add-in rows are rewritten through the add-in and
          // base rows through the base store. Both use the original key val, even when the display
          // name was changed.
          if (row["Database"].ToString() == sASTADDIN)
            astAddIn.ModifyMaterialTable(val, name, materialgroup, weight, "-", author, drawing, fy, fu, e);
          else
            astBase.ChangeMaterialEntry(val, name, materialgroup, weight, "-", author, drawing, fy, fu, e);
        }
        else
        {
          val = name;
        }
      }

      LoadMaterialTable();
      LoadMaterials();
      // Setting SelectedValue raises SelectionChanged, which refills the tab from the refetched
      // row. A key that is not found leaves nothing selected.
      MaterialListBox.SelectedValue = val;

      IsNewMaterial = false;
    }

    /// <summary>
    /// Same flow as the material apply without the unit fields: validate name and drawing, add or
    /// update, then refresh and reselect.
    /// </summary>
    private void btnCoatingApply_Click(object sender, RoutedEventArgs e)
    {
      string name;
      //assign value to name
      if (txtCoatingName.Text != "")
      {
        name = txtCoatingName.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }

      string drawing;
      //assign value to drawing
      if (txtCoatingDrawing.Text != "")
      {
        drawing = txtCoatingDrawing.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDDRAWING, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }

      string val;
      // A new coating must not match any existing key or display name, base or add-in, before it
      // is sent to the add-in.
      if (IsNewCoating)
      {
        //check if the entry exist in the database
        string selection = CoatingListBox.SelectedValuePath + " = '" + name.Replace("'", "''") + "' OR " + CoatingListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "'";
        if (CoatingTable.Select(selection).Length > 0)
        {
          string message = OleDbReader.ReadPrompt(sENTRYEXISTS, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }
        val = name;
        astAddIn.ModifyCoatingTable(val, name, author, drawing);
      }
      else
      {
        // An edit keeps the selected key and changes the name and drawing in whichever store owns
        // the row.
        if (CoatingListBox.SelectedValue != null)
        {
          val = CoatingListBox.SelectedValue.ToString();
          DataRow row = ((CoatingListBox.Items[CoatingListBox.SelectedIndex] as DataRowView).Row);
          if (row["Database"].ToString() == sASTADDIN)
            astAddIn.ModifyCoatingTable(val, name, author, drawing);
          else
            astBase.ChangeCoatingEntry(val, name, author, drawing);
        }
        else
        {
          val = name;
        }
      }

      LoadCoatingTable();
      LoadCoatings();
      CoatingListBox.SelectedValue = val;

      IsNewCoating = false;
    }

    /// <summary>
    /// Applies a model role. It is validated on the name only, and the group is sent as the combo
    /// position.
    /// </summary>
    private void btnModelRoleApply_Click(object sender, RoutedEventArgs e)
    {
      string name;
      //assign value to name
      if (txtModelRoleName.Text != "")
      {
        name = txtModelRoleName.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }

      // The group is taken by position, matching how LoadModelRoleValues sets it. No selection
      // gives -1.
      int groupid = cboModelRoleGroup.SelectedIndex;

      string val;
      if (IsNewModelRole)
      {
        //check if the entry exist in the database
        string selection = ModelRoleListBox.SelectedValuePath + " = '" + name.Replace("'", "''") + "' OR " + ModelRoleListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "'";
        if (ModelRoleTable.Select(selection).Length > 0)
        {
          string message = OleDbReader.ReadPrompt(sENTRYEXISTS, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }
        val = name;
        astAddIn.ModifyModelRoleTable(val, name, author, groupid);
      }
      else
      {
        // An existing role is updated under its key in the store named by the row's Database
        // value.
        if (ModelRoleListBox.SelectedValue != null)
        {
          val = ModelRoleListBox.SelectedValue.ToString();
          DataRow row = ((ModelRoleListBox.Items[ModelRoleListBox.SelectedIndex] as DataRowView).Row);
          if (row["Database"].ToString() == sASTADDIN)
            astAddIn.ModifyModelRoleTable(val, name, author, groupid);
          else
            astBase.ChangeModelRoleEntry(val, name, author, groupid);
        }
        else
        {
          val = name;
        }
      }

      LoadModelRoleTable();
      LoadModelRoles();
      ModelRoleListBox.SelectedValue = val;
      IsNewModelRole = false;
    }

    /// <summary>
    /// Applies a bolt coating. Only a name is required, and the author goes along with both add and
    /// edit.
    /// </summary>
    private void btnBoltCoatingApply_Click(object sender, RoutedEventArgs e)
    {
      string name;
      //assign value to name
      if (txtBoltCoatingName.Text != "")
      {
        name = txtBoltCoatingName.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }
      string val;
      if (IsNewBoltCoating)
      {
        //check if the entry exist in the database
        string selection = BoltCoatingListBox.SelectedValuePath + " = '" + name.Replace("'", "''") + "' OR " + BoltCoatingListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "'";
        if (BoltCoatingTable.Select(selection).Length > 0)
        {
          string message = OleDbReader.ReadPrompt(sENTRYEXISTS, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }

        val = name;
        astAddIn.ModifyBoltsCoatingTable(val, name, author);
      }
      else
      {
        // An edit writes under the selected key; with no selection nothing is written, but the
        // list is still reloaded.
        if (BoltCoatingListBox.SelectedValue != null)
        {
          val = BoltCoatingListBox.SelectedValue.ToString();
          DataRow row = ((BoltCoatingListBox.Items[BoltCoatingListBox.SelectedIndex] as DataRowView).Row);
          if (row["Database"].ToString() == sASTADDIN)
            astAddIn.ModifyBoltsCoatingTable(val, name, author);
          else
            astBase.ChangeBoltsCoatingEntry(val, name, author);
        }
        else
        {
          val = name;
        }
      }

      LoadBoltCoatingTable();
      LoadBoltsCoatings();
      BoltCoatingListBox.SelectedValue = val;

      IsNewBoltCoating = false;
    }

    /// <summary>
    /// Applies a note. The name is required, and the description may be empty.
    /// </summary>
    private void btnNotesApply_Click(object sender, RoutedEventArgs e)
    {
      string name;
      //assign value to name
      if (txtNotesName.Text != "")
      {
        name = txtNotesName.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }

      string descr = txtNotesDescr.Text;
      if (IsNewNotes)
      {
        //check if the entry exist in the database
        string selection = NotesListBox.SelectedValuePath + " = '" + name.Replace("'", "''") + "' OR " + NotesListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "'";
        if (NotesTable.Select(selection).Length > 0)
        {
          string message = OleDbReader.ReadPrompt(sENTRYEXISTS, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }
        // New notes go to the add-in with the name as their key.
        astAddIn.ModifyNotesTable(name, descr);
      }
      else
      {
        // In edit mode without a selection nothing is written, but the list is still reloaded and
        // the typed name reselected.
        if (NotesListBox.SelectedValue != null)
        {
          string val = NotesListBox.SelectedValue.ToString();
          DataRow row = ((NotesListBox.Items[NotesListBox.SelectedIndex] as DataRowView).Row);
          // A rename, where the typed name differs from the selected key, goes to the add-in under
          // the new name, and so does any edit of an add-in row. Only a base note keeping its name
          // is changed in the base store. This method makes no delete call for the old name.
          if (row["Database"].ToString() == sASTADDIN || val != name)
            astAddIn.ModifyNotesTable(name, descr);
          else
            astBase.ChangeNotesEntry(name, descr);
        }
      }

      LoadNotesTable();
      LoadNotes();
      // The reselect uses the typed name, which is the notes value column, so a renamed entry is
      // selected if it was stored under that name.
      NotesListBox.SelectedValue = name;
      IsNewNotes = false;
    }

    /// <summary>
    /// Applies an approval comment with the same add, rename and edit rules as notes.
    /// </summary>
    private void btnApprovalCommentApply_Click(object sender, RoutedEventArgs e)
    {
      string name;
      //assign value to name
      if (txtApprovalCommentName.Text != "")
      {
        name = txtApprovalCommentName.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }

      string descr = txtApprovalCommentDescr.Text;

      if (IsNewApprovalComment)
      {
        //check if the entry exist in the database
        string selection = ApprovalCommentListBox.SelectedValuePath + " = '" + name.Replace("'", "''") + "' OR " + ApprovalCommentListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "'";
        if (ApprovalCommentTable.Select(selection).Length > 0)
        {
          string message = OleDbReader.ReadPrompt(sENTRYEXISTS, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }
        astAddIn.ModifyApprovalCommentTable(name, descr);
      }
      else
      {
        if (ApprovalCommentListBox.SelectedValue != null)
        {
          string val = ApprovalCommentListBox.SelectedValue.ToString();
          DataRow row = ((ApprovalCommentListBox.Items[ApprovalCommentListBox.SelectedIndex] as DataRowView).Row);
          // A renamed comment, or one that came from the add-in, is written to the add-in; an
          // unchanged base name updates the base store.
          if (row["Database"].ToString() == sASTADDIN || val != name)
            astAddIn.ModifyApprovalCommentTable(name, descr);
          else
            astBase.ChangeApprovalCommentEntry(name, descr);
        }
      }

      LoadApprovalCommentTable();
      LoadApprovalComment();
      ApprovalCommentListBox.SelectedValue = name;
      IsNewApprovalComment = false;
    }

    /// <summary>
    /// Statuses must be unique both by name and by color index. New ones go to the add-in. Edits go
    /// to the add-in or the base store depending on the matched row, and every path first rejects a
    /// color already used by another row.
    /// </summary>
    private void btnApprovalStatusApply_Click(object sender, RoutedEventArgs e)
    {
      string colVal, colName, colColor;
      // Fetched only for the color column name used in the filters below.
      astBase.GetApprovalStatusCols(out colVal, out colName, out colColor);

      //assign value to name
      string name;
      if (txtApprovalStatusName.Text != "")
      {
        name = txtApprovalStatusName.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }
      // The color is compared as text. An AciColor of 3 builds a filter of the color column
      // against '3'.
      string color = custommAppStatusColor.AciColor.ToString();
      if (IsNewApprovalStatus)
      {
        //check if the entry name exist in the database
        string selectionName = ApprovalStatusListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "' ";
        string selectionColor = colColor + " = '" + color + "'";
        // In add mode every existing row counts, so both the name and the color must be unused
        // anywhere in the merged table.
        if (ApprovalStatusTable.Select(selectionName).Length > 0)
        {
          string message = OleDbReader.ReadPrompt(sENTRYEXISTS, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }
        else
        {
          //check if the entry color exist in the database
          if (ApprovalStatusTable.Select(selectionColor).Length == 0)
          {
            astAddIn.ModifyApprovalStatusTable(name, color);
          }
          else
          {
            string message = OleDbReader.ReadPrompt(sCOLORENTRYEXISTS, OleDbReader.PromptClass.MTControl);
            string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
            _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
            return;
          }

        }
      }
      else
      {
        // Edit mode needs a selection. Without one, nothing is written or reloaded.
        if (ApprovalStatusListBox.SelectedValue == null)
          return;

        // val is the selected status's name, because this list's value path is the name column.
        string val = ApprovalStatusListBox.SelectedValue.ToString();
        // Both lookups below search the merged table, and the selected row is left out of the
        // color matches, so keeping a row's own color is not a conflict.
        DataRow currentRow = ((ApprovalStatusListBox.Items[ApprovalStatusListBox.SelectedIndex] as DataRowView).Row);
        string selectionColor = colColor + " = '" + color + "'";
        // Both lookups run against the merged table before any branch below. The selected row is
        // left out of the color matches, so keeping its own color does not count as a conflict.
        DataRow[] foundRowsColor = ApprovalStatusTable.Select(selectionColor).Where(r => r != currentRow).ToArray();
        string selectionName = ApprovalStatusListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "' ";
        DataRow[] foundRowsName = ApprovalStatusTable.Select(selectionName);

        // Renamed. Example: renaming A to B, where B is an add-in row, sends (B, color) to the
        // add-in. If B is a base row, base entry B is changed instead. If no row is named B, the
        // add-in gets (B, color).
        if (name != val)
        {
          if (foundRowsName.Length == 0)
          {
            if (foundRowsColor.Length == 0)
            {
              astAddIn.ModifyApprovalStatusTable(name, color);
            }
            else
            {
              string message = OleDbReader.ReadPrompt(sCOLORENTRYEXISTS, OleDbReader.PromptClass.MTControl);
              string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
              _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
              return;
            }
          }
          else
          {
            // Only the first row carrying the new name decides which store is written.
            if (foundRowsName[0]["Database"].ToString() == sASTADDIN)
            {
              if (foundRowsColor.Length == 0)
              {
                astAddIn.ModifyApprovalStatusTable(name, color);
              }
              else
              {
                string message = OleDbReader.ReadPrompt(sCOLORENTRYEXISTS, OleDbReader.PromptClass.MTControl);
                string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
                return;
              }
            }
            else
            {
              if (foundRowsColor.Length == 0)
              {
                astBase.ChangeApprovalStatusEntry(name, color);
              }
              else
              {
                string message = OleDbReader.ReadPrompt(sCOLORENTRYEXISTS, OleDbReader.PromptClass.MTControl);
                string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
                return;
              }
            }
          }
        }
        else
        {
          // Same name and same color means nothing changed, so the method returns without writing
          // or reloading.
          if (color == currentRow[colColor].ToString())
          {
            return;
          }
          else
          {
            // Same name with a new color: the selected row's own origin picks the store, and the
            // color must not belong to any other row.
            if (currentRow["Database"].ToString() == sASTADDIN)
            {
              if (foundRowsColor.Length == 0)
              {
                astAddIn.ModifyApprovalStatusTable(name, color);
              }
              else
              {
                string message = OleDbReader.ReadPrompt(sCOLORENTRYEXISTS, OleDbReader.PromptClass.MTControl);
                string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
                return;
              }
            }
            else
            {
              if (foundRowsColor.Length == 0)
              {
                astBase.ChangeApprovalStatusEntry(name, color);
              }
              else
              {
                string message = OleDbReader.ReadPrompt(sCOLORENTRYEXISTS, OleDbReader.PromptClass.MTControl);
                string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
                return;
              }
            }
          }
        }
      }

      // Any successful write ends here with a refetch, a rebind and a reselect by name. The
      // reselect raises SelectionChanged, which reloads the tab.
      LoadApprovalStatusTable();
      LoadApprovalStatus();
      ApprovalStatusListBox.SelectedValue = name;
      IsNewApprovalStatus = false;
    }

    /// <summary>
    /// Applies a text entry with the same add, rename and edit rules as notes and comments.
    /// </summary>
    private void btnTextsApply_Click(object sender, RoutedEventArgs e)
    {
      string name;
      //assign value to name
      if (txtTextsName.Text != "")
      {
        name = txtTextsName.Text;
      }
      else
      {
        string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
        string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
        _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
        return;
      }

      string descr = txtTextsDescr.Text;
      if (IsNewTexts)
      {
        //check if the value is already in the database
        string selection = TextsListBox.SelectedValuePath + " = '" + name.Replace("'", "''") + "' OR " + TextsListBox.DisplayMemberPath + " = '" + name.Replace("'", "''") + "'";
        // A new text whose name matches any existing key or display name is refused before the
        // add-in is called.
        if (TextsTable.Select(selection).Length > 0)
        {
          string message = OleDbReader.ReadPrompt(sENTRYEXISTS, OleDbReader.PromptClass.MTControl);
          string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
          _ = MTMessageBox.Show(message, caption, MessageBoxImage.Error);
          return;
        }
        astAddIn.ModifyTextsTable(name, descr);
      }
      else
      {
        // The null-conditional guards the list box itself as well as its selection.
        if (TextsListBox?.SelectedValue != null)
        {
          string val = TextsListBox.SelectedValue.ToString();
          DataRow row = ((TextsListBox.Items[TextsListBox.SelectedIndex] as DataRowView).Row);
          // Renames and add-in rows go to the add-in under the typed name; an unchanged base text
          // is updated in the base store.
          if (row["Database"].ToString() == sASTADDIN || val != name)
            astAddIn.ModifyTextsTable(name, descr);
          else
            astBase.ChangeTextsEntry(name, descr);
        }
      }

      LoadTextsTable();
      LoadTexts();
      TextsListBox.SelectedValue = name;
      IsNewTexts = false;
    }

    #region Resize Columns - first column
    /// <summary>
    /// Widens or narrows the left panel by the drag's horizontal change and refuses any step that
    /// would make the width zero or negative. At width 200, a change of -250 is ignored, while -150
    /// leaves 50.
    /// </summary>
    private void ResizeColumns_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      double hora = e.HorizontalChange;
      if (LeftPanel.Width + hora <= 0)
        return;

      LeftPanel.Width = LeftPanel.Width + hora;
    }

    private void ResizeColumns_DragEnter(object sender, System.Windows.DragEventArgs e)
    {
      // Captures the mouse to this control when a drag enters the resize area.
      CaptureMouse();
    }
    #endregion
  }
}
