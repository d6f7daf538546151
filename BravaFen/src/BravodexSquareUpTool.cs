/*
 * Squares up a traced path by snapping horizontal turn angles that fall within Range degrees of 0,
 * ±90 or ±180 onto those values, rotating the rest of the path about each turn point. Sectors
 * holds the (low, high, target) bands built from Range, and FindSectorValue maps an angle to a
 * target or NaN. Calculate uses the shared static UseSmart flag to choose between two methods.
 * AlignToSectors walks the turns in order. RebaseOnPeak measures every segment against the longest
 * one and then moves the first point to the origin. If the path was already closed,
 * CorrectLastPoint then refits the last two points, and ignored points are rotated alongside the
 * main points throughout.
 */
using System;
using System.Collections.Generic;

namespace BravaFen
{
    public class BravodexSquareUpTool : BravodexTool
    {
        #region メンバ
        /// <summary>
        /// Static, so the choice between the two squaring methods applies to every instance at
        /// once.
        /// </summary>
        public static bool UseSmart = true;

        internal const int PointLimit = 1200;

        /// <summary>
        /// Tolerance in degrees. Change it through SetRange so that Sectors is rebuilt to match;
        /// assigning the field directly leaves Sectors unchanged.
        /// </summary>
        internal double Range = 5;

