/*
 * Settings screen for measuring tips: one master switch plus five switches for individual tips.
 * OnResume loads all six values from GlobalItems.S. OnPause writes them back and calls Save, so
 * they persist beyond memory. A CheckedChange handler on the master switch greys out and disables
 * the five individual switches when it is off, and restores them when it is on.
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
using Android.Graphics;

namespace Bravodex.Activities
{
    [Activity(Label = "ActivityMeasuringTips", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMeasuringTips : AppCompatActivity
    {
        /// <summary>
        /// m_SW_ShowAllTips is the master switch. Each of the other five switches is paired with a
        /// label TextView whose colour follows the master state.
        /// </summary>
        private Switch m_SW_ShowAllTips;
        private Switch m_SW_ShowReqSupport;
        private Switch m_SW_ShowSquareUp;
        private Switch m_SW_ShowSmallError;
        private Switch m_SW_ShowRotate;
        private Switch m_SW_ShowVLE;
        private TextView m_TV_ShowReqSupport;
        private TextView m_TV_ShowSquareUp;
        private TextView m_TV_ShowSmallError;
        private TextView m_TV_ShowRotate;
        private TextView m_TV_ShowVLE;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_measuring_tips);
            UtilityClass.AddNavBar(this, GetString(Resource.String.setting_use_tips), true);
            m_SW_ShowAllTips = FindViewById<Switch>(Resource.Id.swShowMeasuringTips);
            m_SW_ShowReqSupport = FindViewById<Switch>(Resource.Id.swShowReqSupport);
            m_SW_ShowSquareUp = FindViewById<Switch>(Resource.Id.swShowSquareUp);
            m_SW_ShowSmallError = FindViewById<Switch>(Resource.Id.swShowSmallError);
            m_SW_ShowRotate = FindViewById<Switch>(Resource.Id.swShowRotate);
            m_SW_ShowVLE = FindViewById<Switch>(Resource.Id.swShowVLE);
            m_TV_ShowReqSupport = FindViewById<TextView>(Resource.Id.tvShowReqSupport);
            m_TV_ShowSquareUp = FindViewById<TextView>(Resource.Id.tvShowSquareUp);
            m_TV_ShowSmallError = FindViewById<TextView>(Resource.Id.tvShowSmallError);
            m_TV_ShowRotate = FindViewById<TextView>(Resource.Id.tvShowRotate);
            m_TV_ShowVLE = FindViewById<TextView>(Resource.Id.tvShowVLE);
        }

        protected override void OnResume()
        {
            base.OnResume();
            //
            m_SW_ShowAllTips.Checked = GlobalItems.S.FlagMeasuringTips;
            m_SW_ShowReqSupport.Checked = GlobalItems.S.TipReqSupport;
            m_SW_ShowSquareUp.Checked = GlobalItems.S.TipSquareUp;
            m_SW_ShowSmallError.Checked = GlobalItems.S.TipSmallError;
            m_SW_ShowRotate.Checked = GlobalItems.S.TipRotate;
            m_SW_ShowVLE.Checked = GlobalItems.S.TipVLE;
            // The handler is attached after the Checked assignments, so loading values does not
            // invoke it. Colours and enabled states change only when the user flips the master
            // switch.
            m_SW_ShowAllTips.CheckedChange += M_SW_ShowAllTips_CheckedChange;
        }

        /// <summary>
        /// On sets the labels black and enables the switches. Off sets them light grey and disables
        /// them. Individual Checked values are left untouched either way, so turning the master off
        /// does not clear them.
        /// </summary>
        private void M_SW_ShowAllTips_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (m_SW_ShowAllTips.Checked)
            {
                m_TV_ShowReqSupport.SetTextColor(Android.Graphics.Color.Black);
                m_TV_ShowSquareUp.SetTextColor(Android.Graphics.Color.Black);
                m_TV_ShowSmallError.SetTextColor(Android.Graphics.Color.Black);
                m_TV_ShowRotate.SetTextColor(Android.Graphics.Color.Black);
                m_TV_ShowVLE.SetTextColor(Android.Graphics.Color.Black);
                m_SW_ShowReqSupport.Enabled = true;
                m_SW_ShowSquareUp.Enabled = true;
                m_SW_ShowSmallError.Enabled = true;
                m_SW_ShowRotate.Enabled = true;
                m_SW_ShowVLE.Enabled = true;
            }
            else
            {
                m_TV_ShowReqSupport.SetTextColor(Android.Graphics.Color.LightGray);
                m_TV_ShowSquareUp.SetTextColor(Android.Graphics.Color.LightGray);
                m_TV_ShowSmallError.SetTextColor(Android.Graphics.Color.LightGray);
                m_TV_ShowRotate.SetTextColor(Android.Graphics.Color.LightGray);
                m_TV_ShowVLE.SetTextColor(Android.Graphics.Color.LightGray);
                m_SW_ShowReqSupport.Enabled = false;
                m_SW_ShowSquareUp.Enabled = false;
                m_SW_ShowSmallError.Enabled = false;
                m_SW_ShowRotate.Enabled = false;
                m_SW_ShowVLE.Enabled = false;
            }
        }

        /// <summary>
        /// All six values are stored even when the master is off, and Save persists them.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            GlobalItems.S.FlagMeasuringTips = m_SW_ShowAllTips.Checked;
            GlobalItems.S.TipReqSupport = m_SW_ShowReqSupport.Checked;
            GlobalItems.S.TipSquareUp = m_SW_ShowSquareUp.Checked;
            GlobalItems.S.TipSmallError = m_SW_ShowSmallError.Checked;
            GlobalItems.S.TipRotate = m_SW_ShowRotate.Checked;
            GlobalItems.S.TipVLE = m_SW_ShowVLE.Checked;
            GlobalItems.S.Save();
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
