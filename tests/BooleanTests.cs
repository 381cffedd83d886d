/*
 * Tests the Boolean and trim components by solving them through TestHost and Host, with geometry
 * given as strings: "box" followed by two corners, or a list of points, and "|" putting several
 * items into one input. Most tests run both with and without tasks, and with the loose and the
 * strict intersection check. MenuItemsToggleAndSave then checks that each menu item flips its
 * field, records one undo per click, re-solves to the same output, and survives a Write and Read
 * round trip.
 */
using System.Linq;
using System.Windows.Forms;
using Example;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Xunit;

namespace Sasquatch.Tests
{
    public class BooleanTests
    {
        /// <summary>
        /// A closed quad on the plane x + z = 3, with a bounding box of 0..3 on every axis. That
        /// box overlaps the unit box, but the unit box's nearest corner has x + z = 2, so the two
        /// never meet.
        /// </summary>
        const string Tilted = "0,0,3 3,0,0 3,3,0 0,3,3 0,0,3";

        /// <summary>
        /// Joins an output's items, as their ToString text, with "; " so that a whole list compares
        /// as one string.
        /// </summary>
        static string Show(GH_Component component, int output) => string.Join("; ", component.Out(output));

        /// <summary>
        /// UseTasks and trueIntersection are set by reflection before solving, so both names must
        /// match the component's members exactly. Otherwise the lookup gives null and SetValue
        /// throws a NullReferenceException.
        /// </summary>
        static GH_Component Solve(string name, bool useTasks, bool strict, params string[] args)
        {
            var component = TestHost.Create(name);
            component.GetType().GetProperty("UseTasks").SetValue(component, useTasks);
            component.GetType().GetField("trueIntersection").SetValue(component, strict);
            return Host.Solve(component, args);
        }

        /// <summary>Clicks each item in turn: its setting flips, an undo event is recorded and the
        /// component solves again to the same result; then Write and Read on a new component
        /// restore every setting.</summary>
        static void MenuItemsToggleAndSave(string name, string[] args, params string[] items)
        {
            // The first solve's output is the baseline; no setting toggled below may change it.
            var component = Host.Solve(TestHost.Create(name), args);
            string expected = Show(component, 0);
            // Pairs of menu text followed by field name: IndexOf + 1 picks the field. For example,
            // "Strict Intersection Check" at index 2 gives fields[3], "trueIntersection".
            var fields = new[] { "Accurate Bounding Boxes", "strictBounding", "Strict Intersection Check", "trueIntersection",
                "Compute Bounding Boxes", "computeBB", "Recompute Bounds of Cut Objects", "retainBB" };
            for (int i = 0; i < items.Length; i++)
            {
                var field = component.GetType().GetField(fields[System.Array.IndexOf(fields, items[i]) + 1]);
                bool before = (bool)field.GetValue(component);
                // Clearing the output first means the Show below can only pass if the click really
                // solved the component again.
                component.Params.Output[0].VolatileData.Clear();
                var menu = new ToolStripDropDown();
                component.AppendAdditionalMenuItems(menu);
                menu.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == items[i]).PerformClick();
                Assert.Equal(!before, field.GetValue(component));
                // One undo record per click, so after click i + 1 there are exactly i + 1 records.
                Assert.Equal(i + 1, component.UndoRecords.Count);
                Assert.Equal(expected, Show(component, 0));
            }
            var chunk = new GH_Chunk();
            component.Write(chunk);
            var read = TestHost.Create(name);
            read.Read(chunk);
            // GetFields() without binding flags returns only public instance fields, so only the
            // public bool settings are compared after the Read.
            foreach (var field in component.GetType().GetFields().Where(f => f.FieldType == typeof(bool)))
                Assert.Equal(field.GetValue(component), field.GetValue(read));
        }

        [Fact]
        public void ClosestBrepFindsTheNearestFace()
        {
            foreach (bool useTasks in new[] { true, false })
            {
                // The point 4,0.5,0.5 is 3 from the first box (face x = 1) and 1 from the second
                // (face x = 5). So the result is index 1, the closest point 5,0.5,0.5, and that
                // face's normal -1,0,0.
                var component = TestHost.Solve("Closest Brep", useTasks, "box 0,0,0 1,1,1|box 5,0,0 6,1,1", "4,0.5,0.5");
                Assert.Equal(new object[] { 1 }, component.Out(0));
                Assert.Equal("5,0.5,0.5", Show(component, 1));
                Assert.Equal("-1,0,0", Show(component, 2));
            }
            MenuItemsToggleAndSave("Closest Brep", new[] { "box 0,0,0 1,1,1|box 5,0,0 6,1,1", "4,0.5,0.5" }, "Accurate Bounding Boxes");
        }

