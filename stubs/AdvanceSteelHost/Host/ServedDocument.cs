// Stand-in only (no host counterpart): the document the host serves to the add-ins, loaded from a small
// input file (XML) instead of a drawing:
//   <Document name="Tower.dwg" folder=".">                       (folder relative to the input file)
//     <ProjectData Project_Number="P-1024" Project_Name="Tower"/>
//     <Units length="mm" decimals="0"/>                           (mm, cm, m, in, ft)
//     <Ucs origin="0 0 0" x="1 0 0" y="0 1 0"/>
//     <Model><Beam id="c1" start="0 0 0" end="0 0 3000" mark="C1" mainPart="true"/></Model>
//     <Selection><Object ref="c1"/></Selection>                  (selected before a command starts)
//     <Picks><Pick ref="c1" point="0 0 0"/></Picks>               (the user's answers to pick prompts)
//     <Drawings><Drawing file="Details/A1.dwg" type="Layout" number="12" item="1">
//       <Detail type="Section" mainParts="C1"/>                    (Section, SinglePart, RevisionList)
//       <Revision mark="A" by="JS" date="2024-04-02" text="First issue" approved="PM"/>
//     </Drawing></Drawings>
//   </Document>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.DerivedDocuments;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;

namespace HostStandIn
{
    public static class ServedDocument
    {
        static readonly Dictionary<string, int> s_lengthUnits = new Dictionary<string, int> { { "in", 1 }, { "ft", 2 }, { "mm", 3 }, { "cm", 4 }, { "m", 5 } };

        public static Document Current { get; private set; }

        internal static Matrix3d Ucs;
        internal static readonly List<ObjectId> Selection = new List<ObjectId>();
        internal static readonly Queue<Tuple<ObjectId, Point3d>> Picks = new Queue<Tuple<ObjectId, Point3d>>();

        /// <summary>Opens the document the input file describes and makes it the current one.</summary>
        public static void Load(string inputFile)
        {
            XElement root = XDocument.Load(inputFile).Root;
            string folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(inputFile)), (string)root.Attribute("folder") ?? "."));
            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Open(Path.Combine(folder, (string)root.Attribute("name")));

            Document doc = new Document();
            foreach (XAttribute a in root.Element("ProjectData")?.Attributes() ?? Enumerable.Empty<XAttribute>())
                doc.ProjectData.Values[(ProjectData.eID)Enum.Parse(typeof(ProjectData.eID), a.Name.LocalName)] = a.Value;
            XElement units = root.Element("Units");
            if (units != null)
                doc.Units.SetUnit(Unit.eUnitType.kDistance, s_lengthUnits[(string)units.Attribute("length")], 3, (int?)units.Attribute("decimals") ?? 0);

            XElement ucs = root.Element("Ucs");
            Vector3d x = ucs != null ? Vector(ucs, "x") : new Vector3d(1, 0, 0), y = ucs != null ? Vector(ucs, "y") : new Vector3d(0, 1, 0);
            Ucs = new Matrix3d(ucs != null ? Point(ucs, "origin") : new Point3d(0, 0, 0), x, y, x.Cross(y));

            DatabaseManager.Clear();
            Dictionary<string, ObjectId> ids = new Dictionary<string, ObjectId>();
            foreach (XElement beam in root.Element("Model")?.Elements("Beam") ?? Enumerable.Empty<XElement>())
            {
                Beam b = new Beam(Point(beam, "start"), Point(beam, "end")) { Mark = (string)beam.Attribute("mark") ?? "", IsMainPart = (bool?)beam.Attribute("mainPart") ?? false };
                DatabaseManager.Add(b);
                ids[(string)beam.Attribute("id")] = b.Id;
            }
            Selection.Clear();
            Selection.AddRange(root.Element("Selection")?.Elements("Object").Select(o => ids[(string)o.Attribute("ref")]) ?? Enumerable.Empty<ObjectId>());
            Picks.Clear();
            foreach (XElement pick in root.Element("Picks")?.Elements("Pick") ?? Enumerable.Empty<XElement>())
                Picks.Enqueue(Tuple.Create(ids[(string)pick.Attribute("ref")], Point(pick, "point")));

            foreach (XElement dwg in root.Element("Drawings")?.Elements("Drawing") ?? Enumerable.Empty<XElement>())
            {
                string[][] revisions = dwg.Elements("Revision").Select(r => new[] { "mark", "by", "date", "text", "approved" }.Select(n => (string)r.Attribute(n) ?? "").ToArray()).ToArray();
                DerivedDocument derived = new DerivedDocument(
                    (DerivedDocument.eDocType)Enum.Parse(typeof(DerivedDocument.eDocType), "kDocType" + ((string)dwg.Attribute("type") ?? "Layout")),
                    Path.Combine(folder, (string)dwg.Attribute("file")),
                    new DerivedDocumentInfo((string)dwg.Attribute("number") ?? "", (string)dwg.Attribute("item") ?? "", revisions));
                foreach (XElement detail in dwg.Elements("Detail"))
                    derived.DerivedObjects.Add(new DerivedObject(new DerivedObjectDetailInfo(
                        (DerivedObjectDetailInfo.DetailType)Enum.Parse(typeof(DerivedObjectDetailInfo.DetailType), "k" + (string)detail.Attribute("type") + "InfoType"),
                        Marks(detail, "mainParts"), Marks(detail, "singleParts"))));
                doc.DerivedDocuments.Add(derived);
            }
            Current = doc;
        }

        static string[] Marks(XElement e, string name) => ((string)e.Attribute(name) ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        static double[] Numbers(XElement e, string name) => ((string)e.Attribute(name)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        static Point3d Point(XElement e, string name) { double[] v = Numbers(e, name); return new Point3d(v[0], v[1], v[2]); }

        static Vector3d Vector(XElement e, string name) { double[] v = Numbers(e, name); return new Vector3d(v[0], v[1], v[2]); }
    }
}
