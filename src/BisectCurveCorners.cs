using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    /// <summary>
    /// Grasshopper component that places a plane at each vertex between curve segments, with its
    /// normal along the sum of the adjacent tangents.
    /// </summary>
    public class BisectCurveCorners : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the BisectCurveCorners class.
        /// </summary>
        public BisectCurveCorners()
          : base("Bisect Curve Corners", "Bisect",
              "Bisects all corners of a curve at its vertices",
              "Sasquatch", "Curve")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to find corner bisections of", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Bisection Planes", "P", "Bisection planes.", GH_ParamAccess.list);
            pManager.AddVectorParameter("Bisection Vectors", "V", "Bisection vectors. The vector amplitude is equal to the sum of the ajacent tangent vectors.", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;
            if (!DA.GetData(0, ref curve)) { return; }

            var segments = curve.DuplicateSegments();

            List<Plane> planes = new List<Plane>();
            List<Vector3d> bisectionVectors = new List<Vector3d>();

            // One corner is added per pair of consecutive segments, so a curve of n segments
            // yields n-1 interior corners here.
            for (int i = 0; i < segments.Length -1 ; i++)
            {
                var end = segments[i].TangentAtEnd;
                var start = segments[i + 1].TangentAtStart;
                // The outgoing tangent of segment i is reversed so the two unit tangents add to
                // the vector bisecting the corner angle.
                end.Reverse();
                bisectionVectors.Add(end + start);

                // The tangent is reversed back so the plane normal is the sum of the untouched
                // tangents, pointing along the curve's direction of travel.
                end.Reverse();
                planes.Add(new Plane(segments[i].PointAtEnd, end + start));

                // A zero sum occurs where the curve turns back on itself.
                if (bisectionVectors[i].Length != 0)
                {
                    Plane rotPl = planes[i];
                    rotPl.Rotate(Vector3d.VectorAngle(planes[i].XAxis, bisectionVectors[i]), planes[i].ZAxis);
                    planes[i] = rotPl;
                }
            }
            //add last direction
            if (curve.IsClosed)
            {
                //if closed connect end to start
                var end = curve.TangentAtEnd;
                var start = curve.TangentAtStart;

                //flip the order of the lists
                planes.Reverse();
                bisectionVectors.Reverse();
                
                end.Reverse();
                // For a closed curve the reversed end tangent is added to the start tangent to
                // bisect the seam corner, as at every other corner.
                bisectionVectors.Add(end + start);

                end.Reverse();
                planes.Add(new Plane(curve.PointAtEnd, end + start));

                planes.Reverse();
                bisectionVectors.Reverse();

                if (bisectionVectors[0].Length != 0)
                {
                    Plane rotPl = planes[0];
                    rotPl.Rotate(Vector3d.VectorAngle(planes[0].XAxis, bisectionVectors[0]), planes[0].ZAxis);
                    planes[0] = rotPl;
                }
            }
            else
            {
                // The same reverse-append-reverse puts the open curve's start plane first, with a
                // zero vector since there is no corner there.
                planes.Reverse();
                bisectionVectors.Reverse();
                //if not closed add a plane at start with null vector
                bisectionVectors.Add(new Vector3d(0, 0, 0));
                planes.Add(new Plane(curve.PointAtStart, curve.TangentAtStart));

                planes.Reverse();
                bisectionVectors.Reverse();

                //add a plane at the end with null vector
                bisectionVectors.Add(new Vector3d(0, 0, 0));
                // The open end gets a plane normal to the end tangent and a zero vector, so both
                // lists keep equal lengths.
                planes.Add(new Plane(curve.PointAtEnd, curve.TangentAtEnd));

            }



            DA.SetDataList(0, planes);
            DA.SetDataList(1, bisectionVectors);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.BisectCurveCorners;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("6fa97750-5348-46fd-ae1e-ce41597c2148"); }
        }
    }
}
