/*
 * Shows one warning from the shared GlobalItems.Warnings list in full, with left and right buttons
 * that step GlobalItems.WarningIndex. Every button changes the shared index and then calls
 * ShowWarning, the single place that reads the list, fixes a bad index and updates the texts and
 * button visibility. A summary warning lists the other warnings as its content. The screen closes
 * itself when the list is null or empty, and also when globals are missing at creation, by way of
 * StartupPrep.
 */
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;

using BravaFen;

using Bravodex.Classes;

namespace Bravodex.Activities
{
    /// <summary>
    /// The current warning (GlobalItems.Warnings[GlobalItems.WarningIndex]) in full; left/right step through the list
    /// </summary>
    [Activity(Label = "ActivityWarningDetail", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityWarningDetail : AppCompatActivity
    {
        private TextView _textTitle;
        private TextView _textContent;
        private Button _buttonLeft;
        private Button _buttonRight;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            SetContentView(Resource.Layout.activity_warning_detail);
            UtilityClass.AddNavBar(this, GetString(Resource.String.warning), true);

            _textTitle = FindViewById<TextView>(Resource.Id.textTitle);
            _textContent = FindViewById<TextView>(Resource.Id.textContent);
            _buttonLeft = FindViewById<Button>(Resource.Id.buttonWarningLeft);
            _buttonRight = FindViewById<Button>(Resource.Id.buttonWarningRight);
            _textTitle.SetTypeface(GlobalItems.tfAvenirBlack, Android.Graphics.TypefaceStyle.Normal);
            _textContent.SetTypeface(GlobalItems.tfAvenirMedium, Android.Graphics.TypefaceStyle.Normal);

            // The left button is hidden at index 0 and the right at the last index, so these steps
            // normally stay in range; ShowWarning still resets a bad index.
            _buttonLeft.Click += delegate
            {
                GlobalItems.WarningIndex--;
                ShowWarning();
            };
            _buttonRight.Click += delegate
            {
                GlobalItems.WarningIndex++;
                ShowWarning();
            };
            FindViewById<Button>(Resource.Id.buttonBack).Click += delegate
            {
                Finish();
            };

            ShowWarning();
        }

        private void ShowWarning()
        {
            // An empty or missing list closes the screen at once, including when it empties while
            // the screen is open.
            if (GlobalItems.Warnings == null || GlobalItems.Warnings.Count == 0)
            {
                Finish();
                return;
            }
            // An out-of-range index goes back to the first warning rather than to the nearest end:
            // with 3 warnings, an index of 5 or -1 shows warning 0.
            if (GlobalItems.WarningIndex < 0 || GlobalItems.WarningIndex >= GlobalItems.Warnings.Count)
            {
                GlobalItems.WarningIndex = 0;
            }

            var warning = GlobalItems.Warnings[GlobalItems.WarningIndex];
            _textTitle.Text = UtilityClass.GetWarningShortMessage(warning, false);
            // the summary counts the warnings after it: its content is their messages
            _textContent.Text = warning.WarningType == BravodexWarning.BravodexWarningType.Summary
                ? string.Join("\n\n", GlobalItems.Warnings.Where(w => w != warning).Select(w => UtilityClass.GetWarningShortMessage(w, false) + ": " + UtilityClass.GetWarningMessage(w)))
                : UtilityClass.GetWarningMessage(warning);
            // Invisible, not Gone, so a hidden arrow keeps its place in the layout and the other
            // button does not move.
            _buttonLeft.Visibility = GlobalItems.WarningIndex > 0 ? ViewStates.Visible : ViewStates.Invisible;
            _buttonRight.Visibility = GlobalItems.WarningIndex < GlobalItems.Warnings.Count - 1 ? ViewStates.Visible : ViewStates.Invisible;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the action bar's up arrow, switched on by AddNavBar with true above; it
            // closes the screen like the back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
