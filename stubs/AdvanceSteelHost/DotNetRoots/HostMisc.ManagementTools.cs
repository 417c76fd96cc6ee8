// Stand-ins for host functions the Management Tools call (Autodesk.AdvanceSteel.DotNetRoots):
// the product UI language folder and getting a running COM server by ProgID.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel.DotNetRoots
{
    public static class NativeMethods
    {
        /// <summary>The UI language folder name of the running product (e.g. "en-US"), as a native string.</summary>
        public static IntPtr acudGetProductUILanguage()
        {
            return Marshal.StringToHGlobalAuto(CultureInfo.CurrentUICulture.Name);
        }
    }

    public static class Marshal2
    {
        /// <summary>The running object registered for progId (COM); throws when none runs.</summary>
        public static object GetActiveObject(string progId)
        {
            return Marshal.GetActiveObject(progId);
        }
    }
}

