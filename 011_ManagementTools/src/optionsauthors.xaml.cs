/*
 * A modal dialog that collects a new author key and its display text. It rejects a key that
 * already appears in column 0 of the authors table it was given, and it reports acceptance through
 * Status. The OK button is enabled only while both text boxes hold non-blank text; the load
 * handler and both TextChanged handlers keep it in step. After ShowDialog returns, the caller
 * reads Status and the two text boxes, and the dialog itself only reads the table.
 */
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for OptionsAuthors.xaml
    /// </summary>
    public partial class OptionsAuthors : Window
    {
        #region User Strings

        /// <summary>
        /// These are prompt identifiers passed to OleDbReader.ReadPrompt in InitializePrompts, and
        /// the text shown on screen comes from that lookup.
        /// </summary>
        private string IDS_WND_CREATE_AUTHOR = "IDS_WND_CREATE_AUTHOR";
        private string IDS_WND_EDIT_AUTHOR_NAME = "IDS_WND_EDIT_AUTHOR_NAME";
        private string IDS_WND_EDIT_AUTHOR_TEXT = "IDS_WND_EDIT_AUTHOR_TEXT";

        private string IDS_WND_AUTHOR_TITLE = "IDS_WND_AUTHOR_TITLE";

        private string IDS_OK = "IDS_OK";
        private string IDS_CANCEL = "IDS_CANCEL";

        /// <summary>
        /// These are the caption and message identifiers for the duplicate-key error box shown by
        /// BnOkClick.
        /// </summary>
        private string IDS_IODLG_ERROR = "IDS_IODLG_ERROR";
        private string IDS_WND_AUTHOR_KEY_ERROR = "IDS_WND_AUTHOR_KEY_ERROR";

        #endregion

        #region Constructors and Destructors

        public OptionsAuthors(DataTable authorsTable)
        {
            // The dialog keeps the table only for the duplicate-key check in BnOkClick and never
            // modifies it.
            _authorsTable = authorsTable;
            InitializeComponent();
            InitializePrompts();
        }

        #endregion

        #region Events

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // The initial OK state uses the same non-blank rule as the TextChanged handlers, so
            // any text present at load time is taken into account.
            BnOk.IsEnabled = !string.IsNullOrWhiteSpace(EditKey.Text) && !string.IsNullOrWhiteSpace(EditText.Text);

            // The close button and drag area live in the window's control template, so they are
            // looked up after load. If the template lacks either one, that handler is simply not
            // attached.
            if (Template.FindName("BnClose", this) is Button btnClose)
            {
                btnClose.Click += new RoutedEventHandler(CloseClick);
            }

            if (Template.FindName("DummyTitleBar", this) is Border dummyTitlebar)
            {
                dummyTitlebar.MouseLeftButtonDown += new MouseButtonEventHandler(TitleBarDrag);
            }
        }

        // Methods
        private void TitleBarDrag(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void KeyUpFired(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            // Every key-up is marked handled, not only Escape.
            e.Handled = true;
        }

        private void BnOkClick(object sender, RoutedEventArgs e)
        {
            // Status becomes true only when both fields are non-blank, and the loop below can
            // still reset it to false.
            if (!string.IsNullOrWhiteSpace(EditKey.Text) && !string.IsNullOrWhiteSpace(EditText.Text))
            {
                status = true;
            }

            bool found = false;

            // The entered key is compared exactly against column 0 of each row, with no trimming
            // and case-sensitive ordinal equality. For example, entering "AB" does not match a row
            // holding "ab", and a non-string cell never matches.
            foreach (DataRow row in _authorsTable.Rows)
            {
                if (row.ItemArray[0] as string == EditKey.Text)
                {
                    status = false;
                    found = true;
                    break;
                }
            }

            // On a duplicate the dialog stays open with Status false, so the user can change the
            // key and press OK again.
            if (found)
            {
                string txtMessage =  OleDbReader.ReadPrompt(IDS_WND_AUTHOR_KEY_ERROR, OleDbReader.PromptClass.MTOptions);
                string txtCaption =  OleDbReader.ReadPrompt(IDS_IODLG_ERROR, OleDbReader.PromptClass.MTApplications);

                MTMessageBox.Show(txtMessage, txtCaption, MessageBoxImage.Error);
                return;
            }

            this.Close();
        }

        private void BnCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EditKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            BnOk.IsEnabled = !string.IsNullOrWhiteSpace(EditKey.Text) && !string.IsNullOrWhiteSpace(EditText.Text);
        }

        private void EditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            BnOk.IsEnabled = !string.IsNullOrWhiteSpace(EditKey.Text) && !string.IsNullOrWhiteSpace(EditText.Text);
        }
        #endregion

        #region Prompts

        private void InitializePrompts()
        {
            this.Title = OleDbReader.ReadPrompt(IDS_WND_AUTHOR_TITLE, OleDbReader.PromptClass.MTControl);

            LblAuthor.Text = OleDbReader.ReadPrompt(IDS_WND_CREATE_AUTHOR, OleDbReader.PromptClass.MTControl);
            LblKey.Text = OleDbReader.ReadPrompt(IDS_WND_EDIT_AUTHOR_NAME, OleDbReader.PromptClass.MTControl);
            LblText.Text = OleDbReader.ReadPrompt(IDS_WND_EDIT_AUTHOR_TEXT, OleDbReader.PromptClass.MTControl);

            BnOk.Content = OleDbReader.ReadPrompt(IDS_OK, OleDbReader.PromptClass.MTApplications);
            BnCancel.Content = OleDbReader.ReadPrompt(IDS_CANCEL, OleDbReader.PromptClass.MTApplications);

        }

        #endregion

        #region Other members

        // Properties

        public bool Status
        {
            get
            {
                return status;
            }
        }

        /// <summary>
        /// This is the table supplied by the caller and is only read here.
        /// </summary>
        DataTable _authorsTable;
        
        /// <summary>
        /// It starts false, so closing through Cancel, Escape or the template close button leaves
        /// Status false.
        /// </summary>
        bool status = false;

        #endregion Other members
 
    }
}
