/*
 * Wraps a window that implements IMagnetizableWindow and links such windows into vertical chains.
 * Each window has at most one MagnetParent and one MagnetChild, and a child sits directly below
 * its parent with the same left edge. The wrapped window's events drive the behaviour. Loaded
 * restores saved links by Id. A move after DragStarted detaches the window from its parent and
 * drags its children along. DragEnded docks the window into the chain of the first window whose
 * magnetization rectangle intersects its own. Size changes flow down the chain. Position, Id and
 * notification members delegate to the wrapped window, while the links are stored here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Advance.AdvPalette
{
    public class MagnetizableWindow : IMagnetizableWindow
    {
        /// <summary>
        /// Moves from kDragBegan (DragStarted) to kDuringDrag (first LocationChanged) to
        /// kDragEnded, so docking only happens after a real move.
        /// </summary>
        private eDragStatus m_MoveStatus;
        /// <summary>
        /// Wrapped window; its events are hooked only when it is a WPF Window.
        /// </summary>
        private IMagnetizableWindow m_RealWnd;

        public MagnetizableWindow(IMagnetizableWindow wnd)
        {
            m_RealWnd = wnd;
            Window window = wnd as Window;
            if (window != null)
            {
                window.LocationChanged += Wnd_LocationChanged;
                window.SizeChanged += Wnd_SizeChanged;
                window.IsVisibleChanged += Wnd_IsVisibleChanged;
                window.Loaded += Wnd_Loaded;
            }
        }

        #region IMagnetizableWindow interface
        public IMagnetizableWindow MagnetChild
        {
            get;
            set;
        }
        public IMagnetizableWindow MagnetParent
        {
            get;
            set;
        }

        public double LeftPos
        {
            get { return m_RealWnd.LeftPos; }
            set { m_RealWnd.LeftPos = value; }
        }
        public double TopPos
        {
            get { return m_RealWnd.TopPos; }
            set { m_RealWnd.TopPos = value; }
        }
        public double RightPos
        {
            get { return m_RealWnd.RightPos; }
            set { m_RealWnd.RightPos = value; }
        }
        public double BottomPos
        {
            get { return m_RealWnd.BottomPos; }
            set { m_RealWnd.BottomPos = value; }
        }
        public string Id
        {
            get { return m_RealWnd.Id; }
        }
        public void DragStarted()
        {
            try
            {
                m_MoveStatus = eDragStatus.kDragBegan;
            }
            catch (Exception)
            {
            }
        }
        public void DragEnded()
        {
            try
            {
                // Check whether we should attach this window to another one
                if (m_MoveStatus == eDragStatus.kDuringDrag)
                {
                    // The candidate list holds visible magnetizable windows other than this one,
                    // taken in handle order starting after this window; the first intersecting one
                    // wins.
                    System.Drawing.Rectangle rcThis = GetMagnetizationRectangle();
                    List<Window> allMagnetizableWindows = GetAllMagnetizableWindows();
                    foreach (var w in allMagnetizableWindows)
                    {
                        IMagnetizableWindow wnd = w as IMagnetizableWindow;
                        // Descendants are skipped because docking under one of them would turn the
                        // chain into a loop.
                        if (wnd != null && w.IsVisible && wnd != m_RealWnd && !IsDescendant(wnd))
                        {
                            System.Drawing.Rectangle rcOther = wnd.GetMagnetizationRectangle();
                            if (rcThis.IntersectsWith(rcOther))
                            {
                                // The dragging of this window ended within a certain proximity to another window. 
                                // So, attach the new window to the other one and make sure that the location is adjusted
                                // properly (ie, their edges are adjacent)
                                InsertChild(wnd, this);
                                break;
                            }
                        }
                    }
                }
                m_MoveStatus = eDragStatus.kDragEnded;
            }
            catch (Exception)
            {
            }
        }
        public void MagnetizationStatusHasChanged()
        {
            m_RealWnd.MagnetizationStatusHasChanged();
        }

        public System.Drawing.Rectangle GetMagnetizationRectangle()
        {
            return m_RealWnd.GetMagnetizationRectangle();
        }

        public void GetSavedMagnetizationInfo(out string parentId, out string childId)
        {
            m_RealWnd.GetSavedMagnetizationInfo(out parentId, out childId);
        }

        #endregion

        private void Wnd_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string savedParentId = "";
                string savedChildId = "";
                GetSavedMagnetizationInfo(out savedParentId, out savedChildId);

                // An empty or null saved Id means no link was saved on that side.
                bool parentDone = string.IsNullOrEmpty(savedParentId);
                bool childDone = string.IsNullOrEmpty(savedChildId);

                if (!parentDone || !childDone)
                {

                    List<Window> allMagnetizableWindows = GetAllMagnetizableWindows();
                    foreach (var w in allMagnetizableWindows)
                    {
                        IMagnetizableWindow wnd = w as IMagnetizableWindow;
                        if (wnd != null && w.IsVisible)
                        {
                            // The parent and child lookups are independent, so one window list
                            // serves both, and the loop stops once both are resolved.
                            if (!parentDone && savedParentId == wnd.Id)
                            {
                                parentDone = true;
                                InsertChild(wnd, this);
                            }
                            if (!childDone && savedChildId == wnd.Id)
                            {
                                childDone = true;
                                InsertChild(this, wnd);
                            }
                            if (parentDone && childDone)
                            {
                                break;
                            }
                        }
                    }

                }

            }
            catch (Exception)
            {
            }
        }

        private void Wnd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Wnd_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                UpdateChildLocationAndSize(this, true);
            }
            catch (Exception)
            {
            }
        }

        private void Wnd_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                if (m_MoveStatus == eDragStatus.kDragBegan)
                {
                    // The first move after DragStarted breaks the link to the parent and notifies
                    // both windows. The window keeps its own children, which then move with it.
                    if (MagnetParent != null)
                    {
                        MagnetParent.MagnetChild = null;
                        MagnetParent.MagnetizationStatusHasChanged();
                        MagnetParent = null;
                        MagnetizationStatusHasChanged();
                    }
                    m_MoveStatus = eDragStatus.kDuringDrag;
                }
                // Runs on every move, so the children follow; their width is left unchanged.
                UpdateChildLocationAndSize(this, false);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Walks down the chain recursively, placing each child's left at its parent's left and its
        /// top at its parent's bottom, and its right edge too when bUpdateSize is set. For example,
        /// a parent with Left 100, Bottom 400 and Right 500 puts its child at Left 100, Top 400,
        /// Right 500. The chain must have no loop for this to end.
        /// </summary>
        private static void UpdateChildLocationAndSize(IMagnetizableWindow wnd, bool bUpdateSize)
        {
            try
            {
                if (wnd.MagnetChild != null)
                {
                    wnd.MagnetChild.LeftPos = wnd.LeftPos;
                    wnd.MagnetChild.TopPos = wnd.BottomPos;

                    if (bUpdateSize)
                    {
                        wnd.MagnetChild.RightPos = wnd.RightPos;
                    }

                    UpdateChildLocationAndSize(wnd.MagnetChild, bUpdateSize);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Links hold either a window or its MagnetizableWindow, so windows are matched by Id.
        /// </summary>
        private bool IsDescendant(IMagnetizableWindow wnd)
        {
            for (IMagnetizableWindow current = MagnetChild; current != null; current = current.MagnetChild)
            {
                if (current.Id == wnd.Id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns wnd itself when it has no child.
        /// </summary>
        private static IMagnetizableWindow GetLastChild(IMagnetizableWindow wnd)
        {
            IMagnetizableWindow current = wnd;
            while (current.MagnetChild != null)
            {
                current = current.MagnetChild;
            }
            return current;
        }

        /// <summary>
        /// Splices newChild, together with its own chain, directly below parent; parent's former
        /// child moves to the end of newChild's chain. For example, with A→B and C→D,
        /// InsertChild(A, C) gives A→C→D→B. Every window whose links changed is notified, and then
        /// the whole chain below parent is repositioned and resized.
        /// </summary>
        private static void InsertChild(IMagnetizableWindow parent, IMagnetizableWindow newChild)
        {
            if (newChild == null)
                return;
            List<IMagnetizableWindow> changedWindows = new List<IMagnetizableWindow>();
            changedWindows.Add(parent);
            changedWindows.Add(newChild);

            if (parent.MagnetChild == null)
            {
                parent.MagnetChild = newChild;
                newChild.MagnetParent = parent;
            }
            else
            {
                // Go to the end of the newChild chain to attach existing parent.MagnetChild to it
                IMagnetizableWindow lastChild = GetLastChild(newChild);
                changedWindows.Add(lastChild);
                changedWindows.Add(parent.MagnetChild);

                lastChild.MagnetChild = parent.MagnetChild;
                parent.MagnetChild.MagnetParent = lastChild;

                parent.MagnetChild = newChild;
                newChild.MagnetParent = parent;

                changedWindows.Add(lastChild);
            }

            foreach (var wnd in changedWindows)
            {
                if (wnd != null)
                {
                    wnd.MagnetizationStatusHasChanged();
                }
            }

            UpdateChildLocationAndSize(parent, true);
        }

        /// <summary>
        /// Takes this window out of its chain and joins its neighbours: A→B→C with B detached gives
        /// A→C. The parent's remaining chain is repositioned without resizing before this window's
        /// own links are cleared.
        /// </summary>
        public void Detach()
        {
            try
            {
                if (MagnetParent != null)
                    MagnetParent.MagnetChild = MagnetChild;
                if (MagnetChild != null)
                    MagnetChild.MagnetParent = MagnetParent;
                if (MagnetParent != null)
                {
                    MagnetParent.MagnetizationStatusHasChanged();
                    UpdateChildLocationAndSize(MagnetParent, false);
                }
                if (MagnetChild != null)
                    MagnetChild.MagnetizationStatusHasChanged();
                MagnetParent = null;
                MagnetChild = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks native window handles starting after this window's handle, using GW_HWNDNEXT,
        /// which in Win32 gives the next window down in z-order. Only handles backed by a WPF
        /// HwndSource whose root is a visible IMagnetizableWindow other than this one are kept, in
        /// that order.
        /// </summary>
        internal List<Window> GetAllMagnetizableWindows()
        {
            List<Window> allMagnetizableWindows = new List<Window>();
            var thisWnd = m_RealWnd as Window;
            // 1. Get all HWND in the very order that is shown on the screen (not likely in the Window's collection order)
            List<global::System.IntPtr> signaturesOrder = new List<IntPtr>();
            for (global::System.IntPtr ptr = NativeMethods.GetWindow(new WindowInteropHelper(thisWnd).Handle, NativeMethods.GetWindow_Cmd.GW_HWNDNEXT); 
                IntPtr.Zero != ptr; 
                ptr = NativeMethods.GetWindow(ptr, NativeMethods.GetWindow_Cmd.GW_HWNDNEXT))
            {
                HwndSource hWndSource = HwndSource.FromHwnd(ptr);
                if (hWndSource != null)
                {
                    Window wnd = hWndSource.RootVisual as Window;
                    if (wnd != null && wnd.IsVisible && wnd is IMagnetizableWindow && wnd != thisWnd)
                    {
                        allMagnetizableWindows.Add(wnd);
                    }
                }
            }

            return allMagnetizableWindows;
        }

    }
}
