/*
 * Handles the clicks of the measurement drawing screen. Every handler reads and changes the shared
 * view model vmDM and its current result, vmDM.mMeasurement.ResultMk3. While a measurement is
 * running (vmDM.FlagMeasuring), point edits are sent through vmDM._sh. Once it has finished, tools
 * are added to or removed from ResultMk3 directly, and each change is followed by
 * vmDM.Mk3ResultUpdate so the view model picks up the new result. The tools dialog builds its
 * buttons from the current mode, selection and measuring state. Other handlers switch projection,
 * open the minimap or warning details, save the measurement, and start GPS once location
 * permission is granted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Bravodex.Classes;
using Bravodex.Model;
using BravaFen;

using SkiaSharp;
using SkiaSharp.Views.Android;


using AndroidX.AppCompat.App;
using Android.Content;

using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Bravodex.Activities
{
    public partial class ActivityDrawMeasurement : AppCompatActivity
    {
        #region Event Handlers

        /// <summary>
        /// This button has two jobs. While measuring, it toggles whether the selected point is
        /// ignored. Otherwise it toggles the show-last-leg display for the current mode and
        /// refreshes the result and UI.
        /// </summary>
        void ButtonIgnorePointShowLastLeg_Click(object sender, System.EventArgs e)
        {
            // Stays null when there are no points or the selected index fits neither list, and
            // then nothing is sent.
            BravodexPoint mps = null;
            if (vmDM.FlagMeasuring)
            {
                if (vmDM.mMeasurement.ResultMk3.Points.Count > 0)
                {
                    // A SelectedPoint of -1 means no explicit selection, so the most recent point
                    // is used.
                    if (vmDM.SelectedPoint == -1)
                    {
                        mps = vmDM.mMeasurement.ResultMk3.Points.Last();
                    }
                    else if (vmDM.SelectedPoint < vmDM.mMeasurement.ResultMk3.Points.Count)
                    {
                        mps = vmDM.mMeasurement.ResultMk3.Points[vmDM.SelectedPoint];
                    }
                    else
                    {
                        // Selection indices past the end of Points address IgnorePoints. For
                        // example, with 5 points a SelectedPoint of 6 gives ignoredIndex 1, which
                        // is IgnorePoints[1].
                        int ignoredIndex = vmDM.SelectedPoint - vmDM.mMeasurement.ResultMk3.Points.Count;

                        if (ignoredIndex < vmDM.mMeasurement.ResultMk3.IgnorePoints.Count)
                        {
                            mps = vmDM.mMeasurement.ResultMk3.IgnorePoints[ignoredIndex];
                        }

                    }
                }

                if (mps != null
                    && GlobalItems.BravodexMode != BravodexModes.BravodexInspection)
                {
                    // The flag is true when the point is not yet ignored and false when it is, so
                    // each press flips the point's state. Inspection mode never sends ignore
                    // requests.
                    vmDM._sh.SendIgnorePoint(mps, mps.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.IGNORED);
                }

            }
            else
            {
                // The show-last-leg toggle and result refresh need an existing result. UpdateUI
                // runs either way.
                if (vmDM.mMeasurement.ResultMk3 != null)
                {
                UtilityClass.ToggleShowLastLeg(GlobalItems.BravodexMode);
                vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                }
                UpdateUI();
            }


        }

        /// <summary>
        /// Deletion goes through vmDM._sh. It is only possible while measuring and outside
        /// inspection mode.
        /// </summary>
        void ButtonDeletePoint_Click(object sender, System.EventArgs e)
        {
            if (vmDM.FlagMeasuring)
            {
                if (GlobalItems.BravodexMode != BravodexModes.BravodexInspection)
                {
                    vmDM._sh.SendDeleteLastPoint();

                    // Left at -1 when no measurement or result exists, so the analytics call
                    // receives -1 in that case.
                    int ptCount = -1;
                    if (vmDM.mMeasurement != null
                        && vmDM.mMeasurement.ResultMk3 != null)
                    {
                        ptCount = vmDM.mMeasurement.ResultMk3.Points.Count;
                    }

                    // The count is read right after the delete request is sent and is passed to
                    // analytics as it stands at that moment.
                    BravodexAnalytics.SendTrackDeletePoint(ptCount);
                }
            }
        }

        /// <summary>
        /// Builds the tools dialog anew on every press. Each button is enabled, relabelled or
        /// hidden from the current state, and its click handler captures the state it was built
        /// from.
        /// </summary>
        void ButtonTools_Click(object sender, System.EventArgs e)
        {
            //
            // TOOLS:
            // Pressing the tools button displays a dialog full of tools.
            // The exact tools available depend on the current mode and measuring state.
            //
            var buttonColor = new Android.Graphics.Color(GetColor(Resource.Color.colorBravodexMenu));

            // The click lambdas below capture ad while it is still null. It is assigned at Create
            // before Show, so it is set by the time any button can be pressed and Dismiss can
            // close the dialog.
            AlertDialog ad = null;
            var toolbuilder = new AlertDialog.Builder(this);
            var popupView = this.LayoutInflater.Inflate(Resource.Layout.tools_popup, null);
            Button buttonDeleteLastPoint = popupView.FindViewById<Button>(Resource.Id.button_delete_last_point);
            Button buttonIgnore = popupView.FindViewById<Button>(Resource.Id.button_ignorepoint);
            Button buttonExtrapolate = popupView.FindViewById<Button>(Resource.Id.button_extrapolate);
            Button buttonJoin = popupView.FindViewById<Button>(Resource.Id.button_join);
            Button buttonSquareUp = popupView.FindViewById<Button>(Resource.Id.button_squareup);
            Button buttonWallExtrapolate = popupView.FindViewById<Button>(Resource.Id.buttonWallExtrapolate);

            buttonWallExtrapolate.Visibility = ViewStates.Gone;

            Button buttonSUS = popupView.FindViewById<Button>(Resource.Id.buttonSUS);
            Button buttonAutoIgnore = popupView.FindViewById<Button>(Resource.Id.button_autoignore);
            Button buttonWarnings = popupView.FindViewById<Button>(Resource.Id.button_show_hide_point_warnings);
            Button buttonClearTools = popupView.FindViewById<Button>(Resource.Id.buttonClearTools);
            Button buttonAbout = popupView.FindViewById<Button>(Resource.Id.buttonAbout);

            //
            // DELETE LAST POINT:
            // The most recently added point is deleted
            //
            if (!vmDM.FlagMeasuring)
            {
                buttonDeleteLastPoint.Enabled = false;
            }
            else
            {
                // Enabled buttons get the menu colour. Disabled ones keep the layout's default
                // look.
                buttonDeleteLastPoint.SetTextColor(buttonColor);
                buttonDeleteLastPoint.Click += (s, ea) =>
                {
                    Android.Util.Log.Debug("ADM", "DELETE LAST POINT");

                    vmDM._sh.SendDeleteLastPoint();
                    ad.Dismiss();
                };
            }

            //
            // IGNORE POINT
            // Toggles whether the highlighted point is ignored.
            //
            if (vmDM.SelectedPoint >= 0)
            {
                // Uses the same index scheme as the ignore button on the main screen: past
                // Points.Count the index refers to IgnorePoints. SelectedPoint -1 disables the
                // button here instead of picking the last point.
                BravodexPoint point = null;
                if (vmDM.SelectedPoint < vmDM.mMeasurement.ResultMk3.Points.Count)
                {
                    point = vmDM.mMeasurement.ResultMk3.Points[vmDM.SelectedPoint];
                }
                else
                {
                    int ignoredIndex = vmDM.SelectedPoint - vmDM.mMeasurement.ResultMk3.Points.Count;
                    if (ignoredIndex < vmDM.mMeasurement.ResultMk3.IgnorePoints.Count)
                    {
                        point = vmDM.mMeasurement.ResultMk3.IgnorePoints[ignoredIndex];
                    }
                }

                if (point == null)
                {
                    buttonIgnore.Enabled = false;
                }
                else if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IGNORED)
                {
                    // An already ignored point relabels the button so the same action reads as
                    // un-ignore.
                    buttonIgnore.Text = GetString(Resource.String.unignore_point);
                }

                buttonIgnore.SetTextColor(buttonColor);
                // The point found above is captured now, so a click acts on the point that was
                // selected when the dialog was built.
                buttonIgnore.Click += (s, ea) =>
                {
                    Android.Util.Log.Debug("ADM", "IGNORE POINT");
                    ad.Dismiss();
                    if (vmDM.FlagMeasuring)
                    {
                        // While measuring, the toggle goes through vmDM._sh, as on the main
                        // screen. After measuring, the result toggles the point itself and the
                        // view model is refreshed.
                        vmDM._sh.SendIgnorePoint(point, point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.IGNORED);
                    }
                    else
                    {
                        vmDM.mMeasurement.ResultMk3.ToggleIgnorePoint(point);
                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                    }
                };
            }
            else
            {
                buttonIgnore.Enabled = false;
            }

            //
            // EXTRAPOLATE CORNER
            // Adds a corner extrapolation tool for the selected line.
            // When a point is extrapolated, the text of the Extrapolate button changes to indicate that the extrapolation 
            // could be undone.
            //
            if (GlobalItems.BravodexMode == BravodexModes.HeightMeasure
                    || GlobalItems.BravodexMode == BravodexModes.DistanceMeasure
                    || GlobalItems.BravodexMode == BravodexModes.BravodexInspection)
            {
                // Height, distance and inspection modes never offer corner extrapolation.
                buttonExtrapolate.Enabled = false;
            }
            else if (vmDM.SelectedLine > 1
                    && vmDM.SelectedLine < vmDM.mMeasurement.ResultMk3.Points.Count - 1
                    && !vmDM.FlagMeasuring)
            {
                // selected line is between point A and point B
                BravodexPoint pointA = null;
                BravodexPoint pointB = null;
                // Line L runs from Points[L-1] to Points[L]. With 6 points, L must be 2, 3 or 4 to
                // pass the checks above, so neither end segment of the path qualifies.
                pointA = vmDM.mMeasurement.ResultMk3.Points[vmDM.SelectedLine - 1];
                pointB = vmDM.mMeasurement.ResultMk3.Points[vmDM.SelectedLine];
                
                buttonExtrapolate.SetTextColor(buttonColor);
                buttonExtrapolate.Click += (s, ea) =>
                {
                    Android.Util.Log.Debug("ADM", "EXTRAPOLATE CORNER");
                    ad.Dismiss();
                    // The corner tool is built from the two end points of the selected line and
                    // the result, and is added to the result's tool list.
                    BravodexCornerExtrapolationTool corner = new BravodexCornerExtrapolationTool(pointA, pointB, vmDM.mMeasurement.ResultMk3);
                    vmDM.mMeasurement.ResultMk3.AddTool(corner);

                    vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                    // The selection is cleared after extrapolating, both the index and its display
                    // string.
                    vmDM.SelectedLine = -1;
                    SelectedLineString = "";

                };
            }
            else if (vmDM.SelectedPoint >= 0
                        && vmDM.SelectedPoint < vmDM.mMeasurement.ResultMk3.Points.Count - 1
                        && vmDM.Points[vmDM.SelectedPoint].IsExtrapolated
                        && !vmDM.FlagMeasuring)
            {
                // Taken when no line qualifies but the selected point is marked extrapolated: the
                // button then undoes that extrapolation.
                buttonExtrapolate.Text = GetString(Resource.String.undo_extrapolate);
                buttonExtrapolate.SetTextColor(buttonColor);
                buttonExtrapolate.Click += (s, ea) =>
                {
                    Android.Util.Log.Debug("ADM", "UNDO EXTRAPOLATE CORNER");
                    ad.Dismiss();
                    // Removes the tool that produced the selected point, found by that point's
                    // ToolID, then refreshes and clears the point selection.
                    vmDM.mMeasurement.ResultMk3.RemoveToolWithID(vmDM.mMeasurement.ResultMk3.Points[vmDM.SelectedPoint].ToolID);
                    vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);

                    vmDM.SelectedPoint = -1;
                };
            }
            else
            {
                buttonExtrapolate.Enabled = false;
            }

            //
            // CLOSE LOOP / JOIN ENDS 
            // Merges the first and last points; once joined, the button undoes the join.
            //
            if (vmDM.FlagMeasuring
                    || vmDM.Points == null
                    || vmDM.Points.Count < 3
                    || GlobalItems.BravodexMode == BravodexModes.HeightMeasure
                    || GlobalItems.BravodexMode == BravodexModes.DistanceMeasure)
            {
                // Joining needs a finished measurement with at least 3 points, and is never
                // offered in height or distance mode.
                buttonJoin.Enabled = false;
            }
            else
            {
                buttonJoin.SetTextColor(buttonColor);

                // If a merge tool is already present, the button removes all merge tools.
                // Otherwise it adds one that merges the first and last points.
                if (vmDM.mMeasurement.ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool)))
                {
                    buttonJoin.Text = GetString(Resource.String.undo_join_ends);
                    buttonJoin.Click += (s, ea) =>
                    {
                        Android.Util.Log.Debug("ADM", "Undo JOIN");
                        vmDM.mMeasurement.ResultMk3.RemoveToolsOfType(typeof(BravodexMergePointsTool));
                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                        ad.Dismiss();
                    };
                }
                else
                {
                    buttonJoin.Click += (s, ea) =>
                    {
                        var mpt = new BravodexMergePointsTool(vmDM.mMeasurement.ResultMk3.Points[0],
                                      vmDM.mMeasurement.ResultMk3.Points.Last());

                        vmDM.mMeasurement.ResultMk3.AddTool(mpt);

                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                        ad.Dismiss();
                    };
                }
            }

            //
            // SQUARE UP
            // Adds or removes the square up tool.
            //
            if (GlobalItems.BravodexMode == BravodexModes.BravodexInspection
                    || GlobalItems.BravodexMode == BravodexModes.HeightMeasure
                    || GlobalItems.BravodexMode == BravodexModes.DistanceMeasure)
            {
                buttonSquareUp.Enabled = false;
            }
            else
            {
                buttonSquareUp.SetTextColor(buttonColor);
                // Square up works the same add-or-remove way. A new tool takes its angle from
                // UtilityClass.GetSquareUpAngle() with no argument.
                if (vmDM.mMeasurement.ResultMk3.HasToolOfType(typeof(BravodexSquareUpTool)))
                {
                    buttonSquareUp.Text = GetString(Resource.String.undo_square_up);
                    buttonSquareUp.Click += (s, ea) =>
                    {
                        Android.Util.Log.Debug("ADM", "Undo SquareUp");
                        vmDM.mMeasurement.ResultMk3.RemoveToolsOfType(typeof(BravodexSquareUpTool));
                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                        ad.Dismiss();
                    };
                }
                else
                {
                    buttonSquareUp.Click += (s, ea) =>
                    {
                        Android.Util.Log.Debug("ADM", "SquareUp");
                        // Outside inspection, height and distance modes, a square-up tool can be
                        // added even while measuring, because this block does not check
                        // FlagMeasuring.
                        vmDM.mMeasurement.ResultMk3.AddTool(new BravodexSquareUpTool(UtilityClass.GetSquareUpAngle()));
                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                        ad.Dismiss();
                    };
                }
            }
            
            //
            // WALL EXTRAPOLATION
            //
            if (GlobalItems.BravodexMode == BravodexModes.BravodexInspection
                    || GlobalItems.BravodexMode == BravodexModes.HeightMeasure
                    || GlobalItems.BravodexMode == BravodexModes.DistanceMeasure)
            {
                buttonWallExtrapolate.Enabled = false;
            }
            else
            {
                buttonWallExtrapolate.SetTextColor(buttonColor);
                if (vmDM.mMeasurement.ResultMk3.HasToolOfType(typeof(BravodexWallExtrapolationTool)))
                {
                    buttonWallExtrapolate.Text = GetString(Resource.String.undo_WE);
                    buttonWallExtrapolate.Click += (s, ea) =>
                    {
                        vmDM.mMeasurement.ResultMk3.RemoveToolsOfType(typeof(BravodexWallExtrapolationTool));
                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                        ad.Dismiss();
                    };
                }
                else
                {
                    buttonWallExtrapolate.Click += (s, ea) =>
                    {
                        vmDM.mMeasurement.ResultMk3.AddTool(new BravodexWallExtrapolationTool(5.0, 0.05d));
                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                        ad.Dismiss();
                    };
                }
            }
           
            //
            // Button to set the square up angle
            //
            double? suAngle = null;
            if (vmDM.mMeasurement != null
                    && vmDM.mMeasurement.ResultMk3 != null)
            {
                // Reads the angle currently used by the result. It may be null, and null hides the
                // strength button below.
                suAngle = vmDM.mMeasurement.ResultMk3.GetSquareUpAngle();
                // Strength 0, 1 and 2 map to max, medium and min labels. Any other value shows
                // "???".
                int strength = UtilityClass.GetSquareUpStrengthFromAngle(suAngle);
                string strnStr = GetString(Resource.String.menu_su_strn) + ": ";
                switch (strength)
                {
                    case 0: strnStr += GetString(Resource.String.menu_su_strn_max); break;
                    case 1: strnStr += GetString(Resource.String.menu_su_strn_med); break;
                    case 2: strnStr += GetString(Resource.String.menu_su_strn_min); break;
                    default: strnStr += "???"; break;
                }
                buttonSUS.Text = strnStr;

                // The label is built before this check, but a null angle hides the button, so no
                // strength is offered without a square-up angle.
                if (suAngle == null)
                {
                    buttonSUS.Visibility = ViewStates.Gone;
                }
                else
                {
                    buttonSUS.SetTextColor(buttonColor);
                    buttonSUS.Click += (s, ea) =>
                    {
                        ad.Dismiss();

                        // The current strength is passed on so the submenu can mark the active
                        // option.
                        ShowSUSPopup(strength);
                    };
                }
            }

            //
            // AUTO IGNORE POINT TOGGLE
            // This menu item turns the auto ignore functionality on and off.
            //
            if (vmDM.FlagMeasuring || vmDM.mMeasurement.ResultMk3 == null)
            {
                buttonAutoIgnore.Enabled = false;
            }
            else
            {
                buttonAutoIgnore.SetTextColor(buttonColor);
                // When points have already been auto-ignored, the button undoes that. The
                // auto-ignore flag is turned off before CalculatePoints, so the recalculation runs
                // without it.
                if (vmDM.mMeasurement.ResultMk3.FlagAutoIgnoredPoints)
                {
                    buttonAutoIgnore.SetText(Resource.String.unauto_ignore);
                    buttonAutoIgnore.Click += (s, ea) =>
                    {
                        vmDM.mMeasurement.ResultMk3.ResetAutoIgnore();
                        vmDM.mMeasurement.ResultMk3.FlagAutoIgnore = false;
                        vmDM.mMeasurement.ResultMk3.CalculatePoints();
                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                        vmDM.mMeasurement.ClearSavedStatus();
                        ad.Dismiss();
                    };
                }
                else
                {
                    buttonAutoIgnore.SetText(Resource.String.auto_ignore);
                    buttonAutoIgnore.Click += (s, ea) =>
                    {
                        // Turns auto-ignore on through the view model's update call, using its
                        // extra arguments. Both branches then clear the saved status of the
                        // measurement.
                        vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3, false, true);
                        vmDM.mMeasurement.ClearSavedStatus();
                        ad.Dismiss();
                    };
                } 
            }


            //
            // CLEAR TOOLS & IGNORED POINTS MENU BUTTON
            //
            if (vmDM.FlagMeasuring)
            {
                buttonClearTools.Enabled = false;
            }
            else
            {
                buttonClearTools.SetTextColor(buttonColor);
                buttonClearTools.Click += (s, ea) =>
                {
                    // After clearing tools and ignored points, taper and free 3D modes get a new
                    // snap tool, so those modes keep it after a clear.
                    vmDM.mMeasurement.ResultMk3.ResetToolsAndIgnore();

                    if (GlobalItems.BravodexMode == BravodexModes.TaperMeasure
                            || GlobalItems.BravodexMode == BravodexModes.Free3D)
                    {
                        vmDM.mMeasurement.ResultMk3.AddTool(new BravodexSnapXYTool());
                    }

                    vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);

                    ad.Dismiss();
                };
            }

            //
            // SHOW & HIDE POINT WARNINGS MENU BUTTON
            // This menu item shows/hides point warnings in the sketch.
            //
            if (vmDM.FlagMeasuring || vmDM.mMeasurement == null || vmDM.mMeasurement.Warnings == null || vmDM.mMeasurement.Warnings.Count == 0)
            {
                buttonWarnings.Visibility = ViewStates.Gone;
            }
            else
            {
                buttonWarnings.SetTextColor(buttonColor);

                // The layout's default label is used while warnings are shown. When they are
                // hidden, the button offers to show them.
                if (!vmDM.FlagShowWarnings)
                {
                    buttonWarnings.SetText(Resource.String.menu_warnings_show);
                }
                buttonWarnings.Click += (s, ea) =>
                {
                    // Flips whether warnings are drawn in the sketch. The canvas is then
                    // invalidated so the change is redrawn.
                    vmDM.FlagShowWarnings = !vmDM.FlagShowWarnings;

                    // The banner depends on FlagWarnings, which is a different flag from the
                    // FlagShowWarnings just toggled.
                    bool showWarningBanner = !vmDM.FlagWarnings;
                    UpdateWarningBanner(showWarningBanner);

                    skiaCanvas.Invalidate();
                    ad.Dismiss();
                };

            }

            //
            // ABOUT BUTTON
            //
            buttonAbout.SetTextColor(buttonColor);
            buttonAbout.Click += (s, ea) =>
            {
                // Opens the link stored in string resources and closes the dialog.
                string url = this.GetString(Resource.String.url_tooltip);
                UtilityClass.OpenURL(this, url);
                ad.Dismiss();
            };


            //
            // Setup portions of dialog box based on measuring state
            //
            if (vmDM.FlagMeasuring)
            {
                // While measuring, only point editing remains, so the post-measurement tools and
                // About are hidden. Otherwise delete-last-point is hidden instead. These settings
                // override the visibility chosen above.
                buttonJoin.Visibility = ViewStates.Gone;
                buttonSquareUp.Visibility = ViewStates.Gone;
                buttonWallExtrapolate.Visibility = ViewStates.Gone;
                buttonAutoIgnore.Visibility = ViewStates.Gone;
                buttonClearTools.Visibility = ViewStates.Gone;
                buttonAbout.Visibility = ViewStates.Gone;
            }
            else
            {
                buttonDeleteLastPoint.Visibility = ViewStates.Gone;
            }

            // Build and show the popup

            ToolsPopupDisplaying = true;
            // The dialog is created here, after every handler is wired, which also assigns the ad
            // the lambdas close over.
            toolbuilder.SetView(popupView);
            ad = toolbuilder.Create();
            ad.Show();
        }

        /// <summary>
        /// Shows the square-up strength submenu. currentSUS uses the same 0 to 2 scale as
        /// GetSquareUpStrengthFromAngle.
        /// </summary>
        private void ShowSUSPopup(int currentSUS)
        {
            var buttonColor = new Android.Graphics.Color(GetColor(Resource.Color.colorBravodexMenu));

            AlertDialog ad = null;
            var toolbuilder = new AlertDialog.Builder(this);
            var popupView = this.LayoutInflater.Inflate(Resource.Layout.tools_popup_susmenu, null);
            Button buttonSUSmax = popupView.FindViewById<Button>(Resource.Id.buttonSUSmax);
            Button buttonSUSmed = popupView.FindViewById<Button>(Resource.Id.buttonSUSmed);
            Button buttonSUSmin = popupView.FindViewById<Button>(Resource.Id.buttonSUSmin);

            // A bullet marks the strength currently in use. Values outside 0 to 2 mark nothing.
            switch (currentSUS)
            {
                case 0: buttonSUSmax.Text = buttonSUSmax.Text + " •"; break;
                case 1: buttonSUSmed.Text = buttonSUSmed.Text + " •"; break;
                case 2: buttonSUSmin.Text = buttonSUSmin.Text + " •"; break;
            }

            // button set SUS: MAX
            buttonSUSmax.Click += (s, e) =>
            {
                // Each option sets the result's square-up angle to the angle for its level (0 max,
                // 1 medium, 2 min), refreshes the view model and clears the saved status.
                vmDM.mMeasurement.ResultMk3.UpdateSquareUpToAngle(UtilityClass.GetSquareUpAngle(0));
                vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                vmDM.mMeasurement.ClearSavedStatus();

                ad.Dismiss();
            };

            buttonSUSmed.Click += (s, e) =>
            {
                vmDM.mMeasurement.ResultMk3.UpdateSquareUpToAngle(UtilityClass.GetSquareUpAngle(1));
                vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                vmDM.mMeasurement.ClearSavedStatus();

                ad.Dismiss();
            };

            buttonSUSmin.Click += (s, e) =>
            {
                vmDM.mMeasurement.ResultMk3.UpdateSquareUpToAngle(UtilityClass.GetSquareUpAngle(2));
                vmDM.Mk3ResultUpdate(vmDM.mMeasurement.ResultMk3);
                vmDM.mMeasurement.ClearSavedStatus();

                ad.Dismiss();
            };

            // Build and show the popup
            toolbuilder.SetView(popupView);
            ad = toolbuilder.Create();
            ad.Show();

        }

        /// <summary>
        /// Free-3D Button Behaviour
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonFree3D_Click(object sender, System.EventArgs e)
        {
            // In taper mode free 3D is not applied and the button colours stay as they are, but
            // the selection is still cleared below.
            if (GlobalItems.BravodexMode != BravodexModes.TaperMeasure)
            {
                vmDM.SetProjectionMode(BravodexProjection2D.ProjectionModeEnum.Projection3D);
                buttonFree3D.SetBackgroundColor(vmDM.colorGreen);
                buttonBestFit.SetBackgroundColor(vmDM.colorBravodex);
                buttonPlanView.SetBackgroundColor(vmDM.colorBravodex);
            }

            // Each projection button resets the selection to -1, so the tools dialog then disables
            // the buttons that depend on a selected line or point.
            vmDM.SelectedLine = -1;
            vmDM.SelectedPoint = -1;
        }

        /// <summary>
        /// Best Fit Button Behaviour
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonBestFit_Click(object sender, System.EventArgs e)
        {
            vmDM.SetProjectionMode(BravodexProjection2D.ProjectionModeEnum.Projection2DBestFit);
            buttonFree3D.SetBackgroundColor(vmDM.colorBravodex);
            buttonBestFit.SetBackgroundColor(vmDM.colorGreen);
            buttonPlanView.SetBackgroundColor(vmDM.colorBravodex);

            // Taper mode keeps the polygon mode in step with the projection: best fit uses 0 and
            // plan view uses 1.
            if (GlobalItems.BravodexMode == BravodexModes.TaperMeasure)
            {
                // set the polygon mode the same as the best fit
                GlobalItems.S.PolygonMode = 0;
            }

            vmDM.SelectedLine = -1;
            vmDM.SelectedPoint = -1;
        }

        /// <summary>
        /// Plan View Button Behaviour
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonPlanView_Click(object sender, System.EventArgs e)
        {
            // The active projection button turns green and the other two get the standard colour,
            // the same scheme as the other projection buttons.
            vmDM.SetProjectionMode(BravodexProjection2D.ProjectionModeEnum.Projection2DRegular);
            buttonFree3D.SetBackgroundColor(vmDM.colorBravodex);
            buttonBestFit.SetBackgroundColor(vmDM.colorBravodex);
            buttonPlanView.SetBackgroundColor(vmDM.colorGreen);

            if (GlobalItems.BravodexMode == BravodexModes.TaperMeasure)
            {
                // set the polygon mode the same as the plan view
                GlobalItems.S.PolygonMode = 1;
            }

            vmDM.SelectedLine = -1;
            vmDM.SelectedPoint = -1;
        }

        /// <summary>
        /// Minimap button, only active when no measurement is in progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonMMO_Click(object sender, System.EventArgs e)
        {
            if (!vmDM.FlagMeasuring)
            {
                // keepVMDM is set before leaving this screen for the minimap, as it is before
                // opening warning details.
                keepVMDM = true;
                UtilityClass.StartMMO(this, GlobalItems.BravodexMode);
            }
        }

        /// <summary>
        /// Warning banner Button clicked.  Only activate when we've just measured and have a warning to hilite
        /// We open the detail view with the first warning.
        /// At the moment, we ignore CALIBRATION warnings....but NOT when there's more than one warning!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonWarnings_Click(object sender, System.EventArgs e)
        {
            Android.Util.Log.Debug("ADM", "ButtonWarnings_Click");

            try
            {
                // With more than one consolidated warning the detail view always opens. With
                // exactly one, it opens only if the warning at WarningIdx is not a calibration
                // warning.
                if (!vmDM.FlagMeasuring && vmDM.mMeasurement.ConsolidatedWarnings.Count > 0)
                {
                    if (vmDM.mMeasurement.ConsolidatedWarnings.Count > 1
                        || vmDM.mMeasurement.ConsolidatedWarnings[vmDM.mMeasurement.WarningIdx].WarningType != BravodexWarning.BravodexWarningType.CALIBRATION)
                    {
                        // The warnings and starting index are handed over through GlobalItems
                        // before the detail activity starts. Any exception in this path is caught
                        // and the click has no effect.
                        keepVMDM = true;
                        GlobalItems.Warnings = vmDM.mMeasurement.ConsolidatedWarnings;
                        GlobalItems.WarningIndex = vmDM.mMeasurement.WarningIdx;

                        // Launch the warning detail view
                        StartActivity(typeof(ActivityWarningDetail));
                    }
                }
            }
            catch (Exception) { }
        }

        void ButtonSave_Click(object sender, EventArgs e)
        {
            SaveMeasurement();
        }

        /// <summary>
        /// Does nothing without a measurement and result. Otherwise it wraps the measurement in a
        /// SavedMeasurementFull and passes it on to be stored.
        /// </summary>
        void SaveMeasurement()
        {
            if (vmDM.mMeasurement != null && vmDM.mMeasurement.ResultMk3 != null)
            {
                // ValueString comes from GetText. Its second argument is false in 3D projection
                // and true in both 2D projections.
                SavedMeasurementFull m = new SavedMeasurementFull
                {
                    DateTime = vmDM.mMeasurement.DateTime,
                    Mode = vmDM.mMeasurement.Mode.ToString(), // -> Enum
                    Warnings = vmDM.mMeasurement.FlagWarning, // -> bool
                    ValueString = vmDM.mMeasurement.GetText(false, (vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.Projection3D)? false : true).ToString(),
                    Data = vmDM.mMeasurement.Export()
                };

                // The built record and the live measurement are both passed in, with false as the
                // third argument.
                ActivitySavedMeasurements.SaveEditMeasurement(this, m, false, vmDM.mMeasurement);
            }
        }

        /// <summary>
        /// Returns true at once when the permission list is empty. Otherwise it requests the listed
        /// permissions, directly or after a rationale dialog, and returns false.
        /// </summary>
        private bool CheckAndGetPermissions()
        {
            List<string> permissions = new List<string>();

            // INTERNET is normal permission and doesn't require explicit request

            if (permissions.Count == 0)
                return true;

            // A rationale dialog is shown if the system asks for one for any of the three
            // permissions. Its OK button makes the same request as the direct path, and Cancel
            // does nothing.
            if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation) ||
                ShouldShowRequestPermissionRationale(Android.Manifest.Permission.BluetoothAdmin) ||
                ShouldShowRequestPermissionRationale(Android.Manifest.Permission.Internet)
                )
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetMessage(Resource.String.request_perms_text);
                builder.SetNegativeButton(Resource.String.request_perms_cancel, (s, e) =>
                { });
                builder.SetPositiveButton(Resource.String.request_perms_OK, (s, e) =>
                {
                    RequestPermissions(permissions.ToArray(), 0);
                });

                builder.Create().Show();
            }
            else
                RequestPermissions(permissions.ToArray(), 0);

            return false;
        }

        /// <summary>
        /// permissions and grantResults are parallel arrays, so index i pairs each permission with
        /// its result.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length; i++)
            {
                // GPS starts only when fine location is granted. Other permissions and denials are
                // ignored here.
                if (permissions[i] == Android.Manifest.Permission.AccessFineLocation && grantResults[i] == Android.Content.PM.Permission.Granted)
                {
                    GlobalItems.mLH.StartGPS(this);
                }
            }
        }
        #endregion
    }
}
