/*
 * Plays one tutorial video from the shared GlobalItems.TutVideoList, picked by
 * GlobalItems.TutVideoListIndex. To move through the list it changes that index and calls
 * Recreate, so OnCreate rebuilds the screen for the new entry. OnCreate sizes the video frame to
 * the entry's aspect ratio. OnResume shows a welcome dialog at the start of a tutorial run, loads
 * the video URI and starts a repeating timer that re-spins the play button. Playback begins from
 * the play button or a touch on the video; a finished video is saved in TutVideosSeen and unlocks
 * Next. After the last entry, Next routes by GlobalItems.BravodexMode and the saved flags.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Widget;
using Bravodex.Classes;
using Bravodex.Views;
using static Android.Media.MediaPlayer;
using static Android.Views.View;
using static BravaFen.BravodexModes;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using System.Collections.Generic;
using System;
using Android.Animation;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using Android.Text;
using Java.Text;
using Android.Media.Session;

namespace Bravodex.Activities
    {
    [Activity(Label = "TutVideoActivity", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class TutVideoActivity : AppCompatActivity, IOnCompletionListener
        {
        LogoBannerView _logoBanner;
        FrameLayout _frameVideo;
        VideoView _videoView;
        TextView _tutLabel;
        Button butNext, butSkip;
        ImageButton butReplay, butPlay;
        ImageView _stillImage, _pauseImage;
        /// <summary>
        /// IsPlaying tracks playback as this class's handlers set it, not as the player reports it.
        /// BlockVideoTouch debounces touches on the video, and FlagLoopVideo comes from the current
        /// list entry.
        /// </summary>
        bool IsPlaying = false, BlockVideoTouch = false, FlagShowTutWelcome,  FlagLoopVideo;
        /// <summary>
        /// Created in OnResume and disposed in OnPause, so the handlers that use it rely on running
        /// between those two calls.
        /// </summary>
        System.Timers.Timer _PlayButtonAniTrigger;

        protected override void OnCreate(Bundle savedInstanceState)
            {
            base.OnCreate(savedInstanceState);
            if(GlobalItems.S == null)
                {
                UtilityClass.StartupPrep(this); return;
                }
            // A missing or empty list leaves nothing to show, so the activity closes at once.
            if(GlobalItems.TutVideoList == null || GlobalItems.TutVideoList.Count == 0 || GlobalItems.TutVideoListIndex > GlobalItems.TutVideoList.Count)
                {
                Finish();
                return;
                }
            SetContentView(Resource.Layout.ActivityTutVideo);
            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBanner);
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();

            TextView message = FindViewById<TextView>(Resource.Id.tut_message_heading);
            message.Text = GlobalItems.TutVideoList[GlobalItems.TutVideoListIndex].text;
            message.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            message.SetTextSize(ComplexUnitType.Sp, 22);
            message.SetLineSpacing(0, 1.1f);
            // Autosizing lets the entry's heading shrink from 20 sp down to 12 sp, in 1 sp steps,
            // to fit its view.
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(message, 12, 20, 1, (int)ComplexUnitType.Sp);

            _tutLabel = FindViewById<TextView>(Resource.Id.tutLabel);
            _tutLabel.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            _tutLabel.SetTextSize(ComplexUnitType.Sp, 26);
            butNext = FindViewById<Button>(Resource.Id.butTutNext);
            butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.but_Text_Next), false);
            butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butNext.SetTextSize(ComplexUnitType.Sp, 18);
            butNext.Click += ButNext_Click;

            butSkip = FindViewById<Button>(Resource.Id.butTutSkip);
            butSkip.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.but_Text_Skip), false);
            butSkip.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butSkip.SetTextSize(ComplexUnitType.Sp, 18);
            butSkip.Click += ButSkip_Click;

            Button butBack = FindViewById<Button>(Resource.Id.butTutBack);
            butBack.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.but_Text_Back), true);
            butBack.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butBack.SetTextSize(ComplexUnitType.Sp, 18);
            butBack.Click += ButBack_Click;
            butReplay = FindViewById<ImageButton>(Resource.Id.butReplay);
            butReplay.Click += ButReplay_Click;
            butPlay = FindViewById<ImageButton>(Resource.Id.butPlay);
            butPlay.Click += ButPlay_Click;

            _frameVideo = FindViewById<FrameLayout>(Resource.Id.frameVideo);
            _videoView = FindViewById<VideoView>(Resource.Id.videoView);
            _stillImage = FindViewById<ImageView>(Resource.Id.StillImage);
            _stillImage.SetImageResource(GlobalItems.TutVideoList[GlobalItems.TutVideoListIndex].StillID);
            _pauseImage = FindViewById<ImageView>(Resource.Id.PauseImage);
            _pauseImage.Visibility = ViewStates.Invisible;

            //Resizing videoView to fit the aspect ratio.
            float DP = GlobalItems.HeightDP * 0.36f;
            // The frame starts at 36% of the screen height. Example: HeightDP 700 gives DP 252;
            // with WidthDP 360 and no margins, widPx is 360 and viewAR is about 1.43.
            Android.Widget.RelativeLayout.LayoutParams ll = (_frameVideo.LayoutParameters as Android.Widget.RelativeLayout.LayoutParams);
            ll.Height = UtilityClass.ConvertDpToPixels(DP, this.Resources.DisplayMetrics.Density);
            int widPx = GlobalItems.WidthDP - ll.LeftMargin - ll.RightMargin;
            float viewAR = widPx / DP;
            float videoAR = GlobalItems.TutVideoList[GlobalItems.TutVideoListIndex].ratio;
            FrameLayout.LayoutParams vll = _videoView.LayoutParameters as FrameLayout.LayoutParams;
            // A video wider than the frame is fitted by shortening the frame. Continuing the
            // example: a videoAR of 1.78 is above 1.43, so DP becomes 360 / 1.78 + 2, about 204,
            // and the video fills the width. A videoAR of 1.0 is below 1.43, so the frame keeps
            // 252 and the video fills the height.
            if(viewAR > videoAR) // Heigth limit
                {
                vll.Height = ViewGroup.LayoutParams.MatchParent;
                }
            else
                {
                DP = widPx / videoAR + 2; //The +2 are hack to make sure the bottom of mp4 is not cut off on some Samsung phones.
                ll.Height = UtilityClass.ConvertDpToPixels(DP, this.Resources.DisplayMetrics.Density);
                vll.Width = ViewGroup.LayoutParams.MatchParent;
                }
            // The bottom margin equals the replay button's height, which leaves room for the
            // button under the frame.
            ll.BottomMargin = butReplay.LayoutParameters.Height;
            _frameVideo.LayoutParameters = ll;
            _videoView.LayoutParameters = vll;
            // Clickable lets the video view receive the touches that toggle playback in
            // _videoView_Touch.
            _videoView.Clickable = true;
            _videoView.Touch += _videoView_Touch;

            if(GlobalItems.HeightDP < 640)
                {
                _tutLabel.SetTextSize(ComplexUnitType.Sp, 23);
                message.SetTextSize(ComplexUnitType.Sp, 20);
                }

            // The global start flag is copied and then cleared. Entries reached later through
            // Recreate see false, so the welcome dialog appears only once per run.
            FlagShowTutWelcome = GlobalItems.FlagStartTutorial;
            GlobalItems.FlagStartTutorial = false;
            }

        protected override void OnResume()
            {
            base.OnResume();
            _logoBanner.RunAnimation(true);
            // Each resume starts with Skip shown and Next hidden. OnCompletion swaps them once the
            // video has played to its end.
            butSkip.Visibility = ViewStates.Visible;
            butNext.Visibility = ViewStates.Gone;

            // Tutorial Monitor
            if(!GlobalItems.TutMon.Running)
                {
                // The monitor is started only if it is not running, so the Recreate for each video
                // does not restart it.
                GlobalItems.TutMon.StartTutorial();
                }

            if(FlagShowTutWelcome)
                {
                AlertDialog.Builder ab = new AlertDialog.Builder(this);
                ab.SetTitle(Resource.String.tut_Title);
                // A mode already in ModesUsed gets the advanced text and a Cancel button that acts
                // like Skip; a new mode gets only a Done button. The dialog cannot be dismissed,
                // so the video loads only after the user picks a button.
                if(GlobalItems.S.ModesUsed.Contains(GlobalItems.BravodexMode))
                    {
                    ab.SetMessage(Resource.String.tut_pop_welcome_advanced);
                    ab.SetPositiveButton(Resource.String.but_Text_Okay, OnTutWelcomePopup);
                    ab.SetNeutralButton(Resource.String.but_Text_Cancel, ButSkip_Click);
                    }
                else
                    {
                    ab.SetMessage(Resource.String.tut_pop_welcome);
                    ab.SetPositiveButton(Resource.String.but_Text_Done, OnTutWelcomePopup);
                    }
                ab.SetCancelable(false);
                ab.Show();
                }
            else
                {
                // StartVideo only loads the URI. Nothing plays until the play button or the video
                // itself is touched.
                StartVideo();
                FlashTutorialLabel();
                }
            butReplay.Visibility = ViewStates.Invisible;
            butPlay.Visibility = ViewStates.Visible;
            Animation bla = AnimationUtils.LoadAnimation(this, Resource.Animation.spinner);
            butPlay.StartAnimation(bla);

            // Restarts the spinner on the play button every 4000 ms. It runs until ButPlay_Click,
            // a touch that starts playback, or OnPause stops the timer.
            _PlayButtonAniTrigger = new System.Timers.Timer();
            _PlayButtonAniTrigger.Interval = 4000;
            _PlayButtonAniTrigger.AutoReset = true;
            _PlayButtonAniTrigger.Elapsed += _PlayButtonAniTrigger_Elapsed;
            _PlayButtonAniTrigger.Start();
            }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a worker thread, so the view work is posted to the
        /// UI thread. Errors are reported rather than thrown.
        /// </summary>
        void _PlayButtonAniTrigger_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
            Log.Debug("TutVideoActivity", "PlayAniTrigger");
            RunOnUiThread(() => {
                try
                    {
                    butPlay.ClearAnimation();
                    Animation bla = AnimationUtils.LoadAnimation(this, Resource.Animation.spinner);
                    butPlay.StartAnimation(bla);
                    }
                catch(Exception ex) { BravodexAnalytics.HandleException("TutVideoActivity", "PlayButtonAniTrigger_Elapsed", ex); }
                }); // RunOnUiThread()
            }

        protected override void OnPause()
            {
            base.OnPause();
            // The timer is stopped and disposed here, and OnResume builds a new one. Errors from
            // stopping playback or clearing the animation are swallowed, so pausing always
            // finishes.
            _PlayButtonAniTrigger.Stop();
            _PlayButtonAniTrigger.Dispose();
            _PlayButtonAniTrigger = null;
            try
                {
                _videoView.StopPlayback();
                butPlay.ClearAnimation();
                }
            catch(Exception) { }
            }

        void FlashTutorialLabel()
            {
            // Animates the label's text colour through four colours once over 2000 ms, returning
            // to the starting colour.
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
        /// Handles the dialog's Okay or Done button, doing what OnResume does directly when no
        /// dialog is shown.
        /// </summary>
        void OnTutWelcomePopup(object sender, System.EventArgs e)
            {
            StartVideo();
            FlashTutorialLabel();
            }

        void SetNextButton(BravaFen.BravodexModes mode)
            {
            // 1=button next appears after measurement performed.
            // 2=next allowed after movie watch x1.
            // 3=Show skip button to get to measurement when first attempt.
            // Simplified as follows:
            //   0) if good measurement skip button appears to begin measurement at any point.
            //   1) otherwise next appears after first video watched completely
            butSkip.Visibility = ViewStates.Visible;
            butNext.Visibility = ViewStates.Gone;

            if(GlobalItems.S.NumMeasurementsGood > 0)
                {
                butSkip.Visibility = ViewStates.Visible;
                butNext.Visibility = ViewStates.Gone;
                return;
                }

            if(!GlobalItems.S.TutVideosSeen.Contains(GlobalItems.TutVideoList[GlobalItems.TutVideoListIndex].which))
                {
                butSkip.Visibility = ViewStates.Gone;
                butNext.Visibility = ViewStates.Visible;
                butNext.SetTextColor(new Color(GetColor(Resource.Color.colorButton)));
                butNext.Enabled = false;
                return;
                }
            butSkip.Visibility = ViewStates.Gone;
            butNext.Visibility = ViewStates.Visible;
            butNext.Enabled = true;
            butNext.SetTextColor(new Color(GetColor(Resource.Color.tutorialRegHeadlines)));
            }

        /// <summary>
        /// The media player calls this when the video reaches its end. It rewinds, records the
        /// entry's which value in TutVideosSeen once and saves, and replays the video if the entry
        /// loops. It then hides Skip and shows Next, enabled and in the headline colour.
        /// </summary>
        public void OnCompletion(MediaPlayer mp)
            {
            IsPlaying = false;
            _videoView.SeekTo(0);
            if(!GlobalItems.S.TutVideosSeen.Contains(GlobalItems.TutVideoList[GlobalItems.TutVideoListIndex].which))
                {
                GlobalItems.S.TutVideosSeen.Add(GlobalItems.TutVideoList[GlobalItems.TutVideoListIndex].which);
                GlobalItems.S.Save();
                }
            if(FlagLoopVideo)
                _videoView.Start();

            butSkip.Visibility = ViewStates.Gone;
            butNext.Visibility = ViewStates.Visible;
            butNext.Enabled = true;
            butNext.SetTextColor(new Color(GetColor(Resource.Color.tutorialRegHeadlines)));
            }

        void StartVideo()
            {
            // Registers this activity as the completion listener before the URI is set, so
            // OnCompletion fires for this video.
            _videoView.SetOnCompletionListener(this);
            _videoView.SetVideoURI(GlobalItems.TutVideoList[GlobalItems.TutVideoListIndex].uri);
            IsPlaying = false;
            FlagLoopVideo = GlobalItems.TutVideoList[GlobalItems.TutVideoListIndex].LoopVideo;
            }

        void ButSkip_Click(object sender, System.EventArgs e)
            {
            if(IsPlaying)
                {
                _videoView.StopPlayback();
                IsPlaying = false;
                }
            // Ends the tutorial by clearing both tutorial flags and setting FlagTutUserTurnPopup
            // before leaving.
            GlobalItems.FlagTutUserTurnPopup = true;
            GlobalItems.FlagTutorialMode = false;
            GlobalItems.FlagStartTutorial = false;

            // Skip to main, but not for certain modes which need to be accessed via a secondary list popup. For these go back to Activity Draw instead, because there the 2ndary list popup is supported.
            if(GlobalItems.BravodexMode == AngleChain || GlobalItems.BravodexMode == Angle || GlobalItems.BravodexMode == Curvature || GlobalItems.BravodexMode == Trolley2D || GlobalItems.BravodexMode == TrolleyTweenShortcut)
                StartActivity(typeof(ActivityDrawMeasurement));
            else
                StartActivity(typeof(UniversalBravodexActivity));
            }

        void ButNext_Click(object sender, System.EventArgs e)
            {
            if(IsPlaying)
                {
                _videoView.StopPlayback();
                IsPlaying = false;
                }

            GlobalItems.FlagTutUserTurnPopup = false;
            // Advancing the shared index and calling Recreate rebuilds this activity for the next
            // video through OnCreate.
            ++GlobalItems.TutVideoListIndex;
            if(GlobalItems.TutVideoListIndex < GlobalItems.TutVideoList.Count)
                {
                Recreate();
                return;
                }
            else
                {
                // After the last entry, the index is put back on the last video, so a later return
                // to this screen still finds a valid entry.
                --GlobalItems.TutVideoListIndex;

                bool Scanmode = (GlobalItems.BravodexMode == AngleChain || GlobalItems.BravodexMode == Angle || GlobalItems.BravodexMode == Curvature || GlobalItems.BravodexMode == Trolley2D || GlobalItems.BravodexMode == TrolleyTweenShortcut);

                // The checks run in order. The red and green figure tutorial comes first while its
                // flag is unset and the mode is not one of the five scan modes. Next, Levelling
                // and Cartesian go to the finish screen. The scan modes then go to
                // ActivityDrawMeasurement and all others to UniversalBravodexActivity.
                if(GlobalItems.S.FlagRedGreenMan == false && !Scanmode)
                    {
                    StartActivity(typeof(TutRedGreenMenActivity));
                    return;
                    }

                if(GlobalItems.BravodexMode == Levelling || GlobalItems.BravodexMode == Cartesian)
                    {
                    StartActivity(typeof(TutFinishActivity)); // Bypasset Scan specific tutorial videos
                    return;
                    }

                if(Scanmode) // Special case from ActivityMain -> Modes Popup for secondary selection of measurement mode in Scan.
                    StartActivity(typeof(ActivityDrawMeasurement));
                else
                    StartActivity(typeof(UniversalBravodexActivity));
                }
            }

        void ButBack_Click(object sender, System.EventArgs e)
            {
            if(IsPlaying)
                {
                _videoView.StopPlayback();
                IsPlaying = false;
                }
            GlobalItems.TutMon.ReportBackTap();

            GlobalItems.FlagTutUserTurnPopup = true;
            GlobalItems.FlagTutorialMode = false;

            // On the first video, Back closes the activity. Otherwise it steps the shared index
            // back one and rebuilds the screen for the previous video.
            if(GlobalItems.TutVideoListIndex == 0)
                Finish();
            else
                {
                --GlobalItems.TutVideoListIndex;
                Recreate();
                }
            }

        void ButReplay_Click(object sender, System.EventArgs e)
            {
            // Pausing, rewinding and starting plays the video from its first frame whether or not
            // it was already playing.
            _videoView.Pause();
            _videoView.SeekTo(0);
            _videoView.Start();
            butPlay.Visibility = ViewStates.Invisible;
            IsPlaying = true;
            }

        void ButPlay_Click(object sender, System.EventArgs e)
            {
            try
                {
                // The timer is stopped first, so the hidden play button is not spun again.
                _PlayButtonAniTrigger.Stop();
                _videoView.Start();
                IsPlaying = true;

                butPlay.Visibility = ViewStates.Invisible;
                _stillImage.Visibility = ViewStates.Invisible;
                butPlay.ClearAnimation();
                butReplay.Visibility = ViewStates.Visible;
                }
            catch(Exception ex) { BravodexAnalytics.HandleException("TutVideoActivity", "ButPlay_Click", ex); }
            }

        /// <summary>
        /// A touch toggles between pause and play. The list l collects step markers, which are
        /// attached to any exception report.
        /// </summary>
        void _videoView_Touch(object sender, TouchEventArgs e)
            {
            List<string> l = new List<string>();
            try
                {
                l.Add("BVT = " + BlockVideoTouch.ToString());
                l.Add("IsPlaying = " + IsPlaying.ToString());
                // One tap raises this handler for more than one motion event, such as down and up.
                // BlockVideoTouch lets only the first event within 200 ms toggle playback.
                if(!BlockVideoTouch)
                    {
                    BlockVideoTouch = true;
                    if(IsPlaying)
                        {
                        _videoView.Pause();
                        _pauseImage.Visibility = ViewStates.Visible;
                        l.Add("01");
                        IsPlaying = false;
                        }
                    else
                        {
                        // Starting from a touch does what ButPlay_Click does, and also hides the
                        // pause image.
                        _PlayButtonAniTrigger.Stop();
                        l.Add("11");
                        _videoView.Start();
                        _pauseImage.Visibility = ViewStates.Invisible;
                        l.Add("12");
                        IsPlaying = true;
                        butPlay.Visibility = ViewStates.Invisible;
                        _stillImage.Visibility = ViewStates.Invisible;
                        l.Add("13");
                        butPlay.ClearAnimation();
                        butReplay.Visibility = ViewStates.Visible;
                        }
                    l.Add("21");
                    // A one-shot 200 ms timer clears the block and disposes itself. It fires on a
                    // worker thread and touches only the flag.
                    System.Timers.Timer _tim = new System.Timers.Timer();
                    _tim.Interval = 200;
                    _tim.AutoReset = false;
                    _tim.Elapsed += (s, _e) => { BlockVideoTouch = false; _tim.Stop(); _tim.Dispose(); _tim = null; };
                    _tim.Start();
                    }
                }
            catch(System.Exception ex) { BravodexAnalytics.HandleException("TutVideoActivity", "_videoView_Touch", ex, l); }
            }
        }


    }
