using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Advance.AdvPalette
{
    /// <summary>
    /// A palette: its look, its host command separators and its groups of categories. The palette
    /// file (&lt;name&gt;.xml and the per-user copy &lt;name&gt;_User.xml) is this class written by
    /// XmlSerializer.
    /// </summary>
    public class PaletteData
    {
        public PaletteData()
        {
            Id = "";
            Name = "";
            Version = "";
            Image = "";
            ResourceDll = "";
            PreviewResourceDll = "";
            PreviewStartImages = new List<string>();
            FavoritesCategoryId = -1;
            SeparatorCommands = "";
            SeparatorCommandArguments = "";
            Groups = new List<PaletteGroup>();
        }
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>Compared with the patch file's version (PaletteWindow.PatchPaletteXML).</summary>
        public string Version { get; set; }
        public string Image { get; set; }
        public string ResourceDll { get; set; }
        public string PreviewResourceDll { get; set; }
        public List<string> PreviewStartImages { get; set; }
        /// <summary>A PaletteDisplayStyle value: 0 tiles, 1 list with preview side bar.</summary>
        public int PaletteDisplayStyle { get; set; }
        public bool AllowEditing { get; set; }
        public bool AutoHide { get; set; }
        /// <summary>Index (and Id) of the favourites category; -1 for none.</summary>
        public int FavoritesCategoryId { get; set; }
        /// <summary>Text in item commands that stands for the ";" between host commands.</summary>
        public string SeparatorCommands { get; set; }
        /// <summary>Text in item commands that stands for the space between a command and its arguments.</summary>
        public string SeparatorCommandArguments { get; set; }
        public List<PaletteGroup> Groups { get; set; }

        public void Serialize(string path)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(PaletteData)).Serialize(stream, this);
            }
        }

        public void Deserialize(string path)
        {
            PaletteData read;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                read = (PaletteData)new XmlSerializer(typeof(PaletteData)).Deserialize(stream);
            }
            foreach (PropertyInfo property in typeof(PaletteData).GetProperties())
            {
                property.SetValue(this, property.GetValue(read));
            }
        }
    }

    public class PaletteGroup
    {
        public PaletteGroup()
        {
            Categories = new List<PaletteCategory>();
        }
        public List<PaletteCategory> Categories { get; set; }
    }

    /// <summary>
    /// One button of a category: the host command it sends and its images (several for a state
    /// button, one per state).
    /// </summary>
    public class PaletteItem
    {
        public PaletteItem()
        {
            Id = "";
            Command = "";
            Description = "";
            PreviewText = "";
            Images = new List<string>();
            PreviewImages = new List<string>();
        }
        public string Id { get; set; }
        public string Command { get; set; }
        public string Description { get; set; }
        public string PreviewText { get; set; }
        public List<string> Images { get; set; }
        public List<string> PreviewImages { get; set; }
        /// <summary>The item is a separator line on a row of its own.</summary>
        public bool AddSeparator { get; set; }
        /// <summary>The item ends its row.</summary>
        public bool IsRowEnder { get; set; }
        /// <summary>Drop place holder while an item is dragged; never saved.</summary>
        [XmlIgnore]
        public bool IsDummy { get; set; }
        public bool IsStateButton { get; set; }
        public int CurrentState { get; set; }
        /// <summary>Passed with the command to the host (IssueRevitCommand).</summary>
        public int NoInputElements { get; set; }
    }

    public enum PaletteDisplayStyle
    {
        POSITION_SIDEBAR = 1
    }

    public enum eDragStatus
    {
        kDragBegan,
        kDuringDrag,
        kDragEnded
    }
}
