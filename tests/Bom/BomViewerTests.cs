/*
 * Runs the BOM program's jobs in-process by invoking BomViewer's non-public Main through
 * reflection. Each test runs on a fresh copy of the sample data in its own temporary folder, then
 * checks the files written under models/Tower/BOM and, for rdf jobs, what arrives over the host
 * pipe. The constructor points the DataPath setting at the test folder before BomSampleData.Create
 * runs, and Dispose deletes the folder again. The expected numbers come from the extract: two
 * HEA200 beams at 127.5 each give 255, plus 28.2, the two plates' 9.42 and four bolts at 0.12
 * (0.48), for a sum of 293.1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autodesk.AdvanceSteel.ASSettings;
using Autodesk.AdvanceSteel.AstBomReport;
using BomSample;
using Xunit;

namespace SteelAddOns.Tests.Bom
{
    /// <summary>
    /// The BOM program's jobs, started through BomViewer's Main as the host starts it, on the sample
    /// template store and model extract (BomSampleData) in a folder of the test's own.
    /// </summary>
    [Collection("ASSettings")]
    public class BomViewerTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own folder. The ASSettings collection
        /// makes xUnit run these tests one after another, which matters because every constructor
        /// rewrites DataPath on the one shared settings instance.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bom_" + Guid.NewGuid().ToString("N"));
        private readonly string _models;

        public BomViewerTests()
        {
            _models = Path.Combine(_dir, "models");
            // Set before the sample data is written, so DataPath names the same data folder that
            // the prompts and XSLT files are written to.
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", Path.Combine(_dir, "data"));
            BomSampleData.Create(Path.Combine(_dir, "data"), _models);
        }

        public void Dispose()
        {
            // Recursive, so the exports written under models/Tower/BOM are removed along with the
            // sample data.
            Directory.Delete(_dir, true);
        }

        private static void RunMain(params string[] args)
        {
            // Loads the viewer assembly by name and runs its entry point in this process, so a
            // host pipe served here must use this process's id.
            Type program = Assembly.Load("BomViewer").GetType("Autodesk.AdvanceSteel.BomViewer.Program");
            // The args array is wrapped in an object array so it reaches Main as its single
            // string[] parameter instead of being spread as separate arguments.
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        private string Bom(string file) => Path.Combine(_models, "Tower", "BOM", file);

        [Fact]
        public void TxtExportListsCumulatedPartsInUnitsWithFormulaAndTotal()
        {
            // The fourth argument is the template key (1 is the parts list), and the export name
            // TextExport_1_1.txt carries it.
            RunMain("/txt", _models, "Tower.dwg", "1", "0", "1");

            string[] lines = File.ReadAllLines(Bom("TextExport_1_1.txt"));
            // TrimStart tolerates a leading byte-order mark. The title line pairs the text of
            // prompt 1 in BOM.xml with the project name from the extract header.
            Assert.Equal("Bill of materials\tTower", lines[0].TrimStart('\uFEFF'));
            // B1 and B2 both have Num 1, so they give one row with quantity 2, total weight 2 x
            // 127.5 = 255 and formula total length 2 x 3000 = 6000.
            Assert.Equal(new[] { "Beam", "1\tHEA200\t2\t3000\t127.5\t255\t6000", "2\tIPE180\t1\t1500\t28.2\t28.2\t1500", "Plate" }, lines.Skip(2).Take(4));
            Assert.Contains("Sum\t293.1", lines);
            // The txt job leaves no process XML behind.
            Assert.False(File.Exists(BomUtils.GetProcessXMLFullPath()));
        }

        /// <summary>The footer row keeps its cells in their columns: Sum under Weight, the total under Total.</summary>
        [Fact]
        public void HtmlExportTakesTheNextFreeNumberAndKeepsCellsInTheirColumns()
        {
            RunMain("/html", _models, "Tower.dwg", "1", "0", "1");
            // Running the same export twice makes the second run take the next free number, giving
            // HtmlExport2.html.
            RunMain("/html", _models, "Tower.dwg", "1", "0", "1");

            string html = File.ReadAllText(Bom("HtmlExport2.html"));
            Assert.Contains("<tr><td>101</td><td>PL 10x200</td><td>2</td><td>300</td><td>4.71</td><td>9.42</td><td>600</td></tr>", html);
            // Four empty cells come before Sum because lblSum sits at the Left of the Weight
            // header and txtSum at that of the Total header, which puts them in the fifth and
            // sixth columns.
            Assert.Contains("<tr><td></td><td></td><td></td><td></td><td>Sum</td><td>293.1</td><td></td></tr>", html);
        }

        [Fact]
        public void SilentExcelExportIsNamedAfterTheTemplateAndKeepsCellsInTheirColumns()
        {
            RunMain("/excel", _models, "Tower.dwg", "1", "0", "1", "-", "0", "/Silent");

            // With /Silent, the workbook is named after the template's RunName, Parts list.
            string xls = File.ReadAllText(Bom("Parts list.xls")), empty = "<Cell><Data ss:Type=\"String\"></Data></Cell>";
            Assert.Contains("<Cell><Data ss:Type=\"String\">M16x50</Data></Cell><Cell><Data ss:Type=\"Number\">4</Data></Cell>", xls);
            // The same footer check as the html test, in Excel XML cells: four empty strings, Sum,
            // the number 293.1, then one empty string.
            Assert.Contains("<Row>" + string.Concat(Enumerable.Repeat(empty, 4)) + "<Cell><Data ss:Type=\"String\">Sum</Data></Cell><Cell><Data ss:Type=\"Number\">293.1</Data></Cell>" + empty + "</Row>", xls);
        }

        [Fact]
        public void RdfWithDetailsPathIsSavedAndUsedObjectsGoOverThePipe()
        {
            var host = new BomHostPipe();
            // The pipe server is started on a background task before RunMain, with this process's
            // id because Main runs in-process.
            Task<bool> received = Task.Run(() => host.Receive(Process.GetCurrentProcess().Id));

            RunMain("/p", _models, "Tower.dwg", "1", "0", "1", Bom("parts.rdf"));

            // The 10 second wait keeps the test from hanging when nothing connects; Result is
            // false if the stream ends early.
            Assert.True(received.Wait(10000) && received.Result);
            var document = new DataDynamics.ActiveReports.Document.Document();
            document.Load(Bom("parts.rdf"));
            Assert.Equal(1, document.Pages.Count);
            // All six extract objects are reported in extract order, and the selection is the
            // handle 1F3 from the extract's Selection element.
            Assert.Equal(new[] { "B1", "B2", "B3", "P1", "P2", "S1" }, host.UsedObjects.Select(o => o.Id));
            Assert.Equal(new[] { "kSPNum", "kName", "kSPQuantInModel" }, host.UsedObjects[0].Tokens);
            Assert.Equal(new[] { "1F3" }, host.Selection);
        }

        [Fact]
        public void DstvTemplateWritesDstvLinesAndTheTokensTheyRead()
        {
            var host = new BomHostPipe();
            Task<bool> received = Task.Run(() => host.Receive(Process.GetCurrentProcess().Id));

            // Template 2 is the DSTV list; its output takes the rdf path's file name with the
            // template's stl extension.
            RunMain("/p", _models, "Tower.dwg", "2", "0", "1", Bom("list.rdf"));

            Assert.True(received.Wait(10000) && received.Result);
            string[] lines = File.ReadAllLines(Bom("list.stl"));
            // B1's H line is followed by the W and A lines of plate P1, whose MainPartId is B1.
            // The header line joins ProjectName and TemplateName with the separator.
            Assert.Equal(new[] { "Tower|DSTV list", "H|1|HEA200|1|3000|S235", "W|101|PL 10x200|1|10", "A|1", "H|1|HEA200|1|3000|S235" }, lines.Take(5));
            Assert.Equal(new[] { "S|1|M16x50|16", "A|4", "H|2|IPE180|1|1500|S355" }, lines.Skip(7));
            var plate = host.UsedObjects.Single(o => o.Id == "P1");
            // No geometry token is read for the plate, and B1 reports kMaterial because the H line
            // reads IMaterial.
            Assert.Equal(0, plate.HasGeometryTokens);
            Assert.Contains("kMaterial", host.UsedObjects.Single(o => o.Id == "B1").Tokens);
        }

        [Fact]
        public void TemplateXslTransformsTheExtractBeforeTheReport()
        {
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "XSLTTransformPath", Path.Combine(_dir, "data", "XSLT"));

            RunMain("/txt", _models, "Tower.dwg", "3", "0", "1");

            string text = File.ReadAllText(Bom("TextExport_3_1.txt"));
            Assert.DoesNotContain("M16x50", text);
            // Without bolt S1, the sum drops by 4 x 0.12: 293.1 - 0.48 = 292.62.
            Assert.Contains("Sum\t292.62", text);
        }

        [Fact]
        public void UnknownTemplateWritesNothing()
        {
            int op = (int)eOperation.kTxt;
            var access = new AsAccess(false, true);

            // Calls the report access directly with template key 99, which the store lacks; the
            // result is 0.
            Assert.Equal(0, access.CreateBomAs(1, 99, eReportLocation.kAdvance, _models, "Tower.dwg", ref op, "", 0, 0));
            Assert.Empty(Directory.GetFiles(Path.Combine(_models, "Tower", "BOM")));
            // Nothing was collected for the derived object either.
            Assert.Equal(0, access.UpdDerivedObject().UsedObjLength);
        }
    }
}
