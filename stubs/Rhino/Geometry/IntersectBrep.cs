// Stand-in for the host: RhinoCommon's curve-brep and brep-brep intersections, on the stand-in's
// flat-faced breps. Written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, double angleTolerance, out double[] t) => throw new NotImplementedException();
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints) => throw new NotImplementedException();
    }
}
