/*
 * Handles the export, warning banner and result display of the measurement drawing screen. The
 * export button checks permissions and the "3d_points" feature, then builds a dialog of format
 * radio buttons. Each button cancels the dialog held in m_HelpDialog, runs one export and records
 * analytics; the CAD formats set keepVMDM first, while PNG and PDF leave that to ExportPNG and
 * ExportPDF. The view model's UpdateResult and UpdateUI events are moved onto the UI thread.
 * UpdateResult then redraws the warning banner and fills three label/value rows according to the
 * measurement mode, and UpdateUI_Setup toggles buttons by measuring state and mode. The arrow
 * buttons and UpdateWarningBanner share the measurement's WarningIdx, and UpdateWarningBanner
 * resets it whenever it is out of range.
 */
using System.Linq;
using System.Text;
using System.IO;
using System;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.App;
using BravaFen;
using Android.Content.PM;
using Android.Views;
using Google.Android.Material.Snackbar;
using Android.Content;
using Bravodex.Model;
using SkiaSharp.Views.Android;
using SkiaSharp;
using Bravodex.Classes;
using ZalleVik;
using static ZalleVik.Units;
using Bravodex.Views;
using Android.Locations;
using Android.Graphics;
using Android.Text;
using Android.Views.InputMethods;
using Android.Hardware;
using Android.Content.Res;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Transitions;
using Microsoft.AppCenter.Analytics;
using Android.Bluetooth;

namespace Bravodex.Activities
{
    public partial class ActivityDrawMeasurement : AppCompatActivity
    {
        /// <summary>
        /// A new dialog is built on every click, and its reference is kept in m_HelpDialog so that
        /// each format's click handler can close it before exporting.
        /// </summary>
        private void ButtonExport_Click(object sender, EventArgs e)
        {
            // ask for permissions
            if (!CheckAndGetPermissions())
            {
                // When the permission check returns false, the method leaves without showing any
                // export options.
                return;
            }

            // check feature
            string feature = "3d_points";
            // Every format in the dialog, PNG and PDF included, sits behind this single feature
            // key, so a failed test shows the subscription dialog instead of the options.
            if (!GlobalItems.TestBravodexFeature(feature))
            {
                ShowModeRequiresSubscriptionDialog(feature);
                return;
            }


            // Stays false for any mode other than the three listed, such as the circle modes. The
            // click delegates below capture this value, so they use the settings as they were when
            // the dialog opened. ExportCAD receives its negation.
            bool closePathEnds = false;
            if(GlobalItems.BravodexMode == BravodexModes.XYZGPSPoints)
            {
                closePathEnds = GlobalItems.S.Flag3DPointsClosePathEnds;
            }
            else if(GlobalItems.BravodexMode == BravodexModes.PolygonMap)
            {
                closePathEnds = GlobalItems.S.FlagPolygonClosePathEnds;
            }
            else if (GlobalItems.BravodexMode == BravodexModes.XYZGPSTrajectory)
            {
                closePathEnds = GlobalItems.S.Flag3DTrajClosePathEnds;
            }

            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);

            // The layout is inflated without a parent, and the dialog builder then takes it over
            // as its content view.
            View view = LayoutInflater.Inflate(Resource.Layout.dialog_export_options, null);
            builder.SetView(view);

            TextView titleView = view.FindViewById<TextView>(Resource.Id.title);
            titleView.Text = GetString(Resource.String.export_options);

