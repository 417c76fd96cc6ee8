/*
 * Shows a message in a small window with a system icon, placed just above a chosen element of the
 * application's main window. SetMaster places the window and stores its position as an offset from
 * the main window's top-left corner, and SetMasterOffset can replace that offset directly.
 * RefreshPosition reapplies the stored offset, so callers must invoke it after the main window
 * moves for the balloon to follow. The icon is chosen once, through the MessageBoxImage
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shell;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for MTInfoBaloon.xaml
    /// </summary>
    public partial class MTInfoBaloon : Window
    {
        double xOffset = 0.0;
        double yOffset = 0.0;
        UIElement masterControl;

        public UIElement Master
        {
            get { return masterControl; }
        }

        public MTInfoBaloon()
        {
            InitializeComponent();
            InitializePrompts();
        }

        public MTInfoBaloon(MessageBoxImage image) : this()
        {
            SetIcon(image);
        }

        private void InitializePrompts()
        {

        }

        public void SetInformation(string data)
        {
            this.TextError.Text = data;
        }

        public void SetMaster(UIElement owner)
        {
            // Owning the balloon by the main window keeps it above that window;
            // TransformToAncestor below requires the element to sit inside the main window's
            // visual tree.
            this.Owner = Application.Current.MainWindow;

            masterControl = owner;

            // Get master position relative to the main window
            var locationFromScreen = masterControl.TransformToAncestor(Application.Current.MainWindow)
                                  .Transform(new Point(0, 0));

            this.Left = locationFromScreen.X + Application.Current.MainWindow.Left;
            // Subtracting the balloon's height puts it above the element, and the +5 makes it
            // overlap by 5 units; e.g. element at Y=40, main Top=100, Height=80 gives Top=65.
            this.Top = locationFromScreen.Y + Application.Current.MainWindow.Top - this.Height + 5;

            // Offsets are relative to the main window so RefreshPosition can reproduce this
            // placement after the main window is moved.
            xOffset = this.Left - Application.Current.MainWindow.Left;
            yOffset = this.Top - Application.Current.MainWindow.Top;
        }

        public void SetMasterOffset(double xOff, double yOff)
        {
            // Shifts the balloon 75 units left and lifts it by its height less 5; e.g. xOff=200,
            // yOff=50, Height=80 gives offsets 125 and -25.
            xOffset = xOff - 75;
            yOffset = yOff - Height + 5;
        }

        public void RefreshPosition()
        {
            Left = Application.Current.MainWindow.Left + xOffset;
            Top = Application.Current.MainWindow.Top + yOffset;
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);

        BitmapSource convertBitmapToBitmapSource(System.Drawing.Bitmap bmp)
        {
            IntPtr hBitmap = bmp.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(
                           hBitmap,
                           IntPtr.Zero,
                           Int32Rect.Empty,
                           BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The GDI handle from GetHbitmap is released in finally so it is freed even if the
                // conversion throws.
                DeleteObject(hBitmap);
            }
        }

        private void SetIcon(MessageBoxImage image)
        {
            // MessageBoxImage values share numbers with their aliases (Hand and Stop equal Error,
            // Exclamation equals Warning, Asterisk equals Information), so those aliases land in
            // these cases too.
            switch (image)
            {
                case MessageBoxImage.Error:
                    ImgStatus.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Error.ToBitmap());
                    break;

                case MessageBoxImage.Warning:
                    ImgStatus.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Exclamation.ToBitmap());
                    break;

                case MessageBoxImage.Question:
                    ImgStatus.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Question.ToBitmap());
                    break;

                case MessageBoxImage.Information:
                    ImgStatus.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Asterisk.ToBitmap());
                    break;

                // None and any other value fall back to the Information icon.
                default:
                    ImgStatus.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Information.ToBitmap());
                    break;
            }
        }
    }
}
