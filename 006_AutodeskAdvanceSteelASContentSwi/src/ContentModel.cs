/*
 * Builds the list of selectable content sets and the current choice for the content switch dialog,
 * and saves the user's choice back. InitContentManagerData reads subkey names under the machine
 * hive's content key and shows each one by its localized resource string. It then reads the
 * current content and the startup flag from the user hive, falling back to the machine hive.
 * WriteSettingsInRegistry stores both values under the user hive. Both methods find their key
 * through getRegistryProductWithLocaleRoot, which asks the host runtime for a product root path by
 * reflection, and registry or reflection failures are caught and leave earlier values in place.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;


namespace Autodesk.AdvanceSteel.ASContentSwitch
{
    //Model class
    public class ContentClass
    {
        /// <summary>
        /// ContentID is the registry subkey name that gets written as the current content;
        /// ContentName is only its display text.
        /// </summary>
        public string ContentID { get; set; }
        public string ContentName { get; set; }
    }
    
    public class ContentModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolves friendly names for content subkeys; GetString without a culture uses the
        /// thread's current UI culture, which the loader sets before the model is built.
        /// </summary>
        public static ResourceManager m_ResManager = new ResourceManager("Autodesk.AdvanceSteel.ASContentSwitch.MainResources", Assembly.GetExecutingAssembly());

        /// <summary>
        /// These are names of properties on the host's HostApplicationServices object, not registry
        /// paths; getRegistryProductWithLocaleRoot reads the property with the given name.
        /// </summary>
        private const string MACHINE_PRODUCT_ROOT = "MachineRegistryProductRootKey";
        private const string USER_PRODUCT_ROOT = "UserRegistryProductRootKey";
        /// <summary>
        /// Appended to a product root path: reads use the machine root path under both hives, while
        /// writes use the user root path.
        /// </summary>
        private const string CONTENT_KEY = "ProductSpecific\\Content";
        private const string CURRENT_CONTENT_KEY = "Current";
        private const string DO_NOT_SHOW_ON_STARTUP = "DoNotShowOnStartup";

        private enum RegistryTarget
        {
            kMachine,
            kUser
        }

        private ObservableCollection<ContentClass> m_contentCollection;

        public ObservableCollection<ContentClass> ContentCollection
        {
            get { return m_contentCollection; }
        }

        private string? m_strCurrentContent;
        private bool m_bDontShowOnStartUp;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ContentModel()
        {
            m_contentCollection = new ObservableCollection<ContentClass>();
            // Defaults to true unless InitContentManagerData finds a stored value.
            m_bDontShowOnStartUp = true;
            m_strCurrentContent = string.Empty;
            // Lets subkey names match resource entry names regardless of letter case.
            m_ResManager.IgnoreCase = true;
        }

        public bool DoNotShowOnStartUp
        {
            get { return m_bDontShowOnStartUp; }
            set
            {
                // The equality guard keeps bindings from receiving change events when a value is
                // written back unchanged.
                if (value == m_bDontShowOnStartUp) return;

                m_bDontShowOnStartUp = value;
                NotifyPropertyChanged();

            }
        }

        public string CurrentContent
        {
            get { return m_strCurrentContent; }
            set
            {
                if (value == m_strCurrentContent) return;

                m_strCurrentContent = value;
                NotifyPropertyChanged();
                // Records in this process's environment that the selection changed; it is set
                // again on every later different value.
                Environment.SetEnvironmentVariable("ContentChanged", "true");
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void InitContentManagerData()
        {
            // The root is an empty string when the host path can't be resolved, which leaves only
            // the relative content path.
            string strRegKeyPath = getRegistryProductWithLocaleRoot(MACHINE_PRODUCT_ROOT)+"\\"+CONTENT_KEY;
            try
            {
                RegistryKey rkRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegKeyPath);
                if (rkRegKey != null)
                {
                    string[] lChildKeys = rkRegKey.GetSubKeyNames();
                    // The key is closed as soon as the names are copied, because the loop needs
                    // only the array.
                    rkRegKey.Close();
                    for (int i=0; i<lChildKeys.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(lChildKeys[i]))
                        {
                            // Example: a subkey named Metric with no resource entry of that name
                            // is listed as Metric.
                            string strFriendlyName = m_ResManager.GetString(lChildKeys[i]);
                            if (string.IsNullOrEmpty(strFriendlyName))
                                strFriendlyName = lChildKeys[i];
                            m_contentCollection.Add(new ContentClass { ContentID = lChildKeys[i], ContentName = strFriendlyName });
                        }
		            }
                }
            }
            catch (Exception e)
            { }

            // Migrate current content enventually from machine to user registry (AutoCAD's behavior)
            string strContentRegKeyPath = getRegistryProductWithLocaleRoot(MACHINE_PRODUCT_ROOT) + "\\" + CONTENT_KEY;
            try
            {
                // The user value wins; the read path is still the machine root path, applied under
                // HKEY_CURRENT_USER.
                object objKeyValue = getRegistryKeyValue(strContentRegKeyPath, CURRENT_CONTENT_KEY, ContentModel.RegistryTarget.kUser);
                if (objKeyValue == null)
                {
                    objKeyValue = getRegistryKeyValue(strContentRegKeyPath, CURRENT_CONTENT_KEY, ContentModel.RegistryTarget.kMachine);
                    // This is set whenever the user hive lacks a value, even if the machine hive
                    // has none either, so the environment shows a change before the user picks
                    // anything.
                    Environment.SetEnvironmentVariable("ContentChanged", "true");
                }
                // A stored value that is not a string makes the cast throw, and the catch then
                // skips the startup-flag read as well.
                if (objKeyValue != null)
                    m_strCurrentContent = (string)objKeyValue;
                else
                {
                    // With no stored value in either hive, the first listed content becomes
                    // current; with an empty list it stays an empty string.
                    if (m_contentCollection.Count > 0)
                        m_strCurrentContent = m_contentCollection[0].ContentID;
                }

                objKeyValue = getRegistryKeyValue(strContentRegKeyPath, DO_NOT_SHOW_ON_STARTUP, ContentModel.RegistryTarget.kUser);
                if (objKeyValue == null)
                {
                    objKeyValue = getRegistryKeyValue(strContentRegKeyPath, DO_NOT_SHOW_ON_STARTUP, ContentModel.RegistryTarget.kMachine);
                }
                // Only an integer 1 means don't show and any other integer means show; a
                // non-integer value throws into the catch, keeping the earlier value.
                if (objKeyValue != null)
                    m_bDontShowOnStartUp = (int)objKeyValue == 1 ? true : false;
            }
            catch (Exception e)
            { }

        }

        public void WriteSettingsInRegistry()
        {

            // Writes go under the user root path, which can differ from the machine root path used
            // for reading.
            string strUserRegKeyPath = getRegistryProductWithLocaleRoot(USER_PRODUCT_ROOT);
            RegistryKey? regKeyUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strUserRegKeyPath, true);
            try
            {
                if (regKeyUser != null)
                {
                    // CreateSubKey opens the content key for writing, creating it on the first
                    // save.
                    RegistryKey? userContentRegKey = regKeyUser.CreateSubKey(CONTENT_KEY);
                    if (userContentRegKey != null)
                    {
                        // Stored as 1 or 0, matching the integer cast used when the value is read
                        // back.
                        userContentRegKey.SetValue(DO_NOT_SHOW_ON_STARTUP, m_bDontShowOnStartUp ? 1 : 0);
                        // This is an empty string when no content was found and none was stored.
                        userContentRegKey.SetValue(CURRENT_CONTENT_KEY, m_strCurrentContent!);
                        userContentRegKey.Close();
                    }
                    regKeyUser.Close();
                }
            }
            catch (Exception e) 
            {
            }
            finally
            {
                if (regKeyUser != null)
                {
                    regKeyUser.Close();
                    regKeyUser = null;
                }
            }

        }
        /// <summary>
        /// Returns the path held in the named property of HostApplicationServices.Current from the
        /// acdbmgd assembly, or an empty string if the type or property isn't found or any step
        /// throws.
        /// </summary>
        private string getRegistryProductWithLocaleRoot(string property)
        {
            string prodKeyPath = "";

            try
            {
                Assembly asbly = Assembly.Load("acdbmgd");
                if (null != asbly)
                {
                    Type? t = asbly.GetType("Autodesk.AutoCAD.DatabaseServices.HostApplicationServices");
                    if (null != t)
                    {
                        // The static Current property yields the service instance that the named
                        // property is read from.
                        Object? service = t.GetProperty("Current")!.GetValue(null, null);
                        PropertyInfo? pi = t.GetProperty(property);
                        if (pi != null)
                        {
                            prodKeyPath = (string)pi.GetValue(service, null)!;
                        }
                    }
                }

            }
            catch (Exception e)
            {
            }

            return prodKeyPath;
        }

        /// <summary>
        /// Returns null when the key or value is missing or the read throws; the caller treats null
        /// as a cue to try the other hive.
        /// </summary>
        private Object? getRegistryKeyValue(string keyPath, string keyName, RegistryTarget targetReg)
        {
            Object? objectKeyValue = null;
            RegistryKey? regKey = null;
            if (targetReg == RegistryTarget.kMachine)
            {
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
            }
            else
            {
                regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
            }
            try
            {
                if (regKey != null)
                {
                    objectKeyValue = regKey.GetValue(keyName);
                    regKey.Close();
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey = null;
                }
            }

            return objectKeyValue;
        }
    }
}
