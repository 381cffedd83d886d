// Stand-in for the host: RhinoCommon's curves, all of them polylines. A curve is its vertex list
// and its parameter t runs from 0 to n-1 along the segments. Written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// Models every curve as a polyline whose parameter t is a vertex index with a fraction, so
    /// evaluation, splitting, plane fitting and joining all work directly on the vertex list. The
    /// abstract base gives each geometry its translation, duplicate and bounding box over its
    /// vertices. Joining reads the active document's absolute tolerance, so a document must be open
    /// before it is called.
    /// </summary>
    public abstract class GeometryBase
    {
        public virtual ObjectType ObjectType => ObjectType.None;
        public virtual bool HasBrepForm => false;
        public abstract GeometryBase Duplicate();
        public abstract bool Transform(Transform xform);
        public bool Translate(Vector3d motion) => Transform(Geometry.Transform.Translation(motion));
        /// <summary>
        /// The accurate flag is ignored and the box always spans the vertices, unlike RhinoCommon,
        /// which may give a quicker, looser estimate when the flag is false.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices());
        internal abstract IEnumerable<Point3d> Vertices();
    }

    public class Curve : GeometryBase
    {
        internal Polyline Points;
        internal Curve(IEnumerable<Point3d> points) { Points = new Polyline(points); }

        public override ObjectType ObjectType => ObjectType.Curve;
        public Point3d PointAtStart => Points[0];
        public Point3d PointAtEnd => Points[Points.Count - 1];
        public Vector3d TangentAtStart => (Points[1] - Points[0]).Unit();
        public Vector3d TangentAtEnd => (PointAtEnd - Points[Points.Count - 2]).Unit();
        public bool IsClosed => Points.IsClosed;
        public double GetLength() => Points.Length;

        public bool Reverse()
        {
            Points.Reverse();
            return true;
        }

        public Point3d PointAt(double t)
        {
            int i = Math.Max(0, Math.Min(Points.Count - 2, (int)Math.Floor(t)));
            return Points[i] + (Points[i + 1] - Points[i]) * (t - i);
        }

        public Point3d PointAtNormalizedLength(double length)
        {
            double left = length * GetLength();
            for (int i = 0; i < Points.Count - 1; i++)
            {
                double segment = Points[i].DistanceTo(Points[i + 1]);
                if (left <= segment && segment > 0) return PointAt(i + left / segment);
                left -= segment;
            }
            return PointAtEnd;
        }

        public Curve[] DuplicateSegments() =>
            Enumerable.Range(0, Points.Count - 1).Select(i => (Curve)new NurbsCurve(new[] { Points[i], Points[i + 1] })).ToArray();

        /// <summary>Splits at the parameters inside the domain; a closed curve splits into as many
        /// pieces as parameters, its seam inside the last piece unless a parameter falls on it.
        /// Null when no parameter lies inside the domain.</summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            double end = Points.Count - 1;
            var cuts = t.Where(x => x > 1e-9 && x < end - 1e-9).Distinct().OrderBy(x => x).ToList();
            if (cuts.Count == 0) return null;
            if (IsClosed && !t.Any(x => x <= 1e-9 || x >= end - 1e-9))
            {
                var pieces = new List<Curve>();
                for (int i = 0; i < cuts.Count - 1; i++) pieces.Add(SubCurve(cuts[i], cuts[i + 1]));
                var seam = SubCurve(cuts[cuts.Count - 1], end).Points.Concat(SubCurve(0, cuts[0]).Points.Skip(1));
                pieces.Add(new PolylineCurve(seam));
                return pieces.ToArray();
            }
            cuts.Insert(0, 0);
            cuts.Add(end);
            return Enumerable.Range(0, cuts.Count - 1).Select(i => SubCurve(cuts[i], cuts[i + 1])).ToArray();
        }

        Curve SubCurve(double t0, double t1)
        {
            var points = new List<Point3d> { PointAt(t0) };
            for (int i = (int)Math.Floor(t0) + 1; i < t1; i++) points.Add(Points[i]);
            points.Add(PointAt(t1));
            return new PolylineCurve(points);
        }

        /// <summary>Fits a plane through the vertices; true when every vertex lies within the tolerance.</summary>
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = FitPlane(IsClosed ? Points.Take(Points.Count - 1).ToList() : Points);
            var fitted = plane;
            if (Points.All(p => Math.Abs(fitted.DistanceTo(p)) <= tolerance)) return true;
            plane = Plane.Unset;
            return false;
        }

        /// <summary>A plane through the points' centre, its normal by Newell's method, else across the
        /// widest turn from the first point (a straight run gets any plane holding it).</summary>
        internal static Plane FitPlane(IList<Point3d> points)
        {
            var centre = points.Aggregate(Point3d.Origin, (a, p) => a + p) / points.Count;
            var normal = Vector3d.Zero;
            for (int i = 0; i < points.Count; i++)
                normal += Vector3d.CrossProduct(points[i] - centre, points[(i + 1) % points.Count] - centre);
            if (normal.Length < 1e-12)
            {
                var far = points.OrderByDescending(p => p.DistanceTo(points[0])).First() - points[0];
                normal = points.Select(p => Vector3d.CrossProduct(far, p - points[0])).OrderByDescending(v => v.Length).First();
                if (normal.Length < 1e-12) normal = far.IsZero ? Vector3d.ZAxis : far.Perpendicular();
            }
            return new Plane(centre, normal);
        }

        /// <summary>
        /// Every count, angle, ratio, length, tolerance and start-point flag is ignored, and a copy
        /// of the vertices comes back unchanged, unlike RhinoCommon, which builds its approximation
        /// under those limits.
        /// </summary>
        public PolylineCurve ToPolyline(int mainSegmentCount, int subSegmentCount, double maxAngleRadians, double maxChordLengthRatio,
            double maxAspectRatio, double tolerance, double minEdgeLength, double maxEdgeLength, bool keepStartPoint) => new PolylineCurve(Points);

        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(Points);
            return true;
        }

        /// <summary>Chains curves whose ends meet within the document tolerance, reversing where needed.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var left = inputCurves.Where(c => c != null).Select(c => new List<Point3d>(c.Points)).ToList();
            var joined = new List<Curve>();
            while (left.Count > 0)
            {
                var chain = left[0];
                left.RemoveAt(0);
                for (bool grown = true; grown && chain[0].DistanceTo(chain[chain.Count - 1]) > tolerance;)
                {
                    grown = false;
                    foreach (var next in left)
                    {
                        var end = chain[chain.Count - 1];
                        if (next[next.Count - 1].DistanceTo(end) <= tolerance) next.Reverse();
                        if (next[0].DistanceTo(end) <= tolerance) chain.AddRange(next.Skip(1));
                        else
                        {
                            var start = chain[0];
                            if (next[0].DistanceTo(start) <= tolerance) next.Reverse();
                            if (next[next.Count - 1].DistanceTo(start) > tolerance) continue;
                            chain.InsertRange(0, next.Take(next.Count - 1));
                        }
                        left.Remove(next);
                        grown = true;
                        break;
                    }
                }
                if (chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tolerance) chain[chain.Count - 1] = chain[0];
                joined.Add(new PolylineCurve(chain));
            }
            return joined.ToArray();
        }

        public override GeometryBase Duplicate() => new PolylineCurve(Points);
        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Points.Count; i++) Points[i] = xform.Apply(Points[i]);
            return true;
        }
        internal override IEnumerable<Point3d> Vertices() => Points;
        public override string ToString() =>
            string.Format("Curve ({0}, length {1}: {2})", IsClosed ? "closed" : "open", Math.Round(GetLength(), 6), string.Join(" ", Points));
    }

    public class PolylineCurve : Curve { public PolylineCurve(IEnumerable<Point3d> points) : base(points) { } }
    public class NurbsCurve : Curve { public NurbsCurve(IEnumerable<Point3d> points) : base(points) { } }
}
