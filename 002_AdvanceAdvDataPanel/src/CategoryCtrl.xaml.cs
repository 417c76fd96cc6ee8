/*
 * Renders one clickable category tile of the data panel and handles its mouse behaviour. Its size,
 * opacity, background colour and images come from the window's GeneralSettings and BitmapUtils,
 * and they are reapplied each time the settings raise HasChanged. A click on an inactive tile asks
 * the window to make this panel current and shows the active image. While the pointer hovers, a
 * System.Timers.Timer first waits the initial delay and opens a tooltip with the title, then waits
 * the show duration and closes it. Its ticks are marshalled onto the UI thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Advance.AdvDataPanel
{
    /// <summary>
    /// Interaction logic for CategoryCtrl.xaml
    /// </summary>
    public partial class CategoryCtrl : UserControl, IDisposable
    {
        #region Members

        private DataPanelWindow                 m_DataPanelWindow       = null;
        private bool                            m_bIsActive             = false;
        /// <summary>
        /// Exists only between mouse enter and mouse leave; after the first tick its interval
        /// changes from the initial delay to the show duration.
        /// </summary>
        private System.Timers.Timer             m_Timer                 = null;
        /// <summary>
        /// Set when the timer opens a tooltip and cleared when it closes, on the second tick or on
        /// mouse leave.
        /// </summary>
        private ToolTip                         m_Tooltip               = null;

        /// <summary>
        /// Built from the active and inactive image ids; ActivateIt assigns one of them to rcImage.
        /// </summary>
        private ImageBrush                      m_ImageActive           = null;
        private ImageBrush                      m_ImageInactive         = null;
        /// <summary>
        /// Sent to the window on click to select this panel.
        /// </summary>
        private int                             m_nPanelId              = 0;
        private string                          m_strActiveImageId      = "";
        private string                          m_strInactiveImageId    = "";
        #endregion

        #region Constructors

        public CategoryCtrl(int nPanelId, string strName, string strActiveImageId, string strInactiveImageId, DataPanelWindow dpw)
        {
            InitializeComponent();

            try
            {
                m_DataPanelWindow = dpw;

                m_nPanelId          = nPanelId;
                // Every later settings change re-runs UpdateAccordingToGeneralSettings for this
                // tile.
                m_DataPanelWindow.GeneralSettings.HasChanged += GeneralSettings_HasChanged;
                this.Title          = strName;

                m_strActiveImageId  = strActiveImageId;
                m_strInactiveImageId = strInactiveImageId;

                // Runs after the image ids are stored, since the brushes are built from them.
                UpdateAccordingToGeneralSettings();
    
                // ActivateIt changes nothing unless the state differs, so IsActive is set to true
                // first to make ActivateIt(false) actually apply the inactive brush.
                this.IsActive = true;
                ActivateIt(false);
            }
            catch (Exception)
            { }
        }
        #endregion

        #region Properties

        internal bool IsActive
        {
            set
            {
                m_bIsActive = value;
            }
            get { return m_bIsActive; }
        }

        internal string Title { get; set; }

        #endregion

        #region Event handlers

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicks on the active tile are ignored; only a change of selection reaches the
                // window.
                if (IsActive == false)
                {
                    m_DataPanelWindow.SetCurrentCategory(m_nPanelId);
                    ActivateIt(true);
                }
            }
            catch (Exception)
            { }
        }

        private void mainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A 2-unit offset on all three layers plus a hidden shadow gives the pressed look;
                // mouse-up resets the offsets to 0,0 and shows the shadow again.
                rcImage.RenderTransform             = new TranslateTransform(2, 2);
                rcBackground.RenderTransform        = new TranslateTransform(2, 2);
                rcBackgroundImage.RenderTransform   = new TranslateTransform(2, 2);
                borderShadow.Visibility             = System.Windows.Visibility.Hidden;
            }
            catch (Exception)
            { }
        }

        private void mainGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                rcImage.RenderTransform             = new TranslateTransform(0, 0);
                rcBackground.RenderTransform        = new TranslateTransform(0, 0);
                rcBackgroundImage.RenderTransform   = new TranslateTransform(0, 0);
                borderShadow.Visibility             = System.Windows.Visibility.Visible;
            }
            catch (Exception)
            { }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            
            //Initial delay
            m_Timer             = new System.Timers.Timer(m_DataPanelWindow.GeneralSettings.ToolTipInitialDelay);
            // The timer raises Elapsed on a thread-pool thread, so UI work in Timer_Elapsed goes
            // through the dispatcher; the interval is in milliseconds.
            m_Timer.Elapsed     += Timer_Elapsed;
            m_Timer.Start();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                e.Handled = true;

                if (m_Tooltip != null)
                {
                    m_Tooltip.IsOpen    = false;
                    m_Tooltip           = null;
                }

                // Clearing the timer means a new hover starts over from the initial delay.
                if (m_Timer != null)
                {
                    m_Timer.Elapsed -= Timer_Elapsed;
                    m_Timer.Stop();
                    m_Timer = null;
                }
            }
            catch (Exception)
            {}
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Invoke blocks the timer thread until the UI thread has run this toggle.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    (Action)(() =>
                {
                    // First tick: no tooltip yet, so open one and switch the interval to the show
                    // duration. Second tick: the tooltip exists, so close it and stop the timer.
                    if (m_Tooltip == null)
                    {
                        m_Tooltip           = new ToolTip();
                        m_Tooltip.Content   = Title;
                        m_Tooltip.IsOpen    = true;
                        // Mouse leave may have cleared m_Timer while this callback was queued, so
                        // it is checked before use.
                        if (m_Timer != null)
                        {
                            m_Timer.Interval = m_DataPanelWindow.GeneralSettings.ToolTipShowDuration;
                        }
                    }
                    else
                    {
                        m_Tooltip.IsOpen    = false;
                        m_Tooltip           = null;

                        if (m_Timer != null)
                        {
                            m_Timer.Stop();
                        }
                    }
                }));
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The nullable sender is never used; only the fact that the settings changed matters.
        /// </summary>
        private void GeneralSettings_HasChanged(object? sender, EventArgs e)
        {
            try
            {
                UpdateAccordingToGeneralSettings();
            }
            catch (Exception)
            { }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Exceptions here are not caught and reach the caller; properties set before the failing
        /// step keep their new values.
        /// </summary>
        private void UpdateAccordingToGeneralSettings()
        {
            SetSize();
            rcBackgroundImage.Opacity   = m_DataPanelWindow.GeneralSettings.PaletteCategoryOpacity;
            var bmpBackgroundImage                  = m_DataPanelWindow.BitmapUtils.GetImage(m_DataPanelWindow.GeneralSettings.Image, m_DataPanelWindow.ResourceDllName);
            if (bmpBackgroundImage != null)
            {
                rcBackgroundImage.Fill      = new ImageBrush(bmpBackgroundImage);
            }
            rcBackground.Opacity        = m_DataPanelWindow.GeneralSettings.PaletteCategoryOpacity;
            var solidBkgColor = new SolidColorBrush();
            // The colour setting must be a WPF colour string, such as #FF336699 or Red, or
            // ConvertFromString throws.
            solidBkgColor.Color         = (Color)(ColorConverter.ConvertFromString(m_DataPanelWindow.GeneralSettings.PaletteCategoryBkgColor));
            rcBackground.Fill           = solidBkgColor;
            // Only the stored brushes change; the visible image is swapped at the next ActivateIt
            // state change.
            m_ImageActive               = new ImageBrush(m_DataPanelWindow.BitmapUtils.GetImage(m_strActiveImageId, m_DataPanelWindow.ResourceDllName));
            m_ImageInactive             = new ImageBrush(m_DataPanelWindow.BitmapUtils.GetImage(m_strInactiveImageId, m_DataPanelWindow.ResourceDllName));
        }

        private void SetSize()
        {
            try
            {
                // Errors are swallowed so that the rest of the settings still get applied.
                this.Width  = m_DataPanelWindow.GeneralSettings.PaletteCategoryWidth;
                this.Height = m_DataPanelWindow.GeneralSettings.PaletteCategoryHeight;
            }
            catch (Exception)
            { }
        }

        internal void ActivateIt(bool bActiveIt)
        {
            try
            {
                // Calling it with the current state is a no-op, for example ActivateIt(false) on
                // an inactive tile.
                if (IsActive != bActiveIt)
                {
                    IsActive            = bActiveIt;
                    rcImage.Fill        = IsActive ? m_ImageActive : m_ImageInactive;
                }
            }
            catch (Exception)
            { }
        }

        #endregion

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the hover timer when one exists.
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                }
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
