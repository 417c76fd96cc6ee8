using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SteelAddOns.Tests.AddIns
{
    /// <summary>018's registry lookups when values are missing or the user's differ from the machine's.</summary>
    public class AsMetalPluginRulesTests
    {
        const string Product = @"Software\Autodesk\AutoCAD\R22.0\ACAD-1026";

        static string Value(string hive, string key, string name, string value) =>
            $"<Value key='{hive}\\{key}' name='{name}' value='{value}' />";

        static string Run(string registry)
        {
            string dir = Path.Combine(Path.GetTempPath(), "asmetalrules-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string input = Path.Combine(dir, "document.xml");
            File.WriteAllText(input, "<Document name='Hall.dwg'><Registry>" + registry + "</Registry></Document>");
            // A failure inside the add-in is its own business: the host sees a command that ran (exit code 0).
            string output = AsMetalPluginTests.RunRunner(dir, input);
            Directory.Delete(dir, true);
            Assert.Contains("command StartASMetal: ASMetalPlugin.CommandsClass.StartASMetal", output);
            return output;
        }

        [Fact]
        public void UsersContentWinsAndMissingValuesLoadNothing()
        {
            string machine = Value("HKEY_LOCAL_MACHINE", Product, "DataPath", "/data/")
                + Value("HKEY_CURRENT_USER", Product, "LastUsedProdLang", "419");

            // The user's content, in any case, is used over the machine's; its name keeps its case in the path.
            string output = Run(machine + Value("HKEY_CURRENT_USER", Product + @":419\ProductSpecific\Content", "Current", "Rus")
                + Value("HKEY_LOCAL_MACHINE", Product + @":419\ProductSpecific\Content", "Current", "ENU"));
            Assert.Contains("host: partial menu not loaded, no such file: /data/Rus/Steel\\Support\\Toolbars\\asmet.cui", output);

            output = Run(machine + Value("HKEY_CURRENT_USER", Product + @":419\ProductSpecific\Content", "Current", "ENU")
                + Value("HKEY_LOCAL_MACHINE", Product + @":419\ProductSpecific\Content", "Current", "RUS"));
            Assert.DoesNotContain("partial menu", output);

            // A blank user value falls back to the machine's.
            output = Run(machine + Value("HKEY_CURRENT_USER", Product + @":419\ProductSpecific\Content", "Current", " ")
                + Value("HKEY_LOCAL_MACHINE", Product + @":419\ProductSpecific\Content", "Current", "RUS"));
            Assert.Contains("partial menu not loaded, no such file: /data/RUS/", output);

            // No language, hence no content, and no BinPath: nothing loaded or started, no failure.
            output = Run(Value("HKEY_LOCAL_MACHINE", Product, "DataPath", "/data/"));
            Assert.DoesNotContain("partial menu", output);
            Assert.DoesNotContain("started", output);
        }
    }
}
