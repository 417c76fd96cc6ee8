/*
 * Exports and imports the anchor editor's database, fills the anchor and washer/nut combo boxes
 * through cascading filters, shows hole settings, and resizes the left panel. Export writes into
 * the chosen file, first creating it from an embedded template resource when it does not exist,
 * then has astBase export the selected anchor, either whole or narrowed by grade and diameter.
 * Import migrates old .mdb files, copies the chosen file, imports it through astBase, then rereads
 * the cached tables before the combo boxes are repopulated. Each toggle handler filters a shared
 * cached table's DefaultView with criteria from astBase, copies the matching rows, clears the
 * filter, binds the narrowed values, and restores the earlier selection when rebinding dropped it.
 * Anchor filters cascade name, grade, diameter, then set; washer/nut filters cascade type, grade,
 * then diameter.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Microsoft.VisualBasic;
using System.Windows.Media;
using ASRepository.Migration;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace ManagementTools
{
  public partial class WindowAE : UserControl
  {

    #region "Sauvegardes et import/export"

    /// <summary>
    /// 
    /// </summary>
    private void saveExportDB(bool full)
    {
      // Any exception is logged and the cursor is set back to the arrow, so a failure after the
      // wait cursor is shown does not leave it stuck.
      try
      {
        // Export only runs for an anchor that is not new; when IsNewAnchor is true an error
        // message box is shown instead and nothing is written.
        if (IsNewAnchor == false)
        {
          //Crée le fichier (Wizard)
          string ext = ASRepository.DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();

          // The filter lists only the active database's own extension, so with an extension "ext"
          // the dialog filter is "Database File (.ext)|*.ext".
          Microsoft.Win32.SaveFileDialog SaveFileDialog = new Microsoft.Win32.SaveFileDialog();
          SaveFileDialog.Filter = string.Format("Database File (.{0})|*.{0}", new object[] {
                    ext
                });
          SaveFileDialog.Title = OleDbReader.ReadPrompt(this.sEXPORTFILE, OleDbReader.PromptClass.MTControl);
          // The dialog result is not read; a cancelled dialog is detected below by the empty
          // FileName.
          SaveFileDialog.ShowDialog();

          if (SaveFileDialog.FileName != "")
          {
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
            FileInfo fi = new FileInfo(SaveFileDialog.FileName);
            // A file that does not exist yet is first created from the embedded template; an
            // existing file is left in place and passed straight to the export.
            if (File.Exists(SaveFileDialog.FileName) == false)
            {
              // The template resource name is "ManagementTools.Export." plus the database
              // extension; if no such resource exists the stream is null, no file is created and
              // the export still runs against the chosen path.
              Stream fstream = GetType().Module.Assembly.GetManifestResourceStream("ManagementTools.Export." + ext);
              if (fstream != null)
              {
                BinaryReader br = new BinaryReader(fstream);
                // CreateNew throws if the file appears between the existence check and this call;
                // the outer catch logs it.
                FileStream newdb = new FileStream(fi.FullName, FileMode.CreateNew);
                BinaryWriter bw = new BinaryWriter(newdb);
                // Copies in 32-byte blocks until the position reaches the length; the last
                // ReadBytes returns only what is left, so a 100-byte resource is written as 32,
                // 32, 32 and 4 bytes.
                while (br.BaseStream.Position < br.BaseStream.Length)
                {
                  bw.Write(br.ReadBytes(32));
                }
                // The writer is flushed and every stream closed before ExportAnchorEditorAnchor
                // uses the path, so the template is complete on disk and the file is no longer
                // held open.
                bw.Flush();
                bw.Close();
                br.Close();
                newdb.Close();
              }
            }

            // A full export passes only the anchor name, with empty grade and set and a diameter
            // of 0.0; a partial export also passes the selected grade and diameter.
            if (full == true)
            {
              string sln = "";
              // An anchor name must be selected; with no selection SelectedValue is null, ToString
              // throws and the catch logs it without exporting.
              sln = cboAnchorName.SelectedValue.ToString();
              astBase.ExportAnchorEditorAnchor(SaveFileDialog.FileName, sln, "", 0.0, "");
            }
            else
            {
              string sln = "";
              sln = cboAnchorName.SelectedValue.ToString();
              string sgr = "";
              if (cboAnchorGrade.SelectedIndex != -1)
              {
                sgr = cboAnchorGrade.SelectedValue.ToString();
              }
              if (cboSetName.SelectedIndex != -1)
              {
                string sst = cboSetName.SelectedValue.ToString();
              }
              // With no diameter selected -1 is passed, and with no grade selected an empty
              // string, so only the selected parts narrow the export.
              double dbl = -1;
              if (cboAnchorDiameter.SelectedIndex != -1)
              {
                dbl = Utilities.ConvertToDouble(cboAnchorDiameter.SelectedValue);
              }
              astBase.ExportAnchorEditorAnchor(SaveFileDialog.FileName, sln, sgr, dbl, "");
            }
            // The cursor is reset only on this path; a cancelled dialog never switched to the wait
            // cursor.
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
          }
        }
        else
        {
          Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
          // Caption and title come from the prompts keyed by sSAVE and sERROR.
          string MessageBoxCaption = OleDbReader.ReadPrompt(this.sSAVE, OleDbReader.PromptClass.MTControl);
          string MessageBoxTitle = OleDbReader.ReadPrompt(this.sERROR, OleDbReader.PromptClass.MTControl);
          MTMessageBox.Show(MessageBoxCaption, MessageBoxTitle, MessageBoxImage.Error);

        }
      }
      catch (Exception ex)
      {
        Utilities.LogException(ex);
        Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
      }
    }

    /// <summary>
    /// 
    /// </summary>
    private void openExportDB()
    {
      // The finally block calls CleanupSQLUpgradedDatabases on every exit: after a cancelled
      // dialog, after a successful import and after a logged exception.
      try
      {
        string ext = ASRepository.DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();
        // The local sDBFILES hides the field of the same name; the field supplies the prompt key
        // and the local holds the text read for it.
        string sREMPLACE = this.sDBFILES;
        string sDBFILES = OleDbReader.ReadPrompt(sREMPLACE, OleDbReader.PromptClass.MTControl);
        Microsoft.Win32.OpenFileDialog OpenFileDialog = new Microsoft.Win32.OpenFileDialog();
        // One filter entry matches both the current extension and the legacy "mdb", e.g. "Label
        // (*.ext;*.mdb)|*.ext;*.mdb".
        OpenFileDialog.Filter = string.Format("{0} (*.{1};*.{2})|*.{1};*.{2}", sDBFILES, ext, "mdb");
        OpenFileDialog.Title = OleDbReader.ReadPrompt(this.sIMPORTFILE, OleDbReader.PromptClass.MTControl);
        OpenFileDialog.ShowDialog();

        if (OpenFileDialog.FileName != "")
        {
          Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

          // Migrate old database format
          if (System.IO.Path.GetExtension(OpenFileDialog.FileName).EndsWith("mdb"))
          {
            // An .mdb file is replaced by the path MigrateMdb returns, and every later step works
            // on that migrated file.
            OpenFileDialog.FileName = ASRepository.Migration.DatabaseMigration.MigrateMdb(OpenFileDialog.FileName, false);
          }

          FileInfo fi = new FileInfo(OpenFileDialog.FileName);
          // If the file at the resulting path does not exist nothing is imported; only the cursor
          // is reset.
          if (File.Exists(OpenFileDialog.FileName))
          {
            // The import reads the copy returned by CreateFileCopy, not the path the user picked.
            OpenFileDialog.FileName = ASRepository.Migration.DatabaseMigration.CreateFileCopy(OpenFileDialog.FileName);

            astBase.ImportAnchorEditorAnchor(OpenFileDialog.FileName);


            // After the import every cached table is read again from astBase, so the loaders below
            // see the imported rows; the converted anchor definitions use the current units.
            NutsWashersTable = astBase.GetSetNutsBoltsTable();
            NutsWashersSources = astBase.GetSourcesTable();
            NutsWashersDiameters = astBase.GetDiametersTable();
            NutsWashersGrades = astBase.GetGradeTable();

            AnchorNames = astBase.GetAnchorsNameTable();
            AnchorDefinitions = astBase.GetAnchorsDefinitionTable();
            AnchorDefinitionsConv = astBase.GetConvertedAnchorsDefinitionTable(MTUnits.Instance.Units);

            Sets = astBase.GetSetsTable();

            // The combo loaders run only after the cached tables have been replaced; called
            // earlier they would bind the data from before the import.
            LoadAnchors();
            LoadGrade(cboWNGrade);
            LoadGrade(cboAnchorGrade);
            LoadDiameters(cboAnchorDiameter);
            LoadDiameters(cboWNDiameter);
            LoadSources(cboWNSource);
            LoadSources(cboAnchorSource);
            LoadSets(cboSetName);

            // Anchor details are reloaded only when the anchor combo still has a selection after
            // reloading.
            if (cboAnchorName.SelectedValue != null)
            {
              loadAnchorNames(cboAnchorName.SelectedValue.ToString());
            }

          }
          Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        return;
      }
      catch (Exception ex)
      {
        Utilities.LogException(ex);
        Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
      }
      finally
      {
        ASRepository.Migration.DatabaseMigration.CleanupSQLUpgradedDatabases();
      }
    }
    #endregion

    #region "Anchor Name"

    /// <summary>
    /// 
    /// </summary>
    private void LoadAnchorFilteredGrade(DataTable table)
    {
      // The true flag selects the anchor variant of GetFilteredGrades; the washer/nut loader
      // passes false. GetList on the DataTable yields its default view for binding.
      DataTable tableFiltered = astBase.GetFilteredGrades(table, true);
      cboAnchorGrade.ItemsSource = ((System.ComponentModel.IListSource)tableFiltered).GetList();
    }

    /// <summary>
    /// 
    /// </summary>

    private void tbAnchorGrade_Checked(object sender, RoutedEventArgs e)
    {
      //add cbo grade values
      if (IsNewAnchor == false)
      {
        // Without a selected anchor name nothing is filtered and the grade list is left as it was.
        if (cboAnchorName.SelectedIndex != -1)
        {
          // The current grade is saved so it can be restored if rebinding clears the selection.
          string savedGradeValue = "";
          if (cboAnchorGrade.SelectedIndex != -1)
          {
            savedGradeValue = cboAnchorGrade.SelectedValue.ToString();
          }

          DataTable dtanchor = AnchorNames;
          // The name is read from the selected DataRowView's column named by SelectedValuePath,
          // the same column that SelectedValue uses.
          string strAnchorName = (cboAnchorName.Items[cboAnchorName.SelectedIndex] as System.Data.DataRowView)[cboAnchorName.SelectedValuePath].ToString();
          // Only the name narrows the rows; empty grade, -1 diameter and empty set leave the other
          // criteria open.
          dtanchor.DefaultView.RowFilter = astBase.GetAnchorsNameFilterCriteria(strAnchorName, "", -1, "");

          // ToTable copies the matching rows into a new table, so the filter can be cleared on the
          // shared AnchorNames right away.
          DataTable tableFiltered = dtanchor.DefaultView.ToTable();
          // AnchorNames is shared by the other handlers; clearing the filter keeps their later
          // reads of its DefaultView unfiltered.
          dtanchor.DefaultView.RowFilter = "";

          if (tableFiltered.Rows.Count > 0)
          {
            LoadAnchorFilteredGrade(tableFiltered);

            // Setting SelectedValue to the saved grade reselects it when it is among the filtered
            // grades; if it is not, or was empty, nothing is selected.
            if (cboAnchorGrade.SelectedIndex == -1)
            {
              cboAnchorGrade.SelectedValue = savedGradeValue;
            }
          }
          else
          {
            // No matching rows leaves the grade combo empty rather than showing grades the anchor
            // does not have.
            cboAnchorGrade.ItemsSource = null;
          }

        }
      }
      else
      {
        // A new anchor has no stored rows to filter, so the grade list is cleared.
        cboAnchorGrade.ItemsSource = null;
      }

    }

    private void tbAnchorGrade_Unchecked(object sender, RoutedEventArgs e)
    {
      //add cbo grade values
      string savedGradeValue = "";

      if (cboAnchorGrade.SelectedIndex != -1)
      {
        savedGradeValue = cboAnchorGrade.SelectedValue.ToString();
      }

      // Unchecking restores the full grade list, and the saved grade is reselected if the
      // rebinding cleared it.
      LoadGrade(cboAnchorGrade);

      if (cboAnchorGrade.SelectedIndex == -1)
      {
        cboAnchorGrade.SelectedValue = savedGradeValue;
      }

    }
    #endregion

    #region "Anchor Diameter"
    /// <summary>
    /// Binds the diameters of the given rows to the anchor diameter combo, each row also carrying a
    /// text form of its value in the current distance unit.
    /// </summary>
    private void LoadAnchorFilteredDiameter(DataTable table)
    {
      DataTable tableFiltered = astBase.GetFilteredDiameters(table);

      // A string column "Display" is added to the filtered table, and each row gets its raw
      // diameter from the SelectedValuePath column formatted in the current distance unit, so the
      // raw number stays the selected value.
      if (tableFiltered != null)
      {
        string srcPath = cboAnchorDiameter.SelectedValuePath;
        DataColumn col = new DataColumn();
        col.DataType = System.Type.GetType("System.String");
        string colname = "Display";
        col.ColumnName = colname;
        tableFiltered.Columns.Add(col);
        foreach (DataRow dr in tableFiltered.Rows)
        {
          double val = Utilities.ConvertToDouble(dr[srcPath]);
          string stringvalue = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(val, false, false, false, false, ' ', false, false);
          dr[colname] = stringvalue;
        }
      }
      cboAnchorDiameter.ItemsSource = ((System.ComponentModel.IListSource)tableFiltered).GetList();
    }

    /// <summary>
    /// 
    /// </summary>
    private void tbAnchorDiameter_Checked(object sender, RoutedEventArgs e)
    {
      //add cbo grade values
      if (IsNewAnchor == false)
      {
        // Both an anchor name and a grade must be selected, because the filter below uses both.
        if (cboAnchorGrade.SelectedIndex != -1 && cboAnchorName.SelectedIndex != -1)
        {
          // With no diameter selected, 0.0 is what is restored after rebinding.
          double savedDiameterValue = 0.0;
          if (cboAnchorDiameter.SelectedIndex != -1)
          {
            savedDiameterValue = Utilities.ConvertToDouble(cboAnchorDiameter.SelectedValue);
          }

          DataTable dtanchor = AnchorNames;
          // This also reads cboAnchorName's selection, which is checked above to be set.
          string strAnchorName = (cboAnchorName.Items[cboAnchorName.SelectedIndex] as System.Data.DataRowView)[cboAnchorName.SelectedValuePath].ToString();
          string strAnchorGrade = (cboAnchorGrade.Items[cboAnchorGrade.SelectedIndex] as System.Data.DataRowView)[cboAnchorGrade.SelectedValuePath].ToString();
          // Name and grade narrow the rows; diameter -1 and an empty set leave those criteria
          // open.
          dtanchor.DefaultView.RowFilter = astBase.GetAnchorsNameFilterCriteria(strAnchorName, strAnchorGrade, -1, "");

          DataTable tableFiltered = dtanchor.DefaultView.ToTable();
          dtanchor.DefaultView.RowFilter = "";

          if (tableFiltered.Rows.Count > 0)
          {
            // The rebinding may drop the current selection, which is why the saved diameter is
            // reapplied below.
            LoadAnchorFilteredDiameter(tableFiltered);
            if (cboAnchorDiameter.SelectedIndex == -1)
            {
              cboAnchorDiameter.SelectedValue = savedDiameterValue;
            }

          }
          else
          {
            // No rows for this name and grade leaves the diameter combo empty.
            cboAnchorDiameter.ItemsSource = null;
          }

        }
      }
      else
      {
        cboAnchorDiameter.ItemsSource = null;
      }
    }

    private void tbAnchorDiameter_Unchecked(object sender, RoutedEventArgs e)
    {
      //add cbo grade values
      double savedDiameterValue = 0.0;
      if (cboAnchorDiameter.SelectedIndex != -1)
      {
        savedDiameterValue = Utilities.ConvertToDouble(cboAnchorDiameter.SelectedValue);
      }

      // Unchecking restores the full diameter list, and the saved diameter is reselected if it is
      // in it.
      LoadDiameters(cboAnchorDiameter);

      if (cboAnchorDiameter.SelectedIndex == -1)
      {
        cboAnchorDiameter.SelectedValue = savedDiameterValue;
      }
    }
    #endregion

    #region "Anchor Sets"
    private void LoadAnchorFilteredSet(DataTable table)
    {
      // The true flag selects the anchor variant of GetFilteredSets.
      DataTable tableFiltered = astBase.GetFilteredSets(table, true);
      cboSetName.ItemsSource = ((System.ComponentModel.IListSource)tableFiltered).GetList();
    }

    private void tbSet_Checked(object sender, RoutedEventArgs e)
    {
      //add cbo grade values
      if (IsNewAnchor == false)
      {
        // Only the diameter selection is checked here, yet the filter below also reads the
        // selected name and grade rows.
        if (cboAnchorDiameter.SelectedIndex != -1)
        {
          string savedSetValue = "";
          if (cboSetName.SelectedIndex != -1)
          {
            savedSetValue = cboSetName.SelectedValue.ToString();
          }

          DataTable dtanchor = AnchorNames;
          string strAnchorName = (cboAnchorName.Items[cboAnchorName.SelectedIndex] as System.Data.DataRowView)[cboAnchorName.SelectedValuePath].ToString();
          string strAnchorGrade = (cboAnchorGrade.Items[cboAnchorGrade.SelectedIndex] as System.Data.DataRowView)[cboAnchorGrade.SelectedValuePath].ToString();
          // The diameter comes from the selected row's value column, not from its display text, so
          // it matches the stored number.
          double diam = Utilities.ConvertToDouble((cboAnchorDiameter.Items[cboAnchorDiameter.SelectedIndex] as System.Data.DataRowView)[cboAnchorDiameter.SelectedValuePath]);
          // Name, grade and diameter all narrow the rows, so the set list shows only sets stored
          // for that exact combination.
          dtanchor.DefaultView.RowFilter = astBase.GetAnchorsNameFilterCriteria(strAnchorName, strAnchorGrade, diam, "");

          DataTable tableFiltered = dtanchor.DefaultView.ToTable();
          dtanchor.DefaultView.RowFilter = "";

          if (tableFiltered.Rows.Count > 0)
          {
            // After rebinding, the saved set is reapplied if the selection was lost.
            LoadAnchorFilteredSet(tableFiltered);
            if (cboSetName.SelectedIndex == -1)
            {
              cboSetName.SelectedValue = savedSetValue;
            }

          }
          else
          {
            // No rows for the combination leaves the set combo empty.
            cboSetName.ItemsSource = null;
          }

        }
      }
      else
      {
        cboSetName.ItemsSource = null;
      }
    }

    private void tbSet_Unchecked(object sender, RoutedEventArgs e)
    {
      //add cbo grade values
      string savedSetValue = "";

      if (cboSetName.SelectedIndex != -1)
      {
        savedSetValue = cboSetName.SelectedValue.ToString();
      }

      // Unchecking restores the full list of sets and reselects the saved set when it is present.
      LoadSets(cboSetName);

      if (cboSetName.SelectedIndex == -1)
      {
        cboSetName.SelectedValue = savedSetValue;
      }

    }


    #endregion

    #region "Washer/NUT"

    private void LoadWNFilteredGrade(DataTable table)
    {
      // The false flag selects the washer/nut variant of GetFilteredGrades, in contrast to the
      // anchor loader.
      DataTable tableFiltered = astBase.GetFilteredGrades(table, false);
      cboWNGrade.ItemsSource = ((System.ComponentModel.IListSource)tableFiltered).GetList();
    }

    /// <summary>
    /// 
    /// </summary>
    private void tbWNGrade_Checked(object sender, RoutedEventArgs e)
    {
      // Unlike the anchor handlers this does not depend on IsNewAnchor; only a selected washer/nut
      // type is required.
      if (cboWNTypes.SelectedIndex != -1)
      {
        string savedGradeValue = "";
        if (cboWNGrade.SelectedIndex != -1)
        {
          savedGradeValue = cboWNGrade.SelectedValue.ToString();
        }

        // NutsWashersTable is shared, so its DefaultView filter is cleared again right after
        // copying the matching rows.
        DataTable dtanchor = NutsWashersTable;
        string strWN = (cboWNTypes.Items[cboWNTypes.SelectedIndex] as System.Data.DataRowView)[cboWNTypes.SelectedValuePath].ToString();
        // Only the type narrows the rows; an empty grade and -1 diameter leave those criteria
        // open.
        dtanchor.DefaultView.RowFilter = astBase.GetSetNutsBoltsFilterCriteria(strWN, "", -1);

        DataTable tableFiltered = dtanchor.DefaultView.ToTable();
        dtanchor.DefaultView.RowFilter = "";

        if (tableFiltered.Rows.Count > 0)
        {
          LoadWNFilteredGrade(tableFiltered);
          if (cboWNGrade.SelectedIndex == -1)
          {
            cboWNGrade.SelectedValue = savedGradeValue;
          }
        }
        else
        {
          // No rows for the type leaves the grade combo empty.
          cboWNGrade.ItemsSource = null;
        }
      }
    }

    private void tbWNGrade_Unchecked(object sender, RoutedEventArgs e)
    {
      string savedGradeValue = "";

      if (cboWNGrade.SelectedIndex != -1)
      {
        savedGradeValue = cboWNGrade.SelectedValue.ToString();
      }

      // Unchecking restores the full grade list and reselects the saved grade when present.
      LoadGrade(cboWNGrade);

      if (cboWNGrade.SelectedIndex == -1)
      {
        cboWNGrade.SelectedValue = savedGradeValue;
      }
    }

    /// <summary>
    /// 
    /// </summary>
    private void LoadWNFilteredDiameter(DataTable table)
    {
      // Builds the same "Display" text column as the anchor diameter loader, then binds the result
      // to the washer/nut diameter combo.
      DataTable tableFiltered = astBase.GetFilteredDiameters(table);
      if (tableFiltered != null)
      {
        string srcPath = cboAnchorDiameter.SelectedValuePath;
        DataColumn col = new DataColumn();
        col.DataType = System.Type.GetType("System.String");
        string colname = "Display";
        col.ColumnName = colname;
        tableFiltered.Columns.Add(col);
        foreach (DataRow dr in tableFiltered.Rows)
        {
          double val = Utilities.ConvertToDouble(dr[srcPath]);
          string stringvalue = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(val, false, false, false, false, ' ', false, false);
          dr[colname] = stringvalue;
        }
      }
      // The bound list is the filtered table's default view, including the added display column.
      cboWNDiameter.ItemsSource = ((System.ComponentModel.IListSource)tableFiltered).GetList();
    }

    /// <summary>
    /// 
    /// </summary>
    private void tbWNDiameter_Checked(object sender, RoutedEventArgs e)
    {
      //add cbo grade values
      if (cboWNGrade.SelectedIndex != -1 && cboWNTypes.SelectedIndex != -1)
      {
        double savedDiameterValue = 0.0;
        if (cboWNDiameter.SelectedIndex != -1)
        {
          savedDiameterValue = Utilities.ConvertToDouble(cboWNDiameter.SelectedValue);
        }

        DataTable dtanchor = NutsWashersTable;
        // This relies on a WN type being selected, which is checked above.
        string strWN = (cboWNTypes.Items[cboWNTypes.SelectedIndex] as System.Data.DataRowView)[cboWNTypes.SelectedValuePath].ToString();
        string strWNGrade = (cboWNGrade.Items[cboWNGrade.SelectedIndex] as System.Data.DataRowView)[cboWNGrade.SelectedValuePath].ToString();
        // Type and grade narrow the rows; diameter -1 leaves it open.
        dtanchor.DefaultView.RowFilter = astBase.GetSetNutsBoltsFilterCriteria(strWN, strWNGrade, -1);

        DataTable tableFiltered = dtanchor.DefaultView.ToTable();
        dtanchor.DefaultView.RowFilter = "";

        if (tableFiltered.Rows.Count > 0)
        {
          // The saved diameter, 0.0 when none was selected, is reapplied if rebinding dropped the
          // selection.
          LoadWNFilteredDiameter(tableFiltered);
          if (cboWNDiameter.SelectedIndex == -1)
          {
            cboWNDiameter.SelectedValue = savedDiameterValue;
          }

        }
        else
        {
          // No rows for this type and grade leaves the diameter combo empty.
          cboWNDiameter.ItemsSource = null;
        }
      }

    }

    private void tbWNDiameter_Unchecked(object sender, RoutedEventArgs e)
    {
      //add cbo grade values
      double savedDiameterValue = 0.0;
      if (cboWNDiameter.SelectedIndex != -1)
      {
        savedDiameterValue = Utilities.ConvertToDouble(cboWNDiameter.SelectedValue);
      }

      // Unchecking restores the full washer/nut diameter list.
      LoadDiameters(cboWNDiameter);

      if (cboWNDiameter.SelectedIndex == -1)
      {
        cboWNDiameter.SelectedValue = savedDiameterValue;
      }

    }

    #endregion

    #region "Hole Settings"

    private void LoadHoleLocations()
    {
      string HoleLocationColumn, HoleLocationColumnAlias;
      // getHoleLocation returns the table together with the value column and the display column
      // through its out parameters; a null table leaves the combo unchanged.
      DataTable HoleLocations = astBase.getHoleLocation(out HoleLocationColumn, out HoleLocationColumnAlias);
      if (HoleLocations != null) {
        cboHoleLocation.ItemsSource = ((System.ComponentModel.IListSource)HoleLocations).GetList();
        cboHoleLocation.DisplayMemberPath = HoleLocationColumnAlias;
        cboHoleLocation.SelectedValuePath = HoleLocationColumn;
      }
    }

    private void LoadHoleTypes()
    {
      string HoleTypeColumn, HoleTypeColumnAlias;
      // Same pattern as the hole locations: value and display column names come back with the
      // table.
      DataTable holetypes = astBase.getHoleType(out HoleTypeColumn, out HoleTypeColumnAlias);
      if (holetypes != null) {
        cboHoleType.ItemsSource = ((System.ComponentModel.IListSource)holetypes).GetList();
        cboHoleType.DisplayMemberPath = HoleTypeColumnAlias;
        cboHoleType.SelectedValuePath = HoleTypeColumn;
      }
    }


    private void cboHoleType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (cboHoleType.SelectedIndex > -1)
      {
         // The type id is read from the selected row's value column and converted to int for the
         // switch.
         int typeid = Convert.ToInt32((cboHoleType.Items[cboHoleType.SelectedIndex] as System.Data.DataRowView)[cboHoleType.SelectedValuePath]);
        
        // Every optional field is shown first, and each case then hides the ones that do not
        // apply: round hides depth, angle and head diameter, thread hides angle and head diameter,
        // countersunk keeps all three.
        lblHoleDepth.Visibility = Visibility.Visible;
        txtHoleDepth.Visibility = Visibility.Visible;
        lblHoleAngle.Visibility = Visibility.Visible;
        txtHoleAngle.Visibility = Visibility.Visible;
        lblHoleHeadDiam.Visibility = Visibility.Visible;
        txtHoleHeadDiam.Visibility = Visibility.Visible;
        switch (typeid)
        {
            case 1: // round
                imgHoles.Source = (ImageSource)Application.Current.MainWindow.Resources["IMG_BE_ROUND"];
                lblHoleDepth.Visibility = Visibility.Hidden;
                txtHoleDepth.Visibility = Visibility.Hidden;
                lblHoleAngle.Visibility = Visibility.Hidden;
                txtHoleAngle.Visibility = Visibility.Hidden;
                lblHoleHeadDiam.Visibility = Visibility.Hidden;
                txtHoleHeadDiam.Visibility = Visibility.Hidden;
                break;

            case 5: // thread
                imgHoles.Source = (ImageSource)Application.Current.MainWindow.Resources["IMG_BE_THREAD"];
                lblHoleAngle.Visibility = Visibility.Hidden;
                txtHoleAngle.Visibility = Visibility.Hidden;
                lblHoleHeadDiam.Visibility = Visibility.Hidden;
                txtHoleHeadDiam.Visibility = Visibility.Hidden;
                break;

            case 6: // countersunk
                imgHoles.Source = (ImageSource)Application.Current.MainWindow.Resources["IMG_BE_COUNTERSUNK"];
                break;

            // Any other id keeps all fields visible and leaves the current image unchanged.
            default:
                break;
        }
      }
      else
      {
        // reset to round
        imgHoles.Source = (ImageSource)Application.Current.MainWindow.Resources["IMG_BE_ROUND"];
        // With no type selected the view falls back to the round image with all three optional
        // fields hidden.
        lblHoleDepth.Visibility = Visibility.Hidden;
        txtHoleDepth.Visibility = Visibility.Hidden;
        lblHoleAngle.Visibility = Visibility.Hidden;
        txtHoleAngle.Visibility = Visibility.Hidden;
        lblHoleHeadDiam.Visibility = Visibility.Hidden;
        txtHoleHeadDiam.Visibility = Visibility.Hidden;
        
      }

      // Marking the event handled stops this SelectionChanged from bubbling to handlers further up
      // the tree.
      e.Handled = true;
    }

    /// <summary>
    /// Fills the hole controls for the given anchor id; an id below zero, or a location of -1
    /// returned by astBase, means no settings and every field is cleared.
    /// </summary>
    private void LoadAnchorHoleSettings(int id)
    {
      if (id > -1)
      {
        int location;
        int type;
        double tolerance;
        double depth;
        double headDiam;
        double angle;
        astBase.getAnchorHoleSettings(id, out location, out type, out tolerance, out depth, out angle, out headDiam);
        if (location > -1)
        {
          // Combo selection is by value, so location and type must match values in the columns
          // bound by LoadHoleLocations and LoadHoleTypes.
          cboHoleLocation.SelectedValue = location;
          cboHoleType.SelectedValue = type;
          // Tolerance, depth and head diameter are formatted as distances, the angle with the
          // angle unit, all in the current units.
          txtHoleTolerance.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(tolerance, false, false, false, false, ' ', false, false);
          txtHoleDepth.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(depth, false, false, false, false, ' ', false, false);
          txtHoleHeadDiam.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kDistance).GetDisplayString(headDiam, false, false, false, false, ' ', false, false);
          txtHoleAngle.Text = MTUnits.Instance.Units.GetUnit(Unit.eUnitType.kAngle).GetDisplayString(angle, false, false, false, false, ' ', false, false);
        }
        else
        {
          // Stored settings without a location clear the controls, so values from a previously
          // shown anchor do not remain.
          cboHoleLocation.SelectedIndex = -1;
          cboHoleType.SelectedIndex = -1;
          txtHoleTolerance.Text = "";
          txtHoleDepth.Text = "";
          txtHoleHeadDiam.Text = "";
          txtHoleAngle.Text = "";

        }
      }
      else
      {
        cboHoleLocation.SelectedIndex = -1;
        cboHoleType.SelectedIndex = -1;
        txtHoleTolerance.Text = "";
        txtHoleDepth.Text = "";
        txtHoleHeadDiam.Text = "";
        txtHoleAngle.Text = "";

      }
    }

    #endregion

    #region resizeGrid
    private void ResizeColumns_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {

      // The horizontal change since the last event is added to the left panel's width.
      double xadjust = e.HorizontalChange;

      // A change that would bring the width to zero or below is ignored: a width of 120 with a
      // change of -130 is rejected, while -50 gives 70.
      if (LeftPanel.Width + xadjust <= 0) { return; }

      LeftPanel.Width += xadjust;

    }

    private void ResizeColumns_DragEnter(object sender, DragEventArgs e)
    {
      // The mouse is captured by this control when a drag enters it.
      this.CaptureMouse();
    }
    #endregion
  }
}
