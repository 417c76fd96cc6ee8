/*
 * A WPF side bar for a palette window that shows a preview text and image and takes its colors,
 * opacity and background image from the owning window's general settings. Every setting, image
 * lookup and resize handler is reached through the window passed to the constructor, so that
 * window must be non-null before any other member runs. Minimize toggles visibility and then asks
 * the window to recompute its size. Mouse events on the bottom resize strip are forwarded to the
 * window, and grid splitter drags set the window's own DuringResize flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Advance.AdvPalette
{
    /// <summary>
    /// Interaction logic for SideBarCtrl.xaml
    /// </summary>
    public partial class SideBarCtrl : UserControl
    {
        /// <summary>
        /// Set once in the constructor and used by every method afterwards.
        /// </summary>
        private PaletteWindow m_PaletteWindow;

        /// <summary>
        /// Stays null until PreviewText is assigned, because the constructor clears only tbText.
        /// </summary>
        private string m_PreviewText;
        private HideButton? m_HideButton;

        /// <summary>
        /// Read by Minimize; only the DuringResize property changes it, and the splitter handlers
        /// below set the window's flag instead of this one.
        /// </summary>
        private bool m_bDuringResize;

        #region Properties
        /// <summary>
        /// Minimize sets this before changing visibility; it is left unchanged when Minimize exits
        /// early during a resize.
        /// </summary>
        public bool IsMinimized { get; set; }
        public bool DuringResize
        {
            get
            {
                return m_bDuringResize;
            }
            set
            {
                m_bDuringResize = value;
            }
        }

        public string PreviewText
        {
            get
            {
                return m_PreviewText;
            }
            set
            {
                m_PreviewText = value;
                tbText.Text = m_PreviewText;

            }
        }

        /// <summary>
        /// Write-only: the image goes straight to rcImage and is not stored here.
        /// </summary>
        public BitmapImage PreviewImage
        {
            set
            {
                rcImage.SetImage(value);
            }
        }

        #endregion

        #region Constructor
        public SideBarCtrl(PaletteWindow pw)
        {
            // Must run first so that the named XAML elements exist before they are used below.
            InitializeComponent();

            m_PaletteWindow = pw;

            m_bDuringResize = false;

            tbText.Text = "";

            // Must follow the assignment of m_PaletteWindow, because it reads the settings through
            // that field.
            UpdateAccordingToDefaultSettings();

            // Removes any children declared in XAML so the hide button is the only child.
            spHide.Children.Clear();
            m_HideButton = new HideButton(this, m_PaletteWindow);
            spHide.Children.Add(m_HideButton);

            // The hide area starts hidden, and nothing in this control makes it visible.
            spHide.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Functions

        /// <summary>
        /// Update the colors, opacity and other data of the item status bar according to the Advance settings.
        /// </summary>
        public void UpdateAccordingToDefaultSettings()
        {
            rcBackgroundRow0.Opacity = m_PaletteWindow.GeneralSettings.PaletteItemOpacity;
            rcBackgroundRow2.Opacity = m_PaletteWindow.GeneralSettings.PaletteItemOpacity;
            rcBackground.Opacity = m_PaletteWindow.GeneralSettings.Opacity;
            rcBkgItemsImage.Opacity = m_PaletteWindow.GeneralSettings.Opacity;

            SolidColorBrush paletteCtrlItemBkgColorBrush = new SolidColorBrush();
            // ConvertFromString accepts forms such as "#FF0000" or a named color; both rows share
            // this single brush.
            paletteCtrlItemBkgColorBrush.Color = (Color)ColorConverter.ConvertFromString(m_PaletteWindow.GeneralSettings.PaletteItemBkgColor);
            rcBackgroundRow0.Fill = paletteCtrlItemBkgColorBrush;
            rcBackgroundRow2.Fill = paletteCtrlItemBkgColorBrush;

            SolidColorBrush paletteCtrlBkgColorBrush = new SolidColorBrush();
            paletteCtrlBkgColorBrush.Color = (Color)ColorConverter.ConvertFromString(m_PaletteWindow.GeneralSettings.BkgColor);
            rcBackground.Fill = paletteCtrlBkgColorBrush;

            BitmapImage? image = m_PaletteWindow.BitmapUtils.GetImage(m_PaletteWindow.PaletteData.Image, m_PaletteWindow.PaletteData.PreviewResourceDll, true);
            // When no image is found, the previous fill is kept.
            if (image != null)
            {
                rcBkgItemsImage.Fill = new ImageBrush(image);
            }

            SolidColorBrush TextColorBrush = new SolidColorBrush();
            TextColorBrush.Color = (Color)ColorConverter.ConvertFromString(m_PaletteWindow.GeneralSettings.TextColor);
            tbText.Foreground = TextColorBrush;
        }

        /// <summary>
        /// Change the minimized state of the UserControl.
        /// </summary>
        /// <param name="bMinimize">Hide the control if 'true', show it if 'false'.</param>
        public void Minimize(bool bMinimize)
        {
            try
            {
                // While resizing, the whole call is ignored, including the IsMinimized update.
                if (DuringResize)
                {
                    return;
                }

                IsMinimized = bMinimize;

                if (!bMinimize)
                {
                    Visibility = Visibility.Visible;
                    // The hide button is refreshed before the window recomputes its size.
                    m_HideButton.UpdateMinimizeButton();

                    m_PaletteWindow.RecomputeWindowSize();
                }
                else
                {
                    // Hidden still keeps the control's layout slot in WPF, unlike Collapsed.
                    Visibility = Visibility.Hidden;

                    m_PaletteWindow.RecomputeWindowSize();
                }
            }
            catch (Exception /*ex*/)
            {
            }
        }

        public void SetWidth(double dWidth)
        {
            try
            {
                // Assigning Width raises SizeChanged, which resizes the inner grid and the text
                // area.
                Width = dWidth;
            }
            catch(Exception /*ex*/)
            {
            }
        }

        #endregion

        #region Events Management
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid is kept 5 px narrower than the control, so a 100 px wide bar gives a 95 px
            // grid; at 5 px or less the grid is set to 0 so the width never goes negative.
            if (ActualWidth > 5)
            {
                mainGrid.Width = ActualWidth - 5;
            }
            else
            {
                mainGrid.Width = 0;
            }

            mainGrid.Height = ActualHeight;

            if (ActualWidth > 30)
            {
                // The text area is 27 px narrower than the bar, so a 100 px bar gives 73 px; at 30
                // px or less its width is left as it was.
                ScrollText.Width = ActualWidth - 27;
            }
        }

        private void rcResizeBottom_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Any exception from the window's handler is swallowed here, as in the two
                // handlers below.
                m_PaletteWindow.rcResizeBottom_MouseEnter(sender, e);
            }
            catch (Exception /*ex*/)
            {

            }
        }

        private void rcResizeBottom_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                m_PaletteWindow.rcResizeBottom_MouseLeave(sender, e);
            }
            catch (Exception /*ex*/)
            {

            }
        }

        private void rcResizeBottom_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                m_PaletteWindow.rcResizeBottom_PreviewMouseDown(sender, e);
            }
            catch (Exception /*ex*/)
            {
            }
        }

        private void GridSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // This sets the window's flag, not this control's DuringResize, so Minimize is not
            // blocked by a splitter drag.
            m_PaletteWindow.DuringResize = true;
        }

        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            m_PaletteWindow.DuringResize = false;
        }
        #endregion
    }
}
