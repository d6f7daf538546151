/*
 * Shows a static about screen in the shared parent_centertext layout, with a styled title, one
 * paragraph and a single Next button that opens ActivityPhoneSupport. OnCreate and OnResume both
 * check GlobalItems.S first. When it is null, they call UtilityClass.StartupPrep and return
 * without touching any view.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;

using Bravodex.Classes;
using Bravodex.Views;


namespace Bravodex.Activities
{
  [Activity(Label = "HowWorksActivity", ScreenOrientation = ScreenOrientation.Portrait)]
  public class HowWorksActivity : AppCompatActivity
  {
    private LogoBannerView _logoBanner;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      if (GlobalItems.S == null)  //g lobals have been lost
      {
        UtilityClass.StartupPrep(this);
        return;
      }

      SetContentView(Resource.Layout.parent_centertext);
      _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBanner);
      _logoBanner.ClearButtonLeft();
      _logoBanner.ClearButtonRight();

      var tvTitle     = FindViewById<TextView>(Resource.Id.textTitle);
      tvTitle.Text    = GetString(Resource.String.msgHeaderAbout);
      tvTitle.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
      tvTitle.SetTextSize(ComplexUnitType.Sp, 24);

      var tvContent = FindViewById<TextView>(Resource.Id.textContent);
      tvContent.Text = GetString(Resource.String.msgHowWorksPara1);
      tvContent.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
      tvContent.SetTextSize(ComplexUnitType.Sp, 18);

      var butNext = FindViewById<Button>(Resource.Id.butNext);
      butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.butNext), false);
      butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
      butNext.SetTextSize(ComplexUnitType.Sp, 18);
      butNext.Click += ButNext_Click;

      var butLeft = FindViewById<Button>(Resource.Id.butLeft);
      // Invisible keeps the unused left button's space in the layout.
      butLeft.Visibility = ViewStates.Invisible;

      VolumeControlStream = Android.Media.Stream.Music;
    }

    protected override void OnResume()
    {
      base.OnResume();

      // Repeating the check here keeps RunAnimation from running on a null _logoBanner when
      // OnCreate returned early.
      if (GlobalItems.S == null)  //g lobals have been lost
      {
        UtilityClass.StartupPrep(this);
        return;
      }

      _logoBanner.RunAnimation(true);
    }

    private void ButNext_Click(object sender, EventArgs e)
    {
      Intent i = new Intent(this, typeof(ActivityPhoneSupport));
      // The target activity receives a boolean extra under the key "ShowNext", so the key must
      // match what that activity reads.
      i.PutExtra("ShowNext", true);
      StartActivity(i);
    }

  }
}
