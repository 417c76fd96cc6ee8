using System.Drawing;
using System.IO;
using System.Reflection;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Helper class for load bitmap from the resource dll
    /// </summary>
    class ResourceAssembly
    {
        private static Assembly m_BomResourcesAssembly = null;       // to be lazy loaded
        private const string    m_AssemblyName = "AstBomResources";           // name of the dll
        private const string    m_ManifestResourcePart = "AstBomResources.Resources."; // path part to image inside the resource dll

        /// <summary>
        /// Set after a failed load, so later calls return false at once and do not retry.
        /// </summary>
        private static bool     m_bModuleFailedToLoad = false;       // artificial internal flag


        // private constructor
        private ResourceAssembly() { }

        private static bool ModuleWasLoaded()
        {
            if (m_BomResourcesAssembly == null && !m_bModuleFailedToLoad)
            {
                try
                {
                    // Loaded by name once and then cached for the life of the process.
                    m_BomResourcesAssembly = Assembly.Load(m_AssemblyName);
                }
                catch (System.Exception)
                {
                    m_BomResourcesAssembly = null;
                    m_bModuleFailedToLoad = true;
                }
            }
            return m_BomResourcesAssembly != null;
        }

        // use to load the requested bitmap
        public static Bitmap getBimapFromResourcesDLL(string _bmpName)
        {
            Bitmap   bmp = null;
            // Gives null for a null or empty name, a module that did not load, a missing resource,
            // or a stream that is not an image; exceptions are swallowed.
            if (!string.IsNullOrEmpty(_bmpName) && ModuleWasLoaded())
            {
                try
                {
                    // The resource name is the fixed prefix plus the given name, e.g.
                    // "AstBomResources.Resources." + "logo.bmp".
                    Stream bmpstream = m_BomResourcesAssembly.GetManifestResourceStream(m_ManifestResourcePart + _bmpName);
                    if (bmpstream != null)
                        bmp = new Bitmap(bmpstream);
                }
                catch (System.Exception)
                {
                }
            }
            return bmp;
        }
    }
}
