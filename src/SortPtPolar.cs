using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Sasquatch
{
    /// <summary>
    /// SortPtPolar component.
    /// </summary>
    public class SortPtPolar : GH_Component
    {

        /// <summary>
        /// Initializes a new instance of the SortPtPolar class.
        /// </summary>
        public SortPtPolar()
          : base("Sort Points Polar", "SortPtPolar", "Sort points by polar angle relative to a plane.", "Sasquatch", "Vector")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points as list to sort", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Refernce Plane", "R", "Plane to define polar coordinate system", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddGenericParameter("Values", "V", "Optional list of values to sort alongside points", GH_ParamAccess.list);

            pManager[2].Optional = true; 
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Sorted Points", "P", "Sorted Points", GH_ParamAccess.list);
            pManager.AddGenericParameter("Sorted Values", "V", "Sorted Values", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Handle Input
            var ptList = new List<Point3d>();
            if (!DA.GetDataList(0, ptList)) { return; }
            var cPlane = new Plane();
            if (!DA.GetData(1, ref cPlane)) { return; }
            var inputValues = new List<Object>();
            // Values are optional, so a failed read leaves the list empty and the result is
            // ignored.
            DA.GetDataList(2, inputValues);

            // Get Points and Sort
            var angles = new List<Double>();
            foreach (var p in ptList)
            {
                double u, v;
                cPlane.ClosestParameter(p, out u, out v);
                // Atan2 of the plane coordinates gives angles in -π to π measured from the plane's
                // X axis; a point at (0,-1) gets -π/2 and sorts before (1,0) at 0.
                angles.Add(Math.Atan2(v, u));
            }

            var outputPts = ptList.ToArray();
            // A fresh copy of the angles serves as keys, so the same order can later be applied to
            // the values.
            Array.Sort(angles.ToArray(), outputPts);

            // Handle Output
            DA.SetDataList(0, outputPts);
            if(inputValues != null)
            {
                // Values are sorted only when their count matches the point count; otherwise the
                // output stays empty.
                if (inputValues.Count == ptList.Count)
                {

                    var values = inputValues.ToArray();
                    Array.Sort(angles.ToArray(), values);
                    DA.SetDataList(1, values);

                }
            }

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.SortPolar;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("9f0251f0-a660-4383-9a59-d90630aaf8cf"); }
        }
    }
}
