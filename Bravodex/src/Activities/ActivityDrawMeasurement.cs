/*
 * Runs the measuring screen: a SkiaSharp canvas, a results block, a timer bar, warning and mode
 * buttons, and a help menu. All measurement state lives in a view model kept in GlobalItems.vmDM,
 * so it outlives this activity when Android recreates it. OnCreate binds the views and button
 * handlers. OnResume subscribes to the view model's events, loads any measurement queued in
 * Measurements and redraws. OnPause removes those subscriptions, so each resume and pause pair
 * leaves one handler per event. Losing window focus cancels a running measurement, and regaining
 * focus redraws the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BravaFen;
using ZalleVik;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using Bravodex.Classes;
using SkiaSharp;
using SkiaSharp.Views.Android;
using Bravodex.Model;
using static Android.Graphics.Drawables.GradientDrawable;
using Android.Content.Res;
using Microsoft.AppCenter.Crashes;
using Bravodex.Views;
using Android.Animation;
using AndroidX.AppCompat.App;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using static Bravodex.Classes.GlobalItems;
using Object = Java.Lang.Object;

namespace Bravodex.Activities
{
    [Activity(Label = "ActivityDrawMeasurement", ScreenOrientation = ScreenOrientation.Landscape)]
    public partial class ActivityDrawMeasurement : AppCompatActivity
    {
        /// <summary>
        /// Surface the measurement drawing is painted on; OnCreate wires its PaintSurface, Touch
        /// and LayoutChange handlers.
        /// </summary>
        SKCanvasView skiaCanvas;
        LogoBannerView _logoBanner;
        RoundedButton buttonBravodex;
        ImageButton _buttonModeBack;
        LinearLayout llBottomButtons, llResultBlock;
        ImageButton buttonExport, buttonMMO, buttonSaveNew, buttonSavedMeasurements;
        Button buttonWarningDetail, buttonWarningLeft, buttonWarningRight;
        TextView tvWarningTop, tvWarningBottom;
        RelativeLayout rlWarnings;
        ImageButton buttonPlanView, buttonBestFit, buttonFree3D;
        ImageButton buttonDeletePoint, buttonIgnorePointShowLastLeg, buttonTools;
        TextView _textInstruction;
        LinearLayout llBravodexButtons, llSplitButtons;
        RoundedButton buttonSplitLeft, buttonSplitRight;
        FrameLayout _fl_Timer;
        ImageView _iv_TB_Foreground;
        /// <summary>
        /// Clip drawable taken from the timer bar's foreground image; its level sets how much of
        /// the bar shows, and OnCreate starts it at 0, an empty bar.
        /// </summary>
        ClipDrawable _TB_Clip;

        //Guide Stuff:
        GuideView _guideView;
        List<GuideStepSetup> _guideSteps;
        private bool FlagGuideActive = false;
        private int GuideStep;
        private ObjectAnimator flashyButtonAni;
        private AnimatorSet _flashAni;
        private int _flashPhase;

        /// <summary>
        /// Local handle to the same object as GlobalItems.vmDM, so changes made through it are seen
        /// by anything else reading the global.
        /// </summary>
        private ViewModelDrawMeasurement vmDM;
        /// <summary>
        /// Help chooser built by the left banner button; DoHelp cancels it and sets it to null
        /// after acting on a choice.
        /// </summary>
        private AlertDialog m_HelpDialog;
        private string[] SP_CoordinateStrings;
        private string SelectedLineString;

        /// <summary>
        /// Reset to false in OnResume and set to true before starting settings, the tutorial,
        /// support or the review page.
        /// </summary>
        bool keepVMDM;
        SKTypeface typeface, tfBold;
        /// <summary>
        /// While true, losing window focus does not cancel a running measurement; cleared when
        /// focus returns.
        /// </summary>
        bool ToolsPopupDisplaying = false;
        /// <summary>
        /// Set only after OnCreate passes the startup check; OnResume and OnPause return early
        /// while it is false, so they never touch views or vmDM that were never set up.
        /// </summary>
        bool flagCreated = false;
        const int ReqPermId = 0;

        SKPoint mTouch1, mTouch2, mTranslation;
        float mRotation;
        SKPoint mRotationCentre, mScaleCentre;
        bool mGestureInProgress;
        SKPaint linePaint, fillPaint, highlightPaint, lastLegPaint, ignorePaint;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            
            base.OnCreate(savedInstanceState);
            
            // A null GlobalItems.S means app-wide state is not ready; the activity hands off to
            // StartupPrep and returns before setting a layout, leaving flagCreated false.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            flagCreated = true;
            // "SaveState" is true only when OnSaveInstanceState ran on an earlier instance; then
            // the existing global view model is reused so data survives recreation, and otherwise
            // a new one replaces whatever the global held.
            if (savedInstanceState != null && savedInstanceState.GetBoolean("SaveState"))
            {
                System.Console.WriteLine("Need to recover previous state");
                if (GlobalItems.vmDM == null)
                {
                    GlobalItems.vmDM = new ViewModelDrawMeasurement(this);
                }
            }
            else
                GlobalItems.vmDM = new ViewModelDrawMeasurement(this);

            vmDM = GlobalItems.vmDM;

            // Makes the hardware volume keys adjust the music stream, which the sound effects
            // presumably play on.
            VolumeControlStream = Android.Media.Stream.Music;
            
            // Keeps the display awake while this activity's window is showing.
            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            SetContentView(Resource.Layout.ActivityDrawMeasurement);
            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBanner);
            buttonBravodex = FindViewById<RoundedButton>(Resource.Id.buttonBravodex);
            _buttonModeBack = FindViewById<ImageButton>(Resource.Id.buttonModeBack);
            _textInstruction = FindViewById<TextView>(Resource.Id.textInstruction);
            m_TV_Labels[0] = FindViewById<TextView>(Resource.Id.TVLabel1);
            m_TV_Labels[1] = FindViewById<TextView>(Resource.Id.TVLabel2);
            m_TV_Labels[2] = FindViewById<TextView>(Resource.Id.TVLabel3);
            m_TV_Values[0] = FindViewById<TextView>(Resource.Id.TVValue1);
            m_TV_Values[1] = FindViewById<TextView>(Resource.Id.TVValue2);
            m_TV_Values[2] = FindViewById<TextView>(Resource.Id.TVValue3);
            llResultBlock = FindViewById<LinearLayout>(Resource.Id.llResultBlock);
            _iv_TB_Foreground = FindViewById<ImageView>(Resource.Id.iv_TB_Foreground);
            _fl_Timer = FindViewById<FrameLayout>(Resource.Id.fl_Timer);
            llBottomButtons = FindViewById<LinearLayout>(Resource.Id.llBottomButtons);
            buttonMMO = FindViewById<ImageButton>(Resource.Id.buttonMMO);
            buttonSavedMeasurements = FindViewById<ImageButton>(Resource.Id.buttonSavedMeasurements);
            buttonExport = FindViewById<ImageButton>(Resource.Id.buttonExport);
            buttonSaveNew = FindViewById<ImageButton>(Resource.Id.buttonSaveNew);
            llBravodexButtons = FindViewById<LinearLayout>(Resource.Id.llBravodexButtons);
            llSplitButtons = FindViewById<LinearLayout>(Resource.Id.llSplitButtons);
            buttonSplitLeft = FindViewById<RoundedButton>(Resource.Id.buttonSplitLeft);
            buttonSplitRight = FindViewById<RoundedButton>(Resource.Id.buttonSplitRight);
            rlWarnings = FindViewById<RelativeLayout>(Resource.Id.rlWarnings);
            buttonWarningDetail = FindViewById<Button>(Resource.Id.buttonWarningDetail);
            buttonWarningLeft = FindViewById<Button>(Resource.Id.buttonWarningLeft);
            buttonWarningRight = FindViewById<Button>(Resource.Id.buttonWarningRight);
            tvWarningTop = FindViewById<TextView>(Resource.Id.tvWarningTop);
            tvWarningBottom = FindViewById<TextView>(Resource.Id.tvWarningBottom);
            buttonPlanView = FindViewById<ImageButton>(Resource.Id.buttonPlanView);
            buttonBestFit = FindViewById<ImageButton>(Resource.Id.buttonBestFit);
            buttonFree3D = FindViewById<ImageButton>(Resource.Id.buttonFree3D);
            buttonTools = FindViewById<ImageButton>(Resource.Id.buttonTools);
            buttonDeletePoint = FindViewById<ImageButton>(Resource.Id.buttonDeletePoint);
            buttonIgnorePointShowLastLeg = FindViewById<ImageButton>(Resource.Id.buttonIgnorePointShowLastLeg);


            skiaCanvas = FindViewById<SKCanvasView>(Resource.Id.canvasView);
            skiaCanvas.PaintSurface += SkiaCanvas_PaintSurface;
            skiaCanvas.Touch += SkiaCanvas_Touch;
            skiaCanvas.LayoutChange += SkiaCanvas_LayoutChange;

            // Layout sizes depend on the view model's orientation flag rather than on the device
            // configuration.
            if (vmDM.FlagLandscape)
            {
                SetupForLandscape();
            }
            else
            {
                SetupForPortrait();
            }
            // The cast requires the timer bar's foreground drawable to be a ClipDrawable; any
            // other drawable throws InvalidCastException here.
            _TB_Clip = (ClipDrawable)_iv_TB_Foreground.Drawable;
            _TB_Clip.SetLevel(0);
            _logoBanner.SetButtonRightSettings();

            _logoBanner.ClearButtonLeft();
            _logoBanner.LogoBannerButtonLeft += _logoBanner_LogoBannerButtonLeft;
            _logoBanner.LogoBannerButtonRight += _logoBanner_LogoBannerButtonRight;

            buttonBravodex.Click += ButtonBravodex_Click;
            _buttonModeBack.Click += _buttonModeBack_Click;

            buttonSavedMeasurements.Click += ButtonSavedMeasurements_Click;
            buttonExport.Click += ButtonExport_Click;
            buttonMMO.Click += ButtonMMO_Click;
            buttonSaveNew.Click += ButtonSave_Click;
            buttonWarningDetail.Click += ButtonWarnings_Click;
            buttonWarningLeft.Click += ButtonWarningLeft_Click;
            buttonWarningRight.Click += ButtonWarningRight_Click;

            buttonPlanView.Click += ButtonPlanView_Click;
            buttonBestFit.Click += ButtonBestFit_Click;
            buttonFree3D.Click += ButtonFree3D_Click;
            buttonTools.Click += ButtonTools_Click;
            buttonDeletePoint.Click += ButtonDeletePoint_Click;
            buttonIgnorePointShowLastLeg.Click += ButtonIgnorePointShowLastLeg_Click;
            buttonSplitLeft.Click += ButtonSplitLeft_Click;
            buttonSplitRight.Click += ButtonSplitRight_Click;

            tvWarningTop.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            tvWarningBottom.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            _textInstruction.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            buttonBravodex.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);

            // The three label and value pairs auto-size between 10 and 18 sp in 1 sp steps.
            for (int i = 0; i < 3; i++)
            {
                m_TV_Labels[i].SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
                m_TV_Values[i].SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
                TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_Labels[i], 10, 18, 1, (int)global::Android.Util.ComplexUnitType.Sp);
                TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_Values[i], 10, 18, 1, (int)global::Android.Util.ComplexUnitType.Sp);
            }
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(tvWarningTop, 8, 16, 1, (int)global::Android.Util.ComplexUnitType.Sp);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(tvWarningBottom, 10, 18, 1, (int)global::Android.Util.ComplexUnitType.Sp);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(_textInstruction, 10, 34, 1, (int)global::Android.Util.ComplexUnitType.Sp);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(buttonBravodex, 10, 26, 1, (int)global::Android.Util.ComplexUnitType.Sp);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(buttonSplitLeft, 10, 24, 1, (int)global::Android.Util.ComplexUnitType.Sp);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(buttonSplitRight, 10, 24, 1, (int)global::Android.Util.ComplexUnitType.Sp);


            // Android uses the first state spec that matches, and a negated attribute means "not
            // enabled", so disabled warning buttons get gray text and enabled ones black.
            int[][] states = new int[][] {
                new int[] { -Android.Resource.Attribute.StateEnabled }, // disabled
                new int[] { Android.Resource.Attribute.StateEnabled }, // enabled
            };

            var colorsTest = new int[] { Color.Gray.ToArgb(), Color.Black.ToArgb(), };

            var myList = new ColorStateList(states, colorsTest);

            buttonWarningLeft.SetTextColor(myList);
            buttonWarningRight.SetTextColor(myList);

            // The overlay guide reports Got it, Back, Next and fade-out through these handlers.
            _guideView = FindViewById<GuideView>(Resource.Id.guideView1);
            _guideView.OnGotIt += GuideGotIt;
            _guideView.OnBack += GuideBack;
            _guideView.OnNext += GuideNext;
            _guideView.OnDoneFading += GuideFaded;
        }

        /// <summary>
        /// While measuring, toggles between pause and resume. A resume also disables this button
        /// and tints it (192, 216, 216). Analytics gets FlagSuspended, read after the send call,
        /// and the current point count, or -1 when there is no result; for example, a result with
        /// 12 points reports 12. When not measuring, the button acts like the main Bravodex button.
        /// </summary>
        private void ButtonSplitRight_Click(object sender, EventArgs e)
        {
            if (vmDM.FlagMeasuring)
            {
                if (vmDM.FlagSuspended == true)
                {
                    vmDM._sh.SendResume();
                    buttonSplitRight.Enabled = false;
                    buttonSplitRight.SetBackgroundColor(new Color(192, 216, 216));
                }
                else
                    vmDM._sh.SendPause();

                int num = -1;
                if (vmDM.mMeasurement != null && vmDM.mMeasurement.ResultMk3 != null)
                {
                    num = vmDM.mMeasurement.ResultMk3.Points.Count;
                }
                BravodexAnalytics.SendTrackSuspendResume(vmDM.FlagSuspended, num);
                return;
            }
            else
                ButtonBravodex_Click(sender, e);
        }
        /// <summary>
        /// While measuring, acts as the main button. Otherwise, in an API measurement, it replaces
        /// Measurements with the current measurement (or leaves the list empty if there is none)
        /// and finishes, returning control to the caller.
        /// </summary>
        private void ButtonSplitLeft_Click(object sender, EventArgs e)
        {
            if (vmDM.FlagMeasuring)
            {
                ButtonBravodex_Click(sender, e);
            }
            else
            {
                if (FlagAPIMeasurement)
                {
                    Measurements.Clear();
                    if (vmDM.mMeasurement != null)
                        Measurements.Add(vmDM.mMeasurement);
                    Finish();
                    return;
                }
            }
        }


        /// <summary>
        /// Sizes the mode back button as a square of ButtonSize plus 30% padding on each side; for
        /// example, 40 dp becomes 40 + 2 × 12 = 64 dp, converted to pixels.
        /// </summary>
        void SetupForLandscape()
        {
            float density = this.Resources.DisplayMetrics.Density;
            int buttonSize = Classes.UtilityClass.ConvertDpToPixels(Classes.GlobalItems.ButtonSize, density);
            int framePadding = Classes.UtilityClass.ConvertDpToPixels(Classes.GlobalItems.ButtonSize * 0.3f, density);
            (_buttonModeBack.LayoutParameters as LinearLayout.LayoutParams).Width = buttonSize + 2 * framePadding;
            (_buttonModeBack.LayoutParameters as LinearLayout.LayoutParams).Height = buttonSize + 2 * framePadding;
        }

        /// <summary>
        /// Also fixes the instruction text at 28 sp and makes the timer frame one thirteenth of
        /// HeightDP in pixels; for example, 780 dp at density 2 gives 1560 / 13 = 120 px.
        /// </summary>
        void SetupForPortrait()
        {
            float density = this.Resources.DisplayMetrics.Density;
            _textInstruction.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 28f);
            (_fl_Timer.LayoutParameters as RelativeLayout.LayoutParams).Height = (int)(GlobalItems.HeightDP * density / 13f);
            int buttonSize = Classes.UtilityClass.ConvertDpToPixels(Classes.GlobalItems.ButtonSize, density);
            int framePadding = Classes.UtilityClass.ConvertDpToPixels(Classes.GlobalItems.ButtonSize * 0.3f, density);
            (_buttonModeBack.LayoutParameters as LinearLayout.LayoutParams).Width = buttonSize + 2 * framePadding;
            (_buttonModeBack.LayoutParameters as LinearLayout.LayoutParams).Height = buttonSize + 2 * framePadding;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Set when OnCreate redirected to startup prep, so the redirect repeats here instead
            // of using unbound views.
            if (!flagCreated)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            eSavedMeasurementReturnTo = MeasureUsingReturnTo.Main;
            _logoBanner.RunAnimation(false);

            // Recovers the local handle from the shared global when it is not set.
            if (vmDM == null)
            {
                if (GlobalItems.vmDM != null)
                {
                    vmDM = GlobalItems.vmDM;
                }
                else
                {
                    Android.Util.Log.Debug("ADM", "Resume: no VMDM!");
                    GlobalItems.vmDM = new ViewModelDrawMeasurement(this);
                }
            }
            // Each subscription here is paired with an unsubscription in OnPause, so repeated
            // resumes do not stack duplicate handlers.
            vmDM.Error += VmDM_Error;
            vmDM.ModuleBatteryWarn += VmDM_ModuleBatteryWarn;
            vmDM.ModuleInvalid += VmDM_ModuleInvalid;
            vmDM.UpdateDrawing += VmDM_UpdateDrawing;
            vmDM.UpdateInstructionTimerBar += VmDM_UpdateInstructionTimerBar;
            vmDM.UpdateUI += VmDM_UpdateUI;
            vmDM.UpdateResult += VmDM_UpdateResult;
            vmDM.MeasurementComplete += VmDM_MeasurementComplete;
            vmDM.NoDataWarning += VmDM_NoDataWarning;
            vmDM.FlagShowWarnings = true;

            // An API request starts measuring by itself once per flagAutoStartAllowed, and never
            // while a measurement is already running; this path skips loading queued measurements.
            if (FlagAPIMeasurement == true && vmDM.FlagMeasuring == false && flagAutoStartAllowed == true) //Don't measure again in we already are!
            {
                ButtonBravodex_Click(this, null);
                flagAutoStartAllowed = false;
            }
            else
            {
                // The first queued measurement becomes the current one, for example one picked
                // elsewhere and passed back through Measurements.
                if (Measurements.Count > 0)
                {
                    vmDM.mMeasurement = Measurements[0];
                }
                if (vmDM.mMeasurement != null)
                {
                    // The global mode follows the loaded measurement, so the back icon and the
                    // help options match it.
                    BravodexMode = vmDM.mMeasurement.Mode;

                    if (vmDM.mMeasurement.ResultMk3 != null)
                    {
                        // Path and rectilinear results gain an XY snap tool on each load, and both
                        // 3D modes are forced into ManageLines projection.
                        if (vmDM.mMeasurement.Mode == BravodexModes.MEASURE_BPATH || vmDM.mMeasurement.Mode == BravodexModes.MEASURE_RECTILINEAR)
                        {
                            vmDM.mMeasurement.ResultMk3.AddTool(new BravodexSnapXYTool());
                        }
                        if (vmDM.mMeasurement.Mode == BravodexModes.MEASURE_FREE_3D || vmDM.mMeasurement.Mode == BravodexModes.MEASURE_3DPLUS)
                        {
                            if (vmDM.mProjMode != BravaFen.BravodexProjection2D.ProjectionModeEnum.ManageLines)
                                vmDM.SetProjectionMode(BravaFen.BravodexProjection2D.ProjectionModeEnum.ManageLines);
                        }
                        // The result's projection is copied from the view model before its
                        // specific results are recomputed, so the drawing and the figures agree.
                        vmDM.mMeasurement.ResultMk3.ProjectionMode = vmDM.mProjMode; //Match what we have set:
                        vmDM.mMeasurement.UpdateSpecificResultsMk3(false);
                    }
                }
            }
            // The back button icon is chosen from the current global mode.
            _buttonModeBack.SetImageDrawable(GetDrawable(Bravodex.Classes.UtilityClass.GetModeBackIconId(GlobalItems.BravodexMode)));
            keepVMDM = false;
            // Each font asset is copied into a MemoryStream and rewound to position 0 before
            // SkiaSharp reads it; both typefaces load again on every resume.
            using (var stream = Assets.Open("font/avenirMedium.ttf"))
            {
                MemoryStream memStream = new MemoryStream();
                stream.CopyTo(memStream);
                memStream.Flush();
                memStream.Position = 0;
                typeface = SKTypeface.FromStream(memStream);
            }
            using (var stream = Assets.Open("font/avenirBlack.ttf"))
            {
                MemoryStream memStream = new MemoryStream();
                stream.CopyTo(memStream);
                memStream.Flush();
                memStream.Position = 0;
                tfBold = SKTypeface.FromStream(memStream);
            }
            // -1 means no line or point is selected after a resume.
            vmDM.SelectedLine = -1;
            vmDM.SelectedPoint = -1;
            // Refresh order: set up the controls, then update their state, then the result block,
            // then the projection that drives the drawing.
            UpdateUI_Setup();
            UpdateUI();
            UpdateResult(vmDM.mMeasurement);
            vmDM.UpdateProjection();
            // In tutorial mode, the first resume shows a non-cancelable dialog once, and its
            // button starts the overlay guide if it has not been seen. Later resumes start the
            // guide directly, except in the two 3D modes.
            if (FlagTutorialMode)
            {
                if (FlagTutUserTurnPopup == false)
                {
                    AlertDialog.Builder msgBuild1 = new AlertDialog.Builder(this);
                    msgBuild1.SetTitle(Resource.String.iveJustLearnedSomething);
                    msgBuild1.SetMessage(Resource.String.yourTurnToMeasure);
                    msgBuild1.SetPositiveButton(Resource.String.gotIt, (s, e) =>
                    {
                        if (GlobalItems.S.FlagDrawMeasurementOverlayGuide == false)
                        {
                            RunOnUiThread(() => { StartOverlayGuide(true); });
                        }
                    });
                    msgBuild1.SetCancelable(false);
                    msgBuild1.Create().Show();

                    FlagTutUserTurnPopup = true;
                }
                else
                {
                    if (GlobalItems.S.FlagDrawMeasurementOverlayGuide == false && GlobalItems.BravodexMode != BravodexModes.MEASURE_FREE_3D && GlobalItems.BravodexMode != BravodexModes.MEASURE_3DPLUS)
                    {
                        RunOnUiThread(() => { StartOverlayGuide(true); });
                    }
                }
            }
            FlagReturningFromMMO = false;

            // The promotion screen opens on top whenever ShouldShowGetBravodexProPrompt(false)
            // returns true.
            if (ActivityGetBravodexPro.ShouldShowGetBravodexProPrompt(false))
            {
                StartActivity(typeof(ActivityGetBravodexPro));
            }

        }

        /// <summary>
        /// Stops the keep-alive and detaches every handler added in OnResume, so the longer-lived
        /// view model does not call into a paused activity.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if (!flagCreated)
                return;
            vmDM.StopKeepAlive();
            vmDM.Error -= VmDM_Error;
            vmDM.ModuleBatteryWarn -= VmDM_ModuleBatteryWarn;
            vmDM.ModuleInvalid -= VmDM_ModuleInvalid;
            vmDM.UpdateDrawing -= VmDM_UpdateDrawing;
            vmDM.UpdateInstructionTimerBar -= VmDM_UpdateInstructionTimerBar;
            vmDM.UpdateUI -= VmDM_UpdateUI;
            vmDM.UpdateResult -= VmDM_UpdateResult;
            vmDM.MeasurementComplete -= VmDM_MeasurementComplete;
            vmDM.NoDataWarning -= VmDM_NoDataWarning;
        }

        /// <summary>
        /// The main button receives the activity's start and stop calls for its own lifecycle
        /// handling.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            buttonBravodex.OnStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
            buttonBravodex.OnStop();

        }


        /// <summary>
        /// Marks the bundle so OnCreate knows to reuse GlobalItems.vmDM instead of replacing it.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean("SaveState", true);
            base.OnSaveInstanceState(outState);
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (GlobalItems.vmDM != null)
            {
                // Any focus loss during a measurement, such as another app or a system panel,
                // plays the cancel sound and stops measuring; the tools popup is exempt because it
                // also takes focus.
                if (!hasFocus && GlobalItems.vmDM.FlagMeasuring && !ToolsPopupDisplaying)//If we've left the app cancel the measurement if it's in progress.
                {
                    SFX.PlaySFX(SFX.SfxClearCancel);
                    GlobalItems.vmDM.StopMotionMeasure();
                    GlobalItems.vmDM.FlagMeasuring = false;
                }

                // On regaining focus, runs the same refresh sequence as OnResume and clears the
                // tools popup flag.
                if (hasFocus)
                {
                    UpdateUI_Setup();
                    UpdateUI();
                    UpdateResult(vmDM.mMeasurement);
                    vmDM.UpdateProjection();
                    ToolsPopupDisplaying = false;
                }
            }
        }

        /// <summary>
        /// Subscribed in OnResume but takes no action.
        /// </summary>
        private void VmDM_MeasurementComplete(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Settings open only when no measurement is running.
        /// </summary>
        private void _logoBanner_LogoBannerButtonRight(object sender, EventArgs e)
        {
            if (!vmDM.FlagMeasuring)
            {
                eMeasureUsingReturnTo = MeasureUsingReturnTo.DrawMeasurement;
                keepVMDM = true;
                StartActivity(typeof(ActivitySettingsMain));
            }
        }

        /// <summary>
        /// While measuring, this acts as cancel: it stops motion measuring, replaces the
        /// measurement with a new empty one in the current mode, clears projection data and
        /// refreshes. Otherwise it opens the help chooser.
        /// </summary>
        private void _logoBanner_LogoBannerButtonLeft(object sender, EventArgs e)
        {
            if (vmDM.FlagMeasuring)
            {
                SFX.PlaySFX(SFX.SfxClearCancel);
                vmDM.StopMotionMeasure();
                vmDM.mMeasurement = new Model.Measurement(0, true, BravodexMode);
                vmDM.mBravodexProj.ClearData();
                UpdateUI_Setup();
                UpdateUI();
                UpdateResult(vmDM.mMeasurement);
            }
            else
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                // Each radio option calls DoHelp with its index from 0 to 3; the guide option is
                // hidden in the 3D modes, the same modes OnResume never auto-guides.
                View customView = LayoutInflater.Inflate(Resource.Layout.custom_radiogrid, null);
                builder.SetView(customView);
                RadioButton button0 = customView.FindViewById<RadioButton>(Resource.Id.radioButtonTutorial);
                button0.Checked = false;
                button0.Click += (s, e1) =>
                {
                    DoHelp(0);
                };
                RadioButton button1 = customView.FindViewById<RadioButton>(Resource.Id.radioButtonGuide);
                button1.Checked = false;
                button1.Click += (s, e1) =>
                {
                    DoHelp(1);
                };
                if (BravodexMode == BravodexModes.MEASURE_3DPLUS || BravodexMode == BravodexModes.MEASURE_FREE_3D)
                    button1.Visibility = ViewStates.Gone;

                RadioButton button2 = customView.FindViewById<RadioButton>(Resource.Id.radioButtonFeedback);
                button2.Checked = false;
                button2.Click += (s, e1) =>
                {
                    DoHelp(2);
                };

                RadioButton button3 = customView.FindViewById<RadioButton>(Resource.Id.radioButtonReviews);
                button3.Checked = false;
                button3.Click += (s, e1) =>
                {
                    DoHelp(3);
                };

                builder.SetNegativeButton(Resource.String.cancel, (s, ea) => { });
                m_HelpDialog = builder.Create();
                m_HelpDialog.Show();
            }
        }

        /// <summary>
        /// Option 0 starts the tutorial, 1 the overlay guide, 2 the support request, and 3 opens
        /// the review link in a viewer. Any other value only closes the dialog.
        /// </summary>
        public void DoHelp(int option)
        {
            if (option == 0)
            {
                keepVMDM = true;
                Classes.UtilityClass.StartTutorial(this, BravodexMode);
            }
            else if (option == 1)
            {
                this.StartOverlayGuide(false);
            }
            else if (option == 2)
            {
                keepVMDM = true;
                // Support gets an empty measurement and category -1 when there is no result; with
                // a result it gets the exported text and category 0.
                CurrentMeasurement = "";
                Bravodex.Classes.GlobalItems.SupportCategory = -1;
                if (vmDM.mMeasurement != null && vmDM.mMeasurement.ResultMk3 != null)
                {
                    CurrentMeasurement = vmDM.mMeasurement.Export();
                    Bravodex.Classes.GlobalItems.SupportCategory = 0;
                }
                this.StartActivity(typeof(ActivitySupportRequest));
            }
            else if (option == 3)
            {
                keepVMDM = true;
                Android.Net.Uri uri = Android.Net.Uri.Parse(GetString(Resource.String.review_url));
                Intent intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);                
            }
            // The chooser is closed after every option; if it is already null, the exception is
            // caught and reported through analytics instead of crashing.
            try
            {
                m_HelpDialog.Cancel();
                m_HelpDialog = null;
            }
            catch (Exception ex)
            {
                Classes.BravodexAnalytics.HandleException("UniversalBravodexActivity", "DoHelp", ex);
            }
        }
    }
}
