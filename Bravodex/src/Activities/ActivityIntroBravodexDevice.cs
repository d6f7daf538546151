/*
 * Shows the Bravodex module intro and remembers in the saved settings that it was seen. The
 * FirstTime extra set by SetupIntent decides where Next leads: on to the measuring activity, or
 * back to the caller.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using AndroidX.AppCompat.App;

using Bravodex.Classes;

namespace Bravodex.Activities
{
    /// <summary>
    /// Introduces the Bravodex module. On the first run (after pairing) Next goes on to measuring; opened from
    /// "measure using" it only returns.
    /// </summary>
    [Activity(Label = "ActivityIntroBravodexDevice", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityIntroBravodexDevice : AppCompatActivity
    {
        /// <summary>
        /// Extra key shared by SetupIntent, which writes it, and OnCreate, which reads it.
        /// </summary>
        private const string ExtraFirstTime = "FirstTime";

        private bool _firstTime;

        public static Intent SetupIntent(Activity activity, bool firstTime)
        {
            Intent intent = new Intent(activity, typeof(ActivityIntroBravodexDevice));
            intent.PutExtra(ExtraFirstTime, firstTime);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without the settings object the activity cannot run, so it hands over to the startup
            // preparation and skips building the layout.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            SetContentView(Resource.Layout.activity_intro_bravodex_device);

            // A missing extra counts as the first run, so starting the activity without
            // SetupIntent sends Next on to measuring.
            _firstTime = Intent.GetBooleanExtra(ExtraFirstTime, true);

            TextView title = FindViewById<TextView>(Resource.Id.textTitle);
            title.Text = GetString(Resource.String.TutIntroBravodexDevice);
            title.SetTypeface(GlobalItems.tfAvenirBlack, Android.Graphics.TypefaceStyle.Normal);

            TextView message = FindViewById<TextView>(Resource.Id.textContent);
            message.Text = GetString(Resource.String.TutIntroBravodexDeviceMsg);
            message.SetTypeface(GlobalItems.tfAvenirMedium, Android.Graphics.TypefaceStyle.Normal);

            Button next = FindViewById<Button>(Resource.Id.buttonNext);
            next.Text = UtilityClass.GetArrowButtonText(GetString(_firstTime ? Resource.String.next : Resource.String.back), !_firstTime);
            next.Click += delegate
            {
                // The flag is set and saved before any navigation, so the intro counts as seen
                // whichever way the user leaves.
                GlobalItems.S.FlagTutBravodexDeviceVideo = true;
                GlobalItems.S.Save();
                if (_firstTime)
                {
                    StartActivity(typeof(UniversalBravodexActivity));
                }
                // Finish runs in both cases, so this screen leaves the back stack after Next.
                Finish();
            };
        }
    }
}
