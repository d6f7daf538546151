/*
 * Settings screen with one switch bound to GlobalItems.S.FlagAuto2DA. The switch is loaded from
 * settings on resume and written back on pause. Tapping its label also flips it.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using Android.Content.PM;
using Bravodex.Classes;

namespace Bravodex.Activities
{
    [Activity(Label = "ActivityMMOArea2D", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMOArea2D : AppCompatActivity
    {
        private Switch mSW_Auto2DA;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_mmoarea2_d);
            UtilityClass.AddNavBar(this, GetString(Resource.String.nav_more_measure_options), true);
            mSW_Auto2DA = FindViewById<Switch>(Resource.Id.swAuto2DA);
            // Tapping the label toggles the switch as well. The new state reaches settings only
            // when OnPause runs.
            FindViewById<TextView>(Resource.Id.swLabel).Click += delegate
            {
                mSW_Auto2DA.Checked = !mSW_Auto2DA.Checked;
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            //
            mSW_Auto2DA.Checked = GlobalItems.S.FlagAuto2DA;
        }

        protected override void OnPause()
        {
            base.OnPause();
            //
            GlobalItems.S.FlagAuto2DA = mSW_Auto2DA.Checked;
        }

        /// <summary>
        /// Up/Home finishes the screen. Other menu items are reported as unhandled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool ret = false;
            switch (item.ItemId)
            {
                // Respond to the action bar's Up/Home button
                case Android.Resource.Id.Home:
                    Finish();
                    ret = true;
                    break;
            }
            return ret;
        }
    }
}
