// Polyfills: .NET Core 3.0+ WinForms APIs that net48 lacks (Application.SetHighDpiMode, HighDpiMode),
// linked into the WinForms programs whose files use them. net48 sets its DPI awareness from the
// application manifest, so the call reports that the mode was not changed.
namespace System.Windows.Forms
{
    internal enum HighDpiMode
    {
        DpiUnaware,
        SystemAware,
        PerMonitor,
        PerMonitorV2,
        DpiUnawareGdiScaled
    }

    internal static class ApplicationPolyfills
    {
        extension(Application)
        {
            public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
        }
    }
}
