// Stand-in for the Android platform (Android.Hardware): the phone's accelerometer and gyroscope (calibrated and
// uncalibrated) replaying the recording named by BRAVODEX_PHONE_DATA (see Recording.cs). Without that setting the
// sensors exist but report nothing, like a phone whose sensors are silent.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Hardware
{
    public enum SensorType { All = -1, Accelerometer = 1, Gyroscope = 4, GyroscopeUncalibrated = 16, AccelerometerUncalibrated = 35 }
    public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }
    public enum ReportingMode { Continuous = 0, OnChange = 1, OneShot = 2, SpecialTrigger = 3 }
    public enum SensorStatus { NoContact = -1, Unreliable = 0, AccuracyLow = 1, AccuracyMedium = 2, AccuracyHigh = 3 }

    public class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type, string name, float maximumRange, float resolution)
        {
            Type = type; Name = name; MaximumRange = maximumRange; Resolution = resolution;
        }

        public SensorType Type { get; }
        public string Name { get; }
        public float MaximumRange { get; }
        public float Resolution { get; }
        /// <summary>Microseconds between samples at the fastest rate (the recording's sample period).</summary>
        public int MinDelay => (int)Math.Round((Recording.FromSetting("BRAVODEX_PHONE_DATA")?.Period ?? 0.01) * 1e6);
        public ReportingMode ReportingMode => ReportingMode.Continuous;
    }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, long timestamp, IList<float> values) { Sensor = sensor; Timestamp = timestamp; Values = values; }
        public Sensor Sensor { get; }
        /// <summary>Nanoseconds, monotonic.</summary>
        public long Timestamp { get; }
        public IList<float> Values { get; }
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager : Java.Lang.Object
    {
        readonly List<Sensor> sensors = new List<Sensor>();
        readonly List<(ISensorEventListener listener, Sensor sensor, double interval, Handler handler)> listeners
            = new List<(ISensorEventListener, Sensor, double, Handler)>();
        Replay replay;

        internal SensorManager()
        {
            // Range and resolution are fixed here (±8 g, ±2000°/s, in 16-bit steps), whereas
            // Android reports the values of the device's own hardware.
            float accRange = 8 * 9.80665f, accRes = accRange / 32768, gyroRange = (float)(2000 * Math.PI / 180), gyroRes = gyroRange / 32768;
            sensors.Add(new Sensor(SensorType.Accelerometer, "Accelerometer", accRange, accRes));
            sensors.Add(new Sensor(SensorType.AccelerometerUncalibrated, "Accelerometer Uncalibrated", accRange, accRes));
            sensors.Add(new Sensor(SensorType.Gyroscope, "Gyroscope", gyroRange, gyroRes));
            sensors.Add(new Sensor(SensorType.GyroscopeUncalibrated, "Gyroscope Uncalibrated", gyroRange, gyroRes));
        }

        /// <summary>The phone's motion sensors; none when BRAVODEX_PHONE_SENSORS is "none" (a phone without them).</summary>
        IEnumerable<Sensor> Present => string.Equals(System.Environment.GetEnvironmentVariable("BRAVODEX_PHONE_SENSORS"), "none", StringComparison.OrdinalIgnoreCase) ? Enumerable.Empty<Sensor>() : sensors;

        public Sensor GetDefaultSensor(SensorType type) { return Present.FirstOrDefault(s => s.Type == type); }

        public IList<Sensor> GetSensorList(SensorType type) { return Present.Where(s => type == SensorType.All || s.Type == type).ToList(); }

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rateUs, Handler handler)
        {
            if (listener == null || sensor == null) return false;
            // Game (20 ms) and Normal (200 ms) match Android's rates, but Ui is 60 ms here, where
            // Android uses 66,667 µs.
            double interval = rateUs == SensorDelay.Game ? 0.02 : rateUs == SensorDelay.Ui ? 0.06 : rateUs == SensorDelay.Normal ? 0.2 : 0;
            lock (listeners)
            {
                listeners.RemoveAll(l => l.listener == listener && l.sensor == sensor);
                listeners.Add((listener, sensor, interval, handler));
                Recording rec = replay == null ? Recording.FromSetting("BRAVODEX_PHONE_DATA") : null;
                if (rec != null)
                {
                    Replay r = null;
                    var lastSent = new Dictionary<(ISensorEventListener, Sensor), double>();
                    r = new Replay(rec, (i, t) => Deliver(r, rec, lastSent, i, t));
                    replay = r.Start();
                }
            }
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (listeners)
            {
                listeners.RemoveAll(l => l.listener == listener);
                if (listeners.Count == 0 && replay != null)
                {
                    replay.Stop();
                    replay = null;
                }
            }
        }

        /// <summary>Sends sample i (at t s into the replay) to every listener whose rate lets it, on its handler's thread
        /// (the UI thread when it gave none).</summary>
        void Deliver(Replay r, Recording rec, Dictionary<(ISensorEventListener, Sensor), double> lastSent, int i, double t)
        {
            (ISensorEventListener listener, Sensor sensor, double interval, Handler handler)[] now;
            long stamp;
            lock (listeners)
            {
                if (replay != r) return;
                now = listeners.ToArray();
                stamp = r.StartNanos + (long)(t * 1e9);
            }
            foreach (var l in now)
            {
                if (lastSent.TryGetValue((l.listener, l.sensor), out double last) && t - last < l.interval - 1e-9) continue;
                lastSent[(l.listener, l.sensor)] = t;
                bool acc = l.sensor.Type == SensorType.Accelerometer || l.sensor.Type == SensorType.AccelerometerUncalibrated;
                double[] v = acc ? rec.Accel[i] : rec.Gyro[i];
                var values = new List<float> { (float)v[0], (float)v[1], (float)v[2] };
                // The three trailing zeros fill the bias estimates that Android's uncalibrated
                // sensors report in values[3..5], so calibrated and uncalibrated events carry the
                // same readings with no bias.
                if (l.sensor.Type == SensorType.AccelerometerUncalibrated || l.sensor.Type == SensorType.GyroscopeUncalibrated)
                    values.AddRange(new float[3]);
                var e = new SensorEvent(l.sensor, stamp, values);
                ISensorEventListener target = l.listener;
                (l.handler ?? new Handler()).Post(() => target.OnSensorChanged(e));
            }
        }
    }
}