            // dxf 2d
            RadioButton rb2DXF = view.FindViewById<RadioButton>(Resource.Id.rb_fileFormatDXF2D);
            // The 2D DXF choice is removed for polygon and both circle modes, and only the other
            // modes get a click handler for it.
            if (GlobalItems.BravodexMode == BravodexModes.PolygonMap || GlobalItems.BravodexMode == BravodexModes.CircleCenter || GlobalItems.BravodexMode == BravodexModes.CircleFit)
            {
                rb2DXF.Visibility = ViewStates.Gone;
            }
            else
            {
                rb2DXF.Checked = false;
                rb2DXF.Text = GetString(Resource.String.dxf_export);
                rb2DXF.Click += delegate (object s, EventArgs e1)
                    {
                        // Every format handler first cancels and clears the dialog. m_HelpDialog
                        // is assigned just before Show, so it is already set when any radio button
                        // can be clicked.
                        m_HelpDialog.Cancel();
                        m_HelpDialog = null;

                        // Set before the export starts, as each CAD and CSV handler does.
                        keepVMDM = true;

                        // The integer argument picks the ExportCAD output: 1 here, 2 or 5 for the
                        // 3D choice and 3 for CSV.
                        vmDM.mMeasurement.ExportCAD(this, 1, !closePathEnds, vmDM.mMeasurement.Name, true);                 

                        Bravodex.Classes.BravodexAnalytics.TrackExport(vmDM.mMeasurement.Mode, "DXF", vmDM.mProjMode.ToString(), vmDM.Points.Count, GlobalItems.Unit_LinearExport.Id, vmDM.mMeasurement.GetToolStatus());
                    };
            }
            

            // 3dxf
            RadioButton rb3DXF = view.FindViewById<RadioButton>(Resource.Id.rb_fileFormatDXF3D);
            rb3DXF.Checked = false;
            rb3DXF.Text = GetString(Resource.String.dxf_3d_export);
            // The 3D DXF choice appears in every mode. Circle modes pass output code 5 instead of
            // 2.
            rb3DXF.Click += delegate (object o, EventArgs ea)
                {
                    m_HelpDialog.Cancel();
                    m_HelpDialog = null;
                    keepVMDM = true;

                    if (GlobalItems.BravodexMode == BravodexModes.CircleCenter || GlobalItems.BravodexMode == BravodexModes.CircleFit)
                    {
                        vmDM.mMeasurement.ExportCAD(this, 5, !closePathEnds, vmDM.mMeasurement.Name, true);
                    }
                    else
                    {
                        vmDM.mMeasurement.ExportCAD(this, 2, !closePathEnds, vmDM.mMeasurement.Name, true);
                    }

                    Bravodex.Classes.BravodexAnalytics.TrackExport(vmDM.mMeasurement.Mode, "DXF2D", vmDM.mProjMode.ToString(), vmDM.Points.Count, GlobalItems.Unit_LinearExport.Id, vmDM.mMeasurement.GetToolStatus());
                };

            // csv
            RadioButton rbCSV = view.FindViewById<RadioButton>(Resource.Id.rb_fileFormatCSV);
            // CSV is removed for the two circle modes, the same modes in which the 3D DXF handler
            // switches codes.
            if (GlobalItems.BravodexMode == BravodexModes.CircleCenter || GlobalItems.BravodexMode == BravodexModes.CircleFit)
            {
                rbCSV.Visibility = ViewStates.Gone;
            }
            else
            {
                rbCSV.Checked = false;
                rbCSV.Text = GetString(Resource.String.csv_export);
                rbCSV.Click += delegate (object o, EventArgs ea)
                    {
                        m_HelpDialog.Cancel();
                        m_HelpDialog = null;
                        keepVMDM = true;

                        vmDM.mMeasurement.ExportCAD(this, 3, !closePathEnds, vmDM.mMeasurement.Name, true);

                        Bravodex.Classes.BravodexAnalytics.TrackExport(vmDM.mMeasurement.Mode, "CSV", vmDM.mProjMode.ToString(), vmDM.Points.Count, GlobalItems.Unit_LinearExport.Id, vmDM.mMeasurement.GetToolStatus());
                    };
            }
            

            // png
            RadioButton rbPNG = view.FindViewById<RadioButton>(Resource.Id.rb_fileFormatPNG);
            rbPNG.Checked = false;
            rbPNG.Text = GetString(Resource.String.png_export);
            // PNG does not set keepVMDM here. ExportPNG sets it only after the image has been
            // written.
            rbPNG.Click += delegate(object sPNGFile, EventArgs ePNGFile)
                {
                    m_HelpDialog.Cancel();
                    m_HelpDialog = null;
                    ExportPNG();                

                    Bravodex.Classes.BravodexAnalytics.TrackExport(vmDM.mMeasurement.Mode, "PNG", vmDM.mProjMode.ToString(), vmDM.Points.Count, GlobalItems.Unit_LinearExport.Id, vmDM.mMeasurement.GetToolStatus());
                };

