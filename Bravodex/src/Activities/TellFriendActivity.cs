/*
 * Presents a screen of four buttons that send the user out of the app to share it, open its
 * Facebook page, open its Twitter page or rate it in the store. OnCreate hands off to
 * UtilityClass.StartupPrep when the shared settings object GlobalItems.S is null; otherwise it
 * inflates the layout and attaches one click handler per button. Each handler flashes its button,
 * starts a view or chooser intent and reports to BravodexAnalytics. Failed launches are caught and
 * shown as a toast. The rating button and its divider appear only when FlagRateReviewAllowed is
 * set, and tapping it writes flags back into the shared settings and saves them.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using System;
using AndroidX.AppCompat.App;
using Bravodex.Views;
using static Android.Widget.Toast;
using Uri = Android.Net.Uri;
using Bravodex.Classes;

namespace Bravodex.Activities
{
    [Activity(Label = "TellFriendActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TellFriendActivity : AppCompatActivity
    {
        SettingsButton sbShare;
        SettingsButton sbLikeFB;
        SettingsButton sbFollowTw;
        SettingsButton sbRateReview;
        Android.Views.View vRateReviewBottomLine;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When GlobalItems.S is null, OnCreate returns right after StartupPrep, before any
            // layout is set, so none of the button fields are assigned on that path.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.LayoutTellFriend);
            UtilityClass.AddNavBar(this, GetString(Resource.String.options), true);

            sbShare = FindViewById<SettingsButton>(Resource.Id.sbShare171);
            sbShare.MainText = GetString(Resource.String.share_this_app);
            sbShare.MainTextSize = 20f;
            sbShare.Click += SbShare_Click;

            sbLikeFB = FindViewById<SettingsButton>(Resource.Id.sbLikeFB171);
            sbLikeFB.MainText = GetString(Resource.String.like_us_on_facebook);
            sbLikeFB.MainTextSize = 20f;
            sbLikeFB.Click += SbLikeFB_Click;

            sbFollowTw = FindViewById<SettingsButton>(Resource.Id.sbFollowTw171);
            sbFollowTw.MainText = GetString(Resource.String.follow_us_on_twitter);
            sbFollowTw.MainTextSize = 20f;
            sbFollowTw.Click += SbFollowTw_Click;

            sbRateReview = FindViewById<SettingsButton>(Resource.Id.sbRateReview171);
            sbRateReview.MainText = GetString(Resource.String.rate_and_review);
            sbRateReview.MainTextSize = 20f;
            // Gone rather than Invisible, so the hidden row takes up no space in the layout.
            sbRateReview.Visibility = GlobalItems.S.FlagRateReviewAllowed ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            sbRateReview.Click += SbRateReview_Click;

            vRateReviewBottomLine = FindViewById<Android.Views.View>(Resource.Id.vRateReviewBottomLine171);
            // The divider copies the button's visibility, so the two always appear or disappear
            // together.
            vRateReviewBottomLine.Visibility = sbRateReview.Visibility;
        }

        private void SbRateReview_Click(object sender, EventArgs e)
        {
            sbRateReview.TriggerFlash();
            try
            {
                // If no installed app can handle the store link, StartActivity throws and the
                // catch below shows the failure toast.
                Intent i = new Intent(Intent.ActionView, Uri.Parse(GetString(Resource.String.google_market_link)));
                i.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);    // opens in new window
                StartActivity(i);
                BravodexAnalytics.TrackShare("RateReview", 0);
                // Only reached when StartActivity did not throw.
                GlobalItems.S.DontRateBeforeDate = DateTime.Now.AddDays(60);    // remind in two months - might have bad rating
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("TellFriendActivity", "SbRateReview_Click", ex);
                Toast.MakeText(this, GetString(Resource.String.operation_failed), ToastLength.Long).Show();
            }
            // These flags and the Save run after the try/catch, so they are stored even when the
            // store could not be opened.
            GlobalItems.S.FlagRated = true;
            GlobalItems.S.FlagHighPrecisionUnits = true;
            GlobalItems.S.Save();
        }

        private void SbFollowTw_Click(object sender, EventArgs e)
        {
            sbFollowTw.TriggerFlash();
            try
            {
                string uri = GetString(Resource.String.bravodex_twitter);
                Intent i = new Intent(Intent.ActionView, Uri.Parse(uri));
                StartActivity(i);
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("TellFriendActivity", "SbFollowTw_Click", ex);
                Toast.MakeText(this, GetString(Resource.String.operation_failed), ToastLength.Long).Show();
            }
            // Tracked outside the try, so the tap is counted whether or not the page opened.
            BravodexAnalytics.TrackShare("TweetFriend", 0);
        }

        public string GetFacebookIntentURL()
        {
            string faceURL = GetString(Resource.String.bravodex_facebook);
            string page = GetString(Resource.String.bravodex_facebook_pageid);
            try
            {
                ApplicationInfo appInfo = PackageManager.GetApplicationInfo("com.facebook.katana", 0);
                if (appInfo.Enabled)
                {
                    faceURL = "fb://page/" + page;
                }
            }
            catch (PackageManager.NameNotFoundException) { }
            return faceURL;
        }

        private void SbLikeFB_Click(object sender, EventArgs e)
        {
            sbLikeFB.TriggerFlash();
            try
            {
                Intent i = new Intent(Intent.ActionView, Uri.Parse(GetFacebookIntentURL()));
                StartActivity(i);
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("TellFriendActivity", "SbLikeFB_Click", ex);
                Toast.MakeText(this, GetString(Resource.String.operation_failed), ToastLength.Long).Show();
            }
            BravodexAnalytics.TrackShare("FacebookFriend", 0);
        }



        private void SbShare_Click(object sender, EventArgs e)
        {
            sbShare.TriggerFlash();
            string shareBody = GetString(Resource.String.share_body);
            Intent sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("text/plain");
            sendIntent.PutExtra(Intent.ExtraSubject, GetString(Resource.String.share_subject));
            sendIntent.PutExtra(Intent.ExtraText, shareBody);
            // The chooser wraps the plain-text send intent so the user picks the target app, and
            // its title reuses the button's label.
            Intent shareIntent = Intent.CreateChooser(sendIntent, GetString(Resource.String.share_this_app));
            if (shareIntent != null)
            {
                // Analytics is recorded only when a chooser intent was actually built.
                BravodexAnalytics.TrackShare("ShareFriend", 0);
                StartActivity(shareIntent);
            }
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            bool handled = false;

            // Only the toolbar Home/Up item is handled, and it closes the screen. Any other item
            // returns false.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                handled = true;
            }
            return handled;
        }
    }
}
