/*
 * Resolves Advance Steel folder paths, language and content selection, and a few user preferences.
 * It reads and writes them through the shared ASSettingsHandler instance under hive-prefixed
 * setting paths, and reads some registry keys directly. Several getters query the user environment
 * path first and fall back to the machine environment path when the user lookup leaves its flag
 * false. AddCountrySuffixToPath chains three helpers: a language ID picks a content entry, whose
 * country, language and region then rewrite the machine data, configuration and XSLT paths. The
 * install path lookups swallow exceptions raised while reading.
 */
using System;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using Microsoft.Win32;

namespace Autodesk.AdvanceSteel.ASSettings
{
    /// <summary>
    /// Utility class for providing general settings for AdvanceSteelSetup
    /// </summary>
    public class ASSettingsUtils
    {
        /// <summary>
        /// asCurrVer is the prefix of subkey names scanned under asRegRoot0; asRegRoot is
        /// asRegRoot0 plus that prefix without its colon, and a language ID is appended after the
        /// colon to form per-language keys.
        /// </summary>
        private static readonly string asCurrVer = "ACAD-9126:";
        private static readonly string asRegRoot0 = @"Software\Autodesk\AutoCAD\R25.1";
        private static readonly string asRegRoot = @"Software\Autodesk\AutoCAD\R25.1\ACAD-9126";
        private static readonly string acadRegRoot = @"Software\Autodesk\AutoCAD\R25.1\ACAD-9101";
        private static readonly string acadInstallKey = @"Install";

        /// <summary>
        /// Value names read directly from the registry: the last used language under asRegRoot in
        /// the current user hive, and the current content entry with its attributes under the
        /// per-language ProductSpecific\Content key.
        /// </summary>
        private static readonly string asLastUsedLang = "LastUsedProdLang";
        private static readonly string asCurrentContentRegKey = "Current";
        private static readonly string asCountryRegKey = "Country";
        private static readonly string asRegionRegKey = "Region Key";
        private static readonly string asLanguageRegKey = "Language";

        /// <summary>
        /// Machine environment value names that AddCountrySuffixToPath overwrites with
        /// country-specific folders.
        /// </summary>
        private static readonly string asDataPathRegKey = "DataPath";
        private static readonly string asDataConfigFilePathRegKey = "DataConfigFilePath";
        private static readonly string asXSLTTransformPathRegKey = "XSLTTransformPath";

        /// <summary>
        /// Joined as ascRegKey + ascMajorVersion to form the SharedComponents key that
        /// GetASCInstallPath reads.
        /// </summary>
        private static readonly string ascMajorVersion = "2026";
        private static readonly string ascRegKey = @"SOFTWARE\Autodesk\SharedComponents\";

        /// <summary>
        /// The setting paths carry their hive as a prefix; user and machine environment paths are
        /// queried as a pair so user values can override machine ones.
        /// </summary>
        public static string ASSettingsPath_UserSettings
        {
            get => @"HKEY_CURRENT_USER\Settings";
        }

        public static string DefaultSQLServerLocalDbInstanceName
        {
            // Returns the handler's result for the machine environment, with "AdvanceSteel2026"
            // passed as the default for a missing value.
            get => ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "DefaultSQLServerLocalDbInstanceName", "AdvanceSteel2026") as string;
        }

        public static string ASSettingsPath_MachineEnvironment
        {
            get => @"HKEY_LOCAL_MACHINE\Environment";
        }

        public static string ASSettingsPath_UserEnvironment
        {
            get => @"HKEY_CURRENT_USER\Environment";
        }

