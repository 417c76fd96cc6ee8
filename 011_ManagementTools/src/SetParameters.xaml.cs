/*
 * Modal WPF dialog for choosing a washer/nut set, then a type within that set, then a grade, then
 * a diameter, where picking a value in one combo box refills the next one through queries on the
 * shared AstorBase instance. The constructor fills the set list and loads the types for set 1, so
 * the chain starts before any set is chosen. A type selection loads grades, and a grade selection
 * loads diameters with text formatted in the current distance units. DoModal shows the window and
 * returns IDOK only when the OK button closed it, and IDCANCEL otherwise.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using ASUtils = Autodesk.AdvanceSteel.DotNetRoots.Utility;

namespace ManagementTools
{
    /// <summary>Interaction logic for dialog.</summary>
    public partial class SetParameters : Window
    {
        /// <summary>
        /// These are the two values DoModal can return; every handler stores one of them in
        /// returnValue before closing.
        /// </summary>
        public static int IDOK = 1;
        public static int IDCANCEL = -1;

        /// <summary>
        /// Database access object taken once in the constructor and used by every load method and
        /// selection handler below.
        /// </summary>
        private readonly Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess.AstorBase astBase;
        private int returnValue;

        private DataTable WashersNutsTable;

        public SetParameters()
        {
            InitializeComponent();
            // This must be assigned before LoadSetType and LoadNutsWashersType run, because both
            // query it.
            astBase = Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess.AstorBase.Instance;
            LoadSetType();
            WashersNutsTable = astBase.GetSetNutsBoltsTable();
            // Types start out loaded for set type 1 even though no set is selected in cboSet, and
            // the grade and diameter queries use the same type 1 until a set is selected.
            LoadNutsWashersType(1);
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Close button is inside the template, so we have to bind this event after the template is loaded
            if (Template.FindName("BnClose", this) is Button bnClose)
                bnClose.Click += new RoutedEventHandler(CloseClick);

            // dummy title bar for dragging the window
            if (Template.FindName("DummyTitleBar", this) is Border titleBar)
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(TitleBarDrag);
        }

        // Handles the dragging of the window with the dummy title bar.
        private void TitleBarDrag(object sender, MouseButtonEventArgs e) => DragMove();

        // Handles the close button click, calls Close() to close the window
        private void CloseClick(object sender, RoutedEventArgs e) => Close();

        #region Interface

        /// <summary>
        /// returnValue is reset to IDCANCEL first, so closing through the template close button or
        /// any path other than OK reports cancel; ShowDialog blocks until the window closes, and
        /// its bool result is ignored.
        /// </summary>
        public int DoModal()
        {
            returnValue = SetParameters.IDCANCEL;
            _ = ShowDialog();
            return returnValue;
        }

        private void LoadSetType()
        {
            // The query returns the column names through out parameters; the column named by
            // WNTypeDispName becomes the selected value, which cboSet_SelectionChanged converts to
            // the integer set type. When the table is null, the combo box keeps its previous
            // items.
            DataTable WNTypeTable = astBase.getWashersNutTypeTable(out string WNTypeDispName, out string WNTypeValue);
            if (WNTypeTable != null)
            {
                // IListSource.GetList on a DataTable gives its default DataView, so each combo
                // item is a DataRowView, which the selection handlers cast back.
                cboSet.ItemsSource = ((IListSource)WNTypeTable).GetList();
                cboSet.DisplayMemberPath = WNTypeValue;
                cboSet.SelectedValuePath = WNTypeDispName;
            }
        }

        public void LoadNutsWashersType(int type)
        {
            // Nuts and bolts dispName, value dispName for field selection (filtered)
            DataTable nutsBoltsTable = astBase.getWashersOrNutTable(type, out string WNTypeValue, out string WNTypeDispName);

            if (nutsBoltsTable != null)
            {
                cboWNTypes.ItemsSource = ((IListSource)nutsBoltsTable).GetList();
                cboWNTypes.DisplayMemberPath = WNTypeValue;
                cboWNTypes.SelectedValuePath = WNTypeDispName;
            }
        }

        private void LoadDiameters()
        {
            DataTable Table = astBase.getDiameters(out string valueDisplayPath, out string dispPath);
            if (Table != null)
            {
                // add display column to table
                DataColumn tabColDisplay = new DataColumn();
                tabColDisplay.DataType = System.Type.GetType("System.String");
                dispPath = "Display";
                tabColDisplay.ColumnName = dispPath;
                Table.Columns.Add(tabColDisplay);

                // set display values in column
                foreach (DataRow row in Table.Rows)
                {
                    // Each raw distance value is turned into text in the current distance unit and
                    // stored in the added Display column, while the selected value stays the raw
                    // number.
                    double value = Utilities.ConvertToDouble(row[valueDisplayPath]);
                    string dblStr = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(value, false, false, false, false, ' ', false, false);
                    row[dispPath] = dblStr;
                }

                cboWNDiameter.ItemsSource = ((IListSource)Table).GetList();
                cboWNDiameter.DisplayMemberPath = dispPath;
                cboWNDiameter.SelectedValuePath = valueDisplayPath;
            }
        }

        private void cboSet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSet.SelectedIndex != -1)
            {
                // SelectedValue comes from the column set by SelectedValuePath in LoadSetType;
                // Convert.ToInt32 throws if that value is not numeric.
                int itemType = Convert.ToInt32(cboSet.SelectedValue);
                LoadNutsWashersType(itemType);
            }
        }

        #endregion
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // returnValue is set before Close so that DoModal, which resumes once ShowDialog ends,
            // returns IDOK.
            returnValue = SetParameters.IDOK; ;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            returnValue = SetParameters.IDCANCEL;
            Close();
        }

        private void cboWNTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboWNTypes.SelectedIndex != -1)
            {
                //fill grade table
                string id = (cboWNTypes.Items[cboWNTypes.SelectedIndex] as DataRowView)[cboWNTypes.SelectedValuePath].ToString();

                // The fallback to set type 1 matches the types the constructor loads when no set
                // has been chosen yet. The filtered grade table is expected to have "RunName" and
                // "Key" columns.
                DataTable GradeTable = astBase.GetSetNutsBoltsGradeCol(id, cboSet.SelectedIndex != -1 ? Convert.ToInt32(cboSet.SelectedValue) : 1, out string nameGrade);
                DataTable TableGrade = astBase.GetFilteredGrades(GradeTable, false);

                cboWNGrade.ItemsSource = ((IListSource)TableGrade).GetList();
                cboWNGrade.DisplayMemberPath = "RunName";
                cboWNGrade.SelectedValuePath = "Key";
            }
        }

        private void cboWNGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both a type and a grade must be selected, because the diameter query needs the type
            // id, the set type and the grade key.
            if (cboWNGrade.SelectedIndex != -1 && cboWNTypes.SelectedIndex != -1)
            {
                // fill Diameter table
                string id = (cboWNTypes.Items[cboWNTypes.SelectedIndex] as DataRowView)[cboWNTypes.SelectedValuePath].ToString();
                
                string grade = (cboWNGrade.Items[cboWNGrade.SelectedIndex] as DataRowView)[cboWNGrade.SelectedValuePath].ToString();

                // nameDiam names the column that holds the diameters. It becomes the selected
                // value path, so the selected diameter is the raw number, and the added Display
                // column shows the formatted text.
                DataTable DiameterTable = astBase.GetSetNutsBoltsDiamCol(id, cboSet.SelectedIndex != -1 ? Convert.ToInt32(cboSet.SelectedValue) : 1, grade, out string nameDiam);

                if (DiameterTable != null)
                {
                    // add display column to table
                    DataColumn tabColDisplay = new DataColumn();
                    tabColDisplay.DataType = System.Type.GetType("System.String");
                    string dispPath = "Display";
                    tabColDisplay.ColumnName = dispPath;
                    DiameterTable.Columns.Add(tabColDisplay);

                    // set display values in column
                    foreach (DataRow row in DiameterTable.Rows)
                    {
                        double value = Utilities.ConvertToDouble(row[nameDiam]);
                        string dblStr = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(value, false, false, false, false, ' ', false, false);
                        row[dispPath] = dblStr;
                    }

                    cboWNDiameter.ItemsSource = ((IListSource)DiameterTable).GetList();
                    cboWNDiameter.DisplayMemberPath = dispPath;
                    cboWNDiameter.SelectedValuePath = nameDiam;
                }
            }
        }

    }
}
