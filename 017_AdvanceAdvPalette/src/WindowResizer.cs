using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Advance.AdvPalette
{
    /// <summary>
    /// Resizes a borderless window from a resize strip: the strip's name tells the edge
    /// ("rcResizeBottom", ...), and the system's own sizing loop does the resizing.
    /// </summary>
    public class WindowResizer
    {
        private const uint WM_SYSCOMMAND = 0x112;
        private const int SC_SIZE = 0xF000;

        private readonly Window m_Window;

        public WindowResizer(Window window)
        {
            m_Window = window;
        }

        public void displayResizeCursor(object sender)
        {
            int edge = GetEdge(sender);
            m_Window.Cursor = (edge == 1 || edge == 2) ? Cursors.SizeWE : Cursors.SizeNS;
        }

        public void resetCursor()
        {
            m_Window.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Returns when the user releases the mouse button.
        /// </summary>
        public void resizeWindow(object sender)
        {
            IntPtr hwnd = new WindowInteropHelper(m_Window).Handle;
            NativeMethods.SendMessage(hwnd, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + GetEdge(sender)), IntPtr.Zero);
        }

        /// <summary>
        /// The SC_SIZE edge code: 1 left, 2 right, 3 top, 6 bottom.
        /// </summary>
        private static int GetEdge(object sender)
        {
            string name = (sender as FrameworkElement)?.Name ?? "";
            if (name.EndsWith("Left")) return 1;
            if (name.EndsWith("Right")) return 2;
            if (name.EndsWith("Top")) return 3;
            return 6;
        }
    }
}
