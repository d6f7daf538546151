// Stand-in for the Android platform (Android.Bluetooth, Android.Bluetooth.LE): the phone's Bluetooth LE adapter,
// scanner and GATT client. The devices in range are the stand-in Bravodex modules (Module.cs). Callbacks come on
// the radio's own thread, one at a time, as Android calls them on its binder thread.
using System;
using System.Collections.Generic;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Runtime;

namespace Android.Bluetooth
{
    public enum State { Off = 10, TurningOn = 11, On = 12, TurningOff = 13 }
    public enum GattStatus { Success = 0, ReadNotPermitted = 2, WriteNotPermitted = 3, RequestNotSupported = 6, Failure = 257 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    public class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager() { }
        public BluetoothAdapter Adapter => BluetoothAdapter.Phone;
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        internal static readonly BluetoothAdapter Phone = new BluetoothAdapter();
        readonly BluetoothLeScanner scanner = new BluetoothLeScanner();

        BluetoothAdapter() { }

        /// <summary>On unless BRAVODEX_BLUETOOTH is "off".</summary>
        public bool IsEnabled => !string.Equals(System.Environment.GetEnvironmentVariable("BRAVODEX_BLUETOOTH"), "off", StringComparison.OrdinalIgnoreCase);
        public State State => IsEnabled ? State.On : State.Off;
        public BluetoothLeScanner BluetoothLeScanner => IsEnabled ? scanner : null;
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal readonly BravodexModule Module;
        internal BluetoothDevice(BravodexModule module) { Module = module; }
        public string Name => Module.Name;
        public string Address => Module.Address;

        /// <summary>
        /// The context and autoConnect arguments are ignored here. On Android, autoConnect true
        /// makes the connection wait until the device is in range instead of trying once.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            Module.Connect(gatt);
            return gatt;
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(Java.Util.UUID uuid, IList<BluetoothGattCharacteristic> characteristics)
        {
            Uuid = uuid; Characteristics = characteristics;
        }
        public Java.Util.UUID Uuid { get; }
        public IList<BluetoothGattCharacteristic> Characteristics { get; }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        byte[] value;
        internal BluetoothGattCharacteristic(Java.Util.UUID uuid, bool notifies)
        {
            Uuid = uuid;
            Descriptors = new List<BluetoothGattDescriptor>();
            // The descriptor added here has no UUID, unlike Android, where a notifying
            // characteristic carries the Client Characteristic Configuration descriptor, UUID
            // 0x2902.
            if (notifies) Descriptors.Add(new BluetoothGattDescriptor());
        }
        public Java.Util.UUID Uuid { get; }
        public IList<BluetoothGattDescriptor> Descriptors { get; }
        internal bool NotifyLocally;
        public byte[] GetValue() { lock (this) return value; }
        public bool SetValue(byte[] value) { lock (this) this.value = value; return true; }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        byte[] value;
        internal BluetoothGattDescriptor() { }
        public static IList<byte> EnableNotificationValue => new byte[] { 0x01, 0x00 };
        public static IList<byte> DisableNotificationValue => new byte[] { 0x00, 0x00 };
        internal byte[] GetValue() { lock (this) return value; }
        public bool SetValue(byte[] value) { lock (this) this.value = value; return true; }
    }

    public class BluetoothGatt : Java.Lang.Object
    {
        internal readonly BluetoothDevice DeviceIn;
        internal readonly BluetoothGattCallback Callback;
        internal bool Open = true, Discovered;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback) { DeviceIn = device; Callback = callback; }

        /// <summary>The module's services, once DiscoverServices has completed (empty before, as on a phone).</summary>
        public IList<BluetoothGattService> Services => Discovered ? DeviceIn.Module.Services : new List<BluetoothGattService>();

