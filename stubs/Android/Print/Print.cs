// Stand-in for the Android platform (Android.Print, Android.Print.Pdf): PrintManager runs the app's print adapter
// (OnStart, OnLayout, OnWrite of all pages, OnFinish) into a PDF file under the app data folder, as the phone's
// "Save as PDF" printer does; the files written are listed in PrintManager.PrintedFiles for the host.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.OS;

namespace Android.Print
{
    public enum PrintContentType { Unknown = -1, Document = 0, Photo = 1 }

    public class PageRange : Java.Lang.Object
    {
        public static readonly PageRange AllPages = new PageRange(0, int.MaxValue);
        public PageRange(int start, int end) { Start = start; End = end; }
        public int Start { get; }
        public int End { get; }
    }

    public class PrintAttributes : Java.Lang.Object
    {
        public class MediaSize : Java.Lang.Object
        {
            public static readonly MediaSize IsoA4 = new MediaSize("ISO_A4", 8268, 11693);
            public MediaSize(string id, int widthMils, int heightMils) { Id = id; WidthMils = widthMils; HeightMils = heightMils; }
            public string Id { get; }
            public int WidthMils { get; }
            public int HeightMils { get; }
        }

        public class Resolution : Java.Lang.Object
        {
            /// <summary>
            /// The label argument is dropped; Android's Resolution keeps it and returns it from
            /// GetLabel.
            /// </summary>
            public Resolution(string id, string label, int horizontalDpi, int verticalDpi) { Id = id; HorizontalDpi = horizontalDpi; VerticalDpi = verticalDpi; }
            public string Id { get; }
            public int HorizontalDpi { get; }
            public int VerticalDpi { get; }
        }

        public class Margins : Java.Lang.Object
        {
            public static readonly Margins NoMargins = new Margins(0, 0, 0, 0);
            public Margins(int leftMils, int topMils, int rightMils, int bottomMils) { LeftMils = leftMils; TopMils = topMils; RightMils = rightMils; BottomMils = bottomMils; }
            public int LeftMils { get; }
            public int TopMils { get; }
            public int RightMils { get; }
            public int BottomMils { get; }
        }

        readonly MediaSize mediaSize;
        readonly Resolution resolution;

        internal PrintAttributes(MediaSize mediaSize, Resolution resolution, Margins minMargins)
        {
            this.mediaSize = mediaSize; this.resolution = resolution; MinMargins = minMargins;
        }

        /// <summary>What the PDF printer offers: A4, 300 dpi, no margins.</summary>
        internal static PrintAttributes PdfPrinter => new PrintAttributes(MediaSize.IsoA4, new Resolution("PDF", "PDF resolution", 300, 300), Margins.NoMargins);

        public Margins MinMargins { get; }
        public MediaSize GetMediaSize() { return mediaSize; }
        public Resolution GetResolution() { return resolution; }
    }

    public class PrintDocumentInfo : Java.Lang.Object
    {
        public const int PageCountUnknown = -1;

        PrintDocumentInfo(string name) { Name = name; PageCount = PageCountUnknown; }
        internal string Name;
        internal int PageCount;
        internal PrintContentType ContentType;

        public class Builder : Java.Lang.Object
        {
            readonly PrintDocumentInfo info;
            public Builder(string name) { info = new PrintDocumentInfo(name); }
            public Builder SetContentType(PrintContentType type) { info.ContentType = type; return this; }
            public Builder SetPageCount(int pageCount) { info.PageCount = pageCount; return this; }
            public PrintDocumentInfo Build() { return info; }
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public virtual void OnStart() { }
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);
        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);
        public virtual void OnFinish() { }

        public class LayoutResultCallback : Java.Lang.Object
        {
            internal PrintDocumentInfo Info;
            internal string Failure;
            internal bool Done, Cancelled;
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) { Info = info; Done = true; }
            public virtual void OnLayoutFailed(string error) { Failure = error ?? "layout failed"; Done = true; }
            public virtual void OnLayoutCancelled() { Cancelled = Done = true; }
        }

        public class WriteResultCallback : Java.Lang.Object
        {
            internal PageRange[] Pages;
            internal string Failure;
            internal bool Done, Cancelled;
            public virtual void OnWriteFinished(PageRange[] pages) { Pages = pages; Done = true; }
            public virtual void OnWriteFailed(string error) { Failure = error ?? "write failed"; Done = true; }
            public virtual void OnWriteCancelled() { Cancelled = Done = true; }
        }
    }

    public class PrintJob : Java.Lang.Object
    {
        internal PrintJob(bool completed) { IsCompleted = completed; }
        public bool IsCompleted { get; }
    }

    public class PrintManager : Java.Lang.Object
    {
        /// <summary>PDF files printed so far (host hook: the host shows them as the phone's print output).</summary>
        public static List<string> PrintedFiles { get; } = new List<string>();

        internal PrintManager() { }

        /// <summary>
        /// The whole job runs at once on the caller's thread with no print dialog; Android shows
        /// the dialog and returns the job before the adapter has run.
        /// </summary>
        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            PrintAttributes attrs = attributes ?? PrintAttributes.PdfPrinter;
            var cancel = new CancellationSignal();
            string dir = Path.Combine(Context.DataDir, "print");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, printJobName + ".pdf");
            bool ok = false;

            documentAdapter.OnStart();
            var layout = new PrintDocumentAdapter.LayoutResultCallback();
            documentAdapter.OnLayout(null, attrs, cancel, layout, new Bundle());
            // Layout and write count only if their callback was called before the adapter's method
            // returned; Android lets the adapter call back later, after returning.
            if (layout.Done && layout.Failure == null && !layout.Cancelled)
            {
                var write = new PrintDocumentAdapter.WriteResultCallback();
                using (FileStream fs = System.IO.File.Create(file))
                    documentAdapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(fs), cancel, write);
                ok = write.Done && write.Failure == null && !write.Cancelled;
                Console.WriteLine(ok ? "print: " + printJobName + " -> " + file : "print: " + printJobName + " failed: " + (write.Failure ?? "not written"));
            }
            else
                Console.WriteLine("print: " + printJobName + " layout failed: " + (layout.Failure ?? "not laid out"));
            documentAdapter.OnFinish();

            if (ok) lock (PrintedFiles) PrintedFiles.Add(file);
            else if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
            return new PrintJob(ok);
        }
    }
}

namespace Android.Print.Pdf
{
    using Android.Graphics;

    /// <summary>A PDF document with the page size and margins of the print attributes (1/72 inch units).</summary>
    public class PrintedPdfDocument : Android.Graphics.Pdf.PdfDocument
    {
        readonly Rect content;

        public PrintedPdfDocument(Context context, PrintAttributes attributes)
        {
            PrintAttributes.MediaSize size = attributes.GetMediaSize();
            PrintAttributes.Margins m = attributes.MinMargins;
            PageWidth = (int)(size.WidthMils / 1000f * 72);
            PageHeight = (int)(size.HeightMils / 1000f * 72);
            content = new Rect((int)(m.LeftMils / 1000f * 72), (int)(m.TopMils / 1000f * 72),
                PageWidth - (int)(m.RightMils / 1000f * 72), PageHeight - (int)(m.BottomMils / 1000f * 72));
        }

        public int PageWidth { get; }
        public int PageHeight { get; }

        public Page StartPage(int pageNumber) { return StartPage(pageNumber, PageWidth, PageHeight, content); }
    }
}
