using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

using Sasquatch.Properties;

namespace Sasquatch
{
	/// <summary>
	/// Grasshopper Component to compute 3D Brep boolean intersection of breps with bounding box intersect checks
	/// </summary>
	public class FastSolidIntersectMulti : GH_TaskCapableComponent<FastSolidIntersectMulti.SolveResults>
    {
        /// <summary>
        /// Helper class to cache bounding boxes so they are not recalculated as regularly
        /// </summary>
        public class BrepBB
        {
            /// <summary>
            /// Brep
            /// </summary>
            public Brep Brep;

            /// <summary>
            /// Bounding Box
            /// </summary>
            public BoundingBox BoundingBox;

            /// <summary>
            /// Constructor also calculates bounding box based on accuracy parameter
            /// </summary>
            /// <param name="brep">Brep</param>
            /// <param name="accurate">True if should calculate accurate bounding box, else will be quick bounding box </param>
            public BrepBB(Brep brep, Boolean accurate)
            {
                Brep = brep;
                // Accurate boxes follow the brep tightly. Loose ones may be larger but still
                // enclose it.
                BoundingBox = brep.GetBoundingBox(accurate);
            }

            /// <summary>
            /// Constructor just builds cache based on already given bounding box
            /// </summary>
            /// <param name="brep">Brep</param>
            /// <param name="box">Bounding Box</param>
            public BrepBB(Brep brep, BoundingBox box)
            {
                Brep = brep;
                BoundingBox = box;
            }
        }

        // Cache of bounding boxes
        private Dictionary<Brep, BoundingBox> bb_cache = new Dictionary<Brep, BoundingBox>();


		/// <summary>
		/// Basic structure for component
		/// </summary>
		public FastSolidIntersectMulti()
			: base("Fast Solid Intersect", "FastSInt",
				"Multi-Threaded Boolean Intersection with bounding box check. Properly intersects sets of multiple Breps. "+
                "Multi-threading benefits when grafted lists or multiple lists are input.",
				"Sasquatch", "Brep")
		{
		}

        // Options in the menu
        public Boolean strictBounding = true;
        public Boolean trueIntersection = false;

        /// <summary>
        /// Save menu options to the document
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These keys must match the ones read in Read, or saved menu choices are lost on
            // reopening.
            writer.SetBoolean("strictFastSolidInt", strictBounding);
            writer.SetBoolean("trueIntFastSolidInt", trueIntersection);
            return base.Write(writer);
        }

