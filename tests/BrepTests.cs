/*
 * Tests the brep components by solving each one through TestHost with text inputs and checking its
 * outputs. Most checks compare the text each output brep prints, which gives its face count,
 * whether it is closed and its bounding box. Where two results could print the same text, Loops
 * compares the faces' outer loops instead. Each Theory runs twice, with useTasks true and false,
 * and both runs must give the same text.
 */
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Sasquatch.Tests
{
    public class BrepTests
    {
        /// <summary>
        /// Box is a 10 unit cube from the origin, and Square is a closed 10 by 10 outline in the XY
        /// plane. Folded is a polyline raised to z 2 at its middle and carried 10 along Y, so it
        /// fails a planarity tolerance of 0.001 but passes one of 5.
        /// </summary>
        const string Box = "box 0,0,0 10,10,10", Square = "0,0,0 10,0,0 10,10,0 0,10,0 0,0,0", Folded = "0,0,0 5,0,2 10,0,0 along 0,10,0";

        /// <summary>
        /// Each item of the first output becomes its printed text, so one string comparison covers
        /// face count, closedness and bounding box.
        /// </summary>
        static string[] Shown(Grasshopper.Kernel.GH_Component component) => component.Out(0).Select(b => b.ToString()).ToArray();

        /// <summary>Every face's outer loop, to tell shapes with the same box apart.</summary>
        static string Loops(Grasshopper.Kernel.GH_Component component) =>
            string.Join(";", ((Brep)component.Out(0).Single()).Faces.Select(f => f.OuterLoop.To3dCurve()));

        [Fact]
        public void BrepIsSolid()
        {
            // A unit box is solid, but the surface made from a closed unit square outline of the
            // same size is not.
            Assert.Equal(new object[] { true }, TestHost.Solve("Brep is Solid", "box 0,0,0 1,1,1").Out(0));
            Assert.Equal(new object[] { false }, TestHost.Solve("Brep is Solid", "0,0,0 1,0,0 1,1,0 0,1,0 0,0,0").Out(0));
        }

        [Fact]
        public void BrepIsSurfaceTellsTrimmedFaces()
        {
            // Each tuple is the brep text, the expected surface flag and the expected untrimmed
            // flag. The triangle is one face, but its second output is false because its edges are
            // trims.
            foreach (var (brep, surface, untrimmed) in new[] { ("box 0,0,0 1,1,1", false, false), ("0,0,0 1,0,0 1,1,0 0,1,0 0,0,0", true, true), ("0,0,0 1,0,0 0,1,0 0,0,0", true, false) })
            {
                var component = TestHost.Solve("Brep is Surface", brep);
                Assert.Equal(new object[] { surface }, component.Out(0));
                Assert.Equal(new object[] { untrimmed }, component.Out(1));
            }
        }

        [Fact]
        public void SurfaceBorderSplitsOuterAndInner()
        {
            // The part after " / " is a 2 by 2 hole inside the square, so the face has an outer
            // loop of length 40 and an inner loop of length 8.
            var component = TestHost.Solve("Surface Border", Square + " / 2,2,0 4,2,0 4,4,0 2,4,0 2,2,0");
            var outer = (Curve)component.Out(0).Single();
            var inner = (Curve)component.Out(1).Single();
            Assert.Equal(40, outer.GetLength(), 9);
            Assert.Equal(8, inner.GetLength(), 9);
            outer.TryGetPlane(out Plane outerPlane, 0.001);
            inner.TryGetPlane(out Plane innerPlane, 0.001);
            // The dot product of the two fitted normals is negative only when the outer and inner
            // loops run in opposite directions.
            Assert.True(outerPlane.Normal * innerPlane.Normal < 0);
        }

        [Fact]
        public void SurfaceIsPlanarWithinTolerance()
        {
            var flat = TestHost.Solve("Surface Is Planar Tolerance", "0,0,0 1,0,0 1,1,0 0,1,0 0,0,0");
            Assert.Equal(new object[] { true }, flat.Out(0));
            // The fitted plane is centred on the unit square at 0.5,0.5,0 and faces +Z.
            Assert.Equal(new Plane(new Point3d(0.5, 0.5, 0), Vector3d.ZAxis), flat.Out(1).Single());
            var folded = TestHost.Solve("Surface Is Planar Tolerance", Folded, "0.001");
            Assert.Equal(new object[] { false }, folded.Out(0));
            // A face that is not planar still gives one plane item, and that item is null rather
            // than the output being empty.
            Assert.Equal(new object[] { null }, folded.Out(1));
            Assert.Equal(new object[] { true }, TestHost.Solve("Surface Is Planar Tolerance", Folded, "5").Out(0));
        }

        [Fact]
        public void ShrinkTrimmedFacesShrinksCutFacesToTheirTrims()
        {
            // A box has no trimmed faces, so it comes back with the same text.
            Assert.Equal(new[] { "Brep (6 faces, closed solid, box 0,0,0 to 1,1,1)" }, Shown(TestHost.Solve("Shrink Trimmed Faces", "box 0,0,0 1,1,1")));
            var cut = (Brep)TestHost.Solve("Trim With Plane", Box, "0,0,5 0,0,1").Out(0).Single();
            // These local functions read cut again each time they are called, so the same two
            // calls show its faces before and after the solve.
            string Surfaces() => string.Join(";", cut.Faces.Select(f => f.UnderlyingSurface().GetBoundingBox(true)));
            string Trims() => string.Join(";", cut.Faces.Select(f => f.OuterLoop.To3dCurve().GetBoundingBox(true)));
            // After the cut at z 5, the side faces still lie on their full 10 unit surfaces, so
            // their trims and surfaces differ.
            Assert.NotEqual(Trims(), Surfaces());
            var component = TestHost.Create("Shrink Trimmed Faces");
            component.Params.Input[0].AddVolatileData(cut);
            component.ComputeData();
            // Assert.Same shows that the output is the very brep given as input, so the shrink
            // changes cut in place, and the next comparison reads the changed faces.
            Assert.Same(cut, component.Out(0).Single());
            Assert.Equal(Trims(), Surfaces());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TrimWithPlaneKeepsThePartBehind(bool useTasks)
        {
            // The plane at 0,0,5 facing +Z keeps the lower half, which by default is capped into a
            // closed solid.
            Assert.Equal(new[] { "Brep (6 faces, closed solid, box 0,0,0 to 10,10,5)" }, Shown(TestHost.Solve("Trim With Plane", useTasks, Box, "0,0,5 0,0,1")));
            // When the fourth input is false, the cut is left without a cap, which leaves 5 open
            // faces.
            Assert.Equal(new[] { "Brep (5 faces, open, box 0,0,0 to 10,10,5)" }, Shown(TestHost.Solve("Trim With Plane", useTasks, Box, "0,0,5 0,0,1", "true", "false")));
            // When the third input is false, the part in front of the plane is kept instead, from
            // z 5 to 10.
            Assert.Equal(new[] { "Brep (6 faces, closed solid, box 0,0,5 to 10,10,10)" }, Shown(TestHost.Solve("Trim With Plane", useTasks, Box, "0,0,5 0,0,1", "false")));
            // With the plane below the whole box, nothing lies behind it, so the output is empty.
            Assert.Empty(TestHost.Solve("Trim With Plane", useTasks, Box, "0,0,-5 0,0,1").Out(0));
            // With the plane above the whole box, the entire box is behind it and comes back
            // whole.
            Assert.Equal(new[] { "Brep (6 faces, closed solid, box 0,0,0 to 10,10,10)" }, Shown(TestHost.Solve("Trim With Plane", useTasks, Box, "0,0,20 0,0,1")));
        }

        [Fact]
        public void TrimWithPlaneLeavesAnOpenInputUncapped()
        {
            // The square carried 10 along Z is an open four-sided tube, so the trimmed tube stays
            // open with 4 faces even when capping is asked for.
            Assert.Equal(new[] { "Brep (4 faces, open, box 0,0,0 to 10,10,5)" }, Shown(TestHost.Solve("Trim With Plane", Square + " along 0,0,10", "0,0,5 0,0,1", "true", "true")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TrimWithManyPlanesKeepsWhatIsBehindEvery(bool useTasks)
        {
            // The planes at z 5 facing +Z and y 5 facing +Y leave only the 10 by 5 by 5 part that
            // lies behind both.
            Assert.Equal(new[] { "Brep (6 faces, closed solid, box 0,0,0 to 10,5,5)" }, Shown(TestHost.Solve("Trim With Many Planes", useTasks, Box, "0,0,5 0,0,1|0,5,0 0,1,0")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExtrudeToPlaneReachesThePlanes(bool useTasks)
        {
            // A 10 unit line pushed along +Z up to the plane at z 5 gives one face that reaches
            // exactly z 5.
            Assert.Equal(new[] { "Brep (1 face, open, box 0,0,0 to 10,0,5)" }, Shown(TestHost.Solve("Extrude to Plane", useTasks, "0,0,0 10,0,0", "0,0,1", "0,0,5 0,0,1")));
            // A second plane at z -3 extends the same face down to it, so the extrusion spans from
            // one plane to the other.
            Assert.Equal(new[] { "Brep (1 face, open, box 0,0,-3 to 10,0,5)" }, Shown(TestHost.Solve("Extrude to Plane", useTasks, "0,0,0 10,0,0", "0,0,1", "0,0,5 0,0,1", "0,0,-3 0,0,1")));
            // A closed square extruded to z 5 is capped into a 6-face closed box.
            Assert.Equal(new[] { "Brep (6 faces, closed solid, box 0,0,0 to 10,10,5)" }, Shown(TestHost.Solve("Extrude to Plane", useTasks, Square, "0,0,1", "0,0,5 0,0,1")));
            Assert.Equal(new[] { "Brep (9 faces, closed solid, box 0,0,0 to 10,10,10)" }, Shown(TestHost.Solve("Extrude to Plane", useTasks, Folded, "0,0,1", "0,0,10 0,0,1")));
        }

        [Fact]
        public void ExtrudeToPlaneTrimsAtPlaneTwoBehindTheShape()
        {
            // Adding a plane at z -3 behind the Folded sheet pushes the box down to z -3 and
            // changes the result from 9 faces to 8.
            Assert.Equal(new[] { "Brep (8 faces, closed solid, box 0,0,-3 to 10,10,10)" }, Shown(TestHost.Solve("Extrude to Plane", Folded, "0,0,1", "0,0,10 0,0,1", "0,0,-3 0,0,1")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OffsetBrepMovesAlongTheNormal(bool useTasks)
        {
            // Offsetting the square by 2 moves its single face up to z 2, which shows the offset
            // follows the face normal toward +Z.
            Assert.Equal(new[] { "Brep (1 face, open, box 0,0,2 to 10,10,2)" }, Shown(TestHost.Solve("Offset Brep", useTasks, Square, "2")));
            // When the third input is true, the original and offset faces are joined into a closed
            // solid 2 thick.
            Assert.Equal(new[] { "Brep (6 faces, closed solid, box 0,0,0 to 10,10,2)" }, Shown(TestHost.Solve("Offset Brep", useTasks, Square, "2", "true")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FilletEdgesVariableCutsEachEdge(bool useTasks)
        {
            // Filleting box edges 0 and 1 with a single radius adds one face for each edge, so 6
            // faces become 8.
            Assert.Equal(new[] { "Brep (8 faces, closed solid, box 0,0,0 to 10,10,10)" }, Shown(TestHost.Solve("Fillet Edges Variable", useTasks, Box, "0|1", "1")));
            string Fillet(params string[] args) => Loops(TestHost.Solve("Fillet Edges Variable", useTasks, new[] { Box }.Concat(args).ToArray()));
            // Edge 99 is out of range and is skipped, so the loops match those from filleting only
            // edges 0 and 1.
            Assert.Equal(Fillet("0|1", "1"), Fillet("0|1|99", "1"));
            // When edge 99 is skipped, its paired radius 5 is dropped too, so the remaining radii
            // stay matched to their edges by position.
            Assert.Equal(Fillet("0|1", "1|2"), Fillet("0|99|1", "1|5|2"));
        }

        [Fact]
        public void FilletEdgesVariableFillsMissingRadii()
        {
            string Fillet(params string[] args) => Loops(TestHost.Solve("Fillet Edges Variable", new[] { Box }.Concat(args).ToArray()));
            // With fewer radii than edges, the last radius is repeated: radii 1|2 on three edges
            // give the same loops as 1|2|2, and not those of 1|2|1.
            Assert.Equal(Fillet("0|1|2", "1|2|2"), Fillet("0|1|2", "1|2"));
            Assert.NotEqual(Fillet("0|1|2", "1|2|1"), Fillet("0|1|2", "1|2"));
            // An extra input of 1|2 gives the same loops as leaving it out, while an extra input
            // of 3 gives different loops.
            Assert.Equal(Fillet("0|1", "1|2", "1|2"), Fillet("0|1", "1|2"));
            Assert.NotEqual(Fillet("0|1", "1|2", "3"), Fillet("0|1", "1|2"));
        }
    }
}
