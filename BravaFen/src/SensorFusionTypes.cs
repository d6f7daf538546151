/*
 * Holds per-sample sensor data and the vectors derived from it, and writes them as CSV rows.
 * MotionState carries one three-axis sample through processing: SetInput or Interpolate loads
 * values, ApplyRotation calibrates FilteredOutput back into RawInput, ComputeDeltas filters
 * RawInput into Reference, and IsNear tests Reference against a target. UpdateStationaryState
 * merges stationary results by priority, and UpdateOutput remaps axes and resets the flags for the
 * next pass. Each MotionState owns five Calibration2 groups, which AppendCsv writes after the
 * sample's own columns.
 */
using System;
using System.Text;

namespace BravaFen
{
	internal class Calibration2
	{
		/// <summary>
		/// Quat starts as NaN on every component, so an orientation that was never computed stands
		/// apart from a real zero rotation.
		/// </summary>
		internal double[] Quat = new double[4] { double.NaN, double.NaN, double.NaN, double.NaN };
		internal double[] Euler = new double[3];
		internal double[,] Matrix = new double[3, 3];
		internal double[] LinearAccel = new double[3];
		internal double[] WorldAccel = new double[3];
		internal double[] Velocity = new double[3];
		internal double[] Position = new double[4];
		internal double[] Jerk = new double[3];

		/// <summary>
		/// Jerk is left allocated, so WriteOffsetCsv still has an array after this call; the other
		/// arrays become null.
		/// </summary>
		internal void ClearBuffers()
		{
			Quat = null;
			Euler = null;
			Matrix = null;
			LinearAccel = null;
			WorldAccel = null;
			Velocity = null;
			Position = null;
		}

