using System.Collections.Generic;
using System.Windows.Controls;

namespace ManagementTools
{
    /// <summary>
    /// A sub-group node of the defaults tree. It holds the keys of the settings listed under it and
    /// the table (INT, DBL or STR) each key is stored in.
    /// </summary>
    public class DefaultsTreeViewItemSubGroup : TreeViewItem
    {
        public List<KeyValuePair<string, DefaultsWindow.DefaultDb>> PropertyKeys { get; } = new List<KeyValuePair<string, DefaultsWindow.DefaultDb>>();
    }
}
