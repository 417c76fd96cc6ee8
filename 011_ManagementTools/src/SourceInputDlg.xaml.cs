using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using ASUtils = Autodesk.AdvanceSteel.DotNetRoots.Utility;

namespace ManagementTools
{
    /// <summary>Interaction logic for dialog.</summary>
    public partial class SourceInputDlg : Window
    {
        public static int IDOK = 1;
        public static int IDCANCEL = -1;

        private int returnValue;

        public SourceInputDlg() => InitializeComponent();

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Close button is inside the template, so we have to bind this event after the template is loaded
            if (Template.FindName("BnClose", this) is Button bnClose)
                bnClose.Click += new RoutedEventHandler(CloseClick);

            // dummy title bar for dragging the window
            if (Template.FindName("DummyTitleBar", this) is Border titleBar)
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(TitleBarDrag);
        }

        // Handles the dragging of the window with the dummy title bar.
        private void TitleBarDrag(object sender, MouseButtonEventArgs e) => DragMove();

        // Handles the close button click, calls Close() to close the window
        private void CloseClick(object sender, RoutedEventArgs e) => Close();

        #region Interface

        public int DoModal()
        {
            // Preset to cancel so closing any way but OK reports cancel.
            returnValue = SourceInputDlg.IDCANCEL;
            _ = ShowDialog();
            return returnValue;
        }
        #endregion

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close, since DoModal reads the field once ShowDialog returns.
            returnValue = SourceInputDlg.IDOK;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            returnValue = SourceInputDlg.IDCANCEL;
            Close();
        }
    }
}
