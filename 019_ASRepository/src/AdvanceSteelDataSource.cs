using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AdvanceSteel.ASSettings;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Text;

namespace ASRepository
{
    /// <summary>
    /// XML-serialized data source entry. Value holds either a database name or a connection string
    /// that contains a file path, depending on the provider.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AdvanceSteelDataSource
    {

        /// <summary>
        /// Returns the target that a DOS drive name such as "S:" is mapped to; used to see through
        /// substituted drives.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        private string nameField;

        private string valueField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        // map the db name to its enum
        public static eDatabase GetDatabase(String dbName)
        {
            eDatabase knownDb = eDatabase.kNotSpecified;
            // Upper-invariant compare makes names case-insensitive; unknown names give
            // kNotSpecified, and a null name throws.
            switch (dbName.ToUpperInvariant()) // case insesitive
            {
                case "ASTORRULES":
                    knownDb = eDatabase.kRules;
                    break;
                case "ASTORDETAILS":
                    knownDb = eDatabase.kDetails;
                    break;
                case "ASTORBASE":
                    knownDb = eDatabase.kBase;
                    break;
                case "ASTORSETTINGS":
                    knownDb = eDatabase.kSettings;
                    break;
                case "ASTORCONTROLSTRUCTURE":
                    knownDb = eDatabase.kPrompts;
                    break;
                case "ASTORBITMAPS":
                    knownDb = eDatabase.kBitmaps;
                    break;
                case "ASTORPROJECT":
                    knownDb = eDatabase.kProject;
                    break;
                case "ASTORDETAILSBASE":
                    knownDb = eDatabase.kDetailsBase;
                    break;
                case "ASTORKERNELENVIRONMENT":
                    knownDb = eDatabase.kKernelEnvironment;
                    break;
                case "ASTORCURRENTADDIN":
                    knownDb = eDatabase.kAddin;
                    break;
                case "ASTORJOINTSCALCULATION":
                    knownDb = eDatabase.kJointsCalculation;
                    break;
                case "ASTORGRATINGS":
                    knownDb = eDatabase.kGratings;
                    break;
                case "ASTORPROFILES":
                    knownDb = eDatabase.kProfiles;
                    break;
                case "GTCMAPPING":
                    knownDb = eDatabase.kGTCMapping;
                    break;
                case "ASTORDATABASE":
                    knownDb = eDatabase.kCurrentProject;
                    break;
                default:
                    break;
            }
            return knownDb;
        }

        /// <summary>
        /// parse the path to physical one because odbc driver doesn't map subst-ed network drives
        /// </summary>
        public void ResolveSubstVirtualDrivePath()
        {
            string db_path = GetDatabasePath();
            // Only rooted, non-UNC paths are examined, because a UNC path has no drive letter to
            // resolve.
            if (!string.IsNullOrEmpty(db_path) &&
                Path.IsPathRooted(db_path) &&
                !new Uri(db_path).IsUnc)
            {
                string phys_path = GetPhysicalPath(db_path);
                // GetPhysicalPath can return null; File.Exists(null) is false, so Value then stays
                // unchanged.
                if (File.Exists(phys_path))
                {
                    // Replace virtual drive path with physical drive path.
                    // valueField varies by provider. That means that db_path has to be carefully treated.
                    valueField = valueField.Replace(db_path, phys_path);
                }
            }
        }
        /// <summary>
        /// Convert a path containing a substituted virtual drive to the physical network path.
        /// </summary>
        private static string GetPhysicalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            string driveLetter = Path.GetPathRoot(path);

            if (string.IsNullOrEmpty(driveLetter))
                throw new ArgumentNullException("path");

            // QueryDosDevice expects "S:" without the trailing backslash that GetPathRoot returns.
            string driveLetterNoSlash = driveLetter.Replace(@"\", "");

            StringBuilder pathInformation = new StringBuilder(260);

            // A zero result means the lookup failed, and callers get null.
            if (QueryDosDevice(driveLetterNoSlash, pathInformation, pathInformation.Capacity) == 0)
            {
                return null;
            }

            // Converted paths will have a prefix of \??\ which represents
            // the \GLOBAL?? folder within the Object Manager.
            // This needs to be stripped before returning the resultant path.
            const string prefix = @"\??\";

            string result;
            string converted = pathInformation.ToString();
            if (converted.StartsWith(prefix))
            {
                // Example: for "S:\data\a.mdf" with S: mapped to "\??\C:\work", the root "S:\" is
                // removed, giving "C:\work\data\a.mdf".
                result = Path.Combine(converted.Remove(0, prefix.Length), path.Replace(Path.GetPathRoot(path), ""));
            }
            else
            {
                // A target without the prefix, such as an ordinary drive's device name, leaves the
                // path as given.
                result = path;
            }

            return result;
        }

        /// <summary>
        /// returns database associated to the _dataSource
        /// </summary>
        /// <returns></returns>
        public eDatabase GetDatabase()
        {
            return GetDatabase(Name);
        }

        /// <summary>
        /// Retrieves database path for the data source.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// valueField varies by provider. It may be name of the database (e.g. for SQL Server or MySQL), or
        /// path to the file (e.g. for SQLite).
        /// </remarks>
        private string GetDatabasePath()
        {
            // The extension comes from the configured database engine, so the path token is found
            // only for that engine's file type.
            var ext = DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();
            string db_path = string.Empty;
            // Splitting on ';' and then '=' makes "Data Source=x.mdf;..." yield "x.mdf". The first
            // token ending with the extension wins, and the result is empty if none matches.
            var l1 = this.valueField.Split(';'); // handle ODBC connection strings
            foreach (var s in l1)
            {
                var l2 = s.Split('=');
                foreach (var t in l2)
                {
                    if (t.EndsWith(ext))
                    {
                        db_path = t;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(db_path)) break;
            }
            return db_path;
        } // method GetDatabasePath()

        /// <summary>
        /// resolves relative path in datasource valueField
        /// </summary>
        public void ResolveRelativePath()
        {
            string db_path = GetDatabasePath();
            // Only relative paths are resolved, against the data folder; Value is left alone
            // unless the combined file exists.
            if (!string.IsNullOrEmpty(db_path) && !Path.IsPathRooted(db_path))
            {
                string fulldb_path = Path.Combine(ASSettingsUtils.AdvanceSteelDataPath, db_path);
                if (File.Exists(fulldb_path))
                {
                    // Replace relative path with absolute one
                    // valueField varies by provider. That means that db_path has to be carefully treated.
                    valueField = valueField.Replace(db_path, fulldb_path);
                }
            }
        }

    }
}
