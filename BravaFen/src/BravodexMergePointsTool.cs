using System;
using System.Collections.Generic;

namespace BravaFen
{
    /// <summary>
    /// Joins two measured points (usually start and finish): the second point is moved onto the first and the
    /// closure error is spread along the path between them in proportion to the distance travelled.
    /// </summary>
    public class BravodexMergePointsTool : BravodexTool
    {
        private const int ToolCode = 1100;

        public List<Tuple<BravodexPoint, BravodexPoint>> PointPairs = new List<Tuple<BravodexPoint, BravodexPoint>>();

        public BravodexMergePointsTool(BravodexPoint pointA, BravodexPoint pointB)
        {
            PointPairs.Add(new Tuple<BravodexPoint, BravodexPoint>(pointA, pointB));
        }

        internal override int GetToolCode()
        {
            return ToolCode;
        }

        /// <summary>
        /// True because Calculate also shifts points held in IgnorePoints.
        /// </summary>
        internal override bool ModifiesIgnoredPoints()
        {
            return true;
        }

        internal override string GetDescription()
        {
            return string.Format("MergePointsTool:{0},{1}", PointPairs[0].Item1.ID, PointPairs[0].Item2.ID);
        }

        public static BravodexMergePointsTool ParseArguments(string[] args, BravodexResult r)
        {
            if (args.Length >= 3)
            {
                int idA;
                int idB;
                if (int.TryParse(args[1], out idA) && int.TryParse(args[2], out idB))
                {
                    BravodexInternalPoint pointA = r.InternalPoints.Find(x => x.ID == idA);
                    BravodexInternalPoint pointB = r.InternalPoints.Find(x => x.ID == idB);
                    if (pointA != null && pointB != null)
                    {
                        // These are copies of the internal points; Calculate uses only their IDs.
                        return new BravodexMergePointsTool(new BravodexPoint(pointA), new BravodexPoint(pointB));
                    }
                }
            }
            return null;
        }

        public override void Calculate(BravodexResult result)
        {
            // Ignored points are part of the path, so both lists are merged and ordered by time.
            // The merged points are the same objects as those in the result, so edits below change
            // the result.
            List<BravodexPoint> all = new List<BravodexPoint>();
            all.AddRange(result.Points);
            all.AddRange(result.IgnorePoints);
            all.Sort((x, y) => x.Timestamp.CompareTo(y.Timestamp));

            foreach (Tuple<BravodexPoint, BravodexPoint> pair in PointPairs)
            {
                BravodexPoint first = all.Find(x => x.ID == pair.Item1.ID);
                BravodexPoint second = all.Find(x => x.ID == pair.Item2.ID);
                if (first == null || second == null || first == second)
                {
                    continue;
                }
                // After the swap, first is always the earlier point, so the path runs from start
                // to end.
                if (second.Timestamp < first.Timestamp)
                {
                    BravodexPoint swap = first;
                    first = second;
                    second = swap;
                }

                int start = all.IndexOf(first);
                int end = all.IndexOf(second);
                double[] error = RotationMath.SubtractVectors(second.XYZ, first.XYZ);

                double total = 0;
                double[] cumulative = new double[all.Count];
                for (int i = start + 1; i <= end; i++)
                {
                    total += RotationMath.Norm(RotationMath.SubtractVectors(all[i].XYZ, all[i - 1].XYZ));
                    cumulative[i] = total;
                }
                // Zero path length, with all points coinciding, skips the pair and avoids a
                // division by zero.
                if (total <= 0)
                {
                    continue;
                }

                // Points after the second one take the full shift and keep their shape; points
                // before the first stay put. Example: step lengths 2, 3 and 5 with error (1,0,0)
                // give shifts of 0.2, 0.5 and 1.0. Later pairs see the shifts of earlier pairs.
                for (int i = start + 1; i < all.Count; i++)
                {
                    double share = i <= end ? cumulative[i] / total : 1;
                    for (int k = 0; k < 3; k++)
                    {
                        all[i].XYZ[k] -= error[k] * share;
                    }
                }
            }
        }
    }
}
