using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteel.AstBomReport
{
	/// <summary>
	/// Shows the pages of a report that has run (or of a saved report document) one at a time, and
	/// saves the report as a document in the model's BOM folder. A DSTV template has no pages: its
	/// text is shown and saved instead. SavedFileFullPath stays empty until something is saved.
	/// </summary>
	public class frmViewerForm : Form
	{
		private BomTemplate m_Template;
		private DataDynamics.ActiveReports.Document.Document m_Document;
		private int m_nPage;
		private string m_SavedFileFullPath = "";

		private Button btnSave;
		private Button btnPrevious;
		private Button btnNext;
		private Label lblPage;
		private Panel pnlPage;
		private PictureBox picPage;
		private TextBox txtDstv;

		public string SavedFileFullPath
		{
			get { return m_SavedFileFullPath; }
		}

		public frmViewerForm(BomTemplate template) : this(template.ARDocument)
		{
			m_Template = template;
			btnSave.Enabled = true;
			Text = template.TemplateRunName;
			if (template.IsDstvTemplate)
			{
				pnlPage.Visible = btnPrevious.Visible = lblPage.Visible = btnNext.Visible = false;
				txtDstv.Visible = true;
				txtDstv.Text = template.m_strDstvResult.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
			}
		}

		/// <summary>
		/// Views a document without a template, as the preview of a saved file: nothing to save.
		/// </summary>
		public frmViewerForm(DataDynamics.ActiveReports.Document.Document document)
		{
			InitializeComponent();
			m_Document = document;
			btnSave.Enabled = false;
			ShowPage(0);
		}

		private void ShowPage(int nPage)
		{
			int nCount = m_Document == null ? 0 : m_Document.Pages.Count;
			m_nPage = Math.Max(0, Math.Min(nPage, nCount - 1));
			btnPrevious.Enabled = m_nPage > 0;
			btnNext.Enabled = m_nPage < nCount - 1;
			lblPage.Text = nCount == 0 ? "0 / 0" : (m_nPage + 1).ToString() + " / " + nCount.ToString();
			if (picPage.Image != null)
			{
				picPage.Image.Dispose();
				picPage.Image = null;
			}
			if (nCount == 0)
			{
				return;
			}
			// Pages are measured in inches; they are shown at 96 pixels an inch on white paper.
			DataDynamics.ActiveReports.Document.Page page = m_Document.Pages[m_nPage];
			Bitmap bmp = new Bitmap(Math.Max(1, (int)(page.Width * 96)), Math.Max(1, (int)(page.Height * 96)));
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				page.Draw(g, new RectangleF(0, 0, bmp.Width, bmp.Height));
			}
			picPage.Image = bmp;
			picPage.Size = bmp.Size;
		}

		/// <summary>
		/// The document goes to &lt;model folder&gt;\&lt;model up to its first dot&gt;\BOM\&lt;template run
		/// name&gt;.rdf, a DSTV text to the same name with the DSTV template's extension; an earlier
		/// file of that name is replaced.
		/// </summary>
		private void btnSave_Click(object sender, EventArgs e)
		{
			string modelName = m_Template.ModelName;
			if (modelName.IndexOf('.') > -1)
			{
				modelName = modelName.Substring(0, modelName.IndexOf('.'));
			}
			string path = m_Template.ModelDirectory + "\\" + modelName + "\\BOM\\";
			Directory.CreateDirectory(path);
			if (m_Template.IsDstvTemplate)
			{
				string fileName = path + m_Template.TemplateRunName + "." + m_Template.m_DstvTemplate.Extension;
				File.WriteAllText(fileName, m_Template.m_strDstvResult);
				m_SavedFileFullPath = fileName;
			}
			else
			{
				string fileName = path + m_Template.TemplateRunName + ".rdf";
				m_Document.Save(fileName, DataDynamics.ActiveReports.Document.RdfFormat.ARNet);
				m_SavedFileFullPath = fileName;
			}
			Text = m_Template.TemplateRunName + " - " + m_SavedFileFullPath;
		}

		private void btnPrevious_Click(object sender, EventArgs e)
		{
			ShowPage(m_nPage - 1);
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			ShowPage(m_nPage + 1);
		}

		private void InitializeComponent()
		{
			this.btnSave = new Button();
			this.btnPrevious = new Button();
			this.btnNext = new Button();
			this.lblPage = new Label();
			this.pnlPage = new Panel();
			this.picPage = new PictureBox();
			this.txtDstv = new TextBox();
			this.SuspendLayout();

			this.btnSave.Location = new Point(8, 6);
			this.btnSave.Size = new Size(75, 23);
			this.btnSave.Name = "btnSave";
			this.btnSave.Text = "&Save";
			this.btnSave.Click += new EventHandler(this.btnSave_Click);

			this.btnPrevious.Location = new Point(100, 6);
			this.btnPrevious.Size = new Size(30, 23);
			this.btnPrevious.Name = "btnPrevious";
			this.btnPrevious.Text = "<";
			this.btnPrevious.Click += new EventHandler(this.btnPrevious_Click);

			this.lblPage.Location = new Point(134, 11);
			this.lblPage.Size = new Size(70, 16);
			this.lblPage.Name = "lblPage";
			this.lblPage.TextAlign = ContentAlignment.TopCenter;

			this.btnNext.Location = new Point(208, 6);
			this.btnNext.Size = new Size(30, 23);
			this.btnNext.Name = "btnNext";
			this.btnNext.Text = ">";
			this.btnNext.Click += new EventHandler(this.btnNext_Click);

			this.picPage.Location = new Point(10, 10);
			this.picPage.Name = "picPage";
			this.picPage.BorderStyle = BorderStyle.FixedSingle;

			this.pnlPage.Location = new Point(0, 36);
			this.pnlPage.Size = new Size(860, 580);
			this.pnlPage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlPage.AutoScroll = true;
			this.pnlPage.BackColor = SystemColors.AppWorkspace;
			this.pnlPage.Name = "pnlPage";
			this.pnlPage.Controls.Add(this.picPage);

			this.txtDstv.Location = new Point(0, 36);
			this.txtDstv.Size = new Size(860, 580);
			this.txtDstv.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.txtDstv.Multiline = true;
			this.txtDstv.ReadOnly = true;
			this.txtDstv.ScrollBars = ScrollBars.Both;
			this.txtDstv.Font = new Font(FontFamily.GenericMonospace, 9f);
			this.txtDstv.Name = "txtDstv";
			this.txtDstv.Visible = false;

			this.ClientSize = new Size(860, 616);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnPrevious);
			this.Controls.Add(this.lblPage);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.pnlPage);
			this.Controls.Add(this.txtDstv);
			this.Name = "frmViewerForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
	}
}
