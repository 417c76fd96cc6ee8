/*
 * Lets the user choose units, formats and precisions for the quantities on its tabs (length,
 * angle, area, weight, stress, density, volume, plus the area and weight length units) and saves
 * them. The constructor sets localized captions, fills the top-level combos from AstorBase tables,
 * then restores saved choices from MTUnits. The selection-change handlers fill each dependent
 * combo from AstorBase, going from unit to format to precision, and copy basis types into the int
 * fields. OK writes every selection, plus each selected row's basis type and factor, into MTUnits,
 * serializes it to a user file, closes the hosting tabs and reinitializes the units.
 */
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for UnitSelectionWindow.xaml
    /// </summary>
    public partial class UnitSelectionWindow : UserControl
    {
        /// <summary>
        /// Source of every unit table, precision table, basis type and factor used below. It is set
        /// inside the constructor's try block, so the handlers and WriteRegistry rely on that
        /// assignment having succeeded.
        /// </summary>
        readonly AstorBase astBase;

        /// <summary>
        /// Starting values for the basis types that have no combo of their own. ReadRegistryFrom
        /// replaces them with stored values, the format or unit handlers replace them with the
        /// selected row's basis type, and WriteRegistry saves whatever they hold at that moment.
        /// </summary>
        int nWeightFormat = 1009;
        int nAngleType = 2006;
        int nAreaLengthType = 2;
        int nWeightLengthType = 2;
        int nStressType = 6002;
        int nDensityType = 7001;

        // Prompts
        string sLength = "IDS_UNITS_LENGTH"; //Length
        /// <summary>
        /// Prompt keys, not display text. InitializePrompts passes each one to
        /// OleDbReader.ReadPrompt to get the caption; several labels share sFormat, sPrecision and
        /// sUnit.
        /// </summary>
        string sAngle = "IDS_UNITS_ANGLE"; // Angle
        string sArea = "IDS_UNITS_AREA"; // Area
        string sWeight = "IDS_UNITS_WEIGHT"; // Weight
        string sScale = "IDS_UNITS_SCALEUNIT"; // Scale unit
        string sFormat = "IDS_UNITS_FORMAT"; // Format
        string sPrecision = "IDS_UNITS_PRECISION"; // Precision
        string sUnit = "IDS_UNITS_UNIT"; // Unit
        string sAreaUnit = "IDS_UNITS_AREALENGTHUNIT";
        string sAreaPrec = "IDS_UNITS_AREALENGTHPREC";
        string sWeightUnit = "IDS_UNITS_WEIGHTLENGTHUNIT"; // Weight length unit
        string sWeightPrec = "IDS_UNITS_WEIGHTLENGTHPREC"; // Weight length prec
        string sOK = "IDS_SIZES_OK"; // OK
        string sStress = "IDS_UNITS_STRESS"; // Stress
        string sDensity = "IDS_OBJPROP_DENSITY"; // Density
        string sVolume = "IDS_UNITS_VOLUME"; // Volume

        /// <summary>
        /// The order matters here: captions first, then combo item sources, then saved values. A
        /// SelectedValue can only match an item once the combo's ItemsSource and SelectedValuePath
        /// are set.
        /// </summary>
        public UnitSelectionWindow()
        {
            InitializeComponent();
            // This call sits outside the try, so a failure while reading prompts escapes the
            // constructor instead of being logged.
            InitializePrompts();
            try
            {
                // If this line or any Load call throws, the remaining loads and ReadUnitsFromFile
                // are skipped. The control then shows with partly empty combos and the exception
                // is only logged.
                astBase = AstorBase.Instance;

                // Only the combos at the head of each chain are loaded here. Format and precision
                // lists that depend on another choice are filled later by the SelectionChanged
                // handlers.
                LoadAngleUnits();                
                LoadLengthUnits();
                LoadAreaUnits();
                LoadAreaLengthUnits();
                LoadWeightUnits();
                LoadWeightLengthUnits();
                LoadStressUnits();
                LoadDensityUnits();
                LoadVolumeUnits();
                
                // This runs last so the saved values can be matched against the items loaded just
                // above.
                ReadUnitsFromFile();
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);
            }
        }

        void InitializePrompts()
        {
            // Every caption uses the MTControl prompt class. Label and tab names must match the
            // XAML, because the generated fields come from it.
            this.btnOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);
            this.tabAngle.Header = OleDbReader.ReadPrompt(sAngle, OleDbReader.PromptClass.MTControl);
            this.tabArea.Header = OleDbReader.ReadPrompt(sArea, OleDbReader.PromptClass.MTControl);
            this.tabLength.Header = OleDbReader.ReadPrompt(sLength, OleDbReader.PromptClass.MTControl);
            this.tabWeight.Header = OleDbReader.ReadPrompt(sWeight, OleDbReader.PromptClass.MTControl);
            this.tabStress.Header = OleDbReader.ReadPrompt(sStress, OleDbReader.PromptClass.MTControl);
            this.tabDensity.Header = OleDbReader.ReadPrompt(sDensity, OleDbReader.PromptClass.MTControl);
            this.tabVolume.Header = OleDbReader.ReadPrompt(sVolume, OleDbReader.PromptClass.MTControl);
            this.lblAngleFormat.Content = OleDbReader.ReadPrompt(sFormat, OleDbReader.PromptClass.MTControl);
            this.lblAnglePrecision.Content = OleDbReader.ReadPrompt(sPrecision, OleDbReader.PromptClass.MTControl);
            this.lblAreaFormat.Content = OleDbReader.ReadPrompt(sFormat, OleDbReader.PromptClass.MTControl);
            this.lblAreaLengthPrec.Content = OleDbReader.ReadPrompt(sAreaPrec, OleDbReader.PromptClass.MTControl);
            this.lblAreaLengthUnit.Content = OleDbReader.ReadPrompt(sAreaUnit, OleDbReader.PromptClass.MTControl);
            this.lblAreaPrecision.Content = OleDbReader.ReadPrompt(sPrecision, OleDbReader.PromptClass.MTControl);
            this.lblAreaUnit.Content = OleDbReader.ReadPrompt(sUnit, OleDbReader.PromptClass.MTControl);
            this.lblLengthFormat.Content = OleDbReader.ReadPrompt(sFormat, OleDbReader.PromptClass.MTControl);
            this.lblLengthPrecision.Content = OleDbReader.ReadPrompt(sPrecision, OleDbReader.PromptClass.MTControl);
            this.lblLengthScale.Content = OleDbReader.ReadPrompt(sScale, OleDbReader.PromptClass.MTControl);
            this.lblWeightLengthPrec.Content = OleDbReader.ReadPrompt(sWeightPrec, OleDbReader.PromptClass.MTControl);
            this.lblWeightLengthUnit.Content = OleDbReader.ReadPrompt(sWeightUnit, OleDbReader.PromptClass.MTControl);
            this.lblWeightPrecision.Content = OleDbReader.ReadPrompt(sPrecision, OleDbReader.PromptClass.MTControl);
            this.lblWeightUnit.Content = OleDbReader.ReadPrompt(sUnit, OleDbReader.PromptClass.MTControl);
            this.lblStressFormat.Content = OleDbReader.ReadPrompt(sFormat, OleDbReader.PromptClass.MTControl);
            this.lblStressPrecision.Content = OleDbReader.ReadPrompt(sPrecision, OleDbReader.PromptClass.MTControl);
            this.lblDensityFormat.Content = OleDbReader.ReadPrompt(sFormat, OleDbReader.PromptClass.MTControl);
            this.lblDensityPrecision.Content = OleDbReader.ReadPrompt(sPrecision, OleDbReader.PromptClass.MTControl);
            this.lblVolumeFormat.Content = OleDbReader.ReadPrompt(sFormat, OleDbReader.PromptClass.MTControl);
            this.lblVolumePrecision.Content = OleDbReader.ReadPrompt(sPrecision, OleDbReader.PromptClass.MTControl);
            this.lblVolumeUnit.Content = OleDbReader.ReadPrompt(sUnit, OleDbReader.PromptClass.MTControl);

        }

        /// <summary>
        /// This is a thin wrapper that logs failures. ReadRegistryFrom already catches its own
        /// exceptions, so this catch only guards the call itself.
        /// </summary>
        void ReadUnitsFromFile()
        {
            try
            {
                // Loads the saved unit settings
                ReadRegistryFrom();
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);
            }
        }

        // Reads saved unit values
        void ReadRegistryFrom()
        {
            // Each setting is applied only when MTUnits returns a non-empty string, so missing
            // keys keep the current selection or field default. A non-numeric value makes
            // Convert.ToInt32 throw, and every setting after it in this block is skipped.
            try
            {
                // The unit is set before its format, and the format before its precision. If the
                // SelectionChanged handlers are attached to these combos, each earlier assignment
                // refills the item list that the next assignment picks from.
                String nValue = MTUnits.Instance.GetUnitValue(Utilities.LengthUnit);
                if (!String.IsNullOrEmpty(nValue))
                    cboLengthScale.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.LengthFormat);
                if (!String.IsNullOrEmpty(nValue))
                    cboLengthFormat.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.LengthPrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboLengthPrecision.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.AngleFormat);
                if (!String.IsNullOrEmpty(nValue))
                    cboAngleFormat.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.AnglePrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboAnglePrecision.SelectedValue = Convert.ToInt32(nValue);

                // Angle type has no combo, so it goes straight into nAngleType. If
                // cboAngleFormat's handler ran just above, it has already set nAngleType from the
                // row, and this stored value replaces it.
                nValue = MTUnits.Instance.GetUnitValue(Utilities.AngleType);
                if (!String.IsNullOrEmpty(nValue))
                    this.nAngleType = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.AreaUnit);
                if (!String.IsNullOrEmpty(nValue))
                    cboAreaUnit.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.AreaFormat);
                if (!String.IsNullOrEmpty(nValue))
                    cboAreaFormat.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.AreaPrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboAreaPrecision.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.AreaLengthUnit);
                if (!String.IsNullOrEmpty(nValue))
                    cboAreaLengthUnit.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.AreaLengthPrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboAreaLengthPrec.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.AreaLengthType);
                if (!String.IsNullOrEmpty(nValue))
                    this.nAreaLengthType = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.WeightUnit);
                if (!String.IsNullOrEmpty(nValue))
                    cboWeightUnit.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.WeightPrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboWeightPrecision.SelectedValue = Convert.ToInt32(nValue);

                // The stored weight format goes into nWeightFormat after cboWeightUnit was set
                // above. The saved value therefore wins over any basis type a handler derived from
                // the selected weight row.
                nValue = MTUnits.Instance.GetUnitValue(Utilities.WeightFormat);
                if (!String.IsNullOrEmpty(nValue))
                    this.nWeightFormat = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.WeightLengthUnit);
                if (!String.IsNullOrEmpty(nValue))
                    cboWeightLengthUnit.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.WeightLengthPrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboWeightLengthPrec.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.WeightLengthType);
                if (!String.IsNullOrEmpty(nValue))
                    this.nWeightLengthType = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.StressFormat);
                if (!String.IsNullOrEmpty(nValue))
                    cboStressFormat.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.StressPrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboStressPrecision.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.StressType);
                if (!String.IsNullOrEmpty(nValue))
                    this.nStressType = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.DensityFormat);
                if (!String.IsNullOrEmpty(nValue))
                    cboDensityFormat.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.DensityPrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboDensityPrecision.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.DensityType);
                if (!String.IsNullOrEmpty(nValue))
                    this.nDensityType = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.VolumeUnit);
                if (!String.IsNullOrEmpty(nValue))
                    cboVolumeUnit.SelectedValue = Convert.ToInt32(nValue);

                nValue = MTUnits.Instance.GetUnitValue(Utilities.VolumeFormat);
                if (!String.IsNullOrEmpty(nValue))
                    cboVolumeFormat.SelectedValue = Convert.ToInt32(nValue);

                // Volume precision is set last in the volume chain, after unit and format, so its
                // list reflects the chosen format when the handlers run.
                nValue = MTUnits.Instance.GetUnitValue(Utilities.VolumePrec);
                if (!String.IsNullOrEmpty(nValue))
                    cboVolumePrecision.SelectedValue = Convert.ToInt32(nValue);
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);
            }
        }

        // Populates angle values into combo controls
        void LoadAngleUnits()
        {
            // AstorBase returns the table along with the names of its display column and its value
            // column. The combo binds to DefaultView, so each item is a DataRowView, which the
            // handlers below depend on.
            string col, value;
            var dt = astBase.GetUnitsOfAngleTable(out col, out value);
            // A null table leaves the combo without items, and any saved value for it cannot be
            // selected.
            if (dt != null)
            {
                cboAngleFormat.ItemsSource = dt.DefaultView;
                cboAngleFormat.DisplayMemberPath = col;
                cboAngleFormat.SelectedValuePath = value;
            }
        }

        // Populates distance values into combo controls
        void LoadLengthUnits()
        {
            string col, value;
            // The distance table feeds cboLengthScale. cboLengthFormat gets no items here and is
            // filled only by cboLengthScale_SelectionChanged.
            var dt = astBase.GetUnitsOfDistanceTable(out col, out value);
            if (dt != null)
            {
                cboLengthScale.ItemsSource = dt.DefaultView;
                cboLengthScale.DisplayMemberPath = col;
                cboLengthScale.SelectedValuePath = value;
            }
        }

        // Populates area values into combo controls
        void LoadAreaUnits()
        {
            string col, value;
            var dt = astBase.GetUnitsOfAreaTable(out col, out value);
            if (dt != null)
            {
                cboAreaUnit.ItemsSource = dt.DefaultView;
                cboAreaUnit.DisplayMemberPath = col;
                cboAreaUnit.SelectedValuePath = value;
            }
        }

        // Populates area length values into combo controls
        void LoadAreaLengthUnits()
        {
            string col, value;
            // Area length units come from their own distance table, separate from the length scale
            // list.
            var dt = astBase.GetUnitsOfAreaDistanceTable(out col, out value);
            if (dt != null)
            {
                cboAreaLengthUnit.ItemsSource = dt.DefaultView;
                cboAreaLengthUnit.DisplayMemberPath = col;
                cboAreaLengthUnit.SelectedValuePath = value;
            }
        }

        // Populates weight values into combo controls
        void LoadWeightUnits()
        {
            string col, value;
            // Weight units are the head of the weight chain. The weight precision list and
            // nWeightFormat follow from the selected row.
            var dt = astBase.GetUnitsOfWeightTable(out col, out value);
            if (dt != null)
            {
                cboWeightUnit.ItemsSource = dt.DefaultView;
                cboWeightUnit.DisplayMemberPath = col;
                cboWeightUnit.SelectedValuePath = value;
            }
        }

        // Populates weight length values into combo controls
        void LoadWeightLengthUnits()
        {
            string col, value;
            var dt = astBase.GetUnitsOfWeightDistanceTable(out col, out value);
            if (dt != null)
            {
                cboWeightLengthUnit.ItemsSource = dt.DefaultView;
                cboWeightLengthUnit.DisplayMemberPath = col;
                cboWeightLengthUnit.SelectedValuePath = value;
            }
        }

        // Populates stress values into combo controls
        void LoadStressUnits()
        {
            string col, value;
            // For stress, the format combo is the top-level list and precision depends on it;
            // there is no separate unit combo.
            var dt = astBase.GetUnitsOfStressTable(out col, out value);
            if (dt != null)
            {
                cboStressFormat.ItemsSource = dt.DefaultView;
                cboStressFormat.DisplayMemberPath = col;
                cboStressFormat.SelectedValuePath = value;
            }
        }

        // Populates density formats
        void LoadDensityUnits()
        {
            string col, value;
            // Density follows the same pattern as stress: the format list is loaded here and
            // precision comes from the handler.
            var dt = astBase.GetUnitsOfDensityTable(out col, out value);
            if (dt != null)
            {
                cboDensityFormat.ItemsSource = dt.DefaultView;
                cboDensityFormat.DisplayMemberPath = col;
                cboDensityFormat.SelectedValuePath = value;
            }
        }

        // Populates volume values into combo controls
        void LoadVolumeUnits()
        {
            string col, value;
            // Volume has three levels: unit here, format from the unit handler, and precision from
            // the format handler.
            var dt = astBase.GetUnitsOfVolumeTable(out col, out value);
            if (dt != null)
            {
                cboVolumeUnit.ItemsSource = dt.DefaultView;
                cboVolumeUnit.DisplayMemberPath = col;
                cboVolumeUnit.SelectedValuePath = value;
            }
        }

        // Event handler to update Format when scale unit is selected
        void cboLengthScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after a SelectedValue with
            // no match. The else branch then clears the format selection but keeps its old item
            // list.
            if (cboLengthScale.SelectedIndex != -1)
            {
                // The cast is valid because items come from a DataView. The whole row is handed to
                // AstorBase so it can choose the formats that belong to this unit.
                DataRow drow = (cboLengthScale.Items[cboLengthScale.SelectedIndex] as DataRowView).Row;
                string value, col;
                // The format table gets its own display and value column names. They are applied
                // below so that SelectedValue on cboLengthFormat compares against the right
                // column.
                var dt = astBase.GetUnitsFormatTable(drow, out col, out value);
                if (dt != null)
                {
                    cboLengthFormat.ItemsSource = dt.DefaultView;
                    cboLengthFormat.DisplayMemberPath = col;
                    cboLengthFormat.SelectedValuePath = value;
                }
            }
            else
                cboLengthFormat.SelectedIndex = -1;
        }

        // Event handler to update Format when Area unit is selected
        void cboAreaUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Area works like length: the chosen area unit row picks the list of formats for
            // cboAreaFormat.
            if (cboAreaUnit.SelectedIndex != -1)
            {
                DataRow drow = (cboAreaUnit.Items[cboAreaUnit.SelectedIndex] as DataRowView).Row;
                string value, col;
                DataTable dt = astBase.GetUnitsFormatTable(drow, out col, out value);
                if (dt != null)
                {
                    cboAreaFormat.ItemsSource = dt.DefaultView;
                    cboAreaFormat.DisplayMemberPath = col;
                    cboAreaFormat.SelectedValuePath = value;
                }
            }
            else
                cboAreaFormat.SelectedIndex = -1;
        }

        // Event handler to update Format when Volume unit is selected
        void cboVolumeUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same scheme for volume: the unit row decides which formats cboVolumeFormat offers.
            if (cboVolumeUnit.SelectedIndex != -1)
            {
                DataRow drow = (cboVolumeUnit.Items[cboVolumeUnit.SelectedIndex] as DataRowView).Row;
                string value, col;
                DataTable dt = astBase.GetUnitsFormatTable(drow, out col, out value);
                if (dt != null)
                {
                    cboVolumeFormat.ItemsSource = dt.DefaultView;
                    cboVolumeFormat.DisplayMemberPath = col;
                    cboVolumeFormat.SelectedValuePath = value;
                }
            }
            else
                cboVolumeFormat.SelectedIndex = -1;
        }

        // Event handler to update Precision when Length Format is selected
        void cboLengthFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The length precision list depends only on the format's integer value, not on the
            // whole row.
            if (cboLengthFormat.SelectedIndex != -1)
            {
                // This reads the selected row's value column through SelectedValuePath, which
                // gives the same key as cboLengthFormat.SelectedValue, converted to int for
                // GetUnitsPrecision.
                int value = Convert.ToInt32((cboLengthFormat.Items[cboLengthFormat.SelectedIndex] as DataRowView)[cboLengthFormat.SelectedValuePath]);
                string col, val;
                DataTable dt = astBase.GetUnitsPrecision(value, out col, out val);
                if (dt != null)
                {
                    cboLengthPrecision.ItemsSource = dt.DefaultView;
                    cboLengthPrecision.DisplayMemberPath = col;
                    cboLengthPrecision.SelectedValuePath = val;
                }
            }
            else
                cboLengthPrecision.SelectedIndex = -1;
        }

        // Event handler to update Precision when Angle Format is selected
        void cboAngleFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike length, the angle handler passes the whole row to GetUnitsPrecision and also
            // captures the row's basis type.
            if (cboAngleFormat.SelectedIndex != -1)
            {
                DataRow drow = (cboAngleFormat.Items[cboAngleFormat.SelectedIndex] as DataRowView).Row;
                // This records the angle basis type that WriteRegistry saves as AngleType. It
                // replaces the field default or any value restored earlier.
                this.nAngleType = astBase.GetUnitsBasisType(drow);
                string col, value;
                DataTable dt = astBase.GetUnitsPrecision(drow, out col, out value);
                if (dt != null)
                {
                    cboAnglePrecision.ItemsSource = dt.DefaultView;
                    cboAnglePrecision.DisplayMemberPath = col;
                    cboAnglePrecision.SelectedValuePath = value;
                }
            }
            else
                cboAnglePrecision.SelectedIndex = -1;
        }

        // Event handler to update Precision when Area Format is selected
        void cboAreaFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Area precision is looked up by the format's integer value, as it is for length.
            if (cboAreaFormat.SelectedIndex != -1)
            {
                int value = Convert.ToInt32((cboAreaFormat.Items[cboAreaFormat.SelectedIndex] as DataRowView)[cboAreaFormat.SelectedValuePath]);
                string col, val;
                DataTable dt = astBase.GetUnitsPrecision(value, out col, out val);
                if (dt != null)
                {
                    cboAreaPrecision.ItemsSource = dt.DefaultView;
                    cboAreaPrecision.DisplayMemberPath = col;
                    cboAreaPrecision.SelectedValuePath = val;
                }
            }
            else
                cboAreaPrecision.SelectedIndex = -1;
        }

        // Event handler to update Precision when Area Length Unit is selected
        void cboAreaLengthUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The area length precision list comes from GetUnitsPrecisionOther, which takes no
            // row. The list is the same for any unit; only nAreaLengthType follows the selection.
            if (cboAreaLengthUnit.SelectedIndex != -1)
            {
                DataRow drow = (cboAreaLengthUnit.Items[cboAreaLengthUnit.SelectedIndex] as DataRowView).Row;
                // The basis type kept here is saved as AreaLengthType when OK is pressed.
                this.nAreaLengthType = astBase.GetUnitsBasisType(drow);
                string col, val;
                DataTable dt = astBase.GetUnitsPrecisionOther(out col, out val);
                if (dt != null)
                {
                    cboAreaLengthPrec.ItemsSource = dt.DefaultView;
                    cboAreaLengthPrec.DisplayMemberPath = col;
                    cboAreaLengthPrec.SelectedValuePath = val;
                }
            }
            else
                cboAreaLengthPrec.SelectedIndex = -1;
        }

        // Event handler to update Precision when Weight Unit is selected
        void cboWeightUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a weight unit sets both nWeightFormat and the weight precision list from
            // the same row.
            if (cboWeightUnit.SelectedIndex != -1)
            {
                DataRow drow = (cboWeightUnit.Items[cboWeightUnit.SelectedIndex] as DataRowView).Row;
                // The weight basis type is stored in nWeightFormat, and WriteRegistry saves that
                // field under WeightFormat.
                this.nWeightFormat = astBase.GetUnitsBasisType(drow);
                string col, val;
                DataTable dt = astBase.GetUnitsPrecision(drow, out col, out val);
                if (dt != null)
                {
                    cboWeightPrecision.ItemsSource = dt.DefaultView;
                    cboWeightPrecision.DisplayMemberPath = col;
                    cboWeightPrecision.SelectedValuePath = val;
                }
            }
            else
                cboWeightPrecision.SelectedIndex = -1;
        }

        // Event handler to update Precision when Weight Length Unit is selected
        void cboWeightLengthUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Like area length, the precision list does not depend on the unit; only
            // nWeightLengthType does.
            if (cboWeightLengthUnit.SelectedIndex != -1)
            {
                DataRow drow = (cboWeightLengthUnit.Items[cboWeightLengthUnit.SelectedIndex] as DataRowView).Row;
                this.nWeightLengthType = astBase.GetUnitsBasisType(drow);
                string col, val;
                DataTable dt = astBase.GetUnitsPrecisionOther(out col, out val);
                if (dt != null)
                {
                    cboWeightLengthPrec.ItemsSource = dt.DefaultView;
                    cboWeightLengthPrec.DisplayMemberPath = col;
                    cboWeightLengthPrec.SelectedValuePath = val;
                }
            }
            else
                cboWeightLengthPrec.SelectedIndex = -1;
        }

        /// <summary>
        /// The notification is shown before anything is saved, so it appears even if the save then
        /// fails.
        /// </summary>
        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string strErrorMsg =
                        OleDbReader.ReadPrompt("IDS_CHANGE_UNITS", OleDbReader.PromptClass.MTControl);
            string strCaption =
                OleDbReader.ReadPrompt("IDS_NOTIFICATION",
                    OleDbReader.PromptClass.MTApplications);

            // MTMessageBox.Show is called without waiting on a result, so the user cannot cancel
            // here.
            MTMessageBox.Show(strErrorMsg, strCaption, MessageBoxImage.Information);

            // WriteRegistry logs its own failures and rethrows. If saving stopped partway, tabs
            // stay open and units are not reinitialised.
            try
            {
                // WriteRegistry logs and rethrows, so nothing needs logging here. Values written
                // to MTUnits before the failure stay in memory, but the user file is not
                // serialized.
                WriteRegistry();
            }
            catch (Exception)
            {
                // Returning here keeps the tabs open and skips ReInitializeUnits, so the user can
                // correct a selection and press OK again.
                return;
            }

            // Close all tabs
            CloseAllFromTaskbar();


            // This runs after the tabs close, so units are reinitialized from the values just
            // stored in MTUnits.
            MTUnits.Instance.ReInitializeUnits();
        }

        #region Helper methods

        /// <summary>
        /// This works only when the control is the direct content of a TabItem whose Header is
        /// AstTaskbarControls; any other host makes it return without doing anything.
        /// </summary>
        void CloseThisFromTaskbar()
        {
            // This pattern match both checks the type and binds ti, so a null or non-TabItem
            // parent just returns.
            if (!(this.Parent is TabItem ti))
                return;

            if (!(ti.Header is ManagementTools.AstTaskbarControls astTaskbarControls))
                return;

            astTaskbarControls.CloseActiveTab();
        }

        /// <summary>
        /// It uses the same host checks as CloseThisFromTaskbar, but closes every tab that the
        /// taskbar control manages.
        /// </summary>
        void CloseAllFromTaskbar()
        {
            if (!(this.Parent is TabItem ti))
                return;

            if (!(ti.Header is ManagementTools.AstTaskbarControls astTaskbarControls))
                return;

            astTaskbarControls.CloseAllTabs();
        }

        #endregion


        // Save unit values
        void WriteRegistry()
        {
            // Settings are written in a fixed order: for each quantity, the combo values, then any
            // basis-type field, then the basis type and factor of the selected row. The first
            // failure, such as a combo with no selection making SelectedValue null, stops the rest
            // of the writes.
            try
            {
                // Every value is stored as a string, so all ints and doubles go through ToString
                // before SetUnitValue.
                string nValue = "";
                // Length   
                nValue = cboLengthScale.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.LengthUnit, nValue);

                nValue = cboLengthFormat.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.LengthFormat, nValue);

                nValue = cboLengthPrecision.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.LengthPrec, nValue);

                // The basis type and factor are taken again from the selected scale row, not from
                // a field. This needs a valid SelectedIndex, because -1 would throw on Items.
                DataRow drow = (cboLengthScale.Items[cboLengthScale.SelectedIndex] as DataRowView).Row;
                int basisType = astBase.GetUnitsBasisType(drow);
                // The factor depends on both the row and its basis type, so the basis type has to
                // be computed first.
                double factor = astBase.GetUnitsFactor(drow, basisType);
                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.LengthBU, nValue);

                // The double is stored as text through ToString, which uses the current culture's
                // number format.
                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.LengthFactor, nValue);

                // Angle   
                nValue = cboAngleFormat.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.AngleFormat, nValue);

                nValue = cboAnglePrecision.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.AnglePrec, nValue);

                // nAngleType comes from the angle format handler or from the stored value,
                // whichever was applied last.
                nValue = this.nAngleType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AngleType, nValue);

                // AngleBU and AngleFactor come from the selected format row itself, independent of
                // nAngleType.
                drow = (cboAngleFormat.Items[cboAngleFormat.SelectedIndex] as DataRowView).Row;
                basisType = astBase.GetUnitsBasisType(drow);
                factor = astBase.GetUnitsFactor(drow, basisType);

                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AngleFactor, nValue);

                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AngleBU, nValue);

                // Area     
                nValue = cboAreaUnit.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.AreaUnit, nValue);

                nValue = cboAreaFormat.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.AreaFormat, nValue);

                nValue = cboAreaPrecision.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.AreaPrec, nValue);

                drow = (cboAreaUnit.Items[cboAreaUnit.SelectedIndex] as DataRowView).Row;
                basisType = astBase.GetUnitsBasisType(drow);
                factor = astBase.GetUnitsFactor(drow, basisType);

                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AreaBU, nValue);

                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AreaFactor, nValue);

                // The area length settings follow the area settings and include nAreaLengthType as
                // well as the unit row's own basis type and factor.
                nValue = cboAreaLengthUnit.SelectedValue.ToString();
                // Save Area Length Unit
                MTUnits.Instance.SetUnitValue(Utilities.AreaLengthUnit, nValue);

                nValue = cboAreaLengthPrec.SelectedValue.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AreaLengthPrec, nValue);

                // nAreaLengthType is the value captured by cboAreaLengthUnit_SelectionChanged or
                // restored from storage.
                nValue = this.nAreaLengthType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AreaLengthType, nValue);

                drow = (cboAreaLengthUnit.Items[cboAreaLengthUnit.SelectedIndex] as DataRowView).Row;
                basisType = astBase.GetUnitsBasisType(drow);
                factor = astBase.GetUnitsFactor(drow, basisType);

                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AreaLengthBU, nValue);

                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.AreaLengthFactor, nValue);

                // Weight   
                nValue = this.nWeightFormat.ToString();
                // WeightFormat is written from nWeightFormat before the weight unit and precision
                // are written.
                MTUnits.Instance.SetUnitValue(Utilities.WeightFormat, nValue);

                nValue = cboWeightUnit.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.WeightUnit, nValue);

                nValue = cboWeightPrecision.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.WeightPrec, nValue);

                drow = (cboWeightUnit.Items[cboWeightUnit.SelectedIndex] as DataRowView).Row;
                basisType = astBase.GetUnitsBasisType(drow);
                factor = astBase.GetUnitsFactor(drow, basisType);

                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.WeightBU, nValue);

                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.WeightFactor, nValue);

                nValue = cboWeightLengthUnit.SelectedValue.ToString();
                // Save Weight Length Unit
                MTUnits.Instance.SetUnitValue(Utilities.WeightLengthUnit, nValue);

                nValue = cboWeightLengthPrec.SelectedValue.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.WeightLengthPrec, nValue);

                // nWeightLengthType holds the basis type of the weight length unit as last chosen
                // or restored.
                nValue = this.nWeightLengthType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.WeightLengthType, nValue);

                drow = (cboWeightLengthUnit.Items[cboWeightLengthUnit.SelectedIndex] as DataRowView).Row;
                basisType = astBase.GetUnitsBasisType(drow);
                factor = astBase.GetUnitsFactor(drow, basisType);

                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.WeightLengthBU, nValue);

                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.WeightLengthFactor, nValue);

                // Stress  
                nValue = cboStressFormat.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.StressFormat, nValue);

                nValue = cboStressPrecision.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.StressPrec, nValue);

                // nStressType is written alongside StressBU. Both come from the stress format row
                // when the handler has run after loading.
                nValue = this.nStressType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.StressType, nValue);

                drow = (cboStressFormat.Items[cboStressFormat.SelectedIndex] as DataRowView).Row;
                basisType = astBase.GetUnitsBasisType(drow);
                factor = astBase.GetUnitsFactor(drow, basisType);

                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.StressBU, nValue);

                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.StressFactor, nValue);

                // Density  
                nValue = cboDensityFormat.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.DensityFormat, nValue);

                nValue = cboDensityPrecision.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.DensityPrec, nValue);

                // nDensityType is set by the density format handler, or by ReadRegistryFrom if
                // that ran last.
                nValue = this.nDensityType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.DensityType, nValue);

                // As with angle, the density factor is written before its basis unit; the order of
                // keys does not affect the values.
                drow = (cboDensityFormat.Items[cboDensityFormat.SelectedIndex] as DataRowView).Row;
                basisType = astBase.GetUnitsBasisType(drow);
                factor = astBase.GetUnitsFactor(drow, basisType);

                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.DensityFactor, nValue);

                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.DensityBU, nValue);

                //  Volume   
                nValue = cboVolumeUnit.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.VolumeUnit, nValue);

                nValue = cboVolumeFormat.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.VolumeFormat, nValue);

                nValue = cboVolumePrecision.SelectedValue.ToString();
                // Save
                MTUnits.Instance.SetUnitValue(Utilities.VolumePrec, nValue);

                drow = (cboVolumeUnit.Items[cboVolumeUnit.SelectedIndex] as DataRowView).Row;
                basisType = astBase.GetUnitsBasisType(drow);
                factor = astBase.GetUnitsFactor(drow, basisType);

                nValue = basisType.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.VolumeBU, nValue);

                nValue = factor.ToString();
                MTUnits.Instance.SetUnitValue(Utilities.VolumeFactor, nValue);
            
                // Unit file needs to be saved
                string strDir = Utilities.GetMTDataPath() + Properties.Settings.Default._MTUnits_FileName + "_User.xml";
                // The file name is built by plain concatenation, so GetMTDataPath has to end with
                // a directory separator for the file to land inside that folder. Serialization
                // happens only after every SetUnitValue above has succeeded.
                MTUnits.Instance.SerializeUnitsData(strDir);
            }
            catch (Exception ex)
            {
                // The exception is logged here and then rethrown, so btnOK_Click can skip closing
                // the tabs and reinitializing the units.
                Utilities.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Picking a stress format sets nStressType from the row and loads the matching stress
        /// precision list.
        /// </summary>
        private void cboStressFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboStressFormat.SelectedIndex != -1)
            {
                DataRow drow = (cboStressFormat.Items[cboStressFormat.SelectedIndex] as DataRowView).Row;
                // This basis type is what WriteRegistry saves as StressType, unless
                // ReadRegistryFrom later replaces it.
                this.nStressType = astBase.GetUnitsBasisType(drow);
                string col, val;
                // Stress uses its own precision lookup, GetUnitsOfStressPrecision, instead of
                // GetUnitsPrecision.
                DataTable dt = astBase.GetUnitsOfStressPrecision(drow, out col, out val);
                if (dt != null)
                {
                    cboStressPrecision.ItemsSource = dt.DefaultView;
                    cboStressPrecision.DisplayMemberPath = col;
                    cboStressPrecision.SelectedValuePath = val;
                }
            }
            else
                cboStressPrecision.SelectedIndex = -1;
        }

        /// <summary>
        /// Picking a density format sets nDensityType from the row and refills the density
        /// precision list.
        /// </summary>
        private void cboDensityFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboDensityFormat.SelectedIndex != -1)
            {
                DataRow drow = (cboDensityFormat.Items[cboDensityFormat.SelectedIndex] as DataRowView).Row;
                // This records the density basis type that WriteRegistry later saves under
                // DensityType.
                this.nDensityType = astBase.GetUnitsBasisType(drow);
                string col, val;
                // The precision list comes from GetUnitsOfStressPrecision called with the density
                // row.
                DataTable dt = this.astBase.GetUnitsOfStressPrecision(drow, out col, out val);
                if (dt != null)
                {
                    cboDensityPrecision.ItemsSource = dt.DefaultView;
                    cboDensityPrecision.DisplayMemberPath = col;
                    cboDensityPrecision.SelectedValuePath = val;
                }
            }
            else
                cboDensityPrecision.SelectedIndex = -1;
        }

        /// <summary>
        /// The volume precision list depends on the format's integer value, like length and area,
        /// not on the row.
        /// </summary>
        private void cboVolumeFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboVolumeFormat.SelectedIndex != -1)
            {
                // The key comes from the value column named by SelectedValuePath. For example, a
                // format row whose value column holds 5 passes 5 to GetUnitsPrecision.
                int format = Convert.ToInt32((cboVolumeFormat.Items[cboVolumeFormat.SelectedIndex] as DataRowView)[cboVolumeFormat.SelectedValuePath]);
                string col, val;
                // A null table leaves the previous precision items in place, and the current
                // precision selection is not cleared.
                DataTable dt = astBase.GetUnitsPrecision(format, out col, out val);
                if (dt != null)
                {
                    cboVolumePrecision.ItemsSource = dt.DefaultView;
                    cboVolumePrecision.DisplayMemberPath = col;
                    cboVolumePrecision.SelectedValuePath = val;
                }
            }
            else
                cboVolumePrecision.SelectedIndex = -1;
        }
    }
}
