/*
 * Appends the body of the revision list for the current drawing. It visits each layout document
 * derived from the drawing and reads that document's creation date from its own DWG file. It
 * builds a drawing label from the first detail info found among the document's derived objects and
 * writes one drawing row. Then it writes one row per recorded revision, followed by a blank line.
 * The date passes from GetLayoutInfo to getRevs through a shared field, so GetLayoutInfo must run
 * for a document before that document's row is built.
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
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Database = Autodesk.AutoCAD.DatabaseServices.Database;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;

namespace AsToFabtrol
{
    internal class GetRevInfos
    {
        
        /// <summary>
        /// Holds the date from the most recent GetLayoutInfo call; it is empty when the title block
        /// has no date attribute.
        /// </summary>
        private string _drawingCreateDate { get; set; }

        /// <summary>
        /// Writes one row per revision in docInfo, then a blank line. A null docInfo writes
        /// nothing, not even the blank line.
        /// </summary>
        public void revInfos(DerivedDocumentInfo docInfo, RevisionListExport rl, string exportPath)
        {
            if (docInfo != null)
            {
                //Revision Line
                string[][] revLines = { };
                // Each inner array holds the fields of one revision.
                docInfo.GetRevisions(ref revLines);
                for (int k = 0; k < revLines.Length; k++)
                {
                    // The revision number is the 1-based position in the returned list, not a
                    // value read from the data.
                    int nRevNum = k + 1;
                    string RevMark = "";
                    string RevDate = "";
                    string Comment1 = "";

                    // The loop stops one short of the row length, so field 2 is read only when a
                    // row has at least 4 fields and field 3 only when it has at least 5. Field 1
                    // is never used. For example, a 4-field row fills the mark and date but leaves
                    // the comment empty.
                    for (int i = 0; i < revLines[k].Length - 1; i++)
                    {
                        if (i == 0)
                        {
                            RevMark = revLines[k][i];
                            continue;
                        }
                        else if (i == 2)
                        {
                            RevDate = revLines[k][i];
                            continue;
                        }
                        else if (i == 3)
                        {
                            Comment1 = revLines[k][i];
                            continue;
                        }
                    }

                    // The drawing-name column is left empty so revision rows sit under their
                    // drawing row. A 24-wide column plus a space puts the first ';' after 25
                    // characters, matching "#" plus a space plus 23 in the header.
                    string RevInfoTxt = string.Format("{0,-24} ;{1,-25};{2,-20};{3,-20};{4,-30};{5,-40};{6,-20}", "", nRevNum, RevMark, RevDate, Comment1, "", "");

                    rl.WriteRevisionListInfos(exportPath, RevInfoTxt);
                }
                // A blank line separates each drawing's block, even when it has zero revisions.
                rl.WriteEmptyLine(exportPath);
            }
        }
        
        /// <summary>
        /// Opens the DWG as a separate, document-less database in shared read mode.
        /// CloseInput(true) loads it fully before the file is released. The open-close transaction
        /// is used only for reading, and disposal closes the database.
        /// </summary>
        public void GetLayoutInfo(String fileName)
        {
            using (Database db = new Database(false, true))
            {
                db.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, true, null);
                db.CloseInput(true);
                using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    _drawingCreateDate = Utils.GetDrawingCreationDate(tr, db);
                }
            }
        }

        public void getRevs(RevisionListExport rl, string exportPath)
        {
            // Without a current document nothing is appended, and the file keeps only its headers.
            Document currentDoc = DocumentManager.GetCurrentDocument();

            if (currentDoc != null)
            {
                var docs = KernelServices.GetDerivedDocumentsForDwg(currentDoc.CurrentDatabase);

                foreach (DerivedDocument docCurr in docs)
                {

                    // Only layout documents produce rows; other derived document types are
                    // skipped.
                    if (docCurr.GetType() == DerivedDocument.eDocType.kDocTypeLayout)
                    {
                        String dwgName = docCurr.GetFullFileName();
                        // Must run before the drawing row is formatted because it refreshes the
                        // creation date for this file.
                        GetLayoutInfo(dwgName);
                        string DwgFileName = Path.GetFileNameWithoutExtension(dwgName);


                        string osNumber = "";
                        string itemNumber = "";

                        DerivedDocumentInfo info = docCurr.GetInfo();
                        //Document No
                        if (info != null)
                        {

                            // If info is null, the drawing number stays empty, so a revision-list
                            // label becomes "G []".
                            info.GetDwgNo(ref osNumber, ref itemNumber);

                        }
                        string RevDrawingName = "";

                        // link to part or section or view
                        List<DerivedObject> derivedObjs = new List<DerivedObject>();
                        derivedObjs.AddRange(docCurr.GetDerivedObjects());
                        // Reversed so the search starts from the last derived object; the break
                        // below makes the first one with detail info decide the label.
                        derivedObjs.Reverse();

                        foreach (var derivedObjCurr in derivedObjs)
                        {
                            if (derivedObjCurr.GetInfo() is DerivedObjectDetailInfo derivedObjInfo)
                            {
                                string Mark = "";

                                switch (derivedObjInfo.GetDetailType())
                                {
                                    case DerivedObjectDetailInfo.DetailType.kSectionInfoType:
                                        // A section detail is labelled "A [mark]" using its first
                                        // main-part mark; for example, mark "B12" gives "A [B12]".
                                        // An empty or null mark list gives "A []".
                                        string[] mainPartMarks = derivedObjInfo.GetMainPartsDetailed();

                                        if (mainPartMarks != null && mainPartMarks.Length > 0)
                                        {
                                            Mark = mainPartMarks[0];
                                        }
                                        RevDrawingName = "A" + " [" + Mark + "]";
                                        break;
                                    case DerivedObjectDetailInfo.DetailType.kSinglePartInfoType:
                                        // A single-part detail is labelled "W [mark]" using its
                                        // first single-part mark.
                                        string[] partMarks = derivedObjInfo.GetSinglePartsDetailed();

                                        if (partMarks != null && partMarks.Length > 0)
                                        {
                                            Mark = partMarks[0];
                                        }
                                        RevDrawingName = "W" + " [" + Mark + "]";
                                        break;
                                    case DerivedObjectDetailInfo.DetailType.kRevisionListInfoType:
                                        
                                        // A revision-list detail is labelled "G [drawing number]"
                                        // using the number read from the document info.
                                        RevDrawingName = "G" + " [" + osNumber + "]";
                                        break;
                                    default:
                                        break;
                                }
                                // Stops at the first object with detail info whatever its type; an
                                // unmatched type leaves the label empty.
                                break;
                            }
                        }

                        //write revision list
                        string RevRev = "0";
                        string RevReference = " ";
                        string RevDrawingCreate = _drawingCreateDate;
                        string RevDesignedBy = "";
                        string RevCheckedBy = "";
                        string RevNotes = "";
                        // The drawing row puts "0" in Rev Num, a blank in Rev Mark and the
                        // creation date in Rev Date; the same widths as revision rows keep the
                        // columns aligned.
                        string RevisionListInfo = string.Format("{0,-24} ;{1,-25};{2,-20};{3,-20};{4,-30};{5,-40};{6,-20}", RevDrawingName, RevRev, RevReference, RevDrawingCreate, RevDesignedBy, RevCheckedBy, RevNotes);
                        rl.WriteRevisionListInfos(exportPath, RevisionListInfo);

                        //Get Revisions
                        revInfos(info, rl, exportPath);                        
                    }
                }
            }
        }

    }
}
