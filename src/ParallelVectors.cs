/*
 * Reports whether two vectors are parallel within an angle tolerance. The 1, -1 or 0 result of
 * IsParallelTo goes straight to the output: 1 for the same direction, -1 for opposite directions,
 * 0 otherwise.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    public class ParallelVectors : GH_Component
    {
        public ParallelVectors()
          : base("Are Vectors Parallel", "Parallel",
                "Checks if two vectors are parallel",
                "Sasquatch", "Vector")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddVectorParameter("Vector 1", "V1", "First plane to check against.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Vector 2", "V2", "Second plane to check against.", GH_ParamAccess.item);
            // This default is read from the document once, when the inputs are registered.
            pManager.AddNumberParameter("Angle Tolerance", "A", "Angle tolerance in radians. Defaulst is document tolerance * 0.1", GH_ParamAccess.item, DocumentAngleTolerance());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Relation", "R", "Relationship of vectors. 1 if parallel and co-directional. -1 if parallel but in opposite directions. 0 if not parallel", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Vector3d v1 = Vector3d.Unset;
            if (!DA.GetData(0, ref v1)) { return; }

            Vector3d v2 = Vector3d.Unset;
            if (!DA.GetData(1, ref v2)) { return; }

            // The starting values are replaced by GetData, and any failed retrieval ends the solve
            // before they are used.
            double angTol = 0.01;
            if (!DA.GetData(2, ref angTol)) { return; }

            // Only direction matters, not length, so (1,0,0) against (-5,0,0) gives -1.
            var rel = v1.IsParallelTo(v2, angTol);

            DA.SetData(0, rel);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.ParallelVectors;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("7aa47a7f-0efb-48df-ab80-37445412b4af"); }
        }
    }
}
