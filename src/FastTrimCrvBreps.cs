/*
 * Splits one curve wherever it crosses any of a list of breps, and sorts the pieces into those
 * inside some closed brep and those outside all of them. SolveInstance reads the curve, cutters
 * and tolerances, pairs each brep with a bounding box from cutterCache, and hands them to
 * ComputeSplit. That runs as a queued task in the pre-solve pass, or inline otherwise.
 * ComputeSplit skips cutters whose boxes miss the curve's box, splits once with all collected
 * parameters, and classifies each piece by its midpoint. The caches are replaced before and after
 * each solution and when values change.
 */
using System;
using Grasshopper.Kernel;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel.Types;
using System.Linq;
using Sasquatch.Properties;

namespace Sasquatch
{
    public class FastTrimCrvBreps : GH_TaskCapableComponent<FastTrimCrvBreps.SolveResults>
    {
        private Dictionary<Curve, BoundingBox> curveCache;
        /// <summary>
        /// Bounding box for each cutter brep, reused within one solution and replaced by an empty
        /// dictionary around it.
        /// </summary>
        private Dictionary<Brep, BoundingBox> cutterCache;

        public FastTrimCrvBreps() : base("Fast Trim Curve with Breps", "TrimCrv", "Splits and Trims a curve with a collection of breps. Multithreaded with bounding box check.", "Sasquatch", "Curve")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to split.", GH_ParamAccess.item);
            pManager.AddBrepParameter("Brep", "B", "Breps to use a splitting objects. Accepts open breps but results will always be filtered to the outside curve output.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance for splitting. Default is document tolerance.", GH_ParamAccess.item, DocumentTolerance());
            pManager.AddNumberParameter("Angle Tolerance", "A", "Angle Tolerance for splitting. Default is document tolerance * 0.1", GH_ParamAccess.item, DocumentAngleTolerance());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves Inside", "Ci", "Resulting curves inside at least one closed brep.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Curve Outside", "Co", "Resulting curves outside of all closed breps.", GH_ParamAccess.list);
        }

