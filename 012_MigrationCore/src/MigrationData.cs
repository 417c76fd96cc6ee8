/*
 * Holds the migration choices for one version: its display name, its Versions descriptor and the
 * category items the user can enable and check. All are dependency properties that bindings can
 * read and write. Lookups by category ID search the Categories collection in order and stop at the
 * first match.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MigrationCore
{
    class MigrationData : Freezable
    {

        public static readonly DependencyProperty VersionNameProperty = DependencyProperty.Register("VersionName",
                                                                typeof(string), typeof(MigrationData),
                                                                new FrameworkPropertyMetadata("Advance Steel 2026",
                                                                FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty CategoriesProperty =
            DependencyProperty.Register("Categories", typeof(FreezableCollection<CategoryItem>), typeof(MigrationData),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register("VersionItem", typeof(Versions), typeof(MigrationData),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        /// <summary>
        /// Each instance gets its own collection, because the registered default is null.
        /// </summary>
        public MigrationData(string versionxx)
        {
            this.VersionName = versionxx;
            Categories = new FreezableCollection<CategoryItem>();
        }

        public Versions VersionItem
        {
            get { return this.GetValue(VersionProperty) as Versions; }
            set { this.SetValue(VersionProperty, value); }
        }

        public string VersionName
        {
            get { return this.GetValue(VersionNameProperty) as string; }
            set { this.SetValue(VersionNameProperty, value); }
        }

        public FreezableCollection<CategoryItem> Categories
        {
            get { return this.GetValue(CategoriesProperty) as FreezableCollection<CategoryItem>; }
            set { this.SetValue(CategoriesProperty, value); }
        }

        /// <summary>
        /// Freezable cloning starts from this blank instance and then copies the property values,
        /// so the empty name is replaced.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new MigrationData(string.Empty);
        }

        /// <summary>
        /// A category counts as checked only when both IsEnabled and IsChecked are true. A null
        /// value, a disabled item or an unknown ID gives false. IDs are compared with ordinal,
        /// case-sensitive string equality.
        /// </summary>
        public bool IsCategoryChecked(string categoryID)
        {
            foreach (var category in Categories)
            {
                if (category.CategoryID.Equals(categoryID))
                    return category.IsEnabled == true ? (category.IsChecked == true) : false;
            }

            return false;
        }


        /// <summary>
        /// Returns null when no ID matches, so callers must check before use.
        /// </summary>
        public CategoryItem GetCategoryItem(string categoryID)
        {
            foreach (var category in Categories)
            {
                if (category.CategoryID.Equals(categoryID))
                    return category;
            }

            return null;
        }
    }
}
