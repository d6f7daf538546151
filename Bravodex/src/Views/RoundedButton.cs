/*
 * A button that draws normally and then erases its corners so it looks rounded. OnDraw builds a
 * path that covers only the areas outside a rounded rectangle and paints it with a Clear transfer
 * mode, which removes those pixels. Radius is stored in pixels but read and written in dp. OnStart
 * and OnStop create and release the clearing paint, and OnDraw recreates it if it is missing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using AndroidX.AppCompat.Widget;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Bravodex.Classes;

namespace Bravodex.Views
{
    public class RoundedButton : AppCompatButton
    {
        private Context _context;
        private float width;
        private float height;
        private Paint MagicPaint;

        /// <summary>
        /// Get converts the stored pixel radius back to dp; set converts dp to pixels and schedules
        /// a redraw. Initialize sets it to 18 dp.
        /// </summary>
        public float Radius
        {
            get { return UtilityClass.ConvertPixelsToDp(radius, _context.Resources.DisplayMetrics); }
            set { radius = UtilityClass.ConvertDpToPixels(value, _context.Resources.DisplayMetrics.Density); PostInvalidate(); }
        }

        private float radius;

        public RoundedButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public RoundedButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            _context = context;
            Radius = 18;
        }

        public void OnStart()
        {
            SetMagicPaint();
        }

        public void OnStop()
        {
            MagicPaint.Dispose();
            MagicPaint = null;
        }

        public bool UseMagicPaint { get; set; } = true;

        private void SetMagicPaint()
        {
            MagicPaint = new Paint(PaintFlags.AntiAlias | PaintFlags.SubpixelText);
            MagicPaint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Clear));
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            width = w - PaddingLeft - PaddingRight;
            height = h - PaddingTop - PaddingBottom;
        }

        protected override void OnDraw(Canvas canvas)
        {
            try
            {
                // Reading Flags throws when MagicPaint is null, as before OnStart or after OnStop,
                // and the catch then recreates it before drawing.
                _ = MagicPaint.Flags;
            }
            catch(Exception)
            {
                SetMagicPaint();
            }

            base.OnDraw(canvas);

            if (UseMagicPaint)
            {
                // The rectangle winds counter-clockwise and the rounded rectangle clockwise, so
                // under the default winding fill they cancel inside the rounded shape and only the
                // four corner pieces are filled.
                Path drawPath = new Path();
                drawPath.AddRect(new RectF(0, 0, width, height), Path.Direction.Ccw);
                drawPath.AddRoundRect(new RectF(0, 0, width, height), radius, radius, Path.Direction.Cw);

                try
                {
                    // With PorterDuff Clear, the corner pixels become transparent instead of being
                    // painted.
                    canvas.DrawPath(drawPath, MagicPaint);
                }
                catch(Exception e)
                {
                    BravodexAnalytics.HandleException("RoundedButton", "OnDraw()", e);
                }
                drawPath.Dispose();
                drawPath = null;
            }
        }
    }
}
