/*
 * A dialog that edits the sort keys of one report section, kept as Sort elements under Sorting
 * (for the section named "Detail") or MPSorting (any other section) in the report definition XML
 * passed in. The constructor fills SortTokens from the existing Sort elements, and FreeTokens from
 * the section's control data fields that are not sorted yet. The arrow buttons move names between
 * the two lists and reorder SortTokens, and a repeated selection of the same sort entry flips its
 * direction. Only the OK handler writes back, rebuilding the sort element in list order from names
 * mapped back to data fields through BomDbAccess.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Xml;
using DataDynamics.ActiveReports;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;

namespace Autodesk.AdvanceSteel.AstBomReport
{
	/// <summary>
	/// One sort key: the displayed run name plus its direction. It equals another SortItem or a
	/// plain string with the same Text, and the constructor's IndexOf check with a bare name string
	/// depends on that match.
	/// </summary>
	public class SortItem
	{
		/// <summary>
		/// Keeps the enum's default value until a dir attribute is read or the user toggles it.
		/// </summary>
		public eSortingDirection SortDirection;
		public string Text = "";

		public SortItem(string textToDisplay)
		{
			Text = textToDisplay;
		}
		public override string ToString()
		{
			return Text;
		}
		/// <summary>
		/// The exact GetType comparison means a subclass instance, or any other type, is never
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool bRet = false;

			if (obj != null)
			{
				if (obj.GetType() == typeof(SortItem))
					bRet = ((SortItem)obj).Text == Text;
				else if (obj.GetType() == typeof(string))
					bRet = obj.ToString() == Text;
			}
			
			return bRet;
		}
		public override int GetHashCode()
		{
			return Text.GetHashCode();
		}
	}

	/// <summary>
	/// This form allows the user to define the sorting of a section
	/// </summary>
	public class frmSorting : System.Windows.Forms.Form
	{
		private System.Xml.XmlDocument m_ReportDefinitionXml;
		/// <summary>
		/// Set once in the constructor; it picks Sorting or MPSorting both when reading and when
		/// saving.
		/// </summary>
		private bool m_bIsDetail;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblResult;
		private System.Windows.Forms.ListBox SortTokens;
		private System.Windows.Forms.ListBox FreeTokens;
		private System.Windows.Forms.Label lblSource;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnLeft;
		private System.Windows.Forms.Button btnRight;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Button btnUp;
		/// <summary>
		/// The SortTokens index seen by the last SortTokens_SelectedIndexChanged call; -1 means
		/// none, so the next selection cannot count as a repeat and toggle.
		/// </summary>
		private int m_nSelectedItem = -1;

		/// <summary>
		/// The given XmlDocument is edited in place, and only by btnOk_Click.
		/// </summary>
		public frmSorting(DataDynamics.ActiveReports.Section selectedSection, XmlDocument _reportXml)
		{
			InitializeComponent();
			Icon=System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
			
			LocalizeGui();


			m_ReportDefinitionXml = _reportXml;
			SortTokens.Items.Clear();
			FreeTokens.Items.Clear();

			m_bIsDetail = selectedSection.Name == "Detail";
			XmlNodeList sortNodes = null;
			if (m_bIsDetail)
			{
				sortNodes = m_ReportDefinitionXml.SelectNodes("//ActiveReportsLayout/ReportType/Sorting/Sort");

			}
			else
			{
				sortNodes = m_ReportDefinitionXml.SelectNodes("//ActiveReportsLayout/ReportType/MPSorting/Sort");

			}
			// Sort elements without a key, or whose key maps to an empty run name, are skipped. A
			// repeated key adds no second entry, so the first entry and its direction stay.
			foreach (XmlNode sortnode in sortNodes)
			{
				XmlAttribute xaKey = BomUtils.FindAttributeByName(sortnode.Attributes, "key");
				if (xaKey != null)
				{
					string strNieName = BomDbAccess.GetTokenRunName(xaKey.InnerXml);
					if (!string.IsNullOrEmpty(strNieName))
					{
						SortItem item = new SortItem(strNieName);
						if (!SortTokens.Items.Contains(item))
						{
							SortTokens.Items.Add(item);
						}

						xaKey = BomUtils.FindAttributeByName(sortnode.Attributes, "dir");
						if(xaKey != null)
						{
							// The comparison ignores case. Any value other than "up", such as
							// "Down" or "x", gives kDown, and a missing dir leaves the default.
							item.SortDirection = xaKey.InnerXml.ToUpper()=="UP" ? eSortingDirection.kUp : eSortingDirection.kDown;
						}
					}
				}
			}
			// Only controls bound to a data field are offered. Outside the Detail section the
			// field must also be in the IsMPTokenUsed4Sorting list. Names already in SortTokens
			// are left out.
			foreach (DataDynamics.ActiveReports.ARControl item in selectedSection.Controls)
			{
				if (!string.IsNullOrEmpty(item.DataField))
				{
					if( m_bIsDetail || IsMPTokenUsed4Sorting(item.DataField))
					{
						string strNieName = BomDbAccess.GetTokenRunName(item.DataField);
						if (!string.IsNullOrEmpty(strNieName) && SortTokens.Items.IndexOf(strNieName) < 0)
						{
							FreeTokens.Items.Add(strNieName);
						}
					}
				}
			}
		}

		#region localize GUI

		// localize GUI
		void LocalizeGui()
		{
			// Captions come from the localized GUI text table. The lists and arrow buttons keep
			// their resource texts.
			this.Text			= AstCrtlDb.Instance.readGUI_PRP(27095);
			btnOk.Text			= AstCrtlDb.Instance.readGUI_PRP(27005);
			btnCancel.Text		= AstCrtlDb.Instance.readGUI_PRP(27006);
			lblSource.Text		= AstCrtlDb.Instance.readGUI_PRP(27096);
			lblResult.Text		= AstCrtlDb.Instance.readGUI_PRP(27097);
		}

		#endregion
		
		/// <summary>
		/// btnOk has DialogResult OK, so the form closes after this handler. It also closes when
		/// the early return below skips saving because ReportType is missing.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			//remove the previous stored Sorting
			XmlNode xmlUserData = null;
			string strSortData;
			if(m_bIsDetail)
			{
				xmlUserData = m_ReportDefinitionXml.SelectSingleNode("//ActiveReportsLayout/ReportType/Sorting");
				if (xmlUserData == null)
				{
					XmlNode xmlReportType = m_ReportDefinitionXml.SelectSingleNode("//ActiveReportsLayout/ReportType");
					if(xmlReportType == null)
					{
						return;
					}
					xmlUserData = m_ReportDefinitionXml.CreateNode("element", "Sorting", "");
					xmlReportType.AppendChild(xmlUserData);
				}
			}
			else
			{
				xmlUserData = m_ReportDefinitionXml.SelectSingleNode("//ActiveReportsLayout/ReportType/MPSorting");
				if (xmlUserData == null)
				{
					XmlNode xmlReportType = m_ReportDefinitionXml.SelectSingleNode("//ActiveReportsLayout/ReportType");
					if(xmlReportType == null)
					{
						return;
					}
					xmlUserData = m_ReportDefinitionXml.CreateNode("element", "MPSorting", "");
					xmlReportType.AppendChild(xmlUserData);
				}
			}
			// RemoveAll clears both the child Sort elements and any attributes of the container
			// before it is rebuilt.
			xmlUserData.RemoveAll();
			strSortData = "";
			// go thru the new list and try to create a new Sorting
			for (int i=0; i<SortTokens.Items.Count;++i)
			{
				SortItem item = SortTokens.Items[i] as SortItem;
				string strDataField = BomDbAccess.GetTokenDataField(item.ToString());
				if(!string.IsNullOrEmpty(strDataField))
				{
					// The "../" prefix is stripped, so a field "../MNum" is saved as key "MNum".
					if( strDataField.StartsWith("../", System.StringComparison.CurrentCulture))
					{
						strDataField = strDataField.Substring(3);
					}
					// List order becomes sort priority. For example, entries A (Up) then B (Down)
					// give the key for A with dir="Up", followed by the key for B with dir="Down".
					// Entries whose data field lookup is empty are dropped.
					strSortData += "<Sort key=\"" + strDataField+ "\"";
					if(item.SortDirection == eSortingDirection.kUp)
					{
						strSortData += " dir=\"Up\"/>";
					}
					else
					{
						strSortData += " dir=\"Down\"/>";
					}
				}
			}
			// Assigning InnerXml parses the built text into child nodes. An empty list leaves the
			// container empty.
			xmlUserData.InnerXml = strSortData;
		}

		/// <summary>
		/// Moves the selected free name into SortTokens as a new SortItem with the default
		/// direction, then selects the first remaining free name so repeated clicks keep moving
		/// names.
		/// </summary>
		private void btnLeft_Click(object sender, System.EventArgs e)
		{
			if (FreeTokens.SelectedIndex != -1)
			{
				string strNieName = (string)FreeTokens.Items[FreeTokens.SelectedIndex];
				SortItem item = new SortItem(strNieName);
				if (!SortTokens.Items.Contains(item))
				{
					SortTokens.Items.Add(item);
				}
				FreeTokens.Items.Remove(strNieName); 
				if (FreeTokens.Items.Count > 0)
				{
					FreeTokens.SelectedIndex = 0; 
				}
			}
		}

		/// <summary>
		/// Moves the selected sort entry back to FreeTokens; its direction is lost.
		/// </summary>
		private void btnRight_Click(object sender, System.EventArgs e)
		{
			if (SortTokens.SelectedIndex != -1)
			{
				SortItem item = (SortItem)SortTokens.Items[SortTokens.SelectedIndex];
				if (!FreeTokens.Items.Contains(item.ToString()))
				{
					FreeTokens.Items.Add(item.ToString());
				}
				SortTokens.Items.Remove(item); 
				if (SortTokens.Items.Count > 0)
				{
					// Reset before selecting index 0, so that selection is not read as a second
					// click on the same entry, which would flip its direction.
					m_nSelectedItem = -1;
					SortTokens.SelectedIndex = 0; 
				}
			}
		}

		/// <summary>
		/// Enables Up and Down by position. For example, with three entries, index 0 disables Up,
		/// index 2 disables Down, and index 1 enables both; a single entry disables both.
		/// </summary>
		private void SortTokens_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (SortTokens.SelectedIndex != -1)
			{
				btnRight.Enabled = true;
				if(SortTokens.SelectedIndex==0)
				{
					btnUp.Enabled=false;
				}
				else
				{
					btnUp.Enabled=true;
				}
				if(SortTokens.SelectedIndex==(SortTokens.Items.Count-1))
				{
					btnDown.Enabled=false;
				}
				else
				{
					btnDown.Enabled=true;
				}
				// The same index reported again counts as a second selection of that entry and
				// flips its direction. Refresh repaints the arrow icon drawn in
				// SortTokens_DrawItem.
				if(m_nSelectedItem == SortTokens.SelectedIndex)
				{
					//toggle the soort direction
					SortItem item = (SortItem)SortTokens.Items[SortTokens.SelectedIndex];
					if(item.SortDirection==eSortingDirection.kUp)
					{
						item.SortDirection=eSortingDirection.kDown;
					}
					else
					{
						item.SortDirection=eSortingDirection.kUp;
					}
					SortTokens.Refresh();
				}
				m_nSelectedItem = SortTokens.SelectedIndex;
			}
			else
			{
				btnRight.Enabled = false;
				btnUp.Enabled = false;
				btnDown.Enabled = false;
			}
		}

		private void FreeTokens_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (FreeTokens.SelectedIndex != -1)
			{
				btnLeft.Enabled = true; 
			}
			else
			{
				btnLeft.Enabled = false; 
			}
		}

		/// <summary>
		/// move the selected item one place up in the list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnUp_Click(object sender, System.EventArgs e)
		{
			// Expects a selection of at least 1; SortTokens_SelectedIndexChanged disables btnUp at
			// index 0 or with no selection. The new SelectedIndex differs from m_nSelectedItem, so
			// moving an entry does not toggle it.
			int nSelected = SortTokens.SelectedIndex;
			SortItem selectedItem = (SortItem)SortTokens.Items[nSelected];
			SortTokens.Items.RemoveAt(nSelected);
			SortTokens.Items.Insert(nSelected-1,selectedItem);
			SortTokens.SelectedIndex = nSelected - 1;
		}

		/// <summary>
		/// move the selected item one place down
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDown_Click(object sender, System.EventArgs e)
		{
			// Expects a selection below the last index; SortTokens_SelectedIndexChanged disables
			// btnDown on the last entry.
			int nSelected = SortTokens.SelectedIndex;
			SortItem selectedItem = (SortItem)SortTokens.Items[nSelected];
			SortTokens.Items.RemoveAt(nSelected);
			SortTokens.Items.Insert(nSelected+1,selectedItem);
			SortTokens.SelectedIndex = nSelected + 1;
		}
		/// <summary>
		/// Lists the data fields a non-Detail section may offer for sorting. The match is exact and
		/// case-sensitive, so some names appear both with and without the "../" prefix; any other
		/// string gives false.
		/// </summary>
		private static bool IsMPTokenUsed4Sorting(string strToken)
		{
			bool bRet = false;
			switch (strToken) 
			{
				case "../MName": 
				case "../MNum":
				case "../MQuantity":
				case "../MUnitAmount":
				case "../MTotalAmount":
				case "../MAssembly":
				case "../MUnitWeight":
				case "../MX":
				case "../MY":
				case "../MZ":
				case "../MTotalWeight":
				case "../MTotalExactWeight":
				case "../MUnitPaint":
				case "../MTotalPaint":
				case "../MTotalBoltsAmount":
				case "../MApprovalStatus":
				case "../MApprovalStatusCode":
				case "../MApprovalComment":
				case "../MLoadNumber":
				case "../MCarrier":
				case "../MDeliveryDate":
				case "../MShippedDate":
				case "../MGalvanizingConstructionClass":
				case "../MGalvanizingDetailClass":
				case "../MGalvanizingConfidence":

				case "IMQuantity":
				case "IMNum":
				case "IMName":
				case "IMUnitAmount":
				case "IMTotalAmount":
				case "IMPrice":
				case "IMTotalPrice":
				case "IMAssembly":
				case "IMUnitWeight":
				case "IMX":
				case "IMY":
				case "IMZ":
				case "IMTotalWeight":
				case "IMTotalExactWeight":
				case "IMUnitPaint":
				case "IMTotalPaint":
				case "IMTotalBoltsAmount":
				case "IDensity":

				case "DDrawingName":
				case "../DDrawingName":
				case "../DDrawingPath":
				case "DDrawingPath":
				case "../DDrawingType":
				case "DDrawingType":
				case "../DDrawingNumber":
				case "DDrawingNumber":
				case "../DPrototypeName":
				case "DPrototypeName":
				case "../DDrawingDate":
				case "DDrawingDate":
				case "../DDrawingUpdateStatus":
				case "DDrawingUpdateStatus":
				case "../DRevisionMark":
				case "DRevisionMark":
				case "../DRevisionDate":
				case "DRevisionDate":
				case "../DRevisionAuthor":
				case "DRevisionAuthor":
				case "../DRevisionDescription":
				case "DRevisionDescription":
				case "../DDrawingApprovalStatus":
				case "DDrawingApprovalStatus":
				case "../DDrawingApprovalComment":
				case "DDrawingApprovalComment":
					bRet = true;
					break;
			}
			return bRet;
		}

		/// <summary>
		/// Each read builds a new Icon from the embedded resource stream, and SortTokens_DrawItem
		/// reads one for every item it paints.
		/// </summary>
		private System.Drawing.Icon UpArrowIcon
		{
			get
			{
				return new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Autodesk.AdvanceSteel.AstBomReport.Resources.arrow_up.ico"));
			}
		}

		private System.Drawing.Icon DownArrowIcon
		{
			get
			{
				return new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Autodesk.AdvanceSteel.AstBomReport.Resources.arrow_down.ico"));
			}
		}

		/// <summary>
		/// SortTokens uses owner drawing. Each row gets a 16x16 direction icon at the left, drawn 2
		/// pixels above the row top, and the text starts 16 pixels to the right. A negative index,
		/// as with an empty list, paints only the background.
		/// </summary>
		private void SortTokens_DrawItem(object sender, DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index < 0)
			{
				return;
			}

			System.Drawing.Icon icon = ((SortItem)SortTokens.Items[e.Index]).SortDirection == eSortingDirection.kUp ? UpArrowIcon : DownArrowIcon;
			e.Graphics.DrawIcon(icon, new System.Drawing.Rectangle(new System.Drawing.Point(e.Bounds.Left, e.Bounds.Top - 2), new System.Drawing.Size(16, 16)));

			System.Drawing.StringFormat format = new System.Drawing.StringFormat();
			format.LineAlignment = System.Drawing.StringAlignment.Near;
			System.Drawing.Rectangle rect = System.Drawing.Rectangle.FromLTRB(e.Bounds.Left + 16, e.Bounds.Top, e.Bounds.Right, e.Bounds.Bottom);
			e.Graphics.DrawString(SortTokens.Items[e.Index].ToString(), e.Font, new System.Drawing.SolidBrush(e.ForeColor), rect, format);

			e.DrawFocusRectangle();
		}

		protected override void Dispose(bool disposing)
		{
			// components holds designer-created components and may be null.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSorting));
			this.lblResult = new System.Windows.Forms.Label();
			this.SortTokens = new System.Windows.Forms.ListBox();
			this.FreeTokens = new System.Windows.Forms.ListBox();
			this.lblSource = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnRight = new System.Windows.Forms.Button();
			this.btnLeft = new System.Windows.Forms.Button();
			this.btnDown = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblResult
			// 
			resources.ApplyResources(this.lblResult, "lblResult");
			this.lblResult.Name = "lblResult";
			// 
			// SortTokens
			// 
			this.SortTokens.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.SortTokens.FormattingEnabled = true;
			resources.ApplyResources(this.SortTokens, "SortTokens");
			this.SortTokens.Name = "SortTokens";
			this.SortTokens.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.SortTokens_DrawItem);
			this.SortTokens.SelectedIndexChanged += new System.EventHandler(this.SortTokens_SelectedIndexChanged);
			// 
			// FreeTokens
			// 
			this.FreeTokens.FormattingEnabled = true;
			resources.ApplyResources(this.FreeTokens, "FreeTokens");
			this.FreeTokens.Name = "FreeTokens";
			this.FreeTokens.SelectedIndexChanged += new System.EventHandler(this.FreeTokens_SelectedIndexChanged);
			// 
			// lblSource
			// 
			resources.ApplyResources(this.lblSource, "lblSource");
			this.lblSource.Name = "lblSource";
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.Name = "btnOk";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnRight
			// 
			resources.ApplyResources(this.btnRight, "btnRight");
			this.btnRight.Name = "btnRight";
			this.btnRight.UseVisualStyleBackColor = false;
			this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
			// 
			// btnLeft
			// 
			resources.ApplyResources(this.btnLeft, "btnLeft");
			this.btnLeft.Name = "btnLeft";
			this.btnLeft.UseVisualStyleBackColor = false;
			this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
			// 
			// btnDown
			// 
			resources.ApplyResources(this.btnDown, "btnDown");
			this.btnDown.Name = "btnDown";
			this.btnDown.UseVisualStyleBackColor = false;
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// btnUp
			// 
			resources.ApplyResources(this.btnUp, "btnUp");
			this.btnUp.Name = "btnUp";
			this.btnUp.UseVisualStyleBackColor = false;
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// frmSorting
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnRight);
			this.Controls.Add(this.btnLeft);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.lblSource);
			this.Controls.Add(this.lblResult);
			this.Controls.Add(this.SortTokens);
			this.Controls.Add(this.FreeTokens);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSorting";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
    #endregion
  }
}
