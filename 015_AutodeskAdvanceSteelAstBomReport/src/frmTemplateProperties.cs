/*
 * Edits three template properties: the Quick Documents Manager flag, a help text and a report
 * example. The caller sets them before showing the dialog and reads them afterwards. Loading
 * localizes the captions, copies the properties into the controls and lists the .rdf files in the
 * BOM quick documents folder, selecting the one named like ReportExample. Only OK copies the
 * controls back; Cancel has no handler, so the properties remain untouched.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.ASSettings;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    public class frmTemplateProperties : Form
    {
		private bool m_bAvailableInQuickDocMan;
		public bool AvailableInQuickDocMan
		{
			get { return m_bAvailableInQuickDocMan; } 
			set { m_bAvailableInQuickDocMan = value; }
		}

		private string m_ReportExample;
		public string ReportExample
		{
			get { return m_ReportExample; }
			set { m_ReportExample = value; }
		}
		private string m_HelpText;
		public string HelpText
		{
			get { return m_HelpText; }
			set { m_HelpText = value; }
		}

		private System.ComponentModel.IContainer components = null;
		private GroupBox groupBox1;
		private CheckBox checkBox1;
		private GroupBox groupBox2;
		private TextBox textBox1;
		private Button btnCancel;
		private Button btnOK;
		private ListView listView1;
		private ColumnHeader columnHeader1;
		private ImageList imageLayout;
		
		public frmTemplateProperties()
        {
            InitializeComponent();
        }

        private void frmTemplateProperties_Load(object sender, EventArgs e)
        {
			this.Text = AstCrtlDb.Instance.readGUI_PRP(35105);
			checkBox1.Text = AstCrtlDb.Instance.readGUI_PRP(10046);

			listView1.Columns[0].Text = AstCrtlDb.Instance.readGUI_PRP(27130);
			groupBox1.Text = AstCrtlDb.Instance.readGUI_PRP(27182);
			groupBox2.Text = AstCrtlDb.Instance.readUPS_PRP(189);

			btnOK.Text = AstCrtlDb.Instance.readGUI_PRP(27005);
			btnCancel.Text = AstCrtlDb.Instance.readGUI_PRP(27006);

			checkBox1.Checked = m_bAvailableInQuickDocMan;
			textBox1.Text = m_HelpText;

			// The folder is the Advance Steel data path plus the QuickDocuments BOM subfolder. If
			// it is missing, the list stays empty and ReportExample keeps its value.
			string quickDocsPath = ASSettingsUtils.AdvanceSteelDataPath + QuickDocumentsPath + "BOM";
			if (Directory.Exists(quickDocsPath))
			{
				string[] files = Directory.GetFiles(quickDocsPath, ReportExtension, SearchOption.TopDirectoryOnly);
				listView1.BeginUpdate();
				foreach (string f in files)
				{
					string s = Path.GetFileNameWithoutExtension(f);
					// Items are file names without extension, all with image 0, so the example is
					// matched by bare name.
					ListViewItem lvi = listView1.Items.Add(s, 0);

					if (s == m_ReportExample)
					{
						lvi.Selected = true;
					}
				}
				listView1.EndUpdate();
			}
		}

        private void btnOK_Click(object sender, EventArgs e)
        {
			m_bAvailableInQuickDocMan = checkBox1.Checked;
			m_HelpText = textBox1.Text;
			// The list allows a single selection; with none selected, the previous ReportExample
			// is kept.
			if (listView1.SelectedItems.Count == 1)
			{
				m_ReportExample = listView1.SelectedItems[0].Text;
			}
		}
		private const string QuickDocumentsPath = @"\Shared\Support\QuickDocuments\";
		private const string ReportExtension = @"*.rdf";

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTemplateProperties));
			this.groupBox1 = new GroupBox();
			this.listView1 = new ListView();
			this.columnHeader1 = new ColumnHeader();
			this.imageLayout = new ImageList(this.components);
			this.checkBox1 = new CheckBox();
			this.groupBox2 = new GroupBox();
			this.textBox1 = new TextBox();
			this.btnCancel = new Button();
			this.btnOK = new Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.listView1);
			this.groupBox1.Location = new System.Drawing.Point(12, 36);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(375, 169);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = " Report Example";
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new ColumnHeader[] { this.columnHeader1 });
			this.listView1.Dock = DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(3, 16);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.ShowGroups = false;
			this.listView1.Size = new System.Drawing.Size(369, 150);
			this.listView1.SmallImageList = this.imageLayout;
			this.listView1.TabIndex = 0;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 335;
			// 
			// imageLayout
			// 
			this.imageLayout.ImageStream = (ImageListStreamer)resources.GetObject("imageLayout.ImageStream");
			this.imageLayout.TransparentColor = System.Drawing.Color.Transparent;
			this.imageLayout.Images.SetKeyName(0, "");
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(12, 12);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(213, 17);
			this.checkBox1.TabIndex = 1;
			this.checkBox1.Text = "Available in Quick Documents Manager";
			this.checkBox1.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.textBox1);
			this.groupBox2.Location = new System.Drawing.Point(12, 211);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(375, 93);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Help Text";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(6, 19);
			this.textBox1.MaxLength = 255;
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(363, 69);
			this.textBox1.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.ImeMode = ImeMode.NoControl;
			this.btnCancel.Location = new System.Drawing.Point(310, 310);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(77, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.ImeMode = ImeMode.NoControl;
			this.btnOK.Location = new System.Drawing.Point(227, 310);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(77, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "&OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// frmTemplateProperties
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(397, 345);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmTemplateProperties";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Text = "frmTemplateProperties";
			this.TopMost = true;
			this.Load += new EventHandler(this.frmTemplateProperties_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
