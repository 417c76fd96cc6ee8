/*
 * Drives the BOM program's windows from start to finish. Each test fills a temporary data path
 * with the sample store and model, and registers a host object in the running object table. It
 * then calls BomViewer's Main with command-line arguments while a WinForms timer hands a list of
 * steps to the windows that open. Steps run on the forms' message loop, and any exception they
 * throw goes to _error, which RunMainWith checks after Main returns along with how many steps ran.
 * The tests then read what was saved: the .rdf document, the template definition and the updates
 * the host object writes to host.xml.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Autodesk.AdvanceSteel.ASSettings;
using Autodesk.AdvanceSteel.AstBomReport;
using Autodesk.AdvanceSteel.DotNetRoots;
using BomSample;
using DataDynamics.ActiveReports.Document;
using Xunit;

namespace SteelAddOns.Tests.BomUi
{
    /// <summary>
    /// The BOM program's windows, started through BomViewer's Main as the host starts it, on the
    /// sample template store and model (BomSampleData); a WinForms timer plays the user. The host's
    /// side of the running object table is an AdvanceSteelApplication registered under the host pid.
    /// </summary>
    [Collection("ASSettings")]
    public class BomUiTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance keeps each run's files apart; Dispose deletes the whole
        /// tree.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bomui_" + Guid.NewGuid().ToString("N"));
        private readonly string _models;
        private readonly string _record;
        /// <summary>
        /// The same pid string goes both into the moniker registered below and into the arguments
        /// each host-aware test passes to Main.
        /// </summary>
        private readonly string _pid = new Random().Next(100000, 999999).ToString();
        /// <summary>
        /// The cookie returned by Register; Dispose needs it to revoke this exact registration.
        /// </summary>
        private readonly int _cookie;

        public BomUiTests()
        {
            _models = Path.Combine(_dir, "models");
            _record = Path.Combine(_dir, "host.xml");
            // The data path is a shared setting, which is why the class sits in the "ASSettings"
            // collection: xUnit runs tests of one collection one at a time.
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", Path.Combine(_dir, "data"));
            BomSampleData.Create(Path.Combine(_dir, "data"), _models);
            // The host object writes its updates to _record, which HostUpdates reads back after
            // the run.
            _cookie = new RunningObjectTable().Register(0, new AdvanceSteelApplication(_record), new ItemMoniker("**AdvanceSteel_IPC**" + _pid));
        }

        public void Dispose()
        {
            // The registration is revoked before the directory holding the host's record file is
            // removed.
            new RunningObjectTable().Revoke(_cookie);
            Directory.Delete(_dir, true);
        }

        private static void RunMain(params string[] args)
        {
            Type program = Assembly.Load("BomViewer").GetType("Autodesk.AdvanceSteel.BomViewer.Program");
            // args is wrapped in an object array because a string[] passed directly would be taken
            // as the argument list itself, giving Main one string per parameter.
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// Runs Main while a timer does the steps in turn; a step returns false while its window is
        /// not open yet. After 30 s, or on an error, every window is closed, so that the test fails
        /// instead of hanging.
        /// </summary>
        private void RunMainWith(string[] args, params Func<bool>[] steps)
        {
            // next is the index of the step to try; a step that returns false puts next back on
            // itself, so the step is retried on the next tick.
            int next = 0;
            DateTime end = DateTime.Now.AddSeconds(30);
            // A System.Windows.Forms.Timer ticks on the UI thread inside the message loop that
            // Main runs. At 150 ms, the 30 s limit allows about 200 ticks.
            using (var timer = new Timer { Interval = 150 })
            {
                timer.Tick += (s, e) =>
                {
                    if (_error != null || DateTime.Now > end)
                    {
                        // The open forms are copied with ToArray first because closing a form
                        // changes Application.OpenForms while it is being enumerated.
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close();
                        return;
                    }
                    if (next >= steps.Length) return;
                    // Example with steps A and B: one tick runs A and sets next to 1; if B's
                    // window is not open yet, the next tick resets next to 1 and B is tried again.
                    int step = next++;
                    if (!steps[step]()) next = step;
                };
                timer.Start();
                RunMain(args);
            }
            Assert.Null(_error);
            // A run that the deadline stops before the last step leaves next below steps.Length
            // and fails here.
            Assert.Equal(steps.Length, next);
        }

        /// <summary>
        /// Written only by On's callback on the message loop; read by the timer tick and after Main
        /// returns.
        /// </summary>
        private Exception _error;

        /// <summary>The T that is the last window opened and still shown, else null.</summary>
        private static T Open<T>() where T : Form => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible) as T;

        /// <summary>
        /// Controls.Find searches all nested children; an absent name gives an empty array, so [0]
        /// throws.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        /// <summary>
        /// A step: once a T is open, act on it from its message loop (Mono fires no timer tick while
        /// a tick runs, so a dialog the act opens must not run inside the tick).
        /// </summary>
        private Func<bool> On<T>(Action<T> act) where T : Form => () =>
        {
            T form = Open<T>();
            if (form == null) return false;
            // BeginInvoke only posts the action, so the step counts as done once it is posted, not
            // once act has finished.
            form.BeginInvoke((Action)(() =>
            {
                try { act(form); }
                catch (Exception ex) { _error = ex; }
            }));
            return true;
        };

        private static void Click(Form form, string button) => Find<Button>(form, button).PerformClick();

        private static void Select(Form form, string list, string item)
        {
            ListBox box = Find<ListBox>(form, list);
            // An item that is not in the list gives IndexOf -1, which clears the selection instead
            // of throwing.
            box.SelectedIndex = box.Items.IndexOf(item);
        }

        private static void SelectNode(frmTemplateDesigner designer, string name)
        {
            TreeView tree = Find<TreeView>(designer, "tvLayout");
            // Only the top-level nodes and their direct children are searched. The text must be
            // the name followed by a space or a colon, so "Detail" does not match a node whose
            // text merely begins with "Detail". First throws when nothing matches.
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>()))
                .First(n => n.Text.StartsWith(name + " ") || n.Text.StartsWith(name + ":"));
        }

        private XmlElement[] HostUpdates()
        {
            var doc = new XmlDocument();
            doc.Load(_record);
            // One Update element per document the host was told about; the tests expect exactly
            // one.
            return doc.SelectNodes("/Updates/Update").Cast<XmlElement>().ToArray();
        }

        [Fact]
        public void ViewerSavesTheReportAndTheHostRecordsTheDerivedDocument()
        {
            // Among these arguments, the pid lets the run reach the registered host object, and
            // "Parts run" comes back as the update's RunName.
            RunMainWith(new[] { "/p", _models, "Tower.dwg", "1", "0", "1", "-", _pid, "x", "Parts run" },
                On<frmViewerForm>(v => { Click(v, "btnSave"); v.Close(); }));

            var document = new Document();
            // The viewer's save lands in the model's BOM folder; the host record holds the same
            // path relative to the model folder.
            document.Load(Path.Combine(_models, "Tower", "BOM", "Parts list.rdf"));
            Assert.Contains(document.Pages[0].Items, i => i.Text == "HEA200");
            XmlElement update = HostUpdates().Single();
            Assert.Equal(@"BOM\Parts list.rdf", update.GetAttribute("RelativeDocName"));
            Assert.Equal("Parts run", update.GetAttribute("RunName"));
            // The object ids are expected in exactly this order.
            Assert.Equal(new[] { "B1", "B2", "B3", "P1", "P2", "S1" }, update.SelectNodes("Object/@Id").Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public void DesignerEditsFieldAndSortingSavesThemAndReportsThePreviewSave()
        {
            // The product's templates are read-only: the designer edits a copy in the user's store.
            string user = BomDbAccess.StorePath(eReportLocation.kUser);
            Directory.CreateDirectory(Path.GetDirectoryName(user));
            // File.Copy throws if the target already exists; the user store is new in each test's
            // fresh data path.
            File.Copy(BomDbAccess.StorePath(eReportLocation.kAdvance), user);

            // "/d" opens the template designer instead of the viewer; the steps alternate between
            // the designer and the dialogs it opens.
            RunMainWith(new[] { "/d", _models, "Tower.dwg", "1", "1", "1", "-", _pid },
                On<frmTemplateDesigner>(d => { SelectNode(d, "txtName"); Click(d, "btnField"); }),
                On<frmFieldContent>(f => { Select(f, "TokenList", "Material"); Click(f, "btnOK"); }),
                On<frmTemplateDesigner>(d => { SelectNode(d, "Detail"); Click(d, "btnSorting"); }),
                // taking the first entry out again leaves the direction of the next one as it was
                On<frmSorting>(f => { Select(f, "FreeTokens", "Length"); Click(f, "btnLeft"); Select(f, "SortTokens", "Length"); Click(f, "btnUp");
                    // The final state asserted below is ILength first, then INum, both Up.
                    Click(f, "btnRight"); Select(f, "FreeTokens", "Length"); Click(f, "btnLeft"); Select(f, "SortTokens", "Length"); Click(f, "btnUp"); Click(f, "btnOk"); }),
                On<frmTemplateDesigner>(d => { Click(d, "btnSave"); Click(d, "btnPreview"); }),
                On<frmViewerForm>(v => { Click(v, "btnSave"); v.Close(); }),
                On<frmTemplateDesigner>(d => d.Close()));

            // Template 1 is read back from the user store; of its outputs only the layout
            // definition XML is checked.
            BomDbAccess.loadTemplate(eReportLocation.kUser, 1, out _, out _, out string definition, out _, out _, out _, out _);
            var layout = new XmlDocument();
            layout.LoadXml(definition);
            // Choosing the token "Material" is expected to store the data field "IMaterial".
            Assert.Equal("IMaterial", layout.SelectSingleNode("//Control[@Name='txtName']/@DataField").Value);
            Assert.Equal(new[] { "ILength Up", "INum Up" }, layout.SelectNodes("//ReportType/Sorting/Sort").Cast<XmlElement>().Select(n => n.GetAttribute("key") + " " + n.GetAttribute("dir")));
            var document = new Document();
            document.Load(Path.Combine(_models, "Tower", "BOM", "Parts list.rdf"));
            // The preview saved after the edits shows material values where names were, in the
            // order S355, S235, S235 that the new sorting gives.
            Assert.Equal(new[] { "S355", "S235", "S235" }, document.Pages[0].Items.Select(i => i.Text).Where(t => t == "S355" || t == "S235"));
            Assert.Equal(@"BOM\Parts list.rdf", HostUpdates().Single().GetAttribute("RelativeDocName"));
        }

        [Fact]
        public void MissingExtractIsReportedAndNothingIsExported()
        {
            File.Delete(Path.Combine(_models, "Tower", "Extracts", "Tower.xml"));
            string shown = null;

            // "/txt" exports without the host arguments, so this test reads no host record.
            RunMainWith(new[] { "/txt", _models, "Tower.dwg", "1", "0", "1" },
                On<Form>(m => { shown = m.GetType().Name; m.Close(); }));

            Assert.Equal("MessageBoxForm", shown);
            // GetFiles throws if the BOM folder is missing, so this relies on BomSampleData.Create
            // having made it.
            Assert.Empty(Directory.GetFiles(Path.Combine(_models, "Tower", "BOM")));
        }

        [Fact]
        public void PreviewShowsTheSavedDocumentsPages()
        {
            string rdf = Path.Combine(_dir, "saved.rdf");
            var saved = new Document();
            for (int i = 0; i < 2; i++)
                saved.Pages.Add(new Page(8.27f, 11.69f) { Sections = { new RenderedSection { Name = "Detail", Items = { new RenderedItem { Left = 1, Top = 1, Width = 2, Height = 0.2f, Text = "page " + i } } } } });
            saved.Save(rdf, RdfFormat.ARNet);
            string shown = null;

            // A lone file argument opens that saved document for preview.
            RunMainWith(new[] { rdf },
                On<frmViewerForm>(v => { Click(v, "btnNext"); shown = Find<Label>(v, "lblPage").Text; v.Close(); }));

            // One Next on a two-page document is expected to show the second page as "2 / 2".
            Assert.Equal("2 / 2", shown);
        }
    }
}
