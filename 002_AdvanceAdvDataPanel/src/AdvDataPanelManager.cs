/*
 * Exposes a COM-visible object that a COM client uses to build and drive a WPF data panel window.
 * Initialize creates the window and makes the client's HWND its owner. AddPanel and AddCommand
 * then build panels and commands, and the data, visibility and multi-select calls fill and show
 * them. Each of those calls runs directly when the caller is already on the window's dispatcher
 * thread and is otherwise marshalled onto it. Commands go the other way, through the proxy that
 * the client registers, and the forwarding methods catch and discard every exception so none
 * reaches the COM caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Advance.AdvDataPanel
{
    [Guid("DFDE5A9D-E9B8-4BD2-9324-6F29F41222F8")]
    [ComVisible(true)]
    public class AdvDataPanelManager : IAdvDataPanelManager, IAdvUXVersion, IDisposable
    {
        /// <summary>
        /// Version this build reports; IsVersionCompatible answers 1 only for an exact match, so 2
        /// gives 1 while 1 or 3 give 0.
        /// </summary>
        private int m_nCurrentVersion = 2;

        /// <summary>
        /// Client-side callback set by SetDataPanelManagerProxy; while it is null, IssueCommand and
        /// IsCommandActive do nothing and leave their defaults.
        /// </summary>
        private IAdvDataPanelManagerProxy   m_DataPanelManagerProxy = null;
        /// <summary>
        /// Created by Initialize; while it is null (before Initialize, or after the constructor
        /// threw), every window-forwarding method is a no-op that returns its default.
        /// </summary>
        private DataPanelWindow             m_DataPanelWindow = null;

        #region IAdvUXVersion Members
        public void IsVersionCompatible(int nVersion, out int nIsCompatible)
        {
            nIsCompatible = (nVersion == m_nCurrentVersion) ? 1 : 0;
        }
        #endregion

        #region IAdvDataPanelManager Members
        public void Initialize(IntPtr parentHwnd, string strThemeDataPath, string strRegistryPath, string strResourcePath, string strResourceDllName)
        {
            // If the window constructor throws, the field stays null and all later panel calls
            // silently do nothing.
            try
            {
                // The window receives this manager as well as the paths and resource DLL name it
                // is built from.
                m_DataPanelWindow = new DataPanelWindow(this, strThemeDataPath, strRegistryPath, strResourcePath, strResourceDllName);
                m_DataPanelWindow.HwndParent = parentHwnd;
                // Setting the interop owner makes the client window the Win32 owner, so the panel
                // stays above it and follows it when it is minimized or destroyed.
                WindowInteropHelper helper = new WindowInteropHelper(m_DataPanelWindow);
                helper.Owner = parentHwnd;
            }
            catch (Exception)
            { }
        }

        public void SetDataPanelManagerProxy(IAdvDataPanelManagerProxy dataPanelManagerProxy)
        {
            m_DataPanelManagerProxy = dataPanelManagerProxy;
        }

        public void AddPanel(string strName, string strActiveImageId, string strInActiveImageId, out int nPanelId)
        {
            // -1 is the result when there is no window or the add throws.
            nPanelId = -1;

            try
            {
                if (m_DataPanelWindow != null)
                {
                    // A local is needed because a lambda cannot capture an out parameter; Invoke
                    // is synchronous, so nId is filled in before it is copied back.
                    int nId = -1;
                    // CheckAccess is true when the caller is already on the window's UI thread, so
                    // the call runs at once without queuing.
                    if (m_DataPanelWindow.Dispatcher.CheckAccess())
                    {
                        m_DataPanelWindow.AddPanel(strName, strActiveImageId, strInActiveImageId, out nId);
                    }
                    else
                    {
                        // From any other thread, the call is queued at Background priority and
                        // Invoke blocks the caller until the UI thread has run it, after
                        // higher-priority work such as input and rendering.
                        m_DataPanelWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, 
                            (Action) (() =>
                            {
                                m_DataPanelWindow.AddPanel(strName, strActiveImageId, strInActiveImageId, out nId);
                            }));
                    }

                    nPanelId = nId;
                }
            }
            catch (Exception)
            { }
        }

        public void AddCommand(                                     int nPanelId, string strName, 
                                                                    string strImageId, eCommandsTriggerType nCommandTriggerType, 
                                                                    out int nCommandId)
        {
            // -1 is the result when there is no window or the add throws; otherwise the id comes
            // from the window.
            nCommandId = -1;

            try
            {
                if (m_DataPanelWindow != null)
                {
                    int nId = -1;
                    if (m_DataPanelWindow.Dispatcher.CheckAccess())
                    {
                        m_DataPanelWindow.AddCommand(nPanelId, strName, strImageId, nCommandTriggerType, out nId);
                    }
                    else
                    {
                        // Blocks the calling thread until the command is added, so the id is ready
                        // when nCommandId is set.
                        m_DataPanelWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, 
                            (Action) (() =>
                            {
                                m_DataPanelWindow.AddCommand(nPanelId, strName, strImageId, nCommandTriggerType, out nId);
                            }));
                    }

                    nCommandId = nId;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Does not touch the window: the panel id, command id and command text go straight to the
        /// client proxy, and nothing happens until a proxy has been registered.
        /// </summary>
        public void IssueCommand(int nPanelId, int nCommandId, string strCommand)
        {
            try
            {
                if (m_DataPanelManagerProxy != null)
                {
                    m_DataPanelManagerProxy.IssueCommand(nPanelId, nCommandId, strCommand);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Loads panel data from a file and first makes the window Visible, so adding data this way
        /// also reveals a hidden panel.
        /// </summary>
        public void AddXMLDataToPanel(string strDataFullFileName, int nPanelId)
        {
            try
            {
                if (m_DataPanelWindow != null)
                {
                    if (m_DataPanelWindow.Dispatcher.CheckAccess())
                    {
                        if (m_DataPanelWindow.Visibility != Visibility.Visible)
                        {
                            m_DataPanelWindow.Visibility = Visibility.Visible;
                        }

                        m_DataPanelWindow.AddDataToPanel(strDataFullFileName, nPanelId);
                    }
                    else
                    {
                        m_DataPanelWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                            (Action)(() =>
                            {
                                if (m_DataPanelWindow.Visibility != Visibility.Visible)
                                {
                                    m_DataPanelWindow.Visibility = Visibility.Visible;
                                }

                                m_DataPanelWindow.AddDataToPanel(strDataFullFileName, nPanelId);
                            }));
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Adds one id/data pair to a panel without changing the window's visibility.
        /// </summary>
        public void AddDataToPanel(string strId, string strData, int nPanelId)
        {
            try
            {
                if (m_DataPanelWindow != null)
                {
                    if (m_DataPanelWindow.Dispatcher.CheckAccess())
                    {
                        m_DataPanelWindow.AddDataToPanel(strId, strData, nPanelId);
                    }
                    else
                    {
                        m_DataPanelWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, 
                            (Action)(() =>
                            {
                                m_DataPanelWindow.AddDataToPanel(strId, strData, nPanelId);
                            }));
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Hiding uses Hidden rather than Collapsed; showing also calls SetCurrentCategory once the
        /// window is visible.
        /// </summary>
        public void ShowDataPanel(bool bShowWindow)
        {
            try
            {
                if (m_DataPanelWindow != null)
                {
                    if (m_DataPanelWindow.Dispatcher.CheckAccess())
                    {
                        m_DataPanelWindow.Visibility = bShowWindow ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                        if (bShowWindow)
                        {
                            m_DataPanelWindow.SetCurrentCategory();
                        }
                    }
                    else
                    {
                        m_DataPanelWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, 
                            (Action)(() =>
                            {
                                m_DataPanelWindow.Visibility = bShowWindow ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                                if (bShowWindow)
                                {
                                    m_DataPanelWindow.SetCurrentCategory();
                                }
                            }));
                    }
                }
            }
            catch (Exception)
            { }
        }

        public void ClearDataPanel()
        {
            try
            {
                if (m_DataPanelWindow != null)
                {
                    if (m_DataPanelWindow.Dispatcher.CheckAccess())
                    {
                        m_DataPanelWindow.Clear();
                    }
                    else
                    {
                        // BeginInvoke only queues the clear and returns at once, so from another
                        // thread the panel may still hold its old contents when this method
                        // returns, and an exception from Clear is raised on the dispatcher rather
                        // than caught here.
                        m_DataPanelWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, 
                            (Action)(() =>
                            {
                                m_DataPanelWindow.Clear();
                            }));
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Passes the multi-select flag for one panel to the window on its UI thread.
        /// </summary>
        public void AllowMultiSelect(bool bAllow, int nPanelId) 
        {
            try
            {
                if (m_DataPanelWindow != null)
                {
                    if (m_DataPanelWindow.Dispatcher.CheckAccess())
                    {
                        m_DataPanelWindow.AllowMultiSelect(bAllow, nPanelId);
                    }
                    else
                    {
                        m_DataPanelWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, 
                            (Action)(() =>
                            {
                                m_DataPanelWindow.AllowMultiSelect(bAllow, nPanelId);
                            }));
                    }
                }
            }
            catch (Exception)
            { }
        }

        public void IsVisible(out int nIsVisible)
        {
            // 0 is reported when there is no window or reading the visibility throws.
            nIsVisible = 0;

            try
            {
                if (m_DataPanelWindow != null)
                {
                    int nVisible = 0;
                    if (m_DataPanelWindow.Dispatcher.CheckAccess())
                    {
                        // Only Visible counts; Hidden and Collapsed both give 0.
                        nVisible = (m_DataPanelWindow.Visibility == Visibility.Visible) ? 1 : 0;
                    }
                    else
                    {
                        m_DataPanelWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                            (Action)(() =>
                            {
                                nVisible = (m_DataPanelWindow.Visibility == Visibility.Visible) ? 1 : 0;
                            }));
                    }

                    nIsVisible = nVisible;
                }
            }
            catch (Exception)
            { }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The window is disposed only on the disposing path, which Dispose() takes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_DataPanelWindow != null)
                {
                    m_DataPanelWindow.Dispose();
                }
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Asks the host whether a command is currently active
        /// </summary>
        /// <param name="isCommandActive">returns 1 if a command is active, 0 otherwise</param>
        internal void IsCommandActive(out int isCommandActive)
        {
            // 0 when no proxy is registered; otherwise the proxy's answer passes through
            // unchanged, and any exception from the proxy propagates because this method has no
            // try.
            isCommandActive = 0;

            if (m_DataPanelManagerProxy != null)
            {
                m_DataPanelManagerProxy.IsCommandActive(out isCommandActive);
            }
        }
    }
}
