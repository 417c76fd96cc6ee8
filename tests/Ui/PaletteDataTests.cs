/*
 * Checks the palette XML model. The sample Tools.xml is read into groups, categories and items,
 * edited as edit mode would, saved to a temporary user copy and read back. A category inside a
 * patch file is also read on its own with XmlSerializer. The read-back checks show which item
 * fields survive the save.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Advance.AdvPalette;
using Xunit;

namespace SteelAddOns.Tests.Ui
{
    /// <summary>
    /// 017's palette file: the shipped sample read, an edited copy saved and read back (as the
    /// palette saves its user copy), and a category read from a patch file the way PatchPaletteXML reads it.
    /// </summary>
    public class PaletteDataTests
    {
        private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UX", "Tools.xml");

        [Fact]
        public void SamplePaletteIsReadAndAnEditedUserCopyIsSavedAndReadBack()
        {
            var palette = new PaletteData();
            palette.Deserialize(Sample);
            // The first category of the first group, Objects in the sample.
            var objects = palette.Groups[0].Categories[0];
            Assert.Equal("Tools", palette.Id);
            Assert.Equal(-1, palette.FavoritesCategoryId);
            Assert.Equal("#", palette.SeparatorCommands);
            Assert.Equal(new[] { "Objects", "Connections" }, palette.Groups[0].Categories.Select(c => c.Name));
            Assert.True(objects.Items[1].IsRowEnder);
            Assert.True(objects.Items[2].AddSeparator);
            Assert.Equal(new[] { "SnapOff.png", "SnapOn.png" }, objects.Items[3].Images);

            // Edit mode: an item dragged away (a drop place holder shown), a state switched, a category added.
            objects.Items.RemoveAt(0);
            // The placeholder sits at index 1 after the removal, pushing the two-image item from
            // index 2 to 3, so the next line edits that item.
            objects.Items.Insert(1, new PaletteItem { IsDummy = true, Command = "PLACEHOLDER" });
            objects.Items[3].CurrentState = 1;
            palette.Groups[0].Categories.Add(new PaletteCategory { Name = "Mine", Id = "2" });

            string user = Path.Combine(Path.GetTempPath(), "Tools_User-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                palette.Serialize(user);
                var read = new PaletteData();
                read.Deserialize(user);
                var items = read.Groups[0].Categories[0].Items;
                // The first item read back is the sample's former second item, because the
                // original first was removed.
                Assert.Equal("PLATE", items[0].Command);
                // The placeholder is not saved as a dummy: it reads back with IsDummy false.
                Assert.False(items[1].IsDummy);
                // CurrentState 1 and both images of the item at index 3 survive the round trip.
                Assert.Equal(1, items[3].CurrentState);
                Assert.Equal(2, items[3].Images.Count);
                // The added category comes third, after Objects and Connections.
                Assert.Equal("2", read.Groups[0].Categories[2].Id);
            }
            finally
            {
                // The temporary copy is deleted even when an assertion fails.
                File.Delete(user);
            }
        }

        [Fact]
        public void PatchCategoryIsReadLikePatchPaletteXml()
        {
            var patch = XElement.Parse(
                "<Patches><Patch><Version>2</Version><Palette><PaletteName>Tools</PaletteName></Palette>" +
                "<Add><PaletteCategory><Name>Objects</Name><Id>0</Id><Items><PaletteItem><Command>COLUMN</Command>" +
                "<Description>Column</Description><Images><string>Column.png</string></Images><NoInputElements>2</NoInputElements>" +
                "</PaletteItem></Items></PaletteCategory></Add></Patch></Patches>");

            var serializer = new XmlSerializer(typeof(PaletteCategory));
            // Only the first PaletteCategory inside an Add element is deserialized, through a
            // reader on that element.
            var category = (PaletteCategory)serializer.Deserialize(patch.Descendants("Add").Descendants("PaletteCategory").First().CreateReader());

            Assert.Equal("Objects", category.Name);
            var item = Assert.Single(category.Items);
            Assert.Equal("COLUMN", item.Command);
            Assert.Equal(2, item.NoInputElements);
            Assert.Equal(new[] { "Column.png" }, item.Images);
            // PreviewImages is absent from the patch and reads as an empty collection, not null.
            Assert.Empty(item.PreviewImages);
        }
    }
}
