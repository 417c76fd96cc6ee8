// Stand-in for the host's WPF control library for joint rule pages (ASSteelControls): a rule page is a
// window with the page's image and labelled controls, each bound to an item of the rule's data by name.
// UpdateData shows the items' current values; an edited control writes its value back to the rule data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace ASSteelControls
{
    /// <summary>The host side that rebuilds the joint after its data changed.</summary>
    public interface IModelUpdater
    {
    }

    public interface IAutoRulePage
    {
        void AddTextBox(string label, string propertyName, Type propertyType, Unit.eUnitType unitType);
        void AddTextBox(string label, string propertyName, Type propertyType);
        void AddSelectorCustom(string label, string propertyName, Type propertyType, IEnumerable<string> items);
        void AddSelectorCustom(string label, string propertyName, string tableName);
        void AddSelector(IRuleUIBuilder.eSelectorType type, string label, string propertyName, IEnumerable<string> filter);
        void AddBoltSelector(string label, string typePropertyName, string materialPropertyName, string diameterPropertyName, string setPropertyName);
        void AddAnchorSelector(string label, string typePropertyName, string materialPropertyName, string diameterPropertyName, string setPropertyName, string lengthPropertyName);
        void AddConnectorSelector(string label, string typePropertyName, string materialPropertyName, string diameterPropertyName);
        void AddCheckBox(string label, string propertyName);
        void UpdateData(IFiler ruleData, IModelUpdater modelUpdater);
    }

    public class RulePageTemplateWPF : Window, IAutoRulePage
    {
        readonly StackPanel _controls = new StackPanel { Margin = new Thickness(8) };
        readonly List<Action> _refreshers = new List<Action>();
        IFiler _ruleData;
        int _titleId;

        /// <summary>A page whose image is taken from the host's bitmap database by id (not served here: no image).</summary>
        public RulePageTemplateWPF(int imageId) : this((Image)null) { }

        /// <summary>A page whose image is a resource of the given library.</summary>
        public RulePageTemplateWPF(string resourceDllName, string imageResName) : this(LoadImage(resourceDllName, imageResName)) { }

        RulePageTemplateWPF(Image image)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            StackPanel content = new StackPanel();
            if (image != null)
                content.Children.Add(image);
            content.Children.Add(_controls);
            Content = content;
        }

        static Image LoadImage(string resourceDllName, string imageResName)
        {
            using (Stream stream = Assembly.LoadFrom(resourceDllName).GetManifestResourceStream(imageResName))
            {
                if (stream == null)
                    return null;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                return new Image { Source = bitmap, Stretch = System.Windows.Media.Stretch.None };
            }
        }

        /// <summary>The page title's prompt id.</summary>
        public int TitleId
        {
            get { return _titleId; }
            set { _titleId = value; Title = AstCrtlDb.Instance.readUPS_PRP(value); }
        }

        void AddRow(string label, UIElement control)
        {
            DockPanel row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            Label caption = new Label { Content = label, MinWidth = 140 };
            DockPanel.SetDock(caption, Dock.Left);
            row.Children.Add(caption);
            row.Children.Add(control);
            _controls.Children.Add(row);
        }

        /// <summary>The item's value as text, in the unit's display form when a unit is given.</summary>
        static string Format(object value, Unit unit)
        {
            if (value == null)
                return "";
            if (unit != null)
                return unit.GetDisplayString(Convert.ToDouble(value, CultureInfo.InvariantCulture), false, true);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The text as a value of the item's type; null when the text does not read as one.</summary>
        static object Parse(string text, Type type, Unit unit)
        {
            if (unit != null)
                return unit.IsValid(text) ? Convert.ChangeType(unit.GetDoubleValue(text), type, CultureInfo.InvariantCulture) : null;
            try { return Convert.ChangeType(text, type, CultureInfo.InvariantCulture); }
            catch (FormatException) { return null; }
        }

        void Write(string propertyName, object value)
        {
            if (_ruleData != null && value != null)
                _ruleData.WriteItem(value, propertyName);
        }

        TextBox BoundTextBox(string propertyName, Type propertyType, Unit unit)
        {
            TextBox box = new TextBox { MinWidth = 120 };
            box.LostFocus += (s, e) =>
            {
                object value = Parse(box.Text, propertyType, unit);
                Write(propertyName, value);
                box.Text = Format(value ?? _ruleData?.ReadItem(propertyName), unit);
            };
            _refreshers.Add(() => box.Text = Format(_ruleData.ReadItem(propertyName), unit));
            return box;
        }

        ComboBox BoundComboBox(string propertyName, Type propertyType, IEnumerable<string> items)
        {
            ComboBox combo = new ComboBox { MinWidth = 120, IsEditable = items == null };
            if (items != null)
                foreach (string item in items)
                    combo.Items.Add(item);
            combo.SelectionChanged += (s, e) => Write(propertyName, Parse(combo.SelectedItem as string, propertyType, null));
            combo.LostFocus += (s, e) => Write(propertyName, Parse(combo.Text, propertyType, null));
            _refreshers.Add(() => combo.Text = Format(_ruleData.ReadItem(propertyName), null));
            return combo;
        }

        public void AddTextBox(string label, string propertyName, Type propertyType, Unit.eUnitType unitType)
        {
            Unit unit;
            using (OpenDatabase db = DocumentManager.GetCurrentDocument().CurrentDatabase)
                unit = db.Units.GetUnit(unitType);
            AddRow(label, BoundTextBox(propertyName, propertyType, unit));
        }

        public void AddTextBox(string label, string propertyName, Type propertyType)
        {
            AddRow(label, BoundTextBox(propertyName, propertyType, null));
        }

        public void AddSelectorCustom(string label, string propertyName, Type propertyType, IEnumerable<string> items)
        {
            AddRow(label, BoundComboBox(propertyName, propertyType, items));
        }

        /// <summary>The values of the host's table are not served here: the selector takes typed values.</summary>
        public void AddSelectorCustom(string label, string propertyName, string tableName)
        {
            AddRow(label, BoundComboBox(propertyName, typeof(string), null));
        }

        public void AddSelector(IRuleUIBuilder.eSelectorType type, string label, string propertyName, IEnumerable<string> filter)
        {
            AddRow(label, BoundComboBox(propertyName, typeof(string), filter));
        }

        void AddGroup(string label, params string[] propertyNames)
        {
            StackPanel group = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (string propertyName in propertyNames)
                group.Children.Add(BoundTextBox(propertyName, typeof(string), null));
            AddRow(label, group);
        }

        public void AddBoltSelector(string label, string typePropertyName, string materialPropertyName, string diameterPropertyName, string setPropertyName)
        {
            AddGroup(label, typePropertyName, materialPropertyName, diameterPropertyName, setPropertyName);
        }

        public void AddAnchorSelector(string label, string typePropertyName, string materialPropertyName, string diameterPropertyName, string setPropertyName, string lengthPropertyName)
        {
            AddGroup(label, typePropertyName, materialPropertyName, diameterPropertyName, setPropertyName, lengthPropertyName);
        }

        public void AddConnectorSelector(string label, string typePropertyName, string materialPropertyName, string diameterPropertyName)
        {
            AddGroup(label, typePropertyName, materialPropertyName, diameterPropertyName);
        }

        public void AddCheckBox(string label, string propertyName)
        {
            CheckBox check = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
            check.Checked += (s, e) => Write(propertyName, true);
            check.Unchecked += (s, e) => Write(propertyName, false);
            _refreshers.Add(() => check.IsChecked = _ruleData.ReadItem(propertyName) as bool? == true);
            AddRow(label, check);
        }

        /// <summary>Shows the rule data's current values; edits are written back to it.</summary>
        public void UpdateData(IFiler ruleData, IModelUpdater modelUpdater)
        {
            _ruleData = ruleData;
            foreach (Action refresh in _refreshers)
                refresh();
        }
    }
}
