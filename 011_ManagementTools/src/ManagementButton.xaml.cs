/*
 * Defines a reusable button-like user control whose icon, hover icon, title, main text and tooltip
 * are dependency properties that can be set or bound from markup, and which dims itself while
 * disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ManagementTools
{
    public partial class AstManagementButton : UserControl
    {
        /// <summary>
        /// No metadata is given for either icon property, so both default to null until set.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("AstMngBnIconSource", typeof(ImageSource), typeof(AstManagementButton));
        public static readonly DependencyProperty IconHoverProperty = DependencyProperty.Register("AstMngBnHoverIconSource", typeof(ImageSource), typeof(AstManagementButton));
        /// <summary>
        /// Styles and bindings must use the registered name, not the wrapper property name; each
        /// text property shows a placeholder string until it is set.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("AstMngBnTextTitle", typeof(string), typeof(AstManagementButton),
                                                                                                 new PropertyMetadata("Title Text"));

        public static readonly DependencyProperty MainTextProperty = DependencyProperty.Register("AstMngBnTextMain", typeof(string), typeof(AstManagementButton),
                                                                                                new PropertyMetadata("Main Text"));

        public static readonly DependencyProperty TooltipTextProperty = DependencyProperty.Register("AstMngBnTextTooltip", typeof(string), typeof(AstManagementButton),
                                                                                                    new PropertyMetadata("Tooltip Text"));

        /// <summary>
        /// Wrappers only forward to GetValue and SetValue, so the dependency property value is the
        /// single source.
        /// </summary>
        public ImageSource ButtonIconSource { get => (ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public ImageSource ButtonHoverIconSource { get => (ImageSource)GetValue(IconHoverProperty); set => SetValue(IconHoverProperty, value); }
        public string ButtonTextTitle { get => (string)GetValue(TitleTextProperty); set => SetValue(TitleTextProperty, value); }
        public string ButtonTextMain { get => (string)GetValue(MainTextProperty); set => SetValue(MainTextProperty, value); }
        public string ButtonTextTooltip { get => (string)GetValue(TooltipTextProperty); set => SetValue(TooltipTextProperty, value); }

        public AstManagementButton()
        {
            InitializeComponent();
        }

        private void EnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the current IsEnabled rather than the event arguments; disabled sets 0.3
            // opacity on the whole control, and enabled restores full 1.0.
            if (!IsEnabled)
                Opacity = 0.3;
            else
                Opacity = 1.0;
        }
    }
}
