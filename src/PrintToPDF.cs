using System;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Sasquatch.Properties;
using System.Windows.Forms;
using Rhino.Display;
using System.Drawing;
using System.Drawing.Imaging;
using iTextSharp.text.pdf; //http://itextpdf.com/
using iTextSharp.text;

namespace Sasquatch
{
    /// <summary>
    /// Prints a named viewport to PDF as vectors, optionally placing a captured bitmap of a second
    /// viewport underneath, merged into one page with iTextSharp.
    /// </summary>
    public class PrintToPDF : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public PrintToPDF()
            : base("Print To PDF", "PrintPDF", "Prints a viewport to PDF. Work In Progress.", "Sasquatch", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Vector Viewport", "V", "Viewport for vector print. If empty, vectors will not be drawn. The vectors will be drawn on top of the bitmap layer.", GH_ParamAccess.item);
            pManager.AddTextParameter("Bitmap Viewport", "B", "Viewport for bitmap print. If empty, bitmaps will not be drawn. The bitmap will be drawn under the vector layer using the active view style.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Width", "W", "Width of page in pixels", GH_ParamAccess.item, 1920);
            pManager.AddIntegerParameter("Height", "H", "Height of page in pixels", GH_ParamAccess.item, 1080);
            pManager.AddIntegerParameter("DPI", "D", "Dots-per-inch of page", GH_ParamAccess.item, 120);
            pManager.AddTextParameter("Path", "P", "File path of pdf", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "Set to true to print pdf", GH_ParamAccess.item, false);
            pManager[0].Optional = true; //Vector viewport can be empty string if you don't want Vector elements
            pManager[1].Optional = true; //Raster viewport can be empty string if you don't want Raster elements
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("R", "Ran", "True if printing was attempted", GH_ParamAccess.item);
        }

        /// <summary>
        /// Nothing is written unless at least one viewport name is given, every other input is
        /// present, and Run is true.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Get Data from inputs
            //First check Viewports
            string inputVec = "";
            bool vecCheck = DA.GetData(0, ref inputVec);
            if (inputVec == null || inputVec == "")
                vecCheck = false; //Don't try if we don't have data or we didn't provide something
            string inputRast = "";
            bool rastCheck = DA.GetData(1, ref inputRast);
            if (inputRast == null || inputRast == "")
                rastCheck = false; //Don't try if we don't have data or we didn't provide something
            //return if we don't have anything to do
            if (!vecCheck && !rastCheck)
                return;
            //Collect variables
            int pageWidth = 1280 * 4;
            // The initial values are overwritten by the input defaults of 1920, 1080 and 120 and
            // only matter when reading fails, in which case the method returns anyway.
            if (!DA.GetData(2, ref pageWidth))
                return;
            int pageHeight = 720 * 4;
            if (!DA.GetData(3, ref pageHeight))
                return;
            int pageDPI = 80 * 4;
            if (!DA.GetData(4, ref pageDPI))
                return;
            string fileName = "";
            if (!DA.GetData(5, ref fileName))
                return;
            bool runPrint = false;
            if (!DA.GetData(6, ref runPrint))
                return;

