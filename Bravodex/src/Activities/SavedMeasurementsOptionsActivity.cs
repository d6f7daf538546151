/*
 * Settings screen for saved measurements. Its buttons open either of two measurement list screens
 * or erase every stored measurement after a confirmation dialog. A switch controls
 * GlobalItems.S.FlagSMPrintDateTimeInEmail; the switch is loaded on create and resume and written
 * back on pause, and the settings are saved only when the value changed.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Views;
using System;


namespace Bravodex.Activities
{
    [Activity(Label = "SavedMeasurementsOptionsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SavedMeasurementsOptionsActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        SettingsButton sbMeasurements;
        SettingsButton sbLegacy;
        SettingsButton sbEraseAll;
        SettingsOnOffView sofShowDateTime;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                // Returning here leaves the views unset while StartupPrep handles the missing
                // settings.
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_saved_measurements_options);

            UtilityClass.AddNavBar(this, GetString(Resource.String.saved_measurements), true);

            sbMeasurements = FindViewById<SettingsButton>(Resource.Id.sbSavedMeasurements);
            sbLegacy = FindViewById<SettingsButton>(Resource.Id.sbAlerts);
            sbEraseAll = FindViewById<SettingsButton>(Resource.Id.sbStoredLines);
            sofShowDateTime = FindViewById<SettingsOnOffView>(Resource.Id.sofShowDateTimeInMoo);

            sbMeasurements.MainText = GetString(Resource.String.saved_measurements);
            sbMeasurements.MainTextSize = 20;
            sbMeasurements.Click += (s, e) => { StartActivity(typeof(ActivitySavedMeasurements)); };
            sbLegacy.MainText = GetString(Resource.String.S_LegacyMode);
            sbLegacy.MainTextSize = 20;
            sbLegacy.Click += (s, e) => 
            {
                // Clearing the flag means SavedMeasurementsActivity opens without offering to add
                // the current measurement.
                GlobalItems.FlagSMAddNew = false;
                StartActivity(typeof(SavedMeasurementsActivity)); 
            };
            sbEraseAll.MainText = GetString(Resource.String.S_EraseAll);
            sbEraseAll.MainTextSize = 20;
            sbEraseAll.Click += SbEraseAll_Click;

            sofShowDateTime.Text = GetString(Resource.String.Option_Show_Date_Time_In_Msg);
            sofShowDateTime.TextSize = 20;
            sofShowDateTime.Checked = GlobalItems.S.FlagSMPrintDateTimeInEmail;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Reloads the switch so it shows the stored setting even if that was changed while
            // this screen was paused.
            sofShowDateTime.Checked = GlobalItems.S.FlagSMPrintDateTimeInEmail;
        }
        protected override void OnPause()
        {
            base.OnPause();
            // Bit 1 is set when the switch differs from the stored value, so Save runs only when
            // something actually changed.
            int xx = 0;
            if (GlobalItems.S.FlagSMPrintDateTimeInEmail != sofShowDateTime.Checked)
                xx = xx | 1;
            GlobalItems.S.FlagSMPrintDateTimeInEmail = sofShowDateTime.Checked;
            if (xx > 0)
                GlobalItems.S.Save();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool x = false;
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
                x = true;
            }
            return x;
        }

        private void SbEraseAll_Click(object sender, EventArgs e)
        {
            // Asks for confirmation first, because the OK handler erases every stored measurement.
            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetTitle(Resource.String.S_EraseAll);
            alert.SetMessage(Resource.String.eraseall_confirm2);

            alert.SetNegativeButton(Resource.String.cancel, OnDialogCancel);
            alert.SetPositiveButton(Resource.String.ok, OnDialogEraseAll);
            alert.Create().Show();
        }
        public void OnDialogEraseAll(object sender, DialogClickEventArgs e)
        {
            // Erases through SavedMeasurement.ResetAll, then tells the user with a short toast.
            SavedMeasurement.ResetAll();
            Toast.MakeText(this, Resource.String.eraseall_finished, ToastLength.Short).Show();
        }
        public void OnDialogCancel(object sender, DialogClickEventArgs e)
        {
            //do nothing
        }

    }
}
