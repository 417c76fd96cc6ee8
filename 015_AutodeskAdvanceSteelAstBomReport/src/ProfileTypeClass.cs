/*
 * Keeps a process-wide static cache that maps a beam name to a one-character profile type class.
 * add splits a section internal name at SEPARATOR, asks BomDbAccess for the class of the part
 * after it and stores the result. getClass reads that class back as a string.
 */
using System.Collections.Generic;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// class to manage the profile type classes
    /// </summary>
    class ProfileTypeClass
    {
        // private constructor
        private ProfileTypeClass() { }

        private const string SEPARATOR = "#@§@#";
        #region Resolve clas           
        private static Dictionary<string, char> m_ProfTypeClassDictionary = // beam name associated with profile type class
               new Dictionary<string, char>();

        // adds the profile type class in the dictionary
        public static void add(string _beamName, string sectionInternalName)
        {
            string sSectionIntName;
            string sSection;
            // The first class stored for a beam name wins. Later calls with the same name are
            // ignored, and so are internal names without the separator.
            if ((!m_ProfTypeClassDictionary.ContainsKey(_beamName)) &&
                splitSectionInternalName(sectionInternalName, out sSectionIntName, out sSection))
            {
                string classSection = BomDbAccess.getProfileTypeClass(sSection);
                // A result that is not exactly one character long is not cached, so getClass later
                // returns an empty string for that beam.
                if (classSection.Length == 1)
                    m_ProfTypeClassDictionary.Add(_beamName, classSection[0]);
            }
        }
        public static string getClass(string _beamName)
        {
            // An empty string is returned when no class is known for the beam.
            string sClass = "";
            char cClass;
            if (m_ProfTypeClassDictionary.ContainsKey(_beamName) &&
                m_ProfTypeClassDictionary.TryGetValue(_beamName, out cClass))
                sClass = cClass.ToString();
            return sClass;
        }

        // from provided string returns separated class and name of section in out paraments
        public static bool splitSectionInternalName(string sectionInternalName, out string secIntClass, out string secIntName)
        {
            // Both outputs are set to empty first, so they are defined when false is returned.
            secIntClass = "";
            secIntName = "";
           
            // Only the first separator splits the string. For "X#@§@#Y#@§@#Z" the class is "X" and
            // the name is "Y#@§@#Z".
            int sIndex = sectionInternalName.IndexOf(SEPARATOR);
            if (sIndex > -1)
            {
                secIntClass = sectionInternalName.Substring(0, sIndex);
                secIntName = sectionInternalName.Substring(sIndex + SEPARATOR.Length);
                return true;
            }
            return false;
        }
        #endregion
    }
}
