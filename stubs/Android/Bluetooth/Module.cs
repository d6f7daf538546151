// Stand-in for the Android platform: the Bravodex measuring module in Bluetooth range of the stand-in phone, and the
// radio thread that carries its callbacks. Settings (environment):
//   BRAVODEX_MODULE_DATA     recording the module streams (CSV, see Hardware/Recording.cs); the module is in range when
//                            this or BRAVODEX_MODULE_NAME is set
//   BRAVODEX_MODULE_NAME     advertised name (default "Bravodex-0001")
//   BRAVODEX_MODULE_ADDRESS  MAC address (default "C0:B5:D1:00:00:01")
//   BRAVODEX_MODULE_SERIAL   serial number (default "BDX0001")
//   BRAVODEX_MODULE_FW       firmware "major.minor" (default "1.16"; minor >= 16 streams float packets, else Int16 packets)
//   BRAVODEX_MODULE_BATTERY  battery voltage in V (default 3.9)
//   BRAVODEX_MODULE_RSSI     signal strength in dBm (default -60)
//   Several modules in range: each setting but DATA (one recording, streamed by each) lists their values separated by ';'
//   (module n takes the n-th; where a list is shorter, the default, numbered n for name, address and serial:
//   "Bravodex-0002", "C0:B5:D1:00:00:02", "BDX0002").
// GATT: service 81F61400-3834-4ECA-BA7F-845C28A2E453 with characteristics 81F61401 data (notify), 02 battery (int16 LE mV),
// 03 temperatures (48 x int16 LE, 1/4 degC), 04 command (1-byte writes), 05 serial (UTF-8, zero padded in front),
// 06 firmware (A0 major minor). After command 0x01 the data characteristic notifies 124-byte packets: uint32 LE time in ms,
// then 10 samples (Int16: ax gx ay gy az gz, big-endian counts of 1/834.8 m/s² and 1/3754.7 rad/s) or 5 samples (float:
// gx gy gz ax ay az, float32 LE in rad/s and m/s², the units the app hands on to the engine unchanged, as it does the
// phone's) at 100 samples a second. Command 0x30 answers one config notification.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Android.Hardware;

namespace Android.Bluetooth
{
    /// <summary>The radio's thread: work posted here runs one item at a time, in time order.</summary>
    internal static class Radio
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly SortedDictionary<(long due, long seq), Action> items = new SortedDictionary<(long, long), Action>();
        static long seq;
        static Thread thread;

        public static void Post(Action action, int delayMs)
        {
            lock (items)
            {
                items.Add((clock.ElapsedMilliseconds + delayMs, seq++), action);
                if (thread == null)
                {
                    thread = new Thread(Run) { IsBackground = true, Name = "bluetooth-radio" };
                    thread.Start();
                }
                Monitor.PulseAll(items);
            }
        }

