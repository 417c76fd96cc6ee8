/*
 * A tab header control for a TabControl-based taskbar that shows an icon, a main caption, a
 * tooltip and an optional close button. Static flags, shared by every instance, record for each
 * tool whether its tab is open; the code here only ever clears them. Closing works by finding the
 * TabItem this control belongs to, removing it from its parent TabControl, and clearing the flag
 * that matches either the Identifier or the tab's content type. Every close path expects this
 * control to be the logical child of a TabItem that sits inside a TabControl.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ManagementTools.Data.Collections;
using ManagementTools.Data.Constants;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for TaskbarControls.xaml
    /// </summary>
    public partial class AstTaskbarControls : UserControl
    {
        /// <summary>
        /// Selects which flag OnCloseClick clears. Welcome has no flag, so closing a Welcome tab
        /// only removes it.
        /// </summary>
        public enum ControlId
        {
            Welcome,
            Anchors,
            Openings,
            PrefferedSizes,
            UnitSelector,
            Defaults,
            Bolts,
            Studs,
            TableEditor,
            ObjPropEditor,
            ConvertDatabases,
            Options
        }



        /// <summary>
        /// Set by whoever creates the tab. Left unset it stays Welcome, the enum's zero value, and
        /// closing the tab then clears no flag.
        /// </summary>
        public AstTaskbarControls.ControlId Identifier;
        #region Active Window Controls
        /// <summary>
        /// These flags are static, so one flag covers all instances and all tabs of a tool. This
        /// code only resets them to false.
        /// </summary>
        public static bool IsPrefferedSizesActive = false;
        public static bool IsAnchorsActive = false;
        public static bool IsDoorsWindowsActive = false;
        public static bool IsOptionsActive = false;
        public static bool IsDefaultsActive = false;
        public static bool IsBoltsActive = false;
        public static bool IsUnitSelectorActive = false;
        public static bool IsStudsActive = false;
        public static bool IsTableEditorActive = false;
        public static bool IsObjPropEditorActive = false;
        public static bool IsConvertDbActive = false;
        #endregion
        public AstTaskbarControls()
        {
            InitializeComponent();
        }

        #region Properties
        /// <summary>
        /// No metadata is given, so the icon is null until it is set. The registered name differs
        /// from the ButtonIconSource wrapper.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
                name: "AstTaskbarCtrlIconSource",
                propertyType: typeof(ImageSource),
                ownerType: typeof(AstTaskbarControls)
                );

        public ImageSource ButtonIconSource
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly DependencyProperty MainTextProperty =
            DependencyProperty.Register(
                name: "AstTaskbarCtrlTextMain",
                propertyType: typeof(string),
                ownerType: typeof(AstTaskbarControls),
                typeMetadata: new PropertyMetadata(defaultValue: "Main Text")
                );

        public string ButtonTextMain
        {
            get { return (string)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }

        public static readonly DependencyProperty TooltipTextProperty =
            DependencyProperty.Register(
                name: "AstTaskbarCtrlTextTooltip",
                propertyType: typeof(string),
                ownerType: typeof(AstTaskbarControls),
                typeMetadata: new PropertyMetadata(defaultValue: "Tooltip Text")
            );

        public string ButtonTextTooltip
        {
            get { return (string)GetValue(TooltipTextProperty); }
            set { SetValue(TooltipTextProperty, value); }
        }

        /// <summary>
        /// The field that holds the close-button property. Its default of false leaves the button
        /// visible.
        /// </summary>
        public static readonly DependencyProperty ButtonCloseIsHidden =
            DependencyProperty.Register(
                name: "ButtonCloseHidden",
                propertyType: typeof(bool),
                ownerType: typeof(AstTaskbarControls),
                typeMetadata: new PropertyMetadata(defaultValue: false)
                );

        /// <summary>
        /// The wrapper setter writes the value and then updates GRID_BUTTON to match it. Hidden
        /// keeps the grid's layout space, unlike Collapsed.
        /// </summary>
        public bool IsButtonCloseHidden
        {
            get { return (bool)GetValue(ButtonCloseIsHidden); }
            set
            {
                SetValue(ButtonCloseIsHidden, value);

                if (IsButtonCloseHidden)
                {
                    GRID_BUTTON.Visibility = Visibility.Hidden;
                }
                else
                {
                    GRID_BUTTON.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion

        /// <summary>
        /// Removes this control's TabItem from its TabControl first and then clears the flag for
        /// Identifier. If the control is not inside a TabItem within a TabControl, item or its
        /// parent is null and the method throws.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            TabItem item = this.Parent as TabItem;
            ItemCollection collect = (item.Parent as TabControl).Items;

            collect.Remove(item);

            // Welcome has no case here, so closing that tab leaves every flag unchanged.
            switch (Identifier)
            {
                case ControlId.Anchors:
                    IsAnchorsActive = false;
                    break;

                case ControlId.Openings:
                    IsDoorsWindowsActive = false;
                    break;

                case ControlId.Options:
                    IsOptionsActive = false;
                    break;

                case ControlId.PrefferedSizes:
                    IsPrefferedSizesActive = false;
                    break;

                case ControlId.Defaults:
                    IsDefaultsActive = false;
                    break;

                case ControlId.UnitSelector:
                    IsUnitSelectorActive = false;
                    break;
                
                case ControlId.Bolts:
                    IsBoltsActive = false;
                    break;

                case ControlId.Studs:
                    IsStudsActive = false;
                    break;

                case ControlId.TableEditor:
                    IsTableEditorActive = false;
                    break;

                case ControlId.ObjPropEditor:
                    IsObjPropEditorActive = false;
                    break;

                case ControlId.ConvertDatabases:
                    IsConvertDbActive = false;
                    break;
            }
        }

        /// <summary>
        /// Removes every tab except the one at index 0 and then clears all flags.
        /// </summary>
        public void CloseAllTabs()
        {
            TabControl tab = (this.Parent as TabItem).Parent as TabControl;
            int nTab = tab.Items.Count - 1;

            // The loop counts down so that removing an item does not shift the indices still to
            // visit. With 4 items, nTab is 3 and it removes indices 3, 2 and 1, keeping the first
            // tab. With one item or none, the loop body never runs.
            for (int i = nTab; i > 0; i--)
            {
                tab.Items.RemoveAt(i);
            }

            IsPrefferedSizesActive = false;
            IsAnchorsActive = false;
            IsDoorsWindowsActive = false;
            IsOptionsActive = false;
            IsDefaultsActive = false;
            IsBoltsActive = false;
            IsUnitSelectorActive = false;
            IsStudsActive = false;
            IsTableEditorActive = false;
            IsObjPropEditorActive = false;
            IsConvertDbActive = false;
        }

        /// <summary>
        /// Closes the tab that holds this control, not the TabControl's selected tab. The flag is
        /// chosen from the TabItem's Content type rather than Identifier, and only three content
        /// types are checked. Tabs of any other tool are removed with their flags left as they
        /// were.
        /// </summary>
        public void CloseActiveTab()
        {
            TabItem item = this.Parent as TabItem;
            TabControl tab = (item.Parent as TabControl);
            object content = item.Content;

            if (content is OptionsPage)
            {
                IsOptionsActive = false;
            }

            if (content is WindowPS)
            {
                IsPrefferedSizesActive = false;
            }

            if (content is UnitSelectionWindow)
            {
                IsUnitSelectorActive = false;
            }

            tab.Items.Remove(item);
        }

        /// <summary>
        /// A static method that clears the same flags as CloseAllTabs but removes no tabs, so it
        /// needs no instance.
        /// </summary>
        public static void MarkAllTabsClosed()
        {
            IsPrefferedSizesActive = false;
            IsAnchorsActive = false;
            IsDoorsWindowsActive = false;
            IsOptionsActive = false;
            IsDefaultsActive = false;
            IsBoltsActive = false;
            IsUnitSelectorActive = false;
            IsStudsActive = false;
            IsTableEditorActive = false;
            IsObjPropEditorActive = false;
            IsConvertDbActive = false;
        }

    }
}
