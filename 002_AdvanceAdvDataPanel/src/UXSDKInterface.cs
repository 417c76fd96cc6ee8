/*
 * COM-visible interfaces with fixed GUIDs: one for driving the data panel manager, one for a proxy
 * it calls back through, and one for a version compatibility check.
 */
using System;
using System.Runtime.InteropServices;

namespace Advance.AdvDataPanel
{
    [ComVisibleAttribute(true), GuidAttribute("1EEFFF41-5B7B-4D2E-AC2C-71C0380411F4")]
    public interface IAdvDataPanelManager
    {
        void Initialize(IntPtr parentHwnd, string strThemeDataPath, string strRegistryPath, string strResourcePath, string strResourceDllName);
        void SetDataPanelManagerProxy(IAdvDataPanelManagerProxy dataPanelManagerProxy);
        /// <summary>
        /// The out id is passed to the later per-panel calls such as AddCommand, AddXMLDataToPanel
        /// and AllowMultiSelect.
        /// </summary>
        void AddPanel(string strName, string strActiveImageId, string strInActiveImageId, out int nPanelId);
        void AddCommand(int nPanelId, string strName, string strImageId, eCommandsTriggerType nCommandTriggerType, out int nCommandId);
        void AddXMLDataToPanel(string strDataFullFileName, int nPanelId);
        void AddDataToPanel(string strId, string strData, int nPanelId);
        void ShowDataPanel(bool bShowWindow);
        void ClearDataPanel();
        void AllowMultiSelect(bool bAllow, int nPanelId);
        /// <summary>
        /// Returns the answer through an int out parameter rather than a bool.
        /// </summary>
        void IsVisible(out int nIsVisible);
    }

    [ComVisibleAttribute(true), GuidAttribute("0DC7955D-5DF3-4BA2-9CDB-3791CBD4DF8F")]
    public interface IAdvDataPanelManagerProxy
    {

        /// <summary>
        /// Set through SetDataPanelManagerProxy; commands are reported with the panel and command
        /// ids handed out by AddPanel and AddCommand.
        /// </summary>
        void IssueCommand(int nPanelId, int nCommandId, string strCommand);
        IAdvDataPanelManager GetDataPanelManager();
        void IsCommandActive(out int nCommandActive);
    }

    [ComVisibleAttribute(true), GuidAttribute("CCE17D31-9500-4928-8288-4752D4E85DCA")]
    public interface IAdvUXVersion
    {
        /// <summary>
        /// The result comes back as an int flag in nIsCompatible.
        /// </summary>
        void IsVersionCompatible(int nVersion, out int nIsCompatible);
        
    }

}
