/*
 * Screen where the user chooses between measuring with the phone's own sensors and measuring with
 * a Bluetooth LE device. On each resume it checks three permissions. Only when all are granted
 * does it re-evaluate whether the phone sensors and BLE are available, storing the answers in
 * AllowPhone and AllowBravodex. Those flags decide whether each option shows a done icon or a
 * "requirements not met" overlay. They also decide what a tap does: open the support screen, or
 * write the chosen mode into GlobalItems.S and move on. The image, labels and overlay of each
 * option all share one click handler.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Content;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Android.Views;
using Bravodex.Classes;
using Newtonsoft.Json;
using ZalleVik;

namespace Bravodex.Activities
{
    [Activity(Label = "ActivityMeasureUsing", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityMeasureUsing : AppCompatActivity
    {
        /// <summary>
        /// Request code passed with RequestPermissions. OnRequestPermissionsResult does not check
        /// it.
        /// </summary>
        const int ReqPermId = 100;
        //
        private Bravodex.Views.LogoBannerView _logoBanner;
        private ImageView imPhone;
        private ImageView imBravodexONE;
        private ImageView ivP;
        private ImageView ivMO;
        private Button butIntro;
        /// <summary>
        /// Both flags start false and are set only inside OnResume after permissions pass. Until
        /// then, every option tap routes to ActivityPhoneSupport.
        /// </summary>
        private bool AllowPhone = false;
        private bool AllowBravodex = false;
        /// <summary>
        /// Ensures the system permission request is made at most once per instance. Later resumes
        /// with missing permissions just return false.
        /// </summary>
        private bool PermissionsRequested = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_measure_using);
            _logoBanner = FindViewById<Bravodex.Views.LogoBannerView>(Resource.Id.logoBanner);
            // The banner's side buttons are removed on this screen.
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();
            //
            TextView tvLbl = FindViewById<TextView>(Resource.Id.tvUse);
            tvLbl.SetTypeface(GlobalItems.tfAvenirMedium, Android.Graphics.TypefaceStyle.Normal);
            tvLbl.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
            //
            FindViewById<Button>(Resource.Id.butMLite).Visibility = ViewStates.Gone;
            FindViewById<Button>(Resource.Id.butMPro).Visibility = ViewStates.Gone;
            FindViewById<Button>(Resource.Id.butLoginRegister).Click += ButLM_Click;
            //
            butIntro = FindViewById<Button>(Resource.Id.butIntro);
            butIntro.Click += ButIntro_Click;
            imBravodexONE = FindViewById<ImageView>(Resource.Id.imBravodexONE);
            imPhone = FindViewById<ImageView>(Resource.Id.imPhone);
            imBravodexONE.Click += ImBravodexONE_Click;
            imPhone.Click += ImPhone_Click;

            TextView tvMO = FindViewById<TextView>(Resource.Id.tvBravodexONE);
            TextView tvMOOS = FindViewById<TextView>(Resource.Id.tvBravodexOneOS);
            ivMO = FindViewById<ImageView>(Resource.Id.ivBravodexONE);
            tvMO.Click += ImBravodexONE_Click;
            tvMOOS.Click += ImBravodexONE_Click;
            ivMO.Click += ImBravodexONE_Click;

            TextView tvP = FindViewById<TextView>(Resource.Id.tvPhone);
            TextView tvPN = FindViewById<TextView>(Resource.Id.tvPhoneName);
            ivP = FindViewById<ImageView>(Resource.Id.ivPhone);
            tvP.Click += ImPhone_Click;
            tvPN.Click += ImPhone_Click;
            ivP.Click += ImPhone_Click;

            // Overlays start hidden. OnResume decides whether to show them.
            View vMORQ = FindViewById<View>(Resource.Id.viewBravodexONE);
            View vPRQ = FindViewById<View>(Resource.Id.viewPhone);
            vMORQ.Click += ImBravodexONE_Click;
            vMORQ.Visibility = ViewStates.Gone;
            vPRQ.Click += ImPhone_Click;
            vPRQ.Visibility = ViewStates.Gone;
            //
            tvMOOS.Text = "";
            tvPN.Text = "";
            // Hardware volume keys adjust the music stream while this screen is in front.
            VolumeControlStream = Android.Media.Stream.Music;
        }

        /// <summary>
        /// The intro intent is built by ActivityIntroBravodexDevice.SetupIntent with false as its
        /// second argument.
        /// </summary>
        private void ButIntro_Click(object sender, EventArgs e)
        {
            var i = ActivityIntroBravodexDevice.SetupIntent(this, false);
            StartActivity(i);
        }

        private void ButLM_Click(object sender, EventArgs e)
        {
            // Sets FlagBackToMeasureUsing, then opens the support screen with ShowNext false. This
            // matches the unavailable-option path.
            GlobalItems.FlagBackToMeasureUsing = true;
            var i = new Intent(this, typeof(ActivityPhoneSupport));
            i.PutExtra("ShowNext", false);
            StartActivity(i);
        }

        /// <summary>
        /// When the phone is not allowed, the tap opens the support screen instead. Otherwise it
        /// selects phone mode: BLE off, phone on, point-to-point off. It also copies
        /// GlobalItems.DI.Name into BleDeviceName.
        /// </summary>
        private void ImPhone_Click(object sender, EventArgs e)
        {
            if (AllowPhone == false)
            {
                GlobalItems.FlagBackToMeasureUsing = true;
                var i = new Intent(this, typeof(ActivityPhoneSupport));
                i.PutExtra("ShowNext", false);
                StartActivity(i);
                return;
            }
            GlobalItems.FlagGetMProNewUser = false;
            GlobalItems.S.BleDeviceName = GlobalItems.DI.Name;
            GlobalItems.S.FlagUseBLE = false;
            GlobalItems.S.FlagUsePhone = true;
            GlobalItems.S.FlagObjPoint2Point = false;

            // Settings are saved before navigating. A first run or an uncalibrated setup goes to
            // CaseDimQuestionActivity. Otherwise this screen simply finishes.
            GlobalItems.S.Save();
            if (GlobalItems.S.FlagFirstTime || GlobalItems.S.FlagCalibrated == false)
            {
                var i = new Intent(this, typeof(CaseDimQuestionActivity));
                // ClearTop removes any activities above an existing CaseDimQuestionActivity in the
                // task.
                i.AddFlags(ActivityFlags.ClearTop);
                StartActivity(i);
                return;
            }
            else
                Finish();
        }

        /// <summary>
        /// When BLE is not allowed, the tap opens the support screen. Otherwise it selects device
        /// mode: BLE on, phone off, point-to-point on. This handler never finishes this screen, so
        /// it stays beneath the next one.
        /// </summary>
        private void ImBravodexONE_Click(object sender, EventArgs e)
        {
            if (AllowBravodex == false)
            {
                GlobalItems.FlagBackToMeasureUsing = true;
                var i = new Intent(this, typeof(ActivityPhoneSupport));
                i.PutExtra("ShowNext", false);
                StartActivity(i);
                return;
            }
            GlobalItems.S.FlagUseBLE = true;
            GlobalItems.S.FlagUsePhone = false;
            GlobalItems.S.FlagObjPoint2Point = true;

            // Any open BLE connection is stopped first. A failure here is reported to analytics
            // and does not block navigation.
            try
            {
                if ((GlobalItems.mBLE != null) && (GlobalItems.mBLE.IsConnected()))
                {
                    GlobalItems.mBLE.Stop();
                }
            }
            catch (System.Exception ee)
            {
                BravodexAnalytics.HandleException("ActivityMeasureUsing", "ImBravodexONE_Click", ee, null);
            }
            // A first run with the pro prompt enabled goes to ActivityGetBravodexPro. Otherwise a
            // UserID_DB of 0 goes to login/register. Any other ID goes straight to the module
            // list.
            if (GlobalItems.S.FlagFirstTime && ActivityGetBravodexPro.ShouldShowGetBravodexProPrompt(true))
            {
                StartActivity(typeof(ActivityGetBravodexPro));
            }
            else if (GlobalItems.S.UserID_DB == 0)
            {
                StartActivity(typeof(ActivityLoginRegister));
            }
            else
                StartActivity(typeof(ActivityModuleList));
        }

        protected override void OnResume()
        {
            base.OnResume();
            //re-opening app needs this    
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            _logoBanner.RunAnimation(true);
            //
            butIntro.Visibility = GlobalItems.Bravodexs.Count > 0
                ? ViewStates.Visible
                : ViewStates.Invisible;

            // AllowPhone and AllowBravodex are recomputed only when every permission is already
            // granted. Otherwise they keep their earlier values.
            if (CheckAndGetPermissions())
            {
                var sensorsOk = SensorHandler.CheckSensors(this);
                // The phone qualifies only if all four sensor checks pass. For example, [true,
                // true, false, true] gives false.
                AllowPhone = sensorsOk[0] && sensorsOk[1] && sensorsOk[2] && sensorsOk[3];
                // The device option needs the system BLE feature.
                AllowBravodex = Android.App.Application.Context.PackageManager.HasSystemFeature("android.hardware.bluetooth_le");
            }

            var tvMOUnavailable = FindViewById<TextView>(Resource.Id.tvBravodexOneOS);
            var viewMOUnavailable = FindViewById<View>(Resource.Id.viewBravodexONE);
            var tvPhoneUnavailable = FindViewById<TextView>(Resource.Id.tvPhoneName);
            var viewPhoneUnavailable = FindViewById<View>(Resource.Id.viewPhone);

            // An allowed option gets the teal done icon and a hidden overlay. A blocked one shows
            // the requirements text and the overlay that routes taps to support.
            if (AllowPhone)
            {
                ivP.SetImageDrawable(GetDrawable(Resource.Drawable.ic_48_done_teal));
                tvPhoneUnavailable.Text = "";
                viewPhoneUnavailable.Visibility = ViewStates.Gone;
            }
            else
            {
                tvPhoneUnavailable.Text = GetString(Resource.String.RequirementsNotMet);
                viewPhoneUnavailable.Visibility = ViewStates.Visible;
            }
            if (AllowBravodex)
            {
                ivMO.SetImageDrawable(GetDrawable(Resource.Drawable.ic_48_done_teal));
                tvMOUnavailable.Text = "";
                viewMOUnavailable.Visibility = ViewStates.Gone;
            }
            else
            {
                tvMOUnavailable.Text = GetString(Resource.String.RequirementsNotMet);
                viewMOUnavailable.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Returns true only when no permission is missing. As a side effect, GPS is started every
        /// time fine location is found granted. When permissions are missing, it requests them once
        /// and returns false. Results arrive asynchronously and are used on the next OnResume.
        /// Example: location granted, Bluetooth admin and internet missing, so GPS starts, two
        /// permissions are requested, and the method returns false.
        /// </summary>
        private bool CheckAndGetPermissions()
        {
            List<string> permissions = new List<string>();
            if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                permissions.Add(Android.Manifest.Permission.AccessFineLocation);
            }
            else
            {
                GlobalItems.mLH.StartGPS(this);
            }
            if (CheckSelfPermission(Android.Manifest.Permission.BluetoothAdmin) != Permission.Granted)
            {
                permissions.Add(Android.Manifest.Permission.BluetoothAdmin);
            }
            if (CheckSelfPermission(Android.Manifest.Permission.Internet) != Permission.Granted)
            {
                permissions.Add(Android.Manifest.Permission.Internet);
            }
            if (permissions.Count == 0)
            {
                return true;
            }
            if (PermissionsRequested)
            {
                return false;
            }
            PermissionsRequested = true;

            // If the system suggests a rationale for any of the three, a dialog explains first. OK
            // sends the request and dismiss sends nothing. Either way this call returns false.
            if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation) ||
                ShouldShowRequestPermissionRationale(Android.Manifest.Permission.BluetoothAdmin) ||
                ShouldShowRequestPermissionRationale(Android.Manifest.Permission.Internet))
            {
                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                builder.SetMessage(Resource.String.NeedAllPermissions);
                builder.SetNegativeButton(Resource.String.dismiss, delegate { });
                builder.SetPositiveButton(Resource.String.OK, (s, e) =>
                {
                    RequestPermissions(permissions.ToArray(), ReqPermId);
                });
                builder.Create().Show();
            }
            else
            {
                RequestPermissions(permissions.ToArray(), ReqPermId);
            }
            return false;
        }

        /// <summary>
        /// Loops over the shorter of the two arrays so a mismatch cannot index past either one. A
        /// newly granted fine location starts GPS. The allow flags wait for the next OnResume.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, 
                                                        [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            int count = permissions.Length;
            if (grantResults.Length < count)
            {
                count = grantResults.Length;
            }
            for (int i = 0; i < count; i++)
            {
                if ((permissions[i] == Android.Manifest.Permission.AccessFineLocation) &&
                    (grantResults[i] == Android.Content.PM.Permission.Granted))
                {
                    GlobalItems.mLH.StartGPS(this);
                }
            }
        }
    }
}
