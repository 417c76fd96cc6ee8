using MigrationCore.Properties;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace MigrationCore
{
    /// <summary>
    /// Start of the wizard: MigrationCore.exe [/as] [language], e.g. "MigrationCore.exe /as fr-FR".
    /// /as marks a start from the product; the language (en-US when none is given) sets the UI
    /// culture. The Application object is what the run's confirmation is shown through.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            CultureInfo culture = new CultureInfo(VersionManager.GetCurrentUILanguage());
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Resource.Culture = culture;
            Utilities.SetCurrentVersionContent();
            new App().Run(new MainWindow());
        }
    }
}
