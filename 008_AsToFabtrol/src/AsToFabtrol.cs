/*
 * Shows a WPF dialog that collects export settings: an output folder, a file-name suffix and three
 * list checkboxes. The folder box starts with the active drawing's folder, and every caption is
 * read by number from the Advance Steel prompt store. OK and Cancel set DialogResult so the code
 * that opened the dialog can decide whether to read Path and ListSuffix. The assembly attributes
 * register Plugin as the extension application and AsToFabtrolCommands as the command class.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'FabTrolDlg' is unsupported on: 'ios', 'maccatalyst', 'tvos'

using System.Runtime.CompilerServices;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.Documentation;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.DerivedDocuments;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Runtime;
using Autodesk.AdvanceSteel.Scheduling;
using Autodesk.AdvanceSteel.Services;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Units;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using ASFilerLib;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

using System.Windows;
using System.Windows.Controls;
using System.Runtime.Versioning;
using System.IO;

[assembly: ExtensionApplication(typeof(AsToFabtrol.Plugin))]
[assembly: CommandClass(typeof(AsToFabtrol.AsToFabtrolCommands))]

namespace AsToFabtrol
{
    [SupportedOSPlatform("Windows")]
    public partial class FabTrolDlg : Window
    {
        public FabTrolDlg()
        {
            InitializeComponent();
            InitializePrompts();
            // DWGPREFIX is the active drawing's folder and ends with a backslash; path building
            // elsewhere trims trailing backslashes before joining.
            tBoxPath.Text = (string)Application.GetSystemVariable("DWGPREFIX");
        }

        void InitializePrompts()
        {
            // Captions come from prompts 50020 to 50027, so changing a label means changing the
            // prompt store, not this code.
            Title = AstCrtlDb.Instance.readUPS_PRP(50027);
            chkAssemblyList.Content = AstCrtlDb.Instance.readUPS_PRP(50020);
            chkDrawingList.Content = AstCrtlDb.Instance.readUPS_PRP(50021);
            chkRevList.Content = AstCrtlDb.Instance.readUPS_PRP(50022);
            lblFilesSuffix.Content = AstCrtlDb.Instance.readUPS_PRP(50023);
            lblExportPath.Content = AstCrtlDb.Instance.readUPS_PRP(50024);
            btnOk.Content = AstCrtlDb.Instance.readUPS_PRP(50025);
            btnCancel.Content = AstCrtlDb.Instance.readUPS_PRP(50026);
        }

        /// <summary>
        /// Both properties return the raw box text with no validation, so either may be empty.
        /// </summary>
        public string Path { get { return tBoxPath.Text; } }
        public string ListSuffix { get { return tBoxSuffix.Text; } }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = tBoxPath.Text;
            // The dialog's result is ignored; on Cancel, SelectedPath keeps the value set just
            // above, so the box text is unchanged.
            folderBrowserDialog.ShowDialog();
            tBoxPath.Text = folderBrowserDialog.SelectedPath;
        }

        /// <summary>
        /// Whichever way this box toggles, all three list checkboxes end up unchecked.
        /// </summary>
        private void cbAllExports_CheckedChanged(object sender, RoutedEventArgs e)
        {
            bool bIsChecked = false;
            chkAssemblyList.IsChecked = bIsChecked;
            chkDrawingList.IsChecked = bIsChecked;
            chkRevList.IsChecked = bIsChecked;
        }

        private void cbExports_CheckedChanged(object sender, RoutedEventArgs e)
        {

        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A true result is the signal that Path and ListSuffix hold values the user accepted.
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void tBoxSuffix_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}




namespace AsToFabtrol
{  
    /// <summary>
    /// Loaded through the ExtensionApplication attribute; load and unload do no work.
    /// </summary>
    public sealed class Plugin : IExtensionApplication
    {
        void IExtensionApplication.Initialize()
        {            
        }
        void IExtensionApplication.Terminate() { }
    }
}
