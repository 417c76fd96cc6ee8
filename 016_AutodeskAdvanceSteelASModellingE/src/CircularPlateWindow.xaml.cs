/*
 * Dialog that lets the user enter or pick a circular plate's outer diameter, inner diameter and
 * thickness, backed by a plain text preset file. On construction the presets are read from the
 * file into _arrPlateInfo and mirrored into the combo box in the same order. The first preset is
 * then selected, so its values fill the three unit text boxes. Saving appends the current values,
 * rewrites the file without duplicates and rebuilds the combo. Callers read CurrentPlateInfo after
 * the dialog returns true, and it reflects the text boxes at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Globalization;

using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.ASSettings;
using System.IO;
using System.Threading;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AdvanceSteel.ASModellingExtensions
{
	public partial class CircularPlateWindow : Window
    {
        /// <summary>
        /// Copy of the thread culture with '.' as the decimal separator and ',' as the group
        /// separator, so the preset file reads and writes numbers the same way whatever the user's
        /// regional settings.
        /// </summary>
        private CultureInfo _ModifiedCultureInfo;
        /// <summary>
        /// Presets in file order; after FillComboParameters runs, index i here matches item i in
        /// comboSavedParameters.
        /// </summary>
        private List<PlateInfo> _arrPlateInfo = new List<PlateInfo>();
        /// <summary>
        /// Cached preset file path; empty means FullFilePath has not computed it yet.
        /// </summary>
        private string _FullFilePath = "";
        /// <summary>
        /// Value type, so each combo item's Tag holds its own boxed copy of the three sizes.
        /// </summary>
        public struct PlateInfo
        {
            public double OuterDiameter { get; set; }
            public double InnerDiameter { get; set; }
            public double Thickness { get; set; }
        }
        public CircularPlateWindow()
        {
            InitializeComponent();
            _ModifiedCultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            _ModifiedCultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            _ModifiedCultureInfo.NumberFormat.CurrencyDecimalSeparator = ".";
            _ModifiedCultureInfo.NumberFormat.NumberGroupSeparator = ",";
            _ModifiedCultureInfo.NumberFormat.CurrencyGroupSeparator = ",";
            Title = AstCrtlDb.Instance.readGUI_PRP(24063);
            gbParameters.Header = AstCrtlDb.Instance.readGUI_PRP(24064);
            tblockOuterDiameter.Text = AstCrtlDb.Instance.readGUI_PRP(24065);
            tblockInnerDiameter.Text = AstCrtlDb.Instance.readGUI_PRP(24066);
            tblockPlateThickness.Text = AstCrtlDb.Instance.readGUI_PRP(24067);
            tblockSavedParameters.Text = AstCrtlDb.Instance.readGUI_PRP(24068);

            btnOK.Content = AstCrtlDb.Instance.readGUI_PRP(130088);
            btnCancel.Content = AstCrtlDb.Instance.readGUI_PRP(130089);
            btnSave.Content = AstCrtlDb.Instance.readGUI_PRP(130103);

            // Loading must run before the combo is filled, because the combo only mirrors
            // _arrPlateInfo. Selecting index 0 raises SelectionChanged, which copies that preset
            // into the text boxes; with no presets the fixed defaults 200, 30 and 10 are used
            // instead.
            LoadDefaultValues();
            FillComboParameters();
            if (comboSavedParameters.Items.Count > 0)
            {
                comboSavedParameters.SelectedIndex = 0;
            }
            else
            {
                tboxOuterDiameter.DoubleValue = 200.0;    // double
                tboxInnerDiameter.DoubleValue = 30.0;    // double
                tboxPlateThickness.DoubleValue = 10.0;   // double
            }
        }
        private void FillComboParameters()
        {
            // Units come from the current document's database, and the using block holds the
            // database open only while the units set is read.
            UnitsSet pUnits = null;
            using (OpenDatabase ASDB = DocumentManager.GetCurrentDocument().CurrentDatabase)
            {
                pUnits = ASDB.Units;
            }
            // The combo is rebuilt from scratch each time, so its item order and count equal
            // _arrPlateInfo.
            comboSavedParameters.Items.Clear();
            foreach (PlateInfo info in _arrPlateInfo)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Tag = info;
                // The label is the three sizes joined by 'x', formatted through the document's
                // length unit, or raw numbers when no units are available, e.g. 200x30x10.
                string zmls = "";
                if (pUnits != null)
                    zmls = string.Format("{0}x{1}x{2}",
                        pUnits.GetUnit(Unit.eUnitType.kUTLength).GetDisplayString(info.OuterDiameter, false, false, false, false, ' ', false, false),
                        pUnits.GetUnit(Unit.eUnitType.kUTLength).GetDisplayString(info.InnerDiameter, false, false, false, false, ' ', false, false),
                        pUnits.GetUnit(Unit.eUnitType.kUTLength).GetDisplayString(info.Thickness, false, false, false, false, ' ', false, false));
                else
                    zmls = string.Format("{0}x{1}x{2}", info.OuterDiameter, info.InnerDiameter, info.Thickness);

                item.Content = zmls;
                comboSavedParameters.Items.Add(item);
            }
        }
        public PlateInfo CurrentPlateInfo
        {
            get
            {
                // Built fresh on each read from the boxes' current DoubleValue, not from a stored
                // preset.
                PlateInfo zPlateInfo = new PlateInfo();
                zPlateInfo.OuterDiameter = tboxOuterDiameter.DoubleValue;    // double
                zPlateInfo.InnerDiameter = tboxInnerDiameter.DoubleValue;    // double
                zPlateInfo.Thickness = tboxPlateThickness.DoubleValue;   // double
                return zPlateInfo;
            }
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult to true is what makes the caller's ShowModalWindow return true,
            // which the command needs before it builds a plate.
            this.DialogResult = true;
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Any failure while saving or refreshing is swallowed, and the dialog keeps whatever
            // state had been reached.
            try
            {
                // Append first and let SavePlateValues drop duplicates. If the new preset already
                // exists, the list does not grow and the existing matching item is selected.
                PlateInfo zSaved = CurrentPlateInfo;
                _arrPlateInfo.Add(zSaved);
                SavePlateValues();
                FillComboParameters();

                // Compares by exact double equality; the bounds check keeps a failed save from
                // setting an index the combo does not have.
                int nPos = _arrPlateInfo.FindIndex(p => p.OuterDiameter == zSaved.OuterDiameter && p.InnerDiameter == zSaved.InnerDiameter && p.Thickness == zSaved.Thickness);
                if (nPos >= 0 && nPos < comboSavedParameters.Items.Count)
                {
                    comboSavedParameters.SelectedIndex = nPos;
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void tboxOuterDiameter_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Marks the bubbling ValueChanged event as handled, so handlers higher in the tree
            // that do not ask for handled events are not invoked.
            e.Handled = true;
        }

        private void tboxInnerDiameter_ValueChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void tboxPlateThickness_ValueChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Computed once from the Advance Steel data path, adding a trailing backslash if it is
        /// missing before the support subfolder and file name are appended; later reads reuse the
        /// cached string.
        /// </summary>
        private string FullFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_FullFilePath))
                {
                    _FullFilePath = ASSettingsUtils.AdvanceSteelDataPath;
                    if (!_FullFilePath.EndsWith("\\"))
                        _FullFilePath += "\\";
                    _FullFilePath += "Shared\\Support\\CircularPlate.dat";
                }
                return _FullFilePath;
            }
        }
        private void LoadDefaultValues()
        {
            try
            {
                // A missing or unreadable file throws here and is swallowed, leaving the preset
                // list empty so the constructor falls back to its defaults.
                using (StreamReader sr = new StreamReader(FullFilePath))
                {
                    string currentLine;
                    while ((currentLine = sr.ReadLine()) != null)
                    {
                        // Runs of spaces and tabs of any length separate the fields, so the
                        // triple-tab lines written by SavePlateValues split into exactly three
                        // tokens.
                        string[] dimsArray = currentLine.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                        // Lines with fewer or more than three tokens are skipped silently.
                        if (dimsArray.Length == 3)
                        {
                            PlateInfo zPlateInfo = new PlateInfo();
                            double val = 0.0;
                            // AllowDecimalPoint alone rejects signs, group separators and
                            // exponents, so '-5' or '1,000' fail. A failed token leaves that field
                            // at 0, but the preset is still added.
                            if (double.TryParse(dimsArray[0], System.Globalization.NumberStyles.AllowDecimalPoint, _ModifiedCultureInfo, out val))
                                zPlateInfo.OuterDiameter = val;

                            if (double.TryParse(dimsArray[1], System.Globalization.NumberStyles.AllowDecimalPoint, _ModifiedCultureInfo, out val))
                                zPlateInfo.InnerDiameter = val;

                            if (double.TryParse(dimsArray[2], System.Globalization.NumberStyles.AllowDecimalPoint, _ModifiedCultureInfo, out val))
                                zPlateInfo.Thickness = val;

                            _arrPlateInfo.Add(zPlateInfo);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        private void SavePlateValues()
        {
            try
            {
                // zStringList holds the formatted lines and zPushesList the matching presets. Both
                // are kept in step, so the file and _arrPlateInfo end up with the same entries in
                // the same order.
                List<string> zStringList = new List<string>();
                List<PlateInfo> zPushesList = new List<PlateInfo>();
                foreach (PlateInfo info in _arrPlateInfo)
                {
                    // Example: 200, 30 and 10 become 200, three tabs, 30, three tabs, 10, with '.'
                    // for any decimals.
                    string currentLine = string.Format(_ModifiedCultureInfo,
                                            "{0}\t\t\t{1}\t\t\t{2}",
                                            info.OuterDiameter,   // double
                                            info.InnerDiameter,
                                            info.Thickness);
                    // Duplicates are detected on the formatted text, keeping only the first
                    // occurrence at its original position.
                    if (zStringList.Contains(currentLine) == false)
                    {
                        zPushesList.Add(info);
                        zStringList.Add(currentLine);
                    }
                }
                // The list is replaced before writing, so the deduplicated presets stay in memory
                // even if writing then fails.
                _arrPlateInfo = zPushesList;
                // A StreamWriter built from just a path overwrites the whole file with the
                // deduplicated lines.
                using (StreamWriter sw = new StreamWriter(FullFilePath))
                {
                    foreach (string line in zStringList)
                    {
                        sw.WriteLine(line);
                    }
                    sw.Flush();
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void comboSavedParameters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {        
                ComboBoxItem zCurentItem = comboSavedParameters.SelectedItem as ComboBoxItem;
                if (zCurentItem != null)
                {
                    // Tag holds the PlateInfo set in FillComboParameters. Assigning DoubleValue
                    // rewrites each box's text through its unit formatting.
                    PlateInfo zTag = (PlateInfo)zCurentItem.Tag;
                    tboxOuterDiameter.DoubleValue = zTag.OuterDiameter;
                    tboxInnerDiameter.DoubleValue = zTag.InnerDiameter;
                    tboxPlateThickness.DoubleValue = zTag.Thickness;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
