using System;

using AndroidX.AppCompat.App;

using BravaFen;

using Bravodex.Classes;

using SkiaSharp;

namespace Bravodex.Activities
{
    public partial class ActivityDrawMeasurement : AppCompatActivity
    {
        // point radius and selected point ring, in normalised drawing units (1 = the canvas scale)
        private const float NormPointRadius = 0.008f;
        /// <summary>
        /// At scale 400 the point radius is 3.2 px and the selection ring 6.4 px.
        /// </summary>
        private const float NormSelectedRadius = 0.016f;

        /// <summary>
        /// Draws the measurement on a canvas of the given size: the drawing is centred and 'scale' pixels make one drawing unit;
        /// on screen the user's pan/zoom/rotation applies. Circles and arcs get their own drawing, all else points and lines.
        /// For exports, whiteBackground clears to white and drawName writes the name at the foot.
        /// </summary>
        void SkiaCanvas_Draw_NormCanvas(SKCanvas canvas, SKSize size, float scale, bool showOnScreen, bool whiteBackground = false, bool drawName = false, string name = null)
        {
            // Saved first so RestoreToCount(outer) undoes centring, scale and view at once; the
            // text below is then drawn in plain canvas pixels.
            int outer = canvas.Save();
            // Exports always get white; only the screen stays transparent.
            canvas.Clear(whiteBackground || !showOnScreen ? SKColors.White : SKColors.Transparent);
            // Every export uses the dark paints.
            PreparePaints(showOnScreen && !whiteBackground, scale);

            // E.g. 1000 x 800 at scale 400 puts drawing point (0.5, 0) at pixel (700, 400).
            canvas.Translate(size.Width / 2, size.Height / 2);
            canvas.Scale(scale);
            // Taken before the view matrix, so the circle and arc drawers can return to the
            // unpanned drawing.
            int restorePoint = canvas.Save();

            // the same view matrix the dimensions are mapped with (SkiaCanvas_DrawCircle/DrawArc)
            bool is3D = vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.MORE3DPERSPECTIVE;
            // PreConcat yields mMatrix * scale * rotation * translation: a point is translated
            // first and projected last.
            SKMatrix view = SKMatrix.MakeIdentity();
            SKMatrix.PreConcat(ref view, is3D ? mMatrix3D : mMatrix);
            SKMatrix.PreConcat(ref view, SKMatrix.MakeScale((float)mScale, (float)mScale, mScaleCentre.X, mScaleCentre.Y));
            if (vmDM.mProjMode != BravodexProjection2D.ProjectionModeEnum.EastSouth)
            {
                SKMatrix.PreConcat(ref view, SKMatrix.MakeRotation(mRotation, mRotationCentre.X, mRotationCentre.Y));
            }
            SKMatrix.PreConcat(ref view, SKMatrix.MakeTranslation(mTranslation.X, mTranslation.Y));
            canvas.Concat(ref view);

            PointTapLocs.Clear();
            int ptIdx = -1;
            int pointCount = 0;
            int spIdx = -1;
            int lastI = vmDM.NumPoints - 1;
            if (lastI >= 0)
            {
                // A circle mode without a fitted circle falls through to points and lines.
                if (vmDM.mMeasurement.Mode == BravodexModes.CIRCLE_CIRCLE2 && vmDM.mMeasurement.Circle != null)
                {
                    SkiaCanvas_DrawCircle(canvas, showOnScreen, NormPointRadius, NormSelectedRadius, lastI, ref ptIdx, ref pointCount, ref spIdx, restorePoint);
                }
                else if (vmDM.mMeasurement.Mode == BravodexModes.CIRCLE_CIRCLE3 && vmDM.mMeasurement.Circle != null)
                {
                    SkiaCanvas_DrawArc(canvas, showOnScreen, NormPointRadius, NormSelectedRadius, lastI, ref ptIdx, ref pointCount, ref spIdx, restorePoint);
                }
                else
                {
                    SkiaCanvas_DrawPointsAndLines(canvas, showOnScreen, lastI, NormPointRadius, NormSelectedRadius, ref ptIdx, ref pointCount, ref spIdx);
                }
            }
            canvas.RestoreToCount(outer);

            // the tapped point's coordinates or the tapped line's length ('*' starts a new line)
            if (showOnScreen)
            {
                string[] lines = vmDM.SelectedPoint >= 0 && SP_CoordinateStrings != null ? SP_CoordinateStrings
                    : (vmDM.SelectedLine >= 0 && !string.IsNullOrEmpty(SelectedLineString) ? SelectedLineString.Split('*') : new string[0]);
                using (SKPaint infoPaint = new SKPaint { Color = SKColors.White, TextSize = scale / 25, IsAntialias = true, Typeface = typeface })
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(lines[i]))
                            canvas.DrawText(lines[i], scale / 40, (i + 1.5f) * infoPaint.TextSize, infoPaint);
                    }
                }
            }

            if (drawName && !string.IsNullOrEmpty(name))
            {
                using (SKPaint namePaint = new SKPaint { Color = SKColors.Black, TextSize = size.Height / 40, IsAntialias = true, TextAlign = SKTextAlign.Left })
                {
                    // At 800 px height: 20 px text, baseline 20 px above the bottom, extension
                    // dropped.
                    canvas.DrawText(System.IO.Path.GetFileNameWithoutExtension(name), size.Width / 40, size.Height - size.Height / 40, namePaint);
                }
            }
        }

        /// <summary>
        /// The sketch's own paints: light on the screen's dark background, dark on white for exports;
        /// strokes are drawn 2 pixels wide in the normalised drawing
        /// </summary>
        private void PreparePaints(bool onDark, float scale)
        {
            linePaint = onDark ? whiteStrokePaint : blackStrokePaint;
            fillPaint = onDark ? whiteFillPaint : blackFillPaint;
            highlightPaint = onDark ? highlightFillPaint : highlightOnWhiteFillPaint;
            lastLegPaint = onDark ? lastLegStrokePaint : lastLegOnWhiteStrokePaint;
            ignorePaint = lightGrayFillPaint;
            foreach (SKPaint paint in new[] { whiteStrokePaint, blackStrokePaint, lastLegStrokePaint, lastLegOnWhiteStrokePaint, riseLineStrokePaint,
                greenStrokePaint, redStrokePaint, yellowStrokePaint, selectedPointStrokePaint, blueStrokePaint, redSoftStrokePaint,
                yellowSoftStrokePaint, blueSoftStrokePaint, selectedLineStrokePaint })
            {
                // Divided by scale so strokes come out 2 px after the canvas scale, e.g. 0.005
                // units at scale 400.
                paint.StrokeWidth = 2f / scale;
            }
        }
    }
}
