/*
 * Builds a 2D convex polygon on a base plane from a set of bounding planes, as a Grasshopper
 * component. SolveInstance reads the inputs and hands them to Hull, whose constructor runs a fixed
 * pipeline. It drops duplicate coplanar planes, intersects every remaining pair of edge planes
 * with the base plane, and discards corners that lie on the wrong side of any other plane. It then
 * sorts the surviving corners by angle around their centroid into a closed polyline.
 * IntersectionPoint carries each corner together with the planes that produced it, so the outside
 * test can skip those two planes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// Include the Grasshopper framework and Rhino Common.
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Sasquatch
{
    /// <summary>
    /// Grasshopper component that exposes Hull; the nested Hull and IntersectionPoint classes do
    /// the geometry work.
    /// </summary>
    public class ConvexHullFromPlanes2D : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provade a public constructor without any arguments.
        /// Category represents the Tab in which the component will appear,
        /// Subcategory the panel. If you use non-existing tab or panel names,
        /// new tabs/panels will automatically be created.
        /// </summary>
        public ConvexHullFromPlanes2D()
            : base("2D Convex Hull From Planes", "2DConvexHullPl", "2D convex hull bounded by planes", "Sasquatch", "Curve")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Base Plane", "B", "Base plane of convex hull.", GH_ParamAccess.item, Plane.WorldXY);
            // A plane parallel to the base plane cannot cut it in a line, so it yields no corners.
            pManager.AddPlaneParameter("Edge Planes", "P", "Plane defining hull bounds. Must be intersecting the base plane.", GH_ParamAccess.list);
            // Used both to decide whether two planes coincide and as the slack allowed when
            // testing corners against the other planes.
            pManager.AddNumberParameter("Tolerance", "T", "Optional absolute tolerance control. Defaults to document tolerance. Typically leave this unchanged", GH_ParamAccess.item, DocumentTolerance());
            // Used for every parallel-normal test: coplanar filtering and skipping plane pairs
            // that cannot meet in a single point.
            pManager.AddNumberParameter("Angle Tolerance", "A", "Optional angle tolerance in radians. Defaults to 1/10 document tolerance. Typically leave this unchanged", GH_ParamAccess.item, DocumentAngleTolerance() * 0.1);
            // True keeps the region on the side opposite the edge plane normals; false keeps the
            // side they point to.
            pManager.AddBooleanParameter("Negative Direction", "D", "True to compute convex hull in negative direction to edge planes. False for positive", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "V", "Vertices of hull.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Boundary Curve", "C", "Boundary curve of hull.", GH_ParamAccess.item);
        }

       
        /// <summary>
        /// Inputs are read in registration order; any failed read ends the solve with no outputs.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane basePlane = new Plane();
            if (!DA.GetData(0, ref basePlane)) return;

            List<Plane> hullPlanes = new List<Plane>();
            if (!DA.GetDataList(1, hullPlanes)) return;

            double tolerance = 0;
            if (!DA.GetData(2, ref tolerance)) return;

            double angleTolerance = 0;
            if (!DA.GetData(3, ref angleTolerance)) return;

            bool negativeDirection = false;
            if (!DA.GetData(4, ref negativeDirection)) return;

            Hull hull = new Hull(basePlane, hullPlanes, tolerance, angleTolerance, negativeDirection);

            // Vertices come out in the order the plane pairs were found, not in boundary order;
            // only Geometry is sorted.
            DA.SetDataList(0, hull.Intersections);
            // Hull.Geometry is closed by repeating its first point, so the curve output is a closed
            // polyline curve; with no corners there is no curve.
            if (hull.Geometry.Count > 0)
                DA.SetData(1, hull.Geometry.ToPolylineCurve());
        }

        /// <summary>
        /// Holds one computed hull: the filtered edge planes, the corner points and the closed
        /// boundary polyline, all filled by the constructor.
        /// </summary>
        public class Hull
        {
            public List<Plane> Planes;
            public List<Point3d> Intersections;
            public Polyline Geometry;

            /// <summary>
            /// Order matters: corners are found only among the filtered planes, and the outside
            /// test must see the same filtered list so it can remove each corner's own two planes
            /// by value.
            /// </summary>
            public Hull (Plane basePlane, List<Plane> planes, double tolerance, double angleTolerance, bool negativeDirection)
            {
                List<Plane> filteredPlanes = RemoveCoPlanar(planes, tolerance, angleTolerance);
                List<IntersectionPoint> validIntersections = FindIntersections(basePlane, filteredPlanes, angleTolerance);
                validIntersections = RemoveOutside(filteredPlanes, validIntersections, tolerance, negativeDirection);

                Planes = filteredPlanes;
                // The same list becomes Intersections, while ordering works on an array copy, so
                // this list keeps discovery order.
                List<Point3d> Points = IntersectionPoint.ToPoint3d(validIntersections);
                Polyline hullPolyline = OrderPointsToPolyline(Points, basePlane);

                this.Intersections = Points;
                this.Geometry = hullPolyline;
            }

            /// <summary>
            /// Removes a plane when a later plane in the list coincides with it: the later origin
            /// lies within tolerance of the earlier plane and the normals are parallel in the same
            /// direction. The earlier index is marked, so of a run of duplicates only the last
            /// survives. Coincident planes facing opposite ways both remain, since IsParallelTo
            /// gives -1 for them.
            /// </summary>
            private static List<Plane> RemoveCoPlanar(List<Plane> testPlanes, double tolerance, double angleTolerance)
            {
              List<Plane> planes = new List<Plane>(testPlanes);
                List<int> toRemove = new List<int>();
                for (int i = 0; i< planes.Count-1;i++)
                {
                    for (int j = i+1; j < planes.Count; j++)
                    {
                        // Absolute value of the signed distance, so an origin just in front of or
                        // just behind the plane counts alike.
                        if(Math.Abs(planes[i].DistanceTo(planes[j].Origin))<tolerance)
                        {
                            // The Contains check keeps an index from being queued twice when it
                            // matches several later planes.
                            if(planes[i].Normal.IsParallelTo(planes[j].Normal, angleTolerance) == 1 && !toRemove.Contains(i))
                            toRemove.Add(i);
                        }
                    }
                } 
                
                // Removing from the highest index down keeps each lower queued index pointing at
                // the plane it was queued for; removing 1 then 3 in ascending order would delete
                // what was originally index 4.
                toRemove.Sort();
                toRemove.Reverse();
                foreach(int remove in toRemove)
                {
                    planes.RemoveAt(remove);
                }
               
                return planes;
            }

            /// <summary>
            /// Yields one candidate corner per unordered pair of edge planes that meets the base
            /// plane at a single point. A pair is skipped when its first plane is parallel to the
            /// base plane, or when the two edge planes are parallel in either direction;
            /// IsParallelTo returns 0 only for non-parallel vectors.
            /// </summary>
            private static List<IntersectionPoint> FindIntersections(Plane basePlane, List<Plane> testPlanes, double angleTolerance)
            {
                List<Plane> planes = new List<Plane>(testPlanes);
                List<IntersectionPoint> validIntersections = new List<IntersectionPoint>();
                for (int i = 0; i < planes.Count-1; i++)
                {
                    if (basePlane.Normal.IsParallelTo(planes[i].Normal, angleTolerance) == 0)
                    {
                        for (int j = i+1; j< planes.Count;j++)
                        {
                            if(planes[i].Normal.IsParallelTo(planes[j].Normal, angleTolerance) == 0)
                            {
                                Point3d p;
                                // Other degenerate triples, such as the second plane lying
                                // parallel to the base plane, make this return false and add
                                // nothing.
                                if (Intersection.PlanePlanePlane(basePlane, planes[i], planes[j], out p))
                                {
                                    // PlaneA is the base plane; PlaneB and PlaneC are the edge
                                    // planes that RemoveOutside excludes from the test.
                                    IntersectionPoint intersection = new IntersectionPoint(basePlane, planes[i], planes[j], p);
                                    validIntersections.Add(intersection);
                                }
                            }
                        }
                    }
                }
                return validIntersections;
            }

            /// <summary>
            /// Keeps a corner only if it is at most tolerance on the outer side of every edge plane
            /// other than its own two. With negativeDirection true, the outer side is where the
            /// normal points; false negates the signed distance. Example with tolerance 0.01: a
            /// corner 0.5 along another plane's normal gives 0.5 &gt; 0.01 and is dropped in
            /// negative mode, but gives -0.5 and stays in positive mode.
            /// </summary>
            private static List<IntersectionPoint> RemoveOutside (List<Plane> testPlanes, List<IntersectionPoint> testPoints, double tolerance, bool negativeDirection)
            {
                List<IntersectionPoint> intersections = new List<IntersectionPoint>(testPoints);
                // Removals go to this copy while the loop walks the other one, so the iteration is
                // not disturbed.
                List<IntersectionPoint> valid = new List<IntersectionPoint>(testPoints);

                foreach(IntersectionPoint i in intersections)
                {
                    List<Plane> refPlanes = new List<Plane>(testPlanes);
                    // List.Remove compares planes by value and removes the first match, leaving
                    // the corner's own planes out of the test.
                    refPlanes.Remove(i.PlaneB);
                    refPlanes.Remove(i.PlaneC);
                    foreach (Plane plane in refPlanes)
                    {
                        double dist = plane.DistanceTo(i.Point);
                        if(!negativeDirection)
                        {
                            dist *= -1;
                        }
                        // A point within tolerance of a plane counts as inside, so corners lying
                        // on a third plane survive.
                        if (dist > 0 + tolerance)
                        {
                            // Remove matches this same object by reference, since
                            // IntersectionPoint is a class without custom equality.
                            valid.Remove(i);
                            break;
                        }
                    }
                    
                }
                return new List<IntersectionPoint>(valid);
            }

            /// <summary>
            /// Orders points by their polar angle about the centroid, measured in the base plane's
            /// axes; for a convex set the centroid lies inside, so this gives boundary order.
            /// Example on WorldXY with points (1,0), (0,1), (-1,0), (0,-1): the angles 0, π/2, π
            /// and -π/2 sort ascending to (0,-1), (1,0), (0,1), (-1,0), counterclockwise about the
            /// normal.
            /// </summary>
            private static Polyline OrderPointsToPolyline (List <Point3d> points, Plane refPlane)
            {
                Point3d[] ppts = points.ToArray();
                // The copy keeps the reference plane's axes, so the winding follows its normal;
                // only the origin moves to the centroid.
                Plane plane = new Plane(refPlane);
                double tot_x = 0;
                double tot_y = 0;
                double tot_z = 0;

                double div_count = ppts.Length;
                
                foreach (Point3d p in ppts)
                {
                    tot_x += p.X;
                    tot_y += p.Y;
                    tot_z += p.Z;
                }

                plane.Origin = new Point3d(tot_x/div_count, tot_y/div_count, tot_z/div_count);

                List<double> angles = new List<double>();
                foreach (Point3d p in ppts)
                {
                    double u;
                    double v;
                    // u and v are the point's coordinates along the plane's X and Y axes, measured
                    // from the centroid.
                    plane.ClosestParameter(p, out u, out v);
                    angles.Add(Math.Atan2(v, u));
                }

                // The angles are copied into a key array and the points array is reordered
                // alongside it; the caller's list is left in its original order.
                Array.Sort(angles.ToArray(), ppts);

                Polyline crv = new Polyline(ppts);
                // Appending the first point again closes the polyline; with no points it stays
                // empty.
                if (ppts.Length > 0)
                    crv.Add(ppts[0]);

                return crv;
            }
        }

        /// <summary>
        /// Pairs a corner point with the base plane and the two edge planes whose intersection
        /// produced it.
        /// </summary>
        public class IntersectionPoint
        {
            public Point3d Point;
            public Plane PlaneA;
            public Plane PlaneB;
            public Plane PlaneC;

            public IntersectionPoint (Plane myPlaneA, Plane myPlaneB, Plane myPlaneC, Point3d myPoint)
            {
                PlaneA = myPlaneA;
                PlaneB = myPlaneB;
                PlaneC = myPlaneC;
                Point = myPoint;
            }

            /// <summary>
            /// Extracts the bare points, keeping list order.
            /// </summary>
            public static List<Point3d> ToPoint3d(List<IntersectionPoint> myPoints)
            {
                List<Point3d> points = new List<Point3d>();
                foreach(IntersectionPoint p in myPoints)
                {
                    points.Add(p.Point);
                }
                return points;
            }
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
                return Properties.Resource.ConvexHullPlanes2d;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("2aa6909b-10cb-438a-994b-28dc59b6337d"); }
        }
    }
}
