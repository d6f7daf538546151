/*
 * Finds a Bravodex module over BLE, connects to it, and passes every GATT read, write and
 * notification switch through one task queue. A start method gets permission and the adapter, then
 * BravodexBLEScanner reports matches to OnScanResult, which connects; OnConnectionStateChange then
 * starts service discovery. OnServicesDiscovered stores the characteristics, queues the first
 * reads and raises Connected. Request methods append BleTask items and call PerformTask, which
 * issues the head task only while busy is false. Every GATT completion callback clears busy under
 * gattLock and calls PerformTask again, so tasks run one at a time and the results leave through
 * the events.
 */
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Java.Util;
using Bravodex.Model;
using Bravodex.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;

namespace Bravodex.Classes
{
    /// <summary>
    /// Receives the GATT callbacks for the connection it opens, because ConnectGatt is given this
    /// object. The scanner calls its plain OnScanFailed and OnScanResult methods.
    /// </summary>
    internal class BravodexBluetooth : BluetoothGattCallback
    {
        /// <summary>
        /// One scanner is reused for every scan; its callbacks come back through OnScanFailed and
        /// OnScanResult below.
        /// </summary>
        private BravodexBLEScanner scanner = new BravodexBLEScanner();

        private bool supported;
        private bool permission;
        /// <summary>
        /// True once an adapter has been obtained. Stop clears it, so the next start fetches the
        /// adapter again.
        /// </summary>
        private bool ready;
        private BluetoothAdapter mBleAdapter;
        private bool scanning;
        private bool connected;
        /// <summary>
        /// True while one GATT request is outstanding; PerformTask issues nothing more until a
        /// callback clears it.
        /// </summary>
        private bool busy;
        /// <summary>
        /// One-shot timer that ends a scan after its time limit. It is stopped, disposed and nulled
        /// whichever way the scan ends.
        /// </summary>
        private System.Timers.Timer timeout;

        private BluetoothDevice mDevice;
        /// <summary>
        /// Assigned by OnScanResult when connecting and again by OnConnectionStateChange. Only Stop
        /// closes and clears it, and only while connected is true.
        /// </summary>
        private BluetoothGatt mGatt;

        // BRAVODEX Data Service:
        // 81F61401-3834-4ECA-BA7F-845C28A2E453 = Data
        // 81F61404-3834-4ECA-BA7F-845C28A2E453 = Command

        private BluetoothGattCharacteristic cData;
        private BluetoothGattCharacteristic cCommand;
        private BluetoothGattCharacteristic cBattVoltage;
        private BluetoothGattCharacteristic cTemperatures;
        private BluetoothGattCharacteristic cSerialNumber;
        private BluetoothGattCharacteristic cFWVersion;
        /// <summary>
        /// Guards busy, the head of the queue and the characteristic references between callers and
        /// the GATT callback thread.
        /// </summary>
        private readonly object gattLock = new object();

        /// <summary>
        /// Pending GATT operations in first-in first-out order; index 0 is issued next.
        /// </summary>
        private List<BleTask> tasks = new List<BleTask>();
        /// <summary>
        /// Holds the last command byte written that was 0, 1, 2 or 0x30; it decides how
        /// OnCharacteristicChanged reads notifications.
        /// </summary>
        private int lastDataCommand;

        /// <summary>
        /// Chooses BravodexFloatDataPacket over BravodexInt16DataPacket when decoding data
        /// notifications; the value comes from the selected module.
        /// </summary>
        private bool useFloatFormat;

        /// <summary>
        /// Raised with false on a non-failed disconnect, and with the connected flag after service
        /// discovery.
        /// </summary>
        public event EventHandler<bool> Connected;
        public event EventHandler<BravodexDeviceInfo> DeviceFound;
        public event EventHandler<BravodexDataPacket> DataEvent;
        public event EventHandler<double> BatteryVoltageEvent;
        public event EventHandler<double[]> SensorTemperatureEvent;
        public event EventHandler<bool> Scanning;
        public event EventHandler<BravodexBluetoothError> Error;
        public event EventHandler<string> SerialNumber;
        public event EventHandler<string> FWVersion;
        public event EventHandler<byte[]> ConfigData;

        public enum BravodexBluetoothError
        {
            NullScanner,
            Other
        }

        public BravodexBluetooth()
        {
            ready = false;
            permission = false;
            mBleAdapter = null;

            // Computed once; the start, permission and enable methods return false early without
            // it.
            supported = IsBleSupported();

            connected = false;
            scanning = false;
            busy = false;
        }

