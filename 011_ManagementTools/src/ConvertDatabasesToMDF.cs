/*
 * Lets the user convert one or more chosen .mdb database files, then reports what happened to
 * each. Constructing the class runs the whole sequence: openDB shows a multi-select file dialog,
 * stores the chosen paths in dbList, and hands convertDB to a ProgressWindow. convertDB sorts each
 * file into the converted, skipped or failed list. showConversionResult is then called and turns
 * those three lists into one information message. Exceptions from any of these steps are logged,
 * not thrown out of the constructor.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using ASRepository;
using ASRepository.Migration;
using System.Collections;

namespace ManagementTools
{
    public class ConvertDatabasesToMDF
    {
        /// <summary>
        /// Paths chosen in the dialog; convertDB overwrites each migrated entry with the path that
        /// MigrateMdb returns.
        /// </summary>
        private string[] dbList;
        /// <summary>
        /// Prompt keys passed to OleDbReader.ReadPrompt to get the dialog filter, caption and
        /// result texts.
        /// </summary>
        private string sDBFILES = "IDS_DATABASE_FILES";
        private string sCONVERTDB = "IDS_CONVERT_DB";
        private string sCONVERSIONSUCCESS = "IDS_CONVERSION_SUCCESS";
        private string sCONVERSIONSKIP = "IDS_CONVERSION_SKIP";
        private string sCONVERSIONFAILED = "IDS_CONVERSION_FAILED";
        /// <summary>
        /// Only file names, not full paths, are stored here and in the skipped and failed lists.
        /// None of the three lists is cleared in the shown code.
        /// </summary>
        private ArrayList dbListConverted = new ArrayList();
        private ArrayList dbListSkipped = new ArrayList();
        private ArrayList dbListFailed = new ArrayList();

        /// <summary>
        /// The caller needs nothing beyond the constructor: it runs the dialog, the conversion and
        /// the report.
        /// </summary>
        public ConvertDatabasesToMDF()
        {
            openDB();
        }

        #region management methods

        /// <summary>
        /// Builds one line for each non-empty category: the prompt text, a space, then the names
        /// joined by "; ". Categories with no entries add no line.
        /// </summary>
        private void showConversionResult()
        {
            var caption = OleDbReader.ReadPrompt(sCONVERTDB, OleDbReader.PromptClass.MTControl);
            var successText = OleDbReader.ReadPrompt(sCONVERSIONSUCCESS, OleDbReader.PromptClass.MTControl);
            var skippedText = OleDbReader.ReadPrompt(sCONVERSIONSKIP, OleDbReader.PromptClass.MTControl);
            var failedText = OleDbReader.ReadPrompt(sCONVERSIONFAILED, OleDbReader.PromptClass.MTControl);
            var message = string.Empty;

            // Converted DBs
            if (dbListConverted.Count > 0)
            {
                message += successText + " ";
                foreach (var name in dbListConverted)
                {
                    message += (name.ToString() + "; ");
                }

                // Trimming spaces and then semicolons removes the "; " the loop leaves at the end.
                // For example, "T a.mdb; b.mdb; " becomes "T a.mdb; b.mdb".
                message = message.TrimEnd(' ').TrimEnd(';');
                message += "\n";
            }

            // Skipped DBs
            if (dbListSkipped.Count > 0)
            {
                message += skippedText + " ";
                foreach (var name in dbListSkipped)
                {
                    message += (name.ToString() + "; ");
                }

                message = message.TrimEnd(' ').TrimEnd(';');
                message += "\n";
            }

            // Failed DBs
            if (dbListFailed.Count > 0)
            {
                message += failedText + " ";
                foreach (var name in dbListFailed)
                {
                    message += (name.ToString() + "; ");
                }

                message = message.TrimEnd(' ').TrimEnd(';');
            }

            // Drops the newline after the last category present; if all three lists are empty, the
            // box shows an empty message.
            message = message.TrimEnd('\n');

            MTMessageBox.Show(message, caption, MessageBoxImage.Information, MessageBoxButton.OK);
        }

        #endregion

        #region DB access methods

        private void openDB()
        {
            try
            {
                // The returned database object is not used here; convertDB calls the factory again
                // to get the file extension.
                DatabaseFactory.CreateDatabase();

                var extension = OleDbReader.ReadPrompt(sDBFILES, OleDbReader.PromptClass.MTControl);

                var m = new OpenFileDialog();

                // The prompt text becomes the filter label, and only *.mdb files are listed.
                m.Filter = string.Format("{0} (*.{1})|*.{1}", extension, "mdb");

                // Allow multiple DB selection
                m.Multiselect = true;

                var dlgResult = m.ShowDialog();

                // ShowDialog returns a nullable bool, so cancel and null both end the run without
                // converting or reporting.
                if (dlgResult == true)
                {
                    // Convert all selected db from MDB to MDF.
                    this.dbList = m.FileNames;

                    var title = OleDbReader.ReadPrompt(sCONVERTDB, OleDbReader.PromptClass.MTControl);
                    // convertDB receives the window's IProgressContext and fills the lists that
                    // showConversionResult reads next.
                    new ProgressWindow(convertDB, true, title, true);

                    // Show conversion results
                    showConversionResult();
                }
            }
            catch (Exception x)
            {
                // A failure in the dialog, the conversion or the report is logged and swallowed,
                // so the constructor still returns.
                Utilities.LogException(x);
            }
        }

        /// <summary>
        /// Converts the selected MDB databases.
        /// </summary>
        /// <param name="progressContext"></param>
        private void convertDB(IProgressContext progressContext)
        {
            // The target extension comes from the database factory and is used to predict each
            // converted file's path.
            var dbExtension = DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();
            for (var i = 0; i < dbList.Length; i++)
            {
                var dbPath = dbList[i];

                // Checking if the database file is a MicroSoft Access Database File
                if (Path.GetExtension(dbPath).EndsWith("mdb", StringComparison.OrdinalIgnoreCase))
                {
                    // Show the progress
                    var dbName = Path.GetFileName(dbPath);
                    progressContext.SetStatus(dbName);

                    // Renaming the new database file extension for the check down the road.
                    var newDBPath = Path.ChangeExtension(dbPath, dbExtension);
                    var newDBName = Path.GetFileName(newDBPath);

                    // A file with the source's name and the target extension already beside the
                    // source counts as skipped, and no migration is tried.
                    if (File.Exists(newDBPath))
                    {
                        // Skip the migration of the already migrated DB.
                        dbListSkipped.Add(dbName);
                    }
                    else
                    {
                        // Proceed the database migration.
                        dbList[i] = DatabaseMigration.MigrateMdb(dbPath, false);

                        // A null or empty path from MigrateMdb counts as a failed migration.
                        if (string.IsNullOrEmpty(dbList[i]))
                        {
                            // Migration failed, adding it to the failed list.
                            dbListFailed.Add(dbName);
                        }
                        else
                        {
                            // Migrationg succeed, adding it to the converted list.
                            dbListConverted.Add(dbName);
                            // The converted file stays beside its source: it is not a working copy.
                            DatabaseMigration._dbUpgradedList.Remove(dbList[i]);
                        }
                    }
                }
            }

            // Finish the progress.
            progressContext.Finish();
        }

        #endregion
    }
}
