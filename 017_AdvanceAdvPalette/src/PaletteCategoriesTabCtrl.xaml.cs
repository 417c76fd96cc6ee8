/*
 * One titled group inside the categories container: a header label and a stack panel spCategory
 * holding its category elements. The container reads this group's child count to decide when to
 * open another group.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Advance.AdvPalette
{
	/// <summary>
	/// Interaction logic for PaletteCategoriesTabCtrl.xaml
	/// </summary>
	public partial class PaletteCategoriesTabCtrl : System.Windows.Controls.UserControl
	{
        public int CategoriesCount
        {
            get
            {
                return spCategory.Children.Count;
            }
        }

        public string Title
        {
            // The getter throws if the header has no content. The setter stores the string as the
            // label's content.
            get { return lbHeader.Content.ToString(); }
            set { lbHeader.Content = value; }
        }

		public PaletteCategoriesTabCtrl()
		{
			this.InitializeComponent();
            spCategory.Children.Clear();
		}

        internal void AddCategory(UIElement categ)
        {
            try
            {
                spCategory.Children.Add(categ);
            }
            catch (System.Exception)
            {
            }
        }

        internal void RemoveCategory(UIElement categ)
        {
            try
            {
                spCategory.Children.Remove(categ);
            }
            catch (System.Exception)
            {
            }
        }
	}
}
