// Stand-in for the Android platform: the motion recording the stand-in phone and module replay.
// File (CSV, named by BRAVODEX_PHONE_DATA / BRAVODEX_MODULE_DATA): one sample a line,
//   time_s, ax, ay, az, gx, gy, gz      accelerometer in m/s², gyroscope in rad/s
// separated by commas, semicolons, tabs or spaces; lines that do not start with a number (headers, # comments) are skipped.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Android.Hardware
{
    internal sealed class Recording
    {
        public readonly double[] Time;
        public readonly double[][] Accel, Gyro;

        Recording(List<double[]> rows)
        {
            Time = new double[rows.Count]; Accel = new double[rows.Count][]; Gyro = new double[rows.Count][];
            for (int i = 0; i < rows.Count; i++)
            {
                Time[i] = rows[i][0];
                Accel[i] = new[] { rows[i][1], rows[i][2], rows[i][3] };
                Gyro[i] = new[] { rows[i][4], rows[i][5], rows[i][6] };
            }
        }

        Recording(double[] time, double[][] accel, double[][] gyro) { Time = time; Accel = accel; Gyro = gyro; }

        public int Count => Time.Length;

        /// <summary>The recording sampled every period seconds from its start (linear interpolation between samples).</summary>
        public Recording Resample(double period)
        {
            int n = (int)Math.Floor((Time[Count - 1] - Time[0]) / period + 1e-9) + 1;
            var time = new double[n]; var accel = new double[n][]; var gyro = new double[n][];
            int j = 0;
            for (int k = 0; k < n; k++)
            {
                double t = Time[0] + k * period;
                while (j < Count - 2 && Time[j + 1] <= t) j++;
                double f = Count < 2 || Time[j + 1] <= Time[j] ? 0 : Math.Max(0, Math.Min(1, (t - Time[j]) / (Time[j + 1] - Time[j])));
                int j1 = Math.Min(j + 1, Count - 1);
                time[k] = t;
                accel[k] = new double[3]; gyro[k] = new double[3];
                for (int a = 0; a < 3; a++)
                {
                    accel[k][a] = Accel[j][a] + f * (Accel[j1][a] - Accel[j][a]);
                    gyro[k][a] = Gyro[j][a] + f * (Gyro[j1][a] - Gyro[j][a]);
                }
            }
            return new Recording(time, accel, gyro);
        }

        double period;

        /// <summary>The median time between samples, in seconds.</summary>
        public double Period => period > 0 ? period : (period = MedianPeriod());

        double MedianPeriod()
        {
            if (Count < 2) return 0.01;
            var d = new List<double>();
            for (int i = 1; i < Count; i++) d.Add(Time[i] - Time[i - 1]);
            d.Sort();
            return d[d.Count / 2] > 0 ? d[d.Count / 2] : 0.01;
        }

        static readonly Dictionary<string, (string file, DateTime time, Recording rec)> cache = new Dictionary<string, (string, DateTime, Recording)>();

        /// <summary>The recording a setting names (read again when the setting or the file changes), or null when the
        /// setting is empty. A named file that cannot be read is an error.</summary>
        public static Recording FromSetting(string variable)
        {
            string file = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(file)) return null;
            DateTime time = File.GetLastWriteTimeUtc(file);
            lock (cache)
            {
                if (cache.TryGetValue(variable, out var c) && c.file == file && c.time == time) return c.rec;
                Recording rec = Read(variable, file);
                cache[variable] = (file, time, rec);
                return rec;
            }
        }

        static Recording Read(string variable, string file)
        {
            var rows = new List<double[]>();
            foreach (string line in File.ReadLines(file))
            {
                string[] parts = line.Split(new[] { ',', ';', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 7 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)) continue;
                var row = new double[7];
                for (int i = 0; i < 7; i++)
                    row[i] = double.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
                rows.Add(row);
            }
            if (rows.Count == 0) throw new InvalidDataException(variable + ": no samples in " + file);
            return new Recording(rows);
        }
    }

    /// <summary>Plays a recording in real time on its own thread from the moment it starts: step(i, t) is called at each
    /// sample's time. Past the end the last sample is held (the device lies still),
    /// repeated at the recording's rate, until Stop.</summary>
    internal sealed class Replay
    {
        /// <summary>
        /// Android's elapsedRealtimeNanos counts from boot; this clock starts within the program,
        /// so its values run far lower than a real phone's.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Monotonic nanoseconds since the process started (the phone's elapsedRealtimeNanos).</summary>
        public static long NowNanos => (long)(clock.Elapsed.TotalMilliseconds * 1e6);

        readonly Recording rec;
        readonly Action<int, double> step;
        volatile bool stopped;

        /// <summary>Start time in monotonic nanoseconds.</summary>
        public long StartNanos { get; private set; }

        public Replay(Recording rec, Action<int, double> step) { this.rec = rec; this.step = step; }

        public Replay Start()
        {
            StartNanos = NowNanos;
            new Thread(Run) { IsBackground = true, Name = "device-replay" }.Start();
            return this;
        }

        public void Stop() { stopped = true; }

        void Run()
        {
            double period = rec.Period;
            for (long n = 0; !stopped; n++)
            {
                int i = (int)Math.Min(n, rec.Count - 1);
                double t = n < rec.Count ? rec.Time[i] - rec.Time[0] : rec.Time[rec.Count - 1] - rec.Time[0] + (n - rec.Count + 1) * period;
                long wait = StartNanos + (long)(t * 1e9) - NowNanos;
                if (wait > 0) Thread.Sleep(TimeSpan.FromMilliseconds(wait / 1e6));
                if (stopped) break;
                try { step(i, t); }
                catch (Exception e) { Console.Error.WriteLine("device replay: " + e); }
            }
        }
    }
}