        private static SolveResults ComputeSplit(Curve curve, List<Tuple<Brep, BoundingBox>> cutters, double tolerance, double angleTolerance)
        {
            SolveResults result = new SolveResults();
            // Accurate box of the curve, compared with each cutter's box to skip intersection
            // tests that cannot hit.
            var cBB = curve.GetBoundingBox(true);
            List<double> totalParams = new List<double>();
            foreach (Tuple<Brep, BoundingBox> cutter in cutters)
            {
                // Excludes is true only when the boxes are separated on some axis, so boxes that
                // merely touch are still tested.
                if (Excludes(cBB, cutter.Item2))
                    continue; // don't do intersection since boxes are disjoint
                double[] paramsB;
                // paramsB receives the parameters on the curve where it meets this brep.
                Intersection.CurveBrep(curve, cutter.Item1, tolerance, angleTolerance, out paramsB);
                if (paramsB == null || (paramsB != null && paramsB.Length == 0))
                    continue;

                // Parameters from every cutter go into one list, so the curve is split only once.
                totalParams.AddRange(paramsB);
            }
            Curve[] segments;
            // Splitting with an empty parameter list is avoided; with no crossings, or crossings
            // only at the curve's ends where Split fails, the unsplit curve forms the only segment.
            if (totalParams.Count > 0)
                segments = curve.Split(totalParams) ?? new Curve[] { curve };
            else
                segments = new Curve[] { curve };

            List<Curve> inside = new List<Curve>();
            List<Curve> outside = new List<Curve>();

            foreach (Curve segment in segments)
            {
                // The midpoint by arc length stands for the whole piece, since no cutter crosses
                // the curve between consecutive split parameters.
                Point3d evaluationPoint = segment.PointAtNormalizedLength(0.5);
                bool isInside = false;
                foreach (Tuple<Brep, BoundingBox> cutter in cutters)
                {
                    // The cheap box test runs first. Open breps never count as containing a point,
                    // and with strictlyIn set, a midpoint lying on the surface within tolerance
                    // counts as outside.
                    if (cutter.Item2.Contains(evaluationPoint) && cutter.Item1.IsSolid && cutter.Item1.IsPointInside(evaluationPoint, tolerance, true))
                    {
                        isInside = true;
                        // One containing brep is enough, so the remaining cutters are not checked.
                        break;
                    }
                }
                if (isInside)
                    inside.Add(segment);
                else
                    outside.Add(segment);
            }

            result.Inside = inside;
            result.Outside = outside;
            return result;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Pre-solve pass: inputs are gathered and boxes built on this thread, and ComputeSplit
            // is queued as a task under CancelToken.
            if (InPreSolve)
            {
                //Collect data
                Curve curve = null;
                List<GH_Brep> cutter_list = new List<GH_Brep>();
                // These values are overwritten by GetData, because the tolerance inputs carry
                // their own defaults.
                double tol = 0.001;
                double aTol = 0.01;
                // Boxes are always requested in accurate mode in this component.
                bool isAccurate = true;
                //Access curve and cutters
                System.Threading.Tasks.Task<SolveResults> task = null;
                if (DA.GetData(0, ref curve) && DA.GetDataList(1, cutter_list) && DA.GetData(2, ref tol) && DA.GetData(3, ref aTol))
                {
                    List<Brep> cutters = new List<Brep>();
                    foreach (GH_Brep b in cutter_list)
                        cutters.Add(b.Value);

                    var cutterBBs = new List<Tuple<Brep, BoundingBox>>();
                    foreach (Brep b in cutters)
                    {
                        if (cutterCache.ContainsKey(b))
                            cutterBBs.Add(new Tuple<Brep, BoundingBox>(b, cutterCache[b]));
                        else
                        {
                            BoundingBox box = b.GetBoundingBox(isAccurate);
                            cutterBBs.Add(new Tuple<Brep, BoundingBox>(b, box));
                            cutterCache.Add(b, box);
                        }
                    }
                    // The lambda captures lists built for this iteration only.
                    task = System.Threading.Tasks.Task.Run(() => ComputeSplit(curve, cutterBBs, tol, aTol), CancelToken);
                }
                // The entry is added even when null, so each iteration keeps one entry in order.
                TaskList.Add(task);
                return;
            }

            SolveResults result;
            // No task result for this iteration, so the same gathering and split run inline.
            if (!GetSolveResults(DA, out result))
            {
                //Collect data
                Curve curve = null;
                List<GH_Brep> cutterList = new List<GH_Brep>();
                double tol = 0.001;
                double aTol = 0.01;
                bool isAccurate = true;
                //Get Data
                if (DA.GetData(0, ref curve) && DA.GetDataList(1, cutterList) && DA.GetData(2, ref tol) && DA.GetData(3, ref aTol))
                {

                    List<Brep> cutters = new List<Brep>();
                    foreach (GH_Brep b in cutterList)
                        cutters.Add(b.Value);
                    var cutterBBs = new List<Tuple<Brep, BoundingBox>>();
                    foreach (Brep b in cutters)
                    {
                        if (cutterCache.ContainsKey(b))
                            cutterBBs.Add(new Tuple<Brep, BoundingBox>(b, cutterCache[b]));
                        else
                        {
                            BoundingBox box = b.GetBoundingBox(isAccurate);
                            cutterBBs.Add(new Tuple<Brep, BoundingBox>(b, box));
                            cutterCache.Add(b, box);
                        }
                    }

                    result = ComputeSplit(curve, cutterBBs, tol, aTol);
                }
                else
                    return;
            }

            if (result != null)
            {
                DA.SetDataList(0, result.Inside);
                DA.SetDataList(1, result.Outside);
            }
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            //Clear Cache
            curveCache = new Dictionary<Curve, BoundingBox>();
            cutterCache = new Dictionary<Brep, BoundingBox>();
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            //Clear Cache
            curveCache = new Dictionary<Curve, BoundingBox>();
            // Starting each solution empty keeps boxes from earlier inputs out of the lookup.
            cutterCache = new Dictionary<Brep, BoundingBox>();
        }

        protected override void ValuesChanged()
        {
            base.ValuesChanged();
            //Clear Cache
            curveCache = new Dictionary<Curve, BoundingBox>();
            cutterCache = new Dictionary<Brep, BoundingBox>();
        }

        /// <summary>
        /// Axis-aligned separation test that returns true when the boxes are disjoint on at least
        /// one axis. Example: b0 spans x 0..2 and b1 spans x 3..5, so b1.Min.X of 3 exceeds
        /// b0.Max.X of 2 and the result is true. If b1 began at x 2, the boxes would touch and the
        /// check would fall through to y and z.
        /// </summary>
        private static bool Excludes(BoundingBox b0, BoundingBox b1)
        {
            //separating along x
            if ((b1.Max.X < b0.Min.X) || (b1.Min.X > b0.Max.X))
                return true;
            //separating along y
            if ((b1.Max.Y < b0.Min.Y) || (b1.Min.Y > b0.Max.Y))
                return true;
            //separating along z
            if ((b1.Max.Z < b0.Min.Z) || (b1.Min.Z > b0.Max.Z))
                return true;

            return false;
        }
        
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource.FastTrimCrvBreps;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("a887b62d-a629-423e-a532-a7fb97a45847"); }
        }

        /// <summary>
        /// One iteration's split pieces, passed from the task to the output pass.
        /// </summary>
        public class SolveResults
        {
            public List<Curve> Inside { get; set; }
            public List<Curve> Outside { get; set; }
        }
    }
}
