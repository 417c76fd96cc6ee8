/*
 * Menu item tag: which grating level it sets and its key.
 */
namespace ManagementTools.UserControls.Defaults
{
    public class MenuItemTagInfo
    {
        public MenuItemTagInfo() { }

        public MenuTags TagName { get; set; }

        public string KeyName { get; set; }
    }
}
