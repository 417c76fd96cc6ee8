using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Advance.AdvTranslations
{
    /// <summary>
    /// User interface prompts read from prompts files such as UXPrompts.xml:
    /// &lt;Prompts&gt;&lt;Prompt Id="UXGeneral_1"&gt;OK&lt;/Prompt&gt;...&lt;/Prompts&gt;.
    /// A file is added once by its path and then named by its base name ("UXPrompts").
    /// </summary>
    public static class Translations
    {
        private static readonly Dictionary<string, Dictionary<string, string>> s_Resources =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static void AddResource(string xmlFile)
        {
            var prompts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (XElement prompt in XDocument.Load(xmlFile).Root.Elements("Prompt"))
                {
                    prompts[(string)prompt.Attribute("Id")] = prompt.Value;
                }
            }
            catch (Exception)
            {
                // A missing or unreadable file leaves no prompts: callers keep their own texts.
            }
            lock (s_Resources)
            {
                s_Resources[Path.GetFileNameWithoutExtension(xmlFile)] = prompts;
            }
        }

        public static bool ReadPrompt(string file, string key, ref string value)
        {
            lock (s_Resources)
            {
                if (s_Resources.TryGetValue(file, out var prompts) && prompts.TryGetValue(key, out var text))
                {
                    value = text;
                    return true;
                }
            }
            return false;
        }

        public static void ReadPrompt(string file, string key, string defaultValue, ref string value)
        {
            if (!ReadPrompt(file, key, ref value))
            {
                value = defaultValue;
            }
        }
    }
}
