// Stand-in for the host's COM type library DSCROOTSCOMLib as the BOM program uses it: the derived
// object (used objects, their tokens, the selection) that a report hands back to the host, the DSTV
// tag and token types, and XsltUtils, which runs an XSLT transformation.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace DSCROOTSCOMLib
{
    public interface UpdReqUsedObj
    {
        string ObjectId { get; set; }
        int HasGeometryTokens { get; set; }
        void addToken(string token);
        int TokensLength { get; }
        string get_token(int index);
    }

    public class UpdReqUsedObjClass : UpdReqUsedObj
    {
        readonly List<string> m_tokens = new List<string>();
        public string ObjectId { get; set; }
        public int HasGeometryTokens { get; set; }
        public void addToken(string token) => m_tokens.Add(token);
        public int TokensLength => m_tokens.Count;
        public string get_token(int index) => m_tokens[index];
    }

    public interface UpdReqDerivedObject
    {
        void AddSelectionObj(string handle);
        void AddUsedObj(UpdReqUsedObj usedObj);
        int TemplateKey { get; set; }
        int TemplateLocation { get; set; }
        string FullModelName { get; set; }
        string RelativeDocName { get; set; }
        string TemplateRunName { get; set; }
        int UsedObjLength { get; }
        UpdReqUsedObj get_UsedObj(int index);
        int SelectionLength { get; }
        string get_SelectionObj(int index);
    }

    /// <summary>One object serves both libraries' interfaces, as the host's coclass does.</summary>
    public class UpdReqDerivedObjectClass : UpdReqDerivedObject, AstSTEELAUTOMATIONLib.IUpdReqDerivedObject
    {
        readonly List<UpdReqUsedObj> m_used = new List<UpdReqUsedObj>();
        readonly List<string> m_selection = new List<string>();
        public void AddSelectionObj(string handle) => m_selection.Add(handle);
        public void AddUsedObj(UpdReqUsedObj usedObj) => m_used.Add(usedObj);
        public int TemplateKey { get; set; }
        public int TemplateLocation { get; set; }
        public string FullModelName { get; set; }
        public string RelativeDocName { get; set; }
        public string TemplateRunName { get; set; }
        public int UsedObjLength => m_used.Count;
        public UpdReqUsedObj get_UsedObj(int index) => m_used[index];
        public int SelectionLength => m_selection.Count;
        public string get_SelectionObj(int index) => m_selection[index];
        public string get_UsedObjId(int index) => m_used[index].ObjectId;
        public int get_UsedObjTokensLength(int index) => m_used[index].TokensLength;
        public string get_UsedObjToken(int index, int token) => m_used[index].get_token(token);
    }

    /// <summary>A list of strings, as the host's string vector.</summary>
    public class GenericString
    {
        readonly List<string> m_items = new List<string>();
        public void Add(string s) => m_items.Add(s);
        public int Length => m_items.Count;
        public string get_Item(int index) => m_items[index];
        public int IndexOf(string s) => m_items.IndexOf(s);
    }

    /// <summary>One field of a DSTV line: the token whose value it shows and its fixed width (0: as long as the value).</summary>
    public class DstvTag
    {
        public string Token { get; set; }
        public int Length { get; set; }
    }

    /// <summary>Runs an XSL transformation; the style sheet name is looked up under searchPath.</summary>
    public class XsltUtils
    {
        public string searchPath { get; set; }
        public void transform(string inputFile, string xslFile, string outputFile)
        {
            var xslt = new XslCompiledTransform();
            xslt.Load(Path.Combine(searchPath ?? "", xslFile));
            xslt.Transform(inputFile, outputFile);
        }
    }
}
