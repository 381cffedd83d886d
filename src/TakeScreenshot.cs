/*
 * Grasshopper component that renders a named Rhino viewport to a bitmap of the requested size and
 * saves it to a path when Run is true. Each solve re-reads the active document, finds the view by
 * name, draws it offscreen, saves the image and disposes the bitmap. Success is false whenever Run
 * is off, the view is not found, drawing yields no bitmap or saving throws.
 */
using System;
using System.IO;
using System.Drawing;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Display;

namespace Sasquatch
{
    public class TakeScreenshot : GH_Component
    {
        /// <summary>
        /// The document is captured when the component is constructed, and again on each solve.
        /// </summary>
        RhinoDoc RhinoDocument = RhinoDoc.ActiveDoc;

        public TakeScreenshot()
            : base("View Capture", "ViewCap",
                "Capture viewport to file", "Sasquatch", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path", "P", "Filepath of .jpg, .png, or .bmp bitmap to save image to.", GH_ParamAccess.item);
            pManager.AddTextParameter("Viewport", "V", "Viewport to take screenshot of.", GH_ParamAccess.item);
            // The 1920 by 1080 defaults set the output size when Width and Height are left
            // unconnected.
            pManager.AddIntegerParameter("Width", "W", "Width of output bitmap.", GH_ParamAccess.item, 1920);
            pManager.AddIntegerParameter("Height", "H", "Height of output bitmap.", GH_ParamAccess.item, 1080);
            pManager.AddBooleanParameter("Run", "R", "Set to true to take screenshot.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "S", "True on successful bitmap capture.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = "";
            // Every input, Run included, must resolve, or the iteration returns with no Success
            // output at all.
            if (!DA.GetData(0, ref path)) { return; }
            string viewport = null;
            if (!DA.GetData(1, ref viewport)) { return; }
            int width = 1920;
            if (!DA.GetData(2, ref width)) { return; }
            int height = 1080;
            if (!DA.GetData(3, ref height)) { return; }
            bool run = false;
            if (!DA.GetData(4, ref run)) { return; }

            bool success = false;
            RhinoDocument = RhinoDoc.ActiveDoc;
            // The false argument makes the name lookup ignore case, so "perspective" finds
            // "Perspective"; an unknown name yields null and skips the capture.
            RhinoView view = RhinoDocument.Views.Find(viewport, false);

            if (run && path != null && view != null)
            {
                // Renders the viewport into a new bitmap of width by height pixels.
                Bitmap bitmap = DisplayPipeline.DrawToBitmap(view.ActiveViewport, width, height);

                try
                {
                    if (bitmap != null)
                    {
                        bitmap.Save(path);
                        success = true;
                    }
                }
                catch (Exception)
                {
                    // Any save failure, such as a bad path or a missing folder, is reported as
                    // false instead of stopping the solve.
                    success = false;
                }
                // Dispose runs whether or not saving succeeded, because the catch swallows the
                // exception.
                bitmap?.Dispose();
            }
            DA.SetData(0, success);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.TakeScreenshot;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("4f9c1656-a5a9-4ce6-97b1-09cfe6ae93ae"); }
        }
    }
}
