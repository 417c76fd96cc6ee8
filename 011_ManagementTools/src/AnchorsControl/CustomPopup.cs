using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ManagementTools.AnchorsControl
{
    /// <summary>
    /// Popup that follows its window: it closes when the window it opened in moves.
    /// </summary>
    public class CustomPopup : Popup
    {
        private Window _owner;

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            _owner = Window.GetWindow(PlacementTarget ?? this);
            if (_owner != null)
            {
                _owner.LocationChanged += OwnerChanged;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_owner != null)
            {
                _owner.LocationChanged -= OwnerChanged;
                _owner = null;
            }
            base.OnClosed(e);
        }

        private void OwnerChanged(object sender, EventArgs e)
        {
            IsOpen = false;
        }
    }
}
