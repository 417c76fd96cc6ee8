using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using ASRepository;
using Autodesk.AdvanceSteel.ASSettings;
using Autodesk.AdvanceSteel.AstBomReport;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using BomSample;
using Xunit;

namespace SteelAddOns.Tests.Bom
{
    /// <summary>
    /// The rules of the BOM engine (grouping and counting, sorting, summary names, units, formulas,
    /// template mappings, DSTV numbering, the ReportType node, the program's arguments), run through
    /// AsAccess.CreateBomAs or BomViewer's Main on templates added to the sample store (BomSampleData)
    /// and on model extracts of each test's own.
    /// </summary>
    [Collection("ASSettings")]
    public class BomEngineRulesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bomrules_" + Guid.NewGuid().ToString("N"));
        private readonly string _models;
        private int _key = 50;

        /// <summary>Beams B1, B2 are equal main parts (number 1) of assembly A10; B3 (number 2) is in A9.</summary>
        private const string MainParts =
            "<Object Id='B1' Type='Beam' Num='1' Name='HEA200' Length='3000' Weight='100' MainPart='1' MainPartId='B1' Assembly='A10' />"
          + "<Object Id='B2' Type='Beam' Num='1' Name='HEA200' Length='3000' Weight='100' MainPart='1' MainPartId='B2' Assembly='A10' />"
          + "<Object Id='B3' Type='Beam' Num='2' Name='IPE180' Length='1500' Weight='30' MainPart='1' MainPartId='B3' Assembly='A9' />"
          + "<Object Id='P1' Type='Plate' Num='101' Name='PL 10x200' Thickness='10' Length='300' Weight='5' MainPartId='B1' />"
          + "<Object Id='P2' Type='Plate' Num='101' Name='PL 10x200' Thickness='10' Length='300' Weight='5' MainPartId='B2' />"
          + "<Object Id='S1' Type='Bolt' Name='M16x50' Set='HV' Diameter='16' Length='50' Quantity='4' Weight='0.1' MainPartId='B1' />"
          + "<Object Id='S2' Type='Bolt' Name='M16x50' Set='HV' Diameter='16' Length='50' Quantity='2' Weight='0.1' MainPartId='B1' />"
          + "<Object Id='S3' Type='Bolt' Name='M16x50' Set='HV' Diameter='16' Length='50' Quantity='3' Weight='0.1' MainPartId='B3' Site='1' />";

        public BomEngineRulesTests()
        {
            _models = Path.Combine(_dir, "models");
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", Path.Combine(_dir, "data"));
            BomSampleData.Create(Path.Combine(_dir, "data"), _models);
        }

        public void Dispose()
        {
            File.Delete(BomUtils.GetProcessXMLFullPath());
            Directory.Delete(_dir, true);
        }

