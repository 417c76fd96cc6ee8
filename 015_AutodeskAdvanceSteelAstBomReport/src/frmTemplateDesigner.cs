/*
 * Shows a report template's layout as a tree of sections and controls beside a scaled drawing of
 * it, and edits the template through dialogs. The layout is loaded once into an ActiveReport and
 * the tree nodes point at its sections and controls, so the tree, the drawing and the mouse hit
 * test all walk the same objects in the same order. A field edit changes both the in-memory
 * control and its element in ReportDefinitionXml. Every edit goes through Modified, which sets an
 * unsaved flag; Save writes the template and clears it, and Preview and closing consult it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using DataDynamics.ActiveReports;

namespace Autodesk.AdvanceSteel.AstBomReport
{
	/// <summary>
	/// The designer behind AsAccess.DesignBomAs. It shows the template's sections and their fields,
	/// and edits them with the part's own dialogs: a field's token or formula (frmFieldContent), a
	/// section's sorting (frmSorting), the units (BomTemplate.EditUnits) and the template's
	/// properties (frmTemplateProperties). Save writes the definition back to the template's store.
	/// Preview closes with DialogResult.Retry, so that the caller runs the report and opens the
	/// designer again; Close ends with DialogResult.Cancel.
	/// </summary>
	public class frmTemplateDesigner : Form
	{
		private BomTemplate m_Template;
		/// <summary>
		/// Stays an empty report when the template is invalid or a DSTV template, so the tree and
		/// the drawing are then empty.
		/// </summary>
		private ActiveReport m_Layout = new ActiveReport();
		/// <summary>
		/// Set only by Modified and cleared only by a save; it enables Save and decides whether
		/// closing asks to save.
		/// </summary>
		private bool m_bModified;

		private TreeView tvLayout;
		private Panel pnlSurface;
		private Button btnField;
		private Button btnSorting;
		private Button btnUnits;
		private Button btnProperties;
		private Button btnSave;
		private Button btnPreview;
		private Button btnClose;

		public frmTemplateDesigner(BomTemplate template)
		{
			InitializeComponent();
			m_Template = template;
			Text = template.TemplateRunName + (template.IsReadOnly ? " [read-only]" : "");
			btnSave.Enabled = false;
			// The layout part of the definition is loaded for editing; the ReportType settings stay in
			// ReportDefinitionXml, where the dialogs edit them.
			if (template.isValid && !template.IsDstvTemplate)
			{
				// The reader is disposed right after LoadLayout has read the layout.
				using (XmlReader reader = XmlReader.Create(template.ReportStream))
				{
					m_Layout.LoadLayout(reader);
				}
			}
			// Each node's Tag holds its Section or ARControl; SelectedControl, SelectedSection and
			// the mouse hit test read it back.
			foreach (Section section in m_Layout.Sections)
			{
				TreeNode sectionNode = tvLayout.Nodes.Add(section.Name + " (" + section.Type.ToString() + ")");
				sectionNode.Tag = section;
				foreach (ARControl ctrl in section.Controls)
				{
					sectionNode.Nodes.Add(new TreeNode(ControlText(ctrl)) { Tag = ctrl });
				}
			}
			tvLayout.ExpandAll();
			UpdateButtons();
		}

		private static string ControlText(ARControl ctrl)
		{
			// Only TextBox and Label have a text; for a Label named lblTotal with text "Total" and
			// no data field the node reads "lblTotal: Total".
			string text = ctrl is DataDynamics.ActiveReports.TextBox ? ((DataDynamics.ActiveReports.TextBox)ctrl).Text
						: ctrl is DataDynamics.ActiveReports.Label ? ((DataDynamics.ActiveReports.Label)ctrl).Text : "";
			return ctrl.Name + ": " + text + (string.IsNullOrEmpty(ctrl.DataField) ? "" : " [" + ctrl.DataField + "]");
		}

		private ARControl SelectedControl
		{
			// Null when nothing is selected or a section node is selected.
			get { return tvLayout.SelectedNode == null ? null : tvLayout.SelectedNode.Tag as ARControl; }
		}

		private Section SelectedSection
		{
			get
			{
				if (tvLayout.SelectedNode == null) return null;
				// A section node gives its section, a control node the section that holds the
				// control.
				return tvLayout.SelectedNode.Tag as Section ?? (tvLayout.SelectedNode.Tag as ARControl).Parent as Section;
			}
		}

		private void UpdateButtons()
		{
			ARControl ctrl = SelectedControl;
			// Labels carry fixed captions; only fields and pictures take a token.
			btnField.Enabled = ctrl is DataDynamics.ActiveReports.TextBox || ctrl is Picture;
			btnSorting.Enabled = SelectedSection != null;
			// A read-only template never enables Save, however much is edited.
			btnSave.Enabled = m_bModified && !m_Template.IsReadOnly;
			// Repaints so that the filled box follows the selection.
			pnlSurface.Invalidate();
		}

		private void Modified()
		{
			m_bModified = true;
			UpdateButtons();
		}

		private void btnField_Click(object sender, EventArgs e)
		{
			ARControl ctrl = SelectedControl;
			// The dialog edits the wrapper; UpdateControl copies the edits into the control only
			// after OK, so Cancel leaves the control as it was.
			ARControlWrapper wrapper = new ARControlWrapper(ctrl);
			using (frmFieldContent dlg = new frmFieldContent(wrapper, m_Template.IsReadOnly))
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
			}
			wrapper.UpdateControl();
			// Must come after UpdateControl, because WriteControl reads the new values from the
			// control.
			WriteControl(ctrl);
			tvLayout.SelectedNode.Text = ControlText(ctrl);
			Modified();
		}

		/// <summary>
		/// Copies what the field dialog may change (data field, text, summary) into the control's
		/// element of the definition, found by section and control name.
		/// </summary>
		private void WriteControl(ARControl ctrl)
		{
			Section section = (Section)ctrl.Parent;
			// The element is found by section and control name; when none matches, nothing is
			// written to the definition.
			XmlElement node = (XmlElement)m_Template.ReportDefinitionXml.SelectSingleNode("//ActiveReportsLayout/Sections/Section[@Name='" + section.Name + "']/Control[@Name='" + ctrl.Name + "']");
			if (node == null) return;
			// An empty data field removes the attribute instead of writing an empty one.
			if (string.IsNullOrEmpty(ctrl.DataField))
				node.RemoveAttribute("DataField");
			else
				node.SetAttribute("DataField", ctrl.DataField);
			DataDynamics.ActiveReports.TextBox txt = ctrl as DataDynamics.ActiveReports.TextBox;
			if (txt != null)
			{
				node.SetAttribute("Text", txt.Text ?? "");
				// The summary settings are stored as their integer enum values.
				node.SetAttribute("SummaryType", ((int)txt.SummaryType).ToString());
				node.SetAttribute("SummaryRunning", ((int)txt.SummaryRunning).ToString());
			}
		}

		private void btnSorting_Click(object sender, EventArgs e)
		{
			// The dialog works on ReportDefinitionXml itself; only OK marks the template as
			// modified.
			using (frmSorting dlg = new frmSorting(SelectedSection, m_Template.ReportDefinitionXml))
			{
				if (dlg.ShowDialog(this) == DialogResult.OK) Modified();
			}
		}

		private void btnUnits_Click(object sender, EventArgs e)
		{
			// Marked modified whatever the units dialog did.
			m_Template.EditUnits();
			Modified();
		}

		private void btnProperties_Click(object sender, EventArgs e)
		{
			using (frmTemplateProperties dlg = new frmTemplateProperties())
			{
				// The template keeps this flag as an int, 1 or 0.
				dlg.AvailableInQuickDocMan = m_Template.AvailableInQuickDocMan != 0;
				dlg.ReportExample = m_Template.ExamplePicture;
				dlg.HelpText = m_Template.HelpText;
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				m_Template.AvailableInQuickDocMan = dlg.AvailableInQuickDocMan ? 1 : 0;
				m_Template.ExamplePicture = dlg.ReportExample;
				m_Template.HelpText = dlg.HelpText;
			}
			Modified();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			BomTemplateWriter.saveTemplate(m_Template);
			m_bModified = false;
			UpdateButtons();
		}

		private void btnPreview_Click(object sender, EventArgs e)
		{
			// Saves first so that the report run for the preview uses the edits; a read-only
			// template is run unsaved.
			if (m_bModified && !m_Template.IsReadOnly) btnSave_Click(sender, e);
			DialogResult = DialogResult.Retry;
		}

		private void frmTemplateDesigner_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Preview has already saved, so it closes without asking; No closes and drops the
			// edits, Cancel keeps the form open.
			if (DialogResult == DialogResult.Retry || !m_bModified || m_Template.IsReadOnly) return;
			switch (MessageBox.Show(this, "Save the changes to " + m_Template.TemplateRunName + "?", Text, MessageBoxButtons.YesNoCancel))
			{
				case DialogResult.Yes:
					btnSave_Click(sender, e);
					break;
				case DialogResult.Cancel:
					e.Cancel = true;
					break;
			}
		}

		/// <summary>
		/// Draws the sections as bands at 96 pixels an inch, each field as a box with its text or
		/// data field; the selected field is filled.
		/// </summary>
		private void pnlSurface_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// Shifts the drawing by the scroll offset so scrolled content lines up.
			g.TranslateTransform(pnlSurface.AutoScrollPosition.X, pnlSurface.AutoScrollPosition.Y);
			int y = 0;
			// Inches to pixels at 96 an inch: a print width of 7.5 inches gives 720 pixels.
			int width = (int)(m_Layout.PrintWidth * 96);
			foreach (Section section in m_Layout.Sections)
			{
				g.FillRectangle(Brushes.LightSteelBlue, 0, y, width, 16);
				g.DrawString(section.Name, Font, Brushes.Black, 2, y + 1);
				y += 16;
				// At least 8 pixels, so a section of 0.05 inch (4 pixels) still shows as 8.
				int height = Math.Max(8, (int)(section.Height * 96));
				g.FillRectangle(Brushes.White, 0, y, width, height);
				foreach (ARControl ctrl in section.Controls)
				{
					Rectangle r = new Rectangle((int)(ctrl.Left * 96), y + (int)(ctrl.Top * 96), Math.Max(4, (int)(ctrl.Width * 96)), Math.Max(4, (int)(ctrl.Height * 96)));
					if (ctrl == SelectedControl) g.FillRectangle(Brushes.LightYellow, r);
					g.DrawRectangle(Pens.Gray, r);
					// A Label shows its text, a TextBox without data field its text, any control
					// with a data field "[field]"; other controls without data field show nothing.
					string text = ctrl is DataDynamics.ActiveReports.Label ? ((DataDynamics.ActiveReports.Label)ctrl).Text
								: string.IsNullOrEmpty(ctrl.DataField) ? (ctrl as DataDynamics.ActiveReports.TextBox)?.Text : "[" + ctrl.DataField + "]";
					g.DrawString(text ?? "", Font, Brushes.Black, r);
				}
				y += height;
			}
			// The scroll extent is taken from what was just drawn, so scrolling is sized after the
			// first paint.
			pnlSurface.AutoScrollMinSize = new Size(width, y);
		}

		private void pnlSurface_MouseClick(object sender, MouseEventArgs e)
		{
			// Turns the click into layout coordinates, undoing the scroll offset.
			int x = e.X - pnlSurface.AutoScrollPosition.X, y = e.Y - pnlSurface.AutoScrollPosition.Y;
			int top = 0;
			// Uses the 16-pixel header and 8-pixel minimum height of the paint handler so hits
			// match the drawn bands; the first control containing the point wins.
			foreach (TreeNode sectionNode in tvLayout.Nodes)
			{
				Section section = (Section)sectionNode.Tag;
				top += 16;
				foreach (TreeNode ctrlNode in sectionNode.Nodes)
				{
					ARControl ctrl = (ARControl)ctrlNode.Tag;
					if (new RectangleF(ctrl.Left * 96, top + ctrl.Top * 96, ctrl.Width * 96, ctrl.Height * 96).Contains(x, y))
					{
						tvLayout.SelectedNode = ctrlNode;
						return;
					}
				}
				top += Math.Max(8, (int)(section.Height * 96));
			}
		}

		/// <summary>
		/// Close has no click handler; its DialogResult of Cancel closes the form, which raises the
		/// save prompt.
		/// </summary>
		private void InitializeComponent()
		{
			this.tvLayout = new TreeView();
			this.pnlSurface = new Panel();
			this.btnField = new Button();
			this.btnSorting = new Button();
			this.btnUnits = new Button();
			this.btnProperties = new Button();
			this.btnSave = new Button();
			this.btnPreview = new Button();
			this.btnClose = new Button();
			this.SuspendLayout();

			this.tvLayout.Location = new Point(8, 8);
			this.tvLayout.Size = new Size(260, 520);
			this.tvLayout.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.tvLayout.HideSelection = false;
			this.tvLayout.Name = "tvLayout";
			this.tvLayout.AfterSelect += (s, e) => UpdateButtons();
			this.tvLayout.NodeMouseDoubleClick += (s, e) => { if (btnField.Enabled) btnField_Click(s, e); };

			this.pnlSurface.Location = new Point(276, 8);
			this.pnlSurface.Size = new Size(600, 520);
			this.pnlSurface.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlSurface.AutoScroll = true;
			this.pnlSurface.BackColor = SystemColors.AppWorkspace;
			this.pnlSurface.Name = "pnlSurface";
			this.pnlSurface.Paint += new PaintEventHandler(this.pnlSurface_Paint);
			this.pnlSurface.MouseClick += new MouseEventHandler(this.pnlSurface_MouseClick);
			this.pnlSurface.Scroll += (s, e) => pnlSurface.Invalidate();

			Button[] buttons = { btnField, btnSorting, btnUnits, btnProperties, btnSave, btnPreview, btnClose };
			string[] texts = { "&Field...", "S&orting...", "&Units...", "P&roperties...", "&Save", "Pre&view", "&Close" };
			string[] names = { "btnField", "btnSorting", "btnUnits", "btnProperties", "btnSave", "btnPreview", "btnClose" };
			EventHandler[] handlers = { btnField_Click, btnSorting_Click, btnUnits_Click, btnProperties_Click, btnSave_Click, btnPreview_Click, null };
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].Location = new Point(8 + i * 92, 536);
				buttons[i].Size = new Size(86, 23);
				buttons[i].Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
				buttons[i].Name = names[i];
				buttons[i].Text = texts[i];
				if (handlers[i] != null) buttons[i].Click += handlers[i];
				this.Controls.Add(buttons[i]);
			}
			this.btnClose.DialogResult = DialogResult.Cancel;

			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(884, 567);
			this.Controls.Add(this.tvLayout);
			this.Controls.Add(this.pnlSurface);
			this.Name = "frmTemplateDesigner";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.FormClosing += new FormClosingEventHandler(this.frmTemplateDesigner_FormClosing);
			this.ResumeLayout(false);
		}
	}
}
