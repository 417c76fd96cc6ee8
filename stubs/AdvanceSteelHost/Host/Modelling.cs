// Stand-in for the host's model objects (Autodesk.AdvanceSteel.Modelling): beams, plates and their
// features, joints and the project data of the current document.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using HostStandIn;

namespace Autodesk.AdvanceSteel.Modelling
{
    public class Beam : AtomicElement
    {
        readonly Point3d _start, _end;

        internal Beam(Point3d start, Point3d end) { _start = start; _end = end; }

        internal override eObjectType[] Kinds => new[] { eObjectType.kFilerObject, eObjectType.kModelObject, eObjectType.kAtomicElement, eObjectType.kPart, eObjectType.kBeam };

        /// <summary>The beam's system at its start: X along the beam, Y horizontal (world Y for a vertical beam), Z completing.</summary>
        public Matrix3d PhysCSStart
        {
            get
            {
                Vector3d x = new Vector3d(_end.X - _start.X, _end.Y - _start.Y, _end.Z - _start.Z).Normalize();
                Vector3d y = Math.Abs(x.Z) > 0.999999 ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1).Cross(x).Normalize();
                return new Matrix3d(_start, x, y, x.Cross(y));
            }
        }

        public override string ToString() => "beam " + Mark + " from " + _start + " to " + _end;
    }

    public class Plate : AtomicElement
    {
        readonly Plane _plane;
        readonly Point3d _center;
        readonly double _length, _width;

        /// <summary>A plate in the plane, centred on the point projected onto it, with the host's default size.</summary>
        public Plate(Plane plane, Point3d center) : this(plane, center, 0, 0) { }

        public Plate(Plane plane, Point3d center, double length, double width)
        {
            _plane = plane;
            Vector3d n = plane.Normal;
            double d = (center.X - plane.Point.X) * n.X + (center.Y - plane.Point.Y) * n.Y + (center.Z - plane.Point.Z) * n.Z;
            _center = new Point3d(center.X - d * n.X, center.Y - d * n.Y, center.Z - d * n.Z);
            _length = length;
            _width = width;
        }

        internal override eObjectType[] Kinds => new[] { eObjectType.kFilerObject, eObjectType.kModelObject, eObjectType.kAtomicElement, eObjectType.kPart, eObjectType.kPlate };

        public double Thickness { get; set; }

        public double Portioning { get; set; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "plate centre {0} normal {1}{2} thickness {3:0.###} portioning {4:0.###}", _center, _plane.Normal,
            _length > 0 ? string.Format(CultureInfo.InvariantCulture, " {0:0.###} x {1:0.###}", _length, _width) : " default size", Thickness, Portioning);
    }

    public class PlateFeatVertFillet : FilerObject
    {
        readonly int _contour;
        readonly short _vertex;
        readonly double _radius;
        readonly eFilletTypes _type;

        public PlateFeatVertFillet(int contourIndex, short vertexIndex, double radius, eFilletTypes type)
        {
            _contour = contourIndex; _vertex = vertexIndex; _radius = radius; _type = type;
        }

        internal override eObjectType[] Kinds => new[] { eObjectType.kFilerObject, eObjectType.kFeature };

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "vertex {0} R{1:0.###} at vertex {2} of contour {3}", _type == eFilletTypes.kFillet ? "fillet" : "chamfer", _radius, _vertex, _contour);
    }

    public class PlateContourNotch : FilerObject
    {
        readonly int _contour;
        readonly Point3d _center;
        readonly Vector3d _normal;
        readonly double _radius;

        public PlateContourNotch(Plate plate, int contourIndex, Point3d center, Vector3d normal, Vector3d xDirection, double radius)
        {
            _contour = contourIndex; _center = center; _normal = normal; _radius = radius;
        }

        internal override eObjectType[] Kinds => new[] { eObjectType.kFilerObject, eObjectType.kFeature };

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "circular notch R{0:0.###} centre {1} normal {2} in contour {3}", _radius, _center, _normal, _contour);
    }

    /// <summary>A joint: the objects it was built from and the objects its rule created.</summary>
    public class Joint : FilerObject, IJoint
    {
        internal override eObjectType[] Kinds => new[] { eObjectType.kFilerObject, eObjectType.kJoint };

        public FilerObject[] InputObjects { get; private set; } = new FilerObject[0];

        public List<CreatedObjectInformation> CreatedObjects { get; private set; } = new List<CreatedObjectInformation>();

        public void SetInputObjects(FilerObject[] objects, int[] connectionTypes)
        {
            InputObjects = objects;
            HostLog.Record("joint " + Id + " input objects: " + string.Join(", ", Array.ConvertAll(objects, o => o.Id.ToString())));
        }

        public void SetCreatedObjects(List<CreatedObjectInformation> createdObjects, bool bDeleteOld)
        {
            CreatedObjects = createdObjects;
            HostLog.Record("joint " + Id + " created objects: " + string.Join(", ", createdObjects.ConvertAll(c => c.CreatedObject.Id + " as \"" + c.JointTransferId + "\"")));
        }

        public override string ToString() => "joint";
    }

    public class ProjectData
    {
        public enum eID { Project_Name, Project_Number }

        internal readonly Dictionary<eID, string> Values = new Dictionary<eID, string>();

        public string GetData(eID id)
        {
            string value;
            return Values.TryGetValue(id, out value) ? value : "";
        }
    }
}
