using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;

namespace Sasquatch
{
    /// <summary>
    /// Grasshopper component that outputs the name of the document's model unit system as text.
    /// </summary>
    public class DocumentUnits : GH_Component
    {
        /// <summary>
        /// The document is captured when the component is constructed, and again on each solve.
        /// </summary>
        private RhinoDoc RhinoDocument;

        /// <summary>
        /// Initializes a new instance of the DocumentUnits class.
        /// </summary>
        public DocumentUnits()
          : base("Document Units", "DocUnit",
              "Retrieves the active Rhino document's model units",
              "Sasquatch", "Utilities")
        {
            RhinoDocument = RhinoDoc.ActiveDoc;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Units", "U", "The active Rhino document's model units.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDocument = RhinoDoc.ActiveDoc;
            // The four flags choose which form of the unit name is returned; changing them changes
            // the output text that downstream components may match.
            DA.SetData(0, RhinoDocument.GetUnitSystemName(true, false, false, true));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.DocumentUnits;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("9d216922-1964-4d23-99bb-7814594b8c38"); }
        }
    }
}
