using System.Windows.Controls;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for MTLineweightControl.xaml
    /// </summary>
    public partial class MTLineweightControl : UserControl
    {
        /// <summary>
        /// Only builds the XAML; this control has no code of its own.
        /// </summary>
        public MTLineweightControl() : base()
        {
            InitializeComponent();
        }
    }
}
