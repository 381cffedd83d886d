using System;

// Include the Grasshopper framework and Rhino Common.
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    /// <summary>
    /// Reports whether a curve lies in a plane within a tolerance the user supplies, and outputs
    /// that plane when it does.
    /// </summary>
    public class CurveIsPlanarTolerance : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provade a public constructor without any arguments.
        /// Category represents the Tab in which the component will appear,
        /// Subcategory the panel. If you use non-existing tab or panel names,
        /// new tabs/panels will automatically be created.
        /// </summary>
        public CurveIsPlanarTolerance()
            : base("Curve Is Planar Tolerance", "IsPlanar", "Surface planarity check with a user-controlable tolerance.", "Sasquatch", "Curve")
        {
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to check", GH_ParamAccess.item);
            // The default is captured when the input is registered; the output descriptions call
            // the input a surface, but the input is a curve.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance of planar check. Default is document tolerance.", GH_ParamAccess.item, DocumentTolerance());
        }
        

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Is Planar", "I", "True if surface is planar within tolerance.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Curve plane if planar.", GH_ParamAccess.item);
        }

        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;
            if (!DA.GetData(0, ref crv)) { return; }

            // The value 0.001 is overwritten by GetData whenever the method continues past this
            // point, because a failed read returns first.
            double tol = 0.001;
            if (!DA.GetData(1, ref tol)) { return; }

            Plane crvPlane = Plane.Unset;

            // TryGetPlane leaves crvPlane set to the fitted plane only when it returns true.
            bool IsPlanar = crv.TryGetPlane(out crvPlane, tol);

            DA.SetData(0, IsPlanar);

            // Setting null on failure gives the plane output an empty item, so it still matches
            // the boolean output item for item.
            if (IsPlanar) {DA.SetData(1, crvPlane); } 
            else {DA.SetData(1, null);}
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // You can add image files to your project resources and access them like this:
                return Properties.Resource.CurveIsPlanarTolerance;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("cdfa729b-a591-47fc-89e6-ada6ed6acc1a"); }
        }
    }
}
