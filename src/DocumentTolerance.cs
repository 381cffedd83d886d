using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    /// <summary>
    /// Grasshopper component that outputs the active document's absolute tolerance scaled by a
    /// factor.
    /// </summary>
    public class DocumentTolerance : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DocumentTolerance class.
        /// </summary>
        public DocumentTolerance()
          : base("Document Tolerance", "DocTol",
              "Retrieves the active Rhino document's absolute tolerance.",
              "Sasquatch", "Utilities")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // With factor 1 the tolerance passes through; for a tolerance of 0.001 and factor 10
            // the output is 0.01.
            pManager.AddNumberParameter("Factor", "F", "Factor to multiply tolerance by", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Absolute Tolerance", "T", "The Rhino document's absolute tolerance.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double input = 1;
            if(!DA.GetData(0, ref input)) {return;}

            // The tolerance is read on each solve rather than cached, so it reflects the document
            // at recompute time.
            DA.SetData(0, DocumentTolerance()* input );
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.DocumentAbsoluteTolerance;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("99398aed-b19d-446b-bd65-9e18ec5ab4f9"); }
        }
    }
}
