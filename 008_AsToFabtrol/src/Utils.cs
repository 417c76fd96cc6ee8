/*
 * Reads a drawing's creation date from its title block. It looks up the block definition named
 * HYPERSTEELPAGEHEADER and scans the references to it. In each reference, it reads the attribute
 * tagged DATE_DRAW. The first non-empty value is returned, and an empty string is returned when
 * the block, a matching reference or the attribute is absent.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace AsToFabtrol
{
    class Utils
    {
        internal static string GetDrawingCreationDate(Transaction tr, Database detDwg)
        {
            string strDate = "";
            string stasDwgBackupTitleBlock = "HYPERSTEELPAGEHEADER";
            string strAttrDate = "DATE_DRAW";
            BlockTable detBT = (BlockTable)tr.GetObject(detDwg.BlockTableId, OpenMode.ForRead);
            if (detBT.Has(stasDwgBackupTitleBlock))
            {
                BlockTableRecord titleBlockRec = (BlockTableRecord)tr.GetObject(detBT[stasDwgBackupTitleBlock], OpenMode.ForRead);
                if (titleBlockRec != null)
                {
                    // Arguments true, true ask for direct references only and force ID validity.
                    foreach (ObjectId insBlkRefId in titleBlockRec.GetBlockReferenceIds(true, true))
                    {
                        BlockReference blkRef = tr.GetObject(insBlkRefId, OpenMode.ForRead, false) as BlockReference;
                        // References whose name differs from the title block name are skipped.
                        if (blkRef != null && blkRef.Name == stasDwgBackupTitleBlock)
                        {
                            foreach (ObjectId objId in blkRef.AttributeCollection)
                            {
                                AttributeReference attRef = (AttributeReference)tr.GetObject(objId, OpenMode.ForRead);
                                if (attRef.Tag == strAttrDate)
                                {
                                    strDate = attRef.TextString;
                                    // Tag comparison is case-sensitive; only the first DATE_DRAW
                                    // attribute in a reference is read.
                                    break;
                                }
                            }
                        }
                        // An empty date from one reference lets the scan continue to the next
                        // reference.
                        if (!string.IsNullOrEmpty(strDate)) break;
                    }
                }
            }
            return strDate;
        }
    }
}