            // pdf
            RadioButton rbPDF = view.FindViewById<RadioButton>(Resource.Id.rb_fileFormatPDF);
            rbPDF.Checked = false;
            rbPDF.Text = GetString(Resource.String.pdf_export);
            // Made visible explicitly, unlike the other choices, whose visibility is left as
            // inflated unless the mode hides them.
            rbPDF.Visibility = ViewStates.Visible;
            rbPDF.Click += delegate (object sPDFFile, EventArgs ePDFFile)
            {
                m_HelpDialog.Cancel();
                m_HelpDialog = null;

                ExportPDF();

                Bravodex.Classes.BravodexAnalytics.TrackExport(vmDM.mMeasurement.Mode, "PDF", vmDM.mProjMode.ToString(), vmDM.Points.Count, GlobalItems.Unit_LinearExport.Id, vmDM.mMeasurement.GetToolStatus());
            };

            // The handler is empty because the dialog's negative button already dismisses it, and
            // no other state needs undoing.
            builder.SetNegativeButton(Resource.String.label_cancel, (s, ea) => { });

            // Stored before Show so that the click delegates above find a dialog to cancel.
            m_HelpDialog = builder.Create();
            m_HelpDialog.Show();
        }

        /// <summary>
        /// The file name defaults to the localized mode name plus ".png". When the measurement has
        /// a name, its sanitized form replaces the default, unless sanitizing leaves nothing. The
        /// share subject takes the raw name in both cases, so a name that sanitizes to empty still
        /// sets the subject but keeps the mode-based file name.
        /// </summary>
        private void ExportPNG()
        {
            string filename = UtilityClass.GetLocalizedMode(GlobalItems.BravodexMode) + ".png";
            string subject = "Bravodex " + UtilityClass.GetLocalizedMode(GlobalItems.BravodexMode);
            if(!string.IsNullOrEmpty(vmDM.mMeasurement.Name))
            {
                string fn = UtilityClass.RemoveIllegalsInFilename(vmDM.mMeasurement.Name);
                if (!string.IsNullOrEmpty(fn))
                {
                    filename = fn + ".png";
                }

                subject = vmDM.mMeasurement.Name;
            }

            // An empty or null path means rendering failed. The snackbar reports it and the method
            // returns before FilenameExport3D or keepVMDM are touched.
            string sPNGFile = SkiaCanvas_PaintBitmap(filename);
            if(string.IsNullOrEmpty(sPNGFile))
            {
                Snackbar s = Snackbar.Make(skiaCanvas, "PNG Share/Export FAILED", Snackbar.LengthLong);
                s.Show();
                return;
            }

            // The output path is recorded globally before the share call hands it on.
            GlobalItems.FilenameExport3D = sPNGFile;

            keepVMDM = true;
            Bravodex.Classes.UtilityClass.SharePNG(this, sPNGFile, subject);
        }

        /// <summary>
        /// Derives the file name and subject the same way as ExportPNG. The subject also goes to
        /// the PDF renderer, not only to the share call.
        /// </summary>
        private void ExportPDF()
        {
            string filename = UtilityClass.GetLocalizedMode(GlobalItems.BravodexMode) + ".pdf";
            string subject = "Bravodex " + UtilityClass.GetLocalizedMode(GlobalItems.BravodexMode);
            if (!string.IsNullOrEmpty(vmDM.mMeasurement.Name))
            {
                string fn = UtilityClass.RemoveIllegalsInFilename(vmDM.mMeasurement.Name);
                if (!string.IsNullOrEmpty(fn))
                {
                    filename = fn + ".pdf";
                }

                subject = vmDM.mMeasurement.Name;
            }

            string sPDFFile = SkiaCanvas_PaintPDF(filename, subject);
            // On failure, as with PNG, nothing global is changed and no share is started.
            if (string.IsNullOrEmpty(sPDFFile))
            {
                Snackbar s = Snackbar.Make(skiaCanvas, "PDF Share/Export FAILED", Snackbar.LengthLong);
                s.Show();

                return;
            }

            GlobalItems.FilenameExport3D = sPDFFile;

            keepVMDM = true;
            Bravodex.Classes.UtilityClass.SharePDF(this, sPDFFile, subject);
        }

