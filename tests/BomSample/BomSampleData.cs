/*
 * Writes a complete sample setup for the BOM program. It builds a fresh template store at the
 * product location with five tables, three templates, one extract entry, one setting and sixteen
 * token rows. It also writes prompt files and an XSLT file under the data path, and a model folder
 * Tower holding its extract and an empty BOM output folder. Templates 1 and 3 share the Rpx
 * layout, with 3 only adding an XSL element, while template 2 holds the DSTV layout. The key
 * constants are the values callers pass as template and extract keys.
 */
using System;
using System.Data.Common;
using System.IO;
using ASRepository;
using Autodesk.AdvanceSteel.AstBomReport;

namespace BomSample
{
    /// <summary>
    /// Makes the BOM program's sample data: the product template store (tokens, a parts list, a DSTV
    /// list and a parts list whose extract goes through XSLT\NoBolts.xsl, the extract names,
    /// settings), prompt files and a model "Tower" with its extract.
    /// </summary>
    public static class BomSampleData
    {
        /// <summary>
        /// The template keys match the TemplateKey values that Create inserts; ExtractKey maps to
        /// Tower.xml in ModelExtracts.
        /// </summary>
        public const int PartsListKey = 1, DstvListKey = 2, NoBoltsListKey = 3, ExtractKey = 1;

        /// <summary>The extract transformation of template 3, to be found under the XSLTTransformPath setting.</summary>
        public const string NoBoltsXsl = @"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
  <xsl:template match=""@*|node()""><xsl:copy><xsl:apply-templates select=""@*|node()"" /></xsl:copy></xsl:template>
  <xsl:template match=""Object[@Type='Bolt']"" />
</xsl:stylesheet>";

