using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BravaFen;

namespace Bravodex.Tests.Engine
{
    /// <summary>
    /// Synthetic IMU recordings as the app feeds them to <see cref="BravodexEngine"/>:
    /// time in s, accelerometer in m/s² (gravity included, body axes), gyroscope in rad/s (body axes), 100 Hz.
    /// The body starts flat (gravity along +Z) with body axes = world axes (Z up).
    /// </summary>
    public static class Samples
    {
        public const double Rate = 100;
        public const double G = 9.81;

        public sealed class Sample
        {
            public double Time;
            public double[] Accel;
            public double[] Gyro;
        }

        public sealed class Recording
        {
            public readonly List<Sample> Items = new List<Sample>();
            private double time;
            /// <summary>
            /// Maps body to world. Transpose applies the inverse to turn world vectors into body
            /// readings.
            /// </summary>
            private double[,] bodyToWorld = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            private readonly Random random;
            private readonly double noise;

            /// <param name="noise">amplitude of uniform noise on every accel value (m/s²); gyro values get a tenth of it (rad/s).
            /// Real sensors are never exactly still, and the engine spreads drift corrections by the measured rates.</param>
            public Recording(double noise = 0.005, int seed = 1)
            {
                this.noise = noise;
                random = new Random(seed);
            }

            /// <summary>Holds still.</summary>
            public Recording Still(double seconds)
            {
                return Step(seconds, f => new double[3], f => new double[3]);
            }

            /// <summary>Moves by (dx, dy, dz) metres in world axes, smoothly from rest to rest, without turning.</summary>
            public Recording Move(double dx, double dy, double dz, double seconds)
            {
                double[] d = { dx, dy, dz };
                // displacement d * (f - sin(2πf)/2π): acceleration d * 2π/T² * sin(2πf)
                return Step(seconds, f => d.Select(v => v * 2 * Math.PI / (seconds * seconds) * Math.Sin(2 * Math.PI * f)).ToArray(), f => new double[3]);
            }

            /// <summary>Turns by angle (rad) about a world axis, smoothly from rest to rest, without moving.</summary>
            public Recording Turn(double[] axis, double angle, double seconds)
            {
                double[] k = Normalize(axis);
                double[,] start = bodyToWorld;
                // The rate integrates to exactly angle over the duration and peaks at
                // 2·angle/seconds when f = 0.5.
                double rate(double f) => angle / seconds * (1 - Math.Cos(2 * Math.PI * f));
                double turned(double f) => angle * (f - Math.Sin(2 * Math.PI * f) / (2 * Math.PI));
                return Step(seconds, f =>
                {
                    // The orientation is updated inside the accel callback. Step calls that first,
                    // so each sample is read with the orientation at that f.
                    bodyToWorld = Multiply(Rotation(k, turned(f)), start);
                    return new double[3];
                }, f => k.Select(v => v * rate(f)).ToArray());
            }

            /// <summary>Turns the body so that gravity reads along the given body axis (a calibration face).</summary>
            public Recording Face(double[] gravityInBody, double seconds = 1.5)
            {
                // World up expressed in body axes: the direction gravity currently reads along.
                double[] from = Normalize(Transpose(bodyToWorld, new double[] { 0, 0, 1 }));
                double[] to = Normalize(gravityInBody);
                double[] axisBody = Cross(to, from);
                // Clamped because rounding can push the dot product just past ±1, where Acos
                // returns NaN.
                double angle = Math.Acos(Math.Max(-1, Math.Min(1, Dot(from, to))));
                if (Norm(axisBody) < 1e-9)
                {
                    // For parallel or opposite vectors the cross product vanishes, so any
                    // perpendicular axis is used. The angle is then 0 or π.
                    axisBody = Math.Abs(from[0]) < 0.9 ? Cross(from, new double[] { 1, 0, 0 }) : Cross(from, new double[] { 0, 1, 0 });
                }
                // Turn takes a world axis, so the body axis is mapped to world first.
                return Turn(Apply(bodyToWorld, Normalize(axisBody)), angle, seconds);
            }

            private Recording Step(double seconds, Func<double, double[]> worldAccel, Func<double, double[]> worldRate)
            {
                // Rounds to whole samples: 0.5 s gives 50, and a step under 0.005 s adds none.
                int count = (int)Math.Round(seconds * Rate);
                for (int i = 1; i <= count; i++)
                {
                    // f runs from 1/count to 1. The f = 0 sample is skipped, and the last sample
                    // lands at rest.
                    double f = (double)i / count;
                    double[] a = worldAccel(f);
                    double[] w = worldRate(f);
                    // Time advances first, so the first sample is stamped 0.01 s, not 0.
                    time += 1 / Rate;
                    // An accelerometer reads acceleration plus G upward, so at rest it shows +9.81
                    // on world Z.
                    double[] specific = { a[0], a[1], a[2] + G };
                    Items.Add(new Sample
                    {
                        Time = time,
                        Accel = Transpose(bodyToWorld, specific).Select(v => v + Noise(noise)).ToArray(),
                        Gyro = Transpose(bodyToWorld, w).Select(v => v + Noise(noise / 10)).ToArray()
                    });
                }
                return this;
            }

