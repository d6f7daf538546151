/*
 * Menu that opens one of nine option screens, one per card. OnCreate finds each card and wires its
 * click to StartActivity with the matching activity type, passing no extras. The menu is declared
 * NoHistory, so opening any card drops the menu from the back stack. Leaving that option screen
 * therefore returns to whatever came before the menu, not to the menu itself.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using Android.Content.PM;
using AndroidX.CardView.Widget;
using Bravodex.Classes;

namespace Bravodex.Activities
{
    [Activity(Label = "ActivityMMOMenu", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityMMOMenu : AppCompatActivity
    {
        /// <summary>
        /// The card fields are used only to attach click handlers in OnCreate.
        /// </summary>
        private CardView CardViewObject;
        private CardView CardViewSpace;
        private CardView CardViewDigitalLevel;
        private CardView CardViewArea2D;
        private CardView CardViewPolygon;
        private CardView CardViewCircle;
        private CardView CardViewArc;
        private CardView CardViewPoints3D;
        private CardView CardViewTraj3D;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without loaded settings, startup preparation takes over and no card is wired.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_mmomenu);
            UtilityClass.AddNavBar(this, GetString(Resource.String.nav_more_measure_options), true);
            CardViewObject = FindViewById<CardView>(Resource.Id.cardViewObject);
            CardViewSpace = FindViewById<CardView>(Resource.Id.cardViewSpace);
            CardViewDigitalLevel = FindViewById<CardView>(Resource.Id.cardViewDigitalLevel);
            CardViewArea2D = FindViewById<CardView>(Resource.Id.cardViewArea2D);
            CardViewPolygon = FindViewById<CardView>(Resource.Id.cardViewPolygon);
            CardViewCircle = FindViewById<CardView>(Resource.Id.cardViewCircle);
            CardViewArc = FindViewById<CardView>(Resource.Id.cardViewArc);
            CardViewPoints3D = FindViewById<CardView>(Resource.Id.cardViewPoints3D);
            CardViewTraj3D = FindViewById<CardView>(Resource.Id.cardViewTraj3D);
            // Each handler starts its activity by type alone. The option screen reads and writes
            // GlobalItems.S directly, so nothing needs to be passed.
            CardViewObject.Click += delegate
            {
                StartActivity(typeof(ActivityMMOObject));
            };
            CardViewSpace.Click += delegate
            {
                StartActivity(typeof(ActivityMMOSpace));
            };
            CardViewDigitalLevel.Click += delegate
            {
                StartActivity(typeof(ActivityMMODigitalLevel));
            };
            CardViewArea2D.Click += delegate
            {
                StartActivity(typeof(ActivityMMOArea2D));
            };
            CardViewPolygon.Click += delegate
            {
                StartActivity(typeof(ActivityMMOPolygon));
            };
            CardViewCircle.Click += delegate
            {
                StartActivity(typeof(ActivityMMOCircle));
            };
            CardViewArc.Click += delegate
            {
                StartActivity(typeof(ActivityMMOArc));
            };
            CardViewPoints3D.Click += delegate
            {
                StartActivity(typeof(ActivityMMOPoints3D));
            };
            CardViewTraj3D.Click += delegate
            {
                StartActivity(typeof(ActivityMMOTraj3D));
            };
        }

        /// <summary>
        /// Up/Home finishes the menu. Other menu items return false.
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
