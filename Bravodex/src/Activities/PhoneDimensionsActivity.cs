using System;
using System.Timers;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Bravodex.Classes;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Util;
using Bravodex.Views;
using System.Collections.Generic;
using System.Globalization;

namespace Bravodex.Activities {
	[Activity(Label = "PhoneDimensionsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class PhoneDimensionsActivity : AppCompatActivity {
		private HorizontalScrollView _hsvLength;
		private MeasureBarView _mbvLength;
		private TextView _tvLengthValue;
		private TextView _tvLengthTitle;
		private Timer timLengthScroller;

		private HorizontalScrollView _hsvWidth;
		private MeasureBarView _mbvWidth;
		private TextView _tvWidthValue;
		private TextView _tvWidthTitle;
		private Timer timWidthScroller;

		private HorizontalScrollView _hsvDepth;
		private MeasureBarView _mbvDepth;
		private TextView _tvDepthValue;
		private TextView _tvDepthTitle;
		private Timer timDepthScroller;

		private float unitStep;
		private float unitScale;
		private int hsvMargin;

		private bool flagCreated = false;

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);

			// Make sure global data object exists
			if (null == GlobalItems.S) {
				// Without the global settings object nothing below can run, so hand off to startup
				// and return before the layout is set; flagCreated stays false and OnResume relies
				// on that.
				UtilityClass.StartupPrep(this);
				return;
			}

			SetContentView(Resource.Layout.activity_phone_dims);

			UtilityClass.AddNavBar(this, GetString(Resource.String.title_measure_screen), !GlobalItems.S.FlagFirstTime);

			if ((GlobalItems.S.FlagFirstTime) || (!GlobalItems.S.FlagCalibrated)) {

				// First time or not calibrated, show the 'Next' button, hide the RV updates button
				FindViewById<Button>(Resource.Id.butUpdates).Visibility = ViewStates.Invisible;
				var butNext = FindViewById<Button>(Resource.Id.butNext);
				butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.cap_calibrate), false);
				butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
				butNext.SetTextSize(ComplexUnitType.Sp, 18);
				butNext.Click += ButNext_Click;
			} else {
				FindViewById<RelativeLayout>(Resource.Id.rlDirectionsText).Visibility = ViewStates.Gone;
			}
			var tv2 = FindViewById<TextView>(Resource.Id.tvTapTo);
			tv2.Text = GetString(Resource.String.txt_tap_two_fingers) + "\r\n" + GetString(Resource.String.txt_scroll_to_move);
			tv2.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
			tv2.SetTextSize(ComplexUnitType.Sp, 18);

			PrepWidgets();
			flagCreated = true;
		}  // End of OnCreate()

		protected override void OnResume() {
			base.OnResume();

			// Make sure global data object exists
			if ((!flagCreated) || (null == GlobalItems.S)) {
				UtilityClass.StartupPrep(this);
				return;
			}

			// Must run before the ScrollChange calls below, since those handlers stop and restart
			// these timers; OnPause disposes them, so they are rebuilt on every resume.
			PrepScrollTimers();

			// Update the screen with current values
			_hsvLength_ScrollChange(null, new View.ScrollChangeEventArgs(_mbvLength, _mbvLength.ScrollX, 0, 0, 0));
			_hsvWidth_ScrollChange(null, new View.ScrollChangeEventArgs(_mbvWidth, _mbvWidth.ScrollX, 0, 0, 0));
			_hsvDepth_ScrollChange(null, new View.ScrollChangeEventArgs(_mbvDepth, _mbvDepth.ScrollX, 0, 0, 0));

			// One-shot 100 ms delay before restoring the saved positions. Elapsed fires on a
			// thread-pool thread, so the scrolling is marshalled to the UI thread.
			Timer timn = new Timer();
			timn.Interval = 100;
			timn.Elapsed += (s, e) => {
				RunOnUiThread(() => {
					// Set the scroll locations to match the saved values
					_mbvLength.ScrollTo(_hsvLength, (float)GlobalItems.S.CaseLength * unitScale);
					_mbvWidth.ScrollTo(_hsvWidth, (float)GlobalItems.S.CaseWidth * unitScale);
					_mbvDepth.ScrollTo(_hsvDepth, (float)GlobalItems.S.CaseDepth * unitScale);
					timn.Stop();
					timn.Dispose();
					timn = null;
				});
			};
			timn.AutoReset = false;
			timn.Start();
		} // End of OnResume()

		protected override void OnPause() {
			base.OnPause();

			// The timers are null if OnResume returned early; the empty catch absorbs the
			// resulting exception so pausing still completes.
			try {
				timDepthScroller.Stop();
				timDepthScroller.Dispose();
			} catch (Exception) { }
			timDepthScroller = null;

			try {
				timWidthScroller.Stop();
				timWidthScroller.Dispose();
			} catch (Exception) { }
			timWidthScroller = null;

			try {
				timLengthScroller.Stop();
				timLengthScroller.Dispose();
			} catch (Exception) { }
			timLengthScroller = null;

		} // End of OnPause()

		public override void OnBackPressed() {
			// Save the current ruler readings before leaving so OnResume restores them next time.
			GlobalItems.S.CaseLength = GetCurrentLength();
			GlobalItems.S.CaseWidth = GetCurrentWidth();
			GlobalItems.S.CaseDepth = GetCurrentDepth();
			GlobalItems.S.Save();
			base.OnBackPressed();
		} // End of OnBackPressed()

		private void ButNext_Click(object sender, System.EventArgs e) {
			GlobalItems.S.CaseLength = GetCurrentLength();
			GlobalItems.S.CaseWidth = GetCurrentWidth();
			GlobalItems.S.CaseDepth = GetCurrentDepth();
			GlobalItems.S.Save();
			StartActivity(typeof(CalibrateActivity));
		} // End of ButNext_Click()

		public override bool OnOptionsItemSelected(IMenuItem item) {
			bool ret = false;
			switch (item.ItemId) {
				case Android.Resource.Id.Home:
					GlobalItems.S.CaseLength = GetCurrentLength();
					GlobalItems.S.CaseWidth = GetCurrentWidth();
					GlobalItems.S.CaseDepth = GetCurrentDepth();
					GlobalItems.S.Save();
					this.Finish();
					ret = true;
					break;
			}
			return ret;
		}  // End of OnOptionsItemSelected()

		private double GetCurrentLength() {
			// Converts the display value back to the base unit and rounds to 0.5, e.g. 5.90" /
			// 0.0393701 = 149.86, doubled 299.72, rounds to 300, halved 150.0. Math.Round sends
			// exact halves to the even neighbour.
			return Math.Round((_mbvLength.GetCurrentValue(_hsvLength.ScrollX - hsvMargin) / unitScale) / 0.5) * 0.5;
		}  // End of GetCurrentLength()

		private double GetCurrentWidth() {
			return Math.Round((_mbvWidth.GetCurrentValue(_hsvWidth.ScrollX - hsvMargin) / unitScale) / 0.5) * 0.5;
		}  // End of GetCurrentWidth()

		private double GetCurrentDepth() {
			return Math.Round((_mbvDepth.GetCurrentValue(_hsvDepth.ScrollX - hsvMargin) / unitScale) / 0.5) * 0.5;
		}  // End of GetCurrentDepth()

		/// <summary>
		/// When scrolling stops, move to a good increment
		/// </summary>
		private void PrepScrollTimers() {

			// Create a fresh time
			timLengthScroller = new Timer();
			// One-shot, so each timer fires once per restart by its scroll handler; this gives the
			// snap-after-scrolling behaviour.
			timLengthScroller.AutoReset = false;
			timLengthScroller.Elapsed += TimLengthScroller_Elapsed;

			// Create a fresh time
			timWidthScroller = new Timer();
			timWidthScroller.AutoReset = false;
			timWidthScroller.Elapsed += TimWidthScroller_Elapsed;

			// Create a fresh time
			timDepthScroller = new Timer();
			timDepthScroller.AutoReset = false;
			timDepthScroller.Elapsed += TimDepthScroller_Elapsed;

		}  // End of PrepScrollTimers()

		/// <summary>
		/// Gets references to the widgets and some stuff pertaining to setting up the mbv
		/// </summary>
		private void PrepWidgets() {

			// Get references to the scrollers
			_hsvLength = FindViewById<HorizontalScrollView>(Resource.Id.hsvLength);
			_hsvWidth = FindViewById<HorizontalScrollView>(Resource.Id.hsvWidth);
			_hsvDepth = FindViewById<HorizontalScrollView>(Resource.Id.hsvDepth);

			// Get references to the MBVs
			_mbvLength = FindViewById<MeasureBarView>(Resource.Id.mbvLength);
			_mbvWidth = FindViewById<MeasureBarView>(Resource.Id.mbvWidth);
			_mbvDepth = FindViewById<MeasureBarView>(Resource.Id.mbvDepth);

			// Get references to the TVs
			_tvLengthValue = FindViewById<TextView>(Resource.Id.tvLengthValue);
			_tvWidthValue = FindViewById<TextView>(Resource.Id.tvWidthValue);
			_tvDepthValue = FindViewById<TextView>(Resource.Id.tvDepthValue);
			_tvLengthTitle = FindViewById<TextView>(Resource.Id.tvLength);
			_tvWidthTitle = FindViewById<TextView>(Resource.Id.tvWidth);
			_tvDepthTitle = FindViewById<TextView>(Resource.Id.tvDepth);

			// Set typefaces
			_tvLengthTitle.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
			_tvWidthTitle.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
			_tvDepthTitle.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);

			_tvLengthValue.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
			_tvWidthValue.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
			_tvDepthValue.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);

			// Get the margins
			FrameLayout flLeft = FindViewById<FrameLayout>(Resource.Id.frameRulerLeft);
			FrameLayout flMiddle = FindViewById<FrameLayout>(Resource.Id.frameRulerMiddle);
			FrameLayout flRight = FindViewById<FrameLayout>(Resource.Id.frameRulerRight);

			RelativeLayout.LayoutParams rlLeft = flLeft.LayoutParameters as RelativeLayout.LayoutParams;

			// Save the margin for later
			hsvMargin = rlLeft.LeftMargin;
			int leftMgn = UtilityClass.ConvertPixelsToDp(rlLeft.LeftMargin, Resources.DisplayMetrics);
			int rightMgn = UtilityClass.ConvertPixelsToDp(rlLeft.RightMargin, Resources.DisplayMetrics);

			// Pad the mbv by half of the screen width, so we can get to the end markers, with some extra for padding
			int pad = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP, Resources.DisplayMetrics.Density) / 2;
			_mbvLength.SetPadding(pad, 8, pad, 24);
			_mbvWidth.SetPadding(pad, 8, pad, 24);
			_mbvDepth.SetPadding(pad, 8, pad, 24);

			// Determine major and scaling units
			if (GlobalItems.S.MetricUnits) {
				// Metric works in base units with 0.5 steps; imperial converts to inches with
				// 0.02" steps. The label formats N1 and N2 match these step sizes.
				unitScale = 1;
				unitStep = 0.5f;
			} else {
				// In inches, scale by ~ 0.0393701 scale factor (1mm = 0.0393701")
				unitScale = 0.0393701f;
				unitStep = 0.02f;
			}

			// Max length value is the packaging length plus something
			float lmax = (float)GlobalItems.DI.Length + (GlobalItems.DI.Known ? 60f : 300f);
			SetValueRange(_mbvLength, (float)GlobalItems.DI.Length, lmax, unitScale, unitStep);

			// Max width value is the packaging width plus something
			float wmax = (float)GlobalItems.DI.Width + (GlobalItems.DI.Known ? 45f : 200f);
			SetValueRange(_mbvWidth, (float)GlobalItems.DI.Width, wmax, unitScale, unitStep);

			// Max depth value is the packaging depth plus something
			float dmax = (float)GlobalItems.DI.Depth + (GlobalItems.DI.Known ? 45f : 60f);
			SetValueRange(_mbvDepth, (float)GlobalItems.DI.Depth, dmax, unitScale, unitStep);

			// Turn on smooth scrolling for the hsv
			_hsvLength.SmoothScrollingEnabled = true;
			_hsvWidth.SmoothScrollingEnabled = true;
			_hsvDepth.SmoothScrollingEnabled = true;

			// Setup scroll changed handlers
			_hsvLength.ScrollChange += _hsvLength_ScrollChange;
			_hsvWidth.ScrollChange += _hsvWidth_ScrollChange;
			_hsvDepth.ScrollChange += _hsvDepth_ScrollChange;

		}  // End of PrepWidgets()

		/// <summary>
		/// Timer has exceeded the scrollerStop interval. User stopped scrolling, so find the nearest increment and move it there
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TimDepthScroller_Elapsed(object sender, ElapsedEventArgs e) {
			// Elapsed runs off the UI thread; views may only be touched on the UI thread.
			RunOnUiThread(() => {

				// The scroller scrollX position is the same as the mbv width, each has the full value range
				// Calculate the actual value, use that to locate the ruler tick and scroll to it
				int scrollX = _hsvDepth.ScrollX - hsvMargin;
				float cVal = _mbvDepth.GetCurrentValue(scrollX);
				_mbvDepth.ScrollTo(_hsvDepth, cVal);
			});
		}  // End of TimDepthScroller_Elapsed()

		/// <summary>
		/// Timer has exceeded the scrollerStop interval. User stopped scrolling, so find the nearest increment and move it there
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TimWidthScroller_Elapsed(object sender, ElapsedEventArgs e) {
			RunOnUiThread(() => {

				// The scroller scrollX position is the same as the mbv width, each has the full value range
				// Calculate the actual value, use that to locate the ruler tick and scroll to it
				int scrollX = _hsvWidth.ScrollX - hsvMargin;
				float cVal = _mbvWidth.GetCurrentValue(scrollX);
				_mbvWidth.ScrollTo(_hsvWidth, cVal);
			});
		}  // End of TimWidthScroller_Elapsed()

		/// <summary>
		/// Timer has exceeded the scrollerStop interval. User stopped scrolling, so find the nearest increment and move it there
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TimLengthScroller_Elapsed(object sender, ElapsedEventArgs e) {
			RunOnUiThread(() => {

				// The scroller scrollX position is the same as the mbv width, each has the full value range
				// Calculate the actual value, use that to locate the ruler tick and scroll to it
				int scrollX = _hsvLength.ScrollX - hsvMargin;
				float cVal = _mbvLength.GetCurrentValue(scrollX);
				_mbvLength.ScrollTo(_hsvLength, cVal);
			});
		}  // End of TimLengthScroller_Elapsed()

		private void _hsvDepth_ScrollChange(object sender, View.ScrollChangeEventArgs e) {
			try {
                // Stop then Start restarts the 50 ms countdown on every scroll change, so snapping
                // happens only once movement has paused for 50 ms. A null timer (after OnPause)
                // throws here and is reported below.
                timDepthScroller.Stop();
				// Unlike GetCurrentDepth, the label uses the raw scroll offset with no margin.
				int startX = e.ScrollX;
				float value = _mbvDepth.GetCurrentValue(startX);
				if (GlobalItems.S.MetricUnits) {
					_tvDepthValue.Text = value.ToString("N1") + " mm";
				} else {
					_tvDepthValue.Text = value.ToString("N2") + "\"";
				}

				// Reset timer strategy
				timDepthScroller.Interval = 50;
				timDepthScroller.Start();

			} catch (Exception e2) {
				// Records which references were null, the likely cause of a failure here.
				List<String> lstExtras = new List<string>();
				lstExtras.Add("timDepthScroller: " + (timDepthScroller == null).ToString(CultureInfo.InvariantCulture));
				lstExtras.Add("_mbvDepth: " + (_mbvDepth == null).ToString(CultureInfo.InvariantCulture));
				lstExtras.Add("_tvDepthValue: " + (_tvDepthValue == null).ToString(CultureInfo.InvariantCulture));
				BravodexAnalytics.HandleException(nameof(PhoneDimensionsActivity), 
										nameof(_hsvDepth_ScrollChange), 
										e2, 
										lstExtras);
			}
		} // End of _hsvDepth_ScrollChange()

		private void _hsvWidth_ScrollChange(object sender, View.ScrollChangeEventArgs e) {
			try { 
				timWidthScroller.Stop();

				// Display is the scroller X, no margin
				int startX = e.ScrollX;
				float value = _mbvWidth.GetCurrentValue(startX);
				if (GlobalItems.S.MetricUnits) {
					_tvWidthValue.Text = value.ToString("N1") + " mm";
				} else {
					_tvWidthValue.Text = value.ToString("N2") + "\"";
				}

				// Reset timer strategy
				timWidthScroller.Interval = 50;
				timWidthScroller.Start();

			} catch (Exception e2) {
				List<String> lstExtras = new List<string>();
				lstExtras.Add("timWidthScroller: " + (timWidthScroller == null).ToString(CultureInfo.InvariantCulture));
				lstExtras.Add("_mbvWidth: " + (_mbvWidth == null).ToString(CultureInfo.InvariantCulture));
				lstExtras.Add("_tvWidthValue: " + (_tvWidthValue == null).ToString(CultureInfo.InvariantCulture));
				BravodexAnalytics.HandleException(nameof(PhoneDimensionsActivity), 
										nameof(_hsvWidth_ScrollChange), 
										e2, lstExtras);
			}
		} // End of _hsvWidth_ScrollChange()

		private void _hsvLength_ScrollChange(object sender, View.ScrollChangeEventArgs e) {
			try { 
				timLengthScroller.Stop();
				int startX = e.ScrollX;
				float value = _mbvLength.GetCurrentValue(startX);
				if (GlobalItems.S.MetricUnits) {
					_tvLengthValue.Text = value.ToString("N1") + " mm";
				} else {
					_tvLengthValue.Text = value.ToString("N2") + "\"";
				}

				// Reset timer strategy
				timLengthScroller.Interval = 50;
				timLengthScroller.Start();

			} catch (Exception e2) {
				List<String> lstExtras = new List<string>();
				lstExtras.Add("timLengthScroller: " + (timLengthScroller == null).ToString(CultureInfo.InvariantCulture));
				lstExtras.Add("_mbvLength: " + (_mbvLength == null).ToString(CultureInfo.InvariantCulture));
				lstExtras.Add("_tvLengthValue: " + (_tvLengthValue == null).ToString(CultureInfo.InvariantCulture));
				BravodexAnalytics.HandleException(nameof(PhoneDimensionsActivity), 
										nameof(_hsvLength_ScrollChange), 
										e2, 
										lstExtras);
			}
		}  // End of _hsvLength_ScrollChange()

		private void SetValueRange(MeasureBarView mbv, float start, float end, float scale, float step) {
			// Adjust values for current scale and step size
			float mStart = (float)(Math.Round(start * scale / step) * step);
			float mEnd = (float)(Math.Round(end * scale / step) * step);

			// Set the MBV limits
			mbv.SetValueRange(mStart, mEnd, step);

		}  // End of SetValueRange()

	} // End of activity

} // End of namespace