        private void Exec(string sql, params object[] args)
        {
            var db = DatabaseFactory.CreateDatabase();
            using (DbConnection conn = db.CreateConnection(new DbFile(BomDbAccess.StorePath(eReportLocation.kAdvance))))
            {
                conn.Open();
                using (DbCommand cmd = db.CreateCommand(sql, conn))
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        DbParameter p = cmd.CreateParameter();
                        p.ParameterName = "@p" + i;
                        p.Value = args[i];
                        cmd.Parameters.Add(p);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static string Field(string name, string dataField, string text) =>
            $"<Control Type='AR.Field' Name='{name}' DataField='{dataField}' Text='{text}' Left='8640' Top='0' Width='720' Height='288' />";

        private static void Append(XmlDocument doc, XmlNode parent, string xml, XmlNode before = null)
        {
            XmlDocumentFragment f = doc.CreateDocumentFragment();
            f.InnerXml = xml;
            parent.InsertBefore(f, before);
        }

        /// <summary>The sample parts list with another ReportType and more detail fields.</summary>
        private static XmlDocument Layout(string reportType, string detailFields = "")
        {
            BomDbAccess.loadTemplate(eReportLocation.kAdvance, BomSampleData.PartsListKey, out _, out _, out string definition, out _, out _, out _, out _);
            var doc = new XmlDocument();
            doc.LoadXml(definition);
            doc.SelectSingleNode("//ReportType").InnerXml = reportType;
            Append(doc, doc.SelectSingleNode("//Section[@Type='Detail']"), detailFields);
            return doc;
        }

        /// <summary>Stores the definition under a new key, runs it on the objects with CreateBomAs and returns the key.</summary>
        private int Run(string definition, int category, string objects, string header, eOperation operation, string savePath = "")
        {
            int key = _key++;
            Exec("INSERT INTO Templates VALUES (@p0, @p1, 2, @p2, @p3, 0, '', '')", key, "T" + key, definition, category);
            File.WriteAllText(Path.Combine(_models, "Tower", "Extracts", "Tower.xml"),
                "<ModelExtract><Header ProjectName='Tower' " + header + " /><Objects>" + objects + "</Objects></ModelExtract>");
            int op = (int)operation;
            Assert.Equal(1, new AsAccess(false, true).CreateBomAs(BomSampleData.ExtractKey, key, eReportLocation.kAdvance, _models, "Tower.dwg", ref op, savePath, 0, 0));
            return key;
        }

        /// <summary>The text export's lines after its two header lines.</summary>
        private string[] Txt(XmlDocument layout, string objects, string header = "")
        {
            int key = Run(layout.OuterXml, (int)eReportCategory.kBom, objects, header, eOperation.kTxt);
            return File.ReadAllLines(Path.Combine(_models, "Tower", "BOM", "TextExport_" + key + "_1.txt")).Skip(2).ToArray();
        }

        private static string[] Column0(string[] lines) => lines.TakeWhile(l => !l.StartsWith("Sum")).Skip(1).Select(l => l.Split('\t')[0]).ToArray();

        /// <summary>
        /// Parts list lines sort by the template's Sort keys: natural order (A9 before A10) by default,
        /// string order for type 1, numbers for type 2 (2.9 before 2.10 descending); a dir other than Up
        /// goes down, as the sorting dialog reads it; an empty value comes last going up and first going
        /// down; a second key decides between equal first keys.
        /// </summary>
        [Fact]
        public void LinesSortByTheTemplatesKeysWithTheirDirectionAndType()
        {
            string plates = "<Object Id='P1' Type='Plate' Num='A10' Name='PL 1' Length='2.10' />"
              + "<Object Id='P2' Type='Plate' Num='A9' Name='PL 1' Length='2.9' />"
              + "<Object Id='P3' Type='Plate' Num='A2' Name='PL 2' Length='5' />"
              + "<Object Id='P4' Type='Plate' Num='B1' Name='PL 2' Length='1' />"
              + "<Object Id='P5' Type='Plate' Name='PL 3' Length='7' />";

            Assert.Equal(new[] { "A2", "A9", "A10", "B1", "" }, Column0(Txt(Layout("<Sorting><Sort key='INum' dir='Up' /></Sorting>"), plates)));
            Assert.Equal(new[] { "", "B1", "A10", "A9", "A2" }, Column0(Txt(Layout("<Sorting><Sort key='INum' dir='Down' /></Sorting>"), plates)));
            Assert.Equal(new[] { "", "B1", "A10", "A9", "A2" }, Column0(Txt(Layout("<Sorting><Sort key='INum' dir='0' /></Sorting>"), plates)));
            Assert.Equal(new[] { "A10", "A2", "A9", "B1", "" }, Column0(Txt(Layout("<Sorting><Sort key='INum' type='1' /></Sorting>"), plates)));
            Assert.Equal(new[] { "A9", "A10", "A2", "B1", "" },
                Column0(Txt(Layout("<Sorting><Sort key='IName' /><Sort key='ILength' dir='Down' type='2' /></Sorting>"), plates)));
            // a mark that another one starts with, however much longer that one is
            string marks = string.Concat(new[] { "A1XYZ", "C", "A1", "B", "A1XY", "A1X" }.Select((num, i) =>
                $"<Object Id='M{i}' Type='Plate' Num='{num}' Name='PL 1' Length='1' />"));
            Assert.Equal(new[] { "A1", "A1X", "A1XY", "A1XYZ", "B", "C" }, Column0(Txt(Layout("<Sorting><Sort key='INum' dir='Up' /></Sorting>"), marks)));
        }

        /// <summary>
        /// A structured list lists equal main parts once with their count, under assemblies in natural
        /// order; the parts of the further copies add their ids, and their quantities are counted by the
        /// main part's quantity; equal bolts add up, site bolts stay apart. The items read their main
        /// part's and assembly's fields one level up ("../MName", as the token table names them), also
        /// in formulas. At StartLevel 2 the main part group header goes and the assembly header groups
        /// by MGroup.
        /// </summary>
        [Fact]
        public void StructuredListCountsEqualMainPartsAndItsItemsReadTheirMainPartOneLevelUp()
        {
            XmlDocument layout = Layout("<Type>3</Type><StartLevel>1</StartLevel>",
                Field("mName", "../MName", "-") + Field("mQty", "../MQuantity", "-") + Field("f9", "IFormula9", "IQuantity * ../MQuantity"));
            XmlNode groupHeader = layout.SelectSingleNode("//Section[@Type='GroupHeader']");
            Append(layout, groupHeader.ParentNode, "<Section Type='GroupHeader' Name='GroupHeader0' DataField='../MAssembly' Height='288'>"
                + Field("asm", "../MAssembly", "-").Replace("8640", "0") + "</Section>", groupHeader);
            string[] lines = Txt(layout, MainParts);

            Assert.Equal(new[]
            {
                "A9", "2", "2\tIPE180\t1\t1500\t30\t30\t1500\tIPE180\t1\t1", "\tM16x50\t3\t50\t0.1\t0.3\t150\tIPE180\t1\t3",
                "A10", "1", "1\tHEA200\t1\t3000\t100\t100\t3000\tHEA200\t2\t2", "101\tPL 10x200\t1\t300\t5\t5\t300\tHEA200\t2\t2",
                "\tM16x50\t6\t50\t0.1\t0.6\t300\tHEA200\t2\t12",
            }, lines.Where(l => l.Length > 0).TakeWhile(l => !l.StartsWith("Sum")));
            var data = new XmlDocument();
            data.Load(BomUtils.GetProcessXMLFullPath());
            Assert.Equal(new[] { "B3", "S3", "B1,B2", "P1,P2", "S1,S2" }, data.SelectNodes("//SItem/UpdReqUsedIds").Cast<XmlNode>().Select(n => n.InnerText));

            layout.SelectSingleNode("//ReportType/StartLevel").InnerText = "2";
            lines = Txt(layout, MainParts);
            Assert.Equal(new[] { "A9", "2\tIPE180\t1\t1500\t30\t30\t1500\tIPE180\t1\t1" }, lines.Take(2));
            Assert.Equal("A10", lines[3]);
        }

        /// <summary>
        /// A summary list joins the parts whose summary names (the template's SumPlate pattern) are
        /// equal, whatever their numbers, and its totals are the sums of the parts' weights.
        /// </summary>
        [Fact]
        public void SummaryListJoinsPartsOfEqualSummaryNameAndSumsTheirWeights()
        {
            string plates = "<Object Id='P1' Type='Plate' Num='101' Name='PL 10' Material='S235' Length='300' Weight='5' />"
              + "<Object Id='P2' Type='Plate' Num='102' Name='PL 10' Material='S235' Length='600' Weight='10' />"
              + "<Object Id='P3' Type='Plate' Num='103' Name='PL 10' Material='S355' Length='300' Weight='5' />";

            string[] lines = Txt(Layout("<Type>4</Type><SumPlate>%IName %IMaterial</SumPlate>"), plates);

            Assert.Equal(new[] { "Plate", "101\tPL 10\t2\t300\t7.5\t15\t600", "103\tPL 10\t1\t300\t5\t5\t300", "Sum\t20" }, lines.Take(4));
        }

        /// <summary>
        /// DSTV lines: the template's separator, tag lengths (cut or padded), no space for empty values,
        /// a Z line; equal shop bolts share one number and write their S line once, site bolts count
        /// apart, exploded bolts take their own tags; parts without a main part come last; the numbers
        /// start again at 1 in the next run.
        /// </summary>
        [Fact]
        public void DstvNumbersEqualBoltsOnceAndStartAgainInTheNextRun()
        {
            string dstv = "<ActiveReportsLayout><DstvTemplate Extension='nc1' Separator=';' PutSpaceForEmptyValues='0'>"
              + "<Part Name='kDstvTag_Header'><Tag Token='ProjectName' Length='8' /><Tag Token='TemplateName' Length='2' /><Tag Token='Unknown' /></Part>"
              + "<Part Name='kDstvTagZ_Header'><Tag Token='ProjectName' /></Part>"
              + "<Part Name='kDstvTagH_Beam'><Tag Token='INum' /><Tag Token='IName' /><Tag Token='IMaterial' /></Part>"
              + "<Part Name='kDstvTagS_Bolt'><Tag Token='INum' /><Tag Token='IName' /></Part><Part Name='kDstvTagA_Bolt'><Tag Token='IQuantity' /></Part>"
              + "<Part Name='kDstvTagS_BoltS'><Tag Token='INum' /><Tag Token='ISet' /></Part><Part Name='kDstvTagA_BoltS'><Tag Token='IQuantity' /></Part>"
              + "<Part Name='kDstvTagS_BoltE'><Tag Token='INum' /></Part><Part Name='kDstvTagA_BoltE'><Tag Token='IGlobalQuantity' /></Part>"
              + "</DstvTemplate></ActiveReportsLayout>";
            string objects = "<Object Id='B1' Type='Beam' Num='1' Name='HEA200' MainPart='1' MainPartId='B1' />"
              + "<Object Id='B2' Type='Beam' Num='2' Name='IPE180' MainPart='1' MainPartId='B2' />"
              + "<Object Id='S1' Type='Bolt' Name='M16x50' Set='HV' Diameter='16' Length='50' Quantity='4' MainPartId='B1' />"
              + "<Object Id='S4' Type='Bolt' Name='M20x60' Set='HV' Diameter='20' Length='60' Quantity='5' Exploded='1' MainPartId='B1' />"
              + "<Object Id='S2' Type='Bolt' Name='M16x50' Set='HV' Diameter='16' Length='50' Quantity='2' MainPartId='B2' />"
              + "<Object Id='S3' Type='Bolt' Name='M16x50' Set='HV' Diameter='16' Length='50' Quantity='3' Site='1' MainPartId='B2' />"
              + "<Object Id='S5' Type='Bolt' Name='M20x60' Set='HV' Diameter='20' Length='60' Quantity='1' />";
            string[] expected = { "Tower   ;T5;", "Z;Tower", "H;1;HEA200;", "S;1;M16x50", "A;4", "S;2", "A;5", "H;2;IPE180;", "A;2", "S;1;HV", "A;3", "A;1" };

            for (int run = 0; run < 2; run++)
            {
                string rdf = Path.Combine(_models, "Tower", "BOM", "list" + run + ".rdf");
                Run(dstv, (int)eReportCategory.kDstv, objects, "", eOperation.kRdf, rdf);
                Assert.Equal(expected, File.ReadAllLines(Path.ChangeExtension(rdf, "nc1")));
            }
        }

        /// <summary>
        /// Lengths and weights are shown in the template's units (m, t), also the results of formulas
        /// with a unit; a formula reads header values; an unknown name gives the failure prompt; a
        /// mapping field (XXX) shows the mapped value of its source field, or the value itself.
        /// </summary>
        [Fact]
        public void FormulasUnitsAndMappingsOfTheTemplate()
        {
            Exec("INSERT INTO TemplateMappings VALUES ('#Color', 'Color', 'IMaterial;S235=blue;S355=red')");
            XmlDocument layout = Layout("<UnitLength type='5' repre='3' prec='3' /><UnitWeight type='1003' repre='1009' prec='113' />",
                Field("f2", "IFormula2", "IQuantity * Factor") + Field("f3", "IFormula3", "IQuantity * Nothing")
                + Field("f4", "IFormula4", "IWeight * IQuantity") + Field("map", "XXXColor", "-"));
            string beams = "<Object Id='B1' Type='Beam' Num='1' Name='HEA200' Material='S235' Length='3000' Weight='127.5' />"
              + "<Object Id='B2' Type='Beam' Num='1' Name='HEA200' Material='S235' Length='3000' Weight='127.5' />"
              + "<Object Id='B3' Type='Beam' Num='2' Name='IPE180' Material='S275' Length='1500' Weight='28.2' />";

            string[] lines = Txt(layout, beams, "Factor='3'");

            Assert.Equal(new[] { "Beam", "1\tHEA200\t2\t3\t0.128\t0.255\t6\t6\t#formula?\t0.255\tblue", "2\tIPE180\t1\t1.5\t0.028\t0.028\t1.5\t3\t#formula?\t0.028\tS275", "Sum\t0.283" },
                lines.Take(4));
        }

        /// <summary>
        /// Unit nodes of the template: a missing, zero or non-numeric attribute takes the default, the
        /// imperial and metric weight types force their representation and precision range; a formula
        /// takes the unit of its first name that has one, obsolete names need no token, and a token
        /// stored as "../Name" is found by its bare name.
        /// </summary>
        [Fact]
        public void UnitsComeFromTheTemplateNodesAndTheTokens()
        {
            Exec("INSERT INTO Tokens VALUES (0, '../MAngle', 'MAngle', 'MAngle', '', '', 2)");
            var doc = new XmlDocument();
            doc.LoadXml("<ActiveReportsLayout><ReportType><UnitLength type='0' repre='x' prec='4' /><UnitWeight type='1005' prec='130' /></ReportType>"
                + "<Other><UnitAngle type='1003' prec='5' /></Other></ActiveReportsLayout>");
            var units = new BomUnits();
            units.ReadUnits(doc.SelectSingleNode("//ReportType"));

            Func<Unit, string> keys = u => { u.getKeys(out int t, out int r, out int p); return t + " " + r + " " + p; };
            Assert.Equal(new[] { "3 3 4", "3 3 4", "1005 1010 120", "1003 1009 110", "3005 3003 204" },
                new[] { units.astUnitOfDistance, units.astUnitOfDistanceM, units.astUnitOfWeight, units.astUnitOfAngle, units.astUnitOfArea }.Select(keys));
            Assert.Equal(Unit.eUnitType.Unit_TypeLength, BomUnits.evaluateExpressionUnit("IQuantity * ILength"));
            Assert.Equal(Unit.eUnitType.Unit_TypeWeight, BomUnits.evaluateExpressionUnit("(IUnitWeight)+ILength"));
            Assert.Equal(Unit.eUnitType.Unit_TypeLength, BomUnits.evaluateExpressionUnit("2*IThickness"));
            Assert.Equal(Unit.eUnitType.Unit_TypeAngle, BomUnits.evaluateExpressionUnit("MAngle"));
            Assert.Equal(Unit.eUnitType.Unit_TypeUnknown, BomUnits.evaluateExpressionUnit("1 + ProjectName"));
        }

        /// <summary>
        /// The program's arguments: the mode in any case, a ".DWG" model name, a store number out of
        /// range (the product's store), a template key that is no number (no output), an unknown mode
        /// or too few arguments (the preview, of no file here); a silent Excel export replaces its file.
        /// </summary>
        [Fact]
        public void ProgramArgumentsFallBackOnOddValues()
        {
            MethodInfo main = Assembly.Load("BomViewer").GetType("Autodesk.AdvanceSteel.BomViewer.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Action<string[]> run = args => main.Invoke(null, new object[] { args });

            run(new[] { "/TXT", _models, "Tower.DWG", "1", "7", "1" });
            run(new[] { "/txt", _models, "Tower.dwg", "x", "0", "1" });
            run(new[] { "/list", _models, "Tower.dwg", "1", "0", "1" });
            run(new[] { "/txt", _models });
            run(new[] { "/excel", _models, "Tower.dwg", "1", "0", "1", "-", "0", "/Silent" });
            run(new[] { "/excel", _models, "Tower.dwg", "1", "0", "1", "-", "0", "/Silent" });

            Assert.Equal(new[] { "Parts list.xls", "TextExport_1_1.txt" }, Directory.GetFiles(Path.Combine(_models, "Tower", "BOM")).Select(Path.GetFileName).OrderBy(f => f));
        }
    }
}
