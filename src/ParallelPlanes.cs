/*
 * Reports whether two planes are parallel by comparing only their Z axes within an angle
 * tolerance. It outputs 1 for same-direction normals, -1 for opposite normals and 0 otherwise, and
 * the origins play no part.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    public class ParallelPlanes : GH_Component
    {
        public ParallelPlanes()
          : base("Are Planes Parallel", "Parallel",
                "Checks if two planes are parallel",
                "Sasquatch", "Vector")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane 1", "P1", "First plane to check against.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane 2", "P2", "Second plane to check against.", GH_ParamAccess.item);
            // The default angle tolerance is taken from the document once, when the inputs are
            // registered.
            pManager.AddNumberParameter("Angle Tolerance", "A", "Angle tolerance in radians. Defaulst is document tolerance * 0.1", GH_ParamAccess.item, DocumentAngleTolerance());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Relation", "R", "Relationship of planes. 1 if parallel and co-directional. -1 if parallel but in opposite directions. 0 if not parallel", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane1 = Plane.Unset;
            if (!DA.GetData(0, ref plane1)) { return; }

            Plane plane2 = Plane.Unset;
            if (!DA.GetData(1, ref plane2)) { return; }

            // The 0.01 starting value is overwritten by GetData, and if retrieval fails the solve
            // returns before it is used.
            double angTol = 0.01;
            if (!DA.GetData(2, ref angTol)) { return; }

            // Because only normals are compared, two planes offset far apart still give 1, and an
            // XY plane against one with its Z axis flipped gives -1.
            var rel = plane1.ZAxis.IsParallelTo(plane2.ZAxis, angTol);

            DA.SetData(0, rel);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.ParallelPlanes;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("bb6f0822-8191-4a38-b333-d99977a07f1e"); }
        }
    }
}
