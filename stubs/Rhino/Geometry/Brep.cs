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
        /// <summary>The curve's points, each with its translate.</summary>
        public static Surface CreateExtrusion(Curve profileCurve, Vector3d direction) =>
            new Surface(profileCurve.Points.Select(p => new List<Point3d> { p, p + direction }).ToList());
        /// <summary>The curve's points, each with the apex.</summary>
        public static Surface CreateExtrusionToPoint(Curve profileCurve, Point3d apexPoint) =>
            new Surface(profileCurve.Points.Select(p => new List<Point3d> { p, apexPoint }).ToList());

        /// <summary>One face per grid cell, its loop running as the grid's rows and columns do.</summary>
        public Brep ToBrep()
        {
            var brep = new Brep();
            for (int u = 0; u < Grid.Count - 1; u++)
                for (int v = 0; v < Grid[u].Count - 1; v++)
                {
                    var q = new[] { Grid[u][v], Grid[u + 1][v], Grid[u + 1][v + 1], Grid[u][v + 1] };
                    brep.AddFace(new[] { Brep.Closed(q) }, Brep.QuadSurface(q));
                }
            return brep;
        }

        /// <summary>A plane fitted through the points; true when every point is within the tolerance.</summary>
        public bool TryGetPlane(out Plane plane, double tolerance) => new PolylineCurve(Boundary()).TryGetPlane(out plane, tolerance);

        /// <summary>The grid's edge points in loop order (along the first row, up the last column, back
        /// and down), not closed.</summary>
        internal Polyline Boundary()
        {
            int n = Grid.Count - 1, m = Grid[0].Count - 1;
            var ring = new Polyline();
            for (int u = 0; u < n; u++) ring.Add(Grid[u][0]);
            for (int v = 0; v < m; v++) ring.Add(Grid[n][v]);
            for (int u = n; u > 0; u--) ring.Add(Grid[u][m]);
            for (int v = m; v > 0; v--) ring.Add(Grid[0][v]);
            return ring;
        }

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

        internal void AddFace(IEnumerable<Polyline> polygons, Surface surface) =>
            FaceList.Add(new BrepFace(polygons.Select(p => new Polyline(p)).ToList(), (Surface)surface.Duplicate()));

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

        /// <summary>One flat face per closed planar curve that lies inside no other (or inside an even
        /// number of others); a curve inside it one level deeper is a hole, turned to run against it.
        /// The face's surface is the outer loop's bounding rectangle in its plane.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var loops = inputLoops.Where(c => c.IsClosed && c.TryGetPlane(out _, tolerance)).Select(c => new Polyline(c.Points)).ToList();
            int Depth(Polyline loop) => loops.Count(other => other != loop && Inside(other, loop[0], tolerance));
            var breps = new List<Brep>();
            foreach (var outer in loops.Where(loop => Depth(loop) % 2 == 0))
            {
                var holes = loops.Where(h => Depth(h) == Depth(outer) + 1 && Inside(outer, h[0], tolerance)).ToList();
                foreach (var hole in holes.Where(h => AreaVector(h) * AreaVector(outer) > 0)) hole.Reverse();
                var brep = new Brep();
                brep.AddFace(new[] { outer }.Concat(holes), Rectangle(Curve.FitPlane(outer), outer));
                breps.Add(brep);
            }
            return breps.ToArray();
        }

        public static Brep TryConvertBrep(GeometryBase geometry) => geometry is Surface surface ? surface.ToBrep() : (geometry as Brep)?.DuplicateBrep();

        /// <summary>Breps that share an edge become one, its faces turned to agree with each other
        /// (outward when it is closed).</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var joined = brepsToJoin.Select(b => b.DuplicateBrep()).ToList();
            for (int i = 0; i < joined.Count; i++)
                for (int j = i + 1; j < joined.Count; j++)
                    if (joined[i].FaceList.Any(f => joined[j].FaceList.Any(g => Sense(f, g, tolerance) != 0)))
                    {
                        foreach (var face in joined[j].FaceList) joined[i].AddFace(face.Polygons, face.Surface);
                        joined.RemoveAt(j);
                        j = i;
                    }
            foreach (var brep in joined) brep.Orient(tolerance);
            return joined.ToArray();
        }

        /// <summary>The part behind the plane (against its normal), faces clipped by the plane, open,
        /// one brep per connected piece; empty when the plane does not cross the brep.</summary>
        public Brep[] Trim(Plane cuttingPlane, double tolerance)
        {
            var distances = Vertices().Select(p => cuttingPlane.DistanceTo(p)).ToList();
            if (distances.Max() <= tolerance || distances.Min() >= -tolerance) return new Brep[0];
            var pieces = new List<Brep>();
            foreach (var face in FaceList)
            {
                var loops = face.Polygons.Select(p => ClipBehind(p, cuttingPlane, tolerance)).ToList();
                if (loops[0] == null) continue;
                var piece = new Brep();
                piece.AddFace(loops.Where(l => l != null), face.Surface);
                pieces.Add(piece);
            }
            return JoinBreps(pieces, tolerance);
        }

        /// <summary>Each closed planar chain of naked edges becomes a face running against them; null
        /// when nothing was capped.</summary>
        public Brep CapPlanarHoles(double tolerance)
        {
            var chains = Curve.JoinCurves(Edges.Where(e => e.TrimCount == 1).Select(e => e.DuplicateCurve()));
            foreach (var chain in chains) chain.Reverse();
            var caps = CreatePlanarBreps(chains, tolerance);
            return caps.Length == 0 ? null : new Brep(FaceList.Concat(caps.SelectMany(c => c.FaceList)));
        }

        /// <summary>A chamfer: each edge is cut off by the plane through the points at its start radius on
        /// its two faces at its start and the point between the faces at its end radius at its end, and
        /// the cut is capped. Blend and rail types are not modelled.</summary>
        public static Brep[] CreateFilletEdges(Brep brep, IEnumerable<int> edgeIndices, IEnumerable<double> startRadii, IEnumerable<double> endRadii,
            BlendType blendType, RailType railType, double tolerance)
        {
            var edges = brep.Edges;
            List<double> starts = startRadii.ToList(), ends = endRadii.ToList();
            var planes = edgeIndices.Select((index, k) => ChamferPlane(brep, edges[index], starts[k], ends[k])).ToList();
            foreach (var plane in planes)
            {
                var cut = brep.Trim(plane, tolerance);
                if (cut.Length > 0) brep = cut[0].CapPlanarHoles(tolerance) ?? cut[0];
            }
            return new[] { brep };
        }

        static Plane ChamferPlane(Brep brep, BrepEdge edge, double startRadius, double endRadius)
        {
            var faces = edge.AdjacentFaces();
            Vector3d along = edge.End - edge.Start, n1 = brep.FaceList[faces[0]].Normal, n2 = brep.FaceList[faces[1]].Normal;
            Vector3d d1 = Vector3d.CrossProduct(n1, along).Unit(), d2 = Vector3d.CrossProduct(n2, along).Unit();
            if (d1 * n2 > 0) d1 = -d1;
            if (d2 * n1 > 0) d2 = -d2;
            Point3d a = edge.Start + d1 * startRadius, b = edge.Start + d2 * startRadius, c = edge.End + (d1 + d2) * (endRadius / 2);
            var plane = new Plane(a, b - a, c - a);
            if (plane.DistanceTo(edge.Start) < 0) plane.Flip();
            return plane;
        }

        /// <summary>Each face moved along its normal by the distance; with solid, the original faces
        /// reversed and walls on the naked edges close it.</summary>
        public static Brep[] CreateOffsetBrep(Brep brep, double distance, bool solid, bool extend, double tolerance, out Brep[] outBlends, out Brep[] outWalls)
        {
            outBlends = outWalls = new Brep[0];
            var shell = brep.DuplicateBrep();
            foreach (var face in shell.FaceList) face.Transform(Geometry.Transform.Translation(face.Normal * distance));
            if (!solid) return new[] { shell };
            var back = brep.DuplicateBrep();
            foreach (var face in back.FaceList) face.Reverse();
            var walls = brep.Edges.Where(e => e.TrimCount == 1)
                .Select(e => Surface.CreateExtrusion(e.DuplicateCurve(), brep.FaceList[e.Faces[0]].Normal * distance).ToBrep());
            return JoinBreps(walls.Append(shell).Append(back), tolerance);
        }

        public Brep DuplicateBrep() => new Brep(FaceList);
        public override GeometryBase Duplicate() => DuplicateBrep();
        public override bool Transform(Transform xform)
        {
            foreach (var face in FaceList) face.Transform(xform);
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

        /// <summary>Half the sum of the closed loop's vertex cross products: its normal times its area.</summary>
        internal static Vector3d AreaVector(Polyline loop)
        {
            var sum = Vector3d.Zero;
            for (int i = 0; i < loop.Count - 1; i++) sum += Vector3d.CrossProduct(loop[i] - Point3d.Origin, loop[i + 1] - Point3d.Origin);
            return sum / 2;
        }

        /// <summary>Whether the point lies in the closed polygon's plane and inside it (ray parity).</summary>
        internal static bool Inside(Polyline polygon, Point3d point, double tolerance)
        {
            var plane = Curve.FitPlane(polygon);
            if (Math.Abs(plane.DistanceTo(point)) > tolerance) return false;
            plane.ClosestParameter(point, out double x, out double y);
            bool inside = false;
            for (int i = 0; i < polygon.Count - 1; i++)
            {
                plane.ClosestParameter(polygon[i], out double ax, out double ay);
                plane.ClosestParameter(polygon[i + 1], out double bx, out double by);
                if ((ay > y) != (by > y) && x < ax + (y - ay) * (bx - ax) / (by - ay)) inside = !inside;
            }
            return inside;
        }

        /// <summary>The surface on the loop's bounding rectangle in the plane, its normal the plane's.</summary>
        internal static Surface Rectangle(Plane plane, Polyline loop)
        {
            var box = new Box(plane, new PolylineCurve(loop));
            return QuadSurface(new[] { box.PointAt(0, 0, 0), box.PointAt(1, 0, 0), box.PointAt(1, 1, 0), box.PointAt(0, 1, 0) });
        }

        /// <summary>1 when two segments join the same points the same way, -1 the other way, else 0.</summary>
        static int Same(Line a, Line b, double tolerance) =>
            a.From.DistanceTo(b.From) <= tolerance && a.To.DistanceTo(b.To) <= tolerance ? 1
            : a.From.DistanceTo(b.To) <= tolerance && a.To.DistanceTo(b.From) <= tolerance ? -1 : 0;

        /// <summary>1 when two faces run the same way along an edge they share, -1 the other way, 0 when
        /// they share none.</summary>
        static int Sense(BrepFace f, BrepFace g, double tolerance) =>
            f.Segments(tolerance).SelectMany(a => g.Segments(tolerance).Select(b => Same(a, b, tolerance))).FirstOrDefault(s => s != 0);

        /// <summary>Turns the faces to agree with their neighbours, starting from the first face, and a
        /// closed brep outward (positive volume).</summary>
        void Orient(double tolerance)
        {
            var done = FaceList.Take(1).ToList();
            for (int k = 0; k < done.Count; k++)
                foreach (var face in FaceList.Except(done).ToList())
                {
                    int sense = Sense(done[k], face, tolerance);
                    if (sense > 0) face.Reverse();
                    if (sense != 0) done.Add(face);
                }
            if (IsSolid && FaceList.Sum(f => f.Polygons.Sum(p => (p[0] - Point3d.Origin) * AreaVector(p))) < 0)
                foreach (var face in FaceList) face.Reverse();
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
                foreach (var segment in FaceList[f].Segments(tolerance))
                {
                    var edge = edges.FirstOrDefault(e => Same(new Line(e.Start, e.End), segment, tolerance) != 0);
                    if (edge == null) edges.Add(edge = new BrepEdge(segment.From, segment.To));
                    edge.Faces.Add(f);
                }
            return edges;
        }
    }

    public class BrepFace
    {
        public enum ShrinkDisableSide { DoNotDisable = 0 }

        /// <summary>Closed polygons: the outer loop first, then the holes.</summary>
        internal List<Polyline> Polygons;
        internal Surface Surface;
        internal BrepFace(List<Polyline> polygons, Surface surface) { Polygons = polygons; Surface = surface; }

        List<BrepLoop> loops;
        /// <summary>The same loop objects on every call, as the host keeps them.</summary>
        public IEnumerable<BrepLoop> Loops => loops ?? (loops = Polygons.Select((p, i) => new BrepLoop(this, i)).ToList());
        public BrepLoop OuterLoop => Loops.First();
        public Surface UnderlyingSurface() => Surface;

        /// <summary>The surface shrinks to the outer loop's bounding rectangle in its own axes; true when it changed.</summary>
        public bool ShrinkFace(ShrinkDisableSide disableSide)
        {
            var grid = Surface.Grid;
            var shrunk = Brep.Rectangle(new Plane(grid[0][0], grid[1][0] - grid[0][0], grid[0][1] - grid[0][0]), Polygons[0]);
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            if (shrunk.Vertices().Zip(Surface.Vertices(), (a, b) => a.DistanceTo(b)).All(d => d <= tolerance)) return false;
            Surface = shrunk;
            return true;
        }

        /// <summary>Whether the outer loop covers the surface (their areas agree).</summary>
        internal bool FillsSurface()
        {
            var boundary = Brep.Closed(Surface.Boundary());
            return Math.Abs(Brep.AreaVector(Polygons[0]).Length - Brep.AreaVector(boundary).Length) <= RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * boundary.Length;
        }

        /// <summary>The outer loop's unit normal.</summary>
        internal Vector3d Normal => Brep.AreaVector(Polygons[0]).Unit();

        /// <summary>The loops' segments longer than the tolerance.</summary>
        internal IEnumerable<Line> Segments(double tolerance) =>
            Polygons.SelectMany(p => Enumerable.Range(0, p.Count - 1).Select(i => new Line(p[i], p[i + 1]))).Where(s => s.Length > tolerance);

        /// <summary>Turns the face over: loops reversed, surface rows and columns swapped.</summary>
        internal void Reverse()
        {
            foreach (var polygon in Polygons) polygon.Reverse();
            Surface = new Surface(Surface.Grid[0].Select((_, v) => Surface.Grid.Select(row => row[v]).ToList()).ToList());
        }

        internal void Transform(Transform xform)
        {
            foreach (var polygon in Polygons)
                for (int i = 0; i < polygon.Count; i++) polygon[i] = xform.Apply(polygon[i]);
            Surface.Transform(xform);
        }
    }

    public class BrepLoop
    {
        readonly BrepFace face;
        readonly int index;
        internal BrepLoop(BrepFace face, int index) { this.face = face; this.index = index; }
        public Curve To3dCurve() => new PolylineCurve(face.Polygons[index]);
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
