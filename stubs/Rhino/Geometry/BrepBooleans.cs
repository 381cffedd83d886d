// Stand-in for the host: RhinoCommon's solid booleans, inside test and closest point, on the
// stand-in's flat-faced breps. Written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn) => throw new NotImplementedException();
        public Point3d ClosestPoint(Point3d testPoint) => throw new NotImplementedException();
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal) => throw new NotImplementedException();
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) => throw new NotImplementedException();
        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance) => throw new NotImplementedException();
        public static Brep[] CreateBooleanIntersection(IEnumerable<Brep> firstBreps, IEnumerable<Brep> secondBreps, double tolerance) => throw new NotImplementedException();
    }
}
