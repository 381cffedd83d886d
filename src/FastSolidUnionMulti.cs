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
    /// Grasshopper Component to compute 3D Brep boolean union of breps with bounding box intersect checks
    /// </summary>
    public class FastSolidUnionMulti : GH_TaskCapableComponent<FastSolidUnionMulti.SolveResults>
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
        public FastSolidUnionMulti()
            : base("Fast Solid Union", "FastSUnion",
                "Multi-Threaded Boolean Union with bounding box check. Multi-treading benefits when multiple lists are input.",
                "Sasquatch", "Brep")
        {
        }

        // Options
        public Boolean strictBounding = true;
        public Boolean trueIntersection = false;

        /// <summary>
        /// Save menu options to the document
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These keys must match the ones read in Read and differ from the intersection
            // component's keys.
            writer.SetBoolean("strictFastSolidUnion", strictBounding);
            writer.SetBoolean("trueIntFastSolidUnion", trueIntersection);
            return base.Write(writer);
        }

        /// <summary>
        /// Read menu options from the document
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Absent keys leave the defaults in place, so older files still load.
            reader.TryGetBoolean("strictFastSolidUnion", ref strictBounding);
            reader.TryGetBoolean("trueIntFastSolidUnion", ref trueIntersection);
            return base.Read(reader);
        }

        /// <summary>
        /// Add menu options
        /// </summary>
        /// <param name="menu"></param>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            ToolStripMenuItem accurateItem = GH_DocumentObject.Menu_AppendItem(menu, "Accurate Bounding Boxes", new EventHandler(Menu_BoundingClicked), true, this.strictBounding);
            ToolStripMenuItem intersectionItem = GH_DocumentObject.Menu_AppendItem(menu, "Strict Intersection Check", new EventHandler(Menu_IntersectionClicked), true, this.trueIntersection);

            accurateItem.ToolTipText = "When checked computes accurate bounding boxes to check if boolean intersection computing should occur." +
                " Unchecking computes loose bounding boxes, which may be faster in some siuations.";
            intersectionItem.ToolTipText = "When checked computes if objects truly intersect before computing boolean intersection." +
                " May speed up calculations in certain cases.";
        }

        // Toggle accurate bounding boxes
        private void Menu_BoundingClicked(System.Object sender, EventArgs e)
        {
            RecordUndoEvent("Accurate Bounding");
            this.strictBounding = !this.strictBounding;
            // Expiring the solution reruns it and clears the cache, so boxes of the old accuracy
            // are not reused.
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
            pManager.AddBrepParameter("Breps", "B", "Breps to union as list", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance of union. Defaults to document tolerance.", GH_ParamAccess.item, GH_Component.DocumentTolerance());
        }

        /// <summary>
        /// Register all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Result", "R", "Solid union result", GH_ParamAccess.list);
        }

        /// <summary>
        /// Container for calculation result for easy use in multi-threading
        /// </summary>
        public class SolveResults
        {
            /// <summary>
            /// Result of the union calculation
            /// </summary>
            public List<Brep> Union { get; set; }
        }

        // Splits breps into those touching another brep and isolated ones,
        // unions the touching ones and returns the result together with the isolated ones
        private static SolveResults ComputeUnion(List<BrepBB> breps, double tolerance, Boolean strict)
        {

            // Container for solution
            var rc = new SolveResults();

            // actual boolean operation

            var intersect = new List<BrepBB>();
            var remainder = new List<BrepBB>();

            // Partitions set so that breps without any intersects are excluded
            // This makes it useful even if all breps will be output since it removes a lot of unnecessary calculations
            foreach (BrepBB brep in breps)
            {
                // Check intersection status
                Boolean intersects = false;
                // A copy is iterated because Remove on the original list would break the enclosing
                // foreach.
                var others = new List<BrepBB>(breps); // Container so we don't modify iterator
                // Remove drops this BrepBB instance only. A brep listed twice has two BrepBB
                // entries, so each copy counts as touching the other.
                others.Remove(brep); // Don't check for collisions with identity!
                foreach (BrepBB brep2 in others)
                {
                    // Each brep is compared with all others until the first hit, up to n x (n - 1)
                    // checks in total.
                    if ((!strict && !Excludes(brep.BoundingBox, brep2.BoundingBox)) ||
                        (strict && BrepBrep(brep.Brep, brep.BoundingBox, brep2.Brep, brep2.BoundingBox) != Relation.Outside))
                    {
                        intersects = true;
                        break;
                    }
                }

                if (intersects)
                {
                    intersect.Add(brep);
                }
                else
                {
                    // A brep that touches nothing is passed to the output unchanged and never
                    // enters the boolean union.
                    remainder.Add(brep);
                }
            }

            // Make intersect raw
            var rintersect = new List<Brep>();
            foreach(BrepBB bb in intersect)
            {
                rintersect.Add(bb.Brep);
            }

            // Make remainder raw
            var rremainder = new List<Brep>();
            foreach (BrepBB bb in remainder)
            {
                rremainder.Add(bb.Brep);
            }

            // Perform union
            var unions = Brep.CreateBooleanUnion(rintersect, tolerance);
            
            // Add result of union if any to remainder
            if (unions != null && unions.Length != 0)
            {
                // Add the result to our list to return
                rremainder.AddRange(unions);
            }
            else
            {
                // When the union fails, the touching breps are returned unchanged rather than lost
                rremainder.AddRange(rintersect);
            }

            // Set the union
            rc.Union = rremainder;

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
                // Tolerance
                double tol = 0.001;
                // Declare results object
                Task<SolveResults> task = null;
                // Only solve if we get all data
                if (DA.GetDataList(0, A) && DA.GetData(1, ref tol))
                {
                    // Makes list of breps instead of list of GHBreps
                    List<Brep> bAs = new List<Brep>();
                    foreach (GH_Brep a in A)
                    {
                        bAs.Add(a.Value);
                    }

                    // Flags are copied to locals so the task uses the settings in force when the
                    // solve began.
                    Boolean strict = trueIntersection;
                    Boolean accurate = strictBounding;

                    // Cache bounding boxes and get Brep with bounding box into list
                    List<BrepBB> breps = new List<BrepBB>();
                    foreach (Brep brep in bAs)
                    {
                        // Repeated Brep objects within one solve reuse their cached box. The
                        // ContainsKey check prevents a duplicate-key throw on Add.
                        if (bb_cache.ContainsKey(brep))
                        {
                            breps.Add(new BrepBB(brep, bb_cache[brep]));
                        }
                        else
                        {
                            BoundingBox box = brep.GetBoundingBox(accurate);

                            breps.Add(new BrepBB(brep, box));

                            bb_cache.Add(brep, box);
                        }
                    }

                    // Start fastsolidunion process on different thread
                    task = Task.Run(() => ComputeUnion(breps, tol, strict), CancelToken);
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
                    // The 0.001 default only matters if the input gives nothing. The input itself
                    // defaults to the document tolerance.
                    double tol = 0.001;
                    if (!DA.GetData(1, ref tol))
                    {
                        return;
                    }
                    // Makes list of breps instead of list of GHBreps
                    List<Brep> bAs = new List<Brep>();
                    foreach (GH_Brep a in A)
                    {
                        bAs.Add(a.Value);
                    }

                    Boolean strict = trueIntersection;
                    Boolean accurate = strictBounding;


                    // Cache bounding boxes and get Brep with bounding box into list
                    List<BrepBB> breps = new List<BrepBB>();
                    foreach (Brep brep in bAs)
                    {
                        if (bb_cache.ContainsKey(brep))
                        {
                            breps.Add(new BrepBB(brep, bb_cache[brep]));
                        }
                        else
                        {
                            BoundingBox box = brep.GetBoundingBox(accurate);

                            breps.Add(new BrepBB(brep, box));

                            bb_cache.Add(brep, box);
                        }
                    }

                    // Perform union
                    rc = ComputeUnion(breps, tol, strict);

                }
            }

            if (rc != null)
            {
                // Edited results set data
                DA.SetDataList(0, rc.Union);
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
            // The cheap box test runs first, so the costly intersection only runs for overlapping
            // boxes.
            if (Excludes(bbox, bbox2))
            {
                return Relation.Outside;
            }
            Curve[] ci; Point3d[] pi;
            // The intersection uses a fixed 0.0001 tolerance, independent of the union tolerance
            // input.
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
            // With no crossings, one point on each brep's first edge decides whether it lies inside
            // the other.
            if (!brep.IsPointInside(b2.Edges[0].PointAtStart, 0.00001, false) && !b2.IsPointInside(brep.Edges[0].PointAtStart, 0.00001, false))
            {
                return Relation.Outside;
            }
            return Relation.Inside;
        }

        // True if the bounding boxes do not overlap
        private static Boolean Excludes(BoundingBox b0, BoundingBox b1)
        {
            // The comparisons are strict, so boxes sharing only a face, edge or corner count as
            // overlapping.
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
            get { return Sasquatch.Properties.Resource.FastSolidUnion; }
        }

        /// <summary>
        /// Give the component a unique ID
        /// </summary>
        public override System.Guid ComponentGuid
        {
            get { return new Guid("1b05f28a-6b14-488a-ab1d-6dfe292ed51b"); }
        }
    }
}
