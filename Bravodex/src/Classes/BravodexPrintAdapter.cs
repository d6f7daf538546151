/*
 * Lets the Android print framework print the list of saved measurements as a PDF. OnLayout builds
 * a fresh PrintedPdfDocument from the chosen attributes, works out how many rows fit per page, and
 * reports the page count. OnWrite draws each requested page and streams the finished PDF to the
 * destination. The shared fields hold the layout result (row height, rows per page, page count),
 * which DrawPage reads. The document field is created in OnLayout, or lazily in OnWrite, and is
 * closed and cleared after each write or cancellation.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Pdf;
using Android.OS;
using Android.Print;
using Android.Print.Pdf;
using Android.Runtime;
using Android.Text;
using AndroidX.Core.Content;
using IO = Java.IO;
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;

namespace Bravodex.Classes
{
    public class BravodexPrintAdapter : PrintDocumentAdapter
    {
        Context context;
        PrintedPdfDocument document;
        /// <summary>
        /// Height of one measurement row in PDF points, set by CalculateScale and used for row
        /// spacing and font sizes.
        /// </summary>
        float itemHeight;
        /// <summary>
        /// Starts at 1 so a write before any layout still loops once. CalculateScale replaces it.
        /// </summary>
        int totalPages = 1;
        /// <summary>
        /// Rows per page, set by CalculateScale. DrawPage uses it to pick which slice of lsm
        /// belongs to a page.
        /// </summary>
        int ipp;
        List<Model.SavedMeasurement> lsm;

        /// <summary>
        /// The last layout attributes are kept so OnWrite can rebuild the document after the
        /// previous one was closed.
        /// </summary>
        PrintAttributes pAttrs;

        // custom implementation of constructor to allow passing of required information to adapter from class
        public BravodexPrintAdapter(Context context, List<Model.SavedMeasurement> measurements)
        {
            this.context = context;
            lsm = measurements;
        }
        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {

            // Layout can run again when the user changes paper or printer, so the previous
            // document is released before a new one is made for the new attributes.
            if (document != null)
                document.Dispose();

            pAttrs = newAttributes;
            document = new PrintedPdfDocument(context, pAttrs);

            // This must follow document creation, because CalculateScale reads the new document's
            // page height.
            CalculateScale(newAttributes);

            // Respond to cancellation request
            if (cancellationSignal.IsCanceled)
            {
                callback.OnLayoutCancelled();
                return;
            }

            // Return print information to print framework
            if (totalPages > 0)
            {
                // inform system of print job properties
                PrintDocumentInfo info = new PrintDocumentInfo.Builder("Bravodex.pdf")
                    .SetContentType(PrintContentType.Document)
                    .SetPageCount(totalPages)
                    .Build();

                // inform system of print job completion
                callback.OnLayoutFinished(info, true);
            }
            else
            {
                // The page count becomes zero when the measurement list is empty, since Ceiling(0
                // / ipp) is 0. The framework then gets a failure instead of an empty PDF.
                callback.OnLayoutFailed("Page count is zero.");
            }
        }

        /// <summary>
        /// Only pages inside the requested ranges are started and drawn. Page indices are
        /// zero-based and match the indices DrawPage uses to select rows.
        /// </summary>
        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            // cater for the situation where the starting printer address does not exist and there is no layout to use as basis
            if (document == null)
                document = new PrintedPdfDocument(context, pAttrs);

            // Iterate over each page of the document, check if it needs to be printed
            for (int i = 0; i < totalPages; i++)
            {
                // Ranges are inclusive at both ends, so a range of 0 to 1 prints the first two
                // pages.
                if (pageInRange(pages, i))
                {
                    // Start page using the PDFDocument class from the framework
                    PdfDocument.Page page = document.StartPage(i);

                    // Respond to cancellation request
                    if (cancellationSignal.IsCanceled)
                    {
                        // On cancellation the partly built document is closed and cleared, so a
                        // later write starts again from pAttrs.
                        callback.OnWriteCancelled();
                        document.Close();
                        document = null;
                        return;
                    }

                    // Draw page content for printing
                    DrawPage(page.Canvas, i);

                    // Rendering is complete, so page can be finalised
                    document.FinishPage(page);
                }
            }

            try
            {
                WritePrintedPdfDoc(destination);
            }
            // Catch and handle error if file cannot be created
            catch (IO.IOException e)
            {
                callback.OnWriteFailed(e.ToString());
                return;
            }
            finally
            {
                // The document is closed and released whether or not the write succeeded. A second
                // OnWrite without a new layout therefore recreates it from pAttrs.
                document.Close();
                document.Dispose();
                document = null;
            }

            callback.OnWriteFinished(pages);
        }

        public override void OnFinish()
        {
            if (document != null)
            {
                document.Dispose();
                document = null;
            }
        }

        /// <summary>
        /// Rows per page come from the page height less fixed space for the logo and footer,
        /// divided by the row pitch of 1.4 row heights. On A4 (842 points), 842 − 73.7 − 42.5 =
        /// 725.8, and 725.8 / (25.5 × 1.4) = 20.3, so 20 rows fit. Forty-five measurements then
        /// need Ceiling(45 / 20) = 3 pages.
        /// </summary>
        void CalculateScale(PrintAttributes newAttributes)
        {
            var dpi = Math.Max(newAttributes.GetResolution().HorizontalDpi, newAttributes.GetResolution().VerticalDpi);
            var leftMargin = (int)((float)dpi * (float)newAttributes.MinMargins.LeftMils / 1000);
            var rightMargin = (int)((float)dpi * (float)newAttributes.MinMargins.RightMils / 1000);
            var topMargin = (int)((float)dpi * (float)newAttributes.MinMargins.TopMils / 1000);
            var bottomMargin = (int)((float)dpi * (float)newAttributes.MinMargins.BottomMils / 1000);

            var pageWidthPoints = (float)dpi * (float)newAttributes.GetMediaSize().WidthMils / 1000;
            var pageHeightPoints = (float)dpi * (float)newAttributes.GetMediaSize().HeightMils / 1000;

            // PrintedPdfDocument page sizes are in PostScript points, 72 to the inch.
            float requiredHeight = document.PageHeight;

            // Multiplying by 72 / 25.4 turns millimetres into points, so 26 mm becomes about 73.7
            // points.
            requiredHeight -= 26 * 72 / 25.4f; // 1 logo & 1 blank heights
            requiredHeight -= 15 * 72 / 25.4f; // 1 footer height

            int itemCount = 9;

            // A row is 9 mm high, about 25.5 points.
            itemHeight = 1 * itemCount * 72 / 25.4f;
            ipp = (int)Math.Floor(requiredHeight / (itemHeight * 1.4f));
            totalPages = (int)Math.Ceiling(lsm.Count / (float)ipp);

        }

        /// <summary>
        /// Returns true when the page index falls inside any requested range.
        /// </summary>
        bool pageInRange(PageRange[] pages, int page)
        {
            for (int i = 0; i < pages.Length; i++)
            {
                if ((page >= pages[i].Start) && (page <= pages[i].End))
                    return true;
            }
            return false;
        }

        void DrawPage(Canvas canvas, int pageNumber)
        {
            int h = canvas.Height;
            int w = canvas.Width;

            Bitmap logo = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.printer_logo);
            float heightAndMargins = 72f;
            // This is the logo's width after scaling it to 72 points tall while keeping its aspect
            // ratio. A 200×600 px bitmap becomes 216 points wide, and the rectangle below centres
            // it horizontally.
            float resizedHeight = heightAndMargins / logo.Height * logo.Width;
            Rect destRect = new Rect();
            destRect.Left = (int)((w - resizedHeight) / 2);
            destRect.Top = 0;
            destRect.Right = (int)((w + resizedHeight) / 2);
            destRect.Bottom = (int)heightAndMargins;
            canvas.DrawBitmap(logo, null, destRect, null);

            string footerText = context.GetString(Resource.String.infoCopyright).Replace("2017", DateTime.Now.Year.ToString(System.Globalization.CultureInfo.InvariantCulture));

            TextPaint regularPaint = new TextPaint(PaintFlags.AntiAlias);
            Rect textRect = new Rect();
            regularPaint.SetTypeface(GlobalItems.tfAvenirMedium);
            regularPaint.TextSize = 9;
            regularPaint.Color = Color.Black;

            // footer
            regularPaint.TextAlign = Paint.Align.Right;
            regularPaint.GetTextBounds(footerText, 0, footerText.Length, textRect);
            // The baseline sits one text height above the bottom edge, so the footer's descenders
            // stay on the page.
            var y = h - textRect.Height();

            canvas.DrawText(footerText, w * 0.9f, y, regularPaint);

            regularPaint.TextAlign = Paint.Align.Left;

            string pageNo = context.GetString(Resource.String.printer_page);

            // The page string's %1 and %2 placeholders receive the one-based page number and the
            // total, e.g. "1" and "3".
            pageNo = pageNo.Replace("%1", (pageNumber + 1).ToString());
            pageNo = pageNo.Replace("%2", totalPages.ToString());

            canvas.DrawText(pageNo, w * 0.1f, y, regularPaint);

            // now for the heavy lifting
            int start = pageNumber * ipp;
            // Each page takes a slice of ipp rows. With ipp = 20, page index 2 covers rows 40 to
            // 59, and the clamp below cuts this to row 44 when there are 45 measurements.
            int end = start + (ipp - 1);

            if (end >= lsm.Count)
                end = lsm.Count - 1;

            // Maths Text

            TextPaint mathsTextPaint = new TextPaint(PaintFlags.AntiAlias);
            mathsTextPaint.SetTypeface(GlobalItems.tfAvenirMedium);
            mathsTextPaint.TextSize = itemHeight * .55f;
            mathsTextPaint.Color = Color.Black;
            mathsTextPaint.TextAlign = Paint.Align.Left;

            TextPaint value1TextPaint = new TextPaint(PaintFlags.AntiAlias);
            value1TextPaint.SetTypeface(GlobalItems.tfAvenirMedium);
            value1TextPaint.TextSize = itemHeight * .55f;
            value1TextPaint.Color = Color.Black;
            value1TextPaint.TextAlign = Paint.Align.Right;

            TextPaint value2TextPaint = new TextPaint(PaintFlags.AntiAlias);
            value2TextPaint.SetTypeface(GlobalItems.tfAvenirMedium);
            value2TextPaint.TextSize = itemHeight * .32f;
            value2TextPaint.Color = Color.Black;
            value2TextPaint.TextAlign = Paint.Align.Left;

            Paint paint = new Paint();
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = 1.25f;
            paint.Color = new Color(ContextCompat.GetColor(context, Resource.Color.colorGreyDivider));

            // The first baseline sits just below the 72-point logo band, plus half a row, so the
            // title text clears the logo.
            var top = heightAndMargins + 2 + itemHeight / 2;

            for (int i = start; i <= end; i++)
            {
                var m = lsm[i];

                var r = new Rect();

                if (i != start)
                {
                    // A divider is drawn between rows, not above the first one, two-thirds of a
                    // row above the current baseline.
                    var ch = top - itemHeight * .66f;
                    canvas.DrawLine(w * 0.1f, ch, w * 0.9f, ch, paint);
                }

                mathsTextPaint.GetTextBounds(m.Title, 0, m.Title.Length, r);
                canvas.DrawText(m.Title, w * 0.1f, top, mathsTextPaint);

                var val = m.RenderMeasurementValue();
                canvas.DrawText(val, w * 0.9f, top, value1TextPaint);

                // The timestamp sits half a row below the title in the smaller font. It uses the
                // device's current culture format.
                var val2 = m.MeasureDateTime.ToString();
                canvas.DrawText(val2, w * 0.1f, top + itemHeight * .5f, value2TextPaint);

                // Rows advance by 1.4 row heights, the same pitch CalculateScale used to decide
                // how many fit.
                top += itemHeight * 1.4f;
            }
        }

        /// <summary>
        /// Raises the text size one unit at a time from 1 until a "W" no longer fits in the given
        /// box. It returns the height of that first too-large "W" and leaves the paint set to that
        /// overshooting size.
        /// </summary>
        internal static int SetOptimalFontSize(int heightMax, int widthMax, Paint paintText)
        {
            bool sizeFound = false;
            string testString = "W";

            Rect bound = new Rect();

            paintText.TextSize = 1;

            while (!sizeFound)
            {
                paintText.GetTextBounds(testString, 0, testString.Length, bound);
                if (bound.Width() > widthMax || bound.Height() > heightMax)
                {
                    sizeFound = true;
                }
                else
                {
                    paintText.TextSize += 1;
                }
            }

            return bound.Height();

        }

        private void WritePrintedPdfDoc(ParcelFileDescriptor destination)
        {
            // The whole PDF is first serialised into memory, then copied in one write to the
            // stream wrapping the framework's file descriptor.
            OutputStreamInvoker output = new OutputStreamInvoker(new IO.FileOutputStream(destination.FileDescriptor));

            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
            {
                document.WriteTo(memStream);

                byte[] buffer = memStream.ToArray();
                output.Write(buffer, 0, buffer.Length);
            }
        }
    }
}
