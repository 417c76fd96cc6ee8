/*
 * Turns an image name into a WPF BitmapImage and caches each result per instance, placeholders
 * included. GetImage asks GetResourceAssembly for a managed assembly, probing ResourcePath, then
 * AlternativeResourcePath, then this assembly's own folder. When no assembly comes back, the DLL
 * is opened as a native module and its bitmap resource is converted into a PNG stream for WPF.
 * State is shared through dictionaries: assemblies by DLL name, module handles by DLL name and
 * finished bitmaps by image name. A DLL that opened natively is also listed in
 * m_UnmanagedResources, so later calls skip the managed probe for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Linq;
using Autodesk.AdvanceSteel;

namespace Advance.AdvDataPanel
{
    /// <summary>
    /// Loads and caches images by name. The sources are tried in this order: a managed resource
    /// assembly, a native resource DLL, a file under ResourcePath, then the embedded placeholder.
    /// Owns the native module handles and frees them on dispose or finalization.
    /// </summary>
    public class BitmapUtils : IDisposable
    {
        /// <summary>
        /// Maps a DLL name to its loaded assembly; a null value records that no file was found in
        /// any probed folder, so later lookups return null without touching the disk.
        /// </summary>
        private Dictionary<string, Assembly> m_ResourceAssemblyDict = new Dictionary<string, Assembly>();
        /// <summary>
        /// Keyed by image name only: once a name is cached, later calls get that bitmap whatever
        /// resourceDllName they pass.
        /// </summary>
        private Dictionary<string, BitmapImage> m_Bitmaps = new Dictionary<string, BitmapImage>();
        /// <summary>
        /// Used as a plain prefix with nothing inserted before the file name, so it must already
        /// end with a path separator.
        /// </summary>
        private string m_strResourcePath = "";
        private string m_strAlternativeResourcePath = "";
        /// <summary>
        /// DLL names that opened as native modules; GetResourceAssembly returns null for these at
        /// once, so no managed load is tried again.
        /// </summary>
        private List<string> m_UnmanagedResources = new List<string>();
        /// <summary>
        /// Working slot for the current handle; each dictionary lookup overwrites it, and the
        /// handles themselves are held in m_ModuleHandles.
        /// </summary>
        private IntPtr m_hMod = IntPtr.Zero;
        private Dictionary<string, IntPtr> m_ModuleHandles = new Dictionary<string, IntPtr>();

        public BitmapUtils(string strResourcePath, string strAlternativeResourcePath)
        {
            m_strResourcePath = strResourcePath;
            m_strAlternativeResourcePath = strAlternativeResourcePath;
        }

        ~BitmapUtils()
        {
            Dispose(false);
        }

        public string ResourcePath
        {
            get { return m_strResourcePath; }
            set { m_strResourcePath = value; }
        }
        public string AlternativeResourcePath
        {
            get { return m_strAlternativeResourcePath; }
            set { m_strAlternativeResourcePath = value; }
        }

        /// <summary>
        /// Returns the cached or newly probed assembly; the result is null for a name in
        /// m_UnmanagedResources, for an empty name, or for a DLL found in none of the three
        /// folders.
        /// </summary>
        private Assembly GetResourceAssembly(string resourceDllName)
        {
            // Checked before the cache, so a DLL already known to be native never triggers a
            // managed load.
            if (m_UnmanagedResources.Contains(resourceDllName) == true)
                return null;

            Assembly asmResourceAssembly = null;

            try
            {
                // On a cache hit, TryGetValue has already filled asmResourceAssembly, possibly
                // with null, and the probing below is skipped.
                if (
                    string.IsNullOrEmpty(resourceDllName) == false
                    &&
                    m_ResourceAssemblyDict.TryGetValue(resourceDllName, out asmResourceAssembly) == false
                   )
                {
                    string strFullFilePath = ResourcePath + resourceDllName;
                    if (File.Exists(strFullFilePath))
                    {
                        asmResourceAssembly = ASAssemblyLocator.LoadFromAssemblyPath(strFullFilePath);
                    }
                    else if (string.IsNullOrEmpty(AlternativeResourcePath) == false)
                    {
                        strFullFilePath = AlternativeResourcePath + resourceDllName;
                        if (File.Exists(strFullFilePath))
                        {
                            asmResourceAssembly = ASAssemblyLocator.LoadFromAssemblyPath(strFullFilePath);
                        }
                    }

                    if (asmResourceAssembly == null)
                    {
                        // Last resort is the folder of this executing assembly; a trailing
                        // backslash is added when missing, so the DLL name is appended as a file
                        // in that folder and not joined onto the folder's name.
                        strFullFilePath = Assembly.GetExecutingAssembly().Location;
                        strFullFilePath = Path.GetDirectoryName(strFullFilePath);
                        if (strFullFilePath.EndsWith("\\") == false)
                        {
                            strFullFilePath += "\\";
                        }

                        strFullFilePath += resourceDllName;
                        if (File.Exists(strFullFilePath))
                        {
                            asmResourceAssembly = ASAssemblyLocator.LoadFromAssemblyPath(strFullFilePath);
                        }
                    }

                    // Reached only when no load threw, so a null stored here means the file was in
                    // none of the folders; if a load throws, nothing is stored and the next call
                    // probes again.
                    m_ResourceAssemblyDict.Add(resourceDllName, asmResourceAssembly);
                }
            }
            catch (Exception oEx)
            { }

            return asmResourceAssembly;
        }

        /// <summary>
        /// Returns the cached bitmap or builds one; a null image makes TryGetValue throw, and the
        /// outer catch then turns that into a null result.
        /// </summary>
        public BitmapImage GetImage(string image, string resourceDllName)
        {
            BitmapImage bmp = null;

            try
            {
                if (m_Bitmaps.TryGetValue(image, out bmp) == false)
                {
                    if (string.IsNullOrEmpty(resourceDllName) == false)
                    {
                        Assembly resourceAssembly = GetResourceAssembly(resourceDllName);
                        if (resourceAssembly != null)
                        {
                            string strAssemblyName = resourceAssembly.ManifestModule.ScopeName;
                            // ScopeName is the module file name, and dropping its last four
                            // characters removes the extension: Icons.dll with Arrow.png gives
                            // Icons.Arrow.png, then Icons.Resources.Arrow.png if the first is
                            // missing.
                            string strResourceName = strAssemblyName.Substring(0, strAssemblyName.Length - 4) + "." + image;
                            Stream resourceStream = resourceAssembly.GetManifestResourceStream(strResourceName);
                            if (resourceStream == null)
                            {
                                strResourceName = strAssemblyName.Substring(0, strAssemblyName.Length - 4) + ".Resources." + image;
                                resourceStream = resourceAssembly.GetManifestResourceStream(strResourceName);
                            }

                            if (resourceStream != null)
                            {
                                bmp = new BitmapImage();
                                bmp.BeginInit();
                                bmp.StreamSource = resourceStream;
                                bmp.EndInit();
                            }                            
                        }
                        else
                        {
                            // Any failure in this block, such as a missing bitmap resource, leaves
                            // bmp null, so the file and placeholder fallback below takes over.
                            try
                            {
                                //try to find the resource inside the resource DLL
                                if (m_ModuleHandles.TryGetValue(resourceDllName, out m_hMod) == false)
                                {
                                    // Each module handle is loaded once per DLL and reused for
                                    // later native lookups in that DLL.
                                    m_hMod = NativeMethods.LoadLibraryEx(resourceDllName, IntPtr.Zero, 0x00000040);
                                    // Only a successful load is recorded; after a failed load the
                                    // handle is zero, the next call tries again, and the zero
                                    // handle still reaches FromResource below.
                                    if (m_hMod != IntPtr.Zero)
                                    {
                                        m_UnmanagedResources.Add(resourceDllName);
                                        m_ModuleHandles.Add(resourceDllName, m_hMod);
                                    }
                                }

                                // The bitmap resource is looked up by the name without its
                                // extension, so Arrow.png is looked up as Arrow.
                                System.Drawing.Bitmap bitmap = System.Drawing.Bitmap.FromResource(m_hMod, Path.GetFileNameWithoutExtension(image));
                                // Pixels of exactly RGB 192,192,192 become transparent before the
                                // conversion.
                                bitmap.MakeTransparent(System.Drawing.Color.FromArgb(192, 192, 192));
                                bmp = new BitmapImage();

                                var stream = new MemoryStream();
                                // Re-encoding as PNG keeps that transparency when WPF decodes the
                                // stream.
                                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                                bmp.BeginInit();
                                stream.Seek(0, SeekOrigin.Begin);
                                // OnLoad makes EndInit decode the whole image, which is why the
                                // stream and the GDI+ bitmap can be disposed straight afterwards.
                                bmp.CacheOption = BitmapCacheOption.OnLoad;
                                bmp.StreamSource = stream;
                                bmp.DecodePixelHeight = bitmap.Height;
                                bmp.DecodePixelWidth  = bitmap.Width;
                                bmp.EndInit();
                                bmp.StreamSource.Dispose();
                                bitmap.Dispose();
                                stream.Dispose();
                            }
                            catch (Exception oEx)
                            { }
                        }
                    }

                    // Reached when the DLL name was empty or when neither the assembly nor the
                    // native module supplied the image.
                    if (bmp == null)
                    {
                        bmp = GetImageRelativeToXML(image);
                    }

                    // The result is cached even when it is the placeholder, so a file added under
                    // ResourcePath later is not picked up by this instance.
                    m_Bitmaps.Add(image, bmp);
                }
            }
            catch (Exception oEx)
            { }

            return bmp;
        }

        /// <summary>
        /// Looks for the image as a file directly under ResourcePath and otherwise returns the
        /// embedded placeholder; the result is null only if that lookup throws.
        /// </summary>
        private BitmapImage GetImageRelativeToXML(string image)
        {
            BitmapImage bmp = null;

            try
            {
                string strFullFileName = ResourcePath + image;
                if (File.Exists(strFullFileName))
                {
                    // The Uri is built as absolute from the concatenated path, so a relative
                    // ResourcePath makes it throw and null is returned.
                    bmp = new BitmapImage(new Uri(strFullFileName, UriKind.Absolute));
                }
                else
                {
                    bmp = GetImageFromAppResources("Dummy.png");
                }
            }
            catch (Exception oEx)
            { }

            return bmp;
        }

        /// <summary>
        /// Reads the image from this assembly's manifest resources under the
        /// Advance.AdvDataPanel.Resources prefix; the BitmapImage is returned even if the stream is
        /// missing and EndInit throws, so the result is never null.
        /// </summary>
        public static BitmapImage GetImageFromAppResources(string image)
        {
            BitmapImage bmp = new BitmapImage();

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                bmp.BeginInit();
                bmp.StreamSource = assembly.GetManifestResourceStream("Advance.AdvDataPanel.Resources." + image);
                bmp.EndInit();
            }
            catch (Exception oEx)
            { }

            return bmp;
        }

        #region IDisposable Members

        /// <summary>
        /// The modules are freed on both the dispose and finalizer paths, because the handles are
        /// unmanaged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //not managed
            foreach (IntPtr hMod in m_ModuleHandles.Values)
            {
                // Only handles stored in m_ModuleHandles are freed, and those are exactly the
                // non-zero LoadLibraryEx results.
                NativeMethods.FreeLibrary(hMod);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing the finalizer stops Dispose(false) from running later for modules that
            // are already freed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
