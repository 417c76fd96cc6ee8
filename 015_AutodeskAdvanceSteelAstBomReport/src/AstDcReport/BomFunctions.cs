using System;
using System.Runtime.InteropServices;

namespace AstDcReport
{
    /// <summary>
    /// Helper: for lauching the module from within Advance Steel - commands and block
    /// </summary>
    [Guid("B3E03318-7896-3AF6-820D-B5D5DEC7590F")]
    [ComVisible(true)]
    public interface AstDcReportInterface
    {
        /// <summary>
        /// COM clients bind to members by declaration order; do not reorder them or insert new
        /// ones, add at the end.
        /// </summary>
        int StartReport(string reportName);
        int addSection(string sectionName);
        int addLine(string line);
        int writeXml(string fileName);
        /// <summary>
        /// COM has no overloads, so this second writeXml is exported under a decorated name.
        /// </summary>
        string writeXml();
    }
}

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Accessor interface to the module
    /// </summary>
    [Guid("18CAFE42-A65F-3BBD-965B-42B0197DC219")]
    [ComVisible(true)]
    public interface AstAccessInterface
    {
        // creates the output doccument
        int CreateBomAs(int nExtractKey, int lTemplate,
                        eReportLocation dsnSource, string strDirectory, string strName,
                        ref int lOper, string strReserved1, long lReserved1, long lReserved2);

        // launch with design time mode (in Bom: return Bom SmartObjects) - No output docum/ent
        int DesignBomAs(int lTemplate, eReportLocation dsnSource,
                        int nExtractKey, string strDirectory, string strName,  ref int retCode);

        int PreviewRdf(string strFileName);

        // manipulation functions on result data
        DSCROOTSCOMLib.UpdReqDerivedObject UpdDerivedObject();
        void DeleteDataSourceFile();

    }

    /// <summary>
    /// Starter for bom extract report
    /// </summary>
    [Guid("94F5A8B3-5FD6-3C83-B95F-3AD503F2F246")]
    [ComVisible(true)]
    public interface AstBomStarterInterface
    {
        // Points to the extract file
        int ModelExtractKey { get; set; }
        int TemplateKey { get; set; }

        int TemplateLocation { get; set; }

        string ModelPath { get; set; }
        string ModelName { get; set; }

        int CommunicationCode { get; set; }

        // for dstv files
        string DetailFullPathName { get; set; }

        // result function interface
        DSCROOTSCOMLib.UpdReqDerivedObject UpdDerivedObject { get; }

        void Execute();
    }
}
