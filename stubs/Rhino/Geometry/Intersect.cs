// Stand-in for the host: RhinoCommon's intersections, on the stand-in's flat geometry. Written
// from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public double ParameterA;
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        readonly List<IntersectionEvent> events;
        internal CurveIntersections(List<IntersectionEvent> events) { this.events = events; }
        public int Count => events.Count;
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class Intersection
    {
        /// <summary>The point where the three planes meet; false when they do not meet at one point.</summary>
        public static bool PlanePlanePlane(Plane planeA, Plane planeB, Plane planeC, out Point3d intersectionPoint)
        {
            Vector3d a = planeA.ZAxis, b = planeB.ZAxis, c = planeC.ZAxis;
            double det = a * Vector3d.CrossProduct(b, c);
            intersectionPoint = Point3d.Unset;
            if (Math.Abs(det) < 1e-12) return false;
            var sum = Vector3d.CrossProduct(b, c) * (a * (planeA.Origin - Point3d.Origin)) + Vector3d.CrossProduct(c, a) * (b * (planeB.Origin - Point3d.Origin))
                + Vector3d.CrossProduct(a, b) * (c * (planeC.Origin - Point3d.Origin));
            intersectionPoint = Point3d.Origin + sum / det;
            return true;
        }

        /// <summary>The parameter where the infinite line meets the plane; false when parallel.</summary>
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            double along = line.Direction.Unit() * plane.ZAxis;
            lineParameter = 0;
            if (Math.Abs(along) < 1e-12) return false;
            lineParameter = -plane.DistanceTo(line.From) / (line.Direction * plane.ZAxis);
            return true;
        }

        /// <summary>One event per crossing of the polyline: each vertex on the plane (within the
        /// tolerance) once, and each segment whose ends lie on opposite sides.</summary>
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            var points = curve.Points;
            var events = new List<IntersectionEvent>();
            int last = curve.IsClosed ? points.Count - 2 : points.Count - 1;
            for (int i = 0; i <= last; i++)
            {
                double d0 = plane.DistanceTo(points[i]);
                if (Math.Abs(d0) <= tolerance) events.Add(new IntersectionEvent { ParameterA = i });
                if (i == points.Count - 1) break;
                double d1 = plane.DistanceTo(points[i + 1]);
                if (Math.Abs(d0) > tolerance && Math.Abs(d1) > tolerance && d0 * d1 < 0)
                {
                    double t = i + d0 / (d0 - d1);
                    events.Add(new IntersectionEvent { ParameterA = t });
                }
            }
            return new CurveIntersections(events);
        }
    }
}
