using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ManagementTools
{
    /// <summary>
    /// The group tree of the Defaults editor: groups at the top level, sub-groups below them.
    /// Selecting a sub-group shows its settings in the DefaultsWindow.
    /// </summary>
    public class DefaultsGroupsControl : UserControl
    {
        private readonly TreeView _tree = new TreeView();

        public DefaultsGroupsControl()
        {
            this.Content = _tree;
        }

        public void InsertGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName) || FindItem(_tree.Items, groupName) != null)
            {
                return;
            }

            TreeViewItem group = new TreeViewItem();
            group.Header = groupName;
            group.Style = this.TryFindResource("DefaultsMasterGroupTreeStyle") as Style;
            // A group shows once it has a sub-group; hidden groups and groups whose settings are
            // all filtered out get none.
            group.Visibility = Visibility.Collapsed;
            _tree.Items.Add(group);
        }

        /// <summary>
        /// Adds the key to the sub-group of that name in the group, creating the sub-group if needed.
        /// A group that is not in the tree (hidden or unknown) takes nothing.
        /// </summary>
        public void InsertSubGroup(string subGroupName, string groupName, string key, DefaultsWindow.DefaultDb table)
        {
            TreeViewItem group = FindItem(_tree.Items, groupName);
            if (group == null)
            {
                return;
            }

            DefaultsTreeViewItemSubGroup subGroup = FindItem(group.Items, subGroupName) as DefaultsTreeViewItemSubGroup;
            if (subGroup == null)
            {
                subGroup = new DefaultsTreeViewItemSubGroup();
                subGroup.Header = subGroupName;
                subGroup.Style = this.TryFindResource("DefaultsSubGroupTreeStyle") as Style;
                subGroup.Selected += SubGroup_Selected;
                group.Items.Add(subGroup);
                group.Visibility = Visibility.Visible;
            }
            subGroup.PropertyKeys.Add(new KeyValuePair<string, DefaultsWindow.DefaultDb>(key, table));
        }

        public void ResetControl()
        {
            _tree.Items.Clear();
        }

        public void SortTreeViewAlphabetically()
        {
            _tree.Items.SortDescriptions.Clear();
            _tree.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
            foreach (TreeViewItem group in _tree.Items)
            {
                group.Items.SortDescriptions.Clear();
                group.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
            }
        }

        private void SubGroup_Selected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles; only the node that was selected itself is handled.
            if (e.OriginalSource == sender)
            {
                DefaultsWindow.Instance.TreeViewSubGroupSelected(sender, e);
            }
        }

        private static TreeViewItem FindItem(ItemCollection items, string header)
        {
            foreach (TreeViewItem item in items)
            {
                if ((item.Header as string) == header)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