        /// <summary>
        /// The return target must be set before the saved-measurements activity starts, and
        /// keepVMDM is set so this screen's view model stays in place while away.
        /// </summary>
        private void ButtonSavedMeasurements_Click(object sender, EventArgs e)
        {
            GlobalItems.eSavedMeasurementReturnTo = GlobalItems.MeasureUsingReturnTo.DrawMeasurement;
            this.keepVMDM = true;
            this.StartActivity(typeof(ActivitySavedMeasurements));
        }

        /// <summary>
        /// Clears the global view model reference before finishing, which is the opposite of the
        /// export and saved-measurement paths that set keepVMDM.
        /// </summary>
        private void _buttonModeBack_Click(object sender, EventArgs e)
        {
            GlobalItems.vmDM = null;
            this.Finish();
        }

        // this is the center of all updating ...
        private void VmDM_UpdateResult(object sender, Measurement e)
        {
            // The event can be raised from a thread other than the UI thread, so all view changes
            // go through RunOnUiThread.
            this.RunOnUiThread(() =>
            {
                this.UpdateResult(e);
            });
        }

        /// <summary>
        /// Moves forward but stops at the last warning. With three warnings the index goes 0, 1, 2
        /// and then stays at 2. The banner is redrawn either way.
        /// </summary>
        private void ButtonWarningRight_Click(object sender, EventArgs e)
        {
            Android.Util.Log.Debug("ADM", "ButtonWarningRight_Click");
            if (vmDM.mMeasurement.WarningIdx < vmDM.mMeasurement.ConsolidatedWarnings.Count - 1)
            {
                vmDM.mMeasurement.WarningIdx++;
            }
            UpdateWarningBanner(false);
        }

        private void ButtonWarningLeft_Click(object sender, EventArgs e)
        {
            Android.Util.Log.Debug("ADM", "ButtonWarningLeft_Click");
            // Moves back but stops at the first warning. The lower bound matches the left-arrow
            // visibility rule in UpdateWarningBanner.
            if (vmDM.mMeasurement.WarningIdx > 0)
            {
                vmDM.mMeasurement.WarningIdx--;
            }
            UpdateWarningBanner(false);
        }