            private double Noise(double amplitude)
            {
                // Uniform in [−amplitude, amplitude). With zero amplitude no random number is
                // drawn. The fixed seed makes recordings repeat exactly.
                return amplitude == 0 ? 0 : (random.NextDouble() * 2 - 1) * amplitude;
            }
        }

        /// <summary>Engine options as the app's SensorHandler sets them for the Bravodex module.</summary>
        public static BravodexEngineOptions Options(BravodexModes mode)
        {
            BravodexEngineOptions options = new BravodexEngineOptions(DeviceModel.CreateBravodexONE());
            options.MinDurationFL = 0.8;
            options.MinDurationPL = 0.8;
            options.MeasurementType = mode;
            options.JerkThreshold = 50;
            return options;
        }

        /// <summary>
        /// An engine and the updates it raised. The engine raises each update as a new Task on the current scheduler;
        /// calls go through a one-thread queue scheduler, so the updates are all delivered, in order, when a call returns.
        /// </summary>
        public sealed class Session
        {
            public readonly BravodexEngine Engine;
            public readonly List<BravodexEventArgs> Updates = new List<BravodexEventArgs>();
            private readonly QueueScheduler scheduler = new QueueScheduler();
            /// <summary>
            /// Counts samples already sent, so the same Recording can be extended and fed again.
            /// </summary>
            private int fed;

            public Session(BravodexEngineOptions options)
            {
                Engine = new BravodexEngine(options);
                Engine.BravodexUpdate += (sender, e) => Updates.Add(e);
            }

            /// <summary>Feeds gyro then accel for each new sample, as the module stream does.</summary>
            public Session Feed(Recording recording)
            {
                return Do(engine =>
                {
                    foreach (Sample s in recording.Items.Skip(fed))
                    {
                        engine.AddSensorSample(SensorType.GYRO, s.Gyro, s.Time);
                        engine.AddSensorSample(SensorType.ACCEL, s.Accel, s.Time);
                    }
                    fed = recording.Items.Count;
                });
            }

            /// <summary>Calls the engine (delete, ignore, pause...) and delivers the updates it raises.</summary>
            public Session Do(Action<BravodexEngine> action)
            {
                scheduler.Run(() => action(Engine));
                return this;
            }

            /// <summary>
            /// Null until some update carries a result.
            /// </summary>
            public BravodexResult Result => Updates.LastOrDefault(u => u.Result != null)?.Result;

            /// <summary>
            /// Distinct keeps the order in which each status was first seen.
            /// </summary>
            public List<StatusFlag> Statuses => Updates.Where(u => u.StatusHasChanged).Select(u => u.Status).Distinct().ToList();
        }

        private sealed class QueueScheduler : TaskScheduler
        {
            private readonly Queue<Task> queue = new Queue<Task>();

            public void Run(Action action)
            {
                Task task = new Task(action);
                // Start hands the task to QueueTask, so even the call itself runs from the queue.
                task.Start(this);
                // Tasks queued while a task runs join the queue. The loop drains them all, in
                // order, before returning.
                while (queue.Count > 0)
                {
                    TryExecuteTask(queue.Dequeue());
                }
                // Rethrows any exception from the action so the test fails at the call.
                task.GetAwaiter().GetResult();
            }

            protected override void QueueTask(Task task) => queue.Enqueue(task);

            /// <summary>
            /// Inlining is refused, so every task goes through the queue in the order it was
            /// started.
            /// </summary>
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;

            protected override IEnumerable<Task> GetScheduledTasks() => queue.ToArray();
        }

        internal static double Norm(double[] v) => Math.Sqrt(Dot(v, v));

        private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];

        private static double[] Normalize(double[] v) => v.Select(x => x / Norm(v)).ToArray();

        private static double[] Cross(double[] a, double[] b) =>
            new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };

        private static double[] Apply(double[,] m, double[] v) =>
            Enumerable.Range(0, 3).Select(r => m[r, 0] * v[0] + m[r, 1] * v[1] + m[r, 2] * v[2]).ToArray();

        private static double[] Transpose(double[,] m, double[] v) =>
            Enumerable.Range(0, 3).Select(c => m[0, c] * v[0] + m[1, c] * v[1] + m[2, c] * v[2]).ToArray();

        private static double[,] Multiply(double[,] a, double[,] b)
        {
            double[,] m = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c];
            return m;
        }

        private static double[,] Rotation(double[] k, double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            return new double[,]
            {
                { t * k[0] * k[0] + c, t * k[0] * k[1] - s * k[2], t * k[0] * k[2] + s * k[1] },
                { t * k[0] * k[1] + s * k[2], t * k[1] * k[1] + c, t * k[1] * k[2] - s * k[0] },
                { t * k[0] * k[2] - s * k[1], t * k[1] * k[2] + s * k[0], t * k[2] * k[2] + c }
            };
        }
    }
}
