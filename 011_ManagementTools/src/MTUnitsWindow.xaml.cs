/*
 * A popup panel for choosing a units triple through three cascading combo boxes. The distance unit
 * limits which unit types are listed, by basis unit, and the type limits which precisions are
 * listed. The keys of the current choice are kept in selectedValues as three strings and read out
 * through UnitValues, and unchecking the use-units box zeroes them. InitializeControl supplies the
 * tables and starting keys before the panel is used; Escape closes the parent popup and marks the
 * edit as cancelled.
 */
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for MTUnitsWindow.xaml
    /// </summary>
    public partial class MTUnitsWindow : UserControl
    {
        private static readonly string KEY = "Key";
        private static readonly string RUN_NAME = "RunName";
        private static readonly string BASIS_UNIT = "BasisUnit";
        private static readonly string BASIS_UNIT_KEY = "BasisUnitKey";
        private static readonly string UNITS_TYPE_KEY = "UnitsTypeKey";

        private string IDS_USE_UNITS = "IDS_USE_UNITS";

        private static DataTable tableUnitsDistance = null;
        private static DataTable tableUnitsType = null;
        private static DataTable tableUnitsPrecision = null;
        private bool canceled = false;
        private List<string> selectedValues = new List<string>();

        public MTUnitsWindow()
        {
            InitializeComponent();
            InitializePrompts();
        }

        #region Public Properties

        public bool IsCanceled
        {
            get { return canceled; }
        }

        public string UnitValues
        {
            get
            {
                //[5, 12, 1]
                if (CkUseUnits.IsChecked.Value)
                    return "[" + selectedValues[0] + "," + selectedValues[1] + "," + selectedValues[2] + "]";
                else
                    return "[0,0,0]";
            }
        }
        #endregion

        #region Private Methods

        void InitializePrompts()
        {
            CkUseUnits.Content = OleDbReader.ReadPrompt(IDS_USE_UNITS, OleDbReader.PromptClass.MTAcadControls);
        }

        public void InitializeControl(DataTable distanceTable, DataTable typeTable, DataTable precisionTable,
            List<string> values, bool enabled)
        {
            // Reset on each call so that a cancel from the previous opening does not carry over.
            canceled = false;

            tableUnitsDistance = distanceTable;
            tableUnitsType = typeTable;
            tableUnitsPrecision = precisionTable;

            selectedValues.Clear();
            // Copies the keys into this panel's own list, so edits here reach the caller only when
            // UnitValues is read back.
            selectedValues.AddRange(values.ToArray());

            CbUnitDistance.Items.Clear();
            foreach (DataRow row in tableUnitsDistance.Rows)
            {
                CbUnitDistance.Items.Add(row[RUN_NAME] as string);
            }

            // This only disables the boxes; UseUnitsChecked is what enables them again.
            if(!enabled)
                CbUnitDistance.IsEnabled = CbUnitsType.IsEnabled = CbUnitsPrecision.IsEnabled = false;
            // Selects the stored keys. Through the selection handlers below, a new distance
            // refills the type list and a new type refills the precision list.
            UpdateUI();

            // Set after UpdateUI. Checked or Unchecked is raised only when the value changes, and
            // unchecking zeroes selectedValues.
            CkUseUnits.IsChecked = enabled;
        }

        private void Close()
        {
            var popup = this.Parent as System.Windows.Controls.Primitives.Popup;

            if (popup.IsOpen)
                popup.IsOpen = false;
        }


        private void UpdateUI()
        {
            // A key with no matching row, such as 0, falls back to the first entry of that list.
            DataRow[] rows1 = tableUnitsDistance.Select(KEY + " = " + selectedValues[0]);
            if (rows1.Length == 0)
                CbUnitDistance.SelectedIndex = 0;
            else
                CbUnitDistance.SelectedItem = rows1[0][RUN_NAME];

            rows1 = tableUnitsType.Select(KEY + " = " + selectedValues[1]);
            if (rows1.Length == 0)
                CbUnitsType.SelectedIndex = 0;
            else
                CbUnitsType.SelectedItem = rows1[0][RUN_NAME];

            rows1 = tableUnitsPrecision.Select(KEY + " = " + selectedValues[2]);
            if (rows1.Length == 0)
                CbUnitsPrecision.SelectedIndex = 0;
            else
                CbUnitsPrecision.SelectedItem = rows1[0][RUN_NAME];
        }

        #endregion

        #region Private Events
        private void MTUnitsWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                canceled = true;
                Close();
            }
        }

        private void UseUnitsChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CbUnitDistance.IsEnabled = CbUnitsType.IsEnabled = CbUnitsPrecision.IsEnabled = true;
            // The handler uses neither argument, so null is passed. It re-reads the combos and
            // replaces keys zeroed by an earlier uncheck; for example, a type key of 0 matches no
            // row, so the first type is chosen.
            UnitDistanceChanged(this, null);
        }

        private void UseUnitsUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CbUnitDistance.IsEnabled = CbUnitsType.IsEnabled = CbUnitsPrecision.IsEnabled = false;
            // Zeroing keeps a later re-check from restoring the old type and precision; instead
            // they are rebuilt from the combos.
            selectedValues[0] = selectedValues[1] = selectedValues[2] = "0";
        }

        private void UnitDistanceChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing and refilling a list can raise SelectionChanged while the list is empty;
            // the guard returns in that case.
            if (CbUnitDistance.Items.IsEmpty)
                return;

            //Need to look for units that match the base unit type
            DataRow[] rows1 = tableUnitsDistance.Select(RUN_NAME + " = '" + CbUnitDistance.SelectedItem.ToString().Replace("'", "''") + "'");

            // The row above was found by run name, with single quotes doubled as the filter syntax
            // requires, so it's becomes 'it''s'. Its Key becomes the distance key.
            selectedValues[0] = rows1[0][KEY].ToString();

            CbUnitsType.Items.Clear();
            // Lists the types whose BasisUnitKey equals the distance row's BasisUnit; for example,
            // a distance row with BasisUnit 3 lists only types with BasisUnitKey 3.
            DataRow[] rows2 = tableUnitsType.Select(BASIS_UNIT_KEY + " = " + rows1[0][BASIS_UNIT].ToString());
            foreach (DataRow resultRow in rows2)
            {
                CbUnitsType.Items.Add(resultRow[RUN_NAME].ToString());
            }

            // Keeps the previous type if it is still offered for this distance; otherwise the
            // first type is taken.
            rows2 = tableUnitsType.Select(KEY + " = " + selectedValues[1]);
            if (rows2.Length == 0)
                CbUnitsType.SelectedIndex = 0;
            else
            {
                if (!CbUnitsType.Items.Contains(rows2[0][RUN_NAME]))
                    CbUnitsType.SelectedIndex = 0;
                else
                    CbUnitsType.SelectedItem = rows2[0][RUN_NAME];
            }
        }

        private void UnitTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CbUnitsType.Items.IsEmpty)
                return;

            //Need to look for units that match the base unit type
            DataRow[] rows1 = tableUnitsType.Select(RUN_NAME + " = '" + CbUnitsType.SelectedItem.ToString().Replace("'", "''") + "'");

            selectedValues[1] = rows1[0][KEY].ToString();

            CbUnitsPrecision.Items.Clear();
            // Lists the precisions whose UnitsTypeKey equals the chosen type key. As with types,
            // the previous precision is kept only if it is still listed.
            DataRow[] rows2 = tableUnitsPrecision.Select(UNITS_TYPE_KEY + " = '" + selectedValues[1] + "'");
            foreach (DataRow resultRow in rows2)
            {
                CbUnitsPrecision.Items.Add(resultRow[RUN_NAME].ToString());
            }

            rows2 = tableUnitsPrecision.Select(KEY + " = " + selectedValues[2]);
            if (rows2.Length == 0)
                CbUnitsPrecision.SelectedIndex = 0;
            else
            {
                if (!CbUnitsPrecision.Items.Contains(rows2[0][RUN_NAME]))
                    CbUnitsPrecision.SelectedIndex = 0;
                else
                    CbUnitsPrecision.SelectedItem = rows2[0][RUN_NAME];
            }
        }

        private void UnitPrecisionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (CbUnitsPrecision.Items.IsEmpty)
                return;


            DataRow[] rows2 = tableUnitsPrecision.Select(RUN_NAME + " = '" + CbUnitsPrecision.SelectedItem.ToString().Replace("'", "''") + "'");
            // Only the precision key is stored; the other boxes' lists are left as they are.
            selectedValues[2] = rows2[0][KEY].ToString();
        }

        #endregion
    }
}
