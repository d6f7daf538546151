using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BravaFen.Utils;

namespace BravaFen
{
	/// <summary>
	/// Holds the whole sample history of one measurement; every index stored in a TrackSample or
	/// used by the analysis is a position in _entries, and entries are only appended or, on Reset,
	/// cleared.
	/// </summary>
	internal class MeasurementTracker
	{
		#region Fields

		/// <summary>
		/// Samples in timestamp order, including interpolated ones; AppendSample is the only place
		/// that adds to this list.
		/// </summary>
		private List<MotionState> _entries;
		private readonly BravodexEngine _engine;

		/// <summary>
		/// Stationary stretches found so far, as TrackSample index ranges from Count (first entry)
		/// to Stage (last entry); _pauses[0] is the first block, and later code reads
		/// _pauses.Last() and _pauses[Count - 2] as the newest segment and the one before it.
		/// </summary>
		private List<TrackSample> _pauses;
		/// <summary>
		/// Result points handed to the result object: an optional start point, pause points, flight
		/// points and, in calibration mode, one point per accepted hold.
		/// </summary>
		private List<BravodexInternalPoint> _internalResults;
		private BravodexResult _result;

		/// <summary>
		/// _updatePending asks for an update to be raised and _statusChanged tells the receiver
		/// that _currentFlag moved; both are cleared after each raise.
		/// </summary>
		private bool _updatePending;
		private bool _statusChanged;
		private bool _isStationary;
		/// <summary>
		/// _isIgnoring suspends integration in UpdateStationaryState and makes new pauses
		/// IsEnabled; _stopIgnoringPending defers ending that mode to the next completed pause.
		/// </summary>
		private bool _isIgnoring;
		private bool _stopIgnoringPending;
		/// <summary>
		/// Set by RestartMeasurement and passed to sample input, frame conversion and the result's
		/// FlagGimbalFix.
		/// </summary>
		private bool _isRestarted;

		/// <summary>
		/// At most one crash or saturation warning is held until CreatePausePoint attaches it to a
		/// point and clears it; a motion start discards it.
		/// </summary>
		private BravodexWarning _warning_crashImpact;

		private int _interpolatedCount;
		private int _minDurationSamples;
		private int _meanWindowSize;
		/// <summary>
		/// _scanIndex is the next entry ScanStationarity feeds through the filters; _analysisIndex0
		/// is where UpdateStationaryState resumes.
		/// </summary>
		private int _scanIndex;
		private int _analysisIndex0 = 0;
		/// <summary>
		/// Length of the current run of entries judged static, used to find where the run began.
		/// </summary>
		private int _stationaryCount;

		/// <summary>
		/// _currentFlag drives the state machine and is stamped on each appended sample;
		/// _currentResultFlag is stamped on each appended sample as HasCalibration.
		/// </summary>
		private StatusFlag _currentFlag;
		private bool _currentResultFlag;
		/// <summary>
		/// _deltaTimeHalfMS holds one nominal sample period, 1 / SampleFreq_Accel; _deltaTimeMS is
		/// that period widened by gyroDtTolerance and is the gap above which AddAccelSample
		/// interpolates.
		/// </summary>
		private double _deltaTimeMS;
		private double _deltaTimeHalfMS;
		private double _SampleFreqAccel;
		private double _lastPointTime;
		/// <summary>
		/// Lower and near-stationary limits for the per-axis deviation tested in ScanStationarity,
		/// and the saturation limit for raw input.
		/// </summary>
		private double _sdThresholdLowerFixed;
		private double _sdThresholdNearStationary;
		private double _thresholdSaturation;
		/// <summary>
		/// Both are sample counts: DeadBandTime and NoJerkWindow converted at the nominal rate.
		/// </summary>
		private int _deadBandSizeMilliSec;
		private int _noJerkwindowSize;
		private FilterBase[] _filters;
		private int _calTag_Current;

		//number of results at each pause mark
		internal List<int> pointCountMarks;
		/// <summary>
		/// One flag per calibration orientation tag 1 to 6; slot tag − 1 is set when that tag is
		/// seen.
		/// </summary>
		private bool[] _calTag_Completed;

		/// <summary>
		/// Compared with the sine of the tilt in IsNearlyUpright; 0.16 allows about 9.2 degrees.
		/// </summary>
		internal const double TiltTolerance = 0.16;
		private double[] _upDirection = new double[] { 0, 0, 1 };

		#endregion Fields


		#region Public Constructors

		/// <summary>
		/// Reads the rate and thresholds from the device model once; later changes to the model
		/// reach only the rate and tolerance, through RestartMeasurement.
		/// </summary>
		public MeasurementTracker(BravodexEngine engine)
		{
			_engine = engine;
			_SampleFreqAccel = _engine.options.DevModel.SampleFreq_Accel;
			_sdThresholdLowerFixed = _engine.options.DevModel.accelStaticThresh;
			_sdThresholdNearStationary = _engine.options.DevModel.accelNearStaticThresh;
			_thresholdSaturation = _engine.options.DevModel.MaxAccelMS2;
			_entries = new List<MotionState>();
			_pauses = new List<TrackSample>();
			_internalResults = new List<BravodexInternalPoint>();
			Reset();
		}

		/// <summary>
		/// Returns to the state of a new measurement: clears entries, pauses and results,
		/// recomputes the timing counts and, through InitFilters, creates fresh filters and rewinds
		/// _scanIndex to 0. Unlike RestartMeasurement it also drops the samples, the calibration
		/// tags and pointCountMarks.
		/// </summary>
		public void Reset()
		{
			_entries.Clear();
			_entries.TrimExcess();
			_pauses.Clear();
			_pauses.TrimExcess();
			_internalResults = new List<BravodexInternalPoint>();

			// Example: at 100 Hz the period is 0.01; with a gyroDtTolerance of 0.1 the
			// interpolation threshold becomes 0.011.
			_deltaTimeHalfMS = 1.0 / _SampleFreqAccel;
			_deltaTimeMS = _deltaTimeHalfMS * (1 + _engine.options.DevModel.gyroDtTolerance);
			_lastPointTime = -1;

			_updatePending = false;
			_statusChanged = false;
			_isStationary = false;
			_isIgnoring = false;
			_stopIgnoringPending = false;
			_isRestarted = false;

			_warning_crashImpact = null;

			_interpolatedCount = 0;
			// Example: DeadBandTime 0.1 at 100 Hz gives 10 entries trimmed from each end of a
			// stationary run.
			_deadBandSizeMilliSec = (int)Math.Round(_engine.options.DeadBandTime / _deltaTimeHalfMS);
			_noJerkwindowSize = (int)Math.Round(_engine.options.NoJerkWindow * _SampleFreqAccel);

			_analysisIndex0 = 0;
			_stationaryCount = 0;
			_calTag_Current = 0;
			pointCountMarks = new List<int>();

			_calTag_Completed = new bool[6];

			// Default mode starts by looking for a calibration hold, tracking mode for the first
			// stationary location.
			_currentFlag = _engine.isDefaultMode ? StatusFlag.Waiting_for_valid_calibration_location : StatusFlag.Waiting_for_valid_first_location;

			_currentResultFlag = true;
			_result = new BravodexResult();
			_result.Mode = _engine.options.MeasurementType;
			_result.Device = _engine.options.DevModel;
			_result.ProjectionModeSetting = _engine.options.ProjectionMode;

			InitFilters();
		}

		#endregion Public Constructors


		#region Public Methods

		/// <summary>
		/// Order of the first filter, which is also the delay in entries between a sample fed to
		/// the filters and the entry that receives the output.
		/// </summary>
		public double GetFilterWindow()
		{
			return _filters[0].Order;
		}

		public int GetSampleCount()
		{
			return _entries.Count;
		}

		//for debugging
		public void AppendSampleLog(ref StringBuilder stb)
		{
			foreach(MotionState e in _entries)
			{
				e.AppendCsv(ref stb);
			}
		}

		/// <summary>
		/// Points created after this call take the incremented tag.
		/// </summary>
		public void MarkPause()
		{
			_calTag_Current++;
			pointCountMarks.Add(_internalResults.Count);
		}

		/// <summary>
		/// Drops the last tracked movement: the newest locked pause made outside ignore mode
		/// (lastOpen) is found, then the one before it (prior); every pause after prior is flagged
		/// IsEnabled like a pause made while ignoring, results carrying its SequenceId (its pause
		/// point and flight points) are removed, and the gyro processor reverts to prior. Ignore
		/// mode is then switched on and the result is rebuilt and raised at once.
		/// </summary>
		public void DiscardIgnoredSegments()
		{
			TrackSample lastOpen = _pauses.FindLast(p => p.IsLocked && !p.IsEnabled);
			if(lastOpen == null)
				return;

			// With only one such pause there is nothing earlier to revert to, so no points are
			// removed but ignore mode still starts.
			TrackSample prior = _pauses.FindLast(p => p.IsLocked && !p.IsEnabled && p.SequenceId < lastOpen.SequenceId);
			if(prior != null)
			{
				List<TrackSample> ignored = _pauses.FindAll(p => p.SequenceId > prior.SequenceId);
				if(ignored != null)
				{
					foreach(TrackSample b in ignored)
					{
						b.IsEnabled = true;
						_internalResults.RemoveAll(p => p.ID == b.SequenceId); //remove genuine results
					}
				}
				_engine.gyroProcessor.RevertToSegment(prior);
			}

			_isIgnoring = true;
			_updatePending = true;
			_engine.gyroProcessor.StartIgnoring();
			_result.ResetAutoIgnore();
			FinalizeResult();

			_engine.RaiseUpdateAsync(_isStationary, _currentFlag, _result, true, _isIgnoring, _calTag_Current);

			// The update was raised here directly, so the flags are cleared to keep AdvanceTo from
			// raising it again.
			_updatePending = false;
			_statusChanged = false;
		}

		/// <summary>
		/// Acts on the first internal result whose ID matches; an unknown ID returns without
		/// rebuilding or raising anything.
		/// </summary>
		public void SetPointIgnored(BravodexPoint point, bool doIgnore = true)
		{
			BravodexInternalPoint internalPoint = _internalResults.Find(p => p.ID == point.ID);

			if(internalPoint == null)
				return;

			internalPoint.IsIgnored = doIgnore;
			FinalizeResult();
			_engine.RaiseUpdateAsync(_isStationary, _currentFlag, _result, true, _isIgnoring, _calTag_Current);

			_updatePending = false;
			_statusChanged = false;
		}

		public void BeginIgnoring()
		{
			_isIgnoring = true;
			_updatePending = true;
			_engine.gyroProcessor.StartIgnoring();
		}

		/// <summary>
		/// Ignoring ends at once only while waiting to restart, that is during a detected pause; in
		/// any other state the request is stored and CheckPauseDuration ends ignoring after the
		/// next pause has been completed.
		/// </summary>
		public void TryEndIgnoring()
		{
			if(_currentFlag == StatusFlag.Waiting_to_restart_moving)
			{
				_isIgnoring = false;
				_updatePending = true;
				_engine.gyroProcessor.StopIgnoring();
			}
			else
			{
				_stopIgnoringPending = true;
			}
		}

