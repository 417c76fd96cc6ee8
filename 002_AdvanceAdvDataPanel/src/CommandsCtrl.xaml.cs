/*
 * Renders a 27-pixel square command button on the data panel window, drawing a tinted background,
 * an optional background image and the command's own image from the window's general settings, and
 * re-applying them whenever those settings raise HasChanged. Pressing the button shifts its layers
 * by two pixels and hides the shadow, and releasing restores them. A left-button release handled
 * by ucPaletteCategory_MouseLeftButtonUp issues the stored command id to the window. Hovering
 * starts a timer that first opens a tooltip with the command name and later closes it, and leaving
 * the control closes any tooltip and discards the timer.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Input;
using System.Timers;
using System.Windows;

namespace Advance.AdvDataPanel
{
    /// <summary>
    /// Interaction logic for CommandsCtrl.xaml
    /// </summary>
    public partial class CommandsCtrl : UserControl, IDisposable
    {
        private string m_strName = "";
        private string m_strImageId = "";
        private DataPanelWindow m_DataPanelWindow;
        private System.Timers.Timer m_Timer;
        private ToolTip m_Tooltip;
        private int m_nCommandId;

        /// <summary>
        /// Subscribes to the window's settings event before the first styling pass, so later
        /// settings changes restyle the control; a null window makes the subscription throw, which
        /// is swallowed and leaves the control unstyled.
        /// </summary>
        public CommandsCtrl(int nCommandId, string strName, string strImageId, DataPanelWindow dpw)
        {
            InitializeComponent();

            try
            {
            m_DataPanelWindow = dpw;
            m_nCommandId = nCommandId;
            m_strName = strName;
            m_strImageId = strImageId;

            m_DataPanelWindow.GeneralSettings.HasChanged += GeneralSettings_HasChanged;

            UpdateAccordingToGeneralSettings();
            }
            catch { }
        }

        private void GeneralSettings_HasChanged(object? sender, EventArgs e)
        {
            try
            {
                UpdateAccordingToGeneralSettings();
            }
            catch { }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void mainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A two-pixel offset of all three layers plus a hidden shadow gives the pressed
                // look; mainGrid_MouseLeftButtonUp resets exactly these four changes.
                rcImage.RenderTransform = new TranslateTransform(2, 2);
                rcBackground.RenderTransform = new TranslateTransform(2, 2);
                rcBackgroundImage.RenderTransform = new TranslateTransform(2, 2);
                borderShadow.Visibility = Visibility.Hidden;
            }
            catch { }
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
            catch { }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            // System.Timers.Timer intervals are in milliseconds, so ToolTipInitialDelay is the
            // hover delay before the tooltip appears; the timer repeats by default, which
            // Timer_Elapsed relies on to get a second tick that closes the tooltip.
            m_Timer = new System.Timers.Timer(m_DataPanelWindow.GeneralSettings.ToolTipInitialDelay);
            m_Timer.Elapsed += Timer_Elapsed;
            m_Timer.Start();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                e.Handled = true;

                // Closing the tooltip and unhooking and stopping the timer here keeps later ticks
                // from reopening a tooltip after the pointer has left.
                if (m_Tooltip != null)
                {
                    m_Tooltip.IsOpen = false;
                    m_Tooltip = null;
                }

                if (m_Timer != null)
                {
                    m_Timer.Elapsed -= Timer_Elapsed;
                    m_Timer.Stop();
                    m_Timer = null;
                }
            }
            catch { }
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the tooltip work is marshalled onto the UI dispatcher.
        /// Ticks alternate: with no tooltip, a tick opens one and switches the interval to
        /// ToolTipShowDuration, and the next tick closes it and stops the timer. For example, with
        /// a delay of 500 and a duration of 3000, the tooltip appears 500 ms after entering and
        /// closes 3000 ms later.
        /// </summary>
        private void Timer_Elapsed(Object? source, ElapsedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {

                    if (m_Tooltip == null)
                    {
                        m_Tooltip = new ToolTip();
                        m_Tooltip.Content = m_strName;
                        m_Tooltip.IsOpen = true;
                        if (m_Timer != null)
                        {
                            m_Timer.Interval = m_DataPanelWindow.GeneralSettings.ToolTipShowDuration;
                        }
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
                }));
            }
            catch { }
        }

        /// <summary>
        /// Applies settings in order: fixed size, background image opacity and fill, background
        /// colour, then command image. The background image is replaced only when the lookup
        /// returns non-null, and a colour string ColorConverter cannot parse throws, which skips
        /// the command image for that pass.
        /// </summary>
        private void UpdateAccordingToGeneralSettings()
        {
            try
            {
                SetSize();

                rcBackgroundImage.Opacity = m_DataPanelWindow.GeneralSettings.PaletteCategoryOpacity;

                var backgroundImage = m_DataPanelWindow.BitmapUtils.GetImage(m_DataPanelWindow.GeneralSettings.Image, m_DataPanelWindow.ResourceDllName);
                if (backgroundImage != null)
                {
                    rcBackgroundImage.Fill = new ImageBrush(backgroundImage);
                }

                rcBackground.Opacity = m_DataPanelWindow.GeneralSettings.PaletteCategoryOpacity;

                SolidColorBrush backgroundBrush = new SolidColorBrush();
                // PaletteCategoryBkgColor accepts any form ColorConverter parses, such as a named
                // colour or "#AARRGGBB".
                backgroundBrush.Color = (Color)ColorConverter.ConvertFromString(m_DataPanelWindow.GeneralSettings.PaletteCategoryBkgColor);
                rcBackground.Fill = backgroundBrush;

                rcImage.Fill = new ImageBrush(m_DataPanelWindow.BitmapUtils.GetImage(m_strImageId, m_DataPanelWindow.ResourceDllName));
            }
            catch { }
        }

        private void SetSize()
        {
            try
            {
                this.Width = 27;
                this.Height = 27;
            }
            catch { }
        }

        /// <summary>
        /// Hands the stored command id to the window; an exception from IssueCommand is swallowed,
        /// so a failed command shows no error.
        /// </summary>
        private void ucPaletteCategory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                m_DataPanelWindow.IssueCommand(m_nCommandId);
            }
            catch { }
        }

        /// <summary>
        /// Disposes the hover timer when one exists; with disposing false nothing is freed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free managed resources.
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
