/*
 * Shows an image that can be zoomed with a slider or the mouse wheel and panned by dragging with
 * the left button. A slider change scales the content and records the viewport centre in grid
 * coordinates. A wheel turn also records the mouse position, then steps the slider. When the
 * scroll extent changes, scrollViewer_ScrollChanged shifts the offsets so that the recorded point
 * ends up under the cursor, or at the centre, again. Dragging runs from button-down, which records
 * the point and captures the mouse, through moves that scroll by each delta, to button-up, which
 * clears the point.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Advance.AdvPalette
{
    public partial class ImageViewerCtrl : UserControl
    {
        /// <summary>
        /// Viewport centre in grid coordinates, taken after the last slider change; the anchor when
        /// no wheel position is pending.
        /// </summary>
        private Point? m_LastCenterPositionOnTarget;
        /// <summary>
        /// Mouse position in grid coordinates, taken at the last wheel turn; it is used once by
        /// scrollViewer_ScrollChanged and then cleared.
        /// </summary>
        private Point? m_LastMousePositionOnTarget;
        /// <summary>
        /// Last pointer position during a drag, in scroll viewer coordinates; null when no drag is
        /// in progress.
        /// </summary>
        private Point? m_LastDragPoint;

        public ImageViewerCtrl()
        {
            InitializeComponent();
        }

        public void SetImage(BitmapImage bmpImg)
        {
            try
            {
                // Resets before assigning, so each new image starts at scale 1 and the top-left
                // corner. If the bitmap copy throws, the previous source stays.
                ResetContent();
                imgPreview.Source = new WriteableBitmap(bmpImg);
            }
            catch (Exception)
            {
            }
        }

        private void ResetContent()
        {
            m_LastCenterPositionOnTarget = null;
            m_LastMousePositionOnTarget = null;
            m_LastDragPoint = null;
            // Setting the slider runs slider_ValueChanged, but only if the value differs, and that
            // handler records the centre again.
            if (slider != null)
                slider.Value = 1.0;
            if (scrollViewer!=null)
            {
                scrollViewer.ScrollToHorizontalOffset(0.0);
                scrollViewer.ScrollToVerticalOffset(0.0);
            }
        }

        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Only a change of extent, which is what zooming causes, needs re-anchoring; plain
                // scrolling leaves the extent alone and falls through.
                if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
                {
                    Point? targetBefore = null;
                    Point? targetNow = null;

                    // A pending wheel position takes priority over the slider's recorded centre.
                    if (!m_LastMousePositionOnTarget.HasValue)
                    {
                        if (m_LastCenterPositionOnTarget.HasValue)
                        {
                            var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
                            Point centerOfTargetNow = scrollViewer.TranslatePoint(centerOfViewport, grid);

                            targetBefore = m_LastCenterPositionOnTarget;
                            targetNow = centerOfTargetNow;
                        }
                    }
                    else
                    {
                        targetBefore = m_LastMousePositionOnTarget;
                        targetNow = Mouse.GetPosition(grid);

                        m_LastMousePositionOnTarget = null;
                    }

                    if (targetBefore.HasValue)
                    {
                        double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                        double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                        // Converts grid-space movement into extent-space offsets. For example, the
                        // mouse was at grid (100,50) before the zoom and targetNow reads (50,25);
                        // with extent 800 over grid width 400, dX is -50 times 2, so the offset
                        // grows by 100.
                        double multiplicatorX = e.ExtentWidth / grid.Width;
                        double multiplicatorY = e.ExtentHeight / grid.Height;

                        double newOffsetX = scrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                        double newOffsetY = scrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                        // An unset grid Width or Height is NaN, which makes the offsets NaN, so no
                        // scroll is applied.
                        if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                        {
                            return;
                        }

                        scrollViewer.ScrollToHorizontalOffset(newOffsetX);
                        scrollViewer.ScrollToVerticalOffset(newOffsetY);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void scrollViewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                scrollViewer.Cursor = Cursors.Arrow;
                scrollViewer.ReleaseMouseCapture();
                m_LastDragPoint = null;
            }
            catch (Exception)
            {
            }
        }

        private void scrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Point pos = e.GetPosition(scrollViewer);
                // Presses to the right of or below the viewport, where the scrollbars lie, do not
                // start a drag.
                if ((pos.X <= scrollViewer.ViewportWidth) && (pos.Y < scrollViewer.ViewportHeight))
                {
                    scrollViewer.Cursor = Cursors.SizeAll;
                    m_LastDragPoint = pos;
                    // Capture keeps move and release events coming while the pointer is outside
                    // the control.
                    Mouse.Capture(scrollViewer);
                }
            }
            catch (Exception)
            {
            }
        }

        private void scrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (m_LastDragPoint.HasValue)
                {
                    Point posNow = e.GetPosition(scrollViewer);

                    double dX = posNow.X - m_LastDragPoint.Value.X;
                    double dY = posNow.Y - m_LastDragPoint.Value.Y;

                    // Deltas are incremental: each move scrolls by the distance since the previous
                    // move. Subtracting them makes the content follow the pointer.
                    m_LastDragPoint = posNow;

                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dX);
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dY);
                }
            }
            catch (Exception)
            {
            }
        }

        private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Recorded before the slider changes, so the extent change that follows can keep
                // this point under the cursor.
                m_LastMousePositionOnTarget = Mouse.GetPosition(grid);

                // Each wheel event steps the slider by 1 whatever the size of Delta, and a zero
                // Delta changes nothing.
                if (e.Delta > 0)
                {
                    slider.Value += 1;
                }
                if (e.Delta < 0)
                {
                    slider.Value -= 1;
                }
                // Marking the event handled stops the scroll viewer from also scrolling on the
                // wheel.
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Guards against the handler running before these named elements are assigned.
                if (scaleTransform != null && scrollViewer != null)
                {
                    scaleTransform.ScaleX = e.NewValue;
                    scaleTransform.ScaleY = e.NewValue;

                    var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
                    m_LastCenterPositionOnTarget = scrollViewer.TranslatePoint(centerOfViewport, grid);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
