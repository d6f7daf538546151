/*
 * Lets the user choose the space measurement mode, stored as FlagSpaceP2P on GlobalItems.S.
 * OnResume checks the p2p button or the center button to match the flag. OnPause sets the flag
 * from whichever is checked, and Home closes the screen through that same pause.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Bravodex.Classes;
using Android.Views;
using Android.Content.PM;

namespace Bravodex.Activities
{
    /// <summary>
    /// NoHistory removes the activity once the user leaves, and the portrait lock stops rotation
    /// from recreating it.
    /// </summary>
    [Activity(Label = "ActivityMMOSpace", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMOSpace : AppCompatActivity
    {
        //variables
        //controls
        private RadioGroup mRG_SpaceMode;

        //override functions
        //********************
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //check for application crash
            if (GlobalItems.S == null) { UtilityClass.StartupPrep(this); return; }

            // Create your application here
            SetContentView(Resource.Layout.DeviceSpace_Layout);

            //app bar display
            UtilityClass.AddNavBar(this, GetString(Resource.String.measurementTypeSpace), true);

            //control variables
            mRG_SpaceMode = FindViewById<RadioGroup>(Resource.Id.mRG_SpaceMode);

        }//onCreate

        //********************
        protected override void OnResume()
        {
            base.OnResume();
            
            // true checks the p2p button and false checks the center button.
            mRG_SpaceMode.Check(GlobalItems.S.FlagSpaceP2P ? Resource.Id.spaceMode_p2p : Resource.Id.spaceMode_center);

        }//onResume

        //********************
        protected override void OnPause()
        {
            // The flag is saved as true only when p2p is checked; center or no selection, which
            // reports -1, saves false.
            base.OnPause();

            //save settings
            GlobalItems.S.FlagSpaceP2P = mRG_SpaceMode.CheckedRadioButtonId == Resource.Id.spaceMode_p2p ? true : false;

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

                    // Finish leads to OnPause, so the selected mode is stored on the way out.
                    Finish();
                    bytResult = true;

                    break;
            }//switch

            return bytResult;

        }//OnOptionsItemSelected

    }
}
