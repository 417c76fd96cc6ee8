using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ManagementTools.AutocorrectControl.Common;

namespace ManagementTools;

/// <summary>
/// Interaction logic for MTMessageBox.xaml
/// </summary>
public partial class MTMessageBox : Window
{
#pragma warning disable CA1416
    /// <summary>
    /// Static, so every open box shares one result; only the five-argument Show returns it, and it
    /// resets it to None before showing, so a box closed by the X or Escape returns None.
    /// </summary>
    private static MessageBoxResult result = MessageBoxResult.OK;

    #region PropertiesForPromps

    /// <summary>
    /// Keys looked up in the prompt database; the localized text is loaded into the fields below
    /// when the box is built.
    /// </summary>
    private readonly string IDS_OK = "IDS_OK";
    private readonly string IDS_CANCEL = "IDS_CANCEL";
    private readonly string IDS_YES = "IDS_YES";
    private readonly string IDS_NO = "IDS_NO";
    private string textOk = string.Empty;
    private string textCancel = string.Empty;
    private string textYes = string.Empty;
    private string textNo = string.Empty;

    #endregion

    #region Initialization

    private MTMessageBox()
    {
        InitializeComponent();
        InitializePrompts();
    }

    /// <summary>
    /// Runs on every construction, so each box opened costs four prompt lookups.
    /// </summary>
    private void InitializePrompts()
    {
        //get the text for the prompt from the database.
        textOk = OleDbReader.ReadPrompt(IDS_OK, OleDbReader.PromptClass.MTApplications);
        textCancel = OleDbReader.ReadPrompt(IDS_CANCEL, OleDbReader.PromptClass.MTApplications);
        textYes = OleDbReader.ReadPrompt(IDS_YES, OleDbReader.PromptClass.MTApplications);
        textNo = OleDbReader.ReadPrompt(IDS_NO, OleDbReader.PromptClass.MTApplications);
    }

    /// <summary>
    /// converts bitmap data into a bitmapSource to be used to create image
    /// </summary>
    /// <param name="bmp"></param>
    /// <returns></returns>
    private System.Windows.Media.Imaging.BitmapSource convertBitmapToBitmapSource(System.Drawing.Bitmap bmp)
    {
        //Local variables declarations.
        IntPtr hBitmap = bmp.GetHbitmap();
        System.Windows.Media.Imaging.BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap
            (
                hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()
            );
        //The GDI bitmap is a copy that the bitmap source no longer needs
        MTInfoBaloon.DeleteObject(hBitmap);
        //Return
        return bitmapSource;
    }
    #endregion

