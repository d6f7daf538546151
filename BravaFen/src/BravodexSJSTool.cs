/*
 * Closes the loop between two chosen points. It first squares the path's turns with the base
 * class. It then repeatedly spreads the gap between the two endpoints over the points recorded
 * between them and squares again. It stops when the gap is small, when a round makes it larger, or
 * after nine rounds. The endpoints come either from two IDs in an argument list or from the first
 * pair of a merge tool. Both endpoint IDs must be present in the result's points or ignored
 * points, because the gap is measured by looking up each ID across both lists.
 */
using System;
using System.Collections.Generic;

namespace BravaFen
{
    public class BravodexSJSTool : BravodexSquareUpTool
    {
        #region メンバ
        /// <summary>
        /// The two points whose separation is driven toward zero. Their IDs locate the live points
        /// in the result, and their Timestamp values bound the span that DistributeClosureError
        /// adjusts.
        /// </summary>
        internal Tuple<BravodexPoint, BravodexPoint> EndPoints;
        #endregion
        #region コンストラクタ
        public BravodexSJSTool(BravodexPoint pointA, BravodexPoint pointB, double range = 5) : base(range)
        {
            EndPoints = new Tuple<BravodexPoint, BravodexPoint>(pointA, pointB);
        }
        /// <summary>
        /// Takes only the first pair from mergeTool.PointPairs, and Enumerable.First throws if
        /// there are none. The square-up tolerance is copied from squareUpTool's Range, which
        /// rebuilds Sectors through the base constructor.
        /// </summary>
        internal BravodexSJSTool(BravodexMergePointsTool mergeTool, BravodexSquareUpTool squareUpTool) : base(squareUpTool.Range)
        {
            EndPoints = System.Linq.Enumerable.First(mergeTool.PointPairs);
        }
        #endregion
        #region メソッド
        internal override string GetDescription()
        {
            return StringDecryptor.GetString(14445) + string.Format(StringDecryptor.GetString(14447), EndPoints.Item1.ID, EndPoints.Item2.ID, Range);
        }
        /// <summary>
        /// Expects args[1] and args[2] as point IDs and args[3] as the range in degrees; args[0] is
        /// not read. It returns null if there are fewer than four arguments, if any value fails to
        /// parse, or if either ID is missing from InternalPoints.
        /// </summary>
        internal static BravodexSJSTool CreateFromArguments(string[] args, BravodexResult result)
        {
            if (args.Length >= 4)
            {
                int idA;
                int idB;
                double range;
                if (int.TryParse(args[1], out idA) && int.TryParse(args[2], out idB) && double.TryParse(args[3], out range))
                {
                    BravodexInternalPoint pointA = result.InternalPoints.Find(x => x.ID == idA);
                    BravodexInternalPoint pointB = result.InternalPoints.Find(x => x.ID == idB);
                    if (pointA != null && pointB != null)
                    {
                        return new BravodexSJSTool(new BravodexPoint(pointA), new BravodexPoint(pointB), range);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The stop threshold is the larger of 0.02% of DistanceToDate and 0.002. For a distance of
        /// 1000 the threshold is 0.2, so a gap of 0.5 keeps iterating. For a distance of 5 the
        /// 0.002 floor decides. A round that leaves the gap larger ends the loop, but its changes
        /// are kept.
        /// </summary>
        public override void Calculate(BravodexResult result)
        {
            double distance = result.DistanceToDate;
            if (UseSmart)
            {
                RebaseOnPeak(result);
            }
            else
            {
                AlignToSectors(result);
            }
            double gap = GetEndpointDistance(result);
            // At most nine rounds of distributing and re-squaring, since i runs from 1 to 9.
            for (int i = 1; i < 10; i++)
            {
                if (!(gap > distance * 0.0002) || !(gap > 0.002))
                {
                    break;
                }
                DistributeClosureError(result);
                if (!UseSmart)
                {
                    AlignToSectors(result);
                }
                else
                {
                    RebaseOnPeak(result);
                }
                double newGap = GetEndpointDistance(result);
                if (newGap > gap)
                {
                    break;
                }
                gap = newGap;
            }
            // Runs whether or not the path was closed, unlike the base Calculate, which calls it
            // only for a closed path.
            CorrectLastPoint(result);
        }
        /// <summary>
        /// Find returns the first match with the same ID, searching Points before IgnorePoints. If
        /// an ID is absent, Find yields null and reading XYZ throws.
        /// </summary>
        internal double GetEndpointDistance(BravodexResult result)
        {
            List<BravodexPoint> list = new List<BravodexPoint>();
            list.AddRange(result.Points);
            list.AddRange(result.IgnorePoints);
            BravodexPoint pointA = list.Find(MatchesFirstEndPoint);
            BravodexPoint pointB = list.Find(MatchesSecondEndPoint);
            return RotationMath.Norm(RotationMath.SubtractVectors(pointA.XYZ, pointB.XYZ));
        }
        /// <summary>
        /// The merged list is sorted by timestamp only to choose points; the moves are written into
        /// the shared XYZ arrays, so result.Points and IgnorePoints change in place. Points earlier
        /// than both endpoint timestamps are left untouched.
        /// </summary>
        internal void DistributeClosureError(BravodexResult result)
        {
            List<BravodexPoint> all = new List<BravodexPoint>();
            all.AddRange(result.Points);
            all.AddRange(result.IgnorePoints);
            all.Sort((x, y) => x.Timestamp.CompareTo(y.Timestamp));
            List<BravodexPoint> inside = new List<BravodexPoint>();
            List<BravodexPoint> after = new List<BravodexPoint>();
            // Endpoint order does not matter; the window always runs from the earlier timestamp to
            // the later.
            double startTime = Math.Min(EndPoints.Item1.Timestamp, EndPoints.Item2.Timestamp);
            double endTime = Math.Max(EndPoints.Item1.Timestamp, EndPoints.Item2.Timestamp);
            foreach (BravodexPoint point in all)
            {
                if (point.Timestamp >= startTime && point.Timestamp <= endTime)
                {
                    inside.Add(point);
                }
                else if (point.Timestamp > endTime)
                {
                    after.Add(point);
                }
            }
            // cumulative[j-1] holds the path length from inside[0] to inside[j].
            List<double> cumulative = new List<double>();
            double total = 0.0;
            for (int i = 1; i < inside.Count; i++)
            {
                double[] segment = RotationMath.SubtractVectors(inside[i].XYZ, inside[i - 1].XYZ);
                total += RotationMath.Norm(segment);
                cumulative.Add(total);
            }
            // The error is the offset of the window's last point from its first. These are the
            // endpoints themselves when their timestamps match the stored ones. The code throws if
            // no point falls in the window.
            double[] error = RotationMath.SubtractVectors(System.Linq.Enumerable.Last(inside).XYZ, inside[0].XYZ);
            // Each point moves by the error times its share of the path length. Example: with
            // segment lengths 3 and 1 (total 4), the second point moves by 0.75 of the error and
            // the third by all of it, landing on inside[0].
            for (int j = 1; j < inside.Count; j++)
            {
                BravodexPoint point = inside[j];
                for (int k = 0; k < 3; k++)
                {
                    point.XYZ[k] -= error[k] * cumulative[j - 1] / total;
                }
            }
            // Points after the window shift by the full error, so they stay attached to the moved
            // end.
            foreach (BravodexPoint item in after)
            {
                for (int l = 0; l < 3; l++)
                {
                    item.XYZ[l] -= error[l];
                }
            }
        }
        private bool MatchesFirstEndPoint(BravodexPoint point)
        {
            return point.ID == EndPoints.Item1.ID;
        }
        private bool MatchesSecondEndPoint(BravodexPoint point)
        {
            return point.ID == EndPoints.Item2.ID;
        }
        #endregion
    }
}