        static void Run()
        {
            while (true)
            {
                Action next = null;
                lock (items)
                {
                    while (next == null)
                    {
                        if (items.Count == 0) { Monitor.Wait(items); continue; }
                        var e = items.GetEnumerator();
                        e.MoveNext();
                        long wait = e.Current.Key.due - clock.ElapsedMilliseconds;
                        if (wait > 0) { Monitor.Wait(items, (int)wait); continue; }
                        next = e.Current.Value;
                        items.Remove(e.Current.Key);
                    }
                }
                try { next(); }
                catch (Exception ex) { Console.Error.WriteLine("bluetooth callback: " + ex); }
            }
        }
    }

    internal sealed class BravodexModule
    {
        public const string ServiceUuid = "81F61400-3834-4ECA-BA7F-845C28A2E453";
        const double ToMs2 = 0.0011978514969328898, ToRad = 0.0002663350321970275, Rate = 100;

        static List<BravodexModule> inRange = new List<BravodexModule>();
        static string settings;

        /// <summary>The modules in range, made from the settings (again when they change while none is connected);
        /// empty when none is set up.</summary>
        public static IList<BravodexModule> InRange
        {
            get
            {
                lock (typeof(BravodexModule))
                {
                    string now = "";
                    int count = 0;
                    foreach (string n in new[] { "DATA", "NAME", "ADDRESS", "SERIAL", "FW", "BATTERY", "RSSI" })
                    {
                        string v = Environment.GetEnvironmentVariable("BRAVODEX_MODULE_" + n) ?? "";
                        now += v + "|";
                        if (n != "DATA") count = Math.Max(count, v.Split(';').Length);
                    }
                    if (now != settings && inRange.TrueForAll(m => m.Advertising))
                    {
                        settings = now;
                        inRange = new List<BravodexModule>();
                        if (Setting("BRAVODEX_MODULE_NAME", 0, null) != null || !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("BRAVODEX_MODULE_DATA")))
                            for (int i = 0; i < count; i++) inRange.Add(new BravodexModule(i));
                    }
                    return inRange.ToArray();
                }
            }
        }

        /// <summary>Module n's value of a setting: the n-th of its ';'-separated values, else fallback.</summary>
        static string Setting(string name, int n, string fallback)
        {
            string[] v = (Environment.GetEnvironmentVariable(name) ?? "").Split(';');
            return n >= v.Length || string.IsNullOrWhiteSpace(v[n]) ? fallback : v[n].Trim();
        }

        public readonly string Name, Address, Serial;
        public readonly int Rssi, FwMajor, FwMinor;
        readonly double battery;
        readonly Stopwatch uptime = Stopwatch.StartNew();
        readonly BluetoothGattCharacteristic data, battChar, temps, command, serial, fw;
        public readonly IList<BluetoothGattService> Services;

        BluetoothGatt connection;
        Replay stream;
        int tapLevel = 2;

        /// <summary>LED state from the last LED command: colour 0-2 and whether it flashes (-1: off).</summary>
        public int LedColour = -1;
        public bool LedFlashing;

        public bool Advertising => connection == null;
        bool UsesFloat => FwMinor >= 16;

        BravodexModule(int n)
        {
            Name = Setting("BRAVODEX_MODULE_NAME", n, "Bravodex-" + (n + 1).ToString("0000"));
            Address = Setting("BRAVODEX_MODULE_ADDRESS", n, "C0:B5:D1:00:00:" + (n + 1).ToString("X2"));
            Serial = Setting("BRAVODEX_MODULE_SERIAL", n, "BDX" + (n + 1).ToString("0000"));
            string[] v = Setting("BRAVODEX_MODULE_FW", n, "1.16").Split('.');
            FwMajor = int.Parse(v[0], CultureInfo.InvariantCulture);
            FwMinor = v.Length > 1 ? int.Parse(v[1], CultureInfo.InvariantCulture) : 0;
            battery = double.Parse(Setting("BRAVODEX_MODULE_BATTERY", n, "3.9"), CultureInfo.InvariantCulture);
            Rssi = int.Parse(Setting("BRAVODEX_MODULE_RSSI", n, "-60"), CultureInfo.InvariantCulture);

            data = Characteristic("01", true);
            battChar = Characteristic("02", false);
            temps = Characteristic("03", false);
            command = Characteristic("04", false);
            serial = Characteristic("05", false);
            fw = Characteristic("06", false);
            Services = new List<BluetoothGattService>
            {
                new BluetoothGattService(Java.Util.UUID.FromString(ServiceUuid), new List<BluetoothGattCharacteristic> { data, battChar, temps, command, serial, fw })
            };
        }

        static BluetoothGattCharacteristic Characteristic(string n, bool notifies)
        {
            return new BluetoothGattCharacteristic(Java.Util.UUID.FromString("81F614" + n + ServiceUuid.Substring(8)), notifies);
        }

        bool Live(BluetoothGatt g) { lock (this) return g.Open && connection == g; }

        public void Connect(BluetoothGatt gatt)
        {
            Radio.Post(() =>
            {
                bool ok;
                lock (this)
                {
                    ok = gatt.Open && (connection == null || connection == gatt);
                    if (ok) connection = gatt;
                }
                if (ok) gatt.Callback.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Connected);
                else if (gatt.Open) gatt.Callback.OnConnectionStateChange(gatt, GattStatus.Failure, ProfileState.Disconnected);
            }, 150);
        }

        public void Disconnect(BluetoothGatt gatt)
        {
            lock (this)
            {
                if (connection != gatt) return;
                connection = null;
                StopStream();
                data.Descriptors[0].SetValue(null);
                data.NotifyLocally = false;
            }
        }

        public bool Discover(BluetoothGatt gatt)
        {
            if (!Live(gatt)) return false;
            Radio.Post(() =>
            {
                if (!Live(gatt)) return;
                gatt.Discovered = true;
                gatt.Callback.OnServicesDiscovered(gatt, GattStatus.Success);
            }, 50);
            return true;
        }

        public bool Read(BluetoothGatt gatt, BluetoothGattCharacteristic c)
        {
            if (!Live(gatt)) return false;
            byte[] value;
            if (c == battChar) value = Int16LE((int)Math.Round(battery * 1000));
            else if (c == temps)
            {
                value = new byte[96];
                for (int i = 0; i < 48; i++) Array.Copy(Int16LE(25 * 4), 0, value, i * 2, 2);
            }
            else if (c == serial)
            {
                byte[] s = Encoding.UTF8.GetBytes(Serial);
                value = new byte[Math.Max(16, s.Length)];
                Array.Copy(s, 0, value, value.Length - s.Length, s.Length);
            }
            else if (c == fw) value = new byte[] { 0xA0, (byte)FwMajor, (byte)FwMinor };
            else return false;
            Radio.Post(() =>
            {
                if (!Live(gatt)) return;
                c.SetValue(value);
                gatt.Callback.OnCharacteristicRead(gatt, c, GattStatus.Success);
            }, 10);
            return true;
        }

        public bool Write(BluetoothGatt gatt, BluetoothGattCharacteristic c)
        {
            if (!Live(gatt) || c != command) return false;
            byte[] value = c.GetValue();
            if (value == null || value.Length < 1) return false;
            Radio.Post(() =>
            {
                if (!Live(gatt)) return;
                Command(gatt, value[0]);
                gatt.Callback.OnCharacteristicWrite(gatt, c, GattStatus.Success);
            }, 10);
            return true;
        }

        public bool WriteDescriptor(BluetoothGatt gatt, BluetoothGattDescriptor d)
        {
            if (!Live(gatt)) return false;
            Radio.Post(() =>
            {
                if (!Live(gatt)) return;
                gatt.Callback.OnDescriptorWrite(gatt, d, GattStatus.Success);
            }, 10);
            return true;
        }

        /// <summary>Runs a 1-byte command (on the radio thread).</summary>
        void Command(BluetoothGatt gatt, byte cmd)
        {
            switch (cmd)
            {
                case 0x00: case 0x02: case 0xEA:
                    lock (this) StopStream();
                    if (cmd == 0xEA) { LedColour = -1; LedFlashing = false; }
                    break;
                case 0x01:
                    lock (this)
                    {
                        StopStream();
                        Recording rec = Recording.FromSetting("BRAVODEX_MODULE_DATA")?.Resample(1 / Rate);
                        if (rec != null) stream = StartStream(gatt, rec);
                    }
                    break;
                case 0x30:
                    byte[] config = new byte[20];
                    for (int i = 0; i < 6; i++) config[i] = 0xCF;
                    for (int i = 16; i < 20; i++) config[i] = 0xCF;
                    config[8] = 197;
                    config[9] = (byte)(tapLevel == 1 ? 4 : tapLevel == 2 ? 6 : 7);
                    Notify(gatt, config);
                    break;
                case 0x31: case 0x32: case 0x33:
                    tapLevel = cmd - 0x30;
                    break;
                default:
                    if (cmd >= 0x10 && cmd <= 0x12) { LedColour = cmd - 0x10; LedFlashing = false; }
                    else if (cmd >= 0x20 && cmd <= 0x22) { LedColour = cmd - 0x20; LedFlashing = true; }
                    break;
            }
        }

        /// <summary>Sends a notification of the data characteristic if the phone has turned notifications on.</summary>
        void Notify(BluetoothGatt gatt, byte[] value)
        {
            byte[] cccd = data.Descriptors[0].GetValue();
            if (!Live(gatt) || !data.NotifyLocally || cccd == null || cccd.Length < 1 || (cccd[0] & 1) == 0) return;
            data.SetValue(value);
            gatt.Callback.OnCharacteristicChanged(gatt, data);
        }

        void StopStream()
        {
            stream?.Stop();
            stream = null;
        }

        /// <summary>Streams the recording at 100 Hz in packets of 10 (Int16) or 5 (float) samples, stamped with the module's uptime.</summary>
        Replay StartStream(BluetoothGatt gatt, Recording rec)
        {
            int perPacket = UsesFloat ? 5 : 10;
            long start = uptime.ElapsedMilliseconds;
            var samples = new List<int>();
            Replay r = null;
            r = new Replay(rec, (i, t) =>
            {
                samples.Add(i);
                if (samples.Count < perPacket) return;
                uint stamp = (uint)(start + (long)Math.Round((t - (perPacket - 1) / Rate) * 1000));
                byte[] packet = Packet(rec, stamp, samples);
                samples.Clear();
                Radio.Post(() => { lock (this) if (stream != r) return; Notify(gatt, packet); }, 0);
            });
            return r.Start();
        }

        byte[] Packet(Recording rec, uint stamp, List<int> rows)
        {
            var p = new byte[124];
            BitConverter.GetBytes(stamp).CopyTo(p, 0);
            if (!BitConverter.IsLittleEndian) Array.Reverse(p, 0, 4);
            int o = 4;
            foreach (int i in rows)
            {
                double[] a = rec.Accel[i], g = rec.Gyro[i];
                if (UsesFloat)
                {
                    for (int k = 0; k < 3; k++) FloatLE((float)g[k]).CopyTo(p, o + 4 * k);
                    for (int k = 0; k < 3; k++) FloatLE((float)a[k]).CopyTo(p, o + 12 + 4 * k);
                    o += 24;
                }
                else
                {
                    for (int k = 0; k < 3; k++)
                    {
                        Int16BE(a[k] / ToMs2).CopyTo(p, o + 4 * k);
                        Int16BE(g[k] / ToRad).CopyTo(p, o + 4 * k + 2);
                    }
                    o += 12;
                }
            }
            return p;
        }

        static byte[] Int16LE(int v) { return new[] { (byte)v, (byte)(v >> 8) }; }

        static byte[] Int16BE(double counts)
        {
            int v = (int)Math.Round(Math.Max(short.MinValue, Math.Min(short.MaxValue, counts)));
            return new[] { (byte)(v >> 8), (byte)v };
        }

        static byte[] FloatLE(float f)
        {
            byte[] b = BitConverter.GetBytes(f);
            if (!BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }
    }
}
