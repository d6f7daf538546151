/*
 * Merges two neighbouring path points into one corner: Calculate finds A and B by ID, passes the
 * leg arriving at A and the leg leaving B to ComputeSnapPoint, writes the returned point into A
 * and moves B to the ignored points. Only the two IDs are stored, so ParseArguments can rebuild
 * the tool from its description.
 */
namespace BravaFen
{
    /// <summary>
    /// Replaces the line A-B, measured across a corner that could not be reached, by the corner itself:
    /// the point where the line before A and the line after B meet (in XY). A becomes the extrapolated
    /// corner, B is moved to the ignored points.
    /// </summary>
    public class BravodexCornerExtrapolationTool : BravodexTool
    {
        private const int ToolCode = 200;

        internal int PointAID;
        internal int PointBID;

        public BravodexCornerExtrapolationTool(BravodexPoint pointA, BravodexPoint pointB, BravodexResult result)
            : this(pointA.ID, pointB.ID)
        {
        }

        internal BravodexCornerExtrapolationTool(int pointAID, int pointBID)
        {
            PointAID = pointAID;
            PointBID = pointBID;
        }

        internal override int GetToolCode()
        {
            return ToolCode;
        }

        internal override string GetDescription()
        {
            return string.Format("CornerExtrapolationTool:{0},{1}", PointAID, PointBID);
        }

        /// <summary>
        /// Split on ':' and ',', "CornerExtrapolationTool:7,8" gives args[1] = 7 and args[2] = 8; a
        /// missing or non-integer ID gives null.
        /// </summary>
        internal static BravodexCornerExtrapolationTool ParseArguments(string[] args)
        {
            int idA;
            int idB;
            if (args.Length >= 3 && int.TryParse(args[1], out idA) && int.TryParse(args[2], out idB))
            {
                return new BravodexCornerExtrapolationTool(idA, idB);
            }
            return null;
        }

        public override void Calculate(BravodexResult result)
        {
            int a = result.Points.FindIndex(x => x.ID == PointAID);
            int b = result.Points.FindIndex(x => x.ID == PointBID);
            // Needs a point before A, B directly after A, and a point after B: with 5 points, A at
            // index 2 and B at 3 pass, while B at 4 returns with nothing changed.
            if (a < 1 || b != a + 1 || b > result.Points.Count - 2)
            {
                return;
            }
            BravodexPoint before = result.Points[a - 1];
            BravodexPoint pointA = result.Points[a];
            BravodexPoint pointB = result.Points[b];
            BravodexPoint after = result.Points[b + 1];

            // The lines run from the point before towards A and from the point after towards B; a
            // null result leaves everything unchanged.
            double[] corner = PointGeometry.ComputeSnapPoint(
                before.XYZ, RotationMath.SubtractVectors(pointA.XYZ, before.XYZ),
                after.XYZ, RotationMath.SubtractVectors(pointB.XYZ, after.XYZ));
            if (corner == null)
            {
                return;
            }
            // Height is the mean of A and B, e.g. 1.0 and 1.4 give 1.2.
            corner[2] = (pointA.XYZ[2] + pointB.XYZ[2]) / 2;

            pointA.XYZ = corner;
            pointA.IsExtrapolated = true;
            pointA.ToolID = InstanceId;

            result.Points.RemoveAt(b);
            pointB.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
            result.IgnorePoints.Add(pointB);
        }
    }
}
