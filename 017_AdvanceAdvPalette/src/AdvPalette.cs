using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Autodesk.AdvanceSteel.ASSettings;

namespace Advance.AdvPalette
{
    /// <summary>
    /// Implemented by the host: the palette sends its commands back through it.
    /// </summary>
    [ComVisible(true), Guid("9F84FF16-71AC-4175-B1CE-596C645524DA")]
    public interface IAdvPaletteProxy
    {
        void IssueCommand(string strCommand);
        void IssueRevitCommand(string strCommand, int nNoInputElements);
        void IsCommandActive(out int nCommandActive);
    }

    /// <summary>
    /// The host's bridge to one palette: creates the palette window owned by the host window,
    /// carries the palette's commands to the host, and keeps the window's state (location, side
    /// bar, auto-hide, minimised, shown, magnet links) under the host's settings key in the
    /// settings store.
    /// </summary>
    [ComVisible(true), Guid("48ACF1C6-F39C-4A4C-AB93-4CBF0322E071")]
    public class AdvPalette : IDisposable
    {
        private PaletteWindow m_Window;
        private IAdvPaletteProxy m_Proxy;
        private string m_strRegistryPath = "";

        /// <summary>
        /// dataPath holds the palette (&lt;name&gt;.xml), UXThemeSettings.xml and UXPrompts.xml;
        /// the per-user copies go to userDataPath. registryPath is the settings key of this
        /// palette, e.g. HKEY_CURRENT_USER\Settings\Palettes\Tools.
        /// </summary>
        public void Initialize(IntPtr parentHwnd, string dataPath, string userDataPath, string resourcePath, string paletteName, string registryPath)
        {
            m_strRegistryPath = registryPath;
            m_Window = new PaletteWindow(dataPath, userDataPath, resourcePath, paletteName, this);
            m_Window.HwndParent = parentHwnd;
            new WindowInteropHelper(m_Window).Owner = parentHwnd;

            int nLeft = GetInt("Left", -1), nTop = GetInt("Top", -1), nRight = GetInt("Right", -1), nBottom = GetInt("Bottom", -1);
            if (nRight > nLeft && nBottom > nTop && nLeft >= 0 && nTop >= 0)
            {
                m_Window.Left = nLeft;
                m_Window.Top = nTop;
                m_Window.Width = nRight - nLeft;
                m_Window.Height = nBottom - nTop;
            }
            int nAutoHide = GetInt("AutoHide", -1);
            if (nAutoHide >= 0)
                m_Window.AutoHide = nAutoHide == 1;
            m_Window.IsMinimized = GetInt("Minimized", 0) == 1;

            ShowPaletteWindow(GetInt("Visible", 1) == 1, false);
        }

        public void SetPaletteProxy(IAdvPaletteProxy proxy)
        {
            m_Proxy = proxy;
        }

        /// <summary>
        /// The host sets the state (image) of a state button.
        /// </summary>
        public void SetItemState(string strId, int nState)
        {
            m_Window?.SetItemState(strId, nState);
        }

        /// <summary>Saved width of the side bar; 0 when none was saved.</summary>
        public double SideBarWidth
        {
            get { return GetInt("SideBarWidth", 0); }
        }

        public bool SideBarVisible
        {
            get { return GetInt("SideBarVisible", 1) == 1; }
        }

        public void IssueCommand(string strCommand)
        {
            m_Proxy?.IssueCommand(strCommand);
        }

        public void IssueRevitCommand(string strCommand, int nNoInputElements)
        {
            m_Proxy?.IssueRevitCommand(strCommand, nNoInputElements);
        }

        /// <summary>0 when no host command runs (or no host is connected).</summary>
        public void IsCommandActive(out int nCommandActive)
        {
            nCommandActive = 0;
            m_Proxy?.IsCommandActive(out nCommandActive);
        }

        /// <summary>
        /// Shows or hides the palette; bSaveState keeps the choice for the next start.
        /// </summary>
        public void ShowPaletteWindow(bool bShow, bool bSaveState)
        {
            if (m_Window != null)
            {
                if (bShow)
                    m_Window.Show();
                else
                    m_Window.Hide();
            }
            if (bSaveState)
                SetInt("Visible", bShow ? 1 : 0);
        }

        public void SaveLocationInfo(int nTop, int nBottom, int nLeft, int nRight, int nSideBarWidth, int nSideBarVisible)
        {
            SetInt("Top", nTop);
            SetInt("Bottom", nBottom);
            SetInt("Left", nLeft);
            SetInt("Right", nRight);
            SetInt("SideBarWidth", nSideBarWidth);
            SetInt("SideBarVisible", nSideBarVisible);
        }

        public void SaveAutoHideInfo(int nAutoHide)
        {
            SetInt("AutoHide", nAutoHide);
        }

        public void SaveMinimizeInfo(int nMinimized)
        {
            SetInt("Minimized", nMinimized);
        }

        /// <summary>
        /// Ids (PaletteData.Id) of the palettes above and below this one in a magnet chain.
        /// </summary>
        public void SaveMagnetizationInfo(string strParentId, string strChildId)
        {
            ASSettingsHandler.Instance.SetValue(m_strRegistryPath, "MagnetParent", strParentId);
            ASSettingsHandler.Instance.SetValue(m_strRegistryPath, "MagnetChild", strChildId);
        }

        public void ReadMagnetizationInfo(out string strParentId, out string strChildId)
        {
            strParentId = ASSettingsHandler.Instance.GetValue(m_strRegistryPath, "MagnetParent", "") as string;
            strChildId = ASSettingsHandler.Instance.GetValue(m_strRegistryPath, "MagnetChild", "") as string;
        }

        public void Dispose()
        {
            if (m_Window != null)
            {
                m_Window.Close();
                m_Window.Dispose();
                m_Window = null;
            }
        }

        private int GetInt(string strName, int nDefault)
        {
            object value = ASSettingsHandler.Instance.GetValue(m_strRegistryPath, strName, null);
            return value != null && int.TryParse(value.ToString(), out int n) ? n : nDefault;
        }

        private void SetInt(string strName, int nValue)
        {
            ASSettingsHandler.Instance.SetValue(m_strRegistryPath, strName, nValue);
        }
    }
}
