/*
 * Returns saw cut pictures by file name from the SawCuts folder under the host's images path, and
 * loads each name from disk at most once through a static cache.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Autodesk.AdvanceSteel.ASSettings;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>Saw cut pictures, loaded once from the host's images folder (SawCuts sub folder).</summary>
    public static class BeamSawBitmaps
    {
        static readonly Dictionary<string, Bitmap> s_cache = new Dictionary<string, Bitmap>();

        public static Bitmap getBitmap(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            if (!s_cache.TryGetValue(fileName, out Bitmap bmp))
            {
                string path = Path.Combine(Path.Combine(ASSettingsUtils.AdvanceSteelImagesPath, "SawCuts"), fileName);
                bmp = File.Exists(path) ? new Bitmap(path) : null;
                // A missing file is cached as null as well, so its absence is never checked again
                // for that name.
                s_cache[fileName] = bmp;
            }
            return bmp;
        }
    }
}
