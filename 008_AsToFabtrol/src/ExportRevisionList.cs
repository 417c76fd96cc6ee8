/*
 * Writes the revision list in a fixed order. It first resolves the output file name, then writes
 * the header blocks, then hands off to GetRevInfos, which appends one row per layout drawing and
 * one row per revision. The order matters because CreateFile starts a new file and every later
 * write appends to it.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'RevisionListExport' is unsupported on: 'ios', 'maccatalyst', 'tvos'
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Documentation;
using Autodesk.AdvanceSteel.DotNetRoots.Extension;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.DerivedDocuments;
using Autodesk.AdvanceSteel.Services;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AdvanceSteel.CADLink.Database;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;


namespace AsToFabtrol
{
    internal class ExportRevisionList
    {

        public void exportRevisionList(ExportOptions options)
        {
            GetFileName getFilename = new GetFileName();
            string exportPath;
            // For example, suffix "A" and folder "C:\Out" give
            // "C:\Out\FabTrol_Drawing_Revision_List_A.sfr".
            getFilename.GetUserFileName(out exportPath, "FabTrol_Drawing_Revision_List", options);

            RevisionListExport rl = new RevisionListExport();
            // Must run first: it creates or overwrites the file, and each later call only appends.
            rl.CreateFile(exportPath);
            rl.WriteProjectInfos(exportPath);
            rl.WriteProjectData(exportPath);
            rl.WriteRevisionListInfoHeader(exportPath);

            GetRevInfos getRevisionInfos = new GetRevInfos();
            getRevisionInfos.getRevs(rl, exportPath);
        }



    }
}
