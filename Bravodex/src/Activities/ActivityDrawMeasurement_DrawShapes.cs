/*
 * Draws circle and arc measurements, their dimension labels, and the surveyed points and
 * connecting lines onto a Skia canvas. The circle and arc methods convert the measured centre and
 * radius from measurement coordinates into drawing units and draw the geometry. They then call
 * SkiaCanvas_DrawPointsAndLines and restore the canvas to the save level passed in as restorePoint
 * before labelling. Labels are drawn in a second pass, in a space built from the view's matrix,
 * zoom, rotation and pan, and only when labels are enabled and no gesture is running. Point and
 * line colours come from warning, selection and export state on vmDM. The points pass reports tap
 * locations, counters and the selected point index back through PointTapLocs and the ref
 * parameters.
 */
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.PM;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextView;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Text;
using Java.Util;
using SkiaSharp;
using SkiaSharp.Views.Android;
using SkiaSharp.Views.Android;
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Linq;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Bravodex.Classes;
using BravaFen;
using BravaFen;
using ZalleVik;

namespace Bravodex.Activities
{
	public partial class ActivityDrawMeasurement : AppCompatActivity 
	{
		// Method to draw a circle on a Skia Canvas
		void SkiaCanvas_DrawCircle(SKCanvas canvas, bool showOnScreen, float radius, float radiusSP, int lastI, ref int ptIdx, ref int pointCount, ref int spIdx, int restorePoint)
		{
			// Radius in measurement units. It is kept in c because cRadius is rescaled below but
			// the radius label must show the measured value. A NaN radius skips the whole method,
			// including the points.
			double c = vmDM.mMeasurement.GetCircleRadius();
			double cRadius = c;
			if (!Double.IsNaN(cRadius))
			{
				var cCentre = vmDM.mMeasurement.GetCircleCentre();
				// Moves the centre into drawing units: offset from DrawingCentre, then divided by
				// DrawingScale2D. Example: centre (110, 52), drawing centre (100, 50) and scale
				// 0.5 give cx 20 and cy -4; cy is negated because the canvas y axis points down.
				double cx = (cCentre.Item1 - vmDM.DrawingCentre[0]) / vmDM.DrawingScale2D;
				double cy = -(cCentre.Item2 - vmDM.DrawingCentre[1]) / vmDM.DrawingScale2D;
				cRadius /= vmDM.DrawingScale2D;
				// The point is computed with -cy, the upward y, so its y is negated again whenever
				// it is drawn; ArcAngleStart fixes where the radius line meets the circle.
				double[] ptPointOnCircle = BravodexCircleResult.PointOnCircleFromAngle(cx, -cy, cRadius, vmDM.mMeasurement.Circle.ArcAngleStart);

				// Draw a circle with radius to the circumference
				if (GlobalItems.S.CircleResultMode != 1)
				{
					// Any mode other than 1 shows the radius from the centre to the start-angle
					// point; mode 1 instead draws a horizontal diameter through the centre.
					canvas.DrawLine((float)cx, (float)cy, (float)ptPointOnCircle [0], -(float)ptPointOnCircle [1], riseLineStrokePaint);
				}
				else
				{
					canvas.DrawLine((float)(cx - cRadius), (float)cy, (float)(cx + cRadius), (float)cy, riseLineStrokePaint);
				}
				// The outline is drawn before the centre dot and the points so those stay on top.
				canvas.DrawCircle((float)cx, (float)cy, (float)cRadius, greenStrokePaint);

				// Draw the circle centre and the points
				canvas.DrawCircle((float)cx, (float)cy, radius, lightGrayFillPaint);
				// Points and lines are drawn while the caller's transform is still in effect;
				// RestoreToCount then discards every state saved after restorePoint, so the labels
				// can be placed in their own space.
				SkiaCanvas_DrawPointsAndLines(canvas, showOnScreen, lastI, radius, radiusSP, ref ptIdx, ref pointCount, ref spIdx);
				canvas.RestoreToCount (restorePoint);

				// Draw dimensions
				if (GlobalItems.S.PrintDimensionsOrLabels != 0 && !mGestureInProgress)
				{
					// Labels are skipped during gestures. Each PreConcat puts its matrix on the
					// point side of the product, so the composed matrix applies translation first,
					// then rotation, then zoom, then mMatrix.
					SKMatrix imatrix = SKMatrix.MakeIdentity();
					SKMatrix.PreConcat(ref imatrix, mMatrix);

					SKMatrix mscale = SKMatrix.MakeScale((float)mScale, (float)mScale, mScaleCentre.X, mScaleCentre.Y);
					SKMatrix.PreConcat (ref imatrix, mscale);

					// Rotation is left out in EastSouth projection mode.
					if (vmDM.mProjMode != BravodexProjection2D.ProjectionModeEnum.EastSouth)
					{
						SKMatrix mrotate = SKMatrix.MakeRotation (mRotation, mRotationCentre.X, mRotationCentre.Y);
						SKMatrix.PreConcat (ref imatrix, mrotate);
					}

					SKMatrix mtranslate = SKMatrix.MakeTranslation (mTranslation.X, mTranslation.Y);
					SKMatrix.PreConcat (ref imatrix, mtranslate);

					SKMatrix imatrixinverse = SKMatrix.MakeIdentity ();
					imatrix.TryInvert(out imatrixinverse);

					// Labels are drawn in a space scaled by 0.005, where one unit is 0.005 of a
					// restored canvas unit. MapScalePoint gets the same factor so the mapped
					// points line up with that space.
					canvas.Scale(0.005f);

					// Flips cy back to upward y so it matches ptPointOnCircle before both are
					// mapped; the drawing calls below negate y again.
					cy = -cy;
					UtilityClass.MapScalePoint (ref cx, ref cy, imatrix, 0.005);
					UtilityClass.MapScalePoint(ref ptPointOnCircle, imatrix, 0.005);
					// The radius is recomputed from the mapped points, so it includes zoom and
					// rescaling and can be compared with measured text sizes.
					cRadius = UtilityClass.DistancePointToPoint (cx, cy, ptPointOnCircle [0], ptPointOnCircle [1]);

					SKPaint textPaint = new SKPaint
					{
						Color = SKColors.Black,
						Style = SKPaintStyle.Fill,
						TextAlign = SKTextAlign.Left,
						TextSize = 8,
						IsAntialias = true,
						Typeface = SKTypeface.FromFamilyName("Avenir", SKFontStyleWeight.Medium, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
					}; 
					// Exports with option 2 use a smaller text size than the screen.
					if (GlobalItems.S.PrintDimensionsOrLabels == 2 && !showOnScreen)
					{
						textPaint.TextSize = 6;
					}

					// Radius
					if (GlobalItems.S.CircleResultMode != 1)
					{
						// Squared radius, compared with the squared text diagonal so no square
						// roots are needed. Example: text 30 by 8 gives 964, which fits a radius
						// of 40 (1600) whenever DimLineFactor times 1600 is at least 964.
						double rescaled = cRadius * cRadius;
						SKRect txtrect = new SKRect();
						string strItem;
						// The label shows c, the measured radius, not the drawn length.
						strItem = GlobalItems.Unit_Linear.ConvertPlainText (c, true);
						textPaint.MeasureText(strItem, ref txtrect);
						if (txtrect.Width * txtrect.Width + txtrect.Height * txtrect.Height <= GlobalItems.DimLineFactor * rescaled)
						{
							using (SKPath path = new SKPath())
							{
								// The path runs from the circumference to the centre, and the text
								// follows that direction.
								path.MoveTo((float)ptPointOnCircle [0], (float)-ptPointOnCircle [1]);
								path.LineTo((float)cx, (float)-cy);
								// The offset is a quarter of the spare length. Example: a line of
								// 100 and text of 40 give 15, so the text starts 15 units from the
								// circumference end.
								float hOffset = (float)(((UtilityClass.DistancePointToPoint(cx, -cy, ptPointOnCircle[0], -ptPointOnCircle[1])) - txtrect.Width) / (2.0 * 2.0));

								// The negative vertical offset lifts the text off the line by the
								// stroke width, converted into the 0.005-scaled space.
								canvas.DrawTextOnPath(strItem, path, hOffset, -((riseLineStrokePaint.StrokeWidth / 0.005f)), textPaint);
							}
						}
					}
					else
					{
						// Diameter mode tests the fit against the squared diameter and labels the
						// measured Circle.Diameter along a horizontal path through the centre.
						double d1 = (2.0 * cRadius) * (2.0 * cRadius);
						SKRect txtrect = new SKRect();
						string strItem;
						strItem = GlobalItems.Unit_Linear.ConvertPlainText (vmDM.mMeasurement.Circle.Diameter, true);
						textPaint.MeasureText (strItem, ref txtrect);
						if (txtrect.Width * txtrect.Width + txtrect.Height * txtrect.Height <= GlobalItems.DimLineFactor * d1)
						{
							using (SKPath path = new SKPath ())
							{
								path.MoveTo ((float)(cx - cRadius), (float)-cy);
								path.LineTo ((float)(cx + cRadius), (float)-cy);
								// Uses the same quarter-of-spare-length offset as the radius
								// label, measured over the diameter.
								float hOffset = (float)(((2.0 * cRadius) - txtrect.Width) / (2.0 * 2.0));

								canvas.DrawTextOnPath (strItem, path, hOffset, -((riseLineStrokePaint.StrokeWidth / 0.005f)), textPaint);
							}    
						}
					}

					// Circumference
					using (SKPath path = new SKPath()) 
					{ 
						SKRect txtRect = new SKRect ();
						string strItem;
						strItem = GlobalItems.Unit_Linear.ConvertPlainText (vmDM.mMeasurement.GetCircleCircumference (), true);
						textPaint.MeasureText (strItem, ref txtRect);

						// The circumference text sits on an arc 0.6 text heights outside the
						// circle, so it clears the outline. No fit test is made, so this label is
						// drawn whenever labels are on.
						double radPlusText = cRadius + (txtRect.Height * 0.6);

						// Arc rect
						SKRect rect = new SKRect
							(
								(float)(cx - radPlusText), (float)(-cy - radPlusText), (float)(cx + radPlusText), (float)(-cy + radPlusText)
							);

						// 270 degrees points straight up on a y-down canvas, so the label is
						// centred above the circle.
						const int startAngle = 270;
						// The sweep makes the arc length at cRadius equal to the text width.
						// Example: width 50 and radius 100 give about 28.6 degrees, so the arc
						// starts near 255.7 degrees.
						double sweepAngle = txtRect.Width / cRadius * 180 / Math.PI;

						path.AddArc(rect, (float)(startAngle - sweepAngle / 2 ), (float)sweepAngle);
						canvas.DrawTextOnPath(strItem, path, 0, 0, textPaint); 
					}

					// Area
					{
						string strItem;
						// The area label is centred horizontally on the centre and placed half a
						// radius above or below it.
						strItem = GlobalItems.Unit_Area.ConvertPlainText(vmDM.mMeasurement.GetCircleArea(), true);

						SKRect txtrect = new SKRect();
						textPaint.MeasureText(strItem, ref txtrect);

						// Compares drawn y values. If the radius end point lies below the centre
						// on screen, the area goes above it, otherwise below, so it sits in the
						// half away from the radius line.
						if (-ptPointOnCircle [1] > -cy)

						{
							canvas.DrawText (strItem, (float)cx - txtrect.Width / 2f, (float)(-cy - (cRadius * 0.5)), textPaint);
						}
						else
						{
							canvas.DrawText (strItem, (float)cx - txtrect.Width / 2f, (float)(-cy + (cRadius * 0.5)), textPaint);
						}
					}
					// Pops one more saved state, which also drops the 0.005 scale set above.
					canvas.Restore ();
				}
			}
		}

		// Method to draw the arc on a Skia Canvas
		void SkiaCanvas_DrawArc(SKCanvas canvas, bool showOnScreen, float radius, float radiusSP, int lastI, ref int ptIdx, ref int pointCount, ref int spIdx, int restorePoint)
		{
			// As in the circle method, c keeps the measured radius for the label, and a NaN radius
			// skips all drawing.
			double c = vmDM.mMeasurement.GetCircleRadius();
			double cRadius = c;
			if (!Double.IsNaN(cRadius))
			{
				var cCentre = vmDM.mMeasurement.GetCircleCentre();
				double cx = (cCentre.Item1 - vmDM.DrawingCentre[0]) / vmDM.DrawingScale2D;
				// Unlike the circle method, cy stays in upward y here, and every drawing call
				// negates it.
				double cy = (cCentre.Item2 - vmDM.DrawingCentre[1]) / vmDM.DrawingScale2D;
				cRadius /= vmDM.DrawingScale2D;

				// The start, finish and sagitta points share the upward y convention of cx and cy.
				double[] startPoint = BravodexCircleResult.PointOnCircleFromAngle(cx, cy, cRadius, vmDM.mMeasurement.Circle.ArcAngleStart);
				double[] finishPoint = BravodexCircleResult.PointOnCircleFromAngle(cx, cy, cRadius, vmDM.mMeasurement.Circle.ArcAngleFinish);
				double[] sagittaPoint = BravodexCircleResult.PointOnCircleFromAngle(cx, cy, cRadius, vmDM.mMeasurement.Circle.ArcAngleSagitta);
				// Angles are negated because the y-down canvas turns positive angles clockwise.
				// sweepSign is kept to orient the chord and segment labels.
				double startAngle = -vmDM.mMeasurement.Circle.ArcAngleStart;
				double sweepAngle = -vmDM.mMeasurement.Circle.ArcAngleSweep;
				int sweepSign = Math.Sign (sweepAngle);

				// Draw radii for start and finish
				canvas.DrawLine((float)cx, -(float)cy, (float)startPoint[0], -(float)startPoint[1], riseLineStrokePaint);
				canvas.DrawLine((float)cx, -(float)cy, (float)finishPoint[0], -(float)finishPoint[1], riseLineStrokePaint);
				// Chord between the two arc ends.
				canvas.DrawLine((float)startPoint[0], -(float)startPoint[1], (float)finishPoint[0], -(float)finishPoint[1], riseLineStrokePaint);
				// Midpoint of the chord; the line from the sagitta point to it shows the sagitta.
				double[] sagittaHalfPoint = new double[] { (startPoint [0] + finishPoint [0]) / 2.0, (startPoint [1] + finishPoint [1]) / 2.0 };
				canvas.DrawLine ((float)sagittaPoint [0], -(float)sagittaPoint [1], (float)sagittaHalfPoint [0], -(float)sagittaHalfPoint [1], riseLineStrokePaint);

				// Draw the arc
				SKRect oval = new SKRect
				(
					(float)(cx - cRadius), (float)(-cy - cRadius), (float)(cx + cRadius), (float)(-cy + cRadius)
				);

				// The whole circle is drawn in the guide paint, then the measured arc over it in
				// green.
				canvas.DrawCircle ((float)cx, -(float)cy, (float)cRadius, riseLineStrokePaint);
				using (SKPath path = new SKPath())
				{
					// AddArc takes degrees; a negative sweep runs counter-clockwise on screen.
					path.AddArc (oval, (float)startAngle, (float)sweepAngle);
					canvas.DrawPath (path, greenStrokePaint);
				}

				// Draw the circle centre and the points
				canvas.DrawCircle((float)cx, (float)-cy, radius, lightGrayFillPaint);
				SkiaCanvas_DrawPointsAndLines(canvas, showOnScreen, lastI, radius, radiusSP, ref ptIdx, ref pointCount, ref spIdx);
				// Same order as the circle method: points first under the caller's transform, then
				// a restore before the labels.
				canvas.RestoreToCount (restorePoint);

				// Draw dimensions
				if (GlobalItems.S.PrintDimensionsOrLabels != 0 && !mGestureInProgress)
				{
					// Same composed view matrix as the circle method; here cy needs no flip
					// because it was never negated.
					SKMatrix imatrix = SKMatrix.MakeIdentity();
					SKMatrix.PreConcat(ref imatrix, mMatrix);

					SKMatrix mscale = SKMatrix.MakeScale((float)mScale, (float)mScale, mScaleCentre.X, mScaleCentre.Y);
					SKMatrix.PreConcat(ref imatrix, mscale);

					if (vmDM.mProjMode != BravodexProjection2D.ProjectionModeEnum.EastSouth)
					{
						SKMatrix mrotate = SKMatrix.MakeRotation(mRotation, mRotationCentre.X, mRotationCentre.Y);
						SKMatrix.PreConcat(ref imatrix, mrotate);
					}

					SKMatrix mtranslate = SKMatrix.MakeTranslation(mTranslation.X, mTranslation.Y);
					SKMatrix.PreConcat(ref imatrix, mtranslate);

					SKMatrix imatrixinverse = SKMatrix.MakeIdentity();
					imatrix.TryInvert(out imatrixinverse);

					canvas.Scale(0.005f);
					// All five points, including the chord midpoint, are mapped so every label
					// shares one space.
					UtilityClass.MapScalePoint (ref cx, ref cy, imatrix, 0.005);
					UtilityClass.MapScalePoint(ref startPoint, imatrix, 0.005);
					UtilityClass.MapScalePoint(ref finishPoint, imatrix, 0.005);
					UtilityClass.MapScalePoint(ref sagittaPoint, imatrix, 0.005);
					UtilityClass.MapScalePoint(ref sagittaHalfPoint, imatrix, 0.005);

					// The radius from the mapped centre and start point carries the zoom into the
					// fit tests.
					cRadius = UtilityClass.DistancePointToPoint (cx, cy, startPoint[0], startPoint[1]);
					oval = new SKRect
					(
						(float)(cx - cRadius), (float)(-cy - cRadius), (float)(cx + cRadius), (float)(-cy + cRadius)
					);

					SKPaint textPaint = new SKPaint
					{
						Color = SKColors.Black,
						Style = SKPaintStyle.Fill,
						TextAlign = SKTextAlign.Left,
						TextSize = 8,
						IsAntialias = true,
						Typeface = SKTypeface.FromFamilyName("Avenir", SKFontStyleWeight.Medium, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
					}; 
					if (GlobalItems.S.PrintDimensionsOrLabels == 2 && !showOnScreen)
					{
						textPaint.TextSize = 6;
					}

					// Radius
					{
						double rescaled = cRadius * cRadius;
						SKRect txtrect = new SKRect();
						string strItem;
						// The radius label runs from the start point to the centre, with the same
						// fit test and quarter offset as in the circle method.
						strItem = GlobalItems.Unit_Linear.ConvertPlainText (c, true);
						textPaint.MeasureText(strItem, ref txtrect);
						if (txtrect.Width * txtrect.Width + txtrect.Height * txtrect.Height <= GlobalItems.DimLineFactor * rescaled)
						{
							using (SKPath path = new SKPath())
							{
								path.MoveTo((float)startPoint[0], (float)-startPoint[1]);
								path.LineTo((float)cx, (float)-cy);
								float hOffset = (float)(((UtilityClass.DistancePointToPoint(cx, -cy, startPoint[0], -startPoint[1])) - txtrect.Width) / (2.0 * 2.0));
								canvas.DrawTextOnPath(strItem, path, hOffset, -((riseLineStrokePaint.StrokeWidth / 0.005f)), textPaint);
							}
						}
					}

					// Chord
					{
						string strItem = GlobalItems.Unit_Linear.ConvertPlainText(vmDM.mMeasurement.Circle.ChordLength, true);
						SKRect txtrect = new SKRect();
						textPaint.MeasureText(strItem, ref txtrect);
						// Squared text diagonal, tested against the squared mapped chord length.
						float rescaled = txtrect.Width * txtrect.Width + txtrect.Height * txtrect.Height;
						double rescaled2 = Math.Pow (UtilityClass.DistancePointToPoint (startPoint, finishPoint), 2);
						if (rescaled <= GlobalItems.DimLineFactor * rescaled2)
						{
							using (SKPath path = new SKPath())
							{
								// The path direction follows the sign of the sweep, so the text's
								// direction depends on which way the arc turns.
								if (sweepSign < 0)
								{
									path.MoveTo((float)finishPoint[0], (float)-finishPoint[1]);
									path.LineTo((float)startPoint[0], (float)-startPoint[1]);
								}
								else
								{
									path.MoveTo((float)startPoint[0], (float)-startPoint[1]);
									path.LineTo((float)finishPoint[0], (float)-finishPoint[1]);
								}
								float hOffset = (float)(((UtilityClass.DistancePointToPoint(finishPoint[0], -finishPoint[1], startPoint[0], -startPoint[1]) - txtrect.Width) / (2.0 * 2.0)));
								// txtrect.Top is negative, the height above the baseline, so -Top
								// moves the text by its own height; the stroke width in scaled
								// units is then subtracted.
								float vOffset = -(txtrect.Top) - ((riseLineStrokePaint.StrokeWidth / 0.005f));

								canvas.DrawTextOnPath(strItem, path, hOffset, vOffset, textPaint);
							}
						}
					}

					// Segment area
					{
						string strItem = GlobalItems.Unit_Area.ConvertPlainText(vmDM.mMeasurement.Circle.SegmentArea, true);
						SKRect txtrect = new SKRect();
						textPaint.MeasureText(strItem, ref txtrect);
						float rescaled = txtrect.Width * txtrect.Width + txtrect.Height * txtrect.Height;
						// The fit is tested against half the distance from the start point to the
						// chord midpoint, which is a quarter of the chord.
						double rescaled2 = Math.Pow (UtilityClass.DistancePointToPoint (startPoint, sagittaHalfPoint) / 2.0, 2);
						if (rescaled <= GlobalItems.DimLineFactor * rescaled2)
						{
							using (SKPath path = new SKPath())
							{
								double CSdistance = UtilityClass.DistancePointToPoint(sagittaHalfPoint[0], -sagittaHalfPoint[1], startPoint[0], -startPoint[1]);
								// Text width as a fraction of the end-to-midpoint distance; the
								// text spans that fraction, centred at 0.667 of the way. Example:
								// distance 120 and width 30 give 0.25, so the text runs from 0.542
								// to 0.792.
								double strOffset = txtrect.Width / CSdistance;
								double strOffsetStart = 0.667 - (strOffset / 2);
								double strOffsetFinish = 0.667 + (strOffset / 2);
								if (sweepSign < 0)
								{
									// Linear interpolation from the arc end toward the chord
									// midpoint, with y negated into canvas coordinates.
									double[] strStart = new double[] { finishPoint[0] * (1 - strOffsetStart) + sagittaHalfPoint[0] * strOffsetStart, -finishPoint[1] * (1 - strOffsetStart) - sagittaHalfPoint[1] * strOffsetStart };
									double[] strFinish = new double[] { finishPoint[0] * (1 - strOffsetFinish) + sagittaHalfPoint[0] * strOffsetFinish, -finishPoint[1] * (1 - strOffsetFinish) - sagittaHalfPoint[1] * strOffsetFinish };

									path.MoveTo ((float)strStart [0], (float)strStart [1]);
									path.LineTo ((float)strFinish [0], (float)strFinish [1]);
								}
								else
								{
									double[] strStart = new double[] { startPoint[0] * (1 - strOffsetStart) + sagittaHalfPoint[0] * strOffsetStart, -startPoint[1] * (1 - strOffsetStart) - sagittaHalfPoint[1] * strOffsetStart };
									double[] strFinish = new double[] { startPoint[0] * (1 - strOffsetFinish) + sagittaHalfPoint[0] * strOffsetFinish, -startPoint[1] * (1 - strOffsetFinish) - sagittaHalfPoint[1] * strOffsetFinish };

									path.MoveTo ((float)strStart [0], (float)strStart [1]);
									path.LineTo ((float)strFinish [0], (float)strFinish [1]);
								}
								float hOffset = 0;
								// Pushes the text off the chord by a quarter of the sagitta's
								// mapped length.
								float vOffset = -(float)(UtilityClass.DistancePointToPoint (sagittaPoint, sagittaHalfPoint) / 4f);

								canvas.DrawTextOnPath(strItem, path, hOffset, vOffset, textPaint);
							}
						}
					}

					// Sagitta
					{
						string strItem = GlobalItems.Unit_Linear.ConvertPlainText(vmDM.mMeasurement.Circle.Sagitta, true);
						SKRect txtrect = new SKRect();
						textPaint.MeasureText(strItem, ref txtrect);
						float rescaled = txtrect.Width * txtrect.Width + txtrect.Height * txtrect.Height;
						// The sagitta label is tested against its own squared length and drawn
						// along the sagitta line, from the arc to the chord.
						double rescaled2 = Math.Pow(UtilityClass.DistancePointToPoint (sagittaPoint, sagittaHalfPoint), 2);

						if (rescaled <= GlobalItems.DimLineFactor * rescaled2)
						{
							using (SKPath path = new SKPath())
							{
								path.MoveTo((float)sagittaPoint[0], (float)-sagittaPoint[1]);
								path.LineTo((float)sagittaHalfPoint[0], (float)-sagittaHalfPoint[1]);
								float hOffset = (float)(((UtilityClass.DistancePointToPoint(sagittaPoint[0], -sagittaPoint[1], sagittaHalfPoint[0], -sagittaHalfPoint[1]) - txtrect.Width) / (2.0 * 2.0)));
								canvas.DrawTextOnPath(strItem, path, hOffset, -((riseLineStrokePaint.StrokeWidth / 0.005f)), textPaint);
							}
						}
					}

					// Arclength
					{
						using (SKPath path = new SKPath())
						{
							// Create the text object
							SKRect txtRect = new SKRect();
							string strItem;
							strItem = GlobalItems.Unit_Linear.ConvertPlainText (vmDM.mMeasurement.Circle.ArcLength, true);
							textPaint.MeasureText (strItem, ref txtRect);

							// The arc length text sits 0.6 text heights outside the arc, centred
							// on the direction of the sagitta point.
							double radPlusText = cRadius + (txtRect.Height * 0.6);

							// Arc rect
							SKRect rect = new SKRect
								(
									(float)(cx - radPlusText), (float)(-cy - radPlusText), (float)(cx + radPlusText), (float)(-cy + radPlusText)
								);

							// Text rotation
							double intAngle = Math.Atan2(sagittaPoint [0] - cx, sagittaPoint [1] - cy) * 180 / Math.PI;
							// Atan2 is given (dx, dy), so it measures from the upward y axis; 90
							// minus that gives the angle from the x axis. Example: a sagitta point
							// straight above the centre gives 0, so rotDegrees is 90 and the text
							// centres at -90, the top of the y-down canvas.
							double rotDegrees = 90 - intAngle;

							// The sweep uses the outer radius, so the arc length equals the text
							// width.
							double textSweepAngle = txtRect.Width / radPlusText * 180 / Math.PI;

							path.AddArc(rect, (float)(-rotDegrees - textSweepAngle / 2), (float)textSweepAngle);
							canvas.DrawTextOnPath(strItem, path, 0, 0, textPaint);
						}
					}

					// Arc angle
					{
						string strItem = "- " + GlobalItems.Unit_Angle.ConvertPlainText(vmDM.mMeasurement.Circle.ArcAngle, true) + " -";
						SKRect txtRect = new SKRect();
						textPaint.MeasureText (strItem, ref txtRect);
						// The angle text goes on a small arc at 0.22 of the radius.
						double radPlusText = cRadius * 0.22;

						float rescaled = txtRect.Width * txtRect.Width + txtRect.Height * txtRect.Height;
						// sweepAngle is negative here, but squaring removes the sign.
						double rescaled2 = Math.Pow((2 * Math.PI * radPlusText) * sweepAngle / 360, 2); // circumference @ text radius times arc angle ratio

						if (rescaled <= GlobalItems.DimLineFactor * rescaled2)
						{
							using (SKPath path = new SKPath())
							{
								// Arc rect
								SKRect rect = new SKRect
									(
										(float)(cx - radPlusText), (float)(-cy - radPlusText), (float)(cx + radPlusText), (float)(-cy + radPlusText)
									);

								// Text rotation
								double intAngle = Math.Atan2(sagittaPoint [0] - cx, sagittaPoint [1] - cy) * 180 / Math.PI;
								// Same orientation rule as the arc length label, centred toward
								// the sagitta point.
								double rotDegrees = 90 - intAngle;

								double sweepAngle2 = txtRect.Width / radPlusText * 180 / Math.PI;

								path.AddArc(rect, (float)(-rotDegrees - sweepAngle2 / 2), (float)sweepAngle2);
								canvas.DrawTextOnPath(strItem, path, 0, 0, textPaint);
							}
						}
						else
						{
							// When the dashed label does not fit, the bare angle is drawn
							// horizontally at the centre, shifted left by the text's MidX.
							string strItem3 = GlobalItems.Unit_Angle.ConvertPlainText(vmDM.mMeasurement.Circle.ArcAngle, true);
							SKRect txtRect3 = new SKRect();
							textPaint.MeasureText (strItem3, ref txtRect3);
							canvas.DrawText(strItem3, (float)(cx) - txtRect3.MidX, (float)(-(cy)), textPaint); 
						}
					}
				}
			}
		}


		// Method to draw points on a Skia Canvas

		void SkiaCanvas_DrawPointsAndLines(SKCanvas canvas, bool showOnScreen, int lastI, float radius, float radiusSP, ref int ptIdx, ref int pointCount, ref int spIdx)
		{
			// Any exception while drawing is reported through BravodexAnalytics and swallowed, so
			// a failure leaves the drawing partly done instead of ending the render.
			try
			{
				// Draw closing line for 3D Points survey
				if (((GlobalItems.BravodexMode == BravodexModes.Measure3DPoints && GlobalItems.S.Flag3DPointsLastLeg) ||
				     (GlobalItems.BravodexMode == BravodexModes.MeasurePolygon && GlobalItems.S.FlagPolygonLastLeg) ||
				     (GlobalItems.BravodexMode == BravodexModes.Measure3DTraverse && GlobalItems.S.Flag3DTrajLastLeg)
				    )
				   )
				{
					// Highlight for last leg (e.g. 3D Closure)
					if(showOnScreen && vmDM.SelectedLine == 0)
					{
						canvas.DrawLine((float)vmDM.Points [0].XYZ[0], -(float)vmDM.Points [0].XYZ[1], (float)vmDM.Points [lastI].XYZ[0], -(float)vmDM.Points [lastI].XYZ[1], selectedLineStrokePaint);
					}
					else
					{
						canvas.DrawLine((float)vmDM.Points [0].XYZ[0], -(float)vmDM.Points [0].XYZ[1], (float)vmDM.Points [lastI].XYZ[0], -(float)vmDM.Points [lastI].XYZ[1], lastLegPaint);
					}
				}

				List<SKPaint> listPointPaint = new List<SKPaint> ();
				List<SKPaint> listLinePaint = new List<SKPaint> ();
				bool showConsolidated = false;
				// Selection index used for warning colours. A selected line takes precedence over
				// a selected point, and an out-of-range index becomes -1, which the consolidated
				// check treats as applying to every point.
				int selectedAll = vmDM.SelectedPoint;

				// Points and Lines
				if (vmDM.SelectedLine > 0)
				{
					selectedAll = vmDM.SelectedLine;
				}

				if (selectedAll >= vmDM.Points.Count)
				{
					selectedAll = -1;
				}

				// Specific warning
				BravodexWarning warning = null;
				// WarningIdx picks a consolidated warning only when it is in range; otherwise
				// warning stays null.
				if (vmDM.ConsolidatedWarnings.Count > vmDM.mMeasurement.WarningIdx)
				{
					 warning = vmDM.ConsolidatedWarnings [vmDM.mMeasurement.WarningIdx];

					if (warning.WarningType == BravodexWarning.BravodexWarningType.excessDOP)
					{
						// An excess DOP warning switches to consolidated colouring, where every
						// point with warnings is marked.
						showConsolidated = true;
					}

					// Overall warnings
					if (warning.WarningType == BravodexWarning.BravodexWarningType.tooFewPoints &&
					  GlobalItems.BravodexMode != BravodexModes.SurveyFeatures &&
					  GlobalItems.BravodexMode != BravodexModes.SurveyObjects)
					{
						// Too few points shows as a blue line from the first point to lastI,
						// except in the survey modes.
						canvas.DrawLine((float)vmDM.Points [0].XYZ[0], -(float)vmDM.Points [0].XYZ[1], (float)vmDM.Points [lastI].XYZ[0], -(float)vmDM.Points [lastI].XYZ[1], blueStrokePaint);
					}
				}
					
				// Set paints for points and lines
				for (int z = 0; z <= lastI; z++)
				{
					// Trajectory points get no paints, so the list indices count only
					// non-trajectory points up to lastI.
					if (vmDM.Points [z].BravodexPointType != BravodexPoint.BravodexPointTypeEnum.trajectory)
					{
						SKPaint whichLine = linePaint;
						SKPaint whichFill = whiteFillPaint;

						// Check whether there are any specific warnings
						bool hasWarnings = vmDM.Points [z].HasWarnings;
						bool hasSpecificWarnings = false;
						if (hasWarnings)
						{
							// Whether the selected warning applies to this point decides between
							// strong and soft yellow below.
							hasSpecificWarnings = UtilityClass.DoesWarningApplyToPoint(vmDM.Points[z], warning, vmDM.mMeasurement.Warnings);
						}

						// Determine line and point colours (assuming warnings are shown)
						if (showOnScreen)
						{
							// Consolidated warning
							if (showConsolidated && vmDM.FlagShowWarnings && hasWarnings && (selectedAll == z || selectedAll == -1))
							{
								// Consolidated mode gives strong yellow to the selected point, or
								// to every warned point when nothing is selected; the next branch
								// gives other warned points soft yellow.
								whichLine = yellowStrokePaint;
								whichFill = yellowFillPaint;
							}
							else if (showConsolidated && vmDM.FlagShowWarnings && hasWarnings && selectedAll != z)
							{
								whichLine = yellowSoftStrokePaint;
								whichFill = yellowSoftFillPaint;
							}
								// Other warnings in 2D (or 3D with mode unchecked)
							else if(hasSpecificWarnings && vmDM.FlagShowWarnings)
							{
								// Otherwise, a warning that applies to this point gives strong
								// yellow and any other warning gives soft yellow; all of these
								// branches need FlagShowWarnings.
								whichLine = yellowStrokePaint;
								whichFill = yellowFillPaint;
							}
							// Other warnings in 3D with mode checked
							else if(hasWarnings && vmDM.FlagShowWarnings)
							{
								whichLine = yellowSoftStrokePaint;
								whichFill = yellowSoftFillPaint;
							}

							// Selection highlight
							if (z == vmDM.SelectedLine)
							{
								// Checked after the warning colours, so the selected line
								// overrides them.
								whichLine = selectedLineStrokePaint;
							}

							// Latest point
							if (z == vmDM.NumPoints - 1 && vmDM.Points [z].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.main && !hasWarnings)
							{
								// The newest main point gets the highlight fill only when it has
								// no warnings, so warning colours stay visible.
								whichFill = highlightFillPaint;
							}
						}
						// Image export
						else
						{
							// Export uses black point fills and keeps the default line paint,
							// ignoring warnings and selection.
							whichFill = blackFillPaint;
						}

						listPointPaint.Add (whichFill);
						listLinePaint.Add (whichLine);
					}

				}

				if(GlobalItems.BravodexMode != BravodexModes.Measure3DTraverse &&
					GlobalItems.BravodexMode != BravodexModes.SurveyFeatures &&
					GlobalItems.BravodexMode != BravodexModes.SurveyObjects)
				{
					// Each line joins point cc-1 to point cc and takes the paint of its end point,
					// so the first entry is never used for a line.
					for (int cc = 1; cc <= lastI; cc++)
					{
						// Draw lines, starting at the second point
						canvas.DrawLine((float)vmDM.Points [cc].XYZ[0], -(float)vmDM.Points [cc].XYZ[1], (float)vmDM.Points [cc - 1].XYZ[0], -(float)vmDM.Points [cc - 1].XYZ[1], listLinePaint[cc]);
					}
				}

				if(GlobalItems.BravodexMode == BravodexModes.Measure3DTraverse)
				{
					// Iterate over all the lines
					int maxLine = listLinePaint.Count;
					// ptIdx2 walks the point list. Each segment starts at a non-trajectory point,
					// follows any trajectory points, and ends at the next non-trajectory point,
					// which starts the next segment.
					int ptIdx2 = 0;
					// One segment per line paint after the first, so n non-trajectory points give
					// n-1 segments.
					for(int cc = 1; cc < maxLine; cc++)
					{
						// Make a path that consists of as many points as there are in the line
						SKPath path = new SKPath ();
						path.MoveTo((float)vmDM.Points [ptIdx2].XYZ[0], -(float)vmDM.Points [ptIdx2].XYZ[1]);
						ptIdx2++;
						while (vmDM.Points [ptIdx2].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.trajectory)
						{
							path.LineTo((float)vmDM.Points [ptIdx2].XYZ[0], -(float)vmDM.Points [ptIdx2].XYZ[1]);
							ptIdx2++;
						}
						// Add the final point
						path.LineTo((float)vmDM.Points [ptIdx2].XYZ[0], -(float)vmDM.Points [ptIdx2].XYZ[1]);

						// Draw the line
						if (path.Points.Length != 0)
						{
							// With smooth curves on, the path is replaced by a spline built by
							// Plot2DCurve from its points.
							if (GlobalItems.S.Flag3DTrajSmoothCurves)
							{
								SKPath curvedPath = Plot2DCurve.CreateSpline(path.Points);
								canvas.DrawPath(curvedPath, listLinePaint[cc]);
							}
							else
							{
								canvas.DrawPath (path, listLinePaint [cc]);
							}
						}
					}
				}
					
				if (GlobalItems.BravodexMode == BravodexModes.SurveyFeatures || GlobalItems.BravodexMode == BravodexModes.SurveyObjects)
				{
					// Survey modes draw points a third larger.
					radius *= 1.33f;
				}

				// NumberOfPoints is recounted from zero on each draw. ptIdx and pointCount
				// continue from the caller's values, and PointTapLocs is appended to, not cleared
				// here.
				NumberOfPoints = 0;
				int strokeCounter = 0;
				// Unlike the paint loop, this loop covers every point, not just those up to lastI.
				for (int z = 0; z < vmDM.Points.Count; z++)
				{
					if (vmDM.Points [z].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.main)
					{
						ptIdx++;
						pointCount++;
						// Tap locations are stored with y negated, matching where the point is
						// drawn.
						PointTapLocs.Add (new double[2]{ vmDM.Points [z].XYZ[0], -vmDM.Points [z].XYZ[1] });
						NumberOfPoints++;
						// The first point is drawn as a square
						if (z == 0)
						{
							// The first point is a square of side 2*radius centred on it; DrawRect
							// takes left, top, width and height.
							canvas.DrawRect ((float)vmDM.Points [z].XYZ[0] - radius, -(float)vmDM.Points [z].XYZ[1] - radius, 2 * radius, 2 * radius, listPointPaint [strokeCounter]);
						}
						else
						{
							// strokeCounter counts only the main points drawn so far and picks the
							// fill from listPointPaint.
							canvas.DrawCircle ((float)vmDM.Points [z].XYZ[0], -(float)vmDM.Points [z].XYZ[1], radius, listPointPaint [strokeCounter]);
						}
						// ptIdx has already been incremented, so SelectedPoint is compared with
						// the running count of main and esu points; spIdx records the list index
						// of the match.
						if (vmDM.SelectedPoint == ptIdx && showOnScreen)
						{
							canvas.DrawCircle ((float)vmDM.Points [z].XYZ[0], -(float)vmDM.Points [z].XYZ[1], radiusSP, selectedPointStrokePaint);
							spIdx = z;
						}
						strokeCounter++;
					}
					else if (vmDM.Points [z].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.esu)
					{
						// esu points advance ptIdx and get tap locations, but do not count toward
						// pointCount or NumberOfPoints.
						ptIdx++;
						PointTapLocs.Add (new double[2]{ vmDM.Points [z].XYZ[0], -vmDM.Points [z].XYZ[1] });

						// The esu point at lastI gets the highlight paint; the others are light
						// gray.
						SKPaint pointPaint = z == lastI ? this.highlightPaint : lightGrayFillPaint;
						canvas.DrawCircle ((float)vmDM.Points [z].XYZ[0], -(float)vmDM.Points [z].XYZ[1], radius, pointPaint);
						if (vmDM.SelectedPoint == ptIdx && showOnScreen)
						{
							canvas.DrawCircle ((float)vmDM.Points [z].XYZ[0], -(float)vmDM.Points [z].XYZ[1], radiusSP, selectedPointStrokePaint);
							spIdx = z;
						}
					}
				}
			}
			catch (Exception ex)
			{
				BravodexAnalytics.HandleException("ADM", "SkiaCanvas_DrawPointsAndLines", ex, null);
			}
		}
	}
}
