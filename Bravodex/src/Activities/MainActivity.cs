/*
 * Drives the launcher screen that lists measurement modes as tappable tiles, grouped into six
 * collapsible cards, and runs the prompts shown when the user returns to it. OnCreate wires 28
 * tile slots, the cards and the scroll arrows, but only when GlobalItems.S exists; otherwise it
 * hands off to UtilityClass.StartupPrep and leaves flagCreated false, which makes OnStart,
 * OnResume and OnPause skip their work. OnResume either forwards to the screen named by
 * GlobalItems.eSavedMeasurementReturnTo, or rebuilds card state, tile overlays, cycling example
 * pictures and at most one prompt. OnPause writes scroll position and card state back into shared
 * settings and releases the timer and preloaded pictures. ExpectLosingFocus lets deliberate
 * launches of other screens lose window focus without stopping GlobalItems.mBLE.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Views;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using Android.Views;
using Android.Widget;
using Timer = System.Timers.Timer;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using AndroidX.CardView.Widget;
using AndroidX.Transitions;
using Android.Net;
using static Bravodex.Classes.GlobalItems;
using BravaFen;
using System.Threading.Tasks;
using Android.Graphics;
using Debug = System.Diagnostics.Debug;
using Android.Graphics.Drawables;

namespace Bravodex.Activities
{
    /// <summary>
    /// Launcher entry point, locked to portrait. The activity is its own click, long-click and
    /// animator listener, so OnClick and OnLongClick must tell the arrows and every tile apart by
    /// view Id, and OnAnimationEnd serves whichever view AnimateView animated last.
    /// </summary>
    [Activity(Label = "MainActivity", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, View.IOnClickListener, View.IOnLongClickListener, Android.Animation.Animator.IAnimatorListener
    {
        #region Variables
        /// <summary>
        /// Header bar; its right button opens settings, and RunAnimation(true) is played on each
        /// resume that is not a first launch.
        /// </summary>
        private LogoBannerView _logoBanner;
        /// <summary>
        /// Tiles are indexed by fixed slot. OnResume toggles slots 12, 20 and 23, RequestFreeTrial
        /// clears the overlay of slot 25, and mPictograms uses the same index, so reordering slots
        /// changes those behaviours.
        /// </summary>
        private ModeMenuItem[] _menuItems;
        /// <summary>
        /// Outer scroll container. Its ScrollY is saved to GlobalItems.MainScrollY in OnPause and
        /// restored on resume, and ChangeExpand asks it to bring a newly opened card into view.
        /// </summary>
        private ScrollView _scrollView;
        
        /// <summary>
        /// Scroll buttons. A tap scrolls about one tile height, and a long press jumps to the top
        /// or bottom; see OnClick and OnLongClick.
        /// </summary>
        private View vArrowUp;
        private View vArrowDown;

        // Expandable content
        private CardView cvDistance;
        /// <summary>
        /// Together with cvDistance above, the cards and their content layouts are addressed by
        /// ChangeExpand index: 0 Distance, 1 Angle, 2 Level, 3 Gradient, 4 2D, 5 3D.
        /// </summary>
        private CardView cvAngle;
        private CardView cvLevel;
        private CardView cvGradient;
        private CardView cv2D;
        private CardView cv3D;
        /// <summary>
        /// The 2D, 3D, Gradient and Level rows are recoloured in OnResume according to FlagUseBLE;
        /// the Distance and Angle rows are only looked up.
        /// </summary>
        private RelativeLayout rlModes2D;
        private RelativeLayout rlModes3D;
        private RelativeLayout rlModesDistance;
        private RelativeLayout rlModesGradient;
        private RelativeLayout rlModesAngle;
        private RelativeLayout rlModesLevel;
        /// <summary>
        /// Expander labels read "-" while their group is open and "+" while it is closed.
        /// </summary>
        private TextView mTV_Expand_Distance;
        private TextView mTV_Expand_Angle;
        private TextView mTV_Expand_Level;
        private TextView mTV_Expand_Gradient;
        private TextView mTV_Expand_2D;
        private TextView mTV_Expand_3D;
        /// <summary>
        /// Each expanded flag mirrors whether its content layout is visible. ChangeExpand keeps
        /// them in step, and OnPause copies them into S.FlagsMenuExpand in the same 0 to 5 order.
        /// </summary>
        private bool mExpanded_Distance = false;
        private LinearLayout mLL_Content_Distance;
        private bool mExpanded_Angle = false;
        private LinearLayout mLL_Content_Angle;
        private bool mExpanded_Level = false;
        private LinearLayout mLL_Content_Level;
        private bool mExpanded_Gradient = false;
        private LinearLayout mLL_Content_Gradient;
        private bool mExpanded_2D = false;
        private LinearLayout mLL_Content_2D;
        private bool mExpanded_3D = false;
        private LinearLayout mLL_Content_3D;

        // Example image fade timer
        Timer timerImageFade;

        /// <summary>
        /// One Pictograms per tile slot, at the same index as _menuItems. It is rebuilt on every
        /// resume that is not a first launch and holds the image list, the cycle counter and any
        /// preloaded drawable.
        /// </summary>
        Classes.Pictograms[] mPictograms;

        /// <summary>
        /// Set only at the end of a complete OnCreate. It stays false when OnCreate returned early
        /// to StartupPrep, and OnStart, OnResume and OnPause check it before touching views.
        /// </summary>
        bool flagCreated = false;
        #endregion

        #region OnCreate Event
        /// <summary>
        /// Builds the screen once per activity instance. The bundle is only passed to the base
        /// class; all other state comes from GlobalItems.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            // None of the code below can run without the shared settings object, so startup
            // preparation takes over and this instance stays half-built with flagCreated false.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            // Display-dependent sizes are prepared from this activity's metrics before any tile
            // sizing below, which reads GlobalItems.WidthDP.
            if(GlobalItems.FlagPrepStandardSizes)
            {
                UtilityClass.PrepStandardSizes(Resources.DisplayMetrics);
            }

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.activity_main);

            // Setup LogoBanner
            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBannerView);
            // The right banner button opens the settings screen, and the left button is removed so
            // the main screen shows none.
            _logoBanner.LogoBannerButtonRight += delegate
            {
                StartActivity(typeof(ActivitySettingsMain));
            };
            _logoBanner.ClearButtonLeft();

            _scrollView = FindViewById<ScrollView>(Resource.Id.svMain);

            // Prepare ModeMenuItems
            _menuItems = new ModeMenuItem[28];

            // MODES

            _menuItems[0] = FindViewById<ModeMenuItem>(Resource.Id.itemDist);
            // Every configured tile gets the same setup: a mode, a title, an icon, this activity
            // as click listener, and a height of 55% of GlobalItems.WidthDP converted to pixels.
            // For a width of 360 dp the height is 198 dp, about 594 px at density 3.
            _menuItems[0].Mode = BravodexModes.Distance;
            _menuItems[0].Title = GetString(Resource.String.itemDist);
            _menuItems[0].Icon = Resource.Drawable.item_icon_distance;
            _menuItems[0].SetOnClickListener(this);
            LinearLayout.LayoutParams layoutParams = _menuItems[0].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[0].LayoutParameters = layoutParams;

            _menuItems[1] = FindViewById<ModeMenuItem>(Resource.Id.itemWidth);
            _menuItems[1].Mode = BravodexModes.PhoneWidth;
            _menuItems[1].Title = GetString(Resource.String.itemWidth);
            _menuItems[1].Icon = Resource.Drawable.item_icon_width;
            _menuItems[1].SetOnClickListener(this);
            layoutParams = _menuItems[1].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[1].LayoutParameters = layoutParams;

            _menuItems[2] = FindViewById<ModeMenuItem>(Resource.Id.itemAngle);
            _menuItems[2].Mode = BravodexModes.Angle;
            _menuItems[2].Title = GetString(Resource.String.itemAngle);
            _menuItems[2].Icon = Resource.Drawable.item_icon_angle;
            _menuItems[2].SetOnClickListener(this);
            layoutParams = _menuItems[2].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[2].LayoutParameters = layoutParams;

            _menuItems[3] = FindViewById<ModeMenuItem>(Resource.Id.itemFootingLevel);
            _menuItems[3].Mode = BravodexModes.FootingLevel;
            _menuItems[3].Title = GetString(Resource.String.itemFootingLevel);
            _menuItems[3].Icon = Resource.Drawable.item_icon_footinglevel;
            _menuItems[3].SetOnClickListener(this);
            layoutParams = _menuItems[3].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[3].LayoutParameters = layoutParams;

            _menuItems[4] = FindViewById<ModeMenuItem>(Resource.Id.itemGrade);
            _menuItems[4].Mode = BravodexModes.Grade;
            _menuItems[4].Title = GetString(Resource.String.itemGrade);
            _menuItems[4].Icon = Resource.Drawable.item_icon_grade;
            _menuItems[4].SetOnClickListener(this);
            layoutParams = _menuItems[4].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[4].LayoutParameters = layoutParams;

            _menuItems[5] = FindViewById<ModeMenuItem>(Resource.Id.itemShootHeight);
            _menuItems[5].Mode = BravodexModes.ShootHeight;
            _menuItems[5].Title = GetString(Resource.String.itemShootHeight);
            _menuItems[5].Icon = Resource.Drawable.item_icon_shootheight;
            _menuItems[5].SetOnClickListener(this);
            layoutParams = _menuItems[5].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[5].LayoutParameters = layoutParams;
            // ShootHeight starts hidden, and PrepExampleImages fills image lists only for tiles
            // that are visible, so this slot gets none.
            _menuItems[5].Visibility = ViewStates.Gone;

            _menuItems[6] = FindViewById<ModeMenuItem>(Resource.Id.itemDirect);
            _menuItems[6].Mode = BravodexModes.Direct;
            _menuItems[6].Title = GetString(Resource.String.universalTextDirect);
            _menuItems[6].Icon = Resource.Drawable.icon_app_direct;
            _menuItems[6].SetOnClickListener(this);
            layoutParams = _menuItems[6].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[6].LayoutParameters = layoutParams;

            _menuItems[7] = FindViewById<ModeMenuItem>(Resource.Id.itemContinuous);
            _menuItems[7].Mode = BravodexModes.Continuous;
            _menuItems[7].Title = GetString(Resource.String.universalTextContinuous);
            _menuItems[7].Icon = Resource.Drawable.icon_app_continuous;
            _menuItems[7].SetOnClickListener(this);
            layoutParams = _menuItems[7].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[7].LayoutParameters = layoutParams;

            _menuItems[8] = FindViewById<ModeMenuItem>(Resource.Id.itemIndirect_MMO);
            _menuItems[8].Mode = BravodexModes.Indirect;
            _menuItems[8].Title = GetString(Resource.String.universalTextIndirect_MMO);
            _menuItems[8].Icon = Resource.Drawable.item_icon_indirectmmo;
            _menuItems[8].SetOnClickListener(this);
            layoutParams = _menuItems[8].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[8].LayoutParameters = layoutParams;

            _menuItems[9] = FindViewById<ModeMenuItem>(Resource.Id.itemWidth_MMO);
            _menuItems[9].Mode = BravodexModes.Width;
            _menuItems[9].Title = GetString(Resource.String.universalTextWidth_MMO);
            _menuItems[9].Icon = Resource.Drawable.item_icon_widthmmo;
            _menuItems[9].SetOnClickListener(this);
            layoutParams = _menuItems[9].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[9].LayoutParameters = layoutParams;

            _menuItems[10] = FindViewById<ModeMenuItem>(Resource.Id.itemHeight);
            _menuItems[10].Mode = BravodexModes.Height;
            _menuItems[10].Title = GetString(Resource.String.universalTextHeight);
            _menuItems[10].Icon = Resource.Drawable.item_icon_height;
            _menuItems[10].SetOnClickListener(this);
            layoutParams = _menuItems[10].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[10].LayoutParameters = layoutParams;

            _menuItems[11] = FindViewById<ModeMenuItem>(Resource.Id.itemFootingLevel_MMO);
            _menuItems[11].Mode = BravodexModes.Footing;
            _menuItems[11].Title = GetString(Resource.String.universalTextFootingLevel_MMO);
            _menuItems[11].Icon = Resource.Drawable.item_icon_footinglevelmmo;
            _menuItems[11].SetOnClickListener(this);
            layoutParams = _menuItems[11].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[11].LayoutParameters = layoutParams;

            _menuItems[12] = FindViewById<ModeMenuItem>(Resource.Id.itemStaked);
            _menuItems[12].Mode = BravodexModes.Staked;
            _menuItems[12].Title = GetString(Resource.String.universalTextStaked);
            _menuItems[12].Icon = Resource.Drawable.item_icon_staked;
            _menuItems[12].SetOnClickListener(this);
            layoutParams = _menuItems[12].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[12].LayoutParameters = layoutParams;
            // Staked starts hidden, and OnResume hides it again on every pass.
            _menuItems[12].Visibility = ViewStates.Gone;

            _menuItems[13] = FindViewById<ModeMenuItem>(Resource.Id.itemGrade_MMO);
            _menuItems[13].Mode = BravodexModes.Size;
            _menuItems[13].Title = GetString(Resource.String.universalTextGrade_MMO);
            _menuItems[13].Icon = Resource.Drawable.item_icon_grademmo;
            _menuItems[13].SetOnClickListener(this);
            layoutParams = _menuItems[13].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[13].LayoutParameters = layoutParams;

            _menuItems[14] = FindViewById<ModeMenuItem>(Resource.Id.itemGradeLevel_MMO);
            _menuItems[14].Mode = BravodexModes.GradeLevel;
            _menuItems[14].Title = GetString(Resource.String.universalTextGradeLevel_MMO);
            _menuItems[14].Icon = Resource.Drawable.item_icon_gradelevelmmo;
            _menuItems[14].SetOnClickListener(this);
            layoutParams = _menuItems[14].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[14].LayoutParameters = layoutParams;

            _menuItems[15] = FindViewById<ModeMenuItem>(Resource.Id.itemRange);
            _menuItems[15].Mode = BravodexModes.Range;
            _menuItems[15].Title = GetString(Resource.String.universalTextRange);
            _menuItems[15].Icon = Resource.Drawable.item_icon_rangemode;
            _menuItems[15].SetOnClickListener(this);
            layoutParams = _menuItems[15].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[15].LayoutParameters = layoutParams;

            _menuItems[16] = FindViewById<ModeMenuItem>(Resource.Id.itemLength);
            _menuItems[16].Mode = BravodexModes.Length;
            _menuItems[16].Title = GetString(Resource.String.universalTextLength);
            _menuItems[16].Icon = Resource.Drawable.item_icon_length;
            _menuItems[16].SetOnClickListener(this);
            layoutParams = _menuItems[16].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[16].LayoutParameters = layoutParams;

            _menuItems[17] = FindViewById<ModeMenuItem>(Resource.Id.itemMinimum);
            _menuItems[17].Mode = BravodexModes.Minimum;
            _menuItems[17].Title = GetString(Resource.String.universalTextMinimum_MMO);
            _menuItems[17].Icon = Resource.Drawable.item_icon_minimum2;
            _menuItems[17].SetOnClickListener(this);
            layoutParams = _menuItems[17].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[17].LayoutParameters = layoutParams;

            _menuItems[18] = FindViewById<ModeMenuItem>(Resource.Id.itemDoor);
            _menuItems[18].Mode = BravodexModes.Door;
            _menuItems[18].Title = GetString(Resource.String.universalTextDoor);
            _menuItems[18].Icon = Resource.Drawable.item_icon_door2;
            _menuItems[18].SetOnClickListener(this);
            layoutParams = _menuItems[18].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[18].LayoutParameters = layoutParams;

            _menuItems[19] = FindViewById<ModeMenuItem>(Resource.Id.itemInclination);
            _menuItems[19].Mode = BravodexModes.Inclination;
            _menuItems[19].Title = GetString(Resource.String.universalTextInclination);
            _menuItems[19].Icon = Resource.Drawable.item_icon_inclination;
            _menuItems[19].SetOnClickListener(this);
            layoutParams = _menuItems[19].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[19].LayoutParameters = layoutParams;

            _menuItems[20] = FindViewById<ModeMenuItem>(Resource.Id.itemPro);
            _menuItems[20].Mode = BravodexModes.Pro;
            _menuItems[20].Title = GetString(Resource.String.universalTextPro);
            _menuItems[20].Icon = Resource.Drawable.item_icon_pro;
            _menuItems[20].SetOnClickListener(this);
            layoutParams = _menuItems[20].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[20].LayoutParameters = layoutParams;
            // Pro starts hidden, and OnResume hides it again as well.
            _menuItems[20].Visibility = ViewStates.Gone;

            _menuItems[21] = FindViewById<ModeMenuItem>(Resource.Id.itemFootingLevel_MMOAvionics);
            _menuItems[21].Mode = BravodexModes.Avionics;
            _menuItems[21].Title = GetString(Resource.String.universalTextFootingLevel_MMOAvionics);
            _menuItems[21].Icon = Resource.Drawable.item_icon_footinglevelmmo_avionics;
            _menuItems[21].SetOnClickListener(this);
            layoutParams = _menuItems[21].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[21].LayoutParameters = layoutParams;
            // Slot 22 is only looked up and hidden; it gets no mode, title, icon or listener.
            _menuItems[22] = FindViewById<ModeMenuItem>(Resource.Id.itemAvionicsKey);
            _menuItems[22].Visibility = ViewStates.Gone;



            // This slot uses the itemMaximum layout view but is configured with the Mapper mode,
            // and OnResume forces it visible.
            _menuItems[23] = FindViewById<ModeMenuItem>(Resource.Id.itemMaximum);
            _menuItems[23].Mode = BravodexModes.Mapper;
            _menuItems[23].Title = GetString(Resource.String.universalTextMapper);
            _menuItems[23].Icon = Resource.Drawable.item_icon_mapper;            
            _menuItems[23].SetOnClickListener(this);
            layoutParams = _menuItems[23].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[23].LayoutParameters = layoutParams;

            // Slot 24 gets the same mode, title and icon as slot 21 but sits on a different layout
            // view.
            _menuItems[24] = FindViewById<ModeMenuItem>(Resource.Id.itemShootHeight3);
            _menuItems[24].Mode = BravodexModes.Avionics;
            _menuItems[24].Title = GetString(Resource.String.universalTextFootingLevel_MMOAvionics);
            _menuItems[24].Icon = Resource.Drawable.item_icon_footinglevelmmo_avionics;
            _menuItems[24].SetOnClickListener(this);
            layoutParams = _menuItems[24].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[24].LayoutParameters = layoutParams;

            // Pitch is at index 25, the slot that RequestFreeTrial unlocks after a trial is
            // granted.
            _menuItems[25] = FindViewById<ModeMenuItem>(Resource.Id.itemPitch);
            _menuItems[25].Mode = BravodexModes.Pitch;
            _menuItems[25].Title = GetString(Resource.String.universalTextPitch);
            _menuItems[25].Icon = Resource.Drawable.item_icon_pitch;
            _menuItems[25].SetOnClickListener(this);
            layoutParams = _menuItems[25].LayoutParameters as LinearLayout.LayoutParams;
            layoutParams.Height = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.55f, Resources.DisplayMetrics.Density);
            _menuItems[25].LayoutParameters = layoutParams;

            // Slots 26 and 27 are only looked up and hidden, like slot 22.
            _menuItems[26] = FindViewById<ModeMenuItem>(Resource.Id.itemLidar);
            _menuItems[26].Visibility = ViewStates.Gone;
            
            _menuItems[27] = FindViewById<ModeMenuItem>(Resource.Id.itemSonic40);
            _menuItems[27].Visibility = ViewStates.Gone;

            #region Expand Meaures Into Groups
            // Group cards. Tapping a card toggles its own group through ChangeExpand, using the
            // same index order as S.FlagsMenuExpand.
            cvDistance = FindViewById<CardView>(Resource.Id.cv_Mode_Distance);
            cvAngle = FindViewById<CardView>(Resource.Id.cv_Mode_Angle);
            cvLevel = FindViewById<CardView>(Resource.Id.cv_Mode_Level);
            cvGradient = FindViewById<CardView>(Resource.Id.cv_Mode_Gradient);
            cv2D = FindViewById<CardView>(Resource.Id.cv_Mode_2D);
            cv3D = FindViewById<CardView>(Resource.Id.cv_Mode_3D);

            rlModes2D = FindViewById<RelativeLayout>(Resource.Id.rlModes_2D);
            rlModes3D = FindViewById<RelativeLayout>(Resource.Id.rlModes_3D);
            rlModesDistance = FindViewById<RelativeLayout>(Resource.Id.rlModes_Distance);
            rlModesGradient = FindViewById<RelativeLayout>(Resource.Id.rlModes_Gradient);
            rlModesAngle = FindViewById<RelativeLayout>(Resource.Id.rlModes_Angle);
            rlModesLevel = FindViewById<RelativeLayout>(Resource.Id.rlModes_Level);


            mTV_Expand_Distance = FindViewById<TextView>(Resource.Id.tvExpand_Distance);
            mLL_Content_Distance = FindViewById<LinearLayout>(Resource.Id.llModes_Distance);
            // The handler reads the flag at tap time, so each tap flips the current state: a
            // closed group opens and an open group closes.
            cvDistance.Click += delegate
            {
                ChangeExpand(0, !mExpanded_Distance);
            };

            mTV_Expand_Angle = FindViewById<TextView>(Resource.Id.tvExpand_Angle);
            mLL_Content_Angle = FindViewById<LinearLayout>(Resource.Id.llModes_Angle);
            cvAngle.Click += delegate
            {
                ChangeExpand(1, !mExpanded_Angle);
            };

            mTV_Expand_Level = FindViewById<TextView>(Resource.Id.tvExpand_Level);
            mLL_Content_Level = FindViewById<LinearLayout>(Resource.Id.llModes_Level);
            cvLevel.Click += delegate
            {
                ChangeExpand(2, !mExpanded_Level);
            };

            mTV_Expand_Gradient = FindViewById<TextView>(Resource.Id.tvExpand_Gradient);
            mLL_Content_Gradient = FindViewById<LinearLayout>(Resource.Id.llModes_Gradient);
            cvGradient.Click += delegate
            {
                ChangeExpand(3, !mExpanded_Gradient);
            };

            mTV_Expand_2D = FindViewById<TextView>(Resource.Id.tvExpand_2D);
            mLL_Content_2D = FindViewById<LinearLayout>(Resource.Id.llModes_2D);
            cv2D.Click += delegate
            {
                ChangeExpand(4, !mExpanded_2D);
            };

            mTV_Expand_3D = FindViewById<TextView>(Resource.Id.tvExpand_3D);
            mLL_Content_3D = FindViewById<LinearLayout>(Resource.Id.llModes_3D);
            cv3D.Click += delegate
            {
                ChangeExpand(5, !mExpanded_3D);
            };

            #endregion
            #region Arrows

            // Both arrows send short taps to OnClick and long presses to OnLongClick on this
            // activity.
            vArrowUp = FindViewById<View>(Resource.Id.vUpArrowMain);
            vArrowUp.SetOnClickListener(this);
            vArrowUp.SetOnLongClickListener(this);

            vArrowDown = FindViewById<View>(Resource.Id.vDownArrowMain);
            vArrowDown.SetOnClickListener(this);
            vArrowDown.SetOnLongClickListener(this);
          
            FindViewById<TextView>(Resource.Id.tvMoreModes).SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            #endregion
            BravodexAnalytics.Identify(null);

            // Because these flags are cleared at creation, achievements or skill names flagged
            // before this screen existed are not announced by OnResume.
            GlobalItems.FlagBackFromUniversal = false;
            GlobalItems.FlagNewAchievement = false;
            GlobalItems.FlagNewSkillName = false;
            // Marks the instance as fully built; the lifecycle methods below rely on the views
            // found above.
            flagCreated = true;
        }
        #endregion
        #region Change Expand Meaures
        /// <summary>
        /// Accordion for the six group cards. The item argument selects the card (0 Distance, 1
        /// Angle, 2 Level, 3 Gradient, 4 2D, 5 3D), and state is the desired open flag. Opening a
        /// card first closes all the others, so exactly one is open after an opening call; closing
        /// touches only the named card. An item outside 0 to 5 with state true just closes every
        /// card.
        /// </summary>
        private void ChangeExpand(int item, bool state)
        {
            // A 500 ms fade targets only the chosen card's content, so cards closed by the step
            // below change without a fade.
            var trns = new Fade();
            trns.SetDuration(500);

            if (state)
            {
                // Example: with Angle open, ChangeExpand(0, true) hides the Angle content and
                // resets its label to "+", then the switch opens Distance.
                if (mExpanded_Distance)
                {
                    mLL_Content_Distance.Visibility = ViewStates.Gone;
                    mTV_Expand_Distance.Text = "+";
                    mExpanded_Distance = false;
                }
                if (mExpanded_Angle)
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
                if (mExpanded_Gradient)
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

            switch(item)
            {
                case 0:
                {

                    // BeginDelayedTransition is called before the visibility change so that the
                    // fade has a starting state to animate from; every case repeats this order.
                    mExpanded_Distance = state;
                    trns.AddTarget(mLL_Content_Distance.Id);
                    TransitionManager.BeginDelayedTransition(cvDistance, trns);
                    if (mExpanded_Distance)
                    {
                        mLL_Content_Distance.Visibility = ViewStates.Visible;
                        mTV_Expand_Distance.Text = "-";
                        // Asks the scroll view to bring the newly opened card into view.
                        _scrollView.RequestChildFocus(cvDistance, cvDistance);
                    }
                    else
                    {
                        mLL_Content_Distance.Visibility = ViewStates.Gone;
                        mTV_Expand_Distance.Text = "+";
                    }
                    break;
                }
                case 1:
                {
                    mExpanded_Angle = state;
                    trns.AddTarget(mLL_Content_Angle.Id);
                    TransitionManager.BeginDelayedTransition(cvAngle, trns);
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
                }
                case 2:
                {

                    mExpanded_Level = state;
                    trns.AddTarget(mLL_Content_Level.Id);
                    TransitionManager.BeginDelayedTransition(cvLevel, trns);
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
                }
                case 3:
                {
                    mExpanded_Gradient = state;
                    trns.AddTarget(mLL_Content_Gradient.Id);
                    TransitionManager.BeginDelayedTransition(cvGradient, trns);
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
                }
                case 4:
                {
                    mExpanded_2D = state;
                    trns.AddTarget(mLL_Content_2D.Id);
                    TransitionManager.BeginDelayedTransition(cv2D, trns);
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
                }
                case 5:
                {
                    mExpanded_3D = state;
                    trns.AddTarget(mLL_Content_3D.Id);
                    TransitionManager.BeginDelayedTransition(cv3D, trns);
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
        }
        #endregion
        #region Window Events
        /// <summary>
        /// Set just before this activity deliberately opens another screen or app, so the resulting
        /// loss of window focus is not treated as the user leaving. It is reset when focus returns.
        /// </summary>
        bool ExpectLosingFocus;
        /// <summary>
        /// An unexpected loss of focus stops GlobalItems.mBLE and drops it. If Stop throws, the
        /// exception is logged and the null assignment is skipped, so mBLE keeps its reference.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (!hasFocus && !ExpectLosingFocus)
            {
                if (GlobalItems.mBLE != null)
                {
                    try
                    {
                        GlobalItems.mBLE.Stop();
                        GlobalItems.mBLE = null;
                    }
                    catch (System.Exception ex)
                    {
                        BravodexAnalytics.HandleException("MainActivity", "OnWindowsFocusChanged", ex);
                    }
                }
            }

            if (hasFocus)
                ExpectLosingFocus = false;
        }
        #endregion
        #region Permission Events
        /// <summary>
        /// Walks the parallel permission and result arrays and starts GPS through GlobalItems.mLH
        /// when fine location was granted. This is the deferred half of CheckAndGetPermissions,
        /// which starts GPS directly only when the permission is already held.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length; i++)
            {
                if (permissions[i] == Android.Manifest.Permission.AccessFineLocation && grantResults[i] == Permission.Granted)
                {
                    GlobalItems.mLH.StartGPS(this);
                }
            }
        }
        #endregion
        #region OnResume
        /// <summary>
        /// Runs every time the screen comes back. It first honours a pending redirect, then
        /// rebuilds the dynamic state: card expansion, tile visibility and overlays, example
        /// pictures, permission checks and at most one prompt.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            Android.Util.Log.Debug("Bravodex", "MainActivity.OnResume()");

            if (flagCreated)
            {
                // A pending return target other than Main forwards to that screen and skips the
                // rest of the resume. A value other than the two handled here returns without
                // starting anything.
                if (GlobalItems.eSavedMeasurementReturnTo != GlobalItems.MeasureUsingReturnTo.Main)
                {
                    if (GlobalItems.eSavedMeasurementReturnTo == GlobalItems.MeasureUsingReturnTo.UniversalActivity)
                    {
                        StartActivity(typeof(UniversalBravodexActivity));
                        return;
                    }

                    if (GlobalItems.eSavedMeasurementReturnTo == GlobalItems.MeasureUsingReturnTo.DrawMeasurement)
                    {
                        StartActivity(typeof(ActivityDrawMeasurement));
                    }
                    return;
                }

                // actually do the main activity resume here

                GlobalItems.eSavedMeasurementReturnTo = GlobalItems.MeasureUsingReturnTo.Main;
                GlobalItems.CheckValidMeasureUsing();

                // Replays the saved card states in index order. Because opening a card closes the
                // others, when more than one saved flag is true only the last of those cards stays
                // open.
                for (int i = 0; i < 6; i++)
                {
                    ChangeExpand(i, GlobalItems.S.FlagsMenuExpand[i]);
                }

                // Tile visibility is reapplied on every resume and overrides OnCreate: Mapper is
                // shown, and Staked and Pro are hidden.
                _menuItems[23].Visibility = ViewStates.Visible;
                _menuItems[12].Visibility = ViewStates.Gone;
                _menuItems[20].Visibility = ViewStates.Gone;

                GlobalItems.S.FlagObjectOnly = false;
                // Overlay rule for each tile: when AllowPhone() is true, the tile's icon is hidden
                // and its overlay is left as it is. Every other tile has its overlay removed when
                // FlagUseBLE is on and added when it is off. While FlagObjectOnly is set, every
                // tile except Distance gets an overlay instead.
                foreach (ModeMenuItem item in _menuItems)
                {
                    bool flagProcessed = false;
                    if (item.AllowPhone())
                    {
                        flagProcessed = true;
                        item.SetBravodexIconHidden(true); 
                    }

                    if (GlobalItems.S.FlagObjectOnly)
                    {
                        if (item.Mode != BravodexModes.Distance)
                            item.EnableOverlay();

                        continue;
                    }


                    if (!flagProcessed)
                    {
                        // not using Bravodex in phone mode...            
                        if (GlobalItems.S.FlagUseBLE)
                        {
                            // but have Bravodex BLE on
                            item.DisableOverlay();
                        }
                        else
                        {
                            // and don't have Bravodex BLE on
                            item.EnableOverlay();
                        }
                    }
                }

                // A first launch hands off to WelcomeActivity, with FlagModeBackTap set
                // beforehand, and skips the banner, permissions, pictures and prompts.
                if (GlobalItems.S.FlagFirstTime)
                {
                    GlobalItems.FlagModeBackTap = true;
                    StartActivity(typeof(WelcomeActivity));
                }
                else
                {
                    _logoBanner.RunAnimation(true);

                    // Check permissions
                    CheckAndGetPermissions();

                    // Prompts are tried in priority order: what's new, the get-Pro prompt, the
                    // Bravodex ONE popup, achievements, then the rating flow. Each runs only if
                    // none before it was shown, so at most one appears per resume.
                    bool flagNeedModal = false;

                    // The four grouped rows take a theme colour when FlagUseBLE is on and plain
                    // light gray when it is off.
                    if (GlobalItems.S.FlagUseBLE)
                    {
                        Color c = new Android.Graphics.Color(GetColor(Resource.Color.mainRowBackgroundBLE));
                        rlModes2D.SetBackgroundColor(c);
                        rlModes3D.SetBackgroundColor(c);
                        rlModesGradient.SetBackgroundColor(c);
                        rlModesLevel.SetBackgroundColor(c);
                    }
                    else
                    {
                        rlModes2D.SetBackgroundColor(Android.Graphics.Color.LightGray);
                        rlModes3D.SetBackgroundColor(Android.Graphics.Color.LightGray);
                        rlModesGradient.SetBackgroundColor(Android.Graphics.Color.LightGray);
                        rlModesLevel.SetBackgroundColor(Android.Graphics.Color.LightGray);
                    }
                    
                    // Pictures are rebuilt after the visibility changes above, so hidden tiles get
                    // no image list. The first SwitchExampleImages call runs immediately on the UI
                    // thread, and the timer repeats it.
                    mPictograms = new Classes.Pictograms[_menuItems.Length];
                    PrepExampleImages();
                    SwitchExampleImages();
                    // A new System.Timers.Timer is created on each resume and disposed in OnPause.
                    // Elapsed fires every 4000 ms on a thread-pool thread, which is why
                    // SwitchExampleImages posts its view work to the UI thread.
                    timerImageFade = new Timer();
                    timerImageFade.Interval = 4000;
                    timerImageFade.Elapsed += delegate { SwitchExampleImages(); };
                    timerImageFade.Start();

                    

                    if (GlobalItems.S.FlagShowWhatsNew)
                    {
                        ShowWhatsNew();
                        flagNeedModal = true;
                    }

                    if (!flagNeedModal)
                    {
                        // ShouldShowGetBravodexProPrompt decides, and starting
                        // ActivityGetBravodexPro counts as this resume's prompt.
                        if (ActivityGetBravodexPro.ShouldShowGetBravodexProPrompt(false))
                        {
                            flagNeedModal = true;
                            StartActivity(typeof(ActivityGetBravodexPro));
                        }

                    }

                    

                    if (!flagNeedModal)
                    {
                        // ShowAdBravodexONE both decides and shows the popup, and returns true
                        // only when it showed it.
                        flagNeedModal = ShowAdBravodexONE();
                    }

                    if (!flagNeedModal)
                    {
                        if (GlobalItems.FlagNewAchievement || GlobalItems.FlagNewSkillName)
                        {
                            ShowAchievementDialog();
                            flagNeedModal = true;
                        }
                    }

                    if (!flagNeedModal)
                    {
                        // DecideShowHappyDialog returns whether it opened a feelings or rating
                        // dialog.
                        flagNeedModal = DecideShowHappyDialog();
                    }

                    GlobalItems.FlagBackFromUniversal = false;
                }

                // These flags are reset on every full resume, whether or not it is a first launch.
                GlobalItems.FlagReturningFromMMO = false;
                GlobalItems.FlagTutorialMode = false;
                GlobalItems.TutMon.Clear();
                // The 50 ms pause on a background task lets the card changes above lay out before
                // the UI thread scrolls back to GlobalItems.MainScrollY, which OnPause saved.
                new System.Threading.Tasks.Task(() =>
                {
                    System.Threading.Thread.Sleep(50);
                    RunOnUiThread(() => _scrollView.SmoothScrollTo(0, MainScrollY));
                    

                }).Start();

                


                // MainActivityShown stays true from here until OnStop clears it.
                GlobalItems.MainActivityShown = true;
                GlobalItems.UpdateBravodexFeaturesForUser(false);

                UtilityClass.RemoveOldExportFiles();
            }
        }
        #endregion
        #region OnStart
        /// <summary>
        /// Recalculates the skill level each time the activity becomes visible and logs any failure
        /// instead of letting it escape. It is skipped when OnCreate returned early.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            if (flagCreated)
            {
                try
                {
                    GlobalItems.CalcSkillLevel();
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("MainActivity", "OnStart", ex);
                }
            }
        }
        #endregion
        #region OnPause
        /// <summary>
        /// Saves what OnResume restores: the scroll position and the six card flags. It also
        /// releases the timer and every preloaded drawable, so the pictures stop cycling while the
        /// screen is hidden. The two blocks swallow their exceptions separately, so a failure in
        /// the first still lets the card flags be saved.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            if (flagCreated)
            {
                try
                {
                    GlobalItems.MainScrollY = _scrollView.ScrollY;

                    timerImageFade.Stop();
                    timerImageFade.Dispose();
                    timerImageFade = null;

                    foreach (Pictograms p in this.mPictograms)
                    {
                        p.PreppedDrawable = null;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // The index order must match ChangeExpand's item numbers, because OnResume
                    // replays these flags through it.
                    S.FlagsMenuExpand[0] = mExpanded_Distance;
                    S.FlagsMenuExpand[1] = mExpanded_Angle;
                    S.FlagsMenuExpand[2] = mExpanded_Level;
                    S.FlagsMenuExpand[3] = mExpanded_Gradient;
                    S.FlagsMenuExpand[4] = mExpanded_2D;
                    S.FlagsMenuExpand[5] = mExpanded_3D;
                }
                catch (Exception ex)
                {

                }
            }
        }
        #endregion

        /// <summary>
        /// Under memory pressure, frees the same picture resources as OnPause. Any failure,
        /// including a timer that was already released, is ignored, and the pictures stay still
        /// until the next resume creates a new timer.
        /// </summary>
        public override void OnLowMemory()
        {
            base.OnLowMemory();

            try
            {
                timerImageFade.Stop();
                timerImageFade.Dispose();
                timerImageFade = null;

                foreach (Pictograms p in this.mPictograms)
                {
                    p.PreppedDrawable = null;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Holds only the feelings dialog created in DecideShowHappyDialog; OnHappyOption and
        /// OnStop clear it.
        /// </summary>
        AlertDialog ad;
        /// <summary>
        /// Cancels a feelings dialog that is still open before the activity stops; the other
        /// dialogs built here are not kept in ad.
        /// </summary>
        protected override void OnStop()
        {
            
            if (ad != null)
            {
                try
                {
                    ad.Cancel();
                    ad.Dispose();
                    ad = null;
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("MainActivity", "OnStop", ex);
                }
            }

            // Cleared before base.OnStop; it pairs with the assignment at the end of OnResume.
            GlobalItems.MainActivityShown = false;
            base.OnStop();
        }

        #region Decider Functions
        /// <summary>
        /// Rating-flow gate. It returns false when there are no measurements yet or once FlagRated
        /// is set. When NumSingleMeasurements reaches NextRateEventAt, a user not yet marked happy
        /// gets the three-choice feelings dialog, and a user already marked happy goes straight to
        /// the rate prompt. In both cases the next event moves 10 measurements later. Example: with
        /// NextRateEventAt 20 and 20 measurements, a dialog is shown and NextRateEventAt becomes
        /// 30.
        /// </summary>
        private bool DecideShowHappyDialog()
        {
            bool ret = false;

            if (GlobalItems.S.NumSingleMeasurements == 0)
                return ret;

            if (GlobalItems.S.FlagRated)
                return ret;

            if (GlobalItems.S.NumSingleMeasurements >= GlobalItems.S.NextRateEventAt)
            {
                if (!GlobalItems.S.FlagHappy)
                {
                    AlertDialog.Builder askFeelingsBuilder = new AlertDialog.Builder(this);
                    askFeelingsBuilder.SetTitle(Resource.String.dialogTitleRate);

                    // Choice order matters: OnHappyOption passes the tapped index straight to
                    // ShowRateOrSupportDialog, so 0 happy, 1 sad and 2 meh select its cases.
                    string[] items = new string[3];
                    items[0] = GetString(Resource.String.dialogButtonHappy);
                    items[1] = GetString(Resource.String.dialogButtonSad);
                    items[2] = GetString(Resource.String.dialogButtonMeh);

                    // No item is preselected (-1), and tapping a choice fires OnHappyOption at
                    // once. The dialog cannot be cancelled, so the user must pick a choice or
                    // choose later.
                    askFeelingsBuilder.SetSingleChoiceItems(items, -1, OnHappyOption);
                    askFeelingsBuilder.SetNegativeButton(Resource.String.dialogButtonRateLater, OnHappyLater);
                    askFeelingsBuilder.SetCancelable(false);

                    // Kept in ad so that OnHappyOption can dismiss it and OnStop can cancel it.
                    ad = askFeelingsBuilder.Create();
                    ad.Show();

                    ret = true;
                }
                else
                {
                    ShowRateOrSupportDialog(0);
                    ret = true;
                }

                if (ret)
                {
                    // The next threshold counts from the current total, not from the old
                    // threshold.
                    GlobalItems.S.NextRateEventAt = GlobalItems.S.NumSingleMeasurements + 10;
                }
            }

            return ret;
        }

        /// <summary>
        /// Follow-up dialog chosen by what: 0 gives the rating prompt for a happy user, and 1 and 2
        /// give support prompts with different texts. Settings are saved in every case. Case 0 also
        /// records FlagHappy and FlagRateReviewAllowed, so later rating events skip the feelings
        /// dialog. The dialog cannot be dismissed with back or an outside tap.
        /// </summary>
        private void ShowRateOrSupportDialog(int what)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);

            switch (what)
            {
                case 0:
                {
                    GlobalItems.S.FlagHappy = true;
                    GlobalItems.S.FlagRateReviewAllowed = true;
                    GlobalItems.S.Save();

                    string s = GetString(Resource.String.dialogMessageRate1);
                    s += "\r\n\r\n";
                    // The closing line depends on FlagHighPrecisionUnits, which OnRateBravodex
                    // sets to true.
                    if (!S.FlagHighPrecisionUnits)
                    {
                        s += GetString(Resource.String.dialogMessageRateSingle);
                    }
                    else
                    {
                        s += GetString(Resource.String.dialogMessageRateDouble);
                    }
                    builder.SetMessage(s);
                    builder.SetNegativeButton(Resource.String.dialogButtonRateLater, OnRateLater);
                    builder.SetPositiveButton(Resource.String.dialogButtonRateNow, OnRateBravodex);
                    break;
                }
                                
                case 1:
                {
                    GlobalItems.S.Save();

                    string s = GetString(Resource.String.dialogMessageRate2);
                    s += "\r\n\r\n";
                    s += GetString(Resource.String.dialogMessageRate4);
                    builder.SetMessage(s);
                    builder.SetNegativeButton(Resource.String.dialogButtonRateLater, OnRateLater);
                    builder.SetPositiveButton(Resource.String.dialogButtonContactSupportShort, OnSupport);
                    break;
                }

                case 2:
                    {
                        GlobalItems.S.Save();

                        string s = GetString(Resource.String.dialogMessageRate3);
                        s += "\r\n\r\n";
                        s += GetString(Resource.String.dialogMessageRate5);
                        builder.SetMessage(s);
                        builder.SetNegativeButton(Resource.String.dialogButtonRateLater, OnRateLater);
                        builder.SetPositiveButton(Resource.String.dialogButtonContactSupportShort, OnSupport);
                        break;
                    }
            }
            

            builder.SetCancelable(false);
            // This dialog is not stored in ad, so OnStop does not cancel it.
            builder.Create().Show();
        }

        /// <summary>
        /// Dismisses the feelings dialog. A NullReferenceException, thrown when ad is already null,
        /// is ignored, and ad is always cleared afterwards. The chosen index is sent to analytics
        /// and opens the matching follow-up dialog.
        /// </summary>
        private void OnHappyOption(object sender, DialogClickEventArgs ea)
        {
            try
            {
                ad.Dismiss();
            }
            catch (NullReferenceException ex)
            {

            }
            finally
            {
                ad = null;
            }

            BravodexAnalytics.TrackUserFeeling(ea.Which);
            ShowRateOrSupportDialog(ea.Which);
        }

        /// <summary>
        /// Postpone button of the feelings dialog. It records 99 as the feeling. Because
        /// DecideShowHappyDialog has already moved NextRateEventAt, the dialog returns after ten
        /// more measurements.
        /// </summary>
        private void OnHappyLater(object sender, EventArgs ea)
        {
            BravodexAnalytics.TrackUserFeeling(99);

            GlobalItems.S.Save();
        }
        
        /// <summary>
        /// Shows the Bravodex ONE popup only when all of these hold: at least 8 single
        /// measurements, a ShowAdBravodexOneAfterDate already in the past, and an empty Bravodexs
        /// list. Returns true only when the popup is shown.
        /// </summary>
        bool ShowAdBravodexONE()
        {
            bool ret = false;

            if (GlobalItems.S.NumSingleMeasurements >= 8)
            {
                if (GlobalItems.S.ShowAdBravodexOneAfterDate.CompareTo(DateTime.Now) < 0)
                {
                    ret = true;
                }
            }

            if (ret)
            {
                if (Bravodexs.Count > 0)
                    ret = false;
            }

            if (ret)
            {
                FrameLayout adlayout = FindViewById<FrameLayout>(Resource.Id.showM1Popup);
                // Fades in to full opacity over 800 ms, after a 300 ms delay.
                AnimateView(adlayout, ViewStates.Visible, 1, 800, 300);

                // Closing fades the popup out over 300 ms and snoozes it for 7 days.
                FindViewById<ImageButton>(Resource.Id.close_M1).Click += delegate
                {
                    AnimateView(adlayout, ViewStates.Gone, 0, 300);
                    GlobalItems.S.ShowAdBravodexOneAfterDate = DateTime.Now.AddDays(7);
                    GlobalItems.S.Save();
                };

                // Following the link snoozes the popup for 30 days, opens the URL, hides the popup
                // without animation and marks the coming focus loss as expected.
                FindViewById<Button>(Resource.Id.link_M1).Click += delegate
                {
                    GlobalItems.S.ShowAdBravodexOneAfterDate = DateTime.Now.AddDays(30);
                    GlobalItems.S.Save();

                    string url = this.GetString(Resource.String.URL_appBravodexOne);
                    Android.Net.Uri uri = Android.Net.Uri.Parse(url);
                    Intent intent = new Intent(Intent.ActionView, uri);
                    this.StartActivity(intent);
                    adlayout.Visibility = ViewStates.Gone;


                    ExpectLosingFocus = true;
                };
            }

            return ret;
        }

        /// <summary>
        /// Fades a view in or out with this activity as animator listener. The view is made visible
        /// first even when hiding, so a fade-out can be seen. The final visibility is applied in
        /// OnAnimationEnd from _animatorView and _animatorVisibility. Only one animation is tracked
        /// at a time, so a second call before the first ends overwrites those fields.
        /// </summary>
        public void AnimateView(View view, ViewStates toVisibility, float toAlpha, int duration, int delay = 0)
        {
            bool show = toVisibility == ViewStates.Visible;
            if (show)
            {
                // A fade-in starts from fully transparent.
                view.Alpha = 0;
            }
            view.Visibility = ViewStates.Visible;
            // Stops any animation already running on this view before the new one starts.
            view.Animate().Cancel();
            _animatorVisibility = toVisibility;
            _animatorView = view;
            view.Animate()
                .SetDuration(duration)
                .SetStartDelay(delay)
                .Alpha(show ? toAlpha : 0)
                .SetListener(this);
        }

        /// <summary>
        /// Shows the what's-new dialog, with the BUTTON placeholder in its text replaced by the
        /// button label. It then clears FlagShowWhatsNew and saves at once, so the dialog appears
        /// only once whatever the user taps.
        /// </summary>
        private void ShowWhatsNew()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.appStoreWhatsNewTitle);
            string btnSeeWhatsNew = GetString(Resource.String.buttonLearnMore);
            string body = GetString(Resource.String.appStoreWhatsNewBody).Replace("BUTTON", btnSeeWhatsNew);
            builder.SetMessage(body);
            builder.SetNegativeButton(Resource.String.buttonCancelBack, delegate{ });
            builder.SetPositiveButton(btnSeeWhatsNew, delegate
            {
                string url = this.GetString(Resource.String.appStoreUrlAndroid);
                var uri = Android.Net.Uri.Parse(url);
                var intent = new Intent(Intent.ActionView, uri);
                // Opens the store page directly when some app resolves the intent. Otherwise it
                // tries a chooser, and plays the cancel sound if no chooser is created. Only the
                // direct path marks the focus loss as expected.
                if (intent.ResolveActivity(this.PackageManager) != null)
                {
                    this.StartActivity(intent);
                    ExpectLosingFocus = true;
                }
                else
                {
                    var chooserIntent = Intent.CreateChooser(intent, url);
                    if (chooserIntent != null)
                    {
                        this.StartActivity(chooserIntent);
                    }
                    else
                    {
                        GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                    }
                }
            });

            builder.Create().Show();

            GlobalItems.S.FlagShowWhatsNew = false;
            GlobalItems.S.Save();
        }

        /// <summary>
        /// The two flags are cleared as soon as the dialog is shown, not when a button is tapped.
        /// </summary>
        private void ShowAchievementDialog()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);

            builder.SetTitle(Resource.String.alertTitleNewAchievement);
            builder.SetMessage(Resource.String.alertMessageNewAchievement);
            builder.SetNegativeButton(Resource.String.dialogButtonRateLater, OnAchievementsLater);
            builder.SetPositiveButton(Resource.String.buttonOkay, OnAchievementsNow);


            builder.Create().Show();

            GlobalItems.FlagNewAchievement = false;
            GlobalItems.FlagNewSkillName = false;
        }

        /// <summary>
        /// Offered when a tile reports that it needs a subscription. Learn more opens that mode's
        /// page, and the neutral button requests a trial for the tile's SubscriptionFeature.
        /// </summary>
        private void ShowModeRequiresSubscriptionDialog(ModeMenuItem Item)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);

            builder.SetTitle(Resource.String.alertTitleSubscriptionRequired);
            builder.SetMessage(Resource.String.alertMessageSubscriptionRequired);
            builder.SetPositiveButton(Resource.String.buttonLearnMore, delegate
            {
                OpenLearnMoreURL(Item.Mode);
            });

            builder.SetNeutralButton(Resource.String.alertButtonStartFreeTrialShort, delegate
            {
                RequestFreeTrial(Item.SubscriptionFeature);
            });

            builder.Create().Show();

        }

        /// <summary>
        /// Runs entirely on a background task because it calls the web service. It finds the saved
        /// device entry whose Name matches S.BleDeviceName, may refresh that entry's ModuleID from
        /// the service, then requests a trial with the user id and module id. On success it
        /// refreshes features and unlocks the tile. Every other outcome, including exceptions and a
        /// result other than 1, ends in a failure dialog on the UI thread.
        /// </summary>
        private void RequestFreeTrial(string subscription)
        {
            new System.Threading.Tasks.Task(() =>
            {
                bool flagOkay = false;

                try
                {
                    var d = new PhoneAppWebService.PhoneAppWebService();

                    // is this Bravodex in the cloud?
                    int NewModuleId = 0;
                    var ml = Bravodexs.Find(item => item.Name == S.BleDeviceName);

                    // If no entry matched, ml is null, the read throws, and the id stays 0.
                    try
                    {
                        NewModuleId = ml.ModuleID;
                    }
                    catch (Exception ex)
                    {
                        NewModuleId = 0;
                    }


                    // With ml null the lifted comparison is false, so the check is skipped. A
                    // ModuleID below 22 triggers CheckModule with the serial number; the returned
                    // result.id replaces the stored ModuleID, and the list is exported.
                    if (ml?.ModuleID < 22)
                    {
                        var j2 = d.CheckModule(ml.SerialNumber, (int)S.UserID_DB);
                        if (j2 != null)
                        {
                            // A missing or malformed result leaves NewModuleId at the value it
                            // already had.
                            try
                            {
                                NewModuleId = (int)j2["result"]["id"];
                                ml.ModuleID = NewModuleId;
                                Bravodexs.Export();
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }

                    // NewModuleId is 0 when no matching entry exists.
                    var a = d.RequestFreeTrial((int)S.UserID_DB, subscription, NewModuleId);

                    if (a != null)
                    {
                        // Only a result of 1 counts as granted. Even then, the feature must test
                        // as active after the forced feature refresh.
                        int r = (int)a["result"];
                        if (r == 1)
                        {
                            GlobalItems.UpdateBravodexFeaturesForUser(true);

                            if (GlobalItems.TestBravodexFeature(subscription))
                            {
                                flagOkay = true;
                                RunOnUiThread(() =>
                                {
                                    // Clears the overlay on slot 25, the Pitch tile, and confirms
                                    // with a toast.
                                    _menuItems[25].DisableOverlay();
                                    Toast.MakeText(this, Resource.String.appMessageFreeTrialGranted, ToastLength.Long).Show();
                                });
                                
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    BravodexAnalytics.HandleException("MainActivity", "RequestFreeTrial", ex);
                }

                if (!flagOkay)
                {
                    RunOnUiThread(() =>
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetTitle(Resource.String.alertButtonStartFreeTrialShort);
                        // The %EMAIL% placeholder in the failure text is replaced with the
                        // supportURL string.
                        string s = this.GetString(Resource.String.alertFreeTrialFailure).Replace("%EMAIL%", this.GetString(Resource.String.supportURL));
                        builder.SetMessage(s);
                        builder.SetPositiveButton(Resource.String.buttonOkay, delegate { });
                        builder.SetCancelable(true);
                        builder.Create().Show();
                    });
                }
            }).Start();
        }

        /// <summary>
        /// Opens the learn-more page for a mode and snoozes the Bravodex ONE popup for 7 days. The
        /// URL is the appLearnMoreUrlAndroid base plus a per-mode suffix. Mapper uses its own
        /// complete URL instead, and modes without a case keep the bare base. Opening follows the
        /// same resolve, chooser and cancel-sound fallback as ShowWhatsNew.
        /// </summary>
        private void OpenLearnMoreURL(BravaFen.BravodexModes Mode)
        {
            GlobalItems.S.ShowAdBravodexOneAfterDate = DateTime.Now.AddDays(7);
            GlobalItems.S.Save();

            string url = this.GetString(Resource.String.appLearnMoreUrlAndroid);
            switch (Mode)
            {
                case BravodexModes.Distance:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlDistance);
                    break;
                case BravodexModes.PhoneWidth:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlPhoneWidth);
                    break;
                case BravodexModes.Angle:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlAngle);
                    break;
                case BravodexModes.Direct:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlDirect);
                    break;
                case BravodexModes.Continuous:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlContinuous);
                    break;
                case BravodexModes.FootingLevel:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlFootingLevel);
                    break;
                case BravodexModes.Grade:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlGrade);
                    break;
                case BravodexModes.Indirect:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlIndirect);
                    break;
                case BravodexModes.Height:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlHeight);
                    break;
                case BravodexModes.Size:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlSize);
                    break;
                case BravodexModes.GradeLevel:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlSize);
                    break;
                case BravodexModes.Width:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlWidth);
                    break;
                case BravodexModes.Footing:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlFooting);
                    break;
                case BravodexModes.Inclination:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlInclination);
                    break;
                case BravodexModes.Pitch:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlPitch);
                    break;
                case BravodexModes.Minimum:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlMinimum);
                    break;
                case BravodexModes.Door:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlDoor);
                    break;
                case BravodexModes.Mapper:
                    url = this.GetString(Resource.String.appLearnMoreModeUrlMapper);
                    break;
                case BravodexModes.Range:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlRange);
                    break;
                case BravodexModes.Length:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlLength);
                    break;
                case BravodexModes.Avionics:
                    url += this.GetString(Resource.String.appLearnMoreModeUrlAvionics);
                    break;
            }
            var uri = Android.Net.Uri.Parse(url);
            var intent = new Intent(Intent.ActionView, uri);
            if (intent.ResolveActivity(this.PackageManager) != null)
            {
                this.StartActivity(intent);
                ExpectLosingFocus = true;
            }
            else
            {
                var chooserIntent = Intent.CreateChooser(intent, url);
                if (chooserIntent != null)
                {
                    this.StartActivity(chooserIntent);
                }
                else
                {
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                }
            }
        }
        #endregion
        #region OnClickListeners
        /// <summary>
        /// Rate-later only saves; NextRateEventAt was already moved when the dialog was decided.
        /// </summary>
        public void OnRateLater(object sender, DialogClickEventArgs e)
        {
            GlobalItems.S.Save();
        }

        /// <summary>
        /// Opens the rate/review URL as a new document with no history entry and marks the focus
        /// loss as expected. FlagRated and FlagHighPrecisionUnits are set and saved whether or not
        /// the launch worked, so DecideShowHappyDialog stops prompting while FlagRated stays set.
        /// </summary>
        public void OnRateBravodex(object sender, DialogClickEventArgs e)
        {
            try
            {
                // Launch Google Play app with Rate/Review landing page
                Intent i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(GetString(Resource.String.dialogRateUrl)));
                i.AddFlags(ActivityFlags.NoHistory | ActivityFlags.MultipleTask | ActivityFlags.NewDocument);
                StartActivity(i);
                BravodexAnalytics.TrackShare("RateReview", 0);
                ExpectLosingFocus = true;
            }
            catch (System.Exception ex)
            {
                // The failing URL is sent along with the logged exception.
                List<string> Args = new List<string>();
                Args.Add(GetString(Resource.String.dialogRateUrl));
                BravodexAnalytics.HandleException("MainActivity", "OnRateBravodex", ex, Args);
            }

            GlobalItems.S.FlagRated = true;
            GlobalItems.S.FlagHighPrecisionUnits = true;
            GlobalItems.S.Save();
        }

        /// <summary>
        /// Saves, then opens the support request screen.
        /// </summary>
        public void OnSupport(object sender, DialogClickEventArgs e)
        {
            GlobalItems.S.Save();

            // Show Email Support Page (ticket)
            StartActivity(typeof(ActivitySupportRequest));
            ExpectLosingFocus = true;
        }

        public void OnAchievementsLater(object sender, DialogClickEventArgs e)
        {
            //  do nothing
        }

        /// <summary>
        /// Opens the achievements screen and marks the focus loss as expected.
        /// </summary>
        public void OnAchievementsNow(object sender, DialogClickEventArgs e)
        {
            StartActivity(typeof(AchievementsActivity));
            ExpectLosingFocus = true;
        }
        #endregion
        #region Scrolling Features
        /// <summary>
        /// Advances every tile's example picture by one step. On the UI thread, it shows the
        /// preloaded drawable through Image2 if there is one, otherwise the current resource id
        /// through Image, then advances ImageCtr with wrap-around. A list with one image is drawn
        /// once and then left alone. Afterwards it clears the preloaded drawables and starts a
        /// thread that decodes each tile's drawable at its ImageCtr for a later call. Example: four
        /// images cycle 0, 1, 2, 3, 0.
        /// </summary>
        private void SwitchExampleImages()
        {
            // The count comes from _menuItems; mPictograms has the same length.
            int ic = _menuItems.Length;

            RunOnUiThread(() =>
            {
                try
                {
                    for (int i = 0; i < ic; i++)
                    {
                        var p = mPictograms[i];
                        if (p.PreppedDrawable != null)
                        {
                            // FlagHasBeenDrawn stops single-image tiles from being reassigned on
                            // every tick.
                            if ((p.ImageResourceIds.Count > 1) || (!p.FlagHasBeenDrawn))
                            {
                                _menuItems[i].Image2 = p.PreppedDrawable;
                                p.FlagHasBeenDrawn = true;
                            }
                        }
                        else if (p.ImageResourceIds.Count > 0)
                        {
                            if ((p.ImageResourceIds.Count > 1) || (!p.FlagHasBeenDrawn))
                            {
                                _menuItems[i].Image = p.ImageResourceIds[p.ImageCtr];
                                p.FlagHasBeenDrawn = true;
                            }
                        }

                        p.ImageCtr += 1;
                        if (p.ImageCtr >= p.ImageResourceIds.Count)
                            p.ImageCtr = 0;
                    }
                }
                catch (Java.Lang.OutOfMemoryError ex)
                {
                    // Running out of memory stops the picture timer until the next resume creates
                    // a new one; other errors are only logged.
                    timerImageFade.Stop();
                    BravodexAnalytics.HandleException("MainActivity", "SwitchExampleImages", ex);
                }
                catch (System.Exception ex)
                {
                    BravodexAnalytics.HandleException("MainActivity", "SwitchExampleImages", ex);
                }
            });


            foreach (Classes.Pictograms p in mPictograms)
            {
                p.PreppedDrawable = null;
            }

            // Drawables are decoded on a separate thread so the resource loading stays off the UI
            // thread; a later call picks them up.
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    for (int i = 0; i < ic; i++)
                    {
                        var p = mPictograms[i];
                        if (p.ImageResourceIds.Count > 0)
                        {
                            p.PreppedDrawable = this.GetDrawable(p.ImageResourceIds[p.ImageCtr]);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    BravodexAnalytics.HandleException("MainActivity", "prepDrawablesThread", ex);
                }
            })).Start();
        }

        /// <summary>
        /// Builds one Pictograms per slot. Only tiles visible at this moment get an image list,
        /// chosen by mode. Distance, PhoneWidth, Angle, Direct, Continuous and Length get several
        /// images to cycle through, and any unlisted mode falls back to a generic picture. It must
        /// run before SwitchExampleImages, which indexes mPictograms by slot.
        /// </summary>
        private void PrepExampleImages()
        {
            for (int i = 0; i < _menuItems.Length; i++)
            {
                mPictograms[i] = new Pictograms();

                if (_menuItems[i].Visibility == ViewStates.Visible)
                {
                    mPictograms[i].ImageResourceIds = new List<int>();
                    switch (_menuItems[i].Mode)
                    {
                        case BravodexModes.Distance:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_distance);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_distance_scene1);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_distance2);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_distance_scene2);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_distance3);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_distance_scene3);
                            break;
                        case BravodexModes.PhoneWidth:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_width);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_width_scene1);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_width2);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_width_scene2);
                            break;
                        case BravodexModes.Angle:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_angle);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_angle_scene1);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_angle_scene2);
                            break;
                        case BravodexModes.FootingLevel:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_footinglevel);
                            break;
                        case BravodexModes.Grade:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_grade);
                            break;
                        case BravodexModes.Direct:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_direct);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_direct_scene1);
                            break;
                        case BravodexModes.Continuous:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_continuous);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_continuous_scene1);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_continuous_scene2);
                            break;
                        case BravodexModes.Staked:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_staked);
                            break;
                        case BravodexModes.Indirect:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_indirect_mmo);
                            break;
                        case BravodexModes.Width:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_width_mmo);
                            break;
                        case BravodexModes.Height:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_height_mmo);
                            break;
                        case BravodexModes.Footing:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_footinglevel_mmo);
                            break;
                        case BravodexModes.Size:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_grade_mmo);
                            break;
                        case BravodexModes.GradeLevel:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_gradelevel_mmo);
                            break;
                        case BravodexModes.Range:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_rangemode);
                            break;
                        case BravodexModes.Pro:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_pro);
                            break;
                        case BravodexModes.Length:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_length);
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_length_scene1);
                            break;
                        case BravodexModes.Inclination:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_inclination);
                            break;
                        case BravodexModes.Pitch:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_pitch);
                            break;
                        case BravodexModes.Minimum:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_minimum);
                            break;
                        case BravodexModes.Door:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_door);
                            break;
                        case BravodexModes.Mapper:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_pins);
                            break;
                        case BravodexModes.Avionics:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_footinglevel_avionics);
                            break;
                        case BravodexModes.ShootHeight:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.item_example_shootheight2);
                            break;
                        case BravodexModes.Sonic40:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_example_sonic);
                            break;
                        default:
                            mPictograms[i].ImageResourceIds.Add(Resource.Drawable.icon_mode_bravodex_gun);
                            break;
                    }
                    // Each list starts at its first image.
                    mPictograms[i].ImageCtr = 0;
                }
            }
        }
        #endregion
        #region Clicks

        /// <summary>
        /// Single click handler for the arrows and the tiles. The arrows scroll by 60% of WidthDP
        /// plus 20 dp, which is 236 dp per tap at a width of 360 dp. Any other view is matched to a
        /// tile by Id, and the result of ClickModeItem(false) picks the follow-up.
        /// </summary>
        public void OnClick(View v)
        {
            if (v.Id == vArrowUp.Id)
            {
                _scrollView.SmoothScrollBy(0, -UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.6f + 20f, Resources.DisplayMetrics.Density));
            }
            else if(v.Id == vArrowDown.Id)
            {
                _scrollView.SmoothScrollBy(0, UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.6f + 20f, Resources.DisplayMetrics.Density));
            }
            else
            {
                foreach (ModeMenuItem item in _menuItems)
                {
                    if (v.Id == item.Id)
                    {
                        // A positive result only marks the focus loss as expected. -4 opens the
                        // subscription dialog, -2 the learn-more page, and -3 an alert that offers
                        // to continue to ActivityMeasureUsing. Zero and other negative values do
                        // nothing here.
                        int ret = item.ClickModeItem(false);
                        if (ret > 0)
                        {
                            ExpectLosingFocus = true;                           
                        }
                        else if (ret == -4)
                        {

                            ShowModeRequiresSubscriptionDialog(item);
                        }
                        else if (ret == -2)
                        {
                            OpenLearnMoreURL(item.Mode);
                        }
                        else if (ret == -3)
                        {
                            AlertDialog.Builder myalert = new AlertDialog.Builder(this);
                            myalert.SetTitle(Resource.String.mmoStartAvionicsAlertTitle);
                            myalert.SetMessage(Resource.String.mmoStartAvionicsMessage);
                            myalert.SetNegativeButton(Resource.String.buttonNo, OnSelectBravodexNo);
                            myalert.SetPositiveButton(Resource.String.buttonYesContinue, OnSelectBravodexYes);
                            myalert.Create().Show();
                        }
                        // Only the first tile with a matching Id is handled.
                        break;
                    }
                }
            }

        }
        #endregion
        public void OnSelectBravodexNo(object sender, DialogClickEventArgs e)
        {
            //do nothing
        }

        /// <summary>
        /// Sets the return target to Main before opening ActivityMeasureUsing, and marks the focus
        /// loss as expected.
        /// </summary>
        public void OnSelectBravodexYes(object sender, DialogClickEventArgs e)
        {
            eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.Main;
            StartActivity(typeof(ActivityMeasureUsing));
            ExpectLosingFocus = true;
        }

        /// <summary>
        /// A long press jumps to the very top or bottom. Returning true consumes the press, so
        /// OnClick does not also fire.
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
            return true;
        }

        #region Bravodex Permissions
        /// <summary>
        /// Collects whichever of fine location, BluetoothAdmin and Internet are not yet granted. If
        /// location is already held, GPS starts at once; otherwise OnRequestPermissionsResult
        /// starts it after a grant. Returns true only when nothing is missing. Requests are made at
        /// most once per activity instance through PermissionsRequested, so later resumes,
        /// including the one after the system permission dialog closes, do not ask again.
        /// </summary>
        private bool CheckAndGetPermissions()
        {
            List<string> permissions = new List<string>();

            if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
            {
                permissions.Add(Android.Manifest.Permission.AccessFineLocation);
            }
            else
            {
                // start GPS
                GlobalItems.mLH.StartGPS(this);
            }
            if (CheckSelfPermission(Android.Manifest.Permission.BluetoothAdmin) != Android.Content.PM.Permission.Granted)
            {
                permissions.Add(Android.Manifest.Permission.BluetoothAdmin);
            }
            if (CheckSelfPermission(Android.Manifest.Permission.Internet) != Android.Content.PM.Permission.Granted)
            {
                permissions.Add(Android.Manifest.Permission.Internet);
            }
            if (permissions.Count == 0)
                return true;
            else if (!PermissionsRequested)
            {
                PermissionsRequested = true;
                // If the system suggests a rationale for any of the three permissions, an
                // explanation dialog comes first and the request happens only on Okay. Cancel
                // leaves them ungranted for the life of this instance.
                if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation) ||
                ShouldShowRequestPermissionRationale(Android.Manifest.Permission.BluetoothAdmin) ||
                ShouldShowRequestPermissionRationale(Android.Manifest.Permission.Internet))
                {
                    // Provide an additional rationale to the user if the permission was not granted
                    // and the user would benefit from additional context for the use of the permission.
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetMessage(Resource.String.alertMessageBravodexRequiresPermissions);
                    builder.SetNegativeButton(Resource.String.buttonCancelBack, delegate { });
                    builder.SetPositiveButton(Resource.String.buttonOkay, delegate
                    {
                        RequestPermissions(permissions.ToArray(), ReqPermId);
                    });
                    builder.Create().Show();
                }
                else
                {
                    RequestPermissions(permissions.ToArray(), ReqPermId);
                }
            }
            return false;
        }

        /// <summary>
        /// Request code passed to RequestPermissions.
        /// </summary>
        private const int ReqPermId = 0;
        private bool PermissionsRequested = false;

        /// <summary>
        /// Target view and final visibility from the latest AnimateView call, applied by
        /// OnAnimationEnd.
        /// </summary>
        private View _animatorView;
        private ViewStates _animatorVisibility;

        #endregion

        /// <summary>
        /// Cancel, repeat and start need no handling; only the end of the animation matters here.
        /// </summary>
        public void OnAnimationCancel(Android.Animation.Animator animation)
        {
        }

        /// <summary>
        /// Applies the visibility that AnimateView asked for once the fade finishes, so a faded-out
        /// view ends up Gone rather than merely transparent.
        /// </summary>
        public void OnAnimationEnd(Android.Animation.Animator animation)
        {
            _animatorView.Visibility = _animatorVisibility;
        }

        public void OnAnimationRepeat(Android.Animation.Animator animation)
        {
        }

        public void OnAnimationStart(Android.Animation.Animator animation)
        {
        }
    }
}