        [Fact]
        public void FastSolidUnionJoinsCrossingBrepsAndPassesFarOnes()
        {
            foreach (bool useTasks in new[] { true, false })
                foreach (bool strict in new[] { false, true })
                {
                    // The first two boxes share the cube 1..2, while the third is far away. The
                    // far box comes out first as the very same input object, then the union spans
                    // 0..3.
                    var component = Solve("Fast Solid Union", useTasks, strict, "box 0,0,0 2,2,2|box 1,1,1 3,3,3|box 10,10,10 11,11,11");
                    Assert.Equal(2, component.Out(0).Count);
                    Assert.Same(component.Params.Input[0].VolatileData[2], component.Out(0)[0]);
                    Assert.Contains("closed solid, box 0,0,0 to 3,3,3", component.Out(0)[1].ToString());
                }
            MenuItemsToggleAndSave("Fast Solid Union", new[] { "box 0,0,0 2,2,2|box 1,1,1 3,3,3" }, "Accurate Bounding Boxes", "Strict Intersection Check");
        }

        [Fact]
        public void UnionKeepsBrepsWhoseBoxesOverlapButThatStayApart()
        {
            // The loose check hands the box and the tilted face to the union, which finds no crossing.
            foreach (bool strict in new[] { false, true })
                Assert.Equal(2, Solve("Fast Solid Union", false, strict, "box 0,0,0 1,1,1|" + Tilted).Out(0).Count);
        }

        [Fact]
        public void FastSolidIntersectKeepsTheCommonPart()
        {
            foreach (bool useTasks in new[] { true, false })
            {
                // Only the box at 0..2 meets the cutter, and their common part is the cube 1..2;
                // the box at 10 gives nothing.
                var component = TestHost.Solve("Fast Solid Intersect", useTasks, "box 0,0,0 2,2,2|box 10,0,0 11,1,1", "box 1,1,1 3,3,3");
                Assert.Single(component.Out(0));
                Assert.Contains("closed solid, box 1,1,1 to 2,2,2", component.Out(0)[0].ToString());
            }
            MenuItemsToggleAndSave("Fast Solid Intersect", new[] { "box 0,0,0 2,2,2", "box 1,1,1 3,3,3" }, "Accurate Bounding Boxes", "Strict Intersection Check");
        }

        [Fact]
        public void FastSolidDifferenceRemovesTheCorner()
        {
            // The cutter takes the corner cube 1..2 out of the box 0..2; the other corners keep
            // the bounding box at 0..2. The far cutter touches nothing.
            var args = new[] { "box 0,0,0 2,2,2", "box 1,1,1 3,3,3|box 10,10,10 11,11,11" };
            foreach (bool useTasks in new[] { true, false })
            {
                var result = (Rhino.Geometry.Brep)Assert.Single(TestHost.Solve("Fast Solid Difference", useTasks, args).Out(0));
                Assert.Contains("closed solid, box 0,0,0 to 2,2,2", result.ToString());
                Assert.True(result.IsPointInside(new Rhino.Geometry.Point3d(0.5, 0.5, 0.5), 0.001, true));
                Assert.False(result.IsPointInside(new Rhino.Geometry.Point3d(1.5, 1.5, 1.5), 0.001, false));
            }
            var items = new[] { "Strict Intersection Check", "Accurate Bounding Boxes", "Recompute Bounds of Cut Objects", "Compute Bounding Boxes" };
            MenuItemsToggleAndSave("Fast Solid Difference", args, items);
            // The second run toggles the same items with a cutter that swallows the whole box, so
            // the baseline output here is empty.
            MenuItemsToggleAndSave("Fast Solid Difference", new[] { "box 0,0,0 2,2,2", "box -1,-1,-1 5,5,5" }, items);
        }

