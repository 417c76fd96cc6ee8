namespace ManagementTools.UserControls.Defaults
{
    /// <summary>
    /// The level of a bar grating menu item (stored in its MenuItemTagInfo).
    /// </summary>
    public enum MenuTags
    {
        kGratingSeries,
        kBearingBarSpacing,
        kCrossBarSpacing,
        kBarThickness,
        kBarWidth,
        kCrossBar,
        kHistory
    }
}
