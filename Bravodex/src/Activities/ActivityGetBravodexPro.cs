/*
 * Shows a full-screen prompt pointing the user to a separate app and decides when that prompt is
 * due. ShouldShowGetBravodexProPrompt checks a stored date, the stored module count and whether
 * the other app is installed. OnResume moves that date 14 days ahead, so showing the screen once
 * silences the check for two weeks. The download button opens a web link taken from a string
 * resource.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Bravodex.Classes;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Util;
using Android.Graphics;
using static Android.Content.ClipData;
using static Android.Graphics.ColorSpace;
using Android.Content.Res;

namespace Bravodex.Activities
{
    [Activity(Label = "ActivityGetBravodexPro", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityGetBravodexPro : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// True only when the stored date has passed, at least one module is stored (unless
        /// ignoreBravodexModuleCount is set), and the other app is not installed.
        /// </summary>
        public static bool ShouldShowGetBravodexProPrompt(bool ignoreBravodexModuleCount = false)
        {
            bool show = false;

            //1. host has modules to warrant the prompt
            //2. guide user to Bravodex Pro when they reach elements where the free version no longer works
            if ((GlobalItems.S.ShowGetMProAfterThisDate.CompareTo(DateTime.Now) < 0))
            {
                if (ignoreBravodexModuleCount || GlobalItems.Bravodexs.Count > 0)
                {
                    if (!UtilityClass.IsBravodex2020Installed())
                    {
                        show = true;
                    }
                }
            }

            return show;
        }
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without loaded settings, startup preparation runs and creation stops here, before
            // any layout is set.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            if (GlobalItems.FlagPrepStandardSizes)
            {
                UtilityClass.PrepStandardSizes(Resources.DisplayMetrics);
            }

            Log.Debug("AGMP", "Screensize: " + GlobalItems.HeightDP.ToString() + "x" + GlobalItems.WidthDP.ToString());

            SetContentView(Resource.Layout.activity_get_bravodex_pro);

            Button buttonClose = FindViewById<Button>(Resource.Id.CloseGetMProButton);
            Button buttonDownload = FindViewById<Button>(Resource.Id.DownloadMProButton);

            TextView textViewHeader = FindViewById<TextView>(Resource.Id.GetMProHeader);
            TextView textViewBody = FindViewById<TextView>(Resource.Id.GetMProTip);

            View ladyImage = FindViewById<ImageView>(Resource.Id.imageViewLinda4);

            if (GlobalItems.FlagGetMProNewUser)
            {
                textViewHeader.Text = GetString(Resource.String.DownloadMProTitleNewUser);
                textViewBody.Text = GetString(Resource.String.DownloadMProTitleBodyNewUser);
            }
            else
            {
                textViewHeader.Text = GetString(Resource.String.DownloadMProTitle);
                textViewBody.Text = GetString(Resource.String.DownloadMProTitleBody);
            }

            buttonClose.Click += CloseButton_Click;
            buttonDownload.Click += DownloadButton_Click;

            // The image height is 20% of the shorter screen side, converted from dp to pixels.
            // Example: 360 dp at density 3 gives 360*3*0.2 = 216 px.
            var layoutParam = (LinearLayout.LayoutParams)ladyImage.LayoutParameters;
            layoutParam.Height = (int)Math.Round(Math.Min(GlobalItems.WidthDP, GlobalItems.HeightDP) * (Resources.DisplayMetrics.Density) * .2f);
            ladyImage.LayoutParameters = layoutParam;

            Log.Debug("AGMP","Text Size: "  + (textViewHeader.TextSize).ToString());
            Log.Debug("AGMP","Text Size: "  + (textViewBody.TextSize).ToString());
            Log.Debug("AGMP","Text Size: "  + (buttonDownload.TextSize).ToString());
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, not just the first. The new-user text therefore appears only
            // once, and the new due date is persisted right away.
            GlobalItems.FlagGetMProNewUser = false;
            GlobalItems.S.ShowGetMProAfterThisDate = DateTime.Now.AddDays(14.0);
            GlobalItems.S.Save();
        }

        private void DownloadButton_Click(object sender, EventArgs e)
        {
            String text = GetString(Resource.String.BravodexProURL);

            Android.Net.Uri myWebLink = Android.Net.Uri.Parse(text);
            Intent myWebIntent = new Intent(Intent.ActionView, myWebLink);



            // Opens the link directly when an app can handle it. Otherwise it tries a chooser
            // titled with the link text, and plays a cancel sound only when no chooser is created.
            if (myWebIntent.ResolveActivity(PackageManager) != null)
            {
                StartActivity(myWebIntent);
                return;
            }

            Intent chooserIntent = Intent.CreateChooser(myWebIntent, text);
            if (chooserIntent != null)
            {
                StartActivity(chooserIntent);
                return;
            }
            
            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