    /// <summary>
    /// Sets icon from switch statement
    /// </summary>
    /// <param name="image"></param>
    private void SetIcon(MessageBoxImage image)
    {
        // Icons map to the System.Drawing system icons; Information and any value without its own
        // case, including None, fall to the default, so the icon slot is never left empty.
        switch (image)
        {
            case MessageBoxImage.Error:
                IconMsgBox.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Error.ToBitmap());
                break;
            case MessageBoxImage.Warning:
                IconMsgBox.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Exclamation.ToBitmap());
                break;
            case MessageBoxImage.Question:
                IconMsgBox.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Question.ToBitmap());
                break;
            case MessageBoxImage.Asterisk:
                IconMsgBox.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Asterisk.ToBitmap());
                break;
            default:
                IconMsgBox.Source = convertBitmapToBitmapSource(System.Drawing.SystemIcons.Information.ToBitmap());
                break;
        }
    }

    #region button creaters and click events
    /// <summary>
    /// adds ok button
    /// </summary>
    private void AddOkButton()
    {
        // Buttons are built in code rather than XAML so SetButtons can choose the set; each one is
        // 100 wide with 10 on each side, so three buttons need 360.
        Button button = new Button 
        {
            Content = textOk,
            Width = 100,
            Margin = new Thickness(10, 0, 10, 0)
        };

        // Each click handler stores its result before closing, because ShowDialog returns only
        // after Close and Show then reads the static result.
        button.Click += bnOk_Click;

        ButtonCapsule.Children.Add(button);
    }

    /// <summary>
    /// ok click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bnOk_Click(object sender, RoutedEventArgs e)
    {
        // Set before Close so the value is in place when ShowDialog returns in Show.
        result = MessageBoxResult.OK;

        this.Close();
        // Marked handled so the click does not bubble on to the window's other handlers.
        e.Handled = true;
    }

    /// <summary>
    /// adds cancel button
    /// </summary>
    private void AddCancelButton()
    {
        Button button = new Button
        {
            Content = textCancel,
            Width = 100,
            Margin = new Thickness(10, 0, 10, 0)
        };

        button.Click += bnCancel_Click;

        ButtonCapsule.Children.Add(button);
    }

    /// <summary>
    /// cancel click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bnCancel_Click(object sender, RoutedEventArgs e)
    {
        //button result
        result = MessageBoxResult.Cancel;

        // Close ends the ShowDialog call made in Show.
        this.Close();

        e.Handled = true;
    }

    /// <summary>
    /// adds yes button
    /// </summary>
    private void AddYesButton()
    {
        Button button = new Button
        {
            Content = textYes,
            Width = 100,
            Margin = new Thickness(10, 0, 10, 0)
        };

        button.Click += bnYes_Click;

        ButtonCapsule.Children.Add(button);
    }

    /// <summary>
    /// yes click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bnYes_Click(object sender, RoutedEventArgs e)
    {
        // Set before Close for the same reason as in the OK handler.
        result = MessageBoxResult.Yes;

        this.Close();

        e.Handled = true;
    }

    /// <summary>
    /// adds no button
    /// </summary>
    private void AddNoButton()
    {
        Button button = new Button
        {
            Content = textNo,
            Width = 100,
            Margin = new Thickness(10, 0, 10, 0)
        };

        button.Click += bnNo_Click;

        ButtonCapsule.Children.Add(button);
    }

    /// <summary>
    /// no click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bnNo_Click(object sender, RoutedEventArgs e)
    {
        // Set before Close for the same reason as in the OK handler.
        result = MessageBoxResult.No;

        this.Close();

        e.Handled = true;
    }
    #endregion

    /// <summary>
    /// sets buttons baseed off of switch statement
    /// </summary>
    /// <param name="button"></param>
    private void SetButtons(MessageBoxButton button)
    {
        // Buttons are added left to right in this order; any value without its own case shows a
        // single OK.
        switch (button)
        {
            // Each case appends to ButtonCapsule, so calling SetButtons twice on one box would
            // duplicate buttons.
            case MessageBoxButton.OK:
                AddOkButton();
                break;
            case MessageBoxButton.OKCancel:
                AddOkButton();
                AddCancelButton();
                break;
            case MessageBoxButton.YesNo:
                AddYesButton();
                AddNoButton();
                break;
            case MessageBoxButton.YesNoCancel:
                AddYesButton();
                AddNoButton();
                AddCancelButton();
                break;
            default:
                AddOkButton();
                break;
        }
    }

    #region show methods
    /// <summary>
    /// Show only OK button and no message and no title
    /// </summary>
    /// <returns></returns>
    public static MessageBoxResult Show()
    {
        //instantiate object with parameters
        MTMessageBox messageBox = new MTMessageBox
        {
            Owner = Application.Current.MainWindow,
            LblMsgBox = {Text = string.Empty},
            Title = string.Empty,
        };

        //set buttons to OK
        messageBox.SetButtons(MessageBoxButton.OK);

        //show dialog
        messageBox.ShowDialog();

        //return OK since its the only option
        return MessageBoxResult.OK;
    }

    /// <summary>
    /// Show only OK and message but no title
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public static MessageBoxResult Show(string message)
    {
        //instantiate object with parameters
        MTMessageBox messageBox = new MTMessageBox
        {
            Owner = Application.Current.MainWindow,
            LblMsgBox = { Text = message },
            Title = string.Empty,
        };

        //set buttons to OK
        messageBox.SetButtons(MessageBoxButton.OK);

        //show dialog
        messageBox.ShowDialog();

        //return OK since its the only option
        return MessageBoxResult.OK;
    }

    /// <summary>
    /// Show message box with message and title (only OK button)
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    /// <returns></returns>
    public static MessageBoxResult Show(string message, string title)
    {
        //instantiate object with parameters
        MTMessageBox messageBox = new MTMessageBox
        {
            Owner = Application.Current.MainWindow,
            LblMsgBox = { Text = message },
            Title = title,
        };

        //set buttons to OK
        messageBox.SetButtons(MessageBoxButton.OK);

        //show dialog
        messageBox.ShowDialog();

        //return OK since its the only option
        return MessageBoxResult.OK;
    }

    /// <summary>
    /// Choose what icon you want to display
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    /// <param name="icon"></param>
    /// <returns></returns>
    public static MessageBoxResult Show(string message, string title, MessageBoxImage icon)
    {
        //instantiate object with parameters
        MTMessageBox messageBox = new MTMessageBox
        {
            Owner = Application.Current.MainWindow,
            LblMsgBox = { Text = message },
            Title = title,
        };

        //set icon
        messageBox.SetIcon(icon);

        //set buttons to OK
        messageBox.SetButtons(MessageBoxButton.OK);

        //show dialog
        messageBox.ShowDialog();

        //return OK since its the only option
        return MessageBoxResult.OK;
    }

    /// <summary>
    /// Choose what message box button configuration you want to display
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    /// <param name="icon"></param>
    /// <returns></returns>
    public static MessageBoxResult Show(string message, string title, MessageBoxImage icon, MessageBoxButton button)
    {
        //instantiate object with parameters
        MTMessageBox messageBox = new MTMessageBox
        {
            Owner = Application.Current.MainWindow,
            LblMsgBox = { Text = message },
            Title = title,
        };

        //set icon
        messageBox.SetIcon(icon);

        //set buttons
        messageBox.SetButtons(button);

        //clear any result left by an earlier box
        result = MessageBoxResult.None;

        //show dialog
        messageBox.ShowDialog();

        //return result
        return result;
    }

    #endregion

    #region Mouse events

    /// <summary>
    /// window loaded
    /// finds the template controls for clicking, hovering etc
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
        //get X button close and attach to control handler
        Button closeButton = Template.FindName("BnClose", this) as Button;
        // The close button lives in the window template and may be absent, so it is wired only
        // when found.
        if (closeButton != null)
        {
            closeButton.Click += CloseClick;
        }

        //title bar drag
        Border dummyTitlebar = Template.FindName("DummyTitleBar", this) as Border;
        // With WindowStyle None there is no system title bar, so dragging must be wired by hand to
        // this template part.
        if (dummyTitlebar != null)
        {
            dummyTitlebar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(TitleBarDrag);
        }
    }

    /// <summary>
    /// Dummy title bar drag handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TitleBarDrag(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // DragMove throws unless the left mouse button is down, which holds because only
        // MouseLeftButtonDown calls this.
        this.DragMove();
    }

    /// <summary>
    /// closes window (window X)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CloseClick(object sender, RoutedEventArgs e)
    {
        // Closing here leaves result unchanged, so the five-argument Show returns the last stored
        // value.
        this.Close();
    }

    /// <summary>
    /// escape button click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void KeyUpFired(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Escape closes without setting result, just like the X button.
        if (e.Key == System.Windows.Input.Key.Escape)
        {
            this.Close();
        }
        // Every key release is marked handled, not just Escape.
        e.Handled = true;
    }
    #endregion
#pragma warning restore CA1416
}
