using System.Runtime.InteropServices;

namespace Advance.AdvDataPanel
{
    /// <summary>
    /// How a command added by the host is triggered (part of the COM contract of AddCommand):
    /// a button on the panel, the grid selection, or a double-click on a grid row.
    /// </summary>
    [ComVisibleAttribute(true)]
    public enum eCommandsTriggerType
    {
        kButtonCommand = 0,
        kUserCommand = 1,
        kGridDoubleClick = 2
    }
}
