using System.IO;
using System.Linq;
using System.Xml.Serialization;


namespace ASRepository
{
    /// <summary>
    /// Represents a .mdb file 
    /// </summary>
    public class DbFile
    {
        /// <summary>
        /// The only constructor overwrites this default with whatever is passed, including null.
        /// </summary>
        public string Path = string.Empty;
        public DbFile(string path)
        {
            this.Path = path;
        }
    }

    /// <summary>
    /// Reads the database configuration file in use in the current session
    /// </summary>
    public class DatabaseConfiguration
    {
        private const string configFileName = "DatabaseConfiguration.xml";

        /// <summary>
        /// Read config from the configuration file, if file doesn't exist, default values are created in memory
        /// </summary>
        /// <returns>Instance of AdvanceSteel</returns>
        public static AdvanceSteel ReadConfig()
        {
            // Returned as is when the file is absent; its DataSource array is then null, not
            // empty, so callers must check for null.
            AdvanceSteel dsnSettings = new AdvanceSteel();
            string configPath = Autodesk.AdvanceSteel.ASSettings.ASSettingsUtils.DatabaseConfigurationPath;
            // Plain concatenation: a configPath of "<dir>" becomes
            // "<dir>\DatabaseConfiguration.xml" on Windows.
            string configFullPath = configPath + Path.DirectorySeparatorChar + configFileName;
            // Only existence is checked. A file that is present but unreadable or malformed makes
            // the reader or Deserialize throw, and no default is returned.
            if (System.IO.File.Exists(configFullPath))
            {
                XmlSerializer ser = new XmlSerializer(typeof(AdvanceSteel));
                // Create a new file stream for reading the XML file.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(configFullPath))
                {
                    // Replaces the default instance; XML without DataSource elements still leaves
                    // DataSource null.
                    dsnSettings = (AdvanceSteel)ser.Deserialize(sr);
                }
            }
            return dsnSettings;
        }
    }
}
