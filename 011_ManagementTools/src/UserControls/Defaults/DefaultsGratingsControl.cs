using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using ManagementTools.Classes;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ManagementTools.UserControls.Defaults
{
    /// <summary>
    /// Editor of a grating default that is not a bar grating: the value is the key of a grating
    /// series, picked by its name. A stored key that is no longer in the database stays listed as
    /// it is.
    /// </summary>
    public class DefaultsGratingsControl : UserControl
    {
        private readonly ComboBox _series = new ComboBox();
        private readonly string _settingsKey;
        private string _gratingString;

        public DefaultsGratingsControl(string settingsKey, string value)
        {
            _settingsKey = settingsKey;
            _gratingString = value;

            Dictionary<string, string> series = AstorGratings.Instance.getSeries()
                .OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                .ToDictionary(r => r.Key, r => r.Value);
            if (!string.IsNullOrEmpty(value) && !series.ContainsKey(value))
            {
                series.Add(value, value);
            }

            _series.ItemsSource = series;
            _series.DisplayMemberPath = "Value";
            _series.SelectedValuePath = "Key";
            _series.SelectedValue = value;
            _series.SelectionChanged += Series_SelectionChanged;
            this.Content = _series;
        }

        public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs args);
        public event PropertyChangedHandler GratingStringChanged;

        private void Series_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string previousValue = _gratingString;
            _gratingString = _series.SelectedValue as string;
            if (_gratingString != null && previousValue != _gratingString)
            {
                GratingStringChanged?.Invoke(this, new PropertyChangedEventArgs(_settingsKey, previousValue, _gratingString));
            }
            e.Handled = true;
        }
    }
}
