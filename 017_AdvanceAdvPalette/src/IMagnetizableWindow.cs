namespace Advance.AdvPalette
{
    /// <summary>
    /// A window that can be linked into a vertical chain of windows (MagnetizableWindow): a child
    /// sits on its parent's bottom edge and moves with it.
    /// </summary>
    public interface IMagnetizableWindow
    {
        IMagnetizableWindow MagnetChild { get; set; }
        IMagnetizableWindow MagnetParent { get; set; }
        double LeftPos { get; set; }
        double TopPos { get; set; }
        double RightPos { get; set; }
        double BottomPos { get; set; }
        string Id { get; }
        void MagnetizationStatusHasChanged();
        System.Drawing.Rectangle GetMagnetizationRectangle();
        void GetSavedMagnetizationInfo(out string parentId, out string childId);
    }
}
