/*
 * Runs an Android BLE scan for a BravodexBluetooth owner and forwards every scan callback to it.
 * Start scans for one advertised device name, and StartFindDevices scans for any device
 * advertising the data service UUID. Both store the owner in parent and record the mode in
 * specificDevice. OnScanResult passes that mode on inverted, as the owner's listDevices flag. Stop
 * ends the scan only while scanning is set, and a scan failure stops the scan before the owner is
 * told.
 */
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Android.Runtime;
using System.Collections.Generic;
using System;
using Android.Locations;

namespace Bravodex.Classes
{
    /// <summary>
    /// A BLE device scanner that reports its results to the BravodexBluetooth object,
    /// which pairs and connects to the devices found
    /// </summary>
    internal class BravodexBLEScanner : ScanCallback
    {
        /// <summary>
        /// Owner that receives OnScanFailed and OnScanResult. Each start method sets it, so one of
        /// them must run before any callback can arrive.
        /// </summary>
        private BravodexBluetooth parent;
        private BluetoothLeScanner scanner;
        /// <summary>
        /// Set after a successful StartScan and cleared by Stop, so Stop can be called any number
        /// of times.
        /// </summary>
        private bool scanning;
        private bool specificDevice;

        /// <summary>
        /// Constructs a new scanner object
        /// </summary>
        public BravodexBLEScanner() { }

        /// <summary>
        /// Immediately initiate a new bluetooth scan for a device with the given name
        /// </summary>
        public void Start(BravodexBluetooth p, BluetoothAdapter bla, string name)
        {
            parent = p;
            try
            {
                scanner = bla.BluetoothLeScanner;
                // Name-filtered mode: OnScanResult sends !specificDevice, so the owner treats the
                // first match as the device to connect to.
                specificDevice = true;

                List<ScanFilter> scanFilters = new List<ScanFilter>();
                scanFilters.Add(new ScanFilter.Builder().SetDeviceName(name).Build());
                ScanSettings scanSettings = new ScanSettings.Builder().SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency).Build();
                scanner.StartScan(scanFilters, scanSettings, this);
                scanning = true;
            }
            catch (Exception ex)
            {
                // The exception goes to analytics and is not rethrown, so scanning keeps whatever
                // value it had before.
                BravodexAnalytics.HandleException("BravodexBluetooth", "Start", ex);
            }
        }

        public void StartFindDevices(BravodexBluetooth p, BluetoothAdapter bla)
        {
            parent = p;

            try
            {
                scanner = bla.BluetoothLeScanner;
                // A null LE scanner is reported through the owner's failure path instead of
                // through a scan callback.
                if (scanner == null)
                {
                    parent.OnScanFailed(ScanFailure.InternalError);
                }
                else
                {
                    specificDevice = false;
                    List<ScanFilter> scanFilters = new List<ScanFilter>();
                    scanFilters.Add(new ScanFilter.Builder().SetServiceUuid(Android.OS.ParcelUuid.FromString("81F61400-3834-4ECA-BA7F-845C28A2E453")).Build());
                    // AllMatches reports every advertisement, so one device can be reported many
                    // times during a single scan.
                    ScanSettings scanSettings = new ScanSettings.Builder().SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency).SetCallbackType(ScanCallbackType.AllMatches).SetNumOfMatches((int)BluetoothScanMatchNumber.MaxAdvertisement).Build();
                    scanner.StartScan(scanFilters, scanSettings, this);
                    scanning = true;
                }
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("BravodexBluetooth", "StartFindDevices", ex);
            }
        }

        public void Stop()
        {
            if (scanning)
            {
                {
                    try
                    {
                        // Exceptions from stopping are ignored, and scanning is cleared either
                        // way.
                        scanner.StopScan(this);
                    }
                    catch (Exception) { }
                }
                scanning = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Stops any active scan before the callback object is released.
            this.Stop();
            base.Dispose(disposing);
        }

        //-----------------------
        // ScanCallback methods
        //-----------------------

        public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
        {
            // Stops first, so the owner's failure handling runs with the scan already ended.
            this.Stop();
            parent.OnScanFailed(errorCode);
        }

        public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            parent.OnScanResult(callbackType, result, !specificDevice);
        }
    }
}
