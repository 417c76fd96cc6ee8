// Stand-in for the host's geometry library (Autodesk.AdvanceSteel.Geometry): points, vectors, planes and
// coordinate systems in model units (mm).
using System;
using System.Globalization;

namespace Autodesk.AdvanceSteel.Geometry
{
    public class Point3d
    {
        internal readonly double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
    }

    public class Vector3d
    {
        internal readonly double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        internal Vector3d Normalize()
        {
            double length = Math.Sqrt(X * X + Y * Y + Z * Z);
            return new Vector3d(X / length, Y / length, Z / length);
        }

        internal Vector3d Cross(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
    }

    public class Plane
    {
        internal readonly Point3d Point;
        internal readonly Vector3d Normal;

        /// <summary>The plane through the point with the given normal.</summary>
        public Plane(Point3d point, Vector3d normal)
        {
            Point = point;
            Normal = normal.Normalize();
        }

        /// <summary>The plane through the point spanned by the two axes.</summary>
        public Plane(Point3d point, Vector3d xAxis, Vector3d yAxis) : this(point, xAxis.Cross(yAxis)) { }
    }

    /// <summary>A coordinate system: origin and three axes.</summary>
    public class Matrix3d
    {
        readonly Point3d _origin;
        readonly Vector3d _x, _y, _z;

        internal Matrix3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            _origin = origin; _x = xAxis; _y = yAxis; _z = zAxis;
        }

        public void GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis)
        {
            origin = _origin; xAxis = _x; yAxis = _y; zAxis = _z;
        }
    }
}
