/*
 * Shows the final tutorial page, with fold and print instructions and a pulsing finish button. It
 * has two pages: Mode 1 for the neck straightener and Mode 0 for the tape median. Only the two
 * straightener BravodexModes start on page 1, where Next moves to page 0 and Back returns from it.
 * SetupDisplay sets the texts and button colour for a page, StartAnimations builds matching colour
 * animators on every resume, and StopAnimations cancels them on stop and before each page switch.
 * Next on page 0 leaves for a measurement activity chosen by BravodexMode. Because the activity is
 * declared NoHistory, it does not remain on the back stack once left.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;
using Bravodex.Classes;
using Bravodex.Views;
using System;
using AndroidX.AppCompat.App;
using BravaFen;

namespace Bravodex.Activities
{
    [Activity(Label = "TutFinishActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class TutFinishActivity : AppCompatActivity
    {
        LogoBannerView _logoBanner;
        Button butNext;
        TextView message;
        TextView sub;
        TextView _tutLabel;
        RoundedButton finishButton;
        /// <summary>
        /// The animator fields hold a reference only while animations are running, and are null
        /// otherwise.
        /// </summary>
        ObjectAnimator flashyButtonAni = null;
        ObjectAnimator flashyTutLabel = null;
        /// <summary>
        /// Page selector. Only 0 and 1 are handled by SetupDisplay and StartAnimations.
        /// </summary>
        int Mode = 0;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.LayoutTutFinish);

            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBanner171);
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();

            _tutLabel = FindViewById<TextView>(Resource.Id.tvTutorial171);
            _tutLabel.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            _tutLabel.SetTextSize(ComplexUnitType.Sp, 26);

            message = FindViewById<TextView>(Resource.Id.tvMessage171);
            message.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            message.SetTextSize(ComplexUnitType.Sp, 22);
            message.SetLineSpacing(0.0f, 1.1f);

            sub = FindViewById<TextView>(Resource.Id.tvSub171);
            sub.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            sub.SetTextSize(ComplexUnitType.Sp, 20);
            sub.SetLineSpacing(0.0f, 1.1f);

            butNext = FindViewById<Button>(Resource.Id.butUsageNext);
            butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.next_main), false);
            butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butNext.SetTextSize(ComplexUnitType.Sp, 18);
            butNext.Click += ButNext_Click;

            Button butBack = FindViewById<Button>(Resource.Id.butBack171);
            butBack.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.go_back), true);
            butBack.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            butBack.SetTextSize(ComplexUnitType.Sp, 18);
            butBack.Click += ButBack_Click;


            finishButton = FindViewById<RoundedButton>(Resource.Id.finishSelection);
            // Only the two straightener modes start on page 1. Every other mode starts on, and
            // stays on, page 0.
            if ((GlobalItems.BravodexMode == BravodexModes.TapeMedianStraightener) || (GlobalItems.BravodexMode == BravodexModes.TapeNeckStraightener))
                Mode = 1;
            SetupDisplay(Mode);

            // Screens shorter than 640dp override the sizes set above with smaller ones. For
            // example, the message drops from 22sp to 20sp and the title from 26sp to 23sp.
            if (GlobalItems.HeightDP < 640)
            {
                _tutLabel.SetTextSize(ComplexUnitType.Sp, 23);
                message.SetTextSize(ComplexUnitType.Sp, 20);
                sub.SetTextSize(ComplexUnitType.Sp, 18);
            }
        }

        private void SetupDisplay(int mode)
        {
            switch (mode)
            {
                case 0: // Tape Median
                    // The "%1" placeholder in each resource string is replaced with the item's
                    // display name.
                    message.Text = GetString(Resource.String.tut_fold_ID).Replace("%1", GetString(Resource.String.tape_median));
                    sub.Text = GetString(Resource.String.tut_print_horizontal);
                    finishButton.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.colorSelectActive)));
                    finishButton.Text = GetString(Resource.String.tape_median);
                    break;
                case 1:     // Neck Measure Straightener
                    message.Text = GetString(Resource.String.tut_fold_neck_ID).Replace("%1", GetString(Resource.String.neck_straightener));
                    sub.Text = GetString(Resource.String.tut_print_vertical).Replace("%1", GetString(Resource.String.macOSX));
                    finishButton.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.colorDarkPurple)));
                    finishButton.Text = GetString(Resource.String.neck_straightener);
                    break;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            finishButton.OnStart();
            // Both animators are cleared here. OnResume then builds fresh ones for the current
            // Mode.
            flashyButtonAni = null;
            flashyTutLabel = null;
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            StopAnimations();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on each resume, so returning to the screen restarts the flashing for whichever
            // page is showing.
            StartAnimations(Mode);
        }

        private void StartAnimations(int mode)
        {
            _logoBanner.RunAnimation(true);

            // Page 0 pulses between the active and lighter select colours, and page 1 between dark
            // and light purple. Each sequence starts and ends on the same colour, so every 900 ms
            // loop restarts without a jump.
            if (mode == 0)
            {
                flashyButtonAni = ObjectAnimator.OfObject(finishButton, "backgroundColor", new ArgbEvaluator(),
                    new Java.Lang.Object[] { GetColor(Resource.Color.colorSelectActive), GetColor(Resource.Color.colorSelectLighter), GetColor(Resource.Color.colorSelectActive) });
            }
            else if (mode == 1)
            {
                flashyButtonAni = ObjectAnimator.OfObject(finishButton, "backgroundColor", new ArgbEvaluator(),
                    new Java.Lang.Object[] { GetColor(Resource.Color.colorDarkPurple), GetColor(Resource.Color.colorLightPurple), GetColor(Resource.Color.colorDarkPurple) });
            }
            flashyButtonAni.SetDuration(900);
            // With infinite repeats, the button keeps pulsing until StopAnimations cancels it.
            flashyButtonAni.RepeatCount = ValueAnimator.Infinite;
            flashyButtonAni.RepeatMode = ValueAnimatorRepeatMode.Restart;
            flashyButtonAni.Start();

            FlashTutorialLabel();
        }

        private void FlashTutorialLabel()
        {
            // The title colour runs purple, blue, green and back to purple once over 2000 ms.
            // RepeatCount 0 means it plays a single time.
            flashyTutLabel = ObjectAnimator.OfArgb(_tutLabel, "textColor"
                , new int[] { GetColor(Resource.Color.colorDarkPurple), GetColor(Resource.Color.colorLightBlue), GetColor(Resource.Color.colorGreen), GetColor(Resource.Color.colorDarkPurple) });
            flashyTutLabel.SetDuration(2000);
            flashyTutLabel.RepeatCount = 0;
            flashyTutLabel.Start();
        }

        private void StopAnimations()
        {
            // Cancel and Dispose are wrapped so that a throw from either still leaves the field
            // null through the finally block. This makes repeated calls harmless.
            if (flashyButtonAni != null)
            {
                try
                {
                    flashyButtonAni.Cancel();
                    flashyButtonAni.Dispose();
                }
                catch (Exception) { }
                finally
                {
                    flashyButtonAni = null;
                }
            }

            if (flashyTutLabel != null)
            {
                try
                {
                    flashyTutLabel.Cancel();
                    flashyTutLabel.Dispose();
                }
                catch (Exception) { }
                finally
                {
                    flashyTutLabel = null;
                }
            }
        }


        private void ButNext_Click(object sender, EventArgs ea)
        {
            // On page 1, Next switches to page 0 in place. The old animators are stopped before
            // SetupDisplay changes the button colour, and then the page 0 animators are started.
            if (Mode == 1)
            {
                Mode = 0;
                StopAnimations();
                SetupDisplay(Mode);
                StartAnimations(Mode);
            }
            else
            {
                // On page 0, the five neck and back modes listed here open
                // ActivityDrawMeasurement, and all other modes open UniversalBravodexActivity.
                if ((GlobalItems.BravodexMode == BravodexModes.NeckAngleSimple) || (GlobalItems.BravodexMode == BravodexModes.NeckProfileTracingSimple) || (GlobalItems.BravodexMode == BravodexModes.BackPostureSimple)
                    || (GlobalItems.BravodexMode == BravodexModes.NeckAngle) || (GlobalItems.BravodexMode == BravodexModes.NeckProfileTracing))
                {   // these 'tape neck' types of modes go to different measure activities
                    StartActivity(typeof(ActivityDrawMeasurement));
                }
                else
                {
                    StartActivity(typeof(UniversalBravodexActivity));
                }
            }
        }

        private void ButBack_Click(object sender, EventArgs e)
        {
            // The back tap is reported before deciding whether to close or change pages.
            GlobalItems.TutMon.ReportBackTap();
            if (Mode == 1)
            {
                Finish();
            }
            else
            {
                // Back reverses Next: in the straightener modes, page 0 returns to page 1. Other
                // modes only ever have page 0, so Back closes the screen.
                if ((GlobalItems.BravodexMode == BravodexModes.TapeMedianStraightener) || (GlobalItems.BravodexMode == BravodexModes.TapeNeckStraightener))
                {
                    Mode = 1;
                    StopAnimations();
                    SetupDisplay(Mode);
                    StartAnimations(Mode);
                }
                else
                {
                    Finish();
                }
            }
        }
    }
}
