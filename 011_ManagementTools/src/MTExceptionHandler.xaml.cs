/*
 * A WPF dialog for unhandled exceptions. On construction it fills its captions and button labels
 * from the prompt cache under the MT-Applications class. Once loaded, it hooks the close button
 * and title bar found in its control template. Ignore and the close button dismiss only this
 * dialog, and Close App closes the application's main window. Save Error writes the six exception
 * text boxes to a new log file in the temp folder and opens Explorer with that file selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;

namespace ManagementTools
{
    /// <summary>
    /// Unhandled exception handler user interface
    /// </summary>
    public partial class MTExceptionHandler : Window
    {

        #region localization
        /// <summary>
        /// These fields hold prompt keys, not display text; InitializePrompts looks each one up,
        /// and a key the cache lacks shows ReadPrompt's error placeholder instead of a label.
        /// </summary>
        private string crashText = "IDS_CRASH_TEXT";
        private string crashIgnore = "IDS_CRASH_IGNORE";
        private string crashCloseApp = "IDS_CRASH_CLOSEAPP";
        private string crashSaveErr = "IDS_CRASH_SAVEERR";
        private string crashExcMessage = "IDS_CRASH_EXCMESSAGE";
        private string crashExcSource = "IDS_CRASH_EXCSOURCE";
        private string crashExcData = "IDS_CRASH_EXCDATA";
        private string crashExcInner = "IDS_CRASH_EXCINNER";
        private string crashExcStack = "IDS_CRASH_EXCSTACK";
        private string crashExcTarget = "IDS_CRASH_EXCTARGET";
        private string crashTitle = "IDS_CRASH_TITLE";

        #endregion
        public MTExceptionHandler()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the named elements it writes to are null
            // until the XAML has been loaded.
            InitializePrompts();
        }
        private void InitializePrompts()
        {
            errorText.Text = OleDbReader.ReadPrompt(crashText, OleDbReader.PromptClass.MTApplications);
            bnIgnore.Content = OleDbReader.ReadPrompt(crashIgnore, OleDbReader.PromptClass.MTApplications);
            bnCloseApp.Content = OleDbReader.ReadPrompt(crashCloseApp, OleDbReader.PromptClass.MTApplications);
             bnSaveError.Content = OleDbReader.ReadPrompt(crashSaveErr, OleDbReader.PromptClass.MTApplications);
            errorExceptionMessage.Text = OleDbReader.ReadPrompt(crashExcMessage, OleDbReader.PromptClass.MTApplications);
            errorExceptionSource.Text = OleDbReader.ReadPrompt(crashExcSource, OleDbReader.PromptClass.MTApplications);
            errorExceptionData.Text = OleDbReader.ReadPrompt(crashExcData, OleDbReader.PromptClass.MTApplications);
            errorInnerException.Text = OleDbReader.ReadPrompt(crashExcInner, OleDbReader.PromptClass.MTApplications);
            errorExceptionStackTrace.Text = OleDbReader.ReadPrompt(crashExcStack, OleDbReader.PromptClass.MTApplications);
            errorExceptionTargetSite.Text = OleDbReader.ReadPrompt(crashExcTarget, OleDbReader.PromptClass.MTApplications);
            this.Title = OleDbReader.ReadPrompt(crashTitle, OleDbReader.PromptClass.MTApplications);
        }

        #region event handling
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // FindName searches the window's control template, so these parts exist only if the
            // template defines them; the null checks let the window run with a template that lacks
            // either part.
            Button bnClose = Template.FindName("BnClose", this) as Button;
            if (bnClose != null)
            {
                bnClose.Click += CloseClick;
            }
            Border dummyTitleBar = Template.FindName("DummyTitleBar", this) as Border;
            if (dummyTitleBar != null)
            {
                dummyTitleBar.MouseLeftButtonDown += TitleBarDrag;
            }
        }
        private void TitleBarDrag(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which holds here because it is called
            // only from MouseLeftButtonDown.
            this.DragMove();
        }
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Marking the routed event handled stops it from travelling further up the element
            // tree after the window closes.
            e.Handled = true;
        }
        private void SaveErrorClick(object sender, RoutedEventArgs e)
        {
            // GetTempPath ends with a directory separator, so the file name can be appended
            // without adding one.
            string tempPath = System.IO.Path.GetTempPath();
            if (tempPath.Length > 0)
            {
                string tempFileName = "error";
                // The tick count makes each save's name differ, giving names like "error" followed
                // by an 18-digit number and ".log"; File.CreateText overwrites any file that
                // already has the same name.
                tempFileName += DateTime.Now.Ticks.ToString();
                tempFileName += ".log";
                // The file is written in the same order as the dialog's sections, with a blank
                // line after each one.
                StreamWriter sw = File.CreateText(tempPath + tempFileName);
                sw.WriteLine(textExceptionMessage.Text);
                sw.WriteLine();
                sw.WriteLine(textExceptionSource.Text);
                sw.WriteLine();
                sw.WriteLine(textExceptionData.Text);
                sw.WriteLine();
                sw.WriteLine(textInnerException.Text);
                sw.WriteLine();
                sw.WriteLine(textExceptionStackTrace.Text);
                sw.WriteLine();
                sw.WriteLine(textExceptionTargetSite.Text);
                sw.WriteLine();
                sw.Close();
                // The "/select," switch makes Explorer open the temp folder with the new log file
                // highlighted, instead of opening the file itself.
                string param = "/select, " + tempPath + tempFileName;
                System.Diagnostics.Process.Start("explorer.exe", param);
            }
        }
        private void CloseAppClick(object sender, RoutedEventArgs e)
        {
            // This closes the main window rather than this dialog; when there is no main window,
            // nothing happens and the dialog stays open.
            if (Application.Current.MainWindow != null)
                Application.Current.MainWindow.Close();
        }
        private void IgnoreClick(object sender, RoutedEventArgs e)
        {
            // Ignore reuses the close handler, so it also closes only this dialog and marks the
            // event handled.
            CloseClick(sender, e);
        }
        #endregion
    }
}
