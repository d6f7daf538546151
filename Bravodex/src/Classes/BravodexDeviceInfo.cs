using Android.Bluetooth;

namespace Bravodex.Classes
{

    /// <summary>
    /// data structure to hold all the data needed to keep track of - and display info about
    ///     a device.
    /// </summary>
    internal class BravodexDeviceInfo
    {
        public string DeviceName;
        public string DeviceMAC;
        public int RSSI;
        public int SignalLevel;     // discreet signal level




        /// <summary>
        /// update the various device info fields based on an RSSI value.
        /// </summary>
        /// <param name="rssi">Received signal-strength value in dB</param>
        /// <returns>True if the signal level has changed</returns>
        public bool UpdateSignalLevel(int rssi)
        {
            RSSI = rssi;
            int sl = 0;
            // Each threshold is an inclusive lower bound. For example, -45 gives level 4, -46
            // gives 3, -79 gives 1, and -101 gives 0.
            if (rssi >= -45)
                sl = 4;
            else if (rssi >= -64)
                sl = 3;
            else if (rssi >= -78)
                sl = 2;
            else if (rssi >= -100)
                sl = 1;
            else
            {
                sl = 0;
            }

            // RSSI is stored on every call, but only a change of level returns true.
            if (SignalLevel != sl)
            {
                SignalLevel = sl;
                return true;
            }
            return false;
        }
    }
}
