namespace ManagementTools.Properties
{
    /// <summary>
    /// The application's fixed settings: SQL texts and names.
    /// </summary>
    internal sealed class Settings
    {
        private static readonly Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Prompts of all classes: class, key, text in the language column {0}, fallback text.</summary>
        public string _SQL_Query_AllData
        {
            get { return "SELECT [ObjAttribute], [PromptKey], [{0}], [EnglishInternational] FROM [Prompts]"; }
        }

        /// <summary>{0} table, {1} where clause.</summary>
        public string _SQL_Select_Clause
        {
            get { return "SELECT * FROM [{0}] WHERE {1}"; }
        }

        /// <summary>{0} column = number {1}.</summary>
        public string _SQL_Clause_NmEq
        {
            get { return "[{0}] = {1}"; }
        }

        /// <summary>{0} column = text {1} (also a DataTable.Select filter).</summary>
        public string _SQL_Clause_StrEq
        {
            get { return "[{0}] = '{1}'"; }
        }

        public string _MTUnits_FileName
        {
            get { return "MTUnits"; }
        }

        public string _Reg_MT_XPosition
        {
            get { return "XPosition"; }
        }

        public string _Reg_MT_YPosition
        {
            get { return "YPosition"; }
        }

        public string _Reg_MT_SizeX
        {
            get { return "SizeX"; }
        }

        public string _Reg_MT_SizeY
        {
            get { return "SizeY"; }
        }

        public string _Reg_MT_HKCU_Key_General
        {
            get { return @"HKEY_CURRENT_USER\Software\Autodesk\AdvanceSteel\Management Tools\General"; }
        }
    }
}
