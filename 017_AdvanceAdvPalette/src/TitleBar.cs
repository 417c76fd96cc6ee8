using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Advance.AdvSettings;

namespace Advance.AdvPalette
{
    /// <summary>
    /// The palette's title bar: the title (palette or current category), dragging (with snapping
    /// and magnetisation), and the settings, auto-hide, minimise and close buttons. Its context
    /// menu switches the palette group and detaches the palette from a magnet chain.
    /// </summary>
    public class TitleBar : UserControl
    {
        private readonly PaletteWindow m_PaletteWindow;
        private readonly Rectangle rcBackground = new Rectangle();
        private readonly TextBlock tbTitle = new TextBlock { Margin = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly TextBlock btnSettings;
        private readonly TextBlock btnAutoHide;
        private readonly TextBlock btnMinimize;
        private readonly TextBlock btnClose;

        public TitleBar(PaletteWindow pw)
        {
            m_PaletteWindow = pw;
            Height = 24;

            DockPanel dpButtons = new DockPanel { LastChildFill = true };
            // Each button docks right, so the first one added sits rightmost: close, then
            // minimise, auto-hide and settings leftwards. The title goes in last, so LastChildFill
            // gives it the width that remains.
            btnClose = AddButton(dpButtons, "×", btnClose_MouseLeftButtonDown);
            btnMinimize = AddButton(dpButtons, "", btnMinimize_MouseLeftButtonDown);
            btnAutoHide = AddButton(dpButtons, "", btnAutoHide_MouseLeftButtonDown);
            btnSettings = AddButton(dpButtons, "⚙", btnSettings_MouseLeftButtonDown);
            dpButtons.Children.Add(tbTitle);

            Grid grid = new Grid();
            // The background is a separate rectangle behind the panel, so its opacity fades only
            // the background and not the title or the glyphs.
            grid.Children.Add(rcBackground);
            grid.Children.Add(dpButtons);
            // The buttons mark their press handled, so it doesn't bubble up to this grid and start
            // a drag.
            grid.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
            Content = grid;

            MouseEnter += UserControl_MouseEnter;
            ContextMenuOpening += UserControl_ContextMenuOpening;
            ContextMenu = new ContextMenu();

            UpdateAccordingToDefaultSettings();
            // The minimise and auto-hide glyphs start empty; these calls set them from the
            // window's state.
            UpdateAutoHideButtonImage();
            UpdateMinimizeButtonImage();
            SetTitle(pw.PaletteData.Name);
        }

        private TextBlock AddButton(DockPanel panel, string glyph, MouseButtonEventHandler handler)
        {
            TextBlock button = new TextBlock { Text = glyph, Width = 16, Margin = new Thickness(2, 0, 2, 0), TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand };
            DockPanel.SetDock(button, Dock.Right);
            button.MouseLeftButtonDown += handler;
            panel.Children.Add(button);
            return button;
        }

        public void SetTitle(string strTitle)
        {
            tbTitle.Text = strTitle;
        }

        public void SetWidth(double dWidth)
        {
            Width = dWidth;
        }

        public void UpdateAutoHideButtonImage()
        {
            // A filled pin when auto-hide is on.
            btnAutoHide.Text = m_PaletteWindow.AutoHide ? "●" : "○";
        }

        public void UpdateMinimizeButtonImage()
        {
            btnMinimize.Text = m_PaletteWindow.IsMinimized ? "▾" : "▴";
        }

        public void UpdateAccordingToDefaultSettings()
        {
            SettingsData settings = m_PaletteWindow.GeneralSettings;
            // ColorConverter.ConvertFromString throws on text it can't read as a colour, so both
            // colour settings must hold valid colour strings.
            rcBackground.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.PaletteCategoryBkgColor));
            rcBackground.Opacity = settings.PaletteTitleBarOpacity;
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.TextColor));
        }

        public void ShowSettingsButton(bool bShow)
        {
            btnSettings.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowAutoHideButton(bool bShow)
        {
            btnAutoHide.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        public void LeftAlignText(bool bLeft)
        {
            tbTitle.TextAlignment = bLeft ? TextAlignment.Left : TextAlignment.Center;
        }

        /// <summary>
        /// Dragging the bar moves the palette: it may snap to the host's edges and join or leave a
        /// magnet chain. A double click minimises or restores it.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The second press of a double click toggles the minimised state instead of
                // starting another move.
                if (e.ClickCount == 2)
                {
                    ToggleMinimize();
                    return;
                }
                // The flags are set before DragMove, which returns only once the mouse button is
                // released, so the window's move handling sees them for the whole drag.
                m_PaletteWindow.RecalcParentRect();
                m_PaletteWindow.OnBeginMove();
                m_PaletteWindow.ShouldDock = true;
                m_PaletteWindow.DuringDragMove = true;
                m_PaletteWindow.DragMove();
            }
            catch (Exception)
            {
            }
            finally
            {
                // OnEndMove runs only if the begin steps got as far as setting DuringDragMove.
                // DragMove throws when the left button is no longer down, and the move is still
                // ended here.
                if (m_PaletteWindow.DuringDragMove)
                {
                    m_PaletteWindow.DuringDragMove = false;
                    m_PaletteWindow.ShouldDock = false;
                    m_PaletteWindow.OnEndMove();
                }
            }
        }

        private void btnSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            try
            {
                // OK writes the user theme file; the palette's watcher then applies it.
                var bmp = m_PaletteWindow.BitmapUtils.GetImage(m_PaletteWindow.PaletteData.Image, m_PaletteWindow.PaletteData.ResourceDll, true);
                string promptsPath = m_PaletteWindow.DataPath + System.IO.Path.DirectorySeparatorChar + m_PaletteWindow.PromptsXML + ".xml";
                Window settingsWindow = new SettingsWindow(m_PaletteWindow.GeneralSettings, m_PaletteWindow.SettingsFilePath, promptsPath, bmp);
                // An owned dialog stays above the palette.
                settingsWindow.Owner = m_PaletteWindow;
                settingsWindow.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        private void btnAutoHide_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            m_PaletteWindow.AutoHide = !m_PaletteWindow.AutoHide;
            m_PaletteWindow.SaveAutoHideInfo();
        }

        private void btnMinimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ToggleMinimize();
        }

        private void btnClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            m_PaletteWindow.ShowPaletteWindow(false);
        }

        private void ToggleMinimize()
        {
            m_PaletteWindow.Minimize(!m_PaletteWindow.IsMinimized);
            m_PaletteWindow.SaveMinimizeInfo();
        }

        /// <summary>
        /// With auto-hide on, hovering the title bar restores a minimised palette.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_PaletteWindow.AutoHide && m_PaletteWindow.IsMinimized)
            {
                // A hover restore is not saved; only ToggleMinimize calls SaveMinimizeInfo.
                m_PaletteWindow.Minimize(false);
            }
        }

        private void UserControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Rebuilt on every opening so the checked group and the Detach item match the window's
            // current state.
            ContextMenu.Items.Clear();
            // With a single group there is nothing to switch to, so no group items are added.
            if (m_PaletteWindow.PaletteData.Groups.Count > 1)
            {
                for (int i = 0; i < m_PaletteWindow.PaletteData.Groups.Count; i++)
                {
                    // A copy per iteration: the lambda would otherwise capture the shared loop
                    // variable and see its final value, Groups.Count.
                    int nGroup = i;
                    // Headers are 1-based: group index 0 shows as "1".
                    MenuItem item = new MenuItem { Header = (i + 1).ToString(), IsChecked = i == m_PaletteWindow.CurrentGroupIndex };
                    item.Click += (s, a) => m_PaletteWindow.ChangeGroup(nGroup);
                    ContextMenu.Items.Add(item);
                }
            }
            if (m_PaletteWindow.MagnetParent != null || m_PaletteWindow.MagnetChild != null)
            {
                MenuItem detach = new MenuItem { Header = "Detach" };
                detach.Click += (s, a) => m_PaletteWindow.MagnetDetach();
                ContextMenu.Items.Add(detach);
            }
            // Nothing to offer: no menu.
            e.Handled = ContextMenu.Items.Count == 0;
        }
    }
}
