using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Advance.AdvPalette
{
    /// <summary>
    /// The small round button of the palette's edit mode and side bar. Made for a category or an
    /// item it deletes them; made for the "add new" tile it offers what can be added; made for the
    /// side bar it hides and shows the side bar.
    /// </summary>
    public class HideButton : UserControl
    {
        public enum NewItemType
        {
            kNone,
            kPaletteItem,
            kCategory,
            kSeparator,
            kRowEnder
        }

        private readonly PaletteWindow m_PaletteWindow;
        private readonly PaletteItem m_PaletteItem;
        private readonly NewPaletteItemCtrl m_NewItemCtrl;
        private readonly SideBarCtrl m_SideBar;
        private readonly TextBlock m_Glyph = new TextBlock();

        public PaletteCategory PaletteCategory { private get; set; }

        public HideButton(PaletteWindow pw, PaletteCategory pc) : this(pw, "×")
        {
            PaletteCategory = pc;
        }

        public HideButton(PaletteWindow pw, PaletteItem pi) : this(pw, "×")
        {
            m_PaletteItem = pi;
        }

        public HideButton(PaletteWindow pw, NewPaletteItemCtrl newItemCtrl) : this(pw, "+")
        {
            m_NewItemCtrl = newItemCtrl;
            UpdateContextMenu();
        }

        public HideButton(SideBarCtrl sideBar, PaletteWindow pw) : this(pw, "")
        {
            m_SideBar = sideBar;
            UpdateMinimizeButton();
        }

        private HideButton(PaletteWindow pw, string glyph)
        {
            m_PaletteWindow = pw;
            m_Glyph.Text = glyph;
            m_Glyph.Foreground = Brushes.White;
            m_Glyph.FontWeight = FontWeights.Bold;
            m_Glyph.HorizontalAlignment = HorizontalAlignment.Center;
            m_Glyph.VerticalAlignment = VerticalAlignment.Center;
            Content = new Border
            {
                Width = 16,
                Height = 16,
                CornerRadius = new CornerRadius(8),
                Background = Brushes.DimGray,
                Child = m_Glyph
            };
            Cursor = Cursors.Hand;
            MouseLeftButtonDown += HideButton_MouseLeftButtonDown;
        }

        /// <summary>
        /// The side bar button shows which way the side bar goes when clicked.
        /// </summary>
        public void UpdateMinimizeButton()
        {
            if (m_SideBar != null)
            {
                m_Glyph.Text = m_SideBar.IsMinimized ? "«" : "»";
            }
        }

        /// <summary>
        /// The "add new" tile of the category list adds categories; the one of the items adds
        /// items, separators and row ends.
        /// </summary>
        public void UpdateContextMenu()
        {
            if (m_NewItemCtrl == null)
                return;

            ContextMenu menu = new ContextMenu();
            if (m_NewItemCtrl.IsCategory)
            {
                AddMenuItem(menu, "New category", NewItemType.kCategory);
            }
            else
            {
                AddMenuItem(menu, "New item", NewItemType.kPaletteItem);
                AddMenuItem(menu, "Separator", NewItemType.kSeparator);
                AddMenuItem(menu, "Row end", NewItemType.kRowEnder);
            }
            ContextMenu = menu;
        }

        private void AddMenuItem(ContextMenu menu, string header, NewItemType type)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += (s, e) => m_PaletteWindow.AddNewItem(type);
            menu.Items.Add(item);
        }

        private void HideButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled keeps the click from starting a drag or a command of the tile below.
            e.Handled = true;
            try
            {
                if (m_SideBar != null)
                {
                    m_PaletteWindow.MinimizeSideBar(!m_SideBar.IsMinimized);
                    m_PaletteWindow.SaveLocationInfo();
                }
                else if (m_NewItemCtrl != null)
                {
                    ContextMenu.PlacementTarget = this;
                    ContextMenu.IsOpen = true;
                }
                else if (m_PaletteItem != null)
                {
                    m_PaletteWindow.DeletePaletteItem(m_PaletteItem);
                }
                else if (PaletteCategory != null)
                {
                    m_PaletteWindow.DeletePaletteCategory(PaletteCategory);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
