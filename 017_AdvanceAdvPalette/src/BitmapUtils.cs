/*
 * Finds a palette image by name, first as an embedded resource of a named resource assembly, then
 * as a file, and caches the result under the image name, assembly name and colour flag. The
 * resource folder is searched before the data folder, both for the assembly file and for the image
 * file. Images are decoded fully and frozen; grey versions are made by converting the pixels and
 * re-encoding them as PNG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Advance.AdvPalette
{
    /// <summary>
    /// Loads and caches the palette's images by name: from a managed resource assembly (the
    /// palette's ResourceDll in the resource or data folder), else from an image file in the
    /// resource or data folder. Images asked for without colour come back in grey.
    /// </summary>
    public class BitmapUtils : IDisposable
    {
        /// <summary>
        /// Misses are cached as null too, so a missing image is not searched for again.
        /// </summary>
        private readonly Dictionary<string, BitmapImage> m_Bitmaps = new Dictionary<string, BitmapImage>();
        /// <summary>
        /// Holds null for an assembly that was not found, so its folders are not searched again.
        /// </summary>
        private readonly Dictionary<string, Assembly> m_ResourceAssemblies = new Dictionary<string, Assembly>();
        private readonly string m_strDataPath;
        private readonly string m_strResourcePath;

        public BitmapUtils(string strDataPath, string strResourcePath)
        {
            // A null folder becomes "", and Path.Combine then leaves the bare name, which is
            // looked up relative to the current directory.
            m_strDataPath = strDataPath ?? "";
            m_strResourcePath = strResourcePath ?? "";
        }

        /// <summary>
        /// Returns null when the image is found nowhere.
        /// </summary>
        public BitmapImage GetImage(string image, string resourceDllName, bool bColor)
        {
            if (string.IsNullOrEmpty(image))
                return null;

            // For example "Beam.png|Tools.dll|False"; the colour and grey versions are cached
            // apart.
            string key = image + "|" + resourceDllName + "|" + bColor;
            if (m_Bitmaps.TryGetValue(key, out BitmapImage bmp))
                return bmp;

            Stream stream = null;
            Assembly resourceAssembly = GetResourceAssembly(resourceDllName);
            if (resourceAssembly != null)
            {
                string name = resourceAssembly.GetName().Name;
                // For an assembly named Tools this tries "Tools.Beam.png", then
                // "Tools.Resources.Beam.png".
                stream = resourceAssembly.GetManifestResourceStream(name + "." + image)
                    ?? resourceAssembly.GetManifestResourceStream(name + ".Resources." + image);
            }
            if (stream == null)
            {
                string file = FindFile(image);
                if (file != null)
                    stream = new MemoryStream(File.ReadAllBytes(file));
            }
            if (stream != null)
            {
                bmp = Load(stream);
                if (!bColor)
                    bmp = ToGrey(bmp);
            }
            m_Bitmaps[key] = bmp;
            return bmp;
        }

        /// <summary>
        /// Gets an image embedded in this assembly (Advance.AdvPalette.Resources.*).
        /// </summary>
        public static BitmapImage GetImageFromAppResources(string image)
        {
            return Load(Assembly.GetExecutingAssembly().GetManifestResourceStream("Advance.AdvPalette.Resources." + image));
        }

        public void Dispose()
        {
            m_Bitmaps.Clear();
            m_ResourceAssemblies.Clear();
        }

        private Assembly GetResourceAssembly(string resourceDllName)
        {
            if (string.IsNullOrEmpty(resourceDllName))
                return null;
            if (!m_ResourceAssemblies.TryGetValue(resourceDllName, out Assembly assembly))
            {
                string file = FindFile(resourceDllName);
                // Loaded from its path; when no folder has the file, null is cached.
                assembly = file != null ? Assembly.LoadFrom(file) : null;
                m_ResourceAssemblies[resourceDllName] = assembly;
            }
            return assembly;
        }

        private string FindFile(string name)
        {
            // Resource folder first, so a file there shadows one of the same name in the data
            // folder.
            foreach (string folder in new[] { m_strResourcePath, m_strDataPath })
            {
                string file = Path.Combine(folder, name);
                if (File.Exists(file))
                    return file;
            }
            return null;
        }

        private static BitmapImage Load(Stream stream)
        {
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            // OnLoad decodes the whole stream at EndInit; Freeze makes the image read-only and
            // usable from any thread.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.StreamSource = stream;
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        /// <summary>
        /// Grey copy that keeps the transparency.
        /// </summary>
        private static BitmapImage ToGrey(BitmapSource source)
        {
            // Bgra32 gives four bytes a pixel in the order blue, green, red, alpha.
            var bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            byte[] pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                // Weights 11 blue, 59 green, 30 red out of 100; pure red (0, 0, 255) gives 255 *
                // 30 / 100 = 76. The alpha byte at i + 3 is left as it was.
                byte grey = (byte)((pixels[i] * 11 + pixels[i + 1] * 59 + pixels[i + 2] * 30) / 100);
                pixels[i] = pixels[i + 1] = pixels[i + 2] = grey;
            }
            // Encoded as PNG and loaded again so that the grey copy is a BitmapImage like the
            // others.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight,
                bgra.DpiX, bgra.DpiY, PixelFormats.Bgra32, null, pixels, stride)));
            var stream = new MemoryStream();
            encoder.Save(stream);
            // Rewinds the stream, which Save left at its end, before it is decoded.
            stream.Position = 0;
            return Load(stream);
        }
    }
}
