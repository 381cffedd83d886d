using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    /// <summary>
    /// Grasshopper component that closes two curves into one loop by joining start to start and end
    /// to end with straight lines.
    /// </summary>
    public class ConnectCrvEnds : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ConnectCrvEnds class.
        /// </summary>
        public ConnectCrvEnds()
          : base("Connect Curve Ends", "ConnectEnds",
              "Connects the start points and end points of a pair of curves with a straight line, creating a closed curve.",
              "Sasquatch", "Curve")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve 1", "C1", "First curve in pair.", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve 2", "C2", "Second curve in pair.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Flip Ends", "F", "Flips the ends of one curve, so the start point connects to the other curve's end point.", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Closed Curve", "C", "Closed curve with ends connected by lines.", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve1 = null;
            if (!DA.GetData(0, ref curve1)) { return; }

            Curve curve2 = null;
            if (!DA.GetData(1, ref curve2)) { return; }

            bool flip = false;
            if (!DA.GetData(2, ref flip)) { return; }

            // Reversing curve2 makes its start line meet curve1's end instead of its start; the
            // reverse changes the curve object obtained from the input.
            if (flip) { curve2.Reverse(); }

            // The two connecting lines run between the pairs of start points and the pairs of end
            // points of the two curves.
            Curve startLine = new Line(curve1.PointAtStart, curve2.PointAtStart).ToNurbsCurve();
            Curve endLine = new Line(curve1.PointAtEnd, curve2.PointAtEnd).ToNurbsCurve();
            // The pieces are joined in loop order; if the curves cannot all join, several curves
            // are returned, which is why the output is a list.
            Curve[] crvs = Curve.JoinCurves(new Curve[] { curve1, endLine, curve2, startLine });
            DA.SetDataList(0, crvs);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.ConnectCurveEnds;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("23ebbc6c-427c-4a7e-82fe-d9ac0935f2f8"); }
        }
    }
}
