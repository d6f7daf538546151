/*
 * Buffers gyroscope samples as a time-ordered list of poses, classifies them as stationary,
 * near-stationary or moving, and builds orientation tracks once stationary windows (stances)
 * supply bias estimates and reference attitudes. ProcessGyroSample feeds readings through
 * AppendSample and fills short timing gaps by interpolation. ClassifySamples runs the per-axis
 * filters over the buffer, lagging the newest sample by the filter order.
 * ComputeInitialOrientation must record a stance before OnPauseStarted or OnPauseCompleted run,
 * since both read the last recorded stance. Each stance call stores the window's mean rate as a
 * bias and marks sample validity, and OnPauseCompleted also spreads the bias change and attitude
 * error over the gap since the previous stance; the lookups by time read these tracks back. Reset
 * clears everything, while Restart keeps the samples but resets and reclassifies them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BravaFen
{


    /// <summary>
    /// Holds all state for one gyro stream. Indices into _Detailed are the coordinates that stances
    /// and lookups use, and samples are only appended between resets, never removed.
    /// </summary>
    internal class GyroProcessor
    {
        /// <summary>
        /// Buffered samples in timestamp order. AppendSample is the only place that adds to it, and
        /// stances store indices into it: Count is the window start and Stage is the window end.
        /// </summary>
        private List<Pose> _Detailed;

        private BravodexEngine _BravodexEngine;

        /// <summary>
        /// Nominal sample rate; _SampleDT is its inverse, so 100 Hz gives 0.01 s.
        /// </summary>
        private double _SampleFreq;

        private double _SampleDT;

        /// <summary>
        /// Acceptance band around the nominal period from gyroDtTolerance. For example, a period of
        /// 0.01 with a tolerance of 0.1 gives 0.011 and 0.009. ProcessGyroSample reads only _MaxDT.
        /// </summary>
        private double _MaxDT;
        private double _MinDT;

        /// <summary>
        /// Stationarity thresholds in radians. A value below _LowerGyroBoundary counts as
        /// stationary, a value below _irregularGyroBoundary counts as near-stationary, and anything
        /// else counts as moving.
        /// </summary>
        private double _LowerGyroBoundary;

        private double _irregularGyroBoundary;

        /// <summary>
        /// The middle threshold passed to CheckRotationRate, converted to radians.
        /// </summary>
        private double _LowerGyroBoundaryStatDet;

        // indicates if the stance attitude correction is paused
        private bool _DetectionPaused;

        // indicates that the samples are being processed again after a restart
        private bool _Reprocessing;

        /// <summary>
        /// The most severe pending rotation-rate warning. It is replaced only by a higher level and
        /// is cleared by GetPendingWarning or by a stance call.
        /// </summary>
        private BravodexWarning _LastGyroRateWarning = null;

        /// <summary>
        /// Top threshold for CheckRotationRate, taken from the device's maximum rate.
        /// </summary>
        double _RotateGyroMaxWarningThreshold;

        /// <summary>
        /// Lowest CheckRotationRate threshold; exceeding it yields a level-4 warning.
        /// </summary>
        double _RotateGyroMinWarningThreshold;
        /// <summary>
        /// Peak absolute integrated z drift over the last bias ramp in OnPauseCompleted, in
        /// radians; _gyroDrift is the running integral.
        /// </summary>
        double _maxgyro;
        double _gyroDrift;

        /// <summary>
        /// One filter per axis. _Filters[0].Order is used as the delay for all three axes.
        /// </summary>
        private FilterBase[] _Filters;

        // processed stances
        private List<TrackSample> _Stances;

        /// <summary>
        /// True until ComputeInitialOrientation records the first stance. While it is true,
        /// AppendSample neither subtracts a bias nor integrates rotation.
        /// </summary>
        private bool _noCorrectionYet;

        /// <summary>
        /// The shorter of MinDurationPL and MinDurationFL, in samples; it is set only when the
        /// filter is disabled.
        /// </summary>
        private int _NoCorrectionsMinimum;

        /// <summary>
        /// Index of the next sample to feed to the filters. The sample being classified lags it by
        /// the filter order.
        /// </summary>
        private int _CurelementProcessingMax;

        /// <summary>
        /// Length of the stationarity averaging window in samples. It is zero when the filter is
        /// enabled, which selects the per-sample test in ClassifySamples.
        /// </summary>
        private int _StatDetMeanSamples;

        /// <summary>
        /// Start index of the last stance handled by OnPauseCompleted or chosen by RevertToSegment.
        /// While detection is paused, its attitudes are copied across new samples.
        /// </summary>
        private int _CurStationNear;

        /// <summary>
        /// Cache for GetAngularRateAt, so that sequential queries step one sample instead of
        /// searching.
        /// </summary>
        private int _LastLookupIndex;

        /// <summary>
        /// Third argument to every RotationMath.IntegrateRotation call; it is set back to ones by
        /// Reset and Restart.
        /// </summary>
        private double[] _gNavInit;

        /// <summary>
        /// The options give thresholds in degrees, and they are converted to radians here. Reset
        /// must run last because it uses _SampleFreq and both lists.
        /// </summary>
        public GyroProcessor(BravodexEngine BravodexEngine)
        {

            this._BravodexEngine = BravodexEngine;
            _SampleFreq = _BravodexEngine.options.DevModel.SampleFreq_Gyro;

       
            _LowerGyroBoundary = _BravodexEngine.options.DevModel.gyroStaticThresh * Math.PI / 180;
            _irregularGyroBoundary = _BravodexEngine.options.DevModel.gyroNearStaticThresh * Math.PI / 180;
            _RotateGyroMaxWarningThreshold = _BravodexEngine.options.DevModel.MaxGyroDPS* Math.PI / 180;
            _RotateGyroMinWarningThreshold = _BravodexEngine.options.RotateTooFastLowThreshold * Math.PI / 180;

            _LowerGyroBoundaryStatDet = _BravodexEngine.options.RotateTooFastHighThreshold * Math.PI / 180;

            _Detailed = new List<Pose>();

            _Stances = new List<TrackSample>();
      
            Reset();
        }

        public void Reset()
        {
            // Both lists are created by the constructor before its Reset call, so TrimExcess
            // always has a list to act on.
            if (_Detailed != null)
                _Detailed.Clear();

            _Detailed.TrimExcess();

            if (_Stances != null)
                _Stances.Clear();

            _Stances.TrimExcess();
            // Derives the nominal period and tolerance band; InitFilters below depends on
            // _SampleDT for its window lengths.
            _SampleDT = 1.0 / _SampleFreq;
            _MinDT = _SampleDT* (1-_BravodexEngine.options.DevModel.gyroDtTolerance);
            _MaxDT = _SampleDT* (1 + _BravodexEngine.options.DevModel.gyroDtTolerance);

            _DetectionPaused = false;
            _Reprocessing = false;
            _LastGyroRateWarning = null;

            _noCorrectionYet = true;
            _CurStationNear = 0;
            _LastLookupIndex = 0;

            _gNavInit = new double[3] { 1.0, 1.0, 1.0 };

            InitFilters();
        }

        public double GetFilterLength()
        {
            // The filter order, which is the number of samples between feeding a reading and
            // ClassifySamples storing its output.
            return _Filters[0].Order;
        }

        public int GetSampleCount()
        {
            return _Detailed.Count();
        }

        public void WriteSamples(ref StringBuilder sb)
        {
            foreach (Pose db in _Detailed)
            {
                db.Serialize(ref sb);
            }
        }


        /// <summary>
        /// _maxgyro is held in radians, so this converts it to degrees; for example, 0.5236 becomes
        /// about 30.
        /// </summary>
        public double GetMaxBodyZRotation()
        {
            return _maxgyro * 180 / Math.PI;

        }


        /// <summary>
        /// With pop false the caller only peeks. With pop true the slot is cleared, so any level
        /// can set the next warning.
        /// </summary>
        public BravodexWarning GetPendingWarning(bool pop=true)
        {
            var tempwarnings = _LastGyroRateWarning;
            if(pop)
                _LastGyroRateWarning = null;
            return tempwarnings;
        }

        public void StartIgnoring()
        {
            // While this is set, OnPauseCompleted skips bias and attitude correction and holds the
            // attitude of _CurStationNear instead.
            _DetectionPaused = true;
        }

        public void StopIgnoring()
        {
            _DetectionPaused = false;
           
        }

        /// <summary>
        /// Re-enables every stance whose SequenceId is later than the given one. It then moves
        /// _CurStationNear to the start index of the stance with the given id, or to 0 if none is
        /// recorded.
        /// </summary>
        public void RevertToSegment(TrackSample stance)
        {
            foreach (TrackSample later in _Stances.FindAll(s => s.SequenceId > stance.SequenceId))
            {
                // Find returns the first stance with that id, which is `later` itself unless ids
                // repeat.
                TrackSample match = _Stances.Find(s => s.SequenceId == later.SequenceId);
                if (match != null)
                    match.IsEnabled = true;
            }

            TrackSample found = _Stances.Find(s => s.SequenceId == stance.SequenceId);
            if (found != null)
                _CurStationNear = found.Count;
            else
                _CurStationNear = 0;
        }

        /// <summary>
        /// Returns false only when the accelerometer processor is inactive and the gap to the last
        /// stored sample is at least 4*_MaxDT or exactly _MaxDT; in that case the reading is not
        /// stored.
        /// </summary>
        public bool ProcessGyroSample(double[] dpsgyro, double time, double magGyroTol=0)
        {
            // Runs before the sample is built. CheckRotationRate replaces NaN or infinite axis
            // values in dpsgyro with 0 in place, so the stored pose receives the zeroed values.
            CheckRotationRate(dpsgyro, _RotateGyroMaxWarningThreshold, _LowerGyroBoundaryStatDet, _RotateGyroMinWarningThreshold, time);

            var newelement = new Pose();
            // With UseGyroCal the device calibration data is applied. _Reprocessing tells Update
            // whether this is a pass after Restart.
            if (_BravodexEngine.options.DevModel.UseGyroCal)
                newelement.Update(dpsgyro, true, _Reprocessing, _BravodexEngine.options.DevModel.ImuCalData_Gyro);
            else
                newelement.Update(dpsgyro, true, _Reprocessing, null);
            newelement.Timestamp = time;

            if (_Detailed.Count == 0)
            {
                AppendSample(newelement);
                return true;
            }

            var dt = time - _Detailed[_Detailed.Count - 1].Timestamp;
            // Duplicate or backward timestamps are dropped but still reported as accepted.
            if (dt <= 0)
                return true;
            if (dt < _MaxDT)
            {
                AppendSample(newelement);
                return true;
            }
            // For a gap between _MaxDT and 4*_MaxDT, a pose interpolated at the midpoint is
            // appended and the same reading is retried, which halves the gap on each pass. With
            // _MaxDT 0.011, a 0.03 gap inserts a midpoint (gap 0.015), then another (gap 0.0075),
            // and then the reading is appended. The rate check runs again on every retry.
            if (dt > _MaxDT && dt < 4*_MaxDT)
            {
                Pose interpol = Pose.Interpolate(_Detailed[_Detailed.Count - 1], newelement, (time + _Detailed[_Detailed.Count - 1].Timestamp) / 2);
                AppendSample(interpol);
                return ProcessGyroSample(dpsgyro, time, magGyroTol);
            }

            // Larger gaps are stored without interpolation only when the accelerometer side
            // reports active.
            if (_BravodexEngine.accelProcessor.IsActive())
            {
                AppendSample(newelement);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Once a stance exists, each stored pose gets bias subtraction and integrates its attitude
        /// from the previous pose. The order of appends therefore matters.
        /// </summary>
        internal void AppendSample(Pose newelement)
        {
            try
            {
                // Subtracts the mean rate of the most recent stance.
                if (!_noCorrectionYet)
                    newelement.Offset(_Stances.Last().Vector);

                if (_Detailed.Count > 0)
                {
                    // The real gap becomes the integration step; the first sample uses the nominal
                    // period.
                    newelement.Duration = newelement.Timestamp - _Detailed[_Detailed.Count - 1].Timestamp;
                }
                else
                {
                    newelement.Duration = _SampleDT;
                }


                // In default mode, live integration is skipped.
                if (!_noCorrectionYet && !_BravodexEngine.isDefaultMode)
                {
                    newelement.Rotation = RotationMath.IntegrateRotation(newelement.Position, newelement.Duration, _Detailed[_Detailed.Count - 1].Rotation, _gNavInit);
                    newelement.Variance = RotationMath.QuaternionToEuler(newelement.Rotation);
                }
              
                int startind =_Detailed.Count;

                _Detailed.Add(newelement);

                // New samples inherit validity from their predecessor, so samples after a stance
                // window start out valid.
                if(startind > 0)
                {
                    _Detailed[startind].IsValid = _Detailed[startind - 1].IsValid;

                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped in a generic error, with the original kept as
                // the inner exception.
                throw new Exception(ErrorStream.GetError(ErrorStream.ErrorCodes.Common_Unknown), ex);
            }
        }

        /// <summary>
        /// Returns the timestamp of the newest sample classified in this call. It returns -1 when
        /// nothing new was classified or when fewer than Order + _StatDetMeanSamples samples exist.
        /// Work resumes from _CurelementProcessingMax, so each reading goes through the filters
        /// once.
        /// </summary>
        public double ClassifySamples()
        {
            if (_Detailed.Count < _Filters[0].Order + _StatDetMeanSamples)
                return -1.0;

            int lastIndex = -1;
            while (_CurelementProcessingMax < _Detailed.Count)
            {
                // The filter output for the newest reading is stored on the sample Order positions
                // back, which offsets the filter delay. The first Order readings only prime the
                // filters.
                int cur = _CurelementProcessingMax - _Filters[0].Order;
                if (cur < 0)
                {
                    _CurelementProcessingMax++;
                    continue;
                }

                // Scaled is an array, so writing its elements updates the pose in place.
                double[] scaled = _Detailed[cur].Scaled;
                for (int axis = 0; axis < 3; axis++)
                    scaled[axis] = _Filters[axis].Apply(_Detailed[_CurelementProcessingMax].RawReading[axis]);

                // Window mode takes the mean of Scaled over the last _StatDetMeanSamples samples
                // ending at cur, and tests each sample's deviation from that mean. The window is
                // shorter near the start: a 50-sample window at cur 20 uses samples 0..20, so
                // count is 21.
                if (_StatDetMeanSamples > 0)
                {
                    int count = _StatDetMeanSamples;
                    int first = cur - _StatDetMeanSamples + 1;
                    if (first < 0)
                    {
                        first = 0;
                        count = cur - first + 1;
                    }

                    // Buffer is summed into, so the mean is correct only if Buffer starts at zero
                    // for cur.
                    for (int i = 0; i < count; i++)
                        for (int axis = 0; axis < 3; axis++)
                            _Detailed[cur].Buffer[axis] += _Detailed[first + i].Scaled[axis];

                    for (int axis = 0; axis < 3; axis++)
                        _Detailed[cur].Buffer[axis] /= count;

                    int moving = 0;
                    int stationary = 0;
                    int nearStationary = 0;
                    for (int i = 0; i < count; i++)
                    {
                        for (int axis = 0; axis < 3; axis++)
                        {
                            double deviation = Math.Abs(_Detailed[cur].Buffer[axis] - _Detailed[first + i].Scaled[axis]);
                            if (deviation < _LowerGyroBoundary)
                                stationary++;
                            else if (deviation < _irregularGyroBoundary)
                                nearStationary++;
                            else
                                moving++;
                        }
                    }

                    // If any axis of any sample is moving, the window is Moving. If every axis is
                    // stationary, it is Stationary; otherwise it is NearStationary.
                    StationaryEnum state;
                    if (moving > 0)
                        state = StationaryEnum.Moving;
                    else if (nearStationary == 0)
                        state = StationaryEnum.Stationary;
                    else
                        state = StationaryEnum.NearStationary;

                    // Windows overlap, so each sample receives several verdicts;
                    // UpdateStationaryStatus decides how they combine.
                    for (int i = 0; i < count; i++)
                        _Detailed[first + i].UpdateStationaryStatus(state);
                }
                else
                {
                    // Per-sample mode, used when the filter is enabled: each axis magnitude of the
                    // filtered rate is tested directly.
                    int moving = 0;
                    int stationary = 0;
                    int nearStationary = 0;
                    for (int axis = 0; axis < 3; axis++)
                    {
                        if (Math.Abs(_Detailed[cur].Scaled[axis]) < _LowerGyroBoundary)
                            stationary++;
                        else if (Math.Abs(_Detailed[cur].Scaled[axis]) < _irregularGyroBoundary)
                            nearStationary++;
                        else
                            moving++;
                    }

                    StationaryEnum state;
                    if (moving > 0)
                        state = StationaryEnum.Moving;
                    else if (nearStationary == 0)
                        state = StationaryEnum.Stationary;
                    else
                        state = StationaryEnum.NearStationary;

                    _Detailed[cur].UpdateStationaryStatus(state);
                    // Stationary samples are marked invalid here, and only in this mode.
                    if (_Detailed[cur].StationaryStatus == StationaryEnum.Stationary)
                        _Detailed[cur].IsValid = false;
                }

                lastIndex = cur;
                _CurelementProcessingMax++;
            }

            if (lastIndex >= 0)
                return _Detailed[lastIndex].Timestamp;
            return -1.0;
        }

        /// <summary>
        /// Called by Reset and Restart. It also zeroes _CurelementProcessingMax, so classification
        /// restarts at the first sample.
        /// </summary>
        private void InitFilters()
        {
            _Filters = FilterBase.CreateFilters(_BravodexEngine.options, _SampleFreq, 3);

            if (_Filters[0].IsEnabled)
            {
                _StatDetMeanSamples = 0;
            }
            else
            {
                // For example, MinDurationPL 0.3 with a 0.01 period gives 30 samples. The
                // averaging window truncates instead of rounding.
                int minPL = (int)Math.Round(_BravodexEngine.options.MinDurationPL / _SampleDT);
                int minFL = (int)Math.Round(_BravodexEngine.options.MinDurationFL / _SampleDT);
                _NoCorrectionsMinimum = Math.Min(minFL, minPL);
                _StatDetMeanSamples = (int)(_BravodexEngine.options.StatDetMeanDuration / _SampleDT);
            }

            _CurelementProcessingMax = 0;
        }

        /// <summary>
        /// Records the first stance over the samples from the first one after stance.Minimum to the
        /// last one at or before stance.Maximum, with GetMeanRate as its bias. It then enables bias
        /// subtraction for future appends.
        /// </summary>
        public double[] ComputeInitialOrientation(TrackSample stance)
        {
            int start = FindSampleIndex(stance.Minimum) + 1;
            int end = FindSampleIndex(stance.Maximum);

            TrackSample newStance = new TrackSample();
            newStance.Count = start;
            newStance.Stage = end;
            newStance.Minimum = _Detailed[start].Timestamp;
            newStance.Maximum = _Detailed[end].Timestamp;
            newStance.Vector = GetMeanRate(start, end);
            newStance.IsValid = true;
            newStance.SequenceId = stance.SequenceId;
            _Stances.Add(newStance);
            _noCorrectionYet = false;

            // A pending warning is dropped and re-evaluated from the stance end onward using each
            // sample's Bias. Warnings raised only by earlier samples are therefore discarded.
            if (_LastGyroRateWarning != null)
            {
                _LastGyroRateWarning = null;
                for (int i = end; i < _Detailed.Count; i++)
                    CheckRotationRate(_Detailed[i].Bias, _RotateGyroMaxWarningThreshold, _LowerGyroBoundaryStatDet, _RotateGyroMinWarningThreshold, _Detailed[i].Timestamp);
            }

            // Window samples become invalid and every later sample becomes valid.
            SetValidity(newStance.Count, newStance.Stage, false);
            SetValidity(newStance.Stage + 1, _Detailed.Count - 1, true);

            // Position becomes the bias-free rate for the window and for all later samples.
            for (int i = start; i < _Detailed.Count; i++)
                for (int axis = 0; axis < 3; axis++)
                    _Detailed[i].Position[axis] = _Detailed[i].RawReading[axis] - newStance.Vector[axis];

            // The reference attitude comes from the stance offsets with heading 0, and it is
            // written to all four quaternion tracks across the window.
            double[] orientation = RotationMath.OrientationFromAxis(stance.Offsets, 0.0, 1);
            double[] euler = RotationMath.QuaternionToEuler(orientation);

            for (int i = start; i <= end; i++)
            {
                for (int q = 0; q < 4; q++)
                {
                    _Detailed[i].RotationJerk[q] = orientation[q];
                    _Detailed[i].Rotation[q] = orientation[q];
                    _Detailed[i].RotationVelocity[q] = orientation[q];
                    _Detailed[i].RotationAcceleration[q] = orientation[q];
                }
                _Detailed[i].Gain = euler;
            }

            // Re-integrates forward from the sample after the window, so already buffered samples
            // follow the new bias and attitude.
            for (int i = end + 1; i < _Detailed.Count; i++)
            {
                Pose sample = _Detailed[i];
                sample.Rotation = RotationMath.IntegrateRotation(sample.Position, sample.Duration, _Detailed[i - 1].Rotation, _gNavInit);
                sample.Variance = RotationMath.QuaternionToEuler(sample.Rotation);
            }

            return orientation;
        }

        /// <summary>
        /// Works like ComputeInitialOrientation but needs an earlier stance, because
        /// _Stances.Last() throws on an empty list. It also carries heading and quaternion sign
        /// over from that stance.
        /// </summary>
        public double[] OnPauseStarted(TrackSample stance)
        {
            int start = FindSampleIndex(stance.Minimum) + 1;
            int end = FindSampleIndex(stance.Maximum);

            TrackSample newStance = new TrackSample();
            newStance.Count = start;
            newStance.Stage = end;
            newStance.Minimum = _Detailed[start].Timestamp;
            newStance.Maximum = _Detailed[end].Timestamp;
            newStance.Vector = GetMeanRate(start, end);
            newStance.IsValid = true;
            newStance.SequenceId = stance.SequenceId;
            // Captured before Add so that it refers to the preceding stance.
            TrackSample previous = _Stances.Last();
            _Stances.Add(newStance);

            if (_LastGyroRateWarning != null)
            {
                _LastGyroRateWarning = null;
                for (int i = end; i < _Detailed.Count; i++)
                    CheckRotationRate(_Detailed[i].Bias, _RotateGyroMaxWarningThreshold, _LowerGyroBoundaryStatDet, _RotateGyroMinWarningThreshold, _Detailed[i].Timestamp);
            }

            SetValidity(newStance.Count, newStance.Stage, false);
            SetValidity(newStance.Stage + 1, _Detailed.Count - 1, true);

            for (int i = start; i < _Detailed.Count; i++)
                for (int axis = 0; axis < 3; axis++)
                    _Detailed[i].Position[axis] = _Detailed[i].RawReading[axis] - newStance.Vector[axis];

            double heading = 0.0;
            // If any stance is locked but not enabled, the heading is taken from the first
            // Innovation component at the previous stance's start sample; otherwise it is 0.
            if (_Stances.FindLast(s => s.IsLocked && !s.IsEnabled) != null)
                heading = _Detailed[previous.Count].Innovation[0];

            double[] orientation = RotationMath.OrientationFromAxis(stance.Offsets, heading, 1);
            double[] euler = RotationMath.QuaternionToEuler(orientation);

            // q and -q are the same rotation. Flipping when the two are nearly opposite keeps the
            // sign continuous with the previous stance's reference.
            if (RotationMath.Dot(orientation, _Detailed[previous.Count].RotationJerk) < -0.99)
            {
                orientation[0] = -orientation[0];
                orientation[1] = -orientation[1];
                orientation[2] = -orientation[2];
                orientation[3] = -orientation[3];
            }

            for (int i = start; i <= end; i++)
            {
                for (int q = 0; q < 4; q++)
                {
                    _Detailed[i].RotationJerk[q] = orientation[q];
                    _Detailed[i].Rotation[q] = orientation[q];
                    _Detailed[i].RotationVelocity[q] = orientation[q];
                    _Detailed[i].RotationAcceleration[q] = orientation[q];
                }
                // Gain, Variance, Noise and Innovation of every window sample share one array
                // instance.
                _Detailed[i].Gain = euler;
                _Detailed[i].Variance = euler;
                _Detailed[i].Noise = euler;
                _Detailed[i].Innovation = euler;
            }

            for (int i = end + 1; i < _Detailed.Count; i++)
            {
                Pose sample = _Detailed[i];
                sample.Rotation = RotationMath.IntegrateRotation(sample.Position, sample.Duration, _Detailed[i - 1].Rotation, _gNavInit);
                sample.Variance = RotationMath.QuaternionToEuler(sample.Rotation);
            }

            return orientation;
        }

        /// <summary>
        /// Marks samples from the first one after `from` to the last one at or before `to` invalid
        /// and all later samples valid, without recording a stance.
        /// </summary>
        public void SetCalibrationWindow(double from, double to)
        {
            int start = FindSampleIndex(from) + 1;
            int end = FindSampleIndex(to);
            SetValidity(start, end, false);
            SetValidity(end + 1, _Detailed.Count - 1, true);
        }

        /// <summary>
        /// Records the stance as locked. Unless detection is paused, it then redistributes the bias
        /// change and attitude error over the samples between the previous stance end
        /// (previous.Stage) and this window's start (newStance.Count). FindSampleIndexLower makes
        /// the window start at the first sample at or after stance.Minimum.
        /// </summary>
        internal double[] OnPauseCompleted(TrackSample stance)
        {
            int start = FindSampleIndexLower(stance.Minimum);
            int end = FindSampleIndex(stance.Maximum);

            TrackSample newStance = new TrackSample();
            newStance.Count = start;
            newStance.Stage = end;
            newStance.Minimum = _Detailed[start].Timestamp;
            newStance.Maximum = _Detailed[end].Timestamp;
            newStance.Vector = GetMeanRate(start, end);
            newStance.Offsets = stance.Offsets;
            newStance.Weight = stance.Weight;
            newStance.IsLocked = true;
            newStance.SequenceId = stance.SequenceId;
            TrackSample previous = _Stances.Last();
            _Stances.Add(newStance);

            SetValidity(newStance.Count, newStance.Stage, false);
            SetValidity(newStance.Stage + 1, _Detailed.Count - 1, true);

            // Paused handling is at the end of the method.
            if (!_DetectionPaused)
            {
                // Drift and its peak are recomputed over this gap only.
                _maxgyro = 0.0;
                _gyroDrift = 0.0;

                var mode = _BravodexEngine.options.QHS2Mode;
                if (mode == BravodexEngineOptions.QHS2ModeEnum.Normal || mode == BravodexEngineOptions.QHS2ModeEnum.NormalWithDiff
                    || mode == BravodexEngineOptions.QHS2ModeEnum.SFO || mode == BravodexEngineOptions.QHS2ModeEnum.BiasOnly)
                {
                    newStance.Vector = GetMeanRate(start, end);

                    double[] step = new double[3];
                    double[] correction = new double[3];
                    // Number of gap samples; the bias ramps linearly from previous.Vector to
                    // newStance.Vector across them. For example, z bias 0.010 before and 0.013 now
                    // with span 3 gives step 0.001, so the three gap samples subtract 0.001, 0.002
                    // and 0.003.
                    int span = newStance.Count - previous.Stage;
                    for (int axis = 0; axis < 3; axis++)
                    {
                        step[axis] = (newStance.Vector[axis] - previous.Vector[axis]) / span;
                        correction[axis] = step[axis];
                    }

                    for (int i = previous.Stage + 1; i <= newStance.Count; i++)
                    {
                        for (int axis = 0; axis < 3; axis++)
                        {
                            _Detailed[i].Covariance[axis] = _Detailed[i].Position[axis] - correction[axis];
                            correction[axis] += step[axis];
                        }

                        // Integrates the corrected z rate times Duration across the gap; _maxgyro
                        // keeps the largest absolute value reached.
                        _gyroDrift += _Detailed[i].Covariance[2] * _Detailed[i].Duration;
                        if (Math.Abs(_gyroDrift) > _maxgyro)
                            _maxgyro = Math.Abs(_gyroDrift);
                    }

                    // Window samples get Covariance using the correction as accumulated by the
                    // ramp loop, and Position is rebased on the new bias.
                    for (int i = newStance.Count + 1; i <= newStance.Stage; i++)
                    {
                        for (int axis = 0; axis < 3; axis++)
                        {
                            _Detailed[i].Covariance[axis] = _Detailed[i].Position[axis] - correction[axis];
                            _Detailed[i].Position[axis] = _Detailed[i].RawReading[axis] - newStance.Vector[axis];
                        }
                    }

                    // After the window, Covariance is zeroed and Position uses the new bias.
                    for (int i = newStance.Stage + 1; i < _Detailed.Count; i++)
                    {
                        for (int axis = 0; axis < 3; axis++)
                        {
                            _Detailed[i].Covariance[axis] = 0.0;
                            _Detailed[i].Position[axis] = _Detailed[i].RawReading[axis] - newStance.Vector[axis];
                        }
                    }

                    // Re-integrates the gap from the previous stance end into RotationVelocity
                    // using Covariance, leaving Rotation untouched.
                    _Detailed[previous.Stage].RotationVelocity = _Detailed[previous.Stage].Rotation;
                    _Detailed[previous.Stage].Noise = _Detailed[previous.Stage].Variance;
                    for (int i = previous.Stage + 1; i <= newStance.Count; i++)
                    {
                        _Detailed[i].RotationVelocity = RotationMath.IntegrateRotation(_Detailed[i].Covariance, _Detailed[i].Duration, _Detailed[i - 1].RotationVelocity, _gNavInit);
                        _Detailed[i].Noise = RotationMath.QuaternionToEuler(_Detailed[i].RotationVelocity);
                    }
                }
                else
                {
                    // Other modes skip the bias ramp and use Rotation and Variance as the velocity
                    // track over the gap.
                    for (int i = previous.Stage; i <= newStance.Count; i++)
                    {
                        _Detailed[i].RotationVelocity = _Detailed[i].Rotation;
                        _Detailed[i].Noise = _Detailed[i].Variance;
                    }
                }

                // The reference attitude for this stance uses the first Noise component at the
                // window start as its heading.
                double[] orientation = RotationMath.OrientationFromAxis(newStance.Offsets, _Detailed[newStance.Count].Noise[0], 1);
                if (RotationMath.Dot(orientation, _Detailed[newStance.Count].RotationVelocity) < -0.99)
                {
                    orientation[0] = -orientation[0];
                    orientation[1] = -orientation[1];
                    orientation[2] = -orientation[2];
                    orientation[3] = -orientation[3];
                }
                double[] euler = RotationMath.QuaternionToEuler(orientation);

                for (int i = newStance.Count; i <= newStance.Stage; i++)
                {
                    for (int q = 0; q < 4; q++)
                        _Detailed[i].RotationJerk[q] = orientation[q];
                    _Detailed[i].Gain = euler;
                }

                // The error between the integrated attitude at the window start and the reference
                // is spread over the gap by Slerp from identity, linear in sample index. steps is
                // span - 2, so the fraction runs from 0 at previous.Stage+1 to 1 at
                // newStance.Count-1; span 6 gives 0, 0.25, 0.5, 0.75 and 1.
                if (mode == BravodexEngineOptions.QHS2ModeEnum.Normal || mode == BravodexEngineOptions.QHS2ModeEnum.ZVUPOnly)
                {
                    double[] error = RotationMath.Normalize(RotationMath.MultiplyNormalized(_Detailed[newStance.Count].RotationVelocity, orientation));
                    double[] identity = new double[] { 1.0, 0.0, 0.0, 0.0 };
                    int steps = newStance.Count - previous.Stage - 2;
                    for (int i = previous.Stage + 1; i < newStance.Count; i++)
                    {
                        double fraction = (double)(i - previous.Stage - 1) / (double)steps;
                        double[] blend = RotationMath.Slerp(identity, error, fraction);
                        _Detailed[i].RotationAcceleration = RotationMath.Normalize(RotationMath.Multiply(_Detailed[i].RotationVelocity, blend));
                        _Detailed[i].Innovation = RotationMath.QuaternionToEuler(_Detailed[i].RotationAcceleration);
                    }

                    // From the window start through the sample after the window, the corrected
                    // track is the reference itself, so index Stage+1 must exist in the buffer.
                    for (int i = newStance.Count; i <= newStance.Stage + 1; i++)
                    {
                        _Detailed[i].RotationAcceleration = orientation;
                        _Detailed[i].Innovation = RotationMath.QuaternionToEuler(_Detailed[i].RotationAcceleration);
                    }
                }
                else if (mode == BravodexEngineOptions.QHS2ModeEnum.NormalWithDiff)
                {
                    // Uses the same error, but the fraction follows the cumulative rate magnitude.
                    // More of the correction therefore lands where rotation was faster, and the
                    // last gap sample reaches fraction 1.
                    double[] error = RotationMath.Normalize(RotationMath.MultiplyNormalized(_Detailed[newStance.Count].RotationVelocity, orientation));
                    double total = 0.0;
                    for (int i = previous.Stage + 1; i < newStance.Count; i++)
                        total += RotationMath.Norm(_Detailed[i].Covariance);

                    double[] identity = new double[] { 1.0, 0.0, 0.0, 0.0 };
                    double accumulated = 0.0;
                    for (int i = previous.Stage + 1; i < newStance.Count; i++)
                    {
                        accumulated += RotationMath.Norm(_Detailed[i].Covariance);
                        double fraction = accumulated / total;
                        double[] blend = RotationMath.Slerp(identity, error, fraction);
                        _Detailed[i].RotationAcceleration = RotationMath.Normalize(RotationMath.Multiply(_Detailed[i].RotationVelocity, blend));
                        _Detailed[i].Innovation = RotationMath.QuaternionToEuler(_Detailed[i].RotationAcceleration);
                    }

                    for (int i = newStance.Count; i <= newStance.Stage + 1; i++)
                    {
                        _Detailed[i].RotationAcceleration = orientation;
                        _Detailed[i].Innovation = RotationMath.QuaternionToEuler(_Detailed[i].RotationAcceleration);
                    }
                }
                else if (mode == BravodexEngineOptions.QHS2ModeEnum.SFO)
                {
                    // SFO sets the corrected track at the previous end from the velocity track.
                    // Samples after the window start take sample Count's existing
                    // RotationAcceleration and Innovation.
                    _Detailed[previous.Stage].RotationAcceleration = _Detailed[previous.Stage].RotationVelocity;
                    for (int i = newStance.Count + 1; i <= newStance.Stage + 1; i++)
                    {
                        _Detailed[i].RotationAcceleration = _Detailed[newStance.Count].RotationAcceleration;
                        _Detailed[i].Innovation = _Detailed[newStance.Count].Innovation;
                    }
                }
                else
                {
                    // Remaining modes copy the velocity track into the corrected track over the
                    // gap, then hold the window start's values through Stage+1.
                    for (int i = previous.Stage; i <= newStance.Count; i++)
                    {
                        _Detailed[i].RotationAcceleration = _Detailed[i].RotationVelocity;
                        _Detailed[i].Innovation = _Detailed[i].Noise;
                    }
                    for (int i = newStance.Count + 1; i <= newStance.Stage + 1; i++)
                    {
                        _Detailed[i].RotationAcceleration = _Detailed[newStance.Count].RotationVelocity;
                        _Detailed[i].Innovation = _Detailed[newStance.Count].Noise;
                    }
                }

                // Stored for paused mode and for RevertToSegment.
                _CurStationNear = newStance.Count;
                return orientation;
            }

            // When paused, gap and window samples take the attitude arrays of _CurStationNear as
            // the same instances, not copies, and its RotationJerk is returned.
            for (int i = previous.Stage + 1; i <= end; i++)
            {
                _Detailed[i].Rotation = _Detailed[_CurStationNear].Rotation;
                _Detailed[i].RotationVelocity = _Detailed[_CurStationNear].RotationVelocity;
                _Detailed[i].RotationAcceleration = _Detailed[_CurStationNear].RotationAcceleration;
                _Detailed[i].Variance = _Detailed[_CurStationNear].Variance;
                _Detailed[i].Noise = _Detailed[_CurStationNear].Noise;
                _Detailed[i].Innovation = _Detailed[_CurStationNear].Innovation;
            }

            return _Detailed[_CurStationNear].RotationJerk;
        }

        /// <summary>
        /// Mean over the inclusive index range. OptionA &gt; 0 selects the filtered Scaled values,
        /// otherwise raw readings; raw z values 0.01, 0.02 and 0.03 give 0.02.
        /// </summary>
        private double[] GetMeanRate(int start, int end)
        {
            double[] mean = new double[3];
            int count = end - start + 1;

            if (_BravodexEngine.options.OptionA > 0)
            {
                for (int i = start; i <= end; i++)
                    for (int axis = 0; axis < 3; axis++)
                        mean[axis] += _Detailed[i].Scaled[axis];
            }
            else
            {
                for (int i = start; i <= end; i++)
                    for (int axis = 0; axis < 3; axis++)
                        mean[axis] += _Detailed[i].RawReading[axis];
            }

            for (int axis = 0; axis < 3; axis++)
                mean[axis] /= count;

            return mean;
        }

        /// <summary>
        /// Returns Covariance, the ramp-corrected rate, of the sample nearest in time. If the
        /// cached index lies within two sample periods of the time it steps forward one, which
        /// suits queries that advance one sample per call; otherwise it searches.
        /// </summary>
        internal double[] GetAngularRateAt(double time)
        {
            if (_LastLookupIndex == 0 || Math.Abs(_Detailed[_LastLookupIndex].Timestamp - time) > 2 * _SampleDT)
                _LastLookupIndex = FindSampleIndex(time);
            else
                _LastLookupIndex = _LastLookupIndex + 1;

            int nearest = _LastLookupIndex;
            double[] distances = new double[3];
            distances[0] = _LastLookupIndex > 0 ? Math.Abs(_Detailed[_LastLookupIndex - 1].Timestamp - time) : double.MaxValue;
            distances[1] = _LastLookupIndex < _Detailed.Count ? Math.Abs(_Detailed[_LastLookupIndex].Timestamp - time) : double.MaxValue;
            distances[2] = _LastLookupIndex + 1 < _Detailed.Count ? Math.Abs(_Detailed[_LastLookupIndex + 1].Timestamp - time) : double.MaxValue;

            // Picks the nearest of the previous, cached and next samples. Ties go to the previous
            // sample first, then to the next one.
            double min = distances.Min();
            if (distances[0] == min)
                nearest--;
            else if (distances[2] == min)
                nearest++;

            _LastLookupIndex = nearest;
            return _Detailed[_LastLookupIndex].Covariance;
        }

        /// <summary>
        /// Returns the corrected attitude (RotationAcceleration) at the given time, using Slerp
        /// between neighbouring samples. It returns null when the buffer is empty or the index
        /// falls in the last Order + 5 samples. For example, a sample at 1.000 with a next Duration
        /// of 0.01 and a time of 1.004 gives fraction 0.4.
        /// </summary>
        internal double[] GetCorrectedOrientationAt(double time)
        {
            int index = FindSampleIndex(time);
            if (index < 0)
                return null;
            if (index >= _Detailed.Count - 1 - _Filters[0].Order - 4)
                return null;

            if (_Detailed[index].Timestamp == time)
                return RotationMath.SanitizeVector(_Detailed[index].RotationAcceleration, true);

            if (index + 1 < _Detailed.Count)
            {
                double fraction = (time - _Detailed[index].Timestamp) / _Detailed[index + 1].Duration;
                return RotationMath.SanitizeVector(RotationMath.Slerp(_Detailed[index].RotationAcceleration, _Detailed[index + 1].RotationAcceleration, fraction), true);
            }
            return null;
        }

        /// <summary>
        /// Returns 1 for stationary, 0 for not stationary and -1 beyond the classified range
        /// (_CurelementProcessingMax - Order). Between two samples, both neighbours must be
        /// stationary. An empty buffer gives index -1, which throws and is wrapped.
        /// </summary>
        public int GetStationaryStatus(double time)
        {
            int index = FindSampleIndex(time);
            int state = -1;
            try
            {
                if (_Detailed[index].Timestamp == time)
                {
                    state = _Detailed[index].StationaryStatus == StationaryEnum.Stationary ? 1 : 0;
                }
                else if (index + 1 < _CurelementProcessingMax - _Filters[0].Order)
                {
                    bool stationary = _Detailed[index].StationaryStatus == StationaryEnum.Stationary && _Detailed[index + 1].StationaryStatus == StationaryEnum.Stationary;
                    state = stationary ? 1 : 0;
                }
                else
                {
                    state = -1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(StringDecryptor.GetString(15734), ex);
            }
            return state;
        }

        /// <summary>
        /// Uses the same range rule as GetStationaryStatus but returns the integrated Rotation
        /// rather than the corrected track. IsReady is set for stationary samples, and the result
        /// is null beyond the classified range.
        /// </summary>
        public SignalBuffer GetOrientationAt(double time)
        {
            int index = FindSampleIndex(time);
            try
            {
                if (_Detailed[index].Timestamp == time)
                {
                    return new SignalBuffer()
                    {
                        Samples = RotationMath.SanitizeVector(_Detailed[index].Rotation, false),
                        IsReady = _Detailed[index].StationaryStatus == StationaryEnum.Stationary
                    };
                }

                if (index + 1 < _CurelementProcessingMax - _Filters[0].Order)
                {
                    double fraction = (time - _Detailed[index].Timestamp) / _Detailed[index + 1].Duration;
                    return new SignalBuffer()
                    {
                        Samples = RotationMath.SanitizeVector(RotationMath.Slerp(_Detailed[index].Rotation, _Detailed[index + 1].Rotation, fraction), false),
                        IsReady = _Detailed[index].StationaryStatus == StationaryEnum.Stationary && _Detailed[index + 1].StationaryStatus == StationaryEnum.Stationary
                    };
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(StringDecryptor.GetString(15736), ex);
            }
        }

        /// <summary>
        /// Keeps the buffered samples for another pass. Stances, flags and filters are reset, each
        /// Pose is reset, and the samples are reclassified at once. _Reprocessing stays true for
        /// later ProcessGyroSample calls until Reset.
        /// </summary>
        internal void Restart()
        {
            _SampleFreq = _BravodexEngine.options.DevModel.SampleFreq_Gyro;
            _SampleDT = 1.0 / _SampleFreq;
            _MaxDT = _SampleDT * (1 + _BravodexEngine.options.DevModel.gyroDtTolerance);
            _MinDT = _SampleDT * (1 - _BravodexEngine.options.DevModel.gyroDtTolerance);

            _Stances.Clear();
            _Stances.TrimExcess();

            _DetectionPaused = false;
            _Reprocessing = true;
            _LastGyroRateWarning = null;
            _noCorrectionYet = true;
            _CurStationNear = 0;

            _gNavInit = new double[3] { 1.0, 1.0, 1.0 };

            InitFilters();

            foreach (Pose sample in _Detailed)
            {
                sample.Reset();
            }

            ClassifySamples();
        }

        /// <summary>
        /// The range is inclusive, and from &gt; to does nothing.
        /// </summary>
        private void SetValidity(int from, int to, bool valid)
        {
            for (int i = from; i <= to; i++)
            {
                _Detailed[i].IsValid = valid;
            }
        }

        /// <summary>
        /// Returns the last index whose timestamp is at or before the time, clamped to 0 before the
        /// first sample and to Count-1 after the last; an empty buffer gives -1. It starts from a
        /// proportional guess and walks from there. For 101 samples at 0.00..1.00 and time 0.425,
        /// the guess is Round(42.5) = 42 (rounding to even), 0.42 &lt; 0.425 steps to 43, and 0.43
        /// &gt; 0.425 steps back to 42.
        /// </summary>
        public int FindSampleIndex(double time)
        {
            if (_Detailed.Count <= 0)
                return -1;

            double span = _Detailed.Last().Timestamp - _Detailed[0].Timestamp;
            double fraction = (time - _Detailed[0].Timestamp) / span;
            int index = (int)Math.Round((_Detailed.Count - 1) * fraction);
            if (index < 0)
                index = 0;
            else if (index >= _Detailed.Count)
                index = _Detailed.Count - 1;

            while (_Detailed[index].Timestamp < time)
            {
                index++;
                if (index >= _Detailed.Count)
                    return _Detailed.Count - 1;
            }

            while (_Detailed[index].Timestamp > time && index > 0)
                index--;

            return index;
        }

        /// <summary>
        /// Runs the same search, then steps forward if needed, returning the first index whose
        /// timestamp is at or after the time; 0.425 gives 43.
        /// </summary>
        public int FindSampleIndexLower(double time)
        {
            if (_Detailed.Count <= 0)
                return -1;

            double span = _Detailed.Last().Timestamp - _Detailed[0].Timestamp;
            double fraction = (time - _Detailed[0].Timestamp) / span;
            int index = (int)Math.Round((_Detailed.Count - 1) * fraction);
            if (index < 0)
                index = 0;
            else if (index >= _Detailed.Count)
                index = _Detailed.Count - 1;

            while (_Detailed[index].Timestamp < time)
            {
                index++;
                if (index >= _Detailed.Count)
                    return _Detailed.Count - 1;
            }

            while (_Detailed[index].Timestamp > time && index > 0)
                index--;

            if (_Detailed[index].Timestamp < time)
                index++;

            return index;
        }

        /// <summary>
        /// Zeroes NaN or infinite axes in place, then grades the rates: x and y must exceed 0.707
        /// times a threshold, z the full threshold. Crossing the max or high threshold gives level
        /// 10 and the low threshold gives 4. For example, with low 1.0 and much larger upper
        /// thresholds, x of 0.8 gives level 4.
        /// </summary>
        private int CheckRotationRate(double[] rate, double maxThreshold, double highThreshold, double lowThreshold, double time)
        {
            int level = 0;

            for (int i = 0; i < 3; i++)
            {
                if (double.IsInfinity(rate[i]) || double.IsNaN(rate[i]))
                {
                    rate[i] = 0.0;
                    level = 10;
                }
            }

            if (level == 0)
            {
                if (Math.Abs(rate[0]) > 0.707 * maxThreshold || Math.Abs(rate[1]) > 0.707 * maxThreshold || Math.Abs(rate[2]) > maxThreshold)
                    level = 10;
                else if (Math.Abs(rate[0]) > 0.707 * highThreshold || Math.Abs(rate[1]) > 0.707 * highThreshold || Math.Abs(rate[2]) > highThreshold)
                    level = 10;
                else if (Math.Abs(rate[0]) > 0.707 * lowThreshold || Math.Abs(rate[1]) > 0.707 * lowThreshold || Math.Abs(rate[2]) > lowThreshold)
                    level = 4;
            }

            if (level <= 0)
                return level;

            // An equal level does not replace the warning, so the first timestamp at the highest
            // level is kept.
            if (_LastGyroRateWarning == null || _LastGyroRateWarning.LevelDetail < level)
            {
                if (level == 4)
                {
                    _LastGyroRateWarning = new BravodexWarning()
                    {
                        WarningType = BravodexWarning.BravodexWarningType.RotationTooFast,
                        LevelDetail = 4,
                        Level = BravodexWarning.WarningLevel.Warning,
                        Timestamp = time
                    };
                }
                else if (level == 10)
                {
                    _LastGyroRateWarning = new BravodexWarning()
                    {
                        WarningType = BravodexWarning.BravodexWarningType.RotationTooFast,
                        LevelDetail = 10,
                        Level = BravodexWarning.WarningLevel.Error,
                        Timestamp = time
                    };
                }
            }

            // Every level-10 result raises a SaturationGyro error, even when the pending warning
            // is unchanged.
            if (level == 10)
            {
                BravodexErrorArgs args = new BravodexErrorArgs();
                args.ErrorType = BravodexErrorArgs.BravodexErrorType.SaturationGyro;
                _BravodexEngine.RaiseError(args);
            }

            return level;
        }

    }
}
