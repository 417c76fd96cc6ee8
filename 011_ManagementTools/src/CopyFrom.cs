/*
 * Drives a modal dialog that picks a bolt by narrowing four combo boxes in turn: name, then grade,
 * then diameter, then set. Each selection handler filters the caller-supplied Bolts table with a
 * criteria string from AstorBase and copies the matching rows. It then asks AstorBase to reduce
 * those rows to the next combo's items, so choosing a name refills grades, a grade refills
 * diameters and a diameter refills sets. levelAvailable caps how far this cascade runs and which
 * combos are enabled. DoModal preloads the names with BoltName selected, shows the window and
 * returns IDOK or IDCANCEL.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for CopyFrom.xaml
    /// </summary>
    public partial class CopyFrom : Window
    {
        /// <summary>
        /// Result codes for DoModal. returnValue stays IDCANCEL unless OK is clicked, so closing
        /// through the template's close button also reports cancel.
        /// </summary>
        public static int IDOK = 1;
        public static int IDCANCEL = -1;
        int returnValue = IDCANCEL;
        /// <summary>
        /// Source rows for every filter in the cascade. The caller assigns it before showing the
        /// dialog, because each selection handler reads it directly.
        /// </summary>
        public DataTable Bolts;
        /// <summary>
        /// Depth of the cascade: 0 leaves only the name combo active, 1 adds grade, 2 adds diameter
        /// and 3 adds set. Each handler fills the next combo only when this value exceeds that
        /// combo's position.
        /// </summary>
        public int levelAvailable = 0;
        AstorBase astBase;
        /// <summary>
        /// Matched against the name combo's value column when the names load, which preselects that
        /// bolt.
        /// </summary>
        public string BoltName;

        public CopyFrom()
        {
            InitializeComponent();
            // Every lookup and filter in this dialog goes through this shared AstorBase instance.
            astBase = AstorBase.Instance;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // The close button and title bar are parts of the window's control template, not named
            // fields, so they are found by name once the window has loaded. A template without
            // them simply leaves that behavior unwired.
            Button bnClose = this.Template.FindName("BnClose", this) as Button;
            if (bnClose != null)
            {
                bnClose.Click += this.CloseClick;
            }
            Border titleBar = this.Template.FindName("DummyTitleBar", this) as Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += this.TitleBarDrag;
            }
        }

        private void TitleBarDrag(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, which the MouseLeftButtonDown
            // subscription guarantees.
            this.DragMove();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public int DoModal()
        {
            // Reset so the result reflects only this showing of the dialog.
            returnValue = IDCANCEL;
            // Loading the names before ShowDialog lets the preselected name raise
            // SelectionChanged, which can fill the lower combos down to levelAvailable before the
            // window appears.
            loadBoltNames(BoltName);
            // For example, levelAvailable = 2 disables only the set combo and its label. With 0,
            // all three combos below the name are disabled.
            if (levelAvailable < 3)
            {
                this.cboSetName.IsEnabled = false;
                this.lblSets.IsEnabled = false;
            }
            if (levelAvailable < 2)
            {
                this.cboBoltDiameter.IsEnabled = false;
                this.lblBoltDiameter.IsEnabled = false;
            }
            if (levelAvailable < 1)
            {
                this.cboBoltGrade.IsEnabled = false;
                this.lblBoltGrade.IsEnabled = false;
            }

            // ShowDialog blocks until a close path runs, so returnValue is read only after the
            // user has finished.
            this.ShowDialog();
            return returnValue;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            returnValue = IDOK;
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            returnValue = IDCANCEL;
            this.Close();
        }

        private void cboBoltGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Diameters are filled only when levelAvailable is 2 or more. Otherwise the diameter
            // list is cleared.
            if (levelAvailable > 1)
            {
                if (this.cboBoltGrade.SelectedIndex != -1)
                {
                    // The current diameter is captured before the list is rebuilt, so it can be
                    // reselected if the new list still holds it.
                    double dCurrentDiam = 0;
                    if (this.cboBoltDiameter.SelectedIndex != -1)
                        dCurrentDiam = Utilities.ConvertToDouble(this.cboBoltDiameter.SelectedValue);

                    DataTable table = Bolts;
                    string name = (this.cboBoltName.Items[this.cboBoltName.SelectedIndex] as DataRowView)[this.cboBoltName.SelectedValuePath].ToString();

                    string grade = (this.cboBoltGrade.Items[this.cboBoltGrade.SelectedIndex] as DataRowView)[this.cboBoltGrade.SelectedValuePath].ToString();

                    // The filter combines the chosen name and grade, with the diameter argument at
                    // -1 and the set argument empty. ToTable copies the matching rows. The shared
                    // view's filter is then cleared at once, so later handlers start from the full
                    // table.
                    table.DefaultView.RowFilter = astBase.GetSetOfBoltsFilterCriteria
                        (name, grade, -1, "");

                    DataTable dFilter = table.DefaultView.ToTable();
                    table.DefaultView.RowFilter = "";

                    // When nothing matches, the diameter combo is emptied rather than keeping
                    // items from an earlier grade.
                    if (dFilter.Rows.Count > 0)
                    {
                        LoadBoltFilteredDiameter(dFilter);
                        // If the rebuilt list has no selection, the earlier diameter is restored.
                        // It stays selected only when the new list still offers it.
                        if (this.cboBoltDiameter.SelectedIndex == -1)
                        {
                            this.cboBoltDiameter.SelectedValue = dCurrentDiam;
                        }
                    }
                    else
                    {
                        this.cboBoltDiameter.ItemsSource = null;
                    }
                }
            }
            else
                this.cboBoltDiameter.ItemsSource = null;
        }

        /// <summary>
        /// AstorBase supplies the value column name and the reduced diameter table. A string
        /// Display column is appended and filled with each diameter formatted as a distance in the
        /// current units. The combo therefore shows unit-formatted text, while SelectedValue stays
        /// the raw number.
        /// </summary>
        private void LoadBoltFilteredDiameter(DataTable table)
        {
            string effValue, effName;
            this.astBase.getDiameters(out effValue, out effName);
            // Set before ItemsSource so the value path is already in place when the items arrive.
            this.cboBoltDiameter.SelectedValuePath = effValue;
            DataTable diCopies = this.astBase.GetFilteredDiameters(table);
            if (diCopies != null)
            {
                DataColumn dscol = new DataColumn();
                dscol.DataType = Type.GetType("System.String");
                string Displaycolumn = "Display";
                this.cboBoltDiameter.DisplayMemberPath = Displaycolumn;
                dscol.ColumnName = Displaycolumn;
                diCopies.Columns.Add(dscol);
                foreach (DataRow dSCol in diCopies.Rows)
                {
                    double dValue = Utilities.ConvertToDouble(dSCol[effValue]);
                    string dsvalue = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(dValue, false, false, false, false, ' ', false, false);
                    dSCol[Displaycolumn] = dsvalue;

                }
            }
            // Runs even when diCopies is null, so a null result from GetFilteredDiameters clears
            // the list here.
            this.cboBoltDiameter.ItemsSource = diCopies != null ? ((IListSource)diCopies).GetList() : null;
        }

        /// <summary>
        /// Same pattern one level down. With levelAvailable 3, the chosen name, grade and diameter
        /// filter Bolts, the set combo is refilled, and the previous set is restored when it is
        /// still listed.
        /// </summary>
        private void cboBoltDiameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (levelAvailable > 2)
            {
                if (this.cboBoltDiameter.SelectedIndex != -1)
                {
                    string dCurSet = "";
                    if (this.cboSetName.SelectedIndex != -1)
                        dCurSet = this.cboSetName.SelectedValue.ToString();
                    DataTable table = Bolts;
                    string name = (this.cboBoltName.Items[this.cboBoltName.SelectedIndex] as DataRowView)[this.cboBoltName.SelectedValuePath].ToString();

                    string grade = (this.cboBoltGrade.Items[this.cboBoltGrade.SelectedIndex] as DataRowView)[this.cboBoltGrade.SelectedValuePath].ToString();
                    // The diameter comes from the row's value column, not the Display text, so the
                    // filter gets the raw number.
                    double diameter= Utilities.ConvertToDouble((this.cboBoltDiameter.Items[this.cboBoltDiameter.SelectedIndex] as DataRowView)[this.cboBoltDiameter.SelectedValuePath]);
                    table.DefaultView.RowFilter = astBase.GetSetOfBoltsFilterCriteria
                        (name, grade, diameter, "");

                    DataTable dFilter = table.DefaultView.ToTable();
                    table.DefaultView.RowFilter = "";

                    if (dFilter.Rows.Count > 0)
                    {
                        LoadBoltFilteredSet(dFilter);
                        if (this.cboSetName.SelectedIndex == -1)
                        {
                            this.cboSetName.SelectedValue = dCurSet;
                        }
                    }
                    else
                    {
                        this.cboSetName.ItemsSource = null;
                    }
                }
            }
            else
                this.cboSetName.ItemsSource = null;
        }

        /// <summary>
        /// First step of the cascade. The name alone filters Bolts, the grade combo is refilled,
        /// and the previous grade is restored when the new list still contains it.
        /// </summary>
        private void cboBoltName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (levelAvailable > 0)
            {
                if (this.cboBoltName.SelectedIndex!=-1)
                {
                    string dCurGrade = "";
                    if (this.cboBoltGrade.SelectedIndex != -1)
                        dCurGrade = this.cboBoltGrade.SelectedValue.ToString();
                    DataTable table = Bolts;
                    string name = (this.cboBoltName.Items[this.cboBoltName.SelectedIndex] as DataRowView)[this.cboBoltName.SelectedValuePath].ToString();
                    table.DefaultView.RowFilter = astBase.GetSetOfBoltsFilterCriteria
                        (name, "", -1, "");

                    DataTable dFilter = table.DefaultView.ToTable();
                    table.DefaultView.RowFilter = "";

                    if (dFilter.Rows.Count > 0)
                    {
                        LoadBoltFilteredGrade(dFilter);
                        if (this.cboBoltGrade.SelectedIndex == -1)
                        {
                            this.cboBoltGrade.SelectedValue = dCurGrade;
                        }
                    }
                    else
                    {
                        this.cboBoltGrade.ItemsSource = null;
                    }
                }
            }
            else
                this.cboBoltGrade.ItemsSource = null;
        }


        /// <summary>
        /// Grades come from AstorBase's reduction of the name-filtered rows. getGrades supplies the
        /// display and value column names applied to the combo.
        /// </summary>
        private void LoadBoltFilteredGrade(DataTable table)
        {
            string effValue, effName;
            this.astBase.getGrades(out effValue, out effName);
            DataTable diGrad = this.astBase.GetFilteredGrades(table, false);
            this.cboBoltGrade.ItemsSource = ((IListSource)diGrad).GetList();
            this.cboBoltGrade.DisplayMemberPath = effName;
            this.cboBoltGrade.SelectedValuePath = effValue;
            
        }

        /// <summary>
        /// Set names come from the rows matching name, grade and diameter. The paths are applied
        /// before ItemsSource, as in the diameter loader.
        /// </summary>
        private void LoadBoltFilteredSet(DataTable table)
        {
            string effValue, effName;
            this.astBase.getSetsNames(out effValue, out effName);
            this.cboSetName.DisplayMemberPath = effName;
            this.cboSetName.SelectedValuePath = effValue;
            DataTable diSet = this.astBase.GetFilteredSets(table, false);
            this.cboSetName.ItemsSource = ((IListSource)diSet).GetList();
        }


        /// <summary>
        /// Loads every bolt standard from AstorBase, sorted ascending on its display column.
        /// DataTable's IListSource list is its DefaultView, so the sort carries into the combo. A
        /// null table leaves the name combo empty, and no cascade starts.
        /// </summary>
        private void loadBoltNames(string key)
        {
            string effValue, effName;
            DataTable diSets = this.astBase.getBoltStandard(out effName, out effValue);
            if (diSets != null)
            {
                diSets.DefaultView.Sort = effName + " ASC";
                this.cboBoltName.ItemsSource = ((IListSource)diSets).GetList();
                this.cboBoltName.DisplayMemberPath = effName;
                this.cboBoltName.SelectedValuePath = effValue;
                this.cboBoltName.SelectedValue = key;
            }
        }
    }
}
