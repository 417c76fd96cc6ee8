/*
 * Runs settings commands in argument order for the tests. Each command word takes its own
 * arguments through args[++i], each printing command writes one line, and a word matching no case
 * is passed over.
 */
using System;
using Autodesk.AdvanceSteel;
using Autodesk.AdvanceSteel.ASSettings;
using Microsoft.Win32;

// Usage: SettingsProbe <command> <args...> [; <command> <args...>]...
static class Program
{
    static void Main(string[] args)
    {
        // Started and stopped as the BOM program does, so the user file is flushed at exit.
        ASServicesMgd.InitializeManagedComponents();
        var h = ASSettingsHandler.Instance;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "get": Console.WriteLine(h.GetValue(args[++i], args[++i], "<none>")); break;
                case "set": h.SetValue(args[++i], args[++i], args[++i]); break;
                case "delete": h.DeleteKey(args[++i]); break;
                case "children": Console.WriteLine(string.Join(",", h.GetAllChildKeyNames(args[++i], bool.Parse(args[++i])))); break;
                // Writes a string value straight to the platform registry, bypassing the settings
                // store, to seed keys the path helpers read.
                case "reg": Registry.SetValue(args[++i], args[++i], args[++i]); break;
                case "suffix": Console.WriteLine(ASSettingsUtils.AddCountrySuffixToPath()); break;
                case "paths":
                    // Seven fields joined by '|'; the tests index the output by this order.
                    Console.WriteLine(string.Join("|", ASSettingsUtils.AdvanceSteelDataPath, ASSettingsUtils.DatabaseConfigurationPath,
                        ASSettingsUtils.XSLTTransformationsPath, ASSettingsUtils.InstalledLanguageID, ASSettingsUtils.GetLastProductLanguageId(),
                        ASSettingsUtils.GetAcadInstallPath(), ASSettingsUtils.GetASCInstallPath()));
                    break;
            }
        }
        ASServicesMgd.UninitializeManagedComponents();
    }
}
