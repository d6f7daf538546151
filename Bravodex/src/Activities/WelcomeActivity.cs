/*
 * Builds the first welcome screen: it sets fonts and sizes on the title, the message and the Next
 * button, and hides the Start button. Tapping Next opens HowWorksActivity. If GlobalItems.S is not
 * set yet, the screen hands off to UtilityClass.StartupPrep instead of building the layout.
 * OnResume runs the logo banner animation again each time the screen comes back into view.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Widget;
using Android.Content.PM;
using Android.Graphics;
using Bravodex.Views;
using Bravodex.Classes;

namespace Bravodex.Activities
{
    [Activity(Label = "WelcomeActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class WelcomeActivity : AppCompatActivity
    {
        private LogoBannerView _logoBanner;
        private const int ReqPermId = 0;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout is built only when GlobalItems.S is set; otherwise StartupPrep is called
            // and OnCreate returns without a content view.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            SetContentView(Resource.Layout.Layout_Welcome_Act);
            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBanner);
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();

            TextView tvWelcome = FindViewById<TextView>(Resource.Id.tvWelcome);
            tvWelcome.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            tvWelcome.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);

            TextView tvMessage = FindViewById<TextView>(Resource.Id.tvMessage);
            // concatonate the strings:  Thanks...\r\n Please...
            tvMessage.Text = GetString(Resource.String.Welcome_Thanks_To_You) + "\r\n" +
                GetString(Resource.String.Welcome_Paragraph_1_A) + "\r\n\r\n" +
                GetString(Resource.String.Welcome_Paragraph_1_B);
            tvMessage.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            tvMessage.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);

            Button butNext = FindViewById<Button>(Resource.Id.butNext);
            // The label comes from the right-arrow string resource through GetArrowButtonText,
            // with the same call, font and 18 sp size as the units screen's Next button.
            butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Text_Rt_Arr), false);
            butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butNext.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            butNext.Click += ButNext_Click;

            Button butStart = FindViewById<Button>(Resource.Id.butStart);
            // Invisible rather than Gone, so the Start button keeps its space in the layout while
            // it cannot be seen or tapped.
            butStart.Visibility = Android.Views.ViewStates.Invisible;

            // Adjust media audio volume with hardware buttons of phone while this or any activity that respond to media controls is up
            // (until the media player has at least once played sound).
            VolumeControlStream = (Android.Media.Stream)Android.Media.StreamType.Music;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Set on every resume, including a return from a later screen, not only when the
            // screen is first shown.
            GlobalItems.FlagModeBackTap = true;
            try
            {
                // Wrapped so any exception from the banner animation is passed to
                // BravodexAnalytics instead of breaking the resume.
                _logoBanner.RunAnimation(true);
            }
            catch (System.Exception ex)
            {
                BravodexAnalytics.HandleException("WelcomeActivity", "OnResume", ex, null);
            }
        }

        private void ButNext_Click(object sender, System.EventArgs e)
        {
            // This activity is not finished, so it stays on the back stack; Back returns here and
            // OnResume runs again.
            StartActivity(typeof(HowWorksActivity));
        }
    }
}
