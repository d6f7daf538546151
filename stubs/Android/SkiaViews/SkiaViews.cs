// Stand-in for SkiaSharp.Views.Android (an Android-only package): SKCanvasView raises PaintSurface on a real
// SkiaSharp raster surface of the view's size whenever it is drawn, and the Bitmap/SKBitmap conversions.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using SkiaSharp;

namespace SkiaSharp.Views.Android
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public SKCanvasView(Context context) : base(context) { }
        /// <summary>
        /// The attributes only go to the base View in this stub, whereas SkiaSharp's view also
        /// reads its ignorePixelScaling setting from them.
        /// </summary>
        public SKCanvasView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) { PaintSurface?.Invoke(this, e); }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (Width <= 0 || Height <= 0) return;
            var info = new SKImageInfo(Width, Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (SKSurface surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                using (SKImage image = surface.Snapshot())
                    canvas.SK.DrawImage(image, 0, 0);
            }
        }
    }

    public static class AndroidExtensions
    {
        public static SKBitmap ToSKBitmap(this Bitmap bitmap) { return bitmap.SK.Copy(); }

        public static Bitmap ToBitmap(this SKBitmap skiaBitmap) { return new Bitmap(skiaBitmap.Copy(SKColorType.Rgba8888) ?? skiaBitmap.Copy()); }
    }
}
