/*
 * Lets the user choose which token a report control displays, working directly on the
 * ARControlWrapper passed to the constructor. On load, text controls are offered standard or
 * header tokens plus the template mapping items. Other controls are offered picture tokens. The
 * entry matching the control's current data field or role is preselected. Choosing an entry writes
 * role, data field and text into the wrapper at once. The OK handler then copies in formula or
 * user-text input and prefixes header data fields. The filter box rebuilds the list from
 * allTokens, a snapshot taken when loading ends.
 */
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace Autodesk.AdvanceSteel.AstBomReport
{
	public class frmFieldContent : Form
	{
		ASControls.ASStringEdit txtStringEdit1;
		/// <summary>
		/// The control being edited; the selection and OK handlers write Role, DataField and Text
		/// straight into it.
		/// </summary>
		ARControlWrapper _ctrl;
		/// <summary>
		/// In read-only mode OK and the expression editor stay disabled, even after filtering
		/// re-enables controls.
		/// </summary>
		bool _bReadOnly;
		/// <summary>
		/// Run names of every list entry, copied once after loading; the filter always rebuilds
		/// from this copy, not from the current list.
		/// </summary>
		List<string> allTokens = new List<string>();

		private System.ComponentModel.IContainer components = null;
		private ListBox TokenList;
		private Button btnOK;
		private Button btnCancel;
		private PictureBox pictureBox1;
		private TextBox textBox1;
		private TextBox txtFilter;
		private GroupBox groupBox1;
		private Label label1;

		public frmFieldContent(ARControlWrapper fldContent, bool bReadOnly)
		{
			InitializeComponent();
			Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
			LocalizeGui();
			_ctrl = fldContent;
			btnOK.Enabled = !bReadOnly;
			_bReadOnly = bReadOnly;

			// The expression editor is built here rather than in InitializeComponent. It sits at
			// the group box's left edge and starts disabled until a formula or user-text token is
			// chosen.
			txtStringEdit1 = new ASControls.ASStringEdit();
			txtStringEdit1.Name = "txtStringEdit1";
			txtStringEdit1.Visible = true;
			txtStringEdit1.Location = new Point(groupBox1.Location.X, 9);
			txtStringEdit1.Size = new Size(300, 20);
			this.Controls.Add(txtStringEdit1);
			txtStringEdit1.EnableControl(false);
		}

		private void LocalizeGui()
		{
			// Captions are read by numeric id from AstCrtlDb, replacing the designer text.
			this.Text =  AstCrtlDb.Instance.readGUI_PRP(27010);
			btnOK.Text = AstCrtlDb.Instance.readGUI_PRP(27005);
			btnCancel.Text = AstCrtlDb.Instance.readGUI_PRP(27006);
			label1.Text = AstCrtlDb.Instance.readGUI_PRP(35127) + ":";
			groupBox1.Text = AstCrtlDb.Instance.readGUI_PRP(2185);
		}

		private void frmFieldContent_Load(object sender, EventArgs e)
		{
			// bFound marks text in the "_ Name _" placeholder form that the selection handler
			// writes. vsCutSize keeps the last path segment of the data field, e.g.
			// "//report/header/Weight" gives "Weight".
			bool bFound = false;
			string vsCutSize = "";

			if (_ctrl.IsTextBoxControl)
			{
				// "_ X _" is five characters, the shortest possible placeholder, so shorter
				// non-formula texts are not checked.
				if (_ctrl.Text.Length > 4 || (_ctrl.Role == eARControlRole.kFormula))
				{
					if (!string.IsNullOrEmpty(_ctrl.DataField))
					{
						if (_ctrl.DataField.LastIndexOf("/") > -1)
						{
							vsCutSize = _ctrl.DataField.Substring(_ctrl.DataField.LastIndexOf("/") + 1);
						}
						else
						{
							vsCutSize = _ctrl.DataField;
						}
					}
					if (_ctrl.Text.StartsWith("_ ") && _ctrl.Text.EndsWith(" _"))
					{
						bFound = true;
					}
				}

				// Plain user text that is not a placeholder preselects a UserText token.
				bool bUserText = (_ctrl.Role == eARControlRole.kUserText && !bFound);

				// Header controls request token type 1, body controls type 0.
				foreach (System.Data.DataRow dr in BomDbAccess.GetTokens((eTokenType)(_ctrl.IsFromHeader ? 1 : 0)))
				{
					string value = dr["RunName"].ToString();
					string datafield = dr["DataField"].ToString();
					string df = "";

					if (datafield.LastIndexOf("/") > -1)
					{
						df = datafield.Substring(datafield.LastIndexOf("/") + 1);
					}
					else
					{
						df = datafield;
					}

					// Every row is added. When several rows match, the last SelectedIndex
					// assignment wins, and each assignment fires TokenList_SelectedIndexChanged,
					// which rewrites _ctrl for that token.
					int index = TokenList.Items.Add(value);
					string token = dr["TokenName"].ToString();
					// Checks run in order: exact placeholder field, header page number or page
					// count, user text, then for formulas a prefix test where the stored field's
					// last segment only has to start with the token's field.
					if (bFound && (vsCutSize == df))
					{
						TokenList.SelectedIndex = index;
					}
					else if ((_ctrl.IsFromHeader && (_ctrl.Role == eARControlRole.kCurrentPageNumber) && (token == "PageNumber")) ||
							(_ctrl.IsFromHeader && (_ctrl.Role == eARControlRole.kNumberOfPages) && (token == "PageCount")))
					{
						TokenList.SelectedIndex = index;
					}
					else if (bUserText && token.StartsWith("UserText"))
					{
						TokenList.SelectedIndex = index;
					}
					else if (_ctrl.Role == eARControlRole.kFormula && df.Length > 0 && vsCutSize.StartsWith(df))
					{
						TokenList.SelectedIndex = index;
					}
				}

				//Add mapping variables
				foreach (TemplateMappingItem tmiItem in TemplateMapping.MappingItems)
				{
					// "#" becomes "XXX", the same form setValuesToMappingField writes into
					// DataField, so the comparison with vsCutSize can match.
					string kernel = tmiItem.Kernel.Replace("#", "XXX");
					string df = "";
					if (kernel.LastIndexOf("/") > -1)
					{
						df = kernel.Substring(kernel.LastIndexOf("/") + 1);
					}
					else
					{
						df = kernel;
					}

					int index = TokenList.Items.Add(tmiItem.RunName);

					if (bFound && (vsCutSize == df))
					{
						TokenList.SelectedIndex = index;
					}
				}
			}
			else
			{
				// Picture tokens are matched on the full data field, not its last segment.
				foreach (System.Data.DataRow dr in BomDbAccess.GetTokens(eTokenType.kPicture))
				{
					string value = dr["RunName"].ToString();
					string datafield = dr["DataField"].ToString();
					int index = TokenList.Items.Add(value);
					if (datafield == _ctrl.DataField)
					{
						TokenList.SelectedIndex = index;
					}
				}
			}

			// Taken after all adds, so the filter can restore any entries it removes.
			string[] allItems = new string[TokenList.Items.Count];
			TokenList.Items.CopyTo(allItems, 0);
			allTokens = new List<string>(allItems);
		}


		/// <summary>
		/// Writes the first mapping item whose run name matches into the control as a mapping
		/// placeholder and shows its values; an unmatched name changes nothing.
		/// </summary>
		private void setValuesToMappingField(string mappRunName)
		{
			foreach (TemplateMappingItem tmiItem in TemplateMapping.MappingItems)
			{
				if (mappRunName == tmiItem.RunName)
				{
					_ctrl.Text = "_ " + mappRunName + " _";
					_ctrl.DataField = tmiItem.Kernel.Replace("#", "XXX");
					_ctrl.Role = eARControlRole.kMapping;
					textBox1.Text = tmiItem.Values;
					return;
				}
			}
		}

		private void TokenList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clearing first means a deselection or an unmatched name leaves the description empty
			// and the editor disabled.
			textBox1.Text = "";
			txtStringEdit1.Text = "";
			txtStringEdit1.EnableControl(false);

			if (TokenList.SelectedIndex < 0)
			{
				return;
			}

			string selToken = TokenList.Items[TokenList.SelectedIndex].ToString();
			if (_ctrl.IsTextBoxControl)
			{
				// Mapping entries share the list but have no token rows, so they are handled
				// before the token lookup.
				if (TemplateMapping.isMappingField(selToken))
				{
					setValuesToMappingField(selToken);
					return;
				}
				// This local hides the allTokens field; it holds data rows for the lookup, not the
				// filter snapshot.
				System.Data.DataRow[] allTokens = BomDbAccess.GetTokens((eTokenType)(_ctrl.IsFromHeader ? 1 : 0));
				foreach (System.Data.DataRow dr in allTokens)
				{
					if (selToken == dr["RunName"].ToString())
					{
						string TokenName = dr["TokenName"].ToString();
						string DataField = dr["DataField"] as string;

						// IFormula turns the editor into a formula builder. Operands are tokens
						// unused in the current section, with the "//report/header/" prefix
						// stripped so they match token data fields. The six arithmetic symbols are
						// added as well.
						if (DataField == "IFormula")
						{
							txtStringEdit1.ResetTokenList();
							string strRunName = AstCrtlDb.Instance.readGUI_PRP(27145);
							string strKernelName = AstCrtlDb.Instance.readGUI_PRP(27146);
							List<string> tokensInSection = _ctrl.getUnsedTokensInCurrentSection();
							foreach (string token in tokensInSection)
							{
								string ts = token;
								if (token.StartsWith("//report/header/"))
								{
									ts = token.Substring("//report/header/".Length);
								}
								foreach (System.Data.DataRow dra in allTokens)
								{
									string s = dra["DataField"] as string;
									if (ts == s)
									{
										txtStringEdit1.AddToken(ts, dra["RunName"] as string, strRunName);
									}
								}
							}
							txtStringEdit1.AddToken("+", "+", strKernelName);
							txtStringEdit1.AddToken("-", "-", strKernelName);
							txtStringEdit1.AddToken("*", "*", strKernelName);
							txtStringEdit1.AddToken("/", "/", strKernelName);
							txtStringEdit1.AddToken("(", "(", strKernelName);
							txtStringEdit1.AddToken(")", ")", strKernelName);

							// The old formula is restored only if the control started as a
							// formula; otherwise the editor stays empty from the reset above.
							if (_ctrl.InitialRole == eARControlRole.kFormula)
							{
								txtStringEdit1.Text = _ctrl.InitialText;
							}
							_ctrl.DataField = DataField;
							_ctrl.Role = eARControlRole.kFormula;
							// Editing follows btnOK.Enabled, which is off in read-only mode.
							txtStringEdit1.EnableControl(btnOK.Enabled);
						}
						else if (TokenName.StartsWith("UserText"))
						{
							// User text gets an editor with no tokens to insert.
							txtStringEdit1.ResetTokenList();
							_ctrl.Role = eARControlRole.kUserText;
							if (_ctrl.InitialRole == eARControlRole.kUserText)
							{
								txtStringEdit1.Text = _ctrl.InitialText;
							}
							else
							{
								txtStringEdit1.Text = string.Empty;
							}
							//initial text may be text user will insert, there is not possibility to reset old value
							_ctrl.DataField = string.Empty;
							txtStringEdit1.EnableControl(btnOK.Enabled);
						}
						else if (_ctrl.IsFromHeader && TokenName == "PageNumber")
						{
							// Page number and page count change only the role; data field and text
							// are kept.
							_ctrl.Role = eARControlRole.kCurrentPageNumber;
						}
						else if (_ctrl.IsFromHeader && TokenName == "PageCount")
						{
							_ctrl.Role = eARControlRole.kNumberOfPages;
						}
						else
						{
							// Standard tokens get the placeholder text. A DBNull data field keeps
							// the previous value, which is shown in the still-disabled editor.
							_ctrl.Role = eARControlRole.kStandardToken;
							if (!Convert.IsDBNull(dr["DataField"]))
							{
								_ctrl.DataField = (string)dr["DataField"];
							}
							_ctrl.Text = "_ " + selToken + " _";
							txtStringEdit1.Text = _ctrl.DataField;
						}
						// The description is shown for every matched token type; the return stops
						// at the first row carrying the selected run name.
						textBox1.Text = (dr["Description"] as string) + Environment.NewLine;
						return;
					}
				}
			}
			else
			{
				foreach (System.Data.DataRow dr in BomDbAccess.GetTokens(eTokenType.kPicture))
				{
					if (selToken == dr["RunName"] as string)
					{
						// A null data field or picture leaves the earlier value; the bitmap is
						// looked up by the row's picture name.
						if (DBNull.Value != dr["DataField"])
						{
							_ctrl.DataField = dr["DataField"].ToString();
						}
						if (DBNull.Value != dr["Picture"])
						{
							string name = dr["Picture"].ToString();
							pictureBox1.Image = (Image)BeamSawBitmaps.getBitmap(name);
						}
						break;
					}
				}
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Only user text and formulas take the typed editor text; other roles received their
			// text on selection.
			if ((_ctrl.Role == eARControlRole.kUserText) || (_ctrl.Role == eARControlRole.kFormula))
			{
				_ctrl.Text = txtStringEdit1.Text;
			}

			// Header standard tokens get an absolute path unless already rooted, e.g. "Weight"
			// becomes "//report/header/Weight", which the load code cuts back to its last segment.
			if (_ctrl.IsFromHeader && !_ctrl.DataField.StartsWith("/") && _ctrl.Role == eARControlRole.kStandardToken)
			{
				_ctrl.DataField = "//report/header/" + _ctrl.DataField;
			}
		}

		private void txtFilter_TextChanged(object sender, EventArgs e)
		{
			// A case-insensitive substring match against the snapshot; an empty filter restores
			// every entry.
			TokenList.Items.Clear();
			foreach(string s in allTokens)
			{
				if (s.ToLower().Contains(txtFilter.Text.ToLower()))
				{
					TokenList.Items.Add(s);
				}
			}

			//select first item selection
			if (TokenList.Items.Count != 0)
			{
				btnOK.Enabled = !_bReadOnly;
				txtStringEdit1.EnableControl(!_bReadOnly);
				// Selecting the first match fires the selection handler, which rewrites _ctrl for
				// that token.
				TokenList.SelectedIndex = 0;
			}
			else
			{
				// With no matches OK is disabled, so the dialog cannot be accepted without a
				// listed token.
				btnOK.Enabled = false;
				textBox1.Text = "";
				txtStringEdit1.Text = "";
				txtStringEdit1.EnableControl(false);
			}
			TokenList.Refresh();
		}

		private void TokenList_KeyDown(object sender, KeyEventArgs e)
		{
			// Letters and digits typed in the list are sent to the filter box. The key code is
			// cast straight to char, so letters arrive in uppercase, which the case-insensitive
			// filter ignores.
			if ((((int)e.KeyCode >= (int)Keys.A) && ((int)e.KeyCode <= (int)Keys.Z)) || (((int)e.KeyCode >= (int)Keys.D0) && ((int)e.KeyCode <= (int)Keys.D9)))
			{
				txtFilter.Focus();
				txtFilter.Text += ((char)e.KeyCode).ToString();
				// Moving the caret to the end lets further typing append to the filter.
				txtFilter.SelectionStart = txtFilter.Text.Length;
				txtFilter.SelectionLength = 0;

				e.Handled = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The SelectedIndexChanged wiring here is what lets both loading and filtering push the
		/// selected token into the control.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFieldContent));
			this.TokenList = new ListBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.pictureBox1 = new PictureBox();
			this.textBox1 = new TextBox();
			this.txtFilter = new TextBox();
			this.groupBox1 = new GroupBox();
			this.label1 = new Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// TokenList
			// 
			this.TokenList.FormattingEnabled = true;
			resources.ApplyResources(this.TokenList, "TokenList");
			this.TokenList.Name = "TokenList";
			this.TokenList.SelectedIndexChanged += new EventHandler(this.TokenList_SelectedIndexChanged);
			this.TokenList.KeyDown += new KeyEventHandler(this.TokenList_KeyDown);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// textBox1
			// 
			this.textBox1.BorderStyle = BorderStyle.None;
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			// 
			// txtFilter
			// 
			resources.ApplyResources(this.txtFilter, "txtFilter");
			this.txtFilter.Name = "txtFilter";
			this.txtFilter.TextChanged += new EventHandler(this.txtFilter_TextChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.textBox1);
			this.groupBox1.Controls.Add(this.pictureBox1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// frmFieldContent
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtFilter);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.TokenList);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmFieldContent";
			this.ShowInTaskbar = false;
			this.Load += new EventHandler(this.frmFieldContent_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