		/// <summary>
		/// Column order is Quat, Euler, LinearAccel, WorldAccel, Velocity, Position; Matrix is not
		/// written.
		/// </summary>
		internal void WriteCsv(ref StringBuilder strb)
		{
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, Quat, "");
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, Euler, "");
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, LinearAccel, "");
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, WorldAccel, "");
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, Velocity, "");
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, Position, "");
		}

		internal void WriteOffsetCsv(ref StringBuilder strb)
		{
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, Jerk, "");
		}
	}

	/// <summary>
	/// holds one sensor data sample and its processing state
	/// </summary>
	internal class MotionState
	{
		internal double[] RawInput = new double[3];
		internal double[] FilteredOutput = new double[3];
		internal double[] Reference = new double[3];
		internal double[] Buffer = new double[3];
		internal double[] Scratch = new double[3];
		internal double[] Residual = new double[3];
		internal bool IsMoving;
		internal StationaryEnum StationaryState;
		internal bool IsStaticAccel;
		internal bool IsStaticGyro;
		internal bool IsNearStatic;
		internal bool IsStatic;
		internal bool HasValidInput = true;
		internal bool HasAccel = true;
		internal bool HasMag = true;
		internal bool HasTemp = true;
		internal Calibration2 AccelCalibration = new Calibration2();
		internal Calibration2 GyroCalibration = new Calibration2();
		internal Calibration2 MagCalibration = new Calibration2();
		internal Calibration2 TempCalibration = new Calibration2();
		internal Calibration2 OrientationCalibration = new Calibration2();
		internal double Timestamp;
		internal double PreviousTimestamp;
		internal StatusFlag Status;
		internal int SampleCount;
		internal bool HasCalibration = true;

		/// <summary>
		/// Each Calibration2 is cleared before its reference is dropped. Afterwards SetInput,
		/// ApplyRotation and AppendCsv would dereference null arrays.
		/// </summary>
		internal void ClearCalibrations()
		{
			RawInput = null;
			FilteredOutput = null;
			Reference = null;
			AccelCalibration.ClearBuffers();
			AccelCalibration = null;
			GyroCalibration.ClearBuffers();
			GyroCalibration = null;
			MagCalibration.ClearBuffers();
			MagCalibration = null;
			TempCalibration.ClearBuffers();
			TempCalibration = null;
			OrientationCalibration.ClearBuffers();
			OrientationCalibration = null;
		}

		/// <summary>
		/// Applies the same axis mapping as SetInput with remapAxes, in place: (1, 2, 3) becomes
		/// (2, 1, -3). Moving samples get a zero FilteredOutput, and the flags go back to their
		/// defaults.
		/// </summary>
		internal void UpdateOutput()
		{
			double x = RawInput[0];
			RawInput[0] = RawInput[1];
			RawInput[1] = x;
			RawInput[2] = -RawInput[2];
			for (int i = 0; i < 3; i++)
			{
				if (!IsMoving)
					FilteredOutput[i] = RawInput[i];
				else
					FilteredOutput[i] = 0.0;
			}
			StationaryState = StationaryEnum.NA;
			IsStaticAccel = false;
			IsStaticGyro = false;
			IsNearStatic = false;
			IsStatic = false;
			HasValidInput = true;
			HasAccel = true;
			HasMag = true;
			HasTemp = true;
		}

		/// <summary>
		/// With stationary false, FilteredOutput is zeroed and IsMoving is set, which makes
		/// ApplyRotation skip this sample.
		/// </summary>
		internal void SetInput(double[] values, bool stationary = true, bool remapAxes = false)
		{
			if (remapAxes)
			{
				RawInput[0] = values[1];
				RawInput[1] = values[0];
				RawInput[2] = -values[2];
				for (int i = 0; i < 3; i++)
					FilteredOutput[i] = stationary ? RawInput[i] : 0.0;
			}
			else
			{
				for (int i = 0; i < 3; i++)
				{
					RawInput[i] = values[i];
					FilteredOutput[i] = stationary ? values[i] : 0.0;
				}
			}
			IsMoving = !stationary;
		}

		/// <summary>
		/// Priority merge: Stationary always wins, NearStationary replaces anything but Stationary,
		/// and Moving only replaces NA. An NA argument changes nothing.
		/// </summary>
		internal void UpdateStationaryState(StationaryEnum state)
		{
			if (state == StationaryEnum.Stationary)
			{
				StationaryState = state;
				return;
			}
			if (state == StationaryEnum.NearStationary)
			{
				if (StationaryState != StationaryEnum.Stationary)
					StationaryState = state;
				return;
			}
			if (state == StationaryEnum.Moving && StationaryState == StationaryEnum.NA)
				StationaryState = state;
		}

		/// <summary>
		/// calibration needs at least 12 values: a row-major 3x3 matrix in 0..8 and an offset in
		/// 9..11. RawInput = M·(FilteredOutput − offset). For example, an identity matrix, offset
		/// (0.1, 0, 0) and FilteredOutput (1, 0, 0) give (0.9, 0, 0).
		/// </summary>
		internal void ApplyRotation(double[] calibration)
		{
			if (IsMoving)
				return;
			double[] corrected = new double[3];
			for (int i = 0; i < 3; i++)
				corrected[i] = FilteredOutput[i] - calibration[i + 9];
			for (int row = 0; row < 3; row++)
			{
				double sum = 0.0;
				for (int col = 0; col < 3; col++)
					sum += calibration[row * 3 + col] * corrected[col];
				RawInput[row] = sum;
			}
		}

		/// <summary>
		/// filters needs at least three entries, and filter i processes only axis i.
		/// </summary>
		internal void ComputeDeltas(FilterBase[] filters)
		{
			for (int i = 0; i < 3; i++)
				Reference[i] = filters[i].Apply(RawInput[i]);
		}

		/// <summary>
		/// The test is inclusive and every axis must pass. With tolerance 0.05, Reference (0.01,
		/// 0.04, 0.06) and target zero, axis 2 fails and the result is false. The result is also
		/// kept in IsStatic for AppendCsv.
		/// </summary>
		internal bool IsNear(double tolerance, double[] target)
		{
			IsStatic = Math.Abs(Reference[0] - target[0]) <= tolerance
				&& Math.Abs(Reference[1] - target[1]) <= tolerance
				&& Math.Abs(Reference[2] - target[2]) <= tolerance;
			return IsStatic;
		}

		/// <summary>
		/// Writes one row ending in a newline. The column order here defines the file layout, so
		/// any reader must follow the same order.
		/// </summary>
		internal void AppendCsv(ref StringBuilder strb)
		{
			strb.Append(Timestamp.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",");
			strb.Append(PreviousTimestamp.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",");
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, FilteredOutput, "");
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, RawInput, "");
			strb.Append(IsMoving ? "1," : "0,");
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, Reference, "");
			strb.Append(IsStatic ? "1," : "0,");
			strb.Append(BravaFen.Utils.BravodexExtensions.GetStationaryLabel(StationaryState));
			strb.Append(IsStaticAccel ? "1," : "0,");
			strb.Append(SampleCount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",");
			strb.Append(IsNearStatic ? "1," : "0,");
			strb.Append(HasValidInput ? "1," : "0,");
			strb.Append(HasAccel ? "1," : "0,");
			strb.Append(HasMag ? "1," : "0,");
			strb.Append(HasTemp ? "1," : "0,");
			AccelCalibration.WriteCsv(ref strb);
			GyroCalibration.WriteCsv(ref strb);
			MagCalibration.WriteCsv(ref strb);
			strb.Append(Status.ToString() + ",");
			strb.Append(HasCalibration ? "1," : "0,");
			TempCalibration.WriteCsv(ref strb);
			OrientationCalibration.WriteCsv(ref strb);
			GyroCalibration.WriteOffsetCsv(ref strb);
			BravaFen.Utils.VectorFormatter.AppendVector(ref strb, Residual, "");
			strb.AppendLine();
		}

		/// <summary>
		/// time is clamped to [from.Timestamp, to.Timestamp] and the values are blended linearly.
		/// For example, timestamps 1.0 and 2.0 with time 1.25 give ratio 0.25, so the result is
		/// 0.75·from + 0.25·to. Equal timestamps always hit a clamping branch, so the division
		/// never sees zero.
		/// </summary>
		public static MotionState Interpolate(MotionState from, MotionState to, double time)
		{
			double[] values = new double[3];
			double weightFrom;
			double weightTo;
			if (time <= from.Timestamp)
			{
				weightFrom = 1.0;
				weightTo = 0.0;
				time = from.Timestamp;
			}
			else if (time >= to.Timestamp)
			{
				weightFrom = 0.0;
				weightTo = 1.0;
				time = to.Timestamp;
			}
			else
			{
				double ratio = (time - from.Timestamp) / (to.Timestamp - from.Timestamp);
				weightFrom = 1.0 - ratio;
				weightTo = ratio;
			}
			for (int i = 0; i < 3; i++)
				values[i] = weightFrom * from.RawInput[i] + weightTo * to.RawInput[i];
			MotionState result = new MotionState();
			// The result is stationary only if both ends are; otherwise its FilteredOutput is
			// zero.
			result.SetInput(values, !from.IsMoving && !to.IsMoving, false);
			result.Timestamp = time;
			return result;
		}
	}
}
