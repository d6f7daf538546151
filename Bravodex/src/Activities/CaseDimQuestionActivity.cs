/*
 * Shows a one-question screen whose text and buttons depend on GlobalItems.DI.Known. If
 * GlobalItems.S is null, OnCreate hands off to UtilityClass.StartupPrep and returns before setting
 * any layout. Otherwise it fills and styles the shared parent_centertext layout and wires two
 * buttons. Next opens PhoneDimensionsActivity, while the left button, visible only when the value
 * is known, goes straight to CalibrateActivity.
 */
using System;

using Android.App;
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
  [Activity(Label = "CaseDimQuestionActivity", ScreenOrientation = ScreenOrientation.Portrait)]
  public class CaseDimQuestionActivity : AppCompatActivity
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

      var tvClose     = FindViewById<TextView>(Resource.Id.textTitle);
      // The layout's title view is not used here, and Gone also removes its space so the content
      // sits higher.
      tvClose.Visibility = ViewStates.Gone;

      var tvContent = FindViewById<TextView>(Resource.Id.textContent);
      // When known, three messages are joined by blank lines (two CRLF pairs each); otherwise the
      // question is followed only by the help-find message.
      if(GlobalItems.DI.Known)
      {
        tvContent.Text = GetString(Resource.String.msgCaseDimQuestion) + "\r\n\r\n" + GetString(Resource.String.msgCaseDimFormsPoints) + "\r\n\r\n" + GetString(Resource.String.msgCaseDimFormsPoints2);
      }
      else
      {
        tvContent.Text = GetString(Resource.String.msgCaseDimQuestion) + "\r\n\r\n" + GetString(Resource.String.msgCaseDimHelpFind);
      }
      tvContent.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
      tvContent.SetTextSize(ComplexUnitType.Sp, 22);
      // Top padding is 10% of GlobalItems.HeightDP (640 dp gives 64 dp), converted to pixels using
      // the screen density.
      int topGap = UtilityClass.ConvertDpToPixels(GlobalItems.HeightDP * 0.1f, Resources.DisplayMetrics.Density);
      tvContent.SetPadding(0, topGap, 0, 0);

      var butNext = FindViewById<Button>(Resource.Id.butNext);
      butNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.butNext), false);
      butNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
      butNext.SetTextSize(ComplexUnitType.Sp, 18);
      butNext.Click += ButNext_Click;

      var butLeft = FindViewById<Button>(Resource.Id.butLeft);
      butLeft.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.butProceed), false);
      butLeft.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
      butLeft.SetTextSize(ComplexUnitType.Sp, 18);
      butLeft.Click += ButLeft_Click;

      // Invisible, unlike Gone, keeps the left button's space in the layout, so the arrangement is
      // the same in both cases.
      if(GlobalItems.DI.Known)
      {
        butLeft.Visibility = ViewStates.Visible;  //option to just proceed if you know the dim
      }
      else
      { butLeft.Visibility = ViewStates.Invisible; }

      // The hardware volume keys adjust the media stream while this screen is in front.
      VolumeControlStream = Android.Media.Stream.Music;
    }

    protected override void OnResume()
    {
      base.OnResume();
      try
      {
        // If OnCreate returned early, _logoBanner is still null and this call throws; the catch
        // passes the exception to BravodexAnalytics instead of letting it escape.
        _logoBanner.RunAnimation(true);
      }
      catch(Exception e)
      {
        BravodexAnalytics.HandleException("CaseDimeQuestionActivity", "OnResume", e);
      }
    }

    private void ButLeft_Click(object sender, EventArgs e)
    {
      //proceed directly, assuming that user knows the case dimensions
      StartActivity(typeof(CalibrateActivity));
    }

    private void ButNext_Click(object sender, EventArgs e)
    {
      StartActivity(typeof(PhoneDimensionsActivity));
    }
  }
}
