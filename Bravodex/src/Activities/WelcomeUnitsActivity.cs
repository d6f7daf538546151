/*
 * Second welcome screen, where the user picks a preferred units system from four radio buttons.
 * Each change of selection is stored in GlobalItems right away through UnitsSetPreferred. OnResume
 * applies the checked button again, so the stored preference matches the screen. Tapping Next
 * saves the settings object to its file, marks the measure-using screen as reached for the first
 * time, and opens ActivityMeasureUsing. As on the first welcome screen, a missing GlobalItems.S
 * sends control to StartupPrep before any layout is built.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Bravodex.Views;
using Bravodex.Classes;

namespace Bravodex.Activities
{
    [Activity(Label = "WelcomeUnitsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class WelcomeUnitsActivity : AppCompatActivity
    {
        private LogoBannerView _logoBanner;
        /// <summary>
        /// Kept as a field so OnResume can read the checked button after OnCreate has finished.
        /// </summary>
        RadioGroup rbg;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.Layout_WelcomeUnits_Act);
            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBanner);
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();

            TextView tvMessage = FindViewById<TextView>(Resource.Id.tvMessage);
            tvMessage.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            tvMessage.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);

            Button butNext = FindViewById<Button>(Resource.Id.butNext);
            butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Text_Rt_Arr), false);
            butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butNext.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            butNext.Click += ButNext_Click;

            Button butStart = FindViewById<Button>(Resource.Id.butStart);
            butStart.Visibility = Android.Views.ViewStates.Invisible;

            // One local is reused for each of the four buttons to give them the same font and 21
            // sp size; the group itself is fetched afterwards.
            RadioButton rb;
            rb = FindViewById<RadioButton>(Resource.Id.rbImperial);
            rb.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            rb.SetTextSize(Android.Util.ComplexUnitType.Sp, 21);
            rb = FindViewById<RadioButton>(Resource.Id.rbImperialFractional);
            rb.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            rb.SetTextSize(Android.Util.ComplexUnitType.Sp, 21);
            rb = FindViewById<RadioButton>(Resource.Id.rbMetric);
            rb.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            rb.SetTextSize(Android.Util.ComplexUnitType.Sp, 21);
            rb = FindViewById<RadioButton>(Resource.Id.rbMetricMixed);
            rb.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            rb.SetTextSize(Android.Util.ComplexUnitType.Sp, 21);
            rbg = FindViewById<RadioGroup>(Resource.Id.rbg);
            // Subscribing here means each tap updates the preference at once, before Next is
            // pressed.
            rbg.CheckedChange += Rbg_CheckedChange;

            // Adjust media audio volume with hardware buttons of phone while this or any activity that respond to media controls is up
            // (until the media player has at least once played sound).
            VolumeControlStream = (Android.Media.Stream)Android.Media.StreamType.Music;
        }
        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                _logoBanner.RunAnimation(true);
                // CheckedRadioButtonId is -1 when nothing is checked; that falls to the default
                // case and leaves the preference unchanged.
                UpdateSettings(rbg.CheckedRadioButtonId);
            }
            catch (System.Exception ex)
            {
                BravodexAnalytics.HandleException("WelcomeUnitsActivity", "OnResume", ex, null);
            }
        }
        /// <summary>
        /// Maps a radio button id to a Conversion.eSystem value and stores it as an int; any id
        /// outside the four buttons is ignored. For example, checking rbMetric stores
        /// (int)eSystem.Metric.
        /// </summary>
        private void UpdateSettings(int id)
        {
            switch (id)
            {
                case Resource.Id.rbImperial:
                    GlobalItems.UnitsSetPreferred((int)Conversion.eSystem.Imperial);
                    break;
                case Resource.Id.rbImperialFractional:
                    GlobalItems.UnitsSetPreferred((int)Conversion.eSystem.ImperialFractional);
                    break;
                case Resource.Id.rbMetric:
                    GlobalItems.UnitsSetPreferred((int)Conversion.eSystem.Metric);
                    break;
                case Resource.Id.rbMetricMixed:
                    GlobalItems.UnitsSetPreferred((int)Conversion.eSystem.MetricMixed);
                    break;
                default:
                    break;
            }
        }
        private void Rbg_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            UpdateSettings(e.CheckedId);
        }
        private void ButNext_Click(object sender, System.EventArgs e)
        {
            // Saving here writes the units chosen on this screen to the file before the next
            // screen opens.
            GlobalItems.S.Save();    // write the settings out to the file.
            // Set before StartActivity, so the value is already in GlobalItems when the next
            // activity starts.
            GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.FirstTime;
            StartActivity(typeof(ActivityMeasureUsing));
        }
    }
}
