/*
 * Holds process-wide repository settings in a single instance created on the class's first use. It
 * keeps the current language, taken first from the installed language and announced through
 * LanguageChanged on each assignment. It also holds the current project path, an optional database
 * initializer and the database folder path.
 */
using Autodesk.AdvanceSteel.ASSettings;
using System;
using System.ComponentModel.Design;
using System.Data.Entity;

namespace ASRepository
{
    public class LanguageChangedEventArgs : EventArgs
    {
        public eLanguageID Language { get; set; }
    }

    public class RepositorySettings
    {
        private static readonly string defaultDatabaseFolderName = @"\Autodesk\Advance Steel Objects 2018\Data\";
        private static readonly RepositorySettings _Instance = new RepositorySettings();
        private eLanguageID _langID;
        private readonly bool _enableLogging;


        private RepositorySettings()
        {
            _langID = (eLanguageID)ASSettingsUtils.InstalledLanguageID;
        }

        public static RepositorySettings Instance
        {
            get { return _Instance; }
        }
        public event LanguageChangedEventHandler LanguageChanged;

        protected virtual void OnLanguageChanged(LanguageChangedEventArgs e)
        {
            if (LanguageChanged != null)
                LanguageChanged(this, e);
        }
        public eLanguageID Language
        {
            get
            {
                return _langID;
            }
            set
            {
                // The event is raised even when the new value equals the old one.
                _langID = value;

                LanguageChangedEventArgs e = new LanguageChangedEventArgs();
                e.Language = _langID;
                OnLanguageChanged(e);
            }
        }
        public string CurrentProjectFullPath {get;set;}
        public bool EnableLogging
        {
            get { return _enableLogging; }
        }

        public IDatabaseInitializer<DbContext> Initializer;

        /// <summary>
        /// The folder name starts with a backslash, so plain concatenation yields the common
        /// application data folder followed by the data subfolder, ending in a backslash.
        /// </summary>
        public string DatabaseFolderPath =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + defaultDatabaseFolderName;
    }
}
