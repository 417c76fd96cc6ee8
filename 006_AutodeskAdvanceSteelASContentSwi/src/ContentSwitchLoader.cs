/*
 * Exposes the content switch dialog to COM so native host code can open it. InitWindow sets the
 * thread and resource cultures from the host's product language, builds the window, and parents it
 * to the given native window handle; Show then displays it modally. Show depends on InitWindow
 * having run first, and exceptions in either method are caught silently.
 */
using Autodesk.AutoCAD.Runtime.SystemObjects;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Window = System.Windows.Window;

namespace Autodesk.AdvanceSteel.ASContentSwitch
{
    /// <summary>
    /// The interface for the Content Switch Loader
    /// </summary>
    /// 
    [ComVisible(true), Guid("94C357CB-DB17-4A38-925E-A675CAB61CF2")]
    public interface IContentSwitchLoader
    {
        void InitWindow(IntPtr parentWindow);

        void Show();
    }

    /// <summary>
    /// The Content Switch Loader class.
    /// </summary>
    /// 
    [ComVisible(true), Guid("E4F7C2EA-278B-4F5F-AD8E-630FDF88CBBA")]
    public class ContentSwitchLoader : IContentSwitchLoader
    {
        private ContentSwitchWindow m_window;

        public void InitWindow(IntPtr parentWindow)
        {
            try
            {
                // The culture is set before the window is built because the window's constructor
                // loads content names through resource lookups that use the thread's UI culture.
                CultureInfo culture = new CultureInfo(DynamicLinker.ProductLcid);
                Thread.CurrentThread.CurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
                MainResources.Culture = culture;

                m_window = new ContentSwitchWindow();

                new WindowInteropHelper(m_window).Owner = parentWindow;
                m_window.ShowInTaskbar = false;
            }
            catch (Exception e)
            {
            }
        }

        public void Show()
        {
            try
            {
                m_window.ShowDialog();
            }
            catch (Exception e)
            {
            }
        }
    }
}
