using System.IO;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    public partial class AsAccess
    {
        /// <summary>
        /// One pass of the designer on template lTemplate of store dsnSource. Closing the designer
        /// returns 0. Its preview runs the template on extract nExtractKey of model strName in
        /// strDirectory with operation lOper (the viewer for SHOW_THE_BOM) and returns 1, so that the
        /// caller reports what was saved (SavedFilePath) and opens the designer again.
        /// </summary>
        public int DesignBomAs(int lTemplate, eReportLocation dsnSource, int nExtractKey, string strDirectory, string strName, ref int lOper)
        {
            m_Template?.Dispose();
            m_Template = new BomTemplate(lTemplate, dsnSource, nExtractKey, strDirectory, strName);
            TemplateRunName = m_Template.TemplateRunName;
            SavedFilePath = "";
            using (frmTemplateDesigner designer = new frmTemplateDesigner(m_Template))
            {
                if (designer.ShowDialog() != DialogResult.Retry)
                {
                    return 0;
                }
            }
            // The constructor read the sortings before the designer's sorting dialog edited them.
            BomItem.SPSorting = new BomSorting(m_Template.ReportTypeNode, false);
            BomItem.DSorting = new BomSorting(m_Template.ReportTypeNode, true);
            BomMainPart.MPSorting = new BomSorting(m_Template.ReportTypeNode, true);
            m_Template.ShowBom(eModelExtractOptions.kUseFromDb, (eOperation)lOper);
            SavedFilePath = m_Template.SavedFilePath;
            return 1;
        }

        /// <summary>
        /// Shows a saved report document in the viewer. Returns 0 when there is no such file.
        /// </summary>
        public int PreviewRdf(string strFileName)
        {
            if (!File.Exists(strFileName))
            {
                return 0;
            }
            DataDynamics.ActiveReports.Document.Document document = new DataDynamics.ActiveReports.Document.Document();
            document.Load(strFileName);
            using (frmViewerForm viewer = new frmViewerForm(document))
            {
                viewer.Text = strFileName;
                viewer.ShowDialog();
            }
            return 1;
        }
    }
}
