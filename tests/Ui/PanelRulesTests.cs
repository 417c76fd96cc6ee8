using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using Advance.AdvPalette;
using Xunit;

namespace SteelAddOns.Tests.Ui
{
    /// <summary>
    /// Rules under 002's results grid and 017's palette file: the results sort, and a palette file
    /// read over a palette in use.
    /// </summary>
    public class PanelRulesTests
    {
        [Fact]
        public void ResultsSortKeepsPaddingRowsLastAndComparesNumbersAsNumbers()
        {
            // Rows as ReadXML and the padding of empty rows leave them: string cells only.
            var table = new DataTable("item");
            table.Columns.Add("Mark");
            table.Columns.Add("Length");
            table.Rows.Add("B10", "9");
            table.Rows.Add("B2", "10");
            table.Rows.Add("", "");
            table.Rows.Add("a", "abc");
            DataView view = table.DefaultView;

            var comparer = (IComparer)Activator.CreateInstance(Type.GetType("Advance.AdvDataPanel.RowComparer, AdvDataPanel", true), true);
            Action<string, object> set = (name, value) => comparer.GetType().GetProperty(name).SetValue(comparer, value);
            set("ColumnIndex", 1);
            Assert.True(comparer.Compare(view[0], view[1]) < 0);            // 9 < 10 as numbers
            Assert.True(comparer.Compare(view[1], view[3]) < 0);            // "10" < "abc" as text
            Assert.Equal(1, comparer.Compare(view[2], view[0]));            // padding after a real row
            Assert.Equal(-1, comparer.Compare(view[3], view[2]));
            Assert.Equal(0, comparer.Compare(view[2], view[2]));

            set("SortDirection", ListSortDirection.Descending);
            Assert.True(comparer.Compare(view[0], view[1]) > 0);
            Assert.True(comparer.Compare(view[3], view[1]) < 0);
            Assert.Equal(1, comparer.Compare(view[2], view[3]));            // still last
            set("ColumnIndex", 0);
            Assert.True(comparer.Compare(view[0], view[1]) > 0);            // "B10" before "B2" as text, reversed
        }

        [Fact]
        public void PaletteFileWithoutOptionalPartsTakesTheDefaultsAndAFailedReadKeepsThePalette()
        {
            string file = Path.Combine(Path.GetTempPath(), "Bare-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var palette = new PaletteData();
                palette.Deserialize(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UX", "Tools.xml"));

                // A missing or broken user copy throws and leaves the palette in use as it was.
                Assert.ThrowsAny<IOException>(() => palette.Deserialize(file));
                File.WriteAllText(file, "<PaletteData><Id>Bare</Id><Groups>");
                Assert.ThrowsAny<InvalidOperationException>(() => palette.Deserialize(file));
                Assert.Equal("Tools", palette.Id);
                Assert.Equal(2, palette.Groups[0].Categories.Count);

                // A file naming only the palette replaces everything, with the class's defaults.
                File.WriteAllText(file, "<PaletteData><Id>Bare</Id><Groups><PaletteGroup><Categories><PaletteCategory><Name>C</Name>" +
                    "<Items><PaletteItem><Command>LINE</Command></PaletteItem></Items></PaletteCategory></Categories></PaletteGroup></Groups></PaletteData>");
                palette.Deserialize(file);
                Assert.Equal("Bare", palette.Id);
                Assert.Equal(-1, palette.FavoritesCategoryId);
                Assert.Equal("", palette.SeparatorCommands);
                Assert.Empty(palette.PreviewStartImages);
                PaletteItem item = Assert.Single(Assert.Single(Assert.Single(palette.Groups).Categories).Items);
                Assert.Equal("", item.Description);
                Assert.Empty(item.Images);
                Assert.False(item.IsStateButton);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
