/*
 * Plain data for one palette category: its name, its id, image names for the active, inactive and
 * background use, its items, and its preview image names. The constructor starts every string
 * empty and both lists empty rather than null.
 */
using System.Collections.Generic;

namespace Advance.AdvPalette
{
    public class PaletteCategory
    {
        public PaletteCategory()
        {
            Name = "";
            Id = "";
            Image = "";
            ImageInactive = "";
            BkgImage = "";
            Items = new List<PaletteItem>();
            PreviewCategoryImages = new List<string>();
        }
        public string Name { get; set; }
        public string Id { get; set; }
        public List<PaletteItem> Items { get; set; }
        public string Image { get; set; }
        public string ImageInactive { get; set; }
        public string BkgImage { get; set; }
        public List<string> PreviewCategoryImages { get; set; }
    }
}
