/*
 * Fills icCategories with the categories of the selected release whose CategoryType equals this
 * panel's. The list is rebuilt when CategoryType changes, when DataContext changes, and when the
 * bound MigrationDataCollection's CurruentMigrationData changes, which the panel follows through a
 * value-changed handler moved from the old collection to the new one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MigrationCore
{
    /// <summary>
    /// Shows, as check boxes, the categories of one CategoryType of the release selected in the
    /// window's MigrationDataCollection, and follows a change of the selected release.
    /// </summary>
    public partial class GroupPanel : UserControl
    {
        /// <summary>
        /// The change callback rebuilds the list; CONTENT1 holds until a value is set.
        /// </summary>
        public static readonly DependencyProperty CategoryTypeProperty = DependencyProperty.Register("CategoryType", typeof(CategoryType), typeof(GroupPanel),
            new FrameworkPropertyMetadata(CategoryType.CONTENT1, (d, e) => ((GroupPanel)d).ShowCategories(d, EventArgs.Empty)));

        public CategoryType CategoryType
        {
            get { return (CategoryType)GetValue(CategoryTypeProperty); }
            set { SetValue(CategoryTypeProperty, value); }
        }

        public GroupPanel()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(MigrationDataCollection.CurruentMigrationDataProperty, typeof(MigrationDataCollection));
                // Unhooking the old collection keeps it from rebuilding this panel after the
                // DataContext moves on.
                if (e.OldValue is MigrationDataCollection oldData)
                    descriptor.RemoveValueChanged(oldData, ShowCategories);
                if (e.NewValue is MigrationDataCollection newData)
                    descriptor.AddValueChanged(newData, ShowCategories);
                // Adding the handler raises nothing, so the list is built here for the new
                // collection's current release.
                ShowCategories(this, EventArgs.Empty);
            };
        }

        private void ShowCategories(object sender, EventArgs e)
        {
            var data = (DataContext as MigrationDataCollection)?.CurruentMigrationData;
            // Gets null, clearing the list, when DataContext is not a MigrationDataCollection or
            // no release is selected.
            icCategories.ItemsSource = data?.Categories.Where(c => c.CategoryType == CategoryType).ToList();
        }
    }
}
