/*
 * A button that shows a units triple, such as "[5, 12, 1]" for distance, type and precision keys,
 * as the run names looked up in three unit tables, and opens a popup to edit it. The tables are
 * read from the database once and kept in static fields for all instances. Checking the toggle
 * hands the tables, the current keys and an enabled flag to the popup. Unchecking it takes the
 * popup's result and raises UnitsChanged, unless Escape cancelled the edit.
 */
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for MTUnitsControl.xaml
    /// </summary>
    public partial class MTUnitsControl : UserControl
    {
        private static readonly string UNITS_OF_DISTANCE = "UnitsOfDistance";
        private static readonly string UNITS_TYPE = "UnitsType";
        private static readonly string UNITS_PRECISION = "UnitsPrecision";
        private static readonly string KEY = "Key";
        private static readonly string RUN_NAME = "RunName";

        /// <summary>
        /// Holds the prompt key until InitializePrompts replaces it with the translated text read
        /// for that key.
        /// </summary>
        private string IDS_UNITS_UNUSED = "IDS_UNITS_UNUSED";

        private static DataTable tableUnitsDistance = null;
        private static DataTable tableUnitsType = null;
        private static DataTable tableUnitsPrecision = null;
        private List<string> unitList = new List<string>();
        private bool enabled = true;
        private string selectedUnits = string.Empty;

        public MTUnitsControl() : base()
        {
            InitializeComponent();

            InitializePrompts();
            FillUnitsCache();
        }

        #region Public Properties
        public event EventHandler UnitsChanged;

        public string SelectedUnits
        {
            get { return selectedUnits; }
            set
            {
                SetUnits(value);
            }
        }
        #endregion

        #region Private Methods

        void InitializePrompts()
        {
            IDS_UNITS_UNUSED = OleDbReader.ReadPrompt(IDS_UNITS_UNUSED, OleDbReader.PromptClass.MTAcadControls);
        }

        private void FillUnitsCache()
        {
            // The tables are loaded only if any of them is still missing; once all three are read,
            // every later control reuses them.
            if (tableUnitsDistance == null || tableUnitsPrecision == null || tableUnitsType == null)
            {
                tableUnitsDistance = AstorBase.Instance.ReadTable(UNITS_OF_DISTANCE);
                tableUnitsType = AstorBase.Instance.ReadTable(UNITS_TYPE);
                tableUnitsPrecision = AstorBase.Instance.ReadTable(UNITS_PRECISION);
            }
        }
        private void SetUnits(string value)
        {
            selectedUnits = value;

            // Takes the first three runs of digits as the distance, type and precision keys, so
            // spacing and brackets don't matter: "[5,12,1]" and "[5, 12, 1]" both give 5, 12 and
            // 1. Fewer than three runs make the indexing below throw.
            Regex regExUnits = new Regex("(?:[\\d])+");
            MatchCollection mc = regExUnits.Matches(selectedUnits);

            string sDistanceType = mc[0].Value;
            string sUnitsType = mc[1].Value;
            string sUnitsPrecision = mc[2].Value;

            // unitList keeps these keys so the popup can start from them.
            unitList.Clear();
            unitList.Add(sDistanceType);
            unitList.Add(sUnitsType);
            unitList.Add(sUnitsPrecision);

            BnUnits.Content = TranslateValueToUnits(sDistanceType, sUnitsType, sUnitsPrecision);
        }

        private string TranslateValueToUnits(string unitDistance, string unitType, string unitPrecision)
        {
            string format = "[";

            DataRow[] rows1 = tableUnitsDistance.Select(KEY + " = " + unitDistance);
            DataRow[] rows2 = tableUnitsType.Select(KEY + " = " + unitType);
            DataRow[] rows3 = tableUnitsPrecision.Select(KEY + " = " + unitPrecision);
            // All three row arrays are indexed, so this branch is taken only when each key exists
            // in its table.
            if (rows1.Length > 0 && rows2.Length > 0 && rows3.Length > 0)
            {
                enabled = true;
                    format += rows1[0][RUN_NAME].ToString() + ", " + rows2[0][RUN_NAME].ToString() + ", " + rows3[0][RUN_NAME].ToString();
            }
            else
            {
                // When a key is not found, as for "[0,0,0]", the button shows the unused
                // prompt and the popup opens with the unit boxes disabled.
                enabled = false;
                format += IDS_UNITS_UNUSED;
            }

            format += "]";

            return format;
        }

        #endregion

        private void BnUnits_Unchecked(object sender, RoutedEventArgs e)
        {
            // Escape in the popup sets IsCanceled and the previous units stay; any other way of
            // closing applies the popup's values.
            if (popupUnitsWindow.IsCanceled)
                return;

            SetUnits(popupUnitsWindow.UnitValues);
            // The event is raised here after a popup edit, even if the values are unchanged, but
            // not when SelectedUnits is set in code.
            if (UnitsChanged != null)
                UnitsChanged(this, new EventArgs());
        }

        private void BnUnits_Checked(object sender, RoutedEventArgs e)
        {
            popupUnitsWindow.InitializeControl(tableUnitsDistance, tableUnitsType, tableUnitsPrecision, unitList, enabled);
        }
    }
}
