/*
 * Tests the curve, vector and plane components by solving them through TestHost with text inputs.
 * Their outputs are compared with exact points, vectors, flags and warning text. Points turns a
 * resulting curve into its vertex list, so start point and direction count as well as shape.
 * Several tests need a particular start point or winding, not just the same set of points.
 */
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace Sasquatch.Tests
{
    public class CurveTests
    {
        /// <summary>
        /// The square runs up the Y axis first, so it is clockwise when seen from +Z.
        /// </summary>
        const string ClockwiseSquare = "0,0,0 0,10,0 10,10,0 10,0,0 0,0,0";
        /// <summary>
        /// The first four entries give an origin and an outward normal for each side of the 10 unit
        /// square. The fifth, at x 20 facing +X, lies outside the square and must not change the
        /// hull.
        /// </summary>
        const string SquarePlanes = "0,0,0 -1,0,0|10,0,0 1,0,0|0,0,0 0,-1,0|0,10,0 0,1,0|20,0,0 1,0,0";

        /// <summary>
        /// The vertices come back in curve order with the closing point repeated, as the hull check
        /// that appends the first corner shows.
        /// </summary>
        static Polyline Points(object curve)
        {
            ((Curve)curve).TryGetPolyline(out var polyline);
            return polyline;
        }

        static Point3d P(double x, double y, double z) => new Point3d(x, y, z);

        [Fact]
        public void VectorsParallelGivesRelation()
        {
            // Opposite vectors give -1 and perpendicular vectors give 0; length does not matter,
            // since -2,0,0 still counts as opposite.
            Assert.Equal(new object[] { -1 }, TestHost.Solve("Are Vectors Parallel", "1,0,0", "-2,0,0").Out(0));
            Assert.Equal(new object[] { 0 }, TestHost.Solve("Are Vectors Parallel", "1,0,0", "0,1,0").Out(0));
        }

        [Fact]
        public void PlanesParallelIgnoresPosition()
        {
            // The two planes differ in origin and in normal length but share a direction, so they
            // give 1.
            Assert.Equal(new object[] { 1 }, TestHost.Solve("Are Planes Parallel", "0,0,0 0,0,1", "5,5,5 0,0,2").Out(0));
        }

        [Fact]
        public void CoPlanarNeedsTheSamePlane()
        {
            // The plane through 3,4,0 with a -Z normal is the z 0 plane flipped, which gives -1. A
            // parallel plane 5 units up gives 0, so position counts as well as direction.
            Assert.Equal(new object[] { -1 }, TestHost.Solve("Co-Planar", "0,0,0 0,0,1", "3,4,0 0,0,-1").Out(0));
            Assert.Equal(new object[] { 0 }, TestHost.Solve("Co-Planar", "0,0,0 0,0,1", "0,0,5 0,0,1").Out(0));
        }

        [Fact]
        public void SortPointsPolarSortsValuesOfTheSameCount()
        {
            var points = "1,0,0|0,1,0|-1,0,0|0,-1,0";
            // The values a to d travel with their points, so the value order follows the sorted
            // point order.
            var sorted = TestHost.Solve("Sort Points Polar", points, "0,0,0 0,0,1", "a|b|c|d");
            // The expected order starts at 0,-1,0 and runs anticlockwise about +Z.
            Assert.Equal(new object[] { P(0, -1, 0), P(1, 0, 0), P(0, 1, 0), P(-1, 0, 0) }, sorted.Out(0));
            Assert.Equal(new object[] { "d", "a", "b", "c" }, sorted.Out(1));
            // With three values for four points, the value output is left empty rather than partly
            // sorted.
            Assert.Empty(TestHost.Solve("Sort Points Polar", points, "-", "a|b|c").Out(1));
        }

        [Fact]
        public void ConvexHullKeepsCornersBehindEveryPlane()
        {
            var hull = TestHost.Solve("2D Convex Hull From Planes", "0,0,0 0,0,1", SquarePlanes);
            var corners = new[] { P(0, 0, 0), P(10, 0, 0), P(10, 10, 0), P(0, 10, 0) };
            // Both sides are sorted by X and then Y, so this check ignores the order in which the
            // corners are reported.
            Assert.Equal(corners.OrderBy(p => p.X).ThenBy(p => p.Y), hull.Out(0).Cast<Point3d>().OrderBy(p => p.X).ThenBy(p => p.Y));
            // The hull curve must start at 0,0,0, run anticlockwise and close back on its start.
            Assert.Equal(corners.Concat(corners.Take(1)), Points(hull.Out(1).Single()));
            // A single plane bounds no region, so there is no hull curve, and this is not reported
            // as an error.
            var none = TestHost.Solve("2D Convex Hull From Planes", "0,0,0 0,0,1", "0,0,0 -1,0,0");
            Assert.Empty(none.Out(1));
            Assert.Empty(none.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void ConvexHullDropsACoplanarDuplicatePlane()
        {
            // The added plane at 10,5,0 facing +X is the same plane as the one at 10,0,0, so it
            // adds no corner and the perimeter stays 40.
            var hull = TestHost.Solve("2D Convex Hull From Planes", "0,0,0 0,0,1", SquarePlanes + "|10,5,0 1,0,0");
            Assert.Equal(4, hull.Out(0).Count);
            Assert.Equal(40, ((Curve)hull.Out(1).Single()).GetLength(), 6);
        }

        [Fact]
        public void BisectCurveCornersPlacesAPlaneAtEachVertex()
        {
            var open = TestHost.Solve("Bisect Curve Corners", "0,0,0 10,0,0 10,10,0");
            var normals = open.Out(0).Cast<Plane>().Select(p => p.ZAxis).ToList();
            // At an open end, the plane normal is the direction of the end segment.
            Assert.Equal(new Vector3d(1, 0, 0), normals[0]);
            // At the corner 10,0,0, the normal is the sum of the incoming +X and the outgoing +Y,
            // which is 1,1,0.
            Assert.Equal(0, Vector3d.VectorAngle(new Vector3d(1, 1, 0), normals[1]), 9);
            Assert.Equal(new Vector3d(0, 1, 0), normals[2]);
            // The second output is zero at the open ends. At the corner, it is the outgoing unit
            // direction minus the incoming one: +Y - +X = -1,1,0, which points into the turn.
            Assert.Equal(new object[] { Vector3d.Zero, new Vector3d(-1, 1, 0), Vector3d.Zero }, open.Out(1));
            var closed = TestHost.Solve("Bisect Curve Corners", "0,0,0 10,0,0 10,10,0 0,10,0 0,0,0");
            // For the closed square, the corner at the seam also gets its bisector: outgoing +X
            // minus incoming -Y is 1,1,0. The repeated end point adds no fifth entry.
            Assert.Equal(new object[] { new Vector3d(1, 1, 0), new Vector3d(-1, 1, 0), new Vector3d(-1, -1, 0), new Vector3d(1, -1, 0) }, closed.Out(1));
            Assert.Equal(P(0, 0, 0), ((Plane)closed.Out(0)[0]).Origin);
            // Each plane's X axis lies along the bisector of its corner.
            for (int i = 0; i < 4; i++)
                Assert.Equal(0, Vector3d.VectorAngle(((Plane)closed.Out(0)[i]).XAxis, (Vector3d)closed.Out(1)[i]), 9);
        }

        [Fact]
        public void ConnectCurveEndsClosesThePair()
        {
            // Two 10 unit lines joined by two 5 unit connectors make a closed loop of length 30.
            var loop = (Curve)TestHost.Solve("Connect Curve Ends", "0,0,0 10,0,0", "0,5,0 10,5,0").Out(0).Single();
            Assert.True(loop.IsClosed);
            Assert.Equal(30, loop.GetLength(), 6);
            var crossed = (Curve)TestHost.Solve("Connect Curve Ends", "0,0,0 10,0,0", "0,5,0 10,5,0", "true").Out(0).Single();
            // When the third input is true, the second curve keeps its direction, so the
            // connectors run from 10,0,0 to 0,5,0 and from 10,5,0 back to 0,0,0, crossing each
            // other.
            Assert.Equal(new[] { P(0, 0, 0), P(10, 0, 0), P(0, 5, 0), P(10, 5, 0), P(0, 0, 0) }, Points(crossed));
        }

        [Fact]
        public void CurveIsPlanarUsesTheTolerance()
        {
            var square = TestHost.Solve("Curve Is Planar Tolerance", "0,0,0 10,0,0 10,10,0 0,10,0 0,0,0");
            Assert.Equal(new object[] { true }, square.Out(0));
            // IsParallelTo returns 1 for the same direction, so the square's plane faces +Z and
            // not -Z.
            Assert.Equal(1, ((Plane)square.Out(1).Single()).ZAxis.IsParallelTo(Vector3d.ZAxis, 1e-9));
            // The point 1,1,1 lies 1 above the z 0 plane that holds the other points, so this
            // curve fails a tolerance of 0.001 and passes a tolerance of 1.
            var bent = "0,0,0 1,0,0 1,1,1 0,1,0";
            Assert.Equal(new object[] { false }, TestHost.Solve("Curve Is Planar Tolerance", bent, "0.001").Out(0));
            Assert.Equal(new object[] { null }, TestHost.Solve("Curve Is Planar Tolerance", bent, "0.001").Out(1));
            Assert.Equal(new object[] { true }, TestHost.Solve("Curve Is Planar Tolerance", bent, "1").Out(0));
        }

        [Fact]
        public void CurveIsPlanarFindsTheZigzagsPlane()
        {
            var zigzag = TestHost.Solve("Curve Is Planar Tolerance", "0,0,0 1,0,0 1,1,0 2,1,0");
            Assert.Equal(new object[] { true }, zigzag.Out(0));
            // The zigzag is open and lies in z 0, and its plane normal may point along +Z or -Z;
            // only perpendicular, which gives 0, would fail.
            Assert.NotEqual(0, ((Plane)zigzag.Out(1).Single()).ZAxis.IsParallelTo(Vector3d.ZAxis, 1e-9));
        }

        [Fact]
        public void FlipCurveClockwiseOrientsAsAsked()
        {
            var square = new[] { P(0, 0, 0), P(0, 10, 0), P(10, 10, 0), P(10, 0, 0), P(0, 0, 0) };
            // When the third input is true, the already clockwise square comes back unchanged, and
            // the second output, false, reports that it was not flipped.
            var kept = TestHost.Solve("Flip Curve Clockwise", ClockwiseSquare, "-", "true");
            Assert.Equal(square, Points(kept.Out(0).Single()));
            Assert.Equal(new object[] { false }, kept.Out(1));
            var flipped = TestHost.Solve("Flip Curve Clockwise", ClockwiseSquare, "-", "false");
            // When the third input is false, the same square comes back reversed and the second
            // output reports a flip.
            Assert.Equal(square.Reverse(), Points(flipped.Out(0).Single()));
            Assert.Equal(new object[] { true }, flipped.Out(1));
            // A straight line has no winding to test, so the component warns and names it as a
            // straight line.
            var line = TestHost.Solve("Flip Curve Clockwise", "0,0,0 10,0,0");
            Assert.Contains("straight line", line.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        }

        [Fact]
        public void FlipCurveClockwiseWarnsOnAFigureEight()
        {
            // The figure-eight crosses itself, so it is not flipped even though a flip was asked
            // for, and the component warns instead.
            var eight = TestHost.Solve("Flip Curve Clockwise", "0,0,0 10,10,0 10,0,0 0,10,0 0,0,0", "-", "false");
            Assert.Equal(new object[] { false }, eight.Out(1));
            Assert.Contains("self-intersecting", eight.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        }

        [Fact]
        public void TrimCurveWithPlaneKeepsTheChosenSide()
        {
            // When the third input is true, the piece below the plane is kept, running from z -5
            // up to the cut at 0.
            var below = TestHost.Solve("Trim Curve with Plane", "0,0,-5 0,0,5", "0,0,0 0,0,1", "true").Out(0).Single();
            Assert.Equal(new[] { P(0, 0, -5), P(0, 0, 0) }, Points(below));
            var above = TestHost.Solve("Trim Curve with Plane", "0,0,-5 0,0,5", "0,0,0 0,0,1", "false").Out(0).Single();
            Assert.Equal(new[] { P(0, 0, 0), P(0, 0, 5) }, Points(above));
        }

        [Fact]
        public void TrimCurveWithPlaneCutsAClosedCurveAtItsSeam()
        {
            // The plane through the origin facing 1,-1,0 cuts the unit square along its diagonal
            // from 0,0,0 to 1,1,0, and one of the cut points is the seam.
            string square = "0,0,0 1,0,0 1,1,0 0,1,0 0,0,0", plane = "0,0,0 1,-1,0";
            // Because the cut falls on the seam, each side comes back as one piece in the curve's
            // own direction; the side behind the plane is y greater than x.
            Assert.Equal(new[] { P(1, 1, 0), P(0, 1, 0), P(0, 0, 0) }, Points(TestHost.Solve("Trim Curve with Plane", square, plane, "true").Out(0).Single()));
            Assert.Equal(new[] { P(0, 0, 0), P(1, 0, 0), P(1, 1, 0) }, Points(TestHost.Solve("Trim Curve with Plane", square, plane, "false").Out(0).Single()));
        }

        [Fact]
        public void TrimmedPieceInThePlaneIsDroppedOnEitherSide()
        {
            // The middle segment from 0,0,0 to 10,0,0 lies inside the cutting plane, so it is
            // dropped from both sides and each side keeps only its vertical segment.
            var curve = "0,0,-5 0,0,0 10,0,0 10,0,5";
            foreach (var name in new[] { "Trim Curve with Plane", "Trim Curve with Many Planes" })
            {
                Assert.Equal(new[] { P(0, 0, -5), P(0, 0, 0) }, Points(TestHost.Solve(name, curve, "0,0,0 0,0,1", "true").Out(0).Single()));
                Assert.Equal(new[] { P(10, 0, 0), P(10, 0, 5) }, Points(TestHost.Solve(name, curve, "0,0,0 0,0,1", "false").Out(0).Single()));
                // A line that ends exactly on the plane is kept whole on the side where it lies.
                Assert.Equal(new[] { P(0, 0, -5), P(0, 0, 0) }, Points(TestHost.Solve(name, "0,0,-5 0,0,0", "0,0,0 0,0,1", "true").Out(0).Single()));
            }
            // When the fourth input is false, the many-planes version still returns just one piece
            // for that line.
            Assert.Single(TestHost.Solve("Trim Curve with Many Planes", "0,0,-5 0,0,0", "0,0,0 0,0,1", "true", "false").Out(0));
        }

        [Fact]
        public void TrimCurveWithManyPlanesKeepsPiecesByDirectionAndRelation()
        {
            // The planes at x -5 facing -X and x 5 facing +X both have the middle stretch, from -5
            // to 5, behind them.
            string curve = "-10,0,0 10,0,0", planes = "-5,0,0 -1,0,0|5,0,0 1,0,0";
            // When the third input is true, that middle stretch is kept whichever value the fourth
            // input has.
            foreach (var rel in new[] { "true", "false" })
                Assert.Equal(new[] { P(-5, 0, 0), P(5, 0, 0) }, Points(TestHost.Solve("Trim Curve with Many Planes", curve, planes, "true", rel).Out(0).Single()));
            // When the third input is false and the fourth true, no part of the line is in front
            // of both planes, so nothing is kept.
            Assert.Empty(TestHost.Solve("Trim Curve with Many Planes", curve, planes, "false", "true").Out(0));
            // When both are false, each end in front of one plane comes back as its own piece, in
            // curve order.
            var ends = TestHost.Solve("Trim Curve with Many Planes", curve, planes, "false", "false").Out(0).Select(c => Points(c).ToArray());
            Assert.Equal(new[] { new[] { P(-10, 0, 0), P(-5, 0, 0) }, new[] { P(5, 0, 0), P(10, 0, 0) } }, ends);
        }
    }
}
