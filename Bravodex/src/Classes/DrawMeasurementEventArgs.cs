using System;

namespace Bravodex.Classes
{
    /// <summary>
    /// ViewModelDrawMeasurement.UpdateUI: the drawing screen must rebuild its buttons (not only refresh them)
    /// </summary>
    public class UpdateUIEventArgs : EventArgs
    {
        /// <summary>
        /// Defaults to false, so an event raised without setting it asks only for a refresh.
        /// </summary>
        public bool NeedFullUISetup { get; set; }
    }

    /// <summary>
    /// ViewModelDrawMeasurement.Error: the module connection failed; FlagWarnBluetooth5 when the phone's Bluetooth is the cause
    /// </summary>
    public class MeasurementErrorEventArgs : EventArgs
    {
        /// <summary>
        /// False means the phone's Bluetooth was not identified as the cause.
        /// </summary>
        public bool FlagWarnBluetooth5 { get; set; }
    }
}
