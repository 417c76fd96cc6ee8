/*
 * Holds the palette's category elements, either directly in the stack panel spCtrls or, when
 * GroupCategories is true (the default), spread over PaletteCategoriesTabCtrl groups placed in
 * that panel. The Categories list records each element added, in order, whatever the mode. Add and
 * Remove also update the visible panel or tabs, but Insert and RemoveAt touch the panel only in
 * ungrouped mode. GetCurrentTabCtrl supplies the tab that Add fills and opens a new one once the
 * last tab is full. Each list-changing method catches and ignores exceptions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Advance.AdvPalette
{
	/// <summary>
	/// Interaction logic for PaletteCategoriesContainer.xaml
	/// </summary>
	public partial class PaletteCategoriesContainer : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// This is read at each call, not fixed at construction, so changing it after categories
        /// were added leaves the existing children of spCtrls as they are.
        /// </summary>
        public bool GroupCategories { get; set; }
        public List<UIElement> Categories { get; private set; }

		public PaletteCategoriesContainer()
		{
			this.InitializeComponent();

            Categories = new List<UIElement>();
            GroupCategories = true;
		}

        public void Add(UIElement categ)
        {
            try
            {
                Categories.Add(categ);
                if (GroupCategories)
                {
                    PaletteCategoriesTabCtrl currentTab = GetCurrentTabCtrl();
                    currentTab.AddCategory(categ);
                }
                else
                {
                    spCtrls.Children.Add(categ);
                }
            }
            catch (System.Exception)
            {		                
            }
        }

        public void Remove(UIElement categ)
        {
            try
            {
                Categories.Remove(categ);
                if (GroupCategories)
                {
                    // In grouped mode every child of spCtrls is treated as a tab group. The
                    // category is removed from each group, and groups that don't hold it are
                    // unchanged.
                    foreach (PaletteCategoriesTabCtrl tmp in spCtrls.Children)
                    {
                        tmp.RemoveCategory(categ);
                    }
                }
                else
                {
                    spCtrls.Children.Remove(categ);
                }
            }
            catch (System.Exception)
            {		                
            }
        }

        public void Insert(int nIndex, UIElement categ)
        {
            try
            {
                Categories.Insert(nIndex, categ);
                // In grouped mode only the list changes, so the index applies to Categories alone
                // and no tab is touched.
                if (GroupCategories == false)
                {
                    spCtrls.Children.Insert(nIndex, categ);
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void RemoveAt(int nIndex)
        {
            try
            {
                Categories.RemoveAt(nIndex);
                if (GroupCategories == false)
                {
                    spCtrls.Children.RemoveAt(nIndex);
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void Clear()
        {
            try
            {
                Categories.Clear();
                // This removes whatever spCtrls holds, whether tab groups or bare categories, so a
                // later grouped Add starts a fresh first tab.
                spCtrls.Children.Clear();
            }
            catch (System.Exception)
            {
            }
        }

        public PaletteCategoriesTabCtrl GetCurrentTabCtrl()
        {
            PaletteCategoriesTabCtrl tabCtrl = null;
            try
            {
                if (GroupCategories)
                {
                    if (spCtrls.Children.Count == 0)
                    {
                        tabCtrl = new PaletteCategoriesTabCtrl();
                        spCtrls.Children.Add(tabCtrl);
                    }
                    else
                    {
                        // If the last child is not a tab group, this gives null and the caller
                        // receives null.
                        tabCtrl = spCtrls.Children[spCtrls.Children.Count - 1] as PaletteCategoriesTabCtrl;
                        if (tabCtrl != null)
                        {
                            // A tab keeps taking categories while it holds 6 or fewer, so it fills
                            // to 7. For example, a last tab with 7 children makes a new empty tab
                            // the target.
                            if (tabCtrl.CategoriesCount > 6)
                            {
                                tabCtrl = new PaletteCategoriesTabCtrl();
                                spCtrls.Children.Add(tabCtrl);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // The result is also null in ungrouped mode, where nothing is created.
            return tabCtrl;
        }
	}
}
