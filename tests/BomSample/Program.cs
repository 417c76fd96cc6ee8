/*
 * Command-line companion to the tests with two modes. make resolves the data path from the
 * settings; when none is set, it writes one into the machine settings file beside the settings
 * assembly and into the running settings instance. It then writes the sample data there and prints
 * where the store and model are. host starts BomViewer.exe from this program's folder with the
 * given arguments, serves the pipe named after the child's process id, and prints the received
 * derived object once the child exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Autodesk.AdvanceSteel.ASSettings;

namespace BomSample
{
    /// <summary>
    /// BomSample make &lt;folder&gt;: writes the sample template store, prompts and model (DataPath from
    /// the settings beside ASSettings.dll; when they have none, &lt;folder&gt;/data is written there).
    /// BomSample host &lt;BomViewer arguments&gt;: starts BomViewer.exe as the host does and prints
    /// what it sends over its pipe.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            if (args.Length == 2 && args[0] == "make")
            {
                // A full path keeps the printed locations and any written DataPath independent of
                // the working directory.
                string folder = Path.GetFullPath(args[1]);
                string dataPath = ASSettingsUtils.AdvanceSteelDataPath;
                if (string.IsNullOrEmpty(dataPath))
                {
                    dataPath = Path.Combine(folder, "data");
                    // Persists DataPath in the settings file for later processes, and the next
                    // line sets it in this one so the value holds for the rest of this run.
                    WriteDataPath(Path.Combine(Path.GetDirectoryName(typeof(ASSettingsUtils).Assembly.Location), "ASSettings_Advance.xml"), dataPath);
                    ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", dataPath);
                }
                BomSampleData.Create(dataPath, Path.Combine(folder, "models"));
                Console.WriteLine("template store: " + Autodesk.AdvanceSteel.AstBomReport.BomDbAccess.StorePath(Autodesk.AdvanceSteel.AstBomReport.eReportLocation.kAdvance));
                Console.WriteLine("model: " + Path.Combine(folder, "models", "Tower.dwg") + " (extract Tower/Extracts/Tower.xml)");
                return 0;
            }
            if (args.Length > 1 && args[0] == "host")
            {
                string viewer = Path.Combine(bin, "BomViewer.exe");
                // Each argument is wrapped in double quotes, so paths with spaces stay one
                // argument.
                string viewerArgs = string.Join(" ", args.Skip(1).Select(a => "\"" + a + "\""));
                // Mono.Runtime exists only under Mono, where the exe is started through the mono
                // launcher with the exe path as its first argument.
                bool mono = Type.GetType("Mono.Runtime") != null;
                var start = new ProcessStartInfo(mono ? "mono" : viewer, (mono ? "\"" + viewer + "\" " : "") + viewerArgs) { UseShellExecute = false };
                using (Process p = Process.Start(start))
                {
                    var pipe = new BomHostPipe();
                    // The pipe is served with the child's id, which is known only after
                    // Process.Start.
                    Task<bool> receive = Task.Run(() => pipe.Receive(p.Id));
                    p.WaitForExit();
                    // After the child exits, the receive gets up to 5 more seconds before the
                    // program reports that nothing came.
                    if (receive.Wait(5000) && receive.Result)
                        Console.Write(pipe);
                    else
                        Console.WriteLine("nothing received over the pipe");
                    // The child's exit code becomes this program's exit code.
                    return p.ExitCode;
                }
            }
            Console.WriteLine("usage: BomSample make <folder> | BomSample host <BomViewer arguments>");
            return 1;
        }

        /// <summary>Adds HKEY_LOCAL_MACHINE\Environment\DataPath to the machine settings file.</summary>
        static void WriteDataPath(string file, string dataPath)
        {
            var doc = new XmlDocument();
            if (File.Exists(file)) doc.Load(file);
            else doc.LoadXml("<?xml version=\"1.0\"?><ASSettingsData />");
            // Finds or appends the HKEY_LOCAL_MACHINE root, and below it the Environment key;
            // setting Name again on a found element leaves it unchanged.
            XmlElement root = (XmlElement)doc.DocumentElement.SelectSingleNode("Root[@Name='HKEY_LOCAL_MACHINE']") ?? (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("Root"));
            root.SetAttribute("Name", "HKEY_LOCAL_MACHINE");
            XmlElement key = (XmlElement)root.SelectSingleNode("Key[@Name='Environment']") ?? (XmlElement)root.AppendChild(doc.CreateElement("Key"));
            key.SetAttribute("Name", "Environment");
            // Each call appends a new DataPath value element of type String under the Environment
            // key.
            XmlElement value = (XmlElement)key.AppendChild(doc.CreateElement("Value"));
            value.SetAttribute("Name", "DataPath");
            value.SetAttribute("Type", "String");
            value.InnerText = dataPath;
            doc.Save(file);
        }
    }
}