        public bool StartBLE()
        {
            return StartBLE(GlobalItems.S.BleDeviceName);
        }

        /// <summary>
        /// Resets the queue, then gets permission and the adapter only as needed. Each step runs
        /// only if the one before succeeded, so any missing piece returns false without scanning.
        /// </summary>
        public bool StartBLE(string name)
        {
            bool retVal = false;

            tasks.Clear();
            busy = false;

            if (supported && !scanning && !connected)
            {
                // Called with no activity, so it only checks and never prompts the user.
                if (!permission)
                    BlePermissionCheck(null, false, 0);

                if (permission && !ready)
                    GrabBleAdapter();

                if (ready)
                    retVal = ScanForDevice(name);
            }

            return retVal;
        }

        public bool PrepBLE()
        {
            bool retVal = false;

            tasks.Clear();
            busy = false;

            if (supported && !scanning && !connected)
            {
                if (!permission)
                    BlePermissionCheck(null, false, 0);

                if (permission && !ready)
                    GrabBleAdapter();

                // Returns readiness without scanning, for callers that start a scan later.
                retVal = ready;
            }

            return retVal;
        }

        /// <summary>
        /// Unlike StartBLE, permission and the adapter are read again on every call. The queue is
        /// not cleared here, and the default limit is 30 s rather than ScanForDevices' 240 s.
        /// </summary>
        public bool StartBLE_FindDevices(int numSeconds = 30)
        {
            bool retVal = false;

            if (supported && !scanning && !connected)
            {
                BlePermissionCheck(null, false, 0);

                if (permission)
                    GrabBleAdapter();

                if (ready)
                    retVal = ScanForDevices(numSeconds);
            }

            return retVal;
        }

        /// <summary>
        /// Counts queued tasks, including one put back after an immediate write failure; the
        /// operation in flight has already left the list.
        /// </summary>
        public bool IsTaskWaiting()
        {
            return (tasks != null && (tasks.Count > 0));
        }

        /// <summary>
        /// Tears down scanning and any connection. Afterwards the adapter is dropped, so a start or
        /// prep method must fetch it again.
        /// </summary>
        public void Stop()
        {
            // With no GATT object there is nothing to close, so no lock is taken and busy is left
            // as it is.
            if (mGatt == null) // not connected
            {
                tasks.Clear();
                if (timeout != null)
                {
                    timeout.Stop();
                    timeout.Dispose();
                    timeout = null;
                }

                if (scanning)
                {
                    try
                    {
                        scanner.Stop();
                    }
                    catch (Exception) { }
                    scanning = false;
                }
            }
            else // need to lock while we process the disconnect; this closes the GATT thread.
            {
                // Taken so teardown cannot interleave with PerformTask or service discovery on the
                // GATT callback thread.
                lock (gattLock)
                {
                    tasks.Clear();
                    busy = false;
                    if (timeout != null)
                    {
                        timeout.Stop();
                        timeout.Dispose();
                        timeout = null;
                    }
                    if (scanning)
                    {
                        scanner.Stop();
                        scanning = false;
                    }
                    // The GATT object is closed only while connected is still true. The
                    // characteristic references are nulled first, so any later task for them is
                    // dropped by PerformTask.
                    if (connected)
                    {
                        cCommand = null;
                        cData = null;
                        cBattVoltage = null;
                        cTemperatures = null;
                        cSerialNumber = null;
                        cFWVersion = null;
                        connected = false;

                        mGatt.Close();  // this can cause an exception
                        mGatt = null;
                    }
                }
            }

            ready = false;
            mBleAdapter = null;
        }

        #region Scanner Control

        /// <summary>
        /// Scans for all modules advertising the data service and arms a one-shot timer. For
        /// example, maxTimeSeconds of 240 becomes an Interval of 240000 ms.
        /// </summary>
        public bool ScanForDevices(double maxTimeSeconds = 240)
        {
            bool retVal = false;

            if (ready && !connected && mBleAdapter != null)
            {
                retVal = true;
                scanner.StartFindDevices(this, mBleAdapter);

                timeout = new System.Timers.Timer();
                timeout.Interval = maxTimeSeconds * 1000;
                timeout.AutoReset = false;
                // On expiry the scan is stopped and Scanning(false) is raised. System.Timers.Timer
                // runs this handler on a thread-pool thread.
                timeout.Elapsed += (s, e) =>
                {
                    timeout.Dispose();
                    timeout = null;
                    if (scanning)
                    {
                        scanner.Stop();
                        scanning = false;
                        if (Scanning != null)
                            Scanning(this, false);
                    }
                };
                timeout.Start();
            }

            // Records that a scan was requested; an exception inside the scanner's start does not
            // change this value.
            scanning = retVal;

            return retVal;
        }

