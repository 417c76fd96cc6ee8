/*
 * Loads a bill-of-material report template, stored as layout XML plus a ReportType settings node,
 * and turns a model extract into a rendered report or a DSTV text result. The constructor fetches
 * and localizes the definition and reads list type, visible-item mask, summary patterns, units and
 * sortings, which ShowBom passes on to the static BomModelExtractRepr through ProcessModelExtract.
 * ShowBom then loads the layout into a fresh ActiveReport bound to the processed XML, adjusts
 * sections, wires the format, formula and saw-cut handlers, runs it and outputs it. Field use
 * recorded per object during the run is finally converted to tokens on the UpdReqDerivedObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using DataDynamics.ActiveReports.Document;
using DataDynamics.ActiveReports;

using DataDynamics.ActiveReports.DataSources;
using DSCROOTSCOMLib;
using Autodesk.AdvanceSteel.DotNetRoots.PersistentStorage;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using System.Drawing.Printing;
using System.Drawing;
using System.IO;
using System.Text;
using Autodesk.AdvanceSteel.ASSettings;
using System.Data;
using System.Xml.Linq;
using System.Runtime.InteropServices;


namespace Autodesk.AdvanceSteel.AstBomReport
{
    /// <summary>
    /// Owns the ActiveReport in rpt, which Dispose releases. Extraction results, sortings and DSTV
    /// trackers live in static members of other classes, so every BomTemplate instance reads and
    /// replaces the same shared state.
    /// </summary>
    public class BomTemplate : IDisposable
    {
        /// <summary>
        /// Thin managed wrapper around the native formula evaluator exported by DSCBomEngine.dll;
        /// in this class only Formula_FetchData calls it.
        /// </summary>
        public static class FormulaEvaluator
        {
            /// <summary>
            /// The formula crosses as a UTF-16 string, the names as an array of UTF-16 string
            /// pointers and the values as a parallel double array whose length is given by
            /// variableValues. The result comes back through dResult; Formula_FetchData treats a
            /// non-zero return as success and zero as a failed evaluation.
            /// </summary>
            [DllImport(@"DSCBomEngine.dll", EntryPoint = "evaluateFormula")]
            static extern int evaluateFormula(
                [MarshalAs(UnmanagedType.LPWStr)] string formula,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)]
                     string[] variables, double[] values, int variableValues, out double dResult);

            /// <summary>
            /// Splits the dictionary into parallel name and value arrays; a Dictionary enumerates
            /// Keys and Values in the same order, so names[i] always pairs with values[i]. A null
            /// dictionary sends null arrays with a count of 0. The formula is wrapped in
            /// parentheses with spaces, so "A+B" reaches the native side as "( A+B )".
            /// </summary>
            public static int Evaluate(string formula, System.Collections.Generic.Dictionary<string, double> variables, out double dResult)
            {
                string[] var_names = variables == null ? null : variables.Keys.ToArray();
                double[] var_values = variables == null ? null : variables.Values.ToArray();
                int    num_vars = variables == null ? 0 : variables.Count;
                return FormulaEvaluator.evaluateFormula("( " + formula + " )", var_names, var_values, num_vars, out dResult);
            }
        }

        /// <summary>
        /// Key of the template row; together with m_Location it selects what loadTemplate reads,
        /// and it is copied to UpdDerivedObject.TemplateKey and into text export file names.
        /// </summary>
        int m_nTemplateKey;
        string m_strTemplateRunName;
        int m_nAvailableInQDM;
        string m_strExamplePicture; 
        string m_strHelpText;
        string m_SavedFilePath;
        string m_strModelName;
        string m_strModelDirectory;
        /// <summary>
        /// Text produced by writeDstv for DSTV templates; in kRdf mode ShowBom saves it next to the
        /// RDF path under the template's own extension.
        /// </summary>
        public  string m_strDstvResult = "";
        public BomDstvTemplate m_DstvTemplate;
        /// <summary>
        /// Replaced by a new ActiveReport at every ShowBom before the layout is loaded;
        /// readTemplate, section adjustments, events and output all work on that instance, and
        /// Dispose disposes whichever one is current.
        /// </summary>
        ActiveReport rpt = new ActiveReport();
        /// <summary>
        /// Unit settings read from the ReportType node; Section_Format formats numbers with them,
        /// Formula_FetchData scales variables by their factors, and EditUnits edits them.
        /// </summary>
        BomUnits  m_BomUnits = new BomUnits();
        eReportLocation m_Location;
        /// <summary>
        /// Key of a stored extract; ShowBom uses it with kUseFromDb to look up the extract file
        /// name.
        /// </summary>
        int m_nModelExtractKey;
        /// <summary>
        /// Set by readReportTypeInfo when any NodesD element has a Key equal to IPNUM in any case,
        /// and passed to FillModelExtractRepr.
        /// </summary>
        bool m_bUseIPNumFromMp = false;
        /// <summary>
        /// Starting level from the StartLevel node, default 1; the value 2 on a structured or main
        /// parts list clears m_bAssemblyLevelPresent.
        /// </summary>
        int m_nStartLevel = 1;
        eTemplateType m_nTemplateType = eTemplateType.kNormal;
        bool m_bAssemblyLevelPresent = true;
        /// <summary>
        /// Bit mask of item kinds to show; fixed in code for DSTV templates, otherwise read from
        /// VisibleItems and written back through PresentItemMask.
        /// </summary>
        int m_nPresentItemMask;
        /// <summary>
        /// Summary-name patterns for beams, plates and gratings; SumBeam, SumPlate and SumGrating
        /// nodes override these defaults.
        /// </summary>
        string m_strSumBeam = "%IName";
        string m_strSumPlate = BomDbAccess.DefaultSumPlate;
        string m_strSumGrating = "%IName";
        /// <summary>
        /// File name of an XSL transformation looked up under
        /// ASSettingsUtils.XSLTTransformationsPath; the extract is transformed only when that file
        /// exists.
        /// </summary>
        string m_strXSL = "";
        /// <summary>
        /// Text of the ReportType Tag node, handed unchanged to FillModelExtractRepr.
        /// </summary>
        string m_strTag = "";
        /// <summary>
        /// Mapping names found by readTemplate, keyed by running counters "0", "1" and so on;
        /// passed by reference to FillModelExtractRepr.
        /// </summary>
        Dictionary<string, object> m_TemplateMappings = new Dictionary<string, object>();
        /// <summary>
        /// Collects selection objects and used objects with their tokens; ShowBom recreates it so
        /// UpdDerivedObject() reports only the latest run.
        /// </summary>
        DSCROOTSCOMLib.UpdReqDerivedObject m_UpdDerivedObject = new DSCROOTSCOMLib.UpdReqDerivedObjectClass();
        /// <summary>
        /// Formula text boxes registered by AddEvents, one per DataField; Formula_FetchData
        /// evaluates each per record and Section_Format uses the expression to pick a display unit.
        /// </summary>
        List<BomFormula> m_Formulas = new List<BomFormula>();
        /// <summary>
        /// Root of the logic group tree returned by WriteXml or writeDstv; findAllUsedTokens walks
        /// it to link object ids with main part ids.
        /// </summary>
        public BomLogicGroupTop m_LogicGroupTop;

        /// <summary>
        /// Parsed template definition, or null when the stored text was empty or not well-formed;
        /// isValid guards the readers of it.
        /// </summary>
        XmlDocument m_ReportDefinitionXml;
        private bool disposed = false;
        /// <summary>
        /// One list per report section: element 0 holds the section name, the rest are DataFields
        /// of marker text boxes; built before the run and read by Section_Format.
        /// </summary>
        private ArrayList[] m_SectionTokens;
        /// <summary>
        /// Per object id, the DataFields that report sections showed for it; filled during the run,
        /// then rewritten by processTokensFromUpdReqObjData and findAllUsedTokens.
        /// </summary>
        private List<UpdReqUsedObjData> m_UpdReqObjData;
        int m_nReportTypeKey;
        /// <summary>
        /// Category read with the template; the value 2 marks a DSTV template (IsDstvTemplate) and
        /// steers most branches in this class.
        /// </summary>
        int m_nReportCategory;

// public properties
        public int TemplateKey
        {
            get { return m_nTemplateKey; }
        }
        public string TemplateRunName
        {
            get { return m_strTemplateRunName; }
        }
        public int AvailableInQuickDocMan
        {
            get { return m_nAvailableInQDM; }
            set { m_nAvailableInQDM = value; }
        }
        public string ExamplePicture
        {
            get { return m_strExamplePicture; }
            set { m_strExamplePicture = value; }
        }
        public string HelpText
        {
            get { return m_strHelpText; }
            set { m_strHelpText = value; }
        }
        /// <summary>
        /// Templates stored at the kAdvance location can only be changed when BomDbAccess.DSCMode
        /// is on; EditUnits checks this before writing units back.
        /// </summary>
        public bool IsReadOnly { get { return Location == eReportLocation.kAdvance && !BomDbAccess.DSCMode; } }
        public string SavedFilePath
        {
            get { return m_SavedFilePath; }
            set { m_SavedFilePath = value; }
        }
        public string ModelName
        {
            get { return m_strModelName; }
        }
        public string ModelDirectory
        {
            get { return m_strModelDirectory; }
        }
        public bool IsDstvTemplate { get { return m_nReportCategory == 2; } }
        public DataDynamics.ActiveReports.Document.Document ARDocument { get { return rpt.Document; } }
        public eReportLocation Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }
        /// <summary>
        /// Structured and main parts lists feed the detail section with SItem block records, others
        /// with single item records; ShowBom makes the same choice from
        /// BomModelExtractRepr.isTemplateStructured.
        /// </summary>
        public string RecordsetPattern
        {   // Select XML node that supplies data for the detail section
            get
            {
                if ((m_nTemplateType == eTemplateType.kStructuredList) || (m_nTemplateType == eTemplateType.kMainPartsList))
                {   // Structured lists / sections lists provide all blocks
                    return "//SItem";            // as data for the detail section
                }
                else
                {
                    return "//item";            // else provide single elements
                }
            }
        }
        public bool isValid
        {
            get
            {
                // A definition counts as valid only when it parsed and has a root element.
                if (m_ReportDefinitionXml == null) return false;
                return m_ReportDefinitionXml.DocumentElement != null;
            }
        }
        public XmlNode ReportTypeNode
        {
            get
            {
                // Returns the first ReportType under the ActiveReportsLayout element, or null when
                // there is none; it dereferences m_ReportDefinitionXml directly, so callers need a
                // loaded definition.
                return m_ReportDefinitionXml.SelectSingleNode("//ActiveReportsLayout/ReportType");
            }
        }
        public XmlDocument ReportDefinitionXml { get { return m_ReportDefinitionXml; } }
        public System.IO.MemoryStream ReportStream
        {
            get
            {
                // The clone keeps the stored definition intact; only the copy loses its ReportType
                // node, so the stream carries layout XML alone for LoadLayout.
                XmlDocument copy = (XmlDocument)m_ReportDefinitionXml.Clone();
                XmlNode reportTypeDefNode = copy.SelectSingleNode("//ActiveReportsLayout/ReportType");
                if (reportTypeDefNode != null) reportTypeDefNode.ParentNode.RemoveChild(reportTypeDefNode);
                // Encoding.Unicode yields UTF-16 little-endian bytes without a byte-order mark.
                return new MemoryStream(Encoding.Unicode.GetBytes(copy.InnerXml));
            }
        }
        public int PresentItemMask
        {
            get { return m_nPresentItemMask; }
            // Updates the field and the stored definition together. "//VisibleItems" is an
            // absolute path, so it finds the first VisibleItems anywhere in the document; only
            // when none exists is a new one appended under ReportType. The mask is stored as
            // decimal text, e.g. 18875103, and a loaded definition with a ReportType node is
            // required.
            set
            {
                m_nPresentItemMask = value;
                XmlNode headerItemsNode = ReportTypeNode.SelectSingleNode("//VisibleItems");
                if (headerItemsNode == null)
                {
                    headerItemsNode = ReportDefinitionXml.CreateNode(XmlNodeType.Element, "VisibleItems", "");
                    ReportTypeNode.AppendChild(headerItemsNode);
                }
                headerItemsNode.InnerXml = m_nPresentItemMask.ToString();
            }
        }
        public int ModelExtractKey
        {
            get { return m_nModelExtractKey; }
        }
        public int ReportTypeKey { get { return m_nReportTypeKey; } }
        public int ReportCategory { get { return m_nReportCategory; } }
        #region public methods
        /// <summary>
        /// Strips a trailing ".dwg" in any case, so "Hall.DWG" becomes "Hall", then loads the
        /// definition, localizes it and reads report-type info. loadTemplate must come first
        /// because localizeTemplate and readReportTypeInfo both depend on the category it fills in.
        /// </summary>
        public BomTemplate(int nTemplateKey, eReportLocation _Location, int nExtractKey, string strDirectory, string strName)
        {
            m_UpdReqObjData = new List<UpdReqUsedObjData>();

            if(strName.EndsWith(".dwg",StringComparison.InvariantCultureIgnoreCase))
            {
                strName = strName.Remove(strName.Length - 4);
            }
            m_strModelName = strName;
            m_strModelDirectory = strDirectory;
            m_Location = _Location;
            m_nTemplateKey = nTemplateKey;
            m_nModelExtractKey = nExtractKey;

        // read template info from db
            string strDefinition;
            BomDbAccess.loadTemplate(_Location, m_nTemplateKey, out m_strTemplateRunName, out m_nReportTypeKey, out strDefinition,
                                    out m_nReportCategory, out m_nAvailableInQDM, out m_strExamplePicture, out m_strHelpText);
            if (strDefinition.Length > 0)
            {
                m_ReportDefinitionXml = new XmlDocument();
                try
                {
                    m_ReportDefinitionXml.LoadXml(strDefinition);
                    localizeTemplate();
                }
                catch(XmlException)
                {
                    // A malformed definition is dropped without a message; isValid then returns
                    // false and the later steps skip their work.
                    m_ReportDefinitionXml = null;
                }
            }
           
            readReportTypeInfo();
        }
        /// <summary>
        /// Turns the extract into processed BOM data: optional XSL transform, FillModelExtractRepr
        /// with the template settings, then WriteXml or, for DSTV, writeDstv. Returns false and
        /// does nothing when the file is missing, which includes a null path from ShowBom;
        /// otherwise returns true.
        /// </summary>
        public bool ProcessModelExtract(string _extractFilePath)
        {
            bool retval = false;
            if (File.Exists(_extractFilePath))
            {
                // transform XML extract using the given XSL transformation
                XmlDocument modelXml = new XmlDocument();
                string xmlNewModelFilePath = TransformXSL(_extractFilePath);

                // A load failure leaves modelXml as an empty document and processing goes on with
                // it; FillModelExtractRepr also receives the original extract path.
                try
                {
                    modelXml.Load(xmlNewModelFilePath);
                }
                catch (Exception)
                {
                }
                
                BomModelExtractRepr.FillModelExtractRepr(_extractFilePath, modelXml , m_nPresentItemMask, m_nTemplateType, m_bAssemblyLevelPresent, m_bUseIPNumFromMp, m_strSumBeam, m_strSumPlate, m_strSumGrating, ref m_TemplateMappings, m_strTag);
                // Selection objects gathered from the extract are forwarded to the derived object
                // so they are reported together with the used objects.
                foreach (string selectedObjInfo in BomModelExtractRepr.m_SelectionObjs)
                {
                    m_UpdDerivedObject.AddSelectionObj(selectedObjInfo);
                }
                BomModelExtractRepr.SetTemplateName(m_strTemplateRunName);

                if (IsDstvTemplate)
                {
                    // The DSTV trackers are static, so they are reset before writeDstv refills
                    // them; findAllDstvUsedTokens later reads BomUpdReqUsedObjDataTracker.
                    BomDstvGlobalItemTracker.resetAll();
                    BomUpdReqUsedObjDataTracker.resetAll();
                    m_LogicGroupTop = BomModelExtractRepr.writeDstv(ref m_BomUnits, ref m_DstvTemplate, out m_strDstvResult);
                }
                else
                {
                    // Summary names for global objects are computed before WriteXml produces the
                    // report data and the logic group tree.
                    BomModelExtractRepr.FillSummaryNameForGlobalObjects(ref m_BomUnits);
                    m_LogicGroupTop = BomModelExtractRepr.WriteXml(ref m_BomUnits);
                }
                retval = true;
                // TransformXSL returns the input path when no transform ran, so only a temporary
                // transformed file is ever deleted here.
                if (xmlNewModelFilePath != _extractFilePath)
                    File.Delete(xmlNewModelFilePath);
            }
            return retval;
        }

        #region reading template and report type info
        /// <summary>
        /// Reads settings from the ReportType node into fields, returning at once for an invalid
        /// definition. DSTV templates skip the node and get a fixed mask, so reportTypeDefNode
        /// stays null and ReadUnits and the three sortings then receive null.
        /// </summary>
        void readReportTypeInfo()
        {
            if (!isValid) return;
            XmlNode reportTypeDefNode = null;
            if (IsDstvTemplate)
            {
                m_DstvTemplate = new BomDstvTemplate(m_ReportDefinitionXml);
                m_nTemplateType = eTemplateType.kDstv;

                // visible item mask
                m_nPresentItemMask = 1  // eMainPart
                    + 4                 // eScrews
                    + 2097152           // pallets package
                    + 512               // package tops
                    + 16777216          // info finish;
                    + 8                 // bolt assemblies
                    + 16                // bolts
                    + 128               // template package
                    + 2                 // profiles
                    + 64;               // load number

                // The fixed mask adds distinct powers of two, so the sum equals their bitwise OR:
                // 18875103. UseExplodedBoltAssemblies 1 adds bit 32 and 2 adds bit 8192, giving
                // 18875135 or 18883295; any other value adds nothing.
                switch (m_DstvTemplate.UseExplodedBoltAssemblies)
                {
                    case 1:
                        m_nPresentItemMask += 32;       // low level bolt assemblies
                        break;
                    case 2:
                        m_nPresentItemMask += 8192;     // high level bolt assemblies
                        break;
                }
            }
            else
            {
                reportTypeDefNode = ReportTypeNode;
                if (reportTypeDefNode != null)
                {
                    // "//StartLevel" starts with //, so it searches the whole document rather than
                    // only ReportType; the same holds for SumBeam, SumPlate, SumGrating,
                    // ObjectNames and NodesD, while Type, XSL, Tag and VisibleItems are read as
                    // direct children of ReportType. int.Parse throws FormatException on
                    // non-integer text, and that escapes the constructor.
                    XmlNode nd = reportTypeDefNode.SelectSingleNode("//StartLevel");
                    if (nd != null)
                    {
                        m_nStartLevel = int.Parse(nd.InnerXml);
                    }
                    nd = reportTypeDefNode.SelectSingleNode("Type");
                    if (nd != null)
                    {
                        m_nTemplateType = (eTemplateType)int.Parse(nd.InnerXml);
                    }
                    // With start level 2, structured and main parts lists are treated as having no
                    // assembly level, which FillModelExtractRepr receives through
                    // m_bAssemblyLevelPresent.
                    if (m_nTemplateType == eTemplateType.kStructuredList || m_nTemplateType == eTemplateType.kMainPartsList)
                    {
                        if (m_nStartLevel == 2)
                        {
                            m_bAssemblyLevelPresent = false;
                        }
                    }
                    nd = reportTypeDefNode.SelectSingleNode("//SumBeam");
                    if (nd != null)
                    {
                        m_strSumBeam = nd.InnerXml;
                    }
                    nd = reportTypeDefNode.SelectSingleNode("//SumPlate");
                    if (nd != null)
                    {
                        m_strSumPlate = nd.InnerXml;
                    }
                    nd = reportTypeDefNode.SelectSingleNode("//SumGrating");
                    if (nd != null)
                    {
                        m_strSumGrating = nd.InnerXml;
                    }

                    XmlNodeList objectsNames;
                    if (BomDbAccess.SteelObjectNames.Length == 0)
                    {   // Load steel objects names
                        // Object nodes are read in document order and the name attribute of the
                        // i-th one goes to index i; nodes without that attribute leave their slot
                        // untouched.
                        objectsNames = reportTypeDefNode.SelectNodes("//ObjectNames/Object");
                        for (int i=0; i < objectsNames.Count; ++i)
                        {
                            XmlAttribute attr = BomUtils.FindAttributeByName(objectsNames[i].Attributes, "name");
                            if (attr != null)
                            {
                                BomDbAccess.SteelObjectNames[i] = attr.InnerXml;
                            }
                        }
                    }

                    // Looks for a Key equal to IPNUM in any case; once found, both loops break and
                    // the remaining NodesD elements are not read.
                    objectsNames = reportTypeDefNode.SelectNodes("//NodesD");
                    foreach (XmlNode nodeD in objectsNames)
                    {
                        XmlNodeList keyNodes = nodeD.SelectNodes("Key");
                        foreach (XmlNode keyNode in keyNodes)
                        {
                            if (keyNode.InnerXml.Length > 0 && keyNode.InnerXml.ToUpper() == "IPNUM")
                            {
                                m_bUseIPNumFromMp = true;
                                break;
                            }
                        }
                        if (m_bUseIPNumFromMp)
                        {
                            break;
                        }
                    }

                    nd = reportTypeDefNode.SelectSingleNode("XSL");
                    if (nd != null)
                    {
                        m_strXSL = nd.InnerXml;
                    }

                    nd = reportTypeDefNode.SelectSingleNode("Tag");
                    if ( nd != null)
                    {
                        m_strTag = nd.InnerXml;
                    }

                    // VisibleItems replaces the mask read so far; non-numeric text makes int.Parse
                    // throw.
                    nd = reportTypeDefNode.SelectSingleNode("VisibleItems");
                    if (nd != null)
                    {
                        m_nPresentItemMask = int.Parse(nd.InnerXml);
                    }
                }
            }
            // The sortings are static members of BomItem and BomMainPart, so constructing any
            // template replaces the sortings used by all of them; SPSorting is built with false,
            // DSorting and MPSorting with true.
            m_BomUnits.ReadUnits(reportTypeDefNode);
            BomItem.SPSorting = new BomSorting(reportTypeDefNode, false);
            BomItem.DSorting = new BomSorting(reportTypeDefNode,true);
            BomMainPart.MPSorting = new BomSorting(reportTypeDefNode, true);
        }
        /// <summary>
        /// Runs the XSL named in m_strXSL over the extract when that file exists under the
        /// transformation path and returns the path of the result. When the file is absent or the
        /// transform throws, it returns the input path, which ProcessModelExtract uses to decide
        /// whether a temporary file must be deleted.
        /// </summary>
        private string TransformXSL(string modelExtractPath)
        {
            string result = modelExtractPath;
            if (File.Exists(Path.Combine(ASSettingsUtils.XSLTTransformationsPath, m_strXSL)))
            {
                var xslutil = new DSCROOTSCOMLib.XsltUtils();
                xslutil.searchPath = ASSettingsUtils.XSLTTransformationsPath;
                // The output lands beside the extract and carries the process id, so process 4120
                // writes Extracts\TemporaryXML4120.xml; separate processes thus use separate
                // files.
                result = Path.GetDirectoryName(modelExtractPath) + "\\TemporaryXML" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + ".xml";
                try
                {
                    xslutil.transform(modelExtractPath, m_strXSL, result);
                }
                catch (Exception)
                {
                    result = modelExtractPath;
                }
                // Every exception from the transform is caught above, so the COM object is
                // released whether or not the transform succeeded. Only a COM object can be
                // released; a managed XsltUtils made ReleaseComObject throw.
                if (Marshal.IsComObject(xslutil))
                    Marshal.ReleaseComObject(xslutil);
            }
            return result;
        }
        /// <summary>
        /// Reshapes the loaded layout to fit the data produced by ProcessModelExtract, whose static
        /// state it reads. It must run after that and before the section tokens are gathered and
        /// the report runs, since both work on the changed sections and data fields.
        /// </summary>
        private void makeNecessaryTemplateAdjustmens()
        {
            // Empty sections would produce empty lines in generated bom documents,
            // thus all empty sections get Height == 0.
            foreach (Section section in rpt.Sections)
            {
                if (section.Controls.Count == 0) section.Height = 0;
            }
            
            // Adjust main part section for general part lists
            if (m_nTemplateType == eTemplateType.kNormal)
            {
                return;
            }


            // Without an assembly level, a layout with several group headers loses its second
            // group header and the first group footer after it. Trace: Header, GH1, GH2, Detail,
            // GF2, GF1 becomes Header, GH1, Detail, GF1, because after GH2 is removed at index 2
            // the footer search starts at that same index and meets GF2 first.
            if (!BomModelExtractRepr.isAssemblyLevelPresent())
            {
                int nGroupHeaderNumber = 0;
                foreach (Section section in rpt.Sections)
                {
                    if (section.Type == SectionType.GroupHeader)
                    {
                        nGroupHeaderNumber++;
                    }
                }
                if (nGroupHeaderNumber > 1)
                {
                    bool bMainPartFound = false;
                    int indexGroupFooter = 0;
                    for (indexGroupFooter = 0; indexGroupFooter < rpt.Sections.Count; indexGroupFooter++)
                    {
                        if (rpt.Sections[indexGroupFooter].Type == SectionType.GroupHeader)
                        {
                            if (bMainPartFound)
                            {
                                rpt.Sections.RemoveAt(indexGroupFooter);
                                break;
                            }
                            else
                            {
                                bMainPartFound = true;
                            }
                        }
                    }

                    for (int i = indexGroupFooter; i < rpt.Sections.Count; ++i)
                    {
                        if (rpt.Sections[i].Type == SectionType.GroupFooter)
                        {
                            rpt.Sections.RemoveAt(i);
                            break;
                        }
                    }                   
                }
            }

            // Headers are counted again because the step above may have removed one.
            int indexFirstGroupHeader = -1;
            int nGroupHeaders = 0;
            for (int i = 0; i < rpt.Sections.Count; i++)
            {
                if (rpt.Sections[i].Type == SectionType.GroupHeader)
                {
                    nGroupHeaders++;
                    if (indexFirstGroupHeader == -1)
                    {
                        indexFirstGroupHeader = i;
                    }
                }
            }
            // With several headers and an assembly level, the first header groups on
            // "../../../MAssembly", and its controls whose DataField contains ".." but not
            // "../../" move two levels up: "../MName" becomes "../../../MName".
            if (nGroupHeaders > 1 && indexFirstGroupHeader >= 0)
            {
                DataDynamics.ActiveReports.GroupHeader groupHeader = (DataDynamics.ActiveReports.GroupHeader)rpt.Sections[indexFirstGroupHeader];
                if (groupHeader.DataField != null && BomModelExtractRepr.isAssemblyLevelPresent())
                {
                    groupHeader.DataField = "../../../MAssembly";
                    foreach (ARControl ctrl in rpt.Sections[indexFirstGroupHeader].Controls)
                    {
                        string strDataField = ctrl.DataField;
                        if (strDataField != null && strDataField.IndexOf("../../") == -1 &&
                            strDataField.IndexOf("..") != -1)
                        {
                            ctrl.DataField = "../../" + ctrl.DataField;
                        }
                    }
                }
            }
            // With a single header the grouping moves to "../MGroup", and header and footer fields
            // that contain "../../../" lose their first six characters: "../../../MName" becomes
            // "../MName".
            if (nGroupHeaders == 1 && indexFirstGroupHeader >= 0)
            {
                GroupHeader groupHeader = (GroupHeader)rpt.Sections[indexFirstGroupHeader];
                if (groupHeader.DataField != null)
                {
                    groupHeader.DataField = "../MGroup";
                    foreach (ARControl ctrl in rpt.Sections[indexFirstGroupHeader].Controls)
                    {
                        string strDataField = ctrl.DataField;
                        if (strDataField != null && strDataField.IndexOf("../../../") != -1)
                        {
                            ctrl.DataField = ctrl.DataField.Substring(6);
                        }
                    }
                }
                for (int i = 0; i < rpt.Sections.Count; ++i)
                {
                    if (rpt.Sections[i].Type == SectionType.GroupFooter)
                    {
                        foreach (ARControl ctrl in rpt.Sections[i].Controls)
                        {
                            string strDataField = ctrl.DataField;
                            if (strDataField != null && strDataField.IndexOf("../../../") != -1)
                            {
                                ctrl.DataField = ctrl.DataField.Substring(6);
                            }
                        }
                    }
                }
            }

            // In derived-document object lists only the first Detail section changes:
            // "../DDrawingNumber" is rebound to "DDrawingNumber" on the record itself.
            if (eTemplateType.kDerivedDocumentsObjectsList == m_nTemplateType)
            {
                foreach (Section section in rpt.Sections)
                {
                    if (section.Type == SectionType.Detail)
                    {
                        foreach (ARControl ctrl in  section.Controls)
                        {
                            if (ctrl.DataField == "../DDrawingNumber")
                                ctrl.DataField = "DDrawingNumber";
                        }
                        break;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Produces the report for one operation. The order matters: a fresh derived object and
        /// report, LoadLayout, readTemplate to gather mappings from the loaded controls,
        /// ProcessModelExtract to write the data, then section adjustments, token lists, events,
        /// Run, output and finally token collection. A layout or report error ends the method early
        /// with no output and no tokens.
        /// </summary>
        public void ShowBom(eModelExtractOptions _option, eOperation _operation)
        {
        // get xml model extract
            string xmlModelFilePath = null;
            // An option outside the three cases leaves the path null, so ProcessModelExtract finds
            // no file and writes nothing.
            switch (_option)
            {
                case eModelExtractOptions.kUseFromDb:
                    string modelFileName = BomDbAccess.getModelExtractFileName(m_nModelExtractKey);
                    // Stored and detail extracts sit under <ModelDirectory>\<ModelName>\Extracts;
                    // kUseExtractExample instead asks BomDbAccess to save an example extract and
                    // uses the path it returns.
                    xmlModelFilePath = ModelDirectory + "\\" + ModelName + "\\Extracts\\" + modelFileName;
                    break;

                case eModelExtractOptions.kUseDetailDwg:
                    xmlModelFilePath = ModelDirectory + "\\" + ModelName + "\\Extracts\\DetailDwgExtract.xml";
                    break;
                case eModelExtractOptions.kUseExtractExample:
                    xmlModelFilePath = BomDbAccess.saveExtractExample();
                    break;
            }
            m_UpdDerivedObject = new DSCROOTSCOMLib.UpdReqDerivedObjectClass();
            MemoryStream xmlStream = ReportStream;
            rpt = new ActiveReport();
            try
            {
                // using required by C# static code analysis (Microsoft rule CA2202)
                using (System.Xml.XmlReader reader = XmlReader.Create(xmlStream))
                {
                    // XmlReader.Create leaves CloseInput at false, so disposing the reader does
                    // not close xmlStream and each exit path closes it itself.
                    rpt.LoadLayout(reader);
                }
            }
            catch (System.SystemException)
            {   // Most likely cause, that is not handled by all output formats, being:
                // System.Windows.Forms.AxHost.InvalidActiveXStateException :
                // An error occured while trying to draw the OLE object.
                xmlStream.Close();
                return;
            }
            readTemplate();
            ProcessModelExtract(xmlModelFilePath);

            // DSTV templates never run the report engine: the text from writeDstv is saved or
            // viewed, used tokens come from the DSTV tracker, and the method returns.
            if (IsDstvTemplate)
            {
                if (_operation == eOperation.kRdf)
                {
                    if (!String.IsNullOrEmpty(SavedFilePath))
                    {
                        // The template extension replaces every ".rdf" in the path, e.g. "bom.rdf"
                        // with extension "nc1" gives "bom.nc1"; write errors are ignored.
                        string savedFileName = SavedFilePath.Replace(".rdf", "." + m_DstvTemplate.Extension);
                        try
                        {
                            StreamWriter sw = new StreamWriter(savedFileName);
                            sw.Write(m_strDstvResult);
                            sw.Close();
                        }
                        catch(Exception)
                        { }
                    }
                }
                else
                {
                    frmViewerForm myViewer = new frmViewerForm(this);
                    myViewer.ShowDialog();
                    m_SavedFilePath = myViewer.SavedFileFullPath;
                }
                findAllDstvUsedTokens();
                return;
            }

        
            // Written, truncated to whole units, into the comment of every WMF page; only kWmf
            // changes it from 10.
            float distance = 10.0f;
        // print
            try
            {
                // The data source reads the file at BomUtils.GetProcessXMLFullPath, taking SItem
                // records for structured extracts and item records otherwise.
                string strRecordsetPattern ="//item";
                if (BomModelExtractRepr.isTemplateStructured())
                {
                    strRecordsetPattern ="//SItem";
                }
                DataDynamics.ActiveReports.DataSources.XMLDataSource xmlDataSource = new XMLDataSource();
                xmlDataSource.FileURL = Autodesk.AdvanceSteel.AstBomReport.BomUtils.GetProcessXMLFullPath();
                xmlDataSource.RecordsetPattern = strRecordsetPattern;
                rpt.DataSource = xmlDataSource;
                // Adjustments run after the data source is set and before getTokens4EachSection,
                // so m_SectionTokens already holds the rebound data fields.
                makeNecessaryTemplateAdjustmens();

                getTokens4EachSection(ref rpt, out m_SectionTokens);

                rpt.Document.Printer.PrinterName = "";

                if (_operation == eOperation.kWmf)
                {   // Set a large page size for wmf  printing
                    // Page sizes are in inches and 25.4 converts them to millimetres: portrait
                    // PaperWidth 8.27 gives 210.058, while landscape uses PaperHeight. The value
                    // is taken before the page is enlarged below.
                    if (rpt.PageSettings.Orientation == PageOrientation.Landscape)
                    {
                        distance = (float)(25.4 * rpt.PageSettings.PaperHeight);
                    }
                    else
                    {
                        distance = (float)(25.4 * rpt.PageSettings.PaperWidth);
                    }
                    
                    // The page becomes a 100 by 100 inch custom sheet; PaperSize counts hundredths
                    // of an inch, so 10000 matches 100 inches. PrintWidth is the sheet width minus
                    // both margins, e.g. 100 − 0.5 − 0.5 = 99.
                    rpt.PageSettings.PaperKind = PaperKind.Custom;
                    rpt.Document.Printer.PaperSize = new PaperSize("VeryBigPageSize", 10000, 10000);

                    rpt.PageSettings.PaperHeight = 100f;
                    rpt.PageSettings.PaperWidth = 100f;
                    rpt.PrintWidth = 100f - rpt.PageSettings.Margins.Left - rpt.PageSettings.Margins.Right;
                }

                // Handlers must be attached before Run, because ReportStart, Format,
                // DataInitialize and FetchData fire during it.
                AddEvents();
                rpt.Run(false);
            }
            catch (ReportException ae)
            {
                // A ReportException is shown to the user and ends the method without output or
                // token collection.
                MessageBox.Show(ae.Message);
                xmlStream.Close();
                return;
            }

            switch (_operation)
            {
                // Writes one metafile per page, using a temporary form's device context as
                // reference. Old files are deleted by index from 0, stopping at the first missing
                // index and after at most 100.
                case eOperation.kWmf:
                    Form dummyForm = new Form();
                    Graphics tmpGph = dummyForm.CreateGraphics();
                    IntPtr hdc = tmpGph.GetHdc();
                    #region  DELETE wmf
                    int i;
                    for (i = 0; i < 100; i++)
                    {
                        string sFilename;
                        sFilename = BomUtils.GetGrWmfTempFullPath((int)i);
                        if (!File.Exists(sFilename))
                        {
                            break;
                        }
                        System.IO.File.Delete(sFilename);
                    }
                    #endregion
                    for (i = 0; i < rpt.Document.Pages.Count; i++)
                    {
                        // Each page is drawn into a metafile at GetGrWmfTempFullPath(i), with
                        // bounds of the page size multiplied by 1000.
                        System.Drawing.Imaging.Metafile metafile = new System.Drawing.Imaging.Metafile(BomUtils.GetGrWmfTempFullPath((int)i), hdc);
                        System.Drawing.Graphics metafileGraphics = System.Drawing.Graphics.FromImage(metafile);
                        System.Drawing.RectangleF bounds = new System.Drawing.RectangleF(0, 0,
                            rpt.Document.Pages[i].Width * 1000, rpt.Document.Pages[i].Height * 1000);

                        // The comment bytes are "GRTC" plus the truncated distance padded to four
                        // digits: 210.058 gives "GRTC0210", while 12345 keeps all five digits as
                        // "GRTC12345". ASCII encoding gives one byte per character.
                        int nIntegerPartToDraw = (int)distance;
                        string intPart = nIntegerPartToDraw.ToString();
                        while (intPart.Length < 4)
                        {
                            intPart = intPart.Insert(0, "0");
                        }
                        intPart = intPart.Insert(0, "GRTC");

                        char[] charArr = intPart.ToCharArray();
                        byte[] byteArr = new ASCIIEncoding().GetBytes(charArr);

                        // This writes the custom comment to the metafile.
                        metafileGraphics.AddMetafileComment(byteArr);
                        
                        rpt.Document.Pages[i].Draw(metafileGraphics, bounds);
                        metafile.Dispose();
                        metafileGraphics.Dispose();
                    }
                    tmpGph.ReleaseHdc(hdc);
                    tmpGph.Dispose();
                    dummyForm.Dispose();
                    break;

                // RDF output is saved only when a target path was set; otherwise nothing is
                // written.
                case eOperation.kRdf:
                    if (!String.IsNullOrEmpty(SavedFilePath))
                    {
                        rpt.Document.Save(SavedFilePath, DataDynamics.ActiveReports.Document.RdfFormat.ARNet);
                    }
                    break;

                case eOperation.kExcel:
                    // Output goes to <ModelDirectory>\<model name up to its first dot>\BOM\, e.g.
                    // model "Hall.v2" uses the folder "Hall".
                    string path = m_strModelDirectory + "\\";
                    if (m_strModelName.IndexOf(".") > -1)
                    {   // file with extension
                        path += m_strModelName.Substring(0,m_strModelName.IndexOf('.'));
                    }
                    else
                    {
                        path += m_strModelName;
                    }
                    path += "\\BOM\\";
                    string fileName = "XlsExport";
                    // Silent runs name the file after the template run name when it is not blank;
                    // interactive runs always use XlsExport.
                    if (BomUtils.RunSilent && !string.IsNullOrWhiteSpace(m_strTemplateRunName))
                    {
                        fileName = m_strTemplateRunName;
                    }
                    string fullFileName = path + fileName + ".xls";

                    // delete xls file in order to prevent wrong displaying :"readonly" property or seting into readonly mode
                    if(BomUtils.RunSilent && File.Exists(fullFileName))  
                    {
                        // Silent runs first try to delete the previous file; a denied delete is
                        // ignored and the numbering below picks another name.
                        try
                        {
                            File.Delete(fullFileName);
                        }
                        catch (UnauthorizedAccessException)
                        { }
                    }
                    // While the name is taken, numbered names XlsExport0.xls, XlsExport1.xls and
                    // onward are tried; when the counter reaches 1000 the method returns without
                    // exporting and without collecting tokens.
                    int nIndex = 0;
                    while(File.Exists(fullFileName) && nIndex < 1000)
                    {   // the file exists => select a new name
                        fullFileName = path + fileName + nIndex.ToString() + ".xls";
                        nIndex++;
                    }
                    if(nIndex == 1000)
                    {
                        return;
                    }
                    string strMbText;
                    string strMbCaption;
                    try
                    {
                        DataDynamics.ActiveReports.Export.Xls.XlsExport xlsx = new DataDynamics.ActiveReports.Export.Xls.XlsExport();
                        xlsx.Export(rpt.Document, fullFileName);
                        strMbText = AstCrtlDb.Instance.readGUI_PRP(27111) + " " + fullFileName;
                        strMbCaption = AstCrtlDb.Instance.readGUI_PRP(27099);
                        if (!BomUtils.RunSilent)
                        {
                            MessageBox.Show(strMbText, strMbCaption, MessageBoxButtons.OK);
                        }
                    }
                    catch
                    {
                        // Any failure during export or message lookup is reported with this
                        // already-open message.
                        MessageBox.Show(fullFileName + " is already open !", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;

                case eOperation.kHtml:
                    path = m_strModelDirectory + "\\";
                    if (m_strModelName.IndexOf(".") > -1)
                    {
                        path += m_strModelName.Substring(0, m_strModelName.IndexOf('.'));
                    }
                    else
                    {
                        path += m_strModelName;
                    }
                    path += "\\BOM\\";
                    string fileHtml = path + "HtmlExport";
                    int indx = 0;

                    // HTML names always carry a number starting at 1: HtmlExport1.html,
                    // HtmlExport2.html and so on; when the loop runs out at 1000 the method
                    // returns without export or token collection.
                    for (indx = 1; indx < 1000; indx++)
                    {
                        fileHtml = path + "HtmlExport" + indx.ToString() + ".html";
                        if (!File.Exists(fileHtml))
                        {
                            break;
                        }
                    }
                    if (indx == 1000)
                    {
                        return;
                    }
                    DataDynamics.ActiveReports.Export.Html.HtmlExport htmlEx = new DataDynamics.ActiveReports.Export.Html.HtmlExport();
                    htmlEx.Export(rpt.Document, fileHtml);
                    break;

                case eOperation.kTxt:
                    path = m_strModelDirectory + "\\";
                    if (m_strModelName.IndexOf(".") > -1)
                    {   // file with extension
                        path += m_strModelName.Substring(0, m_strModelName.IndexOf('.'));
                    }
                    else
                    {
                        path += m_strModelName;
                    }
                    path += "\\BOM\\";
                    // Text names combine the template key and a counter from 1, e.g. key 12 gives
                    // TextExport_12_1.txt; the same limit of 1000 applies.
                    string fileTxt = path + "TextExport_" + TemplateKey.ToString();
                    int iTxt = 0;
                    for (iTxt = 1; iTxt < 1000; iTxt++)
                    {
                        fileTxt = path + "TextExport_" + TemplateKey.ToString() + "_" + iTxt.ToString() + ".txt";
                        if (!File.Exists(fileTxt))
                        {
                            break;
                        }
                    }
                    if (iTxt == 1000)
                    {
                        return;
                    }
                    DataDynamics.ActiveReports.Export.Text.TextExport txtEx = new DataDynamics.ActiveReports.Export.Text.TextExport();
                    txtEx.Export(rpt.Document, fileTxt);
                    break;

                // Any operation not handled above opens the viewer modally; the path the user
                // saved to is kept in m_SavedFilePath.
                case eOperation.kViewer:
                default:
                    frmViewerForm myViewer = new frmViewerForm(this);
                    myViewer.ShowDialog();
                    m_SavedFilePath = myViewer.SavedFileFullPath;
                    break;
            }
            xmlStream.Close();
            // Runs after output, once m_UpdReqObjData holds everything Section_Format recorded
            // during the run.
            findAllUsedTokens(ref  m_LogicGroupTop);
        }
        /// <summary>
        /// Replaces the text of tagged fields and labels with localized prompts in the stored
        /// definition, before it reaches ActiveReports. DSTV templates and invalid definitions stay
        /// unchanged, and a replacement happens only when ReplacePrompts returns a positive count.
        /// An exception stops the remaining replacements but keeps those already made.
        /// </summary>
        private void localizeTemplate()
        {
            if (IsDstvTemplate) return;
            if (isValid)
            {
                try
                {
                    // replace textbox text
                    string strLocalizedText;
                    // The XPath selects only Field controls that have both Tag and Text, directly
                    // under ActiveReportsLayout/Sections/Section, so both attribute lookups below
                    // find a value.
                    XmlNodeList textboxNodes = m_ReportDefinitionXml.SelectNodes("ActiveReportsLayout/Sections/Section/Control[@Type=\"AR.Field\" and @Tag and @Text]");
                    foreach (XmlNode textboxNode in textboxNodes)
                    {
                        XmlAttribute tagValueAttr = BomUtils.FindAttributeByName(textboxNode.Attributes, "Tag");
                        XmlAttribute textValueAttr = BomUtils.FindAttributeByName(textboxNode.Attributes, "Text");
                        
                        if (BomUtils.ReplacePrompts(tagValueAttr.Value, out strLocalizedText) > 0)
                        {
                            textValueAttr.Value = strLocalizedText;
                        }
                    }

                    // replace label caption
                    XmlNodeList labelNodes = m_ReportDefinitionXml.SelectNodes("ActiveReportsLayout/Sections/Section/Control[@Type=\"AR.Label\" and @Tag and @Caption]");
                    foreach (XmlNode labelNode in labelNodes)
                    {
                        XmlAttribute tagValueAttr = BomUtils.FindAttributeByName(labelNode.Attributes, "Tag");
                        XmlAttribute captionValueAttr = BomUtils.FindAttributeByName(labelNode.Attributes, "Caption");
                        
                        if (BomUtils.ReplacePrompts(tagValueAttr.Value, out strLocalizedText) > 0)
                        {
                            captionValueAttr.Value = strLocalizedText;
                        }
                    }

                    // replace DrawingSssueDate by DrawingSssueDate _ S 
                    XmlNodeList fieldNodes = m_ReportDefinitionXml.SelectNodes("ActiveReportsLayout/Sections/Section/Control[@Type=\"AR.Field\" and @Text and contains(@DataField,\"DrawingIssueDate\")]");
                    // Every field whose DataField contains DrawingIssueDate passes its Text
                    // attribute by reference to RenameDrawingIssueDate.
                    foreach (XmlNode fieldNode in fieldNodes)
                    {
                        XmlAttribute textValueAttr = BomUtils.FindAttributeByName(fieldNode.Attributes, "Text");
                        BomUtils.RenameDrawingIssueDate(ref textValueAttr);
                    }
                }
                catch (Exception)
                {
                    // It would be great if we could write a message here but we don't have any access to terminal
                    // or we could to the log file. Ideally just here should be an exception but as we can't
                    // we need to catch in order to continue with template localization
                }
            }
        }

        /// <summary>
        /// Builds a 1500 by 1500 transparent bitmap tiled with the word "Educational" and sets it
        /// as a clipped, centred watermark; all sections and their text boxes become transparent so
        /// it shows through. The drawing space is rotated 45 degrees counter-clockwise and shifted
        /// left by the bitmap width so the tiles cover the rotated area.
        /// </summary>
        private void AddWatermark()
        {
            Bitmap bmp = null;
            string watermarktext = "Educational";
            bmp = new Bitmap(1500, 1500);
            Graphics g = Graphics.FromImage(bmp);
            SolidBrush transparentBrush = new SolidBrush(Color.Transparent);
            g.FillRectangle(transparentBrush, new Rectangle(new Point(0, 0), bmp.Size));

            g.RotateTransform(-45);
            g.TranslateTransform(-bmp.Width, 0);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            SolidBrush brush = new SolidBrush(Color.FromArgb(50, 255, 0, 0));
            SolidBrush brush2 = new SolidBrush(Color.FromArgb(153, 255, 255, 255));

            Font f = new Font("arial", 32, FontStyle.Bold);
            SizeF sz = g.MeasureString(watermarktext, f);
            StringFormat fmt = new StringFormat();
            fmt.Alignment = StringAlignment.Center;
            
            // Each row starts a tenth of the text width further right than the row before, so rows
            // are staggered; words repeat along a row until x/2 reaches the bitmap width, and rows
            // continue until y/2 reaches its height. Each word is drawn twice: a faint red copy
            // offset by 2 pixels as shadow, under a 60 percent opaque white copy.
            float x = 0, y = 0,
                  w = sz.Width / 10;
            int n = 0;
            do
            {
                x = w * n++;
                do
                {
                    g.DrawString(watermarktext, f, brush, new PointF(x + 2, y + 2), fmt);    // shadow
                    g.DrawString(watermarktext, f, brush2, new PointF(x, y), fmt);
                    x += sz.Width;
                } while (x / 2 < bmp.Width);
                y += sz.Height;
            } while (y / 2 < bmp.Height);

            g.ResetTransform();
            transparentBrush.Dispose();
            // Set report properties:
            rpt.Watermark = bmp;
            rpt.WatermarkAlignment = PictureAlignment.Center;
            rpt.WatermarkSizeMode = SizeModes.Clip;

            // Set all body sections as transparent:
            foreach (Section sect in rpt.Sections)
            {
                sect.BackColor = System.Drawing.Color.Transparent;
                foreach (ARControl ctrl in sect.Controls)
                {
                    // Text boxes are matched by their full type name; other control types keep
                    // their back colour.
                    string type = ctrl.GetType().ToString();
                    if ("DataDynamics.ActiveReports.TextBox" == type)
                        ((DataDynamics.ActiveReports.TextBox)ctrl).BackColor = Color.Transparent;
                }
            }
        }
        /// <summary>
        /// ReportStart handler. Landscape layouts swap paper width and height; portrait layouts fit
        /// PrintWidth between the margins, e.g. 8.5 − (1 + 1) = 6.5 inches. Under kWmf the sheet is
        /// 100 by 100, so the swap changes nothing.
        /// </summary>
        private void ReportStartFnc(object sender, EventArgs eArgs)
        {
            if (rpt.PageSettings.Orientation == PageOrientation.Landscape)
            {
                float fTmp = rpt.PageSettings.PaperWidth;
                rpt.PageSettings.PaperWidth = rpt.PageSettings.PaperHeight;
                rpt.PageSettings.PaperHeight = fTmp;
            }
            else
            {
                rpt.PrintWidth = rpt.PageSettings.PaperWidth - (rpt.PageSettings.Margins.Left + rpt.PageSettings.Margins.Right);
            }
        }
        /// <summary>
        /// Shows the units dialog on m_BomUnits' units manager; afterwards the units are written
        /// into the ReportType node only when the template is not read-only.
        /// </summary>
        public void EditUnits()
        {
                UnitsDialog frsDialogUnits = new UnitsDialog(m_BomUnits.astUnitsManager);
                frsDialogUnits.ShowDialog();
                if (!IsReadOnly)
                {
                    XmlNode reportTypeList = ReportTypeNode;
                    m_BomUnits.writeUnits(reportTypeList);
                }
        }
        /// <summary>
        /// Collects mapping names from data fields: for a DataField containing XXX in any case, the
        /// text from that point on with XXX replaced by # becomes the name, e.g. "../XXXColour"
        /// gives "#Colour". Only names with a non-empty mapping value at index 0 are kept, each
        /// once, under keys "0", "1" and so on. It runs on the loaded layout before
        /// ProcessModelExtract, which receives the mappings; DSTV and invalid definitions are
        /// skipped.
        /// </summary>
        public void readTemplate()
        {
            if (!isValid) return;
            if (IsDstvTemplate) return;
            int sectionCount = 0;
            int tempMappingCount = 0;

            #region detect mappings in the report template
            sectionCount = rpt.Sections.Count;
            for (int i = 0; i < sectionCount; i++)
            {
                int numberOfControls = rpt.Sections[i].Controls.Count;
                for (int j = 0; j < numberOfControls; j++)
                {
                    ARControl ctrl = rpt.Sections[i].Controls[j];
                    if (ctrl.DataField != null)
                    {
                        int strPosMapping = ctrl.DataField.IndexOf("XXX", StringComparison.InvariantCultureIgnoreCase);
                        if (strPosMapping != -1)
                        {
                            string strMappingName = ctrl.DataField.Substring(strPosMapping);
                            strMappingName = strMappingName.Replace("XXX", "#");

                            if (TemplateMapping.FindMappingValue(strMappingName, 0).Length > 0)
                                {
                                if (!m_TemplateMappings.ContainsValue(strMappingName))
                                {
                                    m_TemplateMappings.Add(tempMappingCount.ToString(), strMappingName);
                                    tempMappingCount++;
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            
        }
        #region dispose methods
        /// <summary>
        /// Dispose(true) releases the report and stops the finalizer; the finalizer calls
        /// Dispose(false), which leaves rpt alone because managed objects may already be finalized.
        /// The flag makes repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    rpt.Dispose();
                }
            }
            disposed = true;
        }
        ~BomTemplate()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Returns the derived object of the latest ShowBom, holding the selection objects and the
        /// used objects with their tokens.
        /// </summary>
        public DSCROOTSCOMLib.UpdReqDerivedObject UpdDerivedObject()
        {
            return m_UpdDerivedObject;
        }
        #endregion

        #region used tokens methods

        /// <summary>
        /// Converts the fields recorded per object during the run into token lists and registers
        /// them on m_UpdDerivedObject. Object ids are first linked to main parts through the logic
        /// group tree, records may be moved onto their main part, tokens are normalised, and each
        /// field is mapped by getUpdReqToken to tokens for the object or for its main part. Returns
        /// false only when the logic group tree is missing, in which case no ids link and nothing
        /// is registered.
        /// </summary>
        public bool findAllUsedTokens(ref BomLogicGroupTop  LogicGroupTop)
        {
            bool bRetVal = true;
            Dictionary<string,UpdReqUsedObjData> objsData = new Dictionary<string, UpdReqUsedObjData>();
            Dictionary<string, UpdReqUsedObjData> allObjsData = new Dictionary<string, UpdReqUsedObjData>();
            BomLogicGroup top = LogicGroupTop;
            bRetVal &= getObjectsInfo(ref top, ref allObjsData);
            bool bIsMainElement;
            bool bIsGlobalQuantityPresent;
            bool bIsMainPartIdPresent;
            
            // For assembly lists other than compound beam and general parts lists, a part record
            // is moved onto its main part id. Trace: records A and B with main part M and no
            // record M: A becomes M and M is listed, then B skips the search because M is listed
            // and also becomes M, so both merge below. Had a record M existed, A would find it and
            // keep its id. Without a main part level the linked main part id becomes the record's
            // own id, so it later counts as its own main element.
            if (isAssemblyList && m_nTemplateType != eTemplateType.kCompoundBeamsList && m_nTemplateType != eTemplateType.kGeneralPartsList)
            {   // Some read objects in sp list are not in the mp list
                ArrayList newMappPartsUpdReqObj = new ArrayList();
                foreach (var uuroD in m_UpdReqObjData)
                {
                    UpdReqUsedObjData outUroD;
                    if (allObjsData.TryGetValue(uuroD.id, out outUroD))
                    {
                        bool bIsMppInMppList = !String.IsNullOrEmpty(outUroD.MainPartId);
                        if (!BomModelExtractRepr.isMainPartLevelPresent())
                            bIsMppInMppList = true;
                        if (uuroD.id != outUroD.MainPartId && bIsMppInMppList)
                        {
                            bool bAssignedAlready = false;
                            if (!newMappPartsUpdReqObj.Contains(outUroD.MainPartId))
                            {
                                for (int searchMppInMpp = 0; searchMppInMpp < m_UpdReqObjData.Count; searchMppInMpp++)
                                {
                                    if (outUroD.MainPartId == m_UpdReqObjData[searchMppInMpp].id)
                                    {
                                        bAssignedAlready = true;
                                        break;
                                    }
                                }
                            }
                            if (!bAssignedAlready)
                            {
                                if(!BomModelExtractRepr.isMainPartLevelPresent())
                                    outUroD.MainPartId = uuroD.id;
                                newMappPartsUpdReqObj.Add(outUroD.MainPartId);
                                uuroD.id = outUroD.MainPartId;
                            }
                        }
                    }
                }
            }
            // Must follow the retargeting: it strips header prefixes, drops empty tokens and
            // spreads general tokens to all records and to attached parts of assemblies.
            processTokensFromUpdReqObjData();
            
            m_UpdDerivedObject.TemplateKey = TemplateKey;
            m_UpdDerivedObject.TemplateLocation = (int) Location;
            bIsMainElement = false;
            // Each recorded object with a known id collects its tokens into an accumulator keyed
            // by its id and main-part tokens into one keyed by its main part id; existing
            // accumulators are reused, so records with the same id or sharing a main part merge.
            foreach (UpdReqUsedObjData uuroD in m_UpdReqObjData)
            {
                UpdReqUsedObjData outUroD;
                if (allObjsData.TryGetValue(uuroD.id, out outUroD))
                {
                    bIsGlobalQuantityPresent = true;
                    bIsMainPartIdPresent = true;
                    UpdReqUsedObjData outUsedUroD;
                    if (!objsData.TryGetValue(uuroD.id, out outUsedUroD))
                    {
                        outUsedUroD = new UpdReqUsedObjData();
                        bIsGlobalQuantityPresent = false;
                    }
                    UpdReqUsedObjData outUsedUroDMPP;
                    if (!objsData.TryGetValue(outUroD.MainPartId, out outUsedUroDMPP))
                    {
                        outUsedUroDMPP = new UpdReqUsedObjData();
                        bIsMainPartIdPresent = false;
                    }
                    // An object is its own main element when both ids match; getUpdReqToken then
                    // puts main-part fields into the object's own list.
                    bIsMainElement = (uuroD.id == outUroD.MainPartId);
                    bool bHasGeometryTokens = false;
                    bool bMainElementIsHasGeometryTokens = false;
                    for (int i = 0; i < uuroD.tokens.Count; i++)
                    {
                        ArrayList tokensForMainPart = new ArrayList();
                        ArrayList arSelectedFields = getUpdReqToken((string)uuroD.tokens[i], bIsMainElement,
                                    outUroD.m_bQuantityIsUsedAsSPQuantInModel, tokensForMainPart, ref bHasGeometryTokens,
                                    ref bMainElementIsHasGeometryTokens);
                        for (int j = 0; j < arSelectedFields.Count; j++)
                        {
                            if (!outUsedUroD.tokens.Contains((string)arSelectedFields[j]))
                            {
                                outUsedUroD.tokens.Add((string)arSelectedFields[j]);
                            }
                        }
                        for (int j = 0; j < tokensForMainPart.Count; j++)
                        {
                            if (!outUsedUroDMPP.tokens.Contains((string)tokensForMainPart[j]))
                            {
                                outUsedUroDMPP.tokens.Add((string)tokensForMainPart[j]);
                            }
                        }
                        if (bHasGeometryTokens)
                        {
                            outUsedUroD.m_bHasGeometryTokens = bHasGeometryTokens;
                        }
                        if (bMainElementIsHasGeometryTokens)
                        {
                            outUsedUroDMPP.m_bHasGeometryTokens = bMainElementIsHasGeometryTokens;
                        }
                    }
                    // Lot tokens are completed for both accumulators before they are stored.
                    addNeccessaryLotTokens(outUsedUroD);
                    addNeccessaryLotTokens(outUsedUroDMPP);

                    // A new accumulator is stored only for a non-empty id and only if it gained
                    // tokens or geometry; the main-part accumulator is also skipped when the
                    // object is its own main element.
                    if (!bIsGlobalQuantityPresent)
                    {
                        if (!String.IsNullOrEmpty(uuroD.id))
                        {
                            if (outUsedUroD.tokens.Count != 0 || outUsedUroD.m_bHasGeometryTokens)
                            {
                                objsData.Add(uuroD.id, outUsedUroD);
                            }
                        }
                    }
                    if (!bIsMainPartIdPresent && !bIsMainElement)
                    {
                        if (!String.IsNullOrEmpty(outUroD.MainPartId))
                        {
                            if (outUsedUroDMPP.tokens.Count != 0 || outUsedUroDMPP.m_bHasGeometryTokens)
                            {
                                objsData.Add(outUroD.MainPartId, outUsedUroDMPP);
                            }
                        }
                    }
                    
                }
            }

            // Each accumulator becomes one COM used-object entry carrying its id, a geometry flag
            // of 1 or 0 and its tokens.
            foreach (KeyValuePair<string, UpdReqUsedObjData> element in objsData)
            {
                UpdReqUsedObj objInfo = new UpdReqUsedObjClass();
                objInfo.ObjectId = element.Key;
                if (element.Value.m_bHasGeometryTokens)
                {
                    objInfo.HasGeometryTokens = 1;
                }
                else
                {
                    objInfo.HasGeometryTokens = 0;
                }
                foreach (string tokenStr in element.Value.tokens)
                {
                    objInfo.addToken(tokenStr);
                }
                m_UpdDerivedObject.AddUsedObj(objInfo);
            }
            return bRetVal;
        }
        /// <summary>
        /// Same merge as in findAllUsedTokens, but fed from BomUpdReqUsedObjDataTracker, which
        /// writeDstv fills: each object first receives the header tokens, then its fields go
        /// through getUpdReqToken, and non-empty accumulators for the object and its main part are
        /// registered on m_UpdDerivedObject. No retargeting or prefix stripping takes place here.
        /// </summary>
        public void findAllDstvUsedTokens()
        {
            Dictionary<string, UpdReqUsedObjData> objsData = new Dictionary<string, UpdReqUsedObjData>();

            bool bIsMainElement = false;
            bool bIsGlobalQuantityPresent;
            bool bIsMainPartIdPresent;
            foreach (var objInfo in BomUpdReqUsedObjDataTracker.m_ObjsInfo.Values)
            {
                // Header tokens are appended to each tracked object's own token list; the Contains
                // checks below keep the output lists free of duplicates.
                objInfo.tokens.AddRange(BomUpdReqUsedObjDataTracker.m_UsedHeaderTokens);
                bIsGlobalQuantityPresent = true;
                bIsMainPartIdPresent = true;
                UpdReqUsedObjData outUsedUroD;
                if (!objsData.TryGetValue(objInfo.id, out outUsedUroD))
                {
                    outUsedUroD = new UpdReqUsedObjData();
                    bIsGlobalQuantityPresent = false;
                }
                UpdReqUsedObjData outUsedUroDMPP;
                if (!objsData.TryGetValue(objInfo.MainPartId, out outUsedUroDMPP))
                {
                    outUsedUroDMPP = new UpdReqUsedObjData();
                    bIsMainPartIdPresent = false;
                }
                bIsMainElement = (objInfo.id == objInfo.MainPartId);
                bool bHasGeometryTokens = false;
                bool bMainElementIsHasGeometryTokens = false;
                for (int i = 0; i < objInfo.tokens.Count; i++)
                {
                    ArrayList tokensForMainPart = new ArrayList();
                    ArrayList arSelectedFields = getUpdReqToken((string)objInfo.tokens[i], bIsMainElement,
                                objInfo.m_bQuantityIsUsedAsSPQuantInModel, tokensForMainPart, ref bHasGeometryTokens,
                                ref bMainElementIsHasGeometryTokens);
                    for (int j = 0; j < arSelectedFields.Count; j++)
                    {
                        if (!outUsedUroD.tokens.Contains((string)arSelectedFields[j]))
                        {
                            outUsedUroD.tokens.Add((string)arSelectedFields[j]);
                        }
                    }
                    for (int j = 0; j < tokensForMainPart.Count; j++)
                    {
                        if (!outUsedUroDMPP.tokens.Contains((string)tokensForMainPart[j]))
                        {
                            outUsedUroDMPP.tokens.Add((string)tokensForMainPart[j]);
                        }
                    }
                    if (bHasGeometryTokens)
                    {
                        outUsedUroD.m_bHasGeometryTokens = bHasGeometryTokens;
                    }
                    if (bMainElementIsHasGeometryTokens)
                    {
                        outUsedUroDMPP.m_bHasGeometryTokens = bMainElementIsHasGeometryTokens;
                    }
                }
                addNeccessaryLotTokens(outUsedUroD);
                addNeccessaryLotTokens(outUsedUroDMPP);

                if (!bIsGlobalQuantityPresent)
                {
                    if (!String.IsNullOrEmpty(objInfo.id))
                    {
                        if (outUsedUroD.tokens.Count != 0 || outUsedUroD.m_bHasGeometryTokens)
                        {
                            objsData.Add(objInfo.id, outUsedUroD);
                        }
                    }
                }
                if (!bIsMainPartIdPresent && !bIsMainElement)
                {
                    if (!String.IsNullOrEmpty(objInfo.MainPartId))
                    {
                        if (outUsedUroDMPP.tokens.Count != 0 || outUsedUroDMPP.m_bHasGeometryTokens)
                        {
                            objsData.Add(objInfo.MainPartId, outUsedUroDMPP);
                        }
                    }
                }

            }

            foreach (KeyValuePair<string, UpdReqUsedObjData> element in objsData)
            {
                UpdReqUsedObj objInfo = new UpdReqUsedObjClass();
                objInfo.ObjectId = element.Key;
                if (element.Value.m_bHasGeometryTokens)
                {
                    objInfo.HasGeometryTokens = 1;
                }
                else
                {
                    objInfo.HasGeometryTokens = 0;
                }
                foreach (string tokenStr in element.Value.tokens)
                {
                    objInfo.addToken(tokenStr);
                }
                m_UpdDerivedObject.AddUsedObj(objInfo);
            }
            
        }


        /// <summary>
        /// When kLot is present, each model quantity token gets its lot counterpart: {kLot,
        /// kSPQuantInModel} gains kSPQuantInLot, and kMPQuantInModel likewise brings kMPQuantInLot.
        /// Lists without kLot are unchanged and no token is added twice.
        /// </summary>
        private static void addNeccessaryLotTokens(UpdReqUsedObjData objInfo)
        {
            if (objInfo.tokens.Contains("kLot"))
            {
                if (objInfo.tokens.Contains("kSPQuantInModel") && !objInfo.tokens.Contains("kSPQuantInLot"))
                {
                    objInfo.tokens.Add("kSPQuantInLot");
                }
                if (objInfo.tokens.Contains("kMPQuantInModel") && !objInfo.tokens.Contains("kMPQuantInLot"))
                {
                    objInfo.tokens.Add("kMPQuantInLot");
                }
            }
        }

        /// <summary>
        /// For assembly lists, every attached part id of every main part gets a record, found by
        /// linear search or appended, with MainPartId set to the main part's BasePart and each
        /// general token added once. A part listed under several main parts ends with the last
        /// one's BasePart.
        /// </summary>
        private void addTokensForItemsInAssembly(ArrayList generalTokens)
        {
            int indx = -1;
            if (isAssemblyList )
            {
                foreach (BomMainPart mp in BomModelExtractRepr.MainParts)
                {
                    if (mp.m_strAttachedPartsIDs != null)
                    {
                        foreach (string strAttachedId in mp.m_strAttachedPartsIDs)
                        {
                            indx = -1;
                            for (int i = 0; i < m_UpdReqObjData.Count; i++)
                            {
                                if (m_UpdReqObjData[i].id == strAttachedId)
                                {
                                    indx = i;
                                    break;
                                }
                            }
                            if (indx == -1)
                            {
                                m_UpdReqObjData.Add(new UpdReqUsedObjData());
                                indx = m_UpdReqObjData.Count - 1;
                            }
                            m_UpdReqObjData[indx].id = strAttachedId;
                            m_UpdReqObjData[indx].MainPartId = mp.BasePart;
                            for (int i = 0; i < generalTokens.Count; i++)
                            {
                                if (!m_UpdReqObjData[indx].tokens.Contains(generalTokens[i]))
                                {
                                    m_UpdReqObjData[indx].tokens.Add(generalTokens[i]);
                                }

                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds one list per section: the section name first, then the DataField of each TextBox
        /// whose Text is wrapped as "_ ... _", e.g. Text "_ IName _" bound to "../IName" adds
        /// "../IName". Returns true when any section got a token. Text boxes are recognised by
        /// comparing ctrl.ToString() with the TextBox type name.
        /// </summary>
        public static bool getTokens4EachSection( ref ActiveReport report, out ArrayList[] sectionTokens)
        {
            bool bRetVal = false;
            int sectionCount = report.Sections.Count;
            sectionTokens = new ArrayList[sectionCount];
            for (int i = 0; i < sectionCount; i++)
            {
                sectionTokens[i] = new ArrayList();
                sectionTokens[i].Add(report.Sections[i].Name);
                int numberOfControls = report.Sections[i].Controls.Count;
                for (int j = 0; j < numberOfControls; j++)
                {
                    ARControl ctrl = report.Sections[i].Controls[j];
                    if (ctrl.ToString() == "DataDynamics.ActiveReports.TextBox")
                    {
                        string originalTextControlField = ((DataDynamics.ActiveReports.TextBox)ctrl).Text;
                        string goodTextControlField = "_ ";
                        if (!string.IsNullOrEmpty(originalTextControlField) 
                            && originalTextControlField.StartsWith(goodTextControlField, StringComparison.CurrentCulture) 
                            && originalTextControlField.EndsWith(" _", StringComparison.CurrentCulture) )
                        {
                                sectionTokens[i].Add(ctrl.DataField);
                                bRetVal = true;
                        }
                    }
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns the DataField of every TextBox in the section that has a non-blank DataField,
        /// without the text-marker check used by getTokens4EachSection.
        /// </summary>
        public static List<string> getTokensFromSection( Section section )
        {
            List<string> sectionTokens = new List<string>(section.Controls.Count);
            
            foreach(var cntrl in section.Controls)
            {
                DataDynamics.ActiveReports.TextBox textBox = cntrl as DataDynamics.ActiveReports.TextBox;
                if(textBox != null && !String.IsNullOrWhiteSpace(textBox.DataField) )
                {
                    sectionTokens.Add(textBox.DataField);
                }
            }

            return sectionTokens;
        }

        /// <summary>
        /// Walks the logic group tree depth first, items before subgroups, and maps each id in an
        /// item's comma-separated UpdReqUsedIds to that item's main part id and quantity flag. The
        /// first occurrence of an id wins, and ids are not trimmed, so "a, b" yields "a" and " b".
        /// Returns false only for a null group.
        /// </summary>
        public static bool getObjectsInfo(ref BomLogicGroup LogicGroupTop, ref Dictionary<string, UpdReqUsedObjData> objsInfo)
        {
            int i = 0;
            if (LogicGroupTop == null)
                return false;
            ArrayList arItems = LogicGroupTop.getItems();
            for (i = 0; i < arItems.Count; i++)
            {
                BomItem logItem = ((BomLogicItem)arItems[i]).getItem();
                string[] ids = logItem.UpdReqUsedIds.Split(',');
                foreach (string id in ids)
                {
                    UpdReqUsedObjData objData = new UpdReqUsedObjData();
                    objData.id = id;
                    objData.MainPartId = logItem.MainPartId;
                    objData.m_bQuantityIsUsedAsSPQuantInModel = logItem.m_bQuantityIsUsedAsSPQuantInModel;
                    if (!objsInfo.ContainsKey(id))
                    {
                        objsInfo.Add(id, objData);
                    }
                }
            }
            ArrayList arGroups = LogicGroupTop.getGroups();
            for (i = 0; i < arGroups.Count; i++)
            {
                BomLogicGroup logGroup = (BomLogicGroup)arGroups[i];
                getObjectsInfo(ref logGroup, ref objsInfo);
            }
            return true;
        }
        #endregion

        #region report events

        /// <summary>
        /// Format handler of every section: first turns numeric text into unit display strings,
        /// then records which of this section's fields the current record's objects used.
        /// </summary>
        private void Section_Format(object sender, EventArgs eArgs)
        {
            #region "Beautify" the values in the report
            Section section = (Section)sender;

            foreach (ARControl control in section.Controls)
            {
                ARControlWrapper ctrlW = new ARControlWrapper(control);

                if (ctrlW.IsTextBoxControl && !String.IsNullOrEmpty(ctrlW.DataField))
                {
                    if (section.Type == SectionType.PageHeader || section.Type == SectionType.PageFooter)
                        if (ctrlW.Value != ctrlW.InitialText)
                            // in this case formatting is not needed
                            continue;

                    Unit.eUnitType eType = Unit.eUnitType.kNoType;
                    string path = String.Empty;

                    // Formula and summary boxes take their unit from the registered expression for
                    // their DataField, falling back to the DataField itself; other boxes use the
                    // last path segment, so "../../IWeight" gives "IWeight".
                    if (ctrlW.Role == eARControlRole.kFormula || ctrlW.Role == eARControlRole.kSummary)
                    {
                        BomFormula formula = m_Formulas.Find(x => x.DataField == ctrlW.DataField);
                        if (formula != null)
                            path = formula.Expression;
                        else
                            path = ctrlW.DataField;
                    }
                    else
                    {
                        path = ctrlW.DataField;
                        int cut = path.LastIndexOf('/');
                        if (cut > -1)
                            path = path.Remove(0, cut + 1);
                    }
                    
                    eType = BomUnits.evaluateExpressionUnit(path);

                    // Only text that parses as a double is reformatted, through the unit of the
                    // detected type and the TrimLastZeros setting; text without a unit type stays
                    // as it is.
                    if (eType != Unit.eUnitType.kNoType && !String.IsNullOrWhiteSpace(ctrlW.Text))
                    {
                        double fieldValue = 0.0;
                        if (Double.TryParse(ctrlW.Text, out fieldValue))
                        {
                            Unit unit = m_BomUnits.getUnitOfType(eType);
                            ctrlW.setText(unit.GetDisplayString(fieldValue, m_BomUnits.TrimLastZeros, false));
                        }
                    }
                }
            }
            #endregion

            // Token recording needs the XML data source; the current record's UpdReqUsedIds field
            // supplies the object ids.
            DataDynamics.ActiveReports.DataSources.XMLDataSource dataSource = rpt.DataSource as DataDynamics.ActiveReports.DataSources.XMLDataSource;
            if (dataSource == null)
                return;
            XmlNodeList arNodeList = dataSource.Field("UpdReqUsedIds", true) as XmlNodeList;
            if (arNodeList != null)
            {
                if (arNodeList.Count > 0)
                {
                    int i = 0;
                    int j = 0;
                    // The section's entry in m_SectionTokens is matched by name. Assembly lists
                    // record only the first id, other lists every id: "12,15" adds the section's
                    // fields to records 12 and 15, creating records as needed and skipping fields
                    // already present.
                    foreach (ArrayList arSectionTokens in m_SectionTokens)
                    {
                        if (((Section)sender).Name == (string)arSectionTokens[0])
                        {
                            char cSeparator = ',';
                            string[] arUsedIds = arNodeList.Item(0).InnerXml.Split(cSeparator);
                            int nIdsCount = 1;
                            if (isAssemblyList == false)
                            {
                                nIdsCount = arUsedIds.Length;
                            }
                            for (j = 0; j < nIdsCount; j++)
                            {
                                int indx = -1;
                                for (i = 0; i < m_UpdReqObjData.Count; i++)
                                {
                                    if (m_UpdReqObjData[i].id == arUsedIds[j])
                                    {
                                        indx = i;
                                        break;
                                    }
                                }
                                if (indx == -1)
                                {
                                    m_UpdReqObjData.Add(new UpdReqUsedObjData());
                                    indx = m_UpdReqObjData.Count - 1;
                                }
                                m_UpdReqObjData[indx].id = arUsedIds[j];

                                for (i = 1; i < arSectionTokens.Count; i++)
                                {
                                    if (!m_UpdReqObjData[indx].tokens.Contains(arSectionTokens[i]))
                                    {
                                        m_UpdReqObjData[indx].tokens.Add(arSectionTokens[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Normalises recorded tokens in place: "//report/header/" is cut off, so
        /// "//report/header/ModelName" becomes "ModelName", and empty tokens are removed with the
        /// index stepped back. Tokens starting with "../" or the header prefix count as general;
        /// they are added to every record and, through addTokensForItemsInAssembly, to attached
        /// parts.
        /// </summary>
        private void processTokensFromUpdReqObjData()
        {
            ArrayList generalTokens = new ArrayList();
            foreach (UpdReqUsedObjData objInfo in m_UpdReqObjData)
            {
                for (int i = 0; i < objInfo.tokens.Count; ++i)
                {
                    string token = (string) objInfo.tokens[i];
                    if (!string.IsNullOrEmpty(token))
                    {
                        string modifToken = token;
                        string rootRPrefix = "//report/header/";
                        if (token.StartsWith(rootRPrefix, StringComparison.CurrentCulture))
                        {
                             modifToken = token.Substring(rootRPrefix.Length);
                        }
                        objInfo.tokens[i] = modifToken;

                        // The check uses the original token because the header prefix is already
                        // gone from modifToken.
                        if(IsNotTokenDetail(token))
                        {
                            generalTokens.Add(modifToken);
                        }
                    }
                    else
                    {
                        objInfo.tokens.RemoveAt(i);
                        --i;
                    }
                }
            }
            foreach (string generalToken in generalTokens)
            {
                foreach (UpdReqUsedObjData objInfo in m_UpdReqObjData)
                {
                    if (!objInfo.tokens.Contains(generalToken))
                    {
                        objInfo.tokens.Add(generalToken);
                    }
                }
            }
            addTokensForItemsInAssembly(generalTokens);
        }
        /// <summary>
        /// A token is general when it reaches above the record, by "../" or the header path; plain
        /// names such as "IName" are detail tokens.
        /// </summary>
        static bool IsNotTokenDetail(string token)
        {
            bool bIsNotDetail = false;
            if (token.StartsWith("../", StringComparison.CurrentCulture) || token.StartsWith("//report/header/", StringComparison.CurrentCulture))
            {
                bIsNotDetail = true;
            }
            return bIsNotDetail;
        }
        /// <summary>
        /// Maps one data field to kernel token names. All "../" steps and "%" are removed first:
        /// "../../../%MName" loses "../../" to become "../%MName", then "../" and "%" to become
        /// "MName". Tokens for the object go into the returned list, tokens for its main part into
        /// tokensForMainElement, geometry fields only set the flags, and unknown fields add
        /// nothing.
        /// </summary>
        private ArrayList getUpdReqToken(string strDataField, bool bIsMainElement, bool bQuantityIsUsedAsSPQuantInModel,
            ArrayList tokensForMainElement, ref bool bHasGeometryTokens, ref bool bMainElementHasGeometryTokens)
        {
            ArrayList retVal = new ArrayList();

            while (strDataField.Contains("../../"))
                strDataField = strDataField.Replace("../../", "");
            strDataField = strDataField.Replace("../", "");
            strDataField = strDataField.Replace("%", "");
            switch (strDataField)
            {
                case "IJointName":
                    retVal.Add("kJointName");
                    break;
                case "IDStV":
                case "IExternal1":
                case "IExternal2":
                case "IExternal3":
                case "IExternal4":
                case "IName":
                    retVal.Add("kName");
                    break;
                // IQuantity uses kSPQuantInMP when quantity is not used as model quantity and a
                // main part level exists, otherwise kSPQuantInModel.
                case "IQuantity":
                    if(!bQuantityIsUsedAsSPQuantInModel && BomModelExtractRepr.isMainPartLevelPresent())
                    {
                        retVal.Add("kSPQuantInMP");
                    }
                    else 
                    {
                        retVal.Add("kSPQuantInModel");
                    }
                    break;
                case "INum":
                    retVal.Add("kSPNum");
                    break;
                case "IPreliminaryNum":
                    retVal.Add("kPreliminaryPNum");
                    break;
                case "IPNum":
                    retVal.Add("kPosNum");
                    break;
                case "IMaterial":
                    retVal.Add("kMaterial");
                    break;
                case "ICoatingInside":
                case "ICoatingOutside":
                    retVal.Add("kItemNumber");
                    break;
                case "ICoating":
                    retVal.Add("kCoating");
                    break;
                // Assembly lists use kSPQuantInMP when quantity is not used as model quantity;
                // otherwise kSPQuantInAllCurrMPs for general parts lists or kMP_SPPartsNr for the
                // rest, each going to the main part unless the object is its own main element.
                // Other lists pick kSPQuantInMP or kSPQuantInModel by the same flag.
                case "IGlobalQuantity":
                    if (isAssemblyList)
                    {
                        if (!bQuantityIsUsedAsSPQuantInModel)
                        {
                            retVal.Add("kSPQuantInMP");
                        }
                        else if (m_nTemplateType == eTemplateType.kGeneralPartsList)
                        {
                            if (bIsMainElement)
                            {
                                retVal.Add("kSPQuantInAllCurrMPs");
                            }
                            else
                            {
                                tokensForMainElement.Add("kSPQuantInAllCurrMPs");
                            }
                        }
                        else
                        {
                            if (bIsMainElement)
                            {
                                retVal.Add("kMP_SPPartsNr");
                            }
                            else
                            {
                                tokensForMainElement.Add("kMP_SPPartsNr");
                            }
                        }
                    }
                    else
                    {
                        if (!bQuantityIsUsedAsSPQuantInModel)
                        {
                            retVal.Add("kSPQuantInMP");
                        }
                        else
                        {
                            retVal.Add("kSPQuantInModel");
                        }
                    }
                    break;
                case "ISet":
                    retVal.Add("kSet");
                    break;
                case "IStandard":
                    retVal.Add("kNorm");
                    break;
                case "ICommodity":
                    retVal.Add("kItemNumber");
                    break;
                case "IDenotation":
                    retVal.Add("kDenotation");
                    break;
                case "IAnnotation":
                    retVal.Add("kAnnot");
                    break;
                case "IRole":
                    retVal.Add("kRole");
                    break;
                // kName stays on the object when it is its own main element or the list is one of
                // the four derived-document types; otherwise it goes to the main part.
                case "MName":
                case "IMName":
                    if (bIsMainElement || m_nTemplateType == eTemplateType.kDerivedDocumentsList || 
                        m_nTemplateType == eTemplateType.kDerivedDocumentsSectionsList || 
                        m_nTemplateType == eTemplateType.kDerivedDocumentsStructuredList || 
                        m_nTemplateType == eTemplateType.kDerivedDocumentsObjectsList)
                    {
                        retVal.Add("kName");
                    }
                    else
                    {
                        tokensForMainElement.Add("kName");
                    }
                    break;
                // Compound beam lists number with kSPNum, other lists with kMPNum, each placed on
                // the object or on its main part.
                case "MNum":
                case "IMNum":
                    if (m_nTemplateType == eTemplateType.kCompoundBeamsList)
                    {
                        if (bIsMainElement)
                        {
                            retVal.Add("kSPNum");
                        }
                        else
                        {
                            tokensForMainElement.Add("kSPNum");
                        }
                    }
                    else
                    {
                        if (bIsMainElement)
                        {
                            retVal.Add("kMPNum");
                        }
                        else
                        {
                            tokensForMainElement.Add("kMPNum");
                        }
                    }
                    break;
                case "MQuantity":
                case "IMQuantity":
                    if (bIsMainElement)
                    {
                        retVal.Add("kMPQuantInModel");
                    }
                    else
                    {
                        tokensForMainElement.Add("kMPQuantInModel");
                    }
                    break;
                // Assembly lists always put kSPQuantInMP on the object; other lists follow the
                // quantity flag, sending kSPQuantInMP to the main part unless the object is its
                // own main element.
                case "MUnitAmount":
                case "IMUnitAmount":
                    if (isAssemblyList)
                    {
                        retVal.Add("kSPQuantInMP");
                    }
                    else
                    {
                        if (!bQuantityIsUsedAsSPQuantInModel)
                        {
                            if (bIsMainElement)
                            {
                                retVal.Add("kSPQuantInMP");
                            }
                            else
                            {
                                tokensForMainElement.Add("kSPQuantInMP");
                            }
                        }
                        else
                        {
                            retVal.Add("kSPQuantInModel");
                        }
                    }
                    break;
                case "MTotalAmount":
                case "IMTotalAmount":
                    if (!bQuantityIsUsedAsSPQuantInModel)
                    {
                        if (bIsMainElement)
                        {
                            retVal.Add("kSPQuantInMP");
                            retVal.Add("kMPQuantInModel");
                        }
                        else
                        {
                            tokensForMainElement.Add("kSPQuantInMP");
                            tokensForMainElement.Add("kMPQuantInModel");
                        }
                    }
                    else
                    {
                        retVal.Add("kSPQuantInModel");
                    }
                    break;
                case "MAssembly":
                case "IMAssembly":
                    if (bIsMainElement)
                    {
                        retVal.Add("kLot");
                    }
                    else
                    {
                        tokensForMainElement.Add("kLot");
                    }
                    break;
                case "MAAmount":
                case "IMAAmount":
                    if (!bQuantityIsUsedAsSPQuantInModel)
                    {
                        if (bIsMainElement)
                        {
                            retVal.Add("kSPQuantInMP");
                            retVal.Add("kMPQuantInModel");
                        }
                        else
                        {
                            tokensForMainElement.Add("kSPQuantInMP");
                            tokensForMainElement.Add("kMPQuantInModel");
                        }
                    }
                    else
                    {
                        retVal.Add("kSPQuantInModel");
                    }
                    break;
                case "MAMainAmount":
                case "IMAMainAmount":
                    if (!bQuantityIsUsedAsSPQuantInModel)
                    {
                        if (bIsMainElement)
                        {
                            retVal.Add("kMPQuantInModel");
                        }
                        else
                        {
                            tokensForMainElement.Add("kMPQuantInModel");
                        }
                    }
                    else
                    {
                        retVal.Add("kSPQuantInModel");
                    }
                    break;
                case "MNote":
                case "IMNote":
                    if (bIsMainElement)
                    {
                        retVal.Add("kNote");
                    }
                    else
                    {
                        tokensForMainElement.Add("kNote");
                    }
                    break;
                case "MAttachedParts":
                case "IMAttachedParts":
                    if (bIsMainElement)
                    {
                        retVal.Add("kMPGroupSPs");
                    }
                    else
                    {
                        tokensForMainElement.Add("kMPGroupSPs");
                    }
                    break;
                case "IMainPartNum":
                    if (bIsMainElement)
                    {
                        retVal.Add("kMPNum");
                    }
                    else
                    {
                        tokensForMainElement.Add("kMPNum");
                    }
                    break;

                case "IElementID":
                    retVal.Add("kElemId");
                    break;
                //user attributes
                case "IUserAttr1":
                case "IUserAttr2":
                case "IUserAttr3":
                case "IUserAttr4":
                case "IUserAttr5":
                case "IUserAttr6":
                case "IUserAttr7":
                case "IUserAttr8":
                case "IUserAttr9":
                case "IUserAttr10":
                    retVal.Add("kUserAttr");
                    break;
                //end user attributes
                case "Amount":
                    if(isAssemblyList)
                    {
                        retVal.Add("kSPQuantInMP");
                    }
                    else
                    {
                        retVal.Add("kSPQuantInModel");
                    }
                    break;
                case "MainAmount":
                    if(bIsMainElement)
                    {
                        retVal.Add("kMPQuantInModel");
                    }
                    else
                    {
                        tokensForMainElement.Add("kMPQuantInModel");
                    }
                    break;

                // The only field that adds kMPNum to both the object and its main part.
                case "IMNumConnOnSite":
                    retVal.Add("kMPNum");
                    tokensForMainElement.Add("kMPNum");
                    break;

                case "ILength":
                case "ISawLength":
                case "ISysLength":
                case "IWidth":
                case "IThick":
                case "IWeight":
                case "IPaint":
                case "IWeightMetre":
                case "IPaintMetre":
                case "IArea1":
                case "IContour":
                case "IDiameter":
                case "IRadius":
                case "IAngleX1":
                case "IAngleX2":
                case "IAngleY1":
                case "IAngleY2":
                case "IB":
                case "IC":
                case "ID":
                case "IE":
                case "IExactWeight":
                case "IGlobalWeight":
                case "IGlobalPaint":
                case "IGlobalExactWeight":
                case "SLength":
                case "SSawLength":
                case "SArea":
                case "ITotalWeight":
                case "ITotalPaint":
                case "IBevelledNote":
                case "IExactPaintArea":
                    // Geometry fields add no token; they only mark the object as needing geometry.
                    bHasGeometryTokens = true;
                    break;

                case "MUnitWeight":
                case "MUnitPaint":
                case "MTotalWeight":
                case "MTotalPaint":
                case "MX":
                case "MY":
                case "MZ":
                case "MAWeight":
                case "MAPaint":
                case "MUnitExactWeight":
                case "MTotalExactWeight":
                case "MAExactWeight":
                    // Main-part geometry fields set the main-element flag when the object is its
                    // own main element, otherwise the object's own flag.
                    if (bIsMainElement)
                    {
                        bMainElementHasGeometryTokens = true;
                    }
                    else
                    {
                        bHasGeometryTokens = true;
                    }
                    break;
                case "DDrawingDate":
                    retVal.Add("kDDrawingDate");
                    break;
                case "DDrawingIssueDate":
                    retVal.Add("kDDrawingApprovalDate");
                    break;
                case "DDrawingMPs":
                    retVal.Add("kDDrawingMPs");
                    break;
                case "DDrawingName":
                    retVal.Add("kDDrawingName");
                    break;
                case "DDrawingNumber":
                    retVal.Add("kDDrawingNumber");
                    break;
                case "DDrawingPath":
                    retVal.Add("kDDrawingPath");
                    break;
                case "DDrawingApprovalStatus":
                    retVal.Add("kDDrawingApprovalStatus");
                    break;
                case "DDrawingApprovalComment":
                    retVal.Add("kDDrawingApprovalComment");
                    break;
                case "DDrawingSPs":
                    retVal.Add("kDDrawingSPs");
                    break;
                case "DDrawingType":
                    retVal.Add("kDDrawingType");
                    break;
                case "DDrawingUpdateStatus":
                    retVal.Add("kDDrawingUpdateStatus");
                    break;
                case "DPrototypeName":
                    retVal.Add("kDPrototypeName");
                    break;
                case "DRevisionAuthor":
                    retVal.Add("kDRevisionAuthor");
                    break;
                case "DRevisionDate":
                    retVal.Add("kDRevisionDate");
                    break;
                case "DRevisionDescription":
                    retVal.Add("kDRevisionDescription");
                    break;
                case "DRevisionMark":
                    retVal.Add("kDRevisionMark");
                    break;
                case "DDetailChangedOn":
                    retVal.Add("kDDetailChangedOn");
                    break;
                case "DDetailedObject":
                    retVal.Add("kDDetailedObject");
                    break;
                case "DDetailedObjectType":
                    retVal.Add("kDDetailedObjectType");
                    break;
                case "DDetailMP":
                    retVal.Add("kDDetailMP");
                    break;
                case "DDetailScale":
                    retVal.Add("kDDetailScale");
                    break;
                case "DDetailSP":
                    retVal.Add("kDDetailSP");
                    break;
                case "DDetailStatus":
                    retVal.Add("kDDetailStatus");
                    break;
                case "DDetailStyle":
                    retVal.Add("kDDetailStyle");
                    break;
                case "DDetailTitle":
                    retVal.Add("kDDetailTitle");
                    break;
                case "DDetailType":
                    retVal.Add("kDDetailType");
                    break;
                case "DDwgList":
                    retVal.Add("kDDwgList");
                    break;
                case "DProcessName":
                    retVal.Add("kDProcessName");
                    break;
                case "MApprovalStatus":
                    if (bIsMainElement)
                    {
                        retVal.Add("kApprovalStatus");
                    }
                    else
                    {
                        tokensForMainElement.Add("kApprovalStatus");
                    }
                    break;
                case "MApprovalStatusCode":
                    if (bIsMainElement)
                    {
                        retVal.Add("kApprovalCode");
                    }
                    else
                    {
                        tokensForMainElement.Add("kApprovalCode");
                    }
                    break;
                case "MApprovalComment":
                    if (bIsMainElement)
                    {
                        retVal.Add("kApprovalComment");
                    }
                    else
                    {
                        tokensForMainElement.Add("kApprovalComment");
                    }
                    break;
                case "MLoadNumber":
                    if (bIsMainElement)
                    {
                        retVal.Add("kLoadNumber");
                    }
                    else
                    {
                        tokensForMainElement.Add("kLoadNumber");
                    }
                    break;
                case "MCarrier":
                    if (bIsMainElement)
                    {
                        retVal.Add("kCarrier");
                    }
                    else
                    {
                        tokensForMainElement.Add("kCarrier");
                    }
                    break;
                case "MDeliveryDate":
                    if (bIsMainElement)
                    {
                        retVal.Add("kDeliveryDate");
                    }
                    else
                    {
                        tokensForMainElement.Add("kDeliveryDate");
                    }
                    break;
                case "MShippedDate":
                    if (bIsMainElement)
                    {
                        retVal.Add("kShippedDate");
                    }
                    else
                    {
                        tokensForMainElement.Add("kShippedDate");
                    }
                    break;
                case "MGalvanizingConstructionClass":
                    if (bIsMainElement)
                    {
                        retVal.Add("kGalvanizingConstructionClass");
                    }
                    else
                    {
                        tokensForMainElement.Add("kGalvanizingConstructionClass");
                    }
                    break;
                case "MGalvanizingDetailClass":
                    if (bIsMainElement)
                    {
                        retVal.Add("kGalvanizingDetailClass");
                    }
                    else
                    {
                        tokensForMainElement.Add("kGalvanizingDetailClass");
                    }
                    break;
                case "MGalvanizingConfidence":
                    if (bIsMainElement)
                    {
                        retVal.Add("kGalvanizingConfidence");
                    }
                    else
                    {
                        tokensForMainElement.Add("kGalvanizingConfidence");
                    }
                    break;
                case "IObjectTopLevel":
                    retVal.Add("kObjectTopLevel");
                    break;
                case "IObjectBottomLevel":
                    retVal.Add("kObjectBottomLevel");
                    break;
                case "IPONumber":
                    retVal.Add("kPONumber");
                    break;
                case "IFabricationStation":
                    retVal.Add("kFabricationStation");
                    break;
                case "ISupplier":
                    retVal.Add("kSupplier");
                    break;
                case "IRequisitionNumber":
                    retVal.Add("kRequisitionNumber");
                    break;
                case "IHeatNumber":
                    retVal.Add("kHeatNumber");
                    break;
                 default:
                    break;
            }
            
            // In assembly lists with a main part level, general parts lists excepted, numbering
            // fields also need kMPGroupSPs, placed like the other main-part tokens.
            if (strDataField == "IMainPartNum" || strDataField == "MNum" || strDataField == "IMNum" || strDataField == "INum" || strDataField == "IPNum")
            {
                if (isAssemblyList && BomModelExtractRepr.isMainPartLevelPresent() && (m_nTemplateType != eTemplateType.kGeneralPartsList))
                {
                    if (bIsMainElement)
                    {
                        retVal.Add("kMPGroupSPs");
                    }
                    else
                    {
                        tokensForMainElement.Add("kMPGroupSPs");
                    }
                }
            }
            return retVal;
        }
     #endregion
        #region XML BOM Viewer

        /// <summary>
        /// Sets the XSL file for the next transform and writes it into the first XSL node anywhere
        /// in the definition, since "//" is absolute; when no such node exists only the field
        /// changes.
        /// </summary>
        public void setNewXSLFile(string strXSLFileName)
        {
            m_strXSL = strXSLFileName;
            XmlNode reportTypeDefNode = ReportTypeNode.SelectSingleNode("//XSL");
            if (reportTypeDefNode != null)
            {
                reportTypeDefNode.InnerXml = m_strXSL;
            }
        }

        public string XSLFileName
        {
            get { return m_strXSL; }
        }
        #endregion

        /// <summary>
        /// Six template types count as assembly lists; this steers id handling in Section_Format
        /// and token choice in getUpdReqToken and findAllUsedTokens.
        /// </summary>
        public bool isAssemblyList
        {
            get { return (m_nTemplateType == eTemplateType.kGeneralList ||
                             m_nTemplateType == eTemplateType.kStructuredList ||
                             m_nTemplateType == eTemplateType.kMainPartsList  ||
                             m_nTemplateType == eTemplateType.kCompoundBeamsList ||
                              m_nTemplateType == eTemplateType.kGeneralPartsList ||
                              m_nTemplateType == eTemplateType.kDerivedDocumentsStructuredList); }
        }
   
        #region report events

        /// <summary>
        /// FetchData handler that evaluates every registered formula for the current record and
        /// appends the result as a new child element named after the formula's DataField. Variables
        /// are numeric children of the record, numeric children of its parent and numeric children
        /// of a header element under the record's fourth ancestor, each kept both raw and divided
        /// by its unit factor.
        /// </summary>
        private void Formula_FetchData(object sender, DataDynamics.ActiveReports.ActiveReport.FetchEventArgs eArgs)
        {
            try
            {
                var ds = (sender as DataDynamics.ActiveReports.ActiveReport).DataSource as XMLDataSource;

                // Past the last record there is nothing to evaluate.
                if (ds.NodeList.Count <= ds.CurrentPosition)
                    return;
                Dictionary<string, double> dataSourceValues = new Dictionary<string, double>();
                Dictionary<string, double> dataSourceValues_real = new Dictionary<string, double>();
                // Each numeric child is stored twice: raw, and for names with a unit type divided
                // by the unit factor, e.g. 2000 with factor 1000 becomes 2. Dictionary.Add throws
                // on a name met twice, and the catch below then sets EOF.
                foreach (XmlNode node in ds.NodeList[ds.CurrentPosition])
                {
                    double value = 0.0;
                    if (Double.TryParse(node.InnerText, out value))
                    {
                        Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType eType = Unit.eUnitType.kNoType;
                        eType = BomUnits.evaluateExpressionUnit(node.Name);
                        double real_value = value;
                        if (eType != Unit.eUnitType.kNoType)
                            real_value = value / m_BomUnits.getUnitOfType(eType).Factor;

                        dataSourceValues.Add(node.Name, value);
                        dataSourceValues_real.Add(node.Name, real_value);
                    }
                }

                // The parent's child nodes include the record itself and its siblings; only nodes
                // whose whole text parses as a number become variables.
                if (ds.NodeList[ds.CurrentPosition].ParentNode != null) // check for subitems of the item
                {
                    foreach (XmlNode node in ds.NodeList[ds.CurrentPosition].ParentNode.ChildNodes)
                    {
                        double value = 0.0;
                        if (Double.TryParse(node.InnerText, out value))
                        {
                            Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType eType = Unit.eUnitType.kNoType;
                            eType = BomUnits.evaluateExpressionUnit(node.Name);
                            double real_value = value;
                            if (eType != Unit.eUnitType.kNoType)
                                real_value = value / m_BomUnits.getUnitOfType(eType).Factor;

                            dataSourceValues.Add(node.Name, value);
                            dataSourceValues_real.Add(node.Name, real_value);
                        }
                    }
                }
                

                // Only the first "header" child of the fourth ancestor supplies header values; the
                // loop stops after it.
                if (ds.NodeList[ds.CurrentPosition].ParentNode.ParentNode != null &&
                    ds.NodeList[ds.CurrentPosition].ParentNode.ParentNode.ParentNode != null &&
                    ds.NodeList[ds.CurrentPosition].ParentNode.ParentNode.ParentNode.ParentNode != null) // check for global variables
                {
                    foreach (XmlNode node in ds.NodeList[ds.CurrentPosition].ParentNode.ParentNode.ParentNode.ParentNode.ChildNodes)
                    {
                        if (node.Name == "header")
                        {
                            foreach (XmlNode subnode in node.ChildNodes)
                            {
                                double value = 0.0;
                                if (Double.TryParse(subnode.InnerText, out value))
                                {
                                    Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType eType = Unit.eUnitType.kNoType;
                                    eType = BomUnits.evaluateExpressionUnit(subnode.Name);
                                    double real_value = value;
                                    if (eType != Unit.eUnitType.kNoType)
                                        real_value = value / m_BomUnits.getUnitOfType(eType).Factor;

                                    dataSourceValues.Add(subnode.Name, value);
                                    dataSourceValues_real.Add(subnode.Name, real_value);
                                }
                            }
                            break;
                        }
                    }
                }

                foreach (var formula in m_Formulas)
                {
                    string strDataField = formula.DataField;
                    string strFormula = formula.Expression;

                    double dResult = 0.0;

                    // "../" is removed so relative names match the plain variable names.
                    if(strFormula.Contains("../"))
                        strFormula = strFormula.Replace("../", "");
                    XmlNode xmlValue = ds.Document.CreateNode(XmlNodeType.Element, strDataField, "");
                    ds.NodeList[ds.CurrentPosition].AppendChild(xmlValue);
                    
                    Autodesk.AdvanceSteel.DotNetRoots.Units.Unit.eUnitType eType = Unit.eUnitType.kNoType;
                    eType = BomUnits.evaluateExpressionUnit(strFormula);

                    bool bParseFormulaFailed = false;
                    // Without a unit type the formula uses raw values; with one it uses the
                    // divided values and the result is scaled back. Trace with factor 1000:
                    // IWeight 2000 enters as 2, "IWeight*3" gives 6, stored as 6000. A zero return
                    // stores a localized prompt instead.
                    if (eType == Unit.eUnitType.kNoType)
                    {
                        if (FormulaEvaluator.Evaluate(strFormula, dataSourceValues, out dResult) != 0)
                        {
                            xmlValue.InnerText = dResult.ToString();
                        }
                        else
                        {
                            bParseFormulaFailed = true;
                        }
                    }
                    else
                    {
                        if (FormulaEvaluator.Evaluate(strFormula, dataSourceValues_real, out dResult) != 0)
                        {
                            dResult = m_BomUnits.getUnitOfType(eType).Factor * dResult;
                            xmlValue.InnerText = dResult.ToString();
                        }
                        else
                        {
                            bParseFormulaFailed = true;
                        }
                    }
                    if (bParseFormulaFailed)
                    {
                        xmlValue.InnerText = AstCrtlDb.Instance.readGUI_PRP(197035);
                    }
                }
            }
            catch
            {
                // Any exception sets EOF, which ends the data so no further records are fetched.
                eArgs.EOF = true;
            }
        }
        /// <summary>
        /// For Beam and PolyBeam records, looks up bitmaps named by the web and flange saw-cut
        /// fields and puts them into the SawCutWeb and SawCutFlange fields; other classes or
        /// missing fields leave those fields untouched. An exception ends the data as in
        /// Formula_FetchData.
        /// </summary>
        private void SawList_FetchData(object sender, DataDynamics.ActiveReports.ActiveReport.FetchEventArgs eArgs)
        {
            try
            {
                var ds = rpt.DataSource as XMLDataSource;
                var objClass = ds.Field("IClass", false);
                var objWeb = ds.Field("IWebSawCutBitmapFilename", false);
                var objFlange = ds.Field("IFlangeSawCutBitmapFilename", false);
                if (objClass == null || objWeb == null || objFlange == null)
                    return;
                if (objClass.ToString() != "Beam" && objClass.ToString() != "PolyBeam")
                    return;


                Bitmap bitmap_web = BeamSawBitmaps.getBitmap(objWeb.ToString());
                Bitmap bitmap_flange = BeamSawBitmaps.getBitmap(objFlange.ToString());
                Field field_web = rpt.Fields["SawCutWeb"];
                Field field_flange = rpt.Fields["SawCutFlange"];


                field_web.Value = bitmap_web;
                field_flange.Value = bitmap_flange;

            }
            catch
            {
                eArgs.EOF = true;
            }
        }
        /// <summary>
        /// Adds the two fields during DataInitialize so the lookups in SawList_FetchData find them.
        /// </summary>
        private void SawList_DataInitialize(object sender, EventArgs eArgs)
        {
            rpt.Fields.Add("SawCutWeb");
            rpt.Fields.Add("SawCutFlange");
        }
        /// <summary>
        /// Wires what a run needs: ReportStart, Format on every section, Formula_FetchData when
        /// formula boxes exist, and the saw-cut handlers when a picture is bound to a saw-cut
        /// field. The break after such a picture ends the scan of that section's remaining
        /// controls.
        /// </summary>
        private void AddEvents()
        {
            rpt.ReportStart += new EventHandler(ReportStartFnc);
            for (int i = 0; i < rpt.Sections.Count; i++)
            {
                rpt.Sections[i].Format += new EventHandler(Section_Format);
            }

            bool bSawField = false;
            
            #region search for "fields" and "labels" in the layout
            int sectionCount = rpt.Sections.Count;
            for (int i = 0; i < sectionCount; i++)
            {
                int numberOfControls = rpt.Sections[i].Controls.Count;
                for (int j = 0; j < numberOfControls; j++)
                {
                    ARControl ctrl = rpt.Sections[i].Controls[j];
                    if (ctrl.ToString() == "DataDynamics.ActiveReports.Picture")
                    {
                        Picture pic = (Picture)ctrl;
                        if (pic.DataField == "SawCutWeb" || pic.DataField == "SawCutFlange")
                        {
                            bSawField = true;
                            break;
                        }
                    }
                    if ("DataDynamics.ActiveReports.TextBox" == ctrl.GetType().ToString())
                    {
                        DataDynamics.ActiveReports.TextBox tb = (DataDynamics.ActiveReports.TextBox)ctrl;
                        if (!String.IsNullOrEmpty(tb.DataField) && (new ARControlWrapper(ctrl)).Role == eARControlRole.kFormula)
                        {
                            // Formula boxes keep their expression in Text; a second box with the
                            // same DataField only raises a warning and the first formula stays.
                            BomFormula formula = new BomFormula
                            {
                                DataField = tb.DataField,
                                Expression = tb.Text
                            };
                            BomFormula foundFormula = m_Formulas.Find(x => (x.DataField == formula.DataField));
                            if (foundFormula == null)
                            {
                                m_Formulas.Add(formula);
                            }
                            else
                            {
                                MessageBox.Show(AstCrtlDb.Instance.readGUI_PRP(197036) + " \"" + foundFormula.DataField + "\"", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                    }
                }
            }
            
            #endregion

            // Both FetchData handlers can be attached; formulas are subscribed first.
            if (m_Formulas.Count > 0)
            {
                rpt.FetchData += new ActiveReport.FetchEventHandler(Formula_FetchData);
            }

            if (bSawField)
            {
                rpt.DataInitialize += new EventHandler(SawList_DataInitialize);
                rpt.FetchData += new ActiveReport.FetchEventHandler(SawList_FetchData);
            }

        }
        #endregion

    }


}