        /// <summary>
        /// Report layout shared by templates 1 and 3, sorted on INum ascending and grouped on
        /// ../MGroup. The formula field's text IQuantity * ILength gives the Total length column,
        /// e.g. 2 x 3000 = 6000 for HEA200. The footer's lblSum and txtSum take the Left values
        /// 4320 and 5760 of the Weight and Total headers, which puts Sum and the grand total of
        /// ITotalWeight in those columns of the exports. The title's caption is Parts list, while
        /// the txt export's first line shows prompt 1 of BOM.xml.
        /// </summary>
        static readonly string Rpx = @"<ActiveReportsLayout Version=""3.1"" PrintWidth=""10080"">
  <PageSettings LeftMargin=""720"" RightMargin=""720"" TopMargin=""720"" BottomMargin=""720"" PaperWidth=""11906"" PaperHeight=""16838"" />
  <ReportType><Type>2</Type><Sorting><Sort key=""INum"" dir=""Up"" /></Sorting><UnitLength type=""3"" repre=""3"" prec=""1"" /><UnitWeight type=""1002"" repre=""1009"" prec=""112"" /></ReportType>
  <Sections>
    <Section Type=""ReportHeader"" Name=""ReportHeader"" Height=""360"">
      <Control Type=""AR.Label"" Name=""lblTitle"" Left=""0"" Top=""0"" Width=""2880"" Height=""288"" Caption=""Parts list"" Tag=""%%text(1)"" />
      <Control Type=""AR.Field"" Name=""txtProject"" DataField=""//report/header/ProjectName"" Text=""_ Project _"" Left=""2880"" Top=""0"" Width=""2880"" Height=""288"" />
    </Section>
    <Section Type=""PageHeader"" Name=""PageHeader"" Height=""288"">
      <Control Type=""AR.Label"" Name=""h1"" Left=""0"" Top=""0"" Width=""720"" Height=""288"" Caption=""Num"" />
      <Control Type=""AR.Label"" Name=""h2"" Left=""720"" Top=""0"" Width=""1440"" Height=""288"" Caption=""Name"" />
      <Control Type=""AR.Label"" Name=""h3"" Left=""2160"" Top=""0"" Width=""720"" Height=""288"" Caption=""Qty"" />
      <Control Type=""AR.Label"" Name=""h4"" Left=""2880"" Top=""0"" Width=""1440"" Height=""288"" Caption=""Length"" />
      <Control Type=""AR.Label"" Name=""h5"" Left=""4320"" Top=""0"" Width=""1440"" Height=""288"" Caption=""Weight"" />
      <Control Type=""AR.Label"" Name=""h6"" Left=""5760"" Top=""0"" Width=""1440"" Height=""288"" Caption=""Total"" />
      <Control Type=""AR.Label"" Name=""h7"" Left=""7200"" Top=""0"" Width=""1440"" Height=""288"" Caption=""Total length"" />
    </Section>
    <Section Type=""GroupHeader"" Name=""GroupHeader1"" DataField=""../MGroup"" Height=""288"">
      <Control Type=""AR.Field"" Name=""txtGroup"" DataField=""../MGroup"" Text=""_ Group _"" Left=""0"" Top=""0"" Width=""2880"" Height=""288"" />
    </Section>
    <Section Type=""Detail"" Name=""Detail"" Height=""288"">
      <Control Type=""AR.Field"" Name=""txtNum"" DataField=""INum"" Text=""_ Num _"" Left=""0"" Top=""0"" Width=""720"" Height=""288"" />
      <Control Type=""AR.Field"" Name=""txtName"" DataField=""IName"" Text=""_ Name _"" Left=""720"" Top=""0"" Width=""1440"" Height=""288"" />
      <Control Type=""AR.Field"" Name=""txtQty"" DataField=""IQuantity"" Text=""_ Quantity _"" Left=""2160"" Top=""0"" Width=""720"" Height=""288"" />
      <Control Type=""AR.Field"" Name=""txtLength"" DataField=""ILength"" Text=""_ Length _"" Left=""2880"" Top=""0"" Width=""1440"" Height=""288"" />
      <Control Type=""AR.Field"" Name=""txtWeight"" DataField=""IWeight"" Text=""_ Weight _"" Left=""4320"" Top=""0"" Width=""1440"" Height=""288"" />
      <Control Type=""AR.Field"" Name=""txtTotal"" DataField=""ITotalWeight"" Text=""_ Total weight _"" Left=""5760"" Top=""0"" Width=""1440"" Height=""288"" />
      <Control Type=""AR.Field"" Name=""txtFormula"" DataField=""IFormula1"" Text=""IQuantity * ILength"" Left=""7200"" Top=""0"" Width=""1440"" Height=""288"" />
    </Section>
    <Section Type=""GroupFooter"" Name=""GroupFooter1"" Height=""0"" />
    <Section Type=""PageFooter"" Name=""PageFooter"" Height=""288"">
      <Control Type=""AR.Field"" Name=""txtPage"" Text=""1"" SummaryType=""PageCount"" SummaryRunning=""All"" Left=""0"" Top=""0"" Width=""720"" Height=""288"" />
      <Control Type=""AR.Field"" Name=""txtPages"" Text=""1"" SummaryType=""PageCount"" Left=""720"" Top=""0"" Width=""720"" Height=""288"" />
    </Section>
    <Section Type=""ReportFooter"" Name=""ReportFooter"" Height=""288"">
      <Control Type=""AR.Label"" Name=""lblSum"" Left=""4320"" Top=""0"" Width=""1440"" Height=""288"" Caption=""Sum"" />
      <Control Type=""AR.Field"" Name=""txtSum"" DataField=""ITotalWeight"" SummaryType=""GrandTotal"" Left=""5760"" Top=""0"" Width=""1440"" Height=""288"" />
    </Section>
  </Sections>
</ActiveReportsLayout>";

        /// <summary>
        /// DSTV layout of template 2: each Part names a line kind, and its Tag tokens give the
        /// fields, joined by the | separator into a file with extension stl. In the expected
        /// list.stl, each line starts with the letter that follows kDstvTag, such as H for beams or
        /// W and A for plates. The Header part's line has no letter: Tower|DSTV list. Its IMaterial
        /// tag is why beam B1 reports kMaterial as a used token.
        /// </summary>
        static readonly string Dstv = @"<ActiveReportsLayout><DstvTemplate Extension=""stl"" Separator=""|"" PutSpaceForEmptyValues=""1"" UseExplodedBoltAssemblies=""0"">
  <Part Name=""kDstvTag_Header""><Tag Token=""ProjectName"" /><Tag Token=""TemplateName"" /></Part>
  <Part Name=""kDstvTagH_Beam""><Tag Token=""INum"" /><Tag Token=""IName"" /><Tag Token=""IQuantity"" /><Tag Token=""ILength"" /><Tag Token=""IMaterial"" /></Part>
  <Part Name=""kDstvTagN_Beam""><Tag Token=""INCFile"" /></Part>
  <Part Name=""kDstvTagW_Plate""><Tag Token=""INum"" /><Tag Token=""IName"" /><Tag Token=""IQuantity"" /><Tag Token=""IThickness"" /></Part>
  <Part Name=""kDstvTagA_Plate""><Tag Token=""IGlobalQuantity"" /></Part>
  <Part Name=""kDstvTagS_Bolt""><Tag Token=""INum"" /><Tag Token=""IName"" /><Tag Token=""IDiameter"" /></Part>
  <Part Name=""kDstvTagA_Bolt""><Tag Token=""IQuantity"" /></Part>
</DstvTemplate></ActiveReportsLayout>";

