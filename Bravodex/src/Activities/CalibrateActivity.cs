/*
 * Runs a six-position accelerometer calibration screen. The user lays the phone in six
 * orientations, and a SensorHandler started in Measure mode reports each confirmed side. Once all
 * six are marked, the result's accelerometer calibration is written to the shared settings object
 * and saved. OnResume resets progress and calls PrepCalibration, which starts the handler after a
 * two-second delay plus a 250 ms timer that opens a dialog if the phone keeps moving; OnPause
 * stops the timers and the handler and restores the saved sensitivity. Timer callbacks run off the
 * UI thread, so view changes are posted with RunOnUiThread.
 */
using System;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using Android.Graphics;
using BravaFen;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Content.Res;
using Android.Util;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using System.Linq;
using Bravodex.Classes;
using AndroidX.Core.Content;
using Android.Net;
using Java.IO;
using Environment = Android.OS.Environment;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Bravodex.Activities
{
	[Activity(Label = "Calibration", ScreenOrientation = ScreenOrientation.Portrait)]
	public class CalibrateActivity : AppCompatActivity
	{
		/// <summary>
		/// Completion flag per step, indexed 0 to 5 in instruction order: tag numbers pass through
		/// FixSideNum and then have one subtracted. SetNextInstruction picks the lowest false
		/// entry, and all six true ends the calibration.
		/// </summary>
		bool[] CalSideCompleted = new bool[6];
		/// <summary>
		/// Completed-state images for the six step indicators, in the same order as _cs. OnResume
		/// sets the plain cs1 to cs6 images, and the update handler swaps in the entry from here
		/// when a step is marked done.
		/// </summary>
		int[] cs_ids = new int[] { Resource.Drawable.cs1c, Resource.Drawable.cs2c, Resource.Drawable.cs3c, Resource.Drawable.cs4c, Resource.Drawable.cs5c, Resource.Drawable.cs6c };
        Views.LogoBannerView _logoBanner;
		TextView _mainTitle, _instruction, _warning, _dot1, _dot2, _MoveStat;
		ImageView[] _cs;
		ImageView _phoneImage;
		Button _butNext, _butLeft;
		/// <summary>
		/// All three are System.Timers timers, so their Elapsed handlers run on pool threads. Each
		/// is created anew in PrepCalibration or on completion, and disposed in OnPause or
		/// DoEmailSupport.
		/// </summary>
		System.Timers.Timer _startTimer, _calcTimer, _moveStatTimer;
		SensorHandler _sh;
		/// <summary>
		/// Sensitivity level read from settings in OnCreate, or 0 if that read throws. It is
		/// written back in OnPause and, one lower, after a successful calibration.
		/// </summary>
		int _sensitivity;
        /// <summary>
        /// Countdown of 250 ms movement ticks before the moving dialog opens. It is volatile
        /// because the timer thread decrements it while the update handler on the UI thread resets
        /// it to m_MoveDetectTimeout.
        /// </summary>
        volatile int m_MoveDetectCtr = 28;
        volatile int m_MoveDetectTimeout = 28;
        /// <summary>
        /// Help dialog built by the banner's left button; DoCalHelp cancels it and clears the
        /// reference.
        /// </summary>
        AlertDialog m_HelpDialog;
		/// <summary>
		/// Moving dialog currently shown, or null. The movement timer only opens a new one while
		/// this is null, so prompts do not stack, and each of the four button handlers sets it back
		/// to null.
		/// </summary>
		AlertDialog m_MovingDialog;
		/// <summary>
		/// Result carried by the update event that completed the last side; _calcTimer_Elapsed
		/// reads it to extract the calibration.
		/// </summary>
		BravodexResult Result;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            // Without the settings object the screen cannot run, so startup preparation is handed
            // off and the rest of setup is skipped.
            if ((GlobalItems.S == null) )
            {
                UtilityClass.StartupPrep(this);
                return;
            }
		    // If the layout fails to inflate, the error is reported and the activity closes rather
		    // than continuing with missing views.
		    try {
				SetContentView(Resource.Layout.layout_calibrate);
			} catch(Exception e) {
				BravodexAnalytics.HandleException("CalibrateActivity", "OnCreate", e);
				Finish();
				return;
			}

			_logoBanner = FindViewById<Views.LogoBannerView>(Resource.Id.logo_banner);
   
            // Only the left banner button is used here, and it opens the help dialog.
            _logoBanner.ClearButtonRight();
            _logoBanner.LogoBannerButtonLeft += delegate
            {
                // show the help dialog
                var alert = new AlertDialog.Builder(this);
                
                var view = LayoutInflater.Inflate(Resource.Layout.layout_calibration_help, null);
                alert.SetView(view);
                

				// video tutorials button
                var choice1 = view.FindViewById<RadioButton>(Resource.Id.rbCalSupport1);
                // Each option starts unchecked so a click always acts. The handlers route to
                // DoCalHelp with 0 for video, 1 for email and 2 for the FAQ page.
                choice1.Checked = false;
                choice1.Click += (object s, EventArgs e1) =>
                {
                    DoCalHelp(0);
                };

				// email support button
                var choice2 = view.FindViewById<RadioButton>(Resource.Id.rbCalSupport2);
                choice2.Checked = false;
                choice2.Click += (object s, EventArgs e1) =>
                {
                    DoCalHelp(1);
                };

				// bravodex faq button
                var choice3 = view.FindViewById<RadioButton>(Resource.Id.rbCalSupport3);
                choice3.Checked = false;
                choice3.Click += (object s, EventArgs e1) =>
                {
                    DoCalHelp(2);
                };

				// CANCEL
                alert.SetNegativeButton(Resource.String.button_cancel, OnCalHelpCancel);
                // Kept in m_HelpDialog so DoCalHelp can cancel it after acting on a choice.
                m_HelpDialog = alert.Create();
                m_HelpDialog.Show();
			};
			_mainTitle = FindViewById<TextView>(Resource.Id.CalTextView_Title);
			_instruction = FindViewById<TextView>(Resource.Id.CalTextView_Instruction);
			_warning = FindViewById<TextView>(Resource.Id.CalTextView_Warning);
			_dot1 = FindViewById<TextView>(Resource.Id.CalDotIndicator1);
			_dot2 = FindViewById<TextView>(Resource.Id.CalDotIndicator2);
			_MoveStat = FindViewById<TextView>(Resource.Id.CalTextView_MoveStat);
			_butNext = FindViewById<Button>(Resource.Id.CalButton_NextStep);
			_butLeft = FindViewById<Button>(Resource.Id.CalButton_Left);
			_butLeft.Visibility = ViewStates.Invisible;

			_phoneImage = FindViewById<ImageView>(Resource.Id.CalArrow);

			_cs = new ImageView[] {FindViewById<ImageView>(Resource.Id.CalIndicator_CS1),
				FindViewById<ImageView>(Resource.Id.CalIndicator_CS2),
				FindViewById<ImageView>(Resource.Id.CalIndicator_CS3),
				FindViewById<ImageView>(Resource.Id.CalIndicator_CS4),
				FindViewById<ImageView>(Resource.Id.CalIndicator_CS5),
				FindViewById<ImageView>(Resource.Id.CalIndicator_CS6),
			};

			// Customise the display
			try {
				// Each typeface assignment is guarded separately, since the shared typefaces may
				// not be loaded yet. A failure is logged, and the text size below is still
				// applied.
				_mainTitle.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
			} catch (Exception exc) {
				BravodexAnalytics.HandleException("CalibrateActivity", "OnCreate", exc, new List<string>{"tfAvenirBlack not ready?"});
			}
			_mainTitle.SetTextSize(ComplexUnitType.Sp, 24);

			try {
				_instruction.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
			} catch (Exception exc) {
				BravodexAnalytics.HandleException("CalibrateActivity", "OnCreate", exc, new List<string>{"tfAvenirMedium not ready?"});
			}
			_instruction.SetTextSize(ComplexUnitType.Sp, 20);
			_instruction.Text = "1. " + GetString(Resource.String.MeasureCal_PutOnTable);
			try {
				_warning.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
			} catch (Exception exc) {
				BravodexAnalytics.HandleException("CalibrateActivity", "OnCreate", exc, new List<string>{"tfAvenirBlack not ready?"});
			}
			_warning.SetTextSize(ComplexUnitType.Sp, 22);
			_warning.Visibility = ViewStates.Invisible;

			try {
				_butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
			} catch (Exception exc) {
				BravodexAnalytics.HandleException("CalibrateActivity", "OnCreate", exc, new List<string>{"tfAvenirBook not ready?"});
			}
			_butNext.SetTextSize(ComplexUnitType.Sp, 16);
			_butNext.Visibility = ViewStates.Invisible;
			_butNext.Click += _butNext_Click;
            _butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.next_arrow), false);

			// set the speaker or headphone volume to a consistent value
			VolumeControlStream = Android.Media.Stream.Music;

			// if the resolution is not sufficient, shorten some things down
			if (GlobalItems.HeightDP < 640) {
				// Screens under 640 dp high get each of the three text sizes reduced by 2 sp,
				// overriding the sizes set above.
				_mainTitle.SetTextSize(ComplexUnitType.Sp, 22);
				_instruction.SetTextSize(ComplexUnitType.Sp, 18);
				_warning.SetTextSize(ComplexUnitType.Sp, 20);
			}
			// for now, put the sensitivity high for this so that we get good values
			try {
				// Read here, before PrepCalibration can raise the level to 2 on first run, so
				// OnPause and the completion step can put this value back.
				_sensitivity = GlobalItems.S.SensitivityLevel;
			} catch (Exception) {
				_sensitivity = 0;
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
            // stop screen from rotating, even when sensor indicates so
            try
            {
                // Keeps the display awake during the several placements.
                Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            }
            catch (Exception exc)
            {
                BravodexAnalytics.HandleException("CalibrateActivity", "OnResume 1", exc);
            }
            try{
                _logoBanner.RunAnimation(true);
            } catch(Exception exc) {
            	BravodexAnalytics.HandleException("CalibrateActivity", "OnResume 2", exc);
            }
			try {
				// Every resume starts the calibration over: indicators show their not-done images
				// and all completion flags are cleared before a new sensor handler is prepared.
				_cs[0].SetImageResource(Resource.Drawable.cs1);
				_cs[1].SetImageResource(Resource.Drawable.cs2);
				_cs[2].SetImageResource(Resource.Drawable.cs3);
				_cs[3].SetImageResource(Resource.Drawable.cs4);
				_cs[4].SetImageResource(Resource.Drawable.cs5);
				_cs[5].SetImageResource(Resource.Drawable.cs6);
				_dot1.Visibility = ViewStates.Visible;
				_dot2.Visibility = ViewStates.Visible;
				_MoveStat.Visibility = ViewStates.Visible;
				_warning.Visibility = ViewStates.Invisible;
				SetNextInstruction();

				for (int i = 0; i < 6; ++i)
					CalSideCompleted[i] = false;

				// Create our sensor manager
				PrepCalibration();
			} catch (Exception exc) {
				BravodexAnalytics.HandleException("CalibrateActivity", "OnResume 3", exc);
				// Any failure while resetting rebuilds the activity through Recreate, so the
				// lifecycle runs again from the start.
				Recreate();
			}
		}

		private void PrepCalibration()
		{
			// One-shot 2000 ms timer that delays creating and starting the sensor handler, which
			// is given the application context rather than this activity.
			_startTimer = new System.Timers.Timer();
			_startTimer.AutoReset = false;
			_startTimer.Interval = 2000;
			_startTimer.Elapsed += delegate
			{
				// for first time only, set sensitivity to its max value
				if (GlobalItems.S.FlagFirstTime)
					GlobalItems.S.SensitivityLevel = 2;
				// The first-run sensitivity bump to 2 happens just before the handler is created;
				// OnPause and _calcTimer_Elapsed later overwrite it from _sensitivity.
				_sh = new SensorHandler(Android.App.Application.Context);
				_sh.BravodexUpdate += _sh_BravodexUpdate;
				_sh.Start(BravodexModes.Measure);
			};
			_startTimer.Start();

			// quick timer for "moving" label
			_moveStatTimer = new System.Timers.Timer();
			// Repeating 250 ms timer. With a count of 28, the moving dialog appears after 28 ticks
			// that find the handler not stationary with no stationary update between them, about 7
			// seconds (28 x 250 ms).
			_moveStatTimer.AutoReset = true;
			_moveStatTimer.Interval = 250;
			_moveStatTimer.Elapsed += delegate
			{
				// Ticks where the phone is still do not count down; only a stationary update event
				// refills the counter.
				if(!_sh.Stationary){
                    m_MoveDetectCtr--;
                    if(m_MoveDetectCtr == 0){
                        // The counter is reloaded before the dialog is posted, so the next prompt
                        // also needs a full 28 moving ticks.
                        m_MoveDetectTimeout = 28;
                        m_MoveDetectCtr = m_MoveDetectTimeout;

                        if(m_MovingDialog == null) {
                            // Dialogs must be built on the UI thread, so the popup and its prompt
                            // sound are posted there.
                            RunOnUiThread(() =>
                            {
                                ShowMovingPopup((int)0);
                                GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxStepPrompt);
                            });
                        }
                    }
                }
			};
			// Reset here so a previous run's partial countdown does not carry into this one.
			m_MoveDetectTimeout = 28;
			m_MoveDetectCtr = m_MoveDetectTimeout;
			_moveStatTimer.Start();
		}
		private volatile bool m_LastStationary = false;

		/// <summary>
		/// Handles each update from the sensor handler. It drives the stationary/moving indicator,
		/// and when the status changes to a calibration side it marks that step done, advances the
		/// instruction, or finishes once all six are done.
		/// </summary>
		private void _sh_BravodexUpdate(object sender, BravodexEventArgs e)
		{

			// on UI thread
			RunOnUiThread(() =>
			{
				// moving indicator
				if (e.Stationary)
				{
                    // A stationary report refills the movement countdown, so the moving dialog
                    // needs an unbroken stretch of moving ticks.
                    m_MoveDetectCtr = m_MoveDetectTimeout;
                    _dot1.SetTextColor(Color.GreenYellow);
					_dot2.SetTextColor(Color.Gray);
                    _MoveStat.Text = GetString(Resource.String.BravodexControl_Statonary);
                }
				else
				{
					_dot1.SetTextColor(Color.Gray);
					_dot2.SetTextColor(Color.Red);
                    _MoveStat.Text = GetString(Resource.String.BravodexControl_Moving);
                }

				// measurements are differerent coming in readjustment mode
                if (e.StatusHasChanged && (e.Status == StatusFlag.CalibrationSide || e.Status == StatusFlag.CalibrationPrimarySide))
				{
					// current side
					int sideNum = e.TagNumber;

					// Tag 0 does not complete a step. It shows a warning chosen by whether the
					// first four steps are done, plays the prompt sound, and returns without
					// advancing.
					if (sideNum == 0)
					{
						_warning.Visibility = ViewStates.Visible;
						if(CalSideCompleted[0]
                           && CalSideCompleted[1]
                           && CalSideCompleted[2]
                           && CalSideCompleted[3]){
							_warning.Text = GetString(Resource.String.topsBottomsTheSame);
						} else {
							_warning.Text = GetString(Resource.String.sidesNotSymmetrical);
						}

						GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxStepPrompt);
                        return;
					}
					// Tags are remapped to instruction order; for example, tag 3 becomes step 1,
					// so CalSideCompleted[0] and the first indicator are updated.
					sideNum = FixSideNum(sideNum);

					// mark current side as done
					CalSideCompleted[sideNum - 1] = true;

					// set the dot to green
					_cs[sideNum - 1].SetImageResource(cs_ids[sideNum - 1]);

					GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxCalConfirm);

					// if we have all sides done, then we can stop reading events, generate calibration, and go to main
					if (CalSideCompleted[0] && CalSideCompleted[1] && CalSideCompleted[2] &&
						CalSideCompleted[3] && CalSideCompleted[4] && CalSideCompleted[5])
					{
						// we are done! tear down and move to normal
						Result = e.Result;
						// All six done: the event's Result is kept, the handler and movement timer
						// stop so no more updates or moving prompts arrive, and the indicators are
						// hidden.
						_sh.Stop();
						_dot1.Visibility = ViewStates.Invisible;
						_dot2.Visibility = ViewStates.Invisible;
						_MoveStat.Visibility = ViewStates.Invisible;
						_moveStatTimer.Stop();

						// Come up with calibration
						_warning.Visibility = ViewStates.Visible;
						_warning.SetBackgroundColor(new Color(GetColor(Resource.Color.OrangeSat)));
						_warning.Text = GetString(Resource.String.Calibration_Generate) + " ...";

						// a secondary timer so the user has time to see the finish
						_calcTimer = new System.Timers.Timer();
						// One-shot 350 ms delay before the settings are written, leaving the
						// generating message and final indicator visible briefly.
						_calcTimer.AutoReset = false;
						_calcTimer.Interval = 350;
						_calcTimer.Elapsed += _calcTimer_Elapsed;
						_calcTimer.Start();
						return;
					}

					// otherwise, move to the next step
					_warning.Visibility = ViewStates.Invisible;
					// Otherwise any warning from an earlier tag 0 is hidden, and the instruction
					// moves to the lowest step still incomplete, which may not follow the one just
					// finished.
					SetNextInstruction();
				}
			});

		}

        /// <summary>
        /// Builds the moving dialog in one of three forms. 0 is the first prompt, with yes/no and a
        /// message chosen by whether the first four steps are done; 1 asks to confirm cancelling,
        /// offering keep trying or cancel; any other value shows instructions with only keep
        /// trying.
        /// </summary>
        public void ShowMovingPopup(int content)
		{
            var alert = new AlertDialog.Builder(this);
            alert.SetTitle(Resource.String.BravodexControl_Moving);
            if (content == 0)
            {
				if(CalSideCompleted[0] && CalSideCompleted[1] && CalSideCompleted[2] && CalSideCompleted[3]){
					alert.SetMessage(Resource.String.calibrate_data_corrupt_readjust);
				} else {
					alert.SetMessage(Resource.String.calibrate_data_corrupt_do_cal);
				}
                alert.SetPositiveButton(Resource.String.yes, OnCalMovingYes);
                alert.SetNegativeButton(Resource.String.no, OnCalMovingNo);
            }
            else if(content == 1)
            {
                alert.SetMessage(Resource.String.calibrate_cancel_confirm);
                alert.SetNegativeButton(Resource.String.keep_trying, OnCalMovingKeepTrying);
                alert.SetPositiveButton(Resource.String.button_cancel, OnCalMovingCancel);
            }else
			{
				alert.SetMessage(Resource.String.calibrate_do_the_thing);
				alert.SetNeutralButton(Resource.String.keep_trying, OnCalMovingKeepTrying);
			}

            m_MovingDialog = alert.Create();
            m_MovingDialog.Show();
        }
        /// <summary>
        /// Yes on the first prompt leads to the cancel confirmation (content 1). Dismiss errors are
        /// ignored, and the field is nulled before the new dialog replaces it.
        /// </summary>
        public void OnCalMovingYes(object sender, DialogClickEventArgs e)
        {
            try
            {
                m_MovingDialog.Dismiss();
            }catch(Exception){}
            m_MovingDialog = null;
            ShowMovingPopup(1);
        }
        /// <summary>
        /// No on the first prompt leads to the instruction form, passing 2, which falls to the last
        /// branch.
        /// </summary>
        public void OnCalMovingNo(object sender, DialogClickEventArgs e)
        {
            try
            {
                m_MovingDialog.Dismiss();
            }
            catch (Exception) { }
            m_MovingDialog = null;
            ShowMovingPopup(2);
        }
        /// <summary>
        /// Dismisses without changing calibration state; nulling the field lets the movement timer
        /// prompt again later.
        /// </summary>
        public void OnCalMovingKeepTrying(object sender, DialogClickEventArgs e)
        {
            try
            {
                m_MovingDialog.Dismiss();
            }catch(Exception){}
            m_MovingDialog = null;
        }
        /// <summary>
        /// Confirmed cancel leaves calibration for ActivityMeasureUsing, with ClearTop so an
        /// existing instance is brought forward and the activities above it are closed.
        /// </summary>
        public void OnCalMovingCancel(object sender, DialogClickEventArgs e)
        {
            try
            {
                m_MovingDialog.Dismiss();
            }
            catch (Exception) { }
            m_MovingDialog = null;
            Intent intent = new Intent(this, typeof(Activities.ActivityMeasureUsing));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }
        /// <summary>
        /// Acts on a help choice: 0 opens the video screen, 1 starts the support email, 2 opens the
        /// FAQ address from resources in a viewer, and other values only close the dialog. Cancel
        /// failures are logged, and the reference is cleared either way.
        /// </summary>
        public void DoCalHelp(int option)
        {
            if (option == 0)
            {
				StartActivity(typeof(ActivityVideoCal));
			}
			else if (option == 1)
			{
				// E-mail bravodex support
				DoEmailSupport();
			} else if (option == 2)
			{
				var uri = Android.Net.Uri.Parse(GetString(Resource.String.support_faq_url));
				var intent = new Intent(Intent.ActionView, uri);
				StartActivity(intent);
			}
            try
            {
                m_HelpDialog.Cancel();
            }catch(Exception exc)
            {
                BravodexAnalytics.HandleException("CalibrateActivity", "DoCalHelp", exc);
            }
            m_HelpDialog = null;
        }
        public void OnCalHelpCancel(object sender, DialogClickEventArgs e)
        {
        }

		/// <summary>
		/// Tears down what PrepCalibration started. The sensor handler is unsubscribed, and
		/// SaveDebugDataAndDisposeEngine is called with the calibration file name before the
		/// handler is dropped. Writing _sensitivity back undoes the first-run level of 2.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();

			// stop timers
			if (_startTimer != null)
			{
				_startTimer.Stop();
				_startTimer.Dispose();
				_startTimer = null;
			}
			if (_calcTimer != null)
			{
				_calcTimer.Stop();
				_calcTimer.Dispose();
				_calcTimer = null;
			}
			if (_moveStatTimer != null)
			{
				_moveStatTimer.Stop();
				_moveStatTimer.Dispose();
				_moveStatTimer = null;
			}

			// Kill sensor listeners, if they are there
			if (_sh != null)
			{
				_sh.Stop();
				_sh.BravodexUpdate -= _sh_BravodexUpdate;
				_sh.SaveDebugDataAndDisposeEngine(UtilityClass.MeasureCalFileName, this);
				_sh = null;
			}

			// Restore sensitivity
			try
			{
				GlobalItems.S.SensitivityLevel = _sensitivity;
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Runs on a timer thread. It extracts the calibration result from Result, stores its
		/// accelerometer values, lowers the sensitivity by one, marks the device calibrated and
		/// saves the settings before posting the UI change.
		/// </summary>
		private void _calcTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Once a calibration is generated...
			BravodexCalibrationResult check = Result.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.CalibrationResult) as BravodexCalibrationResult;

			// Apply to the settings object
			GlobalItems.S.CalAccel = check.CalAccel;
			// Gyro and magnetometer calibrations are not taken from the result; both get the same
			// fixed twelve values.
			GlobalItems.S.CalGyro = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
			GlobalItems.S.CalMag = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };

			// restore the sensitivity -- drop by one (but bot below 0)
			if (_sensitivity > 0)
				--_sensitivity;
			// Example: a saved level of 2 is stored as 1, while 0 stays 0. _sensitivity keeps the
			// lowered value, so a later OnPause writes the same one.
			GlobalItems.S.SensitivityLevel = _sensitivity;

			// Since the device is now calibrated, mark it so
			GlobalItems.S.FlagCalibrated = true;
			// Save runs before the confirm step is shown, so the calibrated flag and values are
			// persisted by the time Next appears.
			GlobalItems.S.Save();
			BravodexAnalytics.TrackCalibrated(0, 0);

			// set the UI for screen confirm step
			RunOnUiThread(() =>
			{
				_warning.Visibility = ViewStates.Visible;
				_warning.SetBackgroundColor(new Color(GetColor(Resource.Color.OrangeSat)));
				_warning.Text = GetString(Resource.String.calibration_complete);
				var warning_layout_params = _warning.LayoutParameters;
				// Adds 16 dp of vertical padding, converted to pixels with the display density,
				// around the completion message.
				var padding = UtilityClass.ConvertDpToPixels(16f, this.Resources.DisplayMetrics.Density);
				_warning.SetPadding(0, padding, 0, padding);
				_instruction.Visibility = ViewStates.Invisible;
				_phoneImage.Visibility = ViewStates.Invisible;
				// The Next button is made visible only here, so _butNext_Click can run only after
				// a calibration has completed.
				_butNext.Visibility = ViewStates.Visible;
			});

			// sound!
			GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
		}

		/// <summary>
		/// On first run, starts the universal activity without clearing the stack. Otherwise
		/// eMeasureUsingReturnTo picks the target: Main to MainActivity, Universal or FirstTime to
		/// UniversalBravodexActivity, DrawMeasurement to ActivityDrawMeasurement, else
		/// ActivitySettingsMain. ClearTop then brings back an existing instance.
		/// </summary>
		void _butNext_Click(object sender, EventArgs e)
		{
			// throw back to where we came from
			if (GlobalItems.S.FlagFirstTime)
			{
				// go to go start the stable step (do not do it in sequence -- stack back would be huge)
				StartActivity(typeof(UniversalBravodexActivity));
				return;
			} else
			{
				var intent = new Intent(this, typeof(MainActivity));
				if (GlobalItems.eMeasureUsingReturnTo == GlobalItems.MeasureUsingReturnTo.Main)
					intent = new Intent(this, typeof(MainActivity));
				else if (GlobalItems.eMeasureUsingReturnTo == GlobalItems.MeasureUsingReturnTo.Universal ||
						 GlobalItems.eMeasureUsingReturnTo == GlobalItems.MeasureUsingReturnTo.FirstTime)
					intent = new Intent(this, typeof(UniversalBravodexActivity));
				else if (GlobalItems.eMeasureUsingReturnTo == GlobalItems.MeasureUsingReturnTo.DrawMeasurement)
					intent = new Intent(this, typeof(ActivityDrawMeasurement));
				else
					intent = new Intent(this, typeof(ActivitySettingsMain));

				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
			}
		}
		/// <summary>
		/// Shows the instruction and phone image for the lowest incomplete step. With all six done
		/// the loop ends at 6, the default case returns, and the display is left unchanged.
		/// </summary>
		private void SetNextInstruction()
		{
			string instruction = "";
			int nextTurnOn = 0;
			// see which is the next side that is incomplete
			for (nextTurnOn = 0; nextTurnOn < 6; ++nextTurnOn)
			{
				if (!CalSideCompleted[nextTurnOn])
					break;
			}
			switch (nextTurnOn)
			{
				default:
					return;
				case 0:
				instruction =  "1. " + GetString(Resource.String.MeasureCal_PutOnTable);
				_instruction.Text = instruction;
					_phoneImage.SetImageDrawable(GetDrawable(Resource.Drawable.data_device_screen_down));
				break;
				case 1:
				instruction = "2. " + GetString(Resource.String.MeasureCal_MoveNextStep);
				_instruction.Text = instruction;
					_phoneImage.SetImageDrawable(GetDrawable(Resource.Drawable.data_device_screen_down_rotate90));
				break;
				case 2:
				instruction = "3. " + GetString(Resource.String.MeasureCal_MoveNextStep);
				_instruction.Text = instruction;
					_phoneImage.SetImageDrawable(GetDrawable(Resource.Drawable.data_device_screen_right));
				break;
				case 3:
				instruction = "4. " + GetString(Resource.String.MeasureCal_MoveNextStep);
				_instruction.Text = instruction;
					_phoneImage.SetImageDrawable(GetDrawable(Resource.Drawable.data_device_screen_left));
				break;
				case 4:
				instruction = "5. " + GetString(Resource.String.MeasureCal_PutOnEdge);
				_instruction.Text = instruction;
					_phoneImage.SetImageDrawable(GetDrawable(Resource.Drawable.data_device_screen_up));
				break;
				case 5:
				instruction = "6. " + GetString(Resource.String.MeasureCal_RotateOnEdge);
				_instruction.Text = instruction;
					_phoneImage.SetImageDrawable(GetDrawable(Resource.Drawable.data_device_screen_up_rotate90));
				break;
			}
		}
		/// <summary>
		/// Maps a reported tag to its 1-based instruction step: 1 to 2, 2 to 4, 3 to 1, 4 to 3, 5
		/// to 6 and 6 to 5, with any other value giving 0. The caller subtracts one to index
		/// CalSideCompleted, cs_ids and _cs.
		/// </summary>
		private int FixSideNum(int sideNum)
		{
			// swap positions 5 and 6
			int res = 0;
			switch (sideNum)
			{
				case 6:
				res = 5;
				break;
				case 5:
				res = 6;
				break;
				case 1:
				res = 2;
				break;
				case 2:
				res = 4;
				break;
				case 3:
				res = 1;
				break;
				case 4:
				res = 3;
				break;
				default:
				res = 0;
				break;
			}
			return res;
		}

		/// <summary>
		/// Prepares a support email with the calibration file and the settings file attached. The
		/// session is torn down first, calling SaveDebugDataAndDisposeEngine with the calibration
		/// file name; a background task then waits for that file and builds the intent.
		/// </summary>
		private void DoEmailSupport(){
			var toast = Toast.MakeText(this, GetString(Resource.String.preparing_email), ToastLength.Long);
			toast.Show();

			// It is possible that calibration is interrupted before the device send the needed files, we need to
			// force the device to send the debug file, wait to make sure it is written, then make the email.

			// stop timers
			if (_startTimer != null)
			{
				_startTimer.Stop();
				_startTimer.Dispose();
				_startTimer = null;
			}
			if (_calcTimer != null)
			{
				_calcTimer.Stop();
				_calcTimer.Dispose();
				_calcTimer = null;
			}
			if (_moveStatTimer != null)
			{
				_moveStatTimer.Stop();
				_moveStatTimer.Dispose();
				_moveStatTimer = null;
			}

			// Kill sensor listeners, if they are there
			if (_sh != null)
			{
				_sh.Stop();
				_sh.BravodexUpdate -= _sh_BravodexUpdate;
				_sh.SaveDebugDataAndDisposeEngine(UtilityClass.MeasureCalFileName, this);
			}
	
			// Files are looked for in a bravodex folder under external storage; this path serves
			// both the wait loop and the attachments.
			String path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/bravodex";
			// make sure it is ready on a new thread, can take compression time
			new Task(() =>
			{
				// Polls up to 100 times with a 300 ms sleep each, so at most about 30 seconds. The
				// settings file is written once on the first pass, and the loop ends as soon as
				// the calibration file exists.
				int max_attempts = 100;
				bool found = false;
				bool SettingsRequested = true;
				do
				{
					// force settings be written
					if (SettingsRequested)
					{
						UtilityClass.SaveData(GlobalItems.ToString(true), UtilityClass.MeasureSettingsFileName, this);
						SettingsRequested = false;
					}

					// pause
					Thread.Sleep(300);
					--max_attempts;

					Java.IO.File calCheckFile = new Java.IO.File(System.IO.Path.Combine(path, UtilityClass.MeasureCalFileName));

					if (calCheckFile.Exists())
						found = true;
				}
				while (max_attempts > 0 && !found);

				// The email is built even if the wait ran out. Each attachment is added only if
				// its file exists, so the list may hold zero, one or two files.
				Intent email = new
				Intent(Android.Content.Intent.ActionSendMultiple);
				email.PutExtra(Intent.ExtraEmail, new string[] { GetString(Resource.String.support_email) });
				String subj = GetString(Resource.String.subj_problem_with_cal);
				email.PutExtra(Intent.ExtraSubject, subj);
				String body = GetString(Resource.String.support_email_user_id_lbl) + ": " + GlobalItems.S.UserID + "\r\n\r\n";
				body += GetString(Resource.String.body_problem_with_cal) + "\r\n\r\n";
				email.PutExtra(Intent.ExtraText, body);
				email.SetType("message/rfc822");

				List<IParcelable> uris = new List<IParcelable>();

				Java.IO.File calFile = new Java.IO.File(System.IO.Path.Combine(path, UtilityClass.MeasureCalFileName));
				if (calFile.Exists())
				{
					calFile.SetReadable(true, true);
					// Files are shared as FileProvider content URIs under the authority package
					// name plus .fileprovider, and GrantReadUriPermission lets the chosen mail app
					// read them.
					Android.Net.Uri u1 = FileProvider.GetUriForFile(this, this.PackageName + ".fileprovider", calFile);
					uris.Add(u1);
				}

				Java.IO.File outSettingsFile = new Java.IO.File(System.IO.Path.Combine(path, UtilityClass.MeasureSettingsFileName));
				if (outSettingsFile.Exists())
				{
					outSettingsFile.SetReadable(true, true);
					Android.Net.Uri u2 = FileProvider.GetUriForFile(this, this.PackageName + ".fileprovider", outSettingsFile);
					uris.Add(u2);
				}

				email.PutParcelableArrayListExtra(Intent.ExtraStream, uris);
				email.SetFlags(ActivityFlags.GrantReadUriPermission);

				// The chooser must be started on the UI thread, and the preparing toast is
				// cancelled there at the same time.
				this.RunOnUiThread(() =>
				{
					toast.Cancel();
					this.StartActivity(Intent.CreateChooser(email, GetString(Resource.String.context_Support_send_email)));
				});
			}).Start();
		}
	}
}
