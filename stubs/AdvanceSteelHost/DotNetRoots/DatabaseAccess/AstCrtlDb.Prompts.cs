// Stand-in for the host's prompt database (AstCrtlDb.readPrompt): prompts are read from
// <DataPath>\Prompts\<file>.xml, shaped <Prompts><Section name="PRP"><Prompt id="n">text</Prompt>...
// A missing file or prompt gives "".
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Autodesk.AdvanceSteel.ASSettings;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstCrtlDb
    {
        readonly Dictionary<string, XmlDocument> m_promptFiles = new Dictionary<string, XmlDocument>();

        public string readPrompt(string file, string section, int n)
        {
            string path = Path.Combine(Path.Combine(ASSettingsUtils.AdvanceSteelDataPath ?? "", "Prompts"), file + ".xml");
            if (!m_promptFiles.TryGetValue(path, out XmlDocument doc))
            {
                if (File.Exists(path))
                {
                    doc = new XmlDocument();
                    doc.Load(path);
                }
                m_promptFiles[path] = doc;
            }
            XmlNode node = doc?.SelectSingleNode("/Prompts/Section[@name='" + section + "']/Prompt[@id='" + n + "']");
            return node == null ? "" : node.InnerText;
        }
    }
}
