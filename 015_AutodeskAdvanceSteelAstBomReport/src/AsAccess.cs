using System.IO;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// What the BOM program drives: runs a template on a model's extract (CreateBomAs) and hands
    /// back what the run used (UpdDerivedObject) and the file it saved (SavedFilePath).
    /// </summary>
    public partial class AsAccess : AstAccessInterface
    {
        BomTemplate m_Template;

        public AsAccess(bool automaticTests, bool silent)
        {
            BomUtils.AutomaticTests = automaticTests;
            BomUtils.RunSilent = silent;
        }

        /// <summary>The file the last run saved (RDF or DSTV path, or the viewer's save); empty when none.</summary>
        public string SavedFilePath { get; set; }

        public string TemplateRunName { get; set; }

        /// <summary>
        /// Runs template lTemplate of store dsnSource on extract nExtractKey of model strName in
        /// strDirectory, with operation lOper (eOperation). strReserved1 is the details path the
        /// RDF or DSTV result is saved to. Returns 1 when the template could be read, else 0.
        /// </summary>
        public int CreateBomAs(int nExtractKey, int lTemplate, eReportLocation dsnSource, string strDirectory, string strName,
                               ref int lOper, string strReserved1, long lReserved1, long lReserved2)
        {
            m_Template?.Dispose();
            m_Template = new BomTemplate(lTemplate, dsnSource, nExtractKey, strDirectory, strName) { SavedFilePath = strReserved1 };
            TemplateRunName = m_Template.TemplateRunName;
            if (!m_Template.isValid)
            {
                SavedFilePath = "";
                return 0;
            }
            m_Template.ShowBom(eModelExtractOptions.kUseFromDb, (eOperation)lOper);
            SavedFilePath = m_Template.SavedFilePath;
            return 1;
        }

        public DSCROOTSCOMLib.UpdReqDerivedObject UpdDerivedObject()
        {
            return m_Template != null ? m_Template.UpdDerivedObject() : new DSCROOTSCOMLib.UpdReqDerivedObjectClass();
        }

        /// <summary>Removes the report data file the runs wrote (%TEMP%\ProcessXml&lt;pid&gt;.xml).</summary>
        public void DeleteDataSourceFile()
        {
            string path = BomUtils.GetProcessXMLFullPath();
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
