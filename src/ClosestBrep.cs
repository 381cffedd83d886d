/*
 * Finds which brep in a list lies closest to one point, and reports its index, the closest point
 * on it and the surface normal there. SolveInstance reads the inputs and builds a bounding box for
 * each brep, reusing bb_cache within a solution. It passes breps and boxes, in matching order, to
 * ComputeClosest. That work runs as a background task queued in the pre-solve pass, or inline when
 * no task result is available. ComputeClosest prunes candidates by box distance before running
 * exact closest-point queries, and the strictBounding menu toggle, saved with the file, chooses
 * between accurate and loose boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using System.Linq;
using Sasquatch.Properties;
using System.Collections.Concurrent;
using Rhino.Display;
using System.Drawing;

namespace Sasquatch
{
    /// <summary>
    /// Finds the closest brep to a point.
    /// </summary>
    public class ClosestBrep : GH_TaskCapableComponent<ClosestBrep.SolveResults>
    {
        /// <summary>
        /// Keyed by the Brep objects themselves and filled on the UI thread in SolveInstance;
        /// ComputeClosest only ever receives plain lists. The field is replaced with an empty
        /// dictionary in BeforeSolveInstance, AfterSolveInstance and ValuesChanged, so entries last
        /// at most one solution.
        /// </summary>
        private Dictionary<Brep, BoundingBox> bb_cache = new Dictionary<Brep, BoundingBox>();
        //Option to compute only points - if user doesn't need normals
        readonly bool computeNormal = true;

        /// <summary>
        /// Passed to Brep.GetBoundingBox as its accuracy flag, so true asks for tight boxes; it is
        /// persisted by Write and Read and flipped from the context menu.
        /// </summary>
        public bool strictBounding = true;

        public ClosestBrep()
          : base("Closest Brep", "ClosestB", "Find the closest Brep to a Point", "Sasquatch", "Brep")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The key must match the one Read looks up, or saved files lose the setting.
            writer.SetBoolean("strictClosestBrep", this.strictBounding);
            return base.Write(writer);
        }


        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetBoolean leaves the field at its default of true when a file has no such key.
            reader.TryGetBoolean("strictClosestBrep", ref this.strictBounding);
            return base.Read(reader);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // The last argument shows the item as checked while strictBounding is true.
            var toggleItem = Menu_AppendItem(menu, "Accurate Bounding Boxes", Menu_BoundingClicked, true, this.strictBounding);
            toggleItem.ToolTipText = "When checked computes accurate bounding boxes to narrow " +
                "down closest brep results. Unchecking computes loose bounding boxes, which may be faster in some siuations.";
        }

        void Menu_BoundingClicked(object sender, EventArgs e)
        {
            // Recorded before the flip so undo restores the previous mode. ExpireSolution(true)
            // then recomputes, and because BeforeSolveInstance empties the cache, boxes are
            // rebuilt in the new mode.
            RecordUndoEvent("Accurate Bounding");
            this.strictBounding = !this.strictBounding;
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "B", "Breps as list", GH_ParamAccess.list);
            pManager.AddPointParameter("Point", "P", "Point to search from", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Brep Index", "I", "Index of closest Brep", GH_ParamAccess.item);
            pManager.AddPointParameter("Closest Point", "P", "Closest point on Brep", GH_ParamAccess.item);
            pManager.AddVectorParameter("Closest Normal", "N", "Closest normal on Brep", GH_ParamAccess.item);
        }

        /// <summary>
        /// Narrows the candidates with bounding boxes and then runs exact closest-point queries
        /// only on those left. Returns a null Index when the counts differ or no candidate yields a
        /// point, or when the brep list is empty.
        /// </summary>
        private static SolveResults ComputeClosest(List<Brep> breps, List<BoundingBox> boxes, Point3d point, bool computeNormal)
        {
            // Index stays null unless some candidate brep yields a point; Point and Normal also
            // stay null in that case.
            SolveResults result = new SolveResults() { Index = null };
            // Breps and boxes are paired by position, so a count mismatch abandons the search
            // instead of pairing wrong items.
            if (breps.Count == boxes.Count && breps.Count > 0)
            {
                //Combine into tuple
                Tuple<Brep, BoundingBox, int>[] breps_bbs = new Tuple<Brep, BoundingBox, int>[breps.Count];
                for (int i = 0; i < breps_bbs.Length; i++)
                {
                    // Item3 keeps the original list index, because the sort below reorders the
                    // tuples.
                    breps_bbs[i] = new Tuple<Brep, BoundingBox, int>(breps[i], boxes[i], i);
                }
                //Sort based on BoundingBox distance to point
                double[] distances = new double[breps.Count];
                HashSet<int> goods = new HashSet<int>();
                for (int i = 0; i < breps_bbs.Length; i++)
                {
                    // Squared distance from the point to the nearest spot on the box, which is
                    // zero when the point is inside. It is a lower bound on the distance to the
                    // brep the box encloses.
                    distances[i] = breps_bbs[i].Item2.ClosestPoint(point).DistanceToSquared(point);
                    //While we're in the loop - check for containment in the boxes (as potential solutions)
                    if (breps_bbs[i].Item2.Contains(point))
                        goods.Add(breps_bbs[i].Item3);
                }
                // Sorts both arrays together by these distances, so breps_bbs[0] holds the brep
                // whose box is nearest.
                Array.Sort(distances, breps_bbs);

                //Add the closest as a potential brep
                goods.Add(breps_bbs[0].Item3);
                //Then find anything overlapping with our closer distance
                double maxDist = breps_bbs[0].Item2.FurthestPoint(point).DistanceToSquared(point);
                // The first brep lies inside its box, so it is no farther than that box's farthest
                // point; only boxes starting closer than maxDist can hold a nearer brep. Example:
                // the nearest box is at squared distance 4 and its far point at 25. A box at 9
                // stays a candidate, while a box at 30 cannot win and, since later boxes are
                // farther still, ends the loop.
                for (int i = 1; i < breps_bbs.Length; i++)
                {
                    if (distances[i] < maxDist)
                        goods.Add(breps_bbs[i].Item3);
                    else //Since sorted, shouldn't be any other boxes overlapping
                        break;
                }

                // A bestDist of -1 marks that no candidate has succeeded yet, since real squared
                // distances are never negative.
                Brep bestBrep = null;
                double bestDist = -1;
                Point3d? bestPoint = null;
                Vector3d? bestNormal = null;
                // goods is a set, so a brep found both by containment and by distance is measured
                // once. Its order does not matter, because only a strictly smaller distance
                // replaces the current best.
                foreach (int b in goods)
                {
                    if (computeNormal)
                    {
                        //We can brute-force instead
                        Point3d cp;
                        ComponentIndex ci;
                        double u, v;
                        Vector3d normal;
                        //Try to find Normals, if impossible then do not care about this Brep and keep going
                        if (breps[b].ClosestPoint(point, out cp, out ci, out u, out v, 0, out normal))
                        {
                            double dist = cp.DistanceToSquared(point);

                            if (bestDist == -1)
                            {
                                bestDist = dist;
                                bestBrep = breps[b];
                                bestPoint = cp;
                                bestNormal = normal;
                            }
                            //Since we have two Breps to choose from - choose the lesser distance
                            else if (dist < bestDist)
                            {
                                bestDist = dist;
                                bestBrep = breps[b];
                                bestPoint = cp;
                                bestNormal = normal;
                            }
                        }
                    }
                    else
                    {
                        // Taken only when normals are not wanted; this branch leaves bestNormal
                        // null.
                        Point3d potentialPoint = breps[b].ClosestPoint(point);
                        // Point3d.Unset signals a failed query, so such a brep is skipped.
                        if (potentialPoint != Point3d.Unset)
                        {
                            double dist = potentialPoint.DistanceToSquared(point);

                            if (bestDist == -1)
                            {
                                bestDist = dist;
                                bestBrep = breps[b];
                                bestPoint = potentialPoint;
                            }
                            //Since we have two Breps to choose from - choose the lesser distance
                            else if (dist < bestDist)
                            {
                                bestDist = dist;
                                bestBrep = breps[b];
                                bestPoint = potentialPoint;
                            }
                        }
                    }
                }
                // IndexOf finds the first equal entry, so a brep listed twice reports its earlier
                // index.
                if (bestBrep != null)
                    result.Index = breps.IndexOf(bestBrep);

                result.Point = bestPoint;
                result.Normal = bestNormal;
            }
                

            
            return result;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // In the pre-solve pass, inputs are gathered and boxes built on this thread; only
            // ComputeClosest runs as a task that honours CancelToken.
            if (InPreSolve)
            {
                //Collect data
                List<Brep> breps = new List<Brep>() { };
                List<GH_Brep> brepList = new List<GH_Brep>();
                Point3d point = new Point3d();
                //Access breps and point
                System.Threading.Tasks.Task<SolveResults> task = null;
                if (DA.GetDataList(0, brepList) && DA.GetData(1, ref point))
                {
                    foreach (GH_Brep b in brepList)
                        breps.Add(b.Value);
                    var boxes = new List<BoundingBox>();
                    foreach (Brep b in breps)
                    {
                        if (bb_cache.ContainsKey(b))
                            boxes.Add(bb_cache[b]);
                        else
                        {
                            BoundingBox box = b.GetBoundingBox(strictBounding);
                            boxes.Add(box);
                            bb_cache.Add(b, box);
                        }
                    }
                    // The lambda captures lists created for this iteration alone, so later
                    // iterations cannot change what the task sees.
                    task = System.Threading.Tasks.Task.Run(() => ComputeClosest(breps, boxes, point, computeNormal), CancelToken);
                }
                // The entry is added even when the task is null, keeping one entry per iteration
                // in order.
                TaskList.Add(task);
                return;
            }

            SolveResults result;
            // Reached in the output pass, or when tasks are not used. If no task result exists for
            // this iteration, the same gathering and search run inline.
            if (!GetSolveResults(DA, out result))
            {
                //Collect data
                List<Brep> breps = new List<Brep>() { };
                List<GH_Brep> brepList = new List<GH_Brep>();
                if (!DA.GetDataList(0, brepList))
                {
                    return;
                }
                Point3d point = new Point3d();
                if (!DA.GetData(1, ref point))
                {
                    return;
                }
                foreach (GH_Brep b in brepList)
                    breps.Add(b.Value);


                var boxes = new List<BoundingBox>();
                foreach (Brep b in breps)
                {
                    if (bb_cache.ContainsKey(b))
                        boxes.Add(bb_cache[b]);
                    else
                    {
                        BoundingBox box = b.GetBoundingBox(strictBounding);
                        boxes.Add(box);
                        bb_cache.Add(b, box);
                    }
                }

                result = ComputeClosest(breps, boxes, point, computeNormal);                
            }

            if (result != null)
            {
                // The normal output is written only when normals were computed.
                if (computeNormal)
                {
                    DA.SetData(0, result.Index);
                    DA.SetData(1, result.Point);
                    DA.SetData(2, result.Normal);
                }
                else
                {
                    DA.SetData(0, result.Index);
                    DA.SetData(1, result.Point);
                }
            }
        }

        protected override void AfterSolveInstance()
        {
            // Dropping the dictionary after the solution releases its references to the input
            // breps.
            base.AfterSolveInstance();
            //Clear Cache
            bb_cache = new Dictionary<Brep, BoundingBox>();
        }

        protected override void BeforeSolveInstance()
        {
            // Starting each solution empty means boxes built under the other accuracy mode, or for
            // earlier inputs, are never reused.
            base.BeforeSolveInstance();
            //Clear Cache
            bb_cache = new Dictionary<Brep, BoundingBox>();
        }

        protected override void ValuesChanged()
        {
            base.ValuesChanged();
            //Clear Cache
            bb_cache = new Dictionary<Brep, BoundingBox>();
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource.ClosestBrep;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved components by this identifier, so changing it breaks
            // loading of existing files.
            get { return new Guid("39976a04-5734-44a5-a0f4-6a106a6bdaa2"); }
        }
        /// <summary>
        /// Carries one iteration's outcome from the background task to the output pass; the
        /// nullable members let null mean that nothing was found.
        /// </summary>
        public class SolveResults
        {
            public int? Index { get; set; }
            public Point3d? Point { get; set; }
            public Vector3d? Normal { get; set; }
        }
    }
}