        /// <summary>
        /// Beams B1 and B2 share Num 1 and cumulate to quantity 2, plates P1 and P2 share Num 101,
        /// and bolt S1 counts 4 pieces of 0.12. Summing the total weights gives 255 + 28.2 + 9.42 +
        /// 0.48 = 293.1. The Selection handle 1F3 is what the program sends back as the selection.
        /// </summary>
        static readonly string Extract = @"<ModelExtract>
  <Header ProjectName=""Tower"" />
  <Selection><Handle>1F3</Handle></Selection>
  <Objects>
    <Object Id=""B1"" Type=""Beam"" Num=""1"" Name=""HEA200"" Material=""S235"" Length=""3000"" Weight=""127.5"" MainPart=""1"" MainPartId=""B1"" Assembly=""A1"" />
    <Object Id=""B2"" Type=""Beam"" Num=""1"" Name=""HEA200"" Material=""S235"" Length=""3000"" Weight=""127.5"" MainPart=""1"" MainPartId=""B2"" Assembly=""A1"" />
    <Object Id=""B3"" Type=""Beam"" Num=""2"" Name=""IPE180"" Material=""S355"" Length=""1500"" Weight=""28.2"" MainPart=""1"" MainPartId=""B3"" Assembly=""A2"" />
    <Object Id=""P1"" Type=""Plate"" Num=""101"" Name=""PL 10x200"" Material=""S235"" Thickness=""10"" Width=""200"" Length=""300"" Weight=""4.71"" MainPartId=""B1"" />
    <Object Id=""P2"" Type=""Plate"" Num=""101"" Name=""PL 10x200"" Material=""S235"" Thickness=""10"" Width=""200"" Length=""300"" Weight=""4.71"" MainPartId=""B2"" />
    <Object Id=""S1"" Type=""Bolt"" Name=""M16x50"" Set=""HV"" Standard=""EN 14399"" Diameter=""16"" Length=""50"" Quantity=""4"" Weight=""0.12"" MainPartId=""B1"" Connected=""P1:B1,B1:B1"" />
  </Objects>
</ModelExtract>";

