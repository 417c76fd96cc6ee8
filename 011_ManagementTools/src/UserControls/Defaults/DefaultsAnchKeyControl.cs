using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System.Data;
using System.Windows.Controls;

namespace ManagementTools.UserControls.Defaults
{
    /// <summary>
    /// Editor of a default that names an anchor: the value is the key of an anchor standard, picked
    /// from the anchor standards table.
    /// </summary>
    public class DefaultsAnchKeyControl : UserControl
    {
        private readonly ComboBox _anchors = new ComboBox();
        private string _anchorsKey;

        public DefaultsAnchKeyControl(string value)
        {
            _anchorsKey = value;

            string displayColumn, keyColumn;
            DataTable table = AstorBase.Instance.getAnchorsStandard(out displayColumn, out keyColumn);
            if (table != null)
            {
                table.DefaultView.Sort = displayColumn + " ASC";
                _anchors.ItemsSource = table.DefaultView;
                _anchors.DisplayMemberPath = displayColumn;
                _anchors.SelectedValuePath = keyColumn;
                _anchors.SelectedValue = value;
            }
            _anchors.SelectionChanged += Anchors_SelectionChanged;
            this.Content = _anchors;
        }

        public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs args);
        public event PropertyChangedHandler AnchorsKeyChanged;

        private void Anchors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string previousValue = _anchorsKey;
            _anchorsKey = _anchors.SelectedValue as string;
            if (_anchorsKey != null && previousValue != _anchorsKey)
            {
                AnchorsKeyChanged?.Invoke(this, new PropertyChangedEventArgs(_anchorsKey, previousValue, _anchorsKey));
            }
            e.Handled = true;
        }
    }
}