		/// <summary>
		/// Adds one accelerometer reading, resampling the stream around the nominal period. Returns
		/// false only when the sample is rejected: a gap of four or more widened periods outside a
		/// start-pending state. Gaps between one and four periods are filled by inserting the
		/// midpoint and retrying, which halves the remaining gap until it fits.
		/// </summary>
		internal bool AddAccelSample(double[] accel, double timestamp, double auxiliary = 0)
		{
			MotionState sample = new MotionState();
			sample.SetInput(accel, true, _isRestarted);
			sample.Timestamp = timestamp;
			sample.ApplyRotation(_engine.options.DevModel.ImuCalData_Accel);

			// GetSaturation zeroes out-of-range, NaN or infinite axes in RawInput itself, so the
			// stored sample keeps the zeroed values; only the first such warning is kept and
			// reported.
			BravodexWarning warning = GetSaturation(sample.RawInput, _thresholdSaturation);
			if(warning != null && _warning_crashImpact == null)
			{
				var args = new BravodexErrorArgs();
				args.ErrorType = BravodexErrorArgs.BravodexErrorType.SaturationAccel;
				_engine.RaiseError(args);
				warning.Timestamp = timestamp;
				_warning_crashImpact = warning;
			}

			if(_entries.Count == 0)
			{
				AppendSample(sample);
				return true;
			}

			double timeInterval = timestamp - _entries[_entries.Count - 1].Timestamp;

			// Duplicate or older timestamps are dropped but still reported as accepted.
			if(timeInterval <= 0) //discard sample with same or older time stamp
			{
				return true;
			}

			if(timeInterval < _deltaTimeMS)
			{
				AppendSample(sample);
				return true;
			}

			// A gap exactly equal to _deltaTimeMS matches neither branch and goes on to the
			// start-pending check. Example with period 0.01 and threshold 0.011: a gap of 0.03
			// inserts +0.015, the retry sees 0.015 and inserts +0.0225, and the last retry sees
			// 0.0075 and appends, giving entries at +0.015, +0.0225 and +0.03.
			if(timeInterval > _deltaTimeMS && timeInterval < 4 * _deltaTimeMS)
			{
				MotionState middle = MotionState.Interpolate(_entries[_entries.Count - 1], sample, (timestamp + _entries[_entries.Count - 1].Timestamp) / 2);
				AppendSample(middle);
				_interpolatedCount++;
				return AddAccelSample(accel, timestamp, auxiliary);
			}

			// Long gaps are kept in default mode and in the waiting states listed in
			// IsStartPending; in any other state the sample is rejected.
			if(IsStartPending())
			{
				AppendSample(sample);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Stamps the sample with the current status and HasCalibration so later analysis knows the
		/// state it arrived in, and stores its gap to the previous entry in PreviousTimestamp, the
		/// time step used by every integration.
		/// </summary>
		internal void AppendSample(MotionState sample)
		{
			try
			{
				sample.HasCalibration = _currentResultFlag;
				sample.Status = _currentFlag;

				if(_entries.Count > 0)
				{
					sample.PreviousTimestamp = sample.Timestamp - _entries[_entries.Count - 1].Timestamp;
				}
				else
				{
					// The first entry has no predecessor, so one nominal period is assumed.
					sample.PreviousTimestamp = _deltaTimeHalfMS;
				}
				_entries.Add(sample);
			}
			catch(Exception ex)
			{
				throw new Exception(StringDecryptor.GetString(15925), ex);
			}
		}

		internal bool IsActive() => IsStartPending();

		/// <summary>
		/// True in default mode and, in tracking mode, only in the three waiting states below.
		/// </summary>
		internal bool IsStartPending()
		{
			bool result = _engine.isDefaultMode;

			if(_currentFlag == StatusFlag.Waiting_for_valid_first_location
				|| _currentFlag == StatusFlag.Waiting_to_restart_moving
				|| _currentFlag == StatusFlag.Waiting_to_start_moving)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Feeds new entries through the three per-axis filters and classifies the entries they
		/// settle. The output for scan position n is written to entry n − Order to cancel the
		/// filter delay, so the newest Order entries stay unclassified until more samples arrive.
		/// Returns the last classified index, or −1 if nothing new was classified, and records its
		/// timestamp in _lastPointTime, which caps how far the analysis may run.
		/// </summary>
		public int ScanStationarity()
		{
			// Example: with Order 4 and a mean window of 5, nothing is scanned until 9 entries
			// exist.
			if(_entries.Count < _filters[0].Order + _meanWindowSize)
				return -1;

			int lastIndex = -1;

			while(_scanIndex < _entries.Count)
			{
				// At the very first entry each filter is fed that sample Order times before any
				// output is used.
				if(_scanIndex == 0)
				{
					//prime the filters with the first sample
					for(int n = 0; n < _filters[0].Order; n++)
					{
						for(int u = 0; u < 3; u++)
						{
							_filters[u].Apply(_entries[_scanIndex].RawInput[u]);
						}
					}
				}

				int index = _scanIndex - _filters[0].Order;
				if(index < 0)
				{
					_scanIndex++;
					continue;
				}

				double[] reference = _entries[index].Reference;
				for(int u = 0; u < 3; u++)
				{
					reference[u] = _filters[u].Apply(_entries[_scanIndex].RawInput[u]);
				}

				// Mean-window mode: the window of up to _meanWindowSize entries ending at index is
				// averaged into Buffer, and any axis of any window entry at or above the
				// near-stationary limit makes it Moving, any below that but at or above the lower
				// limit makes it NearStationary, else Stationary. The state is applied to every
				// entry in the window, so each entry is revisited by later windows.
				if(_meanWindowSize > 0)
				{
					int count = _meanWindowSize;
					int start = index - _meanWindowSize + 1;
					// Near the start the window is shortened; for index 2 and size 5 it covers
					// entries 0 to 2.
					if(start < 0)
					{
						start = 0;
						count = index - start + 1;
					}

					for(int u = 0; u < 3; u++)
					{
						_entries[index].Buffer[u] = 0;
					}
					for(int n = 0; n < count; n++)
					{
						for(int u = 0; u < 3; u++)
						{
							_entries[index].Buffer[u] += _entries[start + n].Reference[u];
						}
					}
					for(int u = 0; u < 3; u++)
					{
						_entries[index].Buffer[u] /= count;
					}

					int movingCount = 0;
					int stationaryCount = 0;
					int nearCount = 0;
					for(int n = 0; n < count; n++)
					{
						for(int u = 0; u < 3; u++)
						{
							double deviation = Math.Abs(_entries[index].Buffer[u] - _entries[start + n].Reference[u]);
							if(deviation < _sdThresholdLowerFixed)
							{
								stationaryCount++;
							}
							else if(deviation < _sdThresholdNearStationary)
							{
								nearCount++;
							}
							else
							{
								movingCount++;
							}
						}
					}

					StationaryEnum state;
					if(movingCount > 0)
					{
						state = StationaryEnum.Moving;
					}
					else if(nearCount == 0)
					{
						state = StationaryEnum.Stationary;
					}
					else
					{
						state = StationaryEnum.NearStationary;
					}

					for(int n = 0; n < count; n++)
					{
						_entries[start + n].UpdateStationaryState(state);
					}
				}
				else
				{
					// Filter mode: the filtered value itself, not a deviation from a mean, is
					// compared with the same two limits for this one entry.
					int movingCount = 0;
					int stationaryCount = 0;
					int nearCount = 0;
					for(int u = 0; u < 3; u++)
					{
						if(Math.Abs(_entries[index].Reference[u]) < _sdThresholdLowerFixed)
						{
							stationaryCount++;
						}
						else if(Math.Abs(_entries[index].Reference[u]) < _sdThresholdNearStationary)
						{
							nearCount++;
						}
						else
						{
							movingCount++;
						}
					}

					StationaryEnum state;
					if(movingCount > 0)
					{
						state = StationaryEnum.Moving;
					}
					else if(nearCount == 0)
					{
						state = StationaryEnum.Stationary;
					}
					else
					{
						state = StationaryEnum.NearStationary;
					}

					_entries[index].UpdateStationaryState(state);
					if(_entries[index].StationaryState == StationaryEnum.Stationary)
					{
						_entries[index].HasCalibration = false;
					}
				}

				lastIndex = index;
				_scanIndex++;
			}

			if(lastIndex >= 0)
			{
				_lastPointTime = _entries[lastIndex].Timestamp;
			}
			return lastIndex;
		}

		/// <summary>
		/// Creates one filter per axis. An enabled first filter switches stationarity detection to
		/// filter mode (_meanWindowSize 0); otherwise the mean window is StatDetMeanDuration in
		/// whole samples, truncated. _scanIndex is reset so the next scan starts again from entry
		/// 0, which RestartMeasurement relies on.
		/// </summary>
		private void InitFilters()
		{
			_filters = FilterBase.CreateFilters(_engine.options, _SampleFreqAccel, 3);

			if(_filters[0].IsEnabled)
			{
				_meanWindowSize = 0;
			}
			else
			{
				int minDurationPL = (int)Math.Round(_engine.options.MinDurationPL / _deltaTimeHalfMS);
				int minDurationFL = (int)Math.Round(_engine.options.MinDurationFL / _deltaTimeHalfMS);
				_minDurationSamples = Math.Min(minDurationFL, minDurationPL);
				// Example: StatDetMeanDuration 0.25 at 100 Hz gives a window of 25 entries.
				_meanWindowSize = (int)(_engine.options.StatDetMeanDuration / _deltaTimeHalfMS);
			}
			_scanIndex = 0;
		}

		/// <summary>
		/// Runs one analysis step up to time: classify new entries, analyse them in the mode's
		/// state machine, then raise a single update if anything asked for one. The analysis never
		/// passes _lastPointTime, so entries still inside the filter delay wait for a later call.
		/// Returns true in every case.
		/// </summary>
		public bool AdvanceTo(double time)
		{
			ScanStationarity();

			if(_engine.isDefaultMode)
			{
				UpdateCalibration(time);
			}
			else
			{
				UpdateStationaryState(time);
			}

			if(_updatePending)
			{
				_engine.RaiseUpdateAsync(_isStationary, _currentFlag, _result, _statusChanged, _isIgnoring, _calTag_Current);
				_updatePending = false;
				_statusChanged = false;
			}
			return true;
		}

		/// <summary>
		/// Walks entries from _analysisIndex0 up to the last one at or before the limit time,
		/// fusing each pending entry (HasValidInput) with the gyro orientation, tracking static
		/// runs, switching state on pause or motion start, and integrating position between pauses.
		/// It stops early when the gyro processor has no orientation yet for a timestamp;
		/// _analysisIndex0 stays put so the next call retries. The return value is false on every
		/// path.
		/// </summary>
		public bool UpdateStationaryState(double time)
		{
			double limitTime = Math.Min(time, _lastPointTime);
			if(_currentFlag == StatusFlag.Waiting_for_valid_pause_location)
			{
				// While looking for a pause, the last StatDetMeanDuration is held back because
				// later mean windows can still change those entries' stationary state.
				limitTime = limitTime - _engine.options.StatDetMeanDuration;
			}

			int endIndex = FindIndexBeforeTime(limitTime);
			int index = _analysisIndex0;

			while(index < endIndex)
			{
				MotionState sample = _entries[index];
				if(sample.HasValidInput)
				{
					SignalBuffer orientation = _engine.gyroProcessor.GetOrientationAt(sample.Timestamp);
					if(orientation == null)
						return false;

					sample.IsStaticAccel = orientation.IsReady;
					sample.AccelCalibration.Quat = orientation.Samples;
					sample.AccelCalibration.Euler = RotationMath.QuaternionToEuler(orientation.Samples);
					sample.AccelCalibration.Matrix = RotationMath.QuaternionToMatrix(orientation.Samples);
					sample.HasValidInput = false;
					sample.HasAccel = true;
					sample.HasMag = true;
					sample.HasTemp = true;
					// An entry counts as static only if the stationarity scan says Stationary and
					// the gyro orientation is ready.
					sample.IsStaticGyro = sample.StationaryState == StationaryEnum.Stationary && sample.IsStaticAccel;

					if(sample.IsStaticGyro)
					{
						_stationaryCount++;
						CheckPauseDuration(index);
					}
					else
					{
						_stationaryCount = 0;
						// HandleMotionStart may rewind: to Stage + 1 of a new segment so those
						// entries are re-analysed under the new state, or to 0 after a restart.
						int restartIndex = HandleMotionStart(index);
						if(restartIndex < index)
						{
							index = restartIndex;
							continue;
						}
					}

					// Integration runs only on entries stamped with calibration and past the first
					// location; entries flagged IsNearStatic, or taken in ignore mode, hold the
					// previous position instead so a detected pause does not drift.
					if(sample.HasCalibration && sample.Status != StatusFlag.Waiting_for_valid_first_location)
					{
						if(!sample.IsNearStatic && !_isIgnoring)
						{
							IntegrateSample(index, _pauses.Last().Weight);
						}
						else if(index > 0)
						{
							for(int u = 0; u < 4; u++)
							{
								sample.AccelCalibration.Position[u] = _entries[index - 1].AccelCalibration.Position[u];
							}
						}
						else
						{
							for(int u = 0; u < 4; u++)
							{
								sample.AccelCalibration.Position[u] = 0;
							}
						}
					}

					sample.SampleCount = _stationaryCount;

					// Only a change between consecutive entries raises an update.
					if(index > 0 && _entries[index - 1].IsStaticGyro != sample.IsStaticGyro)
					{
						_isStationary = sample.IsStaticGyro;
						_updatePending = true;
					}
					// The resume point is this entry, already marked processed, so the next call
					// skips it.
					_analysisIndex0 = index;
				}
				index++;
			}
			return false;
		}

		/// <summary>
		/// Dead-reckons one step in the accelerometer-only frame: linear acceleration from raw
		/// input, orientation matrix and pause weight, then world acceleration, velocity as
		/// previous velocity plus world acceleration times PreviousTimestamp, and position from the
		/// previous position. HasAccel works as a not-yet-integrated flag and is cleared afterwards
		/// so the entry is integrated once; index 0 has no previous state and is skipped.
		/// </summary>
		private void IntegrateSample(int index, double weight)
		{
			if(_entries[index].HasValidInput)
				return;
			if(!_entries[index].HasAccel)
				return;
			if(index <= 0)
				return;

			_entries[index].AccelCalibration.LinearAccel = RotationMath.TransformOffset(_entries[index].RawInput, _entries[index].AccelCalibration.Matrix, weight);
			_entries[index].AccelCalibration.WorldAccel = RotationMath.RowVectorTimesMatrix(_entries[index].AccelCalibration.LinearAccel, _entries[index].AccelCalibration.Matrix);
			_entries[index].AccelCalibration.Velocity = RotationMath.AddScaled(_entries[index].AccelCalibration.WorldAccel, _entries[index].PreviousTimestamp, _entries[index - 1].AccelCalibration.Velocity);
			_entries[index].AccelCalibration.Position = RotationMath.ExtendWithNorm(_entries[index].AccelCalibration.Velocity, _entries[index].PreviousTimestamp, _entries[index - 1].AccelCalibration.Position, _engine.options.DevModel.ImuToMeasPoint);

			_entries[index].HasAccel = false;
			_entries[index].HasMag = true;
			_entries[index].HasTemp = true;
		}

		/// <summary>
		/// Closes a locked pause spanning entries Count to Stage: those entries lose calibration,
		/// entries after Stage are restamped as waiting to restart, and the pause's mean
		/// acceleration and its norm become Offsets and Weight. A pause made in ignore mode
		/// (IsEnabled) stops there; otherwise drift correction runs between the segment before it
		/// and this pause, then the pause point is created and the result rebuilt.
		/// </summary>
		internal void CompleteSegment(TrackSample segment)
		{
			MarkRangeStatus(segment.Count, segment.Stage, false);
			MarkRangeForUpdateEnumeration(segment.Stage + 1, true, StatusFlag.Waiting_to_restart_moving);

			segment.Offsets = GetMeanAccel(segment.Count, segment.Stage);
			segment.Weight = RotationMath.Norm(segment.Offsets);
			_engine.gyroProcessor.OnPauseCompleted(segment);

			if(segment.IsEnabled)
				return;

			// _pauses[Count − 2] is the segment added before this pause, the restart segment from
			// HandleMotionStart or the first block, whose Stage marks where the movement began.
			ApplyDriftCorrection(_pauses[_pauses.Count - 2], segment);
			CreatePausePoint();
			FinalizeResult();
		}

		/// <summary>
		/// Called for each static entry; acts once the run reaching back _stationaryCount entries
		/// lasts the required time for the entry's stamped status. Each branch restamps the
		/// following entries with its new status, so later entries of the same run reach the branch
		/// for that new status instead of creating a second pause.
		/// </summary>
		private void CheckPauseDuration(int index)
		{
			int startIndex = index - _stationaryCount;
			if(startIndex < 0)
			{
				startIndex = 0;
			}

			// Example: DeadBandTime 0.1 and MinDurationPL 0.5 require 0.7 s; at 100 Hz the pause
			// then starts 10 entries after the run start and its Stage is the first entry at least
			// 0.5 s later, about 10 entries before the current one.
			double requiredDuration = GetRequiredStationaryDuration(_entries[index].Status, _engine.options);

			if(!(_entries[index].Timestamp - _entries[startIndex].Timestamp >= requiredDuration))
				return;

			// IsNearStatic stops UpdateStationaryState from integrating this entry.
			_entries[index].IsNearStatic = true;

			switch(_entries[index].Status)
			{
				case StatusFlag.Waiting_for_valid_first_location:
					_currentFlag = StatusFlag.Waiting_to_start_moving;
					_updatePending = true;
					_statusChanged = true;

					// The first block starts one dead band into the run and gets its Stage when
					// motion starts; the mean acceleration up to now is kept in VectorCache and
					// gives a first ReferenceQuat.
					var firstBlock = new TrackSample();
					firstBlock.IsValid = true;
					firstBlock.Count = startIndex + _deadBandSizeMilliSec;
					_pauses.Add(firstBlock);

					double[] gravity = GetMeanAccel(_pauses.Last().Count, index);
					_result.VectorCache.Add(gravity);
					_result.ReferenceQuat = RotationMath.OrientationFromAxis(gravity, 0, 1);

					MarkRangeForUpdateEnumeration(firstBlock.Count, false, _currentFlag);
					break;

				case StatusFlag.Waiting_for_valid_pause_location:
					// The run must reach past one dead band from its start in entries, otherwise
					// no pause is made yet.
					if(startIndex + _deadBandSizeMilliSec >= index)
						break;

					_currentFlag = StatusFlag.Waiting_to_restart_moving;
					_statusChanged = true;
					_updatePending = true;

					var pause = new TrackSample();
					pause.IsLocked = true;
					pause.Count = startIndex + _deadBandSizeMilliSec;
					pause.Stage = FindIndexAtOrAfterTime(_entries[pause.Count].Timestamp + _engine.options.MinDurationPL);
					pause.Minimum = _entries[pause.Count].Timestamp;
					pause.Maximum = _entries[pause.Stage].Timestamp;
					// Pauses made in ignore mode are flagged IsEnabled, which CompleteSegment and
					// DiscardIgnoredSegments read to skip them.
					pause.IsEnabled = _isIgnoring;
					_pauses.Add(pause);
					CompleteSegment(pause);

					// A deferred TryEndIgnoring takes effect now, after the pause has been
					// completed under ignore mode.
					if(!_stopIgnoringPending)
						break;

					_stopIgnoringPending = false;
					_isIgnoring = false;
					_engine.gyroProcessor.StopIgnoring();
					break;

				case StatusFlag.Waiting_to_restart_moving:
				case StatusFlag.Waiting_for_valid_second_location:
					// At a second location the measurement completes only with AutoFinish;
					// otherwise the state stays as it is.
					if(_engine.options.AutoFinish)
					{
						_currentFlag = StatusFlag.Measurement_complete;
						_updatePending = true;
						_statusChanged = true;
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Called for each non-static entry; reacts only when the current state is waiting for
		/// motion, and returns the index the walk should continue from, which is the entry itself
		/// when nothing is to be re-analysed.
		/// </summary>
		private int HandleMotionStart(int index)
		{
			StatusFlag status = _currentFlag;

			if(status == StatusFlag.Waiting_to_start_moving)
			{
				_currentFlag = _engine.options.MeasurementType == 0 ? StatusFlag.Waiting_for_valid_calibration_location : StatusFlag.Waiting_for_valid_pause_location;
				_updatePending = true;
				_statusChanged = true;

				// The first block ends one dead band before motion was seen; if it is longer than
				// MaxDurationFL its start moves forward so only the last MaxDurationFL is kept.
				_pauses[0].Stage = index - _deadBandSizeMilliSec;
				if(_entries[_pauses[0].Stage].Timestamp - _entries[_pauses[0].Count].Timestamp > _engine.options.MaxDurationFL)
				{
					_pauses[0].Count = FindIndexAtOrAfterTime(_entries[_pauses[0].Stage].Timestamp - _engine.options.MaxDurationFL);
				}
				_pauses[0].Minimum = _entries[_pauses[0].Count].Timestamp;
				_pauses[0].Maximum = _entries[_pauses[0].Stage].Timestamp;
				// A crash warning raised before motion started is discarded.
				_warning_crashImpact = null;

				MarkRangeForUpdateEnumeration(_pauses[0].Stage, true, _currentFlag);

				double[] gravity = GetMeanAccel(_pauses[0].Count, _pauses[0].Stage);
				_pauses[0].Weight = RotationMath.Norm(gravity);
				_pauses[0].Offsets = gravity;

				// The block's mean acceleration seeds the initial orientation unless it lies
				// within TiltTolerance of the device x axis; then the whole analysis restarts in
				// restarted mode and 0 is returned so the walk begins again at the first entry.
				if(!IsNearlyUpright(gravity, TiltTolerance))
				{
					double[] quat = _engine.gyroProcessor.ComputeInitialOrientation(_pauses[0]);
					double[] euler = RotationMath.QuaternionToEuler(quat);

					for(int i = _pauses[0].Count; i <= _pauses[0].Stage; i++)
					{
						for(int u = 0; u < 4; u++)
						{
							_entries[i].AccelCalibration.Quat[u] = quat[u];
						}
						for(int u = 0; u < 3; u++)
						{
							_entries[i].AccelCalibration.Euler[u] = euler[u];
						}
					}

					// Entries after the block are flagged for re-analysis with the new status;
					// returning index does not rewind, so the walk continues after this entry.
					for(int i = _pauses[0].Stage + 1; i < _entries.Count; i++)
					{
						_entries[i].HasValidInput = true;
						_entries[i].Status = _currentFlag;
					}
					return index;
				}

				RestartMeasurement();
				_updatePending = true;
				return 0;
			}

			// Leaving a pause: a new valid segment runs from the last pause's first entry to one
			// dead band before motion, capped to MaxDurationFL as above, and becomes the starting
			// segment for the next drift correction.
			if(status == StatusFlag.Waiting_to_restart_moving)
			{
				_currentFlag = StatusFlag.Waiting_for_valid_pause_location;
				_statusChanged = true;
				_updatePending = true;

				TrackSample previous = _pauses.Last();
				var segment = new TrackSample();
				segment.Count = _pauses.Last().Count;
				segment.Stage = index - _deadBandSizeMilliSec;
				segment.IsValid = true;
				if(_entries[segment.Stage].Timestamp - _entries[segment.Count].Timestamp > _engine.options.MaxDurationFL)
				{
					segment.Count = FindIndexAtOrAfterTime(_entries[segment.Stage].Timestamp - _engine.options.MaxDurationFL);
				}
				segment.Minimum = _entries[segment.Count].Timestamp;
				segment.Maximum = _entries[segment.Stage].Timestamp;
				_warning_crashImpact = null;

				MarkRangeStatus(previous.Stage, segment.Stage, false);
				MarkRangeForUpdateEnumeration(segment.Stage, true, _currentFlag);

				segment.Offsets = GetMeanAccel(segment.Count, segment.Stage);
				segment.Weight = RotationMath.Norm(segment.Offsets);

				// Positions come from the first entry of the newest pause made outside ignore
				// mode, or are zero when there is none; for non-zero measurement types they are
				// copied over every entry from there to Stage.
				int baseIndex = previous.Count;
				double[] gyroPosition;
				double[] magPosition;
				TrackSample openPause = _pauses.FindLast(p => p.IsLocked && !p.IsEnabled);
				if(openPause != null)
				{
					gyroPosition = _entries[openPause.Count].GyroCalibration.Position;
					magPosition = _entries[openPause.Count].MagCalibration.Position;
					baseIndex = openPause.Count;
				}
				else
				{
					gyroPosition = new double[4];
					magPosition = new double[4];
				}

				if(_engine.options.MeasurementType != 0)
				{
					for(int i = baseIndex; i <= segment.Stage; i++)
					{
						for(int u = 0; u < 4; u++)
						{
							_entries[i].AccelCalibration.Position[u] = _entries[baseIndex].AccelCalibration.Position[u];
							_entries[i].GyroCalibration.Position[u] = gyroPosition[u];
							_entries[i].MagCalibration.Position[u] = magPosition[u];
						}
					}
				}

				_pauses.Add(segment);
				_engine.gyroProcessor.OnPauseStarted(segment);

				// Over the segment all motion terms are zeroed and positions held from the entry
				// before, so the stationary stretch adds no movement; entry segment.Count − 1 must
				// exist.
				for(int i = segment.Count; i <= segment.Stage; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						_entries[i].MagCalibration.LinearAccel[u] = 0;
						_entries[i].MagCalibration.WorldAccel[u] = 0;
						_entries[i].MagCalibration.Velocity[u] = 0;
						_entries[i].AccelCalibration.LinearAccel[u] = 0;
						_entries[i].AccelCalibration.WorldAccel[u] = 0;
						_entries[i].AccelCalibration.Velocity[u] = 0;
						_entries[i].GyroCalibration.Position[u] = _entries[i - 1].GyroCalibration.Position[u];
						_entries[i].MagCalibration.Position[u] = _entries[i - 1].MagCalibration.Position[u];
						_entries[i].AccelCalibration.Position[u] = _entries[i].GyroCalibration.Position[u];
					}
					_entries[i].GyroCalibration.Position[3] = _entries[i - 1].GyroCalibration.Position[3];
					_entries[i].MagCalibration.Position[3] = _entries[i - 1].MagCalibration.Position[3];
					_entries[i].AccelCalibration.Position[3] = _entries[i].GyroCalibration.Position[3];
				}

				// Everything after the segment is re-analysed under the new state, starting at the
				// returned Stage + 1.
				for(int i = segment.Stage + 1; i < _entries.Count; i++)
				{
					_entries[i].HasValidInput = true;
					_entries[i].Status = _currentFlag;
				}
				return segment.Stage + 1;
			}

			return index;
		}

		/// <summary>
		/// Restarts the analysis over the samples already held: timing and flags are reset as in
		/// Reset, _isRestarted is set, pauses and results are cleared and a new result keeps the
		/// old Tools. Each entry refreshes its output and status, the stationarity scan reruns from
		/// entry 0 and the gyro processor restarts; entries, calibration tags and pointCountMarks
		/// survive.
		/// </summary>
		internal void RestartMeasurement()
		{
			_SampleFreqAccel = _engine.options.DevModel.SampleFreq_Accel;
			_deltaTimeHalfMS = 1.0 / _SampleFreqAccel;
			_deltaTimeMS = _deltaTimeHalfMS * (1 + _engine.options.DevModel.gyroDtTolerance);
			_lastPointTime = -1;

			_updatePending = false;
			_statusChanged = false;
			_isStationary = false;
			_isIgnoring = false;
			_stopIgnoringPending = false;

			_warning_crashImpact = null;
			_interpolatedCount = 0;
			_isRestarted = true;
			_engine.debugFlag = true;

			_deadBandSizeMilliSec = (int)Math.Round(_engine.options.DeadBandTime / _deltaTimeHalfMS);
			_noJerkwindowSize = (int)Math.Round(_engine.options.NoJerkWindow * _SampleFreqAccel);

			_analysisIndex0 = 0;
			_stationaryCount = 0;

			_currentFlag = _engine.isDefaultMode ? StatusFlag.Waiting_for_valid_calibration_location : StatusFlag.Waiting_for_valid_first_location;
			_currentResultFlag = true;

			BravodexResult result = new BravodexResult();
			result.Device = _engine.options.DevModel;
			result.ProjectionModeSetting = _engine.options.ProjectionMode;
			result.FlagGimbalFix = true;
			result.Tools = _result.Tools;
			result.Mode = _engine.options.MeasurementType;
			_result = result;

			_pauses.Clear();
			_internalResults.Clear();

			InitFilters();

			foreach(MotionState e in _entries)
			{
				e.UpdateOutput();
				e.HasCalibration = _currentResultFlag;
				e.Status = _currentFlag;
			}

			ScanStationarity();
			_engine.gyroProcessor.Restart();
		}

		/// <summary>
		/// Corrects the movement from previous.Stage to the end of the current pause so that
		/// acceleration and velocity average to zero over the pause, then integrates position. Each
		/// stage writes its corrected values to MagCalibration, and the next stage builds on them
		/// in GyroCalibration, which keeps the values before that stage's correction; each offset
		/// is spread over the gap between the two segments.
		/// </summary>
		internal void ApplyDriftCorrection(TrackSample previous, TrackSample current)
		{
			// Example: previous.Stage 100 and a pause from 150 to 199 give gapLength 49 and
			// pauseLength 50.
			int pauseLength = current.Stage - current.Count + 1;
			int gapLength = current.Count - previous.Stage - 1;
			double[] rateMagnitudes = null;
			double rateTotal = 0;

			// Gyro rate magnitudes over the gap serve as weights when a new algorithm is selected.
			if(_engine.options.AbfHSUseNewAlgo || _engine.options.AlfHSUseNewAlgo)
			{
				rateMagnitudes = new double[gapLength];
				for(int i = previous.Stage + 1; i < current.Count; i++)
				{
					double rate = RotationMath.Norm(_engine.gyroProcessor.GetAngularRateAt(_entries[i].Timestamp));
					rateTotal += rate;
					rateMagnitudes[i - (previous.Stage + 1)] = rate;
				}
			}

			if(!_engine.options.AbfHSUseNewAlgo)
			{
				for(int i = previous.Stage; i <= current.Stage; i++)
				{
					double[] quat = _engine.gyroProcessor.GetCorrectedOrientationAt(_entries[i].Timestamp);
					// Entries without a corrected orientation keep their earlier values.
					if(quat != null)
					{
						_entries[i].GyroCalibration.Quat = quat;
						_entries[i].GyroCalibration.Euler = RotationMath.QuaternionToEuler(quat);
						_entries[i].GyroCalibration.Matrix = RotationMath.QuaternionToMatrix(quat);
						_entries[i].GyroCalibration.LinearAccel = RotationMath.TransformOffset(_entries[i].RawInput, _entries[i].GyroCalibration.Matrix, current.Weight);
					}
				}
			}
			else
			{
				// New algorithm: the weight in the gap blends from previous.Weight to
				// current.Weight by the share of rotation done so far. Example: rates 1, 2, 1
				// (total 4) give shares 0.25, 0.75 and 1.0, so weights 9.80 and 9.82 blend to
				// 9.805, 9.815 and 9.82.
				double fraction = 0;
				for(int i = previous.Stage; i <= current.Stage; i++)
				{
					double[] quat = _engine.gyroProcessor.GetCorrectedOrientationAt(_entries[i].Timestamp);
					if(quat != null)
					{
						_entries[i].GyroCalibration.Quat = quat;
						_entries[i].GyroCalibration.Euler = RotationMath.QuaternionToEuler(quat);
						_entries[i].GyroCalibration.Matrix = RotationMath.QuaternionToMatrix(quat);

						if(i == previous.Stage)
						{
							_entries[i].GyroCalibration.LinearAccel = RotationMath.TransformOffset(_entries[i].RawInput, _entries[i].GyroCalibration.Matrix, previous.Weight);
						}
						else if(i >= current.Count)
						{
							_entries[i].GyroCalibration.LinearAccel = RotationMath.TransformOffset(_entries[i].RawInput, _entries[i].GyroCalibration.Matrix, current.Weight);
						}
						else
						{
							fraction += rateMagnitudes[i - (previous.Stage + 1)] / rateTotal;
							double weight = previous.Weight * (1 - fraction) + current.Weight * fraction;
							_entries[i].GyroCalibration.LinearAccel = RotationMath.TransformOffset(_entries[i].RawInput, _entries[i].GyroCalibration.Matrix, weight);
						}
					}
				}
			}

			//acceleration offset from the mean over the current pause
			double[] sum = new double[3];
			for(int i = current.Count; i <= current.Stage; i++)
			{
				for(int u = 0; u < 3; u++)
				{
					sum[u] += _entries[i].GyroCalibration.LinearAccel[u];
				}
			}

			double[] accelOffset = new double[3];
			for(int u = 0; u < 3; u++)
			{
				// The negative mean of linear acceleration over the pause; adding it makes the
				// pause average zero.
				accelOffset[u] = -sum[u] / pauseLength;
			}

			// Crash checks start MinDurationFL after the previous segment, in whole samples.
			int crashCheckStart = previous.Stage + (int)(_engine.options.MinDurationFL / _deltaTimeHalfMS);

			if(!_engine.options.AbfHSUseNewAlgo)
			{
				// Old algorithm: a linear ramp that reaches the full offset at the last gap entry.
				// Example: gapLength 4 and offset −0.2 add −0.05, −0.1, −0.15 and −0.2.
				double[] step = RotationMath.DivideVector(accelOffset, gapLength);
				double[] correction = new double[] { step[0], step[1], step[2] };
				for(int i = previous.Stage + 1; i < current.Count; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						_entries[i].MagCalibration.LinearAccel[u] = _entries[i].GyroCalibration.LinearAccel[u] + correction[u];
						correction[u] += step[u];
					}

					// The low threshold sets a level 4 warning only when none is held; the high
					// threshold replaces any held warning below level 8, so a saturation warning
					// (level 10) is kept.
					if(RotationMath.Norm(_entries[i].MagCalibration.LinearAccel) > _engine.options.CrashImpactLowThreshold && i >= crashCheckStart && _warning_crashImpact == null)
					{
						_warning_crashImpact = new BravodexWarning() { WarningType = BravodexWarning.BravodexWarningType.CrashImpact, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, Timestamp = _entries[i].Timestamp };
					}
					if(RotationMath.Norm(_entries[i].MagCalibration.LinearAccel) > _engine.options.CrashImpactHighThreshold && i >= crashCheckStart)
					{
						if(_warning_crashImpact == null || _warning_crashImpact.LevelDetail < 8)
						{
							_warning_crashImpact = new BravodexWarning() { WarningType = BravodexWarning.BravodexWarningType.CrashImpact, LevelDetail = 8, Level = BravodexWarning.WarningLevel.Error, Timestamp = _entries[i].Timestamp };
						}
					}
				}
			}
			else
			{
				// New algorithm: the correction grows by each entry's share of the gap's rotation,
				// reaching the full offset at the gap end and changing most where the device
				// turns.
				double[] correction = new double[3];
				for(int i = previous.Stage + 1; i < current.Count; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						double delta = accelOffset[u] * rateMagnitudes[i - (previous.Stage + 1)] / rateTotal;
						correction[u] += delta;
						_entries[i].MagCalibration.LinearAccel[u] = _entries[i].GyroCalibration.LinearAccel[u] + correction[u];
					}

					if(RotationMath.Norm(_entries[i].MagCalibration.LinearAccel) > _engine.options.CrashImpactLowThreshold && i >= crashCheckStart && _warning_crashImpact == null)
					{
						_warning_crashImpact = new BravodexWarning() { WarningType = BravodexWarning.BravodexWarningType.CrashImpact, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, Timestamp = _entries[i].Timestamp };
					}
					if(RotationMath.Norm(_entries[i].MagCalibration.LinearAccel) > _engine.options.CrashImpactHighThreshold && i >= crashCheckStart)
					{
						if(_warning_crashImpact == null || _warning_crashImpact.LevelDetail < 8)
						{
							_warning_crashImpact = new BravodexWarning() { WarningType = BravodexWarning.BravodexWarningType.CrashImpact, LevelDetail = 8, Level = BravodexWarning.WarningLevel.Error, Timestamp = _entries[i].Timestamp };
						}
					}
				}
			}

			// Pause entries get the full offset.
			for(int i = current.Count; i <= current.Stage; i++)
			{
				for(int u = 0; u < 3; u++)
				{
					_entries[i].MagCalibration.LinearAccel[u] = _entries[i].GyroCalibration.LinearAccel[u] + accelOffset[u];
				}
			}

			// World acceleration is rebuilt from the corrected linear acceleration through each
			// entry's orientation matrix.
			for(int i = previous.Stage + 1; i <= current.Stage; i++)
			{
				_entries[i].GyroCalibration.WorldAccel = RotationMath.RowVectorTimesMatrix(_entries[i].MagCalibration.LinearAccel, _entries[i].GyroCalibration.Matrix);
			}

			//world acceleration offset from the mean over the current pause
			sum[0] = 0;
			sum[1] = 0;
			sum[2] = 0;
			for(int i = current.Count; i <= current.Stage; i++)
			{
				for(int u = 0; u < 3; u++)
				{
					sum[u] += _entries[i].GyroCalibration.WorldAccel[u];
				}
			}

			double[] worldOffset = new double[3];
			for(int u = 0; u < 3; u++)
			{
				worldOffset[u] = -sum[u] / pauseLength;
			}

			bool hasJerk = false;
			double[] jerkTotal = new double[3];
			// A linear ramp of the world-frame offset; velocity is integrated from the corrected
			// world acceleration, starting from the velocity held at previous.Stage.
			double[] worldStep = RotationMath.DivideVector(worldOffset, gapLength);
			double[] worldCorrection = new double[] { worldStep[0], worldStep[1], worldStep[2] };

			for(int i = previous.Stage + 1; i < current.Count; i++)
			{
				for(int u = 0; u < 3; u++)
				{
					_entries[i].MagCalibration.WorldAccel[u] = _entries[i].GyroCalibration.WorldAccel[u] + worldCorrection[u];
					worldCorrection[u] += worldStep[u];
				}
				_entries[i].GyroCalibration.Velocity = RotationMath.AddScaled(_entries[i].MagCalibration.WorldAccel, _entries[i].PreviousTimestamp, _entries[i - 1].GyroCalibration.Velocity);

				// Jerk is the per-axis squared change in corrected world acceleration, recorded
				// only after the first _noJerkwindowSize gap entries; one entry whose jerk norm
				// reaches JerkThreshold enables jerk weighting.
				if(i > previous.Stage + _noJerkwindowSize)
				{
					double[] difference = RotationMath.SubtractVectors(_entries[i].MagCalibration.WorldAccel, _entries[i - 1].MagCalibration.WorldAccel);
					for(int u = 0; u < 3; u++)
					{
						_entries[i].GyroCalibration.Jerk[u] = Math.Abs(difference[u] * difference[u]);
						jerkTotal[u] += _entries[i].GyroCalibration.Jerk[u];
					}
					if(RotationMath.Norm(_entries[i].GyroCalibration.Jerk) >= _engine.options.JerkThreshold)
					{
						hasJerk = true;
					}
				}
			}

			// Pause entries take the world correction as it stands after the ramp.
			for(int i = current.Count; i <= current.Stage; i++)
			{
				for(int u = 0; u < 3; u++)
				{
					_entries[i].MagCalibration.WorldAccel[u] = _entries[i].GyroCalibration.WorldAccel[u] + worldCorrection[u];
				}
				_entries[i].GyroCalibration.Velocity = RotationMath.AddScaled(_entries[i].MagCalibration.WorldAccel, _entries[i].PreviousTimestamp, _entries[i - 1].GyroCalibration.Velocity);
			}

			for(int u = 0; u < 3; u++)
			{
				// An axis with no jerk gets a total of 1 so the jerk weighting does not divide by
				// zero and adds nothing on that axis.
				if(jerkTotal[u] == 0)
				{
					jerkTotal[u] = 1;
				}
			}

			//velocity offset
			double[] velocityOffset = new double[3];
			// VErrMode 0 averages velocity over the dead band just before the pause (DeadBandTime
			// 0.1 at 100 Hz averages entries current.Count − 10 to current.Count − 1); other modes
			// average over the pause itself.
			if(_engine.options.VErrMode == 0)
			{
				int deadBandCount = (int)Math.Floor(_engine.options.DeadBandTime / _deltaTimeHalfMS);
				sum[0] = 0;
				sum[1] = 0;
				sum[2] = 0;
				for(int i = current.Count - deadBandCount; i < current.Count; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						sum[u] += _entries[i].GyroCalibration.Velocity[u];
					}
				}
				for(int u = 0; u < 3; u++)
				{
					velocityOffset[u] = -sum[u] / deadBandCount;
				}
			}
			else
			{
				sum[0] = 0;
				sum[1] = 0;
				sum[2] = 0;
				for(int i = current.Count; i <= current.Stage; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						sum[u] += _entries[i].GyroCalibration.Velocity[u];
					}
				}
				for(int u = 0; u < 3; u++)
				{
					velocityOffset[u] = -sum[u] / pauseLength;
				}
			}

			BravodexEngineOptions.VHS2ModeEnum mode = _engine.options.VHS2Mode;
			// Jerk weighting falls back to acceleration-magnitude weighting when no entry reached
			// the jerk threshold.
			if(mode == BravodexEngineOptions.VHS2ModeEnum.Jerk && !hasJerk)
			{
				mode = BravodexEngineOptions.VHS2ModeEnum.AccelMagnitude;
			}

			// Jerk mode: each axis's correction grows with the entry's share of that axis's total
			// jerk, so velocity is corrected where the acceleration changed sharply.
			if(mode == BravodexEngineOptions.VHS2ModeEnum.Jerk)
			{
				double[] correction = new double[3];
				for(int i = previous.Stage + 1; i < current.Count; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						double delta = velocityOffset[u] * _entries[i].GyroCalibration.Jerk[u] / jerkTotal[u];
						correction[u] += delta;
						_entries[i].MagCalibration.Velocity[u] = _entries[i].GyroCalibration.Velocity[u] + correction[u];
					}
				}
				for(int i = current.Count; i <= current.Stage; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						_entries[i].MagCalibration.Velocity[u] = _entries[i].GyroCalibration.Velocity[u] + correction[u];
					}
				}
			}
			else if(mode == BravodexEngineOptions.VHS2ModeEnum.Linear)
			{
				// Linear mode ramps the velocity offset evenly across the gap.
				double[] step = RotationMath.DivideVector(velocityOffset, gapLength);
				double[] correction = new double[] { step[0], step[1], step[2] };
				for(int i = previous.Stage + 1; i < current.Count; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						_entries[i].MagCalibration.Velocity[u] = _entries[i].GyroCalibration.Velocity[u] + correction[u];
						correction[u] += step[u];
					}
				}
				for(int i = current.Count; i <= current.Stage; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						_entries[i].MagCalibration.Velocity[u] = _entries[i].GyroCalibration.Velocity[u] + correction[u];
					}
				}
			}
			else if(mode == BravodexEngineOptions.VHS2ModeEnum.AccelMagnitude)
			{
				// Acceleration-magnitude mode weights each entry by its share of the axis's total
				// absolute corrected world acceleration.
				double[] magnitudeTotal = new double[3];
				for(int i = previous.Stage + 1; i < current.Count; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						magnitudeTotal[u] += Math.Abs(_entries[i].MagCalibration.WorldAccel[u]);
					}
				}

				double[] correction = new double[3];
				for(int i = previous.Stage + 1; i < current.Count; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						double delta = velocityOffset[u] * Math.Abs(_entries[i].MagCalibration.WorldAccel[u]) / magnitudeTotal[u];
						correction[u] += delta;
						_entries[i].MagCalibration.Velocity[u] = _entries[i].GyroCalibration.Velocity[u] + correction[u];
					}
				}
				for(int i = current.Count; i <= current.Stage; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						_entries[i].MagCalibration.Velocity[u] = _entries[i].GyroCalibration.Velocity[u] + correction[u];
					}
				}
			}

			// When enabled, an axis whose velocity at the pause start is still large and whose
			// acceleration shows a step in the gap has its velocity correction replaced by
			// CorrectDiscontinuity.
			if(_engine.options.VHS2DiscontinuityOverride)
			{
				for(int u = 0; u < 3; u++)
				{
					int discontinuity = FindDiscontinuity(u, previous, current);
					if(discontinuity > 0)
					{
						CorrectDiscontinuity(u, discontinuity, previous, current);
					}
				}
			}

			// Position integrates the corrected velocity over the gap.
			for(int i = previous.Stage + 1; i < current.Count; i++)
			{
				_entries[i].GyroCalibration.Position = RotationMath.ExtendWithNorm(_entries[i].MagCalibration.Velocity, _entries[i].PreviousTimestamp, _entries[i - 1].GyroCalibration.Position, _engine.options.DevModel.ImuToMeasPoint);
			}

			// MagCalibration.Position becomes the measurement offset relative to the orientation
			// just after the first block, rotated in turn by ImuBFCorrectQ, that reference
			// quaternion and the fixed quaternion upAxis; its fourth element holds the norm.
			double[] upAxis = new double[] { 0, 0, 1, 0 };
			for(int i = previous.Stage + 1; i < current.Count; i++)
			{
				double[] offset = BravodexExtensions.ComputeMeasurementOffset(_engine.options.DevModel, _entries[i].GyroCalibration.Position, _entries[_pauses[0].Stage + 1].GyroCalibration.Quat, _entries[i].GyroCalibration.Quat, _isRestarted);
				double[] position = RotationMath.RotateVector(RotationMath.RotateVector(RotationMath.RotateVector(offset, _engine.options.DevModel.ImuBFCorrectQ, true), _entries[_pauses[0].Stage + 1].GyroCalibration.Quat, false), upAxis, false);
				for(int u = 0; u < 3; u++)
				{
					_entries[i].MagCalibration.Position[u] = position[u];
				}
				_entries[i].MagCalibration.Position[3] = RotationMath.Norm(position);
			}

			// Within the pause both positions are held at the last gap entry's values.
			for(int i = current.Count; i < current.Stage; i++)
			{
				for(int u = 0; u < 4; u++)
				{
					_entries[i].GyroCalibration.Position[u] = _entries[current.Count - 1].GyroCalibration.Position[u];
					_entries[i].MagCalibration.Position[u] = _entries[current.Count - 1].MagCalibration.Position[u];
				}
			}
		}

		/// <summary>
		/// Looks for a step in one axis of corrected world acceleration across the gap, but only
		/// when that axis's velocity at the pause start reaches VHS2DiscontinuityMinVOffset.
		/// Searching backwards from the pause, it returns the later index of the first pair whose
		/// difference reaches VHS2DiscontinuityMinAStep, or −1. Example: a jump between entries 140
		/// and 141 returns 141.
		/// </summary>
		internal int FindDiscontinuity(int axis, TrackSample previous, TrackSample current)
		{
			int result = -1;

			if(Math.Abs(_entries[current.Count].GyroCalibration.Velocity[axis]) >= _engine.options.VHS2DiscontinuityMinVOffset)
			{
				for(int i = current.Count - 1; i > previous.Stage; i--)
				{
					if(Math.Abs(_entries[i].MagCalibration.WorldAccel[axis] - _entries[i + 1].MagCalibration.WorldAccel[axis]) >= _engine.options.VHS2DiscontinuityMinAStep)
					{
						return i + 1;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Puts the whole residual velocity of one axis on the step at index: before it the
		/// uncorrected velocity is kept, and from it to the entry before current.Stage the velocity
		/// at the pause start is subtracted. Example: a residual of 0.3 lowers every velocity from
		/// the step on by 0.3, bringing the pause start to zero.
		/// </summary>
		internal void CorrectDiscontinuity(int axis, int index, TrackSample previous, TrackSample current)
		{
			for(int i = previous.Stage; i < index; i++)
			{
				_entries[i].MagCalibration.Velocity[axis] = _entries[i].GyroCalibration.Velocity[axis];
			}

			double offset = _entries[current.Count].GyroCalibration.Velocity[axis];
			for(int i = index; i < current.Stage; i++)
			{
				_entries[i].MagCalibration.Velocity[axis] = _entries[i].GyroCalibration.Velocity[axis] - offset;
			}
		}

		/// <summary>
		/// Builds the result point for the newest pause from the movement between the previous
		/// valid segment's Stage and the pause's first entry, and attaches warnings for movement
		/// time, pitch and roll swing, crash impact, gyro warnings, low speed, dithering and body
		/// yaw. On the first call a start point at the previous segment is added first, and flight
		/// points, if enabled, are added before the pause point so they precede it in
		/// _internalResults.
		/// </summary>
		internal void CreatePausePoint()
		{
			TrackSample lastPause = _pauses.Last();
			// The previous segment is the latest IsValid one with a lower SequenceId, where the
			// movement began.
			TrackSample previousPause = _pauses.FindLast(p => p.IsValid && p.SequenceId < lastPause.SequenceId);
			double fullTurn = 2 * Math.PI;

			double minPitch = double.MaxValue;
			double maxPitch = double.MinValue;
			double minRoll = double.MaxValue;
			double maxRoll = double.MinValue;

			for(int i = previousPause.Stage + 1; i <= lastPause.Count; i++)
			{
				// Roll is unwrapped in place: a jump of more than π from the entry before is
				// undone by one full turn. Example: 3.1 followed by −3.1 gives a step of −6.2, so
				// −3.1 becomes about 3.18. Pitch is not unwrapped.
				double rollStep = _entries[i].GyroCalibration.Euler[2] - _entries[i - 1].GyroCalibration.Euler[2];
				if(rollStep > Math.PI)
				{
					_entries[i].GyroCalibration.Euler[2] -= fullTurn;
				}
				else if(rollStep < -Math.PI)
				{
					_entries[i].GyroCalibration.Euler[2] += fullTurn;
				}

				if(_entries[i].GyroCalibration.Euler[2] > maxRoll)
				{
					maxRoll = _entries[i].GyroCalibration.Euler[2];
				}
				if(_entries[i].GyroCalibration.Euler[2] < minRoll)
				{
					minRoll = _entries[i].GyroCalibration.Euler[2];
				}
				if(_entries[i].GyroCalibration.Euler[1] > maxPitch)
				{
					maxPitch = _entries[i].GyroCalibration.Euler[1];
				}
				if(_entries[i].GyroCalibration.Euler[1] < minPitch)
				{
					minPitch = _entries[i].GyroCalibration.Euler[1];
				}
			}

			double pitchRange = maxPitch - minPitch;
			double rollRange = maxRoll - minRoll;
			double pitchChange = Math.Abs(_entries[lastPause.Count].GyroCalibration.Euler[1] - _entries[previousPause.Stage].GyroCalibration.Euler[1]);
			double rollChange = Math.Abs(_entries[lastPause.Count].GyroCalibration.Euler[2] - _entries[previousPause.Stage].GyroCalibration.Euler[2]);

			// If the net pitch or roll change between the movement's ends exceeds
			// ExcessPitchRollLimit0, option 0 suppresses the swing check by zeroing both ranges
			// and option 2 subtracts the net change so only the excursion beyond it counts; other
			// options leave the ranges unchanged.
			if(pitchChange > _engine.options.ExcessPitchRollLimit0 || rollChange > _engine.options.ExcessPitchRollLimit0)
			{
				switch(_engine.options.ExcessPitchRollOption)
				{
					case 0:
						pitchRange = 0;
						rollRange = 0;
						break;
					case 2:
						pitchRange -= pitchChange;
						rollRange -= rollChange;
						break;
				}
			}

			BravodexInternalPoint point = new BravodexInternalPoint();
			point.ID = lastPause.SequenceId;
			point.Tag = _calTag_Current;
			point.IsPausePoint = true;
			// Movement time runs from the end of the previous segment to the start of this pause,
			// which is also the point's timestamp.
			point.MovementTime = lastPause.Minimum - previousPause.Maximum;
			point.Timestamp = lastPause.Minimum;
			point.Quat = _entries[lastPause.Count].GyroCalibration.Quat;
			point.Quat_PreHS = _entries[lastPause.Count].AccelCalibration.Quat;

			double[] reference = _entries[_pauses[0].Stage].GyroCalibration.Quat;
			// Point frames are relative to the orientation at the first block's last entry.
			BravodexExtensions.AssignPointFrames(_engine.options.DevModel, ref point, _entries[lastPause.Count].GyroCalibration.Position, reference, point.Quat, _isRestarted);

			// The first pause point needs a predecessor for movementRange, so a start point at the
			// previous segment with zero coordinates is added.
			if(_internalResults.Count == 0)
			{
				BravodexInternalPoint startPoint = new BravodexInternalPoint();
				startPoint.ID = previousPause.SequenceId;
				startPoint.IsPausePoint = true;
				startPoint.MovementTime = 0;
				startPoint.Timestamp = previousPause.Maximum;
				startPoint.Quat = _entries[previousPause.Stage].GyroCalibration.Quat;
				startPoint.Quat_PreHS = _entries[previousPause.Stage].AccelCalibration.Quat;
				startPoint.XYZ_BF = new double[3];
				startPoint.XYZ_LF = new double[3];
				startPoint.XYZ_RawPreHS = new double[3];
				_internalResults.Add(startPoint);
			}

			// The step is the index this point will take in _internalResults.
			int currentStep = _internalResults.Count;

			point.XYZ_RawPreHS = BravodexExtensions.ComputeMeasurementOffset(_engine.options.DevModel, _entries[lastPause.Count].AccelCalibration.Position, _entries[_pauses[0].Stage].AccelCalibration.Quat, _entries[lastPause.Count].AccelCalibration.Quat, _isRestarted);

			// Above MaxMoveTimeWarn a warning is added, raised to an error from MaxMoveTimeError
			// on.
			if(point.MovementTime > _engine.options.MaxMoveTimeWarn)
			{
				if(point.MovementTime >= _engine.options.MaxMoveTimeError)
				{
					point.Warnings.Add(new BravodexWarning() { PointID = point.ID, LevelDetail = 10, Level = BravodexWarning.WarningLevel.Error, WarningType = BravodexWarning.BravodexWarningType.Time, Timestamp = point.Timestamp, Step = currentStep });
				}
				else
				{
					point.Warnings.Add(new BravodexWarning() { PointID = point.ID, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, WarningType = BravodexWarning.BravodexWarningType.Time, Timestamp = point.Timestamp, Step = currentStep });
				}
			}

			if(pitchRange > _engine.options.ExcessPitchRollLimit1 ||
				rollRange > _engine.options.ExcessPitchRollLimit1 ||
				pitchRange + rollRange > _engine.options.ExcessPitchRollLimit2)
			{
				point.Warnings.Add(new BravodexWarning() { PointID = point.ID, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, WarningType = BravodexWarning.BravodexWarningType.ExcessPitchRoll, Timestamp = point.Timestamp, Step = currentStep });
			}

			// The held crash warning is attached to this point only and then cleared.
			if(_warning_crashImpact != null)
			{
				_warning_crashImpact.PointID = point.ID;
				_warning_crashImpact.UpdatePeriod(previousPause.Maximum, lastPause.Minimum);
				_warning_crashImpact.Step = currentStep;
				point.Warnings.Add(_warning_crashImpact);
				_warning_crashImpact = null;
			}

			BravodexWarning pending = _engine.gyroProcessor.GetPendingWarning(true);
			if(pending != null)
			{
				pending.PointID = point.ID;
				pending.UpdatePeriod(previousPause.Maximum, lastPause.Minimum);
				pending.Step = currentStep;
				point.Warnings.Add(pending);
			}

			// distance is the path length of the corrected position, movementRange the straight
			// distance from the previous result, and speed is path length over movement time less
			// AverageSpeedTimeAllowance. Example: 1.2 over 3 s with an allowance of 1 s gives 0.6.
			double distance = ComputePathLength(previousPause.Stage, lastPause.Count);
			double movementRange = RotationMath.Norm(RotationMath.SubtractVectors(point.XYZ_LF, _internalResults.Last().XYZ_LF));
			double movementSpeed = distance / (point.MovementTime - _engine.options.AverageSpeedTimeAllowance);

			// The low-speed check applies only to long movements; ranges beyond
			// AverageSpeedMinDistance2 use threshold 2, shorter ones beyond
			// AverageSpeedMinDistance1 use threshold 1.
			if(point.MovementTime > _engine.options.AverageSpeedMinTime)
			{
				if(movementRange > _engine.options.AverageSpeedMinDistance2)
				{
					if(movementSpeed < _engine.options.AverageSpeedLowThreshold2)
					{
						point.Warnings.Add(new BravodexWarning() { PointID = point.ID, WarningType = BravodexWarning.BravodexWarningType.LowSpeed, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, Timestamp = point.Timestamp, Step = currentStep });
					}
				}
				else if(movementRange > _engine.options.AverageSpeedMinDistance1 && movementSpeed < _engine.options.AverageSpeedLowThreshold1)
				{
					point.Warnings.Add(new BravodexWarning() { PointID = point.ID, WarningType = BravodexWarning.BravodexWarningType.LowSpeed, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, Timestamp = point.Timestamp, Step = currentStep });
				}
			}

			// ditheringSpeed is the norm of the mean velocity vector over the last
			// DitheringThresholdTime before the pause; a long, wide movement that ends with little
			// net velocity gets a dithering warning.
			int ditheringStart = FindIndexBeforeTime(_entries[lastPause.Count].Timestamp - _engine.options.DitheringThresholdTime);
			double[] velocitySum = new double[3];
			int divisor = 0;
			for(int i = ditheringStart; i < lastPause.Count; i++)
			{
				for(int u = 0; u < 3; u++)
				{
					velocitySum[u] += _entries[i].MagCalibration.Velocity[u];
				}
				divisor++;
			}
			double ditheringSpeed = RotationMath.Norm(velocitySum) / divisor;

			if(point.MovementTime > _engine.options.DitheringThresholdTime
					&& movementRange > _engine.options.DitheringThresholdTime * _engine.options.DitheringThresholdSpeed
					&& ditheringSpeed < _engine.options.DitheringThresholdSpeed)
			{
				// The angle between the up direction and the up direction rotated by the point's
				// orientation picks the type: under 20 or over 160 degrees gives the horizontal
				// warning, anything between the other one.
				double angle = Math.Acos(RotationMath.DotProduct(RotationMath.Normalize(RotationMath.RotateVector(_upDirection, point.Quat, false)), _upDirection)) * 180 / Math.PI;
				if(angle < 20 || angle > 160)
				{
					point.Warnings.Add(new BravodexWarning() { PointID = point.ID, WarningType = BravodexWarning.BravodexWarningType.DitheringHorizontal, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, Timestamp = point.Timestamp, Step = currentStep });
				}
				else
				{
					point.Warnings.Add(new BravodexWarning() { PointID = point.ID, WarningType = BravodexWarning.BravodexWarningType.DitheringOther, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, Timestamp = point.Timestamp, Step = currentStep });
				}
			}

			if(_engine.gyroProcessor.GetMaxBodyZRotation() > _engine.options.MaxBodyZRotationThreshold)
			{
				point.Warnings.Add(new BravodexWarning() { PointID = point.ID, WarningType = BravodexWarning.BravodexWarningType.ExcessBodyYaw, LevelDetail = 4, Level = BravodexWarning.WarningLevel.Warning, Timestamp = point.Timestamp, Step = currentStep });
			}

			if(_engine.options.FlightPointsEnabled)
			{
				CreateFlightPoints(point, previousPause.Stage, lastPause.Count, reference);
			}

			_internalResults.Add(point);
		}

		/// <summary>
		/// Sums the distances between consecutive corrected positions from startIndex to endIndex
		/// inclusive; equal indexes give 0.
		/// </summary>
		internal double ComputePathLength(int startIndex, int endIndex)
		{
			double result = 0;
			double[] last = _entries[startIndex].MagCalibration.Position;

			for(int i = startIndex + 1; i <= endIndex; i++)
			{
				double[] difference = RotationMath.SubtractVectors(last, _entries[i].MagCalibration.Position);
				result += RotationMath.Norm(difference);
				last = _entries[i].MagCalibration.Position;
			}

			return result;
		}

		/// <summary>
		/// Rebuilds the published result from the current results and pauses; needs at least one
		/// pause whose Stage is a valid entry for the reference orientation. Each call appends the
		/// newest pause's mean acceleration to VectorCache, so repeated calls add repeated vectors.
		/// </summary>
		internal void FinalizeResult()
		{
			_result.UtcTime = DateTime.UtcNow;
			_result.FlagGimbalFix = _isRestarted;
			_result.TotalTime = 0;
			_result.ReferenceQuat = _entries[_pauses[0].Stage].GyroCalibration.Quat;
			_result.InternalPoints = _internalResults;
			_result.FlagFlightPoints = _engine.options.FlightPointsEnabled;
			_result.VectorCache.Add(GetMeanAccel(_pauses.Last().Count, _pauses.Last().Stage));

			_result.CalculatePoints();

			_updatePending = true;
		}

		/// <summary>
		/// Sets HasCalibration over startIndex to endIndex inclusive and makes the value the
		/// default stamped on samples appended later.
		/// </summary>
		private void MarkRangeStatus(int startIndex, int endIndex, bool value)
		{
			_currentResultFlag = value;
			for(int i = startIndex; i <= endIndex; i++)
			{
				_entries[i].HasCalibration = value;
			}
		}

		/// <summary>
		/// Like MarkRangeStatus but to the end of the list and also restamping status, so entries
		/// buffered ahead of the analysis follow the new state.
		/// </summary>
		private void MarkRangeForUpdateEnumeration(int startIndex, bool val, StatusFlag status)
		{
			_currentResultFlag = val;
			for(int i = startIndex; i < _entries.Count; i++)
			{
				_entries[i].HasCalibration = val;
				_entries[i].Status = status;
			}
		}

		/// <summary>
		/// Picks flight-point entries over the movement by time or by distance; any other step mode
		/// adds none. Each flight point carries the pause point's ID and tag, so removing that ID
		/// removes them too, and its XYZ_RawPreHS is zero.
		/// </summary>
		private void CreateFlightPoints(BravodexInternalPoint pausePoint, int startIndex, int endIndex, double[] reference)
		{
			List<int> indexes = null;

			switch(_engine.options.stepMode)
			{
				case BravodexEngineOptions.FlightPointStepMode.Time:
					indexes = UpdatedEntriesByDeltaTime(startIndex, endIndex);
					break;
				case BravodexEngineOptions.FlightPointStepMode.Distance:
					indexes = UpdatedEntriesByDistance(startIndex, endIndex);
					break;
			}

			if(indexes == null)
				return;

			foreach(int index in indexes)
			{
				BravodexInternalPoint mp = new BravodexInternalPoint();
				mp.ID = pausePoint.ID;
				mp.Tag = _calTag_Current;
				mp.IsFlightPoint = true;
				mp.MovementTime = 0;
				mp.Timestamp = _entries[index].Timestamp;
				mp.Quat = _entries[index].GyroCalibration.Quat;
				mp.Quat_PreHS = _entries[index].AccelCalibration.Quat;

				BravodexExtensions.AssignPointFrames(_engine.options.DevModel, ref mp, _entries[index].GyroCalibration.Position, reference, mp.Quat, _isRestarted);

				mp.XYZ_RawPreHS = new double[3];

				_internalResults.Add(mp);
			}
		}

		/// <summary>
		/// Starts with startIndex and adds an entry each time the accumulated path reaches
		/// stepSize, choosing whichever of the two entries around the crossing is closer; the sum
		/// then restarts from zero, dropping the overshoot. Example: stepSize 0.5 crossed between
		/// 0.45 and 0.58 picks the earlier entry, since 0.05 &lt; 0.08. endIndex itself is never
		/// chosen.
		/// </summary>
		private List<int> UpdatedEntriesByDistance(int startIndex, int endIndex)
		{
			List<int> result = new List<int>();
			result.Add(startIndex);

			double distance = 0;
			double previousDistance = 0;

			for(int i = startIndex + 1; i < endIndex; i++)
			{
				double[] difference = RotationMath.SubtractVectors(_entries[i].MagCalibration.Position, _entries[i - 1].MagCalibration.Position);
				double step = Math.Sqrt(difference[0] * difference[0] + difference[1] * difference[1] + difference[2] * difference[2]);
				previousDistance = distance;
				distance += step;

				if(_engine.options.stepSize > previousDistance && _engine.options.stepSize <= distance)
				{
					if(_engine.options.stepSize - previousDistance < distance - _engine.options.stepSize)
					{
						result.Add(i - 1);
					}
					else
					{
						result.Add(i);
					}
					distance = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// Starts with startIndex and adds entry i − 1 once the mean of its elapsed time and entry
		/// i's, both measured from the last chosen entry, passes stepSize. Example: stepSize 0.1 at
		/// 0.01 s spacing: 0.09 and 0.10 do not qualify, 0.10 and 0.11 do, so the entry at 0.10 is
		/// chosen.
		/// </summary>
		private List<int> UpdatedEntriesByDeltaTime(int startIndex, int endIndex)
		{
			List<int> result = new List<int>();
			result.Add(startIndex);

			int lastIndex = startIndex;

			for(int i = startIndex + 1; i < endIndex; i++)
			{
				double previousElapsed = _entries[i - 1].Timestamp - _entries[lastIndex].Timestamp;
				double elapsed = _entries[i].Timestamp - _entries[lastIndex].Timestamp;

				if(_engine.options.stepSize - previousElapsed < elapsed - _engine.options.stepSize)
				{
					lastIndex = i - 1;
					result.Add(i - 1);
				}
			}
			return result;
		}

		/// <summary>
		/// True when the normalized vector's first component is close to ±1, that is when sqrt(1 −
		/// x²) is below tolerance. Example: x = 0.99 gives 0.141 and passes at 0.16; x = 0.98 gives
		/// 0.199 and fails.
		/// </summary>
		internal bool IsNearlyUpright(double[] vector, double tolerance = TiltTolerance)
		{
			bool result = false;
			double[] normalized = RotationMath.Normalize(vector);

			if(Math.Sqrt(1 - normalized[0] * normalized[0]) < tolerance)
			{
				result = true;
			}
			return result;
		}

		internal double GetMeanAccelMagnitude(int startIndex, int endIndex)
		{
			return RotationMath.Norm(GetMeanAccel(startIndex, endIndex));
		}

		/// <summary>
		/// Averages from the first entry at or after startTime to the entry before the first at or
		/// after endTime; the exception is thrown for an empty buffer or when endTime falls at or
		/// before the first entry.
		/// </summary>
		internal double[] GetMeanVectorBetween(double startTime, double endTime)
		{
			int startIndex = FindIndexAtOrAfterTime(startTime);
			int endIndex = FindIndexAtOrAfterTime(endTime) - 1;

			if(startIndex < 0 || endIndex < 0)
			{
				throw new Exception(StringDecryptor.GetString(15941) + startIndex.ToString(CultureInfo.InvariantCulture) + StringDecryptor.GetString(15956) + endIndex.ToString(CultureInfo.InvariantCulture));
			}
			return GetMeanAccel(startIndex, endIndex);
		}

		/// <summary>
		/// Per-axis mean over startIndex to endIndex inclusive, using filtered Reference values
		/// when OptionB is positive and raw input otherwise.
		/// </summary>
		internal double[] GetMeanAccel(int startIndex, int endIndex)
		{
			double[] result = new double[3];

			if(_engine.options.OptionB > 0)
			{
				for(int i = startIndex; i <= endIndex; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						result[u] += _entries[i].Reference[u];
					}
				}
			}
			else
			{
				for(int i = startIndex; i <= endIndex; i++)
				{
					for(int u = 0; u < 3; u++)
					{
						result[u] += _entries[i].RawInput[u];
					}
				}
			}

			int elemSize = endIndex - startIndex + 1;
			for(int u = 0; u < 3; u++)
			{
				result[u] /= elemSize;
			}
			return result;
		}

		/// <summary>
		/// Per-axis spread, maximum minus minimum, of the raw input over the inclusive range.
		/// </summary>
		internal double[] GetAccelRange(int startIndex, int endIndex)
		{
			double[] minimum = new double[] { double.MaxValue, double.MaxValue, double.MaxValue };
			double[] maximum = new double[] { double.MinValue, double.MinValue, double.MinValue };

			for(int i = startIndex; i <= endIndex; i++)
			{
				for(int u = 0; u < 3; u++)
				{
					maximum[u] = Math.Max(maximum[u], _entries[i].RawInput[u]);
					minimum[u] = Math.Min(minimum[u], _entries[i].RawInput[u]);
				}
			}

			double[] range = new double[3];
			for(int u = 0; u < 3; u++)
			{
				range[u] = maximum[u] - minimum[u];
			}
			return range;
		}

		/// <summary>
		/// Returns the last entry whose timestamp is at or before time, 0 if time precedes the
		/// first entry, the last entry if time is past the end, and −1 for an empty buffer. The
		/// start guess assumes evenly spaced timestamps and the two walks correct it. Example: 101
		/// entries at 0.00 to 1.00 and time 0.425 give Math.Round(42.5) = 42 (rounded to even); the
		/// forward walk reaches 43 at 0.43 and the backward walk returns 42.
		/// </summary>
		public int FindIndexBeforeTime(double time)
		{
			if(_entries.Count <= 0)
				return -1;

			double span = _entries.Last().Timestamp - _entries[0].Timestamp;
			double insideIndex = (time - _entries[0].Timestamp) / span;

			int newIndex = (int)Math.Round((_entries.Count - 1) * insideIndex);
			if(newIndex < 0)
			{
				newIndex = 0;
			}
			else if(newIndex >= _entries.Count)
			{
				newIndex = _entries.Count - 1;
			}

			while(_entries[newIndex].Timestamp < time)
			{
				newIndex++;
				if(newIndex >= _entries.Count)
					return _entries.Count - 1;
			}

			while(_entries[newIndex].Timestamp > time && newIndex > 0)
			{
				newIndex--;
			}

			return newIndex;
		}

		/// <summary>
		/// Same search, then one entry on if needed, giving the first entry at or after time, 43 in
		/// the example above; past the end it returns the last entry even though that entry is
		/// earlier than time.
		/// </summary>
		public int FindIndexAtOrAfterTime(double time)
		{
			if(_entries.Count <= 0)
				return -1;

			double span = _entries.Last().Timestamp - _entries[0].Timestamp;
			double insideIndex = (time - _entries[0].Timestamp) / span;

			int newIndex = (int)Math.Round((_entries.Count - 1) * insideIndex);
			if(newIndex < 0)
			{
				newIndex = 0;
			}
			else if(newIndex >= _entries.Count)
			{
				newIndex = _entries.Count - 1;
			}

			while(_entries[newIndex].Timestamp < time)
			{
				newIndex++;
				if(newIndex >= _entries.Count)
					return _entries.Count - 1;
			}

			while(_entries[newIndex].Timestamp > time && newIndex > 0)
			{
				newIndex--;
			}

			if(_entries[newIndex].Timestamp < time)
			{
				newIndex++;
			}

			return newIndex;
		}

		/// <summary>
		/// Zeroes in place every axis that exceeds threshold in magnitude, is NaN or is infinite,
		/// and returns a level 10 crash-impact error when any axis was zeroed, otherwise null. NaN
		/// fails the magnitude test, which is why it is checked on its own.
		/// </summary>
		private static BravodexWarning GetSaturation(double[] values, double threshold)
		{
			bool hasFoundUnstable = false;

			for(int u = 0; u < 3; u++)
			{
				if(Math.Abs(values[u]) > threshold)
				{
					values[u] = 0;
					hasFoundUnstable = true;
				}
				else
					if(double.IsNaN(values[u]))
				{
					values[u] = 0;
					hasFoundUnstable = true;
				}
				else
						if(double.IsInfinity(values[u]))
				{
					values[u] = 0;
					hasFoundUnstable = true;
				}
			}

			if(hasFoundUnstable)
			{
				return new BravodexWarning() { WarningType = BravodexWarning.BravodexWarningType.CrashImpact, LevelDetail = 10, Level = BravodexWarning.WarningLevel.Error };
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Minimum stationary time: two dead bands plus the minimum for the status, or plus
		/// MinDurationCal for measurement type 0 whatever the status. Example: DeadBandTime 0.1 and
		/// MinDurationFL 1.0 give 1.2 s at the first location; statuses not listed need only the
		/// two dead bands.
		/// </summary>
		private static double GetRequiredStationaryDuration(StatusFlag status, BravodexEngineOptions options)
		{
			double duration = 2 * options.DeadBandTime;

			if(options.MeasurementType == 0)
			{
				duration += options.MinDurationCal;
				return duration;
			}

			switch(status)
			{
				case StatusFlag.Waiting_for_valid_first_location:
					duration += options.MinDurationFL;
					break;
				case StatusFlag.Waiting_for_valid_pause_location:
					duration += options.MinDurationPL;
					break;
				case StatusFlag.Waiting_to_restart_moving:
				case StatusFlag.Waiting_for_valid_second_location:
					duration += options.MinDurationSL;
					break;
			}
			return duration;
		}

		/// <summary>
		/// Calibration-mode analysis: each pending entry gets its static state from the gyro
		/// processor, and a static run longer than the required time while waiting for a
		/// calibration location becomes one calibration point, after which motion returns the state
		/// to waiting. It does not move _analysisIndex0; processed entries are skipped by their
		/// cleared HasValidInput flag. A negative gyro status stops the pass until the next call.
		/// </summary>
		public void UpdateCalibration(double time)
		{
			double limitTime = Math.Min(time, _lastPointTime) - _engine.options.StatDetMeanDuration;
			int endIndex = FindIndexBeforeTime(limitTime);
			// Computed once, for the state at the start of the pass.
			double requiredDuration = GetRequiredStationaryDuration(_currentFlag, _engine.options);

			for(int index = _analysisIndex0; index < endIndex; index++)
			{
				MotionState sample = _entries[index];
				if(!sample.HasValidInput)
					continue;

				int status = _engine.gyroProcessor.GetStationaryStatus(sample.Timestamp);
				if(status < 0)
					return;

				sample.HasValidInput = false;
				sample.IsStaticAccel = status == 1;
				sample.IsStaticGyro = sample.StationaryState == StationaryEnum.Stationary && sample.IsStaticAccel;

				if(sample.IsStaticGyro != _isStationary)
				{
					_isStationary = sample.IsStaticGyro;
					_updatePending = true;
				}

				if(sample.IsStaticGyro)
				{
					_stationaryCount++;
				}
				else
				{
					_stationaryCount = 0;
				}
				sample.SampleCount = _stationaryCount;

				if(sample.IsStaticGyro && _currentFlag == StatusFlag.Waiting_for_valid_calibration_location)
				{
					int startIndex = index - _stationaryCount;
					if(startIndex < 0)
					{
						startIndex = 0;
					}

					if(sample.Timestamp - _entries[startIndex].Timestamp > requiredDuration)
					{
						_currentFlag = StatusFlag.Waiting_to_restart_moving;

						// The hold is trimmed by one dead band at each end, which leaves roughly
						// MinDurationCal or more between firstIndex and lastIndex.
						int firstIndex = startIndex + _deadBandSizeMilliSec;
						int lastIndex = index - _deadBandSizeMilliSec;

						TrackSample pause = new TrackSample();
						BravodexInternalPoint point = new BravodexInternalPoint();
						point.ID = pause.SequenceId;
						point.IsPausePoint = true;
						point.MovementTime = 0;
						point.Timestamp = _entries[lastIndex].Timestamp;
						point.Quat = new double[] { 1, 0, 0, 0 };
						point.Quat_PreHS = point.Quat;
						// The hold's mean acceleration and per-axis spread are stored in the
						// point; ClassifyOrientation turns them into a tag using CalThresh0G and
						// CalThresh1G, and tag 0 does not count toward completion.
						point.XYZ_RawPreHS = GetMeanAccel(firstIndex, lastIndex);
						point.XYZ_RawPostHS = GetAccelRange(firstIndex, lastIndex);
						point.XYZ_LF = new double[3];
						point.XYZ_BF = new double[3];

						_calTag_Current = BravodexExtensions.ClassifyOrientation(point, _engine.options.CalThresh0G, _engine.options.CalThresh1G);
						point.Tag = _calTag_Current;
						_internalResults.Add(point);

						// Tags 1 to 6 fill _calTag_Completed; once all six are set the state
						// becomes complete and the result receives the points and the Latitude and
						// Altitude options.
						if(point.Tag > 0)
						{
							_calTag_Completed[point.Tag - 1] = true;
							if(_calTag_Completed.All(done => done)) //6 positions completed
							{
								_currentFlag = StatusFlag.Calibration_data_complete;
								_result.InternalPoints = _internalResults;
								_result.AuxValueOne = _engine.options.Latitude;
								_result.AuxValueTwo = _engine.options.Altitude;
							}
						}

						// Entries in the hold lose calibration, later ones regain it, and the gyro
						// processor receives the hold's time window.
						MarkRangeStatus(firstIndex, lastIndex, false);
						MarkRangeStatus(lastIndex + 1, _entries.Count - 1, true);
						_engine.gyroProcessor.SetCalibrationWindow(_entries[firstIndex].Timestamp, _entries[lastIndex].Timestamp);

						_statusChanged = true;
						_updatePending = true;
					}
				}
				else if(!sample.IsStaticGyro && _currentFlag == StatusFlag.Waiting_to_restart_moving)
				{
					// Motion after an accepted hold reopens the search for the next calibration
					// location; once complete, neither branch applies, so the complete state
					// stays.
					_currentFlag = StatusFlag.Waiting_for_valid_calibration_location;
					_statusChanged = true;
					_updatePending = true;
				}

				// Each processed entry is stamped with the state as it stands after this entry.
				sample.Status = _currentFlag;
			}
		}

		#endregion Public Methods
	}
}
