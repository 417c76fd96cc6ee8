/*
 * Runs a WPF wizard that moves settings and content from a previously installed version into the
 * current one. The constructor builds one MigrationData per available version, each with a fixed
 * list of categories, and sets the collection as the window's DataContext. It ends the process
 * when the install keys, previous versions, language or database engine checks fail. OkBtn_Click
 * checks the chosen version's language and the selection, then a background task runs one
 * BLManager migration per checked category, in list order, and collects the LogItems. It then
 * migrates authors if needed, cleans up upgraded databases, writes a log file, shows a Confirm
 * window and restores the selection panels.
 */
using ASRepository.Migration;
using MigrationCore.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MigrationCore
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Typed view of the window's DataContext. The getter yields null if the DataContext holds
        /// any other type. The click handlers read the same object back through their sender's
        /// DataContext, which inherits it from the window.
        /// </summary>
        internal MigrationDataCollection MigrationData
        {
            get { return DataContext as MigrationDataCollection; }
            set { DataContext = value; }
        }

        public Action HelpAction;

        /// <summary>
        /// Startup sequence. Each failing check ends the process with Kill, so in those cases the
        /// constructor never returns and the window is never shown.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Loaded first so the DataContext exists before the checks run; the
            // MigrationDataList.Count test below depends on it.
            MigrationData = LoadMigrationData();
            // If the current version's keys cannot be detected, the user is told about the
            // installation problem and the process is killed at once, skipping every later check.
            if (!VersionManager.DetectCurrentVersionKeys())
            {
                OkBtn.Visibility = Visibility.Hidden;
                MessageBox.Show(Resource.installationProblems);
                Process.GetCurrentProcess().Kill();
            }

            // The log folder is created up front. The log file path built after a run calls
            // GetMigrationLogPath with the same argument true.
            var path = VersionManager.GetMigrationLogPath(true);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Zero available versions means there is nothing to migrate from, so the app reports
            // it and exits.
            if (MigrationData.MigrationDataList.Count == 0)
            {
                OkBtn.Visibility = Visibility.Hidden;
                MessageBox.Show(Resource.errorNoPreviousVersions);
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                var vmInstance = new VersionManager();
                var availableVersions = vmInstance.GetAvailableVersions();
                // Becomes true if at least one available version passes IsSameLanguage. The loop
                // keeps going after a match, which does not change the result.
                var languageMatches = false;
                foreach (var availableVersion in availableVersions)
                {
                    if (VersionManager.IsSameLanguage(availableVersion))
                    {
                        languageMatches = true;
                    }
                }

                // A missing language match ends the process only when launched from AS, and it
                // does so without a message. A standalone launch carries on, and the selected
                // version's language is checked again when OK is clicked.
                if (!languageMatches && VersionManager.IsStartedFromAS())
                {
                    Process.GetCurrentProcess().Kill();
                 }
            }
        // A standalone launch must also pass CheckDbEngine(true); a false result ends the process.
        // This runs last, so it is reached only when the earlier checks passed.
        if(!VersionManager.IsStartedFromAS() && !ASRepository.DatabaseFactory.CreateDatabase().CheckDbEngine(true))
            {
                Process.GetCurrentProcess().Kill();               
            }
        }

        /// <summary>
        /// Builds one MigrationData per version returned by GetAvailableVersions. Each gets its own
        /// new category items, so checking boxes for one version leaves the other versions' items
        /// untouched.
        /// </summary>
        private MigrationDataCollection LoadMigrationData()
        {
            var vmInstance = new VersionManager();
			var result = new MigrationDataCollection();

			var availableVersions = vmInstance.GetAvailableVersions();

            foreach (var availableVersion in availableVersions)
            {
                var migrationData = new MigrationData(availableVersion.Name);
                // VersionItem keeps the source version; OkBtn_Click passes it to every BLManager
                // call and to the authors step.
                migrationData.VersionItem = availableVersion;

                InitDataCategories(migrationData);

                result.MigrationDataList.Add(migrationData);
            }

            // The last version in the order GetAvailableVersions returns becomes
            // CurruentMigrationData. With an empty list it stays unset, and the constructor
            // handles that case by exiting on the zero count.
            if (result.MigrationDataList.Count > 0)
                result.CurruentMigrationData = result.MigrationDataList.Last();

            return result;
        }

        /// <summary>
        /// Fills one version's category list. The order of the Add calls is the order the OK
        /// handler migrates in, because itemsToMove keeps the Categories order. The second argument
        /// of each item is the CategoryID string that the switch in OkBtn_Click matches.
        /// </summary>
        private void InitDataCategories(MigrationData data)
        {
			// TryFindResource returns null for a missing key, and the as cast then passes null. A
			// missing image key therefore leaves the item without an icon rather than throwing.
			data.Categories.Add(new CategoryItem(CategoryType.CONTENT1, "Profiles", Resource.UserSection,  Resource.ldProfiles, true, true, TryFindResource("imgProfiles") as ImageSource));
			data.Categories.Add(new CategoryItem(CategoryType.CONTENT1, "CompuondProfiles", Resource.CompuondProfiles, Resource.ldCompound, true, true, TryFindResource("imgCompuondProfiles") as ImageSource));
			data.Categories.Add(new CategoryItem(CategoryType.CONTENT1, "Bolts", Resource.Bolts, Resource.ldBolts, true, true, TryFindResource("imgBolts") as ImageSource));
			data.Categories.Add(new CategoryItem(CategoryType.CONTENT1, "Gratings", Resource.Gratings, Resource.ldGratings, true, true, TryFindResource("imgGratingsSupportFiles") as ImageSource));

            data.Categories.Add(new CategoryItem(CategoryType.SETTINGS, "Defaults", Resource.Defaults, Resource.ldDefaults, true, true, TryFindResource("imgDefaults") as ImageSource));
            data.Categories.Add(new CategoryItem(CategoryType.SETTINGS, "Joint", Resource.Joint, Resource.ldJoints, true, true,  TryFindResource("imgJoint") as ImageSource));
            data.Categories.Add(new CategoryItem(CategoryType.SETTINGS, "JointsGUI", Resource.JointsGUI, Resource.ldJointsGui, true, true,  TryFindResource("imgJointsGUI") as ImageSource));
            data.Categories.Add(new CategoryItem(CategoryType.SETTINGS, "AdvanceDetailing", Resource.AdvanceDetailing, Resource.ldAdvanceDetailing, true, true, TryFindResource("imgAdvanceDetailing") as ImageSource));

         

            // Built before the add-in item so the handler below can capture it. It is still added
            // after the add-in, so in a run AstorAddIn migrates before UICustomization.
            var uiCustomization = new CategoryItem(CategoryType.CONTENT2, "UICustomization", Resource.UICustomization, Resource.ldUICustomization, true, true, TryFindResource("imgUICustomization") as ImageSource, false, TryFindResource("imgUICustomization") as ImageSource);
			var astorAddIn = new CategoryItem(CategoryType.CONTENT2, "AstorAddIn", Resource.AstorAddIn, Resource.ldAstorAddIn, true, true, TryFindResource("imgAstorAddIn") as ImageSource);
			// Watches IsChecked on this add-in item only. Whenever it changes, the same version's
			// UI customization item is enabled or disabled to match. Example: Button_Click_3 sets
			// every IsChecked to false, which unchecks the add-in and disables UI customization
			// through this handler.
			var ePropertyDescriptor = DependencyPropertyDescriptor.FromProperty(CategoryItem.IsCheckedProperty, typeof(CategoryItem));
			ePropertyDescriptor.AddValueChanged(astorAddIn, (ob, atr) =>
			{
				uiCustomization.IsEnabled = astorAddIn.IsChecked;
			});

			data.Categories.Add(astorAddIn);
			data.Categories.Add(uiCustomization);

			data.Categories.Add(new CategoryItem(CategoryType.CONTENT2, "SupportFiles", Resource.SupportFiles,  Resource.ldSupportFiles, true, true , TryFindResource("imgSupportFiles") as ImageSource));
			data.Categories.Add(new CategoryItem(CategoryType.CONTENT2, "AstorBaseAttributes", Resource.AstorBaseAttributes, Resource.ldAstorBaseAttributes, true, true, TryFindResource("imgAstorBaseAttributes") as ImageSource));
		}

        /// <summary>
        /// DragMove moves the window while the left mouse button is held down. WPF throws
        /// InvalidOperationException if it is called when that button is not pressed, so this
        /// handler must stay tied to a left mouse-down event.
        /// </summary>
        private void DragWindow(object sender, RoutedEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Cancel ends the process outright with Kill rather than closing the window, so no window
        /// closing events run.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// UseShellExecute is set explicitly so the shell opens Resource.HelpUrl with its default
        /// handler. Its default is true on .NET Framework but false on .NET Core and later.
        /// </summary>
        private void HelpCommand(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(Resource.HelpUrl) { UseShellExecute = true });
        }

        /// <summary>
        /// Runs the migration for the current version. The checks and the switch to the progress
        /// view happen on the UI thread, while the migration runs in a background task, and the
        /// handler returns right after starting it. Each early return after the panels are hidden
        /// calls ModifyPanelsVisibility to restore them.
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Captured by the task below and set by every category case except SupportFiles and
            // UICustomization. Once true it stays true for the run, and it makes HandleAuthors
            // migrate the authors table.
            bool shouldMigrateAuthors = false;
            // Both singletons are reset at the start of each run. The log file name written at the
            // end of the task takes its timestamp from DateTimeHelper.Instance.
            DateTimeHelper.Instance.Reset();
            DBCleaner.Instance.Reset();

            // A standalone run refuses to start while IsACADStarted reports true. This returns
            // before any panel is hidden, so nothing needs restoring.
            if (!VersionManager.IsStartedFromAS() && VersionManager.IsACADStarted())
            {
                MessageBox.Show(Resource.acadStartedError);
                return;
            }

            // Switches to the progress view: the buttons and the main panel are hidden, and the
            // second panel and progress area are shown. Each Invoke waits until its change has
            // been applied on the UI thread.
            tbHelperTopText.Dispatcher.Invoke(() => CloseBtn.Visibility = System.Windows.Visibility.Hidden, System.Windows.Threading.DispatcherPriority.Background);
            tbHelperTopText.Dispatcher.Invoke(() => CancelBtn.Visibility = System.Windows.Visibility.Hidden, System.Windows.Threading.DispatcherPriority.Background);
            tbHelperTopText.Dispatcher.Invoke(() => OkBtn.Visibility = System.Windows.Visibility.Hidden, System.Windows.Threading.DispatcherPriority.Background);
            tbHelperTopText.Dispatcher.Invoke(() => pnlMain.Visibility = System.Windows.Visibility.Collapsed, System.Windows.Threading.DispatcherPriority.Background);
            tbHelperTopText.Dispatcher.Invoke(() => pnlSecond.Visibility = System.Windows.Visibility.Visible, System.Windows.Threading.DispatcherPriority.Background);
            tbHelperTopText.Dispatcher.Invoke(() => spProgress.Visibility = System.Windows.Visibility.Visible, System.Windows.Threading.DispatcherPriority.Background);
            tbHelperTopText.Dispatcher.Invoke(() => tbHelperTopText.Visibility = System.Windows.Visibility.Hidden, System.Windows.Threading.DispatcherPriority.Background);

            // Shared with the task. Each category appends either its returned items or one failure
            // item, and the whole list becomes the log file.
            List<LogItem> logs = new List<LogItem>();
            // The sender's DataContext is inherited from the window, so this is the same
            // collection as MigrationData, and cmd is its CurruentMigrationData.
            var dt = (sender as FrameworkElement).DataContext as MigrationDataCollection;
            var cmd = dt.CurruentMigrationData;
            var selectedVersion = cmd.VersionItem;

            try
            {
                // A false result from IsSameLanguage blocks the run with a warning and restores
                // the form.
                if (!VersionManager.IsSameLanguage(selectedVersion))
                {
                    MessageBox.Show(Resource.languageWarning, Resource.languageWarningTitle, MessageBoxButton.OK);
                    ModifyPanelsVisibility();
                    return;
                }
            }
            catch (Exception)
            {
                // If the language check itself throws, the user is asked whether to go on anyway.
                // No cancels and restores the panels; Yes falls through to the category count.
                var result = MessageBox.Show(Resource.languageWarning1, Resource.languageWarningTitle, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    MessageBox.Show(Resource.operationCancelled);
                    ModifyPanelsVisibility();
                    return;
                }
            }


            // A category counts only when it is both enabled and checked, so a UI customization
            // disabled by an unchecked add-in category does not run.
            var checkedItems = 0;
            foreach(var category in cmd.Categories)
            {
                if(cmd.IsCategoryChecked(category.CategoryID))
                {
                    checkedItems++;
                }
            }

            // No category counted: the user is told to select one and the form is restored, so no
            // task is started.
            if (checkedItems == 0)
            {
                MessageBox.Show(Resource.mustSelect);
                ModifyPanelsVisibility();
                return;
            }

            // Maximum equals the number of checked categories, and the task adds one per processed
            // item, so the bar ends exactly full. Example: three checked categories give Maximum
            // 3, and Value goes 0, 1, 2, 3.
            pbStatus.Dispatcher.Invoke(() => pbStatus.Maximum = checkedItems, System.Windows.Threading.DispatcherPriority.Background);
            pbStatus.Dispatcher.Invoke(() => pbStatus.Value = 0, System.Windows.Threading.DispatcherPriority.Background);

            // Uses the same IsCategoryChecked test as the count, so its length matches
            // pbStatus.Maximum. ToArray takes a snapshot now, in Categories order, so toggling
            // boxes during the run does not change what is migrated.
            var itemsToMove = cmd.Categories.Where(ci => cmd.IsCategoryChecked(ci.CategoryID)).Select(ci => ci.CategoryID).ToArray();

            // Runs on a thread-pool thread, so every control access inside goes through
            // Dispatcher.Invoke. Once the task starts, logs and shouldMigrateAuthors are changed
            // only here.
            Task.Factory.StartNew(() =>
            {
                // Clears the visible log left by any previous run.
                tbVisualLog.Dispatcher.Invoke<String>(() => tbVisualLog.Text = "", System.Windows.Threading.DispatcherPriority.Background);
                // The upgraded-database list is emptied before any category runs, so it starts
                // empty for this run before CleanupSQLUpgradedDatabases is called at the end.
                DatabaseMigration._dbUpgradedList.Clear();
                foreach (var item in itemsToMove)
                {
                    // Each case follows the same pattern: write a Started line, call the matching
                    // BLManager method and append its items. On an exception it appends one failed
                    // Subtitle item with the formatted error and echoes that message on screen.
                    // The Finished line is written either way, and a failing category never stops
                    // the ones after it.
                    switch (item)
                    {
                        // Moving support files does not set shouldMigrateAuthors.
                        case "SupportFiles":
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.SupportFiles, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MoveSupportFiles(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {
                                    string msg = string.Format(Resource.SupportFilesError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }

                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.SupportFiles, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            break;
                        case "Profiles":
                            // The flag is set before the migration call, so even a category that
                            // throws still leads to the authors step.
                            shouldMigrateAuthors = true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.ProfilesVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            try
                            {
                                logs.AddRange(BLManager.MigrateProfiles(selectedVersion));
                            }
                            catch (Exception ex)
                            {

                                {
                                    string msg = string.Format(Resource.ProfilesError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }

                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.ProfilesVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        case "CompuondProfiles":
                            shouldMigrateAuthors = true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.CompuondProfilesVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateCompuond(selectedVersion));
                            }
                            catch (Exception ex)
                            {

                                {
                                    string msg = string.Format(Resource.CompuondProfilesError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);

                                }
                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.CompuondProfilesVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        case "Defaults":
                            shouldMigrateAuthors = true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.DefaultsVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateDefaults(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {
                                    string msg = string.Format(Resource.DefaultsError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.DefaultsVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        case "AstorAddIn":
                             shouldMigrateAuthors= true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.AstorAddInVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateAstorAddIn(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {

                                    string msg = string.Format(Resource.AstorAddInError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }

                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.AstorAddInVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        case "Joint":
                            shouldMigrateAuthors = true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.JointVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateJoint(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {
                                    string msg = string.Format(Resource.JointError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }

                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.JointVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        case "JointsGUI":
                            shouldMigrateAuthors = true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.JointsGUIVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateJointsGUI(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {
                                    string msg = string.Format(Resource.JointsGUIError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }

                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.JointsGUIVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        case "Gratings":
                            shouldMigrateAuthors = true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.GratingsVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateGratings(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {
                                    string msg = string.Format(Resource.GratingsError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);

                                }
                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.GratingsVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        // UI customization, like support files, leaves the authors flag unchanged.
                        case "UICustomization":
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.UICustomizationVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateUICustomization(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {
                                    string msg = string.Format(Resource.UICustomizationError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.UICustomizationVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        case "Bolts":
                            shouldMigrateAuthors = true;

                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.BoltsVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateBolts(selectedVersion));
                            }
                            catch (Exception ex)

                            {
                                {
                                    string msg = string.Format(Resource.BoltsError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.BoltsVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        case "AdvanceDetailing":
                            shouldMigrateAuthors = true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.AdvanceDetailingVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateAdvanceDetailing(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {
                                    string msg = string.Format(Resource.AdvanceDetailingError, ex.Message);
                                    logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
                                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.AdvanceDetailingVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            break;
                        case "AstorBaseAttributes":
                            shouldMigrateAuthors = true;
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.AstorBaseAttributesMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                            try
                            {
                                logs.AddRange(BLManager.MigrateAstorBaseAttributes(selectedVersion));
                            }
                            catch (Exception ex)
                            {
                                {
                                    string msg = string.Format(Resource.AstorBaseAttributesError, ex.Message);
									logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = msg, Success = false, ShouldLog = true });
									tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{0}{1}", Environment.NewLine, msg), System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                            tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.AstorBaseAttributesMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);

                            break;
                        // An ID without a case does nothing here, but the progress bar still
                        // advances for it below.
                        default:

                            break;
                    }

                    // One step per item, whatever its outcome, matching the Maximum set before the
                    // task started.
                    pbStatus.Dispatcher.Invoke(()=> pbStatus.Value++, System.Windows.Threading.DispatcherPriority.Background);

                }

                // Authors are migrated once, after all categories have run, and only if a category
                // that sets the flag was selected.
                HandleAuthors(shouldMigrateAuthors, logs, selectedVersion);
                // Called once, after every category and the authors step have run.
                DatabaseMigration.CleanupSQLUpgradedDatabases();


                try
                {
                    // The file name is Resource.logName formatted with the run's timestamp, and
                    // the file goes into the same folder the constructor created.
                    string filename = string.Format(Resource.logName, DateTimeHelper.Instance.Datetime);
                    string path = VersionManager.GetMigrationLogPath(true);
                    LogManager.BuildLogFile(logs, Path.Combine(path, filename), filename);
                    // The Confirm window must be created on the UI thread, so it is built through
                    // the application dispatcher. It receives the full log path and whether any
                    // LogItem has Success false. Example: one failing category adds a failed item,
                    // so containsErrors is true.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var containsErrors = logs.Any(c => !c.Success);
                        new Confirm(string.Format("{0}\\{1}", path, filename), containsErrors).Show();
                    }));

                }
                catch (Exception)
                {
                }

                // Restores the selection view whether the log step worked or not. A failure while
                // writing the log or showing Confirm is swallowed by the empty catch above.
                ModifyPanelsVisibility();
            }
            );
        }

        /// <summary>
        /// Migrates the authors table only when the flag is set, with Started and Finished lines
        /// around it. Any exception is swallowed: nothing is added to the log, the Finished line is
        /// skipped, and the run goes on to cleanup.
        /// </summary>
        private void HandleAuthors(bool shouldMigrateAuthors, List<LogItem> logs, Versions version)
        {
            try
            {
                if (shouldMigrateAuthors)
                {
                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.AuthorsTableVisualMessage, Resource.Started, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                    logs.AddRange(BLManager.MigrateAuthors(version));
                    tbVisualLog.Dispatcher.Invoke(() => tbVisualLog.Text += String.Format("{2}{0} {1}", Resource.AuthorsTableVisualMessage, Resource.Finished, Environment.NewLine), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch { }
        }

        /// <summary>
        /// Undoes the progress view set up in OkBtn_Click and also hides tbStatus and pbStatus. It
        /// is called from both the UI thread and the background task, so each change goes through
        /// its control's dispatcher.
        /// </summary>
        private void ModifyPanelsVisibility()
        {
            tbStatus.Dispatcher.Invoke(() => tbStatus.Visibility = System.Windows.Visibility.Hidden, System.Windows.Threading.DispatcherPriority.Background);
            pbStatus.Dispatcher.Invoke(() => pbStatus.Visibility = System.Windows.Visibility.Hidden, System.Windows.Threading.DispatcherPriority.Background);
            CloseBtn.Dispatcher.Invoke(() => CloseBtn.Visibility = System.Windows.Visibility.Visible, System.Windows.Threading.DispatcherPriority.Background);
            CancelBtn.Dispatcher.Invoke(() => CancelBtn.Visibility = System.Windows.Visibility.Visible, System.Windows.Threading.DispatcherPriority.Background);
            OkBtn.Dispatcher.Invoke(() => OkBtn.Visibility = System.Windows.Visibility.Visible, System.Windows.Threading.DispatcherPriority.Background);
            pnlMain.Dispatcher.Invoke(() => pnlMain.Visibility = System.Windows.Visibility.Visible, System.Windows.Threading.DispatcherPriority.Background);
            pnlSecond.Dispatcher.Invoke(() => pnlSecond.Visibility = System.Windows.Visibility.Hidden, System.Windows.Threading.DispatcherPriority.Background);
            spProgress.Dispatcher.Invoke(() => spProgress.Visibility = System.Windows.Visibility.Hidden, System.Windows.Threading.DispatcherPriority.Background);
            tbHelperTopText.Dispatcher.Invoke(() => tbHelperTopText.Visibility = System.Windows.Visibility.Visible, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Sets pbStatus.Visibility through the dispatcher, so callers on any thread can use it.
        /// The delegate wraps pbStatus.SetValue, which receives the property and the value from the
        /// object array.
        /// </summary>
        public void ShowHideProgressBar(Visibility value)
        {
            UpdateProgressBarDelegate updPbDelegate = new UpdateProgressBarDelegate(pbStatus.SetValue);
            Dispatcher.Invoke(updPbDelegate, System.Windows.Threading.DispatcherPriority.Background, new object[] { System.Windows.Controls.ProgressBar.VisibilityProperty, value });
        }

        /// <summary>
        /// Its signature matches DependencyObject.SetValue(DependencyProperty, object), so that
        /// method can be bound to it and passed to Dispatcher.Invoke.
        /// </summary>
        public delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);

        /// <summary>
        /// Checks every category of the current version. ToList copies the collection so
        /// List.ForEach can be used, and checking the add-in item re-enables UI customization
        /// through the handler set up in InitDataCategories.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var dt = (sender as FrameworkElement).DataContext as MigrationDataCollection;
            var cmd = dt.CurruentMigrationData;
            cmd.Categories.ToList().ForEach(o => o.IsChecked = true);
        }

        /// <summary>
        /// Unchecks every category of the current version. Unchecking the add-in also disables UI
        /// customization through the same handler.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            var dt = (sender as FrameworkElement).DataContext as MigrationDataCollection;
            var cmd = dt.CurruentMigrationData;
            cmd.Categories.ToList().ForEach(o => o.IsChecked =false);

        }
    }
}
