/*
 * Dialog code-behind that fills the content model when constructed, binds the combo box and
 * checkbox to it, and writes settings to the registry only when OK is pressed.
 */
using System.Diagnostics;
using System.Windows;

namespace Autodesk.AdvanceSteel.ASContentSwitch
{
    /// <summary>
    /// Interaction logic for ContentSwitchWindow.xaml
    /// </summary>
    public partial class ContentSwitchWindow : Window
    {
        public ContentModel pMan = new ContentModel();

        public ContentSwitchWindow()
        {
            // Order matters: controls must exist before binding, and the model is filled before it
            // becomes the DataContext because InitContentManagerData sets fields without raising
            // change events.
            InitializeComponent();
            pMan.InitContentManagerData();
            InitializeControls();
        }

        private void InitializeControls()
        {
            ContentComboBox.DataContext = pMan;
            ShowCheckbox.DataContext = pMan;
        }

        private void DragWindow(object sender, RoutedEventArgs e)
        {
            DragMove();
        }

        private void HelpCommand(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(MainResources.HelpUrl) { UseShellExecute = true });
        }


        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes without writing, so the registry settings stay as they were.
            this.Close();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            pMan.WriteSettingsInRegistry();
            DialogResult = true;
        }
    }
}
