using System;
using System.Windows;

namespace ManagementTools
{
    /// <summary>
    /// The main window: a taskbar of tabs whose first tab holds the launcher page; its place and
    /// size are kept in the settings (OptionsPage.MTRegistryPath).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            welcomeHeader.Identifier = AstTaskbarControls.ControlId.Welcome;
            welcomeHeader.IsButtonCloseHidden = true;
            welcomeHeader.ButtonTextMain = Title;
            welcomeHeader.ButtonTextTooltip = Title;
            launcherTab.Header = Title;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            double x, y, width, height;
            if (ReadNumber(OptionsPage.MTXPosition, out x) && ReadNumber(OptionsPage.MTYPosition, out y)
                && ReadNumber(OptionsPage.MTSizeX, out width) && ReadNumber(OptionsPage.MTSizeY, out height))
            {
                Left = x;
                Top = y;
                Width = width;
                Height = height;
            }
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Utilities.WriteSettingsEntry(OptionsPage.MTRegistryPath, OptionsPage.MTXPosition, RestoreBounds.Left.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Utilities.WriteSettingsEntry(OptionsPage.MTRegistryPath, OptionsPage.MTYPosition, RestoreBounds.Top.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Utilities.WriteSettingsEntry(OptionsPage.MTRegistryPath, OptionsPage.MTSizeX, RestoreBounds.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Utilities.WriteSettingsEntry(OptionsPage.MTRegistryPath, OptionsPage.MTSizeY, RestoreBounds.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private static bool ReadNumber(string valueName, out double value)
        {
            object stored = Utilities.ReadSettingsEntry(OptionsPage.MTRegistryPath, valueName);
            return double.TryParse(Convert.ToString(stored), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
    }
}
