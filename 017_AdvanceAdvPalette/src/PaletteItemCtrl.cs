/*
 * Shows one palette entry as a WPF control, picking its look in the constructor from the item's
 * flags: an image button, a separator ellipse spanning the palette's columns, a row-end marker, or
 * a dashed placeholder. Hovering lifts the item with a shadow, starts a tooltip timer and, for
 * items with several images, cross-fades them across two stacked rectangles, pausing after each
 * cycle. A left click advances a state button's image and hands the item's command to the owning
 * PaletteWindow. In that window's editing mode the item shakes, shows a hide button and follows
 * the mouse, reporting each drag step back to the window. A 1.1 s right-button hold asks the
 * window to start that mode, and timer callbacks reach the UI through the Dispatcher.
 */
using System;
using System.Collections;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Advance.AdvPalette
{
    public partial class PaletteItemCtrl : UserControl, IDisposable
    {
        /// <summary>
        /// Both constants are milliseconds: the length of one fade, and the pause after a full
        /// image cycle before it repeats.
        /// </summary>
        private const int m_nAnimationTime = 800;
        private const int m_nAnimationFinishedDelay = 2500;
        private PaletteItem m_PaletteItem;
        private PaletteWindow m_PaletteWindow;
        /// <summary>
        /// The hover-driven cross-fade drives rcImage and rcImage2 with these two animations, one
        /// target opacity each; they are rebuilt on every mouse enter and set to null once
        /// animation stops.
        /// </summary>
        private DoubleAnimation m_animFadeOut = new(0.00, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));
        private DoubleAnimation m_animFadeIn = new(1.00, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));
        /// <summary>
        /// Rotation angle animation for editing mode, built in the constructor and started by
        /// StartItemAnimation.
        /// </summary>
        private DoubleAnimation m_animShake;
        private ArrayList m_arrBitmaps = new ArrayList();
        /// <summary>
        /// Index into m_arrBitmaps: the current state for state buttons, or the next frame to show
        /// while cross-fading.
        /// </summary>
        private int m_nBitmapIndex = 0;
        /// <summary>
        /// True when rcImage is the rectangle currently fading out, so the next step refills and
        /// fades in rcImage.
        /// </summary>
        private bool m_bRect1FadeOut = false;
        private bool m_bAnimated = false;
        private Timer m_Timer = null;
        private Timer m_TimerRightMouseDown = null;
        private bool m_bAnimationPaused = false;
        private Timer m_TimerAnimationFinished = null;
        private System.Windows.Controls.ToolTip m_Tooltip = null;
        private Ellipse m_SeparatorEllipse;
        /// <summary>
        /// Set to false once a drag has begun on left button down and back to true on left button
        /// up, so one press starts only one drag.
        /// </summary>
        private bool FirstClick = true;

        public PaletteItemCtrl(PaletteItem pi, PaletteWindow paletteWindow)
        {
            InitializeComponent();
            try
            {
                this.m_PaletteItem = pi;
                this.m_PaletteWindow = paletteWindow;

                // A saved state past the end of the image list is ignored and the first image is
                // shown instead.
                if (pi.IsStateButton && pi.CurrentState < pi.Images.Count)
                    this.m_nBitmapIndex = pi.CurrentState;

                for (int i = 0; i < pi.Images.Count; i++)
                {
                    // All images are loaded once here so hover animation can swap brushes without
                    // reloading.
                    this.m_arrBitmaps.Add(m_PaletteWindow.BitmapUtils.GetImage(pi.Images[i], paletteWindow.PaletteData.ResourceDll, true));
                }
                if (pi.Images.Count > this.m_nBitmapIndex)
                {
                    this.rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[this.m_nBitmapIndex]);
                }
                // The initial fade-out animation gets the completion handler too, although
                // Grid_MouseEnter replaces both animations before use.
                this.m_animFadeOut.Completed += new EventHandler(animFadeOut_Completed);
                this.m_TimerAnimationFinished = new Timer(m_nAnimationFinishedDelay);
                this.m_TimerAnimationFinished.Elapsed += new ElapsedEventHandler(m_TimerAnimationFinished_Elapsed);
                // Swings between -3 and 3 degrees, 0.2 s each way, reversing forever until
                // StopItemAnimation swaps the transform out.
                m_animShake = new DoubleAnimation();
                m_animShake.From = -3;
                m_animShake.To = 3;
                m_animShake.Duration = new Duration(TimeSpan.FromSeconds(0.2));
                m_animShake.RepeatBehavior = RepeatBehavior.Forever;
                m_animShake.AutoReverse = true;
                // The second image rectangle must overlap the first exactly for the cross-fade to
                // look like one image changing.
                rcImage2.Margin = rcImage.Margin;
                ResetTransform();
                // The hide button lives in spDeleteItem and stays hidden until editing mode shows
                // it.
                HideButton xs = new HideButton(m_PaletteWindow, m_PaletteItem);
                this.spDeleteItem.Children.Clear();
                this.spDeleteItem.Children.Add(xs);
                this.spDeleteItem.Visibility = Visibility.Hidden;


                // A real row ender takes a fixed 20 px slot with its content hidden; it only
                // becomes visible while items are being edited.
                if (this.PaletteItem.IsRowEnder && !this.PaletteItem.IsDummy)
                {
                    this.Width = 20;
                    this.MainGrid.Visibility = Visibility.Hidden;
                }

                else if (this.PaletteItem.AddSeparator)
                {
                    this.m_SeparatorEllipse = new Ellipse();
                    var RowGap = 5;
                    var nPaletteCols = this.m_PaletteWindow.GeneralSettings.PaletteItemColumns;
                    // The separator spans all columns plus the 5 px gaps between them, for example
                    // 4 columns of 40 px give 40 * 4 + 5 * 3 = 175.
                    var nSeparatorWidth = this.m_PaletteWindow.GeneralSettings.PaletteItemWidth * nPaletteCols + RowGap * (nPaletteCols - 1);
                    this.m_SeparatorEllipse.Opacity = 0.6;
                    RadialGradientBrush brushEllipse = new RadialGradientBrush(System.Windows.Media.Colors.White, (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(this.m_PaletteWindow.GeneralSettings.BkgColor));
                    m_SeparatorEllipse.Fill = brushEllipse;
                    // The grid is emptied and the delete panel added back, so a separator still
                    // has a hide button in editing mode.
                    MainGrid.Children.Clear();
                    MainGrid.Height = 4;
                    MainGrid.Width = nSeparatorWidth;
                    MainGrid.Children.Add(m_SeparatorEllipse);
                    MainGrid.Children.Add(spDeleteItem);

                }

                else if (this.PaletteItem.IsDummy)
                {
                    // A dummy shows only a dashed, rounded outline in place of the image, and its
                    // own width if it also ends a row.
                    this.m_PaletteWindow = paletteWindow;

                    this.spDeleteItem.Visibility = Visibility.Hidden;
                    this.MainGrid.Children.Clear();

                    if (this.PaletteItem.IsRowEnder)
                        this.Width = 20;

                    var dummySquare = new Rectangle();
                    // Dash pattern of 2 units drawn, 2 units blank, scaled by the stroke
                    // thickness.
                    DoubleCollection doubleCol = new DoubleCollection();
                    doubleCol.Add(2);
                    doubleCol.Add(2);

                    dummySquare.StrokeDashArray = doubleCol;
                    dummySquare.StrokeThickness = 1;
                    SolidColorBrush solidBrush = new SolidColorBrush();

                    solidBrush.Color = System.Windows.Media.Color.FromRgb(0, 0, 0);

                    dummySquare.Stroke = solidBrush;
                    dummySquare.Opacity = 0.5;
                    dummySquare.RadiusX = 5;
                    dummySquare.RadiusY = 5;
                    dummySquare.Margin = new System.Windows.Thickness { Top = 0, Bottom = 5, Left = 8 };
                    this.MainGrid.Children.Add(dummySquare);
                }
                // Size, colours and state image are applied last, after the branch above has built
                // the content they act on; any exception leaves the control partly set up.
                UpdateAccordingToDefaultSettings();
            }
            catch (Exception) { }
        }

        public PaletteItem PaletteItem
        {
            get { return this.m_PaletteItem; }
        }

        /// <summary>
        /// Reapplies size and colours from the window's GeneralSettings, so it can be called again
        /// after those settings change, and finishes by redrawing the current state image.
        /// </summary>
        public void UpdateAccordingToDefaultSettings()
        {
            this.SetSize();
            if (this.PaletteItem.AddSeparator)
            {
                // Only the separator's background colour is refreshed; its ellipse was created in
                // the constructor.
                RadialGradientBrush brushEllipse = new RadialGradientBrush(System.Windows.Media.Colors.White, (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(this.m_PaletteWindow.GeneralSettings.BkgColor));
                m_SeparatorEllipse.Fill = brushEllipse;
            }


            else
            {
                SolidColorBrush SolidBrush = new SolidColorBrush();

                // Row enders get a fully opaque red background regardless of the configured item
                // colour and opacity.
                if (this.PaletteItem.IsRowEnder)
                {
                    this.rcBackground.Opacity = 1;
                    SolidBrush.Color = System.Windows.Media.Colors.Red;
                }

                else
                {
                    this.rcBackground.Opacity = this.m_PaletteWindow.GeneralSettings.PaletteItemOpacity;
                    SolidBrush.Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(this.m_PaletteWindow.GeneralSettings.PaletteItemBkgColor);
                }

                this.rcBackground.Fill = SolidBrush;
            }
            // Redraws a state button's image from the item's stored state; other items are left as
            // they are.
            this.SetItemState(this.m_PaletteItem.CurrentState);
        }

        /// <summary>
        /// Pressing drops the lifted look and clears m_bAnimated, so the next fade completion
        /// restores the current image and stops the cross-fade.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.m_bAnimated = false;
                this.ResetTransform();
            }
            catch (Exception) { }

        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Release lifts the item again before the command runs.
                BeginTransform();
                if (this.m_PaletteItem.IsStateButton && this.m_PaletteItem.Images.Count > 1)
                {
                    // Cycles through the state images, for example with 3 images state 2 becomes
                    // (2 + 1) % 3 = 0, and stores the new state on the item.
                    this.m_nBitmapIndex = (this.m_nBitmapIndex + 1) % this.m_PaletteItem.Images.Count;
                    this.m_PaletteItem.CurrentState = this.m_nBitmapIndex;
                    this.rcImage.Fill = new ImageBrush(m_PaletteWindow.BitmapUtils.GetImage(this.m_PaletteItem.Images[this.m_nBitmapIndex], m_PaletteWindow.PaletteData.ResourceDll, true));
                }
                // The command is issued on every release, whether or not the state changed.
                m_PaletteWindow.IssueRevitCommand(this.m_PaletteItem.Command, this.m_PaletteItem.NoInputElements);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Starts the hover behaviour; separators and row enders get the lift but no tooltip timer.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                e.Handled = true;

                if (!this.PaletteItem.AddSeparator && !this.PaletteItem.IsRowEnder)
                {
                    // The first tick after the initial delay opens the tooltip; Timer_Elapsed then
                    // reuses the same timer to close it.
                    m_Timer = new Timer(this.m_PaletteWindow.GeneralSettings.ToolTipInitialDelay);
                    m_Timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
                    m_Timer.Start();
                }
                BeginTransform();

                // State buttons never cross-fade because their image shows state; the other items
                // need at least two images, since the next lines read indices 0 and 1.
                if (!this.m_PaletteItem.IsStateButton && m_arrBitmaps.Count > 1)
                {
                    this.m_bAnimated = true;
                    this.m_nBitmapIndex = 0;
                    this.rcImage.Opacity = 1.00;
                    this.rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[this.m_nBitmapIndex]);
                    this.rcImage2.Opacity = 0.00;
                    this.rcImage2.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[this.m_nBitmapIndex + 1]);
                    // Frames 0 and 1 are now in use, so the index points at frame 2, the next one
                    // animationFadeOut_Completed will load.
                    this.m_nBitmapIndex += 2;

                    // Fresh animation objects are made each time because animFadeOut_Completed
                    // sets them to null when animation stops, and the completion handler is
                    // attached to the new fade-out.
                    this.m_animFadeOut = new DoubleAnimation(0.00, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));
                    this.m_animFadeIn = new DoubleAnimation(1.00, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));

                    this.m_animFadeOut.Completed += new EventHandler(animFadeOut_Completed);
                    this.rcImage.BeginAnimation(OpacityProperty, this.m_animFadeOut);
                    this.m_bRect1FadeOut = true;
                    this.rcImage2.BeginAnimation(OpacityProperty, this.m_animFadeIn);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Undoes hover: closes any open tooltip, stops the tooltip timer, drops the lift and
        /// freezes the image.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                e.Handled = true;
                this.m_bAnimated = false;
                if (m_Tooltip != null)
                {
                    m_Tooltip.IsOpen = false;
                    m_Tooltip = null;
                }

                if (this.m_Timer != null && !this.PaletteItem.AddSeparator && !this.PaletteItem.IsRowEnder)
                {
                    // Removing a new delegate instance works because delegates compare equal when
                    // they share a target and method.
                    this.m_Timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                    this.m_Timer.Stop();
                    this.m_Timer = null;
                }
                this.ResetTransform();
                if (m_arrBitmaps.Count > 0)
                {
                    // Passing null removes the running opacity animations so the plain values set
                    // next take effect at once.
                    this.rcImage.BeginAnimation(OpacityProperty, null);
                    this.rcImage2.BeginAnimation(OpacityProperty, null);
                    this.rcImage.Opacity = 1.00;
                    this.rcImage2.Opacity = 0.00;
                    // Shows the frame at the current index, which may be mid-cycle for an animated
                    // item or the current state for a state button.
                    this.rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[this.m_nBitmapIndex]);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the image for nState, but only on state buttons with more than one image and only
        /// when nState is below the image count; otherwise nothing changes.
        /// </summary>
        public void SetItemState(int nState)
        {
            try
            {
                if (this.m_PaletteItem.IsStateButton && m_arrBitmaps.Count > 1 && m_arrBitmaps.Count > nState)
                {
                    this.m_nBitmapIndex = nState;
                    // The image is loaded again through BitmapUtils instead of being taken from
                    // m_arrBitmaps.
                    this.rcImage.Fill = new ImageBrush(m_PaletteWindow.BitmapUtils.GetImage(this.m_PaletteItem.Images[this.m_nBitmapIndex], m_PaletteWindow.PaletteData.ResourceDll, true));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Applies item size from settings; any exception is swallowed so a bad setting leaves the
        /// previous size.
        /// </summary>
        private void SetSize()
        {
            try
            {
                if (!this.PaletteItem.AddSeparator)
                {

                    // This holds for every item that is not a row ender, so row enders keep the 20
                    // px width set in the constructor.
                    if ((!this.PaletteItem.IsRowEnder && !this.PaletteItem.IsDummy) || (!this.PaletteItem.IsRowEnder && this.PaletteItem.IsDummy))
                        this.Width = this.m_PaletteWindow.GeneralSettings.PaletteItemWidth;
                    this.Height = this.m_PaletteWindow.GeneralSettings.PaletteItemHeight;
                }
                else if (this.PaletteItem.AddSeparator)
                {
                    int nCols = this.m_PaletteWindow.GeneralSettings.PaletteItemColumns;
                    this.MainGrid.Height = 4;
                    // Uses the same width formula as the constructor, with a 5 px gap between
                    // columns.
                    this.MainGrid.Width = this.m_PaletteWindow.GeneralSettings.PaletteItemWidth * nCols + 5 * (nCols - 1);
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Moves the image, second image and background 3 px up and left, and shows the shadow
        /// border, so the item looks raised.
        /// </summary>
        private void BeginTransform()
        {
            this.rcImage.RenderTransform = new System.Windows.Media.TranslateTransform { X = -3, Y = -3 };
            this.rcImage2.RenderTransform = new System.Windows.Media.TranslateTransform { X = -3, Y = -3 };
            this.rcBackground.RenderTransform = new System.Windows.Media.TranslateTransform { X = -3, Y = -3 };
            this.borderShadow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Puts the three layers back at their origin and hides the shadow, the unraised look.
        /// </summary>
        private void ResetTransform()
        {
            this.rcImage.RenderTransform = new System.Windows.Media.TranslateTransform { X = 0, Y = 0 };
            this.rcImage2.RenderTransform = new System.Windows.Media.TranslateTransform { X = 0, Y = 0 };
            this.rcBackground.RenderTransform = new System.Windows.Media.TranslateTransform { X = 0, Y = 0 };
            this.borderShadow.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Enters the editing look: shows the hide button, makes row enders visible, and shakes the
        /// whole grid around its centre.
        /// </summary>
        public void StartItemAnimation()
        {
            try
            {
                if (this.PaletteItem.AddSeparator)
                {
                    // A separator grows from 4 to 14 px tall while editing; StopItemAnimation
                    // shrinks it back.
                    this.MainGrid.Height = 14;
                }
                if (this.PaletteItem.IsRowEnder)
                {
                    this.MainGrid.Visibility = Visibility.Visible;
                }
                this.spDeleteItem.Visibility = Visibility.Visible;
                var rotateTransform = new RotateTransform();
                // The centre comes from the last layout pass, so a grid not yet laid out rotates
                // around its top-left corner.
                rotateTransform.CenterX = MainGrid.ActualWidth / 2;
                rotateTransform.CenterY = MainGrid.ActualHeight / 2;
                MainGrid.RenderTransform = rotateTransform;
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, this.m_animShake);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Leaves the editing look; replacing the rotate transform with a zero translation ends the
        /// shake because the animated transform is no longer in use.
        /// </summary>
        public void StopItemAnimation()
        {
            try
            {
                if (this.PaletteItem.AddSeparator)
                {
                    MainGrid.Height = 4;
                }
                MainGrid.RenderTransform = new System.Windows.Media.TranslateTransform { X = 0, Y = 0 };

                if (this.PaletteItem.IsRowEnder)
                {
                    this.MainGrid.Visibility = Visibility.Hidden;
                }
                this.spDeleteItem.Visibility = Visibility.Hidden;
                // Also cancels a pending right-button hold so it cannot start editing again right
                // after it ends.
                if (m_TimerRightMouseDown != null)
                {
                    m_TimerRightMouseDown.Stop();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Advances the cross-fade each time a fade-out ends, switching which rectangle fades out.
        /// With 3 images, mouse enter fades rcImage (frame 0) out and rcImage2 (frame 1) in with
        /// the index at 2; here rcImage gets frame 2 and fades in, the index reaches 3, wraps to 0,
        /// and a 2.5 s pause begins before frame 0 fades in on rcImage2.
        /// </summary>
        private void animFadeOut_Completed(object sender, EventArgs e)
        {
            try
            {
                // Once hover or a press has cleared m_bAnimated, the current frame is shown
                // plainly and the animations are dropped; the next mouse enter rebuilds them.
                if (!this.m_bAnimated)
                {
                    rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[m_nBitmapIndex]);
                    rcImage.Opacity = 1.00;
                    rcImage2.Opacity = 0.00;
                    m_animFadeIn = null;
                    m_animFadeOut = null;
                    return;
                }
                // Completions during the pause after a full cycle are ignored; the finish timer
                // resumes the cycle by calling this method directly.
                if (this.m_bAnimationPaused) return;
                if (m_nBitmapIndex < m_arrBitmaps.Count)
                {
                    if (m_bRect1FadeOut)
                    {
                        rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[this.m_nBitmapIndex]);
                        // SnapshotAndReplace starts each fade from the rectangle's current
                        // opacity, so a frame swap never jumps.
                        rcImage.BeginAnimation(OpacityProperty, m_animFadeIn, HandoffBehavior.SnapshotAndReplace);
                        rcImage2.BeginAnimation(OpacityProperty, this.m_animFadeOut, HandoffBehavior.SnapshotAndReplace);
                        this.m_bRect1FadeOut = false;
                    }
                    else
                    {
                        rcImage2.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[this.m_nBitmapIndex]);
                        rcImage2.BeginAnimation(OpacityProperty, this.m_animFadeIn, HandoffBehavior.SnapshotAndReplace);
                        rcImage.BeginAnimation(OpacityProperty, this.m_animFadeOut, HandoffBehavior.SnapshotAndReplace);
                        this.m_bRect1FadeOut = true;
                    }
                    this.m_nBitmapIndex++;
                    // After the last frame the index wraps to 0 and the cycle rests for
                    // m_nAnimationFinishedDelay before continuing.
                    if (m_nBitmapIndex == m_arrBitmaps.Count)
                    {
                        this.m_nBitmapIndex = 0;
                        m_bAnimationPaused = true;
                        m_TimerAnimationFinished.Start();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on a timer thread and marshals to the UI thread. It alternates: the first tick
        /// opens the tooltip and switches the interval to the show duration, and the next tick
        /// closes it and stops the timer.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(
                        delegate ()
                        {
                            if (m_Tooltip == null)
                            {
                                m_Tooltip = new System.Windows.Controls.ToolTip();
                                m_Tooltip.Content = m_PaletteItem.Description;
                                m_Tooltip.IsOpen = true;
                                // The null check matters because a mouse leave can clear m_Timer
                                // before this queued delegate runs.
                                if (m_Timer != null)
                                    m_Timer.Interval = m_PaletteWindow.GeneralSettings.ToolTipShowDuration;
                            }
                            else
                            {
                                m_Tooltip.IsOpen = false;
                                m_Tooltip = null;
                                if (m_Timer != null)
                                {
                                    m_Timer.Stop();
                                }
                            }
                        }
                    ));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Ends the pause after a full cycle; the timer is stopped at once because it would
        /// otherwise keep firing every 2.5 s.
        /// </summary>
        void m_TimerAnimationFinished_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_bAnimationPaused = false;
            m_TimerAnimationFinished.Stop();

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(
                    delegate ()
                    {
                        // Calling the completion handler on the UI thread loads the next frame,
                        // and the cross-fade then continues through its own Completed events.
                        animFadeOut_Completed(sender, e);
                    }
            ));
        }

        /// <summary>
        /// Fires once the right button has been held 1100 ms; the timer is stopped first so it acts
        /// once per press, and the window then starts editing animation.
        /// </summary>
        private void m_TimerRightMouseDown_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_TimerRightMouseDown != null)
                m_TimerRightMouseDown.Stop();

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(
                    delegate ()
                    {
                        this.m_PaletteWindow.StartPaletteItemAnimation(sender, e);
                    }
            ));
        }

        /// <summary>
        /// Drag state for editing mode: whether a move is under way, the control's start corner,
        /// and half the grid size, used to centre the grid on the pointer.
        /// </summary>
        private bool bMoveStarted = false;
        private double StartX;
        private double StartY;
        private double RelativeX;
        private double RelativeY;

        /// <summary>
        /// In editing mode, a left press starts moving the item: the mouse is captured so moves
        /// keep arriving outside the control, and the grid is centred on the pointer.
        /// </summary>
        private void ucPaletteItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.m_PaletteItem.IsDummy)
                return;
            // Hover over delete button
            var MouseCoordinates = Mouse.GetPosition(this.spDeleteItem);
            // Presses inside the hide button's bounds are left to that button, so they never start
            // a drag.
            if (MouseCoordinates.X >= 0 && MouseCoordinates.Y >= 0 && MouseCoordinates.X < this.spDeleteItem.ActualWidth && MouseCoordinates.Y < this.spDeleteItem.ActualHeight)
                return;
            
            if (this.m_PaletteWindow.ItemEditing)
            {
                Mouse.Capture(this);
                if (FirstClick)
                {
                    bMoveStarted = true;

                    var Parent = this.TransformToAncestor(this);
                    var ParentCorner = Parent.Transform(new Point(0, 0));
                    StartX = ParentCorner.X;
                    StartY = ParentCorner.Y;

                    this.FirstClick = false;
                    this.m_PaletteWindow.DuringDragMoveItem = false;

                    var Corner = Mouse.GetPosition(MainGrid);
                    RelativeX = this.MainGrid.ActualWidth / 2;
                    RelativeY = this.MainGrid.ActualHeight / 2;

                    var translateTransformer = new TranslateTransform();
                    // The grid's top-left goes to the pointer minus half the grid, for example a
                    // 40 x 40 grid pressed at (30, 10) with a start corner of (0, 0) moves by (10,
                    // -10).
                    translateTransformer.X = Corner.X - StartX - RelativeX;
                    translateTransformer.Y = Corner.Y - StartY - RelativeY;
                    this.MainGrid.RenderTransform = translateTransformer;

                    // Reports the start of the move to the window, which uses it together with
                    // DuringDragMoveItem, cleared just above.
                    this.m_PaletteWindow.MoveItemChanged(this, false, true);
                }
                return;
            }
        }

        private void ucPaletteItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Cleared before any early return so every release ends tracking, even on a dummy or
            // on the hide button.
            bMoveStarted = false;

            if (this.m_PaletteItem.IsDummy)
                return;
            // Hover over delete button
            var MouseCoordinates = Mouse.GetPosition(this.spDeleteItem);
            if (MouseCoordinates.X >= 0 && MouseCoordinates.Y >= 0 && MouseCoordinates.X < this.spDeleteItem.ActualWidth && MouseCoordinates.Y < this.spDeleteItem.ActualHeight)
                return;

            if (this.m_PaletteWindow.ItemEditing)
            {
                this.spDeleteItem.Visibility = Visibility.Visible;
                // Dropping the item restores the shake, which replaces the drag translation, and
                // the window is told the move has ended.
                StartItemAnimation();
                this.m_PaletteWindow.MoveItemChanged(this, true, false);
                FirstClick = true;

                if (this.m_PaletteWindow.DuringDragMoveItem)
                {
                    this.ReleaseMouseCapture();
                    this.m_PaletteWindow.DuringDragMoveItem = false;
                    e.Handled = true;
                }
            }
            // Capture is always released; releasing it raises LostMouseCapture, whose handler
            // repeats the end-of-move steps in editing mode.
            Mouse.Capture(null);
        }

        /// <summary>
        /// Moves the grid with the pointer while a drag started by a left press is under way in
        /// editing mode.
        /// </summary>
        private void ucPaletteItem_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.m_PaletteItem.IsDummy || !bMoveStarted)
                return;

            // Hover over delete button
            var MouseCoordinates = Mouse.GetPosition(this.spDeleteItem);
            if (MouseCoordinates.X >= 0 && MouseCoordinates.Y >= 0 && MouseCoordinates.X < this.spDeleteItem.ActualWidth && MouseCoordinates.Y < this.spDeleteItem.ActualHeight)
                return;

            if (this.m_PaletteWindow.ItemEditing && e.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;

                // The position here is read relative to the control, while the press read it
                // relative to MainGrid.
                var Corner = Mouse.GetPosition(this);
                var translateTransformer = new TranslateTransform();
                translateTransformer.X = Corner.X - StartX - RelativeX;
                translateTransformer.Y = Corner.Y - StartY - RelativeY;
                this.MainGrid.RenderTransform = translateTransformer;

                // Capture is taken again on each move, so events keep arriving while the pointer
                // is outside the control.
                Mouse.Capture(this);
                this.m_PaletteWindow.MoveItemChanged(this, false, false);
            }
        }

        /// <summary>
        /// Covers capture lost without a release too: in editing mode the item goes back to shaking
        /// and the window is told the move ended.
        /// </summary>
        private void ucPaletteItem_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (this.m_PaletteItem.IsDummy)
                return;

            if (this.m_PaletteWindow.ItemEditing)
            {
                this.spDeleteItem.Visibility = Visibility.Visible;
                StartItemAnimation();
                this.m_PaletteWindow.MoveItemChanged(this, true, false);

                if (this.m_PaletteWindow.DuringDragMoveItem)
                {
                    this.m_PaletteWindow.DuringDragMoveItem = false;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releasing the right button before 1100 ms cancels the hold, so a short right click never
        /// starts editing mode.
        /// </summary>
        private void ucPaletteItem_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_TimerRightMouseDown != null)
            {
                m_TimerRightMouseDown.Stop();
            }
        }

        /// <summary>
        /// Only real items outside editing mode can start it by a hold; the timer is created once
        /// and restarted on each press.
        /// </summary>
        private void ucPaletteItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(!this.PaletteItem.AddSeparator && !this.PaletteItem.IsRowEnder && !this.m_PaletteWindow.ItemEditing){
                if (m_TimerRightMouseDown == null)
                {
                    m_TimerRightMouseDown = new Timer(1100);
                    m_TimerRightMouseDown.Elapsed += new ElapsedEventHandler(m_TimerRightMouseDown_Elapsed);
                }
                m_TimerRightMouseDown.Start();
            }
        }

        /// <summary>
        /// Disposes the three timers when called from Dispose; a later timer tick on a disposed
        /// timer does not occur.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                }
                if (m_TimerAnimationFinished != null)
                {
                    m_TimerAnimationFinished.Dispose();
                }
                if (m_TimerRightMouseDown != null)
                {
                    m_TimerRightMouseDown.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // No finalizer work is needed after explicit disposal, so the finalizer call is
            // suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
