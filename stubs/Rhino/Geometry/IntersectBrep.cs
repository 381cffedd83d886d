// Stand-in for the host: RhinoCommon's curve-brep and brep-brep intersections, on the stand-in's
// flat-faced breps. Written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        /// <summary>The curve parameters where its segments cross the brep's faces.</summary>
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, double angleTolerance, out double[] t)
        {
            var found = new List<double>();
            var points = curve.Points;
            for (int i = 0; i < points.Count - 1; i++)
                foreach (var face in brep.FaceList)
                {
                    var plane = Brep.PlaneOf(face);
                    double da = plane.DistanceTo(points[i]), db = plane.DistanceTo(points[i + 1]);
                    if ((da > 0) == (db > 0)) continue;
                    double s = da / (da - db);
                    if (Brep.Contains(face, points[i] + (points[i + 1] - points[i]) * s)) found.Add(i + s);
                }
            t = found.OrderBy(x => x).ToArray();
            return true;
        }

        /// <summary>The segments where pairs of faces overlap (each face taken as convex), and the
        /// points where they only touch.</summary>
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            var curves = new List<Curve>();
            var points = new List<Point3d>();
            foreach (var fa in brepA.FaceList)
                foreach (var fb in brepB.FaceList)
                {
                    Plane pa = Brep.PlaneOf(fa), pb = Brep.PlaneOf(fb);
                    var direction = Vector3d.CrossProduct(pa.Normal, pb.Normal);
                    if (direction.Length < 1e-9) continue;
                    direction.Unitize();
                    // A point of both planes: on the line in plane A across the direction, where it meets plane B.
                    var across = Vector3d.CrossProduct(direction, pa.Normal);
                    var start = pa.Origin + across * (-pb.DistanceTo(pa.Origin) / (across * pb.Normal));
                    double t0 = double.MinValue, t1 = double.MaxValue;
                    foreach (var face in new[] { fa, fb })
                    {
                        var polygon = face.Polygons[0];
                        var normal = Brep.PlaneOf(face).Normal;
                        for (int i = 0; i < polygon.Count - 1; i++)
                        {
                            var inward = Vector3d.CrossProduct(normal, polygon[i + 1] - polygon[i]);
                            if (!inward.Unitize()) continue;
                            double offset = (start - polygon[i]) * inward + tolerance, rate = direction * inward;
                            if (Math.Abs(rate) < 1e-12) { if (offset < 0) t1 = double.MinValue; }
                            else if (rate > 0) t0 = Math.Max(t0, -offset / rate);
                            else t1 = Math.Min(t1, -offset / rate);
                        }
                    }
                    if (t1 - t0 > 2 * tolerance) curves.Add(new Line(start + direction * (t0 + tolerance), start + direction * (t1 - tolerance)).ToNurbsCurve());
                    else if (t1 >= t0) points.Add(start + direction * ((t0 + t1) / 2));
                }
            intersectionCurves = curves.ToArray();
            intersectionPoints = points.ToArray();
            return true;
        }
    }
}
