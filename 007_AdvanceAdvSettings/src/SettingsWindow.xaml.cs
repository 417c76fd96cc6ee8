/*
 * Runs a modal WPF dialog that edits the palette opacities, colours, item and category sizes and
 * column count held in a SettingsData, and saves them to an XML file. The constructor copies each
 * setting into a private field, shows it in a text box, paints the preview rectangles and loads
 * translated labels. While the user types, the TextChanged handlers filter and range-check the
 * text and update a field only for valid input; invalid input gets the red-border style. On Enter,
 * Tab or lost focus, the check methods rewrite the box from its field, so bad text reverts. OK
 * copies any differing fields back into SettingsData and serializes it; Cancel, Escape and the
 * close glyph discard the edits.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Advance.AdvSettings;
using Advance.AdvTranslations;
using System.Runtime.Versioning;

namespace Advance.AdvSettings
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    [SupportedOSPlatform("windows")]
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Passes xmlPath as the prompts path as well, so the UXPrompts.xml file is looked for in
        /// the same directory as the settings file.
        /// </summary>
        public SettingsWindow(SettingsData sd, string xmlPath, BitmapImage backgroundImage)
        {
            // Must run before InitializeControls, which reads the named controls and looks up the
            // TextBoxStyle resources that the XAML defines.
            InitializeComponent();
            // The file that btnOk_Click serializes to when anything has changed.
            m_strXmlPath = xmlPath;
            // Kept by reference; the dialog writes into it only in btnOk_Click, so Cancel leaves
            // its values as they were.
            m_SettingsData = sd;

            InitializeControls(backgroundImage,xmlPath);
        }
        /// <summary>
        /// Same as the other constructor, except that the translated labels come from the directory
        /// of promptsPath; settings are still saved to xmlPath.
        /// </summary>
        public SettingsWindow(SettingsData sd, string xmlPath, string promptsPath, BitmapImage backgroundImage)
        {
            InitializeComponent();
            m_strXmlPath = xmlPath;
            m_SettingsData = sd;

            InitializeControls(backgroundImage, promptsPath);
        }

        /// <summary>
        /// Initializes a number of control parameters
        /// </summary>
		private void InitializeControls(BitmapImage backgroundImage, string promptsPath)
        {
            // Any failure, such as a colour string that ColorConverter cannot parse, ends this
            // method at that point. Every later step is skipped, including the label texts and
            // icons, and the dialog still opens with OK disabled.
            try
            {
                // The styles are fetched before any Text assignment below, so they are available
                // to any TextChanged handler that those assignments raise. The handlers swap
                // between these two styles to mark a value valid or invalid.
                m_TextBoxStyle = (Style)this.FindResource("TextBoxStyle");
                m_TextBoxStyleRed = (Style)this.FindResource("TextBoxStyleRedBorder");
                // These fields are working copies. Validation writes only to them, and
                // SettingsData is touched again only on OK.
                m_dOpacity = m_SettingsData.Opacity;
                m_dItemOpacity = m_SettingsData.PaletteItemOpacity;
                m_dCategoryOpacity = m_SettingsData.PaletteCategoryOpacity;
                m_dTitleBarOpacity = m_SettingsData.PaletteTitleBarOpacity;
                // ConvertFromString throws on an unparseable string and returns null for an empty
                // one. A null result makes the cast throw, so either case lands in the catch.
                m_TextColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(m_SettingsData.TextColor);
                m_ItemColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(m_SettingsData.PaletteItemBkgColor);
                m_BackgroundColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(m_SettingsData.BkgColor);
                m_CategoryColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(m_SettingsData.PaletteCategoryBkgColor);
                m_dItemWidth = m_SettingsData.PaletteItemWidth;
                m_dItemHeight = m_SettingsData.PaletteItemHeight;
                m_dCategoryWidth = m_SettingsData.PaletteCategoryWidth;
                m_dCategoryHeight = m_SettingsData.PaletteCategoryHeight;
                m_nNoColumns = m_SettingsData.PaletteItemColumns;

                // One brush, running from white at the centre to the background colour at the
                // edge, is shared by all four separators.
                RadialGradientBrush rgbBackground = new RadialGradientBrush(Colors.White, m_BackgroundColor);
                eSeparator1.Fill = rgbBackground;
                // The separators take the item opacity, not the general opacity.
                eSeparator1.Opacity = m_SettingsData.PaletteItemOpacity;
                eSeparator2.Fill = rgbBackground;
                eSeparator2.Opacity = m_SettingsData.PaletteItemOpacity;
                eSeparator3.Fill = rgbBackground;
                eSeparator3.Opacity = m_SettingsData.PaletteItemOpacity;
                eSeparator4.Fill = rgbBackground;
                eSeparator4.Opacity = m_SettingsData.PaletteItemOpacity;
                // ToString uses the current culture, and so does the double.TryParse in the
                // validation handlers. A value therefore round-trips, for example 0.5 shown as
                // "0,5" under a comma-decimal culture.
                tbOpacityValue.Text = m_dOpacity.ToString();
                tbItemOpacityValue.Text = m_dItemOpacity.ToString();
                tbCategoryOpacityValue.Text = m_dCategoryOpacity.ToString();
                tbTitleBarOpacityValue.Text = m_dTitleBarOpacity.ToString();
                // Color.ToString gives the #AARRGGBB form, for example "#FFFF0000" for opaque red,
                // which ColorConverter parses back to the same colour.
                tbBackColorValue.Text = m_BackgroundColor.ToString();
                tbItemColorValue.Text = m_ItemColor.ToString();
                tbCategoryColorValue.Text = m_CategoryColor.ToString();
                tbTextColorValue.Text = m_TextColor.ToString();
                tbCategoryHeightValue.Text = m_dCategoryHeight.ToString();
                tbCategoryWidthValue.Text = m_dCategoryWidth.ToString();
                tbItemHeightValue.Text = m_dItemHeight.ToString();
                tbItemWidthValue.Text = m_dItemWidth.ToString();
                tbNoColumnsValue.Text = m_nNoColumns.ToString();

                // Shows the lower bound used by the opacity validation, for example "0.05-1"; the
                // upper bound 1 is fixed in the string.
                double dotsDimMinimum = 0.05;
                tbOpacityDimHelp.Text = dotsDimMinimum.ToString() + "-1";

                // A single brush instance serves as the foreground of every label and fills the
                // text colour swatch. Later colour edits assign new brushes only to rcColorText,
                // so the labels keep the colour they had when the dialog opened.
                SolidColorBrush solidColorBrushText = new SolidColorBrush();
                solidColorBrushText.Color = m_TextColor;
                rcColorText.Fill = solidColorBrushText;
                tbOpacity.Foreground = solidColorBrushText;
                tbOpacityDimHelp.Foreground = solidColorBrushText;
                tbItemOpacity.Foreground = solidColorBrushText;
                tbCategoryOpacity.Foreground = solidColorBrushText;
                tbTitleBarOpacity.Foreground = solidColorBrushText;
                tbBackColor.Foreground = solidColorBrushText;
                tbItemColor.Foreground = solidColorBrushText;
                tbCategoryColor.Foreground = solidColorBrushText;
                tbTextColor.Foreground = solidColorBrushText;
                tbCategoryHeight.Foreground = solidColorBrushText;
                tbCategoryDimHelp.Foreground = solidColorBrushText;
                tbCategoryWidth.Foreground = solidColorBrushText;
                tbItemHeight.Foreground = solidColorBrushText;
                tbItemDimHelp.Foreground = solidColorBrushText;
                tbItemWidth.Foreground = solidColorBrushText;
                tbNoColumns.Foreground = solidColorBrushText;
                tbNoColumnsHelp.Foreground = solidColorBrushText;


                SolidColorBrush solidColorBrushItemColor = new SolidColorBrush();
                // Parses the stored string again instead of reusing m_ItemColor; both yield the
                // same colour. rcBackground2 previews the item background.
                solidColorBrushItemColor.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(m_SettingsData.PaletteItemBkgColor);
                rcItemColor.Fill = solidColorBrushItemColor;
                rcBackground2.Fill = solidColorBrushItemColor;

                SolidColorBrush solidColorBrushCategory = new SolidColorBrush();
                solidColorBrushCategory.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(m_SettingsData.PaletteCategoryBkgColor);
                rcCategoryColor.Fill = solidColorBrushCategory;

                SolidColorBrush solidColorBrushBackground = new SolidColorBrush();
                solidColorBrushBackground.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(m_SettingsData.BkgColor);
                rcBkgItemsColor.Fill = solidColorBrushBackground;
                rcBackColor.Fill = solidColorBrushBackground;

                // When no image is supplied, rcBkgItemsImage keeps whatever fill the XAML gives
                // it.
                if (backgroundImage != null)
                {
                    rcBkgItemsImage.Fill = new ImageBrush(backgroundImage);
                }
                // The colour layer and the image layer behind the preview both take the general
                // opacity, while the item and title previews use their own values.
                rcBkgItemsColor.Opacity = m_SettingsData.Opacity;
                rcBackground2.Opacity = m_SettingsData.PaletteItemOpacity;
                rcBkgItemsImage.Opacity = m_SettingsData.Opacity;
                rcTitleBackground.Opacity = m_SettingsData.PaletteTitleBarOpacity;

                // One image brush is shared by all four colour picker buttons.
                ImageBrush imageBrushC = new ImageBrush(GetImageFromAppResources("Colors.png"));
                ImageBrush imageBrushClose = new ImageBrush(GetImageFromAppResources("Close.png"));

                btnCloseSettings.Fill = imageBrushClose;
                btnBackColor.Fill = imageBrushC;
                btnItemColor.Fill = imageBrushC;
                btnTextColor.Fill = imageBrushC;
                btnCategoryColor.Fill = imageBrushC;

                ReadControlsPrompts(promptsPath);
            }
            catch (Exception ex)
            {
                btnOk.IsEnabled = false;
                MessageBox.Show(ex.Message);
			}
        }
        /// <summary>
        /// Reads the values for controls from XML prompts file
        /// </summary>
		private void ReadControlsPrompts(string promptsPath)
        {
            // Builds the prompts file path from the directory of promptsPath plus m_sPromptsXML
            // and ".xml". For example, "C:\app\settings.xml" gives "C:\app\UXPrompts.xml".
            Translations.AddResource(System.IO.Path.GetDirectoryName(promptsPath) + System.IO.Path.DirectorySeparatorChar.ToString() + m_sPromptsXML+ ".xml");

            // str is reused for every lookup. A control changes only when ReadPrompt returns true,
            // so a missing key leaves the text from the XAML.
            string str = "";
            if (Translations.ReadPrompt(m_sPromptsXML, "UXGeneral_1", ref str))
            {
                btnOk.Content = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXGeneral_2", ref str))
            {
                btnCancel.Content = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_1", ref str))
            {
                tbTitle.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_2", ref str))
            {
                tbOpacity.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_3", ref str))
            {
                tbItemOpacity.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_4", ref str))
            {
                tbCategoryOpacity.Text = str;
            }
            // Keys are matched by name, not by position. The title bar opacity label uses
            // UXSettings_15 even though it comes between keys 4 and 5.
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_15", ref str))
            {
                tbTitleBarOpacity.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_5", ref str))
            {
                tbBackColor.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_6", ref str))
            {
                tbTextColor.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_7", ref str))
            {
                tbItemColor.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_8", ref str))
            {
                tbCategoryColor.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_9", ref str))
            {
                tbCategoryHeight.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_10", ref str))
            {
                tbCategoryWidth.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_11", ref str))
            {
                tbItemHeight.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_12", ref str))
            {
                tbItemWidth.Text = str;
            }
            if (Translations.ReadPrompt(m_sPromptsXML, "UXSettings_13", ref str))
            {
                tbNoColumns.Text = str;
            }
        }

        /// <summary>
        /// Gets an image embedded resource from assembly
        /// </summary>
		public static BitmapImage GetImageFromAppResources(string image)
        {
            // Always returns a BitmapImage, because any exception from loading is swallowed.
            BitmapImage bmp = new BitmapImage();
            try
            {
                bmp.BeginInit();
                // The manifest name is the namespace prefix followed by the file name, for example
                // "Close.png" becomes "Advance.AdvSettings.Resources.Close.png". Manifest names
                // are case-sensitive.
                bmp.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream("Advance.AdvSettings.Resources."+ image);
                bmp.EndInit();
            }
            catch (Exception)
            {
            }

            return bmp;
        }

        /// <summary>
        /// Handles the mouse enter event on button title bar close
        /// </summary>
		private void btnCloseSettings_MouseEnter(object sender, MouseEventArgs e)
        {
            // Nudges the close glyph 2 units up and left while the pointer is over it; MouseLeave
            // puts it back.
            this.btnCloseSettings.RenderTransform = new TranslateTransform(-2, -2);
        }
        /// <summary>
        /// Handles the mouse leave event on button title bar close
        /// </summary>
		private void btnCloseSettings_MouseLeave(object sender, MouseEventArgs e)
        {
            this.btnCloseSettings.RenderTransform = new TranslateTransform(0, 0);
        }
        /// <summary>
        /// Handles the mouse left button down event on button title bar close
        /// </summary>
		private void btnCloseSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Setting DialogResult requires the window to have been shown with ShowDialog, and
                // for such a window it also closes the dialog.
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the drag move event on the settings title bar
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which holds because it is called from the
            // left-button-down handler.
            DragMove();
        }
        /// <summary>
        /// Handles the loaded window event on settings dialog
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the title whatever width is left after the close button and all margins. For
            // example, a 400 window, a 20 button with margins 5+5 and title margins 10+10 gives
            // 400-20-10-20-2 = 348. This runs at Loaded because ActualWidth is 0 before layout.
            tbTitle.Width = this.ActualWidth - btnCloseSettings.ActualWidth - btnCloseSettings.Margin.Left - btnCloseSettings.Margin.Right - tbTitle.Margin.Left - tbTitle.Margin.Right - 2;
        }

        /// <summary>
        /// Handles the value changed in a general text box
        /// </summary>
		private void tbValueGeneral_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txtBox = sender as TextBox;
            // The caret position is saved because assigning Text below would otherwise move the
            // caret.
            int selectionStart = txtBox.SelectionStart;
            string text = string.Empty;

            // The column box keeps only digits. The other boxes also keep punctuation, so '.', ','
            // and '-' survive, while letters and '+' are dropped. For example, "0.5a" becomes
            // "0.5".
            if (sender == tbNoColumnsValue)
            {
                foreach (char c in txtBox.Text.ToCharArray())
                {
                    if (char.IsDigit(c) || char.IsControl(c) )
                    {
                        text += c.ToString();
                    }
                }
            }
            else
            {
                foreach (char c in txtBox.Text.ToCharArray())
                {
                    if (char.IsDigit(c) || char.IsControl(c) || char.IsPunctuation(c))
                    {
                        text += c.ToString();
                    }
                }
            }
            // If this assignment raises TextChanged again, the nested call finds nothing left to
            // remove, so the filtering settles.
            txtBox.Text = text;
            // Clamps the caret to the shorter text. For example, with "0.5x" and the caret at 4,
            // the text becomes "0.5" and the caret moves to 3.
            txtBox.SelectionStart = selectionStart <= txtBox.Text.Length ? selectionStart : txtBox.Text.Length;

            // Each box updates its field only for a value that parses and lies in range: opacities
            // 0.05 to 1, category sizes 30 to 100, item sizes 40 to 150, columns 1 to 4, all
            // inclusive. Any other value only turns the box red, so the field keeps the last valid
            // value and OK saves that value.
            double dParsedValue = 0;

            if (sender == tbNoColumnsValue)
            {
                int nParsedValue = 0;
                // An empty box fails int.TryParse and is marked red. "5" parses but is out of
                // range, so it is also red, and m_nNoColumns keeps its previous value.
                if (int.TryParse(tbNoColumnsValue.Text, out nParsedValue))
                {
                    if ((nParsedValue >= 1) && (nParsedValue <= 4))
                    {
                        m_nNoColumns = nParsedValue;
                        tbNoColumnsValue.Style = m_TextBoxStyle;
                    }
                    else
                    {
                        tbNoColumnsValue.Style = m_TextBoxStyleRed;
                    }
                }
                else
                {
                    tbNoColumnsValue.Style = m_TextBoxStyleRed;
                }
            }
            else
            {
                if (sender == tbOpacityValue)
                {
                    // double.TryParse accepts group separators. Under a culture that uses '.' for
                    // decimals, "0,5" parses as 5, which is out of range, so the box turns red.
                    if (double.TryParse(tbOpacityValue.Text, out dParsedValue))
                    {
                        if ((dParsedValue >= 0.05) && (dParsedValue <= 1))
                        {
                            m_dOpacity = dParsedValue;
                            tbOpacityValue.Style = m_TextBoxStyle;
                        }
                        else
                        {
                            tbOpacityValue.Style = m_TextBoxStyleRed;
                        }
                    }
                    else
                    {
                        tbOpacityValue.Style = m_TextBoxStyleRed;
                    }
                }
                else
                {
                    if (sender == tbItemOpacityValue)
                    {
                        if (double.TryParse(tbItemOpacityValue.Text, out dParsedValue))
                        {
                            if ((dParsedValue >= 0.05) && (dParsedValue <= 1))
                            {
                                m_dItemOpacity = dParsedValue;
                                tbItemOpacityValue.Style = m_TextBoxStyle;
                            }
                            else
                            {
                                tbItemOpacityValue.Style = m_TextBoxStyleRed;
                            }
                        }
                        else
                        {
                            tbItemOpacityValue.Style = m_TextBoxStyleRed;
                        }
                    }
                    else
                    {
                        if (sender == tbCategoryOpacityValue)
                        {
                            if (double.TryParse(tbCategoryOpacityValue.Text, out dParsedValue))
                            {
                                if ((dParsedValue >= 0.05) && (dParsedValue <= 1))
                                {
                                    m_dCategoryOpacity = dParsedValue;
                                    tbCategoryOpacityValue.Style = m_TextBoxStyle;
                                }
                                else
                                {
                                    tbCategoryOpacityValue.Style = m_TextBoxStyleRed;
                                }
                            }
                            else
                            {
                                tbCategoryOpacityValue.Style = m_TextBoxStyleRed;
                            }
                        }
                        else
                        {
                            if (sender == tbTitleBarOpacityValue)
                            {
                                if (double.TryParse(tbTitleBarOpacityValue.Text, out dParsedValue))
                                {
                                    if ((dParsedValue >= 0.05) && (dParsedValue <= 1))
                                    {
                                        m_dTitleBarOpacity = dParsedValue;
                                        tbTitleBarOpacityValue.Style = m_TextBoxStyle;
                                    }
                                    else
                                    {
                                        tbTitleBarOpacityValue.Style = m_TextBoxStyleRed;
                                    }
                                }
                                else
                                {
                                    tbTitleBarOpacityValue.Style = m_TextBoxStyleRed;
                                }
                            }
                            else
                            {
                                if (sender == tbCategoryHeightValue)
                                {
                                    if (double.TryParse(tbCategoryHeightValue.Text, out dParsedValue))
                                    {
                                        // Category height and width share the range 30 to 100.
                                        if ((dParsedValue >= 30) && (dParsedValue <= 100))
                                        {
                                            m_dCategoryHeight = dParsedValue;
                                            tbCategoryHeightValue.Style = m_TextBoxStyle;
                                        }
                                        else
                                        {
                                            tbCategoryHeightValue.Style = m_TextBoxStyleRed;
                                        }
                                    }
                                    else
                                    {
                                        tbCategoryHeightValue.Style = m_TextBoxStyleRed;
                                    }
                                }
                                else
                                {
                                    if (sender == tbCategoryWidthValue)
                                    {
                                        if (double.TryParse(tbCategoryWidthValue.Text, out dParsedValue))
                                        {
                                            if ((dParsedValue >= 30) && (dParsedValue <= 100))
                                            {
                                                m_dCategoryWidth = dParsedValue;
                                                tbCategoryWidthValue.Style = m_TextBoxStyle;
                                            }
                                            else
                                            {
                                                tbCategoryWidthValue.Style = m_TextBoxStyleRed;
                                            }
                                        }
                                        else
                                        {
                                            tbCategoryWidthValue.Style = m_TextBoxStyleRed;
                                        }
                                    }
                                    else
                                    {
                                        if (sender == tbItemHeightValue)
                                        {
                                            if (double.TryParse(tbItemHeightValue.Text, out dParsedValue))
                                            {
                                                // Item height and width share the range 40 to 150.
                                                if ((dParsedValue >= 40) && (dParsedValue <= 150))
                                                {
                                                    m_dItemHeight = dParsedValue;
                                                    tbItemHeightValue.Style = m_TextBoxStyle;
                                                }
                                                else
                                                {
                                                    tbItemHeightValue.Style = m_TextBoxStyleRed;
                                                }
                                            }
                                            else
                                            {
                                                tbItemHeightValue.Style = m_TextBoxStyleRed;
                                            }
                                        }
                                        else
                                        {
                                            if (sender == tbItemWidthValue)
                                            {
                                                if (double.TryParse(tbItemWidthValue.Text, out dParsedValue))
                                                {
                                                    if ((dParsedValue >= 40) && (dParsedValue <= 150))
                                                    {
                                                        m_dItemWidth = dParsedValue;
                                                        tbItemWidthValue.Style = m_TextBoxStyle;
                                                    }
                                                    else
                                                    {
                                                        tbItemWidthValue.Style = m_TextBoxStyleRed;
                                                    }
                                                }
                                                else
                                                {
                                                    tbItemWidthValue.Style = m_TextBoxStyleRed;
                                                }
                                            }
					}
				    }
                                }
			    }
			}
		    }
		}
	    }
        }
        /// <summary>
        /// Handles the key down event on a general text box
        /// </summary>
		private void tbValueGeneral_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Tab commit the value in the same way that losing focus does.
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                CheckTextBoxValue(sender);
            }
        }
        /// <summary>
        /// Handles the lost focus event on a general text box
        /// </summary>
		private void tbValueGeneral_LostFocus(object sender, RoutedEventArgs e)
        {
            // Rewrites the box from its field when focus leaves, so any invalid text does not stay
            // on screen.
            CheckTextBoxValue(sender);
        }

        /// <summary>
        /// Checks and restore, if necessary, the general value for a general text box
        /// </summary>
        private void CheckTextBoxValue(object sender)
        {
            // The exact type test means a class derived from TextBox is ignored.
            if ((sender != null) && (sender.GetType() == typeof(TextBox)))
            {
                var tbCheckBox = sender as TextBox;
                double dParsedValue;
                double dResult = 0;
                // Text that does not parse as a double, such as an empty box, is left as typed and
                // not rewritten. The field still holds the last valid value.
                if (double.TryParse(tbCheckBox.Text, out dParsedValue))
                {
                    if (sender == tbNoColumnsValue)
                    {
                        // The double parse above has already passed, so a value such as "2.5"
                        // reaches here. It then fails int.TryParse, and the box is reset to the
                        // field, for example "2".
                        int nParsedValue = 1;
                        if (int.TryParse(tbNoColumnsValue.Text, out nParsedValue))
                        {
                            if ((nParsedValue >= 1) && (nParsedValue <= 4))
                            {
                                m_nNoColumns = nParsedValue;
                            }
                        }
                        tbNoColumnsValue.Text = m_nNoColumns.ToString();
                    }
                    else
                    {
                        if (sender == tbOpacityValue)
                        {
                            if ((dParsedValue >= 0.05) && (dParsedValue <= 1))
                            {
                                m_dOpacity = dParsedValue;
                            }
                            // Rewriting from the field normalizes the text. "1.5" reverts to the
                            // last valid value, for example "0.8", and "0.50" becomes "0.5". The
                            // new text is in range, so the TextChanged validation accepts it.
                            tbOpacityValue.Text = m_dOpacity.ToString();
                        }
                        else
                        {
                            if (sender == tbItemOpacityValue)
                            {
                                if ((dParsedValue >= 0.05) && (dParsedValue <= 1))
                                {
                                    m_dItemOpacity = dParsedValue;
                                }
                                // Same pattern as the general opacity: store the value if it is in
                                // range, then show the field.
                                tbItemOpacityValue.Text = m_dItemOpacity.ToString();
                            }
                            else
                            {
                                if (sender == tbCategoryOpacityValue)
                                {
                                    if ((dParsedValue >= 0.05) && (dParsedValue <= 1))
                                    {
                                        m_dCategoryOpacity = dParsedValue;
                                    }
                                    tbCategoryOpacityValue.Text = m_dCategoryOpacity.ToString();
                                }
                                else
                                {
                                    if (sender == tbTitleBarOpacityValue)
                                    {
                                        if ((dParsedValue >= 0.05) && (dParsedValue <= 1))
                                        {
                                            m_dTitleBarOpacity = dParsedValue;
                                        }
                                        tbTitleBarOpacityValue.Text = m_dTitleBarOpacity.ToString();
                                    }
                                    else
                                    {
                                        if (sender == tbCategoryHeightValue)
                                        {
                                            if ((dParsedValue >= 30) && (dParsedValue <= 100))
                                            {
                                                m_dCategoryHeight = dParsedValue;
                                            }
                                            // Same pattern with the 30 to 100 range. For example,
                                            // "25" reverts to the current height.
                                            tbCategoryHeightValue.Text = m_dCategoryHeight.ToString();
                                        }
                                        else
                                        {
                                            if (sender == tbCategoryWidthValue)
                                            {
                                                if ((dParsedValue >= 30) && (dParsedValue <= 100))
                                                {
                                                    m_dCategoryWidth = dParsedValue;
                                                }
                                                tbCategoryWidthValue.Text = m_dCategoryWidth.ToString();
                                            }
                                            else
                                            {
                                                if (sender == tbItemHeightValue)
                                                {
                                                    if ((dParsedValue >= 40) && (dParsedValue <= 150))
                                                    {
                                                        m_dItemHeight = dParsedValue;
                                                    }
                                                    // Same pattern with the 40 to 150 range.
                                                    tbItemHeightValue.Text = m_dItemHeight.ToString();
                                                }
                                                else
                                                {
                                                    if (sender == tbItemWidthValue)
                                                    {
                                                        if ((dParsedValue >= 40) && (dParsedValue <= 150))
                                                        {
                                                            m_dItemWidth = dParsedValue;
                                                        }
                                                        tbItemWidthValue.Text = m_dItemWidth.ToString();
                                                    }
                                                }
                                            }
                                        }
				    }
				}
			    }
			}
		    }
		}
	    }
        }
        /// <summary>
        /// Handles the text color button click event
        /// </summary>
		private void btnTextColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            // Converts the WPF colour to a System.Drawing colour so that the Windows Forms dialog
            // opens with the current colour selected.
            cd.Color = System.Drawing.Color.FromArgb(m_TextColor.A, m_TextColor.R, m_TextColor.G, m_TextColor.B);
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush solidColorBrush = new SolidColorBrush();
                solidColorBrush.Color = color;
                rcColorText.Fill = solidColorBrush;

                // m_TextColor is not set here; only a TextChanged handler such as
                // tbTextColorValue_TextChanged stores a colour from this text.
                tbTextColorValue.Text = color.ToString();
            }
        }

        /// <summary>
        /// Handles the background color button click event
        /// </summary>
		private void btnBackColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            cd.Color = System.Drawing.Color.FromArgb(m_BackgroundColor.A, m_BackgroundColor.R, m_BackgroundColor.G, m_BackgroundColor.B);
            // Cancelling the picker changes nothing. OK updates the swatch and the text box, and
            // the field follows through the text box's TextChanged validation.
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush solidColorBrush = new SolidColorBrush();
                solidColorBrush.Color = color;
                rcBackColor.Fill = solidColorBrush;

                // Written in the #AARRGGBB form, which the TextChanged handler parses back.
                tbBackColorValue.Text = color.ToString();
            }
            cd.Dispose();
        }
        /// <summary>
        /// Handles the item color button click event
        /// </summary>
		private void btnItemColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            cd.Color = System.Drawing.Color.FromArgb(m_ItemColor.A, m_ItemColor.R, m_ItemColor.G, m_ItemColor.B);
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush solidColorBrush = new SolidColorBrush();
                solidColorBrush.Color = color;
                rcItemColor.Fill = solidColorBrush;

                tbItemColorValue.Text = color.ToString();
            }
            cd.Dispose();
        }
        /// <summary>
        /// Handles the category color button click event
        /// </summary>
		private void btnCategoryColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            cd.Color = System.Drawing.Color.FromArgb(m_CategoryColor.A, m_CategoryColor.R, m_CategoryColor.G, m_CategoryColor.B);
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush solidColorBrush = new SolidColorBrush();
                solidColorBrush.Color = color;
                rcCategoryColor.Fill = solidColorBrush;

                tbCategoryColorValue.Text = color.ToString();
            }
            cd.Dispose();
        }

        /// <summary>
        /// Handles the background color value changed event
        /// </summary>
		private void tbBackColorValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Accepts any string that ColorConverter parses, such as "Red", "#F00" or
                // "#80FF0000". An empty string gives null and the cast throws, so it lands in the
                // catch like any other bad string. On failure the field and the swatch keep the
                // last valid colour.
                m_BackgroundColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(tbBackColorValue.Text);
                tbBackColorValue.Style = m_TextBoxStyle;

                SolidColorBrush solidColorBrush = new SolidColorBrush();
                solidColorBrush.Color = m_BackgroundColor;
                rcBackColor.Fill = solidColorBrush;
            }
            catch (Exception)
            {
                tbBackColorValue.Style = m_TextBoxStyleRed;
            }
        }
        /// <summary>
        /// Handles the text color value changed event
        /// </summary>
		private void tbTextColorValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Updates only the swatch. The label foregrounds keep the brush that
                // InitializeControls assigned.
                m_TextColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(tbTextColorValue.Text);
                tbTextColorValue.Style = m_TextBoxStyle;

                SolidColorBrush solidColorBrush = new SolidColorBrush();
                solidColorBrush.Color = m_TextColor;
                rcColorText.Fill = solidColorBrush;
            }
            catch (Exception)
            {
                tbTextColorValue.Style = m_TextBoxStyleRed;
            }
        }
        /// <summary>
        /// Handles the item color value changed event
        /// </summary>
		private void tbItemColorValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same validation as the background colour; on failure the box turns red and
                // m_ItemColor keeps the last valid value.
                m_ItemColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(tbItemColorValue.Text);
                tbItemColorValue.Style = m_TextBoxStyle;

                SolidColorBrush solidColorBrush = new SolidColorBrush();
                solidColorBrush.Color = m_ItemColor;
                rcItemColor.Fill = solidColorBrush;
            }
            catch (Exception)
            {
                tbItemColorValue.Style = m_TextBoxStyleRed;
            }
		}
        /// <summary>
        /// Handles the category color value changed event
        /// </summary>
		private void tbCategoryColorValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same validation as the background colour, applied to the category colour.
                m_CategoryColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(tbCategoryColorValue.Text);
                tbCategoryColorValue.Style = m_TextBoxStyle;

                SolidColorBrush solidColorBrush = new SolidColorBrush();
                solidColorBrush.Color = m_CategoryColor;
                rcCategoryColor.Fill = solidColorBrush;
            }
            catch (Exception)
            {
                tbCategoryColorValue.Style = m_TextBoxStyleRed;
            }
        }

        /// <summary>
        /// Handles the key down event on a general color text box
        /// </summary>
		private void tbColorGeneral_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Tab commit a colour in the same way that losing focus does.
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                CheckColorValue(sender);
            }
        }
        /// <summary>
        /// Handles the lost focus event on a general color text box
        /// </summary>
		private void tbColorGeneral_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckColorValue(sender);
        }

        /// <summary>
        /// Checks and restore, if necessary, the general value for a general text box
        /// </summary>
        private void CheckColorValue(object sender)
        {
            if ((sender != null) && (sender.GetType() == typeof(TextBox)))
            {
                var tbCheckBox = sender as TextBox;
                try
                {
                    // Parses only to test the text, and the result is discarded. When the text is
                    // valid, the TextChanged handler has already stored the colour.
                    Color newColorValue = (Color)System.Windows.Media.ColorConverter.ConvertFromString(tbCheckBox.Text);
                }
                catch (Exception)
                {
                    if (sender == tbItemColorValue)
                    {
                        // Reverts to the last valid colour. For example, "#GG0000" is replaced by
                        // the stored value in #AARRGGBB form.
                        tbItemColorValue.Text = m_ItemColor.ToString();
                    }
                    else
                    {
                        if (sender == tbCategoryColorValue)
                        {
                            tbCategoryColorValue.Text = m_CategoryColor.ToString();
                        }
                        else
                        {
                            if (sender == tbTextColorValue)
                            {
                                tbTextColorValue.Text = m_TextColor.ToString();
                            }
                            else
                            {
                                if (sender == tbBackColorValue)
                                {
                                    tbBackColorValue.Text = m_BackgroundColor.ToString();
                                }
                            }
                        }
                    }
		    }
		}
        }
        /// <summary>
        /// Handles the ok button click event
        /// </summary>
		private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool bChanged = false;
                // Each field is compared with SettingsData, and only differing values are copied
                // back. bChanged records whether any value differs. Doubles are compared exactly.
                if (m_SettingsData.PaletteItemOpacity != m_dItemOpacity)
                {
                    m_SettingsData.PaletteItemOpacity = m_dItemOpacity;
                    bChanged = true;
                }
                if (m_SettingsData.PaletteCategoryOpacity != m_dCategoryOpacity)
                {
                    m_SettingsData.PaletteCategoryOpacity = m_dCategoryOpacity;
                    bChanged = true;
                }
                if (m_SettingsData.PaletteTitleBarOpacity != m_dTitleBarOpacity)
                {
                    m_SettingsData.PaletteTitleBarOpacity = m_dTitleBarOpacity;
                    bChanged = true;
                }
                if (m_SettingsData.Opacity != m_dOpacity)
                {
                    m_SettingsData.Opacity = m_dOpacity;
                    bChanged = true;
                }
                // Colours are compared as strings. If SettingsData holds "Red", the field's
                // "#FFFF0000" counts as a change even though the colour is the same, and the hex
                // form is what gets saved.
                if (m_SettingsData.BkgColor != m_BackgroundColor.ToString())
                {
                    m_SettingsData.BkgColor = m_BackgroundColor.ToString();
                    bChanged = true;
                }
                if (m_SettingsData.TextColor != m_TextColor.ToString())
                {
                    m_SettingsData.TextColor = m_TextColor.ToString();
                    bChanged = true;
                }
                if (m_SettingsData.PaletteItemBkgColor != m_ItemColor.ToString())
                {
                    m_SettingsData.PaletteItemBkgColor = m_ItemColor.ToString();
                    bChanged = true;
                }
                if (m_SettingsData.PaletteCategoryBkgColor != m_CategoryColor.ToString())
                {
                    m_SettingsData.PaletteCategoryBkgColor = m_CategoryColor.ToString();
                    bChanged = true;
                }
                if (m_SettingsData.PaletteItemWidth != m_dItemWidth)
                {
                    m_SettingsData.PaletteItemWidth = m_dItemWidth;
                    bChanged = true;
                }
                if (m_SettingsData.PaletteItemHeight != m_dItemHeight)
                {
                    m_SettingsData.PaletteItemHeight = m_dItemHeight;
                    bChanged = true;
                }
                if (m_SettingsData.PaletteCategoryWidth != m_dCategoryWidth)
                {
                    m_SettingsData.PaletteCategoryWidth = m_dCategoryWidth;
                    bChanged = true;
                }
                if (m_SettingsData.PaletteCategoryHeight != m_dCategoryHeight)
                {
                    m_SettingsData.PaletteCategoryHeight = m_dCategoryHeight;
                    bChanged = true;
                }
                if (m_SettingsData.PaletteItemColumns != m_nNoColumns)
                {
                    m_SettingsData.PaletteItemColumns = m_nNoColumns;
                    bChanged = true;                    
                }

                // With nothing changed, no file is written and the caller gets false, the same
                // result as Cancel.
                if (bChanged)
                {
                    // Serialize runs before DialogResult is set. If it throws, the catch reports
                    // the error and keeps the dialog open, while SettingsData already holds the new values.
                    m_SettingsData.Serialize(m_strXmlPath);
                    this.DialogResult = true;
                }
                else
                {
                    this.DialogResult = false;
                }
                // Close follows DialogResult for the case where the window was not shown modally;
                // for a modal dialog, setting DialogResult has already closed it.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Handles the cancel button click event
        /// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the working fields hold the edits, so closing here leaves SettingsData and
                // the file unchanged.
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Handles the key up event on the settings window
        /// </summary>
		private void wSettings_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape on key release cancels, exactly like the Cancel button.
            if (e.Key == Key.Escape)
            {
                try
                {
                    this.DialogResult = false;
                    this.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Target path for Serialize on OK, set by both constructors.
        /// </summary>
        string m_strXmlPath = "";
        /// <summary>
        /// These initial values matter only if InitializeControls fails before copying from
        /// SettingsData, since its exception is reported, OK is disabled and the window still opens.
        /// </summary>
        double m_dOpacity = 0.05;
        double m_dItemOpacity = 0.2;
        double m_dCategoryOpacity = 0.3;
        double m_dTitleBarOpacity = 1;
        double m_dItemWidth = 50;
        double m_dItemHeight = 50;
        double m_dCategoryWidth = 35;
        double m_dCategoryHeight = 35;
        /// <summary>
        /// Valid range 1 to 4, enforced only by the text box handlers.
        /// </summary>
        int m_nNoColumns = 2;
        /// <summary>
        /// The caller's settings object; btnOk_Click overwrites its properties.
        /// </summary>
        SettingsData m_SettingsData;
        /// <summary>
        /// Used both as the base name of the prompts file and as the first argument to every
        /// ReadPrompt call.
        /// </summary>
        string m_sPromptsXML = "UXPrompts";
        /// <summary>
        /// These colours are default(Color), transparent black, until InitializeControls parses the
        /// stored strings.
        /// </summary>
        Color m_TextColor;
        Color m_BackgroundColor;
        Color m_ItemColor;
        Color m_CategoryColor;
        /// <summary>
        /// Normal and red-border text box styles, fetched in InitializeControls. They stay null if
        /// that lookup throws.
        /// </summary>
        Style m_TextBoxStyle;
        Style m_TextBoxStyleRed;
    }
}
