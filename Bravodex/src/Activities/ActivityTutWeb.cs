/*
 * Shows a web-hosted tutorial page in a WebView as one step of the tutorial flow, then routes the
 * user onward. OnCreate styles the banner, label and buttons and consumes
 * GlobalItems.FlagStartTutorial. OnResume starts the tutorial monitor if it is not running, then
 * either shows a welcome dialog whose buttons load the page or loads it straight away.
 * MyWebViewClient callbacks hide the spinner when the page finishes, or show an internet-required
 * dialog on error. Back, Skip and Next set global tutorial flags and pick the next activity from
 * GlobalItems.BravodexMode.
 */
using System;
using Android.Animation;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using Bravodex.Classes;
using Bravodex.Views;
using BravaFen;

namespace Bravodex.Activities
{
	/// <summary>
	/// NoHistory removes this activity once the next one is started, so the tutorial flow does not
	/// return here through the back stack.
	/// </summary>
	[Activity(Label = "ActivityTutWeb", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
	public class ActivityTutWeb : AndroidX.AppCompat.App.AppCompatActivity
	{

		private LogoBannerView _logoBanner;
		private TextView _tutLabel;

		private Button butNext;
		private Button butSkip;
		private Button butBack;

		private WebView _webview;

		/// <summary>
		/// A local copy of the start flag is kept because the global flag is cleared in OnCreate
		/// straight after being read.
		/// </summary>
		bool FlagShowTutWelcome;

		ProgressBar LoadingIndicator;

		protected override void OnCreate(Bundle savedInstanceState)
		{

			base.OnCreate(savedInstanceState);

			if (GlobalItems.S == null)
			{
				UtilityClass.StartupPrep(this);
				return;
			}

			SetContentView(Resource.Layout.activity_tut_web);

			_logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBannerView);
			_logoBanner.ClearButtonLeft();
			_logoBanner.ClearButtonRight();

			_tutLabel = FindViewById<TextView>(Resource.Id.textViewTutorialLabel);
			_tutLabel.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
			_tutLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 26);
			_tutLabel.Visibility = ViewStates.Gone;

			butNext = (Button)FindViewById(Resource.Id.buttonNext);
			butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Next), false);
			butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
			butNext.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
			butNext.Click += ButNext_Click;

