/*
 * Grasshopper task-capable component that trims one brep by a single plane, keeping the side
 * behind the plane, optionally reversed, and capping the pieces when the input is solid. During
 * pre-solve, each iteration's inputs are read and ComputeTrim is queued as a task. The output pass
 * takes the task's SolveResults or, lacking one, recomputes synchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Sasquatch
{
    public class TrimWithPlane : GH_TaskCapableComponent<TrimWithPlane.SolveResults>
    {
        public TrimWithPlane()
            : base("Trim With Plane", "TrimPl",
                "Trim breps using a plane", "Sasquatch", "Brep")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep to trim.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Plane to trim brep with.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Plane Direction", "D", "True keeps geometry in negative direction of plane, False keeps geometry in positive direction.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Cap", "C", "True to cap geometry after trimming. Only caps solid geometry.", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Tolerance", "T", "Optional trim tolerance. Defaults to document tolerance.", GH_ParamAccess.item, DocumentTolerance());
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Trimmed Breps", "B", "Result of trimming", GH_ParamAccess.list);
        }

        static private SolveResults ComputeTrim(Brep brep, Plane plane, bool direction, bool cap, double tolerance)
        {
            var result = new SolveResults();

            if(!direction)
            {
                // plane is a struct parameter passed by value, so flipping reverses its normal for
                // this call only and makes Trim keep the opposite side.
                plane.Flip();
            }

            bool capBrep = false;
            if(cap)
            {
                // Only a solid input is capped; an open brep is returned uncapped even when Cap is
                // true.
                capBrep = brep.IsSolid;
            }

            // The single-element list runs the per-piece trimming once for the input brep, and
            // every resulting piece is collected into trimmed.
            var breps = new List<Brep> { brep };
            var trimmed = new List<Brep>();

            foreach (Brep b in breps)
            {
                Brep[] split = b.Trim(plane, tolerance);
                // An empty trim result keeps b whole only when its first edge's start point lies
                // within tolerance of the plane, for example 0.0005 away with tolerance 0.001.
                // Otherwise nothing is output for b.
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
                        // When capping fails, CapPlanarHoles yields null and the open piece is
                        // output instead.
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

            result.Trimmed = trimmed;

            return result;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (InPreSolve)
            {
                Brep brep = new Brep();
                Plane plane = new Plane();
                bool direction = true;
                bool cap = true;
                double tolerance = DocumentTolerance();

                // A null task is added for iterations with missing inputs, so the task list stays
                // aligned with the iterations.
                Task<SolveResults> task = null;
                if (DA.GetData(0, ref brep) && DA.GetData(1, ref plane) && DA.GetData(2, ref direction) && DA.GetData(3, ref cap) && DA.GetData(4, ref tolerance))
                {
                    task = Task.Run(() => ComputeTrim(brep, plane, direction, cap, tolerance), CancelToken);
                }
                TaskList.Add(task);
                return;
            }

            // Without a stored result, as when multithreading is off, the inputs are read again
            // and the trim is computed here.
            if (!GetSolveResults(DA, out SolveResults result))
            {
                Brep brep = new Brep();
                if (!DA.GetData(0, ref brep)) { return; }
                Plane plane = new Plane();
                if (!DA.GetData(1, ref plane)) { return; }
                bool direction = true;
                if (!DA.GetData(2, ref direction)) { return; }
                bool cap = true;
                if (!DA.GetData(3, ref cap)) { return; }
                double tolerance = DocumentTolerance();
                if (!DA.GetData(4, ref tolerance)) { return; }

                result = ComputeTrim(brep, plane, direction, cap, tolerance);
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
                return Properties.Resource.TrimWithPlane;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("a725d81b-2e91-429f-af46-152f07c50617"); }
        }

        /// <summary>
        /// Holds the trimmed pieces passed from the task to the output pass.
        /// </summary>
        public class SolveResults
        {
            public List<Brep> Trimmed { get; set; }
        }
    }
}
