/*
 * An empty WPF user control; its constructor does no initialization.
 */
using System.Windows.Controls;

namespace AsToFabtrol
{
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
        }
    }
}
