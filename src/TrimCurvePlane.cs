using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry.Intersect;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;

namespace Sasquatch
{
    /// <summary>
    /// Grasshopper component that splits a curve at its crossings with one plane and keeps the
    /// pieces on the chosen side.
    /// </summary>
    public class TrimCurvePlane : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the TrimCurvePlane class.
        /// </summary>
        public TrimCurvePlane()
          : base("Trim Curve with Plane", "TrimCrvPl",
              "Trims a curve using a planes",
              "Sasquatch", "Curve")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to trim", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Planes", "P", "Plane to trim with", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Plane Direction", "D", "True keeps geometry in negative direction of plane, False keeps geometry in positive direction.", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance for trimming. Default is document tolerance", GH_ParamAccess.item, DocumentTolerance());
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Trimmed Curves", "C", "Trimmed curves.", GH_ParamAccess.list);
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

            Plane plane = Plane.Unset;
            if (!DA.GetData(1, ref plane)) { return; }

            bool dir = true;
            if (!DA.GetData(2, ref dir)) { return; }


            double tol = 1.0E-3;
            if (!DA.GetData(3, ref tol)) { return;  }

            List<Curve> crvs = new List<Curve>();

            List<double> tvals = new List<double>();

            // The tolerance is used both for finding intersections and as the dead band in the
            // side test below.
            CurveIntersections intersections = Intersection.CurvePlane(curve, plane, tol);

            if (intersections != null && intersections.Count > 0)
            {
                foreach(IntersectionEvent inters in intersections)
                {
                    tvals.Add(inters.ParameterA);
                }
            }

            List<Curve> pieces = new List<Curve>();

            if(tvals.Count > 0)
            {
                // Split expects parameters in ascending order, so the event parameters are sorted
                // first.
                tvals.Sort();
                pieces.AddRange(curve.Split(tvals) ?? new Curve[] { curve });
            }
            else
            {
                // A curve that never crosses the plane is kept or dropped as a whole by the same
                // midpoint test.
                pieces.Add(curve);
            }

            foreach(Curve piece in pieces)
            {
                // DistanceTo is signed along the plane normal; only the mid-length point of each
                // piece is tested.
                var dist = plane.DistanceTo(piece.PointAtNormalizedLength(0.5));

                // Pieces whose midpoint is within tol of the plane are dropped whichever direction
                // is chosen.
                if((dir && dist < -tol) || (!dir && dist > tol))
                {
                    crvs.Add(piece);
                }
            }

            DA.SetDataList(0, crvs);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.TrimCurvePlane;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("35e2e380-775f-483f-bb93-29f8c5b8c9c3"); }
        }
    }
}
