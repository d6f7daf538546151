/*
 * Extension helpers that turn an IMU reading into point coordinates for a DeviceModel and inspect
 * the resulting points. ComputeMeasurementOffset and AssignPointFrames share one lever-arm
 * correction. When the device's ImuToMeasPoint is longer than 0.001, the rotated vector is shifted
 * by that offset minus a rotated copy of it, and then the body-frame correction quaternion is
 * applied. AssignPointFrames also fills the second frame by rotating through the reading
 * quaternion and the fixed quaternion (0,0,1,0). ClassifyOrientation and ComputeTurnAngle only
 * read coordinates already stored on points, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;

namespace BravaFen.Utils
{
  internal static class BravodexExtensions
  {
    /// <summary>
    /// Maps each StationaryEnum value to a label from StringDecryptor; NA and any value outside the
    /// listed cases share the default label.
    /// </summary>
    public static string GetStationaryLabel(this StationaryEnum state)
    {
      switch (state)
      {
        case StationaryEnum.NA:
        default:
          return StringDecryptor.GetString(13026);
        case StationaryEnum.Moving:
          return StringDecryptor.GetString(13038);
        case StationaryEnum.NearStationary:
          return StringDecryptor.GetString(13035);
        case StationaryEnum.Stationary:
          return StringDecryptor.GetString(13044);
      }
    }

    /// <summary>
    /// Copies exactly the first three elements into a new array: longer input is truncated, and
    /// input shorter than three throws IndexOutOfRangeException.
    /// </summary>
    public static double[] CopyVector3(this double[] vector) => new double[3]
    {
      vector[0],
      vector[1],
      vector[2]
    };

    /// <summary>
    /// Returns only the body-frame part of what AssignPointFrames computes; the two methods must be
    /// changed together so their results keep matching.
    /// </summary>
    public static double[] ComputeMeasurementOffset(
      this DeviceModel device,
      double[] vector,
      double[] quat,
      double[] targetQuat,
      bool swapAxes = false)
    {
      double[] result = (double[]) null;
      double[] rotated = RotationMath.RotateVector(vector, quat, true);
      // Offsets of length 0.001 or less, or a null ImuToMeasPoint, skip the lever-arm correction;
      // result then stays null and is filled by the plain path below.
      if (device.ImuToMeasPoint != null && RotationMath.Norm(device.ImuToMeasPoint) > 1.0 / 1000.0)
      {
        // Copies are taken so that the swap below rewrites local arrays and never the device's own
        // offset or quaternion.
        double[] offset = new double[3]
        {
          device.ImuToMeasPoint[0],
          device.ImuToMeasPoint[1],
          device.ImuToMeasPoint[2]
        };
        double[] correction = new double[4]
        {
          device.ImuBFCorrectQ[0],
          device.ImuBFCorrectQ[1],
          device.ImuBFCorrectQ[2],
          device.ImuBFCorrectQ[3]
        };
        // Swapped axes exchange x and y, negate z, and fold an extra unit quaternion into the
        // correction; its length is 0.5+0.5=1, so the product stays a rotation.
        if (swapAxes)
        {
          offset[0] = device.ImuToMeasPoint[1];
          offset[1] = device.ImuToMeasPoint[0];
          offset[2] = -device.ImuToMeasPoint[2];
          double num = 1.0 / Math.Sqrt(2.0);
          double[] swapQuat = new double[4]
          {
            0.0,
            -num,
            -num,
            0.0
          };
          correction = RotationMath.Multiply(device.ImuBFCorrectQ, swapQuat);
        }
        double[] p2 = RotationMath.RotateVector(offset, quat, false);
        // The cosine between the offset rotated by targetQuat and by quat decides which rotation
        // is used for the lever term.
        double dot = RotationMath.DotProduct(RotationMath.Normalize(RotationMath.RotateVector(offset, targetQuat, false)), RotationMath.Normalize(p2));
        double[] q = new double[4];
        // Above 0.9999 the identity quaternion (1,0,0,0) is used, below -0.9999 the fixed
        // (0,0,0,1) is used, and otherwise MultiplyNormalized(quat, targetQuat) is used, so nearly
        // parallel or antiparallel offsets never reach that product.
        if (dot > 0.9999)
        {
          q[0] = 1.0;
          q[1] = 0.0;
          q[2] = 0.0;
          q[3] = 0.0;
        }
        else if (dot < -0.9999)
        {
          q[0] = 0.0;
          q[1] = 0.0;
          q[2] = 0.0;
          q[3] = 1.0;
        }
        else
          q = RotationMath.MultiplyNormalized(quat, targetQuat);
        double[] lever = offset;
        double[] p1 = RotationMath.RotateVector(lever, q, false);
        double[] corrected = new double[3];
        // Each component is rotated + offset - offset rotated by q; with the identity case the
        // last two terms cancel and corrected equals rotated.
        for (int index = 0; index < 3; ++index)
          corrected[index] = rotated[index] + lever[index] - p1[index];
        result = RotationMath.RotateVector(corrected, correction, false);
      }
      // Also reached when the offset branch was skipped, giving just the rotated vector under
      // ImuBFCorrectQ.
      if (result == null)
        result = RotationMath.RotateVector(rotated, device.ImuBFCorrectQ, false);
      return result;
    }

    /// <summary>
    /// Undoes ImuBFCorrectQ (flag true), applies quat, and then applies the fixed quaternion
    /// (0,0,1,0), in that order.
    /// </summary>
    public static double[] RotateToWorldUp(this DeviceModel device, double[] vector, double[] quat) => RotationMath.RotateVector(RotationMath.RotateVector(RotationMath.RotateVector(vector, device.ImuBFCorrectQ, true), quat, false), new double[4]
    {
      0.0,
      0.0,
      1.0,
      0.0
    }, false);

    /// <summary>
    /// Writes XYZ_BF and XYZ_LF on the point passed by ref; the steps up to XYZ_BF are the same as
    /// in ComputeMeasurementOffset.
    /// </summary>
    public static void AssignPointFrames(
      this DeviceModel device,
      ref BravodexInternalPoint point,
      double[] vector,
      double[] quat,
      double[] targetQuat,
      bool swapAxes = false)
    {
      double[] p1 = RotationMath.RotateVector(vector, quat, true);
      if (device.ImuToMeasPoint != null && RotationMath.Norm(device.ImuToMeasPoint) > 1.0 / 1000.0)
      {
        double[] q1 = new double[3]
        {
          device.ImuToMeasPoint[0],
          device.ImuToMeasPoint[1],
          device.ImuToMeasPoint[2]
        };
        double[] q = new double[4]
        {
          device.ImuBFCorrectQ[0],
          device.ImuBFCorrectQ[1],
          device.ImuBFCorrectQ[2],
          device.ImuBFCorrectQ[3]
        };
        if (swapAxes)
        {
          q1[0] = device.ImuToMeasPoint[1];
          q1[1] = device.ImuToMeasPoint[0];
          q1[2] = -device.ImuToMeasPoint[2];
          double num = 1.0 / Math.Sqrt(2.0);
          double[] q2 = new double[4]
          {
            0.0,
            -num,
            -num,
            0.0
          };
          q = RotationMath.Multiply(device.ImuBFCorrectQ, q2);
        }
        double[] p2 = RotationMath.RotateVector(q1, quat, false);
        double dot = RotationMath.DotProduct(RotationMath.Normalize(RotationMath.RotateVector(q1, targetQuat, false)), RotationMath.Normalize(p2));
        double[] q3 = new double[4];
        if (dot > 0.9999)
        {
          q3[0] = 1.0;
          q3[1] = 0.0;
          q3[2] = 0.0;
          q3[3] = 0.0;
        }
        else if (dot < -0.9999)
        {
          q3[0] = 0.0;
          q3[1] = 0.0;
          q3[2] = 0.0;
          q3[3] = 1.0;
        }
        else
          q3 = RotationMath.MultiplyNormalized(quat, targetQuat);
        double[] q4 = q1;
        double[] p3 = RotationMath.RotateVector(q4, q3, false);
        double[] q5 = new double[3];
        for (int index = 0; index < 3; ++index)
          q5[index] = p1[index] + q4[index] - p3[index];
        // The body frame uses the possibly swapped correction quaternion q, while XYZ_LF below
        // starts from the same corrected vector q5 but goes through quat and (0,0,1,0) instead.
        point.XYZ_BF = RotationMath.RotateVector(q5, q, false);
        double[] q6 = RotationMath.RotateVector(q5, quat, false);
        point.XYZ_LF = RotationMath.RotateVector(q6, new double[4]
        {
          0.0,
          0.0,
          1.0,
          0.0
        }, false);
      }
      else
      {
        // Without a usable offset, both frames start from the vector rotated by quat, with no
        // lever term.
        point.XYZ_BF = RotationMath.RotateVector(p1, device.ImuBFCorrectQ, false);
        double[] q = RotationMath.RotateVector(p1, quat, false);
        point.XYZ_LF = RotationMath.RotateVector(q, new double[4]{ 0.0, 0.0, 1.0, 0.0 }, false);
      }
    }

    /// <summary>
    /// True picks Length and false picks Width; SelectWidthOrLength below is the reverse mapping.
    /// </summary>
    public static double SelectLengthOrWidth(this DeviceModel device, bool useLength) => useLength ? device.Length : device.Width;

    public static double SelectWidthOrLength(this DeviceModel device, bool useWidth) => useWidth ? device.Width : device.Length;

    public static double GetDepth(this DeviceModel device, bool flag) => device.Depth;

    /// <summary>
    /// Returns 1 to 6 for a normalized XYZ_RawPreHS lying along +x, -x, +y, -y, +z or -z, and 0
    /// when no axis qualifies. The matching component must pass threshold in that direction while
    /// both others stay within tolerance in magnitude. For example, (0.99, 0.05, 0) with threshold
    /// 0.9 and tolerance 0.1 gives 1.
    /// </summary>
    public static int ClassifyOrientation(this BravodexInternalPoint point, double tolerance, double threshold)
    {
      double[] numArray = RotationMath.Normalize(point.XYZ_RawPreHS);
      double x = numArray[0];
      double y = numArray[1];
      double z = numArray[2];
      if (x > threshold && Math.Abs(y) < tolerance && Math.Abs(z) < tolerance)
        return 1;
      if (x < -threshold && Math.Abs(y) < tolerance && Math.Abs(z) < tolerance)
        return 2;
      if (y > threshold && Math.Abs(x) < tolerance && Math.Abs(z) < tolerance)
        return 3;
      if (y < -threshold && Math.Abs(x) < tolerance && Math.Abs(z) < tolerance)
        return 4;
      if (z > threshold && Math.Abs(x) < tolerance && Math.Abs(y) < tolerance)
        return 5;
      if (z < -threshold && Math.Abs(x) < tolerance && Math.Abs(y) < tolerance)
        return 6;
      return 0;
    }

    /// <summary>
    /// Needs neighbours on both sides, so index must be between 1 and Count-2; otherwise the list
    /// indexer throws.
    /// </summary>
    public static double ComputeTurnAngle(this List<BravodexInternalPoint> points, int index, bool flatten = true)
    {
      double[] q = points[index].XYZ_LF;
      double[] p2 = points[index - 1].XYZ_LF;
      double[] p1 = points[index + 1].XYZ_LF;
      // Both differences point from a neighbour to the middle point, one from the previous point
      // and one from the next.
      double[] p3 = RotationMath.SubtractVectors(q, p2);
      double[] p4 = RotationMath.SubtractVectors(q, p1);
      // Zeroing z measures the angle in the horizontal plane only.
      if (flatten)
      {
        p3[2] = 0.0;
        p4[2] = 0.0;
      }
      double[] p5 = RotationMath.Halfway(p3, p4);
      // Doubles the arc cosine of the first component and converts radians to degrees; for
      // example, 0.5 gives 2*60 = 120. A component outside [-1,1] makes Math.Acos return NaN.
      return 2.0 * Math.Acos(p5[0]) * 180.0 / Math.PI;
    }
  }
}
