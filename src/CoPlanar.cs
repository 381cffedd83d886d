/*
 * Reports whether two planes lie in the same plane: 1 when their normals point the same way, -1
 * when they point opposite ways, and 0 otherwise. The Z axes are first compared for parallelism
 * within the angle tolerance. A parallel pair is then tested for coincidence by how far the second
 * plane's origin sits from the first plane.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    public class CoPlanar : GH_Component
    {
        public CoPlanar()
          : base("Co-Planar", "CoPln",
                "Checks if two planes are co-planar.",
                "Sasquatch", "Vector")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane 1", "P1", "First plane to check against.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane 2", "P2", "Second plane to check against.", GH_ParamAccess.item);
            // Both tolerance defaults are read from the document once, when the inputs are
            // registered, not on each solve.
            pManager.AddNumberParameter("Tolerance", "T", "Absolute tolerance. Default is document tolerance.", GH_ParamAccess.item, DocumentTolerance());
            pManager.AddNumberParameter("Angle Tolerance", "A", "Angle tolerance in radians. Defaulst is document tolerance * 0.1", GH_ParamAccess.item, DocumentAngleTolerance());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Relation", "R", "Relationship of planes. 1 if co-planar and co-directional. -1 if co-planar but in opposite directions. 0 if not co-planar", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane1 = Plane.Unset;
            if (!DA.GetData(0, ref plane1)) { return; }

            Plane plane2 = Plane.Unset;
            if (!DA.GetData(1, ref plane2)) { return; }

            double tol = 0.01;
            if (!DA.GetData(2, ref tol)) { return; }

            double angTol = 0.01;
            if (!DA.GetData(3, ref angTol)) { return; }

            // IsParallelTo yields 1, -1 or 0, which is the value sent to the output, so only the
            // coincidence test below can change it.
            var rel = plane1.ZAxis.IsParallelTo(plane2.ZAxis, angTol);

            if(rel == 1 || rel == -1)
            {
                //check that planes are coincident
                if(Math.Abs(plane1.DistanceTo(plane2.Origin)) > tol)
                {
                    // DistanceTo is signed, so the absolute value accepts an origin on either
                    // side. For example, parallel XY planes at z = 0 and z = 0.02 with tolerance
                    // 0.01 give 0.02 > 0.01, and the relation drops to 0.
                    rel = 0;
                }
            }

            DA.SetData(0, rel);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.CoPlanar;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("a268b179-3cb6-4887-9745-bcb5b1f56c5c"); }
        }
    }
}