        /// <summary>
        /// Scans for the module with this advertised name and connects to the first match. The
        /// default 60 s becomes an Interval of 60000 ms.
        /// </summary>
        public bool ScanForDevice(string name, double maxTimeSeconds = 60)
        {
            bool retVal = false;

            Model.BravodexModule module = GlobalItems.GetSelectedModule(name);
            if (ready && !connected)
            {
                retVal = true;
                // The format is taken before connecting so data packets can be decoded before the
                // firmware version is read. Without a module entry, integer packets are assumed.
                if (module != null) useFloatFormat = module.UseFloatFormat; else useFloatFormat = false;
                scanner.Start(this, mBleAdapter, name);

                timeout = new System.Timers.Timer();
                timeout.Interval = maxTimeSeconds * 1000;
                timeout.AutoReset = false;
                timeout.Elapsed += (s,e) =>
                {
                    timeout.Dispose();
                    timeout = null;
                    if (scanning)
                    {
                        scanner.Stop();
                        scanning = false;
                        if (Scanning != null)
                            Scanning(this, false);
                    }
                };
                timeout.Start();
            }

            scanning = retVal;

            return retVal;
        }

        #endregion
        #region Informational Functions

        public bool IsConnected() { return connected; }
        public bool IsScanning() { return scanning; }

        /// <summary>
        /// Null means no adapter has been obtained yet, as opposed to false for an adapter that is
        /// switched off.
        /// </summary>
        public bool? IsBluetoothEnabled()
        {
            if (mBleAdapter != null)
                return mBleAdapter.IsEnabled;
            return null;
        }

        public string GetInfo()
        {
            string retVal = @"";

            // With no adapter, IsBluetoothEnabled is null and GetValueOrDefault prints False.
            retVal = retVal + "BLE Enabled: " + (IsBluetoothEnabled().GetValueOrDefault().ToString(CultureInfo.InvariantCulture)) + "\r\n";
            retVal = retVal + "BleAdapter.State: " + ((mBleAdapter == null) ? ("NULL!") : (mBleAdapter.State.ToString())) + "\r\n";
            retVal = retVal + "Connected: " + (connected.ToString(CultureInfo.InvariantCulture)) + "\r\n";
            retVal = retVal + "Scanning: " + (scanning.ToString(CultureInfo.InvariantCulture)) + "\r\n";

            return retVal;
        }

        #endregion
        #region Permission and Enable Control

        /// <summary>
        ///  BravodexBluetooth.IsBleSupported is a utility function that tests for the BLE-device feature availability in the current device.
        ///  This call just checks capability, not if the correct permissions are present and set.
        /// </summary>
        /// <returns>Returns true if the current device supports BLE.</returns>
        public static bool IsBleSupported()
        {
            return ((Android.App.Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe) == true));
        }

        /// <summary>
        /// Sets permission to true once both Bluetooth and BluetoothAdmin are granted. It never
        /// sets it back to false except when BLE is unsupported. Internal callers pass a null
        /// activity, so they only check.
        /// </summary>
        public bool BlePermissionCheck(Activity activity, bool requestPermission, int resultCode)
        {
            if (!supported)
            {
                permission = false;
                return permission;
            }

            List<string> permissions = new List<string>();

            if (Android.App.Application.Context.CheckSelfPermission(Android.Manifest.Permission.Bluetooth) != Permission.Granted)
                permissions.Add(Android.Manifest.Permission.Bluetooth);
            if (Android.App.Application.Context.CheckSelfPermission(Android.Manifest.Permission.BluetoothAdmin) != Permission.Granted)
                permissions.Add(Android.Manifest.Permission.BluetoothAdmin);

            if (permissions.Count == 0)
                permission = true;

            // When the system says a rationale is due, the request waits for the OK button and
            // false is returned. The grant result arrives outside this method, so permission
            // changes only on a later call.
            if (permission == false && requestPermission == true && activity != null)
            {
                if (activity.ShouldShowRequestPermissionRationale(Android.Manifest.Permission.Bluetooth) ||
                    activity.ShouldShowRequestPermissionRationale(Android.Manifest.Permission.BluetoothAdmin))
                {
                    // Warn the user
                    AlertDialog.Builder alert = new AlertDialog.Builder(activity);
                    alert.SetMessage(Resource.String.alert_ble_rationale);
                    alert.SetNegativeButton(Resource.String.str_Cancel, (s, e) => { });
                    alert.SetPositiveButton(Resource.String.str_OK, (s, e) =>
                    {
                        activity.RequestPermissions(permissions.ToArray(), resultCode);
                    });
                    alert.Create().Show();
                    return false;
                }
                else
                {
                    activity.RequestPermissions(permissions.ToArray(), resultCode);
                }
            }

            return permission;
        }

