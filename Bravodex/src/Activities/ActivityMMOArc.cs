/*
 * Settings screen for how arc measurements are reported and whether confidence is shown. OnResume
 * copies GlobalItems.S.ArcResultMode and FlagShowConfidence into a radio group and a checkbox.
 * OnPause writes the user's choice back as the same integer codes and raises
 * GlobalItems.FlagReturningFromMMO. When GlobalItems.S is not loaded, OnCreate hands control to
 * UtilityClass.StartupPrep and skips the layout.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using AndroidX.AppCompat.App;
using Android.Content.PM;
using Android.Content;
using Bravodex.Classes;

namespace Bravodex.Activities
{
    /// <summary>
    /// NoHistory keeps this screen out of the back stack once the user leaves it.
    /// </summary>
    [Activity(Label = "ActivityMMOArc", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMOArc : AppCompatActivity
    {
        private RadioGroup mRG_ArcMode;
        private CheckBox mCB_ShowConfidence;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_mmoarc);
            UtilityClass.AddNavBar(this, GetString(Resource.String.nav_more_measure_options), true);
            mRG_ArcMode = FindViewById<RadioGroup>(Resource.Id.rgArcMode);
            mCB_ShowConfidence = FindViewById<CheckBox>(Resource.Id.cbShowConfidence);
        }

        protected override void OnResume()
        {
            base.OnResume();
            //
            switch (GlobalItems.S.ArcResultMode)
            {
                // Codes are 0 diameter, 1 radius, 2 circumference, 3 area and 4 radius error. Any
                // other stored value checks diameter, so a stored 7 is saved back as 0 on the next
                // pause.
                case 0:
                default: mRG_ArcMode.Check(Resource.Id.rbArcDiameter); break;
                case 1: mRG_ArcMode.Check(Resource.Id.rbArcRadius); break;
                case 2: mRG_ArcMode.Check(Resource.Id.rbArcCircumference); break;
                case 3: mRG_ArcMode.Check(Resource.Id.rbArcArea); break;
                case 4: mRG_ArcMode.Check(Resource.Id.rbArcRadiusError); break;
            }
            mCB_ShowConfidence.Checked = GlobalItems.S.FlagShowConfidence;
        }

        protected override void OnPause()
        {
            // Every pause commits the selection and raises FlagReturningFromMMO, whether or not
            // anything changed.
            base.OnPause();
            //
            GlobalItems.FlagReturningFromMMO = true;
            switch (mRG_ArcMode.CheckedRadioButtonId)
            {
                // This mapping is the inverse of the one in OnResume. If no radio is checked,
                // CheckedRadioButtonId is -1 and the default branch stores 0.
                case Resource.Id.rbArcDiameter:
                default: GlobalItems.S.ArcResultMode = 0; break;
                case Resource.Id.rbArcRadius: GlobalItems.S.ArcResultMode = 1; break;
                case Resource.Id.rbArcCircumference: GlobalItems.S.ArcResultMode = 2; break;
                case Resource.Id.rbArcArea: GlobalItems.S.ArcResultMode = 3; break;
                case Resource.Id.rbArcRadiusError: GlobalItems.S.ArcResultMode = 4; break;
            }
            GlobalItems.S.FlagShowConfidence = mCB_ShowConfidence.Checked;
        }

        /// <summary>
        /// Up/Home finishes the screen and reports the item as handled. Any other item returns
        /// false without calling the base method.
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
