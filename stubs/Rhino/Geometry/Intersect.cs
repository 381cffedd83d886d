// Stand-in for the host: RhinoCommon's intersections, on the stand-in's flat geometry. Written
// from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public Point3d PointA;
        public double ParameterA;
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        readonly List<IntersectionEvent> events;
        internal CurveIntersections(List<IntersectionEvent> events) { this.events = events; }
        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class Intersection
    {
        public static bool PlanePlanePlane(Plane planeA, Plane planeB, Plane planeC, out Point3d intersectionPoint) => throw new NotImplementedException();
        public static bool LinePlane(Line line, Plane plane, out double lineParameter) => throw new NotImplementedException();
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance) => throw new NotImplementedException();
    }
}
