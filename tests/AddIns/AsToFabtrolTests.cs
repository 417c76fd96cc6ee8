/*
 * Exports the revision list for a document with a section layout, an NC file and a revision-list
 * layout, then checks the written file line by line. ExportAfterOk builds the internal
 * ExportOptions by reflection and calls the private Export method with true. HostedDocument.Open
 * supplies the drawing files whose title blocks give the dates.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SteelAddOns.Tests.AddIns
{
    [Collection("HostedDocument")]
    public class AsToFabtrolTests
    {
        const string Document = @"<Document name='Tower.dwg'>
  <ProjectData Project_Number='P-1024' Project_Name='Tower' />
  <Drawings>
    <Drawing file='Details/A1.dwg' type='Layout' number='101'>
      <Detail type='Section' mainParts='C1 C2' />
      <Revision mark='A' by='JS' date='2024-04-02' text='First issue' approved='PM' />
    </Drawing>
    <Drawing file='NC/P7.nc1' type='NC' />
    <Drawing file='Details/G1.dwg' type='Layout' number='103'><Detail type='RevisionList' /></Drawing>
  </Drawings>
</Document>";

        /// <summary>
        /// A drawing with a single HYPERSTEELPAGEHEADER title block that holds only DATE_DRAW.
        /// </summary>
        static string Dwg(string date) =>
            "<Drawing><Block name='HYPERSTEELPAGEHEADER'><Reference><Attribute tag='DATE_DRAW' value='" + date + "' /></Reference></Block></Drawing>";

        /// <summary>What the command exports after OK with the revision list checked (the dialog is WPF).</summary>
        static void ExportAfterOk(string path, string suffix)
        {
            Assembly addIn = typeof(AsToFabtrol.AsToFabtrolCommands).Assembly;
            object options = Activator.CreateInstance(addIn.GetType("AsToFabtrol.ExportOptions"), true);
            options.GetType().GetProperty("Path").SetValue(options, path);
            options.GetType().GetProperty("Suffix").SetValue(options, suffix);
            typeof(AsToFabtrol.AsToFabtrolCommands).GetMethod("Export", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { options, (object)true });
        }

        /// <summary>
        /// Trimming removes the padding around each ';'-separated field.
        /// </summary>
        static string[] Fields(string line) => line.Split(';').Select(f => f.Trim()).ToArray();

        [Fact]
        public void RevisionListHoldsTheProjectAndEachLayoutWithItsTitleBlockDateAndRevisions()
        {
            string dir = HostedDocument.Open(Document, ("Details/A1.dwg", Dwg("2024-03-28")), ("Details/G1.dwg", Dwg("2024-06-10")));

            // An empty folder means the drawing's folder (DWGPREFIX); the path is joined with '\'.
            ExportAfterOk("", "w23");

            // Trimming DWGPREFIX's trailing '\' and adding one gives a single separator; the
            // suffix w23 becomes '_w23' in the file name.
            string prefix = (string)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("DWGPREFIX");
            string[] lines = File.ReadAllLines(prefix.TrimEnd('\\') + "\\FabTrol_Drawing_Revision_List_w23.sfr");
            Assert.Equal("# Advance Steel FabTrol Drawing Revision List Version Number : 3.0", lines[0]);
            Assert.Equal(new[] { "Tower", "P-1024", "Tower" }, Fields(lines[2]).Take(3));
            // A drawing opens with revision 0 and its title-block date, then its revisions, then a blank line.
            Assert.StartsWith("A [C1]                   ;0 ", lines[5]);
            Assert.Equal(new[] { "A [C1]", "0", "", "2024-03-28", "", "", "" }, Fields(lines[5]));
            Assert.Equal(new[] { "", "1", "A", "2024-04-02", "First issue", "", "" }, Fields(lines[6]));
            Assert.Equal("", lines[7]);
            // G1's RevisionList detail shows the drawing number, 103, in place of a part.
            Assert.Equal(new[] { "G [103]", "0", "", "2024-06-10", "", "", "" }, Fields(lines[8]));
            // Five header lines, three lines for A1 and two for G1 make 10; the NC drawing adds
            // none.
            Assert.Equal(10, lines.Length);
        }
    }
}
