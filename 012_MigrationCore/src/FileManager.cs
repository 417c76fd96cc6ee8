using MigrationCore.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace MigrationCore
{
    /// <summary>
    /// File side of the migration: copies of support folders and files, backups of the current
    /// databases, and the UI customization parts (tool palettes, connection vault, building
    /// generator, UI XML). Replaced files and folders are kept in a backup folder of the run.
    /// </summary>
    public static class FileManager
    {
        private const string ToolPaletteFolder = "ToolPalette";
        private const string BuildingGeneratorFolder = "BuildingGenerator";
        private const string AppSettingsFile = "appsettings.json";

        /// <summary>
        /// Copies every file matching mask, subfolders included, into the same relative folder of
        /// the destination. Files the destination already has are skipped; a missing source folder
        /// gives nothing to copy.
        /// </summary>
        public static List<LogItem> CopyEntireFolder(string sourceFolder, string destinationFolder, string mask)
        {
            List<LogItem> logs = new List<LogItem>();
            if (!Directory.Exists(sourceFolder))
                return logs;

            string root = Path.GetFullPath(sourceFolder).TrimEnd(Path.DirectorySeparatorChar);
            foreach (string file in Directory.GetFiles(sourceFolder, mask, SearchOption.AllDirectories))
            {
                string relativeFolder = Path.GetDirectoryName(Path.GetFullPath(file)).Substring(root.Length).TrimStart(Path.DirectorySeparatorChar);
                logs.Add(CopyFile(file, Path.Combine(destinationFolder, relativeFolder), GenerateBackFolderName(), true, false));
            }

            return logs;
        }

        /// <summary>
        /// Copies a file into destinationFolder under its own name. An existing file is skipped when
        /// skipExisting is set, otherwise replaced, after a copy into destinationFolder\backupFolder
        /// when backupExisting is set.
        /// </summary>
        public static LogItem CopyFile(string sourceFile, string destinationFolder, string backupFolder, bool skipExisting, bool backupExisting)
        {
            LogItem log = new LogItem() { MessageType = LogItemType.Message, ShouldLog = true };
            string fileName = Path.GetFileName(sourceFile);
            try
            {
                string destinationFile = Path.Combine(destinationFolder, fileName);
                if (File.Exists(destinationFile))
                {
                    if (skipExisting)
                    {
                        log.Message = string.Format(Resource.FileManagerSkipMessage, fileName);
                        return log;
                    }

                    if (backupExisting)
                    {
                        string backupPath = Path.Combine(destinationFolder, backupFolder);
                        Directory.CreateDirectory(backupPath);
                        File.Copy(destinationFile, Path.Combine(backupPath, fileName), true);
                    }
                }

                Directory.CreateDirectory(destinationFolder);
                File.Copy(sourceFile, destinationFile, true);
                log.Message = string.Format(Resource.FileManagerSuccessMessage, fileName);
            }
            catch (Exception e)
            {
                log.Success = false;
                log.Message = string.Format(Resource.FileManagerErrorMessage1, e.Message);
            }

            return log;
        }

        /// <summary>
        /// One name per run, e.g. "BackUp_20260101-120000-0000", so all backups of a run share it.
        /// </summary>
        public static string GenerateBackFolderName()
        {
            return Resource.BackUpFolderName + "_" + DateTimeHelper.Instance.Datetime;
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Copies the current release's database file into the backup folder beside it, once per
        /// database and run. Errors are thrown to the caller, which logs them and stops.
        /// </summary>
        public static void BackUpDatabase(DBEnum db)
        {
            if (!DBCleaner.Instance.AddBackUps(db))
                return;

            string dbPath = VersionManager.GetDBPath(db);
            string backupPath = Path.Combine(Path.GetDirectoryName(dbPath), GenerateBackFolderName());
            Directory.CreateDirectory(backupPath);
            File.Copy(dbPath, Path.Combine(backupPath, Path.GetFileName(dbPath)), true);
        }

        /// <summary>
        /// Replaces the current tool palette folder with the source one; the current folder is
        /// moved into the backup folder first.
        /// </summary>
        public static List<LogItem> MigrateToolPallete(string sourcePath, string destinationPath)
        {
            List<LogItem> logs = new List<LogItem>() { new LogItem() { MessageType = LogItemType.Subtitle, Message = Resource.ToolPalleteError } };
            string sourceFolder = Path.Combine(sourcePath, ToolPaletteFolder);
            string destinationFolder = Path.Combine(destinationPath, ToolPaletteFolder);
            if (!Directory.Exists(sourceFolder))
                return logs;

            try
            {
                if (Directory.Exists(destinationFolder))
                {
                    string backupPath = Path.Combine(destinationPath, GenerateBackFolderName());
                    Directory.CreateDirectory(backupPath);
                    Directory.Move(destinationFolder, Path.Combine(backupPath, ToolPaletteFolder));
                }
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = Resource.toolPalleteError1 + ": " + e.Message, Success = false, ShouldLog = true });
                return logs;
            }

            try
            {
                logs.AddRange(CopyEntireFolder(sourceFolder, destinationFolder, "*"));
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = Resource.toolPalleteSuccess, ShouldLog = true });
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = Resource.toolPalleteError2 + ": " + e.Message, Success = false, ShouldLog = true });
            }

            return logs;
        }

        /// <summary>
        /// Carries the VAULT_CONNECTION section of the source appsettings.json into the current
        /// one, after a backup of the current file. Nothing is logged when the source has none.
        /// </summary>
        public static LogItem MigrateConnectionVault(string sourcePath, string destinationPath)
        {
            LogItem log = new LogItem() { MessageType = LogItemType.Message, Message = Resource.ConnectionVaultSuccess, ShouldLog = true };
            string sourceFile = Path.Combine(sourcePath, AppSettingsFile);
            string destinationFile = Path.Combine(destinationPath, AppSettingsFile);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            try
            {
                object vault = null;
                if (!File.Exists(sourceFile) || !serializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(sourceFile)).TryGetValue(Resource.connVaultError2, out vault))
                {
                    log.ShouldLog = false;
                    return log;
                }

                if (File.Exists(destinationFile))
                {
                    LogItem backup = CopyFile(destinationFile, Path.Combine(destinationPath, GenerateBackFolderName()), "", false, false);
                    if (!backup.Success)
                    {
                        log.Success = false;
                        log.Message = Resource.connVaultError1 + ": " + backup.Message;
                        return log;
                    }
                }

                Dictionary<string, object> settings = File.Exists(destinationFile)
                    ? serializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(destinationFile))
                    : new Dictionary<string, object>();
                settings[Resource.connVaultError2] = vault;
                Directory.CreateDirectory(destinationPath);
                File.WriteAllText(destinationFile, serializer.Serialize(settings));
            }
            catch (Exception e)
            {
                log.Success = false;
                log.Message = Resource.ConnectionVaultError + " " + e.Message;
            }

            return log;
        }

        /// <summary>
        /// Copies the building generator files the current release lacks.
        /// </summary>
        public static List<LogItem> MigrateBuildingGenerator(string sourcePath, string destinationPath)
        {
            try
            {
                return CopyEntireFolder(Path.Combine(sourcePath, BuildingGeneratorFolder), Path.Combine(destinationPath, BuildingGeneratorFolder), "*");
            }
            catch (Exception e)
            {
                return new List<LogItem>() { new LogItem() { MessageType = LogItemType.Message, Message = Resource.BuildingGeneratorError + e.Message, Success = false, ShouldLog = true } };
            }
        }

        /// <summary>
        /// Copies the UI XML files of the customization folder over the current ones, keeping the
        /// replaced files in the backup folder.
        /// </summary>
        public static List<LogItem> MigrateUIXml(string sourcePath, string destinationPath)
        {
            List<LogItem> logs = new List<LogItem>();
            try
            {
                if (!Directory.Exists(sourcePath))
                    return logs;
                foreach (string file in Directory.GetFiles(sourcePath, "*.xml"))
                    logs.Add(CopyFile(file, destinationPath, GenerateBackFolderName(), false, true));
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.UIXMLError, e.Message), Success = false, ShouldLog = true });
            }

            return logs;
        }
    }
}