        /// <summary>Creates the store of the product location, the prompts under dataPath and the model under modelsFolder.</summary>
        public static void Create(string dataPath, string modelsFolder)
        {
            // The store location is given by BomDbAccess for kAdvance and does not depend on
            // either argument.
            string store = BomDbAccess.StorePath(eReportLocation.kAdvance);
            Directory.CreateDirectory(Path.GetDirectoryName(store));
            // Any store left from an earlier run is deleted, so the CREATE TABLE statements below
            // start on an empty database.
            if (File.Exists(store)) File.Delete(store);
            var db = DatabaseFactory.CreateDatabase();
            // One connection serves all table creation and inserts and is closed when the using
            // block ends.
            using (DbConnection conn = db.CreateConnection(new DbFile(store)))
            {
                conn.Open();
                Exec(db, conn, "CREATE TABLE Templates (TemplateKey INT, RunName NVARCHAR(100), ReportTypeKey INT, Definition NTEXT, ReportCategory INT, AvailableInQDM INT, ExamplePicture NVARCHAR(255), HelpText NTEXT)");
                Exec(db, conn, "CREATE TABLE Tokens (TokenType INT, DataField NVARCHAR(100), RunName NVARCHAR(100), TokenName NVARCHAR(100), Description NVARCHAR(255), Picture NVARCHAR(255), UnitValueTypeID INT)");
                Exec(db, conn, "CREATE TABLE ModelExtracts (ExtractKey INT, FileName NVARCHAR(255))");
                Exec(db, conn, "CREATE TABLE BomSettings (Name NVARCHAR(100), Value NTEXT)");
                Exec(db, conn, "CREATE TABLE TemplateMappings (Kernel NVARCHAR(100), RunName NVARCHAR(100), MappingValues NTEXT)");
                // Parameters @p0 to @p4 fill key, run name, report type, definition and category;
                // AvailableInQDM is fixed at 0, and picture and help text are empty.
                string insertTemplate = "INSERT INTO Templates VALUES (@p0, @p1, @p2, @p3, @p4, 0, '', '')";
                Exec(db, conn, insertTemplate, PartsListKey, "Parts list", 2, Rpx, (int)eReportCategory.kBom);
                // The DSTV template has report type 0, where both layout templates use 2.
                Exec(db, conn, insertTemplate, DstvListKey, "DSTV list", 0, Dstv, (int)eReportCategory.kDstv);
                // Template 3 is template 1's layout with an XSL element inserted right after the
                // report type, naming the stylesheet written to data/XSLT below.
                Exec(db, conn, insertTemplate, NoBoltsListKey, "Parts list without bolts", 2, Rpx.Replace("<Type>2</Type>", "<Type>2</Type><XSL>NoBolts.xsl</XSL>"), (int)eReportCategory.kBom);
                // Maps extract key 1 to Tower.xml, the file written under models/Tower/Extracts at
                // the end.
                Exec(db, conn, "INSERT INTO ModelExtracts VALUES (@p0, @p1)", ExtractKey, "Tower.xml");
                Exec(db, conn, "INSERT INTO BomSettings VALUES (@p0, @p1)", "C0_BOMSuppressLastZeros", "1");
                // token type (eTokenType), data field, unit (1 length, 3 weight)
                object[,] tokens = {
                    { 0, "INum", 0 }, { 0, "IName", 0 }, { 0, "IQuantity", 0 }, { 0, "ILength", 1 }, { 0, "IWeight", 3 },
                    { 0, "ITotalWeight", 3 }, { 0, "IMaterial", 0 }, { 1, "ProjectName", 0 }, { 2, "ProjectName", 0 }, { 2, "TemplateName", 0 },
                    { 3, "INum", 0 }, { 3, "IName", 0 }, { 3, "IQuantity", 0 }, { 3, "ILength", 1 }, { 3, "IThickness", 1 }, { 3, "INCFile", 0 },
                };
                for (int i = 0; i < tokens.GetLength(0); i++)
                    Exec(db, conn, "INSERT INTO Tokens VALUES (@p0, @p1, @p2, @p2, '', '', @p3)", tokens[i, 0], tokens[i, 1], ((string)tokens[i, 1]).TrimStart('I'), tokens[i, 2]);
            }
            // The prompt files go under dataPath/Prompts, each with one PRP section of numbered
            // prompts.
            string prompts = Path.Combine(dataPath, "Prompts");
            Directory.CreateDirectory(prompts);
            File.WriteAllText(Path.Combine(prompts, "BOM.xml"), "<Prompts><Section name=\"PRP\"><Prompt id=\"1\">Bill of materials</Prompt></Section></Prompts>");
            File.WriteAllText(Path.Combine(prompts, "GUI.xml"), "<Prompts><Section name=\"PRP\"><Prompt id=\"27111\">Exported to</Prompt><Prompt id=\"27099\">Excel export</Prompt><Prompt id=\"197035\">#formula?</Prompt>"
                + "<Prompt id=\"2185\">Description</Prompt><Prompt id=\"10046\">Available in Quick Documents Manager</Prompt><Prompt id=\"27005\">OK</Prompt><Prompt id=\"27006\">Cancel</Prompt><Prompt id=\"27010\">Field content</Prompt><Prompt id=\"27095\">Sorting</Prompt><Prompt id=\"27096\">Fields</Prompt><Prompt id=\"27097\">Sorted by</Prompt><Prompt id=\"27130\">Report example</Prompt><Prompt id=\"27182\">Report example</Prompt><Prompt id=\"27145\">Tokens</Prompt><Prompt id=\"27146\">Operators</Prompt><Prompt id=\"35105\">Template properties</Prompt><Prompt id=\"35127\">Filter</Prompt></Section></Prompts>");
            File.WriteAllText(Path.Combine(prompts, "UPS.xml"), "<Prompts><Section name=\"PRP\"><Prompt id=\"189\">Help text</Prompt></Section></Prompts>");
            // The stylesheet goes in dataPath/XSLT, the folder the tests set XSLTTransformPath to
            // for template 3.
            Directory.CreateDirectory(Path.Combine(dataPath, "XSLT"));
            File.WriteAllText(Path.Combine(dataPath, "XSLT", "NoBolts.xsl"), NoBoltsXsl);
            string model = Path.Combine(modelsFolder, "Tower");
            Directory.CreateDirectory(Path.Combine(model, "Extracts"));
            // The BOM folder is created empty because exports are written there and tests list its
            // files, which would throw on a missing folder.
            Directory.CreateDirectory(Path.Combine(model, "BOM"));
            File.WriteAllText(Path.Combine(model, "Extracts", "Tower.xml"), Extract);
        }

        static void Exec(IDatabase db, DbConnection conn, string sql, params object[] args)
        {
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
}
