/*
 * Draws one palette category as a tile whose size, opacity, colours and images come from the
 * owning PaletteWindow, and passes user actions back to that window. A left press on an inactive
 * tile makes its category the window's current one. On the active tile in category-editing mode,
 * press, move and release drag the inner grid under the pointer and report each stage through
 * MoveItemChanged; after release the tile shakes with its delete button shown. Two
 * System.Timers.Timer objects drive a delayed tooltip and a right-button long press. Their ticks
 * run off the UI thread and go through the Dispatcher, and Dispose releases both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Interop;

namespace Advance.AdvPalette
{
    /// <summary>
    /// Interaction logic for PaletteCategoryCtrl.xaml
    /// </summary>
    public partial class PaletteCategoryCtrl : UserControl, IDisposable
    {
        private PaletteWindow m_PaletteWindow;
        private PaletteCategory m_PaletteCategory;
        private bool m_bIsActive;
        /// <summary>
        /// Tooltip timer, created anew on each mouse enter. Its first tick opens the tooltip and
        /// its next tick closes it.
        /// </summary>
        private System.Timers.Timer m_Timer = null;
        private ToolTip m_Tooltip = null;
        private DoubleAnimation m_animShake = null;
        private ImageBrush m_ImageActive = null;
        private ImageBrush m_ImageInactive = null;
        /// <summary>
        /// Shown instead of the normal image when HighlightControl is called for favorites.
        /// </summary>
        private ImageBrush m_ImageForbiden = null;
        private HideButton m_DeleteButton;
        /// <summary>
        /// Long-press timer, created on the first right press outside editing mode and reused after
        /// that.
        /// </summary>
        private System.Timers.Timer m_TimerRightMouseDown = null;

        /// <summary>
        /// Category and PaletteCategory read the same field, and Category is the one that can
        /// replace it.
        /// </summary>
        public PaletteCategory Category
        {
            get
            { return m_PaletteCategory; }
            set
            { m_PaletteCategory = value; }
        }

        public PaletteCategoryCtrl(PaletteCategory pc, PaletteWindow pw)
        {
            InitializeComponent();
            try
            {
                m_PaletteWindow = pw;
                m_PaletteCategory = pc;

                // The delete button starts hidden. StartItemAnimation and the left-button release
                // show it, except for the favorites category.
                m_DeleteButton = new HideButton(m_PaletteWindow, pc);
                spDeleteItem.Children.Clear();
                spDeleteItem.Children.Add(m_DeleteButton);
                spDeleteItem.Visibility = System.Windows.Visibility.Hidden;

                m_animShake = new DoubleAnimation();
                // This animates the rotation angle, so the tile swings between -1 and 1 degree,
                // each leg 0.2 s, reversing forever.
                m_animShake.From = -1.0F;
                m_animShake.To = 1.0F;
                m_animShake.Duration = new Duration(TimeSpan.FromSeconds(0.2));
                m_animShake.RepeatBehavior = RepeatBehavior.Forever;
                m_animShake.AutoReverse = true;

                this.UpdateAccordingToDefaultSettings();

                // Display style 1 passes false as the third GetImage argument for both state
                // images.
                bool bColor = true;
                if (m_PaletteWindow.PaletteData.PaletteDisplayStyle == 1)
                    bColor = false;
                m_ImageActive = new ImageBrush(m_PaletteWindow.BitmapUtils.GetImage(m_PaletteCategory.Image, m_PaletteWindow.PaletteData.ResourceDll, bColor));
                m_ImageInactive = new ImageBrush(m_PaletteWindow.BitmapUtils.GetImage(m_PaletteCategory.ImageInactive, m_PaletteWindow.PaletteData.ResourceDll, bColor));
                m_ImageForbiden = new ImageBrush(BitmapUtils.GetImageFromAppResources("Forbiden.png"));
                // m_bIsActive is set true first so that Activate(false) sees a change and paints
                // the inactive image. Left at its default of false, Activate would skip the
                // repaint and rcImage would get no state image.
                m_bIsActive = true;
                Activate(false);
            }
            catch (System.Exception)
            {

            }
        }

        public void ItemsChanged()
        {
            // This pushes the current category to the delete button before the button refreshes,
            // so a category replaced through the Category setter reaches the button.
            m_DeleteButton.PaletteCategory = this.PaletteCategory;
            m_DeleteButton.UpdateMinimizeButton();
        }

        public void StartItemAnimation()
        {
            try
            {
                // The favorites category is matched by comparing its string Id with the text of
                // FavoritesCategoryId, and it does not get the delete button shown here.
                if (this.PaletteCategory.Id != m_PaletteWindow.PaletteData.FavoritesCategoryId.ToString())
                {
                    spDeleteItem.Visibility = System.Windows.Visibility.Visible;
                }
                RotateTransform rotTransform = new RotateTransform();
                // The pivot is the grid's centre at call time, taken from its current ActualWidth
                // and ActualHeight. A later resize does not move it.
                rotTransform.CenterX = mainGrid.ActualWidth / 2.0F;
                rotTransform.CenterY = mainGrid.ActualHeight / 2.0F;
                // Set the render transform for the object we want to rotate.
                mainGrid.RenderTransform = rotTransform;
                rotTransform.BeginAnimation(RotateTransform.AngleProperty, m_animShake);
            }
            catch (System.Exception)
            {

            }
        }

        public void StopItemAnimation()
        {
            try
            {
                // Replacing the rotating transform with a zero translation drops the shake and
                // puts the grid back in place. The long-press timer is stopped as well, so a
                // pending long press does not fire.
                mainGrid.RenderTransform = new TranslateTransform(0.0F, 0.0F);
                spDeleteItem.Visibility = System.Windows.Visibility.Hidden;

                if (m_TimerRightMouseDown != null)
                {
                    m_TimerRightMouseDown.Stop();
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// This method has no try block of its own. When called from the constructor, failures land
        /// in the constructor's catch; from other callers they propagate.
        /// </summary>
        public void UpdateAccordingToDefaultSettings()
        {
            SetSize();

            rcBackgroundImage.Opacity = m_PaletteWindow.GeneralSettings.PaletteCategoryOpacity;
            // With no background image name, or a null image from GetImage, the existing fill of
            // rcBackgroundImage is kept.
            if (!string.IsNullOrEmpty(m_PaletteCategory.BkgImage))
            {
                BitmapImage image = null;
                // Display style 1 takes the background from PreviewResourceDll; other styles take
                // it from ResourceDll.
                if (m_PaletteWindow.PaletteData.PaletteDisplayStyle == 1)
                    image = m_PaletteWindow.BitmapUtils.GetImage(m_PaletteCategory.BkgImage, m_PaletteWindow.PaletteData.PreviewResourceDll, true);
                else
                    image = m_PaletteWindow.BitmapUtils.GetImage(m_PaletteCategory.BkgImage, m_PaletteWindow.PaletteData.ResourceDll, true);
                if (image != null)
                    rcBackgroundImage.Fill = new ImageBrush(image);
            }

            rcBackground.Opacity = m_PaletteWindow.GeneralSettings.PaletteCategoryOpacity;

            SolidColorBrush brush = new SolidColorBrush();
            brush.Color = (Color)ColorConverter.ConvertFromString(m_PaletteWindow.GeneralSettings.PaletteCategoryBkgColor);
            rcBackground.Fill = brush;

            // The highlight border starts collapsed here, and HighlightControl turns it back on.
            borderHighlight.Visibility = Visibility.Collapsed;
        }

        public void HighlightControl(bool bHighlight, bool bFavorites)
        {
            if (bFavorites)
                rcImage.Fill = m_ImageForbiden;
            else
                rcImage.Fill = IsActive ? m_ImageActive : m_ImageInactive;
            // The highlight and shadow borders are kept in opposite states. A highlighted tile
            // shows the item background colour with no shadow; an unhighlighted tile does the
            // reverse.
            if(bHighlight)
            {
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = (Color)ColorConverter.ConvertFromString(m_PaletteWindow.GeneralSettings.PaletteItemBkgColor);
                borderHighlight.Background = brush;
                borderHighlight.Visibility = Visibility.Visible;
                borderShadow.Visibility = Visibility.Collapsed;
            }
            else
            {
                borderHighlight.Background = null;
                borderHighlight.Visibility = Visibility.Collapsed;
                borderShadow.Visibility = Visibility.Visible;
            }
        }

        public bool IsActive
        {
            get { return m_bIsActive; }
            set { m_bIsActive = value; }
        }

        public PaletteCategory PaletteCategory
        {
            get
            { return m_PaletteCategory; }
        }

        public void Activate(bool bActivate)
        {
            try
            {
                // The image is repainted only on a real change, so calling this with the current
                // state does nothing.
                if (IsActive != bActivate)
                {
                    IsActive = bActivate;
                    rcImage.Fill = IsActive ? m_ImageActive : m_ImageInactive;
                }            
            }
            catch(System.Exception)
            {
                
            }
        }

        private void mainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Shifting the image and both backgrounds 2 pixels right and down, with the shadow
                // hidden, makes the tile look pressed. The button-up handler undoes it.
                rcImage.RenderTransform = new TranslateTransform(2, 2);
                rcBackground.RenderTransform = new TranslateTransform(2, 2);
                rcBackgroundImage.RenderTransform = new TranslateTransform(2, 2);
                borderShadow.Visibility = Visibility.Hidden;
            }
            catch (System.Exception)
            {
            }
        }

        private void mainGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                rcImage.RenderTransform = new TranslateTransform(0, 0);
                rcBackground.RenderTransform = new TranslateTransform(0, 0);
                rcBackgroundImage.RenderTransform = new TranslateTransform(0, 0);
                borderShadow.Visibility = Visibility.Visible;
            }
            catch (System.Exception)
            {
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            // A new timer is made on each enter. Its interval is the settings' initial delay, in
            // milliseconds as System.Timers.Timer uses.
            m_Timer = new System.Timers.Timer(m_PaletteWindow.GeneralSettings.ToolTipInitialDelay);
            m_Timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            m_Timer.Start();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (m_Tooltip != null)
                {
                    m_Tooltip.IsOpen = false;
                    m_Tooltip = null;
                }
                if (m_Timer != null)
                {
                    // A fresh delegate for the same method and target compares equal to the one
                    // added on enter, so this unhooks that handler.
                    m_Timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                    m_Timer.Stop();
                    m_Timer = null;
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Timer ticks run on a thread-pool thread, so the tooltip work is sent to the
                // control's UI thread with Invoke.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                {
                    // The timer auto-resets. For example, with a 500 ms delay and a 5000 ms show
                    // duration, the first tick at 500 ms opens the tooltip and switches the
                    // interval. The next tick, 5000 ms later, closes the tooltip and stops the
                    // timer.
                    if (m_Tooltip == null)
                    {
                        m_Tooltip = new ToolTip();
                        m_Tooltip.Content = m_PaletteCategory.Name;
                        m_Tooltip.IsOpen = true;

                        // m_Timer can already be null here if the mouse left while this call
                        // waited for the UI thread.
                        if (m_Timer != null)
                            m_Timer.Interval = m_PaletteWindow.GeneralSettings.ToolTipShowDuration;
                    }
                    else
                    {
                        m_Tooltip.IsOpen = false;
                        m_Tooltip = null;

                        if (m_Timer != null)
                            m_Timer.Stop();
                    }
                }));
            }
            catch (System.Exception)
            {
            }

        }

        private void SetSize()
        {
            try
            {
                this.Width = m_PaletteWindow.GeneralSettings.PaletteCategoryWidth;
                this.Height = m_PaletteWindow.GeneralSettings.PaletteCategoryHeight;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Stopping the timer first makes the long press fire once. The window call runs on the UI
        /// thread and receives the timer as sender.
        /// </summary>
        private void m_TimerRightMouseDown_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_TimerRightMouseDown != null)
            {
                m_TimerRightMouseDown.Stop();
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                m_PaletteWindow.StartPaletteCategoryAnimation(sender, e);
            }));
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A left press on an inactive tile only selects it. Dragging applies to the active
                // tile while the window is in category-editing mode.
                if (!IsActive)
                {
                    m_PaletteWindow.SetCurrentPaletteCategory(m_PaletteCategory);
                    Activate(true);
                }
                else if (m_PaletteWindow.CategoryEditing)
                {
                    Point ptInDeletebutton = Mouse.GetPosition(spDeleteItem);
                    // The pointer position relative to spDeleteItem falls within [0, ActualWidth)
                    // by [0, ActualHeight) only over the delete button, and presses there are left
                    // to the button.
                    if (ptInDeletebutton.X >= 0 && ptInDeletebutton.Y >= 0 && ptInDeletebutton.X < spDeleteItem.ActualWidth && ptInDeletebutton.Y < spDeleteItem.ActualHeight)
                    {
                        //Do nothing, on delete button
                        return;
                    }

                    // Capture keeps move and release events coming to this control even when the
                    // pointer leaves it during the drag.
                    Mouse.Capture(this);

                    // FirstClick guards the start of a drag. It is set true again on left release
                    // in editing mode.
                    if (FirstClick)
                    {
                        bMoveStarted = true;
                        Point startLocation = this.TransformToAncestor(this).Transform(new Point(0, 0));
                        StartX = startLocation.X;
                        StartY = startLocation.Y;

                        FirstClick = false;
                        m_PaletteWindow.DuringDragMoveItem = false;

                        Point ptImage = Mouse.GetPosition(mainGrid);
                        RelativeX = mainGrid.ActualWidth / 2.0F;
                        RelativeY = mainGrid.ActualHeight / 2.0F;
                        TranslateTransform translation = new TranslateTransform();
                        // This moves the grid so its centre sits under the pointer. For example,
                        // an 80 by 60 grid with the pointer at (50, 20) in it, and StartX and
                        // StartY at 0, gives a translation of (10, -10).
                        translation.X = ptImage.X - StartX - RelativeX;
                        translation.Y = ptImage.Y - StartY - RelativeY;
                        mainGrid.RenderTransform = translation;

                        // The window is told of the drag start with flags (false, true), of each
                        // move with (false, false) and of the release with (true, false).
                        m_PaletteWindow.MoveItemChanged(this, false, true);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Drag state. bMoveStarted is set when a drag starts and cleared on every left release.
        /// StartX and StartY hold the start origin, and RelativeX and RelativeY hold half the grid
        /// size; both place the grid under the pointer.
        /// </summary>
        bool bMoveStarted;
        double StartX;
        double StartY;
        double RelativeX;
        double RelativeY;
        bool FirstClick = true;

        private void ucPaletteCategory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This is cleared before the delete-button check, so a release anywhere ends the drag
            // for MouseMove.
            bMoveStarted = false;
            Point ptInDeletebutton = Mouse.GetPosition(spDeleteItem);
            if (ptInDeletebutton.X >= 0 && ptInDeletebutton.Y >= 0 && ptInDeletebutton.X < spDeleteItem.ActualWidth && ptInDeletebutton.Y < spDeleteItem.ActualHeight)
            {
                //Do nothing, on delete button
                return;
            }
            if (m_PaletteWindow.CategoryEditing)
            {
                if (this.PaletteCategory.Id != m_PaletteWindow.PaletteData.FavoritesCategoryId.ToString())
                {
                    spDeleteItem.Visibility = System.Windows.Visibility.Visible;
                }

                // Restarting the shake replaces the drag translation with a rotation, which
                // returns the grid to its place before it shakes again.
                StartItemAnimation();
                m_PaletteWindow.MoveItemChanged(this, true, false);

                FirstClick = true;
                // When the window reports a move in progress, capture is released here and the
                // event is marked handled, so other handlers don't act on this release.
                if (m_PaletteWindow.DuringDragMoveItem)
                {
                    this.ReleaseMouseCapture();
                    m_PaletteWindow.DuringDragMoveItem = false;
                    e.Handled = true;
                }
            }
            Mouse.Capture(null);
        }

        private void ucPaletteCategory_MouseMove(object sender, MouseEventArgs e)
        {
            if (!bMoveStarted)
            {
                return;
            }
            Point ptInDeletebutton = Mouse.GetPosition(spDeleteItem);
            if (ptInDeletebutton.X >= 0 && ptInDeletebutton.Y >= 0 && ptInDeletebutton.X < spDeleteItem.ActualWidth && ptInDeletebutton.Y < spDeleteItem.ActualHeight)
            {
                //Do nothing, on delete button
                return;
            }
            if (m_PaletteWindow.CategoryEditing)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    e.Handled = true;
                    // Here the pointer is read relative to the control, while the drag start reads
                    // it relative to mainGrid.
                    Point ptImage = Mouse.GetPosition(this);
                    TranslateTransform translation = new TranslateTransform();
                    translation.X = ptImage.X - StartX - RelativeX;
                    translation.Y = ptImage.Y - StartY - RelativeY;
                    mainGrid.RenderTransform = translation;
                    Mouse.Capture(this);
                    m_PaletteWindow.MoveItemChanged(this, false, false);
                }
            }
        }

        private void ucPaletteCategory_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Outside editing mode, holding the right button for 1100 ms lets the timer fire and
            // calls the window's StartPaletteCategoryAnimation. Releasing earlier stops the timer.
            if (!m_PaletteWindow.CategoryEditing)
            {
                if (m_TimerRightMouseDown == null)
                {
                    m_TimerRightMouseDown = new System.Timers.Timer(1100);
                    m_TimerRightMouseDown.Elapsed += new ElapsedEventHandler(m_TimerRightMouseDown_Elapsed);
                }
                m_TimerRightMouseDown.Start();
            }
        }

        private void ucPaletteCategory_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_TimerRightMouseDown != null)
            {
                m_TimerRightMouseDown.Stop();
            }
        }

        /// <summary>
        /// Called with true, this disposes both timers. The false path has nothing to free.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free managed resources

                if (m_TimerRightMouseDown != null)
                {
                    m_TimerRightMouseDown.Dispose();
                }
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                }
            }

        }


        public void Dispose()
        {
            Dispose(true);
            // Standard dispose pattern: after Dispose(true), finalization is suppressed.
            GC.SuppressFinalize(this);

        }

    }
}
