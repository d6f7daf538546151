/*
 * Runs a three-step tutorial screen about the red and green walk figures, moving through phases 0
 * to 2 with the Next and Back buttons. The current phase is kept in _phase, and PrepForPhase
 * redraws the two images and the message text for it. Only phase 2 starts a frame animation, which
 * is held in _ad. OnPause stops that animation and releases it, so OnResume calls PrepForPhase
 * again to restart it. Finishing phase 2 saves FlagRedGreenMan in the settings, which
 * TutVideoActivity checks before sending the user here, and then opens TutFinishActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Views;
using AndroidX.AppCompat.App;
using Android.Widget;
using AndroidX.Core.Content;
using Bravodex.Classes;
using Bravodex.Views;
using System;
using static Android.Media.MediaPlayer;

namespace Bravodex.Activities
    {
    [Activity(Label = "TutRedGreenMenActivity", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true )]
    public class TutRedGreenMenActivity : AppCompatActivity
        {
        LogoBannerView _logoBanner;
        Button butNext;
        TextView heading, message, _tutLabel;
        ImageView _iv_RedMan, _iv_GreenMan;
        LinearLayout _ll_RGM;
        /// <summary>
        /// The click handlers change _phase first and then pass it in, and OnResume rebuilds the
        /// screen from it, so the field must always name the phase on screen.
        /// </summary>
        int _phase = 0; // 0=Intro, 1=Walk Red Lime, 2=Hold Walk Button
        /// <summary>
        /// Non-null only while the phase 2 hand animation runs. Every place that stops it also sets
        /// it to null, so the same drawable is never stopped twice.
        /// </summary>
        AnimationDrawable _ad;
        protected override void OnCreate(Bundle savedInstanceState)
            {
            base.OnCreate(savedInstanceState);
            // Without loaded settings the screen cannot be built. Control passes to
            // UtilityClass.StartupPrep, and OnCreate returns before any layout is set.
            if(GlobalItems.S == null)
                {
                UtilityClass.StartupPrep(this); return;
                }
            SetContentView(Resource.Layout.ActivityTutRedGreenMan);

            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBanner);
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();

            _tutLabel = FindViewById<TextView>(Resource.Id.tutLabel);
            _tutLabel.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            _tutLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 26);
            heading = FindViewById<TextView>(Resource.Id.tut_Heading);
            heading.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            heading.SetTextSize(Android.Util.ComplexUnitType.Sp, 23);
            heading.SetLineSpacing(0, 1.1f);
            message = FindViewById<TextView>(Resource.Id.tut_Message);
            message.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            message.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
            message.SetLineSpacing(0, 1.1f);

            _iv_RedMan = FindViewById<ImageView>(Resource.Id.iv_RedMan);
            _iv_GreenMan = FindViewById<ImageView>(Resource.Id.iv_GreenMan);
            _iv_RedMan.SetImageResource(Resource.Drawable.rw_waitred);
            _iv_GreenMan.SetImageResource(Resource.Drawable.rw_waitgreen);
            _ll_RGM = FindViewById<LinearLayout>(Resource.Id.ll_RGM);
            // Screens shorter than 640 dp get smaller text: the label drops from 26 to 23 sp, the
            // heading from 23 to 21 and the message from 20 to 18.
            if(GlobalItems.HeightDP < 640)
                {
                float height = (_ll_RGM.LayoutParameters as LinearLayout.LayoutParams).Height * GlobalItems.HeightDP / 680f;
                _tutLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 23);
                heading.SetTextSize(Android.Util.ComplexUnitType.Sp, 21);
                message.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                }

            butNext = FindViewById<Button>(Resource.Id.butTutNext);
            butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.but_Text_Next), false);
            butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butNext.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            butNext.Click += ButNext_Click;

            Button butBack = FindViewById<Button>(Resource.Id.butTutBack);
            butBack.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.but_Text_Back), true);
            butBack.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butBack.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            butBack.Click += ButBack_Click;

            PrepForPhase(0);
            }

        protected override void OnStart()
            {
            base.OnStart();
            }

        protected override void OnResume()
            {
            base.OnResume();
            _logoBanner.RunAnimation(true);
            // Reapplies the saved phase because OnPause stopped and released the phase 2
            // animation. At phase 2 this fetches the drawable again and starts it.
            PrepForPhase(_phase);
            FlashTutorialLabel();
            }

        protected override void OnPause()
            {
            base.OnPause();
            if(_ad != null)
                {
                _ad.Stop();
                _ad = null;
                }
            }

        void FlashTutorialLabel()
            {
            // Animates the label's text colour through four colours over 2000 ms. It ends on the
            // colour it started with, so the label rests in its normal colour.
            Android.Animation.ObjectAnimator anim = Android.Animation.ObjectAnimator.OfArgb(_tutLabel, "textColor",
                                                        GetColor(Resource.Color.tutorialRegHeadlines),
                                                        GetColor(Resource.Color.tutorialRegHeadlinesFlash),
                                                        GetColor(Resource.Color.tutorialSubHeading),
                                                        GetColor(Resource.Color.tutorialRegHeadlines));
            anim.SetDuration(2000);
            anim.RepeatCount = 0; // Cause the animation to stop after n iterations. Magic repeat values: 0,1,2...
            anim.Start();
            }

        /// <summary>
        /// Only case 0 writes _phase itself, so for phases 1 and 2 the caller must already have set
        /// it. Any other value leaves the screen unchanged.
        /// </summary>
        void PrepForPhase(int phase = 0)
            {
            switch(phase)
                {
                case 0: // Intro
                    _phase = 0;
                    _iv_RedMan.SetImageResource(Resource.Drawable.rw_waitred);
                    _iv_GreenMan.SetImageResource(Resource.Drawable.rw_waitgreen);
                    heading.Visibility = ViewStates.Visible;
                    message.Text = GetString(Resource.String.tut_rgm_Message_1a);
                    break;

                case 1: // Walk Red Lime
                    _iv_RedMan.SetImageResource(Resource.Drawable.rw_walkred_lime);
                    _iv_GreenMan.SetImageResource(Resource.Drawable.rw_down_timer);
                    heading.Visibility = ViewStates.Visible;
                    message.Text = GetString(Resource.String.tut_rgm_Message_2a) + " " + GetString(Resource.String.tut_rgm_Message_2b);
                    break;

                case 2: // Hold Walk Button
                    _iv_RedMan.SetImageResource(Resource.Drawable.rw_walkred_lime);
                    _iv_GreenMan.SetImageResource(Resource.Drawable.rw_handheld_hold_walk);
                    // The rw_handheld_hold_walk resource must be an animation list. Otherwise the
                    // cast yields null and Start throws.
                    _ad = _iv_GreenMan.Drawable as AnimationDrawable;
                    _ad.Start();
                    heading.Visibility = ViewStates.Visible;
                    message.Text = GetString(Resource.String.tut_rgm_Message_3);

                    break;
                }
            }

        void ButNext_Click(object sender, EventArgs e)
            {
            // Example: from phase 1, Next moves to phase 2 and starts the animation; from phase 2
            // it leaves the screen.
            if(_phase < 2)
                {
                ++_phase;
                PrepForPhase(_phase);
                FlashTutorialLabel();
                }
            else
                {
                    // The try keeps a missing animation from blocking the exit. The failure is
                    // reported and the flow carries on to save the flag and open the finish
                    // screen.
                    try
                        {
                        _ad.Stop();
                        _ad = null;
                        }
                    catch(Exception ex) { BravodexAnalytics.HandleException("TutRedGreenMenActivity", "ButNext_Click(): _ad.Stop", ex); }
                // The flag is written and saved only the first time through, so repeat runs skip
                // the settings write.
                if(!GlobalItems.S.FlagRedGreenMan)
                    {
                    GlobalItems.S.FlagRedGreenMan = true;
                    GlobalItems.S.Save();
                    }
                StartActivity(typeof(TutFinishActivity));
                }
            }

        void ButBack_Click(object sender, EventArgs e)
            {
            GlobalItems.TutMon.ReportBackTap();
            if(_phase > 0)
                {
                --_phase;
                PrepForPhase(_phase);
                // Going back from phase 2 to 1 has already swapped out the animated image, so the
                // old animation is stopped and released here. Going from phase 1 to 0, _ad is
                // already null.
                if(_ad != null)
                    {
                    _ad.Stop();
                    _ad = null;
                    }
                }
            else
                {
                // At phase 0, Back leaves the tutorial. ClearTop returns to a running MainActivity
                // and closes the activities above it.
                var intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
                }
            }

        }
    }
