using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using ASUtils = Autodesk.AdvanceSteel.DotNetRoots.Utility;

namespace ManagementTools
{
    /// <summary>Interaction logic for dialog.</summary>
    public partial class InputDialog : Window
    {
        /// <summary>
        /// Result codes returned by DoModal; OK is 1 and cancel is -1, not the Windows MessageBox
        /// values.
        /// </summary>
        public static int IDOK = 1;
        public static int IDCANCEL = -1;

        private int returnValue;

        public InputDialog() => InitializeComponent();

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
            // Preset to cancel so closing through the title bar close button or Alt+F4 reports
            // cancel; only the OK handler changes it.
            returnValue = InputDialog.IDCANCEL;
            // The bool? from ShowDialog is ignored because the outcome is carried in returnValue.
            _ = ShowDialog();
            return returnValue;
        }
        #endregion

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Must be set before Close, since Close ends ShowDialog and DoModal reads the field
            // right after.
            returnValue = InputDialog.IDOK;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            returnValue = InputDialog.IDCANCEL;
            Close();
        }
    }
}
