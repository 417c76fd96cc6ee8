/*
 * Asks for a profile name in a modal dialog whose title, label and button captions are looked up
 * as prompts through OleDbReader. DoModal shows the dialog and returns IDOK only when OK is
 * clicked with non-empty text; any other way of closing leaves IDCANCEL. WindowLoaded wires the
 * close button and drag area found by name in the window template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Shell;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using ManagementTools;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for MTInputDlg.xaml
    /// </summary>
    public partial class MTInputDlg : Window
    {
        public static int IDOK = 1;
        public static int IDCANCEL = -1;
        /// <summary>
        /// Starts as IDCANCEL so closing without clicking OK reports a cancel.
        /// </summary>
        private int returnValue = IDCANCEL;
        /// <summary>
        /// Reads the text box live, so it still holds the entered name after the dialog closes.
        /// </summary>
        public string InputText { get { return ProfileName.Text; } }

        /// <summary>
        /// These are prompt keys passed to ReadPrompt, not the text the user sees.
        /// </summary>
        private string sProfName = "IDS_SIZES_PROF_NAME";
        private string sEnterName = "IDS_SIZES_PROF_NAME2";
        private string sOK = "IDS_SIZES_OK";
        private string sCancel = "IDS_SIZES_CANCEL";

        public MTInputDlg()
        {
            InitializeComponent();
            InitializePrompts();
            this.Owner = Application.Current.MainWindow;

            ProfileName.Focus();
        }

        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            //Find button "Close" in the ControlTemplate and add the Click event
            Button buttonClose = Template.FindName("BnClose", this) as Button;
            // Template parts that are missing are skipped instead of failing.
            if (buttonClose != null)
                buttonClose.Click += CloseClick;

            Border border = Template.FindName("DummyTitleBar", this) as Border;
            if (border != null)
                border.MouseLeftButtonDown += TitleBarDrag;
        }

        void TitleBarDrag(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void InitializePrompts()
        {
            this.Title = OleDbReader.ReadPrompt(sProfName, OleDbReader.PromptClass.MTControl);
            ProfileLabel.Text = OleDbReader.ReadPrompt(sEnterName, OleDbReader.PromptClass.MTControl);
            buttonCancel.Content = (string) OleDbReader.ReadPrompt(sCancel, OleDbReader.PromptClass.MTControl);
            buttonOK.Content = (string)OleDbReader.ReadPrompt(sOK, OleDbReader.PromptClass.MTControl);
        }

        private void OnBannerClick(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left mouse button is down, hence the button check.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        public int DoModal()
        {
            // Reset before showing so only an OK click during this showing can yield IDOK.
            returnValue = IDCANCEL;
            ShowDialog();

            return returnValue;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Backs up the disabled OK button: empty text still counts as a cancel.
            if (InputText.Length == 0)
                returnValue = IDCANCEL;
            else
                returnValue = IDOK;

            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            returnValue = IDCANCEL;
            Close();
        }

        private void ProfileName_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Disabled first and re-enabled only for non-empty text, so OK's state always follows
            // the current text.
            buttonOK.IsEnabled = false;
            var textBox = sender as TextBox;
            if(textBox != null && !string.IsNullOrEmpty(textBox.Text)) 
                buttonOK.IsEnabled = true;
        }
    }
}
