/*
 * Imports bolt data from another database file and drives the cascading filters of the bolt, nut
 * and washer combo boxes, the hole settings and the bolt length grid. The import reloads every
 * cached table from astBase and then refills each combo from those tables. Each checked toggle
 * narrows one combo to the values found in rows that match the choices above it, using a filter on
 * a shared cached table. Its unchecked partner restores the full list. Both try to keep the user's
 * previous selection. The grid shows rows of BoltSettingsConv filtered by standard, material and
 * diameter, and its edit handler and ModifyBoltLengthGridValues write the current combo and text
 * box values back into those rows.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Microsoft.Win32;

namespace ManagementTools
{
	public partial class WindowBE : UserControl
	{
		#region Import / Export

		/// <summary>
		/// Lets the user pick a database file and imports its bolt data through astBase. It then
		/// re-reads every cached table before the Load calls run, because those calls populate the
		/// combos from the fields assigned here.
		/// </summary>
		private void openExportDB()
		{
			try
			{
				string ext = ASRepository.DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();

				string ssDBFILES = OleDbReader.ReadPrompt(sDBFILES, OleDbReader.PromptClass.MTControl);

				OpenFileDialog dlg = new OpenFileDialog();
				// The filter accepts both the current database extension and .mdb, so .mdb files
				// can be picked and are migrated below.
				dlg.Filter = string.Format("{0} (*.{1};*.mdb)|*.{1};*.mdb", ssDBFILES, ext);
				dlg.Title = OleDbReader.ReadPrompt(sIMPORTFILE, OleDbReader.PromptClass.MTControl);
				dlg.ShowDialog();
				// ShowDialog's result is not checked, so a cancelled dialog is detected only by
				// the empty FileName.
				if (dlg.FileName != "")
				{
					Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

					if (Path.GetExtension(dlg.FileName).EndsWith("mdb"))
					{
						// The .mdb file is replaced by the path MigrateMdb returns. If that path
						// does not exist, the File.Exists check below skips the import.
						dlg.FileName = ASRepository.Migration.DatabaseMigration.MigrateMdb(dlg.FileName, false);
					}

					if (File.Exists(dlg.FileName))
					{
						// The import reads the copy returned by CreateFileCopy rather than the
						// file the user selected.
						dlg.FileName = ASRepository.Migration.DatabaseMigration.CreateFileCopy(dlg.FileName);

						astBase.ImportBoltEditorBolts(dlg.FileName);
						NutsWashersTable = astBase.GetSetNutsBoltsTable();
						NutsWashersSources = astBase.GetSourcesTable();
						NutsWashersDiameters = astBase.GetDiametersTable();
						NutsWashersGrades = astBase.GetGradeTable();
						Bolts = astBase.GetSetOfBoltsTable();
						BoltSettings = astBase.GetSetBoltsTable();
						BoltSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);
						Sets = astBase.GetSetsTable();

						// The order matters: every table field above must be reassigned before
						// these loaders read them, or the combos would show the data from before
						// the import.
						LoadBolts();
						LoadDiameters(cboBoltDiameter);
						LoadDiameters(cboWNDiameter);
						LoadGrade(cboWNGrade);
						LoadGrade(cboBoltGrade);
						LoadSources(cboWNSource);
						LoadSources(cboBoltSource);
						LoadSets(cboSetName);
						LoadHoleLocations();
						LoadHoleTypes();

						// Bolt names are reloaded only when a selection survives the reload.
						// Otherwise SelectedValue would be null.
						if (cboBoltName.SelectedValue != null)
						{
							loadBoltNames(cboBoltName.SelectedValue.ToString());
						}
						Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
					}
				}
			}
			catch (Exception e)
			{
				// The exception is logged and the cursor restored, and the finally block below
				// still runs its cleanup.
				Utilities.LogException(e);
				Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
			}
			finally
			{
				// Ensures cleanup is attempted even if an exception occurs
				ASRepository.Migration.DatabaseMigration.CleanupSQLUpgradedDatabases();
			}
		}

		#endregion

		#region 2.1. Bolts

		/// <summary>
		/// Binds the bolt grade combo to the grades astBase derives from the filtered rows. GetList
		/// on a DataTable yields its DefaultView, which the combo can bind to.
		/// </summary>
		private void LoadBoltFilteredGrade(DataTable table)
		{
			DataTable grade = astBase.GetFilteredGrades(table, false);
			cboBoltGrade.ItemsSource = ((IListSource)grade).GetList();
		}

		/// <summary>
		/// Narrows the grade list to grades that occur in Bolts for the selected bolt name. A new
		/// bolt has no rows to match, so the list is emptied. Without a selected bolt name nothing
		/// changes.
		/// </summary>
		private void tbBoltGrade_Checked(object sender, RoutedEventArgs e)
		{
			if (IsNewBolt)
			{
				cboBoltGrade.ItemsSource = null;
				return;
			}

			if (cboBoltName.SelectedIndex == -1)
			{
				return;
			}

			// The current grade is saved because replacing ItemsSource drops the selection. It is
			// restored at the end if that grade is still offered.
			string sGrade = "";
			if (cboBoltGrade.SelectedIndex != -1)
			{
				sGrade = cboBoltGrade.SelectedValue.ToString();
			}
			var view = (DataRowView)cboBoltName.Items[cboBoltName.SelectedIndex];
			string sBolt = view[cboBoltName.SelectedValuePath].ToString();
			// Only the bolt name is supplied here. The grade, diameter and set criteria stay at ""
			// and -1, and the later toggles fill them in turn.
			var filterExpression = astBase.GetSetOfBoltsFilterCriteria(sBolt, "", -1, "");
			// The shared view filter is set only long enough for ToTable to copy the matching
			// rows. It is then cleared so the table's default view is unfiltered again for other
			// code.
			Bolts.DefaultView.RowFilter = filterExpression;
			var filtereditems = Bolts.DefaultView.ToTable();
			Bolts.DefaultView.RowFilter = "";
			// No matching rows leaves the grade combo empty instead of showing stale values.
			if (filtereditems.Rows.Count <= 0)
			{
				cboBoltGrade.ItemsSource = null;
				return;
			}

			LoadBoltFilteredGrade(filtereditems);
			if (cboBoltGrade.SelectedIndex == -1)
			{
				// If the saved grade is not in the narrowed list, SelectedValue finds no match and
				// nothing stays selected.
				cboBoltGrade.SelectedValue = sGrade;
			}
		}

		/// <summary>
		/// Restores the full grade list through LoadGrade and keeps the prior grade when it is
		/// still present.
		/// </summary>
		private void tbBoltGrade_Unchecked(object sender, RoutedEventArgs e)
		{
			string sGrade = "";
			if (cboBoltGrade.SelectedIndex != -1)
			{
				sGrade = cboBoltGrade.SelectedValue.ToString();
			}
			LoadGrade(cboBoltGrade);
			if (cboBoltGrade.SelectedIndex == -1)
			{
				cboBoltGrade.SelectedValue = sGrade;
			}
		}

		/// <summary>
		/// Adds a "Display" string column holding each diameter formatted in the active distance
		/// unit. The numeric value in the column named by the combo's SelectedValuePath stays the
		/// key used for selection and filtering.
		/// </summary>
		private void LoadBoltFilteredDiameter(DataTable table)
		{
			var diameters = astBase.GetFilteredDiameters(table);
			if (diameters != null)
			{
				string diametervaluepath = cboBoltDiameter.SelectedValuePath;

				DataColumn valuecol = new DataColumn();
				valuecol.DataType = System.Type.GetType("System.String");
				string display = "Display";
				valuecol.ColumnName = display;
				diameters.Columns.Add(valuecol);
				foreach (DataRow dr in diameters.Rows)
				{
					double dblKey = Utilities.ConvertToDouble(dr[diametervaluepath]);
					string sDisplay = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDisplayString(dblKey, false, false, false, false, ' ', false, false);
					dr[display] = sDisplay;
				}
			}
			cboBoltDiameter.ItemsSource = ((IListSource)diameters).GetList();
		}

		/// <summary>
		/// Narrows diameters to Bolts rows matching both the selected bolt name and grade. It needs
		/// a grade selection, and it reads the bolt name's selected index directly.
		/// </summary>
		private void tbBoltDiameter_Checked(object sender, RoutedEventArgs e)
		{
			if (IsNewBolt)
			{
				cboBoltDiameter.ItemsSource = null;
				return;
			}

			if (cboBoltGrade.SelectedIndex == -1)
			{
				return;
			}

			// When no diameter is selected, 0 is saved. Restoring 0 selects only a row whose
			// diameter is 0.
			double dblDiameter = 0;
			if (cboBoltDiameter.SelectedIndex != -1)
			{
				dblDiameter = Utilities.ConvertToDouble(cboBoltDiameter.SelectedValue);
			}

			var boltsDataTable = Bolts;

			var boltRowView = (DataRowView)cboBoltName.Items[cboBoltName.SelectedIndex];
			string sBolt = boltRowView[cboBoltName.SelectedValuePath].ToString();
			var gradeRowView = (DataRowView)cboBoltGrade.Items[cboBoltGrade.SelectedIndex];
			string sGrade = gradeRowView[cboBoltGrade.SelectedValuePath].ToString();
			// The diameter criterion is still -1 here, so every diameter used by this bolt and
			// grade pair survives the filter.
			var filterExpression = astBase.GetSetOfBoltsFilterCriteria(sBolt, sGrade, -1, "");
			boltsDataTable.DefaultView.RowFilter = filterExpression;
			var filteredItems = boltsDataTable.DefaultView.ToTable();
			boltsDataTable.DefaultView.RowFilter = "";
			if (filteredItems.Rows.Count <= 0)
			{
				cboBoltDiameter.ItemsSource = null;
				return;
			}

			LoadBoltFilteredDiameter(filteredItems);
			if (cboBoltDiameter.SelectedIndex == -1)
			{
				cboBoltDiameter.SelectedValue = dblDiameter;
			}
		}

		private void tbBoltDiameter_Unchecked(object sender, RoutedEventArgs e)
		{
			double dblDiameter = 0;

			if (cboBoltDiameter.SelectedIndex != -1)
			{
				dblDiameter = Utilities.ConvertToDouble(cboBoltDiameter.SelectedValue);
			}

			LoadDiameters(cboBoltDiameter);
			if (cboBoltDiameter.SelectedIndex == -1)
			{
				cboBoltDiameter.SelectedValue = dblDiameter;
			}
		}

		/// <summary>
		/// Binds the set combo to the sets astBase extracts from the filtered rows.
		/// </summary>
		private void LoadBoltFilteredSet(DataTable table)
		{
			DataTable sets = astBase.GetFilteredSets(table, false);
			cboSetName.ItemsSource = ((IListSource)sets).GetList();
		}

		/// <summary>
		/// Narrows sets to those used by the chosen bolt name, grade and diameter. Unless all three
		/// combos have a selection, the list is left as it is.
		/// </summary>
		private void tbSet_Checked(object sender, RoutedEventArgs e)
		{
			if (IsNewBolt)
			{
				cboSetName.ItemsSource = null;
				return;
			}

			if (cboBoltDiameter.SelectedIndex != -1 && cboBoltName.SelectedIndex != -1 && cboBoltGrade.SelectedIndex != -1)
			{
				string sSet = "";
				if (cboSetName.SelectedIndex != -1)
				{
					sSet = cboSetName.SelectedValue.ToString();
				}

				var boltDataTable = Bolts;

				var boltRowView = (DataRowView)cboBoltName.Items[cboBoltName.SelectedIndex];
				string sBolt = boltRowView[cboBoltName.SelectedValuePath].ToString();
				var gradeRowView = (DataRowView)cboBoltGrade.Items[cboBoltGrade.SelectedIndex];
				string sGrade = gradeRowView[cboBoltGrade.SelectedValuePath].ToString();
				var diameterRowView = (DataRowView)cboBoltDiameter.Items[cboBoltDiameter.SelectedIndex];
				double dblDiameter = Utilities.ConvertToDouble(diameterRowView[cboBoltDiameter.SelectedValuePath]);
				// For example, with a bolt name, a grade and diameter 20 selected, only Bolts rows
				// with that combination remain, and the set combo lists just the sets found in
				// them.
				var filterExpression = astBase.GetSetOfBoltsFilterCriteria(sBolt, sGrade, dblDiameter, "");
				boltDataTable.DefaultView.RowFilter = filterExpression;
				var filteredItems = boltDataTable.DefaultView.ToTable();
				boltDataTable.DefaultView.RowFilter = "";
				if (filteredItems.Rows.Count <= 0)
				{
					cboSetName.ItemsSource = null;
					return;
				}

				LoadBoltFilteredSet(filteredItems);
				if (cboSetName.SelectedIndex == -1)
				{
					cboSetName.SelectedValue = sSet;
				}
			}
		}

		/// <summary>
		/// Restores the full set list and reselects the previous set when it is still present.
		/// </summary>
		private void tbSet_Unchecked(object sender, RoutedEventArgs e)
		{
			string sSet = "";
			if (cboSetName.SelectedIndex != -1)
			{
				sSet = cboSetName.SelectedValue.ToString();
			}
			LoadSets(cboSetName);
			if (cboSetName.SelectedIndex == -1)
			{
				cboSetName.SelectedValue = sSet;
			}
		}

		#endregion

		#region 2.2. Nuts & Washers

		/// <summary>
		/// Binds the nut and washer grade combo to the grades found in the filtered
		/// NutsWashersTable rows.
		/// </summary>
		private void LoadWNFilteredGrade(DataTable table)
		{
			DataTable grade = astBase.GetFilteredGrades(table, false);
			cboWNGrade.ItemsSource = ((IListSource)grade).GetList();
		}

		/// <summary>
		/// Same narrowing pattern as the bolt grade toggle, keyed on the selected nut or washer
		/// type. There is no new-bolt check here, and the toggle requires a type selection.
		/// </summary>
		private void tbWNGrade_Checked(object sender, RoutedEventArgs e)
		{
			if (cboWNTypes.SelectedIndex == -1)
			{
				return;
			}

			string sGrade = "";
			if (cboWNGrade.SelectedIndex != -1)
			{
				sGrade = cboWNGrade.SelectedValue.ToString();
			}

			var rowView = (DataRowView)cboWNTypes.Items[cboWNTypes.SelectedIndex];
			string sTypeGroup = rowView[cboWNTypes.SelectedValuePath].ToString();
			// Only the type group is given; grade "" and diameter -1 are passed as open criteria.
			var filterExpression = astBase.GetSetNutsBoltsFilterCriteria(sTypeGroup, "", -1);
			NutsWashersTable.DefaultView.RowFilter = filterExpression;
			var filteredItems = NutsWashersTable.DefaultView.ToTable();
			NutsWashersTable.DefaultView.RowFilter = "";
			if (filteredItems.Rows.Count <= 0)
			{
				cboWNGrade.ItemsSource = null;
				return;
			}

			LoadWNFilteredGrade(filteredItems);
			if (cboWNGrade.SelectedIndex == -1)
			{
				cboWNGrade.SelectedValue = sGrade;
			}
		}

		/// <summary>
		/// Refills the full grade list for nuts and washers and keeps the earlier grade where
		/// possible.
		/// </summary>
		private void tbWNGrade_Unchecked(object sender, RoutedEventArgs e)
		{
			string sGrade = "";
			if (cboWNGrade.SelectedIndex != -1)
			{
				sGrade = cboWNGrade.SelectedValue.ToString();
			}
			LoadGrade(cboWNGrade);
			if (cboWNGrade.SelectedIndex == -1)
			{
				cboWNGrade.SelectedValue = sGrade;
			}
		}

		/// <summary>
		/// Builds the same "Display" column as the bolt diameter loader, then binds the nut and
		/// washer diameter combo to the result.
		/// </summary>
		private void LoadWNFilteredDiameter(DataTable table)
		{
			var diameters = astBase.GetFilteredDiameters(table);
			if (diameters != null)
			{
				string diametervaluepath = cboBoltDiameter.SelectedValuePath;

				DataColumn valuecol = new DataColumn();
				valuecol.DataType = System.Type.GetType("System.String");
				string display = "Display";
				valuecol.ColumnName = display;
				diameters.Columns.Add(valuecol);
				foreach (DataRow dr in diameters.Rows)
				{
					double dblKey = Utilities.ConvertToDouble(dr[diametervaluepath]);
					string sDisplay = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDisplayString(dblKey, false, false, false, false, ' ', false, false);
					dr[display] = sDisplay;
				}
			}
			cboWNDiameter.ItemsSource = ((IListSource)diameters).GetList();
		}

		/// <summary>
		/// Diameters are narrowed by both type and grade, so both combos must have a selection
		/// first.
		/// </summary>
		private void tbWNDiameter_Checked(object sender, RoutedEventArgs e)
		{
			if (cboWNGrade.SelectedIndex == -1 || cboWNTypes.SelectedIndex == -1)
			{
				return;
			}

			double dblDiameter = 0;
			if (cboWNDiameter.SelectedIndex != -1)
			{
				dblDiameter = Utilities.ConvertToDouble(cboWNDiameter.SelectedValue);
			}

			var rowView = (DataRowView)cboWNTypes.Items[cboWNTypes.SelectedIndex];
			string sType = rowView[cboWNTypes.SelectedValuePath].ToString();
			var gradeRowView = (DataRowView)cboWNGrade.Items[cboWNGrade.SelectedIndex];
			string sGrade = gradeRowView[cboWNGrade.SelectedValuePath].ToString();
			var filterExpression = astBase.GetSetNutsBoltsFilterCriteria(sType, sGrade, -1);
			NutsWashersTable.DefaultView.RowFilter = filterExpression;
			var filteredItems = NutsWashersTable.DefaultView.ToTable();
			NutsWashersTable.DefaultView.RowFilter = "";
			if (filteredItems.Rows.Count <= 0)
			{
				cboWNDiameter.ItemsSource = null;
				return;
			}

			LoadWNFilteredDiameter(filteredItems);
			if (cboWNDiameter.SelectedIndex == -1)
			{
				cboWNDiameter.SelectedValue = dblDiameter;
			}
		}

		/// <summary>
		/// Restores every diameter through LoadDiameters and reselects the previous value if it is
		/// still listed.
		/// </summary>
		private void tbWNDiameter_Unchecked(object sender, RoutedEventArgs e)
		{
			double dblDiameter = 0;

			if (cboWNDiameter.SelectedIndex != -1)
			{
				dblDiameter = Utilities.ConvertToDouble(cboWNDiameter.SelectedValue);
			}

			LoadDiameters(cboWNDiameter);
			if (cboWNDiameter.SelectedIndex == -1)
			{
				cboWNDiameter.SelectedValue = dblDiameter;
			}
		}

		#endregion

		#region 3. Bolt Hole

		/// <summary>
		/// astBase returns the table together with its value and display column names, so the combo
		/// paths follow whatever it reports. A null table leaves the combo unchanged.
		/// </summary>
		private void LoadHoleLocations()
		{
			string valuePath, displayPath;
			var dt = astBase.getHoleLocation(out valuePath, out displayPath);
			if (dt != null)
			{
				cboHoleLocation.ItemsSource = ((IListSource)dt).GetList();
				cboHoleLocation.DisplayMemberPath = displayPath;
				cboHoleLocation.SelectedValuePath = valuePath;
			}
		}

		private void LoadHoleTypes()
		{
			string valuePath, displayPath;
			var dt = astBase.getHoleType(out valuePath, out displayPath);
			if (dt != null)
			{
				cboHoleType.ItemsSource = ((IListSource)dt).GetList();
				cboHoleType.DisplayMemberPath = displayPath;
				cboHoleType.SelectedValuePath = valuePath;
			}
		}

		/// <summary>
		/// Shows the stored hole settings for a standard, material, diameter and set. An empty
		/// standard clears every hole field.
		/// </summary>
		private void LoadBoltHoleSettings(string standard, string material, double diameter, string set)
		{
			if (standard == "")
			{
				cboHoleLocation.SelectedIndex = -1;
				cboHoleType.SelectedIndex = -1;
				txtHoleTolerance.Text = "";
				txtHoleDepth.Text = "";
				txtHoleHeadDiam.Text = "";
				txtHoleAngle.Text = "";
				return;
			}

			int intHoleLocation, intHoleType;
			double dblHoleTol, dblHoleDepth, dblHoleHeadDiam, dblHoleAngle;
			astBase.getHoleSettings(standard, material, diameter, set, out intHoleLocation, out intHoleType, out dblHoleTol, out dblHoleDepth, out dblHoleAngle, out dblHoleHeadDiam);
			// A location of -1 or less is treated as no stored settings and clears the fields the
			// same way as an empty standard.
			if (intHoleLocation > -1)
			{
				cboHoleLocation.SelectedValue = intHoleLocation;
				cboHoleType.SelectedValue = intHoleType;
				// Tolerance, depth and head diameter are formatted as distances, while the angle
				// below uses the angle unit.
				txtHoleTolerance.Text = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDisplayString(dblHoleTol, false, false, false, false, ' ', false, false);
				txtHoleDepth.Text = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDisplayString(dblHoleDepth, false, false, false, false, ' ', false, false);
				txtHoleHeadDiam.Text = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDisplayString(dblHoleHeadDiam, false, false, false, false, ' ', false, false);
				txtHoleAngle.Text = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTAngle).GetDisplayString(dblHoleAngle, false, false, false, false, ' ', false, false);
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

		#region 4. Bolt Lengths and Corner Conditions

		/// <summary>
		/// Fills the A, B and corners boxes for the given key, then rebuilds the bolt length grid.
		/// An empty standard clears the boxes, but the grid is still filtered using the empty
		/// standard.
		/// </summary>
		private void loadBoltSettings(string standard, string material, double diameter)
		{
			if (standard != "")
			{
				double a, b;
				int corners;

				astBase.GetSetBoltsParameters(standard, material, diameter, out a, out b, out corners);
				txtBoltsA.Text = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDisplayString(a, false, false, false, false, ' ', false, false);
				txtBoltsB.Text = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDisplayString(b, false, false, false, false, ' ', false, false);
				txtBoltsCorners.Text = corners.ToString();
			}
			else
			{
				txtBoltsA.Text = "";
				txtBoltsB.Text = "";
				txtBoltsCorners.Text = "";
			}

			ArrayList mycolumns;
			// GetSetBoltsColumns returns the binding paths and, through the out parameter, the
			// prompt keys for the headers. The two lists are paired by index, so elements needs an
			// entry for each entry of mycolumns.
			ArrayList elements = astBase.GetSetBoltsColumns(out mycolumns);

			// The grid is detached from its source before its columns are cleared and rebuilt
			// below.
			if (grdBoltLengths.ItemsSource != null)
			{
				grdBoltLengths.ItemsSource = null;
			}

			// Filter and sort are set on BoltSettingsConv's default view, which GetList returns.
			// The grid therefore shows only this key's rows, in the order astBase specifies.
			BoltSettingsConv.DefaultView.RowFilter = astBase.GetSetBoltsFilterCriteria(standard, material, diameter);
			BoltSettingsConv.DefaultView.Sort = astBase.GetSetBoltsSortColumn();
			grdBoltLengths.RowEditEnding += new EventHandler<DataGridRowEditEndingEventArgs>(this.grdBoltLengths_RowEditEnding);
			grdBoltLengths.CanUserAddRows = true;
			grdBoltLengths.CanUserDeleteRows = true;
			grdBoltLengths.Columns.Clear();
			for (int i = 0; i < mycolumns.Count; i++)
			{
				string header = OleDbReader.ReadPrompt(mycolumns[i].ToString(), OleDbReader.PromptClass.MTControl);
				grdBoltLengths.Columns.Add(new DataGridTextColumn
				{
					Header = header,
					Binding = new System.Windows.Data.Binding(elements[i].ToString())
				});
			}
			if (BoltSettingsConv != null)
			{
				grdBoltLengths.ItemsSource = ((IListSource)BoltSettingsConv).GetList();
			}
			else
			{
				grdBoltLengths.ItemsSource = null;
			}
		}

		/// <summary>
		/// A Cancel action is let through unchanged. On commit, a row whose first column is empty
		/// is given its key fields from the current combos and text boxes, so rows typed into the
		/// grid's new-row slot belong to the selected bolt, grade and diameter.
		/// </summary>
		private void grdBoltLengths_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
		{
			if (e.EditAction == DataGridEditAction.Cancel)
			{
				e.Cancel = false;
				return;
			}

			if (e.EditAction == DataGridEditAction.Commit)
			{
				DataRowView rowView = e.Row.DataContext as DataRowView;
				if (rowView != null)
				{
					DataRow dataRow = rowView.Row;
					// Rows that already have a first-column value are left to the grid's binding
					// and are not rewritten.
					if (dataRow[0].ToString() == "")
					{
						try
						{
							string sBolt;
							if (IsNewBolt)
							{
								// A new bolt has no selected value yet, so its name is taken from
								// the text typed into the combo.
								sBolt = cboBoltName.Text.ToString();
							}
							else
							{
								sBolt = cboBoltName.SelectedValue.ToString();
							}
							if (cboBoltGrade.SelectedIndex != -1)
							{
								string sGrade = cboBoltGrade.SelectedValue.ToString();

								if (cboBoltDiameter.SelectedIndex != -1)
								{
									var dblDiameter = Utilities.ConvertToDouble(cboBoltDiameter.SelectedValue);

									string sSource = "";
									if (cboBoltSource.SelectedIndex != -1)
									{
										sSource = cboBoltSource.SelectedValue.ToString();
									}

									// Empty A, B or corner boxes become 0. Non-numeric corner text
									// makes Convert.ToInt32 throw, and the catch below only logs
									// it, leaving the row unkeyed.
									double dblA = 0;
									if (txtBoltsA.Text != "")
									{
										dblA = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDoubleValue(txtBoltsA.Text);
									}
									double dblB = 0;
									if (txtBoltsB.Text != "")
									{
										dblB = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDoubleValue(txtBoltsB.Text);
									}
									int iCorners = 0;
									if (txtBoltsCorners.Text != "")
									{
										iCorners = Convert.ToInt32(txtBoltsCorners.Text);
									}

									astBase.ModifySetBoltsRow(dataRow, sBolt, sGrade, dblDiameter, dblA, dblB, iCorners, author, sSource, MTUnits.Instance.Units);

									// The filter is rebuilt from the keys just written so the new
									// row stays visible in the grid.
									BoltSettingsConv.DefaultView.RowFilter = astBase.GetSetBoltsFilterCriteria(sBolt, sGrade, dblDiameter);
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

		/// <summary>
		/// Writes the current A, B, corners and source values into every BoltSettingsConv row
		/// matching the selected bolt, grade and diameter. It does nothing unless a grade and a
		/// diameter are selected.
		/// </summary>
		private void ModifyBoltLengthGridValues()
		{
			try
			{
				string sBolt;
				if (IsNewBolt)
				{
					sBolt = cboBoltName.Text.ToString();
				}
				else
				{
					sBolt = cboBoltName.SelectedValue.ToString();
				}
				if (cboBoltGrade.SelectedIndex != -1)
				{
					string sGrade = cboBoltGrade.SelectedValue.ToString();

					if (cboBoltDiameter.SelectedIndex != -1)
					{
						var dblDiameter = Utilities.ConvertToDouble(cboBoltDiameter.SelectedValue);

						string sSource = "";
						if (cboBoltSource.SelectedIndex != -1)
						{
							sSource = cboBoltSource.SelectedValue.ToString();
						}

						double dblA = 0;
						if (txtBoltsA.Text != "")
						{
							dblA = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDoubleValue(txtBoltsA.Text);
						}
						double dblB = 0;
						if (txtBoltsB.Text != "")
						{
							dblB = MTUnits.Instance.Units.GetUnit(Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType.kUTDistance).GetDoubleValue(txtBoltsB.Text);
						}
						int iCorners = 0;
						if (txtBoltsCorners.Text != "")
						{
							iCorners = Convert.ToInt32(txtBoltsCorners.Text);
						}

						if (BoltSettingsConv != null)
						{
							string filterExpression = astBase.GetSetBoltsFilterCriteria(sBolt, sGrade, dblDiameter);
							// Select is used instead of the default view, so the grid's current
							// filter and sort are left untouched.
							DataRow[] bolts = BoltSettingsConv.Select(filterExpression);
							foreach (DataRow row in bolts)
							{
								// An empty string is passed where the row edit handler passes the
								// author field.
								astBase.ModifySetBoltsRow(row, sBolt, sGrade, dblDiameter, dblA, dblB, iCorners, "", sSource, MTUnits.Instance.Units);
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

		#endregion
	}
}
