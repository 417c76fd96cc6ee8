/*
 * Shows a color index on a button, both as a background color and as a name, and keeps a popup
 * color window in step with it. Setting AciColor goes through SetButtonColor, which repaints the
 * button, stores the value, raises AciValueChanged and passes the color to the popup. When the
 * button is unchecked, the popup's pick is applied through the same path. The color names are
 * loaded once, in the constructor.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ManagementTools.AutocorrectControl.Common;

namespace ManagementTools;

public partial class MTAciColorControl : System.Windows.Controls.UserControl
{
    #region Properties
    /// <summary>
    /// Raised on every set, even when the value is unchanged.
    /// </summary>
    public event EventHandler AciValueChanged;
    int aciColor = 0;
    public int AciColor
    {
        get { return aciColor; }
        // The setter never assigns the field itself; SetButtonColor stores it after repainting.
        set { SetButtonColor(value); }
    }
    #endregion

    #region Initialization

    /// <summary>
    /// Each field starts as its prompt key, and InitializePrompts replaces it with the text read
    /// for that key.
    /// </summary>
    string IDS_YELLOW = "IDS_YELLOW";
    string IDS_CYAN = "IDS_CYAN";
    string IDS_MAGENTA = "IDS_MAGENTA";
    string IDS_WHITE = "IDS_WHITE";
    string IDS_BYBLOCK = "IDS_BYBLOCK";
    string IDS_BYLAYER = "IDS_BYLAYER";
    string IDS_RED = "IDS_RED";
    string IDS_GREEN = "IDS_GREEN";
    string IDS_BLUE = "IDS_BLUE";

    private void InitializePrompts()
    {
        //get the text for the prompt from the database.
        IDS_RED = OleDbReader.ReadPrompt(IDS_RED, OleDbReader.PromptClass.MTAcadControls);
        IDS_GREEN = OleDbReader.ReadPrompt(IDS_GREEN, OleDbReader.PromptClass.MTAcadControls);
        IDS_BLUE = OleDbReader.ReadPrompt(IDS_BLUE, OleDbReader.PromptClass.MTAcadControls);
        IDS_YELLOW = OleDbReader.ReadPrompt(IDS_YELLOW, OleDbReader.PromptClass.MTAcadControls);
        IDS_CYAN = OleDbReader.ReadPrompt(IDS_CYAN, OleDbReader.PromptClass.MTAcadControls);
        IDS_MAGENTA = OleDbReader.ReadPrompt(IDS_MAGENTA, OleDbReader.PromptClass.MTAcadControls);
        IDS_WHITE = OleDbReader.ReadPrompt(IDS_WHITE, OleDbReader.PromptClass.MTAcadControls);
        IDS_BYBLOCK = OleDbReader.ReadPrompt(IDS_BYBLOCK, OleDbReader.PromptClass.MTAcadControls);
        IDS_BYLAYER = OleDbReader.ReadPrompt(IDS_BYLAYER, OleDbReader.PromptClass.MTAcadControls);
    }

    public MTAciColorControl()
    {
        this.InitializeComponent();
        // Until this runs, a color name shown on the button would be the raw key.
        InitializePrompts();
    }
    #endregion
    public bool HideBlockAndLayerButtons
    {
        // Passes straight through to the popup window, which holds the value.
        get { return popupColorWindow.HideBlockAndLayerButtons; }
        set 
        {
            popupColorWindow.HideBlockAndLayerButtons = value;
        }
    }

    /// <summary>
    /// changes aci and color
    /// </summary>
    /// <param name="aci"></param>
    private void SetButtonColor(int aci)
    {
        //set color
        if (aci == 0 || aci == 256)
            AciColorButton.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
        else
        {
            // Only indices other than 0 and 256 get here; those two are painted white above.
            MTColorWindow.RgbData cols = MTColorWindow.ConvertAciToRGB(aci);
            AciColorButton.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(cols.red, cols.green, cols.blue));
        }
        //set text (aci to english)
        AciColorButton.Content = GetColorNameFromAci(aci);

        //save setting and raise event
        aciColor = aci;
        // Raised after aciColor is updated, so a handler reading AciColor sees the new value.
        if (AciValueChanged != null)
            AciValueChanged(this, new EventArgs());

        //save selected color for popup if ever opened
        popupColorWindow.Color = (AciColorButton.Background as SolidColorBrush).Color;
    }

    /// <summary>
    /// Converts  aci to english
    /// </summary>
    /// <param name="aci"></param>
    /// <returns></returns>
    private string GetColorNameFromAci(int aci)
    {
        // Indices 1 to 7, 0 and 256 have names; any other number is shown as digits. For example,
        // 3 gives the green text and 42 gives "42".
        switch (aci)
        {
            case 0:
                return IDS_BYBLOCK;
            case 256:
                return IDS_BYLAYER;
            case 1:
                return IDS_RED;
            case 2:
                return IDS_YELLOW;
            case 3:
                return IDS_GREEN;
            case 4:
                return IDS_CYAN;
            case 5:
                return IDS_BLUE;
            case 6:
                return IDS_MAGENTA;
            case 7:
                return IDS_WHITE;
            default:
                return aci.ToString();
        }
    }

    private void AciColorButton_Unchecked(object sender, RoutedEventArgs e)
    {
        // A popup closed without a pick leaves the current color alone.
        if(popupColorWindow.HasChanged)
        {
            // Going through SetButtonColor means AciValueChanged fires here too.
            SetButtonColor(popupColorWindow.AciChosen);
        }
    }

    private void popupColorWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // The popup is only closed while open, so Escape does nothing otherwise.
        if (popup.IsOpen && e.Key == System.Windows.Input.Key.Escape)
        {
            //close on escape key for intuitiveness
            popup.IsOpen = false;
        }
    }
}