        public static string AdvanceSteelJointPath
        {
            get => ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "JointPath", "") as string;
        }

        public static string AdvanceSteelImagesPath
        {
            get
            {
                // bUser is passed by reference to the user lookup; only when it is still false
                // afterwards is the machine BinPath used instead.
                bool bUser = false;
                // The suffix is appended by plain concatenation, so BinPath "C:\AS" gives
                // "C:\AS\Steel\Support\Images\", and an empty or null BinPath leaves just the
                // suffix.
                string sPath = (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_UserEnvironment, "BinPath", "", ref bUser) + @"\Steel\Support\Images\";
                if (!bUser)
                    sPath = (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "BinPath", "") + @"\Steel\Support\Images\";
                return sPath;
            }
        }

        public static string AdvanceSteelDataPath
        {
            get
            {
                // Same user-then-machine fallback as AdvanceSteelImagesPath, but the value is
                // returned without a suffix.
                bool bUser = false;
                string sPath = (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_UserEnvironment, "DataPath", "", ref bUser);
                if (!bUser)
                    sPath = (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "DataPath", "");
                return sPath;
            }
        }

        public static string AdvanceSteelAddPath
        {
            get
            {
                // Same user-then-machine fallback, applied to the AddPath value.
                bool bUser = false;
                string sPath = (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_UserEnvironment, "AddPath", "", ref bUser);
                if (!bUser)
                    sPath = (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "AddPath", "");
                return sPath;
            }
        }

        public static string AdvanceSteelNETAddInsPath
        {
            get => ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "NETAddInsPath", "") as string;
        }

        public static string AdvanceSteelResourcesPath
        {
            get => ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "ResourcesPath", "") as string;
        }

        public static string getNecessaryViewsCurrentDataSource()
        {
            // If an exception is thrown before the lookup assigns key, the caught exception leaves
            // key as the empty string and that is returned.
            string key = "";
            try
            {
                string strNVSubKey = ASSettingsPath_UserSettings + @"\" + "NecessaryViewsConfig";
                key = (string)ASSettingsHandler.Instance.GetValue(strNVSubKey, "DefaultDataSource", "0/kAstorDetails");
                // A stored empty value is replaced by the same default used for a missing value,
                // so a successful read never returns an empty string.
                if (string.IsNullOrEmpty(key))
                    key = "0/kAstorDetails";
            }
            catch (Exception e) { }
            return key;
        }

        public static void setNecessaryViewsCurrentDataSource(string strDataSource)
        {
            try
            {
                string strNVSubKey = ASSettingsPath_UserSettings + @"\" + "NecessaryViewsConfig";
                // Exceptions from the write are caught and ignored, so the caller gets no signal
                // that the value was not saved.
                ASSettingsHandler.Instance.SetValue(strNVSubKey, "DefaultDataSource", strDataSource);
            }
            catch (Exception e) { }
        }

        public static string DatabaseConfigurationPath
        {
            get => (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "DataConfigFilePath", "");
        }

        public static string XSLTTransformationsPath
        {
            get => (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "XSLTTransformPath", "");
        }

        private const string BOM_DSCModeVal = "UseDSCMode";

        public static string BOM_DSCMode
        {
            get
            {
                // The value is read under the BOM subkey of the user settings path, with "0"
                // passed as the default.
                return (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_UserSettings + @"\" + "BOM", BOM_DSCModeVal, "0");
            }
        }

        private const string BOM_LastOpenTemplateVal = "LastOpenTemplate";

        public static string BOM_LastOpenTemplate
        {
            get
            {
                // "-1" is the default returned when no template has been stored.
                return (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_UserSettings + @"\" + "BOM", BOM_LastOpenTemplateVal, "-1");
            }
            set
            {
                //Save last open template as Setting
                if (!string.IsNullOrEmpty(value))
                {
                    ASSettingsHandler.Instance.SetValue(ASSettingsPath_UserSettings + @"\" + "BOM", BOM_LastOpenTemplateVal, value);
                }
            }
        }

        private const string BOM_RdfViewerFileNameVal = "RdfViewerFileName";

        public static string BOM_RdfViewerFileName
        {
            get
            {
                return (string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_UserSettings + @"\" + "BOM", BOM_RdfViewerFileNameVal, "");
            }
            set
            {
                //Save last open RdfViewerFileNameext as Setting
                if (!string.IsNullOrEmpty(value))
                {
                    ASSettingsHandler.Instance.SetValue(ASSettingsPath_UserSettings + @"\" + "BOM", BOM_RdfViewerFileNameVal, value);
                }
            }
        }

        /// <summary>
        /// Retrieve the language which Advance Steel was installed with.
        /// Returns English as default.
        /// </summary>
        public static int InstalledLanguageID
        {
            get
            {
                bool bUser = false;
                int lang = (int)ASSettingsHandler.Instance.GetValue(ASSettingsPath_UserEnvironment, "Language",
                                                                    9,  // default to English
                                                                    ref bUser);
                // The machine lookup reuses bUser, but its value is not read afterwards; whatever
                // the machine lookup returns is used.
                if (!bUser)
                    lang = (int)ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, "Language",
                                                                    9,  // default to English
                                                                    ref bUser);
                return lang;
            }
        }

        [SupportedOSPlatform("windows")]
        public static bool AddCountrySuffixToPath()
        {
            // Example trace: ID "409" builds the key asRegRoot + ":409\ProductSpecific\Content",
            // and the content ID read there is appended as a further subkey for the attribute
            // lookup.
            string prodLangID = GetLastProductLanguageId();
            string prodSpecificContentPath = string.Format(@"{0}:{1}\ProductSpecific\Content", asRegRoot, prodLangID);
            string contentID = GetCurrentProductContent(prodSpecificContentPath);
            string country, regionKey;
            int prodLangId;
            GetCurrentContentAttributes(prodSpecificContentPath + @"\" + contentID, out country, out prodLangId, out regionKey);
            // Path.Combine returns the base unchanged when country is empty, so a missing country
            // rewrites DataPath with its own value; a null base path makes Path.Combine throw,
            // which is not caught here.
            string datapath = Path.Combine((string)ASSettingsHandler.Instance.GetValue(ASSettingsPath_MachineEnvironment, asDataPathRegKey, ""), country);
            bool exists = System.IO.Directory.Exists(datapath);
            if (exists)
            {
                ASSettingsHandler.Instance.SetValue(ASSettingsPath_MachineEnvironment, asDataPathRegKey, datapath);
                // Language and region are written only when the content entry supplied them,
                // keeping -1 and empty values out of the machine environment.
                if (prodLangId > -1)
                    ASSettingsHandler.Instance.SetValue(ASSettingsPath_MachineEnvironment, asLanguageRegKey, prodLangId);
                if (!string.IsNullOrEmpty(regionKey))
                    ASSettingsHandler.Instance.SetValue(ASSettingsPath_MachineEnvironment, asRegionRegKey, regionKey);
            }
            //the config path need to be set and checked as well. If the country config directory does not exist then the base config directory
            // has to be used. If the config entry does not exist the base config should be used as well.
            string cloudconfigpath = Path.Combine(datapath, "Configuration");
            // The configuration folder decides the result: the method returns true only when both
            // the country data folder and its Configuration folder exist. If the data folder is
            // missing, its subfolders are too, so nothing is written.
            if (System.IO.Directory.Exists(cloudconfigpath))
                ASSettingsHandler.Instance.SetValue(ASSettingsPath_MachineEnvironment, asDataConfigFilePathRegKey, cloudconfigpath);
            else
                exists = false;
            //also need to update the XSLT transformations
            string cloudxlstpath = "Shared\\Support\\Transformations";
            string cloudtransformationspath = Path.Combine(datapath, cloudxlstpath);
            // The XSLT path is updated when the folder exists but does not affect the return
            // value.
            if (System.IO.Directory.Exists(cloudtransformationspath))
                ASSettingsHandler.Instance.SetValue(ASSettingsPath_MachineEnvironment, asXSLTTransformPathRegKey, cloudtransformationspath);

            return exists;
        }

        [SupportedOSPlatform("windows")]
        private static void GetCurrentContentAttributes(string prodSpecificContentPath, out string country, out int language, out string regionKey)
        {
            // Defaults returned when the key is missing: empty country and region, and language
            // -1.
            country = regionKey = string.Empty;
            language = -1;

            // Only the local machine hive is read here, unlike GetCurrentProductContent, which
            // prefers the current user.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(prodSpecificContentPath);
            if (regKey != null)
            {
                // The `as string` casts yield null if a value is stored with a non-string type.
                country = regKey.GetValue(asCountryRegKey, country) as string;
                regionKey = regKey.GetValue(asRegionRegKey, regionKey) as string;
                // A DWORD value unboxes to int? and is used; any other type leaves language at -1.
                int? l = regKey.GetValue(asLanguageRegKey, language) as int?;
                if (l.HasValue)
                    language = l.Value;
                regKey.Close();
            }
        }

        [SupportedOSPlatform("windows")]
        private static string GetCurrentProductContent(string prodSpecificContentPath)
        {
            string current = string.Empty;
            // The user hive wins whenever its key exists, even if it lacks the Current value; the
            // machine key is consulted only when the user key is absent.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(prodSpecificContentPath);
            if (regKey == null)
            {
                // Machine settings guaranteed to be present while user settings are optional
                regKey = Registry.LocalMachine.OpenSubKey(prodSpecificContentPath);
            }
            if (regKey != null)
            {
                // GetValue without a default returns null when Current is missing. The caller's
                // string concatenation then turns that null into an empty segment, so the Content
                // key itself is read for attributes.
                current = regKey.GetValue(asCurrentContentRegKey) as string;
                regKey.Close();
            }
            return current;
        }

        [SupportedOSPlatform("windows")]
        public static string GetLastProductLanguageId()
        {
            bool found = false;
            // start with the current UI culture as hex LCID
            string lastUsed = Thread.CurrentThread.CurrentUICulture.LCID.ToString("X");

            // use the last used language instead of the current one
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(asRegRoot);
            if (regKey != null)
            {
                // Opening the user key is enough to mark found: if it lacks the value, the culture
                // ID passed as default is returned and the machine scan is skipped.
                lastUsed = regKey.GetValue(asLastUsedLang, lastUsed) as string;
                regKey.Close();
                found = true;
            }
            if (!found)
            {
                // takes the first matching version
                regKey = Registry.LocalMachine.OpenSubKey(asRegRoot0);
                if (regKey != null)
                {
                    string[] akeys = regKey.GetSubKeyNames();
                    regKey.Close();
                    // The first name in GetSubKeyNames order that has the prefix wins; stripping
                    // the prefix leaves the language ID. When no name matches, the culture-based
                    // ID from above is kept.
                    foreach (string key in akeys)
                    {
                        if (key.StartsWith(asCurrVer))
                        {
                            string pattern = asCurrVer;
                            lastUsed = key.Replace(pattern, "");
                            found = true;
                            break;
                        }
                    }
                }
            }
            return lastUsed;
        }

        [SupportedOSPlatform("windows")]
        public static string GetAcadInstallPath()
        {
            string acadinstallpath = string.Empty;

            try
            {
                // The Install subkey under asRegRoot is tried first; the shared acadRegRoot key is
                // read only if that yields an empty string.
                string acadinstallRegRoot = string.Format(@"{0}\{1}", asRegRoot, acadInstallKey);
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(acadinstallRegRoot);
                if (regKey != null)
                {
                    acadinstallpath = regKey.GetValue("INSTALLDIR", acadinstallpath) as string;
                    regKey.Close();
                }
                //If ACAD was not readable try again with shared ACAD registry entry
                if (acadinstallpath == string.Empty)
                {
                    acadinstallRegRoot = string.Format(@"{0}\{1}", acadRegRoot, acadInstallKey);
                    regKey = Registry.LocalMachine.OpenSubKey(acadinstallRegRoot);
                    if (regKey != null)
                    {
                        acadinstallpath = regKey.GetValue("INSTALLDIR", acadinstallpath) as string;
                        regKey.Close();
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception while reading is caught, and whatever acadinstallpath held at that
            // point is returned.
            return acadinstallpath;
        }

        [SupportedOSPlatform("windows")]
        public static string GetASCInstallPath()
        {
            string ascinstallpath = string.Empty;

            try
            {
                // Builds a full hive path such as
                // "HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\SharedComponents\2026", which
                // Registry.GetValue requires. ascRegKey ends with its separator.
                string ascPath = Registry.LocalMachine.Name + @"\" + ascRegKey + ascMajorVersion;
                string asccoresetuppath = Registry.GetValue(ascPath, "InstallPath", null) as string;
                // The Version value is used as a subfolder of InstallPath, so InstallPath "C:\X"
                // and Version "1.2" give "C:\X\1.2". The folder must exist and both values must be
                // non-empty, otherwise the empty string is returned.
                if (!string.IsNullOrEmpty(asccoresetuppath) && Directory.Exists(asccoresetuppath))
                {
                    string ascinstalllocation = Registry.GetValue(ascPath, "Version", null) as string;
                    if (!string.IsNullOrEmpty(ascinstalllocation))
                    {
                        ascinstallpath = Path.Combine(asccoresetuppath, ascinstalllocation);
                    }
                }
            }
            catch (Exception)
            {
            }

            return ascinstallpath;
        }
    }
}
