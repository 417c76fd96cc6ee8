/*
 * Loads localized UI text from a prompt database into a static two-level cache and answers lookups
 * from that cache. Initialize must run before ReadPrompt returns real text. It sets the default
 * thread culture's separators, picks the language column from the installed language id, opens the
 * database file in the MT data folder and reads every row. Rows are grouped by prompt class name
 * and then by prompt key. ReadPrompt maps the enum to a class name and returns the cached text, or
 * the "[DB Err]" placeholder whenever the text is missing, empty or the lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ASRepository;
using System.Data.Common;
using Autodesk.AdvanceSteel.ASSettings;
using System.Globalization;
using System.Threading;

namespace ManagementTools
{
    /// <summary>
    /// Database prompt object
    /// </summary>
    public class OleDbReader
    {
        #region attributes

        /// <summary>
        /// Outer key is a class name such as "MT-Applications", inner key is the prompt id. The
        /// cache is static and is only added to, never cleared or overwritten.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _promptsDataCache = new Dictionary<string, Dictionary<string, string>>();
        private static string _errorPrompt = "[DB Err]";
        private static string _dataSource = "MTPrompts";
        /// <summary>
        /// Used when the installed language id is not in the map below.
        /// </summary>
        private static string _dbColumn = "EnglishInternational";
        private static Dictionary<string, string> _idToLanguage = new Dictionary<string, string> { { "1029", "Cesky" }, { "9", "EnglishInternational" }, { "2057", "English" }, { "1033", "USEnglish" }, { "3084", "USFrench" }, { "1036", "Francais" }, { "1031", "Deutsch" }, { "1045", "Polish" }, { "1048", "Romanian" }, { "1049", "Russian" }, { "1040", "Italian" }, { "1034", "Spanish" }, { "1046", "BrazilPortuguese" } };

        #endregion

        /// <summary>
        /// Returns the full path of the prompt database file
        /// </summary>
        /// <returns></returns>
        private static string FindPromptDatabase()
        {
            string id = ASSettingsUtils.InstalledLanguageID.ToString();
            string Nr = "";
            // For example, id 1031 selects the "Deutsch" column, while an id not in the map leaves
            // the current column unchanged.
            if (_idToLanguage.TryGetValue(id, out Nr))
            {
                _dbColumn = Nr;
            }
            string mtDataPath = Utilities.GetMTDataPath();
            IDatabase db = DatabaseFactory.CreateDatabase();
            // The file extension comes from the database implementation, so the path is the data
            // folder, then "MTPrompts.", then that extension.
            string currentDatabase = mtDataPath + _dataSource + "." + db.GetDatabaseFileExtension();
            return currentDatabase;
        }

        #region prompt initialization

        /// <summary>
        /// Initializes the prompt objects
        /// </summary>
        public static void Initialize()
        {
            // The current culture is cloned because it can be read-only. Threads that take the
            // default culture then format numbers with "." as the decimal and "," as the group
            // separator, whatever the system locale is.
            CultureInfo customCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            customCulture.NumberFormat.CurrencyDecimalSeparator = ".";
            customCulture.NumberFormat.NumberGroupSeparator = ",";
            customCulture.NumberFormat.CurrencyGroupSeparator = ",";
            CultureInfo.DefaultThreadCurrentCulture = customCulture;
            CultureInfo.DefaultThreadCurrentUICulture = customCulture;
            IDatabase db = DatabaseFactory.CreateDatabase();
            string currentDatabase = FindPromptDatabase();
            DbConnection currentConnection = db.CreateConnection(new DbFile(currentDatabase));
            // The connection is needed only for the single bulk read; afterwards every lookup is
            // served from the cache.
            currentConnection.Open();
            // initialize prompts
            OleDbReader.InitializePrompts(currentConnection);
            currentConnection.Close();
        }

        /// <summary>
        /// Initializes the prompt objects with the read data
        /// </summary>
        /// <param name="connectionToDatabase"></param>
        private static void InitializePrompts(DbConnection connectionToDatabase)
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            // The query template comes from application settings, with {0} replaced by the chosen
            // language column.
            string query = string.Format(Properties.Settings.Default._SQL_Query_AllData, _dbColumn);
            DbDataReader data = db.CreateCommand(query, connectionToDatabase).ExecuteReader();
            while (data.Read())
            {
                string objAttribute = data.GetString(0);
                string promptKey = data.GetString(1);
                string promptLabel = string.Empty;
                // Columns are read by position: 0 is the class, 1 the key, 2 the text in the
                // chosen language, and 3 a fallback text used when column 2 is null.
                if (data.IsDBNull(2))
                {
                    promptLabel = data.GetString(3);
                }
                else
                {
                    promptLabel = data.GetString(2);
                }
                if (_promptsDataCache.ContainsKey(objAttribute))
                {
                    Dictionary<string, string> valuesCache = _promptsDataCache[objAttribute];
                    // For a key that appears twice in one class, the first row read wins and later
                    // rows are dropped.
                    if (!valuesCache.ContainsKey(promptKey))
                    {
                        valuesCache.Add(promptKey, promptLabel);
                    }
                }
                else
                {
                    Dictionary<string, string> valuesCache = new Dictionary<string, string>();
                    valuesCache.Add(promptKey, promptLabel);
                    _promptsDataCache.Add(objAttribute, valuesCache);
                }
            }
            data.Close();
        }

        /// <summary>
        /// Represents all the classes of prompts
        /// </summary>
        public enum PromptClass
        {
            MTControl = 0,
            MTOptions,
            MTApplications,
            MTDefaults,
            MTAcadControls
        }

        /// <summary>
        /// Translates the internal prompt id into a string
        /// </summary>
        /// <param name="promptClass"></param>
        /// <returns></returns>
        private static string PromptClassFromEnum(PromptClass promptClass)
        {
            // An enum value with no case here yields null, which makes the ContainsKey call in
            // ReadPrompt throw; that is caught and returns the error placeholder.
            string val = null;
            switch (promptClass)
            {
                case PromptClass.MTControl:
                    val = "MT-Controls";
                    break;
                case PromptClass.MTOptions:
                    val = "MT-Options";
                    break;
                case PromptClass.MTApplications:
                    val = "MT-Applications";
                    break;
                case PromptClass.MTDefaults:
                    val = "MT-Defaults";
                    break;
                case PromptClass.MTAcadControls:
                    val = "MT-AcadControls";
                    break;
            }
            return val;
        }

        /// <summary>
        /// Takes a control prompt and returns it's value
        /// </summary>
        public static string ReadPrompt(string promptId)
        {
            // The single-argument overload always searches the MT-Controls class.
            return ReadPrompt(promptId, PromptClass.MTControl);
        }

        /// <summary>
        /// Takes a access prompt and returns it's value
        /// </summary>
        /// <param name="promptId"></param>
        /// <returns></returns>
        public static string ReadPrompt(string promptId, PromptClass promptClass)
        {
            try
            {
                string objAttribute = PromptClassFromEnum(promptClass);
                if (_promptsDataCache.ContainsKey(objAttribute))
                {
                    Dictionary<string, string> valuesCache = _promptsDataCache[objAttribute];
                    if (valuesCache.ContainsKey(promptId))
                    {
                        string value = valuesCache[promptId];
                        // Empty text is treated as missing, so the caller sees the placeholder
                        // rather than a blank label.
                        if (!String.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                }
                return _errorPrompt;
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex);
                return _errorPrompt;
            }
        }

        #endregion
    }
}
