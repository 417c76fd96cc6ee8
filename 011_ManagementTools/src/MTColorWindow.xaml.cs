/*
 * Implements a color picker control that offers 255 indexed colors, a true-color bitmap picker and
 * a brightness slider. The constructor builds a lookup table mapping each index to RGB, tints
 * every palette button from it and resets state. Picking a pixel stores it in currentColor and
 * refreshes the display through UpdateColor. UpdateColor and the slider handler both call
 * UpdateAci, which finds the nearest index by scanning every table entry. AciChosen and HasChanged
 * carry the result; clicking an index button or either special button also closes the hosting
 * Popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for windows color initiation
    /// </summary>
    public partial class MTColorWindow : UserControl
    {
        #region Private Member Variables
        /// <summary>
        /// Prompt keys passed to OleDbReader.ReadPrompt in InitializePrompts; some key strings
        /// differ from their field names, as with IDS_BLUE and IDS_GREEN.
        /// </summary>
        private string IDS_ACI = "IDS_ACI";
        private string IDS_ACI_VAL = "IDS_ACI_VAL";
        private string IDS_BLUE = "IDS_BLUE_VALUE";
        private string IDS_BYBLOCK = "IDS_BYBLOCK";
        private string IDS_BYLAYER = "IDS_BYLAYER";
        private string IDS_C_ACI = "IDS_C_ACI";
        private string IDS_C_COLOR = "IDS_C_COLOR";
        private string IDS_COLOR = "IDS_COLOR";
        private string IDS_GREEN = "IDS_GREEN_VALUE";
        private string IDS_INDEX = "IDS_INDEX";
        private string IDS_LUMINANCE = "IDS_LUMINANCE";
        private string IDS_RED = "IDS_RED_VALUE";
        private string IDS_RGB = "IDS_RGB";
        private string IDS_TAB_INDEX = "IDS_TAB_INDEX";
        private string IDS_TAB_TRUE = "IDS_TAB_TRUE";

        /// <summary>
        /// The true color last picked from the bitmap or set through the Color property; the
        /// brightness slider derives shades from it but never changes it.
        /// </summary>
        private System.Windows.Media.Color currentColor;
        /// <summary>
        /// Result exposed by AciChosen: 1 to 255 for a palette or nearest-match index, 0 after the
        /// ByBlock button, 256 after the ByLayer button.
        /// </summary>
        private int AciValueChosen;

        #endregion

        #region Rgb Data
        /// <summary>
        /// One 8-bit-per-channel color, returned by ConvertAciToRGB and stored in AciRgbValues.
        /// </summary>
        public struct RgbData
        {
            public Byte red;
            public Byte green;
            public Byte blue;
        }
        #endregion
        #region Initialize Sets
        /// <summary>
        /// Seeded with a black entry at position 0 so that, once the constructor appends indexes 1
        /// to 255, the list position equals the color index.
        /// </summary>
        private List<RgbData> AciRgbValues = new List<RgbData>(256) { new RgbData() { red = 0, green = 0, blue = 0 } };
        private Boolean _hideBlockAndLayerButtons;
        /// <summary>
        /// Loads every label and tab header text by key from the MTAcadControls prompt class; it
        /// needs InitializeComponent to have created the named elements first.
        /// </summary>
        private void InitializePrompts()
        {
            TabColorIndex.Header = OleDbReader.ReadPrompt(IDS_TAB_INDEX, OleDbReader.PromptClass.MTAcadControls);
            TabTrue.Header = OleDbReader.ReadPrompt(IDS_TAB_TRUE, OleDbReader.PromptClass.MTAcadControls); 
            TextAci.Text = OleDbReader.ReadPrompt(IDS_ACI,OleDbReader.PromptClass.MTAcadControls);
            TextIndex.Text = OleDbReader.ReadPrompt(IDS_INDEX, OleDbReader.PromptClass.MTAcadControls);
            TextRGB.Text = OleDbReader.ReadPrompt(IDS_RGB, OleDbReader.PromptClass.MTAcadControls);
            TextSelectedColor.Text = OleDbReader.ReadPrompt(IDS_COLOR, OleDbReader.PromptClass.MTAcadControls);
            TextBlock.Content = OleDbReader.ReadPrompt(IDS_BYBLOCK, OleDbReader.PromptClass.MTAcadControls);
            TextLayer.Content = OleDbReader.ReadPrompt(IDS_BYLAYER, OleDbReader.PromptClass.MTAcadControls);

            TextCurrentColor.Text = OleDbReader.ReadPrompt(IDS_C_COLOR, OleDbReader.PromptClass.MTAcadControls);
            TextCurrentAci.Text = OleDbReader.ReadPrompt(IDS_C_ACI, OleDbReader.PromptClass.MTAcadControls);
            TextRed.Text = OleDbReader.ReadPrompt(IDS_RED, OleDbReader.PromptClass.MTAcadControls);
            TextGreen.Text = OleDbReader.ReadPrompt(IDS_GREEN, OleDbReader.PromptClass.MTAcadControls);
            TextBlue.Text = OleDbReader.ReadPrompt(IDS_BLUE, OleDbReader.PromptClass.MTAcadControls);
            TextLuminance.Text = OleDbReader.ReadPrompt(IDS_LUMINANCE, OleDbReader.PromptClass.MTAcadControls);

            // TextAci was already set from IDS_ACI above; this second assignment wins.
            TextAci.Text = OleDbReader.ReadPrompt(IDS_ACI_VAL, OleDbReader.PromptClass.MTAcadControls);
            TextAciTrue.Text = OleDbReader.ReadPrompt(IDS_ACI_VAL, OleDbReader.PromptClass.MTAcadControls);
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Read-only; the value is written by the click handlers and by UpdateAci.
        /// </summary>
        public int AciChosen
        {
            get
            {
                return AciValueChosen;
            }
        }

        /// <summary>
        /// Set to true by any pick or slider move and reset to false each time the control becomes
        /// visible, so it reports changes made during the current showing only.
        /// </summary>
        public Boolean HasChanged { get; set; }

        /// <summary>
        /// Write-only; assigning a color immediately refreshes the swatches, slider gradient,
        /// channel texts and nearest index.
        /// </summary>
        public Color Color
        {
            set
            {
                this.currentColor = value;
                this.UpdateColor();
            }
        }
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the two buttons' layout space, so the rest of the
        /// control does not shift.
        /// </summary>
        public bool HideBlockAndLayerButtons
        {
            get
            {
                return _hideBlockAndLayerButtons;
            }
            set
            {
                _hideBlockAndLayerButtons = value;
                if (_hideBlockAndLayerButtons == true)
                {
                    this.TextBlock.Visibility = Visibility.Hidden;
                    this.TextLayer.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.TextBlock.Visibility = Visibility.Visible;
                    this.TextLayer.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
        #region Constructor
        public MTColorWindow()
        {
            this.InitializeComponent();
            InitializePrompts();
            // The slider is put at its neutral midpoint before the table exists, so later
            // UpdateColor calls take its direct UpdateAci branch.
            BrightnessSlider.Value = .5;
            // Appends indexes 1 to 255 after the seeded black entry, giving a 256-entry table.
            for (Int16 index = 1; index < 256; index++)
            {
                AciRgbValues.Add(ConvertAciToRGB(index));
            }

            // Each button's Content must be a number from 0 to 255, since it is used directly as a
            // table position.
            foreach (StackPanel stackPanel in RowPanelCapsule.Children)
            {
                foreach (Button button in stackPanel.Children)
                {
                    RgbData rgbData = AciRgbValues[Convert.ToInt16(button.Content)];
                    button.Background = new SolidColorBrush(Color.FromRgb(rgbData.red, rgbData.green, rgbData.blue));
                }
            }

            UpdateColor();

            // Reopening the control clears HasChanged through this handler.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(MTColorWindow_IsVisibleChanged);
            HasChanged = false;
        }
        void MTColorWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                this.HasChanged = false;
            }
        }
        #endregion
        #region Methods to convert AciRGB
        /// <summary>
        /// Indexes 1 to 9 and 250 to 255 are fixed colors; every other index is computed from its
        /// tens and units digits, and the Byte casts truncate any fraction.
        /// </summary>
        public static RgbData ConvertAciToRGB(int aci)
        {
            float hue = 0;
            float hueMod;
            float rbLuminance = 0.0f;
            float rgLuminance = 0.0f;
            float raw_red = 0;
            float raw_green = 0;
            float raw_blue = hue;

            switch (aci)
            {
                case 1:
                    Color colorRed = Colors.Red;
                    return new RgbData { red = colorRed.R, green = colorRed.G, blue = colorRed.B };
                case 2:
                    Color colorYellow = Colors.Yellow;
                    return new RgbData { red = colorYellow.R, green = colorYellow.G, blue = colorYellow.B };
                case 3:
                    Color colorGreen = Colors.Green;
                    return new RgbData { red = colorGreen.R, green = colorGreen.G, blue = colorGreen.B };
                case 4:
                    Color colorCyan = Colors.Cyan;
                    return new RgbData { red = colorCyan.R, green = colorCyan.G, blue = colorCyan.B };
                case 5:
                    Color colorBlue = Colors.Blue;
                    return new RgbData { red = colorBlue.R, green = colorBlue.G, blue = colorBlue.B };
                case 6:
                    Color colorMagenta = Colors.Magenta;
                    return new RgbData { red = colorMagenta.R, green = colorMagenta.G, blue = colorMagenta.B };
                case 7:
                    Color colorWhite = Colors.White;
                    return new RgbData { red = colorWhite.R, green = colorWhite.G, blue = colorWhite.B };
                case 8:
                    return new RgbData { red = 65, green = 65, blue = 65 };
                case 9:
                    return new RgbData { red = 128, green = 128, blue = 128 };
                case 250:
                    return new RgbData { red = 51, green = 51, blue = 51 };
                case 251:
                    return new RgbData { red = 80, green = 80, blue = 80 };
                case 252:
                    return new RgbData { red = 105, green = 105, blue = 105 };
                case 253:
                    return new RgbData { red = 130, green = 130, blue = 130 };
                case 254:
                    return new RgbData { red = 190, green = 190, blue = 190 };
                case 255:
                    Color colorWhiteExpanded = Colors.White;
                    return new RgbData { red = colorWhiteExpanded.R, green = colorWhiteExpanded.G, blue = colorWhiteExpanded.B };
                default:
                    // The units digit picks the shade and the rest picks the hue: 1.5 degrees per
                    // index step, so 10 to 19 give hue 0 and 240 to 249 give hue 345.
                    hueMod = aci % 10;
                    hue = 1.5f * (aci - hueMod - 10);
                    // Even indexes keep full saturation (factor 1.0); odd ones move each channel
                    // halfway toward the strongest channel, a paler tint.
                    if (aci % 2 != 0 )
                    {
                        rgLuminance = 0.5f;
                    }
                    else
                    {
                        rgLuminance = 1.0f;
                    }
                    // Units digits 0 and 1 are brightest (1.0) and each following pair is darker,
                    // down to 0.3 for 8 and 9.
                    if (hueMod == 0 || hueMod == 1)
                    {
                        rbLuminance = 1.0f;
                    }
                    else if (hueMod == 2 || hueMod == 3)
                    {
                        rbLuminance = 0.8f;
                    }
                    else if (hueMod == 4 || hueMod == 5)
                    {
                        rbLuminance = 0.6f;
                    }
                    else if (hueMod == 6 || hueMod == 7)
                    {
                        rbLuminance = 0.5f;
                    }
                    else if (hueMod == 8 || hueMod == 9)
                    {
                        rbLuminance = 0.3f;
                    }
                    // Piecewise hue ramp: one channel falls and the next rises across each
                    // 120-degree sector, and values above 1 are clamped just below.
                    if (hue <= 120)
                    {
                        raw_red = (120 - hue) / 60;
                        raw_green = hue / 60;
                        raw_blue = 0;
                    }
                    else if (hue > 120 && hue <= 240)
                    {
                        raw_red = 0;
                        raw_green = (240 - hue) / 60;
                        raw_blue = (hue - 120) / 60;
                    }
                    else if (hue > 240 && hue <= 360)
                    {
                        raw_red = (hue - 240) / 60;
                        raw_green = 0;
                        raw_blue = (360 - hue) / 60;
                    }

                    raw_red = Math.Min(raw_red, 1);
                    raw_green = Math.Min(raw_green, 1);
                    raw_blue = Math.Min(raw_blue, 1);

                    // The largest clamped channel; after the three clamps it is 1 for every
                    // computed hue.
                    float saturation = Math.Max(raw_red, Math.Max(raw_green, raw_blue));

                    // Worked example, index 11: hue 0, red 1, green 0, blue 0, factors 0.5 and
                    // 1.0, so red = 255 and green = blue = (1 - 0.5) * 255 = 127.5, stored as 127.
                    // Index 10 gives pure red 255, 0, 0.
                    raw_red = (saturation - rgLuminance * (saturation - raw_red)) * rbLuminance * 255;
                    raw_green = (saturation - rgLuminance * (saturation - raw_green)) * rbLuminance * 255;
                    raw_blue = (saturation - rgLuminance * (saturation - raw_blue)) * rbLuminance * 255;

                    return new RgbData { red = (Byte)raw_red, green = (Byte)raw_green, blue = (Byte)raw_blue };
            }
        }

        /// <summary>
        /// Brute-force nearest match: each of the 255 indexes is recomputed and scored by the sum
        /// of its channel differences, each scaled to 0..1, so a score runs from 0 to 3.
        /// </summary>
        public static Int32 ConvertRGBToAci(Byte red, Byte green, Byte blue)
        {
            float minError;
            float error = 3.0f;
            Int32 foundAci = 0;

            for (int index = 1; index < 256; index++)
            {
                RgbData rgbColor = ConvertAciToRGB(index);
                minError = Math.Abs(rgbColor.red - red) / 255f + Math.Abs(rgbColor.green - green) / 255f + Math.Abs(rgbColor.blue - blue) / 255f;
                // A strict comparison keeps the lowest index among equal scores; 0 is returned
                // only if no index scores under 3.
                if (minError < error)
                {
                    error = minError;
                    foundAci = index;
                }
            }

            return foundAci;
        }

        #endregion

        /// <summary>
        /// Shows foundColor itself in CurrentColor and the nearest index's exact color in AciColor,
        /// so the user sees how far the match is.
        /// </summary>
        private void UpdateAci(Color foundColor)
        {
            CurrentColor.Background = new SolidColorBrush(foundColor);

            Int32 aciValue = ConvertRGBToAci(foundColor.R, foundColor.G, foundColor.B);

            TextAciValue.Text = aciValue.ToString();

            RgbData rgbColor = ConvertAciToRGB(aciValue);

            AciColor.Background = new SolidColorBrush(Color.FromRgb(rgbColor.red, rgbColor.green, rgbColor.blue));

            AciValueChosen = aciValue;
        }

        /// <summary>
        /// Any exception while refreshing is logged through Utilities.LogException rather than
        /// thrown out of the setter or mouse handlers.
        /// </summary>
        private void UpdateColor()
        {
            try
            {
                // At 0.5 BrightnessSliderValueChanged leaves every channel unchanged, so resetting
                // the slider when routed through it ends in the same UpdateAci result as the
                // direct call.
                if (this.BrightnessSlider.Value != 0.5)
                {
                    this.BrightnessSlider.Value = 0.5;
                }
                else
                {
                    this.UpdateAci(currentColor);
                }

                // Vertical gradient from black at the bottom through the current color to white at
                // the top.
                BrightnessSlider.Background = new LinearGradientBrush()
                {
                    StartPoint = new Point(1, 1),
                    EndPoint = new Point(1, 0),
                    GradientStops = new GradientStopCollection()
                    {
                        new GradientStop(){Color = Colors.Black,Offset = 0},
                        new GradientStop(){Color = this.currentColor,Offset = .5},
                        new GradientStop(){Color = Colors.White,Offset = 1},
                    }
                };

                CurrentColor.Background = new SolidColorBrush(this.currentColor);

                TextRedValue.Text = this.currentColor.R.ToString();
                TextGreenValue.Text = this.currentColor.G.ToString();
                TextBlueValue.Text = this.currentColor.B.ToString();

                // Unlike the slider handler, this shows the unrounded product.
                TextLuminanceValue.Text = (this.BrightnessSlider.Value * 100).ToString();
                TextRGBFormatValue.Text = this.currentColor.ToString();
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);
            }
        }

        /// <summary>
        /// Assumes the control's Parent is a Popup.
        /// </summary>
        private void Close()
        {
            (this.Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
        }


        /// <summary>
        /// The index is parsed from the button's Content, so the label text and the value stored
        /// must agree.
        /// </summary>
        private void ColorButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            EditSelectedColor.Text = button.Content as string;
            AciValueChosen = Convert.ToInt32(button.Content);
            this.HasChanged = true;
            this.Close();
        }

        /// <summary>
        /// Looks up the precomputed table rather than recomputing the color for each hover.
        /// </summary>
        private void ColorButtonMouseOver(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            RgbData rgbData = AciRgbValues[Convert.ToInt16(button.Content)];

            string rgbValues = rgbData.red.ToString() + ", " + rgbData.green.ToString() + ", " + rgbData.blue.ToString();
            TextIndexValue.Text = button.Content as string;
            TextRGBValue.Text = rgbValues;
        }

        private void ColorButtonMouseLeave(object sender, MouseEventArgs e)
        {
            TextIndexValue.Text = string.Empty;
            TextRGBValue.Text = string.Empty;
        }

        /// <summary>
        /// Copies the single pixel under the pointer into four bytes with a stride of 4 and reads
        /// them as blue, green, red, ignoring the fourth byte.
        /// </summary>
        private void ColorPickerMouseDown(object sender, MouseButtonEventArgs e)
        {
            CroppedBitmap croppedBitmap = new CroppedBitmap(((sender as Image).Source as BitmapSource), new Int32Rect((int)Mouse.GetPosition(e.Source as Image).X, (int)Mouse.GetPosition(e.Source as Image).Y, 1, 1));

            byte[] pixels = new byte[4];
            croppedBitmap.CopyPixels(pixels, 4, 0);

            this.currentColor = Color.FromRgb(pixels[2], pixels[1], pixels[0]);

            this.UpdateColor();

            this.HasChanged = true;

            e.Handled = true;
        }

        /// <summary>
        /// Keeps picking while any mouse button is held, so dragging across the image updates the
        /// color continuously.
        /// </summary>
        private void ColorPickerMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed || e.MiddleButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                Image image = e.Source as Image;
                Int32 mouseX = (int)Mouse.GetPosition(e.Source as Image).X;
                Int32 mouseY = (int)Mouse.GetPosition(e.Source as Image).Y;
                // An early return here leaves e.Handled untouched.
                if (mouseX > 174)
                {
                    return;
                }
                CroppedBitmap croppedBitmap = new CroppedBitmap((image.Source as BitmapSource), new Int32Rect(mouseX, mouseY, 1, 1));

                byte[] pixels = new byte[4];
                croppedBitmap.CopyPixels(pixels, 4, 0);

                this.currentColor = Color.FromRgb(pixels[2], pixels[1], pixels[0]);

                this.UpdateColor();
                this.HasChanged = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shades the current color without storing the result: slider values above 0.5 blend each
        /// linear (ScRGB) channel toward 1, values below scale it toward 0; only the nearest-index
        /// display changes.
        /// </summary>
        private void BrightnessSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Color foundColor = Color.FromRgb(currentColor.R, currentColor.G, currentColor.B);

            // Luminance text is the slider value as a whole percent, truncated.
            TextLuminanceValue.Text = ((Int32)(e.NewValue * 100)).ToString();
            float multiplier = (float)e.NewValue;

            float redChannel;
            float greenChannel;
            float blueChannel;
            // Example: at 0.75 a channel moves halfway to white, c + (1 - c) * 0.5; at 0.25 it
            // becomes c * 0.5.
            if (multiplier >= 0.5f)
            {
                redChannel = foundColor.ScR + (1 - foundColor.ScR) * (multiplier - 0.5f) * 2;
                greenChannel = foundColor.ScG + (1 - foundColor.ScG) * (multiplier - 0.5f) * 2;
                blueChannel = foundColor.ScB + (1 - foundColor.ScB) * (multiplier - 0.5f) * 2;
            }
            else
            {
                redChannel = foundColor.ScR * ((multiplier) * 2);
                greenChannel = foundColor.ScG * ((multiplier) * 2);
                blueChannel = foundColor.ScB * ((multiplier) * 2);
            }

            if (e.NewValue == 1.0)
            {
                foundColor = Colors.White;
            }
            if(e.NewValue == 0.0)
            {
                foundColor = Colors.Black;
            }
            // The shaded color is rebuilt with full opacity from the computed channels.
            foundColor = Color.FromScRgb(1, redChannel, greenChannel, blueChannel);
            this.UpdateAci(foundColor);
            this.HasChanged = true;
        }

        /// <summary>
        /// 0 marks the ByBlock choice, outside the 1 to 255 palette range.
        /// </summary>
        private void ByBlockClick(object sender, RoutedEventArgs e)
        {
            AciValueChosen = 0;
            this.HasChanged = true;
            this.Close();
        }

        /// <summary>
        /// 256 marks the ByLayer choice, just beyond the last palette index.
        /// </summary>
        private void ByLayerClick(object sender, RoutedEventArgs e)
        {
            AciValueChosen = 256;
            this.HasChanged = true;
            this.Close();
        }
    }
}
