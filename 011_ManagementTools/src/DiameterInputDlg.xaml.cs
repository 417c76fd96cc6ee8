/*
 * A modal window with an OK or Cancel result: DoModal shows it and returns IDOK or IDCANCEL. The
 * window's control template supplies a close button and a draggable title bar, which are wired up
 * once the window has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for DiameterInputDlg.xaml
    /// </summary>
    public partial class DiameterInputDlg : Window
    {
        public static int IDOK = 1;
        public static int IDCANCEL = -1;
        private int returnValue;

        public DiameterInputDlg()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The parts are looked up by name in the control template, which has been applied by load
        /// time. A part that is missing is skipped rather than causing an error.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var button = Template.FindName("BnClose", this) as Button;
            if (button != null)
                button.Click += new RoutedEventHandler(CloseClick);

            var border = Template.FindName("DummyTitleBar", this) as Border;
            if (border != null)
                border.MouseLeftButtonDown += new MouseButtonEventHandler(TitleBarDrag);

        }

        private void TitleBarDrag(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public int DoModal()
        {
            // Presets IDCANCEL before the blocking ShowDialog, so closing through the template's
            // close button or any path other than OK returns IDCANCEL. Only buttonOK_Click sets
            // IDOK.
            returnValue = IDCANCEL;
            this.ShowDialog();
            return returnValue;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            returnValue = IDOK;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            returnValue = IDCANCEL;
            Close();
        }
    }
}
