// Verb "com": the host's part for the COM-created windows of the data panel (002), the content
// switch (006) and the tool palette (017), created and called the way the native host does. The
// windows need WPF (Windows); under Mono the verb says so, and for the content switch it lists the
// contents and writes a choice the way the dialog's OK does.
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Advance.AdvDataPanel;
using Autodesk.AdvanceSteel.ASContentSwitch;

namespace HostRunner
{
    public class ComVerb : IVerb
    {
        public string Name => "com";

        public string Usage => "datapanel <themeDir> <results.xml> | contentswitch <registry.xml> [<content>] | palette <dataDir> <userDir> <name>";

        public int Run(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "contentswitch" when args.Length >= 2:
                    Program.SeedRegistry(args[1]);
                    return ContentSwitch(args.Length > 2 ? args[2] : null);
                case "datapanel" when args.Length == 3: return HasWpf ? ComWindows.DataPanel(args[1], args[2]) : NeedsWindows();
                case "palette" when args.Length == 4: return HasWpf ? ComWindows.Palette(args[1], args[2], args[3]) : NeedsWindows();
                default: Console.Error.WriteLine("usage: HostRunner com " + Usage); return 2;
            }
        }

        private static bool HasWpf =>
            Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;

        /// <summary>
        /// The host creates the content switch at start-up and shows it; OK writes the choice under
        /// the user's product key, read at the next start.
        /// </summary>
        private static int ContentSwitch(string content)
        {
            var model = new ContentModel();
            model.InitContentManagerData();
            Console.WriteLine("contents: " + string.Join(", ", model.ContentCollection.Select(c => c.ContentID + " (" + c.ContentName + ")")));
            Console.WriteLine("current: " + model.CurrentContent);
            Console.WriteLine("do not show on startup: " + model.DoNotShowOnStartUp);
            if (HasWpf)
                return ComWindows.ContentSwitch();
            NeedsWindows();
            if (content != null)
            {
                // What the dialog's OK does with the chosen content.
                model.CurrentContent = content;
                model.WriteSettingsInRegistry();
                Console.WriteLine("OK with " + content + " (written under the user's product key, if that key exists)");
            }
            return 0;
        }

        private static int NeedsWindows()
        {
            Console.WriteLine("the window needs Windows (WPF)");
            return 2;
        }
    }

    /// <summary>
    /// The WPF side, kept apart so that nothing of it is loaded where WPF is missing.
    /// </summary>
    internal static class ComWindows
    {
        public static int ContentSwitch() => OnWpfThread(() =>
        {
            IContentSwitchLoader loader = new ContentSwitchLoader();
            loader.InitWindow(HostWindow());
            loader.Show();
        });

        public static int DataPanel(string themeDir, string resultsXml) => OnWpfThread(() =>
        {
            IAdvDataPanelManager manager = new AdvDataPanelManager();
            ((IAdvUXVersion)manager).IsVersionCompatible(2, out int compatible);
            Console.WriteLine("version 2 compatible: " + compatible);
            manager.SetDataPanelManagerProxy(new DataPanelHost(manager));
            manager.Initialize(HostWindow(), themeDir, @"HKEY_CURRENT_USER\Settings\DataPanel", themeDir, "");
            manager.AddPanel("Results", "", "", out int panel);
            manager.AddCommand(panel, "Select", "", eCommandsTriggerType.kUserCommand, out _);
            manager.AddCommand(panel, "Zoom", "", eCommandsTriggerType.kGridDoubleClick, out _);
            manager.AddCommand(panel, "Refresh", "", eCommandsTriggerType.kButtonCommand, out _);
            manager.AllowMultiSelect(true, panel);
            manager.AddXMLDataToPanel(resultsXml, panel);
            manager.ShowDataPanel(true);
        });

        public static int Palette(string dataDir, string userDir, string name) => OnWpfThread(() =>
        {
            var palette = new Advance.AdvPalette.AdvPalette();
            palette.SetPaletteProxy(new PaletteHost());
            palette.Initialize(HostWindow(), dataDir, userDir, dataDir, name, @"HKEY_CURRENT_USER\Settings\Palettes\" + name);
        });

        /// <summary>
        /// The host's main window, created hidden and enabled: the windows are owned by it, and the
        /// panels send commands back only while it is enabled.
        /// </summary>
        private static IntPtr HostWindow() => new WindowInteropHelper(new Window()).EnsureHandle();

        /// <summary>
        /// Runs the calls on an STA thread with a message loop, as the host's UI thread, until the
        /// user has closed (hidden) every window.
        /// </summary>
        private static int OnWpfThread(Action calls)
        {
            var thread = new Thread(() =>
            {
                calls();
                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                timer.Tick += (s, e) =>
                {
                    if (!AnyWindowVisible())
                        Dispatcher.CurrentDispatcher.InvokeShutdown();
                };
                timer.Start();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return 0;
        }

        // A plain loop: no delegate type over WPF types, so that the verbs load where WPF is missing.
        private static bool AnyWindowVisible()
        {
            foreach (PresentationSource source in PresentationSource.CurrentSources)
                if ((source.RootVisual as Window)?.IsVisible == true)
                    return true;
            return false;
        }

        private sealed class DataPanelHost : IAdvDataPanelManagerProxy
        {
            private readonly IAdvDataPanelManager m_Manager;
            public DataPanelHost(IAdvDataPanelManager manager) { m_Manager = manager; }
            public void IssueCommand(int nPanelId, int nCommandId, string strCommand) =>
                Console.WriteLine("IssueCommand panel " + nPanelId + " command " + nCommandId + ": " + strCommand);
            public IAdvDataPanelManager GetDataPanelManager() => m_Manager;
            public void IsCommandActive(out int nCommandActive) { nCommandActive = 0; }
        }

        private sealed class PaletteHost : Advance.AdvPalette.IAdvPaletteProxy
        {
            public void IssueCommand(string strCommand) => Console.WriteLine("IssueCommand " + strCommand);
            public void IssueRevitCommand(string strCommand, int nNoInputElements) =>
                Console.WriteLine("IssueCommand " + strCommand + " (" + nNoInputElements + " input elements)");
            public void IsCommandActive(out int nCommandActive) { nCommandActive = 0; }
        }
    }
}