			butSkip = (Button)FindViewById(Resource.Id.buttonSkip);
			butSkip.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Skip), false);
			butSkip.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
			butSkip.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
			butSkip.Click += ButSkip_Click;

			butBack = (Button)FindViewById(Resource.Id.buttonBack);
			butBack.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Back), true);
			butBack.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
			butBack.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
			butBack.Click += ButBack_Click;

			_webview = FindViewById<WebView>(Resource.Id.webview);

			LoadingIndicator = FindViewById<ProgressBar>(Resource.Id.progressBar);

			FlagShowTutWelcome = GlobalItems.FlagStartTutorial;

			GlobalItems.FlagStartTutorial = false;

		}

		protected override void OnResume()
		{

			base.OnResume();

			if (GlobalItems.S == null)
			{
				UtilityClass.StartupPrep(this);
				return;
			}

			_logoBanner.RunAnimation(true);
			LoadingIndicator.Visibility = ViewStates.Visible;

			// Whatever the mode, Next is shown enabled in red and Skip is hidden; Skip reappears
			// only after a page load error.
			SetNextButton(GlobalItems.BravodexMode);

			if (!GlobalItems.TutMon.Running)
			{ //We're streamlining by coming here from other activities first - see OnTutStart()
				GlobalItems.TutMon.StartTutorial();
			}

			// With the welcome dialog, the page is not loaded until the user presses the positive
			// button. Users who have measured in this mode before also get "No thanks", which
			// skips the tutorial. The dialog cannot be dismissed without choosing.
			if (FlagShowTutWelcome)
			{ //We want to give the user a chance to opt out

				AndroidX.AppCompat.App.AlertDialog.Builder builder1 = new AndroidX.AppCompat.App.AlertDialog.Builder(this);

				builder1.SetTitle(Resource.String.Welcome);

				if (GlobalItems.S.ModesUsed.Contains(GlobalItems.BravodexMode))
				{
					builder1.SetMessage(Resource.String.TutWelcomeYouveMeasuredBefore);
					builder1.SetPositiveButton(Resource.String.Continue, (s, ea) =>
					  {
						  SetupWebView();
						  OnTutWelcomePopup(s, ea);
					  });
					builder1.SetNeutralButton(Resource.String.NoThanks, ButSkip_Click);
				}
				else
				{
					builder1.SetMessage(Resource.String.TutWelcomeNewUser);
					builder1.SetPositiveButton(Resource.String.ShowMeResults, (s, ea) =>
					{
						SetupWebView();
						OnTutWelcomePopup(s, ea); });
				}
				builder1.SetCancelable(false);
				builder1.Create().Show();
			}
			else
			{
				SetupWebView();
				FlashTutorialLabel();
			}

		}

		/// <summary>
		/// Turns on JavaScript, loads the tutorial URL and attaches a new client whose finish and
		/// error events drive the spinner and the error dialog. Any exception is reported to
		/// analytics instead of crashing OnResume.
		/// </summary>
		private void SetupWebView()
		{

			try
			{
				_webview.Settings.JavaScriptEnabled = true;
				_webview.LoadUrl(GlobalItems.url_tutorial);
				_webview.VerticalScrollBarEnabled = true;
				_webview.SetBackgroundColor(Color.Transparent);

				var wvc = new MyWebViewClient();

				wvc.PageFinished += Wvc_PageFinished;
				wvc.Error += Wvc_Error;

				_webview.SetWebViewClient(wvc);

			}
			catch (Exception ib)
			{
				BravodexAnalytics.HandleException("ATW", "OnResume 2", ib);
			}

		}

		/// <summary>
		/// Stops the load, blanks the page and detaches both handlers from the current client;
		/// OnResume attaches a fresh client through SetupWebView.
		/// </summary>
		protected override void OnPause()
		{

			base.OnPause();

			try
			{
				if (_webview != null)
				{
					_webview.StopLoading();
					_webview.LoadUrl("about:blank");

					(_webview.WebViewClient as MyWebViewClient).PageFinished -= Wvc_PageFinished;
					(_webview.WebViewClient as MyWebViewClient).Error -= Wvc_Error;
				}
			}
			catch (Exception ic)
			{
				BravodexAnalytics.HandleException("ATW", "OnPause", ic);
			}

		}

		/// <summary>
		/// Posted to the UI thread because the client may raise it from elsewhere. The dialog
		/// offers going back with Cancel, or skipping the tutorial with the positive button.
		/// </summary>
		private void Wvc_Error(object sender, bool e)
		{

			RunOnUiThread(() =>
			{
				_webview.LoadUrl("about:blank");
				LoadingIndicator.Visibility = ViewStates.Gone;
				butNext.Visibility = ViewStates.Gone;
				butSkip.Visibility = ViewStates.Visible;

				AndroidX.AppCompat.App.AlertDialog.Builder builder1 = new AndroidX.AppCompat.App.AlertDialog.Builder(this);

				builder1.SetTitle(Resource.String.InternetConnectionRequired);
				builder1.SetMessage(Resource.String.TutInternetErrorMsg);
				builder1.SetNegativeButton(Resource.String.Cancel, (s, ea) =>
				{
					ButBack_Click(s, ea);
				});
				builder1.SetPositiveButton(Resource.String.ShowMeResults, (s, ea) =>
				{
					ButSkip_Click(s, ea);
				});
				builder1.SetCancelable(false);
				builder1.Create().Show();
			});
		}

		private void Wvc_PageFinished(object sender, string url)
		{

			RunOnUiThread(() =>
			{
				LoadingIndicator.Visibility = ViewStates.Gone;
			});

		}

		/// <summary>
		/// Tells the tutorial monitor about the back tap, leaves tutorial mode and closes this
		/// page.
		/// </summary>
		private void ButBack_Click(object sender, EventArgs e)
		{

			GlobalItems.FlagTutUserTurnPopup = true;

			GlobalItems.TutMon.ReportBackTap();

			GlobalItems.FlagTutorialMode = false;

			Finish();
		}

		private void ButSkip_Click(object sender, EventArgs e)
		{

			GlobalItems.FlagTutUserTurnPopup = true;

			GlobalItems.FlagTutorialMode = false;
			GlobalItems.FlagStartTutorial = false;

			// These five length and width modes open ActivityDrawMeasurement instead of the
			// universal activity. This list must stay the same as the one in ButNext_Click.
			if (GlobalItems.BravodexMode == BravodexModes.MeasureByDefinedLength ||
						GlobalItems.BravodexMode == BravodexModes.MeasureWidthFromMiddle ||
						GlobalItems.BravodexMode == BravodexModes.MeasureWidthNeedle ||
						GlobalItems.BravodexMode == BravodexModes.MeasureMultiMiniLength ||
						GlobalItems.BravodexMode == BravodexModes.MeasureMultiMiniWidths)
			{
				StartActivity(typeof(ActivityDrawMeasurement)); //We're not ready to save yet
			}
			else
			{
				StartActivity(typeof(UniversalBravodexActivity));
			}
		}

		private void ButNext_Click(object sender, EventArgs e)
		{
			GlobalItems.FlagTutUserTurnPopup = false;

			bool FlagPureMeasure = (GlobalItems.BravodexMode == BravodexModes.MeasureByDefinedLength ||
						GlobalItems.BravodexMode == BravodexModes.MeasureWidthFromMiddle ||
						GlobalItems.BravodexMode == BravodexModes.MeasureWidthNeedle ||
						GlobalItems.BravodexMode == BravodexModes.MeasureMultiMiniLength ||
						GlobalItems.BravodexMode == BravodexModes.MeasureMultiMiniWidths);

			// The red/green guide is shown only if the user has not seen it and the mode is not
			// one of the five measuring modes. Imported modes go straight to the finish screen,
			// and the rest follow the same routing as Skip.
			if (!GlobalItems.S.FlagRedGreenMan && !FlagPureMeasure)
			{ //If they've seen it before in the FTU, they don't need to here ... except a width mode
				StartActivity(typeof(TutRedGreenMenActivity));
				return;
			}

			if (GlobalItems.BravodexMode == BravodexModes.MeasurementImported ||
						GlobalItems.BravodexMode == BravodexModes.MeasurementImportedDrawing)
			{
				StartActivity(typeof(TutFinishActivity));
				return;
			}

			if (FlagPureMeasure)
			{
				StartActivity(typeof(ActivityDrawMeasurement)); //We're not ready to save yet
			}
			else
			{
				StartActivity(typeof(UniversalBravodexActivity));
			}
		}

		private void OnTutWelcomePopup(object sender, EventArgs e)
		{

			FlashTutorialLabel();

		}

		private void FlashTutorialLabel()
		{

			// Cycles the label's text colour from red to amber to green and back to red over 2 s,
			// playing once.
			var anim = ObjectAnimator.OfArgb(_tutLabel, "textColor", GetColor(Resource.Color.BravodexRed), GetColor(Resource.Color.BravodexAmber), GetColor(Resource.Color.BravodexGreen), GetColor(Resource.Color.BravodexRed));

			anim.SetDuration(2000);
			anim.RepeatCount = 0;

			anim.Start();

		}

		private void SetNextButton(BravodexModes mode)
		{

			butSkip.Visibility = ViewStates.Gone;
			butNext.Visibility = ViewStates.Visible;
			butNext.Enabled = true;
			butNext.SetTextColor(new Android.Graphics.Color(GetColor(Resource.Color.BravodexRed)));

		}


	}
}
