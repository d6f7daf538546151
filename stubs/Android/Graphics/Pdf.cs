// Stand-in for the Android platform (Android.Graphics.Pdf): a PDF document whose pages are drawn through
// SkiaSharp's PDF backend (SKDocument.CreatePdf), so WriteTo writes a real PDF file.
using System.IO;
using SkiaSharp;

namespace Android.Graphics.Pdf
{
    public class PdfDocument : Java.Lang.Object
    {
        readonly MemoryStream buffer = new MemoryStream();
        SKDocument document;
        Page current;
        bool written;

        public PdfDocument() { document = SKDocument.CreatePdf(buffer); }

        public class Page : Java.Lang.Object
        {
            internal Page(Canvas canvas, int number) { Canvas = canvas; Number = number; }
            public Canvas Canvas { get; }
            internal int Number { get; }
        }

        /// <summary>Starts a page of the given size in points; the canvas covers the content rectangle inside it.</summary>
        internal Page StartPage(int number, int pageWidth, int pageHeight, Rect content)
        {
            // Android throws IllegalStateException with these same messages, but this stub throws
            // the base Java.Lang.Exception, so only a catch of that type or a wider one will
            // match.
            if (current != null) throw new Java.Lang.Exception("current page not finished!");
            if (document == null) throw new Java.Lang.Exception("document is closed!");
            SKCanvas c = document.BeginPage(pageWidth, pageHeight);
            c.Translate(content.Left, content.Top);
            c.ClipRect(new SKRect(0, 0, content.Width(), content.Height()));
            current = new Page(new Canvas(c, content.Width(), content.Height()), number);
            return current;
        }

        public void FinishPage(Page page)
        {
            if (page == null || page != current) throw new Java.Lang.Exception("invalid page");
            document.EndPage();
            current = null;
        }

        public void WriteTo(Stream output)
        {
            if (current != null) throw new Java.Lang.Exception("current page not finished!");
            if (!written && document != null)
            {
                document.Close();
                written = true;
            }
            buffer.Position = 0;
            buffer.CopyTo(output);
        }

        public void Close()
        {
            if (document != null)
            {
                if (current != null) document.EndPage();
                document.Dispose();
                document = null;
                current = null;
            }
        }

        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
    }
}
