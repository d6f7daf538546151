/*
 * Settings screen that picks one of two digital-level modes, stored as
 * GlobalItems.S.DigitalLevelMode. The value is loaded into a two-option radio group on resume and
 * saved on pause. Unlike the arc and circle screens, it does not raise FlagReturningFromMMO.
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
    [Activity(Label = "ActivityMMODigitalLevel", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMODigitalLevel : AppCompatActivity
    {
        private RadioGroup mRG_DigitalLevelMode;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_mmodigital_level);
            UtilityClass.AddNavBar(this, GetString(Resource.String.nav_more_measure_options), true);
            mRG_DigitalLevelMode = FindViewById<RadioGroup>(Resource.Id.rgDigitalLevelMode);
        }

        /// <summary>
        /// Only 0 selects tilt. Any other stored value, such as 1 or 2, selects angle.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            //
            mRG_DigitalLevelMode.Check((GlobalItems.S.DigitalLevelMode == 0)
                ? Resource.Id.rbSmartLevelTilt : Resource.Id.rbSmartLevelAngle);
        }

        /// <summary>
        /// Saving writes only 1 (angle checked) or 0 (anything else). For example, a stored 2 shows
        /// as angle and is saved back as 1.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            //
            if (mRG_DigitalLevelMode.CheckedRadioButtonId == Resource.Id.rbSmartLevelAngle)
            {
                GlobalItems.S.DigitalLevelMode = 1;
            }
            else
                GlobalItems.S.DigitalLevelMode = 0;
        }

        /// <summary>
        /// Up/Home finishes the screen. Other menu items return false.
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
