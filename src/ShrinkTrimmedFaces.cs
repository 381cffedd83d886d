using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Sasquatch
{
    /// <summary>
    /// Grasshopper component that shrinks the underlying surface of every face of a brep towards
    /// its trim boundary.
    /// </summary>
    public class ShrinkTrimmedFaces : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ShrinkTrimmedFaces class.
        /// </summary>
        public ShrinkTrimmedFaces()
          : base("Shrink Trimmed Faces", "ShrinkFaces",
              "Shrinks underlying surfaces of each face of a brep or surface as much as possible to match the size of the face's trim.",
              "Sasquatch", "Brep")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep or surface with faces to shrink.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep with shrunk faces.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep geometry = null;

            if (!DA.GetData(0, ref geometry)) { return; }

            // Each face is shrunk in place on the brep obtained from the input.
            foreach (BrepFace face in geometry.Faces)
            {
                // DoNotDisable lets every side of each surface be shrunk; the boolean result of
                // each call is ignored, so a face that cannot shrink is left as it was.
                face.ShrinkFace(BrepFace.ShrinkDisableSide.DoNotDisable);
            }

            DA.SetData(0, geometry);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.ShrinkTrimmedFaces;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("f5827c2d-432e-4355-bc27-fbe45a042c78"); }
        }
    }
}
