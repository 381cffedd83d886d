/*
 * Cuts a curve with a list of planes and keeps only the pieces whose midpoints lie more than the
 * tolerance away, on the chosen side. With R true, each plane in turn splits and filters the
 * surviving pieces, so the result lies on the chosen side of every plane. With R false, the curve
 * is split once at all plane intersections, and each piece is judged by its nearest plane, or for
 * interior pieces by its two nearest planes. Pieces lying within tolerance of a deciding plane are
 * dropped in both directions.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Sasquatch
{
    public class TrimCrvPlaneMany : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the TrimCrvPlaneMany class.
        /// </summary>
        public TrimCrvPlaneMany()
          : base("Trim Curve with Many Planes", "TrimCrvPlMany",
              "Trims a curve using a set of planes",
              "Sasquatch", "Curve")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to trim", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Planes", "P", "Planes to trim with", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Plane Direction", "D", "True keeps geometry in negative direction of plane, False keeps geometry in positive direction.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Keep relative to all planes", "R", "True keeps geometry in positive/negative direction to all planes. False keeps geometry in positive/negative direction to closest 2 planes", GH_ParamAccess.item, true);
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

            List<Plane> planes = new List<Plane>();
            if (!DA.GetDataList(1, planes)) { return; }

            bool dir = true;
            if (!DA.GetData(2, ref dir)) { return; }

            bool rel = true;
            if (!DA.GetData(3, ref rel)) { return; }

            double tol = 1.0E-3;
            if (!DA.GetData(4, ref tol)) { return; }

            List<Curve> crvs = new List<Curve>();

            // In this mode crvs holds the survivors after each plane, and once it becomes empty,
            // later planes find nothing to split.
            if (rel)
            {
                crvs.Add(curve);
                foreach (Plane p in planes)
                {
                    List<Curve> splitCrvs = new List<Curve>();
                    foreach (Curve c in crvs)
                    {
                        List<Curve> pieces = new List<Curve>();

                        CurveIntersections intersections = Intersection.CurvePlane(c, p, tol);

                        List<double> tvals = new List<double>();
                        if (intersections != null && intersections.Count > 0)
                        {
                            foreach (IntersectionEvent inters in intersections)
                            {
                                tvals.Add(inters.ParameterA);
                            }
                            // When Split yields null, the whole curve stands in as the only piece.
                            pieces.AddRange(c.Split(tvals) ?? new Curve[] { c });
                        }
                        else
                        {
                            pieces.Add(c);
                        }

                        foreach (Curve piece in pieces)
                        {
                            // The side of each piece is judged from the point halfway along its
                            // length, using the signed distance, which is positive on the side the
                            // plane's normal points to.
                            var dist = p.DistanceTo(piece.PointAtNormalizedLength(0.5));

                            // With D true a piece is kept only if its midpoint is more than tol
                            // below the plane, and with D false only if it is more than tol above.
                            // For tol 0.001, a midpoint at -0.0005 is dropped either way.
                            if ((dir && dist < -tol) || (!dir && dist > tol))
                            {
                                splitCrvs.Add(piece);
                            }
                        }
                    }

                    // The next plane works only on the pieces kept here.
                    crvs = splitCrvs;

                }
            }
            else
            {
                // Parameters from all planes go into one list, and the original curve is split
                // once after they are sorted.
                List<double> tvals = new List<double>();
                foreach (Plane p in planes)
                {

                    CurveIntersections intersections = Intersection.CurvePlane(curve, p, tol);

                    if (intersections != null && intersections.Count > 0)
                    {
                        foreach (IntersectionEvent inters in intersections)
                        {
                            tvals.Add(inters.ParameterA);
                        }
                    }
                }
                List<Curve> pieces = new List<Curve>();

                if (tvals.Count > 0)
                {
                    tvals.Sort();
                    pieces.AddRange(curve.Split(tvals) ?? new Curve[] { curve });
                }
                else
                {
                    pieces.Add(curve);
                }

                List<Curve> splitCrvs = new List<Curve>();
                for (int i = 0; i < pieces.Count; i++)
                {
                    Curve piece = pieces[i];

                    Point3d mid = piece.PointAtNormalizedLength(.5);
                    // The first and last pieces, and every piece when there is at most one plane,
                    // are tested against the single nearest plane only.
                    if (i == 0 || i == pieces.Count - 1 || planes.Count <= 1)
                    {
                        var closestPlane = new Tuple<Plane, double>(Plane.Unset, 0);
                        foreach (Plane p in planes)
                        {
                            var dist = p.DistanceTo(mid);
                            // Nearness is by absolute distance, but the signed distance is kept
                            // for the side test, and Plane.Unset marks that no plane has been seen
                            // yet.
                            if (closestPlane.Item1 == Plane.Unset || Math.Abs(dist) < Math.Abs(closestPlane.Item2))
                            {
                                closestPlane = new Tuple<Plane, double>(p, dist);
                            }
                        }
                        // If no plane was seen, the stored distance stays 0 and the piece fails
                        // both side tests.
                        if ((dir && closestPlane.Item2 < -tol) || (!dir && closestPlane.Item2 > tol))
                        {
                            splitCrvs.Add(pieces[i]);
                        }
                    }
                    else
                    {
                        // Interior pieces sit between two cuts, so they must lie on the chosen
                        // side of both the nearest plane and the second nearest.
                        var closestPlane = new Tuple<Plane, double>(Plane.Unset, 0);
                        var next = new Tuple<Plane, double>(Plane.Unset, 0);
                        foreach (Plane p in planes)
                        {
                            var dist = p.DistanceTo(mid);
                            // This catches a plane that is nearer than the current second but not
                            // nearer than the nearest, such as 3 arriving after 1 and 5.
                            if (next.Item1 == Plane.Unset || Math.Abs(dist) < Math.Abs(next.Item2))
                            {
                                next = new Tuple<Plane, double>(p, dist);
                            }
                            // When a new nearest plane is found, the old nearest becomes the
                            // second. For absolute distances 5, 3, 1 in turn, this ends with the
                            // plane at 1 as closest and the plane at 3 as next.
                            if (closestPlane.Item1 == Plane.Unset || Math.Abs(dist) < Math.Abs(closestPlane.Item2))
                            {
                                next = new Tuple<Plane, double>(closestPlane.Item1, closestPlane.Item2);
                                closestPlane = new Tuple<Plane, double>(p, dist);
                            }
                        }

                        if ((dir && closestPlane.Item2 < -tol && next.Item2 < -tol) || (!dir && closestPlane.Item2 > tol && next.Item2 > tol))
                        {
                            splitCrvs.Add(pieces[i]);
                        }

                    }
                }
                crvs = splitCrvs;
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
                return Properties.Resource.TrimCurvePlaneMany;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper matches saved instances to this component by this GUID.
            get { return new Guid("a7021e65-a5d3-4a86-b5e0-096694aae0ee"); }
        }
    }
}
