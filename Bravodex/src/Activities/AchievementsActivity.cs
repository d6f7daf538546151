/*
 * Shows the user's skill level, measurement totals and the achievement reached for the distance
 * measured, and lets the user page through achievements. OnCreate reads GlobalItems.S, picks the
 * starting achievement from that distance and calls SetupDisplay, which redraws every view from
 * the item held in _ai. The Prev and Next buttons and horizontal flings all move _ai through
 * Achievement.GetNextAchievement and then redraw. A GestureDetector, fed from DispatchTouchEvent,
 * recognises the flings. Tapping the skill frame or its info button opens a dialog summarising
 * tutorials, modes, measurements and level.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Widget;
using ZalleVik;

using Bravodex.Classes;
using Bravodex.Views;

using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Bravodex.Activities
{
    [Activity(Label = "AchievementsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AchievementsActivity : AppCompatActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Both this frame and bSkillInfo open the same skill summary dialog.
        /// </summary>
        RelativeLayout rlSkillLevelFrame;
        TextView tvSkillName;
        TextView tvNumMeasurements;
        TextView tvDistance;
        TextView tvAchieveText;
        TextView tvImageCredit;
        SkillBarView skillBarView;
        ImageView ivAchieveImage;
        ImageButton bSkillInfo;
        Button bWikiLink;
        Button bPrev;
        Button bNext;

        /// <summary>
        /// Achievement currently on screen; null means the no-achievement state, which SetupDisplay
        /// shows without an image and with Prev disabled.
        /// </summary>
        AchievementItem _ai = null;

        /// <summary>
        /// Created after the views are set up and used by DispatchTouchEvent and OnTouchEvent to
        /// recognise swipes.
        /// </summary>
        GestureDetector gestureDetect;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (GlobalItems.S == null)
            {
                // Returning here leaves every view field and gestureDetect unassigned.
                UtilityClass.StartupPrep(this);
                return;
            }

            SetContentView(Resource.Layout.achievements);

            UtilityClass.AddNavBar(this, GetString(Resource.String.label_achievements), true);

            rlSkillLevelFrame = FindViewById<RelativeLayout>(Resource.Id.rlSkillLevelFrame);
            rlSkillLevelFrame.Click += OnSkillInfo;
            bSkillInfo = FindViewById<ImageButton>(Resource.Id.bSkillInfo);
            bSkillInfo.Click += OnSkillInfo;
            tvSkillName = FindViewById<TextView>(Resource.Id.tvSkillName);
            tvNumMeasurements = FindViewById<TextView>(Resource.Id.tvNumMeasurements);
            tvDistance = FindViewById<TextView>(Resource.Id.tvDistance);
            tvAchieveText = FindViewById<TextView>(Resource.Id.tvAchievementText);
            tvImageCredit = FindViewById<TextView>(Resource.Id.tvImageCredit);
            tvImageCredit.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
            skillBarView = FindViewById<SkillBarView>(Resource.Id.skillBarView);
            ivAchieveImage = FindViewById<ImageView>(Resource.Id.ivAchievementImage);
            bWikiLink = FindViewById<Button>(Resource.Id.bWikiLink);
            bPrev = FindViewById<Button>(Resource.Id.bPrev);
            bNext = FindViewById<Button>(Resource.Id.bNext);
            bWikiLink.Click += BWikiLink_Click;
            bPrev.Click += BPrev_Click;
            bNext.Click += BNext_Click;
            bPrev.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.back), true);
            bNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.next), false);

            // The starting item is whatever GetAchievement returns for the average good distance,
            // which may be null.
            _ai = Achievement.GetAchievement(GlobalItems.S.DistanceMeasuredAvgGood);

            SetupDisplay(_ai);

            gestureDetect = new GestureDetector(this, this);
        }

        /// <summary>
        /// Rebuilds the whole screen from ai and the shared state, and sets which navigation
        /// buttons are enabled. It is called again after every move.
        /// </summary>
        private void SetupDisplay(AchievementItem ai)
        {
            string skill = GetString(Resource.String.achieve_skill_name) + " ";
            // Any SkillName value not listed falls through to the novice label.
            switch (GlobalItems.S.SkillName)
            {
                case SkillEnum.Master:
                    skill += GetString(Resource.String.master);
                    break;
                case SkillEnum.Expert:
                    skill += GetString(Resource.String.expert);
                    break;
                case SkillEnum.Journeyman:
                    skill += GetString(Resource.String.journeyman);
                    break;
                case SkillEnum.Apprentice:
                    skill += GetString(Resource.String.apprentice);
                    break;
                case SkillEnum.Novice:
                default:
                    skill += GetString(Resource.String.novice);
                    break;
            }
            tvSkillName.Text = skill;

            // The bar takes a whole step, so SkillLevel is rounded, e.g. 3.6 gives step 4;
            // Math.Round rounds halves to even, so 2.5 gives 2.
            skillBarView.Step = (int)Math.Round(GlobalItems.S.SkillLevel);

            tvNumMeasurements.Text = GlobalItems.S.NumMeasurementsAvgGood.ToString();

            // The same stored distance is shown in meters or feet with one decimal, depending on
            // the unit setting.
            if (GlobalItems.S.MetricUnits)
            {
                tvDistance.TextFormatted = UtilityClass.MakeISpanned(Units.MeterOneDecimal().Convert(GlobalItems.S.DistanceMeasuredAvgGood, true));
            }
            else
            {
                tvDistance.TextFormatted = UtilityClass.MakeISpanned(Units.FeetOneDecimal().Convert(GlobalItems.S.DistanceMeasuredAvgGood, true));
            }

            // With an achievement, its text, image, link and image credit are shown, and Prev is
            // enabled.
            if (ai != null)
            {
                tvAchieveText.Text = ai.GetText(this) + " " + Achievement.GetGreatJob(this);
                ivAchieveImage.SetImageResource(ai.ImageId);
                ivAchieveImage.Visibility = ViewStates.Visible;
                bWikiLink.Visibility = ViewStates.Visible;
                tvImageCredit.Text = GetString(Resource.String.credit_for) + " " + ai.Credit;
                tvImageCredit.Visibility = ViewStates.Visible;
                bPrev.Enabled = true;
            }
            else
            {
                // Without an achievement, the message depends on whether any single measurement
                // has been taken yet.
                if (GlobalItems.S.NumSingleMeasurements > 0)
                {
                    tvAchieveText.Text = GetString(Resource.String.achieve_getting_there);
                }
                else
                {
                    tvAchieveText.Text = GetString(Resource.String.achieve_no_achieve);
                }

                ivAchieveImage.Visibility = ViewStates.Gone;
                bWikiLink.Visibility = ViewStates.Gone;
                tvImageCredit.Visibility = ViewStates.Gone;
                // Prev is disabled because there is no current item to step back from.
                bPrev.Enabled = false;
            }

            // In debug mode a very large distance is passed in place of the measured one, so Next
            // is judged against that value.
            bNext.Enabled = Achievement.IsMoreAfterThis(ai, GlobalItems.S.DebugMode ? 9e+200 : GlobalItems.S.DistanceMeasuredAvgGood);
        }

        private void BNext_Click(object sender, System.EventArgs e)
        {
            // true moves forward and false moves back; both handlers replace _ai and redraw.
            _ai = Achievement.GetNextAchievement(_ai, true);
            SetupDisplay(_ai);
        }

        private void BPrev_Click(object sender, System.EventArgs e)
        {
            _ai = Achievement.GetNextAchievement(_ai, false);
            SetupDisplay(_ai);
        }

        private void BWikiLink_Click(object sender, System.EventArgs e)
        {
            // The link button is hidden when _ai is null, but the check keeps a stray click from
            // dereferencing null.
            if (_ai != null)
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse(_ai.GetURL(this));
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Builds a four-part message by filling the %1 and %2 placeholders in each resource
        /// string, with a blank line between parts.
        /// </summary>
        void OnSkillInfo(object sender, EventArgs e)
        {
            string theText = "";

            string inText = GetString(Resource.String.achieve_tutorials_completed);
            // Tutorials and modes are shown as completed counts out of a fixed total of 26.
            inText = inText.Replace("%1", GlobalItems.S.TutorialsCompleted.Count().ToString());
            inText = inText.Replace("%2", 26.ToString());
            theText += inText + "\r\n\r\n";

            inText = GetString(Resource.String.achieve_modes_completed);
            inText = inText.Replace("%1", GlobalItems.S.ModesCompleted.Count().ToString());
            inText = inText.Replace("%2", 26.ToString());
            theText += inText + "\r\n\r\n";

            inText = GetString(Resource.String.achieve_successful_measurements);
            inText = inText.Replace("%1", GlobalItems.S.NumMeasurementsAvgGood.ToString());
            theText += inText + "\r\n\r\n";

            inText = GetString(Resource.String.achieve_level);
            // N0 formats the level with no decimals and with group separators from the current
            // culture, e.g. 1234.6 becomes "1,235" in English.
            inText = inText.Replace("%1", GlobalItems.S.SkillLevel.ToString("N0"));
            switch (GlobalItems.S.SkillName)
            {
                case SkillEnum.Master:
                    inText = inText.Replace("%2", GetString(Resource.String.master));
                    break;
                case SkillEnum.Expert:
                    inText = inText.Replace("%2", GetString(Resource.String.expert));
                    break;
                case SkillEnum.Journeyman:
                    inText = inText.Replace("%2", GetString(Resource.String.journeyman));
                    break;
                case SkillEnum.Apprentice:
                    inText = inText.Replace("%2", GetString(Resource.String.apprentice));
                    break;
                case SkillEnum.Novice:
                default:
                    inText = inText.Replace("%2", GetString(Resource.String.novice));
                    break;
            }
            theText += inText + "\r\n";


            // Show the notification
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.achieve_title));
            builder.SetMessage(theText);
            // The dialog has only this button; pressing it just closes the dialog.
            builder.SetPositiveButton(Resource.String.yes, OnDialogOK);
            builder.Create().Show();

        }

        /// <summary>
        /// Handler for the dialog's only button; AlertDialog closes itself on click, so nothing
        /// else is needed.
        /// </summary>
        public void OnDialogOK(object sender, DialogClickEventArgs e)
        {
            //do nothing
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool handled = false;
            // Only the item this comment names closes the screen; any other item returns false.
            if ((item.ItemId == 16908332)) //Android.R.id.Home)
            {
                Finish();
                handled = true;
            }
            return handled;
        }

        #region "Gesture Detection"

        /// <summary>
        /// Returning true lets the GestureDetector keep tracking the touch, which it needs in order
        /// to report a later fling.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            // Positive when the finger moved left. A left swipe goes to the next achievement and a
            // right swipe goes back.
            float distanceX = e1.GetX() - e2.GetX();
            // Integer division: on a screen 1080 pixels wide the limit is 270, so a fling from
            // x=900 to x=500 (400 pixels) moves forward if Next is enabled.
            float limit = Resources.DisplayMetrics.WidthPixels / 4;

            // Enabled states from SetupDisplay gate swipes the same way they gate the buttons.
            if (distanceX > limit && bNext.Enabled)
            {
                _ai = Achievement.GetNextAchievement(_ai, true);
                SetupDisplay(_ai);
                return true;
            }
            else if (-distanceX > limit && bPrev.Enabled)
            {
                _ai = Achievement.GetNextAchievement(_ai, false);
                SetupDisplay(_ai);
                return true;
            }
            return false;
        }

        public void OnLongPress(MotionEvent e) { }
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public void OnShowPress(MotionEvent e) { }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// Normal dispatch runs first so child views still get the touch, and then the detector
        /// sees every event before any child can consume it.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            base.DispatchTouchEvent(ev);
            return gestureDetect.OnTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            bool result = gestureDetect.OnTouchEvent(e);
            if (!result)
            {
                result = base.OnTouchEvent(e);
            }
            return !result;
        }
        #endregion
    }
}
