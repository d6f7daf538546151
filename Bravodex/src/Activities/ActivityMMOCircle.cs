/*
 * Settings screen for how circle measurements are reported, plus the show-confidence option. It
 * follows the same load-on-resume, save-on-pause pattern as the arc screen, with codes 0 to 3.
 * FlagShowConfidence is the same setting the arc screen edits, so a change on either screen shows
 * on both. Every pause also raises GlobalItems.FlagReturningFromMMO.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using AndroidX.AppCompat.App;
using Android.Content.PM;
using Bravodex.Classes;

namespace Bravodex.Activities
{
    [Activity(Label = "ActivityMMOCircle", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMOCircle : AppCompatActivity
    {
        private RadioGroup mRG_CircleMode;
        private CheckBox mCB_ShowConfidence;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_mmocircle);
            UtilityClass.AddNavBar(this, GetString(Resource.String.nav_more_measure_options), true);
            mRG_CircleMode = FindViewById<RadioGroup>(Resource.Id.rgCircleMode);
            mCB_ShowConfidence = FindViewById<CheckBox>(Resource.Id.cbShowConfidence);
        }

        protected override void OnResume()
        {
            base.OnResume();
            //
            switch (GlobalItems.S.CircleResultMode)
            {
                // Codes are 0 diameter, 1 radius, 2 circumference and 3 area. Any other value,
                // including 4, falls back to diameter.
                case 0:
                default: mRG_CircleMode.Check(Resource.Id.rbCircleDiameter); break;
                case 1: mRG_CircleMode.Check(Resource.Id.rbCircleRadius); break;
                case 2: mRG_CircleMode.Check(Resource.Id.rbCircleCircumference); break;
                case 3: mRG_CircleMode.Check(Resource.Id.rbCircleArea); break;
            }
            mCB_ShowConfidence.Checked = GlobalItems.S.FlagShowConfidence;
        }

        protected override void OnPause()
        {
            // FlagReturningFromMMO is raised on every pause, before the selection is stored.
            base.OnPause();
            //
            GlobalItems.FlagReturningFromMMO = true;
            switch (mRG_CircleMode.CheckedRadioButtonId)
            {
                // If nothing is checked, CheckedRadioButtonId is -1 and 0 (diameter) is stored.
                case Resource.Id.rbCircleDiameter:
                default: GlobalItems.S.CircleResultMode = 0; break;
                case Resource.Id.rbCircleRadius: GlobalItems.S.CircleResultMode = 1; break;
                case Resource.Id.rbCircleCircumference: GlobalItems.S.CircleResultMode = 2; break;
                case Resource.Id.rbCircleArea: GlobalItems.S.CircleResultMode = 3; break;
            }
            GlobalItems.S.FlagShowConfidence = mCB_ShowConfidence.Checked;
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
