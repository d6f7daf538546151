/*
 * Runs one motion measurement on screen: it starts a sensor handler, turns the handler's status
 * events into numbered UI actions, and on finish or error builds a `Measurement`, updates the
 * saved counters and closes itself. `_sh_BravodexUpdate` picks an action code and `UpdateUI`
 * applies it on the UI thread. A 50 ms ticker fills the movement timer bar and escalates to the
 * "too long" state. A 200 ms flash timer watches for missing sensor data, and a 14 s keep-alive
 * timer pings the handler. Lifecycle order matters: `OnStart` loads the strings and drawables,
 * `OnResume` starts measuring, `OnPause` stops it and `OnStop` releases the timers and drawables.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Media;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Content.Res;
using Google.Android.Material.Snackbar;
using Android.Content;
using Android.Graphics;
using Bravodex.Views;
using Android.Locations;
using Newtonsoft.Json.Linq;
using Bravodex.Model;
using Android.Animation;
using Bravodex.Classes;
using BravaFen;
using AndroidX.AppCompat.App;
using AndroidX.Core.Widget;
using Microsoft.AppCenter.Crashes;
using Bravodex.Activities;
using SystemStatus = Bravodex.Model.MeasurementStatus;

namespace Bravodex.Activities
{
    /// <summary>
    /// NoHistory drops this screen from the back stack once the user leaves it, so each measurement
    /// starts from a fresh instance; the orientation is locked to portrait here and again in code.
    /// </summary>
    [Activity(Label = "MeasuringActivity", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class MeasuringActivity : AppCompatActivity
    {
        private LogoBannerView _logoBanner;
        private RoundedButton _buttonFinish;
        private TextView _textResult;
        private TextView _textInstruction;
        private ImageView _iv_RedMan, _iv_GreenMan;
        private FrameLayout _fl_Timer;
        private ImageView _iv_TB_Foreground;
        /// <summary>
        /// Instruction strings by position, filled by `PrepStrings`; `UpdateUI`, `_ticker_Elapsed`
        /// and `OnResume` read them by fixed index, so the order in `PrepStrings` must not change.
        /// </summary>
        private List<string> InstructionList = new List<string>();
        private ClipDrawable _TB_Clip;
        /// <summary>
        /// `_ticker` drives the movement bar every 50 ms, `_flashTimer` polls for missing data
        /// every 200 ms and `_keepAliveTimer` pings the sensor handler every 14 s; all fire on pool
        /// threads and marshal UI work through `RunOnUiThread`.
        /// </summary>
        private System.Timers.Timer _ticker, _flashTimer, _keepAliveTimer;
        /// <summary>
        /// Count of 50 ms ticks since the current movement phase began; it is reset to 0 by the
        /// reset, point, stop and timeout actions.
        /// </summary>
        private int _barStep = 0;
        /// <summary>
        /// Countdown in 200 ms flash-timer ticks before the no-data checks run; it is set to 25 in
        /// `PrepareMotionMeasure`, so the first check comes after about 5 s.
        /// </summary>
        private int noDataCount = 5;
        /// <summary>
        /// Tick thresholds for the "too long" warning and the stronger red stage, plus the
        /// clip-level step per tick; their values are chosen in `PrepareMotionMeasure` by
        /// connection type.
        /// </summary>
        private int mTicksYellow, mTicksRed, mTickMultiplier;
        private SensorHandler _sh;
        /// <summary>
        /// `_stationary` mirrors the last stationary state reported in the two-point status.
        /// `_flagLongMovement` makes the too-long escalation fire once per movement phase.
        /// `_redRequestedForStationary` limits the stationary LED request to once per still period.
        /// </summary>
        private bool _stationary = false, _flagLongMovement = false, _redRequestedForStationary = false;
        private string _resultTemplate;
        private bool _flagMeasuring = false;
        private Drawable m_D_RedMan1, m_D_RedMan2, m_D_GreenMan1, m_D_GreenMan2;
        private Android.Graphics.Drawables.AnimationDrawable m_D_GreenManFlashy;
        private ObjectAnimator flashyButtonAni = null;
        private bool flagAniTimerStarted = false;
        private Button buttonWarningDetail, buttonWarningLeft, buttonWarningRight;
        private TextView tvWarningTop, tvWarningBottom;
        private RelativeLayout rlWarnings;
        private bool flagCancelled = false;
        private bool flagSensorDataReceived = false;
        private int FLNotStationaryCtr = 0;
        private Android.App.Dialog mWarningDialog;
        private Toast toastNoData = null;
        /// <summary>
        /// True while the handler waits for the user to move to the next point; it keeps the ticker
        /// from sending the stationary LED request in that phase.
        /// </summary>
        private bool WaitingForMovement = false;
        /// <summary>
        /// Gate for UI updates from timer and sensor callbacks; it is true only between the end of
        /// `OnResume` and the start of `OnPause`.
        /// </summary>
        private bool FlagAllowUpdateUI = false;
        /// <summary>
        /// Latest measurement built by `Mk3ResultUpdate`; the warning buttons and the finish click
        /// read it, so they rely on a result having arrived first.
        /// </summary>
        private Measurement m;
        /// <summary>
        /// Set only when `OnCreate` ran past the startup check; `OnResume` uses it to skip
        /// measuring when global state was missing.
        /// </summary>
        private bool flagCreated;
        /// <summary>
        /// Error count of the previous measurement update, used to pick the warning sound when the
        /// new count is higher.
        /// </summary>
        private int NumErrors;

        /// <summary>
        /// Binds the views, wires the cancel, finish and warning-arrow handlers, and resets the
        /// measuring flags. If the global settings object is missing it hands off to startup
        /// preparation and returns before any view is set up.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.flashyButtonAni = null;
            // Without settings nothing below can work, so `flagCreated` stays false and `OnResume`
            // also bails out.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            this.flagCreated = true;
            // Routes the hardware volume keys to the music stream, which carries the sound
            // effects, and keeps the screen on for the whole measurement.
            try
            {
                this.VolumeControlStream = global::Android.Media.Stream.Music;
                this.Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            }
            catch (System.Exception) { }
            this.RequestedOrientation = ScreenOrientation.Portrait;
            this.SetContentView(Resource.Layout.MeasuringActivity_layout);
            this._textInstruction = this.FindViewById<TextView>(Resource.Id.activity_measuring_textInstruction);
            this._textResult = this.FindViewById<TextView>(Resource.Id.activity_measuring_textResult);
            this._logoBanner = this.FindViewById<LogoBannerView>(Resource.Id.activity_measuring_logoBanner);
            this._buttonFinish = this.FindViewById<RoundedButton>(Resource.Id.activity_measuring_buttonFinish);
            this._iv_GreenMan = this.FindViewById<ImageView>(Resource.Id.activity_measuring_iv_GreenMan);
            this._iv_RedMan = this.FindViewById<ImageView>(Resource.Id.activity_measuring_iv_RedMan);
            this._iv_TB_Foreground = this.FindViewById<ImageView>(Resource.Id.activity_measuring_iv_ClipForeground1);
            this._fl_Timer = this.FindViewById<FrameLayout>(Resource.Id.activity_measuring_flTimer);
            this.rlWarnings = this.FindViewById<RelativeLayout>(Resource.Id.activity_measuring_rlWarnings);
            this.buttonWarningDetail = this.FindViewById<Button>(Resource.Id.activity_measuring_buttonWarningDetail);
            this.buttonWarningLeft = this.FindViewById<Button>(Resource.Id.activity_measuring_buttonWarningLeft);
            this.buttonWarningRight = this.FindViewById<Button>(Resource.Id.activity_measuring_buttonWarningRight);
            this.tvWarningTop = this.FindViewById<TextView>(Resource.Id.activity_measuring_tvWarningTop);
            this.tvWarningBottom = this.FindViewById<TextView>(Resource.Id.activity_measuring_tvWarningBottom);

            this.SetupForPortrait();
            // The timer bar's foreground is a clip drawable whose level runs from 0 (empty) to
            // 10000 (full); it starts empty.
            this._TB_Clip = (ClipDrawable)this._iv_TB_Foreground.Drawable;
            this._TB_Clip.SetLevel(0);
            this._logoBanner.ClearButtonRight();
            this._logoBanner.SetButtonLeftCancel();
            // Cancel plays the cancel sound only once even if tapped repeatedly, then closes the
            // screen.
            this._logoBanner.LogoBannerButtonLeft += delegate (object s, EventArgs e)
            {
                if (!this.flagCancelled)
                {
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                    this.flagCancelled = true;
                }
                this.Finish();
            };
            this._buttonFinish.Click += this._buttonFinish_Click;
            // The finish button stays hidden until the first tag point arrives (action 10).
            this._buttonFinish.Visibility = ViewStates.Invisible;
            this.buttonWarningLeft.Click += this.ButtonWarningLeft_Click;
            this.buttonWarningRight.Click += this.ButtonWarningRight_Click;

            this._stationary = false;
            this._redRequestedForStationary = false;
            this._flagLongMovement = false;
            this._flagMeasuring = false;
            this._barStep = 0;
            this._ticker = null;
            this.tvWarningTop.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            this.tvWarningBottom.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            this._textInstruction.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            this._textResult.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            this._buttonFinish.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            // Each call lets the text shrink between the given minimum and maximum sizes in 1 sp
            // steps so longer messages still fit the box.
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(this.tvWarningTop, 10, 18, 1, 2);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(this.tvWarningBottom, 10, 20, 1, 2);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(this._textResult, 12, 34, 1, 2);
            this.buttonWarningDetail.Visibility = ViewStates.Gone;
            this.rlWarnings.Visibility = ViewStates.Gone;
            // A negative attribute means "state not set", so disabled arrow buttons show gray text
            // and enabled ones show black.
            int[][] states = new int[][] 
            {
                new int[] { -Android.Resource.Attribute.StateEnabled },
                new int[] { Android.Resource.Attribute.StateEnabled },
            };
            int[] colors = new int[]
            {
                Android.Graphics.Color.Gray.ToArgb(),
                Android.Graphics.Color.Black.ToArgb(),
            };
            ColorStateList colorStateList = new ColorStateList(states, colors);
            this.buttonWarningLeft.SetTextColor(colorStateList);
            this.buttonWarningRight.SetTextColor(colorStateList);
        }

        /// <summary>
        /// Rebuilds the instruction strings and the figure drawables on every start, because
        /// `OnStop` clears and disposes them.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            this.PrepStrings(false);
            this.m_D_RedMan1 = this.GetDrawable(Resource.Drawable.redman1);
            this.m_D_RedMan2 = this.GetDrawable(Resource.Drawable.redman2);
            this.m_D_GreenMan1 = this.GetDrawable(Resource.Drawable.greenman1);
            this.m_D_GreenMan2 = this.GetDrawable(Resource.Drawable.greenman2);
            this.m_D_GreenManFlashy = (global::Android.Graphics.Drawables.AnimationDrawable)this.GetDrawable(Resource.Drawable.greenman_anim8);
            this._buttonFinish.OnStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // `flagCreated` is false when `OnCreate` bailed out for missing settings, so startup
            // preparation runs again instead of measuring.
            if (!this.flagCreated)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            
            //SET STAGE
            if (GlobalItems.S.FlagUseBLE)
                this._textInstruction.Text = this.InstructionList[9];
            else
                this._textInstruction.Text = this.InstructionList[0];
            // With BLE the first instruction is index 9, the connected message; otherwise it is
            // index 0. The result text stays hidden until a result is shown.
            this._textResult.Visibility = ViewStates.Invisible;
            // Result label prefix by mode: distance and third-point use the distance label, angle
            // mode picks by `CircleResultMode` (0 or any unlisted value gives the angle label, 1
            // to 5 the other labels), and every other mode uses the height label.
            if (GlobalItems.BravodexMode == BravodexModes.distance || GlobalItems.BravodexMode == BravodexModes.thirdPoint)
                this._resultTemplate = this.GetString(Resource.String.instruction_result_distance) + " ";
            else if (GlobalItems.BravodexMode == BravodexModes.angle)
                switch (GlobalItems.S.CircleResultMode)
                {
                    default:
                        this._resultTemplate = this.GetString(Resource.String.settings_result_angle) + ":  ";
                        break;
                    case 1:
                        this._resultTemplate = this.GetString(Resource.String.settings_result_xsection) + ":  ";
                        break;
                    case 2:
                        this._resultTemplate = this.GetString(Resource.String.settings_result_area) + ":  ";
                        break;
                    case 3:
                        this._resultTemplate = this.GetString(Resource.String.settings_result_circheight) + ":  ";
                        break;
                    case 4:
                        this._resultTemplate = this.GetString(Resource.String.instruction_result_distance) + ":  ";
                        break;
                    case 5:
                        this._resultTemplate = this.GetString(Resource.String.settings_result_diameter) + ":  ";
                        break;
                }
            else
                this._resultTemplate = this.GetString(Resource.String.instruction_result_height) + " ";

            //SET STATE
            GlobalItems.flagManualDimensions = false;
            // Manual-dimension mode applies when 2D length or 3D volume calculation is not
            // automatic; the finish button then reads "add points" and must be pressed once per
            // dimension, 2 for length and 3 for volume.
            GlobalItems.flagManualDimensionsFinished = false;
            if ((GlobalItems.BravodexMode == BravodexModes.axialRPlanLengthCalc && !GlobalItems.S.FlagAuto2DA) ||
                (GlobalItems.BravodexMode == BravodexModes.mixedRPlanVolumeCalc && !GlobalItems.S.FlagAuto3DV))
            {
                this._buttonFinish.SetBackgroundColor(new Android.Graphics.Color(this.GetColor(Resource.Color.actBlueFunc)));
                this._buttonFinish.Text = this.GetString(Resource.String.instruction_finish_addpoints);
                GlobalItems.flagManualDimensions = true;
                GlobalItems.numDimensions = GlobalItems.BravodexMode == BravodexModes.axialRPlanLengthCalc ? 2 : 3;
                GlobalItems.cntDimensions = 0;
                GlobalItems.cntPoints = 0;
            }

            // Starts the sensor handler and the keep-alive timer before the no-data flash timer
            // begins counting.
            this.PrepareMotionMeasure();
            this._flashTimer = new System.Timers.Timer();
            this._flashTimer.Interval = 200;
            this._flashTimer.Elapsed += this._flashTimer_Elapsed;
            this._flashTimer.Start();
            // Starting pose: red figure on its first frame and green figure on its second, the
            // same pair used by the reset, end and timeout actions.
            this._iv_RedMan.SetImageDrawable(this.m_D_RedMan1);
            this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan2);
            // Set last, so callbacks fired during setup cannot touch views that are not ready.
            this.FlagAllowUpdateUI = true;
        }

        /// <summary>
        /// Losing focus in the middle of a measurement, for example to a dialog or another app,
        /// counts as a cancel and closes the screen.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            if (!hasFocus && this._flagMeasuring)
            {
                if (!this.flagCancelled)
                {
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                    this.flagCancelled = true;
                }
                this.Finish();
            }
        }

        /// <summary>
        /// Blocks UI updates first so pending callbacks become no-ops, then stops the sensor and
        /// timers and releases the figure images. A null ticker throws inside the try and is
        /// ignored.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            this.FlagAllowUpdateUI = false;
            this.StopMotionMeasure();
            this._iv_GreenMan.SetImageDrawable(null);
            this._iv_RedMan.SetImageDrawable(null);
            try
            {
                this.m_D_GreenManFlashy.Stop();
                this.mWarningDialog?.Dismiss();
                this.mWarningDialog = null;
            }
            catch (Exception e)
            {
                BravodexAnalytics.HandleException("MeasuringActivity", "OnPause", e);
            }
            // The flashing finish-button animation repeats forever, so it has to be cancelled
            // explicitly.
            if (this.flashyButtonAni != null)
                this.flashyButtonAni.Cancel();
            try
            {
                this._flashTimer.Stop();
                this._ticker.Stop();
            }
            catch { }
        }

        /// <summary>
        /// Releases what `OnStart` and `OnResume` created. `InstructionList` becomes null here and
        /// is rebuilt by `PrepStrings` on the next start.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            this.InstructionList.Clear();
            this.InstructionList = null;
            this._buttonFinish.OnStop();

            try
            {
                this._flashTimer.Stop();
                this._flashTimer.Elapsed -= this._flashTimer_Elapsed;
                this._flashTimer.Dispose();
            }
            catch { }
            finally
            {
                this._flashTimer = null;
            }

            try
            {
                this._ticker.Stop();
                this._ticker.Elapsed -= this._ticker_Elapsed;
                this._ticker.Dispose();
            }
            catch { }
            finally
            {
                this._ticker = null;
            }
            // The drawables are loaded again in `OnStart`, so disposing them here is paired with
            // that reload.
            this.m_D_RedMan1.Dispose();
            this.m_D_RedMan2.Dispose();
            this.m_D_GreenMan1.Dispose();
            this.m_D_GreenMan2.Dispose();
            this.m_D_GreenManFlashy.Dispose();
        }

        /// <summary>
        /// Runs every 200 ms on the UI thread. Until the first sensor data arrives it counts
        /// `noDataCount` down. At zero it prompts to enable location and, if Bluetooth is known to
        /// be off, to enable it. If Bluetooth is on it shows a toast and asks the module for
        /// battery voltage and measuring again. It then waits 30 ticks, about 6 s, before the next
        /// try.
        /// </summary>
        private void _flashTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.RunOnUiThread(() =>
            {
                if (this.FlagAllowUpdateUI)
                {
                    if (!this.flagSensorDataReceived)
                    {
                        noDataCount--;
                        if (noDataCount <= 0)
                        {
                            if (GlobalItems.mLH.IsLocationEnabled() == false)
                            {
                                this.RunOnUiThread(() =>
                                {
                                    GlobalItems.mLH.RequestLocationServiceEnable(this);
                                });
                            }
                            if (GlobalItems.mBLE != null)
                            {
                                // A null result means the Bluetooth state is unknown, and no
                                // prompt is shown.
                                bool? bluetoothEnabled = GlobalItems.mBLE.IsBluetoothEnabled();
                                if (bluetoothEnabled.HasValue)
                                {
                                    if (bluetoothEnabled == false)
                                    {
                                        Intent enableBTIntent = new Intent(Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
                                        this.StartActivity(enableBTIntent);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            this.toastNoData = Toast.MakeText(this, this.GetString(Resource.String.no_data_received_message), ToastLength.Long);
                                            this.toastNoData.Show();
                                            GlobalItems.mBLE.RequestBatteryVoltage();
                                            GlobalItems.mBLE.RequestMeasuring();
                                        }
                                        catch (Exception ex)
                                        {
                                            BravodexAnalytics.HandleException("MeasuringActivity", "_flashTimer_Elapsed", ex);
                                        }
                                    }
                                }
                            }
                            noDataCount = 30;
                        }
                    }
                    else
                    {
                        // Once data has arrived the counter is parked far below zero, and any "no
                        // data" toast still showing is cancelled.
                        if (this.noDataCount > -100)
                            this.noDataCount = -100;

                        if (this.toastNoData != null)
                        {
                            try
                            {
                                this.toastNoData.Cancel();
                                this.toastNoData.Dispose();
                                this.toastNoData = null;
                            }
                            catch (Exception ex)
                            {
                                BravodexAnalytics.HandleException("MeasuringActivity", "_flashTimer_Elapsed", ex);
                                this.toastNoData = null;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Landscape sizing: the timer strip is a ninth of the screen width, and the finish button
        /// height is an icon size plus 0.3 of it as padding on each side.
        /// </summary>
        private void SetupForLandscape()
        {
            float displayDensity = this.Resources.DisplayMetrics.Density;
            int iconSize = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, displayDensity);
            int insetOffset = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize * 0.3f, displayDensity);
            (this._fl_Timer.LayoutParameters as RelativeLayout.LayoutParams).Height = (int)(GlobalItems.WidthDP * displayDensity / 9f);
            (this._buttonFinish.LayoutParameters as RelativeLayout.LayoutParams).Height = iconSize + (2 * insetOffset);
        }

        /// <summary>
        /// Portrait sizing: the timer strip is a thirteenth of the screen height in pixels, for
        /// example 640 dp × density 2 / 13 = 98 px.
        /// </summary>
        private void SetupForPortrait()
        {
            float displayDensity = this.Resources.DisplayMetrics.Density;
            this._textInstruction.SetTextSize(Android.Util.ComplexUnitType.Sp, 28f);
            (this._fl_Timer.LayoutParameters as RelativeLayout.LayoutParams).Height = (int)(GlobalItems.HeightDP * displayDensity / 13f);
        }

        /// <summary>
        /// Index map used elsewhere: 0 initial, 1 and 6 movement, 2 and 5 steady, 3 measuring, 4
        /// finish (upper case), 7 too long, 8 tutorial, 9 connected.
        /// </summary>
        private void PrepStrings(bool tutMode = false)
        {
            this.InstructionList = new List<string>();
            this.InstructionList.Add(this.GetString(Resource.String.define20));       // 0
            this.InstructionList.Add(this.GetString(Resource.String.instruction_movement_message));
            this.InstructionList.Add(this.GetString(Resource.String.instruction_steady_message));
            this.InstructionList.Add(this.GetString(Resource.String.instruction_measuring_message));
            this.InstructionList.Add(this.GetString(Resource.String.instruction_finish_message).ToUpper());
            this.InstructionList.Add(this.GetString(Resource.String.instruction_steady_message));
            this.InstructionList.Add(this.GetString(Resource.String.instruction_movement_message));
            this.InstructionList.Add(this.GetString(Resource.String.instruction_toolong_message));
            this.InstructionList.Add(this.GetString(Resource.String.instruction_tutorial_message));
            this.InstructionList.Add(this.GetString(Resource.String.instruction_isconnected_message));
        }

        /// <summary>
        /// Runs every 50 ms while a movement phase is active. While stationary it shows the waiting
        /// figures and silences the timer sound. Otherwise it fills the bar and escalates to "too
        /// long" at `mTicksYellow`. It also checks media volume periodically when the phone itself
        /// is the sound source.
        /// </summary>
        private void _ticker_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.RunOnUiThread(() =>
            {
                try
                {
                    // The step advances even while stationary, so a long pause still counts toward
                    // the too-long threshold when motion resumes.
                    this._barStep += 1;
                    if (this._stationary)
                    {
                        this._iv_RedMan.SetImageDrawable(this.m_D_RedMan1);
                        this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan2);
                        // The stationary LED request is skipped while waiting for the next point
                        // and is sent once per still period; it is re-armed when motion resumes.
                        if (GlobalItems.S.FlagUseBLE && !this.WaitingForMovement && !this._redRequestedForStationary)
                        {
                            this._sh.RequestLED(0, false);
                            this._redRequestedForStationary = true;
                        }
                        GlobalItems.SFX.StopTimerSFX();
                        this._textInstruction.Text = this.InstructionList[6];
                    }
                    else
                    {
                        this._redRequestedForStationary = false;
                        // BLE uses 50 per tick, so the bar is full after 200 ticks (10 s); without
                        // BLE it is 100 per tick, full after 100 ticks (5 s). The level is capped
                        // at the clip maximum of 10000.
                        int level = this._barStep * this.mTickMultiplier;
                        this._TB_Clip.SetLevel((level <= 10000) ? level : 10000);
                        // Fires on the exact yellow tick, or on the first moving tick past it if
                        // that tick was missed while stationary. Setting `_flagLongMovement` then
                        // stops it from firing again. With BLE, yellow is 120 ticks (6 s) and red
                        // 160 (8 s); without BLE they are 60 (3 s) and 80 (4 s).
                        if (this._barStep == this.mTicksYellow || (!this._flagLongMovement && this._barStep > this.mTicksYellow))
                        {
                            GlobalItems.SFX.PlayTimerRed();
                            this._iv_GreenMan.SetImageDrawable(this.m_D_GreenManFlashy);
                            this.m_D_GreenManFlashy.Start();
                            this._textInstruction.Text = this.InstructionList[7];
                            this._flagLongMovement = true;
                            if (GlobalItems.S.FlagUseBLE)
                            {
                                if (this._barStep >= this.mTicksRed)
                                    this._sh.RequestLED(0, true);
                                else
                                    this._sh.RequestLED(2, true);
                            }
                        }
                        else if (GlobalItems.S.FlagUseBLE && this._barStep == this.mTicksRed)
                        {
                            this._sh.RequestLED(0, true);
                        }
                        // Volume check at steps 125, 225, 325 and so on. In C# a negative
                        // remainder can also be 0, so step 25 qualifies too: (25 − 125) % 100 = 0.
                        if (GlobalItems.S.FlagUsePhone && ((this._barStep - 125) % 100 == 0))
                        {
                            double percentVol = -1;
                            try
                            {
                                AudioManager audio = (AudioManager)GetSystemService(Context.AudioService);
                                double curMediaVolume = audio.GetStreamVolume(global::Android.Media.Stream.Music);
                                double maxMediaVolume = audio.GetStreamMaxVolume(global::Android.Media.Stream.Music);
                                // Volume as a percentage of the stream maximum, for example 10 of
                                // 15 gives 66.7, below the 70 that triggers the warning toast and
                                // flag.
                                percentVol = ((curMediaVolume * 100) / maxMediaVolume);
                                if (percentVol >= 70)
                                {
                                    Toast.MakeText(this, Resource.String.phone_warning_bravodex_mode, ToastLength.Long).Show();
                                    GlobalItems.FlagSoundVolumeWarning = true;
                                }
                            }
                            catch (Exception erra)
                            {
                                List<string> errorData = new List<string>();
                                errorData.Add(percentVol.ToString("N3", System.Globalization.CultureInfo.InvariantCulture));
                                BravodexAnalytics.HandleException("MeasuringActivity", "CheckUserVolumeSetting", erra, errorData);
                            }
                        }
                    }
                }
                catch (Exception et)
                {
                    BravodexAnalytics.HandleException("MeasuringActivity", "_ticker_Elapsed", et);
                }
            });
        }

        /// <summary>
        /// Ignored unless measuring. In manual-dimension mode each press before the last ends the
        /// current dimension: the tag advances and the button hides until the next point arrives.
        /// The last press, or any press outside that mode, stops the sensor, finalises the
        /// measurement, updates the saved statistics and closes the screen.
        /// </summary>
        private void _buttonFinish_Click(object sender, EventArgs e)
        {
            if (this._flagMeasuring)
            {
                if (GlobalItems.flagManualDimensions)
                {
                    // Trace for 3 dimensions: press 1 gives count 1 and advances the tag; press 2
                    // gives count 2, and since 2 + 1 = 3 the button turns into the finish button;
                    // press 3 gives count 3, which is not below 3, so the final block runs. For 2
                    // dimensions the first press already shows the finish style.
                    GlobalItems.cntDimensions += 1;
                    if (GlobalItems.cntDimensions < GlobalItems.numDimensions)
                    {
                        try
                        {
                            this._sh.TagIncrement();
                            this._buttonFinish.Visibility = ViewStates.Invisible;
                            // Cancelling the blue animation and clearing its flags lets action 10
                            // build a new animation with the finish colours for the last point.
                            if ((GlobalItems.cntDimensions + 1) == GlobalItems.numDimensions)
                            {
                                if (this.flashyButtonAni != null)
                                {
                                    this.flashyButtonAni.Cancel();
                                    this.flashyButtonAni = null;
                                    this.flagAniTimerStarted = false;
                                }

                                this._buttonFinish.SetBackgroundColor(new Android.Graphics.Color(this.GetColor(Resource.Color.color_measure_finish2)));
                                this._buttonFinish.Text = this.GetString(Resource.String.instruction_finish_finish);
                                GlobalItems.flagManualDimensionsFinished = true;
                            }
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxMovePrompt);
                        }
                        catch (Exception exmd)
                        {
                            BravodexAnalytics.HandleException("MeasuringActivity", "FinishButtonClicked() - ManDim", exmd);
                        }
                    }
                }
                if (!GlobalItems.flagManualDimensions || GlobalItems.cntDimensions >= GlobalItems.numDimensions)
                {
                    // Progress marker saved with any exception, so the report shows which step
                    // failed: 1 after finish, 2 after the sound, 3 after stop, and so on up to 6.
                    int wait105milcnt = 0;
                    try
                    {
                        this._flagMeasuring = false;
                        this._sh.Finish();
                        wait105milcnt += 1;     //1
                        GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                        wait105milcnt += 1;     //2
                        this._sh.Stop();
                        wait105milcnt += 1;     //3
                        // `m` must already exist from a tag-point update (action 10), because the
                        // button is only shown after one.
                        this.m.MeasurementCompleted(true);
                        this.m.FlagManualFinish = true;
                        this.m.UpdateWarningsMk3(false);
                        if (this.m.Status == SystemStatus.Excellent || this.m.FlagOnlyTips)
                        {
                            if (GlobalItems.FlagTutorialMode)
                                GlobalItems.S.TutorialsCompleted.MarkMode(GlobalItems.BravodexMode);
                            GlobalItems.S.NumMeasurementsGood += 1;
                            if (!m.IsAngular())
                                GlobalItems.S.DistanceMeasuredAvgGood += this.m.Distance;
                        }
                        else
                        {
                            GlobalItems.S.NumMeasurementsPoor += 1;
                        }
                        wait105milcnt += 1;       //4
                        GlobalItems.DateTimeOfLastMeasurement = DateTime.Now;
                        // The recent-measurement list holds at most 5 entries, newest first: at 5
                        // the oldest (index 4) is dropped before inserting at index 0.
                        if (GlobalItems.Measurements.Count == 5)
                            GlobalItems.Measurements.RemoveAt(4);
                        wait105milcnt += 1;        //5
                        GlobalItems.Measurements.Insert(0, this.m);
                        GlobalItems.S.NumSingleMeasurements += 1;
                        BravodexAnalytics.TrackMeasurement(this.m);
                        GlobalItems.FlagFlashResult = true;
                        // The critique is flagged for display only when the result is not good and
                        // measuring tips are switched on.
                        GlobalItems.FlagShowCritique = (!this.m.IsGood()) && GlobalItems.S.FlagMeasuringTips;
                        wait105milcnt += 1;    //6
                        GlobalItems.S.MeasurementDataForDebug.Add(this.m.GetMDFD());
                        GlobalItems.S.Save();
                    }
                    catch (Exception exf)
                    {
                        var errorData = new List<string>();
                        errorData.Add(wait105milcnt.ToString());
                        BravodexAnalytics.HandleException("MeasuringActivity", "FinishButtonClicked() - Fin", exf, errorData);
                    }
                    this.Finish();
                }
            }
        }

        /// <summary>
        /// Steps to the next consolidated warning, stopping at the last index; the banner then
        /// refreshes its arrows and text.
        /// </summary>
        private void ButtonWarningRight_Click(object sender, EventArgs e)
        {
            if (this.m.WarningIdx < this.m.ConsolidatedWarnings.Count - 1)
                this.m.WarningIdx += 1;
            this.UpdateWarningBanner(false);
        }

        /// <summary>
        /// Steps to the previous warning, stopping at index 0.
        /// </summary>
        private void ButtonWarningLeft_Click(object sender, EventArgs e)
        {
            if (this.m.WarningIdx > 0)
                this.m.WarningIdx -= 1;
            this.UpdateWarningBanner(false);
        }

        /// <summary>
        /// Shows the warning banner with arrow visibility matched to the current index, so at index
        /// 0 the left arrow hides and at the last index the right one does. With no warnings, index
        /// 0 is not below −1, so both arrows hide.
        /// </summary>
        private void UpdateWarningBanner(bool hidden)
        {
            hidden = false;
            this.rlWarnings.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            if (!hidden)
            {
                if (this.m.WarningIdx > 0)
                    this.buttonWarningLeft.Visibility = ViewStates.Visible;
                else
                    this.buttonWarningLeft.Visibility = ViewStates.Invisible;
                if (this.m.WarningIdx < this.m.ConsolidatedWarnings.Count - 1)
                    this.buttonWarningRight.Visibility = ViewStates.Visible;
                else
                    this.buttonWarningRight.Visibility = ViewStates.Invisible;

                // The background is yellow unless the current warning has Problem level, in which
                // case it turns red.
                int bg = Resource.Drawable.yellow_rounded_button_round;
                var headerString = UtilityClass.BuildHeaderString(this.m);
                // A result with no warnings puts the header alone on the bottom line; otherwise
                // the header goes on top and the current warning's short message below it, or
                // nothing when there is no warning.
                if (this.m.ResultMk3 != null && this.m.ConsolidatedWarnings.Count == 0)
                {
                    this.tvWarningBottom.Text = headerString;
                    this.tvWarningTop.Text = string.Empty;
                }
                else 
                {
                    if (this.m.ConsolidatedWarnings.Count > 0)
                    {
                        this.tvWarningBottom.Text = UtilityClass.GetWarningShortMessage(this.m.ConsolidatedWarnings[this.m.WarningIdx], true);
                        if (this.m.ConsolidatedWarnings[this.m.WarningIdx].Level == BravodexWarning.WarningLevel.Problem)
                            bg = Resource.Drawable.red_rounded_button_round;
                    }
                    else
                    {
                        this.tvWarningBottom.Text = string.Empty;
                    }
                    this.tvWarningTop.Text = headerString;
                }
                this.rlWarnings.SetBackgroundResource(bg);
            }
        }

        /// <summary>
        /// Resets the error count and starts a new sensor handler for the current mode. It also
        /// publishes the handler globally and sets the tick thresholds by connection type.
        /// `noDataCount` of 25 gives about 5 s before the first no-data check.
        /// </summary>
        private void PrepareMotionMeasure()
        {
            this.NumErrors = 0;
            this._flagMeasuring = true;
            this.noDataCount = 25;
            this._sh = new SensorHandler(Application.Context);
            this._sh.BravodexUpdate += this._sh_BravodexUpdate;
            this._sh.BatteryVoltageUpdate += this._sh_BatteryVoltageUpdate;
            this._sh.ModuleValid += this._sh_ModuleValid;
            GlobalItems.SH = this._sh;
            this._sh.Start(GlobalItems.BravodexMode);

            // Auto-reset keep-alive every 14 s for as long as measuring runs; `StopMotionMeasure`
            // stops and detaches it.
            this._keepAliveTimer = new Timer(14000);
            this._keepAliveTimer.AutoReset = true;
            this._keepAliveTimer.Elapsed += this._keepAliveTimer_Elapsed;
            this._keepAliveTimer.Start();

            if (GlobalItems.S.FlagUseBLE)
            {
                this.mTicksYellow = 120;
                this.mTicksRed = 160;
                this.mTickMultiplier = 50;
            }
            else
            {
                this.mTicksYellow = 60;
                this.mTicksRed = 80;
                this.mTickMultiplier = 100;
            }
        }

        /// <summary>
        /// Runs on a pool thread; the null check covers the handler being cleared by
        /// `StopMotionMeasure` while a tick is pending.
        /// </summary>
        private void _keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this._sh != null)
                this._sh.RequestKeepAlive();
        }

        /// <summary>
        /// An invalid module sends the user to the measure-using screen, setting the global return
        /// target to Universal first.
        /// </summary>
        private void _sh_ModuleValid(object sender, bool e)
        {
            if (!e)
            {
                GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.Universal;
                this.StartActivity(typeof(ActivityMeasureUsing));
            }
        }

        /// <summary>
        /// Tears down in order: timer sound, keep-alive timer, then the sensor handler. The handler
        /// is stopped, its update handlers are detached and its debug data is saved before the
        /// reference is dropped. It can be called off the UI thread, so the bar reset is
        /// marshalled.
        /// </summary>
        private void StopMotionMeasure()
        {
            GlobalItems.SFX.StopTimerSFX();
            if (this._keepAliveTimer != null)
            {
                this._keepAliveTimer.Stop();
                this._keepAliveTimer.Elapsed -= this._keepAliveTimer_Elapsed;
                this._keepAliveTimer = null;
            }
            if (this._sh != null)
            {
                this._sh.Stop();
                this._sh.BravodexUpdate -= this._sh_BravodexUpdate;
                this._sh.BatteryVoltageUpdate -= this._sh_BatteryVoltageUpdate;
                this._sh.SaveDebugDataAndDisposeEngine(UtilityClass.MeasureDataFileName, this);
                this._sh = null;
            }
            if (this._ticker != null)
                this._ticker.Stop();
            this.RunOnUiThread(() =>
            {
                this._TB_Clip.SetLevel(0);
            });
        }

        /// <summary>
        /// At or below the global threshold an indefinite orange snackbar warns of low battery; its
        /// OK action dismisses it.
        /// </summary>
        private void _sh_BatteryVoltageUpdate(object sender, double e)
        {
            if (e <= GlobalItems.BatteryVoltageThreshold)
            {
                this.RunOnUiThread(delegate
                {
                    Snackbar snackbar = Snackbar.Make(this._textInstruction, Resource.String.battery_low_warning, Snackbar.LengthIndefinite);
                    snackbar.SetAction(Resource.String.button_ok, this.OnBattVoltAccept);
                    snackbar.View.SetBackgroundColor(Android.Graphics.Color.DarkOrange);
                    snackbar.SetActionTextColor(Android.Graphics.Color.Yellow.ToArgb());
                    snackbar.Show();
                });
            }
        }

        /// <summary>
        /// Empty on purpose: the snackbar action only needs a click target, and the snackbar
        /// dismisses itself when the action is pressed.
        /// </summary>
        private void OnBattVoltAccept(View ea)
        {
        }

        /// <summary>
        /// Turns a handler event into one action code for `UpdateUI`. Later assignments override
        /// earlier ones, so a status change wins over a stationary change, which wins over
        /// first-data 520. Code −1 means nothing to do.
        /// </summary>
        private void _sh_BravodexUpdate(object sender, BravodexEventArgs e)
        {
            int action = -1;

            // 520 is reported only for the first event that carries a result.
            if (e.Result != null && !this.flagSensorDataReceived)
            {
                this.flagSensorDataReceived = true;
                action = 520;
            }
            if (this._flagMeasuring)
            {
                // Stationary changes are tracked only in the two-point phase: 100 when the user
                // stops moving and 101 when motion starts again.
                if (e.Status == StatusFlag.Bravodex2Point)
                {
                    if (e.Stationary && !this._stationary)
                    {
                        action = 100;
                        this._stationary = true;
                    }
                    else if (this._stationary && (!e.Stationary))
                    {
                        action = 101;
                        this._stationary = false;
                    }
                }
                if (e.StatusHasChanged)
                {
                    switch (e.Status)
                    {
                        case StatusFlag.ReadyToMeasure:
                            if (GlobalItems.S.FlagUseBLE)
                                this._sh.RequestLED(0, false);
                            break;
                        // Waiting states set `WaitingForMovement`; reaching the point phase (4)
                        // clears it. Each tag-data wait (10) also counts one more point.
                        case StatusFlag.WaitingFor2ndReading:
                            action = 1;
                            this.WaitingForMovement = true;
                            if (GlobalItems.S.FlagUseBLE)
                                this._sh.RequestLED(1, false);
                            break;
                        case StatusFlag.WaitingForTagData:
                            action = 10;
                            GlobalItems.cntPoints++;
                            this.WaitingForMovement = true;
                            if (GlobalItems.S.FlagUseBLE)
                                this._sh.RequestLED(1, false);
                            break;
                        case StatusFlag.Bravodex2Point:
                        case StatusFlag.BravodexMultiPoint:
                            action = 4;
                            this.WaitingForMovement = false;
                            if (GlobalItems.S.FlagUseBLE)
                                this._sh.RequestLED(1, true);
                            break;
                        case StatusFlag.CalculatingResults:
                        case StatusFlag.ResultsCalculated:
                            action = 7;
                            if (GlobalItems.S.FlagUseBLE)
                                this._sh.RequestLED(0, false);
                            break;
                        // On error, measuring stops at once so later events are ignored, and
                        // action 20 records and closes.
                        case StatusFlag.Error:
                            this._flagMeasuring = false;
                            action = 20;
                            this._sh.Stop();
                            break;
                    }
                }
            }
            if (action > 0)
                this.UpdateUI(action, e);
        }

        /// <summary>
        /// Builds the measurement from the result, shows its text and refreshes the warning banner.
        /// When measuring has already ended (the error path of action 20), it also stops the sensor
        /// and records the same statistics as the finish button.
        /// </summary>
        private void Mk3ResultUpdate(BravodexResult result)
        {
            this.m = new Measurement(result, GlobalItems.BravodexMode);
            this._textResult.TextFormatted = this.m.GetText();
            if (!this._flagMeasuring)       //Need to handle the data outside of the mUpdate
            {
                this.StopMotionMeasure();
                if (this.m.Status == SystemStatus.Excellent || this.m.FlagOnlyTips)
                {
                    if (GlobalItems.FlagTutorialMode)
                        GlobalItems.S.TutorialsCompleted.MarkMode(GlobalItems.BravodexMode);
                    GlobalItems.S.NumMeasurementsGood += 1;
                    if (!m.IsAngular())
                        GlobalItems.S.DistanceMeasuredAvgGood += this.m.Distance;
                }
                else
                {
                    GlobalItems.S.NumMeasurementsPoor += 1;
                }
                GlobalItems.DateTimeOfLastMeasurement = DateTime.Now;
                // Same five-entry, newest-first list rule as in `_buttonFinish_Click`.
                if (GlobalItems.Measurements.Count == 5)
                    GlobalItems.Measurements.RemoveAt(4);
                GlobalItems.Measurements.Insert(0, this.m);
                GlobalItems.S.NumSingleMeasurements += 1;
                BravodexAnalytics.TrackMeasurement(this.m);
                GlobalItems.FlagFlashResult = true;
                GlobalItems.FlagShowCritique = (!this.m.IsGood()) && GlobalItems.S.FlagMeasuringTips;
                GlobalItems.FlagShowAllCritiques = false;
                GlobalItems.S.MeasurementDataForDebug.Add(this.m.GetMDFD());
                GlobalItems.FlagFlashResult = true;
            }
            this.UpdateWarningBanner(!this.m.FlagWarning);
        }

        /// <summary>
        /// Applies one action on the UI thread, and only while UI updates are allowed. Any
        /// exception is reported with the action code. Codes 1, 4, 7, 10, 20, 100, 101 and 520 come
        /// from `_sh_BravodexUpdate`.
        /// </summary>
        private void UpdateUI(int action, BravodexEventArgs e)
        {
            this.RunOnUiThread(() =>
            {
                if (this.FlagAllowUpdateUI)
                {
                    try
                    {
                        switch (action)
                        {
                            case 0:     //Reset
                                this._iv_RedMan.SetImageDrawable(this.m_D_RedMan1);
                                this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan2);
                                this._barStep = 0;
                                this._textInstruction.Text = this.InstructionList[0];
                                break;
                            // After the first point: prompt to move, switch the figures to the
                            // moving pose and clear the too-long state. In mobile-point mode the
                            // distance result is shown right away.
                            case 1:     //Start 1st point
                                this._textInstruction.Text = this.InstructionList[2];
                                this._iv_RedMan.SetImageDrawable(this.m_D_RedMan2);
                                this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan1);
                                GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxMovePrompt);
                                this._barStep = 0;
                                this._flagLongMovement = false;
                                if (GlobalItems.BravodexMode == BravodexModes.mobilePoint)
                                {
                                    e.Result.ProjectionMode = BravodexProjection2D.ProjectionModeEnum.Distance;
                                    this.Mk3ResultUpdate(e.Result);
                                    this._textResult.Visibility = ViewStates.Visible;
                                }
                                break;
                            // A new 50 ms ticker starts the movement bar from step 0; the green
                            // timer sound plays with it.
                            case 4:     //Start 2nd point and onwards
                                this._textInstruction.Text = this.InstructionList[3];
                                this._ticker = new System.Timers.Timer();
                                this._ticker.AutoReset = true;
                                this._ticker.Interval = 50;
                                this._ticker.Elapsed += this._ticker_Elapsed;
                                this._barStep = 0;  //reset
                                this._ticker.Start();
                                GlobalItems.SFX.PlayTimerGreen();
                                this._iv_RedMan.SetImageDrawable(this.m_D_RedMan2);
                                this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan1);
                                break;
                            // Point collection is over: stop the ticker, empty the bar, silence
                            // the timer, reset the figures and show the finish instruction.
                            case 7:     //End points getting, before calculation
                                if (this._ticker != null)
                                    this._ticker.Stop();
                                this._TB_Clip.SetLevel(0);
                                this._barStep = 0;
                                GlobalItems.SFX.StopTimerSFX();
                                this._iv_RedMan.SetImageDrawable(this.m_D_RedMan1);
                                this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan2);
                                this.m_D_GreenManFlashy.Stop();
                                this._textInstruction.Text = this.InstructionList[4];    //Finish
                                break;
                            // A tag point has arrived. The ticker is stopped, the distance result
                            // shown and the finish button revealed. Once per flashing cycle the
                            // button's animation starts after a 240 ms delay.
                            case 10:    //Measuring (but not calculation)
                                this._textInstruction.Text = this.InstructionList[5];
                                if (this._ticker != null)
                                    this._ticker.Stop();
                                this._TB_Clip.SetLevel(0);
                                this._barStep = 0;
                                GlobalItems.SFX.StopTimerSFX();
                                this._iv_RedMan.SetImageDrawable(this.m_D_RedMan1);
                                this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan2);
                                this.m_D_GreenManFlashy.Stop();
                                e.Result.ProjectionMode = BravodexProjection2D.ProjectionModeEnum.Distance;
                                this.Mk3ResultUpdate(e.Result);
                                this._textResult.Visibility = ViewStates.Visible;
                                this._buttonFinish.Visibility = ViewStates.Visible;

                                if (this.flashyButtonAni == null && !this.flagAniTimerStarted)
                                {
                                    this.flagAniTimerStarted = true;
                                    var _tim = new System.Timers.Timer();
                                    _tim.Interval = 240;
                                    _tim.AutoReset = false;
                                    // The one-shot timer fires on a pool thread, so the animator
                                    // is created on the UI thread and the timer disposes itself
                                    // there.
                                    _tim.Elapsed += (object ss, ElapsedEventArgs ee) =>
                                    {
                                        this.RunOnUiThread(() =>
                                        {
                                            // Blue flashing while more manual points are still
                                            // needed; finish colours when no manual dimensions
                                            // apply or the last one has been reached. Each cycle
                                            // goes base, light, base over 900 ms and repeats until
                                            // cancelled.
                                            if (!GlobalItems.flagManualDimensions || GlobalItems.flagManualDimensionsFinished)
                                            {
                                                this.flashyButtonAni = ObjectAnimator.OfObject(this._buttonFinish, "backgroundColor", new ArgbEvaluator(), new Java.Lang.Object[]
                                                {
                                                this.GetColor(Resource.Color.color_measure_finish2),
                                                this.GetColor(Resource.Color.color_measure_finish2_light),
                                                this.GetColor(Resource.Color.color_measure_finish2),
                                                });
                                            }
                                            else
                                            {
                                                this.flashyButtonAni = ObjectAnimator.OfObject(this._buttonFinish, "backgroundColor", new ArgbEvaluator(), new Java.Lang.Object[]
                                                {
                                                this.GetColor(Resource.Color.actBlueFunc),
                                                this.GetColor(Resource.Color.actBlueFuncLight),
                                                this.GetColor(Resource.Color.actBlueFunc),
                                                });
                                            }
                                            this.flashyButtonAni.SetDuration(900);
                                            this.flashyButtonAni.RepeatCount = ValueAnimator.Infinite;
                                            this.flashyButtonAni.RepeatMode = ValueAnimatorRepeatMode.Restart;
                                            this.flashyButtonAni.Start();
                                            _tim.Stop();
                                            _tim.Dispose();
                                            _tim = null;
                                        });
                                    };
                                    _tim.Start();
                                }

                                this._iv_RedMan.SetImageDrawable(this.m_D_RedMan2);
                                this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan1);
                                this._barStep = 0;
                                this._flagLongMovement = false;
                                this._stationary = false;
                                // The warning note plays only when this update reports more errors
                                // than the previous one; otherwise the move prompt plays.
                                if (this.NumErrors < this.m.NumErrors)
                                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxWarningNote);
                                else
                                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxMovePrompt);
                                this.NumErrors = this.m.NumErrors;
                                break;
                            // Error end: with measuring already false, `Mk3ResultUpdate` records
                            // the statistics, then settings are saved and the screen closes.
                            case 20:    //END!
                                GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                                this._flagMeasuring = false;
                                e.Result.ProjectionMode = BravodexProjection2D.ProjectionModeEnum.Distance;
                                this.Mk3ResultUpdate(e.Result);
                                GlobalItems.S.Save();
                                this.Finish();
                                break;
                            case 100:   //Stationary but in position for gree man
                                this._textInstruction.Text = this.InstructionList[6];
                                break;
                            // Motion resumed after a stop. If the step is already at or past the
                            // yellow threshold, the too-long display is restored. Otherwise the
                            // measuring pose and instruction return.
                            case 101:   //with motion at gree man
                                GlobalItems.SFX.PlayTimerGreen();
                                // With BLE, a step strictly above `mTicksRed` sends the stronger
                                // LED request here, while the ticker uses at least `mTicksRed`.
                                if (this._barStep >= this.mTicksYellow)
                                {
                                    this._iv_GreenMan.SetImageDrawable(this.m_D_GreenManFlashy);
                                    this.m_D_GreenManFlashy.Start();
                                    GlobalItems.SFX.PlayTimerRed();
                                    this._textInstruction.Text = this.InstructionList[7];
                                    if (GlobalItems.S.FlagUseBLE)
                                    {
                                        if (this._barStep > this.mTicksRed)
                                            this._sh.RequestLED(0, true);
                                        else
                                            this._sh.RequestLED(2, true);
                                    }
                                }
                                else
                                {
                                    this._iv_RedMan.SetImageDrawable(this.m_D_RedMan2);
                                    this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan1);
                                    this._textInstruction.Text = this.InstructionList[3];
                                    if (GlobalItems.S.FlagUseBLE)
                                        this._sh.RequestLED(1, true);
                                }
                                break;
                            case 500:   //SubHis = bad data
                                this._textInstruction.Text = this.InstructionList[9];
                                break;
                            case 510:   //BLE Connection Lost
                                this._textInstruction.Text = this.InstructionList[9];
                                break;
                            case 520:   //Data receipt (first time only)
                                this._textInstruction.Text = this.InstructionList[0];
                                break;
                            // Timeout: silence the timer, play the cancel sound, detach the ticker
                            // and reset the figures. The result text is cleared and the timeout
                            // message shown.
                            case 9000:  //Timedout
                                GlobalItems.SFX.StopTimerSFX();
                                GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                                if (this._ticker != null)
                                {
                                    this._ticker.Stop();
                                    this._ticker.Elapsed -= this._ticker_Elapsed;
                                    this._barStep = 0;
                                }
                                this._iv_RedMan.SetImageDrawable(this.m_D_RedMan1);
                                this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan2);
                                this.m_D_GreenManFlashy.Stop();
                                this._textInstruction.Text = this.GetString(Resource.String.message_thromaster_timeout);
                                this._textResult.Text = "";
                                break;
                            // Same reset as a timeout, plus an indefinite snackbar when the BLE
                            // module is used.
                            case 9100:  //Temp. dis.
                                GlobalItems.SFX.StopTimerSFX();
                                GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                                if (this._ticker != null)
                                {
                                    this._ticker.Stop();
                                    this._ticker.Elapsed -= this._ticker_Elapsed;
                                    this._barStep = 0;
                                }
                                this._iv_RedMan.SetImageDrawable(this.m_D_RedMan1);
                                this._iv_GreenMan.SetImageDrawable(this.m_D_GreenMan2);
                                this.m_D_GreenManFlashy.Stop();
                                this._textInstruction.Text = this.GetString(Resource.String.message_thromaster_timeout);
                                this._textResult.Text = "";
                                if (GlobalItems.S.FlagUseBLE)
                                {
                                    Snackbar snackbar = Snackbar.Make(this._textInstruction, Resource.String.message_throma_temp_dis, Snackbar.LengthIndefinite);
                                    snackbar.SetAction(Resource.String.button_ok, (View v) => { });
                                    snackbar.View.SetBackgroundColor(Android.Graphics.Color.DarkOrange);
                                    snackbar.SetActionTextColor(Android.Graphics.Color.Yellow.ToArgb());
                                    snackbar.Show();
                                }
                                break;
                        }
                    }
                    catch (Exception exm)
                    {
                        var errorData = new List<string>();
                        errorData.Add("action=" + action.ToString());
                        BravodexAnalytics.HandleException("MeasuringActivity", "UpdateUI", exm, errorData);
                    }
                }
            });
        }
    }
}