        /// <summary>
        /// Whatever the caller passes, hidden is forced to false, so the banner is always shown and
        /// every later !hidden branch runs. guideState 1 takes the guide branch. guideState -1
        /// first shows both arrows, then the general block below sets them again from WarningIdx,
        /// because -1 is not 1.
        /// </summary>
        private void UpdateWarningBanner(bool hidden, int guideState = 0)
        {
            // manual hide
            hidden = false;
            
            rlWarnings.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;

            // protection 
            if (vmDM.mMeasurement.WarningIdx >= vmDM.mMeasurement.ConsolidatedWarnings.Count)
            {
                vmDM.mMeasurement.WarningIdx = 0;
            }

            // doublecheck and simulate mating guide
            if (guideState == 1)
            {
                buttonWarningLeft.Visibility = ViewStates.Invisible;
                buttonWarningRight.Visibility = ViewStates.Invisible;
                buttonWarningDetail.Visibility = ViewStates.Visible;
                if (vmDM.FlagWarnings)
                {
                    tvWarningBottom.Text = UtilityClass.GetWarningShortMessage(vmDM.CurrentWarning, true);
                    switch (vmDM.CurrentWarning.Level)
                    {
                        case BravodexWarning.WarningLevel.Info:
                        case BravodexWarning.WarningLevel.Severe:
                            rlWarnings.SetBackgroundResource(Resource.Drawable.roundrect_bravodex_green);
                            break;
                        case BravodexWarning.WarningLevel.Warning:
                            rlWarnings.SetBackgroundResource(Resource.Drawable.roundrect_bravodex_yelloworange);
                            break;
                    }
                }
                else
                {
                    rlWarnings.SetBackgroundResource(Resource.Drawable.roundrect_bravodex_yelloworange);
                    tvWarningBottom.Text = UtilityClass.BuildSummaryStringDemo();
                }                
            }
            else if (guideState == -1) // short cut for portrait mode
            {
                buttonWarningLeft.Visibility = ViewStates.Visible;
                buttonWarningRight.Visibility = ViewStates.Visible;
            }

            // Arrow visibility mirrors the limits in the two click handlers: left is shown only
            // above index 0, and right only below Count - 1.
            if (!hidden && guideState != 1)
            {
                // set buttons
                if (vmDM.mMeasurement.WarningIdx > 0)
                {
                    buttonWarningLeft.Visibility = ViewStates.Visible;
                }
                else
                {
                    buttonWarningLeft.Visibility = ViewStates.Invisible;
                }

                if (vmDM.mMeasurement.WarningIdx < vmDM.mMeasurement.ConsolidatedWarnings.Count - 1)
                {
                    buttonWarningRight.Visibility = ViewStates.Visible;
                }
                else
                {
                    buttonWarningRight.Visibility = ViewStates.Invisible;
                }

                // set detail button
                buttonWarningDetail.Visibility = vmDM.FlagMeasuring ? ViewStates.Gone : ViewStates.Visible;

                // build strings
                bool nextPointSelected = false;
                // Green is the default, so the banner stays green when there is a result and no
                // consolidated warnings, and when the warning list is empty.
                int bsrr_id = Resource.Drawable.roundrect_bravodex_green;
                string resultString = UtilityClass.BuildHeaderString(vmDM.mMeasurement);
                // With a result and no view-model warnings, the header text sits on the bottom
                // line and the top line is blank. In every other case the header moves to the top
                // line, and the bottom line shows the current warning or nothing.
                if (vmDM.mMeasurement.ResultMk3 != null && vmDM.ConsolidatedWarnings.Count == 0)
                {
                    tvWarningBottom.Text = resultString;
                    tvWarningTop.Text = string.Empty;
                }
                else
                {
                    // protection
                    if (vmDM.ConsolidatedWarnings.Count > 0)
                    {
                        tvWarningBottom.Text = UtilityClass.GetWarningShortMessage(vmDM.CurrentWarning, true);

                        // check for selected point when desired
                        if (vmDM.mMeasurement.ConsolidatedWarnings[vmDM.mMeasurement.WarningIdx].WarningType == BravodexWarning.BravodexWarningType.GroundAccuracy)
                        {
                            if (vmDM.SelectedPoint > -1 && vmDM.SelectedPoint < vmDM.Points.Count && !vmDM.Points[vmDM.SelectedPoint].HasWarnings)
                            {
                                nextPointSelected = true;
                            }

                            if (vmDM.SelectedLine > 0 && vmDM.SelectedLine < vmDM.Points.Count && !vmDM.Points[vmDM.SelectedLine].HasWarnings)
                            {
                                nextPointSelected = true;
                            }
                        }

                        // The level maps to a background drawable. Info and Severe share the green
                        // pair, and Warning uses the yellow-orange pair, each in plain or nudge
                        // form.
                        switch (vmDM.CurrentWarning.Level)
                        {
                            case BravodexWarning.WarningLevel.Info:
                            case BravodexWarning.WarningLevel.Severe:
                                bsrr_id = nextPointSelected ? Resource.Drawable.roundrect_bravodex_green_nudge : Resource.Drawable.roundrect_bravodex_green;
                                break;
                            case BravodexWarning.WarningLevel.Warning:
                                bsrr_id = nextPointSelected ? Resource.Drawable.roundrect_bravodex_yelloworange_nudge : Resource.Drawable.roundrect_bravodex_yelloworange;
                                break;
                        }
                    }
                    else
                    {
                        tvWarningBottom.Text = string.Empty;
                    }

                    tvWarningTop.Text = resultString;
                }
                rlWarnings.SetBackgroundResource(bsrr_id);
            }

            // Because hidden is forced false above, the canvas is always invalidated after a
            // banner update.
            if (!hidden)
            {
                skiaCanvas.Invalidate();
            }
        }

