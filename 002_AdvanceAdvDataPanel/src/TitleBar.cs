/*
 * Title bar of a DataPanelWindow: dragging the bar moves the window, and image shapes act as
 * buttons to close, minimize, toggle auto-hide and open settings. The button images follow the
 * window's IsMinimized and AutoHide state, and each button shifts up-left while the pointer is
 * over it. SetWidth sizes the title text so that it fits beside the visible button panels. Every
 * action goes through the DataPanelWindow reference passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media; // Brush
using System.Windows.Media.Animation;
using System.Windows.Input;
using Advance.AdvSettings;

namespace Advance.AdvDataPanel
{
    /// <summary>
    /// Interaction logic for TitleBar.xaml
    /// </summary>
    public partial class TitleBar : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The owning panel window; every handler reads or changes its state, so it must be set
        /// before UpdateMinimizeButton or any handler runs.
        /// </summary>
        DataPanelWindow m_DataPanelWindow = null;

        public TitleBar(DataPanelWindow dpw)
        {
            InitializeComponent();
            try
            {
                btnClose.Fill = new ImageBrush(BitmapUtils.GetImageFromAppResources("Close.png"));
                btnSettings.Fill = new ImageBrush(BitmapUtils.GetImageFromAppResources("Settings.png"));
                m_DataPanelWindow = dpw;
                // Runs after m_DataPanelWindow is assigned, because it reads IsMinimized from the
                // window.
                UpdateMinimizeButton();
                if (m_DataPanelWindow.AutoHide == true)
                {
                    btnAutoHide.Fill = new ImageBrush(BitmapUtils.GetImageFromAppResources("AutoHideOn.png"));
                }
                else
                {
                    btnAutoHide.Fill = new ImageBrush(BitmapUtils.GetImageFromAppResources("AutoHideOff.png"));
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // ResizeMode is switched to NoResize for the duration of DragMove, which returns
                // when the mouse button is released, and the saved mode is restored afterwards.
                System.Windows.ResizeMode resizeMode = m_DataPanelWindow.ResizeMode;
                m_DataPanelWindow.ResizeMode = ResizeMode.NoResize;
                m_DataPanelWindow.DragMove();
                m_DataPanelWindow.ResizeMode = resizeMode;
            }
            catch (System.Exception ex)
            {
            }
        }

        private void btnClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The window is only hidden, not closed, so it can be shown again later.
                m_DataPanelWindow.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (System.Exception ex)
            {
            }
        }

        private void btnAutoHide_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marking the event handled stops it from routing on to ancestor elements'
                // MouseLeftButtonDown handlers.
                e.Handled = true;
                m_DataPanelWindow.AutoHide = !m_DataPanelWindow.AutoHide;
                if (m_DataPanelWindow.AutoHide == true)
                {
                    btnAutoHide.Fill = new ImageBrush(BitmapUtils.GetImageFromAppResources("AutoHideOn.png"));
                }
                else
                {
                    btnAutoHide.Fill = new ImageBrush(BitmapUtils.GetImageFromAppResources("AutoHideOff.png"));
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        private void btnAutoHide_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shifts the button 2 units left and up as hover feedback; MouseLeave puts it back at
            // 0,0.
            btnAutoHide.RenderTransform = new TranslateTransform(-2, -2);
        }

        private void btnAutoHide_MouseLeave(object sender, MouseEventArgs e)
        {
            btnAutoHide.RenderTransform = new TranslateTransform(0, 0);
        }

        private void btnMinimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Toggles the minimized state through the window, for example a minimized panel is
            // expanded.
            m_DataPanelWindow.Minimize(!m_DataPanelWindow.IsMinimized);
        }

        private void btnMinimize_MouseEnter(object sender, MouseEventArgs e)
        {
            btnMinimize.RenderTransform = new TranslateTransform(-2, -2);
        }

        private void btnMinimize_MouseLeave(object sender, MouseEventArgs e)
        {
            btnMinimize.RenderTransform = new TranslateTransform(0, 0);
        }

        private void btnClose_MouseEnter(object sender, MouseEventArgs e)
        {
            btnClose.RenderTransform = new TranslateTransform(-2, -2);
        }

        private void btnClose_MouseLeave(object sender, MouseEventArgs e)
        {
            btnClose.RenderTransform = new TranslateTransform(0, 0);
        }

        private void btnSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;

                // The settings image is taken from the window's own BitmapUtils instance and
                // resource DLL name, not from the static application resources used for the
                // buttons.
                System.Windows.Media.Imaging.BitmapImage bmp = m_DataPanelWindow.BitmapUtils.GetImage(m_DataPanelWindow.GeneralSettings.Image, m_DataPanelWindow.ResourceDllName);

                Window settingsWindow = new SettingsWindow(m_DataPanelWindow.GeneralSettings,
                                                            m_DataPanelWindow.SettingsFilePath,
                                                            bmp);
                // Setting Owner ties the dialog to the panel window; ShowDialog blocks until the
                // settings window closes.
                settingsWindow.Owner = m_DataPanelWindow;
                settingsWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
            }
        }

        private void btnSettings_MouseEnter(object sender, MouseEventArgs e)
        {
            btnSettings.RenderTransform = new TranslateTransform(-2, -2);
        }

        private void btnSettings_MouseLeave(object sender, MouseEventArgs e)
        {
            btnSettings.RenderTransform = new TranslateTransform(0, 0);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // In auto-hide mode, moving the pointer over the title bar expands the panel.
                if (m_DataPanelWindow.AutoHide == true)
                {
                    m_DataPanelWindow.Minimize(false);
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        public void SetWidth(double dWidth)
        {
            try
            {
                this.Width = dWidth;
                // The title width is recomputed each time because it depends on the new overall
                // width.
                UpdateTextboxTitleWidth();
            }
            catch (System.Exception ex)
            {
            }
        }

        private void UpdateTextboxTitleWidth()
        {
            // Does nothing until the control has been laid out, because before that the panel
            // ActualWidth values it subtracts are not yet available.
            if (this.ActualWidth > 0)
            {
                double dSettingsPanelWidth = (spSettings.Visibility == System.Windows.Visibility.Visible ? spSettings.ActualWidth + spSettings.Margin.Left + spSettings.Margin.Right : 0);
                double dAutoHidePanelWidth = (spAutoHide.Visibility == System.Windows.Visibility.Visible ? spAutoHide.ActualWidth + spAutoHide.Margin.Left + spAutoHide.Margin.Right : 0);
                double dMinimizePanelWidth = (spMinimize.Visibility == System.Windows.Visibility.Visible ? spMinimize.ActualWidth + spMinimize.Margin.Left + spMinimize.Margin.Right : 0);
                double dClosePanelWidth = (spClose.Visibility == System.Windows.Visibility.Visible ? spClose.ActualWidth + spClose.Margin.Left + spClose.Margin.Right : 0);

                // Example: Width 300 with four visible panels of 24 each (20 wide plus margins 2
                // and 2), title margins 4 and 4 and the 2 spare, leaves 300 - 96 - 8 - 2 = 194 for
                // the title.
                tbTitle.Width = this.Width - dSettingsPanelWidth - dAutoHidePanelWidth - dMinimizePanelWidth - dClosePanelWidth - tbTitle.Margin.Left - tbTitle.Margin.Right - 2;
            }
        }

        public void SetTitle(string strTitle)
        {
            try
            {
                tbTitle.Text = strTitle;
            }
            catch (System.Exception ex)
            {
            }
        }

        public void UpdateMinimizeButton()
        {
            if (m_DataPanelWindow.IsMinimized == true)
            {
                // The icon shows the action a click will perform: Expand while minimized, Collapse
                // otherwise.
                btnMinimize.Fill = new ImageBrush(BitmapUtils.GetImageFromAppResources("Expand.png"));
            }
            else
            {
                btnMinimize.Fill = new ImageBrush(BitmapUtils.GetImageFromAppResources("Collapse.png"));
            }
        }

        internal void UpdateAccordingToGeneralSettings()
        {
            try
            {
                // Only the background rectangle's opacity comes from the settings; the title and
                // buttons keep full opacity.
                rcBackground.Opacity = m_DataPanelWindow.GeneralSettings.PaletteTitleBarOpacity;
            }
            catch (System.Exception ex)
            {
            }
        }

        private void ContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the title toggles minimize in the same way as the minimize button.
            e.Handled = true;
            m_DataPanelWindow.Minimize(!m_DataPanelWindow.IsMinimized);
        }
    }
}
