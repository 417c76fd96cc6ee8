using System;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Advance.AdvSettings
{
    /// <summary>
    /// Theme settings shared by the data panel and the palettes (UXThemeSettings.xml, its per-user
    /// copy UXThemeSettings_User.xml). The file is this class written by XmlSerializer.
    /// </summary>
    public class SettingsData : IDisposable
    {
        public double Opacity { get; set; }
        public double PaletteItemOpacity { get; set; }
        public double PaletteCategoryOpacity { get; set; }
        public double PaletteTitleBarOpacity { get; set; }
        public double PaletteItemWidth { get; set; }
        public double PaletteItemHeight { get; set; }
        public double PaletteCategoryWidth { get; set; }
        public double PaletteCategoryHeight { get; set; }
        public string BkgColor { get; set; }
        public string TextColor { get; set; }
        public string PaletteItemBkgColor { get; set; }
        public string PaletteCategoryBkgColor { get; set; }
        public int PaletteItemColumns { get; set; }
        /// <summary>Background image name, looked up by the caller's BitmapUtils.</summary>
        public string Image { get; set; }
        /// <summary>Tooltip timer intervals in milliseconds.</summary>
        public double ToolTipInitialDelay { get; set; }
        public double ToolTipShowDuration { get; set; }

        /// <summary>
        /// Raised on the owner's thread after the settings file changed on disk and was read again.
        /// </summary>
        public event EventHandler HasChanged;

        private FileSystemWatcher m_Watcher;

        public SettingsData()
        {
        }

        /// <summary>
        /// Watches the settings file, so that a change written by the settings dialog (or another
        /// window sharing the file) is read again and announced on the owner's dispatcher.
        /// </summary>
        public SettingsData(string path, DispatcherObject owner)
        {
            m_Watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileName(path));
            m_Watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size;
            m_Watcher.Changed += (s, e) => owner.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    Deserialize(path);
                    HasChanged?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception)
                {
                }
            }));
            m_Watcher.EnableRaisingEvents = true;
        }

        public void Serialize(string path)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(SettingsData)).Serialize(stream, this);
            }
        }

        public void Deserialize(string path)
        {
            SettingsData read;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                read = (SettingsData)new XmlSerializer(typeof(SettingsData)).Deserialize(stream);
            }
            foreach (PropertyInfo property in typeof(SettingsData).GetProperties())
            {
                property.SetValue(this, property.GetValue(read));
            }
        }

        public void Dispose()
        {
            if (m_Watcher != null)
            {
                m_Watcher.Dispose();
                m_Watcher = null;
            }
        }
    }
}
