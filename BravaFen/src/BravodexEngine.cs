/*
 * Turns a stream of gyroscope and accelerometer samples into measurement updates and error events.
 * AddSensorSample rebases each timestamp, sends gyro data to a GyroProcessor and accelerometer
 * data to a MeasurementTracker, and passes the largest gyro classification value seen so far into
 * the tracker on each accepted accelerometer sample. Both processors receive the engine itself,
 * and they report back through RaiseError and RaiseUpdateAsync. The engine raises those events to
 * subscribers, with updates delivered on a separate task. GetDebugData dumps settings and sample
 * logs, and it blocks further input until Reset is called.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravaFen
{
	public class BravodexEngine
	{
		public static string Version
		{
			get
			{
				return BravodexEngine.versionString;
			}
		}

		public event EventHandler<BravodexEventArgs> BravodexUpdate;

		public event EventHandler<BravodexErrorArgs> Error;

		public event EventHandler<bool> FirstData;

		/// <summary>
		/// Init must run before any other call, because it creates both processors and converts the
		/// pitch and roll limits that Reset and GetDebugData rely on.
		/// </summary>
		public BravodexEngine(BravodexEngineOptions options, string metadata = "")
		{
			this.options = options;
			this.metadata = metadata;
			this.Init();
		}

		/// <summary>
		/// Reset BravodexEngine states
		/// </summary>
		public void Reset()
		{
			// Turning this off lets AddSensorSample accept samples again after GetDebugData has
			// blocked them.
			this.debugWriting = false;
			this.accelProcessor.Reset();
			this.gyroProcessor.Reset();
			// Setting NaN makes the next sample become the new time origin. FirstData is not
			// re-armed here, because gyrosAreGiving is left unchanged, and maxGyroValue keeps its
			// value.
			this.lastTimestamp = double.NaN;
		}

		/// <summary>
		/// Mark specific point as "ignored" for CAL, FL, SL, PL calculations.
		/// Point may be marked back as "normal" anytime before the end of measurement
		/// </summary>
		/// <param name="point">A pointer to measpoint object. You may get these points
		///		from BravodexResult in BravodexUpdate event</param>
		/// <param name="ignore">true - mark point as ignored, false - mark it as used</param>
		public void IgnorePoint(BravodexPoint point, bool ignore = true)
		{
			// While flight points are enabled, the call is a no-op and the tracker's point state
			// is left untouched.
			if (this.options.FlightPointsEnabled)
			{
				return;
			}
			this.accelProcessor.SetPointIgnored(point, ignore);
		}

		/// <summary>
		/// Delete last measpoint, but not more. Does nothing if there is no points
		/// </summary>
		public void DeleteLastPoint()
		{
			if (this.options.FlightPointsEnabled)
			{
				return;
			}
			// This is skipped when flight points are enabled, the same as in IgnorePoint.
			this.accelProcessor.DiscardIgnoredSegments();
		}

		public void ResumeMeasuring()
		{
			this.accelProcessor.TryEndIgnoring();
		}

		public void PauseMeasuring()
		{
			this.accelProcessor.BeginIgnoring();
		}

		public void TagIncrement()
		{
			this.accelProcessor.MarkPause();
		}

		/// <summary>
		/// Sends a new sample of sensor data to the engine
		/// </summary>
		/// <param name="type"> Type of data</param>
		/// <param name="values"> Sensor measurements. Should contain 4 elements for rotation vector and 3 otherwise</param>
		/// <param name="timestamp">timestamp in uptimeMillis</param>
		/// <param name="temperature">IMU temperature</param>
		public bool AddSensorSample(SensorType type, double[] values, double timestamp, double temperature = 0.0)
		{
			bool result;
			// Once GetDebugData has run, every sample is rejected with false until Reset, so the
			// dumped logs stay consistent.
			if (this.debugWriting)
			{
				result = false;
			}
			else
			{
				// The first sample after construction or Reset sets the time origin. For example,
				// samples at 5000 and 5010 become 0 and 10.
				if (double.IsNaN(this.lastTimestamp))
				{
					this.lastTimestamp = timestamp;
				}
				timestamp -= this.lastTimestamp;
				// Only GYRO and ACCEL are routed to a processor. Any other type is dropped but
				// still returns true.
				if (type == SensorType.GYRO)
				{
					if (this.gyroProcessor.ProcessGyroSample(values, timestamp, temperature))
					{
						// The classification value is computed only when the gyro processor
						// accepts the sample.
						double num = this.gyroProcessor.ClassifySamples();
						// This is a running maximum that starts at 0, so a negative classification
						// value never replaces it.
						if (num > this.maxGyroValue)
						{
							this.maxGyroValue = num;
						}
						// FirstData fires at most once per engine instance, whichever sensor is
						// accepted first, because gyrosAreGiving is never set back to false.
						if (!this.gyrosAreGiving)
						{
							this.gyrosAreGiving = true;
							EventHandler<bool> firstData = this.FirstData;
							if (firstData != null)
							{
								firstData(this, true);
							}
						}
					}
				}
				else if (type == SensorType.ACCEL && this.accelProcessor.AddAccelSample(values, timestamp, temperature))
				{
					// The accelerometer tracker is advanced using the gyro maximum gathered so
					// far. Gyro samples therefore affect accelerometer processing only if they
					// arrive before it.
					this.accelProcessor.AdvanceTo(this.maxGyroValue);
					if (!this.gyrosAreGiving)
					{
						this.gyrosAreGiving = true;
						EventHandler<bool> firstData2 = this.FirstData;
						if (firstData2 != null)
						{
							firstData2(this, true);
						}
					}
				}
				// True means that debug capture was not blocking the sample. It does not mean that
				// a processor accepted the sample.
				result = true;
			}
			return result;
		}

		public string GetDebugData()
		{
			// This is set before the dump is built. Samples arriving afterwards are refused, so
			// the logs written below cannot grow while they are being read.
			this.debugWriting = true;
			StringBuilder stringBuilder = new StringBuilder();
			// The header row is written with the invariant culture, so decimals always use '.' and
			// the commas stay field separators.
			stringBuilder.Append("===== Debug Information =====");
			stringBuilder.AppendLine();
			stringBuilder.Append(this.options.DevModel.SizeToCSV());
			stringBuilder.Append(this.options.Latitude.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.Longitude.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.Altitude.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.accelProcessor.GetFilterWindow().ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.gyroProcessor.GetFilterLength().ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append("Test,");
			stringBuilder.Append(this.accelProcessor.GetSampleCount().ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.gyroProcessor.GetSampleCount().ToString(CultureInfo.InvariantCulture) + ",");
			// This appends an empty field, so two commas appear in a row.
			stringBuilder.Append(",");
			stringBuilder.Append("Cals,");
			stringBuilder.Append(VectorFormatter.FormatVector(this.options.DevModel.ImuCalData_Accel, ""));
			stringBuilder.Append(VectorFormatter.FormatVector(this.options.DevModel.ImuCalData_Gyro, ""));
			stringBuilder.Append(VectorFormatter.FormatVector(this.options.DevModel.ImuCalData_Mag, ""));
			stringBuilder.Append(this.options.DevModel.SampleFreq_Accel.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.DevModel.SampleFreq_Gyro.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.MinDurationCal.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.MinDurationFL.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.MinDurationSL.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.MinDurationPL.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.DeadBandTime.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.AutoFinish.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.DevModel.accelStaticThresh.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.options.DevModel.gyroStaticThresh.ToString(CultureInfo.InvariantCulture) + ",");
			stringBuilder.Append(this.debugFlag ? "true" : "false");
			stringBuilder.AppendLine();
			// The gyro log is written first, then the accelerometer log, and then the JSON block.
			this.gyroProcessor.WriteSamples(ref stringBuilder);
			this.accelProcessor.AppendSampleLog(ref stringBuilder);
			JObject jobject = new JObject();
			jobject.Add("MeasType", (int)this.options.MeasurementType);
			jobject.Add("M", this.options.DevModel.DeviceModelThatGaveTheModel);
			jobject.Add("AppVer", Version);
			jobject.Add("FilterType", this.options.FilterType.ToString());
			jobject.Add("predict", false);
			jobject.Add("QHSMode", this.options.QHS2Mode.ToString());
			jobject.Add("VHSMode", this.options.VHS2Mode.ToString());
			jobject.Add("VERRMode", this.options.VErrMode.ToString());
			jobject.Add("ExecTime", this.options.DescribeFlightPoints());
			jobject.Add("MaxMoveTimeWarn", this.options.MaxMoveTimeWarn);
			jobject.Add("imuToMeasPoint", VectorFormatter.FormatVector(this.options.DevModel.ImuToMeasPoint, ""));
			jobject.Add("bfCorrectQ", VectorFormatter.FormatVector(this.options.DevModel.ImuBFCorrectQ, ""));
			jobject.Add("VHS2DiscontinuityOverride", this.options.VHS2DiscontinuityOverride.ToString(CultureInfo.InvariantCulture));
			// The discontinuity thresholds are included only when the override is on, and they are
			// formatted to three decimals, for example 0.05 becomes "0.050".
			if (this.options.VHS2DiscontinuityOverride)
			{
				jobject.Add("VHSDiscThresh", this.options.VHS2DiscontinuityMinVOffset.ToString("0.000", CultureInfo.InvariantCulture));
				jobject.Add("VHSAccelDiscThresh", this.options.VHS2DiscontinuityMinAStep.ToString("0.000", CultureInfo.InvariantCulture));
			}
			jobject.Add("AbfHSUseNewAlgo", this.options.AbfHSUseNewAlgo.ToString(CultureInfo.InvariantCulture));
			jobject.Add("AlfHSUseNewAlgo", this.options.AlfHSUseNewAlgo.ToString(CultureInfo.InvariantCulture));
			// This key is left out entirely when the tracker has no point-count marks.
			if (this.accelProcessor.pointCountMarks.Count > 0)
			{
				jobject.Add("serializedJumplibOptions", JsonConvert.SerializeObject(this.accelProcessor.pointCountMarks));
			}
			// Only the sign of each option is reported: any value above zero appears as true.
			jobject.Add("EnableOptionA", this.options.OptionA > 0);
			jobject.Add("EnableOptionB", this.options.OptionB > 0);
			jobject.Add("CrashImpactLowThreshold", this.options.CrashImpactLowThreshold);
			jobject.Add("CrashImpactHighThreshold", this.options.CrashImpactHighThreshold);
			jobject.Add("RotateTooFastLowThreshold", this.options.RotateTooFastLowThreshold);
			jobject.Add("RotateTooFastHighThreshold", this.options.RotateTooFastHighThreshold);
			jobject.Add("AverageSpeedLowThreshold1", this.options.AverageSpeedLowThreshold1);
			jobject.Add("AverageSpeedLowThreshold2", this.options.AverageSpeedLowThreshold2);
			jobject.Add("AverageSpeedTimeAllowance", this.options.AverageSpeedTimeAllowance);
			jobject.Add("AverageSpeedMinDistance1", this.options.AverageSpeedMinDistance1);
			jobject.Add("AverageSpeedMinDistance2", this.options.AverageSpeedMinDistance2);
			jobject.Add("AverageSpeedMinTime", this.options.AverageSpeedMinTime);
			jobject.Add("DitheringThresholdTime", this.options.DitheringThresholdTime);
			jobject.Add("DitheringThresholdSpeed", this.options.DitheringThresholdSpeed);
			jobject.Add("MaxBodyZRotationThreshold", this.options.MaxBodyZRotationThreshold);
			// Init stored these limits in radians, so they are converted back to degrees here. For
			// example, 30° is stored as 0.5236 and reported as 30.
			jobject.Add("ExcessPitchRollLimit1", this.options.ExcessPitchRollLimit1 * 180.0 / 3.1415926535897931);
			jobject.Add("ExcessPitchRollLimit2", this.options.ExcessPitchRollLimit2 * 180.0 / 3.1415926535897931);
			jobject.Add("ExcessPitchRollLimit0", this.options.ExcessPitchRollLimit0 * 180.0 / 3.1415926535897931);
			jobject.Add("ExcessPitchRollOption", this.options.ExcessPitchRollOption);
			// The metadata string from the constructor is echoed unchanged, and defaults to an
			// empty string.
			jobject.Add("metadata", this.metadata);
			stringBuilder.AppendLine(jobject.ToString());
			stringBuilder.AppendLine();
			return stringBuilder.ToString();
		}

		private void Init()
		{
			// Only the CMJ mode sets isDefaultMode. Every other measurement type leaves it false.
			switch (this.options.MeasurementType)
			{
			case BravodexModes.CMJ:
				this.isDefaultMode = true;
				break;
			}
			// Both processors receive this engine so they can read its options and raise its
			// events.
			this.gyroProcessor = new GyroProcessor(this);
			this.accelProcessor = new MeasurementTracker(this);
			// The pitch and roll limits are converted from degrees to radians (π/180 per degree)
			// in the stored options object.
			this.options.ExcessPitchRollLimit0 *= 0.017453292519943295;
			this.options.ExcessPitchRollLimit1 *= 0.017453292519943295;
			this.options.ExcessPitchRollLimit2 *= 0.017453292519943295;
			// Reset runs last because it calls into both processors.
			this.Reset();
		}

		internal void RaiseError(BravodexErrorArgs arg)
		{
			// Copying the delegate to a local first means a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			EventHandler<BravodexErrorArgs> error = this.Error;
			if (error != null)
			{
				error(this, arg);
			}
		}

		/// <summary>
		/// The event arguments are built now, but handlers run later on a started Task, outside the
		/// caller's thread of control. Updates raised close together may therefore reach
		/// subscribers in any order.
		/// </summary>
		internal void RaiseUpdateAsync(bool stationary, StatusFlag status, BravodexResult resultData, bool statusChanged, bool paused, int tagNumber)
		{
			BravodexEngine.UpdateNotifier notifier = new BravodexEngine.UpdateNotifier();
			notifier.engine = this;
			notifier.args = new BravodexEventArgs();
			notifier.args.Stationary = stationary;
			notifier.args.Status = status;
			notifier.args.Result = resultData;
			notifier.args.StatusHasChanged = statusChanged;
			notifier.args.Paused = paused;
			notifier.args.TagNumber = tagNumber;
			new Task(new Action(notifier.NotifySubscribers)).Start();
		}

		static BravodexEngine()
		{
			// With these values, Version reads "3.0.3b101".
			int num = 3;
			BravodexEngine.VersionMajor = num;
			int num2 = 0;
			BravodexEngine.VersionMinor = num2;
			int num3 = 3;
			BravodexEngine.VersionPatch = num3;
			int num4 = 101;
			BravodexEngine.VersionBuild = num4;
			versionString = string.Format("{0}.{1}.{2}b{3}", new object[]
			{
				BravodexEngine.VersionMajor,
				BravodexEngine.VersionMinor,
				BravodexEngine.VersionPatch,
				BravodexEngine.VersionBuild
			});
		}

		/// <summary>
		/// This holds the engine and a prepared argument set so a parameterless Action can raise
		/// BravodexUpdate from the task.
		/// </summary>
		private sealed class UpdateNotifier
		{
			public BravodexEngine engine;

			public BravodexEventArgs args;

			internal void NotifySubscribers()
			{
				// The subscriber list is read when the task runs, not when the update was raised,
				// so handlers added in between still receive it.
				EventHandler<BravodexEventArgs> update = this.engine.BravodexUpdate;
				if (update != null)
				{
					update(this.engine, this.args);
				}
			}
		}

		internal static readonly int VersionMajor;

		internal static readonly int VersionMinor;

		internal static readonly int VersionPatch;

		internal static readonly int VersionBuild;

		private static readonly string versionString;

		/// <summary>
		/// This flag latches once the first accepted sample arrives and keeps FirstData from firing
		/// again.
		/// </summary>
		private bool gyrosAreGiving;

		/// <summary>
		/// NaN marks "no origin yet"; it is replaced by the first sample's timestamp.
		/// </summary>
		private double lastTimestamp = double.NaN;

		internal GyroProcessor gyroProcessor;

		internal MeasurementTracker accelProcessor;

		private string metadata = "";

		/// <summary>
		/// This is set by GetDebugData and cleared only by Reset. While it is set, AddSensorSample
		/// ignores all input.
		/// </summary>
		private bool debugWriting;

		internal BravodexEngineOptions options;

		internal bool isDefaultMode;

		internal bool debugFlag;

		/// <summary>
		/// This is the largest gyro classification value seen so far. It is passed to the
		/// accelerometer tracker on each accepted accelerometer sample.
		/// </summary>
		internal double maxGyroValue;
	}
}
