/*
 * Holds two WPF controls. TabContent is a tab header whose IsActive method swaps between a normal
 * and a hover icon and switches the text brush using resources found by key. CustomDataGrid binds
 * the Paste command at class level. Pasted clipboard rows fill cells from the current cell onward,
 * in column display order, and rows are added through the default collection view when the paste
 * runs past the last item.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

namespace ManagementTools
{
    /// <summary>
    /// Interaktionslogik für TabContent.xaml
    /// </summary>
    public partial class TabContent : UserControl
    {
        public TabContent() {
            InitializeComponent();
            // The hover icon starts hidden, so a new tab looks inactive until IsActive(true) is
            // called.
            TAB_ICON_HOVER.Visibility = Visibility.Hidden;
        }

        public void IsActive(bool activated) {
            if (activated) {
                TAB_ICON_HOVER.Visibility = Visibility.Visible;
                TAB_ICON.Visibility = Visibility.Hidden;
                // TryFindResource returns null for a missing key, and the as-cast gives null for a
                // non-brush resource; either way the text is left with no foreground brush.
                TAB_TEXT.Foreground = TryFindResource("BrushHover") as Brush;
            }
            else {
                TAB_ICON_HOVER.Visibility = Visibility.Hidden;
                TAB_ICON.Visibility = Visibility.Visible;
                TAB_TEXT.Foreground = TryFindResource("DarkBrush") as Brush;
            }
        }

        // --------- Properties ---------
        public string TabItemText
        {
            get {
                return (string)GetValue(TabItemTextProperty);
            }
            set {
                SetValue(TabItemTextProperty, value);
            }
        }

        public ImageSource TabItemIcon
        {
            get {
                return (ImageSource)GetValue(TabItemIconProperty);
            }
            set {
                SetValue(TabItemIconProperty, value);
            }
        }

        public ImageSource TabItemIconHover
        {
            get {
                return (ImageSource)GetValue(TabItemIconHoverProperty);
            }
            set {
                SetValue(TabItemIconHoverProperty, value);
            }
        }

        // --------- Dependency properties ---------
        public static readonly DependencyProperty TabItemTextProperty =
            DependencyProperty.Register("TabItemText", typeof(string), typeof(TabContent));

        /// <summary>
        /// These properties are registered without metadata, so their default is null and changes
        /// trigger no callback.
        /// </summary>
        public static readonly DependencyProperty TabItemIconProperty =
            DependencyProperty.Register("TabItemIcon", typeof(ImageSource), typeof(TabContent));

        public static readonly DependencyProperty TabItemIconHoverProperty =
            DependencyProperty.Register("TabItemIconHover", typeof(ImageSource), typeof(TabContent));
    }

    /// <summary>
    /// Custom data grid that supports pasting multiple cells at once
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        /// <summary>
        /// The static constructor registers the binding once for the type, so every instance
        /// handles Paste, and the static handlers cast the target back to CustomDataGrid.
        /// </summary>
        static CustomDataGrid() {
            CommandManager.RegisterClassCommandBinding(typeof(CustomDataGrid),
                new CommandBinding(ApplicationCommands.Paste, new ExecutedRoutedEventHandler(OnExecutedPaste), new CanExecuteRoutedEventHandler(OnCanExecutePaste)));
        }

        private static void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args) {
            ((CustomDataGrid)target).OnCanExecutePaste(args);
        }

        /// <summary>
        /// This virtual method is called when ApplicationCommands.Paste command query its state.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnCanExecutePaste(CanExecuteRoutedEventArgs args) {
            // Paste is enabled only while a cell is current. Marking the event handled stops the
            // query from routing further.
            args.CanExecute = this.CurrentCell.IsValid;
            args.Handled = true;
        }

        private static void OnExecutedPaste(object target, ExecutedRoutedEventArgs args) {
            ((CustomDataGrid)target).OnExecutedPaste(args);
        }

        /// <summary>
        /// This virtual method is called when ApplicationCommands.Paste command executed.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnExecutedPaste(ExecutedRoutedEventArgs args) {
            System.Collections.Generic.List<string[]> clipboard = ClipboardHelper.ParseClipboardData();
            Boolean resetItemCount = false;
            // Pasting starts at the current item's index, and itemCount holds the last valid
            // index.
            int PreviousItemCount = Items.IndexOf(CurrentItem);
            int itemCount = Items.Count - 1;
            // With full-row selection the paste starts at the first column. Otherwise it starts at
            // the current column's display index.
            int columnDisplayIndex = SelectionUnit != DataGridSelectionUnit.FullRow ? CurrentColumn.DisplayIndex : 0;
            int columnCount = Columns.Count - 1;

            // Each clipboard row is matched to an item, and the loop stops when either runs out.
            for (int row = 0, i = PreviousItemCount; i <= itemCount && row < clipboard.Count; i++, row++) {
                // Example: starting at last index 4 with two clipboard rows, AddNew runs and grows
                // the item count to 6. itemCount then becomes 5, so the second row lands at index
                // 5.
                if (CanUserAddRows && i == itemCount) {
                    if (System.Windows.Data.CollectionViewSource.GetDefaultView(Items) is System.ComponentModel.IEditableCollectionView editableCollectionView) {
                        resetItemCount = true;
                        editableCollectionView.AddNew();
                        if (row + 1 < clipboard.Count)
                            itemCount = Items.Count - 1;
                    }
                }
                else if (i == itemCount && Items[i] == System.Windows.Data.CollectionView.NewItemPlaceholder)
                    continue;
                // Example: starting at display index 2 of four columns, a row with three values
                // fills indices 2 and 3, and the third value is dropped.
                for (int col = 0, j = columnDisplayIndex; j <= columnCount && col < clipboard[row].Length; j++, col++) {
                    DataGridColumn cellColumn = ColumnFromDisplayIndex(j);
                    try {
                        // A failure in one cell is swallowed, so pasting continues with the next
                        // cell.
                        cellColumn.OnPastingCellClipboardContent(Items[i], clipboard[row][col]);
                    }
                    catch (Exception) {
                    }
                }
            }

            // After rows have been added, the selection is reset to the row where pasting began.
            // CommitEdit then ends the pending edit.
            if (resetItemCount) {
                UnselectAll();
                UnselectAllCells();
                CurrentItem = Items[PreviousItemCount];
                if (SelectionUnit == DataGridSelectionUnit.FullRow)
                    SelectedItem = Items[PreviousItemCount];
                else if (SelectionUnit == DataGridSelectionUnit.Cell || SelectionUnit == DataGridSelectionUnit.CellOrRowHeader)
                    SelectedCells.Add(new DataGridCellInfo(Items[PreviousItemCount], ColumnFromDisplayIndex(columnDisplayIndex)));
                CommitEdit();
            }
        }
    }
}
