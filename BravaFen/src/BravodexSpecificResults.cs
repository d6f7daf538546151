/*
 * Turns a captured measurement (a BravodexResult with its points, orientations and cached sensor
 * vectors) into one specific figure: polygon area, circle and arc geometry, distances, height
 * difference, gradient, levels, pipe run length, pitch and roll, angles, rectangle area or volume.
 * Each class has a public parameterless constructor that leaves its figures at zero and an
 * internal constructor that computes them from a BravodexResult in one pass. Many results work on
 * the difference between the last and first point's XYZ, while the orientation checks compare
 * ReferenceQuat with the last point's quaternion. Each warning added here goes into the inherited
 * Warnings list, marked FromSpecificResult, with the last internal point's timestamp and index as
 * its step.
 */
using BravaFen.Utils;
using BravodexResultLib;
using MPFitLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Area of the outline traced by the points, plus a ShapeCrossover warning for each point where
    /// PointGeometry reports the outline crossing itself.
    /// </summary>
    public class BravodexPolygonAreaResult : BravodexSpecificResult
    {
        public Double Area;

        public BravodexPolygonAreaResult()
        {
            Area = 0;
        }

        internal BravodexPolygonAreaResult(BravodexResult r)
        {
            // MeasureOutline returns the area together with a list of indices reported as
            // crossing; a null or empty list means no crossover.
            Tuple<double, List<Int32>> result = PointGeometry.MeasureOutline(r.Points);
            Area = result.Item1;
            List<Int32> selfCrossIDs = result.Item2;

            // Check Shape Crossover
            if (selfCrossIDs != null && selfCrossIDs.Count > 0)
            {
                // Index i−1 in the crossover list flags point i, so index 2 warns on r.Points[3],
                // and the first point is never flagged.
                for (int i = 1; i < r.Points.Count; ++i)
                {
                    if (selfCrossIDs.Contains(i - 1))
                    {
                        Warnings.Add(new BravodexWarning()                           //  Add Shape Crossover warning
                        {
                            PointID = r.Points[i].ID,
                            WarningType = BravodexWarning.BravodexWarningType.ShapeCrossover,
                            LevelDetail = QualityReport.Level4,
                            Level = BravodexWarning.WarningLevel.Warning,
                            Timestamp = r.InternalPoints.Last().Timestamp,
                            Step = r.InternalPoints.Count - 1,
                            FromSpecificResult = true
                        });

                        // The point itself is marked too, so the warning shows from the point list
                        // as well as from Warnings.
                        r.Points[i].HasWarnings = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Circle fitted through the X and Y of each point, with the arc running from the first to the
    /// last point; every angle field is in degrees.
    /// </summary>
    public class BravodexCircleResult : BravodexSpecificResult
    {
        public Double Radius;
        public Double Diameter;
        public Double Circumference;
        public Double Area;
        public Double ArcAngle;
        public Double ArcLength;
        public Double SegmentArea;
        public Double ChordLength;

        /// <summary>
        /// Ranges from 0 to 100 and is set in NonLinearFittingToCircle; it is forced to 0 with
        /// fewer than four points.
        /// </summary>
        public Double Confidence;

        public Double CentreX;
        public Double CentreY;

        /// <summary>
        /// Angles are measured at the centre from the +X direction and signed by whether the
        /// point's Y is above or below the centre's Y; ArcAngleSagitta is the direction of the
        /// arc's midpoint.
        /// </summary>
        public Double ArcAngleStart;
        public Double ArcAngleFinish;
        public Double ArcAngleSagitta;
        public Double ArcAngleSweep;

        /// <summary>
        /// Height of the arc over its chord, or the radius when the chord is not shorter than the
        /// diameter.
        /// </summary>
        public Double Sagitta;

        public BravodexCircleResult() : base()
        {
        }

        internal BravodexCircleResult(BravodexResult r) : base()
        {
            // Only the first two coordinates of each exported point are read by the fit.
            List<Double[]> pOnSurface = r.Points.ExportXYZ();
            NonLinearFittingToCircle(pOnSurface);
        }

        /// <summary>
        /// Fits the centre, then derives radius, arc angles, lengths and areas from it in that
        /// order, each step using the fields set before it. The list must not be empty, since its
        /// First and Last entries are read.
        /// </summary>
        private void NonLinearFittingToCircle(List<double[]> pOnSurface)
        {
            List<Double[]> pOnSurface_work = pOnSurface;

            int n = pOnSurface_work.Count; // number of points we are measuring
            int p = 2; // x, y = 2 parameters for circle

            // Coordinate sums for the centroid that seeds the fit.
            double X = 0.0f;
            double Y = 0.0f;

            foreach (double[] xy in pOnSurface_work)
            {
                X += xy[0];
                Y += xy[1];
            }

            // P0 is initial values to start calculation with
            double[] P0 = new double[] { X / n, Y / n };
            ParamInfo[] parameterInfo = null;
            FitResult fitConfig = null;

            FitState fitState = new FitState(p);
            // Params is sized to the point count rather than to p, and its largest entry is later
            // divided by the radius.
            fitState.Params = new double[n];

            // CircleCalculation receives the point list as its private data; P0 is read afterwards
            // as the fitted centre.
            Fitter.Solve(new mp_func(CircleCalculation), n, p, P0, parameterInfo, fitConfig, pOnSurface_work, ref fitState, null);

            // The radius is the centre's distance from the origin, the same model
            // CircleCalculation fits, so the circle passes through (0, 0).
            double BranchDistance = System.Math.Sqrt(P0[0] * P0[0] + P0[1] * P0[1]);
            // confidence comparison
            double confidence_val = fitState.Params.Max() / BranchDistance;
            double confidence = 0.0f;
            // A ratio of 0 gives 100, a ratio at or above 1 or below 0 gives 0, and anything
            // between is linear: a ratio of 0.25 gives 75.
            if (confidence_val == 0)
                confidence = 100.0f;
            else if(confidence_val >= 1 | confidence_val < 0)
                confidence = 0.0f;
            else
                confidence = (1-confidence_val) * 100.0f;

            // With three or fewer points confidence is reported as 0 whatever the ratio.
            if (pOnSurface_work.Count < 4)
                confidence = 0.0f;

            Confidence = confidence;
            this.CentreX = P0[0];
            this.CentreY = P0[1];
            this.Radius = BranchDistance;
            this.Diameter = 2.0f * BranchDistance;
            this.Circumference = 2.0 * System.Math.PI * BranchDistance;
            this.Area = System.Math.PI * BranchDistance * BranchDistance;

            // arcLine is a point one radius along +X from the centre, the zero-degree reference
            // for the angles below.
            double[] centre = new double[] { CentreX, CentreY };
            double[] arcLine = new double[] { CentreX + BranchDistance, CentreY };

            double[] ArcStartPoint = new double[] { pOnSurface_work.First()[0], pOnSurface_work.First()[1] };
            double[] ArcFinishPoint = new double[] { pOnSurface_work.Last()[0], pOnSurface_work.Last()[1] };

            // The AngleAtVertex result is treated as radians; the sign of the Y offset from the
            // centre makes points above positive and points below negative, and a point level with
            // the centre gets 0.
            this.ArcAngleStart = RotationMath.AngleAtVertex(centre, ArcStartPoint, arcLine) * System.Math.Sign(ArcStartPoint[1] - arcLine[1]) * 180 / System.Math.PI;
            this.ArcAngleFinish = RotationMath.AngleAtVertex(centre, ArcFinishPoint, arcLine) * System.Math.Sign(ArcFinishPoint[1] - arcLine[1]) * 180 / System.Math.PI;
            // Start 30 and finish 120 give a sweep of 90 and a midpoint of 75; this first assumes
            // the arc runs the direct way from start to finish, which is corrected below.
            this.ArcAngleSweep = this.ArcAngleFinish - this.ArcAngleStart;
            this.ArcAngleSagitta = this.ArcAngleStart + this.ArcAngleSweep / 2;

            // Angles of the interior points only; the first and last points are the arc ends.
            List<Double> test = new List<double>();
            double[] testPoint = new double[2];
            for (int ii = 1; ii < pOnSurface_work.Count - 1; ++ii)
            {
                testPoint[0] = pOnSurface_work[ii][0];
                testPoint[1] = pOnSurface_work[ii][1];
                test.Add(RotationMath.AngleAtVertex(centre, testPoint, arcLine) * System.Math.Sign(testPoint[1] - arcLine[1]) * 180 / System.Math.PI);
            }


            // Walks from start toward finish in 3-degree steps, removing every interior angle
            // within 3 degrees of a step. Interior points left over lie outside the direct span,
            // which means the real arc goes the other way round. isSagittaIn records whether the
            // midpoint angle was passed on the walk.
            const double delta = 3;
            double currentAngle = this.ArcAngleStart;
            bool isSagittaIn = false;
            // When start equals finish, neither loop runs, so no angles are removed and
            // isSagittaIn stays false.
            if (ArcAngleStart < ArcAngleFinish)
                while (currentAngle < ArcAngleFinish)
                {
                    currentAngle += delta;
                    test.RemoveAll(x => System.Math.Abs(x - currentAngle) <= delta);
                    if (System.Math.Abs(ArcAngleSagitta - currentAngle) <= delta)
                        isSagittaIn = true;
                }
            else
                while (currentAngle > ArcAngleFinish)
                {
                    currentAngle -= delta;
                    test.RemoveAll(x => System.Math.Abs(x - currentAngle) <= delta);
                    if (System.Math.Abs(ArcAngleSagitta - currentAngle) <= delta)
                        isSagittaIn = true;
                }

            // Leftover points tolerated before the arc is flipped: 0 for up to three points, 1 for
            // four to six, 2 for seven or more.
            int plusCountToInvert = 0;
            if (pOnSurface_work.Count > 3)
            {
                plusCountToInvert = 1;
                if (pOnSurface_work.Count > 6)
                    plusCountToInvert = 2;
            }
            // Switches to the complementary arc: a sweep of 90 becomes −270 and −90 becomes 270.
            if (test.Count > plusCountToInvert)
            {
                ArcAngleSweep = ArcAngleSweep - (System.Math.Sign(ArcAngleSweep) * 360);
                isSagittaIn = !isSagittaIn;
            }

            // The midpoint is not on the chosen arc, so it is turned half a turn and wrapped above
            // 180: 45 becomes 225 and then −135.
            if (!isSagittaIn)
            {
                this.ArcAngleSagitta += 180;
                if (this.ArcAngleSagitta > 180)
                    this.ArcAngleSagitta -= 360;
            }

            this.ArcAngle = System.Math.Abs(ArcAngleSweep);

            // The arc length is the matching share of the circumference: radius 1 and 90 degrees
            // give 2π·90/360 ≈ 1.571.
            this.ArcLength = this.Circumference * ArcAngle / 360;

            // The end points are rebuilt from the fitted circle and the angles, so the chord uses
            // points exactly on the circle rather than the measured ones.
            double[] ArcStartPointCalc = PointOnCircleFromAngle(centre, Radius, ArcAngleStart);
            double[] ArcFinishPointCalc = PointOnCircleFromAngle(centre, Radius, ArcAngleFinish);
            double[] ArcSagittaPointCalc = PointOnCircleFromAngle(centre, Radius, ArcAngleSagitta);

            this.ChordLength = RotationMath.Norm(RotationMath.SubtractVectors(ArcFinishPointCalc, ArcStartPointCalc));

            // Segment area is the sector minus the centre-to-chord triangle, where r·cos(θ/2) is
            // the centre's distance to the chord. For r 1 and 90 degrees: 0.785 − 0.5·1.414·0.707
            // ≈ 0.285. Above 180 degrees the cosine turns negative, so the triangle is added
            // instead.
            double SectorArea = this.Area * ArcAngle / 360;
            this.SegmentArea = SectorArea - 0.5 * ChordLength * (double)BranchDistance * System.Math.Cos(ArcAngle * System.Math.PI / 360);

            // Sagitta is r ∓ √(r² − c²/4), adding the root for arcs over 180 degrees: r 1 with a
            // chord of 1.414 at 90 degrees gives 1 − 0.707 ≈ 0.293.
            double SagittaTemp = Radius * Radius - ChordLength * ChordLength / 4.0f;
            if (SagittaTemp > 0)
                Sagitta = Radius + (ArcAngle > 180 ? 1 : -1) * System.Math.Sqrt(SagittaTemp);
            else
                Sagitta = Radius;
        }
        /// <summary>
        /// Point at angleDeg from the centre with the sine term subtracted from Y, so positive
        /// angles go toward smaller Y; coordinates beyond the second are copied from the centre.
        /// </summary>
        public static double[] PointOnCircleFromAngle(double[] centre, double radius, double angleDeg)
        {
            int Dims = centre.Length;
            double[] Point = new double[Dims];

            double angleRad = angleDeg * Math.PI / 180;

            Point[0] = centre[0] + radius * Math.Cos(angleRad);
            Point[1] = centre[1] - radius * Math.Sin(angleRad);

            if (Dims > 2)
                for (int i = 2; i < Dims; ++i)
                    Point[i] = centre[i];


            return Point;
        }
        /// <summary>
        /// 2D form of the overload above, but the sine term is added to Y, so the two overloads put
        /// a given angle on opposite sides of the centre's X line.
        /// </summary>
        public static double[] PointOnCircleFromAngle(double cX, double cY, double radius, double angleDeg)
        {
            double[] Point = new double[2];

            double angleRad = angleDeg * Math.PI / 180;

            Point[0] = cX + radius * Math.Cos(angleRad);
            Point[1] = cY + radius * Math.Sin(angleRad);

            return Point;
        }


        /// <summary>
        /// Residual callback for Fitter: fce[i] is how far point i's distance from the trial centre
        /// x differs from that centre's own distance to the origin. The point list arrives through
        /// funcParams, fce must hold at least one entry per point, and 0 is returned to the fitter.
        /// </summary>
        private static Int32 CircleCalculation(double[] x, double[] fce, IList<double>[] grd, Object funcParams)
        {
            List<Double[]> P = (List<Double[]>)funcParams;

            for (int i = 0; i < P.Count; ++i)
            {
                double[] curP = P[i];

                double CentreX = x[0];
                double CentreY = x[1];

                double BranchDistance = Math.Sqrt(CentreX * CentreX + CentreY * CentreY);
                double deltaX2 = (curP[0] - CentreX) * (curP[0] - CentreX);
                double deltaY2 = (curP[1] - CentreY) * (curP[1] - CentreY);
                double deltaBranchDistance = Math.Sqrt(deltaX2 + deltaY2);

                fce[i] = Math.Abs(deltaBranchDistance - BranchDistance);
            }

            return 0;
        }

        /// <summary>
        /// Returns the straight-line distance between the first and last points of P.
        /// </summary>
        private static double CircleCenterCalculation(List<double[]> P)
        {
            double[] LastP = P[0];
            return RotationMath.Norm(RotationMath.SubtractVectors(P[P.Count - 1], LastP));
        }

        /// <summary>
        /// Returns three values in degrees: the central angle of the arc from the first to the last
        /// point, the start point's angle at the centre from +X, and the finish angle minus the
        /// start angle.
        /// </summary>
        private static Tuple<double, double, double> AngleCalculation(double radius, double[] CenterPoint, List<double[]> P)
        {
            double degree1 = 0.0f;
            double degree2 = 0.0f;
            double radian = 0.0f;
            double[] vertex0 = P[0];
            double[] vertex2 = P[P.Count - 1];
            double wy = System.Math.Sqrt((vertex2[0] - vertex0[0]) * (vertex2[0] - vertex0[0]) +
                (vertex2[1] - vertex0[1]) * (vertex2[1] - vertex0[1]));
            // Law of cosines for the central angle from chord wy: r 1 with a chord of √2 gives
            // acos(0), which is 90 degrees.
            radian = System.Math.Acos(1 - wy * wy / (2 * radius * radius));
            // Line through the end points in the form slope·x − y + intercept = 0, where extra is
            // the Y coefficient.
            double slope = (vertex0[1] - vertex2[1]) / (vertex0[0] - vertex2[0]);
            int extra = -1;
            double intercept = vertex0[1] - slope * vertex0[0];
            bool xvalue = false;
            for (int i = 1; i < P.Count - 1; ++i)
            {
                double[] p = P[i];

                // An interior point farther from the chord line than the radius marks the arc as
                // the larger one, so the angle is replaced by its reflex 2π − angle.
                if (System.Math.Abs(slope * p[0] + extra * p[1] + intercept) / System.Math.Sqrt(slope * slope + extra * extra) > radius)
                {
                    xvalue = true;
                }
            }
            if (xvalue == true && radian < System.Math.PI)
            {
                radian = 2 * System.Math.PI - radian;
            }
            // C is the zero-degree reference point one radius along +X from the centre.
            double[] C = new double[] { CenterPoint[0] + radius, CenterPoint[1] };
            double[] P1 = new double[] { vertex0[0], vertex0[1] };
            double[] P2 = new double[] { vertex2[0], vertex2[1] };
            degree1 = RotationMath.AngleAtVertex(CenterPoint, P1, C);
            degree2 = RotationMath.AngleAtVertex(CenterPoint, P2, C);
            degree2 = degree2 - degree1;
            radian = radian * (180 / System.Math.PI);
            degree1 = degree1 * (180 / System.Math.PI);
            degree2 = degree2 * (180 / System.Math.PI);
            return new Tuple<double, double, double>(radian, degree1, degree2);
        }
    }

    public class BravodexP2PResult : BravodexSpecificResult
    {
        public Double Distance;

        public BravodexP2PResult()
        {
            Distance = 0;
        }

        internal BravodexP2PResult(BravodexResult r)
        {
            // Straight 3D distance between the first and last point: (0, 0, 0) and (3, 4, 0) give
            // 5.
            double[] v = RotationMath.SubtractVectors(r.Points.Last().XYZ, r.Points[0].XYZ);
            Distance = RotationMath.Norm(v);
        }
    }

    /// <summary>
    /// Distance between the end positions, lengthened along its dominant axis by a dimension of the
    /// device taken from DeviceModel.
    /// </summary>
    public class BravodexE2EResult : BravodexSpecificResult
    {
        /// <summary>
        /// The tolerance is (1 − 0.85) of the distance: a vector of length 2.0 allows 0.3 in each
        /// off-axis component.
        /// </summary>
        private const Double MIN_OFFSET = 0.85;            // Maximum 15% of the distance is applied

        public Double Distance;

        public BravodexE2EResult()
        {
            Distance = 0;
        }

        internal BravodexE2EResult(BravodexResult r)
        {
            double[] v = RotationMath.SubtractVectors(r.Points.Last().XYZ, r.Points[0].XYZ);

            // Correct with Phone BF
            double[] v_BF_Corrected = RotationMath.RotateVector(v, new double[] { 0, 0, 1, 0 }, true);

            // Correct with Spaceboard
            double[] v_Corrected = RotationMath.RotateVector(v_BF_Corrected, r.ReferenceQuat, true);

            // The timestamp and step of the last internal point are passed on for the warning
            // CorrectImuResult may add.
            Distance = CorrectImuResult(v_Corrected, r.Device, r.FlagGimbalFix, r.InternalPoints.Last().Timestamp, r.InternalPoints.Count - 1);

            // The last point's orientation relative to the reference is checked with IsLevel. This
            // warning can come on top of the one from CorrectImuResult, so one result may hold two
            // UnexpectedMovement entries.
            double[] vlmn = RotationMath.MultiplyNormalized(r.ReferenceQuat, r.Points.Last().Quat);
            if (!RotationMath.IsLevel(vlmn, 0.95, 0.2))
            {
                Warnings.Add(new BravodexWarning()                                           //  Add Unexpected Movement warning
                {
                    PointID = 0,
                    WarningType = BravodexWarning.BravodexWarningType.UnexpectedMovement,
                    LevelDetail = QualityReport.Level4,
                    Level = BravodexWarning.WarningLevel.Warning,
                    Timestamp = r.InternalPoints.Last().Timestamp,
                    Step = r.InternalPoints.Count - 1,
                    FromSpecificResult = true
                });

            }
        }

        /// <summary>
        /// Rotates the displacement by the device's ImuBFCorrectQ, then extends the dominant axis
        /// outward by a device dimension chosen from the model and gimbalFix. The checks run X, Y
        /// and Z, then X and Y together, and the first match wins. For example, distance 2.0 gives
        /// a tolerance of 0.3, and (1.95, 0.1, 0.2) takes the X branch and grows by the selected
        /// length. A zero vector also takes the X branch and stays 0, since Math.Sign(0) adds
        /// nothing.
        /// </summary>
        private Double CorrectImuResult(double[] v, DeviceModel phoneModel, bool gimbalFix, double timestamp, int index)
        {
            double[] correctedPoint = RotationMath.RotateVector(v, phoneModel.ImuBFCorrectQ, false);

            Double distance = RotationMath.Norm(correctedPoint);

            Double distance_coords_tolerance = (1 - MIN_OFFSET) * distance;

            // Check X value
            if (Math.Abs(correctedPoint[1]) <= distance_coords_tolerance &&
                Math.Abs(correctedPoint[2]) <= distance_coords_tolerance)
            {
                correctedPoint[0] += Math.Sign(correctedPoint[0]) * BravodexExtensions.SelectLengthOrWidth(phoneModel, gimbalFix);
                return RotationMath.Norm(correctedPoint);
            }

            // Check Y value
            if (Math.Abs(correctedPoint[0]) <= distance_coords_tolerance &&
                Math.Abs(correctedPoint[2]) <= distance_coords_tolerance)
            {
                correctedPoint[1] += Math.Sign(correctedPoint[1]) * BravodexExtensions.SelectWidthOrLength(phoneModel, gimbalFix);
                return RotationMath.Norm(correctedPoint);
            }

            // Check Z value
            if (Math.Abs(correctedPoint[0]) <= distance_coords_tolerance &&
                Math.Abs(correctedPoint[1]) <= distance_coords_tolerance)
            {
                correctedPoint[2] += Math.Sign(correctedPoint[2]) * BravodexExtensions.GetDepth(phoneModel, gimbalFix);
                return RotationMath.Norm(correctedPoint);
            }

            // If Z is OK, offset X and Y
            if (Math.Abs(correctedPoint[2]) < distance_coords_tolerance)
            {
                correctedPoint[0] += Math.Sign(correctedPoint[0]) * BravodexExtensions.SelectLengthOrWidth(phoneModel, gimbalFix);
                correctedPoint[1] += Math.Sign(correctedPoint[1]) * BravodexExtensions.SelectWidthOrLength(phoneModel, gimbalFix);
                return RotationMath.Norm(correctedPoint);
            }

            // Z is too large for any branch, so the distance is returned without an offset and
            // flagged.
            Warnings.Add(new BravodexWarning()                                           //  Add Unexpected Movement warning
            {
                PointID = 0,
                WarningType = BravodexWarning.BravodexWarningType.UnexpectedMovement,
                LevelDetail = QualityReport.Level4,
                Level = BravodexWarning.WarningLevel.Warning,
                Timestamp = timestamp,
                Step = index,
                FromSpecificResult = true
            });

            return RotationMath.Norm(correctedPoint);
        }
    }

    /// <summary>
    /// Carries no figure: it only adds an UnexpectedRotation warning when the last point's
    /// orientation relative to the reference fails IsStable with these thresholds.
    /// </summary>
    public class BravodexSpaceCheckResult : BravodexSpecificResult
    {
        public BravodexSpaceCheckResult() : base()
        {

        }

        internal BravodexSpaceCheckResult(BravodexResult r)
        {
            // Check movement from beginning
            var vlmn = RotationMath.MultiplyNormalized(r.ReferenceQuat, r.Points.Last().Quat);
            if (!RotationMath.IsStable(vlmn, 0.95, 0.15))
            {
                Warnings.Add(new BravodexWarning()                                               //  Add Unexpected Rotation warning
                {
                    PointID = 0,
                    WarningType = BravodexWarning.BravodexWarningType.UnexpectedRotation,
                    LevelDetail = QualityReport.Level4,
                    Level = BravodexWarning.WarningLevel.Warning,
                    Timestamp = r.InternalPoints.Last().Timestamp,
                    Step = r.InternalPoints.Count - 1,
                    FromSpecificResult = true
                });
            }
        }
    }

    public class BravodexPerpendicularResult : BravodexSpecificResult
    {
        public Double Distance;

        public BravodexPerpendicularResult()
        {
            Distance = 0;
        }

        internal BravodexPerpendicularResult(BravodexResult r)
        {
            double[] v = RotationMath.SubtractVectors(r.Points.Last().XYZ, r.Points[0].XYZ);

            // The +Z axis is turned by the reference orientation and then by the fixed quaternion.
            // The displacement is combined with that direction through MultiplyElementwise, and
            // the norm of the result becomes Distance.
            double[] phonePointingPerp = RotationMath.RotateVector(new double[] { 0, 0, 1 }, r.ReferenceQuat, false);
            double[] phonePointingPerpInv = RotationMath.RotateVector(phonePointingPerp, new Double[] { 0, 0, 1, 0 },false);

            double[] proj = RotationMath.MultiplyElementwise(v, phonePointingPerpInv);

            Distance = RotationMath.Norm(proj);
        }
    }

    public class BravodexHeightDiffResult : BravodexSpecificResult
    {
        public Double Distance;
        public Boolean Up;

        public BravodexHeightDiffResult()
        {
            Distance = 0;
            Up = false;
        }

        internal BravodexHeightDiffResult(BravodexResult r)
        {
            double[] v = RotationMath.SubtractVectors(r.Points.Last().XYZ, r.Points[0].XYZ);

            // Only Z counts: a change of −0.3 gives Distance 0.3 and Up false, and zero counts as
            // up.
            Distance = Math.Abs(v[2]);
            Up = v[2] >= 0;
        }
    }

    public class BravodexGradientResult : BravodexSpecificResult
    {
        public Double Distance;
        public Double Gradient;
        public Double Vertical;
        public Double Horizontal;

        public BravodexGradientResult()
        {
            Distance = 0;
            Gradient = 0;
            Vertical = 0;
            Horizontal = 0;
        }

        internal BravodexGradientResult(BravodexResult r)
        {
            double[] v = RotationMath.SubtractVectors(r.Points.Last().XYZ, r.Points[0].XYZ);

            Distance = RotationMath.Norm(v);
            Vertical = v[2];
            // Horizontal is the XY length and never negative, so Gradient takes its sign from
            // Vertical.
            Horizontal = Math.Sqrt(v[0] * v[0] + v[1] * v[1]);
            if (Horizontal <= 0)
            {
                Gradient = 0; // Avoid Infinite, return straight value
            }
            else
            {
                // Percent slope: Vertical 0.5 over Horizontal 2.0 gives 25.
                Gradient = 100 * Vertical / Horizontal;
            }

        }
    }

    public class BravodexLevelsResult : BravodexSpecificResult
    {
        public Double Distance;
        public Double Vertical;
        public Double Horizontal;

        public BravodexLevelsResult()
        {
            Distance = 0;
            Vertical = 0;
            Horizontal = 0;
        }

        internal BravodexLevelsResult(BravodexResult r)
        {
            double[] v = RotationMath.SubtractVectors(r.Points.Last().XYZ, r.Points[0].XYZ);

            Distance = RotationMath.Norm(v);
            Vertical = v[2];
            // Horizontal here is the X offset with its sign flipped; the Y offset is not used.
            Horizontal = -v[0];
        }
    }

    public class BravodexPiperunResult : BravodexSpecificResult
    {
        public Double Distance;

        public BravodexPiperunResult()
        {
            Distance = 0;
        }

        internal BravodexPiperunResult(BravodexResult r)
        {
            // Total of all segment lengths; an empty Lengths gives 0.
            Distance = r.Lengths.Sum();
        }
    }

    public class BravodexPitchRollResult : BravodexSpecificResult
    {
        /// <summary>
        /// Angle of pitch in degrees
        /// </summary>
        public Double Pitch;

        /// <summary>
        /// Angle of roll in degrees
        /// </summary>
        public Double Roll;

        /// <summary>
        /// Magnitude of force vector
        /// </summary>
        public Double Gravity;

        /// <summary>
        /// Raw gravity vector; when built from a result it is the same array instance as the last
        /// VectorCache entry.
        /// </summary>
        public Double[] GravityVector;
        /// <summary>
        /// Constructor
        /// </summary>
        public BravodexPitchRollResult()
        {
            Pitch = 0;
            Roll = 0;
            Gravity = 0;
            GravityVector = new Double[3];
        }

        internal BravodexPitchRollResult(BravodexResult r)
        {
            // The latest cached vector is taken as gravity; an empty cache leaves every figure at
            // zero.
            if (r.VectorCache.Count > 0)
            {
                double[] gravity = r.VectorCache.Last();
                // Roll comes from Y and Z, and pitch from −X against the YZ length: (0, 0, 9.81)
                // gives 0 and 0, while (0, 9.81, 0) gives roll 90 and pitch 0.
                double roll = System.Math.Atan2(gravity[1], gravity[2]);
                double pitch = System.Math.Atan2(-1 * gravity[0], System.Math.Sqrt(System.Math.Pow(gravity[1], 2) + System.Math.Pow(gravity[2], 2)));
                this.Pitch = pitch * 180 / System.Math.PI;
                this.Roll = roll * 180 / System.Math.PI;

                this.Gravity = RotationMath.Norm(gravity);
                this.GravityVector = gravity;
            }
            else
            {
                Pitch = 0;
                Roll = 0;
                Gravity = 0;
                GravityVector = new Double[3];
            }
        }
    }

    /// <summary>
    /// Angles between the reference and last orientations, a flag for whether the two readings lie
    /// on separate surfaces, and the gravity vector's angles to the vertical and to a notch
    /// direction.
    /// </summary>
    public class BravodexAngularResult : BravodexSpecificResult
    {
        public double AngleLines;

        public double AngleSurface;

        public double AngleFlat;
        public double AngleNotch;

        public bool FlagSeparateSurface;

        public BravodexAngularResult()
        {
            AngleLines = 0;
            AngleSurface = 0;
            AngleFlat = 0;
            AngleNotch = 0;

            FlagSeparateSurface = false;
        }

        /// <summary>
        /// AngularSafeAngle is in degrees; AngularSeparateSurfaceDistance is the norm threshold for
        /// the first-to-last offset test below.
        /// </summary>
        internal BravodexAngularResult(BravodexResult r,
                                    double AngularSafeAngle = 2.0, double AngularSeparateSurfaceDistance = 0.01)
        {
            // Calculate Angle between start and current pose            
            if (r.Points.Count > 0)
            {
                AngleLines = AngleFromYAxis(r.ReferenceQuat, r.Points.Last().Quat);
                AngleSurface = AngleFromZAxis(r.ReferenceQuat, r.Points.Last().Quat);

                // Below the safe angle, the surfaces count as one unless the first-to-last offset,
                // combined with the up vector, reaches AngularSeparateSurfaceDistance; at or above
                // the safe angle they are always separate. With no points the flag stays false.
                if (Math.Abs(AngleSurface) < AngularSafeAngle)
                {
                    // Check distance of first point to the plane of surface of last point, to separate surfaces
                    double[] upv = RotationMath.RotateVector(new double[] { 0, 0, 1 }, r.Device.ImuBFCorrectQ, true);

                    double[] UP = new double[] { 0, 0, 1, 0 };

                    // The up vector is turned by the first internal point's orientation, then by
                    // the fixed quaternion UP.
                    var up_0 = RotationMath.RotateVector(upv, r.InternalPoints[0].Quat, false);
                    var upLast = RotationMath.RotateVector(up_0, UP, false);

                    if (RotationMath.Norm(RotationMath.MultiplyElementwise(RotationMath.SubtractVectors(r.Points.Last().XYZ, r.Points.First().XYZ), upLast)) >= AngularSeparateSurfaceDistance)
                    {
                        FlagSeparateSurface = true;
                    }
                }
                else
                {
                    FlagSeparateSurface = true;
                }
            }
            else
            {
                AngleLines = 0;
                AngleSurface = 0;
            }

            // Angle to horizon                        
            if (r.VectorCache.Count > 0)
            {
                AngleFlat = CalculateAngleToHorizon(r.ReferenceQuat, r.VectorCache.Last(), r.HasPendingUpdate);
                AngleNotch = CalculateAngleToNotch(r.ReferenceQuat, r.VectorCache.Last(), r.HasPendingUpdate);
            }
            else
            {
                AngleFlat = 0;
                AngleNotch = 0;
            }
        }

        /*
         Calculates the angle between the last pose of VIO (XRotation) and the current pose (phone orientation)
        */
        internal static double AngleFromYAxis(double[] vioOrientation, double[] phonePose)
        {
            double[] WF = new double[] { 0, 1, 0 };

            double[] XWF = RotationMath.Normalize(RotationMath.RotateVector(WF, vioOrientation, false));
            double[] PWF = RotationMath.Normalize(RotationMath.RotateVector(WF, phonePose, false));

            // The dot product is clamped to [−1, 1] so rounding cannot push Acos to NaN; identical
            // orientations give 0 and opposite Y axes give 180.
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, RotationMath.DotProduct(XWF, PWF)))) * 180 / Math.PI;
        }

        /*
             Calculates the angle between the last pose of VIO (XRotation) and the current pose (phone orientation)
        */
        internal static double AngleFromZAxis(double[] vioOrientation, double[] phonePose)
        {
            double[] WF = new double[] { 0, 0, 1 };

            double[] XWF = RotationMath.Normalize(RotationMath.RotateVector(WF, vioOrientation, false));
            double[] PWF = RotationMath.Normalize(RotationMath.RotateVector(WF, phonePose, false));

            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, RotationMath.DotProduct(XWF, PWF)))) * 180 / Math.PI;
        }
        /*
        Calculates the angle between the vertical axis and the accelerometer vector
        */
        private static double CalculateAngleToHorizon(double[] QView, double[] Accelerometer, Boolean gimbalFix)
        {
            // Angle from +Z in degrees: a reading of (0, 0, 9.8) gives 0 and (9.8, 0, 0) gives 90.
            return Math.Acos(RotationMath.DotProduct(new double[] { 0, 0, 1 }, RotationMath.Normalize(Accelerometer))) * 180 / Math.PI;
        }

        /*
          Calculates the angle between the notch direction and the accelerometer vector
        */
        private static double CalculateAngleToNotch(double[] QView, double[] Accelerometer, Boolean gimbalFix)
        {
            // The notch direction is (−1, 1, 0) normalised, halfway between −X and +Y, so a
            // reading along it gives 0 degrees.
            return Math.Acos(RotationMath.DotProduct(RotationMath.Normalize(new double[] { -1, 1, 0 }), RotationMath.Normalize(Accelerometer))) * 180 / Math.PI;
        }
    }

    public class BravodexRectangleAreaResult : BravodexSpecificResult
    {
        public Double X;
        public Double Y;
        public Double Area;

        public BravodexRectangleAreaResult() : base()
        {
            X = 0;
            Y = 0;
            Area = 0;
        }

        internal BravodexRectangleAreaResult(BravodexResult r) : base()
        {
            X = 0;
            Y = 0;
            Area = 0;

            // With fewer than two points, X, Y and Area stay at zero.
            if (r.Points.Count > 1)
            {
                // AlignToBestFit supplies the points the sides are measured from; p0 is the last
                // point sharing the first point's Tag, and p1 is the final point.
                List<BravodexPoint> points2D = BravodexProjection2D.AlignToBestFit(r.Points);
                BravodexPoint p0 = points2D.FindLast(x => x.Tag == points2D[0].Tag);
                BravodexPoint p1 = points2D.Last();

                if (p0 != null && p1 != null)
                {
                    double[] a = p0.XYZ;
                    double[] b = p1.XYZ;
                    // X is p0's distance from the origin, so coordinates are read as offsets from
                    // the origin of the aligned points.
                    X = RotationMath.Norm(a);

                    double[] a_projected = RotationMath.MultiplyElementwise(b, a);
                    // Y is the norm of b after subtracting its MultiplyElementwise product with a,
                    // so the part that b shares with a does not count toward the second side.
                    double[] b_ortho = RotationMath.SubtractVectors(b, a_projected);
                    Y = RotationMath.Norm(b_ortho);

                    Area = X * Y;
                }
            }
        }
    }

    public class BravodexRectangleAreaAutoResult : BravodexRectangleAreaResult
    {
        public BravodexRectangleAreaAutoResult() : base()
        {
            X = 0;
            Y = 0;
            Area = 0;
        }

        /// <summary>
        /// base() runs the parameterless parent constructor, which only zeroes the fields, not the
        /// measuring one.
        /// </summary>
        internal BravodexRectangleAreaAutoResult(BravodexResult r) : base()
        {
            X = 0;
            Y = 0;

            // Two points give a single side: X is the last point's distance from the origin and Y
            // stays 0, so Area is 0.
            if (r.Points.Count == 2)
            {
                var p = r.Points.Last();
                X = RotationMath.Norm(p.XYZ);
            }
            else if (r.Points.Count > 2)
            {
                // With three or more points, a is the last aligned point and b the second. X is
                // the MultiplyElementwise part of a with b, and Y is the norm of what remains of
                // a.
                List<BravodexPoint> points2D = BravodexProjection2D.AlignToBestFit(r.Points);
                double[] a = points2D.Last().XYZ;
                double[] b = points2D[1].XYZ;

                var a_projected = RotationMath.MultiplyElementwise(a, b);
                var orth_vec = RotationMath.SubtractVectors(a, a_projected);

                X = RotationMath.Norm(a_projected);
                Y = RotationMath.Norm(orth_vec);
            }
            Area = X * Y;
        }
    }

    /// <summary>
    /// Box volume from three edges picked by Tag: X from the last point sharing the first point's
    /// Tag, Y from the last point with the next Tag, and Z from the final point.
    /// </summary>
    public class BravodexVolumeResult : BravodexSpecificResult
    {
        public Double X;
        public Double Y;
        public Double Z;
        public Double Volume;

        public BravodexVolumeResult() : base()
        {
            X = 0;
            Y = 0;
            Z = 0;
            Volume = 0;
        }

        internal BravodexVolumeResult(BravodexResult r) : base()
        {
            X = 0;
            Y = 0;
            Z = 0;
            // Each edge needs one more point than the previous: two points give X only, three add
            // Y, and four or more add Z; any missing edge leaves Volume at 0.
            if (r.Points.Count > 1)
            {
                BravodexPoint p0 = r.Points.FindLast(x => x.Tag == r.Points[0].Tag);
                if (p0 != null)
                {
                    double[] a = p0.XYZ;
                    X = RotationMath.Norm(a);
                    if (r.Points.Count > 2)
                    {
                        // The second edge is looked up by a Tag one greater than p0's; without
                        // such a point Y and Z stay 0.
                        BravodexPoint p1 = r.Points.FindLast(x => x.Tag == p0.Tag + 1);
                        if (p1 != null)
                        {
                            double[] b = p1.XYZ;
                            double[] a_projected = RotationMath.MultiplyElementwise(b, a);
                            double[] b_ortho = RotationMath.SubtractVectors(b, a_projected);
                            Y = RotationMath.Norm(b_ortho);

                            if (r.Points.Count > 3)
                            {
                                double[] last = r.Points.Last().XYZ;
                                // Z uses the final point combined through MultiplyElementwise with
                                // Cross of the first edge and the orthogonal part of the second.
                                double[] cross = RotationMath.Cross(a, b_ortho);
                                double[] c_projected = RotationMath.MultiplyElementwise(last, cross);
                                Z = RotationMath.Norm(c_projected);
                            }
                        }
                    }
                }
            }
            Volume = X * Y * Z;
        }
    }
}
