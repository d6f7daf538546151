/*
 * Keeps the geometry that links two BravodexPoint records, plus one eight-corner box per point
 * whose corners can be re-oriented. RotateToVector turns both boxes' 2D corner lists in the XY
 * plane. The module methods rotate the 3D corners about their bounding-box center and then shift
 * them so corner 0 sits at the origin.
 */
namespace BravaFen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class BravodexOrientation
    {
        public BravodexPoint Point1;
        public BravodexPoint Point2;
        public BravodexPoint PIPoint;
        public bool FlagVertical1;
        public bool FlagVertical2;
        public double[] WallVector1;
        public double[] WallVector2;
        public double[] NormalPoint1;
        public double[] NormalPoint2;
        public double[] ViewVector;
        public double[] Relative_XYZ_BF;
        public double[] Relative_XYZ_LF;
        public double[] Relative_Quat;
        public double P2P;
        public BravodexModulePoints ModuleAtPoint1 = new BravodexModulePoints();
        public BravodexModulePoints ModuleAtPoint2 = new BravodexModulePoints();

        /// <summary>
        /// Builds one rotation with RotationMath.Halfway from the XY part of the normalized
        /// Relative_XYZ_LF and the normalized target direction. It applies that rotation, or its
        /// reverse, to corners 0–7 of both modules, treating each corner as (x, y, 0) and keeping x
        /// and y. Points2D starts empty, so it must hold at least eight entries before this runs.
        /// </summary>
        public void RotateToVector(double vectorX, double vectorY, bool reverse = false)
        {
            double[] vector1 = RotationMath.Normalize(new double[] { vectorX, vectorY, 0 });
            double[] relativeVector = RotationMath.Normalize(this.Relative_XYZ_LF);
            double[] rotation = RotationMath.Halfway(new double[] { relativeVector[0], relativeVector[1], 0 }, vector1);

            for (int i = 0; i < 8; i++)
            {
                double[] moduleAtPoint1 = this.ModuleAtPoint1.Points2D[i];

                this.ModuleAtPoint1.Points2D[i] =
                    RotationMath.RotateVector(new double[] { moduleAtPoint1[0], moduleAtPoint1[1], 0 }, rotation, reverse).Take(2).ToArray();

                moduleAtPoint1 = this.ModuleAtPoint2.Points2D[i];

                this.ModuleAtPoint2.Points2D[i] =
                    RotationMath.RotateVector(new double[] { moduleAtPoint1[0], moduleAtPoint1[1], 0 }, rotation, reverse).Take(2).ToArray();
            }
        }
    }

    public class BravodexModulePoints
    {
        public List<double[]> PointsXYZ;
        public List<double[]> Points2D;

        /// <summary>
        /// Corners of a 1 × 1 × 0.3 box spanning x 0..1 and y -1..0: index 0 is the origin, 1–4
        /// form the top face at z 0.3, and 5–7 complete the bottom face.
        /// </summary>
        internal BravodexModulePoints()
        {
            List<double[]> PointsXYZ = new List<double[]>();

            PointsXYZ.Add(new double[3]);
            PointsXYZ.Add(new double[] { 0, 0, 0.3 });
            PointsXYZ.Add(new double[] { 1, 0, 0.3 });
            PointsXYZ.Add(new double[] { 1, -1, 0.3 });
            PointsXYZ.Add(new double[] { 0, -1, 0.3 });

            PointsXYZ.Add(new double[] { 1, 0, 0 });
            PointsXYZ.Add(new double[] { 1, -1, 0 });
            PointsXYZ.Add(new double[] { 0, -1, 0 });

            this.PointsXYZ = PointsXYZ;
            this.Points2D = new List<double[]>();
        }

        internal static double[] FlipQuat = new double[] { 0, 0, 1, 0 };

        internal void RotatePoints(double[] aVector, bool reverse = false)
        {
            // The center is taken before the loop overwrites PointsXYZ. For the initial box it is
            // (0.5, -0.5, 0.15); after the rebase, corner 0 ends at (0, 0, 0).
            double[] center = PointGeometry.BoundingBoxCenterOfVectors(PointsXYZ);

            for (int i = 0; i < 8; i++)
                PointsXYZ[i] = RotationMath.RotateVector(RotationMath.SubtractVectors(PointsXYZ[i], center), aVector, reverse);

            double[] module = PointsXYZ[0];

            for (int i = 0; i < 8; i++)
                PointsXYZ[i] = RotationMath.SubtractVectors(PointsXYZ[i], module);
        }

        /// <summary>
        /// Swaps X and Y and negates Z; for example, (1, -1, 0.3) becomes (-1, 1, -0.3).
        /// </summary>
        internal void MirrorXY()
        {
            for (int i = 0; i < 8; i++)
                PointsXYZ[i] = new double[] { PointsXYZ[i][1], PointsXYZ[i][0], -PointsXYZ[i][2] };
        }

        internal void RotatePointsWithOffset(double[] aVector, double[] centerVector)
        {
            double[] center = PointGeometry.BoundingBoxCenterOfVectors(PointsXYZ);

            // Applies the reverse of aVector, then centerVector, then FlipQuat. Rotations do not
            // commute in general, so reordering these steps changes the result.
            for (int i = 0; i < 8; i++)
            {
                double[] point = RotationMath.SubtractVectors(PointsXYZ[i], center);
                point = RotationMath.RotateVector(point, aVector, true);
                point = RotationMath.RotateVector(point, centerVector, false);
                point = RotationMath.RotateVector(point, FlipQuat, false);
                PointsXYZ[i] = point;
            }

            double[] origin = PointsXYZ[0];

            for (int i = 0; i < 8; i++)
                PointsXYZ[i] = RotationMath.SubtractVectors(PointsXYZ[i], origin);
        }
    }
}
