/*
 * Grasshopper task-capable component that cuts one brep successively by a list of planes, keeping
 * the side behind each plane and optionally capping solid results. The pre-solve pass reads inputs
 * and queues ComputeTrim as a task for each iteration. The second pass collects results through
 * GetSolveResults and falls back to a synchronous ComputeTrim when none is available.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Sasquatch
{
    public class TrimWithManyPlanes : GH_TaskCapableComponent<TrimWithManyPlanes.SolveResults>
    {
        public TrimWithManyPlanes()
            : base("Trim With Many Planes", "TrimPlMany",
                "Trim breps using a set of planes", "Sasquatch", "Brep")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep to trim.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Planes", "P", "Planes to trim brep with.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Plane Direction", "D", "True keeps geometry in negative direction of plane, False keeps geometry in positive direction.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Cap", "C", "True to cap geometry after trimming. Only caps solid geometry.", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Tolerance", "T", "Optional trim tolerance. Defaults to document tolerance.", GH_ParamAccess.item, DocumentTolerance());
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Trimmed Breps", "B", "Result of trimming", GH_ParamAccess.list);
        }

        /// <summary>
        /// Each plane trims every piece left by the previous plane. For example, a brep split into
        /// two pieces by the first plane gives two inputs to the second plane. With an empty plane
        /// list, the input brep is returned unchanged.
        /// </summary>
        static private SolveResults ComputeTrim(Brep brep, List<Plane> planes, bool direction, bool cap, double tolerance)
        {
            var result = new SolveResults();

            if (!direction)
            {
                // Plane is a struct, so each copy is flipped and collected into a new list. The
                // caller's list is left unmodified, and the reversed normals make Trim keep the
                // opposite side.
                var flippedPlanes = new List<Plane>();
                foreach (Plane pl in planes)
                {
                    Plane flipped = pl;
                    flipped.Flip();
                    flippedPlanes.Add(flipped);
                }
                planes = flippedPlanes;
            }

            bool capBrep = false;
            if (cap)
            {
                // Capping is decided once, from the original brep: an open input is never capped,
                // even when a trimmed piece could be closed.
                capBrep = brep.IsSolid;
            }

            List<Brep> breps = new List<Brep> { brep };

            foreach (Plane plane in planes)
            {
                var trimmed = new List<Brep>();
                foreach (Brep b in breps)
                {
                    Brep[] split = b.Trim(plane, tolerance);
                    // An empty trim result keeps b whole only when its first edge's start point
                    // lies within tolerance of the plane, for example 0.0005 away with tolerance
                    // 0.001. Otherwise b is dropped from the results.
                    if (split.Length == 0)
                    {
                        Point3d closePoint = b.Edges[0].PointAtStart;

                        if (plane.DistanceTo(closePoint) <= tolerance)
                        {
                            split = new Brep[] { b };
                        }
                    }

                    if (!capBrep)
                    {
                        trimmed.AddRange(split);
                    }
                    else
                    {
                        foreach (Brep bSplit in split)
                        {
                            // CapPlanarHoles returns null when it cannot cap, so the uncapped
                            // piece is kept instead of being lost; capped pieces are what the next
                            // plane trims.
                            Brep splitCap = bSplit.CapPlanarHoles(tolerance);
                            if (splitCap != null)
                            {
                                trimmed.Add(splitCap);
                            }
                            else
                            {
                                trimmed.Add(bSplit);
                            }
                        }
                    }
                }
                // A fresh list replaces breps, so the next plane iterates over this step's output.
                breps = new List<Brep>(trimmed);
            }

            result.Trimmed = breps;

            return result;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (InPreSolve)
            {
                Brep brep = new Brep();
                List<Plane> planes = new List<Plane>();
                bool direction = true;
                bool cap = true;
                double tolerance = DocumentTolerance();

                // A null task is still added when inputs are missing, so the task list keeps one
                // entry per iteration and results line up with their iterations.
                Task<SolveResults> task = null;
                if (DA.GetData(0, ref brep) && DA.GetDataList(1, planes) && DA.GetData(2, ref direction) && DA.GetData(3, ref cap) && DA.GetData(4, ref tolerance))
                {
                    task = Task.Run(() => ComputeTrim(brep, planes, direction, cap, tolerance), CancelToken);
                }
                TaskList.Add(task);
                return;
            }

            // When no task result is available, for example with multithreading off, the inputs
            // are read again and the trim runs on this thread.
            if (!GetSolveResults(DA, out SolveResults result))
            {
                Brep brep = new Brep();
                if (!DA.GetData(0, ref brep)) { return; }
                List<Plane> planes = new List<Plane>();
                if (!DA.GetDataList(1, planes)) { return; }
                bool direction = true;
                if (!DA.GetData(2, ref direction)) { return; }
                bool cap = true;
                if (!DA.GetData(3, ref cap)) { return; }
                double tolerance = DocumentTolerance();
                if (!DA.GetData(4, ref tolerance)) { return; }

                result = ComputeTrim(brep, planes, direction, cap, tolerance);
            }

            if (result != null)
            {
                DA.SetDataList(0, result.Trimmed);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.TrimWithPlanes;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("6a5517ae-7b08-4e29-bec9-7247ed844351"); }
        }

        /// <summary>
        /// Carries ComputeTrim's output from the worker task back to the output pass.
        /// </summary>
        public class SolveResults
        {
            public List<Brep> Trimmed { get; set; }
        }
    }
}
