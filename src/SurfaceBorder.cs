/*
 * Grasshopper component that turns one surface into its boundary curves. SolveInstance converts
 * the input to a brep and accepts it only when it has exactly one face. The outer loop of that
 * face goes to the first output and every other loop goes to the second, each as a 3D curve.
 * Invalid input raises an error, but both outputs are still written as empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Sasquatch
{
    public class SurfaceBorder : GH_Component
    {
        public SurfaceBorder()
          : base("Surface Border", "Border",
              "Gets the exterior border and all interior borders of a trimmed or untrimmed surface.", "Sasquatch", "Brep")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "S", "Surface to get border of", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Outer Border", "O", "Outer border of surface.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Innter Border", "I", "Inner border of surface. Inner borders will be oriented in the opposite direction from the outer border. This is useful for offsets.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Surface inSurface = null;
            // When no surface arrives, the iteration ends before any output is written.
            if (!DA.GetData(0, ref inSurface)) { return; }

            Brep brep = null;
            // GH_Conversion.Both permits both primary and secondary conversions of the wrapped
            // surface.
            GH_Convert.ToBrep(inSurface, ref brep, GH_Conversion.Both);

            List<Curve> outerBorders = new List<Curve>();
            List<Curve> innerBorders = new List<Curve>();

            if (brep != null && brep.Faces.Count == 1)
            {
                List<BrepLoop> brepLoops = new List<BrepLoop>();
                brepLoops.AddRange(brep.Faces[0].Loops);
                BrepLoop outerLoop = brep.Faces[0].OuterLoop;

                foreach (BrepLoop loop in brepLoops)
                {
                    // Casting both sides to object forces a reference comparison, so a loop counts
                    // as outer only when it is the very instance OuterLoop returned, not through
                    // any == overload.
                    if ((object)loop == (object)outerLoop)
                    {
                        outerBorders.Add(loop.To3dCurve());
                    }
                    else
                    {
                        innerBorders.Add(loop.To3dCurve());
                    }
                }
            }
            else if (brep == null || brep.Faces.Count != 1)
            {
                // The lists are still empty here, so both outputs receive empty lists rather than
                // nothing.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Surface was not valid.");
            }

            DA.SetDataList(0, outerBorders);
            DA.SetDataList(1, innerBorders);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.SurfaceBorder;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("2c345627-e9b3-4a7f-a76f-7897ccad2c8e"); }
        }
    }
}
