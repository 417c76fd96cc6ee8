/*
 * Copies an existing bolt set into the bolt being edited in WindowBE. btnCopySet_Click fills a
 * CopyFrom dialog with prompt texts. It checks the chosen source name, grade, diameter and set in
 * that order. It then reads the target values from the window's own combo boxes and calls
 * CopyFromOther. CopyFromOther clones the matching Bolts and BoltSettings rows with the target
 * values put in, copies grips and holes, saves both tables, registers the bolt and reloads the
 * view. Two drag handlers resize the left panel.
 */
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ASRepository;

namespace ManagementTools
{
    public partial class WindowBE : UserControl
    {
			private void btnCopySet_Click(object sender, RoutedEventArgs e)
			{
				CopyFrom dlgFrom = new CopyFrom();

				string grade = OleDbReader.ReadPrompt(sGRADE, OleDbReader.PromptClass.MTControl);
				// The type prompt is read but its text is not used.
				OleDbReader.ReadPrompt(sTYPE, OleDbReader.PromptClass.MTControl);
				string diameter = OleDbReader.ReadPrompt(sDIAMETER, OleDbReader.PromptClass.MTControl);
				string copyfrom = OleDbReader.ReadPrompt(sCOPYFROM, OleDbReader.PromptClass.MTControl);

				dlgFrom.Owner = Application.Current.MainWindow;
				dlgFrom.Title = copyfrom;
				dlgFrom.lblBoltName.Content = OleDbReader.ReadPrompt(sANCHORNAME, OleDbReader.PromptClass.MTControl);
				dlgFrom.lblBoltGrade.Content = grade;
				dlgFrom.lblBoltDiameter.Content = diameter;
				dlgFrom.lblSets.Content = OleDbReader.ReadPrompt(sBOLTASSEMBLY, OleDbReader.PromptClass.MTControl);
				dlgFrom.buttonCancel.Content = OleDbReader.ReadPrompt(sCANCEL, OleDbReader.PromptClass.MTControl);
				dlgFrom.buttonOK.Content = OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);
				dlgFrom.levelAvailable = 3;  //AR def only available for copy from
				dlgFrom.Bolts = Bolts;  //Ensure this is only used during Copy! as would normally be used for display only.

				// Preselects the bolt currently chosen in this window; with nothing selected the
				// dialog gets an empty name.
				if (cboBoltName.SelectedIndex != -1)
				{
					DataRowView view = cboBoltName.Items[cboBoltName.SelectedIndex] as DataRowView;
					dlgFrom.BoltName = view[cboBoltName.SelectedValuePath].ToString();
				}
				else
				{
					dlgFrom.BoltName = "";
				}
				if (dlgFrom.DoModal() == CopyFrom.IDOK)
				{

					// Each source value comes from the selected row's SelectedValuePath column. An
					// unselected combo leaves "" or -1, which the checks below reject.
					string anchorName = "";
					if(dlgFrom.cboBoltName.SelectedIndex !=-1)
					{
						DataRowView view = dlgFrom.cboBoltName.Items[dlgFrom.cboBoltName.SelectedIndex] as DataRowView;
						anchorName = view[dlgFrom.cboBoltName.SelectedValuePath].ToString();
					}
					
					string anchorGrade = "";
					if(dlgFrom.cboBoltGrade.SelectedIndex !=-1)
					{
						DataRowView view = dlgFrom.cboBoltGrade.Items[dlgFrom.cboBoltGrade.SelectedIndex] as DataRowView;
						anchorGrade = view[dlgFrom.cboBoltGrade.SelectedValuePath].ToString();
					}
					
					double anchorDiameter = -1;
					if(dlgFrom.cboBoltDiameter.SelectedIndex !=-1)
					{
						DataRowView view = dlgFrom.cboBoltDiameter.Items[dlgFrom.cboBoltDiameter.SelectedIndex] as DataRowView;
						anchorDiameter = Utilities.ConvertToDouble(view[dlgFrom.cboBoltDiameter.SelectedValuePath]);
					}
					
					string anchorSet = "";
					if(dlgFrom.cboSetName.SelectedIndex !=-1)
					{
						DataRowView view = dlgFrom.cboSetName.Items[dlgFrom.cboSetName.SelectedIndex] as DataRowView;
						anchorSet = view[dlgFrom.cboSetName.SelectedValuePath].ToString();
					}
					bool haserror = false;
					
					// The else-if chain reports only the first missing field, so the user sees one
					// error per attempt and nothing is copied.
					if (anchorName == "")
					{
						string message = OleDbReader.ReadPrompt(sINVALIDNAME, OleDbReader.PromptClass.MTControl);
						string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
						MTMessageBox.Show(message, caption, MessageBoxImage.Error);
						haserror = true;
					}
					else
						if (anchorGrade == "")
					{
						string message = OleDbReader.ReadPrompt(sINVALIDGRADE, OleDbReader.PromptClass.MTControl);
						string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
						MTMessageBox.Show(message, caption, MessageBoxImage.Error);
						haserror = true;
					}
					else
						if (anchorDiameter < 0)
					{
						string message = OleDbReader.ReadPrompt(sINVALIDDIAMETER, OleDbReader.PromptClass.MTControl);
						string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
						MTMessageBox.Show(message, caption, MessageBoxImage.Error);
						haserror = true;
					}
					else
						if (anchorSet == "")
					{
						string message = OleDbReader.ReadPrompt(sINVALIDSET, OleDbReader.PromptClass.MTControl);
						string caption = OleDbReader.ReadPrompt(sERROR, OleDbReader.PromptClass.MTControl);
						MTMessageBox.Show(message, caption, MessageBoxImage.Error);
						haserror = true;
					}
								
					if (!haserror)
					{
						string name = "";
						// A new bolt is not yet in the combo's list, so its typed text is used;
						// otherwise the selected value is used.
						if(IsNewBolt)
						{
						name =  cboBoltName.Text.ToString();
						}
						else
						{
						name = cboBoltName.SelectedValue.ToString();
						}

						// An unselected grade, diameter or set leaves "" or -1 here, and
						// CopyFromOther then keeps the source row's value for that field.
						string material = "";
						if (cboBoltGrade.SelectedIndex != -1)
						{
							material = cboBoltGrade.SelectedValue.ToString();
						}

						double bdiameter = -1;
						if (cboBoltDiameter.SelectedIndex != -1)
						{
							bdiameter = Utilities.ConvertToDouble(cboBoltDiameter.SelectedValue);
						}

						string setName = "";
						if (cboSetName.SelectedIndex != -1)
						{
							setName = cboSetName.SelectedValue.ToString();
						}

						CopyFromOther(anchorName, anchorGrade, anchorDiameter, anchorSet, name, material, bdiameter, setName);
					}
				}
			}