        /// <summary>
        /// Fills up to three rows. Row 0 holds the main value. Row 1 holds the polygon area and is
        /// used only outside the circle modes. Row 2 holds circle confidence or the error
        /// percentage. Each branch sets the visibility of rows 1 and 2 explicitly, so no state is
        /// left over from a previous mode.
        /// </summary>
        private void UpdateResult(Measurement m)
        {
            // update warnings
            bool hidden = !vmDM.FlagWarnings;

            UpdateWarningBanner(hidden);

            // get settings
            bool flag_AutoCloseLoop = UtilityClass.GetAutoJoin(m.Mode);
            bool flag_ShowLastLeg = UtilityClass.GetShowLastLeg(m.Mode);

            // update the result string
            if (m.ResultMk3 != null)
            {
                // Once a result exists, the mode's auto-join setting is replaced by whether the
                // result contains a merge-points tool. That can turn the area row on or off.
                flag_AutoCloseLoop = m.ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool));
            }

            

            // For circle-center mode, CircleResultMode only chooses the label and the unit. The
            // same m.Value is formatted each time, with the area unit for 3 and the linear unit
            // otherwise. Unknown values fall into case 0, diameter.
            if(m.Mode == BravodexModes.CircleCenter)
            {
                switch(GlobalItems.S.CircleResultMode)
                {
                    case 0:
                    default:
                        m_TV_Labels[0].Text = GetString(Resource.String.measure_diameter) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Linear.Convert(m.Value);
                        break;
                    case 1:
                        m_TV_Labels[0].Text = GetString(Resource.String.measure_radius) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Linear.Convert(m.Value);
                        break;
                    case 2:
                        m_TV_Labels[0].Text = GetString(Resource.String.measure_arc_length) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Linear.Convert(m.Value);
                        break;
                    case 3:
                        m_TV_Labels[0].Text = GetString(Resource.String.measure_area) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Area.Convert(m.Value);
                        break;
                }

                // clear
                m_TV_Labels[1].Visibility = ViewStates.Gone;
                m_TV_Values[1].Visibility = ViewStates.Gone;

                // circle confidence
                if (GlobalItems.S.FlagShowConfidence && m.FlagCompleted && m.Circle != null)
                {
                    m_TV_Labels[2].Text = GetString(Resource.String.measure_confidence) + ":";
                    m_TV_Values[2].Text = LinearPercentageUnit.Convert(m.Circle.Confidence);

                    if (m.Circle.Confidence > 95d)
                    {
                        m_TV_Labels[2].SetTextColor(Color.GreenYellow);
                        m_TV_Values[2].SetTextColor(Color.GreenYellow);
                    }
                    else
                    {
                        if (m.Circle.Confidence > 85d)
                        {
                            m_TV_Labels[2].SetTextColor(Color.Yellow);
                            m_TV_Values[2].SetTextColor(Color.Yellow);
                        }
                        else
                        {
                            m_TV_Labels[2].SetTextColor(Color.Red);
                            m_TV_Values[2].SetTextColor(Color.Red);
                        }
                    }

                    m_TV_Labels[2].Visibility = ViewStates.Visible;
                    m_TV_Values[2].Visibility = ViewStates.Visible;
                }
                else
                {
                    m_TV_Labels[2].Visibility = ViewStates.Gone;
                    m_TV_Values[2].Visibility = ViewStates.Gone;
                }
            }
            else if(m.Mode == BravodexModes.CircleFit)
            {
                // For arc fitting, ArcResultMode 1 formats with the angle unit, 2 with the area
                // unit, and the rest with the linear unit. Unknown values show arc length.
                switch(GlobalItems.S.ArcResultMode)
                {
                    case 0:
                    default:
                        m_TV_Labels[0].Text =GetString(Resource.String.arc_length) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Linear.Convert(m.Value);
                        break;
                    case 1:
                        m_TV_Labels[0].Text = GetString(Resource.String.arc_angle) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Angle.Convert(m.Value);
                        break;
                    case 2:
                        m_TV_Labels[0].Text = GetString(Resource.String.arc_area) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Area.Convert(m.Value);
                        break;
                    case 3:
                        m_TV_Labels[0].Text = GetString(Resource.String.arc_diameter) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Linear.Convert(m.Value);
                        break;
                    case 4:
                        m_TV_Labels[0].Text = GetString(Resource.String.measure_diameter) + ":";
                        m_TV_Values[0].Text = GlobalItems.Unit_Linear.Convert(m.Value);
                        break;
                }

                // clear
                m_TV_Labels[1].Visibility = ViewStates.Gone;
                m_TV_Values[1].Visibility = ViewStates.Gone;

                // Uses the same confidence rule and thresholds as the circle-center branch above.
                if (GlobalItems.S.FlagShowConfidence && m.FlagCompleted && m.Circle != null)
                {
                    m_TV_Labels[2].Text = GetString(Resource.String.measure_confidence) + ":";
                    m_TV_Values[2].Text = LinearPercentageUnit.Convert(m.Circle.Confidence);

                    if (m.Circle.Confidence > 95d)
                    {
                        m_TV_Labels[2].SetTextColor(Color.GreenYellow);
                        m_TV_Values[2].SetTextColor(Color.GreenYellow);
                    }
                    else
                    {
                        if (m.Circle.Confidence > 85d)
                        {
                            m_TV_Labels[2].SetTextColor(Color.Yellow);
                            m_TV_Values[2].SetTextColor(Color.Yellow);
                        }
                        else
                        {
                            m_TV_Labels[2].SetTextColor(Color.Red);
                            m_TV_Values[2].SetTextColor(Color.Red);
                        }
                    }

                    m_TV_Labels[2].Visibility = ViewStates.Visible;
                    m_TV_Values[2].Visibility = ViewStates.Visible;
                }
                else
                {
                    m_TV_Labels[2].Visibility = ViewStates.Gone;
                    m_TV_Values[2].Visibility = ViewStates.Gone;
                }
            }
            else
            {
                // The absolute value is taken, so a negative result value is shown without its
                // sign.
                string valueString = GlobalItems.Unit_Linear.Convert(System.Math.Abs(m.Value));


                m_TV_Labels[1].Visibility = ViewStates.Gone;
                m_TV_Values[1].Visibility = ViewStates.Gone;

                // Free rotation shows only the distance, with no area row.
                if (vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.FreeRotation)
                {
                    m_TV_Labels[0].Text = GetString(Resource.String.measure_distance) + ":";
                    m_TV_Values[0].Text = valueString;
                }
                else
                {
                    // The area row appears only when the loop is auto-closed or the last leg is
                    // shown, and GetPolygonArea does not return NaN. Otherwise row 0 is labelled
                    // as a plain distance.
                    double area = m.GetPolygonArea();
                    if (flag_AutoCloseLoop || flag_ShowLastLeg)
                    {
                        if (!Double.IsNaN(area))
                        {
                            m_TV_Labels[0].Text = GetString(Resource.String.measure_distanceP) + ":";
                            m_TV_Labels[1].Text = GetString(Resource.String.measure_area) + ":";

                            m_TV_Values[0].Text = valueString;
                            m_TV_Values[1].Text = GlobalItems.Unit_Area.Convert(area);

                            m_TV_Labels[1].Visibility = ViewStates.Visible;
                            m_TV_Values[1].Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            m_TV_Labels[0].Text = GetString(Resource.String.measure_distance) + ":";
                            m_TV_Values[0].Text = valueString;
                        }
                    }
                    else
                    {
                        m_TV_Labels[0].Text = GetString(Resource.String.measure_distance) + ":";
                        m_TV_Values[0].Text = valueString;
                    }
                }

                // error
                if (UtilityClass.GetShowError(m.Mode))
                {
                    if (m.FlagCompleted && m.ResultMk3 != null)
                    {
                        m_TV_Labels[2].Text = GetString(Resource.String.measure_error) + ":";
                        m_TV_Values[2].Text = LinearPercentageUnit.Convert(m.ResultMk3.ErrorPercentage);

                        if (m.ResultMk3.ErrorPercentage <= 0.5)
                        {
                            m_TV_Labels[2].SetTextColor(Color.GreenYellow);
                            m_TV_Values[2].SetTextColor(Color.GreenYellow);
                        }
                        else if (m.ResultMk3.ErrorPercentage <= 1.0)
                        {
                            m_TV_Labels[2].SetTextColor(Color.Yellow);
                            m_TV_Values[2].SetTextColor(Color.Yellow);
                        }
                        else
                        {
                            m_TV_Labels[2].SetTextColor(Color.Red);
                            m_TV_Values[2].SetTextColor(Color.Red);
                        }

                        m_TV_Labels[2].Visibility = ViewStates.Visible;
                        m_TV_Values[2].Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        m_TV_Labels[2].Visibility = ViewStates.Gone;
                        m_TV_Values[2].Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    m_TV_Labels[2].Visibility = ViewStates.Gone;
                    m_TV_Values[2].Visibility = ViewStates.Gone;
                }
            }            
        }

        /// <summary>
        /// Runs on the UI thread. A full setup runs only when the event asks for it, then
        /// UpdateUI(0) always runs. The finish button is only ever shown here, never hidden.
        /// </summary>
        private void VmDM_UpdateUI(object sender, UpdateUIEventArgs e)
        {
            this.RunOnUiThread(() =>
            {
                if(e.NeedFullUISetup)
                {
                    UpdateUI_Setup();
                }

                UpdateUI(0);

                if (vmDM.FlagShowFinishButton && buttonBravodex.Visibility != ViewStates.Visible)
                {
                    buttonBravodex.Visibility = ViewStates.Visible;
                }
            });
        }

        /// <summary>
        /// Toggles the banner buttons, bottom buttons, timer and instruction text between measuring
        /// and idle. In idle, Save and Export are made Invisible, which keeps their layout space,
        /// while no measurements are stored.
        /// </summary>
        private void UpdateUI_Setup()
        {
            UpdateInstructionTimerBar();

            if (vmDM.FlagMeasuring)
            {
                _logoBanner.SetButtonLeftCancel();
                _logoBanner.ClearButtonRight();
                _fl_Timer.Visibility = ViewStates.Visible;
                _textInstruction.Visibility = ViewStates.Visible;
            }
            else
            {
                _logoBanner.SetButtonLeftHelp();
                _logoBanner.SetButtonRightSettings();

                llBottomButtons.Visibility = ViewStates.Visible;
                buttonSavedMeasurements.Visibility = ViewStates.Visible;
                buttonSaveNew.Visibility = GlobalItems.Measurements.Count <= 0 ? ViewStates.Invisible : ViewStates.Visible;
                buttonExport.Visibility = GlobalItems.Measurements.Count <= 0 ? ViewStates.Invisible : ViewStates.Visible;                
                buttonMMO.Visibility = ViewStates.Visible;

                _fl_Timer.Visibility = ViewStates.Gone;
                _textInstruction.Visibility = ViewStates.Gone;
            }

            if (GlobalItems.BravodexMode == BravodexModes.XYZGPSPoints || GlobalItems.BravodexMode == BravodexModes.XYZGPSTrajectory)
            {
                buttonFree3D.Visibility = ViewStates.Visible;
            }
            else
            {
                buttonFree3D.Visibility = ViewStates.Invisible;
                // Modes other than the two 3D ones cannot stay in free rotation. They fall back to
                // Overhead, which then decides the button highlight below and the distance/area
                // choice in UpdateResult.
                if(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.FreeRotation)
                {
                    vmDM.mProjMode = BravodexProjection2D.ProjectionModeEnum.Overhead;
                }
            }

            if (GlobalItems.BravodexMode == BravodexModes.CircleCenter || GlobalItems.BravodexMode == BravodexModes.CircleFit)
            {
                buttonPlanView.Visibility = ViewStates.Invisible;
                buttonBestFit.Visibility = ViewStates.Invisible;
            }
            else
            {
                buttonPlanView.Visibility = ViewStates.Visible;
                buttonBestFit.Visibility = ViewStates.Visible;
            }

            // These colours are set after the possible fallback above, so after a forced switch
            // the plan-view button is the one highlighted green.
            buttonFree3D.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.FreeRotation ? vmDM.colorGreen : vmDM.colorBravodex);
            buttonBestFit.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.PlaneFit ? vmDM.colorGreen : vmDM.colorBravodex);
            buttonPlanView.SetBackgroundColor(vmDM.mProjMode == BravodexProjection2D.ProjectionModeEnum.Overhead ? vmDM.colorGreen : vmDM.colorBravodex);

            buttonTools.SetBackgroundColor(vmDM.colorBravodex);
            buttonDeletePoint.SetBackgroundColor(vmDM.colorBravodex);
            buttonIgnorePointShowLastLeg.SetBackgroundColor(vmDM.colorBravodex);
        }

    }
}
