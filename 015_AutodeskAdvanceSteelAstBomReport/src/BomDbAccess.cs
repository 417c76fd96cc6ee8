/*
 * Reads the BOM template stores through ASRepository. It builds the file path of a location's
 * store, runs parameterised queries on it, and turns the rows into template fields, tokens,
 * settings, extract file names and mappings. Every query opens and closes its own connection. Only
 * the token table is kept between calls, in a static cache tied to the product store's path.
 * Settings read through GetSetting fall back to null when the store cannot be read, while the
 * other readers let database errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using ASRepository;
using Autodesk.AdvanceSteel.ASSettings;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// The BOM template stores, read through ASRepository's database. One store per eReportLocation:
    /// &lt;DataPath&gt;\Bom\{Advance,User,Project}\BomTemplates.&lt;database extension&gt;. Tables:
    /// Templates(TemplateKey, RunName, ReportTypeKey, Definition, ReportCategory, AvailableInQDM,
    /// ExamplePicture, HelpText); the product store also holds Tokens(TokenType, DataField, RunName,
    /// TokenName, Description, Picture, UnitValueTypeID), ModelExtracts(ExtractKey, FileName),
    /// BomSettings(Name, Value) and TemplateMappings(Kernel, RunName, MappingValues).
    /// </summary>
    public static partial class BomDbAccess
    {
        /// <summary>Steel object names read from a template (ReportType/ObjectNames).</summary>
        public class NameList
        {
            readonly List<string> m_names = new List<string>();
            public int Length => m_names.Count;
            public string this[int i]
            {
                // Reading past the end gives null instead of throwing.
                get => i < m_names.Count ? m_names[i] : null;
                // Writing past the end pads with nulls, so setting index 3 on an empty list gives
                // Length 4, with three nulls before the value.
                set { while (m_names.Count <= i) m_names.Add(null); m_names[i] = value; }
            }
        }

        /// <summary>
        /// Static, so one list is shared by every user in the process.
        /// </summary>
        public static NameList SteelObjectNames = new NameList();
        public const string DefaultSumPlate = "%IName %IThickness";
        static DataTable s_tokens;
        static string s_tokensStore;

        /// <summary>
        /// True only when the setting is exactly the string "1".
        /// </summary>
        public static bool DSCMode => ASSettingsUtils.BOM_DSCMode == "1";

        /// <summary>
        /// Queries BomSettings on every access. A missing row, an unreadable store or a value that
        /// is not an integer all give 0.
        /// </summary>
        public static int C0_BOMSuppressLastZeros => int.TryParse(GetSetting("C0_BOMSuppressLastZeros"), out int v) ? v : 0;

        /// <summary>The store file of a location.</summary>
        public static string StorePath(eReportLocation location)
        {
            var db = DatabaseFactory.CreateDatabase();
            // Substring(1) drops the first letter of the enum name, so kAdvance becomes the folder
            // "Advance".
            string folder = Path.Combine(Path.Combine(ASSettingsUtils.AdvanceSteelDataPath, "Bom"), location.ToString().Substring(1));
            return Path.Combine(folder, "BomTemplates." + db.GetDatabaseFileExtension());
        }

        /// <summary>Runs a query on a store with named parameters (@p0, @p1, ...) and returns its rows.</summary>
        static DataTable Query(eReportLocation location, string sql, params object[] args)
        {
            var db = DatabaseFactory.CreateDatabase();
            DataTable table = new DataTable();
            using (DbConnection conn = db.CreateConnection(new DbFile(StorePath(location))))
            {
                conn.Open();
                using (DbCommand cmd = db.CreateCommand(sql, conn))
                {
                    // Parameters are named by position, so the SQL must use @p0, @p1, ... in the
                    // same order as args.
                    for (int i = 0; i < args.Length; i++)
                    {
                        DbParameter p = cmd.CreateParameter();
                        p.ParameterName = "@p" + i;
                        p.Value = args[i];
                        cmd.Parameters.Add(p);
                    }
                    using (DbDataReader reader = cmd.ExecuteReader())
                        table.Load(reader);
                }
            }
            return table;
        }

        static string GetSetting(string name)
        {
            try
            {
                DataTable t = Query(eReportLocation.kAdvance, "SELECT Value FROM BomSettings WHERE Name = @p0", name);
                // Only the first row's first column is used. A value that is not a string gives
                // null, like a missing row.
                return t.Rows.Count > 0 ? t.Rows[0][0] as string : null;
            }
            catch (Exception e) when (e is DbException || e is IOException)
            {
                return null;
            }
        }

        public static void loadTemplate(eReportLocation location, int templateKey, out string runName, out int reportTypeKey, out string definition,
            out int reportCategory, out int availableInQDM, out string examplePicture, out string helpText)
        {
            DataTable t = Query(location, "SELECT RunName, ReportTypeKey, Definition, ReportCategory, AvailableInQDM, ExamplePicture, HelpText FROM Templates WHERE TemplateKey = @p0", templateKey);
            // Defaults are set before the row check, so an unknown key returns empty strings and
            // zeros instead of failing.
            runName = ""; definition = ""; examplePicture = ""; helpText = "";
            reportTypeKey = 0; reportCategory = 0; availableInQDM = 0;
            if (t.Rows.Count == 0) return;
            DataRow r = t.Rows[0];
            runName = r["RunName"] as string ?? "";
            // DBNull is mapped to 0 before Convert.ToInt32, which would otherwise throw on it.
            reportTypeKey = Convert.ToInt32(r["ReportTypeKey"] is DBNull ? 0 : r["ReportTypeKey"]);
            definition = r["Definition"] as string ?? "";
            reportCategory = Convert.ToInt32(r["ReportCategory"] is DBNull ? 0 : r["ReportCategory"]);
            availableInQDM = Convert.ToInt32(r["AvailableInQDM"] is DBNull ? 0 : r["AvailableInQDM"]);
            examplePicture = r["ExamplePicture"] as string ?? "";
            helpText = r["HelpText"] as string ?? "";
        }

        /// <summary>All tokens of the product store, read once per store.</summary>
        public static DataTable GetAllTokens()
        {
            // The cache is rebuilt when the product store's path differs from the one it was read
            // from, so a changed data path is picked up.
            if (s_tokens == null || s_tokensStore != StorePath(eReportLocation.kAdvance))
            {
                s_tokensStore = StorePath(eReportLocation.kAdvance);
                s_tokens = Query(eReportLocation.kAdvance, "SELECT TokenType, DataField, RunName, TokenName, Description, Picture, UnitValueTypeID FROM Tokens");
                // Clone copies only the schema, so the empty copy can still have its column types
                // changed to int before ImportRow converts each row. Select filters such as
                // "TokenType = 3" then compare numbers.
                DataTable typed = s_tokens.Clone();
                typed.Columns["TokenType"].DataType = typeof(int);
                typed.Columns["UnitValueTypeID"].DataType = typeof(int);
                foreach (DataRow r in s_tokens.Rows) typed.ImportRow(r);
                s_tokens = typed;
            }
            return s_tokens;
        }

        /// <summary>
        /// The filter uses the enum's integer value.
        /// </summary>
        public static DataRow[] GetTokens(eTokenType type) => GetAllTokens().Select("TokenType = " + (int)type);

        /// <summary>
        /// Single quotes are doubled to keep the value inside the filter's string literal, so A'B
        /// becomes 'A''B'.
        /// </summary>
        public static DataRow[] GetTokenByKey(string dataField) => GetAllTokens().Select("DataField = '" + dataField.Replace("'", "''") + "'");

        public static string GetTokenRunName(string dataField)
        {
            DataRow[] rows = GetTokenByKey(dataField);
            return rows.Length > 0 ? rows[0]["RunName"] as string : null;
        }

        public static string GetTokenDataField(string runName)
        {
            // Reverse lookup by run name. When several rows match, the first one wins.
            DataRow[] rows = GetAllTokens().Select("RunName = '" + runName.Replace("'", "''") + "'");
            return rows.Length > 0 ? rows[0]["DataField"] as string : null;
        }

        public static string getModelExtractFileName(int extractKey)
        {
            DataTable t = Query(eReportLocation.kAdvance, "SELECT FileName FROM ModelExtracts WHERE ExtractKey = @p0", extractKey);
            // An unknown extract gives "" rather than null.
            return t.Rows.Count > 0 ? t.Rows[0][0] as string : "";
        }

        /// <summary>Writes the store's example extract (setting ExtractExample) to a temporary file and returns its path.</summary>
        public static string saveExtractExample()
        {
            // The process id in the name keeps concurrent processes from sharing the file. When
            // the setting is missing, an empty ModelExtract element is written.
            string path = Path.Combine(Path.GetTempPath(), "ExtractExample" + System.Diagnostics.Process.GetCurrentProcess().Id + ".xml");
            File.WriteAllText(path, GetSetting("ExtractExample") ?? "<ModelExtract/>");
            return path;
        }

        /// <summary>
        /// The setting key is "ProfileClass_" followed by the section name. A missing setting gives
        /// "".
        /// </summary>
        public static string getProfileTypeClass(string sectionName) => GetSetting("ProfileClass_" + sectionName) ?? "";

        /// <summary>Adds every DSTV token (detail or header) the set lacks, with an empty value.</summary>
        public static void FillEmptyTokens(ref BomLogicAttributeSet attrSet, bool bHeader)
        {
            foreach (DataRow r in GetTokens(bHeader ? eTokenType.kDstVHeader : eTokenType.kDstVDetail))
            {
                string dataField = r["DataField"] as string;
                // Contains also searches the parent sets, so a token that a parent already holds
                // is not added again to this set.
                if (!string.IsNullOrEmpty(dataField) && !attrSet.Contains(dataField))
                    attrSet.AddAttr(dataField, "");
            }
        }

        internal static List<TemplateMappingItem> GetTemplateMappings()
        {
            var list = new List<TemplateMappingItem>();
            // Null columns become null fields on the item.
            foreach (DataRow r in Query(eReportLocation.kAdvance, "SELECT Kernel, RunName, MappingValues FROM TemplateMappings").Rows)
                list.Add(new TemplateMappingItem { Kernel = r["Kernel"] as string, RunName = r["RunName"] as string, Values = r["MappingValues"] as string });
            return list;
        }
    }
}
