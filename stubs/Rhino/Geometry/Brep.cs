// Stand-in for the host: RhinoCommon's surfaces and breps, all flat-faced. A surface is a grid of
// points; a brep is a list of faces, each a polygon (outer loop, then holes) on its own untrimmed
// surface, and its edges are the loops' segments matched between faces. Written from the
// plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public enum BlendType { Chamfer = 0, Fillet = 1, Blend = 2 }
    public enum RailType { DistanceFromEdge = 0, RollingBall = 1, DistanceBetweenRails = 2 }

    public struct ComponentIndex
    {
        public int Index;
        public ComponentIndex(int index) { Index = index; }
    }

    public class Surface : GeometryBase
    {
        /// <summary>The points, row by row: Grid[u][v].</summary>
        internal List<List<Point3d>> Grid;
        internal Surface(List<List<Point3d>> grid) { Grid = grid; }

        public override ObjectType ObjectType => ObjectType.Surface;
        public override bool HasBrepForm => true;
        public static Surface CreateExtrusion(Curve profileCurve, Vector3d direction) => throw new NotImplementedException();
        public static Surface CreateExtrusionToPoint(Curve profileCurve, Point3d apexPoint) => throw new NotImplementedException();
        public Brep ToBrep() => throw new NotImplementedException();
        public bool TryGetPlane(out Plane plane, double tolerance) => throw new NotImplementedException();

        public override GeometryBase Duplicate() => new Surface(Grid.Select(row => row.ToList()).ToList());
        public override bool Transform(Transform xform)
        {
            foreach (var row in Grid)
                for (int i = 0; i < row.Count; i++) row[i] = xform.Apply(row[i]);
            return true;
        }
        internal override IEnumerable<Point3d> Vertices() => Grid.SelectMany(row => row);
        public override string ToString() => string.Format("Surface ({0} by {1} points, box {2})", Grid.Count, Grid[0].Count, GetBoundingBox(true));
    }

    public partial class Brep : GeometryBase
    {
        internal readonly List<BrepFace> FaceList = new List<BrepFace>();

        public Brep() { }
        internal Brep(IEnumerable<BrepFace> faces) { foreach (var f in faces) AddFace(f.Polygons, f.Surface); }

        internal BrepFace AddFace(IEnumerable<Polyline> polygons, Surface surface)
        {
            var face = new BrepFace(this, polygons.Select(p => new Polyline(p)).ToList(), surface);
            FaceList.Add(face);
            return face;
        }

        public override ObjectType ObjectType => ObjectType.Brep;
        public override bool HasBrepForm => true;
        public BrepFaceList Faces => new BrepFaceList(this);
        public BrepEdgeList Edges => new BrepEdgeList(BuildEdges());

        /// <summary>Every edge used by two loops.</summary>
        public bool IsSolid => FaceList.Count > 0 && Edges.All(e => e.TrimCount == 2);
        /// <summary>One face with no holes whose loop is its surface's boundary.</summary>
        public bool IsSurface => FaceList.Count == 1 && FaceList[0].Polygons.Count == 1 && FaceList[0].FillsSurface();

        public static Brep CreateFromBox(BoundingBox box)
        {
            Point3d a = box.Min, b = box.Max;
            Point3d P(double x, double y, double z) => new Point3d(x, y, z);
            var quads = new[]
            {
                new[] { P(a.X, a.Y, a.Z), P(a.X, b.Y, a.Z), P(b.X, b.Y, a.Z), P(b.X, a.Y, a.Z) },
                new[] { P(a.X, a.Y, b.Z), P(b.X, a.Y, b.Z), P(b.X, b.Y, b.Z), P(a.X, b.Y, b.Z) },
                new[] { P(a.X, a.Y, a.Z), P(b.X, a.Y, a.Z), P(b.X, a.Y, b.Z), P(a.X, a.Y, b.Z) },
                new[] { P(b.X, a.Y, a.Z), P(b.X, b.Y, a.Z), P(b.X, b.Y, b.Z), P(b.X, a.Y, b.Z) },
                new[] { P(b.X, b.Y, a.Z), P(a.X, b.Y, a.Z), P(a.X, b.Y, b.Z), P(b.X, b.Y, b.Z) },
                new[] { P(a.X, b.Y, a.Z), P(a.X, a.Y, a.Z), P(a.X, a.Y, b.Z), P(a.X, b.Y, b.Z) },
            };
            var brep = new Brep();
            foreach (var q in quads) brep.AddFace(new[] { Closed(q) }, QuadSurface(q));
            return brep;
        }

        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance) => throw new NotImplementedException();
        public static Brep TryConvertBrep(GeometryBase geometry) => throw new NotImplementedException();
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance) => throw new NotImplementedException();
        public Brep[] Trim(Plane cuttingPlane, double tolerance) => throw new NotImplementedException();
        public Brep CapPlanarHoles(double tolerance) => throw new NotImplementedException();
        public static Brep[] CreateFilletEdges(Brep brep, IEnumerable<int> edgeIndices, IEnumerable<double> startRadii, IEnumerable<double> endRadii,
            BlendType blendType, RailType railType, double tolerance) => throw new NotImplementedException();
        public static Brep[] CreateOffsetBrep(Brep brep, double distance, bool solid, bool extend, double tolerance, out Brep[] outBlends, out Brep[] outWalls) => throw new NotImplementedException();

        public Brep DuplicateBrep() => new Brep(FaceList);
        public override GeometryBase Duplicate() => DuplicateBrep();
        public override bool Transform(Transform xform)
        {
            foreach (var face in FaceList)
            {
                foreach (var polygon in face.Polygons)
                    for (int i = 0; i < polygon.Count; i++) polygon[i] = xform.Apply(polygon[i]);
                face.Surface.Transform(xform);
            }
            return true;
        }
        internal override IEnumerable<Point3d> Vertices() => FaceList.SelectMany(f => f.Polygons.SelectMany(p => p));
        public override string ToString() =>
            string.Format("Brep ({0} face{1}, {2}, box {3})", FaceList.Count, FaceList.Count == 1 ? "" : "s", IsSolid ? "closed solid" : "open", GetBoundingBox(true));

        /// <summary>A closed polyline through the points.</summary>
        internal static Polyline Closed(IEnumerable<Point3d> points)
        {
            var polyline = new Polyline(points);
            if (!polyline.IsClosed) polyline.Add(polyline[0]);
            return polyline;
        }

        /// <summary>The part of a closed polygon behind the plane (against its normal), points
        /// within the tolerance of the plane counting as behind; null when less than a triangle is left.</summary>
        internal static Polyline ClipBehind(Polyline polygon, Plane plane, double tolerance)
        {
            var kept = new List<Point3d>();
            for (int i = 0; i < polygon.Count - 1; i++)
            {
                Point3d a = polygon[i], b = polygon[i + 1];
                double da = plane.DistanceTo(a), db = plane.DistanceTo(b);
                if (da <= tolerance) kept.Add(a);
                if ((da < -tolerance && db > tolerance) || (da > tolerance && db < -tolerance)) kept.Add(a + (b - a) * (da / (da - db)));
            }
            return kept.Count < 3 ? null : Closed(kept);
        }

        /// <summary>The 2 by 2 surface on a quad's corners, in loop order.</summary>
        internal static Surface QuadSurface(IList<Point3d> q) =>
            new Surface(new List<List<Point3d>> { new List<Point3d> { q[0], q[3] }, new List<Point3d> { q[1], q[2] } });

        /// <summary>The loops' segments, matched between loops by their end points.</summary>
        List<BrepEdge> BuildEdges()
        {
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var edges = new List<BrepEdge>();
            for (int f = 0; f < FaceList.Count; f++)
                foreach (var polygon in FaceList[f].Polygons)
                    for (int i = 0; i < polygon.Count - 1; i++)
                    {
                        Point3d a = polygon[i], b = polygon[i + 1];
                        if (a.DistanceTo(b) <= tolerance) continue;
                        var edge = edges.FirstOrDefault(e => (e.Start.DistanceTo(a) <= tolerance && e.End.DistanceTo(b) <= tolerance)
                            || (e.Start.DistanceTo(b) <= tolerance && e.End.DistanceTo(a) <= tolerance));
                        if (edge == null) edges.Add(edge = new BrepEdge(a, b));
                        edge.Faces.Add(f);
                    }
            return edges;
        }
    }

    public class BrepFace
    {
        public enum ShrinkDisableSide { DoNotDisable = 0 }

        readonly Brep brep;
        /// <summary>Closed polygons: the outer loop first, then the holes.</summary>
        internal List<Polyline> Polygons;
        internal Surface Surface;
        internal BrepFace(Brep brep, List<Polyline> polygons, Surface surface) { this.brep = brep; Polygons = polygons; Surface = surface; }

        public IEnumerable<BrepLoop> Loops => Polygons.Select((p, i) => new BrepLoop(this, i)).ToList();
        public BrepLoop OuterLoop => Loops.First();
        public Surface UnderlyingSurface() => Surface;
        public bool ShrinkFace(ShrinkDisableSide disableSide) => throw new NotImplementedException();
        /// <summary>Whether the outer loop runs along the surface's boundary.</summary>
        internal bool FillsSurface() => throw new NotImplementedException();
    }

    public class BrepLoop
    {
        readonly BrepFace face;
        readonly int index;
        internal BrepLoop(BrepFace face, int index) { this.face = face; this.index = index; }
        public Curve To3dCurve() => new PolylineCurve(face.Polygons[index]);
        public override bool Equals(object obj) => obj is BrepLoop l && l.face == face && l.index == index;
        public override int GetHashCode() => index;
    }

    public class BrepEdge
    {
        internal Point3d Start, End;
        internal readonly List<int> Faces = new List<int>();
        internal BrepEdge(Point3d start, Point3d end) { Start = start; End = end; }
        public int TrimCount => Faces.Count;
        public Point3d PointAtStart => Start;
        public int[] AdjacentFaces() => Faces.Distinct().ToArray();
        public Curve DuplicateCurve() => new NurbsCurve(new[] { Start, End });
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        readonly Brep brep;
        internal BrepFaceList(Brep brep) { this.brep = brep; }
        public int Count => brep.FaceList.Count;
        public BrepFace this[int index] => brep.FaceList[index];
        /// <summary>Faces are flat already, so there is nothing to split.</summary>
        public bool SplitKinkyFaces() => true;
        public IEnumerator<BrepFace> GetEnumerator() => brep.FaceList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        readonly List<BrepEdge> edges;
        internal BrepEdgeList(List<BrepEdge> edges) { this.edges = edges; }
        public int Count => edges.Count;
        public BrepEdge this[int index] => edges[index];
        public IEnumerator<BrepEdge> GetEnumerator() => edges.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