        /// <summary>
        /// Fetches the adapter if needed and returns whether it is on. When asked, it launches the
        /// system enable request, whose outcome comes back to the activity with resultCode.
        /// activity must be non-null when requestEnabling is true.
        /// </summary>
        public bool IsBleEnabled(Activity activity, bool requestEnabling, int resultCode)
        {
            bool retVal = false;

            if (!supported)
                return retVal;

            if (!ready)
                GrabBleAdapter();
            if (ready)
            {
                retVal = mBleAdapter.IsEnabled;

                // request that it is enabled
                if (retVal == false && requestEnabling == true)
                {
                    Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                    activity.StartActivityForResult(enableBtIntent, resultCode);
                }
            }

            return retVal;
        }

        #endregion
        #region Read / Write command interface

        /// <summary>
        /// Disables data notifications, then writes command 0. That write resets lastDataCommand to
        /// 0, so a late notification is no longer decoded as data.
        /// </summary>
        public void StopData()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.DisableNotification;
            task.characteristic = cData;
            tasks.Add(task);

            task = new BleTask();
            task.type = BleTask.BleTaskType.Write;
            task.characteristic = cCommand;
            task.data = new byte[1] { 0 };
            tasks.Add(task);

            PerformTask();
        }

        /// <summary>
        /// Refreshes useFloatFormat, then queues the notification enable ahead of command 1. The
        /// queue completes the descriptor write before it sends the command.
        /// </summary>
        public void RequestMeasuring()
        {
            BleTask task;
            Bravodex.Model.BravodexModule module = GlobalItems.GetSelectedModule();
            if (module != null) useFloatFormat = module.UseFloatFormat;

            task = new BleTask();
            task.type = BleTask.BleTaskType.EnableNotification;
            task.characteristic = cData;
            tasks.Add(task);

            task = new BleTask();
            task.type = BleTask.BleTaskType.Write;
            task.characteristic = cCommand;
            task.data = new byte[1] { 1 };
            tasks.Add(task);

            PerformTask();
        }

        /// <summary>
        /// Writing 0x30 sets lastDataCommand, so the next notifications go through the 0xcf check
        /// and may be raised as ConfigData.
        /// </summary>
        public void RequestDoubleTapLevel()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.EnableNotification;
            task.characteristic = cData;
            tasks.Add(task);

            task = new BleTask();
            task.type = BleTask.BleTaskType.Write;
            task.characteristic = cCommand;
            task.data = new byte[1] { 0x30 };
            tasks.Add(task);

            PerformTask();
        }

        public void DisableNotification()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.DisableNotification;
            task.characteristic = cData;
            tasks.Add(task);

            PerformTask();
        }

        /// <summary>
        /// Accepts 1 to 3 and writes 0x30 + level, so level 2 writes 0x32; other values queue
        /// nothing. These bytes do not change lastDataCommand.
        /// </summary>
        public void SetDoubleTapLevel(int level)
        {
            if (level >= 1 && level <= 3)
            {
                BleTask task;

                task = new BleTask();
                task.type = BleTask.BleTaskType.Write;
                task.characteristic = cCommand;
                task.data = new byte[1] { (byte)(0x30 + level) };
                tasks.Add(task);

                PerformTask();
            }
        }

        public void ResetBravodex()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.Write;
            task.characteristic = cCommand;
            task.data = new byte[1] { 0xea };
            tasks.Add(task);

            PerformTask();
        }

        public void UpdateConnectionState()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.Write;
            task.characteristic = cCommand;
            task.data = new byte[1] { 0x61 };
            tasks.Add(task);

            PerformTask();
        }

        public void RequestCalibration()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.EnableNotification;
            task.characteristic = cData;
            tasks.Add(task);

            task = new BleTask();
            task.type = BleTask.BleTaskType.Write;
            task.characteristic = cCommand;
            task.data = new byte[1] { 2 };
            tasks.Add(task);

            PerformTask();
        }

        /// <summary>
        /// The value arrives in OnCharacteristicRead and leaves through BatteryVoltageEvent. If the
        /// characteristic was never found, PerformTask drops the task.
        /// </summary>
        public void RequestBatteryVoltage()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.Read;
            task.characteristic = cBattVoltage;
            tasks.Add(task);

            PerformTask();
        }

        public void RequestSensorTemperatures()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.Read;
            task.characteristic = cTemperatures;
            tasks.Add(task);

            PerformTask();
        }

        public void RequestSerialNumber()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.Read;
            task.characteristic = cSerialNumber;
            tasks.Add(task);

            PerformTask();
        }

        public void RequestFirmwareVersion()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.Read;
            task.characteristic = cFWVersion;
            tasks.Add(task);

            PerformTask();
        }

        public void RequestKeepAlive()
        {
            BleTask task;

            task = new BleTask();
            task.type = BleTask.BleTaskType.Write;
            task.characteristic = cCommand;
            task.data = new byte[1] { 3 };
            tasks.Add(task);

            PerformTask();
        }

        /// <summary>
        /// Adds 0x10, or 0x20 when flashing, to colour, so colour 3 with flash gives 0x23. Nothing
        /// is queued while disconnected.
        /// </summary>
        public void RequestLED(int colour, bool flash)
        {
            byte[] ledData = new byte[1];
            ledData[0] = (byte)(colour + ((flash) ? 0x20 : 0x10));

            if (connected)
            {
                BleTask task = new BleTask();
                task.type = BleTask.BleTaskType.Write;
                task.characteristic = cCommand;
                task.data = ledData;
                tasks.Add(task);

                PerformTask();
            }
        }

        #endregion

        /// <summary>
        /// ready follows whether the system BluetoothManager gave an adapter; an exception is
        /// reported and leaves ready false.
        /// </summary>
        private void GrabBleAdapter()
        {
            // get the BT system service
            try
            {
                BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService);
                // get the adapter via the service
                mBleAdapter = manager.Adapter;
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("BravodexBluetooth", "GrabBleAdapter", ex);
                mBleAdapter = null;
            }

            if (mBleAdapter == null)
                ready = false;
            else
                ready = true;
        }

        #region BravodexBLEScanner.ScanCallback interface

        /// <summary>
        /// Raises Error with NullScanner for every failure code, then clears the timer and scan and
        /// raises Scanning(false). The scanner also calls this directly when the platform has no LE
        /// scanner.
        /// </summary>
        public void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
        {
            if (Error != null)
                Error(this, BravodexBluetoothError.NullScanner);
            scanning = false;
            if (timeout != null)
            {
                timeout.Stop();
                timeout.Dispose();
                timeout = null;
            }
            try
            {
                scanner.Stop();
            }
            catch (Exception) { }
            if (Scanning != null)
                Scanning(this, false);
        }

        /// <summary>
        /// Only AllMatches results count. In name mode the first match ends the scan, raises
        /// Scanning(true) and connects. In list mode every advertisement raises DeviceFound, and
        /// mDevice keeps the latest one.
        /// </summary>
        public void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result, bool listDevices)
        {
            if (callbackType == ScanCallbackType.AllMatches)
            {
                if (!listDevices)
                {
                    scanning = false;
                    if (timeout != null)
                    {
                        timeout.Stop();
                        timeout.Dispose();
                        timeout = null;
                    }
                    scanner.Stop();
                    if (Scanning != null)
                        Scanning(this, true);
                }
                mDevice = result.Device;
                if (mDevice != null)
                {
                    // The address is passed through UtilityClass.SwapBluetoothMAC before it is
                    // reported.
                    string mac = UtilityClass.SwapBluetoothMAC(mDevice.Address);
                    if (DeviceFound != null)
                        DeviceFound(this, new BravodexDeviceInfo
                        {
                            DeviceName = mDevice.Name,
                            DeviceMAC = mac,
                            RSSI = result.Rssi
                        });

                    // make sure we cancel all tasks
                    tasks.Clear();
                    if (!listDevices)
                        mGatt = mDevice.ConnectGatt(Android.App.Application.Context, false, this);
                }
            }
        }

        #endregion
        #region BluetoothGattCallback interface methods

        /// <summary>
        /// A new connection stores gatt and starts service discovery, and Connected(true) is raised
        /// only later, from OnServicesDiscovered. A disconnect nulls the characteristics and raises
        /// Connected(false) unless status is Failure.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            // Cleared before the lock, so tasks queued before any state change are never issued.
            tasks.Clear();

            lock (gattLock)
            {
                if (newState == ProfileState.Connected)
                {
                    // Stops a repeated Connected report from starting discovery twice.
                    if (connected == false)
                    {
                        connected = true;
                        mGatt = gatt;
                        gatt.DiscoverServices();
                    }
                }
                else
                {
                    cCommand = null;
                    cData = null;
                    cBattVoltage = null;
                    cTemperatures = null;
                    cSerialNumber = null;
                    connected = false;
                }
            }

            if (connected == false && status != GattStatus.Failure)
            {
                try
                {
                    Connected?.Invoke(this, connected);
                }
                catch (Exception) { }
            }
        }

        // - 81F61400-3834-4ECA-BA7F-845C28A2E453  Bravodex data service
        // -- 81F61401-3834-4ECA-BA7F-845C28A2E453   Bravodex measure characteristic
        // -- 81F61404-3834-4ECA-BA7F-845C28A2E453   Bravodex command characteristic
        private static bool IsDataCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null) return false;

            // Compared ignoring case, because Java UUID strings are lower case while the constant
            // is upper case.
            return (String.Compare(characteristic.Uuid.ToString(), "81F61401-3834-4ECA-BA7F-845C28A2E453", true) == 0);
        }

        private static bool IsCommandCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null) return false;

            return (String.Compare(characteristic.Uuid.ToString(), "81F61404-3834-4ECA-BA7F-845C28A2E453", true) == 0);
        }

        // -- 81F61402-3834-4ECA-BA7F-845C28A2E453   voltage characteristic
        // -- 81F61403-3834-4ECA-BA7F-845C28A2E453   Bravodex temperatures characteristic
        // -- 81F61405-3834-4ECA-BA7F-845C28A2E453   Bravodex serial number characteristic
        // -- 81F61406-3834-4ECA-BA7F-845C28A2E453   firmware version characteristic
        private static bool IsBatteryVoltageCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null) return false;

            return (String.Compare(characteristic.Uuid.ToString(), "81F61402-3834-4ECA-BA7F-845C28A2E453", true) == 0);
        }

        private static bool IsTemperaturesCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null) return false;

            return (String.Compare(characteristic.Uuid.ToString(), "81F61403-3834-4ECA-BA7F-845C28A2E453", true) == 0);
        }

        private static bool IsSerialNumberCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null) return false;

            return (String.Compare(characteristic.Uuid.ToString(), "81F61405-3834-4ECA-BA7F-845C28A2E453", true) == 0);
        }

        private static bool IsFWVersionCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null) return false;

            return (String.Compare(characteristic.Uuid.ToString(), "81F61406-3834-4ECA-BA7F-845C28A2E453", true) == 0);
        }

        /// <summary>
        /// Stores each recognised characteristic of the data service and queues reads of
        /// temperatures, serial number and firmware version, in the order the device lists them.
        /// Characteristics that are not found stay null, and their tasks are later dropped by
        /// PerformTask.
        /// </summary>
        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            lock (gattLock)
            {
                if (gatt.Services != null)
                {
                    foreach (BluetoothGattService serv in gatt.Services)
                    {
                        // the main bravodex data service
                        if (String.Compare(serv.Uuid.ToString(), "81F61400-3834-4ECA-BA7F-845C28A2E453", true) == 0)
                        {
                            foreach (BluetoothGattCharacteristic ch in serv.Characteristics)
                            {
                                if (IsDataCharacteristic(ch))
                                {
                                    cData = ch;
                                }
                                else if (IsCommandCharacteristic(ch))
                                {
                                    cCommand = ch;
                                }
                                else if (IsBatteryVoltageCharacteristic(ch))
                                {
                                    cBattVoltage = ch;
                                }
                                else if (IsTemperaturesCharacteristic(ch))
                                {
                                    cTemperatures = ch;
                                    // Queued under the lock but not issued until PerformTask runs
                                    // after the loop.
                                    tasks.Add(new BleTask() { type = BleTask.BleTaskType.Read, characteristic = cTemperatures });
                                }
                                else if (IsSerialNumberCharacteristic(ch))
                                {
                                    cSerialNumber = ch;
                                    tasks.Add(new BleTask() { type = BleTask.BleTaskType.Read, characteristic = cSerialNumber });
                                }
                                else if (IsFWVersionCharacteristic(ch))
                                {
                                    cFWVersion = ch;
                                    tasks.Add(new BleTask() { type = BleTask.BleTaskType.Read, characteristic = cFWVersion });
                                }
                            }
                        }
                    }
                }
            }

            // now we're ready for direct comms
            Connected?.Invoke(this, connected);

            // kick off the queue
            PerformTask();
        }

        // implicit notifications
        public override void OnCharacteristicChanged(BluetoothGatt gatt,
                                                       BluetoothGattCharacteristic characteristic)
        {
            lock (gattLock)
            {
                // A notification also frees the queue, so the next task can start even if a
                // request is still outstanding.
                busy = false;
            }

            // Only notifications after command 1 are decoded as data packets, in the format
            // useFloatFormat selects.
            if (lastDataCommand == 1)
            {
                byte[] data = characteristic.GetValue();

                BravodexDataPacket pk = null;
                if (this.useFloatFormat == false)
                    pk = new BravodexInt16DataPacket(data);
                else
                    pk = new BravodexFloatDataPacket(data);
                if (DataEvent != null)
                    DataEvent(this, pk);
            }
            else if (lastDataCommand == 0x30)
            {
                byte[] data = characteristic.GetValue();

                // The first 6 and last 4 bytes must all equal 0xcf before the raw bytes go to
                // ConfigData. For a 20-byte value that means bytes 0 to 5 and 16 to 19.
                bool b1 = true, b2 = true;
                for (int i = 0; i < 6; ++i)
                {
                    if (data[i] != 0xcf)
                    {
                        b1 = false;
                        break;
                    }
                }
                for (int i = 0; i < 4; ++i)
                {
                    if (data[data.Length - i - 1] != 0xcf)
                    {
                        b2 = false;
                        break;
                    }
                }

                if (b1 && b2 && ConfigData != null)
                {
                    ConfigData(this, data);
                }
            }

            // Every notification advances the queue, whatever its content.
            this.PerformTask();
        }

        // read response
        public override void OnCharacteristicRead(BluetoothGatt gatt,
                                                     BluetoothGattCharacteristic characteristic,
                                                     [GeneratedEnum] GattStatus status)
        {
            lock (gattLock)
            {
                busy = false;
            }

            // A failed read raises no event, but the queue still advances below.
            if (status == GattStatus.Success)
            {
                byte[] data = characteristic.GetValue();

                if (IsBatteryVoltageCharacteristic(characteristic))
                {
                    // Little-endian signed pair scaled by 0.001: bytes 0x10, 0x0E give 3600, which
                    // becomes 3.6.
                    double d = MakeDoubleFromInt16(data[1], data[0], 0.001);
                    if (BatteryVoltageEvent != null)
                        BatteryVoltageEvent(this, d);
                }
                else if (IsSerialNumberCharacteristic(characteristic))
                {
                    // Skips leading zero bytes but stops at the last byte. For example, {0, 0,
                    // 0x41, 0x42} starts at index 2 and decodes "AB". If only the last byte
                    // remains, no event is raised.
                    int i = 0;
                    while (data[i] == 0 && i < data.Length - 1)
                        ++i;
                    if (i < data.Length - 1)
                    {
                        string ser = Encoding.UTF8.GetString(data, i, data.Length - i);
                        ser = ser.Trim();
                        if (this.SerialNumber != null)
                            this.SerialNumber(this, ser);
                    }
                }
                else if (IsFWVersionCharacteristic(characteristic))
                {
                    // Only a first byte of 0xa0 is parsed, so {0xa0, 1, 7} gives "1.7"; anything
                    // else reports "N/A".
                    if (data[0] == 0xa0)
                    {
                        string ver = data[1].ToString() + "." + data[2].ToString();
                        Model.BravodexModule module = GlobalItems.GetSelectedModule();
                        if (module != null)
                        {
                            module.SetVersion(ver);
                            // Read again after SetVersion, so data decoding follows the module's
                            // format once the version is known.
                            this.useFloatFormat = module.UseFloatFormat;
                        }
                        if (this.FWVersion != null)
                            this.FWVersion(this, ver);
                    }
                    else
                    {
                        if (this.FWVersion != null)
                            this.FWVersion(this, "N/A");
                    }
                }
                else if (IsTemperaturesCharacteristic(characteristic))
                {
                    // Always 48 values, from little-endian signed pairs at 0.25 each; pairs beyond
                    // the data stay 0. For example, bytes 0x64, 0x00 give 25.0 and 0xFC, 0xFF give
                    // -1.0.
                    double[] temp = new double[48];
                    for (int i = 0; i < 48; ++i)
                    {
                        temp[i] = 0;
                        if (data.Length >= (i * 2 + 2))
                            temp[i] = MakeDoubleFromInt16(data[i * 2 + 1], data[i * 2], 0.25);
                    }
                    if (SensorTemperatureEvent != null)
                        SensorTemperatureEvent(this, temp);
                }
            }

            PerformTask();
        }

        // response from write we initiated
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic
                                                      characteristic, [GeneratedEnum] GattStatus status)
        {
            lock (gattLock)
            {
                busy = false;
            }

            // The write status is not examined; success and failure both advance the queue.
            PerformTask();
        }

        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            lock (gattLock)
            {
                busy = false;
            }

            PerformTask();
        }

        /// <summary>
        /// Completes the EnableNotification and DisableNotification tasks, which are the only
        /// descriptor writes issued here.
        /// </summary>
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            lock (gattLock)
            {
                busy = false;
            }

            PerformTask();
        }

        // END OF BluetoothGattCallback Interface Methods
        #endregion

        public void PerformTaskNow()
        {
            // Clears busy without taking gattLock, so the queue can move on when an expected
            // callback never came.
            if (busy)
            {
                busy = false;
            }
            PerformTask();
        }

        public void PerformTaskIfNeeded()
        {
            // Same as PerformTask, reachable from outside the class.
            PerformTask();
        }

        /// <summary>
        /// Issues at most one task per call, only while connected and not busy. The next call
        /// normally comes from this task's completion callback.
        /// </summary>
        private void PerformTask()
        {
            try
            {
                if (tasks.Count > 0 && connected == true)
                {
                    lock (gattLock)
                    {
                        // While busy, the head task stays in place and the completion callback
                        // tries again.
                        if (!busy)
                        {
                            BleTask task = tasks[0];
                            tasks.RemoveAt(0);

                            // A task for a characteristic that was never discovered is discarded,
                            // and this call then issues nothing else.
                            if (task.characteristic == null)
                                return;

                            switch (task.type)
                            {
                                case BleTask.BleTaskType.EnableNotification:
                                    {
                                        this.mGatt.SetCharacteristicNotification(task.characteristic, true);
                                        // Uses the characteristic's first descriptor for the
                                        // notification switch; busy records whether the platform
                                        // accepted the write.
                                        task.characteristic.Descriptors[0].SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
                                        busy = mGatt.WriteDescriptor(task.characteristic.Descriptors[0]);
                                        break;
                                    }
                                case BleTask.BleTaskType.DisableNotification:
                                    {
                                        this.mGatt.SetCharacteristicNotification(task.characteristic, false);
                                        task.characteristic.Descriptors[0].SetValue(BluetoothGattDescriptor.DisableNotificationValue.ToArray());
                                        busy = mGatt.WriteDescriptor(task.characteristic.Descriptors[0]);
                                        break;
                                    }
                                case BleTask.BleTaskType.Write:
                                    {
                                        if (IsCommandCharacteristic(task.characteristic))
                                        {
                                            // Only command bytes 0, 1, 2 and 0x30 change how
                                            // notifications are read; others, such as 3 or 0xea,
                                            // leave lastDataCommand as it is.
                                            if ((task.data[0] >= 0x00 && task.data[0] <= 0x02) || task.data[0] == 0x30)
                                            {
                                                lastDataCommand = task.data[0];
                                            }
                                        }
                                        task.characteristic.SetValue(task.data);
                                        if (!mGatt.WriteCharacteristic(task.characteristic))
                                        {   // it failed instantly
                                            busy = false;

                                            // An immediate rejection puts the task back at the
                                            // head up to four times, and the fifth rejection drops
                                            // it. The retry waits for the next PerformTask call.
                                            task.FailCount += 1;
                                            if (task.FailCount < 5)
                                            {   // we only allow the task to fail so many times
                                                tasks.Insert(0, task);
                                            }
                                        }
                                        else
                                            busy = true;
                                        break;
                                    }
                                case BleTask.BleTaskType.Read:
                                    {
                                        // busy is false if the platform refuses the read, leaving
                                        // the next task for the next PerformTask call.
                                        busy = mGatt.ReadCharacteristic(task.characteristic);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                BravodexAnalytics.HandleException("BravodexBluetooth", "PerformTask", e);
            }
        }

        /// <summary>
        /// Joins two bytes into a signed 16-bit value and scales it. For example, msb 0xFF and lsb
        /// 0x38 give 65336, which becomes -200 after subtracting 65536, times 0.001 = -0.2.
        /// </summary>
        internal static double MakeDoubleFromInt16(byte msb, byte lsb, double resolution)
        {
            int tempInt = (int)msb;
            tempInt *= 256;
            tempInt += (int)lsb;

            if (tempInt >= 32768)
                tempInt -= 65536;

            return resolution * (double)tempInt;
        }
    }
}
