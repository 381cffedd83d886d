/*
 * Reverses a curve when needed so that it runs clockwise or counterclockwise as seen on a base
 * plane. The curve is turned into a polyline, tiny segments are dropped, and the signed turning
 * angles at its vertices are summed in the plane. A positive sum means counterclockwise travel.
 * The curve is reversed only when that sign disagrees with the requested direction, and a warning
 * is raised when no polyline results, fewer than three points remain, or the sum is near zero.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;

namespace Sasquatch
{
    /// <summary>
    /// FlipCurveClockwise component.
    /// </summary>
    public class FlipCurveClockwise : GH_Component
    {

        /// <summary>
        /// Initializes a new instance of the FlipCurveClockwise class.
        /// </summary>
        public FlipCurveClockwise()
          : base("Flip Curve Clockwise", "Clockwise", "Flips curves clockwise or counterclockwise relative to a base plane", "Sasquatch", "Curve")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to check. Curve can be either open or closed. Curve will be converted to a polyline, for some complex curves it may help to convert manually.", GH_ParamAccess.item);
            // The WorldXY default means direction is judged looking down the world Z axis.
            pManager.AddPlaneParameter("Plane", "P", "Base plane for clockwise check.", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddBooleanParameter("Clockwise Direction", "D", "True to orient clockwise, fase to orient counterclockwise.", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Flipped Curve", "C", "Curve flipped to be clockwise or counter clockwise. Curve will not be flipped if it was already in the correct direction", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Was Flipped", "F", "True if curve was flipped, false if it was already in the correct direction.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Handle Input
            Curve crv = null;
            if (!DA.GetData(0, ref crv)) return;
            var basePlane = Plane.Unset;
            if (!DA.GetData(1, ref basePlane)) return;
            var direction = true;
            if (!DA.GetData(2, ref direction)) return;

            // This stays false on every warning path, so Was Flipped is true only when the curve
            // was actually reversed.
            var flip = false;

            Polyline poly;
            if(crv.ToPolyline(0,0,0,0,0,0,0,0,true).TryGetPolyline(out poly))
            {
                // Dropping segments shorter than a tenth of the document tolerance keeps
                // near-duplicate points from giving near-zero vectors with meaningless angles.
                poly.DeleteShortSegments(DocumentTolerance() * 0.1);
                // Three points are the fewest that give two segments, and so one turn.
                if(poly.Count >= 3)
                {
                    var totalAngle = 0.0;
                    var closed = poly.IsClosed;
                    // An open polyline with n points has n-2 interior vertices, so the loop stops
                    // two short. A closed one repeats its start point last, so the loop goes one
                    // step further to include the turn at the start.
                    var loopNum = 2;
                    if (closed)
                        loopNum = 1;
                    for (int i = 0; i < poly.Count - loopNum; i++)
                    {
                        var v1 = new Vector3d(poly[i + 1] - poly[i]);
                        var v2 = Vector3d.Unset;
                        // Only a closed polyline reaches this case; because its last point equals
                        // its first, the next segment is the first one.
                        if ((i + 2) == poly.Count)
                            v2 = new Vector3d(poly[1] - poly[i + 1]);
                        else
                            v2 = new Vector3d(poly[i + 2] - poly[i + 1]);
                        var angle = Vector3d.VectorAngle(v1, v2, basePlane);
                        // Angles past half a turn become negative, so 3π/2 becomes -π/2 and right
                        // turns subtract. A counterclockwise square sums four π/2 turns to 2π,
                        // which triggers a flip when Clockwise Direction is true.
                        if(angle > Math.PI)
                            angle = -(2*Math.PI - angle);
                        totalAngle += angle;
                    }
                    if ((totalAngle > 0 & direction) || (totalAngle < 0 && !direction))
                        flip = true;
                    // A sum near zero, as when turns cancel out, gives no reliable direction, so
                    // any pending flip is cancelled.
                    if (Math.Abs(totalAngle) < 0.01)
                    {
                        flip = false;
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve could not be flipped. Curve may be self-intersecting. Try converting curve to a polyline manualy if this message is being received in error.");
                    }
                    if (flip)
                    {
                        // Reverse changes this curve in place, and that same curve is what gets
                        // written to output 0.
                        crv.Reverse();
                    }
                }
                else
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve could not be flipped. Curve may be a straight line. Try converting curve to a polyline manually if this message is being received in error.");
                }
            }
            else
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve could not be flipped. Try converting curve to a polyline manually if this message is being received in error.");
            }


            // On every warning path the input curve is returned unchanged.
            DA.SetData(0, crv);
            DA.SetData(1, flip);
        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.FlipCurveClockwise;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("c67d52e7-7dd7-4785-a4bc-bd7af57790d1"); }
        }
    }
}