			private void CopyFromOther(string copyFromName, string copyFromGrade, double copyFromDiameter, string copyFromSet, string name, string material, double diameter, string setName)
			{
				// Every row of the source set is cloned by copying its ItemArray. The bolt
				// standard is always renamed, while grade, diameter and set are replaced only when
				// a target value was given.
				string filter = astBase.GetSetOfBoltsFilterCriteria(copyFromName, copyFromGrade, copyFromDiameter, copyFromSet);
				foreach (DataRow origRow in Bolts.Select(filter))
				{
					DataRow newRow = Bolts.NewRow();
					newRow.ItemArray = origRow.ItemArray;
					astBase.ModifyBoltStandard(newRow, name);
					if (material != "")
					{
						astBase.ModifyBoltGrade(newRow, material);
					}

					if (diameter != -1)
					{
						astBase.ModifyBoltDiameter(newRow, diameter);
					}

					if (setName != "")
					{
						astBase.ModifyBoltSet(newRow, setName);
					}

					// If Add throws, that cloned row is dropped and copying goes on with the next
					// one.
					try
					{
						Bolts.Rows.Add(newRow);
					}
					catch
					{
						// should not happen!
					}
				}

				// The settings filter takes no set, and settings rows never get the set name, so
				// all settings for the source name, grade and diameter are copied.
				filter = astBase.GetSetBoltsFilterCriteria(copyFromName, copyFromGrade, copyFromDiameter);
				foreach (DataRow origRow in BoltSettings.Select(filter))
				{
					DataRow newRow = BoltSettings.NewRow();
					astBase.CopySetBoltsRow(newRow, origRow);
					astBase.ModifyBoltStandard(newRow, name);
					if (material != "")
					{
						astBase.ModifyBoltGrade(newRow, material);
					}

					if (diameter != -1)
					{
						astBase.ModifyBoltDiameter(newRow, diameter);
					}

					try
					{
						BoltSettings.Rows.Add(newRow);
					}
					catch
					{
						// should not happen!
					}
				}

				// Grips and holes are duplicated before the two tables are saved.
				astBase.dupeAndSaveGripsAndHoles(copyFromName, copyFromGrade, copyFromDiameter, copyFromSet, name, material, diameter, setName);

				astBase.SaveSetOfBoltsTable(Bolts);
				astBase.SaveSetBoltsTable(BoltSettings);
				string boltset = "";
				// The standard set comes from the source bolt's record and stays empty when that
				// bolt has no record.
				DataTable boltrecord = astBase.GetBoltFromStandard(copyFromName);
				if (boltrecord.Rows.Count > 0) { boltset = boltrecord.Rows[0]["StandardSet"].ToString(); }
				astBase.AddBoltToStandard(name, author, (bool)chkAutoLength.IsChecked, boltset);
				// The bolt is no longer treated as new. Settings are converted again for the
				// current units, then the bolts and the name list are reloaded with the new name
				// selected.
				IsNewBolt = false;
				BoltSettingsConv = astBase.GetConvertedSetBoltsTable(MTUnits.Instance.Units);

				LoadBolts();

				loadBoltNames(name);

			}

				private void ResizeColumns_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
				{
					double yadjust = e.HorizontalChange;
					// The horizontal drag change is added to the panel width, but a move that
					// would bring the width to zero or below is ignored. For example, width 10
					// with a change of -12 is dropped.
					if ((LeftPanel.Width + yadjust) <= 0)
					{
						return;
					}

					LeftPanel.Width += yadjust;
				}

				private void ResizeColumns_DragEnter(object sender, DragEventArgs e)
				{
					// Captures the mouse to this control when a drag enters it.
					CaptureMouse();
				}
    }
}
