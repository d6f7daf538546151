/*
 * Shows a tutorial menu of measuring modes as square tiles in a scroll view, grouped under six
 * cards that open and close like an accordion, and cycles example pictures on the visible tiles.
 * OnCreate wires up tiles, cards, arrows and buttons, but only when the global settings object
 * exists; otherwise it hands off to startup prep and sets no flag, so OnResume and OnPause return
 * early. OnResume restores the open card from saved flags, sets each tile's overlay from the
 * settings, builds picture lists and starts a 4-second timer. On each tick, SwitchExampleImages
 * shows the drawable a background thread loaded on the previous tick, then starts loading the next
 * one. OnPause stops the timer and writes the card state back into the settings, and tile clicks
 * act on a status code from each tile.
 */
#region Using Directives

using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.CardView.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Transitions;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;

using Microsoft.AppCenter.Analytics;

using Bravodex.Classes;
using Bravodex.Views;

using BravaFen;


#endregion

namespace Bravodex.Activities
{
    [Activity(Label = "TutMenuActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TutMenuActivity : AppCompatActivity, View.IOnClickListener, View.IOnLongClickListener
    {
        /// <summary>
        /// Top banner. OnCreate clears its right button and turns its left button into a back
        /// button that finishes this activity.
        /// </summary>
        LogoBannerView _logoBanner;
        /// <summary>
        /// Holds all 28 tiles, indexed 0 to 27 in the order OnCreate assigns them. OnResume uses
        /// the fixed indexes 12, 20 and 23, and _pictograms uses the same index, so reordering this
        /// array changes which tile those lines and the picture cycling affect.
        /// </summary>
        ModeMenuItem[] _menuItems;
        ScrollView _scrollView;
        /// <summary>
        /// The scroll arrows. Both short and long clicks go to this activity, so OnClick and
        /// OnLongClick tell them apart by comparing view ids.
        /// </summary>
        View vArrowUp, vArrowDown;

        /// <summary>
        /// The six group cards. Their order (Distance, Angle, Level, Gradient, 2D, 3D) is the item
        /// number 0 to 5 used by ChangeExpand and the index into GlobalItems.S.FlagsMenuExpand.
        /// </summary>
        CardView cvDistance, cvAngle, cvLevel, cvGradient, cv2D, cv3D;

        /// <summary>
        /// Each card's expand marker: ChangeExpand sets it to "+" when collapsed and "-" when
        /// expanded.
        /// </summary>
        TextView mTV_Expand_Distance, mTV_Expand_Angle, mTV_Expand_Level, mTV_Expand_Gradient, mTV_Expand_2D, mTV_Expand_3D;
        /// <summary>
        /// Each expanded flag pairs with the content layout below it. ChangeExpand keeps the flag,
        /// the layout's visibility and the marker text in step.
        /// </summary>
        bool mExpanded_Distance = false;
        LinearLayout mLL_Content_Distance;
        bool mExpanded_Angle = false;
        LinearLayout mLL_Content_Angle;
        bool mExpanded_Level = false;
        LinearLayout mLL_Content_Level;
        bool mExpanded_Gradient = false;
        LinearLayout mLL_Content_Gradient;
        bool mExpanded_2D = false;
        LinearLayout mLL_Content_2D;
        bool mExpanded_3D = false;
        LinearLayout mLL_Content_3D;

        /// <summary>
        /// Created in OnResume and stopped, disposed and set to null in OnPause and OnLowMemory.
        /// Its Elapsed event runs on a thread-pool thread, which is why SwitchExampleImages moves
        /// the view updates onto the UI thread.
        /// </summary>
        System.Timers.Timer timerImageFade;
        /// <summary>
        /// One entry per tile, at the same index as _menuItems. It holds that tile's picture ids,
        /// its position in the cycle and the drawable preloaded for the next tick.
        /// </summary>
        Pictograms[] _pictograms;
        /// <summary>
        /// Set only when OnCreate gets past the settings check. OnResume and OnPause test it so
        /// they never touch views or a timer that were never set up.
        /// </summary>
        bool flagCreated;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base call must come first, even on the early-return path, so the activity
            // lifecycle stays valid.
            base.OnCreate(savedInstanceState);

            // If the shared settings object is not loaded, the activity runs startup prep and
            // returns without setting a layout. flagCreated stays false, so the lifecycle methods
            // below skip their work.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            // Marks the activity as set up before the layout and views are wired, so every later
            // OnResume and OnPause runs its body.
            flagCreated = true;

            SetContentView(Resource.Layout.activity_Tutorial_Menu);

            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.cLogoBanner);
            _logoBanner.ClearButtonRight();
            _logoBanner.SetButtonleftBack();
            // The left banner button closes the tutorial menu, just as the Got It button does.
            _logoBanner.LogoBannerButtonLeft += delegate
            {
                Finish();
            };

            _scrollView = FindViewById<ScrollView>(Resource.Id.epMenuScrollView);

            // The size must match the 28 slots filled below. Every slot gets a view from
            // FindViewById, including hidden ones, so the loops over this array in OnResume and
            // PrepExampleImages visit all of them.
            _menuItems = new ModeMenuItem[28];
            _menuItems[0] = FindViewById<ModeMenuItem>(Resource.Id.epMeasuringObject);
            // Mode decides three things: what ClickModeItem acts on, which pictures
            // PrepExampleImages assigns, and which text is appended to the link in OnClick.
            _menuItems[0].Mode = BravodexModes.StandandDistanceObject;
            _menuItems[0].Title = GetString(Resource.String.measuring_object);
            _menuItems[0].Icon = Resource.Drawable.modeicon_distancemeasurer;
            _menuItems[0].SetOnClickListener(this);

            // make sure it's square!
            Android.Widget.LinearLayout.LayoutParams p = (_menuItems[0].LayoutParameters as LinearLayout.LayoutParams);
            // Only the height is set; the width comes from the layout. The height is 0.55 of the
            // screen width in dp, converted with the display density. For example, WidthDP 400
            // gives 220 dp. The `as` cast needs the tile's parent to give it
            // LinearLayout.LayoutParams; with any other type p is null and the Height assignment
            // throws.
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            // The params are assigned back so the view applies the new height.
            _menuItems[0].LayoutParameters = p;


            _menuItems[1] = FindViewById<ModeMenuItem>(Resource.Id.epDistance4Point);
            _menuItems[1].Mode = BravodexModes.Distance4Point;
            _menuItems[1].Title = GetString(Resource.String.distances4);
            _menuItems[1].Icon = Resource.Drawable.modeicon_distancemeasurer4;
            _menuItems[1].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[1].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[1].LayoutParameters = p;

            _menuItems[2] = FindViewById<ModeMenuItem>(Resource.Id.epBoxMeasurement);
            _menuItems[2].Mode = BravodexModes.BoxMeasurement;
            _menuItems[2].Title = GetString(Resource.String.boxmeasurement);
            _menuItems[2].Icon = Resource.Drawable.modeicon_boxmeasure;
            _menuItems[2].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[2].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[2].LayoutParameters = p;

            _menuItems[3] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureWall);
            _menuItems[3].Mode = BravodexModes.MeasureWall;
            _menuItems[3].Title = GetString(Resource.String.measure_wall);
            _menuItems[3].Icon = Resource.Drawable.modeicon_measurewall;
            _menuItems[3].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[3].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[3].LayoutParameters = p;

            _menuItems[4] = FindViewById<ModeMenuItem>(Resource.Id.epCeilingHeight);
            _menuItems[4].Mode = BravodexModes.HeightMeasurement;
            _menuItems[4].Title = GetString(Resource.String.ceilingheight);
            _menuItems[4].Icon = Resource.Drawable.modeicon_roomheight;
            _menuItems[4].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[4].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[4].LayoutParameters = p;

            _menuItems[5] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureStep);
            _menuItems[5].Mode = BravodexModes.MeasureStep;
            _menuItems[5].Title = GetString(Resource.String.measurestep);
            _menuItems[5].Icon = Resource.Drawable.modeicon_measurestep;
            _menuItems[5].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[5].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[5].LayoutParameters = p;

