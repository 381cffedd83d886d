// Stand-in for the host: RhinoCommon's solid booleans, inside test and closest point, on the
// stand-in's flat-faced breps. Written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        /// <summary>A skew direction, so test rays miss the edges of the breps made here.</summary>
        static readonly Vector3d Ray = new Vector3d(0.5377, 0.3119, 0.7832);

        /// <summary>Ray parity over the faces of a solid; a point within the tolerance of a face is
        /// inside unless strictly inside is asked. Never inside an open brep.</summary>
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (!IsSolid) return false;
            int hits = 0;
            foreach (var face in FaceList)
            {
                var plane = PlaneOf(face);
                double distance = plane.DistanceTo(point);
                if (Math.Abs(distance) <= tolerance && Contains(face, point)) return !strictlyIn;
                double along = Ray * plane.Normal;
                if (Math.Abs(along) < 1e-12 || -distance / along <= 0) continue;
                if (Contains(face, point + Ray * (-distance / along))) hits++;
            }
            return hits % 2 == 1;
        }

        public Point3d ClosestPoint(Point3d testPoint) =>
            ClosestPoint(testPoint, out Point3d point, out _, out _, out _, 0, out _) ? point : Point3d.Unset;

        /// <summary>The nearest point over the faces, with that face's index, plane parameters and
        /// outward normal. The maximum distance is not used: the callers pass 0, no limit.</summary>
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            closestPoint = Point3d.Unset;
            ci = new ComponentIndex(-1);
            s = t = 0;
            normal = Vector3d.Unset;
            for (int f = 0; f < FaceList.Count; f++)
            {
                var face = FaceList[f];
                var plane = PlaneOf(face);
                var point = plane.ClosestPoint(testPoint);
                if (!Contains(face, point))
                    point = face.Polygons.SelectMany(p => p.Zip(p.Skip(1), (a, b) => ClosestOnSegment(testPoint, a, b)))
                        .OrderBy(p => p.DistanceTo(testPoint)).First();
                if (ci.Index >= 0 && point.DistanceTo(testPoint) >= closestPoint.DistanceTo(testPoint)) continue;
                closestPoint = point;
                ci = new ComponentIndex(f);
                plane.ClosestParameter(point, out s, out t);
                normal = plane.Normal;
            }
            return ci.Index >= 0;
        }

        /// <summary>Repeatedly unions crossing pairs; an empty array when no pair crosses.</summary>
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance)
        {
            var list = breps.ToList();
            bool merged = false;
            for (int i = 0; i < list.Count; i++)
                for (int j = i + 1; j < list.Count; j++)
                {
                    var union = Boolean(list[i], list[j], tolerance, (front, back) => !front, (front, back) => !front && !back, false);
                    if (union.Length == 0) continue;
                    list.RemoveAt(j);
                    list.RemoveAt(i);
                    list.InsertRange(i, union);
                    merged = true;
                    j = i;
                }
            return merged ? list.ToArray() : new Brep[0];
        }

        /// <summary>The first brep's pieces outside the second, and the second's inside the first, reversed.</summary>
        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance) =>
            Boolean(firstBrep, secondBrep, tolerance, (front, back) => !back, (front, back) => front && back, true);

        /// <summary>Each pair of a first and a second brep: the pieces of each inside the other.</summary>
        public static Brep[] CreateBooleanIntersection(IEnumerable<Brep> firstBreps, IEnumerable<Brep> secondBreps, double tolerance) =>
            firstBreps.SelectMany(a => secondBreps.SelectMany(b => Boolean(a, b, tolerance, (front, back) => back, (front, back) => front && back, false))).ToArray();

        /// <summary>Splits each solid's faces by the other's face planes and keeps a piece by whether
        /// the points just in front of and behind its centre lie inside the other solid (so faces
        /// lying on the other's faces are kept once or dropped by their direction); the kept pieces,
        /// one brep per connected set, or one brep when a solid holds the other. An empty array when
        /// the two neither cross nor nest. Holes of faces are not kept.</summary>
        static Brep[] Boolean(Brep a, Brep b, double tolerance, Func<bool, bool, bool> keepA, Func<bool, bool, bool> keepB, bool reverseB)
        {
            Intersect.Intersection.BrepBrep(a, b, tolerance, out Curve[] crossings, out _);
            bool nested = crossings.Length == 0 && (a.IsPointInside(b.FaceList[0].Polygons[0][0], tolerance, true) || b.IsPointInside(a.FaceList[0].Polygons[0][0], tolerance, true));
            if (crossings.Length == 0 && !nested) return new Brep[0];
            var pieces = Kept(a, b, !nested, tolerance, keepA, false).Concat(Kept(b, a, !nested, tolerance, keepB, reverseB)).ToList();
            var group = Enumerable.Range(0, pieces.Count).ToList();
            int Root(int i) => group[i] == i ? i : Root(group[i]);
            for (int i = 0; i < pieces.Count; i++)
                for (int j = i + 1; j < pieces.Count; j++)
                    if (nested || SharesSegment(pieces[i].Item1, pieces[j].Item1, tolerance)) group[Root(j)] = Root(i);
            return Enumerable.Range(0, pieces.Count).GroupBy(Root).Select(g =>
            {
                var brep = new Brep();
                foreach (int i in g) brep.AddFace(new[] { pieces[i].Item1 }, pieces[i].Item2);
                return brep;
            }).ToArray();
        }

        /// <summary>The pieces of the brep's faces, split by the other's face planes when asked, that the rule keeps.</summary>
        static IEnumerable<Tuple<Polyline, Surface>> Kept(Brep brep, Brep other, bool split, double tolerance, Func<bool, bool, bool> keep, bool reverse)
        {
            var planes = split ? other.FaceList.Select(PlaneOf).ToList() : new List<Plane>();
            foreach (var face in brep.FaceList)
            {
                var pieces = new List<Polyline> { face.Polygons[0] };
                foreach (var plane in planes)
                {
                    var flipped = new Plane(plane.Origin, -plane.Normal);
                    pieces = pieces.SelectMany(p => p.Any(v => plane.DistanceTo(v) > tolerance) && p.Any(v => plane.DistanceTo(v) < -tolerance)
                        ? new[] { ClipBehind(p, plane, tolerance), ClipBehind(p, flipped, tolerance) }.Where(q => q != null)
                        : new[] { p }).ToList();
                }
                var step = PlaneOf(face).Normal * (10 * tolerance);
                foreach (var piece in pieces)
                {
                    var centre = piece.Skip(1).Aggregate(Point3d.Origin, (sum, v) => sum + v) / (piece.Count - 1);
                    if (!keep(other.IsPointInside(centre + step, tolerance, true), other.IsPointInside(centre - step, tolerance, true))) continue;
                    var polygon = new Polyline(piece);
                    if (reverse) polygon.Reverse();
                    yield return Tuple.Create(polygon, (Surface)face.Surface.Duplicate());
                }
            }
        }

        static bool SharesSegment(Polyline p, Polyline q, double tolerance) =>
            Enumerable.Range(0, p.Count - 1).Any(i => Enumerable.Range(0, q.Count - 1).Any(j =>
                Same(new Line(p[i], p[i + 1]), new Line(q[j], q[j + 1]), tolerance) != 0));

        /// <summary>The plane of a face's outer loop; its normal points outward on a solid.</summary>
        internal static Plane PlaneOf(BrepFace face) => Curve.FitPlane(face.Polygons[0]);

        /// <summary>Whether a point in the face's plane lies on the face: parity over all its loops.</summary>
        internal static bool Contains(BrepFace face, Point3d point) =>
            face.Polygons.Count(polygon => Inside(polygon, point, double.PositiveInfinity)) % 2 == 1;

        static Point3d ClosestOnSegment(Point3d point, Point3d a, Point3d b)
        {
            var span = b - a;
            double t = span.SquareLength == 0 ? 0 : Math.Max(0, Math.Min(1, (point - a) * span / span.SquareLength));
            return a + span * t;
        }
    }
}
