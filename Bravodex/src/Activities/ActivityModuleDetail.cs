/*
 * Shows the details of one selected module (name, serial number, MAC, password, connection status,
 * battery voltage, firmware version and double-tap level) and lets the user change its password
 * and double-tap level. OnCreate binds the views and handlers. OnResume fills them from
 * SelectedModule, subscribes to the shared GlobalItems.mBLE events and starts a scan by module
 * name. OnPause undoes that and uploads a changed password. After DeviceFound, a 1.5-second timer
 * polls voltage and firmware; a firmware reply of 1.23+ or 9.23+ asks for the double-tap level,
 * and the config-data reply enables the level button. Timer and BLE callbacks change views only
 * through RunOnUiThread.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Widget;
using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Views;
using Newtonsoft.Json.Linq;
using PhoneAppWebService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using static Bravodex.Classes.GlobalItems;
using static Bravodex.Classes.BravodexBluetooth;
using static Bravodex.Classes.UtilityClass;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Color = Android.Graphics.Color;
using Intent = Android.Content.Intent;

namespace Bravodex.Activities
{
    /// <summary>
    /// Portrait-only screen that works on the static SelectedModule and shared settings from
    /// GlobalItems rather than on intent extras.
    /// </summary>
    [Activity(Label = "ActivityModuleDetail", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityModuleDetail : AppCompatActivity
    {
        LogoBannerView m_LogoBanner;

        Button m_B_MeasureUsingThis;
        Button m_B_Share;
        Button m_B_Remove;
        Button m_B_DoubleTapLevel;
        ImageButton m_IB_GenPassword;
        EditText m_ET_Password;

        TextView m_TV_ModName;
        TextView m_TV_SerialNumber;
        TextView m_TV_MACAddress;
        TextView m_TV_ConnStatus;
        TextView m_TV_FWVersion;
        TextView m_TV_BattVolt;
        TextView m_TV_DoubleTapLevel;

        ProgressBar m_PB;

        /// <summary>
        /// Set by every TextChanged on the password box, including the assignment OnResume makes
        /// from SelectedModule.Password. OnPause and the Share button read it to decide whether to
        /// send SelectedModule.Password to the web service, and clear it when they do.
        /// </summary>
        bool m_FlagPasswordChanged = false;
        /// <summary>
        /// Created anew on each DeviceFound and disposed in OnPause; null means no polling is
        /// running.
        /// </summary>
        System.Timers.Timer m_BleTimer;
        /// <summary>
        /// Counts timer ticks while connected, so that a keep-alive goes out on every tenth tick,
        /// about every 15 seconds at the 1500 ms interval.
        /// </summary>
        int m_BleKeepAliveCnt;
        /// <summary>
        /// Becomes true once a firmware reply without "N/A" arrives, which stops the timer from
        /// asking again; OnResume resets it so each visit asks at least once.
        /// </summary>
        bool m_FWVersion = false;

        /// <summary>
        /// Builds the view references and handlers once. Values are filled in OnResume, so they
        /// refresh every time the screen returns to the front.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // This is a check to see if the global variables have been populated
            // If this page was started without going through the main activity, the
            // global variables may not yet be initialized.  If the global variables
            // are not initialized then S is null.
            if (S == null)
            {
                // Returns before SetContentView, so in this case none of the view fields are
                // assigned by this call.
                UtilityClass.StartupPrep(this);
                return;
            }

            SetContentView(Resource.Layout.activity_moduledetail);

            m_LogoBanner = FindViewById<LogoBannerView>(Resource.Id.LogoBanner);
            m_LogoBanner.ClearButtonLeft();
            m_LogoBanner.ClearButtonRight();

            // Set the "Measure using this module" button
            m_B_MeasureUsingThis = FindViewById<Button>(Resource.Id.bravodexdetail_measure);
            m_B_MeasureUsingThis.Click += M_B_MeasureUsingThis_Click;

            // Set the "Share" button
            m_B_Share = FindViewById<Button>(Resource.Id.bravodexdetail_bshare);
            m_B_Share.Click += M_B_Share_Click;

            // Set the "Remove" button
            m_B_Remove = FindViewById<Button>(Resource.Id.bravodexdetail_remove);
            m_B_Remove.Click += M_B_Remove_Click;

            // Set the "Random password" button
            m_IB_GenPassword = FindViewById<ImageButton>(Resource.Id.ModuleSettings_generatePIN);
            m_IB_GenPassword.Click += M_IB_GenPassword_Click;

            // Set the password edit control
            m_ET_Password = FindViewById<EditText>(Resource.Id.ModuleSettings_pin);
            // Any edit, typed or programmatic, marks the password as changed; the text itself is
            // copied into SelectedModule only by the editor-action handler or the generate button.
            m_ET_Password.TextChanged += (object s, Android.Text.TextChangedEventArgs e) =>
            {
                m_FlagPasswordChanged = true;
            };
            m_ET_Password.EditorAction += M_ET_Password_EditorAction;

            // Set all of the TextView control handles
            m_TV_ModName = FindViewById<TextView>(Resource.Id.ModuleSettings_modulename);
            m_TV_SerialNumber = FindViewById<TextView>(Resource.Id.ModuleSettings_serialnumber);
            m_TV_MACAddress = FindViewById<TextView>(Resource.Id.ModuleSettings_macaddress);
            m_TV_ConnStatus = FindViewById<TextView>(Resource.Id.ModuleSettings_connectionstatus);
            m_TV_FWVersion = FindViewById<TextView>(Resource.Id.ModuleSettings_fwversion);
            m_TV_BattVolt = FindViewById<TextView>(Resource.Id.ModuleSettings_battvolt);
            m_TV_DoubleTapLevel = FindViewById<TextView>(Resource.Id.ModuleSettings_DTLevel);

            // Set the DoubleTapLevel button
            m_B_DoubleTapLevel = FindViewById<Button>(Resource.Id.button_setdoubletaplevel);
            // Paired by index with sc: the negated StateEnabled entry matches a disabled button
            // (gray), and the plain StateEnabled entry matches an enabled one (cs_blue_light).
            int[][] st = new int[][]
                {
                    new int[] { -Android.Resource.Attribute.StateEnabled },
                    new int[] { Android.Resource.Attribute.StateEnabled }
                };
            int[] sc = new int[]
            {
                Color.Gray.ToArgb(),
                GetColor(Resource.Color.cs_blue_light)
            };
            Android.Content.Res.ColorStateList clist = new Android.Content.Res.ColorStateList(st, sc);
            m_B_DoubleTapLevel.SetTextColor(clist);
            // Stays disabled until MBLE_ConfigData reports a level, so a level can't be chosen
            // before the module's current one is known.
            m_B_DoubleTapLevel.Enabled = false;
            m_B_DoubleTapLevel.Click += M_B_DoubleTapLevel_Click;

            m_PB = FindViewById<ProgressBar>(Resource.Id.bravodexdetail_spinner);
        }

        /// <summary>
        /// Copies the typed password into SelectedModule only on the Done or Next key. Other
        /// actions leave Handled false so the default handling runs. OnPause and Share send
        /// SelectedModule.Password, not the box's current text.
        /// </summary>
        private void M_ET_Password_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if ((e.ActionId == Android.Views.InputMethods.ImeAction.Done) || ((e.ActionId == Android.Views.InputMethods.ImeAction.Next) ))
            {
                SelectedModule.Password = m_ET_Password.Text;
                m_ET_Password.ClearFocus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Refreshes the screen on every return to the foreground and (re)starts the Bluetooth
        /// session that OnPause tears down.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Validate the module selection
            if (SelectedModule == null)
            {
                // With no module chosen, falls back to the first known module; if the list is
                // empty there is nothing to show and the activity closes.
                SelectedModule = GlobalItems.Bravodexs.FirstOrDefault();
                if (SelectedModule == null)
                {
                    this.Finish();
                    return;
                }
            }

            // Set the TextView values
            m_TV_ModName.Text = SelectedModule.Name;
            m_TV_SerialNumber.Text = SelectedModule.SerialNumber;
            m_TV_MACAddress.Text = SelectedModule.MAC;
            // Assigning the text raises TextChanged, so m_FlagPasswordChanged is true after this
            // point.
            m_ET_Password.Text = SelectedModule.Password;

            // If the module was borrowed,
            // the password can't be changed
            if (SelectedModule.Borrowed)
            {
                // For a borrowed module the password is read-only here: the generator is hidden
                // and the box disabled.
                m_IB_GenPassword.Visibility = ViewStates.Invisible;
                m_ET_Password.Enabled = false;
            }

            // Set the fonts for the screen
            m_TV_ModName.TextSize = 20f;
            m_TV_ModName.SetTypeface(tfAvenirMedium, TypefaceStyle.Normal);
            // Uniform auto-sizing between 12 and 24 sp in 1 sp steps lets long names shrink to
            // fit; the fixed 20f above is only the starting size.
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_ModName, 12, 24, 1,
                    (int)Android.Util.ComplexUnitType.Sp);

            m_TV_SerialNumber.TextSize = 18f;
            m_TV_SerialNumber.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_SerialNumber, 12, 22, 1, 
                    (int)Android.Util.ComplexUnitType.Sp);

            m_TV_MACAddress.TextSize = 18f;
            m_TV_MACAddress.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_MACAddress, 12, 22, 1,
                    (int)Android.Util.ComplexUnitType.Sp);

            m_TV_BattVolt.TextSize = 16f;
            m_TV_BattVolt.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_BattVolt, 12, 20, 1,
                    (int)Android.Util.ComplexUnitType.Sp);

            m_TV_FWVersion.TextSize = 16f;
            m_TV_FWVersion.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_FWVersion, 12, 20, 1,
                    (int)Android.Util.ComplexUnitType.Sp);

            m_ET_Password.TextSize = 18f;
            m_ET_Password.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_ET_Password, 12, 20, 1,
                    (int)Android.Util.ComplexUnitType.Sp);

            m_TV_DoubleTapLevel.TextSize = 16f;
            m_TV_DoubleTapLevel.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_DoubleTapLevel, 10, 16, 1,
                    (int)Android.Util.ComplexUnitType.Sp);

            m_B_DoubleTapLevel.TextSize = 16f;
            m_B_DoubleTapLevel.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_DoubleTapLevel, 10, 16, 1,
                    (int)Android.Util.ComplexUnitType.Sp);

            // Set up Bluetooth
            try
            {
                // If BLE is not initialized, create it, otherwise stop it
                if (GlobalItems.mBLE == null)
                {
                    // The first visit creates the shared BLE object. Later visits stop any scan
                    // still running so StartBLE below starts fresh for this module's name.
                    GlobalItems.mBLE = new BravodexBluetooth();
                }
                else
                {
                    GlobalItems.mBLE.Stop();
                }
            }
            catch (Exception ex)
            {
            }

            // Start the BLE watcher for this module
            GlobalItems.mBLE.DeviceFound += MBLE_DeviceFound;
            GlobalItems.mBLE.Scanning += MBLE_Scanning;
            GlobalItems.mBLE.BatteryVoltageEvent += MBLE_BatteryVoltageEvent;
            GlobalItems.mBLE.FWVersion += MBLE_FWVersion;
            GlobalItems.mBLE.ConfigData += MBLE_ConfigData;
            GlobalItems.mBLE.StartBLE(SelectedModule.Name);

            // The resource strings hold a "%1" placeholder; "N/A" is shown until the module
            // reports a real value.
            m_TV_BattVolt.Text = GetString(Resource.String.module_battery_voltage).Replace("%1", "N/A");
            m_TV_FWVersion.Text = GetString(Resource.String.module_firmware_version).Replace("%1", "N/A");
            // Cleared so the timer asks for the firmware version again on this visit.
            m_FWVersion = false;

            // Start the animation
            m_LogoBanner.RunAnimation(true);


        }

        /// <summary>
        /// Sends the chosen level, resets the module, refreshes the connection state twice and then
        /// asks for the level again, pausing 300, 300, 75 and 150 ms between steps (825 ms in all).
        /// This runs on a background task so the sleeps don't block the UI. The button stays
        /// disabled until the level reply reaches MBLE_ConfigData, which enables it again.
        /// </summary>
        private void SetDoubleTapLevel(int DT_Level)
        {
            m_B_DoubleTapLevel.Enabled = false;

            Task.Factory.StartNew(() =>
                {
                    // Set the Double-Tap Level
                    GlobalItems.mBLE.SetDoubleTapLevel(DT_Level);
                    Thread.Sleep(300);

                    // Do a ResetBravodex()
                    GlobalItems.mBLE.ResetBravodex();
                    Thread.Sleep(300);

                    // Do an UpdateConnectionState()
                    GlobalItems.mBLE.UpdateConnectionState();
                    Thread.Sleep(75);

                    // Do an UpdateConnectionState()
                    GlobalItems.mBLE.UpdateConnectionState();                    
                    Thread.Sleep(150);

                    // Do a RequestDoubleTapLevel()
                    GlobalItems.mBLE.RequestDoubleTapLevel();
                });
        }

        /// <summary>
        /// Builds a radio-button dialog with three choices that map to levels 1 (low), 2 (medium)
        /// and 3 (high). Picking one closes the dialog and calls SetDoubleTapLevel.
        /// </summary>
        private void M_B_DoubleTapLevel_Click(object sender, EventArgs e)
        {
            // Declared before the lambdas capture it. It is assigned by builder.Create() before
            // Show, so it is set by the time any radio button can be clicked.
            AlertDialog dialog = null;
            AlertDialog.Builder builder = new AlertDialog.Builder(this);

            View dlgLayout = LayoutInflater.Inflate(Resource.Layout.layout_select_doubletaplevel, null);
            builder.SetView(dlgLayout);

            var t0 = dlgLayout.FindViewById<TextView>(Resource.Id.DTLevels_title);
            t0.Text = GetString(Resource.String.title_doubletaplevel);

            // Low
            var rb_low = dlgLayout.FindViewById<RadioButton>(Resource.Id.DTLevel1);
            // All choices start unchecked, whatever the current level is.
            rb_low.Checked = false;
            rb_low.Text = GetString(Resource.String.doubletaplow);
            rb_low.Click += (object s, EventArgs e1) =>
                {
                    dialog.Cancel();
                    SetDoubleTapLevel(1);
                };

            // Medium
            var rb_med = dlgLayout.FindViewById<RadioButton>(Resource.Id.DTLevel2);
            rb_med.Checked = false;
            rb_med.Text = GetString(Resource.String.doubletapmedium);
            rb_med.Click += (object s, EventArgs e1) =>
            {
                dialog.Cancel();
                SetDoubleTapLevel(2);
            };

            // High
            var rb_high = dlgLayout.FindViewById<RadioButton>(Resource.Id.DTLevel3);
            rb_high.Checked = false;
            rb_high.Text = GetString(Resource.String.doubletaphigh);
            rb_high.Click += (object s, EventArgs e1) =>
            {
                dialog.Cancel();
                SetDoubleTapLevel(3);
            };

            // Level1
            dlgLayout.FindViewById<RadioButton>(Resource.Id.DTHighTap)
                .Visibility = ViewStates.Gone;

            // Level2
            dlgLayout.FindViewById<RadioButton>(Resource.Id.DoubleTapLevel)
                .Visibility = ViewStates.Gone;

            // An empty handler, so Cancel just closes the dialog without sending anything.
            builder.SetNegativeButton(Resource.String.button_cancel, (s, ea) =>
            {
            });

            dialog = builder.Create();
            dialog.Show();
        }



        /// <summary>
        /// Turns the config-data reply into a low, medium or high label and reads data[8] and
        /// data[9], so the array needs at least ten bytes. Examples: data[8]=197 and data[9]=6
        /// gives medium; data[8]=197 and data[9]=0 falls to the range tests, and 197 &gt;= 34 gives
        /// high; data[8]=30 gives medium.
        /// </summary>
        private void MBLE_ConfigData(object sender, byte[] data)
        {
            // Byte 8: Double-Tap Level
            //      If Byte 8 == 197 and Byte 9 <> 0, Byte 9 holds the level:
            //         below 6 = LowTap, 6 = MediumTap, 7+ = HighTap
            //      Otherwise:
            //         Byte 8 below 24 = LowTap, 24-33 = MediumTap, 34+ = HighTap

            string lvlString = string.Empty;
            if ((data[8] == 197) && (data[9] != 0))
            {
                if (data[9] < 6)
                {
                    lvlString = GetString(Resource.String.doubletaplow);
                }
                else if (data[9] < 7)
                {
                    lvlString = GetString(Resource.String.doubletapmedium);
                }
                else
                {
                    lvlString = GetString(Resource.String.doubletaphigh);
                }
            }
            else if (data[8] < 24)
            {
                lvlString = GetString(Resource.String.doubletaplow);
            }
            else if (data[8] < 34)
            {
                lvlString = GetString(Resource.String.doubletapmedium);
            }
            else
            {
                lvlString = GetString(Resource.String.doubletaphigh);
            }

            // The label is chosen on the calling thread; only the button update and StopData run
            // on the UI thread.
            RunOnUiThread(() =>
                        {
                            // Set the button text
                            m_B_DoubleTapLevel.Text = lvlString + " >";
                            // The level is now known, so the button is enabled again, whether this
                            // is the first reply or the reply that follows SetDoubleTapLevel.
                            m_B_DoubleTapLevel.Enabled = true;

                            // Stop the additional data from streaming
                            GlobalItems.mBLE.StopData();
                        });
        }

        /// <summary>
        /// Stores the version on the module, shows it, and asks for the double-tap level when the
        /// version is "major.minor" with major 1 or 9 and minor 23 or more. Examples: "1.23" and
        /// "9.40" ask; "1.5" does not (5 &lt; 23); "2.30" does not (wrong major); "1.2.3" does not
        /// (three parts).
        /// </summary>
        private void MBLE_FWVersion(object sender, string version)
        {
            // Check the firmware version.  If it
            // has updated properly, we won't send it
            // anymore
            if (!version.Contains("N/A"))
                m_FWVersion = true;

            // Stored even when the reply is "N/A", so the module always holds the latest value
            // received.
            SelectedModule.SetVersion(version);

            // The double-tap level is requested from
            // versions 1.23+ and 9.23+
            int Major, Minor;
            // Minor is compared as an integer, not as text, so "1.100" counts as 100 and passes
            // the 23 check.
            string[] verSplit = version.Split(".");
            if(verSplit.Length == 2)
            {
                // Proper version format received
                if(int.TryParse(verSplit[0], out Major))
                {
                    if(int.TryParse(verSplit[1], out Minor))
                    {
                        // Both ints can be parsed, so check their values
                        if (((Major == 1) || (Major == 9)) &&
                            (Minor >= 23))
                        {
                            GlobalItems.mBLE.RequestDoubleTapLevel();
                        }
                    }
                }
            }

            RunOnUiThread(() =>
            {
                m_TV_FWVersion.Text = GetString(Resource.String.module_firmware_version).Replace("%1", version);
            });
        }

        /// <summary>
        /// Starts a new scan whenever the BLE object reports scanning has stopped, while this
        /// screen is subscribed.
        /// </summary>
        private void MBLE_Scanning(object sender, bool e)
        {
            if (!e)
            {
                // Start BLE again
                GlobalItems.mBLE.StartBLE(SelectedModule.Name);
            }
        }

        /// <summary>
        /// Marks the module as found: any earlier polling timer is stopped and disposed so only one
        /// runs, a new 1.5-second timer starts, and the keep-alive count restarts from zero.
        /// </summary>
        private void MBLE_DeviceFound(object sender, BravodexDeviceInfo e)
        {
            // Start ping timer
            if (m_BleTimer != null)
            {
                m_BleTimer.Stop();
                m_BleTimer.Dispose();
            }
            m_BleTimer = new System.Timers.Timer();
            m_BleTimer.Interval = 1500;
            m_BleTimer.Elapsed += M_BleTimer_Elapsed;
            m_BleTimer.Start();

            m_BleKeepAliveCnt = 0;

            RunOnUiThread(() =>
            {
                // Update the connection status text
                m_TV_ConnStatus.Text = GetString(Resource.String.connecting);

                // Hide the spinner
                m_PB.Visibility = ViewStates.Invisible;
            });
        }

        /// <summary>
        /// Runs on a timer thread every 1500 ms. While connected, it asks for battery voltage on
        /// every tick, a keep-alive on every tenth tick and the firmware version until one is
        /// received. When disconnected and not already scanning, it shows "not connected", shows
        /// the spinner and starts a new scan.
        /// </summary>
        private void M_BleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Keep alive
            if (GlobalItems.mBLE.IsConnected())
            {
                m_BleKeepAliveCnt++;
                if (m_BleKeepAliveCnt >= 10)
                {
                    GlobalItems.mBLE.RequestKeepAlive();
                    m_BleKeepAliveCnt = 0;
                }
                GlobalItems.mBLE.RequestBatteryVoltage();

                if(m_FWVersion == false)
                    GlobalItems.mBLE.RequestFirmwareVersion();
            }
            else
            {
                if (!GlobalItems.mBLE.IsScanning())
                {
                    // Update the connection status text
                    RunOnUiThread(() =>
                    {
                        m_TV_ConnStatus.Text = GetString(Resource.String.notconnected);
                        m_PB.Visibility = ViewStates.Visible;
                    });

                    // Re-start the BLE scan
                    // This isn't being done in a separate thread
                    GlobalItems.mBLE.StartBLE(SelectedModule.Name);
                }
            }
        }

        /// <summary>
        /// Shows the voltage with two decimals in the current culture, for example 3.7 becomes
        /// "3.70 V".
        /// </summary>
        private void MBLE_BatteryVoltageEvent(object sender, double e)
        {
            RunOnUiThread(() =>
            {
                m_TV_BattVolt.Text = GetString(Resource.String.module_battery_voltage).Replace("%1", e.ToString("N2") + " V");
            });
        }

        /// <summary>
        /// Reverses OnResume: stops polling, stops the scan and detaches all five handlers so the
        /// shared BLE object no longer calls into this activity. It then uploads the password if it
        /// changed.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            // Stop the ping timer
            if (m_BleTimer != null)
            {
                m_BleTimer.Stop();
                m_BleTimer.Dispose();
                // Set to null so a later DeviceFound sees no timer to stop.
                m_BleTimer = null;
            }

            // Stop BLE scan
            try
            {
                GlobalItems.mBLE.Stop();
            }
            catch(Exception ex)
            {

            }

            GlobalItems.mBLE.DeviceFound -= MBLE_DeviceFound;
            GlobalItems.mBLE.Scanning -= MBLE_Scanning; 
            GlobalItems.mBLE.BatteryVoltageEvent -= MBLE_BatteryVoltageEvent;
            GlobalItems.mBLE.FWVersion -= MBLE_FWVersion;
            GlobalItems.mBLE.ConfigData -= MBLE_ConfigData;

            // Update the module password, if it changed
            if (m_FlagPasswordChanged)
            {
                // Borrowed modules never upload a password; for them the flag stays set.
                if (SelectedModule.Borrowed == false)
                {
                    m_FlagPasswordChanged = false;
                    // The upload runs on a background task and its result is not read, while
                    // Export saves the local module list right away on this thread.
                    Task.Factory.StartNew(() =>
                    {
                        PhoneAppWebService.PhoneAppWebService mbts = new PhoneAppWebService.PhoneAppWebService();
                        mbts.ResetModulePassword((int)S.UserID_DB, SelectedModule.SerialNumber, SelectedModule.Password);
                    });
                    GlobalItems.Bravodexs.Export();                    
                }
            }

        }

        /// <summary>
        /// Makes a new password with the length argument 6, shows it and marks it as changed. It is
        /// uploaded in OnPause or before sharing.
        /// </summary>
        private void M_IB_GenPassword_Click(object sender, EventArgs e)
        {
            SelectedModule.Password = UtilityClass.RandomPincode(6);
            m_ET_Password.Text = SelectedModule.Password;
            m_FlagPasswordChanged = true;
        }

        /// <summary>
        /// Asks for confirmation, then removes the module. An owned module is deregistered with the
        /// web service off the UI thread, and it leaves the list only if the reply has status 1. A
        /// borrowed module is removed locally with no service call. In either case the list is
        /// exported, and the user goes to the module list, or to the measure-using screen if no
        /// modules remain.
        /// </summary>
        private void M_B_Remove_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetMessage(GetString(Resource.String.msg_removemodule));
            builder.SetPositiveButton(GetString(Resource.String.button_remove), (s, _e) =>
            {
                Task.Run(() =>
                {
                    JToken jt = null;
                    if(SelectedModule.Borrowed == false)
                    {
                        PhoneAppWebService.PhoneAppWebService mbts = new PhoneAppWebService.PhoneAppWebService();
                        jt = mbts.DeRegisterModuleForUser((int)GlobalItems.S.UserID_DB, SelectedModule.SerialNumber);
                    }

                    RunOnUiThread(() =>
                    {
                        if(SelectedModule.Borrowed == false)
                        {
                            if (jt != null)
                            {
                                // If the reply is null or its status isn't 1, the module stays in
                                // the list, but the export and navigation below still run.
                                if (jt["status"].ToObject<int>() == 1)
                                {
                                    // Remove from the list
                                    GlobalItems.Bravodexs.Remove(SelectedModule);

                                    // Stop BLE scan
                                    GlobalItems.mBLE.Stop();
                                }
                            }
                        }
                        else
                        {
                            // Remove from the list
                            GlobalItems.Bravodexs.Remove(SelectedModule);
                        }

                        GlobalItems.Bravodexs.Export();

                        // ClearTop brings back an existing instance of the target activity and
                        // closes the ones above it, instead of stacking a new screen.
                        if (GlobalItems.Bravodexs.Count > 0)
                        {
                            this.Finish();

                            Intent intent = new Intent(this, typeof(ActivityModuleList));
                            intent.AddFlags(ActivityFlags.ClearTop);
                            StartActivity(intent);
                        }
                        else
                        {
                            this.Finish();
                            Intent intent = new Intent(this, typeof(ActivityMeasureUsing));
                            intent.AddFlags(ActivityFlags.ClearTop);
                            StartActivity(intent);
                        }

                        GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                    });
                });
            });
            builder.SetNegativeButton(GetString(Resource.String.button_cancel), (s, _e) =>
            {
            });

            var dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Uploads a changed password first so the shared details match the service. It then opens
        /// the system share chooser with a plain-text message that holds the module name, serial
        /// number and password.
        /// </summary>
        private void M_B_Share_Click(object sender, EventArgs e)
        {
            if(m_FlagPasswordChanged)
            {
                // Cleared before the upload starts, so leaving the screen afterwards doesn't
                // upload the same password again in OnPause.
                m_FlagPasswordChanged = false;
                Task.Factory.StartNew(() =>
                {
                    PhoneAppWebService.PhoneAppWebService mbts = new PhoneAppWebService.PhoneAppWebService();
                    mbts.ResetModulePassword(
                        (int)GlobalItems.S.UserID_DB, 
                        SelectedModule.SerialNumber, 
                        SelectedModule.Password);
                });
            }

            // Generate a string that contains all of the data to share
            string sURL = GetString(Resource.String.moduledetail_sharebody) + ":\r\n";
            sURL += "\r\n" + GetString(Resource.String.module_name) + " " + SelectedModule.Name + "\r\n";
            sURL += GetString(Resource.String.module_serial_number) + ": " + SelectedModule.SerialNumber + "\r\n";
            sURL += GetString(Resource.String.module_password) + ": " + SelectedModule.Password + "\r\n";
            sURL += "\r\n";
            sURL += GetString(Resource.String.moduledetail_sharefooter);
            
            // The share-body heading is also used as the message subject.
            string sSubj = GetString(Resource.String.moduledetail_sharebody);

            Intent email = new Intent(Intent.ActionSend);
            email.SetType("text/plain");
            email.PutExtra(Intent.ExtraSubject, sSubj);
            email.PutExtra(Intent.ExtraText, sURL);

            Intent chooser = Intent.CreateChooser(email, GetString(Resource.String.moduledetail_sharetitle));
            if (chooser != null) this.StartActivity(chooser);
        }

        /// <summary>
        /// Saves this module as the Bluetooth measuring device (phone measuring off) in the shared
        /// settings, then returns to a screen. That is the universal screen while FlagFirstTime is
        /// set; otherwise the target is picked by eMeasureUsingReturnTo.
        /// </summary>
        private void M_B_MeasureUsingThis_Click(object sender, EventArgs e)
        {
            S.FlagUseBLE = true;
            S.FlagUsePhone = false;
            S.BleDeviceName = SelectedModule.Name;
            S.Save();

            // RETURN TO THE PREVIOUS SCREEN
            if(S.FlagFirstTime == true)
            {
                Intent intent = new Intent(this, typeof(UniversalBravodexActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            }
            else
            {
                switch (eMeasureUsingReturnTo)
                {
                    case MeasureUsingReturnTo.Main:
                        {
                            Intent intent = new Intent(this, typeof(MainActivity));
                            intent.AddFlags(ActivityFlags.ClearTop);
                            StartActivity(intent);
                        }
                        break;
                    case MeasureUsingReturnTo.Universal:
                    case MeasureUsingReturnTo.FirstTime:
                        {
                            Intent intent = new Intent(this, typeof(UniversalBravodexActivity));
                            intent.AddFlags(ActivityFlags.ClearTop);
                            StartActivity(intent);
                        }
                        break;
                    case MeasureUsingReturnTo.TutMenu:
                        {
                            Intent intent = new Intent(this, typeof(TutMenuActivity));
                            intent.AddFlags(ActivityFlags.ClearTop);
                            StartActivity(intent);
                        }
                        break;
                    case MeasureUsingReturnTo.SettingsMenu:
                    // The default label shares a block with SettingsMenu, so any value not listed
                    // goes to the settings screen. In C# the DrawMeasurement case after it is
                    // still matched on its own.
                    default:
                        {
                            Intent intent = new Intent(this, typeof(ActivitySettingsMain));
                            intent.AddFlags(ActivityFlags.ClearTop);
                            StartActivity(intent);
                        }
                        break;
                    case MeasureUsingReturnTo.DrawMeasurement:
                        {
                            Intent intent = new Intent(this, typeof(ActivityDrawMeasurement));
                            intent.AddFlags(ActivityFlags.ClearTop);
                            StartActivity(intent);
                        }
                        break;
                }
            }
        }
    }
}
