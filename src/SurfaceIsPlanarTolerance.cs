/*
 * Grasshopper component that tests whether a surface is planar within a user tolerance. When it
 * is, the component outputs the fitting plane; otherwise the plane output is null. A missing input
 * ends the iteration without output.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    public class SurfaceIsPlanarTolerance : GH_Component
    {
        public SurfaceIsPlanarTolerance()
            : base("Surface Is Planar Tolerance", "IsPlanar",
                "Surface planarity check with a user-controlable tolerance.", "Sasquatch", "Brep")
        {

        }

        /// <summary>
        /// Secondary exposure places the component in the second group of its ribbon panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "S", "Surface to check", GH_ParamAccess.item);
            // The default is read when the parameter is registered, so it reflects the document
            // tolerance at that moment rather than at each solve.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance of planar check. Default is document tolerance.", GH_ParamAccess.item, DocumentTolerance());
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Is Planar", "I", "True if surface is planar within tolerance.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Surface plane if planar.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Surface srf = null;
            if (!DA.GetData(0, ref srf)) { return; }
            double tol = 0.001;
            if (!DA.GetData(1, ref tol)) { return; }

            Plane plane = Plane.Unset;
            // A larger tol accepts surfaces that bow further from flat; the returned plane is used
            // only when the call reports success.
            bool isPlanar = srf.TryGetPlane(out plane, tol);

            DA.SetData(0, isPlanar);
            if (isPlanar)
            {
                DA.SetData(1, plane);
            }
            else
            {
                DA.SetData(1, null);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.SurfaceIsPlanarTolerance;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("ee591cbb-2b05-4ad4-8f61-dfb09db822fd"); }
        }
    }
}
