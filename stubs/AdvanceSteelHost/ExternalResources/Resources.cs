// Stand-in for the host's image resource assembly ExternalResources (ExternalResources.Properties.Resources):
// the bitmap of an id is read from ExternalResources\<id>.png (or .bmp) beside this assembly; an
// unknown id gives null, as a ResourceManager does.
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace ExternalResources.Properties
{
    public class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new FolderResourceManager()); }
        }

        private class FolderResourceManager : ResourceManager
        {
            public override object GetObject(string name)
            {
                return GetObject(name, null);
            }

            public override object GetObject(string name, CultureInfo culture)
            {
                string folder = Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location), "ExternalResources");
                foreach (string ext in new[] { ".png", ".bmp" })
                {
                    string file = Path.Combine(folder, name + ext);
                    if (File.Exists(file))
                        return new Bitmap(file);
                }
                return null;
            }
        }
    }
}
