/*
 * Decides which model objects to work on. With nothing selected, it returns the IDs of every model
 * object in the database, excluding classes derived from the interface type. With a selection, the
 * whole selection is used if at least one selected object is a main part. Otherwise a message is
 * written to the editor and an empty array is returned. ReadPrompt duplicates the prompt helper in
 * GetFileName.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'FabTrolDlgExport' is unsupported on: 'ios', 'maccatalyst', 'tvos'
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System;
using System.Collections.Generic;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;


namespace AsToFabtrol
{
    class GetModelObjects
    {
        public ObjectId[] getModelObjectsID()
        {
            // Starts as an empty array, so the rejected-selection path returns zero IDs rather
            // than null.
            ObjectId[] idModelObjects = new ObjectId[] { };

            List<ObjectId> selectedObj = UserInteraction.getSelectedObjects();

            if (selectedObj.Count == 0)
            {
                ClassTypeFilter filter = new ClassTypeFilter();
                // Accepts model-object classes but rejects anything derived from kInterface, even
                // when it is also a model object.
                filter.AppendAcceptedBaseClass(FilerObject.eObjectType.kModelObject);
                filter.AppendRejectedBaseClass(FilerObject.eObjectType.kInterface);
                DatabaseManager.GetModelObjectIds(ref idModelObjects, filter);
            }
            else
            {
                // A single main part is enough to accept the entire selection, including any
                // non-main parts in it.
                if (!mpSelection(selectedObj))
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n No MP selected");
                    return idModelObjects;
                }
                else
                {
                    idModelObjects = selectedObj.ToArray();
                }
            }

            return idModelObjects;
        }

        /// <summary>
        /// Opens each ID in turn and stops at the first atomic element flagged as a main part. IDs
        /// that fail to open are skipped, and an empty collection gives false.
        /// </summary>
        public bool mpSelection(ICollection<ObjectId> selectedObj)
        {
            bool bIsMp = false;
            foreach (ObjectId id in selectedObj)
            {
                FilerObject oObj = DatabaseManager.Open(id);
                if (null != oObj)
                {
                    if (oObj is AtomicElement atmde && atmde.IsMainPart)
                    {
                        bIsMp = true;
                        break;
                    }
                }
            }
            return bIsMp;
        }

        /// <summary>
        /// Falls back to strPrompt when the looked-up text contains the prompt number's digits;
        /// returns null if the lookup throws.
        /// </summary>
        public static string ReadPrompt(int nPrompt, string strPrompt)
        {
            string text = null;
            try
            {
                text = AstCrtlDb.Instance.readGUI_PRP(nPrompt);
                if (text.Contains(nPrompt.ToString()))
                {
                    text = strPrompt;
                }
            }
            catch (Exception)
            {
            }

            return text;
        }
    }
}
