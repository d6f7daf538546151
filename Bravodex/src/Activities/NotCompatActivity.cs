/*
 * Shows a portrait-only screen saying the device is not compatible; NoHistory keeps it off the
 * back stack.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Bravodex.Classes;
using Android.Content;

namespace Bravodex.Activities {
	[Activity(Label = "Not Compatible",  NoHistory = true,  ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class NotCompatActivity : AppCompatActivity {

        protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_not_compat);
		}

		protected override void OnResume() {
			base.OnResume();
			// Runs on every resume, not only at creation, so this analytics call repeats whenever
			// the screen returns.
			BravodexAnalytics.Identify("");
		}
	} // End of class
} // End of namespace
