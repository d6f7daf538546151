using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using System;
using Bravodex.Classes;

namespace Bravodex.Views {
    public class MeasureBarView : View {

        Context context;

        float valueStart;
        float valueEnd;
        float valueStep;
        float widthNeeded;
        float width;
        float height;

        float tickSpacing;

        Paint paintLines;
        TextPaint paintText;

        public MeasureBarView(Context context, IAttributeSet attrs) : base(context, attrs) {
            Initialize(context);
        }


        public MeasureBarView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
            Initialize(context);
        }

        private void Initialize(Context context) {
            this.context = context;

            // Defaults
            valueStart = 0;
            valueEnd = 300;
            valueStep = 0.5f;

            // Spacing is in pixels: 20 dp × density, so 40 px at density 2.
            tickSpacing = 20 * Resources.DisplayMetrics.Density;

            // Needs tickSpacing set first; the paints are not used here.
            CalcWidthNeeded();


            paintLines = new Paint(PaintFlags.AntiAlias);
            paintLines.Color = new Color(ContextCompat.GetColor(context, Resource.Color.blue_600));
            paintLines.SetStyle(Paint.Style.Stroke);

            paintLines.StrokeWidth = UtilityClass.ConvertDpToPixels(2, Resources.DisplayMetrics.Density);

            paintText = new TextPaint(PaintFlags.AntiAlias);
            paintText.Color = new Color(ContextCompat.GetColor(context, Resource.Color.textColorPrimary));

            paintText.TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, 15f, Resources.DisplayMetrics);


