/*
 * Drives the AsToFabtrol add-in's internal file naming and revision list export by reflection and
 * checks the results. FileName passes an ExportOptions to GetUserFileName and reads the name back
 * from its first argument, and Export calls the private Export method with true. The second test
 * reads the revision list that is written before a missing drawing stops the export.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SteelAddOns.Tests.AddIns
{
    /// <summary>008's file naming and the drawing lines of the revision list in their less common cases.</summary>
    [Collection("HostedDocument")]
    public class AsToFabtrolRulesTests
    {
        static readonly Assembly AddIn = typeof(AsToFabtrol.AsToFabtrolCommands).Assembly;

        static object Options(string path, string suffix)
        {
            // The true argument lets Activator use a non-public constructor.
            object options = Activator.CreateInstance(AddIn.GetType("AsToFabtrol.ExportOptions"), true);
            options.GetType().GetProperty("Path").SetValue(options, path);
            options.GetType().GetProperty("Suffix").SetValue(options, suffix);
            return options;
        }

        static string FileName(string prefix, string path, string suffix)
        {
            object getFileName = Activator.CreateInstance(AddIn.GetType("AsToFabtrol.GetFileName"), true);
            // The first argument receives the result, and Invoke copies it back into args, so it
            // is read from args[0].
            object[] args = { null, prefix, Options(path, suffix) };
            getFileName.GetType().GetMethod("GetUserFileName").Invoke(getFileName, args);
            return (string)args[0];
        }

        static void Export(string path) =>
            typeof(AsToFabtrol.AsToFabtrolCommands).GetMethod("Export", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { Options(path, ""), (object)true });

        /// <summary>
        /// Fields are padded with spaces, so each one is trimmed after splitting on ';'.
        /// </summary>
        static string[] Fields(string line) => line.Split(';').Select(f => f.Trim()).ToArray();

        [Fact]
        public void FileNameJoinsFolderAndNameWithOneSeparatorAndOneExtension()
        {
            // A doubled trailing separator collapses to one, a leading separator on the name is
            // dropped, and the suffix is joined with '_' without repeating an '.sfr' it already
            // has.
            Assert.Equal(@"C:\Out\List.sfr", FileName("List", @"C:\Out\\", ""));
            Assert.Equal(@"C:\Out\List_w1.sfr", FileName(@"\List", @"C:\Out", "w1"));
            Assert.Equal(@"C:\Out\List_w1.sfr", FileName("List", @"C:\Out", "w1.sfr"));
            // A name with a drive is already a full path: the folder is not put before it.
            Assert.Equal(@"D:\lists\rev.sfr", FileName(@"D:\lists\rev", @"C:\Out", ""));
        }

        [Fact]
        public void DrawingLinesNameTheLastDetailedPartAndTakeTheFirstDatedTitleBlock()
        {
            const string Document = @"<Document name='Hall.dwg'>
  <Drawings>
    <Drawing file='W1.dwg' type='Layout'><Detail type='SinglePart' singleParts='P7 P8' /></Drawing>
    <Drawing file='A2.dwg' type='Layout'>
      <Detail type='Section' mainParts='C5' /><Detail type='SinglePart' singleParts='P9' />
      <Revision mark='A' date='2024-01-02' text='First' /><Revision mark='B' date='2024-02-03' text='Second' />
    </Drawing>
    <Drawing file='A3.dwg' type='Layout'><Detail type='Section' /></Drawing>
    <Drawing file='X4.dwg' type='Layout' />
    <Drawing file='Missing.dwg' type='Layout' />
  </Drawings>
</Document>";
            const string Dated = "<Drawing><Block name='HYPERSTEELPAGEHEADER'>" +
                "<Reference><Attribute tag='TITLE' value='Hall' /></Reference>" +
                "<Reference><Attribute tag='DATE_DRAW' value='2023-12-24' /></Reference>" +
                "<Reference><Attribute tag='DATE_DRAW' value='1999-01-01' /></Reference></Block></Drawing>";
            const string Undated = "<Drawing><Block name='OTHERHEADER'><Reference><Attribute tag='DATE_DRAW' value='1999-01-01' /></Reference></Block></Drawing>";
            // Missing.dwg gets no file. Dated has TITLE first and then two DATE_DRAW values;
            // Undated holds only a block of another name.
            string dir = HostedDocument.Open(Document, ("W1.dwg", Dated), ("A2.dwg", Undated), ("A3.dwg", Dated), ("X4.dwg", Undated));

            // The layout file that is gone stops the export; what came before it is written.
            Exception e = Assert.ThrowsAny<Exception>(() => Export(dir));
            // Export runs through reflection, so the IOException arrives wrapped, as the inner
            // exception.
            Assert.IsAssignableFrom<IOException>(e.InnerException);

            string[] lines = File.ReadAllLines(dir + @"\FabTrol_Drawing_Revision_List.sfr");
            // W1's single SinglePart detail lists P7 P8, and the first is shown, with revision 0
            // and the first DATE_DRAW, 2023-12-24, not 1999-01-01.
            Assert.Equal(new[] { "W [P7]", "0", "", "2023-12-24", "", "", "" }, Fields(lines[5]));
            Assert.Equal("", lines[6]);
            // Details are searched from the last one; a title block of another name gives no date.
            Assert.Equal(new[] { "W [P9]", "0", "", "", "", "", "" }, Fields(lines[7]));
            Assert.Equal(new[] { "", "1", "A", "2024-01-02", "First", "", "" }, Fields(lines[8]));
            Assert.Equal(new[] { "", "2", "B", "2024-02-03", "Second", "", "" }, Fields(lines[9]));
            Assert.Equal("", lines[10]);
            // A section without main parts, then a drawing without details.
            Assert.Equal(new[] { "A []", "0", "", "2023-12-24" }, Fields(lines[11]).Take(4));
            Assert.Equal(new[] { "", "0", "", "" }, Fields(lines[13]).Take(4));
            // There are five header lines, then W1 with 2 lines, A2 with 4, A3 with 2 and X4 with
            // 2, each including its blank line: 15 in all, and nothing for Missing.dwg.
            Assert.Equal(15, lines.Length);
        }
    }
}
