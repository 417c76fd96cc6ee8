/*
 * Tile that offers a new-item action in the palette. It hosts a HideButton built for the palette
 * window and this control, and takes its background opacity and colour from the window's general
 * settings. Setting IsCategory asks that button to rebuild its context menu, and the two size
 * setters keep the control and its inner grid the same size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using Media = System.Windows.Media;

namespace Advance.AdvPalette
{
    /// <summary>
    /// Interaction logic for NewPaletteItemCtrl.xaml
    /// </summary>
    public partial class NewPaletteItemCtrl : System.Windows.Controls.UserControl
    {
		private HideButton m_NewButton;
		private bool m_bIsCategory;

		public bool IsCategory
		{
			get
			{ return m_bIsCategory; }
			set
			{
				m_bIsCategory = value;
				// The button is null if the constructor failed before creating it, and then the
				// menu refresh is skipped.
				if (m_NewButton != null)
					m_NewButton.UpdateContextMenu();
			}
		}

		public NewPaletteItemCtrl(PaletteWindow paletteWindow)
        {
            InitializeComponent();
            try
            {
                m_NewButton = new HideButton(paletteWindow, this);
				spAddItem.Children.Clear();
				spAddItem.Children.Add(m_NewButton);
				spAddItem.Visibility = System.Windows.Visibility.Visible;

                rcBackground.Opacity = paletteWindow.GeneralSettings.PaletteItemOpacity;

                SolidColorBrush brush = new SolidColorBrush();
                // ColorConverter parses the settings string, and a string it cannot parse throws.
                // The empty catch then leaves rcBackground.Fill as it was.
                brush.Color = (Color)ColorConverter.ConvertFromString(paletteWindow.GeneralSettings.PaletteItemBkgColor);
                rcBackground.Fill = brush;
            }
            catch (Exception)
            {

            }
        }

        public void SetItemHeight(double dHeight)
        {
            this.Height = dHeight;
            MainGrid.Height = dHeight;
        }

        public void SetItemWidth(double dWidth)
        {
            this.Width = dWidth;
            MainGrid.Width = dWidth;
        }

    }
}
