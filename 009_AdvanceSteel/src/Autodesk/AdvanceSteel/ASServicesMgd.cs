/*
 * Static helpers that convert native strings to managed ones and start up or shut down the managed
 * components.
 */
using Autodesk.AdvanceSteel.ASSettings;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel;

public partial class ASServicesMgd
{
    private ASServicesMgd()
    {
    }

    unsafe static public string ManagedString(AstString* strToConvert)
    {
        // The native call returns a pointer to UTF-16 text, which is copied into a new managed
        // string.
        return Marshal.PtrToStringUni((nint)ASServices_ManagedString(strToConvert));
    }

    static public void InitializeManagedComponents()
    {
        InitializeComponents_Managed();
    }

    static public void UninitializeManagedComponents()
    {  
        // unload all managed components
        ASSettingsHandler.Instance.UninitializeComponents();
    }
}
