/*
 * Collects database patch files from the data folder and runs them. The constructor lists the
 * *.mdf files in DatabaseUpdate and in DatabaseUpdate\Projects, wraps each as a PatchDatabase of
 * catalog or project type, and sorts each list with its own comparer. ApplyPatches then runs every
 * catalog patch before any project patch.
 */
using Autodesk.AdvanceSteel.ASSettings;
using System.Collections.Generic;
using System.IO;

namespace ASRepository.Patch
{
    public class DatabasePatcher
    {
        public string PatchFilesSearchPattern {get{return "*.mdf";}}
        public string DatabasePatchFolder { get { return @"DatabaseUpdate"; } }
        public string ProjectsPatchFolder { get { return Path.Combine(DatabasePatchFolder,@"Projects"); } }

        private List<PatchDatabase> _dbPatches =
            new List<PatchDatabase>();

        private List<PatchDatabase> _projPatches =
            new List<PatchDatabase>();

        public DatabasePatcher()
        {
            string folderDb = Path.Combine(ASSettingsUtils.AdvanceSteelDataPath, DatabasePatchFolder);
            if (Directory.Exists(folderDb))
            {
                // GetFiles searches only this top folder, so files in the Projects subfolder are
                // not added to the catalog list; a missing folder leaves the list empty.
                foreach (string fileDb in Directory.GetFiles(folderDb, PatchFilesSearchPattern))
                {
                    _dbPatches.Add(new PatchDatabase(fileDb, PatchDatabase.PatchType.kAS));
                }
            }

            _dbPatches.Sort(new PatchDatabaseVersionComparer());

            // projects
            string folderProj = Path.Combine(ASSettingsUtils.AdvanceSteelDataPath, ProjectsPatchFolder);
            if (Directory.Exists(folderProj))
            {
                foreach (string fileProj in Directory.GetFiles(folderProj, PatchFilesSearchPattern))
                {
                    _projPatches.Add(new PatchDatabase(fileProj, PatchDatabase.PatchType.kProject));
                }
            }
            _projPatches.Sort(new PatchDatabaseProjectVersionComparer());
        }

        public bool ApplyPatches()
        {
            bool success = true;
            // first update as database catalog
            foreach (PatchDatabase db in _dbPatches)
            {
                db.Run();
            }

            // then projects
            foreach (PatchDatabase proj in _projPatches)
            {
                proj.Run();
            }

            return success;
        }
    }
}
