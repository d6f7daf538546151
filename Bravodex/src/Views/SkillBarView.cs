/*
 * Draws a horizontal progress bar: a thick rounded line whose length follows Step, framed by a
 * rounded border. Setting Step schedules a redraw. OnMeasure picks the view's size, OnSizeChanged
 * derives the bar geometry from it, and OnDraw uses that geometry. Nothing is drawn until
 * OnSizeChanged has run, because OnDraw waits for the border rectangle.
 */
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.Views;
using Bravodex.Classes;


namespace Bravodex.Views

{
    public class SkillBarView : View
    {

        private Context _context;

        private Paint _paintBorder;

        private Paint _paintGreen;

        /// <summary>
        /// OnDraw reads Step as a percentage of the track length, so 50 fills half. PostInvalidate
        /// requests a redraw and, unlike Invalidate, may be called off the UI thread.
        /// </summary>
        public int Step { get => _step;
                    set
            {
                _step = value;
                this.PostInvalidate();
            }
        }
        private int _step = 50;

        private int _width;

        private int _height;

        private float radius;

        private RectF border;

        private float fillerX0;
        private float fillerY0;
        private float fillerXL;

        public SkillBarView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize(context);
        }

        public SkillBarView(Context context, IAttributeSet attrs,
            int defStyle) : base(context, attrs, defStyle)
        {
            this.Initialize(context);
        }

        /// <summary>
        /// Both paints draw strokes with round caps, so the fill line's ends are rounded.
        /// </summary>
        private void Initialize(Context context)
        {
            _context = context;

            // Border
            _paintBorder = new Paint(PaintFlags.AntiAlias);
            _paintBorder.Color = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(_context, Resource.Color.colorPrimaryTransparent));
            _paintBorder.SetStyle(Paint.Style.Stroke);
            _paintBorder.StrokeCap = Paint.Cap.Round;

            // green level
            _paintGreen = new Paint(PaintFlags.AntiAlias);
            _paintGreen.Color = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(_context, Resource.Color.accent));
            _paintGreen.SetStyle(Paint.Style.Stroke);
            _paintGreen.StrokeCap = Paint.Cap.Round;

            _width = 1;
            _height = 1;
        }

        /// <summary>
        /// Only the content area, without padding, sets the geometry. The line is one third of
        /// ButtonSize in pixels. It is then capped so that 1.2 times its width fits the height. For
        /// example, a 30 px height with a 30 px line gives 36 &gt; 30, so the line becomes 25 and
        /// the radius 12.5.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            _width = w - this.PaddingLeft - this.PaddingRight;
            _height = h - this.PaddingTop - this.PaddingBottom;

            float lineWidth = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, _context.Resources.DisplayMetrics.Density);
            lineWidth = 1f * lineWidth / 3f;

            if(lineWidth*1.2f > _height)
            {
                lineWidth = _height / 1.2f;
            }
            radius = lineWidth / 2f;
            // The line runs along the vertical centre. The integer division drops any half pixel.
            fillerY0 = _height / 2 + this.PaddingTop;
            fillerX0 = radius + 2f + PaddingLeft;
            fillerXL =  _width - 2f * fillerX0;

            // The rectangle is inset by 1 px on each side and is as tall as the line. It serves
            // both as the clip for the fill and as the outline.
            border = new RectF(fillerX0 + 1f, fillerY0 - radius, fillerX0 + fillerXL - 1f, fillerY0 + radius);

            _paintBorder.StrokeWidth = UtilityClass.ConvertDpToPixels(2f, _context.Resources.DisplayMetrics.Density);
            _paintGreen.StrokeWidth = lineWidth;

        }

        /// <summary>
        /// The minimum size is 8 button-sizes wide and 1 tall, plus padding. Under AtMost, a limit
        /// above the minimum yields the midpoint: a 500 limit with a 300 minimum gives 400. With no
        /// limit, the minimum is used.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec,
            int heightMeasureSpec)
        {
            int minw = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize*8, _context.Resources.DisplayMetrics.Density);
            minw += this.PaddingLeft;
            minw += this.PaddingRight;

            int minh = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, _context.Resources.DisplayMetrics.Density);
            minh += this.PaddingTop;
            minh += this.PaddingBottom;

            int w;
            if (MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Exactly)
            {
                w = MeasureSpec.GetSize(widthMeasureSpec);
            }
            else if (MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.AtMost)
            {
                int sizeWidth = MeasureSpec.GetSize(widthMeasureSpec);
                if (sizeWidth > minw)
                {
                    w = (sizeWidth + minw) / 2; // could be some other calc
                }
                else
                {
                    w = sizeWidth;
                }
            }
            else
            {
                w = minw;
            }

            int h;
            if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly)
            {
                h = MeasureSpec.GetSize(heightMeasureSpec);
            }
            else if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost)
            {
                int sizeHeight = MeasureSpec.GetSize(heightMeasureSpec);
                if (sizeHeight > minh)
                {
                    h = (sizeHeight + minh) / 2; // could be some other calc
                }
                else
                {
                    h = sizeHeight;
                }
            }
            else
            {
                h = minh;
            }

            // ResolveSizeAndState reconciles the chosen size with the parent's spec.
            SetMeasuredDimension(
                ResolveSizeAndState(w, widthMeasureSpec, 0),
                ResolveSizeAndState(h, heightMeasureSpec, 0)
                );
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if(border!=null)
            {
                // The clip makes the thick line take the rounded shape of the border. The
                // Save/Restore pair confines the clip, so the outline drawn afterwards is not cut.
                canvas.Save();
                Path path = new Path();
                path.AddRoundRect(border, radius, radius, Path.Direction.Ccw);
                canvas.ClipPath(path);
                // The fill length is fillerXL scaled by _step out of 100. A Step of 0 gives a
                // zero-length line.
                canvas.DrawLine(fillerX0, fillerY0, fillerX0 + fillerXL * _step / 100f, fillerY0, _paintGreen);
                canvas.Restore();

                canvas.DrawRoundRect(border, radius, radius, _paintBorder);
            }
            
        }
    }
}
