using Android.Bluetooth;
using System.Collections.Concurrent;

namespace Bravodex.Classes
{
    /// <summary>
    /// One queued BLE operation. Only Write uses data, and FailCount starts at zero.
    /// </summary>
    internal class BleTask
    {
        public enum BleTaskType
        {
            Read,
            Write,
            EnableNotification,
            DisableNotification
        };

        public BleTaskType type;     // various operations
        public BluetoothGattCharacteristic characteristic;  // applies to all BLE ops
        public byte[] data;          // for the Write op
        public int FailCount;        // number of times this task has failed
    }
}