        public bool DiscoverServices() { return Open && DeviceIn.Module.Discover(this); }
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) { return Open && DeviceIn.Module.Read(this, characteristic); }
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic) { return Open && DeviceIn.Module.Write(this, characteristic); }
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor) { return Open && DeviceIn.Module.WriteDescriptor(this, descriptor); }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (!Open) return false;
            characteristic.NotifyLocally = enable;
            return true;
        }

        public void Close()
        {
            if (!Open) return;
            DeviceIn.Module.Disconnect(this);
            Open = false;
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode { Opportunistic = -1, LowPower = 0, Balanced = 1, LowLatency = 2 }
    [Flags] public enum ScanCallbackType { AllMatches = 1, FirstMatch = 2, MatchLost = 4 }
    public enum ScanFailure { AlreadyStarted = 1, ApplicationRegistrationFailed = 2, InternalError = 3, FeatureUnsupported = 4 }
    public enum BluetoothScanMatchNumber { OneAdvertisement = 1, FewAdvertisement = 2, MaxAdvertisement = 3 }

    public class ScanFilter : Java.Lang.Object
    {
        string deviceName;
        Android.OS.ParcelUuid serviceUuid;

        internal bool Matches(BravodexModule m)
        {
            return (deviceName == null || deviceName == m.Name)
                && (serviceUuid == null || string.Equals(serviceUuid.ToString(), BravodexModule.ServiceUuid, StringComparison.OrdinalIgnoreCase));
        }

        public class Builder : Java.Lang.Object
        {
            readonly ScanFilter f = new ScanFilter();
            public Builder SetDeviceName(string deviceName) { f.deviceName = deviceName; return this; }
            public Builder SetServiceUuid(Android.OS.ParcelUuid serviceUuid) { f.serviceUuid = serviceUuid; return this; }
            public ScanFilter Build() { return f; }
        }
    }

    public class ScanSettings : Java.Lang.Object
    {
        internal ScanMode ScanMode;
        internal ScanCallbackType CallbackType = ScanCallbackType.AllMatches;
        internal int NumOfMatches = (int)BluetoothScanMatchNumber.MaxAdvertisement;

        public class Builder : Java.Lang.Object
        {
            readonly ScanSettings s = new ScanSettings();
            public Builder SetScanMode(ScanMode scanMode) { s.ScanMode = scanMode; return this; }
            public Builder SetCallbackType(ScanCallbackType callbackType) { s.CallbackType = callbackType; return this; }
            public Builder SetNumOfMatches(int numOfMatches) { s.NumOfMatches = numOfMatches; return this; }
            public ScanSettings Build() { return s; }
        }
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi) { Device = device; Rssi = rssi; }
        public BluetoothDevice Device { get; }
        public int Rssi { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanFailed([GeneratedEnum] ScanFailure errorCode) { }
        public virtual void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result) { }
    }

    /// <summary>Scans for the stand-in modules: while a scan runs, each advertisement of a module that matches a filter
    /// (about one a second) is reported to the callback on the radio thread.</summary>
    public class BluetoothLeScanner : Java.Lang.Object
    {
        readonly List<ScanCallback> scans = new List<ScanCallback>();

        internal BluetoothLeScanner() { }

        /// <summary>
        /// The settings are never read here. Every match is reported as AllMatches, first after 300
        /// ms and then about once a second, whatever the scan mode, callback type or match count.
        /// Android uses these settings to pace and shape the results.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            lock (scans)
            {
                if (scans.Contains(callback))
                {
                    Radio.Post(() => callback.OnScanFailed(ScanFailure.AlreadyStarted), 0);
                    return;
                }
                scans.Add(callback);
            }
            Advertise(filters, callback, 300);
        }

        void Advertise(IList<ScanFilter> filters, ScanCallback callback, int delayMs)
        {
            Radio.Post(() =>
            {
                lock (scans) if (!scans.Contains(callback)) return;
                foreach (BravodexModule m in BravodexModule.InRange)
                    if (m.Advertising && (filters == null || filters.Count == 0 || Exists(filters, m)))
                        callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice(m), m.Rssi));
                Advertise(filters, callback, 1000);
            }, delayMs);
        }

        static bool Exists(IList<ScanFilter> filters, BravodexModule m)
        {
            foreach (ScanFilter f in filters) if (f.Matches(m)) return true;
            return false;
        }

        public void StopScan(ScanCallback callback) { lock (scans) scans.Remove(callback); }
    }
}
