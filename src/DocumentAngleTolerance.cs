using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;


namespace Sasquatch
{
    /// <summary>
    /// Grasshopper component that outputs the active document's angle tolerance, in radians, scaled
    /// by a factor.
    /// </summary>
    public class DocumentAngleTolerance : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DocumentAngleTolerance class.
        /// </summary>
        public DocumentAngleTolerance()
          : base("Document Angle Tolerance", "DocAngleTol",
              "Retrieves the active Rhino document's angle tolerance in radians.",
              "Sasquatch", "Utilities")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The default factor of 1 returns the tolerance unchanged; a factor of 0.5 halves it,
            // and a negative factor gives a negative result.
            pManager.AddNumberParameter("Factor", "F", "Factor to multiply tolerance by", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Angle Tolerance", "T", "The Rhino document's absolute tolerance in radians.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double input = 1;
            if (!DA.GetData(0, ref input)) { return; }

            // The tolerance is read on each solve, so a change in the document shows after the
            // component recomputes.
            DA.SetData(0, DocumentAngleTolerance() * input);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.DocumentAngleTolerance;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("75a2844a-4175-491f-9786-50e78f4e72b5"); }
        }
    }
}
