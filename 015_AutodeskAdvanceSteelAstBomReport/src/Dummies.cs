using System;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Same signature as EventHandler, so methods written for it can be attached.
    /// </summary>
    public delegate void DstvTemplateChangedEventHandler(object sender, EventArgs e);
}

namespace ReportViewerAccessor
{
    // for ReportRpx - legacy code using the rpx subsystem for the preview of the stamps
    [Guid("7E0B5E8C-77D0-4058-AB7A-10E0D2C1AA92")]
    [ComVisible(true)]
    public interface IReportViewerAccessor
    {
        /// <summary>
        /// Declaration order fixes each member's COM slot; add new members after ShowReport.
        /// </summary>
        void LoadReport(string strFullPathReportName);
        void ShowReport();
    }
}