            //Collect Active Document
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            //Try to find the viewports first
            RhinoView vecView = null;
            RhinoView rastView = null;
            //If vectors are going to be inputted, get the viewports
            //Configre the capture view
            ViewCaptureSettings settings = null;
            //Configure the vectors
            if (vecCheck)
            {

                // Viewport lookup is by name; if no view matches, vectors are skipped and the page
                // becomes blank at the given size.
                vecView = doc.Views.Find(inputVec, true);
                if (vecView != null)
                {
                    settings = new ViewCaptureSettings(vecView, new Size(pageWidth, pageHeight), pageDPI)
                    { //Settings to prevent errors
                        DrawAxis = false,
                        DrawBackground = true,
                        DrawClippingPlanes = false,
                        DrawGrid = false,
                        DrawLights = false,
                        DrawLockedObjects = true,
                        DrawMargins = false,
                        DrawSelectedObjectsOnly = false,
                        DrawWallpaper = false
                    };
                }
            }
            //If Rasters are going to be inputted, get the viewports
            if (rastCheck)
            {
                rastView = doc.Views.Find(inputRast, true);
            }
            //Run the printing operation
            if (runPrint)
            {

                //Prepare our document

                FilePdf pdf = FilePdf.Create();
                // The PDF always gets exactly one page, since the bitmap merge below reads only
                // page 1.
                if (vecView != null)
                    pdf.AddPage(settings);
                else
                    pdf.AddPage(pageWidth, pageHeight, pageDPI); //If vectors weren't specified, we will just have plain white backgrounds

                // With a bitmap layer, the vector PDF goes to a temporary file first and is then
                // read back to compose the final file; otherwise it is written straight to the
                // target path.
                string intermediatePath = "";
                //Create temporary path for vector graphics if we need to add a bitmap afterwards
                if (rastView != null)
                {

                    // The temporary name is fixed, so each run overwrites the previous
                    // intermediate file.
                    intermediatePath = System.IO.Path.GetTempPath() + "tempGHpdfOutput.pdf";
                }
                else
                {
                    intermediatePath = fileName;
                }
                //Write out the pdf
                pdf.Write(intermediatePath); //Can be our final path if don't need to add bitmaps


                //If we need to add a bitmap
                if (rastView != null)
                {

                    //Open our document
                    PdfReader reader = new PdfReader(intermediatePath);
                    //Get the first page for sizing
                    iTextSharp.text.Rectangle mySourceSize = reader.GetPageSizeWithRotation(1);
                    //Setup our document with the above document's dimensions
                    Document mydoc = new Document(mySourceSize);

                    // FileMode.Create truncates any existing file at the output path.
                    var filestream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    var writer = PdfWriter.GetInstance(mydoc, filestream);

                    mydoc.Open();
                    //Add in our bitmap
                    //Calc desired bitmap height based on desired width
                    int bitHeight = (int)((double)rastView.Size.Height / rastView.Size.Width * pageWidth);
                    var png = new System.IO.MemoryStream();
                    rastView.CaptureToBitmap(new Size(pageWidth, bitHeight), false, false, false).Save(png, ImageFormat.Png);
                    iTextSharp.text.Image bitmap = iTextSharp.text.Image.GetInstance(png.ToArray()); //No option to specify dpi?
                    bitmap.SetDpi(pageDPI, pageDPI);
                    bitmap.ScaleToFit(mySourceSize.Width, mySourceSize.Height); //put our bitmap at the proper proportion
                    // Centres the image vertically: the pixel gap (pageHeight - bitHeight) / 2 is
                    // scaled to PDF units by page height over pixel height. Integer division
                    // happens first, so an odd gap drops half a pixel.
                    bitmap.SetAbsolutePosition(0, (pageHeight - bitHeight) / 2 * (mySourceSize.Height / pageHeight)); //Move to the middle of the page
                    bitmap.Alignment = iTextSharp.text.Image.UNDERLYING; //Make sure it's added under our existing vector objects

                    // The image goes to the direct content before the imported vector page, so the
                    // vector page is drawn over it.
                    PdfContentByte cb = writer.DirectContent;
                    cb.AddImage(bitmap); //put the bitmap image in our page
                    PdfImportedPage page = writer.GetImportedPage(reader, 1); //get our page from the source document
                    cb.AddTemplate(page, 0, 0); //Write the template
                    //Close all the streams

                    mydoc.Close();
                    filestream.Close();
                    writer.Close();
                    reader.Close();
                }
            }

            // Reports whether printing was requested, not whether the file was written.
            DA.SetData(0, runPrint);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource.PrintToPDF;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("54e9a1b6-26a1-4a6a-bb90-911a4ac997dc"); }
        }
    }
}
