/*
 * Shows tabular results in a data grid, either from an XML file loaded by ReadXML or from a list
 * of ResultItem objects assigned to Results. ReadXML turns each TextColor attribute into a hidden
 * "_COLOR" column, renames columns to display names taken from a "columns" element, and binds a
 * ListCollectionView sorted by a shared RowComparer. AddDummyRows pads the table with blank rows
 * that the comparer always keeps at the bottom. The selection and double-click handlers ignore
 * those rows when they call back into DataPanelWindow. m_bDuringItemsSourceChange is set while the
 * source is being swapped so that the selection reset does not issue a command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Data;

namespace Advance.AdvDataPanel
{
    /// <summary>
    /// Interaction logic for ResultsCtrl.xaml
    /// </summary> 
    public partial class ResultsCtrl : UserControl
    {
        /// <summary>
        /// Set only through Results; while it is non-null, GetSelectedItems reads ResultItem.Id and
        /// the grid's default sorting is used instead of RowComparer.
        /// </summary>
        List<ResultItem> m_Results = null;
        DataPanelWindow m_DataPanelWindow = null;
        private DataTable m_DataTable = null;
        private DataTable m_ColumnDataTable = null;
        private ListCollectionView m_cv = null;
        /// <summary>
        /// Number of blank padding rows appended to the end of m_DataTable; the selection handlers
        /// subtract it from Items.Count so those rows never count as a selection.
        /// </summary>
        private int m_nDummyRows = 0;
        /// <summary>
        /// One comparer is reused by every view built in ReadXML and AddDummyRows, so the sort
        /// column and direction carry over when the view is rebuilt.
        /// </summary>
        RowComparer m_rc = null;
        /// <summary>
        /// True only while ItemsSource and SelectedIndex are being reset, which keeps
        /// dgResults_SelectionChanged from sending a command for that reset.
        /// </summary>
        bool m_bDuringItemsSourceChange = false;


        /// <summary>
        /// Suffix marking columns that hold a cell's TextColor value; such columns are hidden when
        /// the grid generates its columns.
        /// </summary>
        const string m_strTextColor = "_COLOR";

        public ResultsCtrl(DataPanelWindow dpw)
        {
            InitializeComponent();
            m_DataPanelWindow = dpw;
            dgResults.Visibility = Visibility.Hidden;
            m_rc = new RowComparer();
        }

        public void ReadXML(string strXMLFullFileName)
        {
            try
            {
                // Clearing the source and padding count first means a missing file, or an
                // exception partway through, leaves no stale rows from a previous load behind.
                dgResults.ItemsSource = null;
                dgResults.UpdateLayout();
                m_DataTable = null;
                m_cv = null;
                m_nDummyRows = 0;

                if (System.IO.File.Exists(strXMLFullFileName) == true)
                {
                    var newSet = new DataSet();
                    var setColumns = new DataSet();

                    XDocument xd = XDocument.Load(strXMLFullFileName);

                    // The first "items" and "columns" elements found anywhere in the document are
                    // used; the "columns" element is read as a table whose first row maps element
                    // names to display names.
                    XElement xElementItems = xd.Descendants().First(o => o.Name == "items");
                    XElement xElementColumns = xd.Descendants().First(o => o.Name == "columns");
                    setColumns.ReadXml(xElementColumns.CreateReader());
                    m_ColumnDataTable = setColumns.Tables["columns"];

                    // This selects elements at least two levels below "items" (for example
                    // items/item/field) that carry a TextColor attribute.
                    var childrenHasAttributes = xElementItems.Descendants().Elements().Where(x => x.Attributes() != null && x.Attributes().Select(a => (string)a.Name.LocalName).Contains("TextColor"));
                    foreach (var x in childrenHasAttributes)
                    {
                        // The attribute becomes a sibling element so that DataSet.ReadXml infers a
                        // column for it, for example <f1 TextColor="Red">Bob</f1> gives
                        // <f1>Bob</f1> and <f1_COLOR>Red</f1_COLOR>; all attributes are then
                        // removed from the original element.
                        x.Parent.Add(new XElement(x.Name.LocalName + m_strTextColor, (x.Attributes().Where(a => a.Name.LocalName == "TextColor").FirstOrDefault()).Value));
                        x.RemoveAttributes();
                    }
                    newSet.ReadXml(xElementItems.CreateReader());
                    m_DataTable = newSet.Tables["item"];

                    foreach (DataColumn dc in m_DataTable.Columns)
                    {
                        // A column name found among the "columns" table's columns is replaced by
                        // the value in that table's first row at the same index, so "f1" with a
                        // first-row value "Name" becomes "Name".
                        int nRow = m_ColumnDataTable.Columns.IndexOf(dc.ColumnName);
                        if (nRow != -1)
                        {
                            dc.ColumnName = m_ColumnDataTable.Rows[0].ItemArray[nRow].ToString();
                        }
                        else
                        {
                            // Color columns are looked up without their suffix and keep it after
                            // renaming, so "f1_COLOR" becomes "Name_COLOR" and still matches the
                            // hiding rule in dgResults_AutoGeneratingColumn.
                            nRow = m_ColumnDataTable.Columns.IndexOf(dc.ColumnName.Replace(m_strTextColor, ""));
                            if (nRow != -1)
                            {
                                dc.ColumnName = m_ColumnDataTable.Rows[0].ItemArray[nRow].ToString() + m_strTextColor;
                            }
                        }
                    }

                    // The custom sort applies RowComparer to DataRowView items, and the blank
                    // padding rows sort last whichever direction is chosen.
                    m_cv = new ListCollectionView(m_DataTable.DefaultView);
                    m_cv.CustomSort = m_rc;
                    m_bDuringItemsSourceChange = true;
                    dgResults.ItemsSource = m_cv;
                    dgResults.SelectedIndex = -1;

                    //set data grid new cell style
                    Style s = new Style(typeof(DataGridCell));
                    // With RelativeSource.Self, the cell itself is passed to the converter, and
                    // its result becomes the cell's Foreground.
                    Binding b = new Binding();
                    b.Converter = new DataGridCellBackGroundColorConvertor();
                    b.RelativeSource = RelativeSource.Self;
                    s.Setters.Add(new Setter(ForegroundProperty, b));
                    dgResults.CellStyle = s;

                    // Columns whose header contains the "_COLOR" suffix are collapsed as the grid
                    // generates them, so the color values stay in the rows but are not shown.
                    dgResults.AutoGeneratingColumn += new EventHandler<DataGridAutoGeneratingColumnEventArgs>(dgResults_AutoGeneratingColumn);


                    m_bDuringItemsSourceChange = false;
                    dgResults.Visibility = Visibility.Visible;
                }
                else
                {
                    // A path that does not exist hides the grid and leaves it without a source.
                    dgResults.Visibility = Visibility.Hidden;
                }
            }
            catch (System.Exception ex2)
            {
            }
        }

        /// <summary>
        /// Only the header text is checked, so any column whose display name contains "_COLOR" is
        /// hidden, not only the generated color columns.
        /// </summary>
        void dgResults_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            string strColumnHeader = e.Column.Header as string;
            if (!string.IsNullOrEmpty(strColumnHeader) && strColumnHeader.Contains(m_strTextColor))
            {
                e.Column.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        public List<ResultItem> Results
        {
            get { return m_Results; }

            set
            {
                m_Results = value;
                m_bDuringItemsSourceChange = true;
                dgResults.ItemsSource = Results;
                dgResults.SelectedIndex = -1;
                m_bDuringItemsSourceChange = false;
                dgResults.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds a ";"-separated list, for example "a;b" for two selected rows with ids a and b;
        /// with no selection it returns "".
        /// </summary>
        public string GetSelectedItems()
        {
            string strSelectedItems = "";
            try
            {
                if (Results != null)
                {
                    foreach (ResultItem selectedItem in this.dgResults.SelectedItems)
                    {
                        if (!string.IsNullOrEmpty(strSelectedItems))
                        {
                            strSelectedItems += ";";
                        }
                        strSelectedItems += selectedItem.Id;
                    }
                }
                else
                {
                    // In XML mode the value in the first column of each selected row serves as its
                    // id.
                    foreach (DataRowView selectedItem in this.dgResults.SelectedItems)
                    {
                        if (!string.IsNullOrEmpty(strSelectedItems))
                        {
                            strSelectedItems += ";";
                        }
                        strSelectedItems += selectedItem[0].ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
            return strSelectedItems;
        }

        public void AllowMultiSelect(bool bAllow)
        {
            try
            {
                this.dgResults.SelectionMode = bAllow == true ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            }
            catch (System.Exception ex1)
            {
            }
        }

        private void dgResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only rows before the padding count. With 5 data rows and 10 dummy rows,
                // Items.Count is 15, so only indices 0 to 4 send command 100.
                if (m_DataPanelWindow != null && m_bDuringItemsSourceChange == false && dgResults.SelectedIndex >= 0 && dgResults.SelectedIndex < this.dgResults.Items.Count - m_nDummyRows)
                {
                    m_DataPanelWindow.IssueCommand(100);
                }
            }
            catch (System.Exception ex4)
            {
            }
        }

        private void RowDoubleClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (m_DataPanelWindow != null && dgResults.SelectedIndex >= 0 && dgResults.SelectedIndex < this.dgResults.Items.Count - m_nDummyRows)
                {
                    m_DataPanelWindow.IssueCommand(101);
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends blank rows so that the grid fills the given height. Padding only grows; a
        /// smaller height never removes rows that were already added.
        /// </summary>
        internal void AddDummyRows(double dHeight)
        {
            try
            {
                // The height is reduced by 40 before any rows are counted against it.
                dHeight -= 40;
                if (m_DataTable != null)
                {
                    int nRowsBefore = m_nDummyRows;
                    double dHeightOccupiedByItems = dgResults.RowHeight * (m_DataTable.Rows.Count - m_nDummyRows);
                    if (dHeightOccupiedByItems < dHeight)
                    {
                        // Example: a height of 440 becomes 400; with RowHeight 20 and 5 data rows
                        // the rows occupy 100, so (400 - 100) / 20 = 15 rows are needed.
                        int nDummyRows = (int)((dHeight - dHeightOccupiedByItems) / dgResults.RowHeight);
                        if (m_nDummyRows < nDummyRows)
                        {
                            // Ten extra rows are added on top of the need, so the 15 needed in the
                            // example become 25 padding rows. Later calls that need 25 or fewer
                            // add nothing.
                            nDummyRows += 10;
                            for (int i = 0; i < nDummyRows - m_nDummyRows; i++)
                            {
                                DataRow newRow = m_DataTable.NewRow();
                                int nColumns = newRow.ItemArray.Length;
                                for (int j = 0; j < nColumns; j++)
                                {
                                    // Every cell is set to "", which makes RowComparer treat the
                                    // row as empty and sort it to the end.
                                    newRow[j] = "";
                                }
                                m_DataTable.Rows.Add(newRow);
                            }
                            m_nDummyRows = nDummyRows;
                        }
                    }
                    // A new view is bound only when the padding count changed; the flag suppresses
                    // the selection command that the reset would otherwise raise.
                    if (m_nDummyRows != nRowsBefore)
                    {
                        m_cv = new ListCollectionView(m_DataTable.DefaultView);
                        m_cv.CustomSort = m_rc;
                        m_bDuringItemsSourceChange = true;
                        dgResults.ItemsSource = m_cv;
                        dgResults.SelectedIndex = -1;
                        m_bDuringItemsSourceChange = false;
                    }

                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// In list mode the grid sorts by itself. In XML mode the event is marked handled and the
        /// sort is done through RowComparer on m_cv.
        /// </summary>
        private void dgResults_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (Results != null)
            {
                return;
            }
            e.Handled = true;

            try
            {
                System.ComponentModel.ListSortDirection sortDirection = m_rc.SortDirection;
                // Clicking the current sort column again flips the direction; any other column
                // starts ascending. The comparer starts at column 0 ascending, so the first click
                // on column 0 sorts descending.
                if (m_rc.ColumnIndex == dgResults.Columns.IndexOf(e.Column))
                {
                    if (sortDirection == System.ComponentModel.ListSortDirection.Ascending)
                    {
                        sortDirection = System.ComponentModel.ListSortDirection.Descending;
                    }
                    else
                    {
                        sortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                }
                else
                {
                    sortDirection = System.ComponentModel.ListSortDirection.Ascending;
                }
                m_rc.SortDirection = sortDirection;
                // The column's position in the generated Columns collection is used as the row's
                // ItemArray index, which stays the same when columns are reordered on screen.
                m_rc.ColumnIndex = dgResults.Columns.IndexOf(e.Column);
                e.Column.SortDirection = sortDirection;

                if (m_cv != null)
                {
                    // Refresh reapplies CustomSort with the comparer's updated column and
                    // direction.
                    m_cv.Refresh();
                }
            }
            catch (System.Exception ex9)
            {
            }
        }

        internal void ClearSelection()
        {
            try
            {
                dgResults.SelectedIndex = -1;
            }
            catch (System.Exception ex)
            {
            }
        }
    }


    /// <summary>
    /// Compares DataRowView items for the result grid: rows that are all empty go last, then values
    /// in the chosen column compare as numbers when both parse as double, otherwise as strings.
    /// </summary>
    internal class RowComparer : IComparer
    {
        public int ColumnIndex { get; set; }
        public System.ComponentModel.ListSortDirection SortDirection { get; set; }
        public RowComparer() { }
        public int Compare(object x, object y)
        {
            object[] X = ((DataRowView)x).Row.ItemArray;
            object[] Y = ((DataRowView)y).Row.ItemArray;
            bool bAllItemsEmptyInRowX = true;
            bool bAllItemsEmptyInRowY = true;
            int nCount = X.Length;
            for (int i = 0; i < nCount; i++)
            {
                // Every cell is read as a string, so this assumes the DataSet inferred only string
                // columns; DBNull counts as empty.
                if (!string.IsNullOrEmpty(X[i] as string))
                {
                    bAllItemsEmptyInRowX = false;
                    break;
                }
            }
            for (int i = 0; i < nCount; i++)
            {
                if (!string.IsNullOrEmpty(Y[i] as string))
                {
                    bAllItemsEmptyInRowY = false;
                    break;
                }
            }

            // Empty rows are placed last before the direction is considered, so descending sorts
            // also leave the padding rows at the bottom.
            if (bAllItemsEmptyInRowX)
            {
                if (bAllItemsEmptyInRowY)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else if (bAllItemsEmptyInRowY)
            {
                return -1;
            }

            // A DBNull or non-string cell becomes "", so it takes part in a string comparison.
            string strX = X[this.ColumnIndex] as string ?? "";
            string strY = Y[this.ColumnIndex] as string ?? "";
            double dblXValue;
            double dblYValue;

            if (SortDirection == System.ComponentModel.ListSortDirection.Ascending)
            {
                // Both values must parse for a numeric comparison: "9" comes before "10"
                // numerically, but "10" against "abc" compares as strings.
                if (double.TryParse(strX, out dblXValue) && double.TryParse(strY, out dblYValue))
                {
                    return dblXValue.CompareTo(dblYValue);
                }
                else
                {
                    return strX.CompareTo(strY);
                }
            }
            else
            {
                // Descending swaps the operands, not the result, and uses the same numeric and
                // string fallback.
                if (double.TryParse(strX, out dblXValue) && double.TryParse(strY, out dblYValue))
                {
                    return dblYValue.CompareTo(dblXValue);
                }
                else
                {
                    return strY.CompareTo(strX);
                }
            }
        }
    }
}
