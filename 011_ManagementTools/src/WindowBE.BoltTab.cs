/*
 * Builds and fills the bolt-length grid on the bolt page, switches hole-type pictures and inputs,
 * and runs two copy-from dialogs. initBoltLengthsCalc must run before CalculateBoltLengthsTable,
 * because it creates the grid columns and the BoltLengthsCalculation table that the calculation
 * clears and refills. Selecting the bolts tab triggers the calculation. Each generated row gets an
 * Exists flag from BoltExists, and the LoadingRow handler reads that flag to pick the row brush.
 * The two copy handlers share the same dialog setup and validation; they differ in the level they
 * pass and in whether a diameter is read.
 */
using Autodesk.AdvanceSteel.DotNetRoots.RPC;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.AdvanceSteel.DotNetRoots.RPCv1;
using Image = System.Windows.Controls.Image;
using System.Resources;
using Autodesk.AdvanceSteel.DotNetRoots.General;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for WindowBE.xaml
    /// </summary>
    /// 

    public partial class WindowBE : UserControl
    {
        private void initBoltLengthsCalc()
        {
            // The grid is display only; its rows come solely from CalculateBoltLengthsTable.
            this.grdBoltLengthsCalc.AutoGenerateColumns = false;
            this.grdBoltLengthsCalc.CanUserAddRows = false;
            this.grdBoltLengthsCalc.CanUserDeleteRows = false;
            this.grdBoltLengthsCalc.CanUserReorderColumns = false;
            this.grdBoltLengthsCalc.CanUserSortColumns = false;
            this.grdBoltLengthsCalc.IsReadOnly = true;

      DataColumn column;

      // arrCaptions and arrIDs are parallel lists, so index i pairs a prompt key with the name of
      // the table column that grid column i binds to. The IDs must match the DataColumn names
      // created below, or the bindings show nothing.
      System.Collections.ArrayList arrCaptions = new System.Collections.ArrayList();
            System.Collections.ArrayList arrIDs = new System.Collections.ArrayList();
            arrCaptions.Add("");
            arrCaptions.Add("IDS_BOLTS_MINGRIP");
            arrCaptions.Add("IDS_BOLTS_MAXGRIP");
            arrCaptions.Add("IDS_BOLTS_BOLTLENGTH");
            arrCaptions.Add("IDS_BOLTS_MINPROJ");
            arrCaptions.Add("IDS_BOLTS_MAXPROJ");
            arrIDs.Add("Step");
            arrIDs.Add("MinGrip");
            arrIDs.Add("MaxGrip");
            arrIDs.Add("Length");
            arrIDs.Add("MinProj");
            arrIDs.Add("MaxProj");

      // Any previous source is dropped, so the grid stays empty until CalculateBoltLengthsTable
      // binds the new table.
      if (this.grdBoltLengthsCalc.ItemsSource != null)
      {
        this.grdBoltLengthsCalc.ItemsSource = null;
      }
      this.grdBoltLengthsCalc.Columns.Clear();
      // The first column has no header and skips the prompt lookup; it shows the Step text, which
      // is either a section label or a running step number.
      this.grdBoltLengthsCalc.Columns.Add(new DataGridTextColumn { Header = "", Binding = new Binding(arrIDs[0].ToString()) });

      // Starts at 1 because index 0 is the header-less Step column added above.
      for (int i = 1; i < arrCaptions.Count; i++)
            {
                string strCaption = OleDbReader.ReadPrompt(arrCaptions[i].ToString(), OleDbReader.PromptClass.MTControl);
        this.grdBoltLengthsCalc.Columns.Add(new DataGridTextColumn { Header = strCaption, Binding = new Binding(arrIDs[i].ToString()) });
      }

            // The handler colours each row from the Exists column as rows are realised.
            this.grdBoltLengthsCalc.LoadingRow += new EventHandler<DataGridRowEventArgs>(grdBoltLengthsCalc_LoadingRow);

      // Every call replaces the table. The seventh column, Exists, has no grid column bound to it
      // because AutoGenerateColumns is off, so it only drives row colouring.
      BoltLengthsCalculation = new DataTable();

      column = new DataColumn();
      column.DataType = System.Type.GetType("System.String");
      column.ColumnName = "Step";
      BoltLengthsCalculation.Columns.Add(column);

      column = new DataColumn();
      column.DataType = System.Type.GetType("System.String");
      column.ColumnName = "MinGrip";
      BoltLengthsCalculation.Columns.Add(column);

      column = new DataColumn();
      column.DataType = System.Type.GetType("System.String");
      column.ColumnName = "MaxGrip";
      BoltLengthsCalculation.Columns.Add(column);

      column = new DataColumn();
      column.DataType = System.Type.GetType("System.String");
      column.ColumnName = "Length";
      BoltLengthsCalculation.Columns.Add(column);

      column = new DataColumn();
      column.DataType = System.Type.GetType("System.String");
      column.ColumnName = "MinProj";
      BoltLengthsCalculation.Columns.Add(column);

      column = new DataColumn();
      column.DataType = System.Type.GetType("System.String");
      column.ColumnName = "MaxProj";
      BoltLengthsCalculation.Columns.Add(column);

      column = new DataColumn();
      column.DataType = System.Type.GetType("System.Boolean");
      column.ColumnName = "Exists";
      BoltLengthsCalculation.Columns.Add(column);

    }

        private void grdBoltLengthsCalc_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e.Row.Item is DataRowView rowView)
            {
                // Every row added by CalculateBoltLengthsTable sets Exists. Section label rows are
                // set true, so they share the basic brush with lengths that match a defined bolt;
                // computed lengths without a match get the lighter hover brush.
                if (!Convert.ToBoolean(rowView["Exists"]))
                    e.Row.Foreground = Application.Current.MainWindow.Resources["LightBrushHover"] as Brush;
                else
                    e.Row.Foreground = Application.Current.MainWindow.Resources["BrushBasic"] as Brush;
            }
        }

        private void CalculateBoltLengthsTable()
        {
            try
            {
        // The wait cursor is reset to the arrow on both the normal path and the catch path.
        Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

                // With no grip-length data, the existing table and grid binding are left as they
                // are.
                if (BoltGripLengths != null)
                {
          // Only the rows are cleared; the columns built by initBoltLengthsCalc are kept.
          BoltLengthsCalculation.Rows.Clear();


          this.grdBoltLengthsCalc.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    // dHeight is subtracted from both projection values of every computed row.
                    double dHeight = astBase.GetHeightFromSetParameterTable(SetParametersData);

          // dtLengths is read by row position with the same column layout as BoltGripLengths: row
          // 0 is min grip, row 1 max grip, row 2 the starting bolt length and row 3 the step. It
          // needs at least four rows.
          DataTable dtLengths = astBase.GetGripLengthsConvert(BoltGripLengths, MTUnits.Instance.Units);

          ArrayList alColNames;
          ArrayList alColNamesPrompts = astBase.GetBoltGripLengthsColumns(out alColNames);

          // iStep is not reset per column, so step numbers run on through all sections of the
          // table.
          int iStep = 1;
          // DataView.ToTable copies the rows visible through the default view, so any filter or
          // sort on BoltSettingsConv shapes what BoltExists searches.
          DataTable dtBoltsConverted = BoltSettingsConv.DefaultView.ToTable();

          // Column 0 is skipped; each later column is one grip-length set and becomes one section
          // of the table.
          for (int iInd = 1; iInd < alColNamesPrompts.Count; iInd++)
          {
            // A column whose raw first cell is empty produces no section at all, not even a label
            // row.
            if (BoltGripLengths.Rows[0][iInd].ToString() != "")
            {

              DataRow dr = BoltLengthsCalculation.NewRow();
              // The section label row is the prompt for the column name plus the column index, for
              // example "<prompt> 2".
              dr["Step"] = OleDbReader.ReadPrompt(alColNames[iInd].ToString(), OleDbReader.PromptClass.MTControl) + " " + iInd;
              dr["Exists"] = true;
              BoltLengthsCalculation.Rows.Add(dr);

                            // Empty cells leave their value at 0, which the guard below can
                            // reject, for example when the max grip is empty or the step is
                            // missing.
                            double dMinGrip = 0;
                            double dMaxGrip = 0;
                            double dGripRange = 0;
                            double dLenghtRange = 0;

              if (dtLengths.Rows[0][iInd].ToString() != "")
              {
                dMinGrip = Utilities.ConvertToDouble(dtLengths.Rows[0][iInd]);
              }
              if (dtLengths.Rows[1][iInd].ToString() != "")
              {
                dMaxGrip = Utilities.ConvertToDouble(dtLengths.Rows[1][iInd]);
              }
              if (dtLengths.Rows[2][iInd].ToString() != "")
              {
                dGripRange = Utilities.ConvertToDouble(dtLengths.Rows[2][iInd]);
              }
              if (dtLengths.Rows[3][iInd].ToString() != "")
              {
                dLenghtRange = Utilities.ConvertToDouble(dtLengths.Rows[3][iInd]);
              }

              // This guard also guarantees the loop ends: with a positive step, dMax grows by the
              // step each pass until it reaches dMaxGrip and is clamped.
              if (dMinGrip < dMaxGrip && dLenghtRange > 0)
              {
                int iInd1 = 0;
                bool bFlag = false;

                double dMin = 0;
                double dMax = 0;
                double dBoltLength = 0;
                double dMinProj = 0;
                double dMaxProj = 0;

                // Worked example: min grip 10, max grip 25, starting length 40, step 10, height 5.
                // Pass 0 gives grip 10–20, length 40 and projections 15–25. Pass 1 gives grip
                // 20–30, clamped to 25 and ending the loop, with length 50 and projections 20–25.
                while (!bFlag)
                {
                  dMin = dMinGrip + iInd1 * dLenghtRange;
                  dMax = dMinGrip + (iInd1 + 1) * dLenghtRange;

                  // The last interval is cut at the max grip, so it can be shorter than the step.
                  if (dMax >= dMaxGrip)
                  {
                    dMax = dMaxGrip;
                    bFlag = true;
                  }

                  // The bolt length rises by the same step as the grip interval, starting from the
                  // row-2 value.
                  dBoltLength = dGripRange + iInd1 * dLenghtRange;
                  // The min projection uses the largest grip of the interval and the max
                  // projection uses the smallest grip, both less the set height.
                  dMinProj = dBoltLength - dMax - dHeight;
                  dMaxProj = dBoltLength - dMin - dHeight;

                  DataRow drDetail = BoltLengthsCalculation.NewRow();
                  drDetail["Step"] = iStep.ToString();
                  // The table stores display strings in the current length unit, not numbers, so
                  // the grid shows user-facing values.
                  drDetail["MinGrip"] = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kUnitTypeLength).GetDisplayString(dMin, false, false, false, false, ' ', false, false);
                  drDetail["MaxGrip"] = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kUnitTypeLength).GetDisplayString(dMax, false, false, false, false, ' ', false, false);
                  drDetail["Length"] = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kUnitTypeLength).GetDisplayString(dBoltLength, false, false, false, false, ' ', false, false);
                  drDetail["MinProj"] = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kUnitTypeLength).GetDisplayString(dMinProj, false, false, false, false, ' ', false, false);
                  drDetail["MaxProj"] = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kUnitTypeLength).GetDisplayString(dMaxProj, false, false, false, false, ' ', false, false);
                  // The existence check uses the unformatted double, not the display string.
                  drDetail["Exists"] = BoltExists(dBoltLength, dtBoltsConverted);

                  BoltLengthsCalculation.Rows.Add(drDetail);

                  iStep++;
                  iInd1++;
                }
              }


            }
          }

          if (BoltLengthsCalculation != null)
          {
            // IListSource.GetList on a DataTable yields its default view, so grid items are
            // DataRowView, which is the type the LoadingRow handler tests for.
            this.grdBoltLengthsCalc.ItemsSource = ((IListSource)BoltLengthsCalculation).GetList();
          }
          else
          {
            this.grdBoltLengthsCalc.ItemsSource = null;
          }
        }

                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
      }
            catch
      {
        // Any exception is swallowed here. Apart from restoring the cursor, nothing is reset, so
        // the grid may keep a partly filled table.
        Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
      }
        }

        private bool compareValues(double val1, double val2)
        {
            // Absolute tolerance in the units of the values passed. 40.05 against 40 counts as
            // equal, while a difference of 0.1 or more does not.
            double eps = 0.1;
            if (Math.Abs(val1 - val2) < eps) return true;
            return false;
        }

        private bool BoltExists(double value, DataTable Bolts)
        {
            bool bExists = false;

            // An empty table returns false. The loop stops at the first row whose length lies
            // within tolerance of value.
            foreach (DataRow row in Bolts.Rows)
            {
                string strColName = astBase.GetSetBoltsLengthColName();
                // Each row's length cell is text and is parsed with the current length unit before
                // comparison.
                double dVal = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kUnitTypeLength).GetDoubleValue(row[strColName].ToString());

                bExists = compareValues(value, dVal);

                if(bExists)
                    break;
            }

            return bExists;
        }


    private void cboHoleType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int iShape;
            // With no selection, the round picture is shown and all three optional input pairs are
            // hidden.
            if (this.cboHoleType.SelectedIndex > -1)
            {
                // The shape code is read from the selected row's column named by
                // SelectedValuePath.
                iShape = Convert.ToInt32((this.cboHoleType.Items[this.cboHoleType.SelectedIndex] as DataRowView)[this.cboHoleType.SelectedValuePath]);

                // All optional fields are shown first; each case below then hides what its shape
                // does not use.
                lblHoleDepth.Visibility = Visibility.Visible;
                txtHoleDepth.Visibility = Visibility.Visible;
                lblHoleAngle.Visibility = Visibility.Visible;
                txtHoleAngle.Visibility = Visibility.Visible;
                lblHoleHeadDiam.Visibility = Visibility.Visible;
                txtHoleHeadDiam.Visibility = Visibility.Visible;

                // Codes other than 1, 5 and 6 keep all fields visible and leave the previous
                // picture in place.
                switch(iShape)
                {
                    case 1: // RAW ( Round anchor Washer)
                        imgHoles.Source = (ImageSource)Application.Current.MainWindow.Resources["IMG_BE_ROUND"];
                        // The round shape uses none of the depth, angle or head-diameter inputs.
                        lblHoleDepth.Visibility = Visibility.Hidden;
                        txtHoleDepth.Visibility = Visibility.Hidden;
                        lblHoleAngle.Visibility = Visibility.Hidden;
                        txtHoleAngle.Visibility = Visibility.Hidden;
                        lblHoleHeadDiam.Visibility = Visibility.Hidden;
                        txtHoleHeadDiam.Visibility = Visibility.Hidden;
                        break;
                    case 5:     // THEADED HOLE
                        imgHoles.Source = (ImageSource)Application.Current.MainWindow.Resources["IMG_BE_THREAD"];
                        // The threaded shape keeps only the depth input visible.
                        lblHoleAngle.Visibility = Visibility.Hidden;
                        txtHoleAngle.Visibility = Visibility.Hidden;
                        lblHoleHeadDiam.Visibility = Visibility.Hidden;
                        txtHoleHeadDiam.Visibility = Visibility.Hidden;
                        break;
                    case 6:     // COUNTERSUNK WASHER
                        imgHoles.Source = (ImageSource)Application.Current.MainWindow.Resources["IMG_BE_COUNTERSUNK"];
                        break;
                }

            }
            else
            {
                imgHoles.Source = (ImageSource)Application.Current.MainWindow.Resources["IMG_BE_ROUND"];
                lblHoleDepth.Visibility = Visibility.Hidden;
                txtHoleDepth.Visibility = Visibility.Hidden;
                lblHoleAngle.Visibility = Visibility.Hidden;
                txtHoleAngle.Visibility = Visibility.Hidden;
                lblHoleHeadDiam.Visibility = Visibility.Hidden;
                txtHoleHeadDiam.Visibility = Visibility.Hidden;
            }
            // Marks the routed SelectionChanged as handled, so ancestors such as the bolt tab
            // control do not react to combo selection changes.
            e.Handled = true;
        }

        private void tclBolt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from child selectors such as combo boxes; only events
            // whose source is a TabControl go on.
            TabControl tabControl = e.Source as TabControl;
            if (tabControl == null)
                return;

            if (BoltBoltsTab.IsSelected)
            {
                // The table is rebuilt from the current data each time the bolts tab becomes
                // selected.
                CalculateBoltLengthsTable();
            }
        }

      private void btnBoltCopyDiam_Click(object sender, RoutedEventArgs e)
        {
            CopyFrom dlg = new CopyFrom();
            
            string sGradePr = OleDbReader.ReadPrompt(sGRADE, OleDbReader.PromptClass.MTControl);
            string sType = OleDbReader.ReadPrompt(sTYPE, OleDbReader.PromptClass.MTControl);
            string sDiam = OleDbReader.ReadPrompt(sDIAMETER, OleDbReader.PromptClass.MTControl);
            string sTitle = OleDbReader.ReadPrompt(sCOPYFROM, OleDbReader.PromptClass.MTControl);

            // The dialog labels and buttons take their text from the MTControl prompt class.
            dlg.Owner = Application.Current.MainWindow;
            dlg.Title = sTitle;
            dlg.lblBoltName.Content = OleDbReader.ReadPrompt(sANCHORNAME, OleDbReader.PromptClass.MTControl);
            dlg.lblBoltGrade.Content = sGradePr;
            dlg.lblBoltDiameter.Content = sDiam;
            dlg.lblSets.Content = OleDbReader.ReadPrompt(sBOLTASSEMBLY, OleDbReader.PromptClass.MTControl);
            dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
            dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);
            // Level 2 is passed here; the grade copy handler passes 1 and reads no diameter.
            dlg.levelAvailable = 2;
            dlg.Bolts = Bolts;

            // The dialog starts with the current bolt name, or an empty name when none is
            // selected.
            if (this.cboBoltName.SelectedIndex != -1)
            {
                DataRowView dRow = this.cboBoltName.Items[this.cboBoltName.SelectedIndex] as DataRowView;
                dlg.BoltName = dRow[this.cboBoltName.SelectedValuePath].ToString();
            }
            else
            {
                dlg.BoltName = "";
            }

            // Nothing is copied unless the dialog returns OK.
            if (dlg.DoModal() == CopyFrom.IDOK)
            {
                string BoltName = "";

                if (dlg.cboBoltName.SelectedIndex != -1)
                {
                    DataRowView dRow = dlg.cboBoltName.Items[dlg.cboBoltName.SelectedIndex] as DataRowView;
                    BoltName = dRow[dlg.cboBoltName.SelectedValuePath].ToString();
                }

                string BoltGrade = "";

                if (dlg.cboBoltGrade.SelectedIndex != -1)
                {
                    DataRowView dRow = dlg.cboBoltGrade.Items[dlg.cboBoltGrade.SelectedIndex] as DataRowView;
                    BoltGrade = dRow[dlg.cboBoltGrade.SelectedValuePath].ToString();
                }

                // -1 marks "no diameter selected" and is rejected by the validation below.
                double BoltDiameter = -1;

                if (dlg.cboBoltDiameter.SelectedIndex != -1)
                {
                    DataRowView dRow = dlg.cboBoltDiameter.Items[dlg.cboBoltDiameter.SelectedIndex] as DataRowView;
                    BoltDiameter = Utilities.ConvertToDouble(dRow[dlg.cboBoltDiameter.SelectedValuePath]);
                }

                // The shape is passed as empty for both the source and the target.
                string BoltShape = "";
                bool bShowMessage = false;

                // The checks run in order and only the first failure is reported; any failure
                // blocks the copy.
                if(BoltName=="")
                {
                    string sWarn = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                    string sCaption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                    MTMessageBox.Show(sWarn, sCaption, MessageBoxImage.Error);
                    bShowMessage = true;
                }
                else if(BoltGrade== "")
                {
                    string sWarn = OleDbReader.ReadPrompt(sINVALIDGRADE, OleDbReader.PromptClass.MTControl);
                    string sCaption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                    MTMessageBox.Show(sWarn, sCaption, MessageBoxImage.Error);
                    bShowMessage = true;
                }
                else if(BoltDiameter<0)
                {
                    string sWarn = OleDbReader.ReadPrompt(sINVALIDDIAMETER, OleDbReader.PromptClass.MTControl);
                    string sCaption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                    MTMessageBox.Show(sWarn, sCaption, MessageBoxImage.Error);
                    bShowMessage = true;
                }

                if (bShowMessage == false)
                {
                    string BoltNameTo = "";

                    // For a new bolt there is no selected item yet, so the typed combo text is
                    // used as the target name; otherwise the selected value is used.
                    if (IsNewBolt)
                    {
                        BoltNameTo = this.cboBoltName.Text.ToString();
                    }
                    else
                    {
                        BoltNameTo = this.cboBoltName.SelectedValue.ToString();
                    }

                    string BoltGradeTo = "";
                    if (this.cboBoltGrade.SelectedIndex != -1)
                    {
                        BoltGradeTo = this.cboBoltGrade.SelectedValue.ToString();
                    }

                    // The target diameter stays -1 when none is selected; the target values are
                    // not validated.
                    double BoltDiameterTo = -1;
                    if (this.cboBoltDiameter.SelectedIndex != -1)
                    {
                        BoltDiameterTo = Utilities.ConvertToDouble(this.cboBoltDiameter.SelectedValue);
                    }


                    string BoltShapeTo = "";

                    // The four source values come first, then the four target values.
                    CopyFromOther(BoltName, BoltGrade, BoltDiameter, BoltShape, BoltNameTo, BoltGradeTo, BoltDiameterTo, BoltShapeTo);
                }
            }
          
        }

        private void btnCopyBoltGrade_Click(object sender, RoutedEventArgs e)
        {
            CopyFrom dlg = new CopyFrom();


            string sGradePr = OleDbReader.ReadPrompt(sGRADE, OleDbReader.PromptClass.MTControl);
            string sType = OleDbReader.ReadPrompt(sTYPE, OleDbReader.PromptClass.MTControl);
            string sDiam = OleDbReader.ReadPrompt(sDIAMETER, OleDbReader.PromptClass.MTControl);
            string sTitle = OleDbReader.ReadPrompt(sCOPYFROM, OleDbReader.PromptClass.MTControl);

            dlg.Owner = Application.Current.MainWindow;
            dlg.Title = sTitle;
            dlg.lblBoltName.Content = OleDbReader.ReadPrompt(sANCHORNAME, OleDbReader.PromptClass.MTControl);
            dlg.lblBoltGrade.Content = sGradePr;
            dlg.lblBoltDiameter.Content = sDiam;
            dlg.lblSets.Content = OleDbReader.ReadPrompt(sBOLTASSEMBLY, OleDbReader.PromptClass.MTControl);
            dlg.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
            dlg.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);
            // Level 1: only name and grade are read back from the dialog and validated.
            dlg.levelAvailable = 1;
            dlg.Bolts = Bolts;

            if (this.cboBoltName.SelectedIndex != -1)
            {
                DataRowView dRow = this.cboBoltName.Items[this.cboBoltName.SelectedIndex] as DataRowView;
                dlg.BoltName = dRow[this.cboBoltName.SelectedValuePath].ToString();
            }
            else
            {
                dlg.BoltName = "";
            }

            if (dlg.DoModal() == CopyFrom.IDOK)
            {
                string BoltName = "";

                if (dlg.cboBoltName.SelectedIndex != -1)
                {
                    DataRowView dRow = dlg.cboBoltName.Items[dlg.cboBoltName.SelectedIndex] as DataRowView;
                    BoltName = dRow[dlg.cboBoltName.SelectedValuePath].ToString();
                }

                string BoltGrade = "";

                if (dlg.cboBoltGrade.SelectedIndex != -1)
                {
                    DataRowView dRow = dlg.cboBoltGrade.Items[dlg.cboBoltGrade.SelectedIndex] as DataRowView;
                    BoltGrade = dRow[dlg.cboBoltGrade.SelectedValuePath].ToString();
                }

                // The diameter stays -1 for both source and target in a grade copy.
                double BoltDiameter = -1;
                string BoltShape = "";

                bool bShowMessage = false;

                if (BoltName == "")
                {
                    string sWarn = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
                    string sCaption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                    MTMessageBox.Show(sWarn, sCaption, MessageBoxImage.Error);
                    bShowMessage = true;
                }
                else if (BoltGrade == "")
                {
                    string sWarn = OleDbReader.ReadPrompt(sINVALIDGRADE, OleDbReader.PromptClass.MTControl);
                    string sCaption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
                    MTMessageBox.Show(sWarn, sCaption, MessageBoxImage.Error);
                    bShowMessage = true;
                }

                if (bShowMessage == false)
                {

                    string BoltNameTo = "";

                    // The target name is resolved the same way as in the diameter copy.
                    if (IsNewBolt)
                    {
                        BoltNameTo = this.cboBoltName.Text.ToString();
                    }
                    else
                    {
                        BoltNameTo = this.cboBoltName.SelectedValue.ToString();
                    }

                    string BoltGradeTo = "";
                    if (this.cboBoltGrade.SelectedIndex != -1)
                    {
                        BoltGradeTo = this.cboBoltGrade.SelectedValue.ToString();
                    }

                    double BoltDiameterTo = -1;
                    string BoltShapeTo = "";

                    CopyFromOther(BoltName, BoltGrade, BoltDiameter, BoltShape, BoltNameTo, BoltGradeTo, BoltDiameterTo, BoltShapeTo);
            }
          }
        }


    }
}
