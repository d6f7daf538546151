/*
 * Runs a screen that finds a Bravodex Bluetooth module and decides whether this user may use it. A
 * background task in OnResume starts the Bluetooth object and polls every 100 ms until event
 * handlers have supplied the module's serial number and firmware version. It then checks the local
 * module list (trusting entries validated within the last 7 days) and otherwise asks
 * SensorHandler.ValidateModule and the web service. Each outcome is stored in m_NextStep, which
 * the Next button later acts on: go on to the caller's screen, retry with a password dialog, or
 * close. OnPause cancels the polling and either releases the Bluetooth object or hands it to
 * GlobalItems when verification succeeded.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Views;
using Newtonsoft.Json.Linq;
using PhoneAppWebService;
using System;
using System.Threading;
using System.Threading.Tasks;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;


namespace Bravodex.Activities
{
    /// <summary>
    /// NoHistory keeps this activity out of the back stack once the user leaves it, so returning
    /// always goes to the screen before it.
    /// </summary>
    [Activity(Label = "Verify Bravodex", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityVerifyBravodex : AppCompatActivity
    {
        /// <summary>
        /// These views are bound in OnCreate and shown or hidden as the verification result
        /// changes.
        /// </summary>
        private ProgressBar m_PB;
        private TextView m_TVResult;
        private Button m_BNext;
        private Button m_BHelp;
        private LogoBannerView _logoBanner;

        /// <summary>
        /// A new source is created on each OnResume and cancelled in OnPause; the polling loop
        /// checks its token to stop early.
        /// </summary>
        private CancellationTokenSource m_CTS;
        /// <summary>
        /// Taken from GlobalItems.mBLE when one exists, otherwise created; OnPause either discards
        /// it or stores it back in GlobalItems.mBLE.
        /// </summary>
        private BravodexBluetooth mBLE;
        /// <summary>
        /// These fields are volatile because the Bluetooth event handlers write them while the
        /// background polling loop reads them on another thread.
        /// </summary>
        private volatile String m_FwVersion;
        private volatile String m_SerialNumber;
        private volatile String m_MAC;
        /// <summary>
        /// Read in OnPause to decide whether the Bluetooth connection is kept for later screens or
        /// stopped.
        /// </summary>
        private volatile Boolean m_Verified;

        /// <summary>
        /// Chooses what the Next button (and a tap on the result text) does once a result has been
        /// shown.
        /// </summary>
        private enum eNEXTSTEP
        {
            Fail,
            ValidOK,
            NeedRegistration,
            NeedPassword
        }

        /// <summary>
        /// Result codes for the scan task. Result starts at DBStatusNone, and any other value ends
        /// the polling loop.
        /// </summary>
        private const int DBStatusNone = 0;
        private const int DBStatusOK = 1;
        /// <summary>
        /// DBStatusOK, DBStatusNotFound and DBStatusModuleFound share the value 1, so comparisons
        /// against any of them match the same number.
        /// </summary>
        private const int DBStatusNotFound = 1;
        private const int DBStatusModuleFound = 1;
        private const int DBStatusModuleFWError = 2;
        private const int DBStatusModuleRegistered = 100;
        private const int DBStatusModuleRegisteredButBad = 120;
        private const int DBStatusModuleValid = 200;
        private const int DBStatusArgumentExceptionSerial = -1;

        /// <summary>
        /// Written by the background tasks and read by the click handler on the UI thread; its
        /// default is Fail, the first enum member.
        /// </summary>
        private volatile eNEXTSTEP m_NextStep;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without the shared settings object, startup preparation runs instead and the rest of
            // this method is skipped.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            // Create your application here
            SetContentView(Resource.Layout.activity_verify_bravodex);

            _logoBanner = FindViewById<LogoBannerView>(Resource.Id.logo_banner);
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();

            m_PB = FindViewById<ProgressBar>(Resource.Id.pBVerifyBravodex);
            m_TVResult = FindViewById<TextView>(Resource.Id.tVVerifyResult);
            m_BNext = FindViewById<Button>(Resource.Id.bVerifyMeasureNext);
            m_BHelp = FindViewById<Button>(Resource.Id.bVerifyMeasureHelp);
            // The result text and the buttons stay hidden until the scan task reports an outcome;
            // until then only the progress bar is visible.
            m_BNext.Visibility = ViewStates.Invisible;
            m_BHelp.Visibility = ViewStates.Invisible;
            m_TVResult.Visibility = ViewStates.Invisible;
            m_BNext.Click += M_BNext_Click;
            m_BHelp.Click += M_BHelp_Click;
            // Tapping the result text acts the same as pressing Next.
            m_TVResult.Click += M_BNext_Click;

            // Keeps the display awake while the module is being scanned for and checked.
            this.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
        }

        /// <summary>
        /// Shows a password dialog for a module whose firmware check failed. On confirm, a
        /// background task authenticates the serial number, password and user ID with the web
        /// service. When the status is OK, it adds a module marked Borrowed to the local list if
        /// that serial is missing, then switches the screen to the success state. Cancelling leaves
        /// m_NextStep at NeedPassword, so Next reopens the dialog.
        /// </summary>
        private void TestModulePassword()
        {
            AndroidX.AppCompat.App.AlertDialog.Builder dlg = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            dlg.SetTitle(GetString(Resource.String.sphrase_555));
            dlg.SetMessage(GetString(Resource.String.sphrase_300));
            EditText et = new EditText(this);
            // Visible-password input shows the typed characters instead of masking them.
            et.InputType = Android.Text.InputTypes.TextVariationVisiblePassword | Android.Text.InputTypes.ClassText;
            et.Hint = GetString(Resource.String.sphrase_555);
            // Converts 20 dp to pixels for the current screen density, e.g. 20 dp at density 2.0
            // gives 40 px of side padding.
            int pix = UtilityClass.ConvertDpToPixels(20, Resources.DisplayMetrics.Density);
            et.SetPadding(pix, 0, pix, 0);
            Android.Graphics.Color c = new Android.Graphics.Color(GetColor(Resource.Color.colorPrimary));
            // Alpha 160 of 255 makes the primary colour background about 63% opaque.
            c.A = 160;
            et.SetBackgroundColor(c);
            dlg.SetView(et);
            dlg.SetPositiveButton(GetString(Resource.String.sphrase_59), delegate (object s, DialogClickEventArgs _e) {
                // The text is read here on the UI thread, before the task starts, so the task
                // never touches the EditText.
                string password = et.Text;
                bool authed = false;
                // The web service call runs on a separate task to keep it off the UI thread; the
                // task is started explicitly below.
                Task T = new Task(() => {
                    PhoneAppWebService.PhoneAppWebService WS = new PhoneAppWebService.PhoneAppWebService();
                    JObject wsret = WS.AuthenticateModule(m_SerialNumber, password, (int)GlobalItems.S.UserID_DB);
                    // A null response or any status other than OK leaves authed false, and the
                    // failure branch below runs.
                    if (wsret != null && wsret["status"].ToObject<int>() == DBStatusOK)
                    {
                        BravodexModule mod = new BravodexModule
                        {
                            SerialNumber = m_SerialNumber,
                            MAC = m_MAC,
                            Password = password,
                            LastValidation = DateTime.Now,
                            ModuleID = (int)wsret["result"]["id"],
                            Name = GlobalItems.S.BleDeviceName,
                            Borrowed = true
                        };
                        mod.SetVersion(m_FwVersion);
                        //Add it to the list in case it's not there
                        BravodexModule ptr = GlobalItems.Bravodexs.Find(delegate (BravodexModule item)
                        {
                            return item.SerialNumber == m_SerialNumber;
                        });
                        if (ptr == null)
                        {
                            GlobalItems.Bravodexs.Add(mod);
                            // The list is exported only when a new entry was added.
                            GlobalItems.Bravodexs.Export();
                        }
                        authed = true;
                    }
                    // The view changes must run on the UI thread; authed is captured from the task
                    // above.
                    RunOnUiThread(() => {
                        if (authed)
                        {
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                            m_Verified = true;
                            m_NextStep = eNEXTSTEP.ValidOK;
                            m_TVResult.Text = GetString(Resource.String.sphrase_504);
                            m_PB.Visibility = ViewStates.Gone;
                            m_TVResult.Visibility = ViewStates.Visible;
                            m_BNext.Visibility = ViewStates.Visible;
                            // The global serial and MAC are set only after authentication
                            // succeeds, and cleared otherwise.
                            GlobalItems.BravodexSerialNumber = m_SerialNumber;
                            GlobalItems.BravodexMAC = m_MAC;
                            GlobalItems.S.FlagUseBLE = true;
                        }
                        else
                        {
                            // On failure m_NextStep stays NeedPassword and the Next button stays
                            // visible, so the user can try another password.
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                            m_Verified = false;
                            GlobalItems.BravodexSerialNumber = "";
                            GlobalItems.BravodexMAC = "";
                            GlobalItems.S.FlagUseBLE = false;
                        }
                    });
                });
                T.Start();
            });
            dlg.SetNegativeButton(GetString(Resource.String.sphrase_48), delegate (object s, DialogClickEventArgs _e) {
                return;
            });
            dlg.Create().Show();
        }

        private void M_BHelp_Click(object sender, EventArgs e)
        {
            // The help target is a string resource parsed as a URI and opened with a view intent,
            // so the system chooses the app that displays it.
            global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(GetString(Resource.String.sphrase_403));
            Intent intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void M_BNext_Click(object sender, EventArgs e)
        {
            // Acts on the outcome the scan task or password dialog stored in m_NextStep.
            switch (m_NextStep)
            {
                case eNEXTSTEP.NeedPassword:
                    TestModulePassword();
                    return;
                case eNEXTSTEP.Fail:
                    Finish();
                    return;
                case eNEXTSTEP.ValidOK:
                    Intent intent;
                    // The destination depends on which screen started the measurement flow; any
                    // value without its own case opens the settings screen. In C#, the position of
                    // the default label does not change which case matches.
                    switch (GlobalItems.eMeasureUsingReturnTo)
                    {
                        case GlobalItems.MeasureUsingReturnTo.Main:
                            intent = new Intent(this, typeof(MainActivity));
                            break;
                        case GlobalItems.MeasureUsingReturnTo.Universal:
                            intent = new Intent(this, typeof(UniversalBravodexActivity));
                            break;
                        case GlobalItems.MeasureUsingReturnTo.FirstTime:
                            intent = new Intent(this, typeof(ActivityIntroBravodexDevice));
                            break;

                        case GlobalItems.MeasureUsingReturnTo.TutMenu:
                            intent = new Intent(this, typeof(TutMenuActivity));
                            break;

                        default:
                            intent = new Intent(this, typeof(ActivitySettingsMain));
                            break;
                        case GlobalItems.MeasureUsingReturnTo.DrawMeasurement:
                            intent = new Intent(this, typeof(ActivityDrawMeasurement));
                            break;
                    }
                    // ClearTop closes activities above the target if the target is already in the
                    // task, so the user returns to that existing screen.
                    intent.AddFlags(ActivityFlags.ClearTop);
                    StartActivity(intent);
                    return;
                default:
                    // Any step without a case, such as NeedRegistration, only shows a toast.
                    Toast.MakeText(this, "NextStep not implemented: " + m_NextStep.ToString(), ToastLength.Long).Show();
                    return;
            }
        }

        /// <summary>
        /// Every resume resets the screen to the progress state and restarts the whole
        /// scan-and-verify sequence on a background task.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            _logoBanner.RunAnimation(true);
            m_BNext.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.sphrase_59), false);
            m_BNext.Visibility = ViewStates.Invisible;
            m_TVResult.Visibility = ViewStates.Invisible;
            m_PB.Visibility = ViewStates.Visible;
            // Clearing these makes the loop wait for fresh values from the Bluetooth events
            // instead of reusing an earlier run's values; m_MAC is not cleared here.
            m_SerialNumber = "";
            m_FwVersion = "";
            m_CTS = new CancellationTokenSource();
            var T = m_CTS.Token;

            Task tFind = new Task(() => {
                int Result = DBStatusNone;
                int RetriesBeforeRestartBLE = 50;
                bool Quit = false;
                String ErrMsg = "";

                // An existing shared Bluetooth object is stopped and reused, so the scan starts
                // fresh while the same instance is kept.
                if (GlobalItems.mBLE != null)
                {
                    mBLE = GlobalItems.mBLE;
                    mBLE.Stop();
                }
                else
                {
                    mBLE = new BravodexBluetooth();
                }
                // The handlers only store values in the volatile fields; the loop below reads
                // them.
                mBLE.DeviceFound += MBLE_DeviceFound;
                mBLE.Scanning += MBLE_Scanning;
                mBLE.SerialNumber += MBLE_SerialNumber;
                mBLE.FWVersion += MBLE_FWVersion;
                mBLE.StartBLE();

                // Polls every 100 ms until cancellation is requested or Result leaves
                // DBStatusNone.
                while (!(Quit || Result != DBStatusNone))
                {
                    if(T.IsCancellationRequested)
                    {
                        Quit = true;
                        break;
                    }
                    // Both the serial number and the firmware version must have arrived before the
                    // module is looked up.
                    if(!String.IsNullOrEmpty(m_SerialNumber) && !String.IsNullOrEmpty(m_FwVersion))
                    {
                        //Already registered?
                        BravodexModule mod = GlobalItems.Bravodexs.FindModule(m_SerialNumber, m_MAC);
                        if(mod != null)
                        {
                            mod.SetVersion(m_FwVersion);
                            DateTime n = DateTime.Now;
                            TimeSpan ts = n.Subtract(mod.LastValidation);
                            // For example, a module last validated 8 days ago gives TotalDays 8 >
                            // 7 and is checked again with the server, while one validated 3 days
                            // ago is accepted as valid without a server call.
                            if(ts.TotalDays > 7)
                            {
                                //Validation too old, check it again
                                Result = DBStatusNotFound;
                            }
                            else
                            {
                                Result = DBStatusModuleValid;
                            }
                            break;
                        }
                        // A module that is not in the local list goes to the server check.
                        Result = DBStatusNotFound;
                        break;                            
                    }
                    else
                    {
                        // After 50 polls without both values (about 5 seconds at 100 ms each),
                        // Bluetooth is stopped and restarted and the counter resets. Both branches
                        // do the same thing and differ only in the log text.
                        RetriesBeforeRestartBLE--;
                        if(RetriesBeforeRestartBLE == 0)
                        {
                            RetriesBeforeRestartBLE = 50;
                            if(mBLE.IsConnected())
                            {
                                Android.Util.Log.Debug("AVM", "Retry: connected");
                                mBLE.Stop();
                                mBLE.StartBLE();
                            }
                            else
                            { 
                                Android.Util.Log.Debug("AVM", "Retry: not connected");
                                mBLE.Stop();
                                mBLE.StartBLE();
                            }
                        }
                    }
                    Thread.Sleep(100);
                }

                // Cancellation is checked again because OnPause can cancel between the loop's last
                // check and here.
                if (T.IsCancellationRequested)
                {
                    Quit = true;
                }
                if(!Quit && Result == DBStatusNotFound)
                {
                    // Maps the validation code: 1 becomes Registered and 2 becomes
                    // RegisteredButBad. Zero or a negative code becomes the failure code. Any
                    // other positive code leaves Result at NotFound, which no branch below
                    // handles, so the progress bar stays shown.
                    int ValidateResult = SensorHandler.ValidateModule(m_SerialNumber, out ErrMsg);
                    if(ValidateResult == DBStatusModuleFound)
                    {
                        Result = DBStatusModuleRegistered;
                    }
                    else if(ValidateResult == DBStatusModuleFWError)
                    {
                        Result = DBStatusModuleRegisteredButBad;
                    }
                    else if(ValidateResult <= 0)
                    {
                        Result = DBStatusArgumentExceptionSerial;
                    }
                }
                if (T.IsCancellationRequested)
                {
                    Quit = true;
                }
                // Every branch below also requires !Quit, so a cancelled run changes no global
                // state or views.
                if (!Quit && Result == DBStatusModuleRegistered)
                {
                    //Registered and up to date (the ValidateModule sets the LastValidation value).
                    GlobalItems.BravodexSerialNumber = m_SerialNumber;
                    GlobalItems.BravodexMAC = m_MAC;
                    m_Verified = true;
                    // Registration with the server runs on a second task; its result, not this
                    // task's, decides what the screen shows.
                    Task T2 = new Task(() => {
                        bool modRegistered = false;
                        try
                        {
                            //Attempting to register on server
                            PhoneAppWebService.PhoneAppWebService WS = new PhoneAppWebService.PhoneAppWebService();
                            // A random pin of length 6 is sent with the registration and stored as
                            // the module's password when a new local entry is created.
                            String pin = UtilityClass.RandomPincode(6);
                            JObject wsret = WS.RegisterModuleForUser((int)GlobalItems.S.UserID_DB, GlobalItems.BravodexSerialNumber, pin, GlobalItems.S.BleDeviceName);
                            if (wsret != null && wsret["status"].ToObject<int>() == DBStatusOK)
                            {
                                modRegistered = true;
                                // If the module is already in the local list, only LastValidation
                                // is refreshed; otherwise a new entry is built from the server's
                                // returned id.
                                BravodexModule mod = GlobalItems.Bravodexs.FindModule(GlobalItems.BravodexSerialNumber, GlobalItems.BravodexMAC);
                                if (mod == null)
                                {
                                    mod = new BravodexModule
                                    {
                                        SerialNumber = GlobalItems.BravodexSerialNumber,
                                        MAC = GlobalItems.BravodexMAC,
                                        Password = pin,
                                        LastValidation = DateTime.Now,
                                        ModuleID = (int)wsret["result"]["id"],
                                        Name = GlobalItems.S.BleDeviceName
                                    };
                                    mod.SetVersion(m_FwVersion);
                                    GlobalItems.Bravodexs.Add(mod);
                                }
                                else
                                {
                                    mod.LastValidation = DateTime.Now;
                                }
                                // The list is exported whenever the server returned OK, whether an
                                // entry was added or only refreshed.
                                GlobalItems.Bravodexs.Export();
                            }
                        }
                        catch(Exception ex)
                        {
                            // Any exception, including a missing field in the response, is
                            // reported to analytics and leaves modRegistered false, so the failure
                            // view is shown.
                            BravodexAnalytics.HandleException("ActivityVerifyBravodex", "REG_MOD", ex, null);
                        }
                        RunOnUiThread(()=> { 
                            if(modRegistered)
                            { 
                                GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                                GlobalItems.BravodexSerialNumber = m_SerialNumber;
                                GlobalItems.BravodexMAC = m_MAC;
                                m_Verified = true;
                                m_NextStep = eNEXTSTEP.ValidOK;
                                m_TVResult.Text = GetString(Resource.String.sphrase_504);
                                m_PB.Visibility = ViewStates.Gone;
                                m_TVResult.Visibility = ViewStates.Visible;
                                m_BNext.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                //We did find it, but for some reason we cannot talk
                                //to the web service?
                                GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                                GlobalItems.BravodexSerialNumber = "";
                                GlobalItems.BravodexMAC = "";
                                GlobalItems.S.BleDeviceName = "";
                                GlobalItems.S.FlagUseBLE = false;
                                m_Verified = true;
                                m_NextStep = eNEXTSTEP.Fail;
                                m_TVResult.Text = GetString(Resource.String.sphrase_506);
                                m_PB.Visibility = ViewStates.Gone;
                                m_TVResult.Visibility = ViewStates.Visible;
                                m_BNext.Visibility = ViewStates.Visible;
                            }
                        });
                    });
                    T2.Start();
                    // Returning here skips the branches below; the nested task updates the screen
                    // once registration finishes.
                    return;
                }
                else if(!Quit && Result == DBStatusModuleRegisteredButBad)
                {
                    //Registered, but firmware rev changed
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxMovePrompt);
                    // Serial and MAC are kept so that the later password check and Next have a
                    // module to work with.
                    GlobalItems.BravodexSerialNumber = m_SerialNumber;
                    GlobalItems.BravodexMAC = m_MAC;
                    m_Verified = true;
                    // Next will open the password dialog, and the help button becomes visible for
                    // this case only.
                    m_NextStep = eNEXTSTEP.NeedPassword;
                    RunOnUiThread(() => {
                        m_PB.Visibility = ViewStates.Gone;
                        m_TVResult.Text = GetString(Resource.String.sphrase_300);
                        m_TVResult.Visibility = ViewStates.Visible;
                        m_BNext.Visibility = ViewStates.Visible;
                        m_BHelp.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.sphrase_219), false);
                        m_BHelp.Visibility = ViewStates.Visible;
                    });
                }
                else if(!Quit && Result == DBStatusModuleValid)
                {
                    //Validated recently, no need to contact the server
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                    // Recently validated modules are accepted using only the local list, without
                    // contacting the server.
                    GlobalItems.BravodexSerialNumber = m_SerialNumber;
                    GlobalItems.BravodexMAC = m_MAC;
                    m_Verified = true;
                    m_NextStep = eNEXTSTEP.ValidOK;
                    RunOnUiThread(()=> {
                        m_PB.Visibility = ViewStates.Gone;
                        m_TVResult.Text = GetString(Resource.String.sphrase_504);
                        m_TVResult.Visibility = ViewStates.Visible;
                        m_BNext.Visibility = ViewStates.Visible;
                    });
                }
                else if(!Quit && Result == DBStatusArgumentExceptionSerial)
                {
                    //Did not find module
                    //Failure
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                    // Clears the selected device and turns off Bluetooth use, so m_Verified false
                    // also makes OnPause release the Bluetooth object.
                    GlobalItems.BravodexSerialNumber = "";
                    GlobalItems.BravodexMAC = "";
                    GlobalItems.S.BleDeviceName = "";
                    GlobalItems.S.FlagUseBLE = false;
                    m_Verified = false;
                    // Next will simply close this activity.
                    m_NextStep = eNEXTSTEP.Fail;
                    RunOnUiThread(()=> {
                        m_PB.Visibility = ViewStates.Gone;
                        m_TVResult.Text = GetString(Resource.String.sphrase_506);
                        m_TVResult.Visibility = ViewStates.Visible;
                        m_BNext.Visibility = ViewStates.Visible;
                    });
                }
            });
            tFind.Start();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Stops the polling loop. If it is still waiting, it exits without changing any state.
            m_CTS.Cancel();
            // An unverified module's connection is stopped and its handlers detached. A verified
            // one is stored globally and asked to stay alive, so later screens can keep using it.
            if(!m_Verified)
            {
                mBLE.Stop();
                mBLE.DeviceFound -= MBLE_DeviceFound;
                mBLE.Scanning -= MBLE_Scanning;
                mBLE.SerialNumber -= MBLE_SerialNumber;
                mBLE = null;
                GlobalItems.S.BleDeviceName = "";
                GlobalItems.S.FlagUseBLE = false;
            }
            else
            {
                GlobalItems.mBLE = mBLE;
                GlobalItems.mBLE.RequestKeepAlive();
            }
        }

        private void MBLE_DeviceFound(object sender, BravodexDeviceInfo e)
        {
            // Stores the MAC address of the device that was found; the loop later uses it with the
            // serial number to look up the module.
            m_MAC = e.DeviceMAC;
        }

        private void MBLE_Scanning(object sender, bool e)
        {
            // When scanning stops (false), Bluetooth is started again so the search continues
            // until results arrive or the activity pauses.
            if(e == false)
            {
                mBLE.StartBLE();
            }
        }

        private void MBLE_SerialNumber(object sender, string e)
        {
            // Setting the serial number is one of the two conditions the polling loop waits for.
            m_SerialNumber = e;
        }

        private void MBLE_FWVersion(object sender, string e)
        {
            // The firmware version is the other condition the loop waits for, and it is also
            // applied to the module entry through SetVersion.
            m_FwVersion = e;
            Android.Util.Log.Debug("AVM", "FWVersion: " + e);
        }
    }
}