        /// <summary>
        /// Each entry is (low, high, target) in degrees.
        /// </summary>
        internal List<Tuple<double, double, double>> Sectors = new List<Tuple<double, double, double>>();
        #endregion
        #region コンストラクタ
        public BravodexSquareUpTool(double range = 5)
        {
            SetRange(range);
        }
        #endregion
        #region メソッド
        internal override int GetToolCode()
        {
            return PointLimit;
        }
        /// <summary>
        /// True because both squaring methods also rotate or shift IgnorePoints.
        /// </summary>
        internal override bool ModifiesIgnoredPoints()
        {
            return true;
        }
        internal override string GetDescription()
        {
            return string.Format(StringDecryptor.GetString(14439), Range);
        }
        internal void SetRange(double range)
        {
            Range = range;
            BuildSectors(Sectors, range);
        }
        /// <summary>
        /// With range 5 the bands are [85,95]→90, [175,180]→180, [-180,-175]→-180, [-95,-85]→-90
        /// and [-5,5]→0. The bands near ±180 reach only inward from the ±180 limit. With range 0
        /// each band matches only its exact angle.
        /// </summary>
        internal static void BuildSectors(List<Tuple<double, double, double>> sectors, double range)
        {
            sectors.Clear();
            sectors.Add(new Tuple<double, double, double>(90 - range, 90 + range, 90));
            sectors.Add(new Tuple<double, double, double>(180 - range, 180, 180));
            sectors.Add(new Tuple<double, double, double>(-180, -180 + range, -180));
            sectors.Add(new Tuple<double, double, double>(-90 - range, -90 + range, -90));
            sectors.Add(new Tuple<double, double, double>(0 - range, 0 + range, 0));
        }
        /// <summary>
        /// A range is read only when exactly two arguments are given. Otherwise, or if args[1]
        /// fails to parse, the default of 5 degrees is used.
        /// </summary>
        internal static BravodexSquareUpTool ParseArguments(string[] args)
        {
            if (args.Length == 2)
            {
                double range = 0;
                if (double.TryParse(args[1], out range))
                {
                    return new BravodexSquareUpTool(range);
                }
            }
            return new BravodexSquareUpTool();
        }
        /// <summary>
        /// Bands are tested in list order and the first match wins; an angle outside every band
        /// gives NaN, which callers read as "leave this turn alone".
        /// </summary>
        internal static double FindSectorValue(List<Tuple<double, double, double>> sectors, double angle)
        {
            double value = double.NaN;
            foreach (var item in sectors)
            {
                if (angle >= item.Item1 && angle <= item.Item2)
                {
                    value = item.Item3;
                    break;
                }
            }
            return value;
        }
        /// <summary>
        /// Paths flagged as flight points are left unchanged. Closure is judged before squaring, so
        /// CorrectLastPoint runs only when the path's ends were already within 0.005 of each other.
        /// </summary>
        public override void Calculate(BravodexResult result)
        {
            if (result.FlagFlightPoints)
            {
                return;
            }
            bool squared;
            if (UseSmart)
            {
                squared = RebaseOnPeak(result);
            }
            else
            {
                squared = AlignToSectors(result);
            }
            if (squared)
            {
                CorrectLastPoint(result);
            }
        }
        /// <summary>
        /// Counts interior points whose turn angle falls in a band, and returns true when that
        /// count exceeds percent of all points. Example: 50 points at 10 percent gives a limit of
        /// 5, so 6 matches return true. An exception ends the count early and keeps what was
        /// counted.
        /// </summary>
        internal static bool HasTooManyBadPoints(BravodexResult result, double range, double percent)
        {
            int count = 0;
            try
            {
                List<Tuple<double, double, double>> sectors = new List<Tuple<double, double, double>>();
                BuildSectors(sectors, range);
                for (int index = 1; index < result.Points.Count - 1; index++)
                {
                    double[] current = result.Points[index].XYZ;
                    double[] previous = result.Points[index - 1].XYZ;
                    double[] next = result.Points[index + 1].XYZ;
                    double[] toPrevious = RotationMath.SubtractVectors(current, previous);
                    double[] toNext = RotationMath.SubtractVectors(current, next);
                    toPrevious[2] = 0.0;
                    toNext[2] = 0.0;
                    double[] half = RotationMath.Halfway(toPrevious, toNext);
                    double angle = 2.0 * Math.Acos(half[0]) * 180.0 / Math.PI;
                    if (!double.IsNaN(FindSectorValue(sectors, angle)))
                    {
                        count++;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (count > result.Points.Count * percent / 100.0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The closed flag records whether the ends were within 0.005 before any rotation. Each
        /// snapped turn rotates every later point about the turn's vertex. Later iterations
        /// therefore measure angles on the already-rotated path. Any exception ends the pass, keeps
        /// the rotations made so far, and returns the flag.
        /// </summary>
        internal bool AlignToSectors(BravodexResult result)
        {
            bool closed = false;
            try
            {
                double gap = RotationMath.Norm(RotationMath.SubtractVectors(System.Linq.Enumerable.Last(result.Points).XYZ, result.Points[0].XYZ));
                if (gap < 0.005)
                {
                    closed = true;
                }
                // The ignored points are sorted by ID, but the cut-off below compares timestamps,
                // and every ignored point from the first later one onward is rotated. This relies
                // on ID order matching time order.
                result.IgnorePoints.Sort((x, y) => x.ID.CompareTo(y.ID));
                for (int index = 1; index < result.Points.Count - 1; index++)
                {
                    double[] current = result.Points[index].XYZ;
                    double[] previous = result.Points[index - 1].XYZ;
                    double[] next = result.Points[index + 1].XYZ;
                    double[] toPrevious = RotationMath.SubtractVectors(current, previous);
                    double[] toNext = RotationMath.SubtractVectors(current, next);
                    toPrevious[2] = 0.0;
                    toNext[2] = 0.0;
                    double[] half = RotationMath.Halfway(toPrevious, toNext);
                    // The angle is taken from the first component of the Halfway result and
                    // doubled, then converted to degrees.
                    double angle = 2.0 * Math.Acos(half[0]) * 180.0 / Math.PI;
                    double[] axis = new double[3]
                    {
                        0.0,
                        0.0,
                        1.0
                    };
                    // The rotation axis comes from the remaining components, scaled by the sine.
                    // Near a zero angle the sine is too small to divide by, so the axis stays at
                    // +z. Only the sign of its z part is used, to choose the direction of the
                    // corrective turn.
                    double sine = Math.Sqrt(1.0 - half[0] * half[0]);
                    if (sine > 1E-05)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            axis[i] = half[i + 1] / sine;
                        }
                    }
                    double sector = FindSectorValue(Sectors, angle);
                    if (double.IsNaN(sector))
                    {
                        continue;
                    }
                    // For example, a 93° turn with range 5 maps to 90, giving a 3° correction.
                    // That correction is encoded as the half-angle array (cos 1.5°, 0, 0, ±sin
                    // 1.5°) for a turn about z.
                    double turn = (angle - sector) * Math.PI / 180.0;
                    double[] rotation = new double[4]
                    {
                        Math.Cos(turn / 2.0),
                        0.0,
                        0.0,
                        Math.Sign(axis[2]) * Math.Sin(turn / 2.0)
                    };
                    for (int j = index + 1; j < result.Points.Count; j++)
                    {
                        double[] moved = RotationMath.AddVectors(RotationMath.RotateVector(RotationMath.SubtractVectors(result.Points[j].XYZ, current), rotation, true), current);
                        for (int k = 0; k < 3; k++)
                        {
                            result.Points[j].XYZ[k] = moved[k];
                        }
                    }
                    int firstIgnored = result.IgnorePoints.FindIndex(x => x.Timestamp > result.Points[index].Timestamp);
                    if (firstIgnored >= 0)
                    {
                        for (int l = firstIgnored; l < result.IgnorePoints.Count; l++)
                        {
                            double[] moved = RotationMath.AddVectors(RotationMath.RotateVector(RotationMath.SubtractVectors(result.IgnorePoints[l].XYZ, current), rotation, true), current);
                            for (int m = 0; m < 3; m++)
                            {
                                result.IgnorePoints[l].XYZ[m] = moved[m];
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return closed;
        }
        /// <summary>
        /// The segment with the longest horizontal length is held as the reference. Every other
        /// segment is turned so that its heading relative to that segment snaps to a band target.
        /// Segments before the peak rotate the earlier part of the path, and segments after it
        /// rotate the later part. Exceptions, including those from fewer than two points, end the
        /// method and return the flag computed before any change.
        /// </summary>
        internal bool RebaseOnPeak(BravodexResult result)
        {
            bool closed = false;
            try
            {
                if (RotationMath.Norm(RotationMath.SubtractVectors(System.Linq.Enumerable.Last(result.Points).XYZ, result.Points[0].XYZ)) < 0.005)
                {
                    closed = true;
                }
                int peak = FindLongestSegmentIndex(result);
                BravodexPoint peakPoint = result.Points[peak];
                result.IgnorePoints.Sort((x, y) => x.ID.CompareTo(y.ID));
                // The loop works outward from the peak in both directions, so each turn moves only
                // the part of the path not yet compared with the peak.
                for (int index = peak - 1; index > 0; index--)
                {
                    ApplyTurnAt(result, index, peak, true);
                }
                for (int i = peak + 1; i < result.Points.Count; i++)
                {
                    ApplyTurnAt(result, i, peak, false);
                }
                // The ignored points and points 1 onward are shifted by Points[0] while Points[0]
                // still holds its old position. Zeroing Points[0] must come last, or the other
                // points would not move.
                for (int j = 0; j < result.IgnorePoints.Count; j++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        result.IgnorePoints[j].XYZ[k] = result.IgnorePoints[j].XYZ[k] - result.Points[0].XYZ[k];
                    }
                }
                for (int l = 1; l < result.Points.Count; l++)
                {
                    for (int m = 0; m < 3; m++)
                    {
                        result.Points[l].XYZ[m] = result.Points[l].XYZ[m] - result.Points[0].XYZ[m];
                    }
                }
                result.Points[0].XYZ = new double[3];
            }
            catch (Exception)
            {
            }
            return closed;
        }
        /// <summary>
        /// Needs at least three points; with fewer, the index lookups throw before anything is
        /// changed. The last segment's direction and the one before it are flattened to the
        /// horizontal plane. ComputeSnapPoint is then asked for a new second-to-last position,
        /// measured from the third-to-last point toward the first point. When it returns a point,
        /// the last point is set exactly onto the first.
        /// </summary>
        internal void CorrectLastPoint(BravodexResult result)
        {
            try
            {
                int last = result.Points.Count - 1;
                // These are references to the points' own arrays, so writing to end and beforeEnd
                // moves the points in the result.
                double[] first = result.Points[0].XYZ;
                double[] end = result.Points[last].XYZ;
                double[] beforeEnd = result.Points[last - 1].XYZ;
                double[] twoBeforeEnd = result.Points[last - 2].XYZ;
                double[] direction = RotationMath.Normalize(RotationMath.SubtractVectors(beforeEnd, twoBeforeEnd));
                double[] closing = RotationMath.Normalize(RotationMath.SubtractVectors(end, beforeEnd));
                // Vertical components are cleared after normalising, so the fit is done in the
                // horizontal plane only.
                direction[2] = 0.0;
                closing[2] = 0.0;
                double[] start = new double[3]
                {
                    twoBeforeEnd[0],
                    twoBeforeEnd[1],
                    0.0
                };
                double[] target = new double[3]
                {
                    first[0],
                    first[1],
                    0.0
                };
                double[] snap = PointGeometry.ComputeSnapPoint(start, direction, target, closing);
                if (snap != null)
                {
                    // The snapped point keeps the original height of the second-to-last point.
                    snap[2] = beforeEnd[2];
                    for (int i = 0; i < 3; i++)
                    {
                        end[i] = first[i];
                        beforeEnd[i] = snap[i];
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Rotates about origin every point from the first one later than timestamp to the end of
        /// the list. This assumes the list is in time order. Nothing happens if no point is later.
        /// </summary>
        internal static void RotatePointsAfter(double[] origin, double[] rotation, double timestamp, List<BravodexPoint> points)
        {
            int first = points.FindIndex(x => x.Timestamp > timestamp);
            if (first < 0)
            {
                return;
            }
            for (int i = first; i < points.Count; i++)
            {
                double[] moved = RotationMath.AddVectors(RotationMath.RotateVector(RotationMath.SubtractVectors(points[i].XYZ, origin), rotation, true), origin);
                for (int j = 0; j < 3; j++)
                {
                    points[i].XYZ[j] = moved[j];
                }
            }
        }
        /// <summary>
        /// Rotates from the start of the list up to the last point earlier than timestamp. If none
        /// is earlier, FindLastIndex gives -1 and the loop does not run.
        /// </summary>
        internal static void RotatePointsBefore(double[] origin, double[] rotation, double timestamp, List<BravodexPoint> points)
        {
            int last = points.FindLastIndex(x => x.Timestamp < timestamp);
            for (int i = 0; i <= last; i++)
            {
                double[] moved = RotationMath.AddVectors(RotationMath.RotateVector(RotationMath.SubtractVectors(points[i].XYZ, origin), rotation, true), origin);
                for (int j = 0; j < 3; j++)
                {
                    points[i].XYZ[j] = moved[j];
                }
            }
        }
        /// <summary>
        /// Compares the segment ending at index with the peak's segment. When before is true, the
        /// earlier points are rotated about the current point. Otherwise, the points after the
        /// previous point's time are rotated about the previous point. Unlike the other angle
        /// paths, the turn direction here is never flipped, so its sign comes only from
        /// YawDifference.
        /// </summary>
        internal void ApplyTurnAt(BravodexResult result, int index, int peak, bool before)
        {
            double[] peakPoint = result.Points[peak].XYZ;
            double[] beforePeak = result.Points[peak - 1].XYZ;
            double[] current = result.Points[index].XYZ;
            double[] previous = result.Points[index - 1].XYZ;
            double[] peakSegment = RotationMath.SubtractVectors(peakPoint, beforePeak);
            double[] segment = RotationMath.SubtractVectors(current, previous);
            peakSegment[2] = 0.0;
            segment[2] = 0.0;
            double angle = RotationMath.YawDifference(peakSegment, segment) * 180.0 / Math.PI;
            double sector = FindSectorValue(Sectors, angle);
            if (!double.IsNaN(sector))
            {
                double turn = (angle - sector) * Math.PI / 180.0;
                double[] rotation = new double[4]
                {
                    Math.Cos(turn / 2.0),
                    0.0,
                    0.0,
                    Math.Sin(turn / 2.0)
                };
                if (before)
                {
                    RotatePointsBefore(current, rotation, result.Points[index].Timestamp, result.Points);
                    RotatePointsBefore(current, rotation, result.Points[index].Timestamp, result.IgnorePoints);
                }
                else
                {
                    RotatePointsAfter(previous, rotation, result.Points[index - 1].Timestamp, result.Points);
                    RotatePointsAfter(previous, rotation, result.Points[index - 1].Timestamp, result.IgnorePoints);
                }
            }
        }
        /// <summary>
        /// Applies the same single-vertex snap as one step of AlignToSectors. It rotates all later
        /// points, including ignored ones, about the vertex at index. It needs a point on both
        /// sides of index.
        /// </summary>
        internal void ApplyTurnToPoint(BravodexResult result, int index)
        {
            double[] current = result.Points[index].XYZ;
            double[] previous = result.Points[index - 1].XYZ;
            double[] next = result.Points[index + 1].XYZ;
            double[] toPrevious = RotationMath.SubtractVectors(current, previous);
            double[] toNext = RotationMath.SubtractVectors(current, next);
            toPrevious[2] = 0.0;
            toNext[2] = 0.0;
            double[] half = RotationMath.Halfway(toPrevious, toNext);
            double angle = 2.0 * Math.Acos(half[0]) * 180.0 / Math.PI;
            double[] axis = new double[3]
            {
                0.0,
                0.0,
                1.0
            };
            double sine = Math.Sqrt(1.0 - half[0] * half[0]);
            if (sine > 1E-05)
            {
                for (int i = 0; i < 3; i++)
                {
                    axis[i] = half[i + 1] / sine;
                }
            }
            double sector = FindSectorValue(Sectors, angle);
            if (double.IsNaN(sector))
            {
                return;
            }
            double turn = (angle - sector) * Math.PI / 180.0;
            double[] rotation = new double[4]
            {
                Math.Cos(turn / 2.0),
                0.0,
                0.0,
                Math.Sign(axis[2]) * Math.Sin(turn / 2.0)
            };
            RotatePointsAfter(current, rotation, result.Points[index].Timestamp, result.Points);
            RotatePointsAfter(current, rotation, result.Points[index].Timestamp, result.IgnorePoints);
        }
        /// <summary>
        /// Only x and y count toward length. Ties keep the earlier segment because the comparison
        /// is strict. The result is the index of the segment's end point, or -1 when there are
        /// fewer than two points.
        /// </summary>
        internal static int FindLongestSegmentIndex(BravodexResult result)
        {
            int count = result.Points.Count;
            double longest = double.MinValue;
            int longestIndex = -1;
            for (int i = 1; i < count; i++)
            {
                double[] segment = RotationMath.SubtractVectors(result.Points[i].XYZ, result.Points[i - 1].XYZ);
                double length = RotationMath.Norm(new double[]
                {
                    segment[0],
                    segment[1]
                });
                if (length > longest)
                {
                    longestIndex = i;
                    longest = length;
                }
            }
            return longestIndex;
        }
        #endregion
    }
}
