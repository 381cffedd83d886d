using Grasshopper.Kernel;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Sasquatch
{
    /// <summary>
    /// OffsetBrep Component
    /// </summary>
    public class OffsetBrep : GH_TaskCapableComponent<OffsetBrep.SolveResults>
    {        
        /// <summary>
        /// Initializes a new instance of the OffsetBrep class.
        /// </summary>
        public OffsetBrep()
          : base("Offset Brep", "OffsetBrep", "Offsets a brep into an open or solid shell.", "Sasquatch", "Brep")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep to offset.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset Distance", "D", "Distance to offset brep.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Solid", "S", "True to output a sold offset with walls.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Sharp Edges", "E", "True to output sharp edges. False to round edges.", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance for offset. Default is document tolerance", GH_ParamAccess.item, DocumentTolerance());
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Offset", "O", "Offset results.", GH_ParamAccess.list);
        }

        private static SolveResults ComputeOffset(Brep brep, double offset, bool solid, bool sharp, double tolerance)
        {
            var results = new SolveResults();
            var breps = new List<Brep>();
            // A zero distance skips the offset call and returns the input brep unchanged.
            if (offset != 0)
                breps.AddRange(Brep.CreateOffsetBrep(brep, offset, solid, sharp, tolerance, out var breps1, out var breps2));
            else
                breps.Add(brep);
            results.Offset = breps;
            return results;
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The first pass only starts a background task for each iteration; the second pass
            // collects the results in the same order.
            if (InPreSolve)
            {
                Brep brep = null;
                double offset = 0;
                var solid = false;
                var sharp = true;
                // These defaults are overwritten by the input values, since every input must be
                // read before a task starts.
                var tolerance = 0.001;

                Task<SolveResults> task = null;
                if (DA.GetData(0, ref brep) && DA.GetData(1, ref offset) && DA.GetData(2, ref solid) && DA.GetData(3, ref sharp) && DA.GetData(4,ref tolerance))
                    task = Task.Run(() => ComputeOffset(brep, offset, solid, sharp, tolerance), CancelToken);
                // A null task is added on purpose when inputs are missing, so task indices stay
                // aligned with iterations.
                TaskList.Add(task);
                return;
            }

            // When no task result exists, for example when solving without tasks, the offset is
            // computed here synchronously.
            if (!GetSolveResults(DA, out var result))
            {
                Brep brep = null;
                if (!DA.GetData(0, ref brep)) { return; }
                double offset = 0;
                if (!DA.GetData(1, ref offset)) { return; }
                var solid = false;
                if (!DA.GetData(2, ref solid)) { return; }
                var sharp = true;
                if (!DA.GetData(3, ref sharp)) { return; }
                var tolerance = 0.001;
                if (!DA.GetData(4, ref tolerance)) { return; }
                result = ComputeOffset(brep, offset, solid, sharp, tolerance);
            }

            if (result != null)
                DA.SetDataList(0, result.Offset);

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.OffsetBrep;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("6cdef47f-ee3e-4c25-98fc-35c7e49ff3bd"); }
        }

        public class SolveResults
        {
            public List<Brep> Offset { get; set; }
        }
    }
}
