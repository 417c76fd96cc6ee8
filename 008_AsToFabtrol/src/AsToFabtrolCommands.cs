using Autodesk.AdvanceSteel.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AsToFabtrol
{
    /// <summary>
    /// The command class named in the assembly's CommandClass attribute.
    /// </summary>
    public class AsToFabtrolCommands
    {
        /// <summary>
        /// Shows the export dialog and, on OK, exports the checked lists with the chosen folder and suffix.
        /// </summary>
        [CommandMethod("AsToFabtrol", "AsToFabtrol", "AsToFabtrol", CommandFlags.Modal)]
        public void ExportToFabtrol()
        {
            FabTrolDlg dlg = new FabTrolDlg();
            if (AcadApp.ShowModalWindow(dlg) == true)
            {
                ExportOptions options = new ExportOptions { Path = dlg.Path, Suffix = dlg.ListSuffix };
                Export(options, dlg.chkRevList.IsChecked == true);
            }
        }

        /// <summary>
        /// Only the drawing revision list has an exporter; the assembly and drawing lists have none.
        /// </summary>
        internal static void Export(ExportOptions options, bool revisionList)
        {
            if (revisionList)
                new ExportRevisionList().exportRevisionList(options);
        }
    }
}
