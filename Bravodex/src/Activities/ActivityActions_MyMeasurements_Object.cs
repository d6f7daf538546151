/*
 * Lets the user choose the object measurement mode, stored as FlagObjPoint2Point on GlobalItems.S.
 * OnCreate enables only one of the two mode buttons, depending on FlagUsePhone, and forces the
 * flag to match that button. OnResume checks the button the flag names. OnPause writes the flag
 * back from the checked button.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Widget;
using static Android.Widget.RadioGroup;
using Bravodex.Classes;
using Android.Views;
using Android.Content.PM;

namespace Bravodex.Activities
{
    /// <summary>
    /// NoHistory means the activity is not kept once the user leaves it, and the portrait lock
    /// avoids recreation on rotation.
    /// </summary>
    [Activity(Label = "ActivityMMOObject", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMOObject : AppCompatActivity
    {
        //variables
        //controls
        private RadioGroup mRG_ObjectMode;

        //override functions
        //********************
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //check for application crash
            if (GlobalItems.S == null) { UtilityClass.StartupPrep(this); return; }

            // Create your application here
            SetContentView(Resource.Layout.DeviceObject_Layout);

            //app bar display
            UtilityClass.AddNavBar(this, GetString(Resource.String.measurementTypeObject), true);

            //control variables
            mRG_ObjectMode = FindViewById<RadioGroup>(Resource.Id.mRG_ObjectMode);
            RadioButton rbP2P = FindViewById<RadioButton>(Resource.Id.objectMode_p2p);
            RadioButton rbJxn = FindViewById<RadioButton>(Resource.Id.objectMode_jxn);
            // With the phone in use, only the jxn button can be picked and the flag is forced to
            // false. Otherwise only p2p is enabled and the flag is forced to true. As a result,
            // OnResume always checks the enabled button.
            if (GlobalItems.S.FlagUsePhone)
            {
                rbP2P.Enabled = false;
                rbJxn.Enabled = true;
                GlobalItems.S.FlagObjPoint2Point = false;
            }
            else
            {
                rbP2P.Enabled = true;
                rbJxn.Enabled = false;
                GlobalItems.S.FlagObjPoint2Point = true;
            }

        }//onCreate

        //********************
        protected override void OnResume()
        {
            base.OnResume();

            // true checks the p2p button and false checks the jxn button.
            mRG_ObjectMode.Check(GlobalItems.S.FlagObjPoint2Point ? Resource.Id.objectMode_p2p : Resource.Id.objectMode_jxn);

        }//onResume

        //********************
        protected override void OnPause()
        {
            // The flag becomes true only when p2p is checked; jxn or no selection, where the group
            // reports -1, saves false.
            base.OnPause();

            //save settings
            GlobalItems.S.FlagObjPoint2Point = mRG_ObjectMode.CheckedRadioButtonId == Resource.Id.objectMode_p2p ? true : false;

        }//onPause

        //********************
        //selection of menu items
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool bytResult = false; // assume failure

            switch (item.ItemId)
            {
                //item was selected
                case global::Android.Resource.Id.Home:

                    // Finish triggers OnPause, so the mode is saved when Home is pressed.
                    Finish();
                    bytResult = true;

                    break;
            }//switch

            // Only Home yields true; any other item is left unconsumed.
            return bytResult;

        }//OnOptionsItemSelected

    }
}