            // Tile 5 is hidden here and again in the group of hides further down. Being hidden, it
            // gets no picture list in PrepExampleImages.
            _menuItems[5].Visibility = ViewStates.Gone;   // not active yet.

            _menuItems[6] = FindViewById<ModeMenuItem>(Resource.Id.epMeasuringAngle);
            _menuItems[6].Mode = BravodexModes.AngleTool;
            _menuItems[6].Title = GetString(Resource.String.angle);
            _menuItems[6].Icon = Resource.Drawable.menu_angle_tool;
            _menuItems[6].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[6].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[6].LayoutParameters = p;

            _menuItems[7] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureCuttingMiter);
            _menuItems[7].Mode = BravodexModes.MeasureCuttingMiter;
            _menuItems[7].Title = GetString(Resource.String.cuttingmiter);
            _menuItems[7].Icon = Resource.Drawable.menu_cuttingmiter;
            _menuItems[7].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[7].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[7].LayoutParameters = p;

            _menuItems[8] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureRotaryLaser);
            _menuItems[8].Mode = BravodexModes.RotaryLaser;
            _menuItems[8].Title = GetString(Resource.String.RotaryLaser);
            _menuItems[8].Icon = Resource.Drawable.menu_rotary_laser;
            _menuItems[8].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[8].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[8].LayoutParameters = p;

            _menuItems[9] = FindViewById<ModeMenuItem>(Resource.Id.epShowGradient);
            _menuItems[9].Mode = BravodexModes.ShowGradient;
            _menuItems[9].Title = GetString(Resource.String.measuregradient);
            _menuItems[9].Icon = Resource.Drawable.modeicon_slopemeasurer;
            _menuItems[9].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[9].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[9].LayoutParameters = p;

            _menuItems[10] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureToSquare);
            _menuItems[10].Mode = BravodexModes.MeasureToSquare;
            _menuItems[10].Title = GetString(Resource.String.measuretosquare);
            _menuItems[10].Icon = Resource.Drawable.menu_measuretosquare;
            _menuItems[10].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[10].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[10].LayoutParameters = p;

            _menuItems[11] = FindViewById<ModeMenuItem>(Resource.Id.epFalseCeilingHeigh);
            _menuItems[11].Mode = BravodexModes.FalseCeilingHeight;
            _menuItems[11].Title = GetString(Resource.String.falseceligheight);
            _menuItems[11].Icon = Resource.Drawable.modeicon_roomheight_falseceiling;
            _menuItems[11].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[11].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[11].LayoutParameters = p;

            _menuItems[12] = FindViewById<ModeMenuItem>(Resource.Id.epCountLines);
            _menuItems[12].Mode = BravodexModes.CountLines;
            _menuItems[12].Title = GetString(Resource.String.countlines);
            _menuItems[12].Icon = Resource.Drawable.menu_counter_2Points;
            _menuItems[12].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[12].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[12].LayoutParameters = p;

            _menuItems[13] = FindViewById<ModeMenuItem>(Resource.Id.epConnectTriPod);
            _menuItems[13].Mode = BravodexModes.Tripod;
            _menuItems[13].Title = GetString(Resource.String.tripodheadcontrol);
            _menuItems[13].Icon = Resource.Drawable.modeicon_connectaccessories;
            _menuItems[13].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[13].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[13].LayoutParameters = p;

            _menuItems[14] = FindViewById<ModeMenuItem>(Resource.Id.epCalibrateDistanceMeasurer);
            _menuItems[14].Mode = BravodexModes.CalibrationStandard;
            _menuItems[14].Title = GetString(Resource.String.calibrate);
            _menuItems[14].Icon = Resource.Drawable.rangefindplugsetup;
            _menuItems[14].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[14].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[14].LayoutParameters = p;

            _menuItems[15] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureMiter);
            _menuItems[15].Mode = BravodexModes.Miter;
            _menuItems[15].Title = GetString(Resource.String.miter);
            _menuItems[15].Icon = Resource.Drawable.menu_laser_miter;
            _menuItems[15].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[15].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[15].LayoutParameters = p;

            _menuItems[16] = FindViewById<ModeMenuItem>(Resource.Id.epExportToDXF);
            _menuItems[16].Mode = BravodexModes.CopyToDxF;
            _menuItems[16].Title = GetString(Resource.String.exporttodxf);
            _menuItems[16].Icon = Resource.Drawable.modeicon_exportdxf;
            _menuItems[16].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[16].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[16].LayoutParameters = p;

            _menuItems[17] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureLevel);
            _menuItems[17].Mode = BravodexModes.ShowLevel;
            _menuItems[17].Title = GetString(Resource.String.showlevel);
            _menuItems[17].Icon = Resource.Drawable.modeicon_measurement;
            _menuItems[17].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[17].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[17].LayoutParameters = p;

            _menuItems[18] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureClassic);
            _menuItems[18].Mode = BravodexModes.StandardDistance;
            _menuItems[18].Title = GetString(Resource.String.measuring_classic);
            _menuItems[18].Icon = Resource.Drawable.menu_distancemeasurer_classic;
            _menuItems[18].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[18].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[18].LayoutParameters = p;

            _menuItems[19] = FindViewById<ModeMenuItem>(Resource.Id.epCalibrateClassic);
            _menuItems[19].Mode = BravodexModes.CalibrateManual_Classic;
            _menuItems[19].Title = GetString(Resource.String.calibrateclassic);
            _menuItems[19].Icon = Resource.Drawable.calibratesetup_classic;
            _menuItems[19].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[19].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[19].LayoutParameters = p;

            _menuItems[20] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureCalculator);
            _menuItems[20].Mode = BravodexModes.Calculator;
            _menuItems[20].Title = GetString(Resource.String.calculator);
            _menuItems[20].Icon = Resource.Drawable.menu_calculator;
            _menuItems[20].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[20].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[20].LayoutParameters = p;

            _menuItems[21] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureConverter);
            _menuItems[21].Mode = BravodexModes.GenericConverter;
            _menuItems[21].Title = GetString(Resource.String.converter);
            _menuItems[21].Icon = Resource.Drawable.menu_converter;
            _menuItems[21].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[21].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[21].LayoutParameters = p;

            _menuItems[22] = FindViewById<ModeMenuItem>(Resource.Id.epMeasureLevelBLE);
            // Tile 22 gets no mode, title, icon or click listener, only hidden visibility. It
            // still takes part in the OnResume overlay loop and in the click loop's id comparison.
            _menuItems[22].Visibility = ViewStates.Gone;  // not active yet.

            _menuItems[23] = FindViewById<ModeMenuItem>(Resource.Id.epLASERHelp);
            _menuItems[23].Mode = BravodexModes.Help;
            _menuItems[23].Title = GetString(Resource.String.laserhelp);
            _menuItems[23].Icon = Resource.Drawable.menu_laserhelp;
            _menuItems[23].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[23].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[23].LayoutParameters = p;

            _menuItems[24] = FindViewById<ModeMenuItem>(Resource.Id.epOldStyleShowLevel);
            // Tile 24 gets the same mode, title and icon as tile 21. It is hidden a few lines
            // below, so only tile 21 shows the converter.
            _menuItems[24].Mode = BravodexModes.GenericConverter;
            _menuItems[24].Title = GetString(Resource.String.converter);
            _menuItems[24].Icon = Resource.Drawable.menu_converter;
            _menuItems[24].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[24].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[24].LayoutParameters = p;

            _menuItems[25] = FindViewById<ModeMenuItem>(Resource.Id.epOldStyleMeasuringObject);
            _menuItems[25].Mode = BravodexModes.Standard;
            _menuItems[25].Title = GetString(Resource.String.measuringplumbbalance_vert);
            _menuItems[25].Icon = Resource.Drawable.modeicon_plumbbalance;
            _menuItems[25].SetOnClickListener(this);

            // make sure it's square!
            p = (_menuItems[25].LayoutParameters as LinearLayout.LayoutParams);
            p.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[25].LayoutParameters = p;

            _menuItems[26] = FindViewById<ModeMenuItem>(Resource.Id.epOldStyleMeasurePlumbBalanceVert);
            // Tiles 26 and 27 are only looked up and hidden. They keep whatever mode the view
            // starts with and get no click listener.
            _menuItems[26].Visibility = ViewStates.Gone;

            _menuItems[27] = FindViewById<ModeMenuItem>(Resource.Id.epOldStyleMeasurePlumbBalanceHori);
            _menuItems[27].Visibility = ViewStates.Gone;
            // old style menu items

            _menuItems[12].Visibility = ViewStates.Gone;     // count lines
            // These hides happen before OnResume runs PrepExampleImages, so these tiles get no
            // picture list. OnResume hides tiles 12 and 20 again on every resume.
            _menuItems[20].Visibility = ViewStates.Gone;     // calculator
            _menuItems[5].Visibility = ViewStates.Gone;      // measure step
            _menuItems[24].Visibility = ViewStates.Gone;     // old style menu item

            cvDistance = FindViewById<CardView>(Resource.Id.epmcw_Distance);
            cvAngle = FindViewById<CardView>(Resource.Id.epmcw_Angle);
            cvLevel = FindViewById<CardView>(Resource.Id.epmcw_Level);
            cvGradient = FindViewById<CardView>(Resource.Id.epmcw_Gradient);
            cv2D = FindViewById<CardView>(Resource.Id.epmcw_2D);
            cv3D = FindViewById<CardView>(Resource.Id.epmcw_3D);

            mTV_Expand_Distance = FindViewById<TextView>(Resource.Id.tut_mcw_distance_expand_v3);
            mLL_Content_Distance = FindViewById<LinearLayout>(Resource.Id.ll_tut_mcw_distance);
            // Each card click flips its own state. Opening one card makes ChangeExpand collapse
            // all the others first.
            cvDistance.Click += (s, e) => 
            {
                ChangeExpand(0, !mExpanded_Distance);
            };

            mTV_Expand_Angle = FindViewById<TextView>(Resource.Id.tut_mcw_angle_expand_v3);
            mLL_Content_Angle = FindViewById<LinearLayout>(Resource.Id.ll_tut_mcw_angle);
            cvAngle.Click += (s, e) =>
            {
                ChangeExpand(1, !mExpanded_Angle);
            };

            mTV_Expand_Level = FindViewById<TextView>(Resource.Id.tut_mcw_level_expand_v3);
            mLL_Content_Level = FindViewById<LinearLayout>(Resource.Id.ll_tut_mcw_level);
            cvLevel.Click += (s, e) =>
            {
                ChangeExpand(2, !mExpanded_Level);
            };

            mTV_Expand_Gradient = FindViewById<TextView>(Resource.Id.tut_mcw_gradient_expand_v3);
            mLL_Content_Gradient = FindViewById<LinearLayout>(Resource.Id.ll_tut_mcw_gradient);
            cvGradient.Click += (s, e) =>
            {
                ChangeExpand(3, !mExpanded_Gradient);
            };

            mTV_Expand_2D = FindViewById<TextView>(Resource.Id.tut_mcw_2d_expand_v3);
            mLL_Content_2D = FindViewById<LinearLayout>(Resource.Id.ll_tut_mcw_2d);
            cv2D.Click += (s, e) =>
            {
                ChangeExpand(4, !mExpanded_2D);
            };

            mTV_Expand_3D = FindViewById<TextView>(Resource.Id.tut_mcw_3d_expand_v3);
            mLL_Content_3D = FindViewById<LinearLayout>(Resource.Id.ll_tut_mcw_3d);
            cv3D.Click += (s, e) =>
            {
                ChangeExpand(5, !mExpanded_3D);
            };

            // The first info label of the tutorial menu is always hidden.
            FindViewById<TextView>(Resource.Id.tut_menu_info_label1).Visibility = ViewStates.Gone;

            // give arrows an arrowup and arrowdown event
            vArrowUp = FindViewById<View>(Resource.Id.epMenuArrowUp);
            // The same listener instance handles both arrows. OnClick scrolls by about one tile,
            // and OnLongClick jumps to the top or bottom.
            vArrowUp.SetOnClickListener(this);
            vArrowUp.SetOnLongClickListener(this);
            vArrowDown = FindViewById<View>(Resource.Id.epMenuArrowDown);
            vArrowDown.SetOnClickListener(this);
            vArrowDown.SetOnLongClickListener(this);

            TextView tvLabelHuge = FindViewById<TextView>(Resource.Id.tut_menu_label_huge);
            // Typefaces come preloaded from GlobalItems. This relies on them being set before this
            // activity is created, just like GlobalItems.S.
            tvLabelHuge.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            TextView tvLabelDetail = FindViewById<TextView>(Resource.Id.tut_menu_label_detail);
            tvLabelDetail.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);

            Button bGotIt = FindViewById<Button>(Resource.Id.bGotIt);
            // Got It simply finishes the activity. OnPause then stores the card state.
            bGotIt.Click += _bGotIt_Click;
            bGotIt.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);

            Button bHelpTips = FindViewById<Button>(Resource.Id.bTutHelp);
            // Help Tips opens the link held in the tut_tips_url string resource with an
            // ACTION_VIEW intent.
            bHelpTips.Click += _bHelpTips_Click;
            bHelpTips.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Sets card `item` (0 Distance, 1 Angle, 2 Level, 3 Gradient, 4 2D, 5 3D) to `state`. When
        /// `state` is true, every open card is collapsed first, so at most one stays open. Example:
        /// with Angle open, ChangeExpand(3, true) closes Angle and opens Gradient. When `state` is
        /// false, only that card is closed. An item outside 0 to 5 only performs the collapse step,
        /// if state is true.
        /// </summary>
        private void ChangeExpand(int item, bool state)
        {
            // A new 500 ms fade is built on each call and targeted at the chosen card's content
            // layout only. The collapse step below runs before BeginDelayedTransition, so the
            // other cards change without this fade.
            Transition transition = new Fade();
            transition.SetDuration(500);

            // Opening a card that is already open collapses it here and then reopens it in the
            // switch, so the result is unchanged.
            if (state)
            {
                if(mExpanded_Distance)
                {
                    mLL_Content_Distance.Visibility = ViewStates.Gone;
                    mTV_Expand_Distance.Text = "+";
                    mExpanded_Distance = false;
                }

                if(mExpanded_Angle)
                {
                    mLL_Content_Angle.Visibility = ViewStates.Gone;
                    mTV_Expand_Angle.Text = "+";
                    mExpanded_Angle = false;
                }

                if (mExpanded_Level)
                {
                    mLL_Content_Level.Visibility = ViewStates.Gone;
                    mTV_Expand_Level.Text = "+";
                    mExpanded_Level = false;
                }

                if(mExpanded_Gradient)
                {
                    mLL_Content_Gradient.Visibility = ViewStates.Gone;
                    mTV_Expand_Gradient.Text = "+";
                    mExpanded_Gradient = false;
                }

                if (mExpanded_2D)
                {
                    mLL_Content_2D.Visibility = ViewStates.Gone;
                    mTV_Expand_2D.Text = "+";
                    mExpanded_2D = false;
                }

                if (mExpanded_3D)
                {
                    mLL_Content_3D.Visibility = ViewStates.Gone;
                    mTV_Expand_3D.Text = "+";
                    mExpanded_3D = false;
                }
            }

            switch (item)
            {
                case 0:
                    // The flag is stored before the visibility change so it always matches what is
                    // shown, including when OnPause copies it to the settings.
                    mExpanded_Distance = state;
                    transition.AddTarget(mLL_Content_Distance.Id);
                    // BeginDelayedTransition on the card animates the visibility change made right
                    // after it, on the next frame.
                    TransitionManager.BeginDelayedTransition((ViewGroup)cvDistance, transition);
                    if (mExpanded_Distance)
                    {
                        mLL_Content_Distance.Visibility = ViewStates.Visible;
                        mTV_Expand_Distance.Text = "-";
                        // Asks the scroll view to bring the card that was just opened into view,
                        // so its expanded content is not left off screen.
                        _scrollView.RequestChildFocus(cvDistance, cvDistance);
                    }
                    else
                    {
                        mLL_Content_Distance.Visibility = ViewStates.Gone;
                        mTV_Expand_Distance.Text = "+";
                    }
                    break;
                case 1:
                    mExpanded_Angle = state;
                    transition.AddTarget(mLL_Content_Angle.Id);
                    TransitionManager.BeginDelayedTransition((ViewGroup)cvAngle, transition);
                    if (mExpanded_Angle)
                    {
                        mLL_Content_Angle.Visibility = ViewStates.Visible;
                        mTV_Expand_Angle.Text = "-";
                        _scrollView.RequestChildFocus(cvAngle, cvAngle);
                    }
                    else
                    {
                        mLL_Content_Angle.Visibility = ViewStates.Gone;
                        mTV_Expand_Angle.Text = "+";
                    }
                    break;
                case 2:
                    mExpanded_Level = state;
                    transition.AddTarget(mLL_Content_Level.Id);
                    TransitionManager.BeginDelayedTransition((ViewGroup)cvLevel, transition);
                    if (mExpanded_Level)
                    {
                        mLL_Content_Level.Visibility = ViewStates.Visible;
                        mTV_Expand_Level.Text = "-";
                        _scrollView.RequestChildFocus(cvLevel, cvLevel);
                    }
                    else
                    {
                        mLL_Content_Level.Visibility = ViewStates.Gone;
                        mTV_Expand_Level.Text = "+";
                    }
                    break;
                case 3:
                    mExpanded_Gradient = state;
                    transition.AddTarget(mLL_Content_Gradient.Id);
                    TransitionManager.BeginDelayedTransition((ViewGroup)cvGradient, transition);
                    if (mExpanded_Gradient)
                    {
                        mLL_Content_Gradient.Visibility = ViewStates.Visible;
                        mTV_Expand_Gradient.Text = "-";
                        _scrollView.RequestChildFocus(cvGradient, cvGradient);
                    }
                    else
                    {
                        mLL_Content_Gradient.Visibility = ViewStates.Gone;
                        mTV_Expand_Gradient.Text = "+";
                    }
                    break;
                case 4:
                    mExpanded_2D = state;
                    transition.AddTarget(mLL_Content_2D.Id);
                    TransitionManager.BeginDelayedTransition((ViewGroup)cv2D, transition);
                    if (mExpanded_2D)
                    {
                        mLL_Content_2D.Visibility = ViewStates.Visible;
                        mTV_Expand_2D.Text = "-";
                        _scrollView.RequestChildFocus(cv2D, cv2D);
                    }
                    else
                    {
                        mLL_Content_2D.Visibility = ViewStates.Gone;
                        mTV_Expand_2D.Text = "+";
                    }
                    break;
                case 5:
                    mExpanded_3D = state;
                    transition.AddTarget(mLL_Content_3D.Id);
                    TransitionManager.BeginDelayedTransition((ViewGroup)cv3D, transition);
                    if (mExpanded_3D)
                    {
                        mLL_Content_3D.Visibility = ViewStates.Visible;
                        mTV_Expand_3D.Text = "-";
                        _scrollView.RequestChildFocus(cv3D, cv3D);
                    }
                    else
                    {
                        mLL_Content_3D.Visibility = ViewStates.Gone;
                        mTV_Expand_3D.Text = "+";
                    }
                    break;
            }
        }

        protected override void OnResume()
        {
            // Runs the base resume even when OnCreate returned early. The guard below then skips
            // everything that needs the views.
            base.OnResume();

            if (!flagCreated)
            {
                return;
            }

            _logoBanner.RunAnimation(true);

            // Called before the settings flags are read by the loop that sets overlays.
            GlobalItems.CheckValidMeasureUsing();

            // Restores the saved card state in order 0 to 5. Opening a card collapses the others,
            // so if several flags are true the last one wins. Example: flags [true, false, true,
            // false, false, false] open Distance and then Level, which closes Distance.
            for (int i =0; i < 6; i++)
            {
                ChangeExpand(i, GlobalItems.S.FlagsMenuExpand[i]);
            }

            // The Help tile is made visible on every resume, and tiles 12 and 20 are hidden again.
            // This happens before PrepExampleImages checks visibility.
            _menuItems[23].Visibility = ViewStates.Visible;

            _menuItems[12].Visibility = ViewStates.Gone;    // count lines
            _menuItems[20].Visibility = ViewStates.Gone;    // calculator

            // Sets each tile's overlay. A tile whose AllowPhone() is true gets its Bravodex icon
            // hidden. In object-only mode, every tile except the object-measuring one gets an
            // overlay, whatever AllowPhone() returns. Otherwise, only tiles whose AllowPhone() is
            // false are changed: the overlay is removed when BLE is in use and added when it is
            // not.
            foreach (ModeMenuItem item in _menuItems)
            {
                bool flagNotAllowPhone = false;
                if (item.AllowPhone())
                {
                    flagNotAllowPhone = true;
                    item.SetBravodexIconHidden(true);
                }

                if (GlobalItems.S.FlagObjectOnly)
                {
                   // The object-measuring tile is neither enabled nor disabled here, so it keeps
                   // its overlay state as it was.
                   if (item.Mode != BravodexModes.StandandDistanceObject)
                    {
                        item.EnableOverlay();
                    }
                }
                else
                {
                    // Tiles whose AllowPhone() returned true keep their current overlay state in
                    // this branch.
                    if(!flagNotAllowPhone)
                    {
                        if (GlobalItems.S.FlagUseBLE == true)
                        {
                            item.DisableOverlay();
                        }
                        else
                        {
                            item.EnableOverlay();
                        }
                    }
                }
            }

            // A fresh array on each resume, the same length as the tiles. This drops the counters
            // and drawables from any earlier visit.
            _pictograms = new Pictograms[_menuItems.Length];

            // PrepExampleImages must run before SwitchExampleImages, which reads every slot of
            // _pictograms.
            PrepExampleImages();

            // Called once right away so pictures appear without waiting for the first tick. No
            // drawable is prepared yet, so this call sets each tile's first picture from its
            // resource id and starts the background preload.
            SwitchExampleImages();

            timerImageFade = new System.Timers.Timer();
            // Switches pictures every 4000 ms. A new timer is created on each resume; the one from
            // the previous visit was disposed in OnPause.
            timerImageFade.Interval = 4000;
            timerImageFade.Elapsed += (s, e) =>
            {
                SwitchExampleImages();
            };
            timerImageFade.Start();

            // GlobalItems.TutMon is cleared on every resume.
            GlobalItems.TutMon.Clear();

            // Saves the settings after this resume's reads.
            GlobalItems.S.Save();
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Skips cleanup when OnCreate returned early and no timer or pictures exist.
            if (!flagCreated)
            {
                return;
            }

            // Stops the picture cycling and drops preloaded drawables while the activity is not
            // visible. If OnLowMemory already set the timer to null, Stop throws, the empty catch
            // swallows it, and the drawable loop is skipped.
            try
            {
                timerImageFade.Stop();
                timerImageFade.Dispose();
                timerImageFade = null;

                foreach (Pictograms image in _pictograms)
                {
                    image.PreppedDrawable = null;
                }

            }
            catch (System.Exception findFileError)
            {
            }
            // save state
            try
            {
                // Copies each card's flag into the settings at the index OnResume reads, so the
                // same card is open next time. Only the in-memory settings change here; OnResume's
                // Save call writes them.
                GlobalItems.S.FlagsMenuExpand[0] = mExpanded_Distance;
                GlobalItems.S.FlagsMenuExpand[1] = mExpanded_Angle;
                GlobalItems.S.FlagsMenuExpand[2] = mExpanded_Level;
                GlobalItems.S.FlagsMenuExpand[3] = mExpanded_Gradient;
                GlobalItems.S.FlagsMenuExpand[4] = mExpanded_2D;
                GlobalItems.S.FlagsMenuExpand[5] = mExpanded_3D;
            }
            catch (Exception e)
            {
            }
        }

        public override void OnLowMemory()
        {
            // Uses the same release as OnPause, but does not touch the card flags. The timer stays
            // null until the next OnResume creates one.
            base.OnLowMemory();

            try
            {
                timerImageFade.Stop();
                timerImageFade.Dispose();
                timerImageFade = null;

                foreach (Pictograms image in _pictograms)
                {
                    image.PreppedDrawable = null;
                }
            }
            catch (Exception memError)
            {
            }
        }



        /// <summary>
        /// Advances every tile's picture by one step. On the UI thread, a tile shows the drawable
        /// preloaded on the last tick (via Image2) or, if there is none, the resource id at its
        /// counter (via Image). Then its counter moves on and wraps to 0. Afterwards, the prepared
        /// drawables are cleared and a new thread loads the drawable for each tile's new counter
        /// value for the next tick.
        /// </summary>
        private void SwitchExampleImages()
        {
            // The count is read once, so both the UI block and the loader thread loop over the
            // same number of tiles.
            int iMenuItemsCount = _menuItems.Length;

            // From the timer's pool thread, this block is posted to the UI thread. On the first
            // call from OnResume, which already runs on the UI thread, it runs at once.
            RunOnUiThread(() => 
            {
                try
                {
                    for (int i = 0; i < iMenuItemsCount; i++)
                    {
                        Pictograms pi = _pictograms[i];
                        if (pi.PreppedDrawable != null)
                        {
                            // A tile with a single picture is drawn only once; FlagHasBeenDrawn
                            // stops it being set again on later ticks. Tiles with two or more
                            // pictures are updated on every tick.
                            if(pi.ImageResourceIds.Count > 1 || !pi.FlagHasBeenDrawn)
                            {
                                _menuItems[i].Image2 = pi.PreppedDrawable;
                                pi.FlagHasBeenDrawn = true;
                            }
                        }
                        else
                        {
                            if (pi.ImageResourceIds.Count > 0)
                            {
                                if(pi.ImageResourceIds.Count > 1 || !pi.FlagHasBeenDrawn)
                                {
                                    _menuItems[i].Image = pi.ImageResourceIds[pi.ImageCtr];
                                    pi.FlagHasBeenDrawn = true;
                                }
                            }
                        }

						// Example with four pictures (Distance4Point): the counter goes 0, 1, 2, 3
						// and wraps back to 0. The drawable loaded afterwards is the one at the
						// new counter, so each tick shows the picture chosen on the tick before.
						pi.ImageCtr++;

						if (pi.ImageCtr >= pi.ImageResourceIds.Count)
						{
							pi.ImageCtr = 0;
						}
                    }
                }
                catch (Java.Lang.OutOfMemoryError oomError)
                {
                    // Out of memory stops the timer so no more drawables are loaded until the next
                    // resume. The error is still reported through BravodexAnalytics.
                    timerImageFade.Stop();
                    BravodexAnalytics.HandleException("TutMenuActivity", "SwitchExampleImages", oomError);
                }
                catch (Exception swiError)
                {
                    // Any other error is reported, and the timer keeps running, so the next tick
                    // tries again.
                    BravodexAnalytics.HandleException("TutMenuActivity", "SwitchExampleImages", swiError);
                }

            });

            // Drops the drawables that were just shown so the loader thread can fill in new ones.
            foreach (Pictograms image in _pictograms)
            {
                image.PreppedDrawable = null;
            }

            // Drawables are loaded off the UI thread with a new thread started on each tick. The
            // loaded drawable is stored in the tile's Pictograms, where the next UI block picks it
            // up.
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate 
            {
                try 
                {
                    for (int i = 0; i < iMenuItemsCount; i++)
                    {
                        Pictograms pi = _pictograms[i];
                        // Tiles with an empty picture list get no drawable. On the next tick they
                        // go down the resource-id branch.
                        if (pi.ImageResourceIds.Count > 0)
                        {
                            // Loads the picture at the counter that the UI block has already
                            // advanced, so it is the one to show next.
                            pi.PreppedDrawable = GetDrawable(pi.ImageResourceIds[pi.ImageCtr]);
                        }
                    }
                }                    
                catch (Exception iaeError)
                {
                    // Loader errors are reported under their own label, separate from the UI
                    // block's label.
                    BravodexAnalytics.HandleException("TutMenuActivity", "prepDrawablesThread", iaeError);
                }
            })).Start();
        }

        /// <summary>
        /// Gives every tile index a new Pictograms instance, so SwitchExampleImages can index any
        /// slot. Only tiles visible at call time get a picture list, chosen by their mode; a mode
        /// not listed gets the small Bravodex icon as its single picture. The counter starts at 0
        /// so cycling begins with the first picture.
        /// </summary>
        private void PrepExampleImages()
        {
            for (int i = 0; i < _menuItems.Length; i++)
            {
                _pictograms[i] = new Pictograms();
                // Visibility is checked after OnCreate's and OnResume's hides, so tiles 5, 12, 20,
                // 22, 24, 26 and 27 get no picture list.
                if(_menuItems[i].Visibility == ViewStates.Visible)
                {
                    _pictograms[i].ImageResourceIds = new System.Collections.Generic.List<int>();
                    switch (_menuItems[i].Mode)
                    {
                        case BravodexModes.StandandDistanceObject:
                            // Pictures cycle in the order they are added. For this mode, each icon
                            // is followed by its example.
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.mode_icon_2points);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_object);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.mode_icon_4points);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_distance4);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.mode_icon_manual);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_box);
                            break;

                        case BravodexModes.Distance4Point:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.mode_icon_distance4points);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_distance4points);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.mode_icon_selectline);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_selectline);
                            break;

                        case BravodexModes.BoxMeasurement:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_box_1);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_box_2);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_box_3);
                            break;

                        case BravodexModes.MeasureWall:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_wall);
                            break;

                        case BravodexModes.HeightMeasurement:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_ceiling);
                            break;

                        case BravodexModes.AngleTool:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.mode_icon_angle);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_angle);
                            break;

                        case BravodexModes.MeasureCuttingMiter:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.mode_icon_cuttingmiter);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_cuttingmiter);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_cuttingmiter_select);
                            break;

                        case BravodexModes.ShowGradient:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_gradient);
                            break;

                        case BravodexModes.ShowLevel:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_level);
                            break;

                        case BravodexModes.StandardDistance:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_classic);
                            break;

                        case BravodexModes.MeasureToSquare:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_tosquare);
                            break;

                        case BravodexModes.FalseCeilingHeight:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_falseceilheight);
                            break;

                        case BravodexModes.MeasureStep:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_stepheight);
                            break;

                        case BravodexModes.CountLines:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_countlines);
                            break;

                        case BravodexModes.Tripod:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_tripodheadturn);
                            break;

                        case BravodexModes.Miter:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_miter);
                            break;

                        case BravodexModes.CopyToDxF:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.mode_icon_copytodxf);
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_copytodxf);
                            break;

                        case BravodexModes.CalibrationStandard:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_calibratesetup);
                            break;

                        case BravodexModes.CalibrateManual_Classic:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_calibrate2pclassic);
                            break;

                        case BravodexModes.Calculator:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_calculator);
                            break;
                        case BravodexModes.GenericConverter:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_converter);
                            break;

                        case BravodexModes.CeilingSurvey:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_ceilingsurvey);
                            break;

                        case BravodexModes.Standard:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_plumbbalance);
                            break;

                        case BravodexModes.RotaryLaser:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.pictogram_scan);
                            break;

                        case BravodexModes.Help:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.ex_measure_rangefindlaserhelp);
                            break;

                        default:
                            _pictograms[i].ImageResourceIds.Add(Resource.Drawable.bravodex_icon_small);
                            break;
                    }
                    _pictograms[i].ImageCtr = 0;
                }
            }
        }

        //onclick()\
        public void OnClick(View v)
        {
            // The arrows scroll by 0.6 of the screen width plus 20 dp, a little more than one
            // 0.55-wide tile. Example: WidthDP 400 gives 260 dp, which is then converted to
            // pixels; up uses the negative value.
            if (v.Id == vArrowUp.Id)
            {
                _scrollView.SmoothScrollBy(0, -1 * UtilityClass.ConvertDpToPixels((GlobalItems.WidthDP * 0.6f)+20, Resources.DisplayMetrics.Density));
            }
            else if (v.Id == vArrowDown.Id)
            {
                _scrollView.SmoothScrollBy(0, UtilityClass.ConvertDpToPixels((GlobalItems.WidthDP * 0.6f) + 20, Resources.DisplayMetrics.Density));
            }

            // A tile click is matched by view id, and the tile's ClickModeItem(true) returns a
            // status that picks the follow-up here. A positive status does nothing further. -1
            // shows the object-only dialog, -2 opens a configuration link, and -3 asks the user to
            // connect a device. A status of 0 has no branch, so the loop simply goes on.
            foreach(ModeMenuItem m in _menuItems)
            {
                if (v.Id == m.Id)
                {
                    int status = m.ClickModeItem(true);
                    if (status > 0)
                    {
                        // mode require BravodexOne
                        break;
                    }
                    else if (status == -1)
                    {
                        ShowTutObjectOnlyDialog();
                        break;
                    }
                    else if (status == -2)
                    {
                        // Before the link opens, the next ad date is pushed seven days from now
                        // and saved.
                        GlobalItems.S.ShowAdBravodexOneAfterDate = DateTime.Now.AddDays(7);
                        GlobalItems.S.Save();
                        string message = GetString(Resource.String.bravodex_config_url_jump_messager);
                        // Builds the link by appending a mode-specific string resource to the base
                        // message. For modes without a case, the base string is parsed alone.
                        switch (m.Mode)
                        {
                            case BravodexModes.RotaryLaser:
                                message += GetString(Resource.String.mode_cfg_jump_text_rotary);
                                break;
                            case BravodexModes.HeightMeasurement:
                                message += GetString(Resource.String.mode_cfg_jump_text_height);
                                break;
                            case BravodexModes.MeasureToSquare:
                                message += GetString(Resource.String.mode_cfg_jump_text_tosquare);
                                break;
                            case BravodexModes.Tripod:
                                message += GetString(Resource.String.mode_cfg_jump_text_Tripod);
                                break;
                            case BravodexModes.MeasureWall:
                                message += GetString(Resource.String.mode_cfg_jump_text_measurewall);
                                break;
                            case BravodexModes.MeasureStep:
                                message += GetString(Resource.String.mode_cfg_jump_text_stepheight);
                                break;
                            case BravodexModes.CeilingSurvey:
                                message += GetString(Resource.String.mode_cfg_jump_text_ceilingsurvey);
                                break;
                            case BravodexModes.GenericConverter:
                                message += GetString(Resource.String.mode_cfg_jump_text_converter);
                                break;
                            case BravodexModes.CalibrationStandard:
                                message += GetString(Resource.String.mode_cfg_jump_text_Tripod);
                                break;
                            case BravodexModes.ShowGradient:
                                message += GetString(Resource.String.mode_cfg_jump_text_gradientmeasure);
                                break;
                            case BravodexModes.FalseCeilingHeight:
                                message += GetString(Resource.String.mode_cfg_jump_text_falseceiling);
                                break;
                            case BravodexModes.ShowLevel:
                                message += GetString(Resource.String.mode_cfg_jump_text_level);
                                break;
                            case BravodexModes.StandardDistance:
                                message += GetString(Resource.String.mode_cfg_jump_text_classic);
                                break;
                            case BravodexModes.CalibrateManual_Classic:
                                message += GetString(Resource.String.mode_cfg_jump_text_calibrate2pclassic);
                                break;
                            case BravodexModes.Standard:
                                message += GetString(Resource.String.mode_cfg_jump_text_plumbbalance);
                                break;
                            case BravodexModes.Help:
                                message += GetString(Resource.String.mode_cfg_jump_text_laserhelp);
                                break;
                            case BravodexModes.Miter:
                                message += GetString(Resource.String.mode_cfg_jump_text_lasermiter);
                                break;
                            case BravodexModes.CopyToDxF:
                                message += GetString(Resource.String.mode_cfg_jump_text_exportdxf);
                                break;
                            default:
                                break;
                        }
                        // The final string is parsed as a URI and handed to ACTION_VIEW, so the
                        // system picks an app to open it.
                        Android.Net.Uri uri = Android.Net.Uri.Parse(message);
                        Intent intent = new Intent(Intent.ActionView, uri);
                        StartActivity(intent);
                        break;
                    }
                    else if (status == -3)
                    {
                        // The -3 dialog: No does nothing beyond closing it, and the positive
                        // button opens the measuring-device setup activity through
                        // OnSelectBravodexYes.
                        AndroidX.AppCompat.App.AlertDialog.Builder ad = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                        ad.SetTitle(Resource.String.need_bravodex);
                        ad.SetMessage(Resource.String.need_bravodex_type_msg);
                        ad.SetNegativeButton(Resource.String.no, OnSelectBravodexNo);
                        ad.SetPositiveButton(Resource.String.receiver_how_connect, OnSelectBravodexYes);
                        ad.Create().Show();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Long-press on an arrow jumps straight to the top or bottom of the scroll view.
        /// </summary>
        public bool OnLongClick(View v)
        {
            if (v.Id == vArrowUp.Id)
            {
                _scrollView.FullScroll(FocusSearchDirection.Up);
            }
            else if (v.Id == vArrowDown.Id)
            {
                _scrollView.FullScroll(FocusSearchDirection.Down);
            }

            // Returning true consumes the long click, so Android does not also deliver a normal
            // click that would scroll a second time.
            return true;
        }

        private void _bHelpTips_Click(object sender, EventArgs e)
        {
            // Opens the tips link from string resources in whatever app handles ACTION_VIEW for
            // it.
            Android.Net.Uri uri = Android.Net.Uri.Parse(GetString(Resource.String.tut_tips_url));
            Intent intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void _bGotIt_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Shown when a tile returns -1. It cannot be cancelled by back or an outside tap, so only
        /// OK, which does nothing else, closes it.
        /// </summary>
        private void ShowTutObjectOnlyDialog()
        {
            AndroidX.AppCompat.App.AlertDialog.Builder messageBox = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            messageBox.SetTitle(Resource.String.tut_object_only_item);
            messageBox.SetMessage(Resource.String.tut_object_only);
            messageBox.SetPositiveButton(Resource.String.ok, delegate { });
            messageBox.SetCancelable(false);
            messageBox.Create().Show();
            return;
        }

        /// <summary>
        /// Negative-button handler for the device dialog. The dialog closes itself, so nothing else
        /// is needed.
        /// </summary>
        public void OnSelectBravodexNo(object sender, DialogClickEventArgs e)
        {
            return;
        }

        public void OnSelectBravodexYes(object sender, DialogClickEventArgs e)
        {
            // Records the tutorial menu as the return target in GlobalItems before the
            // measuring-device activity starts.
            GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.TutMenu;
            StartActivity(typeof(ActivityMeasureUsing));
        }
    }
}
