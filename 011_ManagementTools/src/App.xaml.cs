using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ManagementTools
{
    /// <summary>
    /// The Management Tools program: reads the prompts and the settings file, then shows the main
    /// window with the launcher page. Unhandled errors go to the exception window.
    /// </summary>
    public partial class App : Application
    {
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            Utilities.InitializeFiler();
            try
            {
                OleDbReader.Initialize();
            }
            catch (Exception ex)
            {
                // Without the prompt database every label shows the error prompt.
                Utilities.LogException(ex);
            }

            MainWindow window = new MainWindow();
            MainWindow = window;
            window.Show();
        }

        private void ApplicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Utilities.LogException(e.Exception);
            MTExceptionHandler handler = new MTExceptionHandler();
            handler.textExceptionMessage.Text = e.Exception.Message;
            handler.textExceptionSource.Text = e.Exception.Source;
            handler.textExceptionData.Text = string.Join(Environment.NewLine, e.Exception.Data.Cast<DictionaryEntry>().Select(d => d.Key + ": " + d.Value));
            handler.textInnerException.Text = e.Exception.InnerException?.ToString();
            handler.textExceptionStackTrace.Text = e.Exception.StackTrace;
            handler.textExceptionTargetSite.Text = e.Exception.TargetSite?.ToString();
            if (MainWindow != null && MainWindow.IsVisible)
                handler.Owner = MainWindow;
            handler.ShowDialog();
            e.Handled = true;
        }
    }
}
