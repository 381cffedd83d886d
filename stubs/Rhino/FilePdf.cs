// Stand-in for the host: Rhino's PDF writer. It writes a real PDF through iTextSharp.LGPLv2.Core:
// one blank page per AddPage, of width/dpi by height/dpi inches.
using System.Collections.Generic;
using System.IO;
using Rhino.Display;

namespace Rhino.FileIO
{
    public class FilePdf
    {
        readonly List<iTextSharp.text.Rectangle> pages = new List<iTextSharp.text.Rectangle>();
        FilePdf() { }
        public static FilePdf Create() => new FilePdf();

        public int AddPage(ViewCaptureSettings settings) => AddPage(settings.MediaSize.Width, settings.MediaSize.Height, (int)settings.Resolution);
        public int AddPage(int widthInDots, int heightInDots, int dotsPerInch)
        {
            pages.Add(new iTextSharp.text.Rectangle(widthInDots * 72f / dotsPerInch, heightInDots * 72f / dotsPerInch));
            return pages.Count;
        }

        /// <summary>Each page is started at its own size and marked as used, so a blank page is kept.</summary>
        public void Write(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                var document = new iTextSharp.text.Document();
                var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream);
                foreach (var page in pages)
                {
                    document.SetPageSize(page);
                    if (document.IsOpen()) document.NewPage();
                    else document.Open();
                    writer.PageEmpty = false;
                }
                document.Close();
            }
        }
    }
}