        [Fact]
        public void BooleansOfNestedSolids()
        {
            // The inner box lies wholly inside the outer one with no face crossing. Union gives
            // the outer box, intersect gives the inner box in either order, and difference gives a
            // solid with a cavity.
            string outer = "box 0,0,0 3,3,3", inner = "box 1,1,1 2,2,2";
            foreach (bool strict in new[] { false, true })
            {
                Assert.Equal("Brep (6 faces, closed solid, box 0,0,0 to 3,3,3)", Show(Solve("Fast Solid Union", true, strict, outer + "|" + inner), 0));
                Assert.Equal("Brep (6 faces, closed solid, box 1,1,1 to 2,2,2)", Show(Solve("Fast Solid Intersect", true, strict, outer, inner), 0));
                Assert.Equal("Brep (6 faces, closed solid, box 1,1,1 to 2,2,2)", Show(Solve("Fast Solid Intersect", true, strict, inner, outer), 0));
                var hollow = (Rhino.Geometry.Brep)Assert.Single(Solve("Fast Solid Difference", true, strict, outer, inner).Out(0));
                Assert.True(hollow.IsSolid);
                Assert.False(hollow.IsPointInside(new Rhino.Geometry.Point3d(1.5, 1.5, 1.5), 0.001, false));
                Assert.True(hollow.IsPointInside(new Rhino.Geometry.Point3d(0.5, 0.5, 0.5), 0.001, true));
            }
        }

        [Fact]
        public void DifferenceDropsAPieceWhollyInsideACutterOnBothPaths()
        {
            // The cutter -1..5 encloses the box 0..2 entirely, so no piece remains on either the
            // loose or the strict path.
            foreach (bool strict in new[] { false, true })
                Assert.Empty(Solve("Fast Solid Difference", true, strict, "box 0,0,0 2,2,2", "box -1,-1,-1 5,5,5").Out(0));
        }

        [Fact]
        public void FastTrimCurveWithBrepsSortsPiecesInsideAndOutside()
        {
            foreach (bool useTasks in new[] { true, false })
            {
                // The line along x at y = z = 0.5 is inside on 0..1 and 5..6. Outside, it leaves
                // three pieces: -5..0, 1..5 and 6..15. The box at 20 lies off the line.
                var component = TestHost.Solve("Fast Trim Curve with Breps", useTasks, "-5,0.5,0.5 15,0.5,0.5", "box 0,0,0 1,1,1|box 5,0,0 6,1,1|box 20,20,20 21,21,21");
                Assert.Equal(new[] { "0,0.5,0.5 1,0.5,0.5", "5,0.5,0.5 6,0.5,0.5" }, component.Out(0).Select(c => ((Rhino.Geometry.Curve)c).PointAtStart + " " + ((Rhino.Geometry.Curve)c).PointAtEnd));
                Assert.Equal(3, component.Out(1).Count);
            }
            // The closed loop runs along y = 0.5 to x = 2, steps to y = 0.6 and comes back to x =
            // -1. Its two inside pieces keep the loop's direction, so the second runs from x = 1
            // to x = 0. The outside part splits into two pieces, one on each side of the box.
            var loop = TestHost.Solve("Fast Trim Curve with Breps", "0,0.5,0.5 2,0.5,0.5 2,0.6,0.5 -1,0.6,0.5 -1,0.5,0.5 0,0.5,0.5", "box 0,0,0 1,1,1");
            Assert.Equal(new[] { "0,0.5,0.5 1,0.5,0.5", "1,0.6,0.5 0,0.6,0.5" }, loop.Out(0).Select(c => ((Rhino.Geometry.Curve)c).PointAtStart + " " + ((Rhino.Geometry.Curve)c).PointAtEnd));
            Assert.Equal(2, loop.Out(1).Count);
            // A single open square at x = 0.5 encloses no volume. The line is cut where it crosses
            // the square, but both pieces count as outside.
            var open = TestHost.Solve("Fast Trim Curve with Breps", "-5,0.5,0.5 15,0.5,0.5", "0.5,0,0 0.5,1,0 0.5,1,1 0.5,0,1 0.5,0,0");
            Assert.Empty(open.Out(0));
            Assert.Equal(2, open.Out(1).Count);
            // A line that only ends on the face x = 0 is not split; it comes out whole among the
            // outside pieces, with length 5.
            var touching = TestHost.Solve("Fast Trim Curve with Breps", "-5,0.5,0.5 0,0.5,0.5", "box 0,0,0 1,1,1");
            Assert.Empty(touching.Out(0));
            Assert.Equal("Curve (open, length 5: -5,0.5,0.5 0,0.5,0.5)", Show(touching, 1));
        }
    }
}