            paintText.TextAlign = Paint.Align.Center;
        }

        /// <summary>
        /// Sets the range of values to scroll across and the number of steps per tick-mark.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="step"></param>
        public void SetValueRange(float start, float end, float step) {
            valueStart = start;
            valueEnd = end;
            // step must be greater than zero, since the draw loop advances by it and the width is
            // divided by it.
            valueStep = step;

            CalcWidthNeeded();

            PostInvalidate();
        }

        /// <summary>
        /// Scrolls the supplied HorizontalSrollView to center the measurement contained in value.
        /// </summary>
        /// <param name="hsv"></param>
        /// <param name="value"></param>
        public void ScrollTo(HorizontalScrollView hsv, float value) {
            // Limit the value to the defined range
            if(value < valueStart) {
                value = valueStart;

            }
            if(value > valueEnd) {
                value = valueEnd;
            }

            // Convert the passed value to scroll position
            float scrollPos = ((value - valueStart) / valueStep) * tickSpacing;

            // Add tickSpacing / 2 (sets scroll so that tick is at center of screen not edge)
            scrollPos += tickSpacing / 2;

            // Example: value 4.5, start 0, step 0.5, spacing 40 px gives 9 × 40 + 20 = 380.
            hsv.SmoothScrollTo((int)(scrollPos), 0);
        }

        /// <summary>
        /// Gets the current measurement value based on the supplied scrollpos and the defined range / ticksteps.
        /// </summary>
        /// <param name="scrollPos"></param>
        /// <returns></returns>
        public float GetCurrentValue(int scrollPos) {
            // subtract the 1/2 tickSpacing that was added to align the view in ScrollTo()
            float value = scrollPos;
            // Inverse of ScrollTo. Example: 380 − 20 = 360, then 360 / 40 = 9, then 9 × 0.5 = 4.5.
            value -= tickSpacing / 2;

            // Convert to step units
            value /= tickSpacing;

            // Convert back to measurement unit
            value *= valueStep;

            // Offset back from zero
            value += valueStart;

            // Round to the desired step size (EX. 0.5 is closest step to 4.6 measured unit)
            value = (float)Math.Round(value / valueStep) * valueStep;

            //Limit the resulting value to within the defined range
            if (value < valueStart) {
                // Clamping comes after rounding, because rounding can land one step past either
                // end.
                value = valueStart;
            }
            if (value > valueEnd) {
                value = valueEnd;
            }


            return value;
        }

        /// <summary>
        /// Determines the width of the view based on the defined measurement range and step size.
        /// </summary>
        private void CalcWidthNeeded() {
            // Calc total number of spaces (valueStart and valueEnd ticks will be half width of ticks)
            float totalTicks = (float)(Math.Ceiling((valueEnd - valueStart) / valueStep) + 1);

            // Each tick gets one tickSpacing cell, with its tick centred in the cell. Example: 0
            // to 300 at step 0.5 gives 601 ticks; at 40 px spacing that is 24040 px.
            widthNeeded = totalTicks * tickSpacing;

            // Update Layout params to the new width
            LinearLayout.LayoutParams newParams;
            if(LayoutParameters != null) {
                newParams = new LinearLayout.LayoutParams(LayoutParameters as LinearLayout.LayoutParams);
                newParams.Width = (int)Math.Ceiling(widthNeeded) + PaddingLeft + PaddingRight;
                
            } else {
                // Fixed 240 px height when no params exist yet; OnMeasure still resolves the real
                // height.
                newParams = new LinearLayout.LayoutParams((int)Math.Ceiling(widthNeeded) + PaddingLeft + PaddingRight, 240);
            }
            

            LayoutParameters = newParams;
        }

        protected override void OnDraw(Canvas canvas) {
            base.OnDraw(canvas);

            // Draw ticks
            float xpos = PaddingLeft + tickSpacing / 2;
            float ypos = PaddingTop;

            // Measure text height so all ticks start at same vertical position
            // Use a string with 5 tallest characters since the text isn't all the same height
            // (this isn't very accurate but seems to work in most cases)
            Rect bounds = new Rect();
            // Text height is measured the same way in OnMeasure, so the tick area and labels share
            // the height.
            paintText.GetTextBounds("fg,3!", 0, 5, bounds);

            // This is the blue height, short ticks are 1/2 of it
            float blueHeight = height - PaddingTop - PaddingBottom - bounds.Height() - 1;

            // majorTickHeight is half the full tick height and is used for the short ticks.
            float majorTickHeight = blueHeight / 2;


            double tick = valueStart;
            // Exactly one of these flags is true. A step of 0.1 or more labels whole numbers; a
            // smaller step labels tenths.
            bool scaleTo1 = valueStep >= 0.1f;
            bool scaleTo01 = valueStep < 0.1f;

            // tick is a double advanced by a float step, so small rounding errors build up; the
            // major-tick tests below allow for this.
            for (; tick <= valueEnd; tick += valueStep, xpos += tickSpacing) {
                double tickAdjusted;

                if (scaleTo1) {
                    // Major unit increments by 1
                    tickAdjusted = tick - System.Math.Floor(tick);

                    // A fraction under 0.05 or over 0.98 counts as a whole number. With step 0.5,
                    // 3.0 gets a major tick and 3.5 does not.
                    if (tickAdjusted < 0.05 || tickAdjusted > 0.98) { // double rounding fix - 0.98 when rounding from 1 & 0 to 1
                        // Major tick
                        canvas.DrawLine(xpos, ypos, xpos, ypos + blueHeight, paintLines);

                        // Numeric label
                        canvas.DrawText(tick.ToString("N0"), xpos, height - PaddingBottom, paintText);
                        // Skips the short tick, which would otherwise be drawn over the major one.
                        continue;
                    }

                } else if (scaleTo01) {
                    // Major unit increments by 0.1
                    tickAdjusted = tick * 10 - System.Math.Floor(tick * 10);

                    // Same test on tick × 10, so with step 0.05 the ticks at 0.1, 0.2 and so on
                    // are major.
                    if (tickAdjusted < 0.05 || tickAdjusted > 0.98) { // double rounding fix - 0.98 when rounding from 1 & 0 to 1
                        // Major tick
                        canvas.DrawLine(xpos, ypos, xpos, ypos + blueHeight, paintLines);

                        // Numeric label
                        canvas.DrawText(tick.ToString("N1"), xpos, height - PaddingBottom, paintText);
                        continue;
                    }


                }



                // Short tick for all other units
                canvas.DrawLine(xpos, ypos, xpos, ypos + majorTickHeight, paintLines);

            }


        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh) {
            base.OnSizeChanged(w, h, oldw, oldh);

            width = w;
            height = h;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) {
            // These locals shadow the fields; the fields are only set in OnSizeChanged, which
            // OnDraw depends on.
            int width = ResolveSizeAndState((int)Math.Ceiling(widthNeeded) + PaddingLeft + PaddingRight, widthMeasureSpec, 1);

            Rect bounds = new Rect();
            paintText.GetTextBounds("fg,3!", 0, 5, bounds);

            // Mimic the proportions of an engineer's scale with 7/8" blue section between tick-marks (measure height and adjust as needed)
            int height = ResolveSizeAndState((int)Math.Round(((float)bounds.Height()) * 2.7f) + PaddingTop + PaddingBottom, heightMeasureSpec, 0);

            // Height is text height × 2.7 plus padding. With 20 px text, that leaves 54 − 20 − 1 =
            // 33 px of ticks.
            SetMeasuredDimension(width, height);
        }
    }
}
