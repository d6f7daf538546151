/*
 * Builds and runs a step-by-step overlay tutorial for the measurement drawing screen, and supplies
 * the point and gesture maths for touches on the Skia canvas. StartOverlayGuide fills _guideSteps
 * with GuideStepSetup entries; each has a Setup handler that points _guideView at a control with
 * an explanatory string and a Cleanup handler that undoes any temporary change. UpdateGuide
 * invokes setup for the entry at GuideStep. Some steps briefly show hidden controls, recolour the
 * projection buttons, change vmDM.mDisplayGestureGuideLevel or call UpdateUI, and then restore
 * that state in Cleanup. The remaining helpers map screen touches into canvas space through
 * inverse matrices and derive the centre, translation, rotation and scale from two pairs of touch
 * points.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using Google.Android.Material.Button;
using IxMilia.Dxf;
using IxMilia.Dxf.Entities;
using Bravodex.Classes;
using Bravodex.Views;
using BravaFen;
using ZalleVik;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Android;

namespace Bravodex.Activities
{
    public partial class ActivityDrawMeasurement : AppCompatActivity
    {
        /// <summary>
        /// Rebuilds the whole step list on each call, so nothing from an earlier run is reused.
        /// When auto is true one extra closing step is appended, and that changes which step
        /// persists the "guide seen" flag. The method ends by resetting GuideStep to 0 and showing
        /// the first step.
        /// </summary>
        private void StartOverlayGuide(bool auto = true)
        {
            FlagGuideActive = true;
            // Locking the orientation stops the screen from rotating while the guide is shown.
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Locked;
            _guideView.Visibility = ViewStates.Visible;
            // A fresh list replaces any previous one, and the single local variable step is
            // reassigned for each entry. Each handler is attached to its own object before
            // reassignment, so every closure stays bound to the correct step.
            _guideSteps = new List<GuideStepSetup>();
            var step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                _guideView.SetTarget(_buttonModeBack, GetString(Resource.String.guide_new_pr), 90, 85, 1.0f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                string t = GetString(Resource.String.guide_btn_charging);
                // The guide string has a "%1" placeholder, and the label of the Measure button is
                // substituted in. For example, "Tap %1 to start" becomes "Tap Measure to start" if
                // that is the button's text.
                t = t.Replace("%1", GetString(Resource.String.button_Measure));
                _guideView.SetTarget(buttonBravodex, t, 50, 90, 1.0f, false, false, 16.0f, 4);
                // The global flag is set in memory when this step is shown; nothing is saved at
                // this point.
                GlobalItems.S.FlagTutStartM1 = true;
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                _guideView.SetTarget(llResultBlock, GetString(Resource.String.guide_drawmeasure_results), 50, 50, 1.0f, false, false, 4.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = !vmDM.FlagWarnings,
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                // The sender is cast back to the step so that the handler reads its own Option.
                // When Option is false, the warnings block is already meant to be showing and is
                // left alone.
                if ((ss as GuideStepSetup).Option) rlWarnings.Visibility = ViewStates.Visible;
                string t = "";
                t += GetString(Resource.String.guide_drawmeasure_warnings);
                _guideView.SetTarget(rlWarnings, t, 50, 50, 1.0f, false, false, 4.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Gone removes the block from layout entirely. The button steps below use
                // Invisible instead, which keeps the space the button occupies.
                if ((ss as GuideStepSetup).Option) rlWarnings.Visibility = ViewStates.Gone;
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = buttonExport.Visibility != ViewStates.Visible,
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                if ((ss as GuideStepSetup).Option) buttonExport.Visibility = ViewStates.Visible;
                _guideView.SetTarget(buttonExport, GetString(Resource.String.guide_drawmeasure_export), 50, 50, 1.0f, false, false, 4.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                if ((ss as GuideStepSetup).Option) buttonExport.Visibility = ViewStates.Invisible;
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                _guideView.SetTarget(buttonMMO, GetString(Resource.String.guide_drawmeasure_mmo), 50, 50, 1.0f, false, false, 4.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = buttonSaveNew.Visibility != ViewStates.Visible,
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                if ((ss as GuideStepSetup).Option) buttonSaveNew.Visibility = ViewStates.Visible;
                _guideView.SetTarget(buttonSaveNew, GetString(Resource.String.guide_drawmeasure_save_new), 50, 50, 1.0f, false, false, 4.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                if ((ss as GuideStepSetup).Option) buttonSaveNew.Visibility = ViewStates.Invisible;
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                _guideView.SetTarget(buttonSavedMeasurements, GetString(Resource.String.guide_drawmeasure_saved_meas), 50, 50, 1.0f, false, false, 4.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                _guideView.SetTarget(skiaCanvas, GetString(Resource.String.guide_drawmeasure_plan_rot_3), 50, 50, 1.0f, false, false, 0.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                _guideView.SetTarget(buttonPlanView, GetString(Resource.String.guide_drawmeasure_plan_view), 50, 50, 0.8f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                _guideView.SetTarget(buttonBestFit, GetString(Resource.String.guide_drawmeasure_best_fit), 50, 50, 0.8f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = buttonFree3D.Visibility != ViewStates.Visible,
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                if ((ss as GuideStepSetup).Option) buttonFree3D.Visibility = ViewStates.Visible;
                _guideView.SetTarget(buttonFree3D, GetString(Resource.String.guide_drawmeasure_free_3d), 50, 50, 0.8f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                if ((ss as GuideStepSetup).Option) buttonFree3D.Visibility = ViewStates.Invisible;
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            // The six gesture steps each highlight in green the projection buttons that the
            // gesture applies to. They set a gesture level (1 to 6) on vmDM and invalidate the
            // canvas so that it is redrawn with that level. Here only PlanView is green.
            step.Setup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.colorBravodex);
                buttonBestFit.SetBackgroundColor(vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.colorGreen);
                vmDM.mDisplayGestureGuideLevel = 1;
                skiaCanvas.Invalidate();
                _guideView.SetTarget(skiaCanvas, GetString(Resource.String.guide_drawmeasure_gesture_rotate), 50, 50, 1.0f, false, false, 0.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                // Restores the real highlight from the current projection mode rather than from a
                // saved copy. For example, with mProjMode BestFit, only buttonBestFit turns green
                // and the other two get colorBravodex. Resetting the level to 0 and invalidating
                // removes the gesture display.
                buttonFree3D.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.Free3D ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonBestFit.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.BestFit ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.PlanView ? vmDM.colorGreen : vmDM.colorBravodex);
                vmDM.mDisplayGestureGuideLevel = 0;
                skiaCanvas.Invalidate();
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.colorBravodex);
                buttonBestFit.SetBackgroundColor(vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.colorGreen);
                // Level 2 with PlanView highlighted; otherwise the same as the rotate step,
                // including the identical mode-based restore in Cleanup.
                vmDM.mDisplayGestureGuideLevel = 2;
                skiaCanvas.Invalidate();
                _guideView.SetTarget(skiaCanvas, GetString(Resource.String.guide_drawmeasure_gesture_elevate), 50, 50, 1.0f, false, false, 0.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.Free3D ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonBestFit.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.BestFit ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.PlanView ? vmDM.colorGreen : vmDM.colorBravodex);
                vmDM.mDisplayGestureGuideLevel = 0;
                skiaCanvas.Invalidate();
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.colorBravodex);
                // Two buttons are green in the scale step, BestFit and PlanView, which differs
                // from the single highlight in the other gesture steps.
                buttonBestFit.SetBackgroundColor(vmDM.colorGreen);
                buttonPlanView.SetBackgroundColor(vmDM.colorGreen);
                vmDM.mDisplayGestureGuideLevel = 3;
                skiaCanvas.Invalidate();
                _guideView.SetTarget(skiaCanvas, GetString(Resource.String.guide_drawmeasure_gesture_scale), 50, 50, 1.0f, false, false, 0.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.Free3D ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonBestFit.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.BestFit ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.PlanView ? vmDM.colorGreen : vmDM.colorBravodex);
                vmDM.mDisplayGestureGuideLevel = 0;
                skiaCanvas.Invalidate();
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = buttonFree3D.Visibility != ViewStates.Visible,
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                // Free3D is highlighted and, if it was hidden, shown. The Free3D gesture steps
                // (levels 4 to 6) then repeat this pattern with different texts.
                buttonFree3D.SetBackgroundColor(vmDM.colorGreen);
                buttonBestFit.SetBackgroundColor(vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.colorBravodex);
                if ((ss as GuideStepSetup).Option) buttonFree3D.Visibility = ViewStates.Visible;
                vmDM.mDisplayGestureGuideLevel = 4;
                skiaCanvas.Invalidate();
                _guideView.SetTarget(skiaCanvas, GetString(Resource.String.guide_drawmeasure_gesture_translate), 50, 50, 1.0f, false, false, 0.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.Free3D ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonBestFit.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.BestFit ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.PlanView ? vmDM.colorGreen : vmDM.colorBravodex);
                // Hides Free3D again only when this step was the one that revealed it.
                if ((ss as GuideStepSetup).Option) buttonFree3D.Visibility = ViewStates.Invisible;
                vmDM.mDisplayGestureGuideLevel = 0;
                skiaCanvas.Invalidate();
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = buttonFree3D.Visibility != ViewStates.Visible,
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.colorGreen);
                buttonBestFit.SetBackgroundColor(vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.colorBravodex);
                if ((ss as GuideStepSetup).Option) buttonFree3D.Visibility = ViewStates.Visible;
                // Level 5; the colours, visibility and restore logic are the same as in the
                // translate step.
                vmDM.mDisplayGestureGuideLevel = 5;
                skiaCanvas.Invalidate();
                _guideView.SetTarget(skiaCanvas, GetString(Resource.String.guide_drawmeasure_gesture_reverse), 50, 50, 1.0f, false, false, 0.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.Free3D ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonBestFit.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.BestFit ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.PlanView ? vmDM.colorGreen : vmDM.colorBravodex);
                if ((ss as GuideStepSetup).Option) buttonFree3D.Visibility = ViewStates.Invisible;
                vmDM.mDisplayGestureGuideLevel = 0;
                skiaCanvas.Invalidate();
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = buttonFree3D.Visibility != ViewStates.Visible,
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.colorGreen);
                buttonBestFit.SetBackgroundColor(vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.colorBravodex);
                if ((ss as GuideStepSetup).Option) buttonFree3D.Visibility = ViewStates.Visible;
                // Level 6, which completes the gesture sequence. Cleanup returns the level to 0 as
                // in every gesture step.
                vmDM.mDisplayGestureGuideLevel = 6;
                skiaCanvas.Invalidate();
                _guideView.SetTarget(skiaCanvas, GetString(Resource.String.guide_drawmeasure_gesture_normal), 50, 50, 1.0f, false, false, 0.0f, 0);
            };
            step.Cleanup += (ss, ee) =>
            {
                buttonFree3D.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.Free3D ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonBestFit.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.BestFit ? vmDM.colorGreen : vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.PlanView ? vmDM.colorGreen : vmDM.colorBravodex);
                if ((ss as GuideStepSetup).Option) buttonFree3D.Visibility = ViewStates.Invisible;
                vmDM.mDisplayGestureGuideLevel = 0;
                skiaCanvas.Invalidate();
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = false,
                ForceTap = false,
                TapThrough = false
            };
            // The toolbar steps switch the screen into a numbered UI state with UpdateUI before
            // choosing a target, so that the target is visible in that state. Each cleanup returns
            // to state 0.
            step.Setup += (s, e) =>
            {
                UpdateUI(1);
                string t = GetString(Resource.String.guide_drawmeasure_toolbar_activate);
                _guideView.SetTarget(buttonSplitRight, t, 50, 90, 1.0f, false, false, 16.0f, 4);
            };
            step.Cleanup += (s, e) =>
            {
                UpdateUI(0);
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                Option = false,
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (s, e) =>
            {
                // The same button as the previous step, but in UI state 2 and with different text.
                UpdateUI(2);
                string t = GetString(Resource.String.guide_drawmeasure_toolbar_tools);
                _guideView.SetTarget(buttonSplitRight, t, 50, 90, 1.0f, false, false, 16.0f, 4);
            };
            step.Cleanup += (s, e) =>
            {
                UpdateUI(0);
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                // States 3, 5 and 6 are each paired with a target button. The two state-3 steps
                // point at different buttons.
                UpdateUI(3);
                _guideView.SetTarget(buttonDeletePoint, GetString(Resource.String.guide_drawmeasure_delete_point), 50, 50, 0.8f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                UpdateUI(0);
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                UpdateUI(3);
                _guideView.SetTarget(buttonIgnorePointShowLastLeg, GetString(Resource.String.guide_drawmeasure_toolbar_ignore_point), 50, 50, 0.8f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                UpdateUI(0);
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                // buttonIgnorePointShowLastLeg is explained three times, in UI states 3, 5 and 6.
                // The button itself is the same in each case, but the text differs by state.
                UpdateUI(5);
                _guideView.SetTarget(buttonIgnorePointShowLastLeg, GetString(Resource.String.guide_drawmeasure_toolbar_back_point), 50, 50, 0.8f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                UpdateUI(0);
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                UpdateUI(6);
                _guideView.SetTarget(buttonIgnorePointShowLastLeg, GetString(Resource.String.guide_drawmeasure_tap_nothing), 50, 50, 0.8f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                UpdateUI(0);
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                // State 4 exposes the tools button for this step.
                UpdateUI(4);
                _guideView.SetTarget(buttonTools, GetString(Resource.String.guide_drawmeasure_tools), 50, 50, 0.8f, false, false, 16.0f, 4);
            };
            step.Cleanup += (ss, ee) =>
            {
                UpdateUI(0);
            };
            _guideSteps.Add(step);
            step = new GuideStepSetup()
            {
                ForceTap = false,
                TapThrough = false
            };
            step.Setup += (ss, ee) =>
            {
                // The right banner button is the last common step. The persistent flag is written
                // here only when auto is false, where this is the final step. With auto true the
                // write waits for the extra step below, so in both cases it happens on reaching
                // the last step.
                _guideView.SetTarget(_logoBanner.buttonRight, GetString(Resource.String.guide_drawmeasure_add_measurement), 0, 85, 1.0f, false, false, 16.0f, 4);
                if (!GlobalItems.S.FlagDrawMeasurementOverlayGuide && !auto)
                {
                    // The flag is set and then saved at once, and only if it was not already set,
                    // which avoids a save on repeat runs.
                    GlobalItems.S.FlagDrawMeasurementOverlayGuide = true; GlobalItems.S.Save();
                }
            };
            step.Cleanup += (ss, ee) =>
            {
                // Nothing
            };
            _guideSteps.Add(step);
            // In auto mode one more step is appended for the left banner button, and that step
            // persists the flag.
            if (auto)
            {
                step = new GuideStepSetup()
                {
                    ForceTap = false,
                    TapThrough = false
                };
                step.Setup += (ss, ee) =>
                {
                    _guideView.SetTarget(_logoBanner.buttonLeft, GetString(Resource.String.guide_drawmeasure_new_measurement), 100, 85, 1.0f, false, false, 16.0f, 4);
                    if (!GlobalItems.S.FlagDrawMeasurementOverlayGuide)
                    {
                        GlobalItems.S.FlagDrawMeasurementOverlayGuide = true; GlobalItems.S.Save();
                    }
                };
                step.Cleanup += (ss, ee) =>
                {
                    // Nothing
                };
                _guideSteps.Add(step);
            }
            // Showing step 0 runs only its Setup. Any code that moves GuideStep on must run the
            // current step's Cleanup first, otherwise controls revealed, recoloured or put into
            // another UI state would stay that way.
            GuideStep = 0;
            UpdateGuide();
        }
        /// <summary>
        /// Indexes the list directly, so a GuideStep outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateGuide()
        {
            _guideSteps[GuideStep].ElementSetup();
        }
        /// <summary>
        /// Moves the origin from the view's top-left corner to its centre, divides by CanvasScale,
        /// and then applies the inverse 2D matrix to get drawing coordinates. For example, with a
        /// 1000x800 canvas, a scale of 2 and a touch at (700,400), the point becomes (100,0) before
        /// the matrix is applied.
        /// </summary>
        private SKPoint GetCanvasPoint(float x, float y)
        {
            return mMatrixInv.MapPoint(new SKPoint((x - CanvasSize.Width / 2) / CanvasScale, (y - CanvasSize.Height / 2) / CanvasScale));
        }
        /// <summary>
        /// The same centring and scaling as GetCanvasPoint, but mapped through the inverse 3D
        /// matrix.
        /// </summary>
        private SKPoint GetCanvasPoint3D(float x, float y)
        {
            return mMatrix3DInv.MapPoint(new SKPoint((x - CanvasSize.Width / 2) / CanvasScale, (y - CanvasSize.Height / 2) / CanvasScale));
        }
        /// <summary>
        /// Midpoint of two touches. For example, (0,0) and (10,4) give (5,2).
        /// </summary>
        private SKPoint CalcCentre(SKPoint a, SKPoint b)
        {
            return new SKPoint((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }
        /// <summary>
        /// Displacement from a to b. For example, a=(2,3) and b=(5,1) give (3,-2).
        /// </summary>
        private SKPoint CalcTranslation(SKPoint a, SKPoint b)
        {
            return new SKPoint(b.X - a.X, b.Y - a.Y);
        }
        /// <summary>
        /// a1 and b1 are the two touch points at the first moment, and a2 and b2 are the same
        /// touches later. The result is the change in direction of the line between them, in
        /// degrees. For example, a1=(1,0), b1=(0,0), a2=(0,1) and b2=(0,0) give theta1=0 and
        /// theta2=90°, so the result is 90.
        /// </summary>
        private float CalcRotation(SKPoint a1, SKPoint a2, SKPoint b1, SKPoint b2)
        {
            float theta1 = (float)Math.Atan2(a1.Y - b1.Y, a1.X - b1.X);
            float theta2 = (float)Math.Atan2(a2.Y - b2.Y, a2.X - b2.X);
            float dTheta = (float)((theta2 - theta1) * 180 / Math.PI);

            // Normalise to -180 ... 180
            dTheta = dTheta % 360;
            // C# % keeps the sign of the dividend, so the value is first reduced to (-360,360) and
            // then folded into [-180,180]. For example, theta1=170° and theta2=-170° give -340,
            // which becomes +20, the short way round.
            if (dTheta < -180) dTheta += 360;
            if (dTheta > 180) dTheta -= 360;
            return dTheta;
        }
        /// <summary>
        /// Ratio of the later distance between the touches (a2 to b2) to the earlier one (a1 to
        /// b1), so values above 1 mean the fingers moved apart. For example, distances of 5 and
        /// then 10 give 2. If a1 equals b1 the float division returns Infinity, or NaN when both
        /// distances are 0.
        /// </summary>
        private float CalcScale(SKPoint a1, SKPoint a2, SKPoint b1, SKPoint b2)
        {
            float a = a1.X - b1.X;
            float b = a1.Y - b1.Y;
            float aa = a2.X - b2.X;
            float bb = a2.Y - b2.Y;
            float aabb = (float)Math.Sqrt(a * a + b * b);
            float bbaa = (float)Math.Sqrt(aa * aa + bb * bb);
            return bbaa / aabb;
        }
    }
}
