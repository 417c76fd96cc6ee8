/*
 * Holds one selectable migration category as a Freezable, with dependency properties that bindings
 * can read and write: name, description, normal and greyed icons, and enabled and checked state.
 * The constructor fills these properties and derives a greyed icon from the normal one when none
 * is given. It also forces the item disabled when customization is flagged off. Identity lives in
 * the plain CategoryType and CategoryID properties, which other code matches against.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace MigrationCore
{
    class CategoryItem : Freezable
    {
        /// <summary>
        /// Builds the greyed icon by inserting " disable" before the first dot of the source URI
        /// text, so "Images/icon.png" becomes "Images/icon disable.png". Only the text before the
        /// first dot gets the suffix. The new image is loaded from a relative URI and stored in
        /// GreyIconProperty. A null icon leaves GreyIcon unchanged.
        /// </summary>
        internal void SetDisabledIcon(BitmapImage icon)
        {
            if (icon != null)
            {
                string[] arrIconSource = icon.UriSource.ToString().Split('.');
                arrIconSource[0] += " disable";
                string sIconSource = string.Join(".", arrIconSource);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(sIconSource, UriKind.Relative);
                image.EndInit();
                SetValue(GreyIconProperty, image);
            }
        }


        public CategoryItem(CategoryType type = CategoryType.CONTENT1, string ID = "", string name = "", string description = "", bool isEnabled = true, bool isChecked = true, ImageSource icon = null, bool isNoCustomizition = false, ImageSource greyicon=null)
            : base()
        {
            this.CategoryType = type;
            this.CategoryID = ID;
            this.SetValue(CategoryNameProperty, name);
            this.SetValue(CategroyDescriptionProperty, description);
            if (icon != null) {
                this.SetValue(IconProperty, icon);
            }

            if (greyicon != null)
            {
                this.SetValue(GreyIconProperty, greyicon);
            }
            else
            {
                // Only a BitmapImage can be derived from. Any other ImageSource, or no icon at
                // all, passes null here, and GreyIcon keeps its null default.
                SetDisabledIcon(icon as BitmapImage);
            }


            // An item without customization can never start enabled, whatever isEnabled was
            // passed.
            if (isNoCustomizition == true)
                isEnabled = false;

            IsNoCustomization = isNoCustomizition;
             
            this.SetValue(IsEnabledProperty, isEnabled);
            this.SetValue(IsCheckedProperty, isChecked);

            

        }
        public static readonly DependencyProperty CategoryNameProperty = DependencyProperty.Register("CategoryName", typeof(string), typeof(CategoryItem), new FrameworkPropertyMetadata("CUIX",  FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty CategroyDescriptionProperty = DependencyProperty.Register("CategoryDescription", typeof(string), typeof(CategoryItem), new FrameworkPropertyMetadata("CUIX", FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(CategoryItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty GreyIconProperty = DependencyProperty.Register("GreyIcon", typeof(ImageSource), typeof(CategoryItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CategoryItem), new FrameworkPropertyMetadata(true,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool?), typeof(CategoryItem), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static ImageSourceConverter imageConerter = new ImageSourceConverter();
        public CategoryType CategoryType { get; set; }
        public string CategoryID { get; set; }
        /// <summary>
        /// Freezable cloning calls this for a blank instance and then copies dependency property
        /// values onto it. CategoryType, CategoryID and IsNoCustomization are plain properties, so
        /// they are not among the copied values.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new CategoryItem();
        }

        /// <summary>
        /// Typed as bool? to match the registered property type, whose default is true.
        /// </summary>
        public bool? IsEnabled
        {
            get { return this.GetValue(IsEnabledProperty) as Nullable<bool>; }
            set { this.SetValue(IsEnabledProperty, value); }
        }

      

        public bool? IsChecked
        {
            get { return this.GetValue(IsCheckedProperty) as Nullable<bool>; }
            set { this.SetValue(IsCheckedProperty, value); }
        }

        public bool IsNoCustomization { get; set; }
    }
}
