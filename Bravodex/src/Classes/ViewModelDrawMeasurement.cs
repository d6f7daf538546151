/*
 * Runs a multi-point motion measurement and keeps the sketch of its points up to date.
 * PrepareMotionMeasure resets the state, starts a new SensorHandler and three timers, and the
 * handler's BravodexUpdate events then drive the instruction text, the timer bar, LED requests and
 * sounds through the engine's statuses. Each engine result goes to Mk3ResultUpdate, which builds
 * or refreshes mMeasurement, raises UpdateResult and reprojects, and the projection's
 * UpdatedPoints2D event brings back the points that are then centred and scaled for drawing.
 * FinishMeasurement, or an Error status, ends the run through StopMotionMeasure and records counts
 * in GlobalItems.S. Timer callbacks run on thread-pool threads, so the flags here are written from
 * those callbacks as well as from the sensor events.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Widget;
using Bravodex.Model;
using BravaFen;
using Color = Android.Graphics.Color;
using ProjectionModeEnum = BravaFen.BravodexProjection2D.ProjectionModeEnum;

namespace Bravodex.Classes
{
    /// <summary>
    /// State and controller of the drawing screen (ActivityDrawMeasurement); it outlives the activity (GlobalItems.vmDM).
    /// It owns the measurement, the sensor handler that feeds the BravaFen engine and the projection that turns
    /// the engine's points into the sketch. The measuring flow follows MeasuringActivity, for many points.
    /// </summary>
    public class ViewModelDrawMeasurement
    {
        // Share of the canvas' smaller side the sketch fills
        private const double DrawingFill = 0.8;

        /// <summary>
        /// Set to the application context, so strings can still be loaded here after the activity
        /// that passed its own context has gone.
        /// </summary>
        private readonly Context _context;

        public Measurement mMeasurement;
        public SensorHandler _sh;
        public BravodexProjection2D mBravodexProj;
        /// <summary>
        /// The view the user asked for; UpdateProjection hands the engine plan view for every mode
        /// but BestFitPlane and Free3D, while the scaling in MBravodexProj_UpdatedPoints2D tests
        /// this field rather than the projection's mode.
        /// </summary>
        public ProjectionModeEnum mProjMode = ProjectionModeEnum.PlanView;

        /// <summary>
        /// The projected points in drawing units (centred on DrawingCentre, divided by DrawingScale2D):
        /// the measured points first, then the ignored ones (drawn grey, so they can be tapped and restored).
        /// </summary>
        public List<BravodexPoint> Points = new List<BravodexPoint>();
        /// <summary>
        /// Number of measured entries at the front of Points, so entries from this index on are the
        /// ignored ones; it is the smaller of the result's point count and the projected count.
        /// </summary>
        public int NumPoints = 0;
        /// <summary>
        /// -1 means nothing is selected; PrepareMotionMeasure sets both back to -1 for each new
        /// run.
        /// </summary>
        public int SelectedPoint = -1;
        public int SelectedLine = -1;
        /// <summary>
        /// Set together with Points: a drawing coordinate d maps back to engine units as d *
        /// DrawingScale2D + DrawingCentre, with z taken as d * DrawingScale2D only.
        /// </summary>
        public double[] DrawingCentre = new double[] { 0, 0 };
        public double DrawingScale2D = 1;

        public Color colorBravodex;
        public Color colorGreen;
        public int mDisplayGestureGuideLevel = 0;
        public float mOrbitInProgress = 0;
        public float mElevationInProgress = 0;
        public bool flagGestureTwoFingers = false;
        public long tsTouchUp = 0;

        public bool FlagMeasuring = false;
        public bool FlagSuspended = false;
        public bool FlagLandscape = true; // the drawing screen is declared landscape
        public bool FlagShowWarnings = true;
        public bool FlagShowFinishButton = false;
        /// <summary>
        /// Width of the timer bar from 0 to 10000, set from _barStep * mTickMultiplier and capped
        /// at 10000.
        /// </summary>
        public int TimerBarClipLevel = 0;

        public event EventHandler<MeasurementErrorEventArgs> Error;
        public event EventHandler<float> ModuleBatteryWarn;
        public event EventHandler ModuleInvalid;
        public event EventHandler UpdateDrawing;
        public event EventHandler UpdateInstructionTimerBar;
        public event EventHandler MeasurementComplete;
        public event EventHandler<UpdateUIEventArgs> UpdateUI;
        public event EventHandler<Measurement> UpdateResult;
        public event EventHandler<bool> NoDataWarning;

        /// <summary>
        /// _ticker ticks every 50 ms while a leg is being moved, _flashTimer every 200 ms until the
        /// first sensor data arrives, and _keepAliveTimer every 14 s for the whole run; StopTimer
        /// disposes each one and sets its field to null.
        /// </summary>
        private System.Timers.Timer _ticker, _flashTimer, _keepAliveTimer;
        private int _barStep = 0;
        /// <summary>
        /// Flash-timer ticks left before the no-data warning: 25 ticks of 200 ms give 5 s for the
        /// first warning, and each repeat waits 30 ticks, 6 s.
        /// </summary>
        private int noDataCount = 25;
        /// <summary>
        /// Set in PrepareMotionMeasure; ticks of the 50 ms ticker before the too-long warning and
        /// before the second LED step, and the bar units added per tick.
        /// </summary>
        private int mTicksYellow, mTicksRed, mTickMultiplier;
        /// <summary>
        /// _stationary follows the engine's Stationary flag while in Bravodex2Point;
        /// _flagLongMovement is set once the too-long warning is given for a leg;
        /// _redRequestedForStationary keeps the stationary LED request to one per stationary spell.
        /// </summary>
        private bool _stationary = false, _flagLongMovement = false, _redRequestedForStationary = false;
        /// <summary>
        /// Set by the first event that carries a Result; the flash timer stops itself on its next
        /// tick once this is true.
        /// </summary>
        private bool flagSensorDataReceived = false;
        /// <summary>
        /// True from a recorded reading until the next leg starts moving; while true, a stationary
        /// tick sends no LED request.
        /// </summary>
        private bool WaitingForMovement = false;
        /// <summary>
        /// The measurement's error count as seen at the last recorded point, so the next recorded
        /// point can tell whether errors were added in between.
        /// </summary>
        private int NumErrors;
        /// <summary>
        /// Written from sensor and timer threads and only shown when the screen calls
        /// SetInstruction.
        /// </summary>
        private string _instruction = "";

        public ViewModelDrawMeasurement(Context context)
        {
            _context = context.ApplicationContext;
            colorBravodex = new Color(context.GetColor(Resource.Color.bravodexBlue));
            colorGreen = new Color(context.GetColor(Resource.Color.colorGreen));
            // Starts with an empty measurement built with the same arguments PrepareMotionMeasure
            // uses.
            mMeasurement = new Measurement(0, true, GlobalItems.BravodexMode);
            // 3D view starts 30 degrees above the horizon, as the double tap resets it
            mBravodexProj = new BravodexProjection2D(mProjMode, 0, 30);
            // Every projection result, from any view mode, comes back through this one handler.
            mBravodexProj.UpdatedPoints2D += MBravodexProj_UpdatedPoints2D;
        }

        public List<BravodexWarning> ConsolidatedWarnings
        {
            get
            {
                // An empty list instead of null lets callers count and index without a null check.
                if (mMeasurement == null || mMeasurement.ConsolidatedWarnings == null)
                    return new List<BravodexWarning>();
                return mMeasurement.ConsolidatedWarnings;
            }
        }

        public BravodexWarning CurrentWarning
        {
            get
            {
                List<BravodexWarning> warnings = ConsolidatedWarnings;
                // A missing measurement reads as index 0; an index outside the list gives null,
                // e.g. WarningIdx 3 with two warnings returns null instead of throwing.
                int idx = mMeasurement == null ? 0 : mMeasurement.WarningIdx;
                return (idx >= 0 && idx < warnings.Count) ? warnings[idx] : null;
            }
        }

        /// <summary>
        /// The measurement has a warning to show in the banner
        /// </summary>
        public bool FlagWarnings
        {
            // All three must hold, so a set FlagWarning with an out-of-range WarningIdx shows no
            // banner.
            get { return mMeasurement != null && mMeasurement.FlagWarning && CurrentWarning != null; }
        }

        public bool HasPoints()
        {
            return mMeasurement != null && mMeasurement.ResultMk3 != null && mMeasurement.ResultMk3.Points.Count > 0;
        }

        public void SetInstruction(TextView textView)
        {
            // Copies the last instruction into the view; as with any Android view this has to run
            // on the UI thread.
            textView.Text = _instruction;
        }

        private void SetInstructionText(int stringId, bool upper = false)
        {
            string s = _context.GetString(stringId);
            // Only the finish instruction is asked for in upper case.
            _instruction = upper ? s.ToUpper() : s;
        }

        //###########################################################
        // Projection and drawing

        public void SetProjectionMode(ProjectionModeEnum mode)
        {
            mProjMode = mode;
            // With a result, the mode change goes through Mk3ResultUpdate so the result's own
            // ProjectionMode is set and the measurement refreshed before reprojecting; without
            // one, the projection is just cleared.
            if (mMeasurement != null && mMeasurement.ResultMk3 != null)
            {
                Mk3ResultUpdate(mMeasurement.ResultMk3);
            }
            else
            {
                UpdateProjection();
            }
        }

        /// <summary>
        /// Projects the measurement's points for the current view; the points arrive in MBravodexProj_UpdatedPoints2D.
        /// </summary>
        public void UpdateProjection()
        {
            // the projection draws plan, best fit or 3D; the other views are drawn in plan
            mBravodexProj.ProjectionMode = (mProjMode == ProjectionModeEnum.BestFitPlane || mProjMode == ProjectionModeEnum.Free3D)
                ? mProjMode : ProjectionModeEnum.PlanView;
            if (mMeasurement != null && mMeasurement.ResultMk3 != null)
            {
                mBravodexProj.UpdatePoints3D(mMeasurement.ResultMk3);
            }
            else
            {
                mBravodexProj.ClearData();
            }
        }

        private void MBravodexProj_UpdatedPoints2D(object sender, List<BravodexPoint> points2D)
        {
            try
            {
                // Works on its own copy of the list handed over by the projection.
                List<BravodexPoint> source = new List<BravodexPoint>(points2D);
                double[] centre = new double[] { 0, 0 };
                double scale = 1;
                // the 3D view comes already scaled about its own centre
                if (mProjMode != ProjectionModeEnum.Free3D && source.Count > 0)
                {
                    // Bounding box of the projected points in engine units.
                    double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
                    foreach (BravodexPoint p in source)
                    {
                        minX = Math.Min(minX, p.XYZ[0]);
                        maxX = Math.Max(maxX, p.XYZ[0]);
                        minY = Math.Min(minY, p.XYZ[1]);
                        maxY = Math.Max(maxY, p.XYZ[1]);
                    }
                    // Example: x from 2 to 10 and y from 1 to 5 give centre (6, 3), extent max(8,
                    // 4) = 8 and scale 8 / 0.8 = 10, so (10, 5) becomes (0.4, 0.2) and the longer
                    // side spans -0.4 to 0.4.
                    centre = new double[] { (minX + maxX) / 2.0, (minY + maxY) / 2.0 };
                    double extent = Math.Max(maxX - minX, maxY - minY);
                    // A single point, or points all at one place, gives extent 0 and keeps scale
                    // 1, which puts them at the origin.
                    if (extent > 0)
                    {
                        scale = extent / DrawingFill;
                    }
                }

                List<BravodexPoint> points = new List<BravodexPoint>();
                foreach (BravodexPoint p in source)
                {
                    // x and y are centred and scaled; z is only scaled.
                    double[] xyz = new double[] { (p.XYZ[0] - centre[0]) / scale, (p.XYZ[1] - centre[1]) / scale, p.XYZ[2] / scale };
                    // Ignored points are rebuilt as type esu with the same ID; all other points
                    // are copied from the source point with the new coordinates.
                    if (p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint)
                    {
                        points.Add(new BravodexPoint(xyz, BravodexPoint.BravodexPointTypeEnum.esu, p.ID));
                    }
                    else
                    {
                        points.Add(new BravodexPoint(xyz, p));
                    }
                }

                int numPoints = 0;
                if (mMeasurement != null && mMeasurement.ResultMk3 != null)
                {
                    // Example: a result with 5 points and 7 projected entries gives NumPoints 5,
                    // leaving entries 5 and 6 as the ignored points.
                    numPoints = Math.Min(mMeasurement.ResultMk3.Points.Count, points.Count);
                }

                // The fields change only after every point is built, so an exception leaves the
                // previous drawing state in place.
                DrawingCentre = centre;
                DrawingScale2D = scale;
                NumPoints = numPoints;
                Points = points;
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("ViewModelDrawMeasurement", "UpdatedPoints2D", ex);
            }
            // Raised even after an exception, in which case the screen redraws the previous state.
            UpdateDrawing?.Invoke(this, EventArgs.Empty);
        }

        //###########################################################
        // Results

        /// <summary>
        /// Takes a result of the engine (or of a tool applied to it) into the measurement and redraws.
        /// After the measurement the same result updates the measurement in place (name, saved state and stats stay).
        /// </summary>
        public void Mk3ResultUpdate(BravodexResult result, bool tutMode = false, bool forceAutoIgnore = false)
        {
            if (result == null)
                return;
            try
            {
                // The result is given the view's mode before any measurement is built from it.
                if (result.ProjectionMode != mProjMode)
                {
                    result.ProjectionMode = mProjMode;
                }

                // Only after measuring, and only for the result the measurement already holds, is
                // it refreshed in place; every other result, including each engine update while
                // measuring, gets a new Measurement, which takes !FlagMeasuring as an argument.
                if (!FlagMeasuring && mMeasurement != null && mMeasurement.ResultMk3 == result)
                {
                    if (forceAutoIgnore)
                    {
                        // Auto-ignore is reset and switched on, and the points are recalculated,
                        // before the measurement rereads its results.
                        result.ResetAutoIgnore();
                        result.FlagAutoIgnore = true;
                        result.CalculatePoints();
                    }
                    mMeasurement.UpdateSpecificResultsMk3(false);
                }
                else
                {
                    mMeasurement = new Measurement(result, GlobalItems.BravodexMode, tutMode, !FlagMeasuring, forceAutoIgnore);
                }
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("ViewModelDrawMeasurement", "Mk3ResultUpdate", ex);
            }
            // Raised even when the update threw, with whichever measurement is current.
            UpdateResult?.Invoke(this, mMeasurement);
            UpdateProjection();
        }

        //###########################################################
        // Measuring

        public void PrepareMotionMeasure()
        {
            // Every per-run flag and counter is reset before the new handler starts, so nothing
            // carries over from an earlier run.
            NumErrors = 0;
            FlagMeasuring = true;
            FlagSuspended = false;
            FlagShowFinishButton = false;
            flagSensorDataReceived = false;
            noDataCount = 25;
            _stationary = false;
            _flagLongMovement = false;
            _redRequestedForStationary = false;
            WaitingForMovement = false;
            _barStep = 0;
            TimerBarClipLevel = 0;
            SelectedPoint = -1;
            SelectedLine = -1;
            mMeasurement = new Measurement(0, true, GlobalItems.BravodexMode);
            mBravodexProj.ClearData();
            // With BLE the first text depends on the connection; define20 replaces it once data
            // arrives.
            SetInstructionText(GlobalItems.S.FlagUseBLE ? Resource.String.instruction_isconnected_message : Resource.String.define20);

            // StopMotionMeasure has to run before a second PrepareMotionMeasure: this line
            // replaces _sh, and the lines below replace the timers, without stopping or detaching
            // the old ones.
            _sh = new SensorHandler(Application.Context);
            _sh.BravodexUpdate += _sh_BravodexUpdate;
            _sh.BatteryVoltageUpdate += _sh_BatteryVoltageUpdate;
            _sh.ModuleValid += _sh_ModuleValid;
            GlobalItems.SH = _sh;
            // The handlers are attached before Start so events raised from the start on reach
            // them.
            _sh.Start(GlobalItems.BravodexMode);

            // Every 14 s, for as long as _sh exists, the handler is asked for a keep-alive.
            _keepAliveTimer = new System.Timers.Timer(14000);
            _keepAliveTimer.AutoReset = true;
            _keepAliveTimer.Elapsed += _keepAliveTimer_Elapsed;
            _keepAliveTimer.Start();

            // Ticks run every 50 ms in both cases. With BLE the too-long warning comes at 120
            // ticks (6 s), the second LED step at 160 (8 s) and the bar fills at 10000 / 50 = 200
            // ticks (10 s); without BLE these are 60 ticks (3 s), 80 (4 s) and 100 (5 s).
            if (GlobalItems.S.FlagUseBLE)
            {
                mTicksYellow = 120;
                mTicksRed = 160;
                mTickMultiplier = 50;
            }
            else
            {
                mTicksYellow = 60;
                mTicksRed = 80;
                mTickMultiplier = 100;
            }

            // AutoReset is left at its default of true, so this ticks every 200 ms until data
            // arrives or the run stops.
            _flashTimer = new System.Timers.Timer();
            _flashTimer.Interval = 200;
            _flashTimer.Elapsed += _flashTimer_Elapsed;
            _flashTimer.Start();
            UpdateInstructionTimerBar?.Invoke(this, EventArgs.Empty);
        }

        public void StopMotionMeasure()
        {
            // Clearing FlagMeasuring first makes sensor events that arrive during the shutdown
            // return early in _sh_BravodexUpdate.
            FlagMeasuring = false;
            FlagSuspended = false;
            FlagShowFinishButton = false;
            GlobalItems.SFX.StopTimerSFX();
            StopKeepAlive();
            StopTimer(ref _flashTimer, _flashTimer_Elapsed);
            StopTimer(ref _ticker, _ticker_Elapsed);
            if (_sh != null)
            {
                // The handler is stopped and detached before its data is saved and its engine
                // disposed; nulling _sh afterwards turns the keep-alive and every _sh?. call into
                // no-ops.
                _sh.Stop();
                _sh.BravodexUpdate -= _sh_BravodexUpdate;
                _sh.BatteryVoltageUpdate -= _sh_BatteryVoltageUpdate;
                _sh.ModuleValid -= _sh_ModuleValid;
                _sh.SaveDebugDataAndDisposeEngine(UtilityClass.MeasureDataFileName, _context);
                _sh = null;
            }
            _barStep = 0;
            TimerBarClipLevel = 0;
            UpdateInstructionTimerBar?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The user finished: the module stops, the measurement completes (auto tools) and is kept and counted.
        /// </summary>
        public void FinishMeasurement()
        {
            if (_sh != null)
            {
                // The handler is asked to finish before StopMotionMeasure disposes it.
                _sh.Finish();
            }
            StopMotionMeasure();
            // A local copy keeps working on this measurement even if the field is replaced during
            // the steps below.
            Measurement m = mMeasurement;
            if (m != null && m.ResultMk3 != null)
            {
                try
                {
                    // Completing runs before the manual-finish flag and the warning update, so the
                    // warnings reflect the completed measurement.
                    m.MeasurementCompleted(true);
                    m.FlagManualFinish = true;
                    m.UpdateWarningsMk3(false);
                    // A measurement counts as good when its status is OK or it only has tips; only
                    // good non-angular ones add to the distance total.
                    if (m.Status == MeasurementStatus.OK || m.FlagOnlyTips)
                    {
                        if (GlobalItems.FlagTutorialMode)
                            GlobalItems.S.TutorialsCompleted.MarkMode(GlobalItems.BravodexMode);
                        GlobalItems.S.NumMeasurementsGood += 1;
                        if (!m.IsAngular())
                            GlobalItems.S.DistanceMeasuredAvgGood += m.Distance;
                    }
                    else
                    {
                        GlobalItems.S.NumMeasurementsPoor += 1;
                    }
                    GlobalItems.DateTimeOfLastMeasurement = DateTime.Now;
                    // Keeps at most five recent measurements, newest first: with exactly five, the
                    // one at index 4 is dropped before the new one goes in at 0.
                    if (GlobalItems.Measurements.Count == 5)
                        GlobalItems.Measurements.RemoveAt(4);
                    GlobalItems.Measurements.Insert(0, m);
                    GlobalItems.S.NumSingleMeasurements += 1;
                    BravodexAnalytics.TrackMeasurement(m);
                    GlobalItems.FlagFlashResult = true;
                    GlobalItems.FlagShowCritique = (!m.IsGood()) && GlobalItems.S.FlagMeasuringTips;
                    GlobalItems.S.MeasurementDataForDebug.Add(m.GetMDFD());
                    // Saves the counters and debug data changed above.
                    GlobalItems.S.Save();
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("ViewModelDrawMeasurement", "FinishMeasurement", ex);
                }
            }
            // These are raised even when there was no result to record.
            MeasurementComplete?.Invoke(this, EventArgs.Empty);
            UpdateResult?.Invoke(this, mMeasurement);
            UpdateProjection();
        }

        public void StopKeepAlive()
        {
            StopTimer(ref _keepAliveTimer, _keepAliveTimer_Elapsed);
        }

        /// <summary>
        /// Null-safe, so stopping a timer twice does nothing; the ref lets it set the caller's
        /// field to null, which the null checks elsewhere rely on.
        /// </summary>
        private static void StopTimer(ref System.Timers.Timer timer, ElapsedEventHandler handler)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= handler;
                timer.Dispose();
                timer = null;
            }
        }

        private void _keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Reads _sh once for the check and again for the call, on a timer thread.
            if (_sh != null)
                _sh.RequestKeepAlive();
        }

        private void _flashTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Once data has arrived the timer stops itself, so the no-data warning never fires
            // after the first result.
            if (flagSensorDataReceived)
            {
                StopTimer(ref _flashTimer, _flashTimer_Elapsed);
                return;
            }
            noDataCount--;
            if (noDataCount <= 0)
            {
                // Reloads the countdown so the warning and the BLE requests repeat every 30 ticks
                // while no data comes in.
                noDataCount = 30;
                NoDataWarning?.Invoke(this, true);
                try
                {
                    // The battery and measuring requests go out only when the BLE object exists
                    // and Bluetooth is on.
                    if (GlobalItems.mBLE != null && GlobalItems.mBLE.IsBluetoothEnabled() == true)
                    {
                        GlobalItems.mBLE.RequestBatteryVoltage();
                        GlobalItems.mBLE.RequestMeasuring();
                    }
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("ViewModelDrawMeasurement", "_flashTimer_Elapsed", ex);
                }
            }
        }

        private void _ticker_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // _barStep counts while stationary as well, so time spent still is included when
                // movement resumes and the checks below run.
                _barStep += 1;
                if (_stationary)
                {
                    // The LED request is sent once per stationary spell and never while waiting
                    // for the next leg to start.
                    if (!WaitingForMovement && !_redRequestedForStationary)
                    {
                        _sh?.RequestLED(0, false);
                        _redRequestedForStationary = true;
                    }
                    GlobalItems.SFX.StopTimerSFX();
                    SetInstructionText(Resource.String.instruction_movement_message);
                }
                else
                {
                    _redRequestedForStationary = false;
                    // Example without BLE: tick 40 gives 40 * 100 = 4000; from tick 100 on the bar
                    // stays at 10000.
                    int level = _barStep * mTickMultiplier;
                    TimerBarClipLevel = (level <= 10000) ? level : 10000;
                    // Fires at exactly mTicksYellow, or on a later tick if that tick was spent
                    // stationary: e.g. still at tick 120 and moving again by tick 126, the warning
                    // comes at 126. The LED code is 0 once _barStep reaches mTicksRed, otherwise
                    // 2.
                    if (_barStep == mTicksYellow || (!_flagLongMovement && _barStep > mTicksYellow))
                    {
                        GlobalItems.SFX.PlayTimerRed();
                        SetInstructionText(Resource.String.instruction_toolong_message);
                        _flagLongMovement = true;
                        _sh?.RequestLED(_barStep >= mTicksRed ? 0 : 2, true);
                    }
                    else if (_barStep == mTicksRed)
                    {
                        _sh?.RequestLED(0, true);
                    }
                }
                UpdateInstructionTimerBar?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception et)
            {
                BravodexAnalytics.HandleException("ViewModelDrawMeasurement", "_ticker_Elapsed", et);
            }
        }

        private void StartTicker()
        {
            // Any running ticker is stopped first, so there is never more than one; the bar level
            // is left as it is until the first tick.
            StopTimer(ref _ticker, _ticker_Elapsed);
            _barStep = 0;
            _ticker = new System.Timers.Timer();
            _ticker.AutoReset = true;
            _ticker.Interval = 50;
            _ticker.Elapsed += _ticker_Elapsed;
            _ticker.Start();
        }

        private void ResetTicker()
        {
            // Unlike StartTicker, this also empties the bar and stops the timer sound.
            StopTimer(ref _ticker, _ticker_Elapsed);
            _barStep = 0;
            TimerBarClipLevel = 0;
            GlobalItems.SFX.StopTimerSFX();
        }

        private void _sh_ModuleValid(object sender, bool e)
        {
            if (!e)
            {
                // The return target is set before the stop and the events, so the screen that
                // handles ModuleInvalid can read it.
                GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.DrawMeasurement;
                StopMotionMeasure();
                ModuleInvalid?.Invoke(this, EventArgs.Empty);
                UpdateUI?.Invoke(this, new UpdateUIEventArgs { NeedFullUISetup = true });
            }
        }

        private void _sh_BatteryVoltageUpdate(object sender, double e)
        {
            // Raised on each update at or below the threshold, not just the first.
            if (e <= GlobalItems.BatteryVoltageThreshold)
            {
                ModuleBatteryWarn?.Invoke(this, (float)e);
            }
        }

        private void _sh_BravodexUpdate(object sender, BravodexEventArgs e)
        {
            bool flagUI = false;
            // The first result is noted before the FlagMeasuring check, so the flash timer stops
            // even if the run has already ended.
            if (e.Result != null && !flagSensorDataReceived)
            {
                flagSensorDataReceived = true;
                SetInstructionText(Resource.String.define20);
                flagUI = true;
            }
            if (!FlagMeasuring)
                return;

            // Changes in the pause state are copied and cause a UI update.
            if (e.Paused != FlagSuspended)
            {
                FlagSuspended = e.Paused;
                flagUI = true;
            }
            // Stationary changes are tracked only while the status is Bravodex2Point.
            if (e.Status == StatusFlag.Bravodex2Point)
            {
                if (e.Stationary && !_stationary)
                {
                    _stationary = true;
                    SetInstructionText(Resource.String.instruction_movement_message);
                }
                else if (_stationary && !e.Stationary)
                {
                    _stationary = false;
                    GlobalItems.SFX.PlayTimerGreen();
                    // On moving again, a leg already at or past mTicksYellow goes straight to the
                    // too-long state; otherwise the measuring prompt returns with LED code 1.
                    if (_barStep >= mTicksYellow)
                    {
                        GlobalItems.SFX.PlayTimerRed();
                        SetInstructionText(Resource.String.instruction_toolong_message);
                        _sh?.RequestLED(_barStep > mTicksRed ? 0 : 2, true);
                    }
                    else
                    {
                        SetInstructionText(Resource.String.instruction_measuring_message);
                        _sh?.RequestLED(1, true);
                    }
                }
            }
            if (e.StatusHasChanged)
            {
                // An error ends the run: the last result is taken in, the measurement is finished
                // and recorded, and the screen is told.
                if (e.Status == StatusFlag.Error)
                {
                    GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                    if (e.Result != null)
                        Mk3ResultUpdate(e.Result);
                    // Read before FinishMeasurement, whose StopMotionMeasure sets _sh to null.
                    double voltage = _sh == null ? 0 : _sh.BatteryVoltage;
                    FinishMeasurement();
                    // The Bluetooth warning is set only with BLE and a known voltage greater than
                    // 0 and at or below the threshold.
                    Error?.Invoke(this, new MeasurementErrorEventArgs
                    {
                        FlagWarnBluetooth5 = GlobalItems.S.FlagUseBLE && voltage > 0 && voltage <= GlobalItems.BatteryVoltageThreshold
                    });
                    UpdateUI?.Invoke(this, new UpdateUIEventArgs { NeedFullUISetup = true });
                    // Returns before the switch, as StopMotionMeasure has already updated the
                    // timer bar.
                    return;
                }
                if (e.Result != null)
                {
                    Mk3ResultUpdate(e.Result);
                }
                // Statuses not listed here change nothing beyond the result update above.
                switch (e.Status)
                {
                    case StatusFlag.ReadyToMeasure:
                        _sh?.RequestLED(0, false);
                        break;
                    case StatusFlag.WaitingFor2ndReading:
                        SetInstructionText(Resource.String.instruction_steady_message);
                        GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxMovePrompt);
                        // A reading is being taken, so the leg's timer and its too-long flag start
                        // over.
                        ResetTicker();
                        _flagLongMovement = false;
                        WaitingForMovement = true;
                        _sh?.RequestLED(1, false);
                        break;
                    case StatusFlag.WaitingForTagData:
                        // a point is recorded: the leg's timer stops and the measurement may be finished
                        SetInstructionText(Resource.String.instruction_steady_message);
                        ResetTicker();
                        _flagLongMovement = false;
                        _stationary = false;
                        WaitingForMovement = true;
                        FlagShowFinishButton = true;
                        _sh?.RequestLED(1, false);
                        // If the measurement has more errors than at the last recorded point, the
                        // warning note plays instead of the move prompt.
                        if (mMeasurement != null && NumErrors < mMeasurement.NumErrors)
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxWarningNote);
                        else
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxMovePrompt);
                        NumErrors = mMeasurement == null ? 0 : mMeasurement.NumErrors;
                        flagUI = true;
                        break;
                    case StatusFlag.Bravodex2Point:
                    case StatusFlag.BravodexMultiPoint:
                        SetInstructionText(Resource.String.instruction_measuring_message);
                        // Each new leg restarts the ticker from 0.
                        StartTicker();
                        GlobalItems.SFX.PlayTimerGreen();
                        WaitingForMovement = false;
                        _sh?.RequestLED(1, true);
                        break;
                    case StatusFlag.CalculatingResults:
                    case StatusFlag.ResultsCalculated:
                        // The finish text is shown in upper case and the finish button is enabled.
                        ResetTicker();
                        SetInstructionText(Resource.String.instruction_finish_message, true);
                        FlagShowFinishButton = true;
                        _sh?.RequestLED(0, false);
                        flagUI = true;
                        break;
                }
                // Raised after every status change, so the bar and instruction follow the new
                // state.
                UpdateInstructionTimerBar?.Invoke(this, EventArgs.Empty);
            }
            // A full UI update is raised only for first data, pause changes, a recorded point or
            // results; the status change itself needs only the timer bar.
            if (flagUI)
            {
                UpdateUI?.Invoke(this, new UpdateUIEventArgs { NeedFullUISetup = false });
            }
        }
    }
}
