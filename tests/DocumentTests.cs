/*
 * Tests the components that read or change the active Rhino document: tolerances, units, groups,
 * selection, block names, view capture and PDF printing. Most tests check both the output flag and
 * the change left in the document or on disk, and check that an inactive run changes nothing.
 * InAnotherDocument swaps the active document for the length of an action. This shows that a
 * component created earlier acts on whichever document is active when it solves. Because tests
 * share the active document, they count from a baseline or clear the selection first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Example;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using iTextSharp.text.pdf;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Sasquatch.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Doc is read again on every use, so inside InAnotherDocument it is the temporary
        /// document.
        /// </summary>
        static RhinoDoc Doc => RhinoDoc.ActiveDoc;

        /// <summary>
        /// The file left at this path by an earlier run is deleted first, so a later File.Exists
        /// check sees only what this run wrote. File.Delete does nothing when the file is absent.
        /// </summary>
        static string TempPath(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "DocumentTests-" + name);
            File.Delete(path);
            return path;
        }

        /// <summary>Runs the action with a new document active, as when the user opens another file.</summary>
        static void InAnotherDocument(Action action)
        {
            // The finally block restores the first document even if an assertion inside the action
            // throws, so later tests run against the first document.
            var first = RhinoDoc.ActiveDoc;
            RhinoDoc.ActiveDoc = new RhinoDoc();
            try { action(); }
            finally { RhinoDoc.ActiveDoc = first; }
        }

        [Fact]
        public void TolerancesAreTheDocumentsScaledByTheFactor()
        {
            // A factor of 10 gives 0.01, which implies a document tolerance of 0.001. A factor of
            // 1 on the angle gives 0.0174533 radians, which is one degree.
            Assert.Equal(0.01, (double)TestHost.Solve("Document Tolerance", "10").Out(0)[0], 9);
            Assert.Equal(0.0174533, (double)TestHost.Solve("Document Angle Tolerance", "1").Out(0)[0], 7);
        }

        [Fact]
        public void DocumentUnitsFollowTheDocumentOnEachSolve()
        {
            var component = TestHost.Create("Document Units");
            // Host.Solve is called again on the same component, so the unit must be read on each
            // solve and not when the component is created.
            Assert.Equal(new object[] { "mm" }, Host.Solve(component).Out(0));
            try
            {
                Doc.ModelUnitSystem = UnitSystem.Inches;
                Assert.Equal(new object[] { "in" }, Host.Solve(component).Out(0));
            }
            finally { Doc.ModelUnitSystem = UnitSystem.Millimeters; }
            InAnotherDocument(() =>
            {
                Doc.ModelUnitSystem = UnitSystem.Inches;
                Assert.Equal(new object[] { "in" }, Host.Solve(component).Out(0));
            });
        }

        [Fact]
        public void GroupDocumentObjectsGroupsReferencedObjectsOnlyWhenActive()
        {
            // The group count is taken first because other tests may already have added groups to
            // the shared document.
            int groups = Doc.Groups.Members.Count;
            var component = TestHost.Solve("Group Document Objects", "box 0,0,0 1,1,1|0,0,0 1,0,0", "true");
            Assert.Equal(new object[] { true }, component.Out(0));
            // Each input item must have a document id, and the newest group must hold exactly
            // those ids in the same order.
            var ids = component.Params.Input[0].VolatileData.Select(g => Doc.Objects.IdOf((GeometryBase)g)).ToList();
            Assert.DoesNotContain(Guid.Empty, ids);
            Assert.Equal(groups + 1, Doc.Groups.Members.Count);
            Assert.Equal(ids, Doc.Groups.Members.Last());

            // An inactive run returns false and adds no group.
            Assert.Equal(new object[] { false }, TestHost.Solve("Group Document Objects", "box 0,0,0 1,1,1|0,0,0 1,0,0", "false").Out(0));
            Assert.Equal(groups + 1, Doc.Groups.Members.Count);

            var late = TestHost.Create("Group Document Objects");
            // This component is created before the switch. In the new document, the null item is
            // skipped, leaving a single group that holds a single object.
            InAnotherDocument(() =>
            {
                late.Params.Input[0].AddVolatileData(Host.Parse("Geometry", "box 0,0,0 1,1,1"));
                late.Params.Input[0].AddVolatileData(null);
                late.Params.Input[1].AddVolatileData(true);
                late.ComputeData();
                Assert.Equal(new object[] { true }, late.Out(0));
                Assert.Single(Assert.Single(Doc.Groups.Members));
            });
        }

        /// <summary>
        /// Each call solves with a new unit box and returns that box's document id, so every call
        /// gives a different object.
        /// </summary>
        static Guid SolveSelect(GH_Component component, string select)
        {
            Host.Solve(component, "box 0,0,0 1,1,1", select);
            return Doc.Objects.IdOf((GeometryBase)component.Params.Input[0].VolatileData[0]);
        }

        [Fact]
        public void SelectInDocumentAddsToTheSelectionOnlyWhenSelectIsTrue()
        {
            // The selection is cleared first because the shared document may still hold objects
            // selected by other tests.
            Doc.Objects.UnselectAll();
            var component = TestHost.Create("Select In Document");
            var first = SolveSelect(component, "true");
            Assert.Equal(new object[] { true }, component.Out(0));
            var second = SolveSelect(component, "true");
            // The second selection adds to the first instead of replacing it.
            Assert.True(Doc.Objects.Selected.SetEquals(new[] { first, second }));

            // When the select input is false, the box is left unselected and the output is false.
            var skipped = SolveSelect(component, "false");
            Assert.Equal(new object[] { false }, component.Out(0));
            Assert.DoesNotContain(skipped, Doc.Objects.Selected);
            InAnotherDocument(() => Assert.Contains(SolveSelect(component, "true"), Doc.Objects.Selected));
        }

        [Fact]
        public void SelectInDocumentMenuClearsTheSelectionFirstAndIsSaved()
        {
            Doc.Objects.UnselectAll();
            var component = TestHost.Create("Select In Document");
            var earlier = SolveSelect(component, "true");
            var menu = new ContextMenuStrip();
            component.AppendAdditionalMenuItems(menu);
            // The option is found by its text; it starts unchecked, and clicking it turns it on.
            var item = (ToolStripMenuItem)menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "De-select currently selected objects before selecting new objects");
            Assert.False(item.Checked);
            item.PerformClick();

            var latest = SolveSelect(component, "true");
            // With the option on, the earlier box is deselected before the new one is selected, so
            // only the latest box remains selected.
            Assert.Equal(new[] { latest }, Doc.Objects.Selected);
            Assert.NotEqual(earlier, latest);

            // The component is written to a chunk and read into a new component, which carries the
            // option over. The loaded component's first menu item is that option, now checked.
            var chunk = new GH_Chunk();
            component.Write(chunk);
            var loaded = TestHost.Create("Select In Document");
            loaded.Read(chunk);
            menu = new ContextMenuStrip();
            loaded.AppendAdditionalMenuItems(menu);
            Assert.True(((ToolStripMenuItem)menu.Items[0]).Checked);
        }

        [Fact]
        public void RenameBlockRenamesAKnownBlockWhenActive()
        {
            Doc.InstanceDefinitions.Add("Door", "A door");
            Assert.Equal(new object[] { true }, TestHost.Solve("Rename Block", "Door", "Gate", "A gate", "true").Out(0));
            Assert.Null(Doc.InstanceDefinitions.Find("Door"));
            Assert.Equal("A gate", Doc.InstanceDefinitions.Find("Gate").Description);

            // A description of "-" keeps the existing description, A gate.
            Assert.Equal(new object[] { true }, TestHost.Solve("Rename Block", "Gate", "Portal", "-", "true").Out(0));
            Assert.Equal("A gate", Doc.InstanceDefinitions.Find("Portal").Description);

            // An inactive run returns false and leaves the block's description unchanged.
            Assert.Equal(new object[] { false }, TestHost.Solve("Rename Block", "Portal", "Arch", "An arch", "false").Out(0));
            Assert.Equal("A gate", Doc.InstanceDefinitions.Find("Portal").Description);
            // An unknown block name returns false and creates no block under the new name.
            Assert.Equal(new object[] { false }, TestHost.Solve("Rename Block", "Nowhere", "Arch", "-", "true").Out(0));
            Assert.Null(Doc.InstanceDefinitions.Find("Arch"));

            var late = TestHost.Create("Rename Block");
            // This component is created before the switch, and it renames a block that exists only
            // in the new document.
            InAnotherDocument(() =>
            {
                Doc.InstanceDefinitions.Add("Window", "A window");
                Assert.Equal(new object[] { true }, Host.Solve(late, "Window", "Hatch", "-", "true").Out(0));
                Assert.Equal("A window", Doc.InstanceDefinitions.Find("Hatch").Description);
            });
        }

        [Fact]
        public void ViewCaptureWritesTheViewportBitmapOnlyWhenRun()
        {
            string path = TempPath("capture.png");
            Assert.Equal(new object[] { true }, TestHost.Solve("View Capture", path, "Top", "320", "200", "true").Out(0));
            using (var image = Image.FromFile(path))
            {
                // The image file has the requested pixel size and is saved as a PNG.
                Assert.Equal(new Size(320, 200), image.Size);
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, image.RawFormat);
            }

            string other = TempPath("nothing.png");
            // Neither an inactive run nor an unknown view name writes the file, and both runs
            // return false.
            Assert.Equal(new object[] { false }, TestHost.Solve("View Capture", other, "Top", "320", "200", "false").Out(0));
            Assert.Equal(new object[] { false }, TestHost.Solve("View Capture", other, "Nowhere", "320", "200", "true").Out(0));
            Assert.False(File.Exists(other));
        }

        /// <summary>The one page's size in points, then the size in pixels of each image it holds.</summary>
        static string ReadPdf(string path)
        {
            var reader = new PdfReader(path);
            try
            {
                Assert.Equal(1, reader.NumberOfPages);
                var page = reader.GetPageSize(1);
                // xobjects is null when the page resources hold no XObject entry, and that case
                // counts as a page with no images.
                var xobjects = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
                // Distinct folds repeated images of the same size into one entry.
                var images = xobjects == null ? new string[0] : xobjects.Keys.Select(k => xobjects.GetAsStream(k))
                    .Where(s => PdfName.Image.Equals(s.GetAsName(PdfName.Subtype)))
                    .Select(s => $" image {s.GetAsNumber(PdfName.Width)}x{s.GetAsNumber(PdfName.Height)}").Distinct();
                return $"{page.Width}x{page.Height}" + string.Concat(images);
            }
            finally { reader.Close(); }
        }

        [Fact]
        public void PrintToPdfPutsTheViewportBitmapOnOnePage()
        {
            string path = TempPath("print.pdf");
            Assert.Equal(new object[] { true }, TestHost.Solve("Print To PDF", "Top", "Perspective", "800", "600", "100", path, "true").Out(0));
            // 800 by 600 pixels at 100 per inch is 8 by 6 inches, which is 576 by 432 points at 72
            // per inch; the image inside keeps its 800 by 600 pixels.
            Assert.Equal("576x432 image 800x600", ReadPdf(path));
        }

        [Fact]
        public void PrintToPdfWithOneViewportEmptyOrNone()
        {
            string path = TempPath("bitmap-only.pdf");
            // With no first viewport, the page still holds the 800 by 600 image, so that image
            // comes from the second viewport.
            Assert.Equal(new object[] { true }, TestHost.Solve("Print To PDF", "-", "Perspective", "800", "600", "100", path, "true").Out(0));
            Assert.Equal("576x432 image 800x600", ReadPdf(path));

            path = TempPath("vector-only.pdf");
            Assert.Equal(new object[] { true }, TestHost.Solve("Print To PDF", "Top", "-", "800", "600", "100", path, "true").Out(0));
            // With no second viewport, the page has no image, so the first viewport adds no
            // bitmap.
            Assert.Equal("576x432", ReadPdf(path));

            path = TempPath("none.pdf");
            // With neither viewport there is nothing to print, so the output is empty and no file
            // is written.
            Assert.Empty(TestHost.Solve("Print To PDF", "-", "-", "800", "600", "100", path, "true").Out(0));
            Assert.False(File.Exists(path));
            // An inactive run with valid viewports returns false and writes no file.
            Assert.Equal(new object[] { false }, TestHost.Solve("Print To PDF", "Top", "Perspective", "800", "600", "100", path, "false").Out(0));
            Assert.False(File.Exists(path));
        }
    }
}
