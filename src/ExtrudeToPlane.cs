/*
 * Extrudes a curve or brep along a unit direction until it passes a target plane, optionally
 * starting from a second opposite plane, then trims the result back to those planes.
 * ComputeExtrusion measures the geometry with a box aligned to the direction and, when an opposite
 * plane is given, shifts the geometry back behind it. It then extrudes far enough to overshoot by
 * the geometry's depth plus tolerance and trims with each plane, capping solids. ExtrudeBrep
 * builds a brep extrusion from its naked edges and a translated copy. SolveInstance either runs
 * ComputeExtrusion on a task in the pre-solve pass and collects the result later, or calls it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.FileIO;

namespace Sasquatch
{
    /// <summary>
    /// Task-capable component: SolveResults carries one ComputeExtrusion result from a background
    /// task back to the output pass.
    /// </summary>
    public class ExtrudeToPlane : GH_TaskCapableComponent<ExtrudeToPlane.SolveResults>
    {
        public class SolveResults
        {
            /// <summary>
            /// Trimmed breps to output; stays null when the input cannot be converted to a curve or
            /// brep.
            /// </summary>
            public List<Rhino.Geometry.Brep> Extrusion { get; set; }
        }
        
       

        public ExtrudeToPlane()
            : base("Extrude to Plane", "ExtrudePl", "Extrude a curve or surface along vector until it reaches a plane.", "Sasquatch", "Brep")
        {  }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Anything convertible to a curve or brep is accepted; at each conversion level, curve
            // conversion is tried before brep.
            pManager.AddGeometryParameter("Shape to Extrude", "S", "Curve or Surface to extrude. Surfaces will create capped solids, curves will create open surfaces.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Direction", "D", "Direction to extrude", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane 1", "P1", "Plane to extrude to", GH_ParamAccess.item);
            // When nothing is connected the plane stays Plane.Unset, which ComputeExtrusion treats
            // as no second plane.
            pManager.AddPlaneParameter("Plane 2", "P2", "Optional plane opposite of P1 to extrude opposite side to", GH_ParamAccess.item);
            pManager[3].Optional = true;
            // Used for the overshoot added to the extrusion length and for trimming and capping;
            // the join in ExtrudeBrep uses the document tolerance instead.
            pManager.AddNumberParameter("Tolerance", "T", "Optional tolerance. Defaults to document tolerance", GH_ParamAccess.item, DocumentTolerance());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Extrusion", "E", "Extrusion result", GH_ParamAccess.list);
        }

        /// <summary>
        /// Builds the extrusion for one set of inputs. plane and opposite are passed by value, so
        /// the flips below change only these local copies.
        /// </summary>
        private static SolveResults ComputeExtrusion(IGH_GeometricGoo toExtrude, Vector3d direction, Plane plane, Plane opposite, double tolerance)
        {
            SolveResults results = new SolveResults();

            Curve curve = null;
            Brep brep = null;

            GeometryBase geo = null;

            // Primary conversions are tried for both types before the secondary ones; the result
            // is duplicated so that transforming it leaves the input geometry unchanged.
            if (GH_Convert.ToCurve_Primary(toExtrude, ref curve))
            { geo = curve.Duplicate(); }
            else if (GH_Convert.ToBrep_Primary(toExtrude, ref brep))
            { geo = brep.Duplicate(); }
            else if (GH_Convert.ToCurve_Secondary(toExtrude, ref curve))
            { geo = curve.Duplicate(); }
            else if (GH_Convert.ToBrep_Secondary(toExtrude, ref brep))
            { geo = brep.Duplicate(); }

         


            // Once the direction is unitized, distances along it equal line parameters, which the
            // intersection and length steps below rely on.
            direction.Unitize();
            var originalDirection = new Vector3d(direction);
            // A plane whose normal is the direction, so a box built on it has its Z side along the
            // extrusion.
            var dirPlane = new Plane(Point3d.Origin, direction); //used for reference when findind precise extrusion amount.

            
            
           

            if (geo != null)
            {
                // Box aligned to dirPlane that encloses geo; box.Z is its extent along the
                // direction.
                var box = new Box(dirPlane, geo);

                //used for line creation to find points to extrude towards
                var thicknessPoints = new List<Point3d> { box.PointAt(0, 0, 0.5), box.PointAt(0, 1, 0.5), box.PointAt(1, 0, 0.5), box.PointAt(1, 1, 0.5) }; 
                // Four unit-length lines through the box corners at half depth, each running along
                // the direction; their plane intersection parameters are signed distances from the
                // geometry's mid-depth.
                var thicknessLines = new List<Line> { new Line(thicknessPoints[0], direction), new Line(thicknessPoints[1], direction), new Line(thicknessPoints[2], direction), new Line(thicknessPoints[3], direction) };

                // Overshoot beyond each plane: the geometry's depth along the direction plus
                // tolerance, so trimming cuts through the full thickness. Geometry that is flat
                // across the direction gets zero.
                double offset;
                if (box.Z.Length == 0)
                { offset = 0; }
                else
                {
                    offset = box.Z.Length + tolerance;
                }

                Transform planningTransform = Transform.Identity;
                Vector3d planningTransformMove = Vector3d.Zero;
                
                // With an opposite plane, the geometry is first moved so it starts behind that
                // plane, letting one extrusion span both planes.
                if (opposite != Plane.Unset)
                {
                    double? t = null;
                    var intersectionLine = thicknessLines[0];
                    foreach (var line in thicknessLines)  //finds the bounding box corner that's closest to the opposite side reference line.
                    {
                        double tx;
                        // Keeps the smallest parameter, i.e. the corner line that meets the
                        // opposite plane furthest back along the direction; lines parallel to the
                        // plane fail to intersect and are skipped.
                        if (Rhino.Geometry.Intersect.Intersection.LinePlane(line, opposite, out tx) && (t == null || tx < t))
                        {
                            t = tx;
                            intersectionLine = line;
                        }
                    }
                    
                    if (t != null)
                    {
                        //create transform to move geometry so opposite side reference line aligns with geometry.
                        var opParellel = new Vector3d(intersectionLine.PointAt(t.Value) - intersectionLine.PointAt(0));
                        var opNormal = new Vector3d(direction);
                        opNormal.Unitize();
                        opNormal.Reverse();
                        opNormal = opNormal * offset;
                        // The move reaches the opposite plane and then goes a further offset
                        // backwards; for example, t = -5 and offset 2.01 give -7.01 times the
                        // direction.
                        planningTransformMove = opParellel + opNormal;
                       
                        planningTransform = Transform.Translation(planningTransformMove);
                    }
                }

                //find the forward-most side of the bounding box to extrude to.
                double parameter = 0;
                // Among corner lines that meet the plane ahead (positive parameter), the one with
                // the largest parameter wins; if none lies ahead, parameter stays 0.
                var iLine = thicknessLines[0];
                //finds the bounding box corner that's closest to the extrude plane.
                foreach (var line in thicknessLines)
                {
                    double tx;
                    if (Rhino.Geometry.Intersect.Intersection.LinePlane(line, plane, out tx) && tx > parameter)
                    {
                        parameter = tx;
                        iLine = line;
                    }
                }

                
                // Because the line has a unit direction, this equals the parameter: the distance
                // from mid-depth to the plane.
                var baseLength =iLine.PointAt(0).DistanceTo(iLine.PointAt(parameter)); //finds length of geometry bounding box in direction of extrusion.
                // The length covers the distance to the plane, the overshoot, and the backwards
                // move. Example: parameter 10, offset 2.01 and move -7.01 give 19.02, so geometry
                // moved to -7.01 reaches 12.01, which is 2.01 past the plane at 10.
                direction = (baseLength + offset)*direction - planningTransformMove; //creates extrusion vector

                
                Brep extent = null;
                Brep extentObj = null;

                // Curves become an open extruded surface; anything with a brep form goes through
                // ExtrudeBrep, which closes an open surface into a solid.
                if (geo.ObjectType == ObjectType.Curve)
                {
                    var crv = (geo as Curve);
                    crv.Transform(planningTransform); //moves curve so that opposite plane reference line fimrly intersects geomtry
                    var surface = Rhino.Geometry.Surface.CreateExtrusion(crv, direction);
                    if (surface != null)
                    {
                        extentObj = surface.ToBrep();
                        // An extruded profile with corners becomes one face with creases;
                        // splitting breaks it into separate faces at those kinks.
                        extentObj.Faces.SplitKinkyFaces();
                        extent = extentObj;
                    }
                }
                else if (geo.HasBrepForm) //if it's a surface or a brep...
                {
                    extentObj = Brep.TryConvertBrep(geo);
                    // Moving before extruding puts the start behind the opposite plane, matching
                    // the extrusion vector computed above.
                    extentObj.Transform(planningTransform);
                    extentObj = ExtrudeBrep(extentObj, direction);
                    if (extentObj != null)
                    {
                        extent = extentObj;
                    }
                }


                var trimmedBreps = new List<Brep>();
                var secondTrimBreps = new List<Brep>();

                if (extent != null)
                {
                    // VectorAngle returns radians from 0 to pi.
                    var angle = Vector3d.VectorAngle(direction, plane.Normal);

                    // Trimming is skipped only for flat geometry extruded along the plane normal,
                    // where the far end already lies on the plane and there is nothing to cut.
                    if (offset != 0 || (angle != 0 && angle != System.Math.PI))
                    {
                        if (angle > (System.Math.PI / 2)) //if normal faces away from direction
                        {
                            // Brep.Trim keeps the side opposite the normal, so the normal is made
                            // to point along the extrusion to keep the part behind the plane.
                            plane.Flip(); //use the other side
                        }

                        if (extent.IsSolid)
                        {
                            // Trimming a solid leaves its cut side open, so each piece is capped;
                            // if capping fails, the open piece is kept.
                            foreach (var part in extent.Trim(plane, tolerance)) //if you slice a solid, you get two objects.
                            {
                                //cap resulting solid
                                var capped = part.CapPlanarHoles(tolerance);
                                if(capped != null)
                                {
                                    trimmedBreps.Add(capped);
                                }
                                else
                                {
                                    trimmedBreps.Add(part);
                                }
                            }                      
                        }
                        else
                        {
                            trimmedBreps.AddRange(extent.Trim(plane, tolerance));
                        }
                    }
                    else
                    {
                        trimmedBreps.Add(extent);
                    }
                }
                    

                // Second trim, against the opposite plane, applied to each first-pass result.
                if (opposite != Plane.Unset)
                {
                    //set everything to use oppositePlane as the extrusion plane
                    
                    var angle = Vector3d.VectorAngle(direction, opposite.Normal);
                    if (offset != 0 || (angle != 0 && angle != System.Math.PI))
                    {
                        // Here the normal is made to point against the extrusion, so trimming
                        // keeps the part in front of the opposite plane.
                        if (angle < (System.Math.PI / 2)) //if normal faces away from - should be toward + direction
                        {
                            opposite.Flip(); //use the other side
                        }
                        
                        foreach (var trimmedBrep in trimmedBreps)
                        {
                            if (trimmedBrep != null)
                            {
                                if (trimmedBrep.IsSolid)
                                {
                                    foreach (var trimmedObj in trimmedBrep.Trim(opposite, tolerance))
                                    {
                                        //cap resulting solid
                                        var capped = trimmedObj.CapPlanarHoles(tolerance);
                                        if (capped != null)
                                        {
                                            secondTrimBreps.Add(capped);
                                        }
                                        else
                                        {
                                            secondTrimBreps.Add(trimmedObj);
                                        }
                                    }
                                }
                                else
                                {
                                    secondTrimBreps.AddRange(trimmedBrep.Trim(opposite, tolerance));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same skip case as for the first plane; the first-pass results pass
                        // through unchanged.
                        secondTrimBreps.AddRange(trimmedBreps);
                    }
                }

                // Without an opposite plane secondTrimBreps is never filled, so the first-pass
                // list is the output; both lists are empty when no extrusion was built.
                if (opposite == Plane.Unset)
                {
                    results.Extrusion = trimmedBreps;
                }
                else
                {
                    results.Extrusion = secondTrimBreps;
                }
                
            }
            return results;
        }

        /// <summary>
        /// Sweeps each naked edge (an edge with one trim) along dir, adds a copy of the brep moved
        /// by dir, and joins all pieces with the original, so an open surface becomes a closed
        /// solid. A zero vector, a brep with no naked edges, or a failed join returns the input
        /// brep itself. When the join gives several breps, only the first is returned.
        /// </summary>
        public static Brep ExtrudeBrep(Brep brp, Vector3d dir)
        {
            if (!dir.IsZero)
            {
                var curves = new List<Curve>();

                for (int i = 0; i <= brp.Edges.Count - 1; i++)
                {
                    if (brp.Edges[i].TrimCount == 1)
                    {
                        curves.Add(brp.Edges[i].DuplicateCurve());
                    }
                }
                if (curves.Count != 0)
                {
                    var extrusions = new List<Brep> {brp};
                    for (int j = 0; j <= curves.Count - 1; j++)
                    {
                        //Surfaces
                        var mySurface = Surface.CreateExtrusion(curves[j], dir);
                        if (mySurface != null)
                        {
                            Brep sBrep = mySurface.ToBrep();
                            sBrep.Faces.SplitKinkyFaces();
                            extrusions.Add(sBrep);
                        }
                    }
                    Brep brpOrigin = brp.DuplicateBrep();
                    brpOrigin.Translate(dir);
                    extrusions.Add(brpOrigin);

                  

                    // The join uses the document tolerance, not the component's tolerance input.
                    Brep[] joinedBreps = Rhino.Geometry.Brep.JoinBreps(extrusions.ToArray(), DocumentTolerance());
                    if (joinedBreps != null)
                    { return joinedBreps[0]; }
                    else { return brp; }
                }
                else
                {
                    return brp;
                }
                }
            
            else { return brp; }
        }

        /// <summary>
        /// Like the vector overload, but each naked edge is swept to a single tip point, giving a
        /// tapered shape with no translated copy. The input is returned when there are no naked
        /// edges or the join fails.
        /// </summary>
        public static Brep ExtrudeBrep(Brep brp, Point3d tip)
        {
            var curves = new List<Curve>();

            for (int i = 0; i <= brp.Edges.Count - 1; i++)
            {
                if (brp.Edges[i].TrimCount == 1)
                {
                    curves.Add(brp.Edges[i].DuplicateCurve());
                }
            }
            if (curves.Count != 0)
            {
                var extrusions = new List<Brep> { brp };
                for (int j = 0; j <= curves.Count - 1; j++)
                {                       

                    //Surfaces
                    var mySurface = Surface.CreateExtrusionToPoint(curves[j], tip);
                    if (mySurface != null)
                    {
                        Brep sBrep = mySurface.ToBrep();
                        sBrep.Faces.SplitKinkyFaces();
                        extrusions.Add(sBrep);
                    }
                }
                
                Brep[] joinedBreps = Rhino.Geometry.Brep.JoinBreps(extrusions.ToArray(), DocumentTolerance());
                if (joinedBreps != null)
                { return joinedBreps[0]; }
                else { return brp; }
               

            }
            else
            {
                return brp;
            }
        }
        /// <summary>
        /// Runs in two passes when the component solves in parallel. In pre-solve it only gathers
        /// inputs and queues ComputeExtrusion on a task; the later pass collects the result with
        /// GetSolveResults. If no result is available there, the inputs are read again and the work
        /// is done synchronously.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Time to do some layered async stuff here! (primarily because extrusion operations at high tolerances/large objects can be *very* heavy)
            if (InPreSolve)
            {
                //if day hasn't done anything computationally expensive yet, 
                //spin up a task to run the core compute code in
                //then return;

                IGH_GeometricGoo toExtrude = null;
                Vector3d direction = Vector3d.Unset;
                Plane plane = Plane.Unset;
                Plane oppositePlane = Plane.Unset;
                double tolerance = 0;
                Task< SolveResults> task = null;

                // Reading the opposite plane fails when it is not connected; it then stays
                // Plane.Unset, so the condition still holds.
                if (DA.GetData(0, ref toExtrude)
                    && DA.GetData(1, ref direction)
                    && DA.GetData(2, ref plane)
                    && (DA.GetData(3, ref oppositePlane) || oppositePlane == Plane.Unset)
                    && DA.GetData(4, ref tolerance))
                {
                    // The lambda captures these locals, which are not changed after this point;
                    // CancelToken lets Grasshopper cancel the task.
                    task = Task.Run(() => ComputeExtrusion(toExtrude, direction, plane, oppositePlane, tolerance), CancelToken);
                }

                // An entry is added for every pre-solve iteration, null when inputs were missing.
                TaskList.Add(task);
                return;
            }

            SolveResults results;

            if (!GetSolveResults(DA, out results))
            {
                IGH_GeometricGoo toExtrude = null;
                if (!DA.GetData(0, ref toExtrude)) return;

                Vector3d direction = Vector3d.Unset;
                if (!DA.GetData(1, ref direction)) return;

                Plane plane = Plane.Unset;
                if (!DA.GetData(2, ref plane)) return;

                Plane oppositePlane = Plane.Unset;
                // The return value is ignored: a missing opposite plane stays Unset, meaning a
                // one-sided extrusion.
                DA.GetData(3, ref oppositePlane);
               

               

                double tolerance = 0;
                if (!DA.GetData(4, ref tolerance)) return;

                //here's our core sync solve code
                results = ComputeExtrusion(toExtrude, direction, plane, oppositePlane, tolerance);
            }

            // results is non-null whenever ComputeExtrusion ran; its list may be empty when no
            // extrusion was made.
            if (results != null)
                DA.SetDataList(0, results.Extrusion);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // You can add image files to your project resources and access them like this:
                return Properties.Resource.ExtrudeToPlane;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1fdfc88b-285a-4e02-88a5-796da9d2ce0b"); }
        }
    }
}
