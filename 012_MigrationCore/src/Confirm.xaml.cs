/*
 * Shows the closing dialog of a migration run. The message text and its colour depend on whether
 * errors occurred. The link opens the given url through the shell, and closing the dialog ends the
 * whole process.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MigrationCore.Properties;

namespace MigrationCore
{
    /// <summary>
    /// Interaction logic for Confirm.xaml
    /// </summary>
    public partial class Confirm : Window
    {
        public Confirm(string url, bool hasErrors)
        {
            InitializeComponent();
            tbFinish.Text = hasErrors ? Resource.FinishedProcessWithErrors : Resource.FinishedProcess;
            tbFinish.Foreground = hasErrors ? Brushes.Red : Brushes.Black;
            // The url is launched through the shell, and any launch failure is swallowed so it
            // cannot crash the dialog.
            link.RequestNavigate += (x, y) =>
            {
                try
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch { }
            };
        }

        private void ClosePopup_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // After the window closes, Kill ends the entire application, not just this dialog.
            Process.GetCurrentProcess().Kill();
        }

        private void DragWindow(object sender, RoutedEventArgs e)
        {
            DragMove();
        }
    }
}
