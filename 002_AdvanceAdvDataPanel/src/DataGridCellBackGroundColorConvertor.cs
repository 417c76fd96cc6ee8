/*
 * Picks a brush for a data grid cell from a companion colour column in the row's DataTable: for a
 * cell whose column sort path is "PRICE", a "PRICE_COLOR" value such as "Red" or "#FF00FF00"
 * becomes a SolidColorBrush. A missing column, a null or empty value or an unparseable string
 * falls back to the cell's Foreground, and any value that is not a DataGridCell yields black.
 * Conversion works one way only.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Data;

namespace Advance.AdvDataPanel
{
    public class DataGridCellBackGroundColorConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is DataGridCell)
            {
                DataGridCell cell = value as DataGridCell;
                // Requires a DataRowView context and a column header; cells bound to other data,
                // or columns without a header, keep their foreground.
                if (cell != null && cell.DataContext != null && cell.DataContext is DataRowView && cell.Column.Header != null)
                {
                    // SortMemberPath names the column's field in the row, so it forms the prefix
                    // of the colour column name.
                    string propertyName = cell.Column.SortMemberPath;
                    if (propertyName != null)
                    {
                        // Check for color column for current column
                        string colorColumnName = propertyName + "_COLOR";
                        DataRowView? dataRowView = cell.DataContext as DataRowView;
                        if (dataRowView != null)
                        {
                            if (dataRowView.Row.Table.Columns.Contains(colorColumnName))
                            {
                                // Field<string> returns null for a DBNull value, which the
                                // emptiness check then treats the same as a missing colour.
                                string colorString = dataRowView.Row.Field<string>(colorColumnName);
                                if(!string.IsNullOrEmpty(colorString))
                                {
                                    try
                                    {
                                        Color color = (Color)ColorConverter.ConvertFromString(colorString);
                                        return new SolidColorBrush(color);
                                    }
                                    catch
                                    {
                                        // If color is invalid just return foreground for the cell.
                                        return cell.Foreground;
                                    }
                                }
                            }
                        }
                    }
                }
                return cell.Foreground;
            }
            return Brushes.Black;
        }
        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
