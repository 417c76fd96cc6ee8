/*
 * Writes the revision list text file, one call per line or block. CreateFile starts the file with
 * a version line, and every other method reopens it in append mode. Callers must therefore call
 * CreateFile first, then the project header, project data and revision header, then the rows.
 * Lines are semicolon-separated with left-aligned fixed-width columns, and a leading "#" marks
 * header lines. Because each method opens and closes the file itself, no writer is held between
 * calls.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'UnitsConvertor' is unsupported on: 'ios', 'maccatalyst', 'tvos'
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
using System;
using Autodesk.AdvanceSteel.CADLink.Database;
using System.Windows;
using System.IO;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;


namespace AsToFabtrol
{
    internal class RevisionListExport
    {
        public void CreateFile(string exportPath)
        {
            string versionInfo = "# Advance Steel FabTrol Drawing Revision List Version Number : 3.0";
            // Without the append flag this creates the file or overwrites any existing content.
            using (StreamWriter sw = new StreamWriter(exportPath))
            {
                sw.WriteLine(versionInfo);
            }
        }

        public void WriteProjectInfos(string exportPath)
        {
            // "#" and a space, then 20-wide columns for model number, project number and name, and
            // 15-wide columns for date and time.
            string ProjectInfoHeader = string.Format("{0} {1,-20};{2,-20};{3,-20};{4,-15};{5,-15}", "#", "Model Number", "Project Number", "Project Name", "Date", "Time");
            using (StreamWriter sw = new StreamWriter(exportPath, true))
            {
                sw.WriteLine(ProjectInfoHeader);
            }
        }

        public void WriteProjectData(string exportPath)
        {
            ProjectData projData = ProjectDataManager.GetProjectData();

            string ProjectName = projData.GetProjectName();
            string ProjectNumber = projData.GetProjectNumber();

            string Date, Time;
            // The model number column gets the active drawing's file name without its extension.
            string Name = Path.GetFileNameWithoutExtension(Application.DocumentManager.CurrentDocument.Name);
            // The date uses the current culture's short format. The time uses a 24-hour clock, for
            // example "14:05:09".
            Date = DateTime.Now.ToShortDateString();
            Time = DateTime.Now.TimeOfDay.ToString(@"hh\:mm\:ss");

            // A leading space stands in for the header's "#" so the data columns line up under
            // their titles.
            string PojectInfos = string.Format("{0} {1,-20};{2,-20};{3,-20};{4,-15};{5,-15}", " ", Name, ProjectNumber, ProjectName, Date, Time);
            using (StreamWriter sw = new StreamWriter(exportPath, true))
            {
                sw.WriteLine(PojectInfos);
            }
        }

        /// <summary>
        /// The first column is 23 wide after "#" and a space; revision rows use 24 plus a space, so
        /// both reach the first ';' at character 25.
        /// </summary>
        public void WriteRevisionListInfoHeader(string exportPath)
        {
            //Revision List Info Header
            string RevisionListHeader = string.Format("{0} {1,-23};{2,-25};{3,-20};{4,-20};{5,-30};{6,-40};{7, -20}", "#", "Drawing Name", "Rev Num", "Rev Mark", "Rev Date", "Rev Text 1", "Rev Text 2", "Rev Text 3");
            using (StreamWriter sw = new StreamWriter(exportPath, true))
            {
                sw.WriteLine(RevisionListHeader);
                // A blank line separates the header from the first drawing row.
                sw.WriteLine();
            }

        }

        /// <summary>
        /// Appends one preformatted line, reopening the file for each row.
        /// </summary>
        public void WriteRevisionListInfos(string exportPath, string revisionInfos)
        {
            using (StreamWriter sw = new StreamWriter(exportPath, true))
            {
                sw.WriteLine(revisionInfos);
            }
        }

        public void WriteEmptyLine(string exportPath)
        {
            using (StreamWriter sw = new StreamWriter(exportPath, true))
            {
                sw.WriteLine();
            }
        }
    }
}
