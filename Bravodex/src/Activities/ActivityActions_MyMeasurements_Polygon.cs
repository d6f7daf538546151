/*
 * Shows and edits the polygon measurement options, which are kept as FlagPolygon properties of
 * GlobalItems.S. Five switches and two radio groups are filled from those properties in OnResume
 * and written back in OnPause, so edits take effect only when the screen is left.
 * PrintDimensionsOrLabels is shared with the 3D points and trajectory screens. SquareUpStrength is
 * shared with the 3D points screen. Leaving through Home still passes through OnPause.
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
    /// The activity is dropped from history once left, and being locked to portrait it is not
    /// rebuilt when the device turns.
    /// </summary>
    [Activity(Label = "ActivityMMOPolygon", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMOPolygon : AppCompatActivity
    {
        //variables
        //controls
        private Switch mSW_ClosePath;
        private Switch mSW_LastLeg;
        private Switch mSW_ShowError;
        private Switch mSW_AutoIgnore;
        /// <summary>
        /// Each switch pairs with one FlagPolygon property. The fields stay unset if OnCreate
        /// returns early, and they are used by OnResume and OnPause.
        /// </summary>
        private Switch mSW_Square;
        private RadioGroup mRG_LineLabels;
        private RadioGroup mRG_SquareUpStrength;


        //override functions
        //*******************
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // When GlobalItems.S is null, StartupPrep runs and OnCreate returns before the layout
            // is loaded.
            base.OnCreate(savedInstanceState);

            //check for application crash
            if (GlobalItems.S == null) { UtilityClass.StartupPrep(this); return; }

            // Create your application here
            //use an add/view layout file so layout can be updated without changing code
            SetContentView(Resource.Layout.DeviceMMO_Polygon_Layout);


            //display app bar
            UtilityClass.AddNavBar(this, GetString(Resource.String.measurementTypePolygon), true);


            //pint the controls
            mSW_ClosePath = FindViewById<Switch>(Resource.Id.mSW_ClosePath);
            mSW_LastLeg = FindViewById<Switch>(Resource.Id.mSW_LastLeg);
            mSW_ShowError = FindViewById<Switch>(Resource.Id.mSW_ShowError);
            mSW_AutoIgnore = FindViewById<Switch>(Resource.Id.mSW_AutoIgnore);
            mSW_Square = FindViewById<Switch>(Resource.Id.mSW_Square);

            mRG_LineLabels = FindViewById<RadioGroup>(Resource.Id.mRG_LineLabels);
            // Both groups represent integer settings of 0 to 2, converted to and from button ids
            // in the switch statements below.
            mRG_SquareUpStrength = FindViewById<RadioGroup>(Resource.Id.mRG_SquareUpStrength);


            //set the event handler for the text
            FindViewById<TextView>(Resource.Id.textClosePath).Click += (sender, e) =>
            {
                // The label text works as a second tap target for its switch, like each label
                // handler after it; saving waits for OnPause.
                mSW_ClosePath.Checked = !mSW_ClosePath.Checked;
            };

            FindViewById<TextView>(Resource.Id.textLastLeg).Click += (sender, e) =>
            {
                mSW_LastLeg.Checked = !mSW_LastLeg.Checked;
            };

            FindViewById<TextView>(Resource.Id.textShowError).Click += (sender, e) =>
            {
                mSW_ShowError.Checked = !mSW_ShowError.Checked;
            };

            FindViewById<TextView>(Resource.Id.mTextAutoIgnore).Click += (sender, e) =>
            {
                mSW_AutoIgnore.Checked = !mSW_AutoIgnore.Checked;
            };

            FindViewById<TextView>(Resource.Id.textSquare).Click += (sender, e) =>
            {
                mSW_Square.Checked = !mSW_Square.Checked;
            };

        }//onCreate


        //********************
        protected override void OnResume()
        {
            // The controls are refreshed from GlobalItems.S on every resume, so a value changed by
            // another screen that shares it is shown here.
            base.OnResume();
            
            //repaint the controls
            mSW_ClosePath.Checked = GlobalItems.S.FlagPolygonClosePathEnds;
            mSW_LastLeg.Checked = GlobalItems.S.FlagPolygonLastLeg;
            mSW_ShowError.Checked = GlobalItems.S.FlagPolygonShowError;
            mSW_AutoIgnore.Checked = GlobalItems.S.FlagPolygonAutoIgnore;
            mSW_Square.Checked = GlobalItems.S.FlagPolygonSquareUp;

            // default shares the 0 branch, so an out-of-range value such as -1 or 3 selects none.
            switch (GlobalItems.S.PrintDimensionsOrLabels)
            {
                default:
                case 0:
                    mRG_LineLabels.Check(Resource.Id.none);
                    break;
                case 1:
                    mRG_LineLabels.Check(Resource.Id.prntDimOnly);
                    break;
                case 2:
                    mRG_LineLabels.Check(Resource.Id.indexLabels);
                    break;
            }//switch

            // 0, 1 and 2 select octagonal, round and square corners; any other value shows
            // octagonal.
            switch (GlobalItems.S.SquareUpStrength)
            {
                default:
                case 0:
                    mRG_SquareUpStrength.Check(Resource.Id.octagonalStrength);
                    break;
                case 1:
                    mRG_SquareUpStrength.Check(Resource.Id.roundStrength);
                    break;
                case 2:
                    mRG_SquareUpStrength.Check(Resource.Id.squareCornersStrength);
                    break;
            }//switch
        }//onResume()


        //**************************
        protected override void OnPause()
        {
            // Each pause writes the controls back and sets FlagReturningFromMMO to true, whether
            // the user pressed Home or left another way.
            base.OnPause();

            //set flags for refresh when done
            GlobalItems.FlagReturningFromMMO = true;

            //save changes
            GlobalItems.S.FlagPolygonClosePathEnds = mSW_ClosePath.Checked;
            GlobalItems.S.FlagPolygonLastLeg = mSW_LastLeg.Checked;
            GlobalItems.S.FlagPolygonShowError = mSW_ShowError.Checked;
            GlobalItems.S.FlagPolygonAutoIgnore = mSW_AutoIgnore.Checked;
            GlobalItems.S.FlagPolygonSquareUp = mSW_Square.Checked;

            // This is the inverse of the OnResume mapping; with no button checked the id is -1, so
            // default stores 0.
            switch (mRG_LineLabels.CheckedRadioButtonId)
            {
                default:
                case Resource.Id.none:
                    GlobalItems.S.PrintDimensionsOrLabels = 0;
                    break;
                case Resource.Id.prntDimOnly:
                    GlobalItems.S.PrintDimensionsOrLabels = 1;
                    break;
                case Resource.Id.indexLabels:
                    GlobalItems.S.PrintDimensionsOrLabels = 2;
                    break;
            }//switch

            // This is the inverse of the strength mapping, storing 0 for octagonal or for no
            // selection.
            switch (mRG_SquareUpStrength.CheckedRadioButtonId)
            {
                default:
                case Resource.Id.octagonalStrength:
                    GlobalItems.S.SquareUpStrength = 0;
                    break;
                case Resource.Id.roundStrength:
                    GlobalItems.S.SquareUpStrength = 1;
                    break;
                case Resource.Id.squareCornersStrength:
                    GlobalItems.S.SquareUpStrength = 2;
                    break;
            }//switch

        }//onPause


        //********************
        //selection of menu items
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // This is false by default so that unhandled menu items are reported as not consumed.
            bool bytResult = false; // assume failure

            switch (item.ItemId)
            {
                //item was selected
                case global::Android.Resource.Id.Home:

                    // Finishing causes OnPause to run, which stores the current settings.
                    Finish();
                    bytResult = true;

                    break;
            }//switch

            // Home gives true; every other id returns false with no call to the base method.
            return bytResult;

        }//OnOptionsItemSelected

    }
}
