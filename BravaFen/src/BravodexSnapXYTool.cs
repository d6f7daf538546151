using System;
using System.Collections.Generic;

namespace BravaFen
{
    /// <summary>
    /// Snaps every leg of the path in the XY plane onto the X or the Y axis of the first leg's frame
    /// (the nearest one), keeping each leg's horizontal length and its height change.
    /// Ignored points move with the last point measured before them.
    /// </summary>
    public class BravodexSnapXYTool : BravodexTool
    {
        private const int ToolCode = 1300;

        public BravodexSnapXYTool()
        {
        }

        internal override int GetToolCode()
        {
            return ToolCode;
        }

        internal override bool ModifiesIgnoredPoints()
        {
            return true;
        }

        internal override string GetDescription()
        {
            return "SnapXYTool";
        }

        public override void Calculate(BravodexResult result)
        {
            List<BravodexPoint> points = result.Points;
            if (points.Count < 2)
            {
                return;
            }

            // the axes: the first leg with a horizontal extent is X
            double heading = double.NaN;
            // Legs shorter than 1e-6 horizontally are skipped when choosing the axis; if none
            // qualifies, the path is left unchanged.
            for (int i = 1; i < points.Count && double.IsNaN(heading); i++)
            {
                double dx = points[i].XYZ[0] - points[i - 1].XYZ[0];
                double dy = points[i].XYZ[1] - points[i - 1].XYZ[1];
                if (Math.Sqrt(dx * dx + dy * dy) > 1e-6)
                {
                    heading = Math.Atan2(dy, dx);
                }
            }
            if (double.IsNaN(heading))
            {
                return;
            }

            double[][] shifts = new double[points.Count][];
            // The first point stays put, so its shift is zero.
            shifts[0] = new double[3];
            // Legs are measured on pre-snap coordinates, because the previous point has already
            // moved when the next leg is read.
            double[] previousOld = (double[])points[0].XYZ.Clone();
            for (int i = 1; i < points.Count; i++)
            {
                double[] old = (double[])points[i].XYZ.Clone();
                double dx = old[0] - previousOld[0];
                double dy = old[1] - previousOld[1];
                double length = Math.Sqrt(dx * dx + dy * dy);
                double angle = Math.Atan2(dy, dx) - heading;
                // Rounds to the nearest multiple of 90°: a leg 50° off the heading becomes 90°,
                // and one at 40° becomes 0°.
                double snapped = heading + Math.Round(angle / (Math.PI / 2)) * (Math.PI / 2);
                double[] previousNew = points[i - 1].XYZ;
                points[i].XYZ[0] = previousNew[0] + length * Math.Cos(snapped);
                points[i].XYZ[1] = previousNew[1] + length * Math.Sin(snapped);
                points[i].XYZ[2] = previousNew[2] + (old[2] - previousOld[2]);
                shifts[i] = RotationMath.SubtractVectors(points[i].XYZ, old);
                previousOld = old;
            }

            foreach (BravodexPoint ignored in result.IgnorePoints)
            {
                // Takes the shift of the last point in list order whose timestamp is not after the
                // ignored one. An ignored point before all measured points, or tied to the unmoved
                // first point, keeps its place.
                int last = points.FindLastIndex(x => x.Timestamp <= ignored.Timestamp);
                if (last > 0)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        ignored.XYZ[k] += shifts[last][k];
                    }
                }
            }
        }
    }
}
