using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ManagementTools.BaseControls
{
    /// <summary>
    /// Title bar of the borderless windows: shows Title and drags the window given as MainContent.
    /// </summary>
    public class MTTitleBar : UserControl
    {
        public static readonly DependencyProperty MainContentProperty =
            DependencyProperty.Register("MainContent", typeof(Window), typeof(MTTitleBar));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(MTTitleBar));

        public Window MainContent
        {
            get { return (Window)GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public MTTitleBar()
        {
            TextBlock text = new TextBlock { Margin = new Thickness(8, 4, 8, 4), FontWeight = FontWeights.Bold };
            text.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
            text.SetResourceReference(TextBlock.ForegroundProperty, "WindowForegroundBrush");
            Content = text;
            VerticalAlignment = VerticalAlignment.Top;
            MouseLeftButtonDown += (s, e) => MainContent?.DragMove();
        }
    }
}
