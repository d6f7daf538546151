/*
 * Draws a rounded grey outline over a transparent RelativeLayout and can animate that outline's
 * colour. The constructor builds the stroke paint through OnStart, OnDraw strokes it inside the
 * view's bounds, and OnStop releases it. FlashPhase1 and FlashPhase2 return unstarted 500 ms
 * animators that change the paint's colour to the highlight and back. The layout listens to each
 * frame and redraws, so the caller only has to start the animators in order.
 */
using System;

using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;

using AndroidX.Core.Content;

using Bravodex.Classes;

namespace Bravodex.Views
{
    /// <summary>
    /// A RelativeLayout with a rounded frame drawn around its content (the average result); the frame
    /// can flash like the result cells (FlashPhase1 to the highlight colour, FlashPhase2 back).
    /// </summary>
    public class FramedRelativeLayout : RelativeLayout, ValueAnimator.IAnimatorUpdateListener
    {
        private Context _context;
        private Paint paintFrame;
        private float radius;

        public FramedRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _context = context;
            // A ViewGroup normally skips its own OnDraw; giving it a background lets the frame be
            // drawn.
            SetBackgroundColor(Color.Transparent);
            OnStart();
        }

        public void OnStart()
        {
            // Corner radius and stroke width are in dp, so a density of 3 gives a 42 px radius and
            // a 6 px stroke.
            radius = UtilityClass.ConvertDpToPixels(14, _context.Resources.DisplayMetrics.Density);
            paintFrame = new Paint(PaintFlags.AntiAlias) { Color = new Color(ContextCompat.GetColor(_context, Resource.Color.primary_grey)) };
            paintFrame.SetStyle(Paint.Style.Stroke);
            paintFrame.StrokeWidth = UtilityClass.ConvertDpToPixels(2, _context.Resources.DisplayMetrics.Density);
        }

        public void OnStop()
        {
            paintFrame?.Dispose();
            paintFrame = null;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (paintFrame != null && Width > 0 && Height > 0)
            {
                // The stroke is centred on the rectangle's edge, so insetting by half its width
                // keeps it from being clipped: 3 px for a 6 px stroke.
                float inset = paintFrame.StrokeWidth / 2;
                canvas.DrawRoundRect(new RectF(inset, inset, Width - inset, Height - inset), radius, radius, paintFrame);
            }
        }

        public ObjectAnimator FlashPhase1()
        {
            return Flash(ContextCompat.GetColor(_context, Resource.Color.primary_grey), ContextCompat.GetColor(_context, Resource.Color.tipsBackground));
        }

        public ObjectAnimator FlashPhase2()
        {
            return Flash(ContextCompat.GetColor(_context, Resource.Color.tipsBackground), ContextCompat.GetColor(_context, Resource.Color.primary_grey));
        }

        private ObjectAnimator Flash(int colourFrom, int colourTo)
        {
            if (paintFrame == null)
            {
                // The paint is rebuilt here if OnStop has already disposed it.
                OnStart();
            }
            // ArgbEvaluator blends each colour channel separately, so the change does not jump
            // through unrelated hues as a plain int blend would.
            var flash = ObjectAnimator.OfObject(paintFrame, "color", new ArgbEvaluator(), colourFrom, colourTo);
            flash.SetDuration(500);
            flash.SetInterpolator(new AccelerateInterpolator());
            flash.AddUpdateListener(this);
            return flash;
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            // Changing the paint's colour alone does not redraw the view, so every frame
            // invalidates it.
            Invalidate();
        }
    }
}
