// Stand-in for the host: Rhino's views and display pipeline. The renderer is not rebuilt: a
// capture is a plain bitmap of the requested size.
using System.Drawing;

namespace Rhino.Display
{
    public class RhinoViewport
    {
        public string Name { get; }
        internal RhinoViewport(string name) { Name = name; }
    }

    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; }
        public Size Size { get; } = new Size(800, 600);
        internal RhinoView(string name) { ActiveViewport = new RhinoViewport(name); }

        /// <summary>
        /// The grid and axes flags are ignored here, and the result is a plain white bitmap; Rhino
        /// draws the viewport's contents into it.
        /// </summary>
        public Bitmap CaptureToBitmap(Size size, bool grid, bool worldAxes, bool cplaneAxes) => DisplayPipeline.DrawToBitmap(ActiveViewport, size.Width, size.Height);
    }

    public static class DisplayPipeline
    {
        public static Bitmap DrawToBitmap(RhinoViewport viewport, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.White);
            return bitmap;
        }
    }

    public class ViewCaptureSettings
    {
        public ViewCaptureSettings(RhinoView sourceView, Size mediaSize, double dpi)
        {
            MediaSize = mediaSize; Resolution = dpi;
        }
        public Size MediaSize { get; }
        public double Resolution { get; }
        public bool DrawAxis { get; set; }
        public bool DrawBackground { get; set; }
        public bool DrawClippingPlanes { get; set; }
        public bool DrawGrid { get; set; }
        public bool DrawLights { get; set; }
        public bool DrawLockedObjects { get; set; }
        public bool DrawMargins { get; set; }
        public bool DrawSelectedObjectsOnly { get; set; }
        public bool DrawWallpaper { get; set; }
    }
}
