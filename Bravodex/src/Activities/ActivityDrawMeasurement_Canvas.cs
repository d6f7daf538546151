/*
 * Handles touch input, layout changes and painting for the measurement drawing canvas, and exports
 * the same drawing as a PNG file or a multi-page PDF. Touch handling splits on the projection
 * mode. In 2D modes, one or two fingers pan, rotate and zoom a view matrix. In the 3D perspective
 * mode, one finger changes orbit and elevation through vmDM.mBravodexProj, while two fingers pan
 * and zoom a separate matrix. During Move, per-gesture deltas sit in shared fields (mTranslation,
 * mRotation, mScale and their centres); when the gesture ends they are folded into mMatrix or
 * mMatrix3D and their cached inverses, and a single-finger release with little panning selects the
 * nearest point or line and refreshes the warnings. Layout and paint callbacks keep CanvasSize and
 * CanvasScale current, and every output renders through SkiaCanvas_Draw_NormCanvas.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Bravodex.Classes;
using BravaFen;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Android;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;

namespace Bravodex.Activities
{
    public partial class ActivityDrawMeasurement : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Each event runs one of two nearly identical state machines, chosen by vmDM.mProjMode.
        /// Both share the pointer IDs, start points and delta fields, but commit to different
        /// matrices: mMatrix with rotation in 2D, and mMatrix3D without rotation in 3D.
        /// </summary>
        void SkiaCanvas_Touch(object sender, View.TouchEventArgs e)
        {
            MotionEvent touchEvent = e.Event;
            if (vmDM.mProjMode != BravodexProjection2D.ProjectionModeEnum.MORE3DPERSPECTIVE)
            {
                // IsTap marks the end of a gesture (last finger lifted, second finger lifted or
                // cancel) and triggers the commit block below; IsDoubleTap triggers a view reset.
                // Both are locals, so they start false on every event.
                bool IsTap = false;
                bool IsDoubleTap = false;
                // Exceptions from the pointer lookups are logged and not rethrown, so the commit
                // and reset blocks after the try still run with whatever flags were set before the
                // throw.
                try
                {
                    float X, Y;
                    switch (touchEvent.ActionMasked)
                    {
                        // First finger down: its pointer ID and starting canvas point are stored,
                        // and every later Move measures its deltas from this fixed start point
                        // rather than from the previous Move.
                        case MotionEventActions.Down:
                            mGestureInProgress = true;
                            mPtrID1 = touchEvent.GetPointerId(touchEvent.ActionIndex);
                            X = touchEvent.GetX(mPtrID1);
                            Y = touchEvent.GetY(mPtrID1);
                            mTouch1 = GetCanvasPoint(X, Y);//normal
                            break;
                        // Second finger down: flagGestureTwoFingers stays set until the commit
                        // block clears it. Meanwhile no release of either finger can select
                        // anything or count toward a double tap.
                        case MotionEventActions.PointerDown:
                            vmDM.flagGestureTwoFingers = true;
                            mGestureInProgress = true;
                            mPtrID2 = touchEvent.GetPointerId(touchEvent.ActionIndex);
                            X = touchEvent.GetX(mPtrID2);
                            Y = touchEvent.GetY(mPtrID2);
                            mTouch2 = GetCanvasPoint(X, Y);//normal
                            break;
                        // Moves are ignored unless a gesture is active. Each Move overwrites the
                        // deltas rather than adding to them, and they stay pending in the fields
                        // until the gesture ends.
                        case MotionEventActions.Move:
                            if (mGestureInProgress)
                            {
                                SKPoint p = new SKPoint(), s = new SKPoint();
                                // A pointer ID of -1 means that finger is not down, and its point
                                // stays at (0,0).
                                if (mPtrID1 >= 0)
                                {
                                    p = GetCanvasPoint(touchEvent.GetX(mPtrID1), touchEvent.GetY(mPtrID1));
                                } //normal
                                if (mPtrID2 >= 0)
                                {
                                    s = GetCanvasPoint(touchEvent.GetX(mPtrID2), touchEvent.GetY(mPtrID2));
                                } //normal
                                // Two fingers: translation comes from the start and current
                                // midpoints of the finger pair, and CalcRotation and CalcScale use
                                // both fingers' start and current points. The rotation and scale
                                // pivot on the starting midpoint.
                                if (mPtrID2 >= 0)
                                {
                                    mTranslation = CalcTranslation(CalcCentre(mTouch1, mTouch2), CalcCentre(p, s));
                                    mRotation = CalcRotation(mTouch1, p, mTouch2, s);
                                    mRotationCentre = CalcCentre(mTouch1, mTouch2);
                                    mScale = CalcScale(mTouch1, p, mTouch2, s);
                                    mScaleCentre = CalcCentre(mTouch1, mTouch2);
                                }
                                else
                                {
                                    // One finger pans only. Rotation and scale keep the neutral 0
                                    // and 1 they were reset to at the last commit.
                                    mTranslation = CalcTranslation(mTouch1, p);
                                }
                                // Requests a repaint after every Move update.
                                skiaCanvas.Invalidate();
                            }
                            break;
                        // Second finger lifted: clearing mGestureInProgress ends the gesture here.
                        // Moves of the remaining finger are then ignored, and its later Up does
                        // not commit again, until a new Down.
                        case MotionEventActions.PointerUp:
                            mPtrID2 = -1;
                            if (mGestureInProgress)
                            {
                                mGestureInProgress = false;
                                IsTap = true;
                            }
                            break;
                        // Last finger lifted. For one-finger gestures, EventTime (milliseconds
                        // since boot) is compared with the previous one-finger release. A gap of
                        // 100 to 300 ms is a double tap: releases at 5000 and 5200 give 200 and
                        // reset the view, while gaps of 50 or 400 do not. The new time is stored
                        // in both cases.
                        case MotionEventActions.Up:
                            mPtrID1 = -1;
                            if (!vmDM.flagGestureTwoFingers)
                            {
                                long tsk1 = e.Event.EventTime;
                                // A tsTouchUp of 0 or less means no earlier one-finger release has
                                // been recorded, so the first tap can never be a double tap.
                                if (vmDM.tsTouchUp > 0)
                                {
                                    long diffms = tsk1 - vmDM.tsTouchUp;
                                    if (diffms >= 100 && diffms <= 300)
                                    {//a second tap
                                        IsDoubleTap = true;
                                    }
                                }
                                vmDM.tsTouchUp = tsk1;
                            }
                            if (mGestureInProgress)
                            {
                                mGestureInProgress = false;
                                IsTap = true;
                            }
                            break;
                        // Cancel clears both pointers so that stale IDs are not read on the next
                        // Move.
                        case MotionEventActions.Cancel:
                            mPtrID2 = -1;
                            mPtrID1 = -1;
                            if (mGestureInProgress)
                            {//avoids erroneous single finger motion after cancel
                                mGestureInProgress = false;
                                IsTap = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug("SkiaCanvas_Touch", "Exception: " + ex);
                }

                // Commit block: runs once per gesture end, after the switch has set IsTap.
                if (IsTap)
                {
                    // Selection runs only for a one-finger gesture whose pan length is under 0.01
                    // canvas units. A plain tap with no Move passes, because mTranslation was
                    // zeroed at the previous commit.
                    if (!vmDM.flagGestureTwoFingers && Math.Sqrt(mTranslation.X * mTranslation.X + mTranslation.Y * mTranslation.Y) < 0.01)
                    {
                        // The hit radius shrinks as the user zooms in. In this branch the
                        // condition always picks mScaleTot2D, so a total zoom of 2 gives a radius
                        // of 0.07 / 2 = 0.035 in the units of PointTapLocs.
                        double TapDist = 0.07 / (vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.MORE3DPERSPECTIVE ? mScaleTot3D : mScaleTot2D);
                        // With no tap locations, nothing is searched and the current selection is
                        // left as it was.
                        if (PointTapLocs.Count > 0)
                        {
                            double[] tapLoc = { mTouch1.X, mTouch1.Y };//normal
                            // Points take precedence over lines: a line is searched for only when
                            // no point lies within TapDist, and a negative result means no point
                            // was hit.
                            int iPtMinSep = UtilityClass.MinDistance2D(PointTapLocs, tapLoc, TapDist);
                            vmDM.SelectedPoint = iPtMinSep;//normal
                            if (iPtMinSep >= 0)
                            {
                                SP_CoordinateStrings = vmDM.mMeasurement.GetPointCoordinateStrings(iPtMinSep);
                                vmDM.SelectedLine = -1;//none
                                SelectedLineString = "";
                                // SelectedPoint indexes PointTapLocs. If it lies past the end of
                                // vmDM.Points, no point ID is available and all warnings are shown
                                // instead.
                                if (vmDM.SelectedPoint < vmDM.Points.Count)
                                {
                                    int pointID = vmDM.Points[vmDM.SelectedPoint].ID;
                                    // In ELEVATION_PLAN mode the index is looked up again in the
                                    // list with HIDDEN points removed, so the ID belongs to the
                                    // visible point. If that lookup throws, the ID from the full
                                    // list is kept.
                                    if (vmDM.mMeasurement.Mode == BravodexModes.ELEVATION_PLAN)
                                    {
                                        try
                                        {
                                            pointID = vmDM.Points.FindAll(item => item.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.HIDDEN)[vmDM.SelectedPoint].ID;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    vmDM.mMeasurement.ShowWarningsForPoint(pointID);
                                }
                                else
                                    vmDM.mMeasurement.ShowAllWarnings();
                                UpdateWarningBanner(!vmDM.mMeasurement.FlagWarning);//no problem if false
                            }
                            else
                            {
                                // Lines cannot be selected in ELEVATION_PLAN mode, so there
                                // SelectedLine keeps whatever value it had before this tap.
                                if (vmDM.mMeasurement.Mode != BravodexModes.ELEVATION_PLAN)
                                {
                                    // The 2D search passes NumberOfPoints, whereas the 3D branch
                                    // passes -1.
                                    int iLineSep = UtilityClass.MinDistance2DLines(PointTapLocs, tapLoc, TapDist, NumberOfPoints);
                                    vmDM.SelectedLine = iLineSep;//normal
                                    if (iLineSep >= 0)
                                    {
                                        double steplength;
                                        if (iLineSep == 0)
                                            steplength = vmDM.mMeasurement.GetLastLegStep(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.FLAT);
                                        else
                                        {
                                            bool flagAutoJoin = UtilityClass.GetAutoJoin(GlobalItems.BravodexMode);
                                            steplength = vmDM.mMeasurement.GetStep(flagAutoJoin, vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.FLAT, vmDM.SelectedLine);
                                        }

                                        if (vmDM.SelectedLine < vmDM.Points.Count && vmDM.SelectedLine > 0)
                                            vmDM.mMeasurement.ShowWarningsForPoint(vmDM.Points[vmDM.SelectedLine].ID);
                                        else
                                            vmDM.mMeasurement.ShowAllWarnings();

                                        UpdateWarningBanner(!vmDM.mMeasurement.FlagWarning);//no problem if false

                                        // A NaN length leaves SelectedLineString holding its
                                        // previous text.
                                        if (!double.IsNaN(steplength))
                                        {
                                            SelectedLineString = GlobalItems.Unit_Linear.ConvertPlainText(steplength);
                                            // Slope mode appends the horizontal run and the
                                            // absolute rise, giving text like length + "*H: " +
                                            // run + "*V: " + rise. Both are added only when
                                            // neither value is NaN.
                                            if (vmDM.mMeasurement.Mode == BravodexModes.SLOPE_MEASURING) // implies in 2D mode
                                            {//slope measuring mode and line selected
                                                double absriselen = Math.Abs(vmDM.mMeasurement.GetRise(vmDM.SelectedLine));
                                                double horizlen = vmDM.mMeasurement.GetRun(vmDM.SelectedLine);
                                                if (!double.IsNaN(absriselen) && !double.IsNaN(horizlen))
                                                {
                                                    SelectedLineString += "*H: " + GlobalItems.Unit_Linear.ConvertPlainText(horizlen);
                                                    SelectedLineString += "*V: " + GlobalItems.Unit_Linear.ConvertPlainText(absriselen);
                                                }
                                            }
                                        }
                                    }
                                }
                                // This also covers a line search that found nothing (-1), and a
                                // line value of -1 or 0 left over from before in ELEVATION_PLAN
                                // mode. All of these show every warning.
                                if (vmDM.SelectedLine <= 0)
                                {//line -1 or 0 (captures point 2 on version 20 diameter tool)...
                                    vmDM.mMeasurement.ShowAllWarnings();
                                    UpdateWarningBanner(!vmDM.mMeasurement.FlagWarning);//no problem if false
                                }
                            }
                            // The repaint is posted to the UI thread so the new selection is
                            // drawn.
                            RunOnUiThread(() => { skiaCanvas.Invalidate(); });
                        }
                    }
                    // The pending deltas are folded into mMatrix. PreConcat multiplies on the
                    // right, so the result is mMatrix·S·R·T: a point is translated first, then
                    // rotated, then scaled, then mapped by the earlier view.
                    SKMatrix translationMatrix = SKMatrix.MakeTranslation(mTranslation.X, mTranslation.Y);
                    SKMatrix rotationMatrix = SKMatrix.MakeRotationDegrees(mRotation, mRotationCentre.X, mRotationCentre.Y);
                    SKMatrix scaleMatrix = SKMatrix.MakeScale(mScale, mScale, mScaleCentre.X, mScaleCentre.Y);

                   
                        SKMatrix.PreConcat(ref mMatrix, scaleMatrix);
                        SKMatrix.PreConcat(ref mMatrix, rotationMatrix);
                        SKMatrix.PreConcat(ref mMatrix, translationMatrix);

                   
                    // The inverse is kept in step with mMatrix, and a singular matrix, such as one
                    // with zero scale, falls back to identity.
                    if (!mMatrix.TryInvert(out mMatrixInv)) mMatrixInv = SKMatrix.MakeIdentity();
                    // The deltas are reset to neutral so that the next gesture starts from zero
                    // and the same change is never folded in twice.
                    mTranslation = new SKPoint();
                    mRotation = 0;
                    mRotationCentre = new SKPoint();

                    //no TranslationInProgress in 2D or 3D mode (3D just ignores panning)
                    mScaleTot2D *= mScale;
                    // Zoom history is kept in mScaleTot2D, multiplied just above: pinches of 2 and
                    // then 1.5 give 3, so TapDist becomes 0.07 / 3 ≈ 0.023.
                    mScale = 1;//important; have applied it above
                    mScaleCentre = new SKPoint();

                    skiaCanvas.Invalidate();
                    // The flag is cleared only here, so a two-finger gesture blocks selection and
                    // double-tap timing until its commit has run.
                    vmDM.flagGestureTwoFingers = false;
                }

                // On a double-tap release the commit block above runs first, and this reset then
                // discards what it composed, restoring the identity view at zoom 1.
                if (IsDoubleTap)
                {
                    mMatrix = SKMatrix.MakeIdentity();
                    mMatrixInv = SKMatrix.MakeIdentity();
                    mTranslation = new SKPoint();
                    mRotation = 0;
                    mRotationCentre = new SKPoint();

                    mScaleTot2D = 1;
                    mScale = 1;
                    mScaleCentre = new SKPoint();

                    skiaCanvas.Invalidate();
                }
            }

            else // mode is MORE3DPERSPECTIVE
            {
                // Same state machine as the 2D branch, but it uses GetCanvasPoint3D and computes
                // no rotation, and a one-finger drag becomes orbit and elevation instead of
                // panning.
                bool IsTap = false;
                bool IsDoubleTap = false;
                try
                {
                    float X, Y;
                    switch (touchEvent.ActionMasked)
                    {
                        case MotionEventActions.Down:
                            mGestureInProgress = true;
                            mPtrID1 = touchEvent.GetPointerId(touchEvent.ActionIndex);
                            X = touchEvent.GetX(mPtrID1);
                            Y = touchEvent.GetY(mPtrID1);
                            mTouch1 = GetCanvasPoint3D(X, Y);//normal
                            break;
                        case MotionEventActions.PointerDown:
                            vmDM.flagGestureTwoFingers = true;
                            mGestureInProgress = true;
                            mPtrID2 = touchEvent.GetPointerId(touchEvent.ActionIndex);
                            X = touchEvent.GetX(mPtrID2);
                            Y = touchEvent.GetY(mPtrID2);
                            mTouch2 = GetCanvasPoint3D(X, Y);//normal
                            break;
                        case MotionEventActions.Move:
                            if (mGestureInProgress)
                            {
                                SKPoint p = new SKPoint(), s = new SKPoint();
                                if (mPtrID1 >= 0)
                                {
                                    p = GetCanvasPoint3D(touchEvent.GetX(mPtrID1), touchEvent.GetY(mPtrID1));
                                } //normal
                                if (mPtrID2 >= 0)
                                {
                                    s = GetCanvasPoint3D(touchEvent.GetX(mPtrID2), touchEvent.GetY(mPtrID2));
                                } //normal
                                // Two fingers pan and zoom only; mRotation stays 0 in this mode.
                                if (mPtrID2 >= 0)
                                {
                                    mTranslation = CalcTranslation(CalcCentre(mTouch1, mTouch2), CalcCentre(p, s));
                                    mScale = CalcScale(mTouch1, p, mTouch2, s);
                                    mScaleCentre = CalcCentre(mTouch1, mTouch2);
                                    skiaCanvas.Invalidate();
                                }
                                else
                                {//translate scale not applied for orbit update
                                    p = GetCanvasPoint3D(touchEvent.GetX(mPtrID1), touchEvent.GetY(mPtrID1));
                                    // The drag is converted to angles relative to the touch-down
                                    // point: a horizontal move of 0.5 canvas units gives an orbit
                                    // of 0.5·π ≈ 1.571 rad, and a vertical move sets the elevation
                                    // the same way.
                                    double orbit = (p.X - mTouch1.X) * Math.PI;
                                    double elevation = (p.Y - mTouch1.Y) * Math.PI;
                                    // The in-progress angles are kept in vmDM so that the release
                                    // can report them again as final, while this call marks the
                                    // change as not yet completed.
                                    vmDM.mOrbitInProgress = (float)orbit;
                                    vmDM.mElevationInProgress = (float)elevation;
                                    vmDM.mBravodexProj.UpdateOrbitAndElevation(orbit, elevation, completed: false);
                                }
                            }
                            break;
                        case MotionEventActions.PointerUp:
                            mPtrID2 = -1;
                            if (mGestureInProgress)
                            {
                                mGestureInProgress = false;
                                IsTap = true;
                            }
                            break;
                        // Double-tap timing matches the 2D branch, 100 to 300 ms between
                        // one-finger releases, and shares vmDM.tsTouchUp with it.
                        case MotionEventActions.Up:
                            mPtrID1 = -1;
                            if (!vmDM.flagGestureTwoFingers)
                            {
                                long tsk1 = e.Event.EventTime;
                                if (vmDM.tsTouchUp > 0)
                                {
                                    long diffms = tsk1 - vmDM.tsTouchUp;
                                    if (diffms >= 100 && diffms <= 300)
                                    {//a second tap
                                        IsDoubleTap = true;
                                    }
                                }
                                vmDM.tsTouchUp = tsk1;
                            }
                            if (mGestureInProgress)
                            {
                                mGestureInProgress = false;
                                IsTap = true;
                            }
                            break;
                        case MotionEventActions.Cancel:
                            mPtrID2 = -1;
                            mPtrID1 = -1;
                            if (mGestureInProgress)
                            {//avoids erroneous single finger motion after cancel
                                mGestureInProgress = false;
                                IsTap = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug("SkiaCanvas_Touch", "Exception: " + ex);
                }


                // Commit block for 3D. Selection mirrors the 2D branch, except that ELEVATION_PLAN
                // uses the full Points list and the line search gets -1 instead of NumberOfPoints.
                if (IsTap)
                {
                    if (!vmDM.flagGestureTwoFingers && Math.Sqrt(mTranslation.X * mTranslation.X + mTranslation.Y * mTranslation.Y) < 0.01)
                    {
                        // In this branch the condition always picks mScaleTot3D.
                        double TapDist = 0.07 / (vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.MORE3DPERSPECTIVE ? mScaleTot3D : mScaleTot2D);
                        if (PointTapLocs.Count > 0)
                        {
                            double[] tapLoc = { mTouch1.X, mTouch1.Y };//normal
                            int iPtMinSep = UtilityClass.MinDistance2D(PointTapLocs, tapLoc, TapDist);
                            vmDM.SelectedPoint = iPtMinSep;//normal
                            if (iPtMinSep >= 0)
                            {
                                SP_CoordinateStrings = vmDM.mMeasurement.GetPointCoordinateStrings(iPtMinSep);
                                vmDM.SelectedLine = -1;//none
                                SelectedLineString = "";
                                if (vmDM.SelectedPoint < vmDM.Points.Count)
                                    vmDM.mMeasurement.ShowWarningsForPoint(vmDM.Points[vmDM.SelectedPoint].ID);
                                else
                                    vmDM.mMeasurement.ShowAllWarnings();
                                UpdateWarningBanner(!vmDM.mMeasurement.FlagWarning);//no problem if false
                            }
                            else
                            {
                                if (vmDM.mMeasurement.Mode != BravodexModes.ELEVATION_PLAN)
                                {
                                    // The line search uses the same tap location and radius as the
                                    // point search above.
                                    int iLineSep = UtilityClass.MinDistance2DLines(PointTapLocs, tapLoc, TapDist, -1);//flat for info in 3D mode
                                    vmDM.SelectedLine = iLineSep;//normal
                                    if (iLineSep >= 0)
                                    {
                                        double steplength;
                                        if (iLineSep == 0)
                                            steplength = vmDM.mMeasurement.GetLastLegStep(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.FLAT);
                                        else
                                        {
                                            bool flagAutoJoin = UtilityClass.GetAutoJoin(GlobalItems.BravodexMode);
                                            steplength = vmDM.mMeasurement.GetStep(flagAutoJoin, vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.FLAT, vmDM.SelectedLine);
                                        }

                                        if (vmDM.SelectedLine < vmDM.Points.Count && vmDM.SelectedLine > 0)
                                            vmDM.mMeasurement.ShowWarningsForPoint(vmDM.Points[vmDM.SelectedLine].ID);
                                        else
                                            vmDM.mMeasurement.ShowAllWarnings();
                                        UpdateWarningBanner(!vmDM.mMeasurement.FlagWarning);//no problem if false

                                        if (!double.IsNaN(steplength))
                                        {
                                            SelectedLineString = GlobalItems.Unit_Linear.ConvertPlainText(steplength);
                                            if (vmDM.mMeasurement.Mode == BravodexModes.SLOPE_MEASURING) // implies in 2D mode
                                            {//slope measuring mode and line selected
                                                double absriselen = Math.Abs(vmDM.mMeasurement.GetRise(vmDM.SelectedLine));
                                                double horizlen = vmDM.mMeasurement.GetRun(vmDM.SelectedLine);
                                                if (!double.IsNaN(absriselen) && !double.IsNaN(horizlen))
                                                {
                                                    SelectedLineString += "*H: " + GlobalItems.Unit_Linear.ConvertPlainText(horizlen);
                                                    SelectedLineString += "*V: " + GlobalItems.Unit_Linear.ConvertPlainText(absriselen);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (vmDM.SelectedLine <= 0)
                                {//line -1 or 0 (captures point 2 on version 20 diameter tool)...
                                    vmDM.mMeasurement.ShowAllWarnings();
                                    UpdateWarningBanner(!vmDM.mMeasurement.FlagWarning);//no problem if false
                                }

                            }

                            RunOnUiThread(() => { skiaCanvas.Invalidate(); });
                        }
                    }

                    // Only scale and translation are folded into mMatrix3D, giving mMatrix3D·S·T;
                    // orbit and elevation are held by the projection instead.
                    SKMatrix translationMatrix = SKMatrix.MakeTranslation(mTranslation.X, mTranslation.Y);
                    SKMatrix scaleMatrix = SKMatrix.MakeScale(mScale, mScale, mScaleCentre.X, mScaleCentre.Y);

                    SKMatrix.PreConcat(ref mMatrix3D, scaleMatrix);
                    SKMatrix.PreConcat(ref mMatrix3D, translationMatrix);
                    // A singular mMatrix3D falls back to an identity inverse, as in 2D.
                    if (!mMatrix3D.TryInvert(out mMatrix3DInv)) mMatrix3DInv = SKMatrix.MakeIdentity();

                    mTranslation = new SKPoint();
                    mRotation = 0;
                    mRotationCentre = new SKPoint();

                    mScaleTot3D *= mScale;//applied in Map_View after orbit and elevation
                    mScale = 1;//important
                    mScaleCentre = new SKPoint();

                    //report 3D orientation to measurement
                    if (!vmDM.flagGestureTwoFingers)
                        vmDM.mBravodexProj.UpdateOrbitAndElevation(vmDM.mOrbitInProgress, vmDM.mElevationInProgress, completed: true);

                    // Above, the last in-progress orbit and elevation are reported as completed
                    // only when no second finger took part. A tap with no drag reports the stored
                    // angles again.
                    skiaCanvas.Invalidate();
                    vmDM.flagGestureTwoFingers = false;
                }

                // A double tap resets pan and zoom and sets orbit 0 and elevation π/6 (30
                // degrees). Zeroing the in-progress angles means a later tap without a drag
                // reports 0 rather than the old drag's angles.
                if (IsDoubleTap)
                {
                    mMatrix3D = SKMatrix.MakeIdentity();
                    mMatrix3DInv = SKMatrix.MakeIdentity();
                    mTranslation = new SKPoint();
                    mScaleTot3D = 1;
                    mScale = 1;
                    mScaleCentre = new SKPoint();

                    vmDM.mElevationInProgress = 0;//important for colour coding report in changrangeresult, so undefined results displayed dark
                    vmDM.mOrbitInProgress = 0;
                    vmDM.mBravodexProj.SetOrbitAndElevation(0, Math.PI / 6);
                }
            }

        }

        void SkiaCanvas_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            // The canvas size comes from the new layout bounds: right minus left and bottom minus
            // top.
            int xMin = e.Left; //regard as always zero
            int xMax = e.Right;
            int yMin = e.Top;
            int yMax = e.Bottom;
            int newwidth = xMax - xMin;
            int newheight = yMax - yMin;
            CalculateCanvas(newwidth, newheight);
        }

        /// <summary>
        /// CanvasScale is the shorter side of the canvas. A 1080 × 1920 view gives 1080, a 1920 ×
        /// 1080 view also gives 1080, and equal sides take the height.
        /// </summary>
        void CalculateCanvas(float width, float height)
        {
            CanvasSize = new SKSize(width, height);
            if (width < height)
            {
                CanvasScale = width;
            }
            else
            {
                CanvasScale = height;
            }
        }

        #region Draw to bitmap

        /// <summary>
        /// Renders off-screen into a fixed 1024 × 1200 opaque bitmap with scale 1024 (the shorter
        /// side, as CalculateCanvas would choose), then writes it as a PNG to the app's internal
        /// Export folder.
        /// </summary>
        string SkiaCanvas_PaintBitmap(string filename)
        {
            SKBitmap bitmap = new SKBitmap(1024, 1200, SKColorType.Rgba8888, SKAlphaType.Opaque);
            SKCanvas canvas = new SKCanvas(bitmap);
            SkiaCanvas_Draw_NormCanvas(canvas, new SKSize(1024, 1200), 1024, false, true, true, filename);
            string ExportPath = System.IO.Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "Export");
            // Creates the Export folder on first use.
            if (!Directory.Exists(ExportPath))
            {
                Directory.CreateDirectory(ExportPath);
            }

            string filesavelocation = System.IO.Path.Combine(ExportPath, filename);
            // FileMode.Create replaces any existing file with the same name.
            FileStream stream = new FileStream(filesavelocation, FileMode.Create);
            Bitmap androidBitmap = bitmap.ToBitmap();
            // PNG is lossless, so Android ignores the quality value 100. The result of Compress
            // decides whether the path or an empty string is returned.
            bool success = androidBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            stream.Close();
            if (success)
                return filesavelocation;
            else
                return string.Empty;
        }
        #endregion

        #region Draw to PDF
        /// <summary>
        /// Writes a PDF whose first page is the drawing at 1024 × 1200, followed by text pages
        /// listing side lengths, except in ELEVATION_PLAN mode. The path is returned whenever
        /// nothing throws.
        /// </summary>
        string SkiaCanvas_PaintPDF(string filename, string title)
        {
            string ExportPath = System.IO.Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "Export");
            if (!Directory.Exists(ExportPath))
            {
                Directory.CreateDirectory(ExportPath);
            }
            string filesavelocation = System.IO.Path.Combine(ExportPath, filename);

            // The creation time is the device's local time.
            SKDocumentPdfMetadata metadata = new SKDocumentPdfMetadata
            {
                Author = "Bravodex®",
                Creator = "Bravodex®",
                Producer = "Bravodex®",
                Creation = DateTime.Now,
                Title = title
            };
            // The nested using blocks dispose the paint, document and stream in reverse order of
            // creation.
            using (SKFileWStream wstream = new SKFileWStream(filesavelocation))
            {
                using (SKDocument document = SKDocument.CreatePdf(wstream, metadata))
                {
                    using (SKPaint paint = new SKPaint())
                    {
                        paint.TextSize = 64.0f;
                        paint.IsAntialias = true;
                        paint.Color = (SKColor)0xFF9CAFB7;
                        paint.IsStroke = true;
                        paint.StrokeWidth = 3;
                        paint.TextAlign = SKTextAlign.Center;
                        paint.IsAntialias = true;

                        //page 1
                        int pgwidth = 1024; int pgheight = 1200;
                        using (SKCanvas pdfCanvas = document.BeginPage(pgwidth, pgheight))
                        {
                            // Page 1 draws with the same arguments and size as the PNG export, so
                            // both show the same picture.
                            SkiaCanvas_Draw_NormCanvas(pdfCanvas, new SKSize(pgwidth, pgheight), pgwidth, false, true, true, filename);
                        }

                        if (GlobalItems.BravodexMode != BravodexModes.ELEVATION_PLAN)
                        {
                            // The side text is requested with a flag that is false when the result
                            // contains a BravodexMergePointsTool or a BravodexSJSTool.
                            bool flagParts2D3D = vmDM.mMeasurement.ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool))
                                    || vmDM.mMeasurement.ResultMk3.HasToolOfType(typeof(BravodexSJSTool));

                            List<string> strlist = vmDM.mMeasurement.GetSidesText(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.FLAT,
                                                                                 !flagParts2D3D, true, false);

                            //page 1 and page 2(possibly) PageStartText updated in method:
                            int PageStartText = 0;
                            // Each pass opens a new page, and SkiaCanvas_DrawSideLengths returns
                            // the index of the first string it did not place. The loop relies on
                            // that index growing on every pass to finish, and an empty list adds
                            // no text pages.
                            while (PageStartText < strlist.Count)
                            {
                                using (SKCanvas pdfCanvas = document.BeginPage(pgwidth, pgheight))
                                {
                                    PageStartText = SkiaCanvas_DrawSideLengths(pdfCanvas, pgwidth, pgheight, pgwidth, strlist, PageStartText, filename);
                                }
                            }
                        }


                    }
                    // Close completes the PDF before the stream is disposed.
                    document.Close();
                }
            }

            return filesavelocation;
        }
        #endregion
        #region Draw to canvas

        /// <summary>
        /// Paint callback: recalculates CanvasSize and CanvasScale when the surface size differs
        /// from the cached size, and skips drawing when either side is zero.
        /// </summary>
        void SkiaCanvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKSurface surface = e.Surface;
            SKImageInfo info = e.Info;
            SKCanvas canvas = surface.Canvas;
            int width = e.Info.Width;
            int height = e.Info.Height;
            if (CanvasSize.Width != width || CanvasSize.Height != height)
            {
                CalculateCanvas(width, height);
            }
            if (width > 0 && height > 0)
            {
                // On-screen drawing uses the four-argument call, whereas the exports pass extra
                // flags and the file name.
                SkiaCanvas_Draw_NormCanvas(canvas, CanvasSize, CanvasScale, true);
            }
        }
        #endregion
    }
}
