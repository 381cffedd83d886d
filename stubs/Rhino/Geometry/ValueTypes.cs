// Stand-in for the host: RhinoCommon's geometry value types, doing the real vector math that the
// plug-in's own logic rests on. Written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);
        public double DistanceTo(Point3d other) => (this - other).Length;
        public double DistanceToSquared(Point3d other) => (this - other).SquareLength;
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator /(Point3d a, double f) => new Point3d(a.X / f, a.Y / f, a.Z / f);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Round(X), Round(Y), Round(Z));
        internal static double Round(double v) => Math.Abs(v) < 1e-9 ? 0 : Math.Round(v, 6);
    }

    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);
        public double Length => Math.Sqrt(SquareLength);
        public double SquareLength => X * X + Y * Y + Z * Z;
        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        public bool Unitize()
        {
            double length = Length;
            if (length == 0 || this == Unset) return false;
            X /= length; Y /= length; Z /= length;
            return true;
        }
        public bool Reverse() { X = -X; Y = -Y; Z = -Z; return true; }

        /// <summary>1 when parallel, -1 when antiparallel, 0 otherwise, within the angle tolerance.</summary>
        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            if (IsZero || other.IsZero) return 0;
            double angle = VectorAngle(this, other);
            return angle <= angleTolerance ? 1 : angle >= Math.PI - angleTolerance ? -1 : 0;
        }

        /// <summary>The angle between two vectors, 0 to pi.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (a.IsZero || b.IsZero) return double.NaN;
            double cos = a * b / (a.Length * b.Length);
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        /// <summary>The counterclockwise angle from a to b about the plane's normal, 0 to 2 pi.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double angle = Math.Atan2(b * plane.YAxis, b * plane.XAxis) - Math.Atan2(a * plane.YAxis, a * plane.XAxis);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double f) => new Vector3d(a.X * f, a.Y * f, a.Z * f);
        public static Vector3d operator *(double f, Vector3d a) => a * f;
        public static Vector3d operator /(Vector3d a, double f) => new Vector3d(a.X / f, a.Y / f, a.Z / f);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Point3d.Round(X), Point3d.Round(Y), Point3d.Round(Z));
        internal Vector3d Unit() { var v = this; v.Unitize(); return v; }
        /// <summary>Any unit vector at right angles to this one.</summary>
        internal Vector3d Perpendicular() => CrossProduct(this, Math.Abs(Unit().Z) < 0.9 ? ZAxis : XAxis).Unit();
    }

    public struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;
        public Vector3d Normal => ZAxis;

        public Plane(Plane other) { this = other; }
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            ZAxis = normal.Unit();
            // World-aligned axes where the normal allows, as Rhino makes them.
            XAxis = Math.Abs(ZAxis.Z) > 1 - 1e-12 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, ZAxis).Unit();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection.Unit();
            ZAxis = Vector3d.CrossProduct(XAxis, yDirection).Unit();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, ZAxis = Vector3d.Unset };

        /// <summary>Signed distance, positive on the normal's side.</summary>
        public double DistanceTo(Point3d point) => (point - Origin) * ZAxis;
        public bool ClosestParameter(Point3d point, out double u, out double v)
        {
            u = (point - Origin) * XAxis;
            v = (point - Origin) * YAxis;
            return true;
        }
        public Point3d ClosestPoint(Point3d point) => point - ZAxis * DistanceTo(point);
        public void Flip()
        {
            var x = XAxis;
            XAxis = YAxis;
            YAxis = x;
            ZAxis = -ZAxis;
        }
        /// <summary>Turns the axes about an axis through the origin.</summary>
        public bool Rotate(double angle, Vector3d axis)
        {
            XAxis = Rotated(XAxis, angle, axis);
            YAxis = Rotated(YAxis, angle, axis);
            ZAxis = Rotated(ZAxis, angle, axis);
            return true;
        }
        static Vector3d Rotated(Vector3d v, double angle, Vector3d axis)
        {
            var k = axis.Unit();
            return v * Math.Cos(angle) + Vector3d.CrossProduct(k, v) * Math.Sin(angle) + k * (k * v) * (1 - Math.Cos(angle));
        }
        public static bool operator ==(Plane a, Plane b) => a.Origin == b.Origin && a.XAxis == b.XAxis && a.YAxis == b.YAxis && a.ZAxis == b.ZAxis;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public override bool Equals(object obj) => obj is Plane p && p == this;
        public override int GetHashCode() => Origin.GetHashCode() ^ ZAxis.GetHashCode();
        public override string ToString() => this == Unset ? "Plane (unset)" : "Plane (O " + Origin + " Z " + ZAxis + ")";
    }

    public struct Line
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) : this(start, start + span) { }
        public Vector3d Direction => To - From;
        public double Length => From.DistanceTo(To);
        public Point3d PointAt(double t) => From + Direction * t;
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
    }

    public struct Interval
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double Length => T1 - T0;
    }

    public struct Transform
    {
        /// <summary>
        /// This stub holds only a translation, unlike RhinoCommon's Transform, which is a full 4x4
        /// matrix that can also rotate, scale and project.
        /// </summary>
        internal Vector3d Motion;
        public static Transform Identity => new Transform();
        public static Transform Translation(Vector3d motion) => new Transform { Motion = motion };
        internal Point3d Apply(Point3d p) => p + Motion;
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            Min = new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z));
            Max = new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z));
        }
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
        public Point3d ClosestPoint(Point3d p) => new Point3d(Clamp(p.X, Min.X, Max.X), Clamp(p.Y, Min.Y, Max.Y), Clamp(p.Z, Min.Z, Max.Z));
        public Point3d FurthestPoint(Point3d p) => new Point3d(Far(p.X, Min.X, Max.X), Far(p.Y, Min.Y, Max.Y), Far(p.Z, Min.Z, Max.Z));
        public bool Contains(Point3d p) => ClosestPoint(p) == p;
        static double Clamp(double v, double min, double max) => Math.Max(min, Math.Min(max, v));
        static double Far(double v, double min, double max) => v - min > max - v ? min : max;
        public override string ToString() => Min + " to " + Max;
    }

    /// <summary>A geometry's box in a plane's axes.</summary>
    public struct Box
    {
        public Plane Plane;
        public Interval X, Y, Z;
        public Box(Plane basePlane, GeometryBase geometry)
        {
            Plane = basePlane;
            var uvw = geometry.Vertices().Select(p => new Point3d((p - basePlane.Origin) * basePlane.XAxis, (p - basePlane.Origin) * basePlane.YAxis, (p - basePlane.Origin) * basePlane.ZAxis)).ToList();
            X = new Interval(uvw.Min(p => p.X), uvw.Max(p => p.X));
            Y = new Interval(uvw.Min(p => p.Y), uvw.Max(p => p.Y));
            Z = new Interval(uvw.Min(p => p.Z), uvw.Max(p => p.Z));
        }
        /// <summary>The point at normalized box coordinates.</summary>
        public Point3d PointAt(double x, double y, double z) =>
            Plane.Origin + Plane.XAxis * (X.T0 + x * X.Length) + Plane.YAxis * (Y.T0 + y * Y.Length) + Plane.ZAxis * (Z.T0 + z * Z.Length);
    }

    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) < 1e-12;
        public int SegmentCount => Math.Max(0, Count - 1);
        public double Length => Enumerable.Range(0, SegmentCount).Sum(i => this[i].DistanceTo(this[i + 1]));
        /// <summary>Removes segments shorter than the distance, keeping the ends.</summary>
        public int DeleteShortSegments(double tolerance)
        {
            int before = Count;
            for (int i = Count - 2; i >= 0 && Count > 2; i--)
                if (this[i].DistanceTo(this[i + 1]) < tolerance) RemoveAt(i == Count - 2 ? i : i + 1);
            return before - Count;
        }
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    }
}
