/*
 * Collects motion samples from either the phone's own accelerometer and gyroscope or an external
 * Bluetooth module, turns them into SensorDataObject records and feeds them to a BravodexEngine on
 * a thread-pool worker. Producers (the Android sensor listener on a dedicated HandlerThread, BLE
 * data events, or OnSensorDataObject) push onto one shared ConcurrentQueue and signal an
 * AutoResetEvent. EngineProcessFunction drains that queue into the engine until a stop flag is
 * set, then calls Stop itself. Start must run first: it picks the source, derives timing values
 * from the sample rate, launches the worker, builds the engine through CreateEngineMk3 and
 * subscribes to BLE or sensor callbacks, while Stop removes those subscriptions and ends the
 * worker. Engine updates, BLE status, battery voltage and module validity are re-raised as this
 * class's events, and static helpers test device sensors against rate, range and resolution limits
 * and check modules with the web service.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Util;
using BravaFen;
using Bravodex.Model;
using PhoneAppWebService;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Timers;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bravodex;
using SensorType = Android.Hardware.SensorType;


namespace Bravodex.Classes
{
    //####################################################################
    //####################################################################

    public class SensorHandler : Java.Lang.Object, ISensorEventListener
    {


        /// <summary>
        /// Context is used only to reach the system sensor service when Start takes the
        /// phone-sensor path.
        /// </summary>
        readonly Context _context;
        /// <summary>
        /// Bound to the Looper of the HandlerThread created in Start, so sensor callbacks are
        /// delivered on that thread rather than on the UI thread.
        /// </summary>
        Handler _handler;
        SensorManager _sensorManager;

        /// <summary>
        /// Set by Start and read again by Stop to choose the same branch (BLE or phone) for
        /// teardown; it is also passed to the engine as MeasurementType, so it must be assigned
        /// before CreateEngineMk3 runs.
        /// </summary>
        private BravodexModes Mode;

        /// <summary>
        /// Shared hand-off between the producer threads (sensor HandlerThread, BLE event thread,
        /// external callers) and the single engine worker; the concurrent queue lets them enqueue
        /// and dequeue without extra locking.
        /// </summary>
        private ConcurrentQueue<SensorDataObject> _queue = new ConcurrentQueue<SensorDataObject>();
        /// <summary>
        /// Auto-reset event: each Set releases one waiting WaitOne and then resets, and several
        /// Sets before the worker waits collapse into a single wake-up, which is why the worker
        /// drains everything queued per signal rather than one item.
        /// </summary>
        private AutoResetEvent _dataReady = new AutoResetEvent(false);

        public event EventHandler<BravodexEventArgs> BravodexUpdate;
        public event EventHandler<MotionMeasureEventArgs> MotionMeasureUpdate;
        public event EventHandler<double> BatteryVoltageUpdate;

        private BravodexEngine EngineMk3;
        /// <summary>
        /// Volatile because Stop writes it from other threads while the worker thread polls it
        /// inside its drain loop.
        /// </summary>
        private volatile bool FlagStopEngineThread = false;

        /// <summary>
        /// Together with lastData, holds back the first BLE packet until a second one arrives so
        /// its freshness can be judged; Start resets both for every session.
        /// </summary>
        bool FlagFirstData = true;
        BravodexDataPacket lastData;

        /// <summary>
        /// -1 marks that no phone sensor event has been seen yet; the first event's nanosecond
        /// timestamp becomes the zero point, and Start resets it so each session begins at 0 s.
        /// </summary>
        long TimeZero = -1;

        public volatile bool Stationary = false;
        private bool StopFlag = false;
        /// <summary>
        /// Defaults match a 100 Hz rate; Start rescales both thresholds in proportion to the actual
        /// sample rate.
        /// </summary>
        private int _stationaryThreshold = 15;
        private int _movingThreshold = -2;
        /// <summary>
        /// Seconds between samples; Start recomputes it as 1 / sample rate, and it is passed to
        /// EnqueueSensorData for each BLE packet.
        /// </summary>
        private double UpdateInterval = .01; //100Hz

        /// <summary>
        /// Maximum gap in seconds between the held first BLE packet and the next one for the held
        /// packet still to be used; Start sets it to 5 or 10 sample intervals.
        /// </summary>
        private double ModuleUpdateInterval = .1;

        /// <summary>
        /// Serialises OnSensorChanged so the TimeZero check, timestamp conversion and enqueue
        /// happen as one step.
        /// </summary>
        object _syncLock = new object();

        /// <summary>
        /// Filled in full from the module's temperature event; stays all zero until the first such
        /// event.
        /// </summary>
        public double[] SensorTemperatures = new double[48];
        public double BatteryVoltage = 0;
        /// <summary>
        /// Polls the BLE object for pending tasks; it exists only between a BLE-mode Start and the
        /// matching Stop.
        /// </summary>
        public System.Timers.Timer m_BleTaskTimer;
        public BravodexResult LastResult;

        //###########################################################

        public SensorHandler(Context context) {
            _context = context;
            // The engine stays null until Start builds it; the Send* forwarders below use
            // null-conditional calls so they do nothing until then.
            EngineMk3 = null;
        }

        //###########################################################

        public event EventHandler<bool> ModuleValid;

        /// <summary>
        /// Hands the current engine to the utility for saving and then drops the reference, so the
        /// Send* forwarders become no-ops and a new Start is needed to measure again.
        /// </summary>
        public void SaveDebugDataAndDisposeEngine(string filename, Context appContext) {
            UtilityClass.SaveDataAndDisposeMk3(EngineMk3, filename ,appContext);
            EngineMk3 = null;
        }

        //###########################################################

        internal void OnBleStatus(int status)
        {
            // Status 0 raises Searching and 1 raises Connecting; any other value returns without
            // raising an event.
            if (status == 0) {
                var motion = new MotionMeasureEventArgs();
                motion.Status = MotionMeasure.Status.Searching;
                MotionMeasureUpdate?.Invoke(this, motion);
            } else {
                if (status == 1)
                {
                    var motion = new MotionMeasureEventArgs();
                    motion.Status = MotionMeasure.Status.Connecting;
                    MotionMeasureUpdate?.Invoke(this, motion);
                }
                return;
            }
        }

        /// <summary>
        /// Entry point for samples produced outside this class; it follows the same
        /// enqueue-then-signal order as the other producers so the woken worker finds the item.
        /// </summary>
        internal void OnSensorDataObject(SensorDataObject sdo) {
            _queue.Enqueue(sdo);
            _dataReady.Set();
        }

        //###########################################################

        public void OnSensorChanged(SensorEvent se)
        {
            // Both registered sensors report on the same HandlerThread, and the lock keeps
            // TimeZero initialisation and enqueueing atomic against any other caller.
            lock (_syncLock)
            {
                SensorDataObject sdo = new SensorDataObject();

                // The first event of a session fixes the time origin, so the first sample always
                // has timestamp 0.
                if (TimeZero < 0) {
                    TimeZero = se.Timestamp;
                }

                // Converts nanoseconds since the first event to seconds; for example an event
                // 1,500,000,000 ns after TimeZero yields 1.5 s.
                sdo.timestamp = ((double)(se.Timestamp - TimeZero)) / 1000000000.0;
                // An event stamped earlier than the first one gives a negative time and is dropped
                // without being queued or signalled.
                if (sdo.timestamp < 0) return;

                // Calibrated and uncalibrated variants map to the same engine type; an event from
                // any other sensor type leaves sdo.type at its default value.
                switch (se.Sensor.Type)
                {
                    case Android.Hardware.SensorType.Accelerometer:
                    case Android.Hardware.SensorType.AccelerometerUncalibrated:
                        sdo.type = BravaFen.SensorType.Accel;
                        break;

                    case Android.Hardware.SensorType.Gyroscope:
                    case Android.Hardware.SensorType.GyroscopeUncalibrated:
                        sdo.type = BravaFen.SensorType.Gyro;
                        break;
                }
                // Only the first three values (the x, y and z axes) are copied, so extra values
                // that uncalibrated sensors report are ignored.
                sdo.data = new double[3];
                for (int i = 0; i < 3; i++) {
                    sdo.data[i] = se.Values[i]; 
                }

                // Enqueue happens before Set so that the worker, once woken, always finds this
                // sample in the queue.
                _queue.Enqueue(sdo);

                _dataReady.Set();
            }
        }

        /// <summary>
        /// Accuracy changes are ignored; only sample values reach the engine.
        /// </summary>
        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus status) { }

        /// <summary>
        /// Returns the first accelerometer with range above 19.6, MinDelay at most 10000 µs (a rate
        /// of at least 100 Hz), resolution below 0.01 and continuous reporting, preferring
        /// uncalibrated sensors; null if none qualifies.
        /// </summary>
        public static Sensor GetAccel(SensorManager sm)
        {
            Sensor accSensor = sm.GetSensorList(SensorType.AccelerometerUncalibrated).FirstOrDefault(sensor =>
                sensor.MaximumRange > 19.6f &&
                sensor.MinDelay <= 10000 &&
                sensor.Resolution < 0.01 &&
                sensor.ReportingMode == ReportingMode.Continuous);

            // Calibrated accelerometers are searched only when no uncalibrated one passes the same
            // criteria.
            if (accSensor == null)
            {
                accSensor = sm.GetSensorList(SensorType.Accelerometer).FirstOrDefault(sensor =>
                    sensor.MaximumRange > 19.6f &&
                    sensor.MinDelay <= 10000 &&
                    sensor.Resolution < 0.01 &&
                    sensor.ReportingMode == ReportingMode.Continuous);
            }

            return accSensor;
        }

        public static Sensor GetGyro(SensorManager sm)
        {
            // Range and resolution are converted from rad/s to deg/s before testing; for example a
            // MaximumRange of 8.727 rad/s becomes about 500.0 deg/s and just passes, and
            // resolution must be under 0.25 deg/s.
            Sensor gyroSensor = sm.GetSensorList(SensorType.GyroscopeUncalibrated)
                .FirstOrDefault(sensor => {
                    double max = sensor.MaximumRange * 180.0f / System.Math.PI;
                    double res = sensor.Resolution * 180.0f / System.Math.PI;
                    return max >= 500 && sensor.MinDelay <= 10000 && res < 0.25 && sensor.ReportingMode == ReportingMode.Continuous;
                });

            // Falls back to calibrated gyroscopes with identical limits; the result is null if
            // neither list has a match.
            if (gyroSensor == null)
            {
                gyroSensor = sm.GetSensorList(SensorType.Gyroscope)
                    .FirstOrDefault(sensor => {
                        double max = sensor.MaximumRange * 180.0f / System.Math.PI;
                        double res = sensor.Resolution * 180.0f / System.Math.PI;
                        return max >= 500 && sensor.MinDelay <= 10000 && res < 0.25 && sensor.ReportingMode == ReportingMode.Continuous;
                    });
            }

            return gyroSensor;
        }

        //###########################################################

        public static bool[] CheckSensors(Context _context)
        {
            // Index 0 means any accelerometer is present, 1 a suitable one per GetAccel, 2 any
            // gyroscope, and 3 a suitable one per GetGyro.
            bool[] sensors = new bool[4];
            SensorManager sm = (SensorManager)_context.GetSystemService(Context.SensorService);
            // Presence checks accept either the calibrated or the uncalibrated type of each
            // sensor.
            IList<Sensor> deviceSensors = sm.GetSensorList(SensorType.All);
            sensors[0] = deviceSensors.Any(item => item.Type == SensorType.Accelerometer || item.Type == SensorType.AccelerometerUncalibrated);
			sensors[1] = GetAccel(sm) != null;
            sensors[2] = deviceSensors.Any(item => item.Type == SensorType.Gyroscope || item.Type == SensorType.GyroscopeUncalibrated);
			sensors[3] = GetGyro(sm) != null;

            return sensors;
        }

        //###########################################################

        public static string CheckSensorsToString(Context _context)
        {
            // Builds a readable report of every accelerometer and gyroscope, calibrated and
            // uncalibrated, applies the same limits as GetAccel and GetGyro, and also echoes each
            // line to the console.
            string allMessages = "##### CheckSensors:  #####\r\n";
            bool acc_suitable = false;
            bool gyro_suitable = false;

            SensorManager sm = (SensorManager)_context.GetSystemService(Context.SensorService);
            foreach (Sensor sensor in sm.GetSensorList(SensorType.AccelerometerUncalibrated))
            {
                // Output rate is derived from MinDelay in microseconds; for example MinDelay 5000
                // gives 1e6 / 5000 = 200.0 Hz.
                double ODR = 1e6 / sensor.MinDelay;
                string msg = "ACC-UNC: [" + sensor.Name + "]" +
                    " F: " + ODR.ToString("F1") + "Hz"
                    + "  Max: " + sensor.MaximumRange.ToString("F1") + "m/s^2"
                    + "  Res: " + sensor.Resolution.ToString("F4") + "m/s^2"
                    + "  RM:" + sensor.ReportingMode.ToString();
                // Sensors passing the same four tests as GetAccel get an [OK] suffix and set the
                // summary flag.
                if ((sensor.MaximumRange > 19.6f) && 
                    (sensor.MinDelay <= 10000) && 
                    (sensor.Resolution < 0.01) && 
                    (sensor.ReportingMode == ReportingMode.Continuous))
                {
                    acc_suitable = true;
                    msg += "  [OK]";
                }
                Console.WriteLine(msg);
                allMessages += msg + "\r\n";
            }
            foreach (Sensor sensor in sm.GetSensorList(SensorType.Accelerometer))
            {
                double ODR = 1e6 / sensor.MinDelay;
                string msg = "ACC: [" + sensor.Name + "]" +
                    " F: " + ODR.ToString("F1") + "Hz"
                    + "  Max: " + sensor.MaximumRange.ToString("F1") + "m/s^2"
                    + "  Res: " + sensor.Resolution.ToString("F4") + "m/s^2"
                    + "  RM:" + sensor.ReportingMode.ToString();
                if ((sensor.MaximumRange > 19.6f) && 
                    (sensor.MinDelay <= 10000) && 
                    (sensor.Resolution < 0.01) && 
                    (sensor.ReportingMode == ReportingMode.Continuous))
                {
                    acc_suitable = true;
                    msg += "  [OK]";
                }
                Console.WriteLine(msg);
                allMessages += msg + "\r\n";
            }
            // Calibrated gyroscopes are listed before uncalibrated ones here, the reverse of the
            // accelerometer order above.
            foreach (Sensor sensor in sm.GetSensorList(SensorType.Gyroscope))
            {
                double ODR = 1e6 / sensor.MinDelay;
                // Converted to deg/s so the printed values and the 500 and 0.25 limits match
                // GetGyro.
                double max = sensor.MaximumRange * 180.0f / System.Math.PI;
                double res = sensor.Resolution * 180.0f / System.Math.PI;
                string msg = "GYR: [" + sensor.Name + "]" +
                    " F: " + ODR.ToString("F1") + "Hz"
                    + "  Max: " + max.ToString("F1") + "deg/s"
                    + "  Res: " + res.ToString("F4") + "deg/s"
                    + "  RM:" + sensor.ReportingMode.ToString();
                if ((max >= 500) && 
                    (sensor.MinDelay <= 10000) && 
                    (res < 0.25) && 
                    (sensor.ReportingMode == ReportingMode.Continuous))
                {
                    gyro_suitable = true;
                    msg += "  [OK]";
                }
                Console.WriteLine(msg);
                allMessages += msg + "\r\n";
            }
            foreach (Sensor sensor in sm.GetSensorList(SensorType.GyroscopeUncalibrated))
            {
                double ODR = 1e6 / sensor.MinDelay;
                double max = sensor.MaximumRange * 180.0f / System.Math.PI;
                double res = sensor.Resolution * 180.0f / System.Math.PI;
                string msg = "GYR-UNC: [" + sensor.Name + "]" +
                    " F: " + ODR.ToString("F1") + "Hz"
                    + "  Max: " + max.ToString("F1") + "deg/s"
                    + "  Res: " + res.ToString("F4") + "deg/s"
                    + "  RM:" + sensor.ReportingMode.ToString();
                if ((max >= 500) && 
                    (sensor.MinDelay <= 10000) && 
                    (res < 0.25) && 
                    (sensor.ReportingMode == ReportingMode.Continuous))
                {
                    gyro_suitable = true;
                    msg += "  [OK]";
                }
                Console.WriteLine(msg);
                allMessages += msg + "\r\n";
            }
            // The summary lines are appended only when at least one sensor of that kind qualified;
            // nothing is added for a failure.
            if (acc_suitable) {
                allMessages += "\r\nACC is OK";
            }
            if (gyro_suitable)
            {
                allMessages += "\r\nGYR is OK";
            }
            return allMessages;
        }

        //###########################################################

        public void Start(BravodexModes mode = BravodexModes.Standard)
        {
            // Resets both stop flags so the new worker does not exit on its first wake-up after an
            // earlier Stop.
            Mode = mode;
            StopFlag = false;
            FlagStopEngineThread = false;

            // The BLE path needs both the BLE setting and a mode other than Standard; a Standard
            // mode always falls through to phone sensors when those are enabled.
            if (GlobalItems.S.FlagUseBLE && mode != BravodexModes.Standard) // BLE MODULE
            {
                // The module path uses a fixed 100 Hz for both sensors instead of querying
                // hardware rates.
                double dfreqAcc = 100;
                double dfreqGyr = 100;
                // At 100 Hz the factors are 1.0, giving a stationary threshold of 15 and a moving
                // threshold of -2.
                _stationaryThreshold = (int)(15.0 * dfreqAcc / 100.0);
                _movingThreshold = -(int)(2.0 * dfreqAcc / 100.0);
                UpdateInterval = 1.0 / dfreqAcc;
                _queue.Clear();
                TimeZero = -1;
                Bravodex.Model.BravodexModule module = GlobalItems.GetSelectedModule();
                if (module != null)
                {
                    // With UpdateInterval at 0.01 s this gives 0.05 s for float-format modules and
                    // 0.1 s otherwise, and 0.1 s when no module is selected.
                    ModuleUpdateInterval = (module.UseFloatFormat ? 5 : 10) * UpdateInterval;
                }
                else
                {
                    ModuleUpdateInterval = 10 * UpdateInterval;
                }
                FlagStopEngineThread = false;
                // The worker blocks on _dataReady before touching the queue or the engine.
                System.Threading.ThreadPool.QueueUserWorkItem((o) => {
                    EngineProcessFunction();
                });
                // Mode is never Standard on this branch, so the engine is always built with
                // calMode false here.
                CreateEngineMk3((mode == BravodexModes.Standard) ? true : false, dfreqAcc, dfreqGyr);
                FlagFirstData = true;
                lastData = null;
                // The BLE object is a shared global, created and started on first use; this
                // instance subscribes its handlers and reports Searching.
                if (GlobalItems.mBLE==null) {
                    GlobalItems.mBLE = new BravodexBluetooth();
                    GlobalItems.mBLE.BatteryVoltageEvent += MBLE_BatteryVoltageEvent;
                    GlobalItems.mBLE.SensorTemperatureEvent += MBLE_SensorTemperatureEvent;
                    GlobalItems.mBLE.Connected += MBLE_Connected;
                    GlobalItems.mBLE.DeviceFound += MBLE_DeviceFound;
                    GlobalItems.mBLE.DataEvent += MBLE_DataEvent;
                    GlobalItems.mBLE.SerialNumber += MBLE_SerialNumber;
                    GlobalItems.mBLE.StartBLE();
                    //  Add searching event
                    OnBleStatus(0);
                } else {
                    // On an existing BLE object the handlers are added again; Stop removes them,
                    // and without that each Start would add another copy and double every event.
                    GlobalItems.mBLE.BatteryVoltageEvent += MBLE_BatteryVoltageEvent;
                    GlobalItems.mBLE.SensorTemperatureEvent += MBLE_SensorTemperatureEvent;
                    GlobalItems.mBLE.Connected += MBLE_Connected;
                    GlobalItems.mBLE.DeviceFound += MBLE_DeviceFound;
                    GlobalItems.mBLE.DataEvent += MBLE_DataEvent;
                    GlobalItems.mBLE.SerialNumber += MBLE_SerialNumber;
                    // For an already-connected module, Searching and then Connecting are replayed
                    // so listeners see the usual sequence, then battery, temperatures and
                    // measuring are requested directly.
                    if (GlobalItems.mBLE.IsConnected())
                    {
                        OnBleStatus(0);
                        OnBleStatus(1);
                        GlobalItems.mBLE.RequestBatteryVoltage();
                        GlobalItems.mBLE.RequestSensorTemperatures();
                        GlobalItems.mBLE.RequestMeasuring();
                    }
                    else
                    {
                        // A disconnected module is restarted and only Searching is reported;
                        // DeviceFound later raises Connecting.
                        GlobalItems.mBLE.StartBLE();
                        OnBleStatus(0);
                    }
                }
                
                // Every 200 ms the timer lets the BLE object run any task it has queued.
                m_BleTaskTimer = new System.Timers.Timer();
                m_BleTaskTimer.Elapsed += M_BleTaskTimer_Elapsed;
                m_BleTaskTimer.Interval = 200;
                m_BleTaskTimer.AutoReset = true;
                m_BleTaskTimer.Start();
            }
            else if (GlobalItems.S.FlagUsePhone)
            {
                // The phone path obtains the sensor manager here; Stop later unregisters and
                // disposes it.
                _sensorManager = (SensorManager)_context.GetSystemService(Context.SensorService);

                // Uncalibrated sensors are preferred, with the calibrated default as fallback.
                Sensor accelerometer = _sensorManager.GetDefaultSensor(SensorType.AccelerometerUncalibrated);
                if (accelerometer == null) {
                    accelerometer = _sensorManager.GetDefaultSensor(SensorType.Accelerometer);
                }
                Sensor gyroscope = _sensorManager.GetDefaultSensor(SensorType.GyroscopeUncalibrated);
                if (gyroscope == null)
                {
                    gyroscope = _sensorManager.GetDefaultSensor(SensorType.Gyroscope);
                }

                // Without both sensors Start returns before the worker, engine or listeners are
                // created.
                if ((accelerometer == null) || (gyroscope == null))
                {
                    return;
                }

                //check which min delay is high, switch one them if necessary
                if (accelerometer.MinDelay > gyroscope.MinDelay * 2)
                {
                    // When the chosen accelerometer is more than twice as slow as the gyroscope,
                    // the calibrated default replaces it; for example accel MinDelay 20000 against
                    // gyro 5000 makes 20000 > 10000 true.
                    accelerometer = _sensorManager.GetDefaultSensor(SensorType.Accelerometer);
                }

                //get latest available sample freq
                double accFreq = 1e6 / accelerometer.MinDelay;
                // For example a MinDelay of 5000 µs gives 200 Hz and one of 10000 µs gives 100 Hz.
                double gyrFreq = 1e6 / gyroscope.MinDelay;

                if (mode == BravodexModes.Standard)
                {
                    // Only Standard mode overwrites the stored SampleFreq with the slower of the
                    // two rates; other modes keep the saved value.
                    GlobalItems.S.SampleFreq = System.Math.Min(accFreq, gyrFreq);
                }

                // Thresholds scale only above 100 Hz; at 200 Hz they become 30 and -4, while lower
                // rates keep the current values.
                if (GlobalItems.S.SampleFreq > 100)
                {
                    _stationaryThreshold = (int)(15.0 * GlobalItems.S.SampleFreq / 100.0);
                    _movingThreshold = -(int)(2.0 * GlobalItems.S.SampleFreq / 100.0);
                }

                // For example a SampleFreq of 200 gives an interval of 0.005 s.
                UpdateInterval = 1.0 / GlobalItems.S.SampleFreq;

                // Clearing the queue and TimeZero before the worker starts keeps samples from a
                // previous session out of this one.
                _queue.Clear();
                TimeZero = -1;

                System.Threading.ThreadPool.QueueUserWorkItem((o) => {
                    EngineProcessFunction();
                });

                // Standard mode builds the engine in calibration mode, using the raw hardware
                // rates of each sensor.
                CreateEngineMk3((mode == BravodexModes.Standard) ? true : false, accFreq, gyrFreq);

                // A dedicated looper thread receives sensor events so the high-rate callbacks do
                // not run on the UI thread.
                HandlerThread hthread = new HandlerThread("BravodexSensorThread");
                hthread.Start();
                _handler = new Handler(hthread.Looper);

                if ((accelerometer != null) && (gyroscope != null))
                {
                    // Both sensors are registered at the fastest rate with the same handler, so
                    // their events arrive one at a time on one thread.
                    _sensorManager.RegisterListener(this, gyroscope, SensorDelay.Fastest, _handler);
                    _sensorManager.RegisterListener(this, accelerometer, SensorDelay.Fastest, _handler);

                    if (Mode == BravodexModes.Standard)
                    {
                        // Sensor identities are reported to analytics only for Standard sessions.
                        BravodexAnalytics.TrackSensorID(accelerometer, gyroscope);
                    }
                }

            }
        }


        //###########################################################

        private void M_BleTaskTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread; a pending BLE task is performed only when one is waiting.
            if (GlobalItems.mBLE != null)
            {
                if (GlobalItems.mBLE.IsTaskWaiting())
                {
                    GlobalItems.mBLE.PerformTaskIfNeeded();
                }
            }
            else
            {
                // If the shared BLE object has been cleared, the timer stops itself instead of
                // polling further.
                m_BleTaskTimer.Stop();
            }
        }

        //###########################################################


        /// <summary>
        /// Validate a module with the supplied serial number with the webservice.
        /// </summary>
        /// <param name="serialNumber">Module to be validated</param>
        /// <param name="warning">Output warning if any</param>
        /// <returns> -100 = error, 1 = validated - no warning, 2 = module validated but its connected to another phone, -1 = failed but with warning</returns>
        public static int ValidateModule(string serialNumber, out string warning)
        {
            // A new web-service client is created per call; the call blocks while the request is
            // made.
            PhoneAppWebService.PhoneAppWebService webservice = new PhoneAppWebService.PhoneAppWebService();
            warning = "";
            int status = 0;
            // Validate module with WS
            try
            {
                JObject jsonResponse = webservice.CheckModule(serialNumber, (int)GlobalItems.S.UserID_DB);

                // Check if we received a response at all
                if (jsonResponse != null) {
                    // A top-level warning wins; the blocked check below runs only when that
                    // warning is empty and the result object has content.
                    warning = jsonResponse["warning"].ToString();
                    if (string.IsNullOrEmpty(warning)) {
                        // A blocked module turns its blocked_message into the warning, which then
                        // leads to status -1 or 2 below.
                        if (jsonResponse["result"].HasValues) {
                            // Error check some more
                            if (bool.Parse(jsonResponse["result"]["is_blocked"].ToString())) {
                                warning = jsonResponse["result"]["blocked_message"].ToString();
                            }
                        }
                    }
                }
                // A null response leaves warning empty, so the method returns 1 in that case.
                if (string.IsNullOrEmpty(warning)) {
                    status = 1;
                }
                else {
                    // Only this exact substring in the warning yields status 2; any other
                    // non-empty warning gives -1.
                    if (warning.Contains("Module connected to a User")) {
                        status = 2;
                    } else {
                        status = -1;
                    }
                }
            } catch (Exception ex) {
                // Any exception (network failure, missing key, unparsable is_blocked) is reported
                // and returns -100 with the warning "Error".
                BravodexAnalytics.HandleException("SensorHandler", "ValidateModule", ex);
                warning = "Error";
                status = -100;
            }
            return status;
        }

        //###########################################################

        private void MBLE_SerialNumber(object sender, string e)
        {
            try
            {
                // The module must be known locally, have a non-empty name, and have a name equal
                // to the configured BLE device name; failing any check stops the session.
                bool FlagOK = true;
                BravodexModule module = GlobalItems.Bravodexs.FindModule(e);
                if (module == null)
                {
                    FlagOK = false;
                }
                else
                {
                    if (string.IsNullOrEmpty(module.Name))
                    {
                        FlagOK = false;
                    }
                    else
                    {
                        if (!module.Name.Equals(GlobalItems.S.BleDeviceName))
                        {
                            FlagOK = false;
                        }
                    }
                }
                // Borrowed module validation has to be done by webservice
                // Run either validation check in background to not slow down current operation but return result to activity
                if (!FlagOK)
                {
                    // Stop ends the session, but ModuleValid(false) is still raised at the end of
                    // this method.
                    Stop();
                }
                else if (module.Borrowed)
                {
                    // Borrowed modules are re-authenticated on a background task at most once
                    // every three days, measured from LastValidation.
                    if (DateTime.Now.Subtract(module.LastValidation).TotalDays > 3) {
                        Task t = new Task(() => {
                            bool valid = true;
                            try {
                                PhoneAppWebService.PhoneAppWebService service = new PhoneAppWebService.PhoneAppWebService();
                                // The module's stored serial number and password are sent together
                                // with the current user id.
                                var jobj = service.AuthenticateModule(module.SerialNumber, module.Password, (int)GlobalItems.S.UserID_DB);
                                if (jobj != null) {
                                    int status = jobj["status"].ToObject<int>();
                                    if (status == 1) {
                                        valid = true;
                                        module.LastValidation = DateTime.Now;
                                    } else {
                                        // Any status other than 1 marks the module invalid and
                                        // stops the session from the background task.
                                        valid = false;
                                    }
                                } else {
                                    // If response were ever null (like no server response), we can't really do anything so just keep on going
                                }
                            } catch (Exception ex) {
                                // On an exception valid stays true, so measuring continues; the
                                // serial number and name are attached to the report.
                                System.Collections.Generic.List<string> telinputs = new System.Collections.Generic.List<string>();
                                telinputs.Add(module.SerialNumber);
                                telinputs.Add(module.Name);
                                BravodexAnalytics.HandleException("SensorHandler", "ValidateBorrowedModule", ex, telinputs);
                            }
                            if (!valid) {
                                Stop();
                            }
                        });
                        t.Start();
                    }
                } else {
                    // Owned modules go through ValidateModule on a background task with the same
                    // three-day interval.
                    if (DateTime.Now.Subtract(module.LastValidation).TotalDays > 3) {
                        Task t = new Task(() => {
                            string warning;
                            int result = ValidateModule(e, out warning);
                            // Statuses 1 and 2 refresh LastValidation, -1 raises
                            // ModuleValid(false), and -100 changes nothing, so measurement
                            // continues when the service cannot be reached.
                            if (result > 0) {
                                module.LastValidation = System.DateTime.Now;
                            } else if (result == -1) {
                                ModuleValid?.Invoke(this, false);
                            }
                        });
                        t.Start();
                    }
                }
                // Raised synchronously before the background checks finish, so listeners may
                // receive true now and false later from the task.
                ModuleValid?.Invoke(this, FlagOK);
            }
            catch (Exception ex)
            {
                // Exceptions thrown while checking are reported and swallowed; in that case no
                // ModuleValid event is raised.
                BravodexAnalytics.HandleException(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //###########################################################

        private void MBLE_DataEvent(object sender, BravodexDataPacket e)
        {
            // The first packet is held; when the second arrives, the held one is either dropped as
            // stale or queued ahead of it, and only then does streaming begin.
            if (FlagFirstData)
            {
                if (lastData != null)
                {
                    // For example with ModuleUpdateInterval 0.1, a held packet at 5.00 s and a new
                    // one at 5.25 s gives 5.10 < 5.25, so the held packet is dropped.
                    if (lastData.Timestamp + ModuleUpdateInterval < e.Timestamp)
                    {
                        lastData = null; // too old
                    }
                    else
                    {
                        lastData.EnqueueSensorData(_queue, UpdateInterval);
                        lastData = null;
                    }
                    FlagFirstData = false;
                }
                else
                {
                    lastData = e; // store for later
                }
            }
            // Once FlagFirstData is cleared, the same call queues the current packet, so the
            // second packet is never lost, and the signal covers both.
            if (!FlagFirstData)
            {
                e.EnqueueSensorData(_queue, UpdateInterval);
                _dataReady.Set();
            }
        }

        //###########################################################

        private void MBLE_DeviceFound(object sender, BravodexDeviceInfo e)
        {
            // Finding a device moves the reported status from Searching to Connecting.
            OnBleStatus(1);
        }

        //###########################################################

        private void MBLE_Connected(object sender, bool e)
        {
            // After a successful connection, battery voltage and a measuring start are requested;
            // a false value does nothing here.
            if (e)
            {
                GlobalItems.mBLE.RequestBatteryVoltage();
                GlobalItems.mBLE.RequestMeasuring();
            }
        }

        //###########################################################

        private void MBLE_BatteryVoltageEvent(object sender, double e)
        {
            // The latest reading is stored in the public field before listeners are told.
            BatteryVoltage = e;
            BatteryVoltageUpdate?.Invoke(this, BatteryVoltage);
        }

        //###########################################################

        private void MBLE_SensorTemperatureEvent(object sender, double[] e)
        {
            // Copies exactly 48 values into the preallocated array, so the incoming array needs at
            // least 48 entries.
            for (int i = 0; i < 48; i++)
            {
                SensorTemperatures[i] = e[i];
            }
            // Only the local parameter is cleared; the sender's array is unaffected.
            e = null;
        }

        //###########################################################

        public void RequestLED(int colour, bool flash)
        {
            // Forwarded only in BLE mode with a live BLE object; otherwise the request is silently
            // ignored.
            if (GlobalItems.S.FlagUseBLE && GlobalItems.mBLE != null)
            {
                GlobalItems.mBLE.RequestLED(colour, flash);
            }
        }

        //###########################################################

        public void RequestKeepAlive()
        {
            // Same guard as RequestLED; with phone sensors this does nothing.
            if (GlobalItems.S.FlagUseBLE && GlobalItems.mBLE != null)
            {
                GlobalItems.mBLE.RequestKeepAlive();
            }
        }

        //###########################################################

        public void Finish()
        {
            // Ends the module's data stream when connected, but leaves subscriptions, the timer
            // and the worker running; Stop handles those.
            if (GlobalItems.S.FlagUseBLE && GlobalItems.mBLE != null)
            {
                if (GlobalItems.mBLE.IsConnected())
                {
                    GlobalItems.mBLE.StopData();
                }
            }
        }

        /// <summary>
        /// Resets the engine and clears the reference; any exception, including when no engine
        /// exists, is swallowed, and if Reset throws the field keeps its old value.
        /// </summary>
        public void DisposeEngine() {
            try {
                EngineMk3.Reset();
                EngineMk3 = null;
            } catch (Exception e) {

            }
        }

        //###########################################################

        public void Stop()
        {
            Log.Debug("SensorHandler", "Stop()");

            // Uses the same condition as Start, based on the stored Mode, so teardown matches the
            // path that was started.
            if (GlobalItems.S.FlagUseBLE && Mode != BravodexModes.Standard)
            {
                if (GlobalItems.mBLE != null) {
                    // A connected module only stops streaming and stays connected for the next
                    // Start; otherwise BLE scanning is stopped.
                    if (GlobalItems.mBLE.IsConnected()) {
                        GlobalItems.mBLE.StopData();
                    } else {
                        GlobalItems.mBLE.Stop();
                    }
                    // Removes every handler Start added so a later Start does not deliver events
                    // twice.
                    GlobalItems.mBLE.BatteryVoltageEvent -= MBLE_BatteryVoltageEvent;
                    GlobalItems.mBLE.SensorTemperatureEvent -= MBLE_SensorTemperatureEvent;
                    GlobalItems.mBLE.Connected -= MBLE_Connected;
                    GlobalItems.mBLE.DeviceFound -= MBLE_DeviceFound;
                    GlobalItems.mBLE.DataEvent -= MBLE_DataEvent;
                    GlobalItems.mBLE.SerialNumber -= MBLE_SerialNumber;
                }

                // The timer is unhooked, stopped and disposed, and the field cleared so its
                // Elapsed handler no longer runs.
                if (m_BleTaskTimer != null) {
                    m_BleTaskTimer.Elapsed -= M_BleTaskTimer_Elapsed;
                    m_BleTaskTimer.Stop();
                    m_BleTaskTimer.Dispose();
                    m_BleTaskTimer = null;
                }
            }
            else if (GlobalItems.S.FlagUsePhone)
            {
                // SENSORS
                try {
                    // Unregistering removes this listener from both sensors; the manager is
                    // disposed and must be fetched again by Start.
                    if (_sensorManager != null) {
                        _sensorManager.UnregisterListener(this);
                        _sensorManager.Dispose();
                        _sensorManager = null;
                    }
                    _queue.Clear();
                } catch (Exception e) {
                }
            }
            // The worker also calls Stop when it exits, so Stop runs more than once per session
            // and each step here has to tolerate being repeated.
            FlagStopEngineThread = true; // send final data
            _dataReady.Set();
        }

        /// <summary>
        /// These forwarders pass user actions to the engine and do nothing when no engine exists.
        /// </summary>
        public void SendPause() {
            EngineMk3?.PauseMeasuring();
        }
        public void SendResume() {
            EngineMk3?.ResumeMeasuring();
        }
        public void SendDeleteLastPoint() {
            EngineMk3?.DeleteLastPoint();
        }
        public void SendIgnorePoint(BravaFen.BravodexPoint point, bool ignore) {
            EngineMk3?.IgnorePoint(point, ignore);
        }
        public void TagIncrement() {
            EngineMk3?.TagIncrement();
        }


        //###########################################################

        // A data queue is used to store updates as these may be issued at different times.
        // Elements are dequeued individually and passed to the engine.

        private void EngineProcessFunction()
        {
            // Runs on a thread-pool thread for one session; the loop ends only when StopFlag or
            // FlagStopEngineThread is set and the event has been signalled.
            double lastUpdateTime = -1;

            bool FlagFingerprinting = true;
            bool FlagFPSent = false;
            while (FlagFingerprinting)
            {
                // Blocks until a producer or Stop signals; with no new data and no Stop, the
                // worker waits indefinitely.
                _dataReady.WaitOne();
                // counter only gates entry into the drain loop; it is never decremented, so the
                // loop keeps dequeuing, including samples added meanwhile, until TryDequeue finds
                // the queue empty or a stop flag is set.
                int counter = _queue.Count;
                while ((!StopFlag && !FlagStopEngineThread) && (counter > 0))
                {
                    SensorDataObject sensorObject;
                    if (_queue.TryDequeue(out sensorObject))
                    {
                        double timeCurrent = sensorObject.timestamp;
                        lastUpdateTime = timeCurrent;

                        // FirstData is raised once per worker, on the first sample dequeued.
                        if (!FlagFPSent) {
                            MotionMeasureEventArgs x = new MotionMeasureEventArgs();
                            x.Status = MotionMeasure.Status.FirstData;
                            MotionMeasureUpdate?.Invoke(this, x);
                            FlagFPSent = true;
                        }

                        try
                        {
                            // Samples go to the engine in queue order, so BLE and phone samples
                            // keep the order in which they were enqueued.
                            EngineMk3.AddSensorSample(sensorObject.type, sensorObject.data, sensorObject.timestamp, 0 );
                        }
                        catch (Exception ex)
                        {
                            Android.Util.Log.Debug("EngineProcessFunction", ex.ToString());
                            // An engine exception ends the session: the flag stops the drain loop
                            // and the outer loop exits after this pass.
                            StopFlag = true;
                        }
                    }
                    else
                    {
                        counter = 0;
                    }
                }
                // Samples still queued when a stop flag is seen are not passed to the engine.
                if (StopFlag || FlagStopEngineThread)
                {
                    FlagFingerprinting = false;
                }
            }
            // Calling Stop here tears down the sensor or BLE subscriptions even when the worker
            // ended because of an engine error.
            Stop();
        }

        //###########################################################

        void CreateEngineMk3(bool calMode, double freqAcc, double freqGyr)
        {
            // These coordinates are used only when the location helper or its current location is
            // unavailable, or reading it throws.
            double latitude = 52.282316;
            double longitude = -1.584927;
            double altitude = 60.0;
            try
            {
                // Any exception while reading the location is swallowed and the fallback values
                // stay in place.
                if (GlobalItems.mLH != null)
                {
                    if (GlobalItems.mLH.Location != null)
                    {
                        latitude = GlobalItems.mLH.Location.Latitude;
                        longitude = GlobalItems.mLH.Location.Longitude;
                        altitude = GlobalItems.mLH.Location.Altitude;
                    }
                }
            }
            catch (Exception e) { }

            DeviceModel devModel;
            // Phone measurements build the device model from the configured case size; the BLE
            // path uses the module's own model.
            if (!GlobalItems.S.FlagUseBLE)
            {
                if (calMode)
                {
                    // Case dimensions are converted from millimetres to metres; for example a
                    // length of 150 becomes 0.15.
                    devModel = new DeviceModel(
                            GlobalItems.S.CaseLength / 1000.0,
                            GlobalItems.S.CaseWidth / 1000.0,
                            GlobalItems.S.CaseDepth / 1000.0,
                            0.06, 0.8
                            );
                }
                else
                {
                    devModel = new DeviceModel(
                            GlobalItems.S.CaseLength / 1000.0,
                            GlobalItems.S.CaseWidth / 1000.0,
                            GlobalItems.S.CaseDepth / 1000.0,
                            0.06, 0.8
                            );
                }
            }
            else
            {
                //BRAVODEX ONE
                devModel = DeviceModel.CreateBravodexONE(GlobalItems.S.FlagUseBravodexStick);
            }
            // Both tolerances are set after either model is created, so they apply on both paths.
            devModel.gyroDtTolerance = 0.5;
            devModel.accelDtTolerance = 0.5;

            // Rates below 100 are raised to 100 in the shared settings, which later sessions also
            // read.
            if (GlobalItems.S.SampleFreq < 100)
            {
                GlobalItems.S.SampleFreq = 100; // force it
            }

            BravodexEngineOptions options = new BravodexEngineOptions(devModel);
            // AutoFinish follows the setting except in phone calibration mode, which turns it off
            // below.
            options.AutoFinish = GlobalItems.S.FlagAutoFinish;
            if (!GlobalItems.S.FlagUseBLE)
            {
                if (calMode)
                {
                    // Calibration mode replaces the stored calibration with a fixed array whose
                    // first nine values form a 3×3 identity pattern and whose last three are zero.
                    options.DevModel.ImuCalData_Accel = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
                    options.DevModel.ImuCalData_Gyro = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
                    options.DevModel.ImuCalData_Mag = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
                    options.AutoFinish = false;
                }
                else
                {
                    options.DevModel.ImuCalData_Accel = GlobalItems.S.CalAccel;
                    options.DevModel.ImuCalData_Gyro = GlobalItems.S.CalGyro;
                    options.DevModel.ImuCalData_Mag = GlobalItems.S.CalMag;
                }
                // Hardware sample rates are given to the model only on the phone path; BLE keeps
                // whatever CreateBravodexONE set.
                options.DevModel.SampleFreq_Accel = freqAcc;
                options.DevModel.SampleFreq_Gyro = freqGyr;
            }
            options.MinDurationFL = 0.8;
            options.MinDurationPL = 0.8;
			// Calibration mode also sets a dead-band time and a minimum calibration duration.
			if (calMode)
			{
				options.DeadBandTime = 0.2;
				options.MinDurationCal = 1.0;
			}
            options.Latitude = latitude;
            options.Longitude = longitude;
            options.Altitude = altitude;

            // Mode must already be set by Start, since it becomes the engine's measurement type
            // here.
            options.MeasurementType = Mode;
            // Flight-point distance steps are requested only for these three modes, using the
            // configured distance option.
            if ((Mode == BravaFen.BravodexModes.RoughOpening) || (Mode == BravaFen.BravodexModes.FlightPoint) ||
                (Mode == BravaFen.BravodexModes.FlightRoute))
            {
                options.RequestFlightPoints_DistanceSteps(UtilityClass.GetFlightPointsDistance(GlobalItems.S.FPDistanceOption));
            }
            // For development purposes..
            options.JerkThreshold = 50;


            // Builds a JSON-like string by concatenation with app version, timestamp and, for BLE,
            // module details; the engine receives it as calculation details.
            string calcDetails = "{ \"Version\" : \"ANDROID ";

            calcDetails += Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;
            // The long version code comes from the same package info as the version name and is
            // appended in parentheses.
            long versionCode = AndroidX.Core.Content.PM.PackageInfoCompat.GetLongVersionCode(Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0));
            calcDetails += " (" + versionCode.ToString() + ")";

            // The invariant culture keeps the date format independent of the device locale.
            calcDetails +=  "\" , " +
                            "\"DateTime\" : \"" + System.DateTime.Now.ToString(CultureInfo.InvariantCulture) + "\"";
            // Module fields are added only when BLE is enabled and a module is selected.
            if (GlobalItems.S.FlagUseBLE) {
                Bravodex.Model.BravodexModule mod = GlobalItems.GetSelectedModule();
                if (mod != null) {
                    calcDetails += ", \"ModuleID\" : \"" + mod.ModuleID.ToString(CultureInfo.InvariantCulture) + "\"";
                    calcDetails += ", \"UseFloatData\" : \"" + mod.UseFloatFormat.ToString(CultureInfo.InvariantCulture) + "\"";
                }
            }
            calcDetails += " }";
            // Clears the global export filename so a file from an earlier measurement is not
            // reused for this one.
            GlobalItems.FilenameExport3D = "";

            // The new engine replaces any earlier one; its updates are re-raised through
            // EngineMk3_BravodexUpdate.
            EngineMk3 = new BravodexEngine(options, calcDetails);
            EngineMk3.BravodexUpdate += EngineMk3_BravodexUpdate;
        }

        //###########################################################

        void EngineMk3_BravodexUpdate(object sender, BravodexEventArgs e)
        {
            // Re-raises the engine's update with this handler as sender so subscribers need not
            // know about the engine.
            BravodexUpdate?.Invoke(this, e);
        }

        //###########################################################

        // UI IntData
        public static int Mode2Int(BravodexModes mode) {
            // Maps each mode to a fixed integer; Flight and FlightOnSite share 14, FlightAbove and
            // FlightOnLine share 15, and any mode not listed returns -1.
            switch (mode) {
                case BravodexModes.Straight: return 4;
                case BravodexModes.Straightback: return 5;
                case BravodexModes.FrontLine: return 2;
                case BravodexModes.BackLine: return 3;
                case BravodexModes.TransferLine: return 6;
                case BravodexModes.Diagonal: return 7;
                case BravodexModes.DiagonalIntermediate: return 8;
                case BravodexModes.Standard: return 9;
                case BravodexModes.Height: return 10;
                case BravodexModes.Slope: return 11;
                case BravodexModes.SlopeStart: return 12;
                case BravodexModes.SlopeFinish: return 13;
                case BravodexModes.Flight:
                case BravodexModes.FlightOnSite: return 14;
                case BravodexModes.FlightAbove:
                case BravodexModes.FlightOnLine: return 15;
                case BravodexModes.TF: return 16;
                case BravodexModes.DTF: return 17;
                case BravodexModes.Measure_up: return 18;
                case BravodexModes.Height_Floor_Ref: return 19;
                case BravodexModes.BackLineThrough: return 20;
                case BravodexModes.FrontLineThrough: return 21;
                case BravodexModes.FlightPoint: return 22;
                case BravodexModes.Vertical: return 23;
                case BravodexModes.FlightRoute: return 24;
                case BravodexModes.RoughOpening: return 25;
                default: return -1;
            }
        }

    }
}
