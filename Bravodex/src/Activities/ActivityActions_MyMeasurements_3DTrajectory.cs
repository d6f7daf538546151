/*
 * Shows and edits the options for the 3D trajectory measurement type, which are kept as properties
 * of GlobalItems.S. OnResume fills four switches, the line labels group and four flight points
 * buttons from those properties, and OnPause writes the controls back. The flight points button
 * texts are rebuilt on every resume from GlobalItems.Unit_Linear. The selected button's index, 0
 * to 3, is what gets stored. PrintDimensionsOrLabels is shared with the points and polygon
 * screens.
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
    /// NoHistory drops the activity from the back stack once it is left, and the portrait lock
    /// keeps rotation from recreating it.
    /// </summary>
    [Activity(Label = "ActivityMMOTraj3D", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMOTraj3D : AppCompatActivity
    {
        //variables
        //controls
        private Switch mSW_ClosePath;
        private Switch mSW_LastLeg;
        private Switch mSW_ShowError;
        private Switch mSW_SmoothCurves;
        private RadioGroup mRG_LineLabels;
        /// <summary>
        /// The position of each button in this array is the value kept in FPDistanceOption, so the
        /// array order must match the saved numbers.
        /// </summary>
        private RadioButton[] mRB_FPOptions;


        //override functions
        //*******************
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // When GlobalItems.S is null, StartupPrep is called and OnCreate returns before any
            // layout or field is set up.
            base.OnCreate(savedInstanceState);

            //check for application crash
            if (GlobalItems.S == null) { UtilityClass.StartupPrep(this); return; }

            // Create your application here
            //use an add/view layout file so layout can be updated without changing code
            SetContentView(Resource.Layout.DeviceMMO_3DTraj_Layout);


            //display app bar
            UtilityClass.AddNavBar(this, GetString(Resource.String.measurementType3DTraj), true);


            //pint the controls
            mSW_ClosePath = FindViewById<Switch>(Resource.Id.mSW_ClosePath);
            mSW_LastLeg = FindViewById<Switch>(Resource.Id.mSW_LastLeg);
            mSW_ShowError = FindViewById<Switch>(Resource.Id.mSW_ShowError);
            mSW_SmoothCurves = FindViewById<Switch>(Resource.Id.mSW_SmoothCurves);

            mRG_LineLabels = FindViewById<RadioGroup>(Resource.Id.mRG_LineLabels);

            // The buttons are stored in fixed order so that index i in OnResume and OnPause always
            // refers to the same button.
            mRB_FPOptions = new RadioButton[4];
            mRB_FPOptions[0] = FindViewById<RadioButton>(Resource.Id.flightPointsOption_0);
            mRB_FPOptions[1] = FindViewById<RadioButton>(Resource.Id.flightPointsOption_1);
            mRB_FPOptions[2] = FindViewById<RadioButton>(Resource.Id.flightPointsOption_2);
            mRB_FPOptions[3] = FindViewById<RadioButton>(Resource.Id.flightPointsOption_3);

            //set the event handler for the text
            FindViewById<TextView>(Resource.Id.textClosePath).Click += (sender, e) =>
            {
                // A tap on the label text flips the matching switch, and the label handlers below
                // do the same; the value reaches GlobalItems.S only in OnPause.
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

            FindViewById<TextView>(Resource.Id.textSmoothCurves).Click += (sender, e) =>
            {
                mSW_SmoothCurves.Checked = !mSW_SmoothCurves.Checked;
            };

        }//onCreate()


        //********************
        protected override void OnResume()
        {
            // This runs on every return to the front, so the controls reflect the values currently
            // held on GlobalItems.S.
            base.OnResume();

            //repaint the controls
            mSW_ClosePath.Checked = GlobalItems.S.Flag3DTrajClosePathEnds;
            mSW_LastLeg.Checked = GlobalItems.S.Flag3DTrajLastLeg;
            mSW_ShowError.Checked = GlobalItems.S.Flag3DTrajShowError;
            mSW_SmoothCurves.Checked = GlobalItems.S.Flag3DTrajSmoothCurves;

            // Values 0, 1 and 2 pick none, dimensions only and index labels. Anything else goes
            // through default to none.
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

            // Each label shows the distance for its index in the current linear unit. Only the
            // button whose index equals FPDistanceOption is checked here. A stored value such as 7
            // checks none of them.
            for (int i = 0; i < 4; i++)
            {
                //value of the distance based on the units being used
                mRB_FPOptions[i].Text = UtilityClass.GetFlightPointsDistanceString(GlobalItems.Unit_Linear, i);
                if (i == GlobalItems.S.FPDistanceOption) { mRB_FPOptions[i].Checked = true; }
            }//for i
        }//onResume()


        //**************************
        protected override void OnPause()
        {
            base.OnPause();

            //set flags for refresh when done
            GlobalItems.FlagReturningFromMMO = true;

            //save changes
            GlobalItems.S.Flag3DTrajClosePathEnds = mSW_ClosePath.Checked;
            GlobalItems.S.Flag3DTrajLastLeg = mSW_LastLeg.Checked;
            GlobalItems.S.Flag3DTrajShowError = mSW_ShowError.Checked;
            GlobalItems.S.Flag3DTrajSmoothCurves = mSW_SmoothCurves.Checked;

            // This reverses the label mapping, and a group with nothing checked reports -1, which
            // ends in default and stores 0.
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

            // The first checked button's index is stored, for example 2 when the third button is
            // on. If none is checked, FPDistanceOption keeps its old value.
            for (int i = 0; i < 4; i++)
            {
                if (mRB_FPOptions[i].Checked)
                {
                    GlobalItems.S.FPDistanceOption = i;
                    break;
                }
            }//for i

        }//onPause


        //********************
        //selection of menu items
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // This remains false for any item not handled in the switch, leaving it unconsumed.
            bool bytResult = false; // assume failure

            switch (item.ItemId)
            {
                //item was selected
                case global::Android.Resource.Id.Home:

                    // Finish leads to OnPause, which saves the choices before the screen closes.
                    Finish();
                    bytResult = true;

                    break;
            }//switch

            // The result is true only for Home; other items give false and are not passed to the
            // base class.
            return bytResult;

        }//OnOptionsItemSelected

    }
}
