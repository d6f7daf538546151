/*
 * Runs the results screen for one measuring mode. It shows up to five results from the shared
 * GlobalItems.Measurements list, their computed average, and a banner that pages through the
 * average's consolidated warnings. Each resume rebuilds that display, starts a looping mode video,
 * and can flash the newest result after a measurement. OnPause releases the BLE device unless the
 * user is heading to the measuring screen. A GuideView overlay walks through a list of
 * GuideStepSetup entries, either as a demo tour over fake data or as tutorial hints chosen by
 * which tutorial flags in settings are still unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Google.Android.Material.Snackbar;
using SupportActionBar = AndroidX.AppCompat.App.ActionBar;
using Java.Util;
using static Android.Content.PM.PackageManager;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Animation;
using AndroidX.Core.Widget;

using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Views;

using BravaFen;
using Android.Content.Res;

namespace Bravodex.Activities
{
    /// <summary>
    /// The attribute fixes portrait in the manifest. The guide code also locks the requested
    /// orientation while an overlay is shown and sets it back to Sensor when the overlay finishes
    /// fading.
    /// </summary>
    [Activity(Label = "UniversalBravodexActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class UniversalBravodexActivity : AndroidX.AppCompat.App.AppCompatActivity, MediaPlayer.IOnCompletionListener, Animator.IAnimatorListener
    {
        /// <summary>
        /// One entry of a guide sequence; the list position, not Step, sets the order shown. Step
        /// is matched against the case labels in UpdateGuide: small numbers for the overlay tour,
        /// TutorialSteps values for tutorial hints. TapThrough and ForceTap reach
        /// GuideView.SetTarget only in the start-measurement case and the TutorialSteps cases;
        /// every other case passes false for both.
        /// </summary>
        internal class GuideStepSetup
        {
            internal int Step { get; set; }
            internal bool TapThrough { get; set; }
            internal bool ForceTap { get; set; }
        }

        /// <summary>
        /// When true, OnPause stops and disposes the shared BLE connection. OnResume sets it back
        /// to true. It is cleared before opening the measuring screen and on the first-time run, so
        /// the connection survives those moves.
        /// </summary>
        private bool flagCloseBLE = true;

        /// <summary>
        /// Holds exactly five cells, filled in list order by UpdateResultDisplay; cells past the
        /// last measurement get null. The loops in OnCreate and UpdateResultDisplay rely on this
        /// fixed length of five.
        /// </summary>
        private ResultCellView[] _resultCells;
        /// <summary>
        /// Looked up from the same view id as _frameAvgResult but typed as FramedRelativeLayout. It
        /// takes part in the start and stop animations, the two-phase flash and the tutorial
        /// average steps.
        /// </summary>
        private FramedRelativeLayout _avgFrame;

        private LogoBannerView _logoBanner;
        private RoundedButton _buttonStartMeasurement;
        private ImageButton _buttonModeBack;
        private RelativeLayout _frameAvgResult;
        private FrameLayout _frameResultsTable;
        private FrameLayout _frameVideo;
        private VideoView _modeAnimation;
        private ImageButton _buttonHandSwap;
        private TextView _textViewAvgLabel;
        private TextView _textViewAvgResult;
        private ImageButton _buttonAvgClear;
        private ImageButton _buttonAvgSave;
        private ImageButton _buttonAvgSaved;

        private Button buttonWarningDetail;
        private Button buttonWarningLeft;
        private Button buttonWarningRight;

        private TextView tvWarningTop;
        private TextView tvWarningBottom;
        private RelativeLayout rlWarnings;

        /// <summary>
        /// Endless background pulse between orange and light orange on the start button. It is
        /// created only by the tutorial guide when no measurements exist, and cancelled in OnPause
        /// in tutorial mode. OnResume repaints the button solid orange afterwards.
        /// </summary>
        private ObjectAnimator flashyButtonAni;
        /// <summary>
        /// The flash runs in two phases. _flashPhase is 1 while the first set plays; OnAnimationEnd
        /// then starts phase two and sets it to 2. The end of phase two disposes the set.
        /// </summary>
        private AnimatorSet _flashAni;
        private int _flashPhase = 0;

        private GuideView _guideView;

        /// <summary>
        /// The guide sequence being walked; GuideStep indexes into it. StartOverlayGuide,
        /// PrepTutorialOverlayGuide and the one-step mode-back guide in OnResume each replace it
        /// wholesale.
        /// </summary>
        private List<GuideStepSetup> _guideSteps;
        /// <summary>
        /// Gates the GotIt, Back and Next handlers. Buttons elsewhere on the screen check it so
        /// they can dismiss an open overlay before acting.
        /// </summary>
        private bool FlagGuideActive = false;
        private int GuideStep = 0;
        /// <summary>
        /// Base value of the fake results loaded by the overlay tour. It is 1.6, or 90 in the two
        /// angle modes.
        /// </summary>
        private double _demoMeasurement = 0.0;

        /// <summary>
        /// Result of the last UpdateAverage call. PrepTutorialOverlayGuide reads it, so the display
        /// must be refreshed before that method runs.
        /// </summary>
        private bool FlagAverageIsGood = false;

        /// <summary>
        /// Copied from tutorial mode in OnCreate. It is cleared the first time the
        /// start-measurement hint is added, so that hint appears at most once per activity
        /// instance.
        /// </summary>
        private bool FlagForceFirstTimeOnly = false;

        private bool FlagHasClearedAverage = false;

        /// <summary>
        /// The real measurement list, set aside while the overlay tour shows demo data. The
        /// DoneFade action puts it back when it is not null.
        /// </summary>
        private List<Bravodex.Model.Measurement> _backup;

        private bool FlagLandscape = false;

        private bool FlagWarnings = false;

        /// <summary>
        /// Set when the warning detail screen is opened. The next UpdateAverage copies
        /// LastWarningIdx onto the freshly built average and then clears this flag.
        /// </summary>
        private bool BackFromCritiqueVC = false;
        /// <summary>
        /// Warning page to restore after the average is rebuilt. The arrow buttons and the detail
        /// button record it, and starting a new measurement resets it to 0.
        /// </summary>
        private int LastWarningIdx = 0;

        /// <summary>
        /// True only after OnCreate ran to the end. When OnCreate returns early, the view fields
        /// stay unassigned, and OnPause and OnResume skip all their work.
        /// </summary>
        private bool flagCreated = false;

        /// <summary>
        /// Created in OnResume only in tutorial mode while BLE is connected. OnPause stops and
        /// disposes it, and so does its own failure path.
        /// </summary>
        private System.Timers.Timer m_KeepAliveTimer = null;

        /// <summary>
        /// Kept so DoHelp can dismiss the help dialog once an option has been picked.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog m_HelpDialog = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without the shared settings object, startup preparation is handed to UtilityClass
            // and nothing else is set up. flagCreated stays false in that case.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            flagCreated = true;

            // Check that the user went from the tutorial merely to the summary screen
            if (GlobalItems.TutMon.Running)
            {
                // They were in a tutorial but left without reaching the end of it
                GlobalItems.TutMon.EndTutorial();

                // Send the details off to analytics
                BravodexAnalytics.SendTutMon(GlobalItems.TutMon, GlobalItems.BravodexMode);
            }

            // Set to false here and never set true in this class. As a result, the overlay tour
            // leaves out the hand-swap step.
            FlagLandscape = false;

            SetContentView(Resource.Layout.activity_universal);

            // Every later use indexes 0 to 4. Adding a cell means changing this size, these
            // lookups and the loops that assume five.
            _resultCells = new ResultCellView[5];
            _resultCells[0] = FindViewById<ResultCellView>(Resource.Id.resultCell0);
            _resultCells[1] = FindViewById<ResultCellView>(Resource.Id.resultCell1);
            _resultCells[2] = FindViewById<ResultCellView>(Resource.Id.resultCell2);
            _resultCells[3] = FindViewById<ResultCellView>(Resource.Id.resultCell3);
            _resultCells[4] = FindViewById<ResultCellView>(Resource.Id.resultCell4);

            _logoBanner = FindViewById<Bravodex.Views.LogoBannerView>(Resource.Id.banner);

            _buttonStartMeasurement = FindViewById<RoundedButton>(Resource.Id.buttonStartMeasurement);

            _buttonModeBack = FindViewById<ImageButton>(Resource.Id.buttonModeBack);

            _frameAvgResult = FindViewById<RelativeLayout>(Resource.Id.frameAvgResult);
            _frameResultsTable = FindViewById<FrameLayout>(Resource.Id.frameResultsTable);
            _frameVideo = FindViewById<FrameLayout>(Resource.Id.frameVideo);

            _modeAnimation = FindViewById<VideoView>(Resource.Id.videoMode);

            _textViewAvgLabel = FindViewById<TextView>(Resource.Id.textViewAvgLabel);
            _textViewAvgResult = FindViewById<TextView>(Resource.Id.textViewAvgResult);
            _buttonAvgClear = FindViewById<ImageButton>(Resource.Id.buttonAvgClear);
            _buttonAvgSave = FindViewById<ImageButton>(Resource.Id.buttonAvgSave);
            _buttonAvgSaved = FindViewById<ImageButton>(Resource.Id.buttonAvgSaved);

            rlWarnings = FindViewById<RelativeLayout>(Resource.Id.rlWarnings);

            buttonWarningDetail = FindViewById<Button>(Resource.Id.buttonWarningDetail);
            buttonWarningLeft = FindViewById<Button>(Resource.Id.buttonWarningLeft);
            buttonWarningRight = FindViewById<Button>(Resource.Id.buttonWarningRight);

            tvWarningTop = FindViewById<TextView>(Resource.Id.tvWarningTop);
            tvWarningBottom = FindViewById<TextView>(Resource.Id.tvWarningBottom);

            // This call must come after the result cells and frames are looked up. It reads
            // _resultCells[0] for its height and rewrites the layout parameters of the mode-back
            // button, results table, average frame, video frame and video view.
            SetupForPortrait();

            _guideView = FindViewById<GuideView>(Resource.Id.guideView1);

            // We listen to the guide's events
            _guideView.OnGotIt += GuideGotIt;
            _guideView.OnBack += GuideBack;
            _guideView.OnNext += GuideNext;
            // Fading ends in GuideFaded, which issues DoneFade. DoneFade restores real data, hides
            // the overlay and unlocks orientation.
            _guideView.OnDoneFading += GuideFaded;

            // Same view id as _frameAvgResult above; both fields point at one view, typed
            // differently.
            _avgFrame = FindViewById<FramedRelativeLayout>(Resource.Id.frameAvgResult);

            // The save and clear buttons under the average are sized here in pixels from
            // GlobalItems.ButtonSize and the display density.
            SetAvgButtonSizes();

            _logoBanner.LogoBannerButtonRight += (sender, e) =>
                {
                    StartActivity(typeof(ActivitySettingsMain));
                };

            // A fresh dialog is inflated on each tap, so all four radios start unchecked. Clicking
            // one calls DoHelp with 0 (full tutorial), 1 (overlay tour), 2 (support request) or 3
            // (help web page). DoHelp then cancels the dialog stored in m_HelpDialog.
            _logoBanner.LogoBannerButtonLeft += (sender, e) =>
                {
                    AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    View layout = LayoutInflater.Inflate(Resource.Layout.dialog_help, null);
                    dialog.SetView(layout);

                    RadioButton radioFullTutorial = layout.FindViewById<RadioButton>(Resource.Id.radioFullTutorial);
                    radioFullTutorial.Checked = false;
                    radioFullTutorial.Click += (s, e1) =>
                    {
                        DoHelp(0);
                    };

                    RadioButton radioOverlayTutorial = layout.FindViewById<RadioButton>(Resource.Id.radioOverlayTutorial);
                    radioOverlayTutorial.Checked = false;
                    radioOverlayTutorial.Click += (s, e1) =>
                    {
                        DoHelp(1);
                    };

                    RadioButton radioSupportRequest = layout.FindViewById<RadioButton>(Resource.Id.radioSupportRequest);
                    radioSupportRequest.Checked = false;
                    radioSupportRequest.Click += (s, e1) =>
                    {
                        DoHelp(2);
                    };

                    RadioButton radioInstructionalVideos = layout.FindViewById<RadioButton>(Resource.Id.radioInstructionalVideos);
                    radioInstructionalVideos.Checked = false;
                    radioInstructionalVideos.Click += (s, e1) =>
                    {
                        DoHelp(3);
                    };

                    // The negative button only closes the dialog; OnHelpCancel does nothing.
                    dialog.SetNegativeButton(Resource.String.generic_cancel, OnHelpCancel);
                    m_HelpDialog = dialog.Create();
                    m_HelpDialog.Show();
                };

            _buttonStartMeasurement.Click += _buttonStartMeasurement_Click;

            // The icon follows the current mode. OnResume sets it again, so a mode change made
            // elsewhere shows on return.
            _buttonModeBack.SetImageDrawable(GetDrawable(UtilityClass.GetModeBackIconId(GlobalItems.BravodexMode)));
            _buttonModeBack.ClipToOutline = true;
            // If the main activity is already on the stack, finishing returns to it. Otherwise it
            // is started with ClearTop so no duplicate sits above it. OnBackPressed and the
            // no-phone cancel button use the same logic.
            _buttonModeBack.Click += (sender, e) =>
                {
                    if (GlobalItems.MainActivityShown)
                    {
                        Finish();
                    }
                    else
                    {
                        Intent mainIntent = new Intent(this, typeof(MainActivity));
                        mainIntent.AddFlags(ActivityFlags.ClearTop);
                        StartActivity(mainIntent);
                    }
                };

            for (int i = 0; i < 5; i++)
            {
                // The index is stored in the cell so a clear tap reports the matching list
                // position, which ResultCellClicked passes to RemoveAt.
                _resultCells[i].Index = i;
                _resultCells[i].ClickHandler += ResultCellClicked;
            }

            _buttonAvgClear.Click += _buttonAvgClear_Click;
            _buttonAvgSave.Click += _buttonAvgSave_Click;
            _buttonAvgSaved.Click += _buttonAvgSaved_Click;

            // The detail button either opens the full warning screen or refreshes the banner. The
            // left and right arrows page through the average's consolidated warnings.
            buttonWarningDetail.Click += ButtonWarnings_Click;
            buttonWarningLeft.Click += ButtonWarningLeft_Click;
            buttonWarningRight.Click += ButtonWarningRight_Click;

            _buttonStartMeasurement.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            _textViewAvgLabel.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);

            _textViewAvgResult.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);

            tvWarningTop.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            tvWarningTop.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);

            // New with API 26+.
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(_textViewAvgResult, 15, 32, 1, (int)Android.Util.ComplexUnitType.Sp);
            // Text shrinks or grows in 1 sp steps within each range: 15 to 32 sp for the average
            // result, 10 to 18 sp for the top warning line and 10 to 20 sp for the bottom line.
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(tvWarningTop, 10, 18, 1, (int)Android.Util.ComplexUnitType.Sp);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(tvWarningBottom, 10, 20, 1, (int)Android.Util.ComplexUnitType.Sp);

            // FlagHasClearedAverage starts false for each new instance and is set once the user
            // clears all results.
            FlagForceFirstTimeOnly = GlobalItems.FlagTutorialMode;
            FlagHasClearedAverage = false;

            // We create a list of colors for the warning buttons states
            int[][] btnStates = new int[][] {
                new int[] { -Android.Resource.Attribute.StateEnabled },
                new int[] { Android.Resource.Attribute.StateEnabled }
            };

            // A ColorStateList uses the first state set that matches. A disabled arrow (minus
            // StateEnabled) is therefore gray, and an enabled one falls through to black.
            int[] btnColors = new int[] {
                Android.Graphics.Color.Gray.ToArgb(), // Not enabled
                Android.Graphics.Color.Black.ToArgb(), // Enabled
            };

            Android.Content.Res.ColorStateList btnColorStates = new ColorStateList(btnStates, btnColors);
            buttonWarningLeft.SetTextColor(btnColorStates);
            buttonWarningRight.SetTextColor(btnColorStates);

            // music still plays even if I'm on the sliding measurement page
            VolumeControlStream = Android.Media.Stream.Music;
        }

        /// <summary>
        /// The system back key behaves like the mode-back button: finish when the main activity is
        /// underneath, otherwise bring it up with ClearTop.
        /// </summary>
        public override void OnBackPressed()
        {
            if (GlobalItems.MainActivityShown)
            {
                Finish();
            }
            else
            {
                Intent mainIntent = new Intent(this, typeof(MainActivity));
                mainIntent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(mainIntent);
            }
        }

        /// <summary>
        /// Starts the per-view animations of the cells, start button and average frame. If any of
        /// them throws, the error is reported and the activity finishes.
        /// </summary>
        protected override void OnStart()
        {
            // Do animations
            try
            {
                foreach (ResultCellView rcv in _resultCells)
                {
                    rcv.OnStart();
                }
                _buttonStartMeasurement.OnStart();
                _avgFrame.OnStart();
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("UniversalBravodexActivity", "OnStart", ex);
                Finish();
            }

            // The point-to-point object flag is the inverse of the phone flag. Because OnStart
            // runs before OnResume, StartVideo sees the new value and picks between the object and
            // edge distance videos in BLE mode.
            if (GlobalItems.S.FlagUsePhone)
            {
                GlobalItems.S.FlagObjPoint2Point = false;
            }
            else
            {
                GlobalItems.S.FlagObjPoint2Point = true;
            }

            base.OnStart();
        }

        /// <summary>
        /// Counterpart of OnStart; here a failure is only reported and the activity stays open.
        /// </summary>
        protected override void OnStop()
        {
            // Do animations
            try
            {
                foreach (ResultCellView rcv in _resultCells)
                {
                    rcv.OnStop();
                }
                _avgFrame.OnStop();
                _buttonStartMeasurement.OnStop();
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("UniversalBravodexActivity", "OnStop", ex);
            }

            base.OnStop();
        }

        /// <summary>
        /// The GotIt, Back and Next handlers ignore events once the guide is inactive, so stray
        /// taps during the fade do nothing.
        /// </summary>
        private void GuideGotIt(object sender, EventArgs ea)
        {
            if (FlagGuideActive)
            {
                UpdateGuide((int)GuideView.GuideAction.GotIt);
            }
        }

        private void GuideBack(object sender, EventArgs ea)
        {
            if (FlagGuideActive)
            {
                UpdateGuide((int)GuideView.GuideAction.Back);
            }
        }

        private void GuideNext(object sender, EventArgs ea)
        {
            if (FlagGuideActive)
            {
                UpdateGuide((int)GuideView.GuideAction.Next);
            }
        }

        /// <summary>
        /// Unlike the other three, this runs regardless of FlagGuideActive. GotIt, Back past the
        /// start and Next past the end all clear that flag before the fade ends, yet DoneFade still
        /// has to restore data and orientation.
        /// </summary>
        private void GuideFaded(object sender, EventArgs ea)
        {
            UpdateGuide((int)GuideView.GuideAction.DoneFade);
        }

        /// <summary>
        /// Starts the demo tour. It locks orientation, shows the overlay, swaps the real list for
        /// four fake results, and builds a fixed step list walked with Back and Next.
        /// </summary>
        private void StartOverlayGuide(object s, EventArgs ea)
        {
            FlagGuideActive = true;
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Locked;
            _guideView.Visibility = ViewStates.Visible;

            // Now load some demo data for the tutorial
            _guideSteps = new List<GuideStepSetup>();
            // The real list object is kept aside, not copied, and the demo list is a new object,
            // so real results are untouched until DoneFade puts them back.
            _backup = GlobalItems.Measurements;
            GlobalItems.Measurements = new List<Measurement>();
            _demoMeasurement = 1.6;
            if (GlobalItems.BravodexMode == BravodexModes.AngleLevel || GlobalItems.BravodexMode == BravodexModes.AngleProtractor)
            {
                _demoMeasurement = 90;
            }
            // With base 1.6 the fake results are 1.584, 1.6, 1.648 and 1.344, the last created
            // with false. In angle modes they are 89.1, 90, 92.7 and 75.6. Four entries means the
            // fourth cell, which the delete step targets, is filled.
            GlobalItems.Measurements.Add(new Bravodex.Model.Measurement(_demoMeasurement * 0.99, true, GlobalItems.BravodexMode));
            GlobalItems.Measurements.Add(new Bravodex.Model.Measurement(_demoMeasurement, true, GlobalItems.BravodexMode));
            GlobalItems.Measurements.Add(new Bravodex.Model.Measurement(_demoMeasurement * 1.03, true, GlobalItems.BravodexMode));
            GlobalItems.Measurements.Add(new Bravodex.Model.Measurement(_demoMeasurement * 0.84, false, GlobalItems.BravodexMode));

            // Refreshed before the first step so the cells, average and warning banner already
            // show the demo data the steps point at.
            UpdateResultDisplay();

            // Steps run in list order, not by Step number: 0, 1, 2, 3, 4, 9, 12, 5, 14, 15, 20,
            // then 17. That is twelve entries while FlagLandscape is false.
            _guideSteps.Add(new GuideStepSetup() { Step = 0, ForceTap = false, TapThrough = false });     // Animation
            _guideSteps.Add(new GuideStepSetup() { Step = 1, ForceTap = false, TapThrough = false });     // Mode back button
            _guideSteps.Add(new GuideStepSetup() { Step = 2, ForceTap = false, TapThrough = false });     // Start measurement
            _guideSteps.Add(new GuideStepSetup() { Step = 3, ForceTap = false, TapThrough = false });     // Result 1
            _guideSteps.Add(new GuideStepSetup() { Step = 4, ForceTap = false, TapThrough = false });     // Result 2

            _guideSteps.Add(new GuideStepSetup() { Step = 9, ForceTap = false, TapThrough = false });    // Warning
            _guideSteps.Add(new GuideStepSetup() { Step = 12, ForceTap = false, TapThrough = false });    // Result Delete

            _guideSteps.Add(new GuideStepSetup() { Step = 5, ForceTap = false, TapThrough = false });     // Avg

            _guideSteps.Add(new GuideStepSetup() { Step = 14, ForceTap = false, TapThrough = false });     // Avg save
            _guideSteps.Add(new GuideStepSetup() { Step = 15, ForceTap = false, TapThrough = false });     // Avg clear

            _guideSteps.Add(new GuideStepSetup() { Step = 20, ForceTap = false, TapThrough = false });     // Saved Measurements

            if (FlagLandscape)
            {
                _guideSteps.Add(new GuideStepSetup() { Step = 18, ForceTap = false, TapThrough = false });     // Hand Swap
            }

            _guideSteps.Add(new GuideStepSetup() { Step = 17, ForceTap = false, TapThrough = false });     // Settings
            GuideStep = 0;

            // Traverse shows the current step, index 0 here, without moving.
            UpdateGuide((int)GuideView.GuideAction.Traverse);
        }

        /// <summary>
        /// Applies one guide action and, when the result lands on a valid step, points the overlay
        /// at that step's view with its text. Back and Next move GuideStep by one. Leaving either
        /// end of the list, or GotIt, starts the fade and clears FlagGuideActive. DoneFade performs
        /// the cleanup after that fade.
        /// </summary>
        private void UpdateGuide(int action = 0)
        {
            int total = _guideSteps.Count;

            bool flagNew = false;

            if (action == (int)GuideView.GuideAction.Traverse)
            {
                flagNew = true;
            }
            else if (action == (int)GuideView.GuideAction.Back)
            {
                // Example: on step 0, Back makes GuideStep -1. That is below zero, so the guide
                // fades instead of showing a step.
                GuideStep--;
                if (GuideStep < 0)
                {
                    _guideView.FadeAway();
                    FlagGuideActive = false;
                }
                else
                {
                    flagNew = true;
                }
            }
            else if (action == (int)GuideView.GuideAction.Next)
            {
                // Example: with twelve steps, Next from index 11 gives 12. That equals the count,
                // so the guide fades.
                GuideStep++;
                if (GuideStep >= total)
                {
                    _guideView.FadeAway();
                    FlagGuideActive = false;
                }
                else
                {
                    flagNew = true;
                }
            }
            else if (action == (int)GuideView.GuideAction.GotIt)
            {
                _guideView.FadeAway();
                FlagGuideActive = false;
            }
            else if (action == (int)GuideView.GuideAction.DoneFade)
            {
                // Puts back the list saved by the demo tour. Tutorial guides never set _backup, so
                // in that case the real list is already in place.
                if (_backup != null)
                {
                    GlobalItems.Measurements = _backup;
                }

                // Marshalled to the UI thread because DoneFade can arrive from the GuideView fade
                // callback. The display is refreshed so restored real results replace the demo
                // ones, and orientation is returned to the sensor.
                RunOnUiThread(() =>
                {
                    _guideView.Visibility = ViewStates.Invisible;
                    UpdateResultDisplay();

                    RequestedOrientation = Android.Content.PM.ScreenOrientation.Sensor;

                    FlagGuideActive = false;
                });
            }

            if (flagNew)
            {
                string message = "";

                // A Step value with no matching case leaves the overlay on its previous target.
                switch (_guideSteps[GuideStep].Step)
                {
                    case 0: // Animation
                        _guideView.SetTarget(_modeAnimation, GetString(Resource.String.guide_Animation), 50, 15, 1f, false, false, 16f, 4);
                        break;
                    case 1: // Mode back button
                        _guideView.SetTarget(_buttonModeBack, GetString(Resource.String.guide_ModeBack), 90, 85, 1f, false, false, 16f, 4);
                        break;
                    case 2: // Start measurement
                        message = GetString(Resource.String.guide_StartMeasurement);
                        // The %1 placeholder in the hint is replaced with the start button's own
                        // label text.
                        message = message.Replace("%1", GetString(Resource.String.button_start_measurement));
                        _guideView.SetTarget(_buttonStartMeasurement, message, 50, 90, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        // The TutorialSteps cases set a settings flag in the same way once their
                        // hint is shown. PrepTutorialOverlayGuide skips any hint whose flag is
                        // set, and OnPause saves settings so the flags persist.
                        GlobalItems.S.FlagTutStartM1 = true;
                        break;
                    case 3: // Result 1
                        _guideView.SetTarget(_resultCells[0], GetString(Resource.String.guide_Result1), 50, 50, 1f, false, false, 16f, 4);
                        break;
                    case 4: // Result 2
                        _guideView.SetTarget(_resultCells[1], GetString(Resource.String.guide_Result2), 50, 50, 1f, false, false, 16f, 4);
                        break;
                    case 5: // Avg
                        _guideView.SetTarget(_frameAvgResult, GetString(Resource.String.guide_Avg), 50, 50, 1f, false, false, 16f, 4);
                        break;
                    case 9: // Warning
                        _guideView.SetTarget(rlWarnings, GetString(Resource.String.guide_Warning), 50, 50, 1f, false, false, 16f, 4);
                        break;
                    case 11: // Result Delete
                    // Both Step values target the clear button of the fourth cell, which the demo
                    // data fills.
                    case 12: // Result Delete
                        _guideView.SetTarget(_resultCells[3]._buttonClear, GetString(Resource.String.guide_ResultDelete), 100, 50, 1f, false, false, 16f, 4);
                        break;
                    case 14: // Avg 
                        _guideView.SetTarget(_buttonAvgSave, GetString(Resource.String.guide_AvgSave), 0, 50, 1f, false, false, 16f, 4);
                        break;
                    case 15:
                        _guideView.SetTarget(_buttonAvgClear, GetString(Resource.String.guide_AvgClear), 100, 50, 1f, false, false, 16f, 4);
                        break;
                    case 17: // Settings
                        _guideView.SetTarget(_logoBanner.buttonRight, GetString(Resource.String.guide_Settings), 0, 85, 1f, false, false, 16f, 4);
                        break;
                    case 18: // HandSwap
                        _guideView.SetTarget(_buttonHandSwap, GetString(Resource.String.guide_HandSwap), 50, 50, 1f, false, false, 16f, 4);
                        break;
                    case 20: // Saved Measurements
                        _guideView.SetTarget(_buttonAvgSaved, GetString(Resource.String.button_live_measurements), 10, 50, 1f, false, false, 16f, 4);
                        break;
                    // Steps from here on use TutorialSteps values, which start at 1000, so they
                    // cannot collide with the overlay tour numbers above.
                    case (int)UtilityClass.TutorialSteps.ModeBackTap: // Tutorial steps start at 1000
                        _guideView.SetTarget(_buttonModeBack, GetString(Resource.String.guide_ModeBack), 90, 85, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        break;
                    case (int)UtilityClass.TutorialSteps.FirstResult:
                        message = GetString(Resource.String.guide_Result1) + ". ";
                        message += GetString(Resource.String.guide_IfSuccessful) + " ";
                        message += GetString(Resource.String.guide_ResultDeleteOrCheck);
                        _guideView.SetTarget(_resultCells[0], message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutResultWhite = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.Flasher:
                        // The hint starts with a details or save prompt, chosen from the first
                        // result's warnings, and then appends the general warning text.
                        message = PrepTutmeasurementFeedback();
                        message += GetString(Resource.String.guide_Warning);
                        _guideView.SetTarget(rlWarnings, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutResultYellow = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.Clear:
                        message = GetString(Resource.String.guide_TutClear);
                        _guideView.SetTarget(_resultCells[0]._buttonClear, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutResultClear = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.AvgWhite:
                        message = GetString(Resource.String.guide_Avg);
                        message = message + ". " + GetString(Resource.String.guide_TutAverage);
                        _guideView.SetTarget(_avgFrame, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutAvgWhite = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.Save:
                        message = GetString(Resource.String.guide_AvgSave);
                        _guideView.SetTarget(_buttonAvgSave, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutSave1 = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.AvgClear:
                        message = GetString(Resource.String.guide_AvgClear);
                        _guideView.SetTarget(_buttonAvgClear, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutAvgClear = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.AvgYellow:
                        message = GetString(Resource.String.guide_Avg);
                        message = message + ". " + GetString(Resource.String.guide_TutAverageYellow);
                        _guideView.SetTarget(_avgFrame, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutAvgYellow = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.AvgInfo:
                        message = GetString(Resource.String.guide_Warning);
                        _guideView.SetTarget(rlWarnings, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutAvgInfo = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.Save2:
                        message = GetString(Resource.String.guide_RestartToSave);
                        _guideView.SetTarget(_buttonAvgSaved, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutSave2 = true;
                        break;
                    case (int)UtilityClass.TutorialSteps.StartM2:
                        message = GetString(Resource.String.guide_TakeNextTutorial);
                        _guideView.SetTarget(_buttonStartMeasurement, message, 50, 50, 1f, _guideSteps[GuideStep].TapThrough, _guideSteps[GuideStep].ForceTap, 16f, 4);
                        GlobalItems.S.FlagTutStartM2 = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Collects every guide string the overlay can show and returns the longest. The strict
        /// greater-than keeps the first of several equally long strings, and an empty string is
        /// returned only if all are empty.
        /// </summary>
        private string GetLongestGuideString()
        {
            List<string> strings = new List<string>();
            strings.Add(GetString(Resource.String.guide_Animation));
            strings.Add(GetString(Resource.String.guide_ModeBack));
            strings.Add(GetString(Resource.String.guide_StartMeasurement));
            strings.Add(GetString(Resource.String.guide_Result1));
            strings.Add(GetString(Resource.String.guide_Result2));
            strings.Add(GetString(Resource.String.guide_Avg));
            strings.Add(GetString(Resource.String.guide_Warning));
            strings.Add(GetString(Resource.String.guide_WarningOne));
            strings.Add(GetString(Resource.String.guide_ResultDelete));
            strings.Add(GetString(Resource.String.guide_AvgSave));
            strings.Add(GetString(Resource.String.guide_AvgClear));
            strings.Add(GetString(Resource.String.guide_Settings));
            strings.Add(GetString(Resource.String.guide_HandSwap));
            strings.Add(GetString(Resource.String.guide_Next));
            strings.Add(GetString(Resource.String.guide_Result1));
            strings.Add(GetString(Resource.String.guide_IfSuccessful));
            strings.Add(GetString(Resource.String.guide_ResultDeleteOrCheck));
            strings.Add(GetString(Resource.String.guide_TapThisForDetails));
            strings.Add(GetString(Resource.String.guide_TapThisToSave));
            strings.Add(GetString(Resource.String.guide_TwoResults));
            strings.Add(GetString(Resource.String.guide_TapTheCheckmark));
            strings.Add(GetString(Resource.String.guide_TwoMeasurements));
            // %1 becomes "8" when BLE is in use and "4" otherwise, so the measured length matches
            // what would be displayed.
            strings.Add(GetString(Resource.String.guide_TapHighlighted).Replace("%1", GlobalItems.S.FlagUseBLE ? "8" : "4"));
            strings.Add(GetString(Resource.String.guide_TapThisToEndTutorial).Replace("%1", GlobalItems.S.FlagUseBLE ? "8" : "4"));
            strings.Add(GetString(Resource.String.guide_TutUnitInformation));
            strings.Add(GetString(Resource.String.guide_TutTapToReread));
            strings.Add(GetString(Resource.String.guide_TutConvertInformation));
            strings.Add(GetString(Resource.String.guide_TutClear));                 // Avg clear
            strings.Add(GetString(Resource.String.guide_TutAverage));
            strings.Add(GetString(Resource.String.guide_RestartToSave));
            strings.Add(GetString(Resource.String.guide_TutAverageYellow));
            strings.Add(GetString(Resource.String.guide_TakeNextTutorial));

            int longest = 0;
            string bobTheValue = "";
            foreach (string str in strings)
            {
                if (str.Length > longest)
                {
                    longest = str.Length;
                    bobTheValue = str;
                }
            }

            return bobTheValue;
        }

        /// <summary>
        /// Flips the handedness setting, saves it, and recreates the activity so the layout is
        /// rebuilt for the other hand.
        /// </summary>
        private void _buttonHandSwap_Click(object sender, EventArgs e)
        {
            // Swap the hand we are using
            GlobalItems.S.FlagRightHanded = !GlobalItems.S.FlagRightHanded;
            GlobalItems.S.Save();

            // restart activity
            Recreate();
        }

        /// <summary>
        /// Skipped entirely when OnCreate returned early. Otherwise it pauses the banner and video,
        /// hides the overlay, and in tutorial mode stops the pulse and keep-alive timer. It then
        /// saves settings and may release BLE.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            if (flagCreated)
            {
                _logoBanner.PauseAnimation();

                try
                {
                    _modeAnimation.StopPlayback();
                }
                catch (Exception ex1)
                {
                    BravodexAnalytics.HandleException("UniversalBravodexActivity", "OnPause", ex1, new List<string>() { "VideoView.StopPlayback() failed" });
                }

                try
                {
                    _guideView.Visibility = ViewStates.Invisible;
                }
                catch (Exception ex1)
                {
                    BravodexAnalytics.HandleException("UniversalBravodexActivity", "OnPause", ex1, new List<string>() { "_guideView.Visibility = Invisible: failed" });
                }

                if (GlobalItems.FlagTutorialMode)
                {
                    try
                    {
                        // flashyButtonAni exists only if a tutorial guide ran with no
                        // measurements. Any exception from cancelling it is ignored.
                        flashyButtonAni.Cancel();
                    }
                    catch (Exception ex2) { }

                    if (m_KeepAliveTimer != null)
                    {
                        m_KeepAliveTimer.Stop();
                        m_KeepAliveTimer.Dispose();
                        m_KeepAliveTimer = null;
                    }
                }

                // Saving here persists the tutorial flags set by UpdateGuide.
                // FlagBackFromUniversal marks for other screens that this one was left.
                GlobalItems.S.Save();
                GlobalItems.FlagBackFromUniversal = true;

                // Skipped when the user is going to the measuring screen or on the first-time run,
                // so the connection stays open for that use.
                if (flagCloseBLE)
                {
                    try
                    {
                        if (GlobalItems.mBLE != null)
                        {
                            GlobalItems.mBLE.Stop();
                            GlobalItems.mBLE.Dispose();
                            GlobalItems.mBLE = null;
                        }
                    }
                    catch (Exception ex2) { }
                }
            }
        }

        /// <summary>
        /// Rebuilds everything from global state on each return: warning index, results, average,
        /// banner, mode icon, optional flash, video and tutorial hints. Exceptions inside are
        /// reported rather than thrown, and the prompt check still runs afterwards.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Saved-measurement screens opened from elsewhere return to the main screen unless a
            // button here sets this to Universal.
            GlobalItems.eSavedMeasurementReturnTo = GlobalItems.MeasureUsingReturnTo.Main;

            if (flagCreated)
            {
                // Assumes the connection should be released on the next pause unless something
                // below or a later click clears the flag.
                flagCloseBLE = true;

                try
                {
                    // Incase they were disabled
                    GlobalItems.CheckValidMeasureUsing();

                    // Resets the start button to solid orange, stopping any leftover tutorial
                    // pulse colour.
                    _buttonStartMeasurement.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.colorOrange)));
                    // First time wizard
                    if (GlobalItems.S.FlagFirstTime)
                    {
                        // On the very first run the BLE connection is kept across the next pause,
                        // and the first-time flag is cleared and saved so this happens once.
                        flagCloseBLE = false;
                        GlobalItems.S.FlagFirstTime = false;
                        GlobalItems.S.Save();
                    }

                    // Each result's derived values are recalculated before display, as settings
                    // may have changed while away.
                    foreach (Bravodex.Model.Measurement measurement in GlobalItems.Measurements)
                    {
                        measurement.UpdateSpecificResultsMk3(false);
                    }

                    UpdateResultDisplay();

                    // The banner is refreshed on every resume, after UpdateResultDisplay has built
                    // the current average.
                    UpdateWarningBanner(false, 0);

                    if (GlobalItems.FlagShowCritique && !GlobalItems.FlagTutorialMode)
                    {
                        int count = GlobalItems.Measurements.Count;
                    }

                    // Don't do it again even if they go back
                    GlobalItems.FlagShowCritique = false;

                    _buttonModeBack.SetImageDrawable(GetDrawable(UtilityClass.GetModeBackIconId(GlobalItems.BravodexMode)));

                    // A one-step guide pointing at the mode-back button, with ForceTap and
                    // TapThrough set, is shown once and then its request flag is cleared.
                    if (GlobalItems.FlagModeBackTap)
                    {
                        // Kick off a mini guide to read the indicator
                        _guideSteps = new List<GuideStepSetup>();
                        GuideStepSetup gss = new GuideStepSetup();
                        gss.Step = (int)UtilityClass.TutorialSteps.ModeBackTap;
                        gss.ForceTap = true;
                        gss.TapThrough = true;
                        _guideSteps.Add(gss);
                        FlagGuideActive = true;

                        _guideView.Visibility = ViewStates.Visible;

                        GuideStep = 0;
                        UpdateGuide((int)GuideView.GuideAction.Traverse);

                        GlobalItems.FlagModeBackTap = false;
                    }
                    else
                    {
                        // Otherwise the current mode is recorded as used in settings and the
                        // overlay stays hidden.
                        GlobalItems.S.ModesUsed.MarkMode(GlobalItems.BravodexMode);
                        _guideView.Visibility = ViewStates.Invisible;
                    }

                    _logoBanner.RunAnimation();

                    // The value is captured before it is cleared so PrepTutorialOverlayGuide can
                    // add the result-flash hint only right after a new measurement.
                    bool currentFlagFlashResult = GlobalItems.FlagFlashResult;

                    if (GlobalItems.FlagFlashResult)
                    {
                        GlobalItems.FlagFlashResult = false;
                        GlobalItems.S.FlagObjectOnly = false;

                        // The newest result sits at index 0. It is marked completed, and if it is
                        // good the current mode's tutorial counts as completed.
                        if (GlobalItems.Measurements.Count >= 1)
                        {
                            GlobalItems.Measurements[0].MeasurementCompleted(true);
                            if (GlobalItems.Measurements[0].IsGood())
                            {
                                GlobalItems.S.TutorialsCompleted.MarkMode(GlobalItems.BravodexMode);
                            }
                        }

                        // Flash the result where we came from
                        try
                        {
                            // The first result cell and the average frame flash together. Phase
                            // one starts after 350 ms, and OnAnimationEnd chains phase two.
                            ObjectAnimator ani1 = _resultCells[0].FlashPhase1();
                            ObjectAnimator ani2 = _avgFrame.FlashPhase1();

                            _flashPhase = 1;
                            _flashAni = new AnimatorSet();
                            _flashAni.PlayTogether(ani1, ani2);
                            _flashAni.AddListener(this);
                            _flashAni.StartDelay = 350;
                            _flashAni.Start();
                        }
                        catch (Exception ex1)
                        {
                            BravodexAnalytics.HandleException("UniversalBravodexActivity", "OnResume", ex1, new List<string>() { "FlashAni Setup" });
                        }
                    }

                    // Restarted on every resume because OnPause stops playback.
                    StartVideo();

                    // Puts back the remembered warning page on the average and publishes its
                    // warnings and index globally for the detail screen.
                    if (GlobalItems.AverageM != null)
                    {
                        GlobalItems.AverageM.WarningIdx = LastWarningIdx;
                        GlobalItems.Warnings = GlobalItems.AverageM.ConsolidatedWarnings;
                        GlobalItems.WarningIndex = GlobalItems.AverageM.WarningIdx;
                    }

                    if (GlobalItems.FlagTutorialMode)
                    {
                        // Kick off a little guide to read the indicator
                        PrepTutorialOverlayGuide(currentFlagFlashResult);

                        // The "your turn" popup appears once, guarded by a global flag. It cannot
                        // be dismissed except through its OK button, whose handler does nothing.
                        if (!GlobalItems.FlagTutUserTurnPopup)
                        {
                            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            builder.SetTitle(Resource.String.popup_tutorial);
                            builder.SetMessage(Resource.String.popup_tutorial_user_turn);
                            builder.SetPositiveButton(Resource.String.generic_ok, OnTutUserTurnPopup);
                            builder.SetCancelable(false);
                            builder.Create().Show();

                            GlobalItems.FlagTutUserTurnPopup = true;
                        }

                        // With a connected device in tutorial mode, a keep-alive request is sent
                        // at once and then every 10 s from a System.Timers.Timer. Its Elapsed
                        // handler runs on a thread-pool thread, not the UI thread.
                        if (GlobalItems.mBLE != null && GlobalItems.mBLE.IsConnected())
                        {
                            // We should tell the device every so often to not turn itself off
                            GlobalItems.mBLE.RequestKeepAlive();

                            m_KeepAliveTimer = new System.Timers.Timer();
                            m_KeepAliveTimer.Interval = System.TimeSpan.FromMilliseconds(10000).TotalMilliseconds;
                            m_KeepAliveTimer.Elapsed += ((object sender, System.Timers.ElapsedEventArgs ea) =>
                            {
                                try
                                {
                                    GlobalItems.mBLE.RequestKeepAlive();
                                }
                                catch (Exception ex)
                                {
                                    // If a request throws, the timer stops and disposes itself and
                                    // clears the field, so it does not keep firing into a failing
                                    // connection.
                                    BravodexAnalytics.HandleException("UniversalBravodexActivity", "m_KeepAliveTimer_Elapsed", ex);
                                    m_KeepAliveTimer.Stop();
                                    m_KeepAliveTimer.Dispose();
                                    m_KeepAliveTimer = null;
                                }
                            });
                            m_KeepAliveTimer.Start();
                        } // End KeepALive magic                   
                    }
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("UniversalBravodexActivity", "OnResume", ex);
                }

                // This runs after the try block, so the prompt activity can open even when earlier
                // resume steps failed.
                if (ActivityGetBravodexPro.ShouldShowGetBravodexProPrompt(false))
                {
                    StartActivity(typeof(ActivityGetBravodexPro));
                }
            } // created
        } // OnResume

        private void OnTutUserTurnPopup(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds tutorial hints from the current results, leaving out hints whose settings flag
        /// says they were shown. Example: one good result, no flags set: FirstResult, then StartM2.
        /// One bad result after a measurement: Flasher, Clear, StartM2. No results: the start
        /// button pulses, and the start hint is added once.
        /// </summary>
        private void PrepTutorialOverlayGuide(bool flashResult)
        {
            // Kick off a little guide to read the indicator
            // Add some steps to the guide
            _guideSteps = new List<GuideStepSetup>();

            // First measurement - if available, add it
            if (GlobalItems.Measurements.Count >= 1)
            {
                if (GlobalItems.Measurements[0].IsGood())
                {
                    GlobalItems.S.TutorialsCompleted.MarkMode(GlobalItems.BravodexMode);

                    if (!GlobalItems.S.FlagTutResultWhite)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.FirstResult, ForceTap = false, TapThrough = false }); // First Result info
                    }
                }

                else
                {
                    if (flashResult)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.Flasher, ForceTap = false, TapThrough = false });   // Flasher info
                    }

                    if (!GlobalItems.S.FlagTutResultClear)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.Clear, ForceTap = false, TapThrough = true });            // Clear info
                    }
                }
            }

            // Second measurement - if available, add it
            if (GlobalItems.Measurements.Count >= 2)
            {
                // Relies on FlagAverageIsGood from the latest UpdateAverage. Every caller
                // refreshes the display before calling this method.
                if (FlagAverageIsGood)
                {
                    if (!GlobalItems.S.FlagTutAvgWhite)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.AvgWhite, ForceTap = false, TapThrough = false });    // Average is white info
                    }

                    if (!GlobalItems.S.FlagTutSave1)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.Save, ForceTap = false, TapThrough = true });        // Save info
                    }

                    if (!GlobalItems.S.FlagTutAvgClear)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.AvgClear, ForceTap = false, TapThrough = true });    // Avg clear info
                    }

                    if (!GlobalItems.S.FlagTutSave2)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.Save2, ForceTap = false, TapThrough = true });       // Save info
                    }
                }
                else
                {
                    if (!GlobalItems.S.FlagTutAvgYellow)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.AvgYellow, ForceTap = false, TapThrough = false });    // Average is yellow info
                    }

                    if (!GlobalItems.S.FlagTutAvgInfo)
                    {
                        _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.AvgInfo, ForceTap = false, TapThrough = false });      // ATAP info
                    }
                }
            }

            // With no results the start button pulses until OnPause or OnResume ends it.
            if (GlobalItems.Measurements.Count == 0)
            {
                // Flash the Start Measurement button until they tap it
                flashyButtonAni = ObjectAnimator.OfObject(_buttonStartMeasurement, "backgroundColor", new ArgbEvaluator(), GetColor(Resource.Color.colorOrange), GetColor(Resource.Color.lightOrange));
                flashyButtonAni.SetDuration(500);
                flashyButtonAni.RepeatCount = ObjectAnimator.Infinite;
                flashyButtonAni.RepeatMode = ValueAnimatorRepeatMode.Reverse;
                flashyButtonAni.Start();

                // Shown only once per instance and only if the start hint was never shown before.
                if (FlagForceFirstTimeOnly && !GlobalItems.S.FlagTutStartM1)
                {
                    FlagForceFirstTimeOnly = false;
                    _guideSteps.Add(new GuideStepSetup() { Step = 2, ForceTap = false, TapThrough = true });      // Start Measurement info
                }
            }
            else
            {
                if (!GlobalItems.S.FlagTutStartM2)
                {
                    _guideSteps.Add(new GuideStepSetup() { Step = (int)UtilityClass.TutorialSteps.StartM2, ForceTap = false, TapThrough = true });      // Start Measurement info
                }
            }

            // An empty list leaves the overlay and orientation as they are, so no empty guide is
            // shown.
            if (_guideSteps.Count > 0)
            {
                FlagGuideActive = true;

                RequestedOrientation = Android.Content.PM.ScreenOrientation.Locked;
                _guideView.Visibility = ViewStates.Visible;

                GuideStep = 0;
                UpdateGuide((int)GuideView.GuideAction.Traverse);
            }
        }

        /// <summary>
        /// Builds the first line of the flash hint. If the newest result has warnings, the user is
        /// told to tap for details; otherwise to tap to save. A null warnings list counts as empty.
        /// A CR LF pair ends the line before the caller appends more text.
        /// </summary>
        private string PrepTutmeasurementFeedback()
        {
            string retVal = "";
            // Index 0 is safe here because the Flasher step that calls this is added only when at
            // least one result exists.
            List<BravodexWarning> warnings = GlobalItems.Measurements[0].ConsolidatedWarnings;
            if (warnings == null)
            {
                warnings = new List<BravodexWarning>();
            }

            if (warnings.Count > 0)
            {
                String warn = GetString(Resource.String.guide_TapThisForDetails);
                warn += "\r\n";
                retVal += warn;
            }
            else
            {
                String warn = GetString(Resource.String.guide_TapThisToSave);
                warn += "\r\n";
                retVal += warn;
            }

            return retVal;
        }

        /// <summary>
        /// Picks a raw video for the current mode, with a separate set when BLE is used. Without
        /// BLE only five modes have a video. Any mode with no match gets id 0, and the video view
        /// is hidden instead.
        /// </summary>
        private void StartVideo()
        {
            _modeAnimation.SetOnCompletionListener(this);

            int id = 0;

            if (GlobalItems.S.FlagUseBLE)
            {
                switch (GlobalItems.BravodexMode)
                {
                    case BravodexModes.Distance:
                        {
                            // Set in OnStart as the inverse of FlagUsePhone.
                            if (GlobalItems.S.FlagObjPoint2Point)
                            {
                                id = Resource.Raw.distance_object;
                            }
                            else
                            {
                                id = Resource.Raw.distance_edge;
                            }
                            break;
                        }
                    case BravodexModes.Area:
                        id = Resource.Raw.area;
                        break;
                    case BravodexModes.Perimeter:
                        id = Resource.Raw.perimeter;
                        break;
                    case BravodexModes.Volume:
                        id = Resource.Raw.volume;
                        break;
                    case BravodexModes.AngleProtractor:
                        id = Resource.Raw.angle;
                        break;
                    case BravodexModes.AngleLevel:
                        id = Resource.Raw.angle_level;
                        break;
                    case BravodexModes.Height:
                        id = Resource.Raw.height_standing;
                        break;
                    case BravodexModes.HeightElevated:
                        id = Resource.Raw.height_crouched;
                        break;
                    case BravodexModes.DistanceInfinity:
                        id = Resource.Raw.distance_infinity;
                        break;
                    case BravodexModes.Diameter:
                        id = Resource.Raw.diameter_phone;
                        break;
                    case BravodexModes.DiameterOut:
                        id = Resource.Raw.diameter_out;
                        break;
                    case BravodexModes.DiameterBLE:
                        id = Resource.Raw.diameter_ble;
                        break;
                    case BravodexModes.DiameterOutBLE:
                        id = Resource.Raw.diameter_out_ble;
                        break;
                    case BravodexModes.DoubleEdge:
                        id = Resource.Raw.double_edge;
                        break;
                    default:
                        id = 0;
                        break;
                }
            }
            else
            {
                switch (GlobalItems.BravodexMode)
                {
                    case BravodexModes.Distance:
                        {
                            id = Resource.Raw.distance;
                            break;
                        }
                    case BravodexModes.Area:
                        id = Resource.Raw.area_no_ble;
                        break;
                    case BravodexModes.AngleProtractor:
                        id = Resource.Raw.angle_no_ble;
                        break;
                    case BravodexModes.AngleLevel:
                        id = Resource.Raw.angle_level_no_ble;
                        break;
                    case BravodexModes.Height:
                        id = Resource.Raw.height_standing_no_ble;
                        break;
                    default:
                        id = 0;
                        break;
                }
            }

            if (id != 0)
            {
                Android.Net.Uri videoPath = Android.Net.Uri.Parse("android.resource://" + ApplicationContext.PackageName + "/" + id.ToString());
                _modeAnimation.SetVideoURI(videoPath);
                _modeAnimation.Start();
            }
            else
            {
                _modeAnimation.Visibility = ViewStates.Invisible;
            }
        }

        public void OnAnimationCancel(Animator animation) { }
        /// <summary>
        /// After phase one, phase two of both views starts 500 ms later with this activity still
        /// listening. The end of phase two disposes the set and clears the field. Errors are
        /// reported rather than thrown.
        /// </summary>
        public void OnAnimationEnd(Animator animation)
        {
            try
            {
                if (_flashPhase == 1)
                {
                    _flashPhase = 2;
                    ObjectAnimator ani1 = _resultCells[0].FlashPhase2();
                    ObjectAnimator ani2 = _avgFrame.FlashPhase2();

                    _flashAni = new AnimatorSet();
                    _flashAni.PlayTogether(ani1, ani2);
                    _flashAni.AddListener(this);
                    _flashAni.StartDelay = (long)500;
                    _flashAni.Start();
                }
                else
                {
                    _flashAni.Dispose();
                    _flashAni = null;
                }
            }
            catch (Exception ex1)
            {
                BravodexAnalytics.HandleException("UniversalBravodexActivity", "OnAnimationEnd", ex1);
            }
        }
        public void OnAnimationRepeat(Animator animation) { }
        public void OnAnimationStart(Animator animation) { }

        /// <summary>
        /// Restarting on completion makes the mode video loop endlessly.
        /// </summary>
        public void OnCompletion(MediaPlayer mp)
        {
            _modeAnimation.Start();
        }

        /// <summary>
        /// Keeps BLE open for the measuring screen and dismisses any guide. If the phone is chosen
        /// but not allowed, a dialog offers to go back or pick another method. Otherwise it checks
        /// calibration data and location services, then opens the measuring screen, or the method
        /// picker when neither phone nor BLE is selected.
        /// </summary>
        private void _buttonStartMeasurement_Click(object sender, EventArgs e)
        {
            flagCloseBLE = false;

            if (FlagGuideActive)
            {
                UpdateGuide((int)GuideView.GuideAction.DoneFade);
            }

            if (!GlobalItems.AllowPhone && GlobalItems.S.FlagUsePhone)
            {
                AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                dialog.SetTitle(Resource.String.no_phone_alert_title);
                dialog.SetMessage(Resource.String.no_phone_alert_message);
                dialog.SetNegativeButton(Resource.String.generic_cancel, delegate
                    {
                        if (GlobalItems.MainActivityShown)
                        {
                            Finish();
                        }
                        else
                        {
                            Intent mainIntent = new Intent(this, typeof(MainActivity));
                            mainIntent.AddFlags(ActivityFlags.ClearTop);
                            StartActivity(mainIntent);
                        }
                    });
                dialog.SetPositiveButton(Resource.String.no_phone_alert_positive, delegate
                    {
                        // The method picker is told to return here rather than to the main screen.
                        GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.Universal;
                        StartActivity(typeof(ActivityMeasureUsing));
                    });
                dialog.Create().Show();
            }
            else
            {
                _modeAnimation.Pause();
                GlobalItems.UnitsCheckHighPrecisionAllowed();

                if (GlobalItems.S.FlagUsePhone)
                {
                    // Phone measuring depends on the stored calibration, so unusable data is
                    // replaced before starting.
                    ValidateCalData();
                }

                if (GlobalItems.S.FlagUsePhone || GlobalItems.S.FlagUseBLE)
                {
                    if (GlobalItems.S.FlagUseBLE)
                    {
                        // With BLE selected and location off, the user is asked to enable it and
                        // nothing starts. A further tap is needed afterwards.
                        if (GlobalItems.mLH.IsLocationEnabled() == false)
                        {
                            RunOnUiThread(() =>
                            {
                                GlobalItems.mLH.RequestLocationServiceEnable(this);
                            });

                            return;
                        }
                    }

                    // A new measurement starts the warning paging from the first entry again.
                    LastWarningIdx = 0;

                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxStartMeasure);
                    StartActivity(typeof(MeasuringActivity));

                }
                else
                {
                    GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.Universal;
                    StartActivity(typeof(ActivityMeasureUsing));
                }
            }
        } // StartMeasurement_Click

        /// <summary>
        /// Any cell tap dismisses an open guide first. Only Type 0, the clear action, removes the
        /// tapped result. The display is rebuilt, and in tutorial mode hints are recomputed from
        /// the shorter list. An index outside the list is reported instead of thrown.
        /// </summary>
        private void ResultCellClicked(object sender, ResultCellEventArgs ea)
        {
            if (FlagGuideActive)
            {
                UpdateGuide((int)GuideView.GuideAction.DoneFade);
            }

            if (ea.Type == 0)
            {
                try
                {
                    GlobalItems.Measurements.RemoveAt(ea.Index);
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);

                    UpdateResultDisplay();

                    if (GlobalItems.FlagTutorialMode)
                    {
                        PrepTutorialOverlayGuide(false);
                    }
                }
                catch (Exception ex1)
                {
                    BravodexAnalytics.HandleException("UniversalBravodexActivity", "ResultCellClicked", ex1);
                }
            }
        }

        /// <summary>
        /// Opens the saved-measurements screen, which is told to return here.
        /// </summary>
        private void _buttonAvgSaved_Click(object sender, EventArgs e)
        {
            if (FlagGuideActive)
            {
                UpdateGuide((int)GuideView.GuideAction.DoneFade);
            }

            GlobalItems.eSavedMeasurementReturnTo = GlobalItems.MeasureUsingReturnTo.Universal;
            StartActivity(typeof(ActivitySavedMeasurements));
        }

        private void _buttonAvgSave_Click(object sender, EventArgs e)
        {
            // Nothing happens with no results. If the average or its individual measurements are
            // missing, only the cancel sound plays.
            if (GlobalItems.Measurements.Count > 0)
            {
                if (GlobalItems.AverageM == null || GlobalItems.AverageM.IndiMeasurements == null)
                {
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                    return;
                }
                // The saved record takes its date, mode, warning flag, text value and export data
                // from the average built by UpdateAverage.
                SavedMeasurementFull temp = new SavedMeasurementFull();
                temp.DateTime = GlobalItems.AverageM.DateTime;
                temp.Mode = GlobalItems.AverageM.Mode.ToString();
                temp.Warnings = GlobalItems.AverageM.FlagWarning;
                temp.ValueString = GlobalItems.AverageM.GetText(false).ToString();
                temp.Data = GlobalItems.AverageM.Export();


                // Note, we are using the Average that the UpdateAverage function made to 
                // sure that the all the correct entries are there no matter what
                //  Reason is that for Combos such as Width/Height, we use a list of 3 measurements that we don't
                //  update individually to avoid clago logic

                if (FlagGuideActive)
                {
                    UpdateGuide((int)GuideView.GuideAction.DoneFade);
                }
                // The guide is dismissed just before saving, and only when there is something to
                // save.
                ActivitySavedMeasurements.SaveEditMeasurement(this, temp, false, GlobalItems.AverageM);
            }
        }

        private void _buttonAvgClear_Click(object sender, EventArgs e)
        {
            if (FlagGuideActive)
            {
                UpdateGuide((int)GuideView.GuideAction.DoneFade);
            }

            // Empties the global results. The rebuilt display then shows the empty average label,
            // and in tutorial mode the hints start over from zero results.
            GlobalItems.ClearMeasurements();

            UpdateResultDisplay();

            FlagHasClearedAverage = true;
            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);

            if (GlobalItems.FlagTutorialMode)
            {
                PrepTutorialOverlayGuide(false);
            }
        }

        /// <summary>
        /// Moves to the next warning but not past the last one. It then redraws the banner,
        /// re-highlights each cell for the selected warning (or none when the list is empty), and
        /// remembers the index for the next rebuild.
        /// </summary>
        private void ButtonWarningRight_Click(object sender, EventArgs e)
        {
            if (GlobalItems.AverageM.WarningIdx < GlobalItems.AverageM.ConsolidatedWarnings.Count - 1)
            {
                GlobalItems.AverageM.WarningIdx++;
            }

            UpdateWarningBanner(false, 0);

            // Check if one of the individual measurements was part of the error
            BravodexWarning mw = null;
            if (GlobalItems.AverageM.ConsolidatedWarnings.Count > 0)
            {
                mw = GlobalItems.AverageM.ConsolidatedWarnings[GlobalItems.AverageM.WarningIdx];
            }
            int j = 0;
            foreach (Measurement m1 in GlobalItems.Measurements)
            {
                _resultCells[j++].HighlightForWarning(m1, mw);
            }

            LastWarningIdx = GlobalItems.AverageM.WarningIdx;
        }

        /// <summary>
        /// Mirror of the right arrow: moves back but not below 0, then redraws and re-highlights
        /// the same way.
        /// </summary>
        private void ButtonWarningLeft_Click(object sender, EventArgs e)
        {
            if (GlobalItems.AverageM.WarningIdx > 0)
            {
                GlobalItems.AverageM.WarningIdx--;
            }

            UpdateWarningBanner(false, 0);

            // Check if one of the individual measurements was part of the error
            BravodexWarning mw = null;
            if (GlobalItems.AverageM.ConsolidatedWarnings.Count > 0)
            {
                mw = GlobalItems.AverageM.ConsolidatedWarnings[GlobalItems.AverageM.WarningIdx];
            }
            int j = 0;
            foreach (Measurement m1 in GlobalItems.Measurements)
            {
                _resultCells[j++].HighlightForWarning(m1, mw);
            }

            LastWarningIdx = GlobalItems.AverageM.WarningIdx;
        }

        private void ButtonWarnings_Click(object sender, EventArgs e)
        {
            // With warnings, the current list and page are handed to the detail screen through
            // globals, and BackFromCritiqueVC ensures the page is restored on return. Without
            // warnings, the banner is only redrawn.
            if (GlobalItems.AverageM.FlagWarning)
            {
                BackFromCritiqueVC = true;
                LastWarningIdx = GlobalItems.AverageM.WarningIdx;
                GlobalItems.Warnings = GlobalItems.AverageM.ConsolidatedWarnings;
                GlobalItems.WarningIndex = GlobalItems.AverageM.WarningIdx;
                StartActivity(typeof(ActivityWarningDetail));
            }
            else
            {
                UpdateWarningBanner(true, 0);
            }
        }

        /// <summary>
        /// Keeps WarningIdx inside the list, builds an average when none exists, and sets arrow
        /// visibility, texts and background colour. guideState 1 is a tutorial layout with the
        /// arrows hidden. Example with three warnings: on index 0 only the right arrow shows; on
        /// index 2 only the left. With none, both are hidden.
        /// </summary>
        private void UpdateWarningBanner(bool hidden, int guideState = 0)
        {
            hidden = false; // Always show warnings, even if there are none

            rlWarnings.Visibility = hidden ? ViewStates.Invisible : ViewStates.Visible;

            if (GlobalItems.AverageM != null)
            {
                // A rebuilt average can have fewer warnings than the remembered index, so an index
                // past the end returns to the first page.
                if (GlobalItems.AverageM.WarningIdx >= GlobalItems.AverageM.ConsolidatedWarnings.Count)
                {
                    GlobalItems.AverageM.WarningIdx = 0;
                }
            }
            else
            {
                GlobalItems.AverageM = Bravodex.Model.Measurement.Average(GlobalItems.Measurements);
            }

            BravodexWarning.WarningLevel wl;

            // Both arrows are hidden and the detail button shown. The text is either the current
            // warning with its level colour or a demo summary on the warning background.
            if (guideState == 1)
            {
                buttonWarningLeft.Visibility = ViewStates.Invisible;
                buttonWarningRight.Visibility = ViewStates.Invisible;
                buttonWarningDetail.Visibility = ViewStates.Visible;

                if (GlobalItems.AverageM.FlagWarning)
                {
                    tvWarningBottom.Text = UtilityClass.GetWarningShortMessage(GlobalItems.AverageM.ConsolidatedWarnings[GlobalItems.AverageM.WarningIdx], true);

                    wl = GlobalItems.AverageM.ConsolidatedWarnings[GlobalItems.AverageM.WarningIdx].Level;
                    switch (wl)
                    {
                        case BravodexWarning.WarningLevel.None:
                        case BravodexWarning.WarningLevel.Info: // Blue
                            rlWarnings.SetBackgroundResource(Resource.Drawable.shape_button_tutorial_info);
                            break;
                        case BravodexWarning.WarningLevel.Warning: // Yellow
                            rlWarnings.SetBackgroundResource(Resource.Drawable.shape_button_tutorial_warning);
                            break;
                    }
                }
                else
                {
                    rlWarnings.SetBackgroundResource(Resource.Drawable.shape_button_tutorial_warning);
                    tvWarningBottom.Text = UtilityClass.BuildSummaryStringDemo();
                }
            }
            else if (guideState == -1)
            {
                buttonWarningLeft.Visibility = ViewStates.Visible;
                buttonWarningRight.Visibility = ViewStates.Visible;
            }

            // The normal banner path, taken for any guideState other than 1.
            if (!hidden && guideState != 1)
            {
                if (GlobalItems.AverageM.WarningIdx > 0)
                {
                    buttonWarningLeft.Visibility = ViewStates.Visible;
                }
                else
                {
                    buttonWarningLeft.Visibility = ViewStates.Invisible;
                }

                if (GlobalItems.AverageM.WarningIdx < GlobalItems.AverageM.ConsolidatedWarnings.Count - 1)
                {
                    buttonWarningRight.Visibility = ViewStates.Visible;
                }
                else
                {
                    buttonWarningRight.Visibility = ViewStates.Invisible;
                }

                int resource = Resource.Drawable.shape_button_tutorial_info;

                string header = UtilityClass.BuildHeaderString(GlobalItems.AverageM);
                // A nonzero average with no warnings puts the header alone on the bottom line.
                // Otherwise the header moves to the top line, the bottom shows the current warning
                // or stays empty, and the background follows that warning's level, defaulting to
                // info.
                if (!GlobalItems.AverageM.FlagZeroAverage && GlobalItems.AverageM.ConsolidatedWarnings.Count == 0)
                {
                    tvWarningBottom.Text = header;
                    tvWarningTop.Text = string.Empty;
                }
                else
                {
                    if (GlobalItems.AverageM.ConsolidatedWarnings.Count > 0)
                    {
                        tvWarningBottom.Text = UtilityClass.GetWarningShortMessage(GlobalItems.AverageM.ConsolidatedWarnings[GlobalItems.AverageM.WarningIdx], true);

                        wl = GlobalItems.AverageM.ConsolidatedWarnings[GlobalItems.AverageM.WarningIdx].Level;
                        switch (wl)
                        {
                            case BravodexWarning.WarningLevel.None:
                            case BravodexWarning.WarningLevel.Info: // Blue
                                resource = Resource.Drawable.shape_button_tutorial_info;
                                break;
                            case BravodexWarning.WarningLevel.Warning: // Yellow
                                resource = Resource.Drawable.shape_button_tutorial_warning;
                                break;
                        }
                    }
                    else
                    {
                        tvWarningBottom.Text = string.Empty;
                    }
                    tvWarningTop.Text = header;
                }

                rlWarnings.SetBackgroundResource(resource);
            }
        }

        /// <summary>
        /// UpdateAverage runs first so AverageM and its warning index are current. Each result then
        /// goes to the next cell along with the selected warning for highlighting. FlagWarnings
        /// ends true if any result has a warning. Leftover cells up to five are blanked.
        /// </summary>
        private void UpdateResultDisplay()
        {
            int i = 0;

            UpdateAverage();

            FlagWarnings = false;
            BravodexWarning mw = null;

            if (GlobalItems.AverageM != null)
            {
                if (GlobalItems.AverageM.ConsolidatedWarnings.Count > 0)
                {
                    mw = GlobalItems.AverageM.ConsolidatedWarnings[GlobalItems.AverageM.WarningIdx];
                }
            }

            foreach (Measurement measurement in GlobalItems.Measurements)
            {
                // This is the bolding!
                _resultCells[i++].SetMeasurement(measurement, mw);
                FlagWarnings |= measurement.FlagWarning;
            }

            while (i < 5)
            {
                _resultCells[i++].SetMeasurement(null, null);
            }
        }

        /// <summary>
        /// An average is always computed, even for an empty list, so the result text and good or
        /// bad colour are always set. GlobalItems.AverageM is cleared when the list is empty. The
        /// global good-average and bad-average flags are only ever set here, and only with two or
        /// more results. Exceptions are swallowed, and the banner is refreshed last.
        /// </summary>
        private void UpdateAverage()
        {
            Bravodex.Model.Measurement average = Bravodex.Model.Measurement.Average(GlobalItems.Measurements);

            try
            {
                if (GlobalItems.Measurements.Count > 0)
                {
                    // The label shows the result count after a tilde, for example "~ 3". With no
                    // results a bullet takes the count's place.
                    _textViewAvgLabel.Text = GetString(Resource.String.label_average) + " ~ " + GlobalItems.Measurements.Count.ToString();
                    GlobalItems.AverageM = average;
                }
                else
                {
                    _textViewAvgLabel.Text = GetString(Resource.String.label_average) + " ~ •";
                    GlobalItems.AverageM = null;
                }

                _textViewAvgResult.TextFormatted = average.GetText(true);
                // Good averages show white, bad ones yellow. The same value decides which tutorial
                // average hints apply.
                FlagAverageIsGood = !average.FlagBadAverage;
                if (FlagAverageIsGood)
                {
                    _textViewAvgResult.SetTextColor(Android.Graphics.Color.White);

                    if (GlobalItems.Measurements.Count >= 2)
                    {
                        GlobalItems.FlagGoodAverage = true;
                    }
                }
                else
                {
                    _textViewAvgResult.SetTextColor(Android.Graphics.Color.Yellow);
                    
                    if (GlobalItems.Measurements.Count >= 2)
                    {
                        GlobalItems.FlagBadAverage = true;
                    }
                }

                // Each call builds a new average, so after returning from warning details the
                // remembered page is copied back onto it.
                if (BackFromCritiqueVC && GlobalItems.AverageM != null)
                {
                    GlobalItems.AverageM.WarningIdx = LastWarningIdx;
                }
                BackFromCritiqueVC = false;
            }
            catch (Exception ex) { }

            UpdateWarningBanner(FlagAverageIsGood);
        }

        /// <summary>
        /// Makes the save and clear buttons squares of GlobalItems.ButtonSize, converted to pixels
        /// with the display density.
        /// </summary>
        private void SetAvgButtonSizes()
        {
            // save and clear, below the result
            float strokePixels = (float)Resources.DisplayMetrics.Density;
            ((_buttonAvgClear.LayoutParameters as LinearLayout.LayoutParams)).Height = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, strokePixels);
            ((_buttonAvgClear.LayoutParameters as LinearLayout.LayoutParams)).Width = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, strokePixels);
            ((_buttonAvgSave.LayoutParameters as LinearLayout.LayoutParams)).Height = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, strokePixels);
            ((_buttonAvgSave.LayoutParameters as LinearLayout.LayoutParams)).Width = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, strokePixels);
        }

        /// <summary>
        /// Adds the stored accelerometer and gyro calibration values in three interleaved groups:
        /// elements 0,3,6; 1,4,7; and 2,5,8 of each array. If any of the six sums has magnitude
        /// under 0.2, both arrays are replaced by the identity values shown. Example: accelerometer
        /// elements 1, 4 and 7 summing to 0.1 triggers the reset.
        /// </summary>
        private void ValidateCalData()
        {
            // If any of the calibration sums is small, replace the data with identity.
            double gt = 0.0;
            double lt = 0.0;
            double fw = 0.0;
            double ra = 0.0;
            double pr = 0.0;
            double yw = 0.0;
            for (int i = 0; i < 3; i++)
            {
                gt += GlobalItems.S.CalAccel[i * 3];
                lt += GlobalItems.S.CalAccel[i * 3 + 1];
                fw += GlobalItems.S.CalAccel[i * 3 + 2];

                ra += GlobalItems.S.CalGyro[i * 3];
                pr += GlobalItems.S.CalGyro[i * 3 + 1];
                yw += GlobalItems.S.CalGyro[i * 3 + 2];
            }
            if (Math.Abs(gt) < 0.2 || Math.Abs(lt) < 0.2 || Math.Abs(fw) < 0.2 || Math.Abs(ra) < 0.2 || Math.Abs(pr) < 0.2 || Math.Abs(yw) < 0.2)
            {
                // Elements 0 to 8 form an identity pattern whose three group sums are each 1,
                // which passes the check. Elements 9 to 11 are zero and are not part of the check.
                double[] cal = { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
                GlobalItems.S.CalAccel = cal;
                GlobalItems.S.CalGyro = cal;
            }
        }

        /// <summary>
        /// Options 0 to 3 match the help dialog's radio buttons. Option 2 attaches the average's
        /// export and category 0 when results exist, otherwise an empty string and -1. After any
        /// option, the help dialog is cancelled, and a failure doing so is reported.
        /// </summary>
        public void DoHelp(int option)
        {
            if (option == 0)
            {
                UtilityClass.StartTutorial(this, GlobalItems.BravodexMode);
            }
            else if (option == 1)
            {
                StartOverlayGuide(this, null);
            }
            else if (option == 2)
            {
                GlobalItems.CurrentMeasurement = string.Empty;
                GlobalItems.SupportCategory = -1;
                if (GlobalItems.Measurements.Count >= 1)
                {
                    GlobalItems.CurrentMeasurement = GlobalItems.AverageM.Export();
                    GlobalItems.SupportCategory = 0;
                }
                StartActivity(typeof(ActivitySupportRequest));
            }
            else if (option == 3)
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse(GetString(Resource.String.url_bravodex_help_site));
                Intent intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }

            try
            {
                m_HelpDialog.Cancel();
                m_HelpDialog = null;
            }
            catch (Exception ex1)
            {
                BravodexAnalytics.HandleException("UniversalBravodexActivity", "DoHelp", ex1);
            }
        }

        public void OnHelpCancel(object sender, Android.Content.DialogClickEventArgs e)
        {

        }

        /// <summary>
        /// Lays out controls for a sideways screen. The results table is sized from five cell
        /// heights plus margins. The leftover width is split equally among three spacers. The
        /// remaining space is halved between the average frame and the video frame, and the video
        /// view is then fitted with the same zoom rule as in portrait.
        /// </summary>
        private void SetupForLandscape()
        {
            float strokePixels = (float)Resources.DisplayMetrics.Density;

            int buttonWidth = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, strokePixels);

            // Handswap buttons - top right
            (_buttonHandSwap.LayoutParameters as RelativeLayout.LayoutParams).Width = buttonWidth;
            (_buttonHandSwap.LayoutParameters as RelativeLayout.LayoutParams).Height = buttonWidth;

            // Mode return - top right
            int marginPixels = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize * 0.3f, strokePixels);
            (_buttonModeBack.LayoutParameters as RelativeLayout.LayoutParams).Width = buttonWidth + marginPixels * 2;
            (_buttonModeBack.LayoutParameters as RelativeLayout.LayoutParams).Height = buttonWidth + marginPixels * 2;

            // Results - right, below mode return
            float frameHeight = _resultCells[0].GetHeightNeededDP() * 5 + 6; // 6 is the margins around and between
            (_frameResultsTable.LayoutParameters as RelativeLayout.LayoutParams).Height = UtilityClass.ConvertDpToPixels(frameHeight, strokePixels);

            // Space
            float newCellSize = (GlobalItems.WidthDP) - buttonWidth - UtilityClass.ConvertDpToPixels(frameHeight, strokePixels);
            // Twelve is taken off for margins before the three-way split, so each spacer gets a
            // third of what remains.
            newCellSize -= 12;  // margins stolen from MV
            newCellSize /= 3;

            (FindViewById<Space>(Resource.Id.space0).LayoutParameters as RelativeLayout.LayoutParams).Height = UtilityClass.ConvertDpToPixels(newCellSize, strokePixels);
            (FindViewById<Space>(Resource.Id.space1).LayoutParameters as RelativeLayout.LayoutParams).Height = UtilityClass.ConvertDpToPixels(newCellSize, strokePixels);
            (FindViewById<Space>(Resource.Id.space2).LayoutParameters as RelativeLayout.LayoutParams).Height = UtilityClass.ConvertDpToPixels(newCellSize, strokePixels);

            // Horizontal stuff
            newCellSize = GlobalItems.WidthDP;
            // Logo
            newCellSize = newCellSize - (GlobalItems.HeightDP - buttonWidth - 20) * 0.14f;
            // Banner Button
            newCellSize -= 6;

            // dependent stuff
            newCellSize -= 16;   // from the start button to bottom of screen
            newCellSize -= 40;   // height of avg
            newCellSize -= 2;    // stroke

            // The average frame and the video frame receive the same height.
            newCellSize /= 2;    // these two are identical
            (_frameAvgResult.LayoutParameters as RelativeLayout.LayoutParams).Height = UtilityClass.ConvertDpToPixels(newCellSize, strokePixels);

            RelativeLayout.LayoutParams rlpVideo = _frameVideo.LayoutParameters as RelativeLayout.LayoutParams;
            rlpVideo.Height = UtilityClass.ConvertDpToPixels(newCellSize, strokePixels);
            _frameVideo.LayoutParameters = rlpVideo;

            // video bounding frame
            // default zoom factor of content type 0 = 2.4615386
            float hRatio = ((GlobalItems.HeightDP - UtilityClass.ConvertPixelsToDp(_buttonHandSwap.LayoutParameters.Width, Resources.DisplayMetrics)) / 2 - UtilityClass.ConvertPixelsToDp(rlpVideo.LeftMargin + rlpVideo.RightMargin, Resources.DisplayMetrics)) / newCellSize;    // stroke * 2 + handswap width for the padding
            float zoom = 2.4615386f;
            FrameLayout.LayoutParams flpVideo = _modeAnimation.LayoutParameters as FrameLayout.LayoutParams;
            if (hRatio > zoom)
            {
                flpVideo.Height = UtilityClass.ConvertDpToPixels(newCellSize, strokePixels); ;
                flpVideo.Width = UtilityClass.ConvertDpToPixels(newCellSize * zoom, strokePixels);
            }
            else
            {
                flpVideo.Width = ViewGroup.LayoutParams.MatchParent;
                flpVideo.Height = ViewGroup.LayoutParams.WrapContent;
            }
            _modeAnimation.LayoutParameters = flpVideo;
        }

        /// <summary>
        /// Fixes the mode-back button size and the results table height. It then shares the screen
        /// height left over after the logo, banner, buttons, results, margins and start button
        /// between the average frame and the video frame in a 0.7 to 1 ratio. Finally it fits the
        /// video view inside its frame.
        /// </summary>
        private void SetupForPortrait()
        {
            float strokePixels = (float)Resources.DisplayMetrics.Density;

            // fixed stuff
            int buttonWidth = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, strokePixels);
            int marginPixels = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize * 0.3f, strokePixels);
            (_buttonModeBack.LayoutParameters as RelativeLayout.LayoutParams).Width = buttonWidth + marginPixels * 2;
            (_buttonModeBack.LayoutParameters as RelativeLayout.LayoutParams).Height = buttonWidth + marginPixels * 2;

            // Results - right, below mode return
            float frameHeight = _resultCells[0].GetHeightNeededDP() * 5 + 6; // 6 is the margins around and between
            (_frameResultsTable.LayoutParameters as RelativeLayout.LayoutParams).Height = UtilityClass.ConvertDpToPixels(frameHeight, strokePixels);

            float newCellSize = GlobalItems.HeightDP;
            // Logo
            newCellSize -= GlobalItems.WidthDP * 0.14f;
            // Banner Button
            newCellSize -= 6;

            newCellSize -= GlobalItems.ButtonSize * 1.4f;   // Using LARGE buttons
            newCellSize -= frameHeight;  // results area
            newCellSize -= 28;   // margins, does not include banner buttom
            newCellSize -= 44;  // height of start
            newCellSize -= 2;    // stroke
            float ratio = 0.7f;
            // Dividing by 1.7 splits the leftover space in a 0.7 to 1 ratio. Example: 340 dp left
            // gives 200. The average frame gets 140 dp and the video frame 200 dp.
            newCellSize /= ((float)(ratio + 1));

            (_frameAvgResult.LayoutParameters as RelativeLayout.LayoutParams).Height = UtilityClass.ConvertDpToPixels(newCellSize * ratio, strokePixels);

            RelativeLayout.LayoutParams rlpVideo = _frameVideo.LayoutParameters as RelativeLayout.LayoutParams;
            rlpVideo.Height = UtilityClass.ConvertDpToPixels(newCellSize * 1, strokePixels);
            _frameVideo.LayoutParameters = rlpVideo;

            // video bounding frame
            // default zoom factor of content type 0 = 2.4615386
            float ratioWtoH = (GlobalItems.WidthDP - UtilityClass.ConvertPixelsToDp(rlpVideo.LeftMargin + rlpVideo.RightMargin, Resources.DisplayMetrics)) / ((float)newCellSize);
            float zoom = 2.4615386f;
            FrameLayout.LayoutParams flpVideo = _modeAnimation.LayoutParameters as FrameLayout.LayoutParams;
            // Example: 360 dp of width over a 120 dp frame gives a ratio of 3, which exceeds the
            // zoom factor. The video is then set to 120 dp high and about 295 dp wide. A narrower
            // ratio makes it fill the width and wrap its height.
            if (ratioWtoH > zoom)
            {
                flpVideo.Height = UtilityClass.ConvertDpToPixels(newCellSize, strokePixels);
                flpVideo.Width = UtilityClass.ConvertDpToPixels(newCellSize * zoom, strokePixels);
            }
            else
            {
                flpVideo.Width = ViewGroup.LayoutParams.MatchParent;
                flpVideo.Height = ViewGroup.LayoutParams.WrapContent;
            }
            _modeAnimation.LayoutParameters = flpVideo;
        }
    }
}
