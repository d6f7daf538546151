/*
 * Lists nearby Bravodex Bluetooth LE devices and lets the user pick one, which is saved to the
 * shared settings before the app moves on to ActivityVerifyBravodex. It also offers a help dialog
 * that sends an email with a settings file attached or opens an online help page. The scanner
 * lives in GlobalItems.mBLE: OnResume creates it and subscribes, and OnPause unsubscribes and
 * releases it. Its events fill a device list shown by BravodexDeviceAdapter and
 * BravodexDeviceViewHolder. A 333 ms timer pushes batched signal-level changes to the list and,
 * after a quiet countdown, checks location and Bluetooth and restarts scanning.
 * ActivityPhoneSupport is a separate screen that marks whether the phone has the motion sensors
 * and BLE support the app needs.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.App;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using Bravodex.Classes;
using Bravodex.Views;
using Android.Content;
using Java.IO;
using System.Threading.Tasks;

namespace Bravodex.Activities
{
    /// <summary>
    /// The custom action plus the default category lets an implicit intent start this screen.
    /// NoHistory drops the activity from the back stack once the user leaves it, for example after
    /// a device is chosen.
    /// </summary>
    [IntentFilter(new[] { "com.Bravodex.Bravodex.Pair" }, Categories = new[] { Intent.CategoryDefault })]
    [Activity(Label = "Pair Bravodex", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,NoHistory = true)]
    public class ActivityPairBravodex : AppCompatActivity, MediaPlayer.IOnCompletionListener
    {
        private LogoBannerView _logoBanner;
        private Button m_ButtonNext;
        private Button m_ButtonUsePhone;
        private Button m_B_Video;
        private TextView m_TV_SelectedDevice;
        private VideoView _videoView;

        private RecyclerView recyclerView;
        RecyclerView.LayoutManager layoutManager;
        private BravodexDeviceAdapter adapter;
        private List<BravodexDeviceInfo> devices;
        // The timer is created in OnResume and disposed in OnPause. Its Elapsed handler runs off
        // the UI thread, so every view change it makes goes through RunOnUiThread.
        private System.Timers.Timer rssiUpdateTimer;
        // Holds the positions of devices whose signal level changed. MBLE_DeviceFound adds to it,
        // and the timer tick drains it on the UI thread, so several RSSI reports between ticks
        // cause one refresh per queued index.
        private List<int> mListUpdates = new List<int>();

        // The value is counted in 333 ms timer ticks: 31 ticks is about 10.3 s without scan
        // activity before the next rescan check.
        private const int BLE_COUNTDOWN = 31;
        private int bleCountDown = BLE_COUNTDOWN;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the shared settings object is not loaded, control goes to StartupPrep and the
            // method returns before any view or field here is set up.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            SetContentView(Resource.Layout.activity_pair_bravodex);

            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBannerView);
            _logoBanner.ClearButtonRight();
            // The left banner button opens the help dialog. The report-issue option is hidden;
            // email support calls DoHelp(1) and online help calls DoHelp(2). DoHelp then closes
            // the dialog through m_HelpDialog.
            _logoBanner.LogoBannerButtonLeft += delegate
            {
                AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                var inflater = LayoutInflater;
                View view = inflater.Inflate(Resource.Layout.dialog_help, null);
                builder.SetView(view);
                
                var rb1 = view.FindViewById<RadioButton>(Resource.Id.radioButtonReportIssue);
                rb1.Visibility = ViewStates.Gone;
                var rb2 = view.FindViewById<RadioButton>(Resource.Id.radioButtonEmailSupport);
                rb2.Checked = false;
                rb2.Click += delegate (object s, EventArgs e1)
                {
                    DoHelp(1);
                };
                var rb3 = view.FindViewById<RadioButton>(Resource.Id.radioButtonOnlineHelp);
                rb3.Checked = false;
                rb3.Click += delegate (object s, EventArgs e1)
                {
                    DoHelp(2);
                };
                
                // The handler is empty because the negative button of an AlertDialog dismisses it
                // on its own.
                builder.SetNegativeButton(Resource.String.cancel, delegate (object s, DialogClickEventArgs ea)
                {

                });
                // The dialog is kept in a field so that DoHelp can cancel it after an option is
                // picked.
                m_HelpDialog = builder.Create();
                m_HelpDialog.Show();
            };

            TextView TV_Title = FindViewById<TextView>(Resource.Id.TV_Title_HoneSupport);
            TV_Title.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            TV_Title.SetTextSize(ComplexUnitType.Sp, 24);

            TextView TV_Desc = FindViewById<TextView>(Resource.Id.TV_Description);
            TV_Desc.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            TV_Desc.SetTextSize(ComplexUnitType.Sp, 22);

            m_ButtonNext = FindViewById<Button>(Resource.Id.But_Next);
            m_ButtonNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.ContinueWithoutPairing), false);
            m_ButtonNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            m_ButtonNext.SetTextSize(ComplexUnitType.Sp, 18);
            m_ButtonNext.Click += ButNext_Click;

            m_ButtonUsePhone = FindViewById<Button>(Resource.Id.ButLeft);
            m_ButtonUsePhone.Visibility = ViewStates.Invisible;

            _videoView = FindViewById<VideoView>(Resource.Id.videoView);
            m_B_Video = FindViewById<Button>(Resource.Id.but_v_step1);
            m_B_Video.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            m_B_Video.SetTextSize(ComplexUnitType.Sp, 18);
            m_B_Video.Click += M_B_Video_Click;

            m_TV_SelectedDevice = FindViewById<TextView>(Resource.Id.TV_SelectedDevice);

            // Auto-sizing lets the text shrink from 22 sp down to 14 sp in 1 sp steps so it fits.
            // It takes over from the fixed size set above.
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(TV_Desc, 14, 22, 1, (int)ComplexUnitType.Sp);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_Video, 10, 20, 1, (int)ComplexUnitType.Sp);

            // The continue button is shown only when a device name was saved earlier and the name
            // does not contain "none" in any letter case. A name like "Bravodex-12" shows the
            // button and the selected-device label; a name like "None" or an empty one hides the
            // button.
            if (string.IsNullOrEmpty(GlobalItems.S.BleDeviceName))
            {
                m_ButtonNext.Visibility = ViewStates.Invisible;
            }
            else
            {
                if (GlobalItems.S.BleDeviceName.Contains("none", StringComparison.OrdinalIgnoreCase))
                {
                    m_ButtonNext.Visibility = ViewStates.Invisible;
                }
                else
                {
                    m_ButtonNext.Visibility = ViewStates.Visible;
                    m_TV_SelectedDevice.Text = GetString(Resource.String.SelectedDevice) + " " + GlobalItems.S.BleDeviceName;
                }
            }

            recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            layoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(layoutManager);

            // Keeps the display awake while scanning and the looping video run.
            this.Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
        }

        private void M_B_Video_Click(object sender, EventArgs e)
        {

        }

        // The list is rebuilt on every start. A saved name starting with "Bravodex" is placed in
        // it first, so the earlier device shows up at once. Scan results with the same name then
        // update that entry instead of adding a second one.
        protected override void OnStart()
        {
            base.OnStart();
            
            devices = new List<BravodexDeviceInfo>();

            if(GlobalItems.S.BleDeviceName.StartsWith("Bravodex"))
            {
                devices.Add(new BravodexDeviceInfo() {DeviceName = GlobalItems.S.BleDeviceName});
            }
            
            // The adapter holds the same list instance, so items added in MBLE_DeviceFound appear
            // once the adapter is notified.
            adapter = new BravodexDeviceAdapter(this, devices);
            adapter.ItemClick += Adapter_ItemClick;
            recyclerView.SetAdapter(adapter);
        }

        protected override void OnStop()
        {
            base.OnStop();
            // The count is read before Clear because Clear sets Count to 0, and the adapter needs
            // the old range size.
            var i = devices.Count;
            devices.Clear();
            adapter.NotifyItemRangeRemoved(0, i);
        }

        // Event handlers are attached here and detached in OnPause. OnPause also sets
        // GlobalItems.mBLE to null, so the else branch only applies when a scanner was created
        // elsewhere.
        protected override void OnResume()
        {
            base.OnResume();

            if (GlobalItems.mBLE == null)
            {
                GlobalItems.mBLE = new BravodexBluetooth();
                GlobalItems.mBLE.DeviceFound += MBLE_DeviceFound;
                GlobalItems.mBLE.Scanning += MBLE_Scanning;
                GlobalItems.mBLE.Error += MBLE_Error;
            }
            else
            {
                GlobalItems.mBLE.DeviceFound += MBLE_DeviceFound;
                GlobalItems.mBLE.Scanning += MBLE_Scanning;
                GlobalItems.mBLE.Error += MBLE_Error;
            }
            GlobalItems.mBLE.PrepBLE();

            rssiUpdateTimer = new System.Timers.Timer();
            rssiUpdateTimer.Interval = 333;
            rssiUpdateTimer.Elapsed += RssiUpdateTimer_Elapsed;
            rssiUpdateTimer.Start();

            // With the counter at 2, the first tick leaves 1 and the second reaches 0. About 666
            // ms after resuming, the location and Bluetooth checks run and the first
            // StartBLE_FindDevices(10) call is made.
            bleCountDown = 2;

            _logoBanner.RunAnimation(true);
            _videoView.SetOnCompletionListener(this);
            // The android.resource URI is built from the package name and the raw resource id.
            // OnCompletion restarts playback, so the video loops.
            _videoView.SetVideoURI(Android.Net.Uri.Parse("android.resource://" + PackageName + "/" + Resource.Raw.p3pair));
            _videoView.Start();
        }

        // The error event may arrive off the UI thread, so the sound and the toast are posted to
        // it.
        private void MBLE_Error(object sender, BravodexBluetooth.BravodexBluetoothError e)
        {
            RunOnUiThread(() =>
            {
                GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                Toast.MakeText(this, "Bluetooth Error. Contact Support.", ToastLength.Long).Show();
            });
        }

        // Teardown mirrors OnResume. The timer is stopped, unsubscribed and disposed; the scanner
        // is stopped and unsubscribed, and the shared reference is cleared so the next OnResume
        // builds a fresh scanner.
        protected override void OnPause()
        {
            base.OnPause();
            rssiUpdateTimer.Stop();
            rssiUpdateTimer.Elapsed -= RssiUpdateTimer_Elapsed;
            rssiUpdateTimer.Dispose();
            rssiUpdateTimer = null;

            GlobalItems.mBLE.Stop();
            GlobalItems.mBLE.DeviceFound -= MBLE_DeviceFound;
            GlobalItems.mBLE.Scanning -= MBLE_Scanning;
            GlobalItems.mBLE.Error -= MBLE_Error;
            GlobalItems.mBLE = null;
        }
        
        // Seeking to 0 and starting again on each completion keeps the pairing video looping.
        public void OnCompletion(MediaPlayer mp)
        {
            _videoView.SeekTo(0);
            _videoView.Start();
        }

        // Matches the result against the list by name. For a known device, the MAC is refreshed
        // and its index is queued for redraw only when UpdateSignalLevel returns true. An unknown
        // device with a name gets its level computed and is appended. Results with an empty name
        // are ignored. Every call resets the countdown, so no rescan check happens while results
        // keep arriving.
        private void MBLE_DeviceFound(object sender, BravodexDeviceInfo e)
        {
            bool bFoundDevice = false;

            for (int i = 0; i < devices.Count; ++i)
            {
                var dev = devices[i];
                if (dev.DeviceName.CompareTo(e.DeviceName) == 0)
                {
                    // Only update our reference, do not change name
                    dev.DeviceMAC = e.DeviceMAC;

                    if (dev.UpdateSignalLevel(e.RSSI))
                    {
                        mListUpdates.Add(i);
                    }

                    bFoundDevice = true;
                    break;
                }
            }

            if (!bFoundDevice && !string.IsNullOrEmpty(e.DeviceName))
            {
                e.UpdateSignalLevel(e.RSSI);
                devices.Add(e);
                // The position is captured in a local so the UI-thread lambda notifies the index
                // this item was added at, not a later Count.
                int position = devices.Count - 1;
                RunOnUiThread(() =>
                {
                    adapter.NotifyItemInserted(position);

                });
            }

            // Resetting here means the rescan check fires only after about 10.3 s with no device
            // reports.
            bleCountDown = BLE_COUNTDOWN;
        }

        // A false value means a scan ended, and a new 10-unit scan starts right away, so scanning
        // is continuous. A true value only resets the countdown, so the timer does not restart a
        // scan that is already running.
        private void MBLE_Scanning(object sender, bool e)
        {
            if (!e)
            {
                GlobalItems.mBLE.StartBLE_FindDevices(10);
                return;
            }

            bleCountDown = BLE_COUNTDOWN;
        }

        // Each tick first flushes the queued row changes on the UI thread. It then counts down,
        // and at zero it resets the counter and runs the environment checks before rescanning.
        private void RssiUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (mListUpdates.Count > 0)
            {
                RunOnUiThread(() =>
                {
                    foreach (int i in mListUpdates)
                    {
                        adapter.NotifyItemChanged(i);
                    }

                    mListUpdates.Clear();
                });
            }
            
            if (--bleCountDown == 0)
            {
                bleCountDown = BLE_COUNTDOWN;

                try
                {
                    // The location check returns a nullable bool. Only an explicit false prompts
                    // the user to turn location on; null is skipped, and scanning still goes
                    // ahead.
                    var rslt = GlobalItems.mLH.IsLocationEnabled();
                    if (rslt != null)
                    {
                        if (rslt == false)
                        {
                            RunOnUiThread(() =>
                            {
                                GlobalItems.mLH.RequestLocationServiceEnable(this);
                            });
                        }
                    }

                    rslt = GlobalItems.mBLE.IsBluetoothEnabled();
                    // Here anything but true, null included, opens the system Bluetooth-enable
                    // request and skips the scan. The next try comes after another full countdown
                    // of about 10.3 s.
                    if (rslt != true)
                    {
                        RunOnUiThread(() =>
                        {
                            Intent enableIntent = new Intent(Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
                            StartActivity(enableIntent);
                        });
                        return;
                    }

                    GlobalItems.mBLE.StartBLE_FindDevices(10);
                }
                catch (Exception ex)
                {
                    // Exceptions are reported to analytics and not rethrown, so later ticks still
                    // run.
                    BravodexAnalytics.HandleException("ActivityPairBravodex", "RssiUpdateTimer_Elapsed()", ex);
                }
            }
        }

        // The argument is the adapter position of the tapped row. The name is saved and BLE use is
        // switched on, then the settings are persisted before the verification screen starts.
        // Because of NoHistory, this screen is then dropped from the back stack.
        private void Adapter_ItemClick(object sender, int e)
        {
            GlobalItems.S.BleDeviceName = devices[e].DeviceName;
            GlobalItems.S.FlagUseBLE = true;
            m_TV_SelectedDevice.Text = GetString(Resource.String.SelectedDevice) + " " + GlobalItems.S.BleDeviceName;
            m_ButtonNext.Visibility = ViewStates.Visible;
            GlobalItems.S.Save();

            StartActivity(typeof(ActivityVerifyBravodex));
        }

        // Continues with the device name already stored in settings. Saving first ensures the
        // stored settings are persisted before the verification screen reads them.
        private void ButNext_Click(object sender, EventArgs e)
        {
            GlobalItems.S.Save();
            StartActivity(typeof(ActivityVerifyBravodex));
        }

        #region Helps dialog
        // Option 1 starts the support email and option 2 opens the support URL in a viewer app.
        // Any other value only closes the dialog. Errors from closing the dialog are reported
        // rather than thrown.
        public void DoHelp(int option)
        {
            if (option == 1)
            {
                DoEmailSupport();
            }

            else if (option == 2)
            {
                Android.Net.Uri supportUrl = Android.Net.Uri.Parse((GetString(Resource.String.support_url)));
                Intent supportIntent = new Intent(Intent.ActionView, supportUrl);
                StartActivity(supportIntent);
            }

            try
            {
                m_HelpDialog.Cancel();
                m_HelpDialog = null;
            }
            catch (Exception e)
            {
                BravodexAnalytics.HandleException("ActivityPairBravodex", "DoHelp", e);
            }
        }
        private AndroidX.AppCompat.App.AlertDialog m_HelpDialog;

        // A toast is shown while a background task saves the settings data and builds a
        // send-multiple email intent. The intent has the support recipient, a subject, and a body
        // starting with the user id. On the UI thread the toast is then cancelled and an app
        // chooser is shown.
        private void DoEmailSupport()
        {
            Toast toast = Toast.MakeText(this, Resource.String.Databases, ToastLength.Long);
            toast.Show();
            
            string targetDir = Android.App.Application.Context.FilesDir.AbsolutePath;
            string path = System.IO.Path.Combine(targetDir, "Support");

            var task = new Task(() =>
            {
                UtilityClass.SaveData(GlobalItems.ToString(true), UtilityClass.MeasureSettingsFileName, this);

                #region Build email
                Intent email = new Intent(Intent.ActionSendMultiple);
                email.PutExtra(Intent.ExtraEmail, new string[] { GetString(Resource.String.email_aksel) });
                string subject = GetString(Resource.String.Email_Subject);
                email.PutExtra(Intent.ExtraSubject, subject);
                string userInfo = GetString(Resource.String.User_ID_colon) + ": " + GlobalItems.S.UserID + "\r\n\r\n";
                userInfo += GetString(Resource.String.Describe_the_problem_below) + "\r\n\r\n";
                email.PutExtra(Intent.ExtraText, userInfo);
                // The message/rfc822 type narrows the chooser to apps that handle email.
                email.SetType("message/rfc822");
                var uriList = new List<IParcelable>();

                // The attachment is looked up under FilesDir/Support with the settings file name.
                // If the file is missing, the email is sent with an empty attachment list.
                File settingsFile = new Java.IO.File(System.IO.Path.Combine(path, UtilityClass.MeasureSettingsFileName));
                if (settingsFile.Exists())
                {
                    settingsFile.SetReadable(true, true);
                    // FileProvider needs an authority matching a provider declared as the package
                    // name plus ".fileprovider". Otherwise GetUriForFile throws.
                    Android.Net.Uri settingsUri = FileProvider.GetUriForFile(this, PackageName + ".fileprovider", settingsFile);
                    uriList.Add(settingsUri);
                }
                email.PutParcelableArrayListExtra(Intent.ExtraStream, uriList);
                // This grants the receiving email app read access to the content URIs in
                // ExtraStream.
                email.SetFlags(ActivityFlags.GrantReadUriPermission);
                #endregion

                RunOnUiThread(() => {
                    toast.Cancel();
                    StartActivity(Intent.CreateChooser(email, GetString(Resource.String.SendEmail)));
                });
            });
            task.Start();
        }
        #endregion
    }

    /// <summary>
    /// Finds the row's name text and signal icon and styles the name. The name auto-sizes from 12
    /// sp up to 24 sp, or up to 20 sp when the screen is under 640 dp tall. Row taps are passed to
    /// the adapter's listener with the current position.
    /// </summary>
    internal class BravodexDeviceViewHolder : RecyclerView.ViewHolder
    {
        private Context context;
        private readonly int height;

        public TextView DeviceName { get; private set; }
        public ImageView SignalIcon { get; private set; }

        public BravodexDeviceViewHolder(View itemView, int height, Context context, Action<int> listener) : base(itemView)
        {
            this.context = context;
            this.height = height;

            DeviceName = itemView.FindViewById<TextView>(Resource.Id.TV_DeviceListName);
            SignalIcon = itemView.FindViewById<ImageView>(Resource.Id.IV_RssiLevel);

            int maxTextSize = 24;

            if (GlobalItems.HeightDP < 640)
            {
                maxTextSize = 20;
            }

            DeviceName.TextSize = 18;
            DeviceName.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            DeviceName.SetTextColor(new Color(ContextCompat.GetColor(context, Resource.Color.formfield)));
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(DeviceName, 12, maxTextSize, 1, (int)ComplexUnitType.Sp);    // setAutoSizeTextTypeUniformWithConfiguration(TextView textView, int autoSizeMinTextSize, int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit)

            // LayoutPosition is read at click time, so the position passed on is current even
            // after rows were inserted above.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }

    /// <summary>
    /// The adapter works on the activity's device list directly. Each change to that list must be
    /// followed by a matching Notify call for the rows to update.
    /// </summary>
    internal class BravodexDeviceAdapter : RecyclerView.Adapter 
    {
        public event EventHandler<int> ItemClick;

        public List<BravodexDeviceInfo> devices;
        public Activity activity;
        public int itemHeight;

        public BravodexDeviceAdapter(Activity activity, List<BravodexDeviceInfo> devices)
        {
            this.devices = devices;
            this.activity = activity;
            // Sets itemHeight to half the screen width in dp, converted to pixels for the display
            // density. For example, a 360 dp wide screen gives 180 dp.
            this.itemHeight = UtilityClass.ConvertDpToPixels(GlobalItems.WidthDP * 0.5f,activity.Resources.DisplayMetrics.Density);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
          int layout = Resource.Layout.item_bravodex_device;
                
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(layout, parent, false);

            return new BravodexDeviceViewHolder(itemView, itemHeight, activity, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder vh, int position)
        {
            var dev = devices[position];
            BravodexDeviceViewHolder holder = vh as BravodexDeviceViewHolder;
            holder.DeviceName.Text = dev.DeviceName; 
            // Signal levels 0 to 4 map to the five signal icons. Any other value leaves the icon
            // unchanged.
            switch(dev.SignalLevel)
            {
                case 0:
                    holder.SignalIcon.SetImageResource(Resource.Drawable.ic_signal0);
                    break;
                case 1:
                    holder.SignalIcon.SetImageResource(Resource.Drawable.ic_signal1);
                    break;
                case 2:
                    holder.SignalIcon.SetImageResource(Resource.Drawable.ic_signal2);
                    break;
                case 3:
                    holder.SignalIcon.SetImageResource(Resource.Drawable.ic_signal3);
                    break;
                case 4:
                    holder.SignalIcon.SetImageResource(Resource.Drawable.ic_signal4);
                    break;
            }
        }

        public override int ItemCount => devices.Count;

        /// <summary>
        /// Raises ItemClick with the row position. The activity uses it to index its device list.
        /// </summary>
        void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }
    }

    /// <summary>
    /// Shows whether the phone has the sensors and Bluetooth LE support the app needs. It offers
    /// either Next (first-run flow) or Cancel.
    /// </summary>
    [Activity(Label = "ActivityPhoneSupport", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityPhoneSupport : AppCompatActivity
    {
        private LogoBannerView _logoBanner;
        
        private ImageView ivIconPhone;
        private TextView tvPhone;
        private TextView tvAccel;
        private TextView tvGyro;
        private ImageView ivIconBravodex;
        private TextView tvBravodex;
        private TextView tvBluetooth;
        private bool mFlagShowNext;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            // An explicit ShowNext extra decides the outcome. Without it, Next is shown on a first
            // run unless the user is returning to the measuring flow.
            mFlagShowNext = false;
            if (Intent.HasExtra("ShowNext"))
            {
                mFlagShowNext = Intent.GetBooleanExtra("ShowNext", false);
            }
            else
            {
                mFlagShowNext = (GlobalItems.S.FlagFirstTime && (!GlobalItems.FlagBackToMeasureUsing));
            }

            SetContentView(Resource.Layout.activity_phone_support);

            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logoBannerView);
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();

            TextView TV_Title = FindViewById<TextView>(Resource.Id.TV_Title_HoneSupport);
            TV_Title.SetTypeface(GlobalItems.tfAvenirBlack, TypefaceStyle.Normal);
            TV_Title.SetTextSize(ComplexUnitType.Sp, 24);

            FindViewById<RelativeLayout>(Resource.Id.rlHeading).Visibility = ViewStates.Visible;

            ivIconPhone = FindViewById<ImageView>(Resource.Id.iconPhone);
            ivIconBravodex = FindViewById<ImageView>(Resource.Id.iconBravodex);
            tvPhone = FindViewById<TextView>(Resource.Id.phoneText);
            tvBravodex = FindViewById<TextView>(Resource.Id.bravodexText);
            tvAccel = FindViewById<TextView>(Resource.Id.accelText);
            tvGyro = FindViewById<TextView>(Resource.Id.gyroText);
            tvBluetooth = FindViewById<TextView>(Resource.Id.blueText);

            // Set media volume stream as our Bravodex sound... so that it adjusts when you press hardware buttons
            VolumeControlStream = Stream.Music;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // OnResume still runs after OnCreate returned early, so settings are checked again
            // before views that were never looked up are used.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            Button ButNext = FindViewById<Button>(Resource.Id.But_Next);
            ButNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.ContinueWithoutPairing), false);
            ButNext.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            ButNext.SetTextSize(ComplexUnitType.Sp, 18);
            // Removing the handler before adding it keeps repeated resumes from attaching
            // ButNext_Click more than once.
            ButNext.Click -= ButNext_Click;
            ButNext.Click += ButNext_Click;
            // Exactly one of Next and Cancel is visible, depending on mFlagShowNext.
            ButNext.Visibility = mFlagShowNext ? ViewStates.Visible : ViewStates.Gone;
            
            Button ButLeft = FindViewById<Button>(Resource.Id.ButLeft);
            ButLeft.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Cancel), true);
            ButLeft.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            ButLeft.SetTextSize(ComplexUnitType.Sp, 18);
            ButLeft.Click -= ButLeft_Click;
            ButLeft.Click += ButLeft_Click;
            ButLeft.Visibility = (!mFlagShowNext) ? ViewStates.Visible : ViewStates.Gone;

            _logoBanner.RunAnimation(true);

            // All four flags true gives a check mark. Otherwise the phone gets an X. For the
            // accelerometer, index 1 true shows the plain name, index 0 alone shows "not
            // available", and neither shows "not present". Indexes 3 and 2 drive the gyroscope
            // text the same way.
            var sensorInfo = SensorHandler.CheckSensors(this);
            if (sensorInfo[0] && sensorInfo[1] && sensorInfo[2] && sensorInfo[3])
            {
                ivIconPhone.SetImageResource(Resource.Drawable.check);
                tvPhone.SetTextColor(new Color(GetColor(Resource.Color.formfield)));
                tvAccel.Text = GetString(Resource.String.Accelerometer);
                tvGyro.Text = GetString(Resource.String.Gyroscope);
            }
            else
            {
                ivIconPhone.SetImageResource(Resource.Drawable.x);
                tvPhone.SetTextColor(Color.Red);
                if (sensorInfo[1])
                {
                    tvAccel.Text = GetString(Resource.String.Accelerometer);
                }
                else
                {
                    if (sensorInfo[0])
                    {
                        tvAccel.Text = GetString(Resource.String.AccelerometerNotAvailable);
                    }
                    else
                    {
                        tvAccel.Text = GetString(Resource.String.AccelerometerNotPresent);
                    }
                }
                if (sensorInfo[3])
                {
                    tvGyro.Text = GetString(Resource.String.Gyroscope);
                }
                else
                {
                    if (sensorInfo[2])
                    {
                        tvGyro.Text = GetString(Resource.String.GyroscopeNotAvailable);
                    }
                    else
                    {
                        tvGyro.Text = GetString(Resource.String.GyroscopeNotPresent);
                    }
                }
            }
            // Check Bluetooth support
            if (PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureBluetoothLe))
            {
                // Only the hardware feature is checked; whether Bluetooth is switched on is not
                // tested here.
                ivIconBravodex.SetImageResource(Resource.Drawable.check);
                tvBravodex.SetTextColor(new Color(GetColor(Resource.Color.formfield)));
                tvBluetooth.Text = GetString(Resource.String.Bluetooth);
            }
            else
            {
                ivIconBravodex.SetImageResource(Resource.Drawable.x);
                tvBravodex.SetTextColor(Color.Red);
                tvBluetooth.Text = GetString(Resource.String.BLE_NOT_PRESENT);
            }
        }

        /// <summary>
        /// Closes this screen and returns to the previous one.
        /// </summary>
        private void ButLeft_Click(object sender, EventArgs e)
        {
            Finish();
        }

        private void ButNext_Click(object sender, EventArgs e)
        {
            // Starts the welcome screen without finishing this one, so Back returns here.
            StartActivity(typeof(WelcomeUnitsActivity));
        }
    }
}