        /// <summary>
        /// Read menu options from the document
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetBoolean leaves the field at its default when a key is absent, so files saved
            // without these keys still load.
            reader.TryGetBoolean("strictFastSolidInt", ref strictBounding);
            reader.TryGetBoolean("trueIntFastSolidInt", ref trueIntersection);
            return base.Read(reader);
        }

        /// <summary>
        /// Add menu options
        /// </summary>
        /// <param name="menu"></param>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // The last argument sets the check mark from the current field value each time the
            // menu opens.
            ToolStripMenuItem accurateItem = GH_DocumentObject.Menu_AppendItem(menu, "Accurate Bounding Boxes", new EventHandler(Menu_BoundingClicked), true, this.strictBounding);
            ToolStripMenuItem intersectionItem = GH_DocumentObject.Menu_AppendItem(menu, "Strict Intersection Check", new EventHandler(Menu_IntersectionClicked), true, this.trueIntersection);

            accurateItem.ToolTipText = "When checked computes accurate bounding boxes to check if boolean intersection computing should occur."+
                " Unchecking computes loose bounding boxes, which may be faster in some siuations.";
            intersectionItem.ToolTipText = "When checked computes if objects truly intersect before computing boolean intersection."+
                " May speed up calculations in certain cases.";
        }

        // Toggle accurate bounding boxes
        private void Menu_BoundingClicked(System.Object sender, EventArgs e)
        {
            RecordUndoEvent("Accurate Bounding");
            this.strictBounding = !this.strictBounding;
            // Expiring the solution reruns it, and BeforeSolveInstance clears the cache. Boxes
            // computed with the old accuracy are therefore never reused.
            this.ExpireSolution(true);
        }

        // Toggle strict intersection check
        private void Menu_IntersectionClicked(System.Object sender, EventArgs e)
        {
            RecordUndoEvent("True Intersection");
            this.trueIntersection = !this.trueIntersection;
            this.ExpireSolution(true);
        }


        /// <summary>
        /// Register all input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
            pManager.AddBrepParameter("First Brep Set", "A", "First set of breps as list.", GH_ParamAccess.list);
            pManager.AddBrepParameter("Second Brep Set", "B", "Second set of breps as list", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance of solid intersecion. Default is document tolerance.", GH_ParamAccess.item, GH_Component.DocumentTolerance());
        }

        /// <summary>
        /// Register all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Result", "R", "Solid intersection result", GH_ParamAccess.list);
		}

        /// <summary>
        /// Container for calculation result for easy use in multi-threading
        /// </summary>
        public class SolveResults
        {
            /// <summary>
            /// Result of the intersection calculation
            /// </summary>
            public Brep[] Intersected { get; set; }
        }

        // Keeps only breps of each set that may intersect the other set, then computes the boolean intersection
        // SetA and setB are lists of breps
        private static SolveResults ComputeIntersection(List<BrepBB> setA, List<BrepBB> setB, double tolerance, Boolean strict)
        {
            // Container for result
            var rc = new SolveResults();

            // fast set A (this part gets breps in set A that intersect set B)

            // Altered set A
            var altered_A = new List<BrepBB>();
            // Each A brep is compared with B until the first hit, so the worst case is |A| x |B|
            // checks.
            foreach (BrepBB bb in setA)
            {
                // Check if brep in A intersects with any in B
                Boolean intersects = false;
                foreach (BrepBB bb2 in setB)
                {
                    // Non-strict mode keeps a pair whenever their boxes overlap. Strict mode keeps
                    // it unless BrepBrep finds the pair apart, which costs a full surface
                    // intersection per pair. The loop stops at the first match.
                    if ((!strict && !Excludes(bb.BoundingBox, bb2.BoundingBox)) ||
                        (strict && BrepBrep(bb.Brep, bb.BoundingBox, bb2.Brep, bb2.BoundingBox) != Relation.Outside))
                    {
                        intersects = true;
                        break;
                    }
                }

                // Brep in A intersects with at least one in B
                if (intersects)
                {
                    altered_A.Add(bb);
                }
            }
            // replace set A with new set 
            setA = altered_A;

            // fast set B (repeat for set B)

            // Altered set B
            var altered_B = new List<BrepBB>();
            // B is filtered against the already reduced A, so a B brep is also dropped when it
            // touches only A breps that were dropped. Example: A = {a1, a2}, B = {b1, b2}. If a1
            // touches only b1 and a2 touches nothing, then A becomes {a1} and B becomes {b1}.
            foreach (BrepBB bb2 in setB)
            {
                // Check if brep in B intersects with any in A
                Boolean intersects = false;
                foreach (BrepBB bb1 in setA)
                {
                    if ((!strict && !Excludes(bb1.BoundingBox, bb2.BoundingBox)) ||
                        (strict && BrepBrep(bb1.Brep, bb1.BoundingBox, bb2.Brep, bb2.BoundingBox) != Relation.Outside))
                    {
                        intersects = true;
                        break;
                    }
                }

                // Brep in B intersects with at least one in A
                if (intersects)
                {
                    altered_B.Add(bb2);
                }
            }
            // replace set B with new set 
            setB = altered_B;

            // Get raw breps
            List<Brep> setARaw = new List<Brep>();
            foreach(BrepBB bb in setA)
            {
                setARaw.Add(bb.Brep);
            }

            // Get raw breps
            List<Brep> setBRaw = new List<Brep>();
            foreach (BrepBB bb2 in setB)
            {
                setBRaw.Add(bb2.Brep);
            }

            // Only the filtered sets reach the boolean intersection. Both lists keep their
            // original relative order.
            rc.Intersected = Brep.CreateBooleanIntersection(setARaw, setBRaw, tolerance);

            // Return containing object
            return rc;
        }


        /// <summary>
        /// Performs the component's solution logic using inputs from the pManager accessor.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
		{
            // Multithreaded version
            SolveResults rc = null;

            // Multi-threading
            if (this.InPreSolve)
            {
                // Breps
                List<GH_Brep> A = new List<GH_Brep>();
                // In the pre-solve pass, each iteration collects its inputs and starts a task. On
                // the second pass, GetSolveResults hands back that task's result for the same
                // iteration.
                List<GH_Brep> B = new List<GH_Brep>();
                // Tolerance
                double tol = 0.001;
                // Declare results object
                Task<SolveResults> task = null;
                // Only solve if we get all data
                if (DA.GetDataList(0, A) && DA.GetDataList(1, B) && DA.GetData(2, ref tol))
                {
                    // Makes list of breps instead of list of GHBreps
                    List<Brep> bAs = new List<Brep>();
                    foreach (GH_Brep a in A)
                    {
                        bAs.Add(a.Value);
                    }
                    List<Brep> bBs = new List<Brep>();
                    foreach (GH_Brep b in B)
                    {
                        bBs.Add(b.Value);
                    }

                    // Menu flags are copied into locals before the task starts. The background
                    // work then keeps the settings in force when the solve began, even if the menu
                    // is toggled.
                    Boolean strict = this.trueIntersection;
                    Boolean accurate = this.strictBounding;

                    // Cache bounding boxes and get Brep with bounding box into set A
                    List<BrepBB> setA = new List<BrepBB>();
                    foreach(Brep brepa in bAs)
                    {
                        // The cache is keyed by the Brep objects from the inputs. A brep that
                        // appears again in this solve reuses its box instead of recomputing it.
                        if (this.bb_cache.ContainsKey(brepa))
                        {
                            setA.Add(new BrepBB(brepa, bb_cache[brepa]));
                        }
                        else
                        {
                            BoundingBox box = brepa.GetBoundingBox(accurate);

                            setA.Add(new BrepBB(brepa, box));

                            // Add throws on a duplicate key, so the ContainsKey check above is
                            // what makes repeated breps safe here.
                            this.bb_cache.Add(brepa, box);
                        }
                    }

                    // Cache bounding boxes and get Brep with bounding box into set B
                    List<BrepBB> setB = new List<BrepBB>();
                    foreach (Brep brepb in bBs)
                    {
                        if (this.bb_cache.ContainsKey(brepb))
                        {
                            setB.Add(new BrepBB(brepb, bb_cache[brepb]));
                        }
                        else
                        {
                            BoundingBox box = brepb.GetBoundingBox(accurate);

                            setB.Add(new BrepBB(brepb, box));

                            this.bb_cache.Add(brepb, box);
                        }
                    }

                    // Start fastintersectmulti process on different thread
                    task = Task.Run(() => ComputeIntersection(setA, setB, tol, strict), CancelToken);
                }

                // Add task to the task list
                TaskList.Add(task);
            }
            else
            {
                // Get results variable from Task or if no task makes one anyway
                if (!GetSolveResults(DA, out rc))
                {
                    // No task output so do solutions

                    // No task output is nothing or null so use inbuilt solution code
                    List<GH_Brep> A = new List<GH_Brep>();
                    if (!DA.GetDataList(0, A))
                    {
                        return;
                    }
                    List<GH_Brep> B = new List<GH_Brep>();
                    if (!DA.GetDataList(1, B))
                    {
                        return;
                    }
                    // The default here is the document tolerance, unlike the 0.001 used in the
                    // pre-solve branch. The input's own default normally replaces it either way.
                    double tol = DocumentTolerance();
                    if (!DA.GetData(2, ref tol))
                    {
                        return;
                    }
                    // Makes list of breps instead of list of GHBreps
                    List<Brep> bAs = new List<Brep>();
                    foreach (GH_Brep a in A)
                    {
                        bAs.Add(a.Value);
                    }
                    List<Brep> bBs = new List<Brep>();
                    foreach (GH_Brep b in B)
                    {
                        bBs.Add(b.Value);
                    }

                    Boolean strict = this.trueIntersection;
                    Boolean accurate = this.strictBounding;

                    // Cache bounding boxes and get Brep with bounding box into set A
                    List<BrepBB> setA = new List<BrepBB>();
                    foreach (Brep brepa in bAs)
                    {
                        if (this.bb_cache.ContainsKey(brepa))
                        {
                            setA.Add(new BrepBB(brepa, bb_cache[brepa]));
                        }
                        else
                        {
                            BoundingBox box = brepa.GetBoundingBox(accurate);

                            setA.Add(new BrepBB(brepa, box));

                            this.bb_cache.Add(brepa, box);
                        }
                    }

                    // Cache bounding boxes and get Brep with bounding box into set B
                    List<BrepBB> setB = new List<BrepBB>();
                    foreach (Brep brepb in bBs)
                    {
                        if (this.bb_cache.ContainsKey(brepb))
                        {
                            setB.Add(new BrepBB(brepb, bb_cache[brepb]));
                        }
                        else
                        {
                            BoundingBox box = brepb.GetBoundingBox(accurate);

                            setB.Add(new BrepBB(brepb, box));

                            this.bb_cache.Add(brepb, box);
                        }
                    }

                    // This runs on the solve thread, so the menu fields are read directly.
                    rc = ComputeIntersection(setA, setB, tol, strict);
                }
            }

            // Set the data to the edited result
            if (rc != null)
            {
                // Edited results set data
                DA.SetDataList(0, rc.Intersected);
            }
        }

        /// <summary>
        /// Resets caching system after solution (not necessary but a nice thing to do)
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            // Empty cache after solution
            bb_cache = new Dictionary<Brep, BoundingBox>();
        }

        /// <summary>
        /// Clears the bounding box caching system when the environment changes (necessary)
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            // Empty cache before solution
            bb_cache = new Dictionary<Brep, BoundingBox>();
        }

        /// <summary>
        /// Clears the bounding box caching system when the environment changes (necessary)
        /// </summary>
        protected override void ValuesChanged()
        {
            base.ValuesChanged();

            // Empty cache before solution
            bb_cache = new Dictionary<Brep, BoundingBox>();
        }

        // Whether brep intersects another brep or is contained
        private enum Relation
        {
            None = -1,
            Inside = 0,
            Intersecting = 1,
            Outside = 2
        }

        // Determines whether the two breps intersect, lie one inside the other or lie apart
        private static Relation BrepBrep(Brep brep, BoundingBox bbox, Brep b2, BoundingBox bbox2)
        {
            // The cheap box test runs first, so the surface intersection only happens for pairs
            // whose boxes overlap.
            if (Excludes(bbox, bbox2))
            {
                return Relation.Outside;
            }
            Curve[] ci; Point3d[] pi;
            // The intersection uses a fixed 0.0001 tolerance, independent of the component's
            // tolerance input.
            Rhino.Geometry.Intersect.Intersection.BrepBrep(brep, b2, 0.0001, out ci, out pi);
            // If curves of intersection
            if (ci != null && ci.Length > 0)
            {
                return Relation.Intersecting;
            }
            if (pi != null && pi.Length > 0)
            {
                return Relation.Intersecting;
            }
            // With no crossing curves or points, the two breps are either nested or apart. One point
            // on each brep's first edge decides whether it lies inside the other.
            if (!brep.IsPointInside(b2.Edges[0].PointAtStart, 0.00001, false) && !b2.IsPointInside(brep.Edges[0].PointAtStart, 0.00001, false))
            {
                return Relation.Outside;
            }
            return Relation.Inside;
        }

        // True if the bounding boxes do not overlap
        private static Boolean Excludes(BoundingBox b0, BoundingBox b1)
        {
            // The comparisons are strict, so boxes that only touch still count as overlapping.
            // Example: b0.Max.X = 5 and b1.Min.X = 5 is not excluded.
            if (b1.Max.X < b0.Min.X) return true;
            if (b1.Min.X > b0.Max.X) return true;
            if (b1.Max.Y < b0.Min.Y) return true;
            if (b1.Min.Y > b0.Max.Y) return true;
            if (b1.Max.Z < b0.Min.Z) return true;
            if (b1.Min.Z > b0.Max.Z) return true;

            return false;
        }

        /// <summary>
        /// Give the component an icon (24x24 pixel bitmap)
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Sasquatch.Properties.Resource.FastSolidIntersect; }
        }

        /// <summary>
        /// Give the component a unique ID
        /// </summary>
        public override System.Guid ComponentGuid
        {
            get { return new Guid("91a98ae6-97c9-4755-a62f-eddd823fa3b2"); }
        }
    }
}
