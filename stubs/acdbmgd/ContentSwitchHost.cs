// Stand-in for the CAD host's DynamicLinker.ProductLcid and HostApplicationServices product registry
// roots (acdbmgd), as read by the content switch (006) by name and by reflection.
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.Runtime.SystemObjects
{
    public static class DynamicLinker
    {
        /// <summary>
        /// The product's language: the last used product language recorded under the product
        /// key (hex LCID, e.g. "409"), else the current UI culture.
        /// </summary>
        public static int ProductLcid
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\AutoCAD\R25.1\ACAD-9126"))
                {
                    if (key?.GetValue("LastUsedProdLang") is string lang)
                        return int.Parse(lang, NumberStyles.HexNumber);
                }
                return CultureInfo.CurrentUICulture.LCID;
            }
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        /// <summary>Product key of the running language, relative to HKEY_LOCAL_MACHINE.</summary>
        public string MachineRegistryProductRootKey =>
            @"Software\Autodesk\AutoCAD\R25.1\ACAD-9126:" + Runtime.SystemObjects.DynamicLinker.ProductLcid.ToString("X");

        /// <summary>The same product key, relative to HKEY_CURRENT_USER.</summary>
        public string UserRegistryProductRootKey => MachineRegistryProductRootKey;
    }
}
