using System;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

using Sasquatch.Properties;

namespace Sasquatch
{
    /// <summary>
    /// Grasshopper Component to check whether a brep is a closed solid
    /// </summary>
    public class BrepIsSolid : GH_Component
    {
        /// <summary>
        /// Basic structure for component
        /// </summary>
        public BrepIsSolid()
            : base("Brep is Solid", "IsSolid",
                "Checks if brep is a closed solid",
                "Sasquatch", "Brep")
        {
        }

        /// <summary>
        /// Implement component exposure
        /// </summary>
        public override GH_Exposure Exposure
        {
            // Places the component in the second group of the Sasquatch Brep panel.
            get { return GH_Exposure.secondary; }
        }

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep to check", GH_ParamAccess.item);
        }

        /// <summary>
        /// Register all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Is Solid", "S", "Returns true if the given brep is a closed solid.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Performs the component's solution logic using inputs from the pManager accessor.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input brep
            Brep input = null;

            // Leaves the output empty when no brep arrives.
            if (!DA.GetData(0, ref input))
                return;

            // Reports RhinoCommon's IsSolid flag for the brep as given. No repair or tolerance is
            // applied.
            DA.SetData(0, input.IsSolid);
        }

        /// <summary>
        /// Give the component an icon (24x24 pixel bitmap)
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Sasquatch.Properties.Resource.IsSolid; }
        }

        /// <summary>
        /// Give the component a unique ID
        /// </summary>
        public override System.Guid ComponentGuid
        {
            // Saved Grasshopper documents find this component by this id, so it must never change.
            get { return new Guid("32341238-a2af-481e-b071-4dadc049a023"); }
        }
    }
}
