using System;
using System.Globalization;

using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Widget;

using Bravodex.Classes;
using Bravodex.Views;

namespace Bravodex.Activities
{
    [Activity(Label = "About", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AboutActivity : AppCompatActivity, View.IOnClickListener
    {
        /// <summary>
        /// Custom SettingsButton rows; OnClick tells them apart by comparing the clicked view's Id
        /// with each row's Id.
        /// </summary>
        private SettingsButton _buttonHelpTips;
        private SettingsButton _buttonPrivacy;
        private SettingsButton _buttonWhatsNew;
        private TextView _textVersion;
        private TextView _textCopyright;
        private TextView _textPatents;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the shared state is not ready yet, the work is handed to
            // UtilityClass.StartupPrep and the method returns before any layout or lookup, so
            // every field stays null.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            SetContentView(Resource.Layout.about);

            UtilityClass.AddNavBar(this, GetString(Resource.String.label_action_about), true);

            _buttonHelpTips = FindViewById<SettingsButton>(Resource.Id.buttonHelpTips);
            _buttonPrivacy = FindViewById<SettingsButton>(Resource.Id.buttonPrivacy);
            _buttonWhatsNew = FindViewById<SettingsButton>(Resource.Id.buttonWhatsNew);
            _textVersion = FindViewById<TextView>(Resource.Id.aboutTextVersion);
            _textCopyright = FindViewById<TextView>(Resource.Id.aboutTextCopyright);
            _textPatents = FindViewById<TextView>(Resource.Id.aboutTextPatents);

            // The three rows get the same text sizes; only the label and the URL chosen in OnClick
            // differ.
            _buttonHelpTips.MainText = GetString(Resource.String.privacy_description_2);
            _buttonHelpTips.MainTextSize = 20;
            _buttonHelpTips.RightArrowTextSize = 24;
            _buttonHelpTips.SetOnClickListener(this);

            _buttonPrivacy.MainText = GetString(Resource.String.privacy_description_3);
            _buttonPrivacy.MainTextSize = 20;
            _buttonPrivacy.RightArrowTextSize = 24;
            _buttonPrivacy.SetOnClickListener(this);

            _buttonWhatsNew.MainText = GetString(Resource.String.fab_whatsnew);
            _buttonWhatsNew.MainTextSize = 20;
            _buttonWhatsNew.RightArrowTextSize = 24;
            _buttonWhatsNew.SetOnClickListener(this);

            //get version info
            string version = string.Format("{0}: ", GetString(Resource.String.about_version));
            // The label, the version name and the version code are joined, e.g. name 1.2 and code
            // 34 give "<label>: 1.2 (34)".
            version += Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
            // PackageInfoCompat reads the long version code in a way that works across Android API
            // levels.
            long thenumber = AndroidX.Core.Content.PM.PackageInfoCompat.GetLongVersionCode(PackageManager.GetPackageInfo(PackageName, 0));
            version += string.Format(" ({0})", thenumber.ToString());
            _textVersion.Text = version;
            _textCopyright.Text = GetString(Resource.String.about_copyright).Replace("2017", DateTime.Now.Year.ToString(CultureInfo.InvariantCulture));
            _textPatents.Text = GetString(Resource.String.about_patents);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool handled = false;
            // Only this item is handled; any other item returns false so it is not consumed here.
            if ((item.ItemId == 16908332)) //Android.R.id.Home)
            {
                Finish();
                handled = true;
            }
            return handled;
        }

        public void OnClick(View v)
        {
            // Stays empty if the clicked view matches no row, and then nothing is opened.
            string url = string.Empty;
            if (v.Id == _buttonHelpTips.Id)
            {
                _buttonHelpTips.TriggerFlash();
                url = GetString(Resource.String.help_tips_url);
            }
            else if (v.Id == _buttonPrivacy.Id)
            {
                _buttonPrivacy.TriggerFlash();
                url = GetString(Resource.String.privacy_url);
            }
            else if (v.Id == _buttonWhatsNew.Id)
            {
                _buttonWhatsNew.TriggerFlash();
                url = GetString(Resource.String.whats_new_url);
            }

            if (!string.IsNullOrEmpty(url))
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse(url);

                var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);

                // ResolveActivity returns null when no installed app can view the URI, so the
                // plain intent is started only if something can handle it.
                if (intent.ResolveActivity(PackageManager) != null)
                {
                    StartActivity(intent);
                }
                else
                {
                    // Fallback: a chooser titled with the URL itself.
                    Android.Content.Intent chooser = Android.Content.Intent.CreateChooser(intent, url);

                    // If no chooser could be built, a cancel sound plays and nothing opens.
                    if (chooser != null)
                        StartActivity(chooser);
                    else
                        GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                }
            }
        }
    }
}
