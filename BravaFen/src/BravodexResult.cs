/*
 * Holds one measurement session and rebuilds every derived value from its internal points.
 * CalculatePoints reads InternalPoints and fills Points and IgnorePoints, with an optional
 * auto-ignore pass for vertices where the path doubles back. It then sums the distances, derives
 * the closure error, projects the points, runs the attached tools in tool-code order, adds closure
 * tips and warnings, and recomputes Lengths. Adding or removing tools, changing ignore flags and
 * changing the projection mode all change this shared state and then call CalculatePoints again.
 * The orientation methods look two points up by ID and rotate them, with the device module boxes,
 * into a plan, side, gradient or angle view.
 */
using BravaFen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// The result of the measurement coming from <see cref="Bravodex"/>
    /// </summary>
    public class BravodexResult
    {
        /// <summary>
        /// Time of the recording
        /// </summary>
        public DateTime UtcTime;

        /// <summary>
        /// The measurement mode of the session
        /// </summary>
        public BravodexModes Mode;

        /// <summary>
        /// Total recording time in seconds
        /// </summary>
        public double TotalTime;

        /// <summary>
        /// Flag value. If true, there's been a Gimbal Lock during the measurement session
        /// </summary>
        public bool FlagGimbalFix;

        /// <summary>
        /// Flag value. If true, the measurement has been recorded in flight. 
        /// </summary>
        public bool FlagFlightPoints
        {
            get => flagFlightPoints;
            // Only code in this assembly can set it. When true, ToggleIgnoreFlag and
            // SetPointIgnored return without any change, the square-up tip is skipped, and both
            // length methods record one length per OverridePoint instead of one per segment.
            internal set => flagFlightPoints = value;
        }
        /// <summary>
        /// The list of the <see cref="BravodexWarning"/> for this measurement session
        /// </summary>
        public List<BravodexWarning> Warnings;

        /// <summary>
        /// List of measured points
        /// </summary>
        public List<BravodexPoint> Points;

        /// <summary>
        /// List of removed points
        /// </summary>
        public List<BravodexPoint> IgnorePoints;

        /// <summary>
        /// List of all measured points, both the removed ones and the measured ones projected onto the "ground"
        /// </summary>
        public List<BravodexPoint> Points2D;

        /// <summary>
        /// List of all removed points, both the removed ones and the measured ones projected onto the "ground"
        /// </summary>
        public List<BravodexPoint> IgnorePoints2D;

        /// <summary>
        /// List of the distances of each of the vertex of trajectory
        /// </summary>
        public List<double> Lengths;

        /// <summary>
        /// The length of the last span that will link end (<see cref="Points"/> exlcuded) to start
        /// </summary>
        public double LastLegLength;

        /// <summary>
        /// The distance of the trajectory
        /// </summary>
        public double DistanceToDate;

        /// <summary>
        /// The distance of the trajectory with the last leg (the one that joins <see cref="Points"/> start to end)
        /// </summary>
        public double DistanceClosed;

        /// <summary>
        /// The "error" measure percentage that quantifies the closure error. It's defined as the ratio betweend the distance between <see cref="Points"/> start and <see cref="Points"/> end, and the distance of the trajectory, expressed in percentage
        /// </summary>
        public double ErrorPercentage;

        /// <summary>
        /// Sum of the step distances between consecutive internal points in the XYZ_LF frame,
        /// ignored points included. It is the denominator of ErrorPercentage and is reset to zero
        /// and rebuilt on every CalculatePoints call.
        /// </summary>
        public double DistanceForErrorPercentage;

        /// <summary>
        /// Flag value. If true, BravodexLib will autoignore the points that are most probably outliers, due to the device orientation being a local minimum.
        /// </summary>
        public bool FlagAutoIgnore = false;
        private bool flagFlightPoints;
        /// <summary>
        /// IDs of the internal points that the auto-ignore pass has ignored. A point listed here is
        /// never tested again, so if the user un-ignores it, it stays un-ignored. ResetAutoIgnore
        /// and ResetToolsAndIgnore empty the list.
        /// </summary>
        private List<int> autoIgnoredPoint_IDs = new List<int>();

        /// <summary>
        /// Flag value. If true, there's been at least one autoignore
        /// </summary>
        public bool FlagAutoIgnoredPoints;
        /// <summary>
        /// Passed, together with the last kept point's quaternion, to the angular helpers that
        /// decide whether the two angle views get a PIPoint. This class never assigns it.
        /// </summary>
        internal double[] ReferenceQuat;
        /// <summary>
        /// The source for every calculation. CalculatePoints reads it and writes only the
        /// auto-ignore flag. The orientation methods find points in it by ID, so both points given
        /// to them must have a matching ID here.
        /// </summary>
        internal List<BravodexInternalPoint> InternalPoints = new List<BravodexInternalPoint>();
        /// <summary>
        /// Supplies ImuBFCorrectQ, which the orientation methods use both to build the vertical
        /// axis and to pose the module boxes.
        /// </summary>
        internal DeviceModel Device;
        /// <summary>
        /// AddTool keeps this list in ascending GetToolCode order, and CalculatePoints runs the
        /// tools in that order. The list is also the lock object for tool access, so every lock on
        /// it in this class guards the same state.
        /// </summary>
        internal List<BravodexTool> Tools = new List<BravodexTool>();
        /// <summary>
        /// Backing value for ProjectionMode. Assigning it directly skips the recalculation that the
        /// property setter performs.
        /// </summary>
        internal BravodexProjection2D.ProjectionModeEnum ProjectionModeSetting;
        /// <summary>
        /// The projection mode used for measurements in the 2d space
        /// </summary>
        public BravodexProjection2D.ProjectionModeEnum ProjectionMode
        {
            get => this.ProjectionModeSetting;
            set
            {
                // Only a real change triggers CalculatePoints, so assigning the current mode again
                // does no work.
                if (this.ProjectionModeSetting != value)
                {
                    this.ProjectionModeSetting = value;
                    CalculatePoints();
                }
            }
        }

        /// <summary>
        /// Closure error, in percent, below which a SmallErrorTip is added when no merge tool is
        /// attached. Static, so every result shares it.
        /// </summary>
        public static double ThresholdErrorPercentageSmall = 2;
        
        /// <summary>
        /// Closure error, in percent, above which a LargeError warning is added when a merge tool
        /// is attached. Static and shared like the value above.
        /// </summary>
        public static double ThresholdErrorPercentageLarge = 2;
        
        /// <summary>
        /// Percentage of points passed to BravodexSquareUpTool.HasTooManyBadPoints when
        /// CalculatePoints decides whether to add a SquareUpTip.
        /// </summary>
        public static double ThresholdSquareUpNumPointsPercentage = 25;

        /// <summary>
        /// Strength value passed to the same HasTooManyBadPoints check as its first threshold.
        /// </summary>
        public static double SquareUpRecommendationStrength = 10;
        internal List<double[]> VectorCache = new List<double[]>();
        internal bool HasPendingUpdate = false;
        internal double AuxValueOne;
        internal double AuxValueTwo;
        /// <summary>
        /// Static, so a change through SSAT affects every result. CreateSpecificResult hands this
        /// value and _SpineOffset (via SSAT and SSHT) to each new BravodexAngularResult.
        /// </summary>
        private static double _SpineLength = 2;

        private static double _SpineOffset = 0.01;

        /// <summary>
        /// Reads and writes _SpineLength. The value is only used when an Angular specific result is
        /// created.
        /// </summary>
        public static double SSAT { get => BravodexResult._SpineLength; set => BravodexResult._SpineLength = value; }

        /// <summary>
        /// Reads and writes _SpineOffset. It is the second value handed to BravodexAngularResult,
        /// after SSAT.
        /// </summary>
        public static double SSHT { get => BravodexResult._SpineOffset; set => BravodexResult._SpineOffset = value; }

        /// <summary>
        /// Internal, so results are created inside the library, for example by Import. Every list
        /// starts empty and every flag starts false.
        /// </summary>
        internal BravodexResult()
        {
            Warnings = new List<BravodexWarning>();
            Points = new List<BravodexPoint>();
            IgnorePoints = new List<BravodexPoint>();
            Points2D = new List<BravodexPoint>();
            IgnorePoints2D = new List<BravodexPoint>();
            Lengths = new List<double>();
            FlagAutoIgnore = false;
            autoIgnoredPoint_IDs = new List<int>();
            VectorCache = new List<double[]>();
            HasPendingUpdate = false;
            FlagFlightPoints = false;
        }

        /// <summary>
        /// Returns the number of steps between <see cref="Points"/> start and <see cref="Points"/> last.
        /// </summary>
        public int GetNumberOfSteps()
        {
            // Counts all internal points, ignored ones included. For example, 5 points give 4
            // steps and an empty session gives -1.
            return this.InternalPoints.Count() - 1;
        }

        /// <summary>
        /// Calculates <see cref="DistanceToDate"/>, <see cref="Lengths"/>, <see cref="ErrorPercentage"/> amongst other values.
        /// </summary>
        public void CalculatePoints()
        {
            // Warnings, Points and IgnorePoints are rebuilt from scratch on every call. Any
            // warning added elsewhere, such as the start/finish tip, is gone after this runs until
            // it is added again.
            Warnings.Clear();

            Points.Clear();

            IgnorePoints.Clear();

            DistanceForErrorPercentage = 0;
            DistanceToDate = 0;
            TotalTime = 0;
            // Starts at the origin, so the first kept point adds its distance from the origin to
            // the running DistanceToDate. That running total is replaced by Lengths.Sum() near the
            // end. After the loop, prevXYZ holds the last kept point and is used for the closure
            // error.
            double[] prevXYZ = new double[3];

            for (int i = 0; i < this.InternalPoints.Count; i++)
            {
                BravodexInternalPoint point = this.InternalPoints[i];
                // Movement time is added for every internal point, including ignored and duplicate
                // ones.
                this.TotalTime += point.MovementTime;

                // flag potential bad aim angles
                Warnings.AddRange(point.Warnings);

                // check for troughness. apply an ignorePoint to turning vertex
                // do not elimiate start and end points
                // only do it if it isn't already ignored, and if the option is enabled
                // don't do if we've done it before
                if (!point.IsIgnored && this.FlagAutoIgnore && i > 0 && i < this.InternalPoints.Count - 1 && !autoIgnoredPoint_IDs.Contains(point.ID))
                {
                    // Measures the turn at vertex i. A value within 5 degrees of plus or minus 180
                    // means the path doubles back: 178 or -177 qualifies, while exactly 175 or
                    // -175 does not.
                    double angle = BravodexExtensions.ComputeTurnAngle(InternalPoints, i, true);

                    // angle bigger than 175 degrees and smaller than 185 (or the negative of it)
                    if (((angle > 175 && angle <= 180) || (angle >= -180 && angle < -175)))
                    {
                        // add to the flag list so we don't do this twice
                        autoIgnoredPoint_IDs.Add(point.ID);
                        // The flag is set on the internal point itself, so the branch below files
                        // this point under IgnorePoints in the same pass. The flag survives later
                        // recalculations.
                        point.IsIgnored = true;
                    }
                }

                BravodexPoint mp = new BravodexPoint(point);

                // using tolerance of 1mm on point to point here.
                // remove points that are the same as the previous
                if (!point.IsIgnored)
                {
                    // this operation is the most important as it defines distance measured
                    double distance = RotationMath.Norm(RotationMath.SubtractVectors(mp.XYZ, prevXYZ));
                    // A point closer than 1 mm to the last kept point is dropped and goes into
                    // neither list. The exceptions are the first kept point and Trajectory3D mode,
                    // where every non-ignored point is kept. For example, in Polygon mode two
                    // points 0.0005 m apart leave a single entry.
                    if (distance >= 0.001 || Points.Count == 0 || this.Mode == BravodexModes.Trajectory3D)
                    {
                        Points.Add(mp);
                        DistanceToDate += distance;
                        // prevXYZ advances only on kept points, so the next distance is measured
                        // from the last kept point, not from a dropped or ignored one.
                        prevXYZ = mp.XYZ;
                    }
                }
                else
                {
                    // Ignored points skip the 1 mm duplicate test and add nothing to
                    // DistanceToDate.
                    IgnorePoints.Add(mp);
                }


                if (i > 0)
                {
                    // Uses the XYZ_LF of every internal point, ignored and duplicate ones
                    // included. This sum can therefore exceed the distance covered by Points
                    // alone.
                    DistanceForErrorPercentage += RotationMath.Norm(RotationMath.SubtractVectors(this.InternalPoints[i].XYZ_LF, this.InternalPoints[i - 1].XYZ_LF));
                }
            }

            // Reflects every auto-ignore recorded since the last reset, not only the ones made in
            // this pass.
            FlagAutoIgnoredPoints = autoIgnoredPoint_IDs.Count > 0;


            // Always true outside Levels and Trajectory3D. When true, every ExcessBodyYaw warning
            // is removed, and a point with no remaining warning loses its HasWarnings mark.
            if (this.IsHeadingSpreadAcceptable())
            {
                // remove small warning chips if user is swinging
                List<BravodexWarning> ws = Warnings.FindAll(m => m.WarningType == BravodexWarning.BravodexWarningType.ExcessBodyYaw);
                // Iterates the separate list ws, because removing items from Warnings while
                // enumerating Warnings itself would throw.
                foreach (BravodexWarning w in ws)
                {
                    // this item has been saved from deletion by saving to ws, so now we can remove from main list
                    Warnings.Remove(w);

                    // if no more warnings relate to this point, remove warning colour
                    if (Warnings.Count(m => m.PointID == w.PointID) == 0)
                    {
                        // In flight sessions every kept point with the ID is cleared. Otherwise
                        // only the first match in Points is cleared, and if there is none, the
                        // first match in IgnorePoints.
                        if (this.FlagFlightPoints)
                        {
                            foreach (BravodexPoint p in this.Points.FindAll(m => m.ID == w.PointID))
                            {
                                p.HasWarnings = false;
                            }
                        }
                        else
                        {
                            BravodexPoint p1 = this.Points.Find(m => m.ID == w.PointID);
                            if (p1 != null)
                            {
                                p1.HasWarnings = false;
                            }
                            else
                            {
                                BravodexPoint p2 = this.IgnorePoints.Find(m => m.ID == w.PointID);
                                if (p2 != null)
                                {
                                    p2.HasWarnings = false;
                                }
                            }
                        }


                    }
                }
            }

            if (Points.Count > 0)
            {
                // Closure error is the straight gap from the last kept point to the first, divided
                // by DistanceForErrorPercentage. For example, a gap of 0.1 m over 10 m of steps
                // gives 100 × 0.1 / 10 = 1 percent. With no kept points, the previous
                // ErrorPercentage is left unchanged.
                double distance = RotationMath.Norm(RotationMath.SubtractVectors(prevXYZ, Points[0].XYZ));

                ErrorPercentage = 100 * distance / DistanceForErrorPercentage;
            }

            // Projection to 2D runs before the tools, so they see the projected coordinates
            // already written into Points. In Free3D the flat ground copies are made only after
            // the tools have run.
            if (this.ProjectionModeSetting != BravodexProjection2D.ProjectionModeEnum.Free3D)
            {
                this.ProjectPointsTo2D();
            }

            bool hasMerge = false;
            bool hasSquareUp = false;
            bool hasWallExtrapolation = false;

            // The lock is held for selecting and running every tool, so AddTool or a removal on
            // another thread waits until all tools have calculated. HasToolOfType takes the same
            // lock again, which a Monitor allows on the same thread.
            lock (Tools)
            {

                hasMerge = HasToolOfType(typeof(BravodexMergePointsTool));
                hasSquareUp = HasToolOfType(typeof(BravodexSquareUpTool));
                hasWallExtrapolation = HasToolOfType(typeof(BravodexWallExtrapolationTool));

                List<BravodexTool> toolRuns;

                // When both a merge tool and a square-up tool are attached and no wall
                // extrapolation tool is, the two are replaced for this run by one BravodexSJSTool
                // built from them. Every other tool keeps its order. The stored Tools list itself
                // is not changed.
                if (hasMerge && hasSquareUp && !hasWallExtrapolation)
                {
                    toolRuns = new List<BravodexTool>();
                    BravodexMergePointsTool m = null;
                    BravodexSquareUpTool s = null;

                    foreach (BravodexTool t in this.Tools)
                    {
                        if (t is BravodexMergePointsTool)
                        {
                            m = t as BravodexMergePointsTool;
                        }
                        else if (t is BravodexSquareUpTool)
                        {
                            s = t as BravodexSquareUpTool;
                        }
                        else
                        {
                            toolRuns.Add(t);
                        }
                    }

                    BravodexSJSTool sjs = new BravodexSJSTool(m, s);
                    // Inserts before the first tool with a higher code, which keeps ascending
                    // order; -1 means no code is higher, so the tool goes last. For example, codes
                    // 1 and 5 with an SJS code of 3 give 1, 3, 5.
                    var squareUpIndex = toolRuns.FindIndex(item => item.GetToolCode() > sjs.GetToolCode());
                    if (squareUpIndex == -1)
                    {
                        toolRuns.Add(sjs);
                    }
                    else
                    {
                        toolRuns.Insert(squareUpIndex, sjs);
                    }
                }
                else
                {
                    // In every other case the stored list itself is run, in its stored order.
                    toolRuns = this.Tools;
                }

                foreach (BravodexTool t in toolRuns)
                {
                    // Each tool receives this whole result, after the points, distances, closure
                    // error and projection above have been set.
                    t.Calculate(this);
                }
            }


            // Closure tips and warnings apply only to Polygon, Points3D and Trajectory3D. They
            // take the last internal point's timestamp and index, so they attach to the end of the
            // session.
            if (this.Mode == BravodexModes.Polygon || this.Mode == BravodexModes.Points3D || this.Mode == BravodexModes.Trajectory3D)
            {
                double overallClosureTime = InternalPoints.Last().Timestamp;
                int overallClosureStep = InternalPoints.Count - 1;

                // Without a merge tool, a small closure error earns a tip at LevelDetail 0. With a
                // merge tool, an error above the large threshold earns a warning at LevelDetail 4
                // instead.
                if (!hasMerge && ErrorPercentage < ThresholdErrorPercentageSmall)
                {
                    BravodexWarning warn = new BravodexWarning();
                    warn.WarningType = BravodexWarning.BravodexWarningType.SmallErrorTip;
                    warn.LevelDetail = 0;
                    warn.Level = BravodexWarning.WarningLevel.Tip;
                    warn.Timestamp = overallClosureTime;
                    warn.Step = overallClosureStep;
                    Warnings.Add(warn);
                }

                if (hasMerge && ErrorPercentage > ThresholdErrorPercentageLarge)
                {
                    BravodexWarning warn = new BravodexWarning();
                    warn.WarningType = BravodexWarning.BravodexWarningType.LargeError;
                    warn.LevelDetail = 4;
                    warn.Level = BravodexWarning.WarningLevel.Warning;
                    warn.Timestamp = overallClosureTime;
                    warn.Step = overallClosureStep;
                    Warnings.Add(warn);
                }

                // Skipped for flight sessions and whenever a square-up tool is attached, including
                // when it runs inside the combined SJS tool.
                if (!hasSquareUp && !FlagFlightPoints && BravodexSquareUpTool.HasTooManyBadPoints(this, BravodexResult.SquareUpRecommendationStrength, BravodexResult.ThresholdSquareUpNumPointsPercentage))
                {
                    BravodexWarning warn = new BravodexWarning();
                    warn.WarningType = BravodexWarning.BravodexWarningType.SquareUpTip;
                    warn.LevelDetail = 0;
                    warn.Level = BravodexWarning.WarningLevel.Tip;
                    warn.Timestamp = overallClosureTime;
                    warn.Step = overallClosureStep;
                    Warnings.Add(warn);
                }
            }

            // Free3D keeps full 3D segment lengths and builds flat copies for Points2D. Every
            // other mode measures only X and Y of the points already projected above.
            if (this.ProjectionModeSetting == BravodexProjection2D.ProjectionModeEnum.Free3D)
            {
                this.ProjectPointsToGround();
                this.CalculateLengths3D();
            }
            else
            {
                this.CalculateLengths2D();
            }

            // The final distance is the sum of Lengths, replacing the loop's running total. For
            // example, lengths 3 and 4 with a last leg of 5 give a DistanceToDate of 7 and a
            // DistanceClosed of 12.
            this.DistanceToDate = Lengths.Sum();
            this.DistanceClosed = this.DistanceToDate + this.LastLegLength;

            // Applied after every warning is in place, so it covers warnings from the points, the
            // tools and the closure checks alike.
            BravodexExtensionFunctions.SetLevelsFromDetail(this.Warnings);

        }

        /// <summary>
        /// Tells whether the yaw spread of Default-type points is small enough. Only Levels and
        /// Trajectory3D are checked; other modes, and sessions with no Default points, return true.
        /// </summary>
        internal bool IsHeadingSpreadAcceptable()
        {
            switch (this.Mode)
            {
                case BravodexModes.Levels:
                case BravodexModes.Trajectory3D:
                    break;
                default:
                    return true;
            }

            List<BravodexPoint> WallPointsOnly = Points.FindAll(m => m.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);

            if (WallPointsOnly.Count == 0)
            {
                return true;
            }

            // The Z axis is turned by each point's quaternion to get that point's normal. The
            // first Default point's normal is the reference for yaw.
            double[] v = new double[] { 0, 0, 1 };
            BravodexPoint mp = WallPointsOnly.First();
            double[] originalUp = RotationMath.Normalize(RotationMath.RotateVector(v, mp.Quat, false));

            double min = double.MaxValue;
            double max = double.MinValue;

            int count = 0;
            double degreeDiff;

            foreach (BravodexPoint m in WallPointsOnly)
            {
                // normal to this point
                double[] currentNormal = RotationMath.Normalize(RotationMath.RotateVector(v, m.Quat, false));
                double yaw = RotationMath.YawDifference(currentNormal, originalUp) * 180 / Math.PI;
                // currentAngle is the normal's tilt from vertical in degrees. Only points tilted
                // strictly between 70 and 110 degrees, meaning near-horizontal normals, take part
                // in the yaw range.
                double currentAngle = Math.Acos(RotationMath.DotProduct(currentNormal, v)) * 180 / Math.PI;
                if (currentAngle > 70 && currentAngle < 110)
                {
                    max = Math.Max(max, yaw);
                    min = Math.Min(min, yaw);
                    count++;
                }
            }

            degreeDiff = 0;
            if (count > 0)
            {
                degreeDiff = max - min;
            }

            // The spread decides the answer only when at least 60 percent of the Default points
            // took part. For example, with 10 points, 7 counted and yaws from -100 to 150, the
            // spread is 250, so the result is false. With only 5 counted, the result is true
            // whatever the spread.
            if (count >= WallPointsOnly.Count * 0.6)
            {
                return degreeDiff < 240;
            }
            return true;
        }

        /// <summary>
        /// Checks if the <see cref="Points"/> are closed (by checking <see cref="ErrorPercentage"/>) and conditionally add a <see cref="BravodexWarning"/> notifying the user that "Start" and "Finish" point are the same.
        /// </summary>
        /// <param name="showArea">If false, the warning is never shown</param>
        public void AddTipToStartFinishAtSamePointIfNeeded(bool showArea)
        {
            // Any earlier copy of the tip is removed first, so repeated calls never stack tips.
            // With showArea false, the method only removes.
            Warnings.RemoveAll(m => m.WarningType == BravodexWarning.BravodexWarningType.StartFinishSamePointAutoJoin);
            // The tip needs a closure error above 10 percent and more than two internal points; 3
            // points at 12 percent qualify. CalculatePoints clears the tip, so call this method
            // after any recalculation.
            if (showArea && ErrorPercentage > 10)
            {
                if (InternalPoints.Count > 2)
                {
                    Warnings.Add(new BravodexWarning() { Level = BravodexWarning.WarningLevel.Tip, LevelDetail = 0, WarningType = BravodexWarning.BravodexWarningType.StartFinishSamePointAutoJoin, Timestamp = InternalPoints.Last().Timestamp, Step = InternalPoints.Count - 1 });
                }
            }
        }

        /// <summary>
        /// It returns the corrispondent <see cref="BravodexSpecificResult"/> to the requested <see cref="BravodexSpecificResultTypesEnum"/>
        /// </summary>
        /// <param name="resultType">Type requested by the caller</param>
        /// <returns>An instance of the corrispondent <see cref="BravodexSpecificResult"/></returns>
        public BravodexSpecificResult GetBravodexSpecificResult(BravodexSpecificResultTypesEnum resultType)
        {
            return this.CreateSpecificResult(resultType);
        }

        /// <summary>
        /// Maps each type to a result class built from this session; Angular also receives the
        /// static SSAT and SSHT values. An unmatched type yields a plain BravodexSpecificResult, so
        /// the method never returns null.
        /// </summary>
        internal BravodexSpecificResult CreateSpecificResult(BravodexSpecificResultTypesEnum resultType)
        {
            BravodexSpecificResult specificResult = null;

            switch (resultType)
            {
                case BravodexSpecificResultTypesEnum.PolygonArea:
                    specificResult = new BravodexPolygonAreaResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Circle:
                    specificResult = new BravodexCircleResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Angular:
                    specificResult = new BravodexAngularResult(this, BravodexResult.SSAT, BravodexResult.SSHT);
                    break;
                case BravodexSpecificResultTypesEnum.PitchRoll:
                    specificResult = new BravodexPitchRollResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.P2P:
                    specificResult = new BravodexP2PResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.E2E:
                    specificResult = new BravodexE2EResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Perpendicular:
                    specificResult = new BravodexPerpendicularResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Space:
                    specificResult = new BravodexSpaceCheckResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Height:
                    specificResult = new BravodexHeightDiffResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Piperun:
                    specificResult = new BravodexPiperunResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Gradient:
                    specificResult = new BravodexGradientResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Levels:
                    specificResult = new BravodexLevelsResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.RectangleArea:
                    specificResult = new BravodexRectangleAreaResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.RectangleAreaAuto:
                    specificResult = new BravodexRectangleAreaAutoResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Volume:
                    specificResult = new BravodexVolumeResult(this);
                    break;
                case BravodexSpecificResultTypesEnum.Calibration:
                    specificResult = new BravodexCalibrationResult(this);
                    break;
                default:
                    specificResult = new BravodexSpecificResult();
                    break;
            }

            return specificResult;

        }

        /// <summary>
        /// Removes a <see cref="BravodexTool"/> -if present- and calls <see cref="CalculatePoints"/> again.
        /// </summary>
        /// <param name="tool">The tool to remove</param>
        public void RemoveTool(BravodexTool tool)
        {
            // ResetIgnoredFlags runs only when the tool was actually in the list. CalculatePoints
            // runs afterwards in every case, outside the lock.
            lock (Tools)
            {
                if (Tools.Remove(tool))
                {
                    tool.ResetIgnoredFlags(this);
                }
            }
            this.CalculatePoints();
        }

        /// <summary>
        /// Removes all ignored points(at least the ones generated by the lib)
        /// </summary>
        public void ResetAutoIgnore()
        {
            // Clears the ignore flag only on points this class auto-ignored, found by ID; IDs no
            // longer present are skipped. No recalculation follows, so Points stays stale until
            // CalculatePoints runs. FlagAutoIgnore is left on, so that recalculation may ignore
            // the same points again.
            foreach (int i in autoIgnoredPoint_IDs)
            {
                BravodexInternalPoint point = this.InternalPoints.Find(m => m.ID == i);
                if (point != null)
                {
                    point.IsIgnored = false;
                }

            }
            autoIgnoredPoint_IDs.Clear();
        }

        /// <summary>
        /// Resets to default all modifications made by other Lib functions like removal of some <see cref="Points"/> and all <see cref="BravodexTool"/> aplied
        /// </summary>
        public void ResetToolsAndIgnore()
        {
            // Auto-ignore is turned off first so the recalculation at the end does not re-ignore
            // points. Every internal point is un-ignored, user-ignored ones included, and each
            // tool reverts its own changes before the list is emptied.
            this.FlagAutoIgnore = false;
            foreach (BravodexInternalPoint mp in this.InternalPoints)
            {
                mp.IsIgnored = false;
            }
            foreach (BravodexTool tool in this.Tools)
            {
                tool.ResetIgnoredFlags(this);
            }
            Tools.Clear();
            autoIgnoredPoint_IDs.Clear();
            this.CalculatePoints();
        }

        /// <summary>
        /// <inheritdoc cref="RemoveTool(BravodexTool)"/>
        /// </summary>
        /// <param name="t">Type of the tool to remove</param>
        public void RemoveToolsOfType(Type t)
        {
            lock (Tools)
            {
                // FindAll returns a new list, so removing from Tools inside this loop is allowed.
                // Matching is by exact runtime type, so instances of subclasses of t stay in the
                // list.
                foreach (BravodexTool tool in Tools.FindAll(m => m.GetType() == t))
                {
                    tool.ResetIgnoredFlags(this);
                    this.Tools.Remove(tool);
                }
            }
            this.CalculatePoints();
        }

        /// <summary>
        /// <inheritdoc cref="RemoveTool(BravodexTool)"/>
        /// </summary>
        /// <param name="toolID">ID of the tool to remove</param>
        public void RemoveToolWithID(int toolID)
        {
            lock (Tools)
            {
                // Every tool carrying the ID is reset and removed; if none matches, only the
                // recalculation happens.
                foreach (BravodexTool tool in Tools.FindAll(m => m.InstanceId == toolID))
                {
                    tool.ResetIgnoredFlags(this);
                    this.Tools.Remove(tool);
                }
            }
            this.CalculatePoints();
        }

        /// <summary>
        /// Check for the existence of a certain <see cref="BravodexTool"/> in the <see cref="Tools"/> list
        /// </summary>
        /// <param name="toolType"></param>
        public bool HasToolOfType(Type toolType)
        {
            bool ret = false;
            lock (Tools)
            {
                // Exact runtime-type match: a subclass instance does not count as the type asked
                // for.
                if (Tools.Find(m => m.GetType() == toolType) != null)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds a new <see cref="BravodexTool"/> to the <see cref="Tools"/> list
        /// </summary>
        /// <param name="tool"></param>
        public void AddTool(BravodexTool tool)
        {
            lock (Tools)
            {
                // A tool whose ModifiesIgnoredPoints is true is refused if one of the same exact
                // type is already attached; the method then returns without recalculating.
                // Otherwise the tool goes before the first tool with a higher code, so equal codes
                // keep their adding order: adding code 2 to 1, 2, 4 gives 1, 2, new 2, 4.
                if (Tools.Count > 0)
                {
                    if (tool.ModifiesIgnoredPoints() && Tools.Count(m => m.GetType() == tool.GetType()) > 0)
                    {
                        // cannot add this tool
                        return;
                    }
                    else
                    {
                        int index = Tools.FindIndex(item => item.GetToolCode() > tool.GetToolCode());
                        if (index == -1)
                        {
                            Tools.Add(tool);
                        }
                        else
                        {
                            Tools.Insert(index, tool);
                        }
                    }
                }
                else
                {
                    Tools.Add(tool);
                }
            }
            this.CalculatePoints();
        }

        /// <summary>
        /// Updates the current square up angle.
        /// This is a convenient method for the annotation UI to update the square up's angle.
        /// It calls CalculatePoints to update any other dependencies
        /// </summary>
        /// <param name="angleDegrees"></param>
        public void UpdateSquareUpToAngle(double angleDegrees)
        {
            // Each square-up tool, subclasses included since "as" is used, whose Range differs
            // gets the new angle and triggers its own CalculatePoints. If none differ, nothing is
            // recalculated.
            foreach (BravodexTool tool in Tools)
            {
                BravodexSquareUpTool s = tool as BravodexSquareUpTool;
                if (s == null)
                {
                    continue;
                }
                // An exact double comparison: only an identical angle skips the update.
                if ((tool as BravodexSquareUpTool).Range == angleDegrees)
                {
                    continue;
                }
                (tool as BravodexSquareUpTool).SetRange(angleDegrees);
                this.CalculatePoints();
            }
        }

        /// <summary>
        /// check to see if the square up tool has been initialised.
        /// </summary>
        /// <returns>angle or null</returns>
        public double? GetSquareUpAngle()
        {
            // Prefers a BravodexSquareUpTool (or subclass) and falls back to a BravodexSJSTool
            // stored in Tools. Returns null when neither is attached.
            lock (Tools)
            {
                BravodexTool squareUp = Tools.Find(m => m is BravodexSquareUpTool);
                if (squareUp == null)
                {
                    squareUp = Tools.Find(m => m is BravodexSJSTool);
                    if (squareUp == null)
                    {
                        return null;
                    }
                    return (squareUp as BravodexSJSTool).Range;
                }
                else
                {
                    return (squareUp as BravodexSquareUpTool).Range;
                }
            }
        }

        /// <summary>
        /// Calculates <see cref="Lengths"/> and <see cref="LastLegLength"/> using all three coordinates
        /// </summary>
        public void CalculateLengths3D()
        {
            // A new list is assigned, so a reference to Lengths taken earlier keeps the old
            // values.
            Lengths = new List<double>();
            // In flight sessions, segments accumulate and are recorded only at each OverridePoint;
            // distance after the last OverridePoint is not recorded. For example, segments 1, 2
            // and 3 with an override at the second point give [3].
            if (this.FlagFlightPoints)
            {
                double currentLength = 0;
                for (int j = 1; j < Points.Count; j++)
                {
                    currentLength += RotationMath.Norm(RotationMath.SubtractVectors(Points[j].XYZ, Points[j - 1].XYZ));
                    if (Points[j].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.OverridePoint)
                    {
                        this.Lengths.Add(currentLength);
                        currentLength = 0;
                    }
                }
            }
            else
            {
                for (int i = 1; i < Points.Count; i++)
                {
                    Lengths.Add(RotationMath.Norm(RotationMath.SubtractVectors(Points[i].XYZ, Points[i - 1].XYZ)));
                }
            }

            // The closing gap runs from the last kept point straight to the first; it is 0 for a
            // single point and for none.
            if (Points.Count > 0)
            {
                LastLegLength = RotationMath.Norm(RotationMath.SubtractVectors(Points[Points.Count - 1].XYZ, Points[0].XYZ));
            }
            else
            {
                LastLegLength = 0;
            }
        }

        /// <summary>
        /// Calculates <see cref="Lengths"/> and <see cref="LastLegLength"/> using only the X and Y coordinates
        /// </summary>
        public void CalculateLengths2D()
        {
            // Works like CalculateLengths3D but ignores Z: a step from (0,0,0) to (3,4,5) counts
            // as 5, not about 7.07. The same two-element vector is reused for every step.
            Lengths = new List<double>();
            double[] vector = new double[2];

            if (this.FlagFlightPoints)
            {
                double currentLength = 0;

                for (int i = 1; i < Points.Count; i++)
                {
                    vector[0] = Points[i].XYZ[0] - Points[i - 1].XYZ[0];
                    vector[1] = Points[i].XYZ[1] - Points[i - 1].XYZ[1];

                    currentLength += RotationMath.Norm(vector);
                    if (Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.OverridePoint)
                    {
                        this.Lengths.Add(currentLength);
                        currentLength = 0;
                    }
                }
            }
            else
            {
                for (int i = 1; i < Points.Count; i++)
                {
                    vector[0] = Points[i].XYZ[0] - Points[i - 1].XYZ[0];
                    vector[1] = Points[i].XYZ[1] - Points[i - 1].XYZ[1];

                    Lengths.Add(RotationMath.Norm(vector));
                }
            }

            if (Points.Count > 0)
            {
                vector[0] = Points[Points.Count - 1].XYZ[0] - Points[0].XYZ[0];
                vector[1] = Points[Points.Count - 1].XYZ[1] - Points[0].XYZ[1];
                LastLegLength = RotationMath.Norm(vector);
            }
            else
            {
                LastLegLength = 0;
            }
        }

        /// <summary>
        /// Kept and ignored points are projected together so both share one frame. The results are
        /// then copied back into Points and IgnorePoints, and the projected copies are kept in
        /// Points2D and IgnorePoints2D. SideViewXZ uses the best-fit alignment; any other mode only
        /// clones.
        /// </summary>
        internal void ProjectPointsTo2D()
        {
            Points2D.Clear();
            IgnorePoints2D.Clear();

            // union both point lists, project them and rebuild the local points
            List<BravodexPoint> raw = new List<BravodexPoint>(Points.Concat(this.IgnorePoints));
            List<BravodexPoint> projected = new List<BravodexPoint>();
            switch (this.ProjectionModeSetting)
            {
                case BravodexProjection2D.ProjectionModeEnum.SideViewXZ:
                    if (raw.Count > 0)
                    {
                        projected = BravodexProjection2D.AlignToBestFit(raw);
                    }
                    break;
                default:
                    if (raw.Count > 0)
                    {
                        projected = BravodexProjection2D.ClonePoints(raw);
                    }
                    break;
            }

            // the projected list holds the points first and then the ignored points,
            // in the same order as they were concatenated
            for (int j = 0; j < projected.Count; j++)
            {
                // Indices below Points.Count belong to Points and the rest to IgnorePoints at j -
                // Points.Count. For example, with 3 kept and 2 ignored points, j = 4 goes to
                // IgnorePoints[1].
                if (j < Points.Count)
                {
                    Points2D.Add(projected[j]);
                    // the .xyz objects are unique so it's safe to edit them like this
                    for (int i = 0; i < 3; i++)
                    {
                        // Values are copied element by element instead of swapping arrays, so
                        // every holder of the same XYZ array sees the projected values.
                        Points[j].XYZ[i] = projected[j].XYZ[i];
                    }
                }
                else
                {
                    int ignoreIndex = j - Points.Count;
                    IgnorePoints2D.Add(projected[j]);
                    for (int i = 0; i < 3; i++)
                    {
                        IgnorePoints[ignoreIndex].XYZ[i] = projected[j].XYZ[i];
                    }
                }
            }
        }

        /// <summary>
        /// Builds flat copies with Z set to 0 and IsGroundPoint set, copying only X, Y, type and
        /// ID. Unlike ProjectPointsTo2D, it leaves Points and IgnorePoints untouched.
        /// </summary>
        internal void ProjectPointsToGround()
        {
            double zGround = 0;

            Points2D.Clear();
            IgnorePoints2D.Clear();
            foreach (BravodexPoint mp in Points)
            {
                BravodexPoint mp2 = new BravodexPoint();
                mp2.XYZ = new double[3];
                mp2.XYZ[0] = mp.XYZ[0];
                mp2.XYZ[1] = mp.XYZ[1];
                mp2.XYZ[2] = zGround;
                mp2.BravodexPointType = mp.BravodexPointType;
                mp2.ID = mp.ID;
                mp2.IsGroundPoint = true;
                Points2D.Add(mp2);
            }
            foreach (BravodexPoint mp in IgnorePoints)
            {
                BravodexPoint mp2 = new BravodexPoint();
                mp2.XYZ = new double[3];
                mp2.XYZ[0] = mp.XYZ[0];
                mp2.XYZ[1] = mp.XYZ[1];
                mp2.XYZ[2] = zGround;
                mp2.BravodexPointType = mp.BravodexPointType;
                mp2.ID = mp.ID;
                mp2.IsGroundPoint = true;
                IgnorePoints2D.Add(mp2);
            }
        }

        /// <summary>
        /// Toggles the ignore flag on the given <see cref="BravodexPoint"/>
        /// </summary>
        /// <param name="point">The <see cref="BravodexPoint"/> to ignore</param>
        public void ToggleIgnorePoint(BravodexPoint point)
        {
            // With a wall extrapolation tool attached, the decision follows the point's type: an
            // IgnorePoint-type point is un-ignored and any other is ignored. Without that tool,
            // the internal point's own flag is flipped.
            bool hasWallExtrapolation = this.HasToolOfType(typeof(BravodexWallExtrapolationTool));

            if (hasWallExtrapolation)
            {
                if(point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint)
                {
                    this.SetPointIgnored(point, false);
                }
                else
                {
                    this.SetPointIgnored(point, true);
                }
            }
            else
            {
                this.ToggleIgnoreFlag(point);
            }
        }

        /// <summary>
        /// Sets the state explicitly rather than flipping it; flight sessions still refuse the
        /// change.
        /// </summary>
        public void IgnorePoint(BravodexPoint point, bool ignore = true)
        {
            this.SetPointIgnored(point, ignore);
        }

        internal void ToggleIgnoreFlag(BravodexPoint point)
        {
            // Flight sessions cannot change ignore state, and the method returns before any
            // recalculation.
            if (this.FlagFlightPoints)
            {
                return;
            }

            // Looked up by ID. An unknown ID changes no flag, but CalculatePoints still runs.
            BravodexInternalPoint ip = this.InternalPoints.Find(m => m.ID == point.ID);

            if (ip != null)
            {
                ip.IsIgnored = !ip.IsIgnored;
            }
            this.CalculatePoints();
        }

        internal void SetPointIgnored(BravodexPoint point, bool ignore = true)
        {
            if (this.FlagFlightPoints)
            {
                return;
            }

            // Same lookup as ToggleIgnoreFlag, but the flag is set to the given value, so calling
            // it twice with the same value has no further effect.
            BravodexInternalPoint ip = this.InternalPoints.Find(m => m.ID == point.ID);

            if (ip != null)
            {
                ip.IsIgnored = ignore;
            }
            this.CalculatePoints();
        }

        /// <summary>
        /// Returns the centre of the given points
        /// </summary>
        /// <param name="points"></param>
        public static double[] GetGeometricCentre(List<BravodexPoint> points)
        {
            return PointGeometry.BoundingBoxCenter(points);
        }

        /// <summary>
        /// estimates the world space orientation between two points
        /// </summary>
        /// <param name="Point1"></param>
        /// <param name="Point2"></param>
        /// <param name="View"></param>
        public BravodexOrientation GetBravodexOrientation(BravodexPoint Point1, BravodexPoint Point2, BravodexOrientationView View = BravodexOrientationView.PlanView)
        {
            // SideView and GradientView share one method and differ only in whether the wall at
            // the first point may set the frame. An unlisted view falls back to plan view.
            switch (View)
            {
                case BravodexOrientationView.PlanView:
                    return this.GetBravodexOrientationViewXY(Point1, Point2);
                case BravodexOrientationView.SideView:
                    return this.GetBravodexOrientationViewZ(Point1, Point2, false);
                case BravodexOrientationView.GradientView:
                    return this.GetBravodexOrientationViewZ(Point1, Point2, true);
                case BravodexOrientationView.AngleBetweenLines:
                    return this.GetBravodexOrientationViewAngleBetweenLines(Point1, Point2);
                case BravodexOrientationView.AngleBetweenSurfaces:
                    return this.GetBravodexOrientationViewAngleBetweenSurfaces(Point1, Point2);
                default:
                    return this.GetBravodexOrientationViewXY(Point1, Point2);
            }
        }

        /// <summary>
        /// coordinate rotations are right to left
        /// Q and XYZ use the IMU coordinate system at this point. both BF and LF
        /// </summary>
        /// <param name="Point1"></param>
        /// <param name="Point2"></param>
        /// <returns></returns>
        private BravodexOrientation GetBravodexOrientationViewXY(BravodexPoint Point1, BravodexPoint Point2)
        {
            // Needs a non-empty session and both point IDs present in InternalPoints.
            BravodexInternalPoint firstPoint = this.InternalPoints.First();
            BravodexInternalPoint point1 = this.InternalPoints.Find(m => m.ID == Point1.ID);
            BravodexInternalPoint point2 = this.InternalPoints.Find(m => m.ID == Point2.ID);

            // The relative step, relative quaternion and LF distance are only stored on the
            // result; the drawing frame below is built from the copied coordinates instead.
            double[] Relative_XYZ_BF = RotationMath.SubtractVectors(point2.XYZ_BF, point1.XYZ_BF);
            double[] Relative_Quat = RotationMath.MultiplyNormalized(firstPoint.Quat, point1.Quat);
            double[] Rotated_XYZ_BF = RotationMath.RotateVector(Relative_XYZ_BF, Relative_Quat, true);
            double[] abs_XYZ_LF = RotationMath.SubtractVectors(point2.XYZ_LF, point1.XYZ_LF);

            // verticalNormal is the Z axis after the inverse of ImuBFCorrectQ. Each point's
            // quaternion, then the fixed zeroHeadingABS, turn it into that point's normal up1 or
            // up2.
            double[] verticalNormal = RotationMath.RotateVector(new double[] { 0, 0, 1 }, Device.ImuBFCorrectQ, true);
            double[] zeroHeadingABS = new double[] { 0, 0, 1, 0 };
            double[] up1 = RotationMath.RotateVector(RotationMath.RotateVector(verticalNormal, point1.Quat, false), zeroHeadingABS, false);
            double[] up2 = RotationMath.RotateVector(RotationMath.RotateVector(verticalNormal, point2.Quat, false), zeroHeadingABS, false);

            double[] Angle_BetweenVectors = RotationMath.Halfway(up1, up2);

            BravodexOrientation orientation = new BravodexOrientation();
            orientation.NormalPoint1 = up1;
            orientation.NormalPoint2 = up2;
            // For a unit normal, a Z component under 0.5 in size means a tilt of more than 60
            // degrees from vertical, which marks a wall-like surface. For example, (0.9, 0, 0.44)
            // counts and (0, 0, 0.6) does not.
            orientation.FlagVertical1 = Math.Abs(up1[2]) < 0.5;
            orientation.FlagVertical2 = Math.Abs(up2[2]) < 0.5;
            orientation.Relative_Quat = Angle_BetweenVectors;
            orientation.Relative_XYZ_BF = Rotated_XYZ_BF;
            orientation.Relative_XYZ_LF = abs_XYZ_LF;
            orientation.P2P = RotationMath.Norm(abs_XYZ_LF);
            orientation.ViewVector = new double[] { 0, 0, 1 };

            // Each module box is posed with the device correction and the point's quaternion. Box
            // corners 0, 5 and 7 later give the face normal at each point.
            orientation.ModuleAtPoint1.RotatePointsWithOffset(Device.ImuBFCorrectQ, point1.Quat);
            orientation.ModuleAtPoint2.RotatePointsWithOffset(Device.ImuBFCorrectQ, point2.Quat);

            // The caller's coordinates are copied, so the rotations below never change the points
            // passed in.
            double[] ab_xyz_bf_1 = new double[] { Point1.XYZ[0], Point1.XYZ[1], Point1.XYZ[2] };
            double[] ab_xyz_bf_2 = new double[] { Point2.XYZ[0], Point2.XYZ[1], Point2.XYZ[2] };

            // With the gimbal flag, the boxes are rebuilt and mirrored. They are then posed with a
            // vector from the point's quaternion, turned by the point's first YprDeg angle in
            // radians. The point coordinates are taken from XYZ_BF instead and pushed through the
            // same chain of rotations.
            if (this.FlagGimbalFix)
            {
                orientation.ModuleAtPoint1 = new BravodexModulePoints();
                orientation.ModuleAtPoint2 = new BravodexModulePoints();

                double v = 1 / Math.Sqrt(2);
                double[] QSQ = new double[] { 0, -v, -v, 0 };
                orientation.ModuleAtPoint1.MirrorXY();
                orientation.ModuleAtPoint2.MirrorXY();

                double[] x = new double[] { 0, 0, -1 };
                double[] nx1 = RotationMath.RotateVector(x, point1.Quat, true);
                double[] nx2 = RotationMath.RotateVector(x, point2.Quat, true);

                double[] nx1_is = RotationMath.RotateAboutAxis(nx1, Point1.YprDeg[0] * Math.PI / 180);
                double[] nx2_is = RotationMath.RotateAboutAxis(nx2, Point2.YprDeg[0] * Math.PI / 180);

                orientation.ModuleAtPoint1.RotatePointsWithOffset(Device.ImuBFCorrectQ, nx1_is);
                orientation.ModuleAtPoint2.RotatePointsWithOffset(Device.ImuBFCorrectQ, nx2_is);

                ab_xyz_bf_1 = new double[] { point1.XYZ_BF[0], point1.XYZ_BF[1], point1.XYZ_BF[2] };
                ab_xyz_bf_2 = new double[] { point2.XYZ_BF[0], point2.XYZ_BF[1], point2.XYZ_BF[2] };

                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, QSQ, false);
                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, QSQ, false);

                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, Device.ImuBFCorrectQ, true);
                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, nx1_is, false);
                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, zeroHeadingABS, false);

                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, Device.ImuBFCorrectQ, true);
                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, nx2_is, false);
                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, zeroHeadingABS, false);
            }

            // in order to set the points on the x new coordinates, we use rotations
            // so that the new X axis lines up with one of the normals
            if (orientation.FlagVertical1)
            {
                // The cross product of box edges 0 to 5 and 0 to 7 gives the face normal at point
                // 1. With Z zeroed, the Halfway rotation against +X is applied to points and boxes
                // so the wall lines up with the X axis.
                double[] Vector_CornerToPoint = RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint1.PointsXYZ[5], orientation.ModuleAtPoint1.PointsXYZ[0]));
                double[] Vector_CornerToSide = RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint1.PointsXYZ[7], orientation.ModuleAtPoint1.PointsXYZ[0]));
                double[] Normal_CornerToPointToSide = RotationMath.Normalize(RotationMath.Cross(Vector_CornerToPoint, Vector_CornerToSide));

                double[] xAxis = new double[] { 1, 0, 0 };

                Normal_CornerToPointToSide[2] = 0; // pitch rotations wont be projected onto the normal
                double[] rotationToApply = RotationMath.Halfway(Normal_CornerToPointToSide, xAxis);

                double[] rotatedPoint1 = RotationMath.RotateVector(ab_xyz_bf_1, rotationToApply, false);
                double[] rotatedPoint2 = RotationMath.RotateVector(ab_xyz_bf_2, rotationToApply, false);

                orientation.Point1 = new BravodexPoint(rotatedPoint1, Point1);
                orientation.Point2 = new BravodexPoint(rotatedPoint2, Point2);

                orientation.ModuleAtPoint1.RotatePoints(rotationToApply, false);
                orientation.ModuleAtPoint2.RotatePoints(rotationToApply, false);

                // swap, so that x goes from leftmost to rightmost
                if (orientation.Point1.XYZ[0] > orientation.Point2.XYZ[0])
                {
                    rotationToApply = new double[] { 0, 0, 0, 1 };
                    rotatedPoint1 = RotationMath.RotateVector(orientation.Point1.XYZ, rotationToApply, false);
                    rotatedPoint2 = RotationMath.RotateVector(orientation.Point2.XYZ, rotationToApply, false);

                    orientation.Point1 = new BravodexPoint(rotatedPoint1, Point1);
                    orientation.Point2 = new BravodexPoint(rotatedPoint2, Point2);

                    orientation.ModuleAtPoint1.RotatePoints(rotationToApply, false);
                    orientation.ModuleAtPoint2.RotatePoints(rotationToApply, false);
                }

                // normal of the plane beneath = cornerToPoint x cornerToSide
                double[] theCube = RotationMath.Cross(
                    RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint1.PointsXYZ[5], orientation.ModuleAtPoint1.PointsXYZ[0])),
                    RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint1.PointsXYZ[7], orientation.ModuleAtPoint1.PointsXYZ[0])));
                // Only the horizontal part of the face normal is used, re-normalised.
                theCube[2] = 0;
                theCube = RotationMath.Normalize(theCube);


                // The wall runs perpendicular to the normal (nx, ny), giving (1, -nx/ny)
                // normalised. For example, normal (0.6, 0.8) gives (1, -0.75), which becomes (0.8,
                // -0.6). When |ny| is under 0.00001 times nx, the wall is taken as running along
                // Y.
                if (Math.Abs(theCube[1]) < 0.00001 * theCube[0])
                {
                    orientation.WallVector1 = new double[] { 0, 1 };
                }
                else
                {
                    orientation.WallVector1 = RotationMath.Normalize(new double[] { 1, -theCube[0] / theCube[1] });
                }


                // PIPoint is where the line through point 1 along the wall meets the line through
                // point 2 along the face normal.
                orientation.PIPoint = new BravodexPoint(PointGeometry.IntersectLines(orientation.Point1.XYZ, orientation.WallVector1, orientation.Point2.XYZ, theCube), BravodexPoint.BravodexPointTypeEnum.Default, 0);
            }
            else
            {
                // When the first surface is not vertical, the frame is set by the line between the
                // points. Zeroing Z keeps the turn in the horizontal plane, and no PIPoint is set
                // on this path.
                double[] Vector_1 = RotationMath.SubtractVectors(ab_xyz_bf_2, ab_xyz_bf_1);
                Vector_1[2] = 0;

                double[] Vector_ref = new double[] { 1, 0, 0 };
                double[] rotation_ = RotationMath.Halfway(Vector_1, Vector_ref);

                double[] Vector1 = RotationMath.RotateVector(ab_xyz_bf_1, rotation_, false);
                double[] Vector2 = RotationMath.RotateVector(ab_xyz_bf_2, rotation_, false);

                orientation.Point1 = new BravodexPoint(Vector1, Point1);
                orientation.Point2 = new BravodexPoint(Vector2, Point2);

                orientation.ModuleAtPoint1.RotatePoints(rotation_, false);
                orientation.ModuleAtPoint2.RotatePoints(rotation_, false);

                double deltaY = Math.Abs(orientation.Point2.XYZ[1] - orientation.Point1.XYZ[1]);
                double deltaX = Math.Abs(orientation.Point2.XYZ[0] - orientation.Point1.XYZ[0]);
                // If the line still runs more along Y than along X, the quarter turn is used, with
                // its sense chosen by the sign of the Y step. Otherwise, if point 2 lies left of
                // point 1, the half turn swaps them.
                if (deltaY > deltaX)
                {
                    // turn a quarter so the line between the points lies along x
                    double s = 1 / Math.Sqrt(2);
                    rotation_ = new double[] { s, 0, 0, s };
                    if (orientation.Point2.XYZ[1] - orientation.Point1.XYZ[1] > 0)
                    {
                        rotation_[3] = -rotation_[3];
                    }

                    Vector1 = RotationMath.RotateVector(orientation.Point1.XYZ, rotation_, false);
                    Vector2 = RotationMath.RotateVector(orientation.Point2.XYZ, rotation_, false);

                    orientation.Point1 = new BravodexPoint(Vector1, Point1);
                    orientation.Point2 = new BravodexPoint(Vector2, Point2);

                    orientation.ModuleAtPoint1.RotatePoints(rotation_, false);
                    orientation.ModuleAtPoint2.RotatePoints(rotation_, false);
                }
                else if (orientation.Point2.XYZ[0] < orientation.Point1.XYZ[0])
                {
                    rotation_ = new double[] { 0, 0, 0, 1 };

                    Vector1 = RotationMath.RotateVector(orientation.Point1.XYZ, rotation_, false);
                    Vector2 = RotationMath.RotateVector(orientation.Point2.XYZ, rotation_, false);

                    orientation.Point1 = new BravodexPoint(Vector1, Point1);
                    orientation.Point2 = new BravodexPoint(Vector2, Point2);

                    orientation.ModuleAtPoint1.RotatePoints(rotation_, false);
                    orientation.ModuleAtPoint2.RotatePoints(rotation_, false);
                }
            }

            // Computed whenever the second surface is vertical, whichever branch set the frame,
            // using the same perpendicular rule as WallVector1.
            if (orientation.FlagVertical2)
            {
                double[] cornerTopoint = RotationMath.Cross(
                    RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint2.PointsXYZ[5], orientation.ModuleAtPoint2.PointsXYZ[0])),
                    RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint2.PointsXYZ[7], orientation.ModuleAtPoint2.PointsXYZ[0])));
                cornerTopoint[2] = 0;
                cornerTopoint = RotationMath.Normalize(cornerTopoint);


                if (Math.Abs(cornerTopoint[1]) < 0.00001 * cornerTopoint[0])
                {
                    orientation.WallVector2 = new double[] { 0, 1 };
                }
                else
                {
                    orientation.WallVector2 = RotationMath.Normalize(new double[] { 1, -cornerTopoint[0] / cornerTopoint[1] });
                }
            }

            // Height is dropped for the plan view, and the eight box corners are reduced to their
            // X and Y for drawing.
            orientation.Point1.XYZ[2] = 0;
            orientation.Point2.XYZ[2] = 0;

            for (int i = 0; i < 8; i++)
            {
                orientation.ModuleAtPoint1.Points2D.Add(new double[] { orientation.ModuleAtPoint1.PointsXYZ[i][0], orientation.ModuleAtPoint1.PointsXYZ[i][1] });
                orientation.ModuleAtPoint2.Points2D.Add(new double[] { orientation.ModuleAtPoint2.PointsXYZ[i][0], orientation.ModuleAtPoint2.PointsXYZ[i][1] });
            }

            return orientation;
        }

        /// <summary>
        /// Orientation seen from the side: the line between the points is laid along x and the height along y
        /// </summary>
        /// <param name="Point1"></param>
        /// <param name="Point2"></param>
        /// <param name="gradientMode">If true, the view is never aligned to the wall at the first point</param>
        private BravodexOrientation GetBravodexOrientationViewZ(BravodexPoint Point1, BravodexPoint Point2, bool gradientMode)
        {
            // Has the same lookup needs as the plan view: a non-empty session and both IDs
            // present.
            BravodexInternalPoint firstPoint = this.InternalPoints.First();
            BravodexInternalPoint point1 = this.InternalPoints.Find(m => m.ID == Point1.ID);
            BravodexInternalPoint point2 = this.InternalPoints.Find(m => m.ID == Point2.ID);

            double[] Relative_XYZ_BF = RotationMath.SubtractVectors(point2.XYZ_BF, point1.XYZ_BF);
            double[] Relative_Quat = RotationMath.MultiplyNormalized(firstPoint.Quat, point1.Quat);
            double[] Rotated_XYZ_BF = RotationMath.RotateVector(Relative_XYZ_BF, Relative_Quat, true);
            double[] abs_XYZ_LF = RotationMath.SubtractVectors(point2.XYZ_LF, point1.XYZ_LF);

            double[] verticalNormal = RotationMath.RotateVector(new double[] { 0, 0, 1 }, Device.ImuBFCorrectQ, true);
            double[] zeroHeadingABS = new double[] { 0, 0, 1, 0 };
            double[] up1 = RotationMath.RotateVector(RotationMath.RotateVector(verticalNormal, point1.Quat, false), zeroHeadingABS, false);
            double[] up2 = RotationMath.RotateVector(RotationMath.RotateVector(verticalNormal, point2.Quat, false), zeroHeadingABS, false);

            double[] Angle_BetweenVectors = RotationMath.Halfway(up1, up2);

            BravodexOrientation orientation = new BravodexOrientation();
            orientation.NormalPoint1 = up1;
            orientation.NormalPoint2 = up2;
            orientation.FlagVertical1 = Math.Abs(up1[2]) < 0.5;
            orientation.FlagVertical2 = Math.Abs(up2[2]) < 0.5;
            orientation.Relative_Quat = Angle_BetweenVectors;
            orientation.Relative_XYZ_BF = Rotated_XYZ_BF;
            orientation.Relative_XYZ_LF = abs_XYZ_LF;
            orientation.P2P = RotationMath.Norm(abs_XYZ_LF);

            orientation.ModuleAtPoint1.RotatePointsWithOffset(Device.ImuBFCorrectQ, point1.Quat);
            orientation.ModuleAtPoint2.RotatePointsWithOffset(Device.ImuBFCorrectQ, point2.Quat);

            double[] ab_xyz_bf_1 = new double[] { Point1.XYZ[0], Point1.XYZ[1], Point1.XYZ[2] };
            double[] ab_xyz_bf_2 = new double[] { Point2.XYZ[0], Point2.XYZ[1], Point2.XYZ[2] };

            // With the gimbal flag, the rebuilt boxes get a fixed turn before being posed by the
            // point quaternions. The XYZ_BF coordinates follow the same chain, and a final turn is
            // applied to coordinates and boxes alike.
            if (this.FlagGimbalFix)
            {
                orientation.ModuleAtPoint1 = new BravodexModulePoints();
                orientation.ModuleAtPoint2 = new BravodexModulePoints();

                double v = 1 / Math.Sqrt(2);
                double[] QSQ = new double[] { 0, v, v, 0 };
                orientation.ModuleAtPoint1.RotatePoints(QSQ, false);
                orientation.ModuleAtPoint2.RotatePoints(QSQ, false);
                orientation.ModuleAtPoint1.RotatePointsWithOffset(Device.ImuBFCorrectQ, point1.Quat);
                orientation.ModuleAtPoint2.RotatePointsWithOffset(Device.ImuBFCorrectQ, point2.Quat);

                ab_xyz_bf_1 = new double[] { point1.XYZ_BF[0], point1.XYZ_BF[1], point1.XYZ_BF[2] };
                ab_xyz_bf_2 = new double[] { point2.XYZ_BF[0], point2.XYZ_BF[1], point2.XYZ_BF[2] };

                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, QSQ, false);
                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, QSQ, false);

                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, Device.ImuBFCorrectQ, true);
                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, point1.Quat, false);
                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, zeroHeadingABS, false);

                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, Device.ImuBFCorrectQ, true);
                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, point2.Quat, false);
                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, zeroHeadingABS, false);

                QSQ = new double[] { 0, 0, 0, 1 };
                ab_xyz_bf_1 = RotationMath.RotateVector(ab_xyz_bf_1, QSQ, false);
                ab_xyz_bf_2 = RotationMath.RotateVector(ab_xyz_bf_2, QSQ, false);
                orientation.ModuleAtPoint1.RotatePoints(QSQ, false);
                orientation.ModuleAtPoint2.RotatePoints(QSQ, false);
            }

            double[] Vector1;
            double[] Vector2;

            // The wall at point 1 sets the frame only when it is vertical and gradientMode is
            // false; the gradient view always uses the line between the points.
            if (orientation.FlagVertical1 && !gradientMode)
            {
                double[] Vector_CornerToPoint = RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint1.PointsXYZ[5], orientation.ModuleAtPoint1.PointsXYZ[0]));
                double[] Vector_CornerToSide = RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint1.PointsXYZ[7], orientation.ModuleAtPoint1.PointsXYZ[0]));
                double[] Normal_CornerToPointToSide = RotationMath.Normalize(RotationMath.Cross(Vector_CornerToPoint, Vector_CornerToSide));

                double[] xAxis = new double[] { 1, 0, 0 };

                Normal_CornerToPointToSide[2] = 0; // pitch rotations wont be projected onto the normal
                double[] rotationToApply = RotationMath.Halfway(Normal_CornerToPointToSide, xAxis);

                Vector1 = RotationMath.RotateVector(ab_xyz_bf_1, rotationToApply, false);
                Vector2 = RotationMath.RotateVector(ab_xyz_bf_2, rotationToApply, false);

                orientation.Point1 = new BravodexPoint(Vector1, Point1);
                orientation.Point2 = new BravodexPoint(Vector2, Point2);

                orientation.ModuleAtPoint1.RotatePoints(rotationToApply, false);
                orientation.ModuleAtPoint2.RotatePoints(rotationToApply, false);

                if (orientation.Point1.XYZ[0] > orientation.Point2.XYZ[0])
                {
                    rotationToApply = new double[] { 0, 0, 0, 1 };
                    Vector1 = RotationMath.RotateVector(orientation.Point1.XYZ, rotationToApply, false);
                    Vector2 = RotationMath.RotateVector(orientation.Point2.XYZ, rotationToApply, false);

                    orientation.Point1 = new BravodexPoint(Vector1, Point1);
                    orientation.Point2 = new BravodexPoint(Vector2, Point2);

                    orientation.ModuleAtPoint1.RotatePoints(rotationToApply, false);
                    orientation.ModuleAtPoint2.RotatePoints(rotationToApply, false);
                }

                double[] theCube = RotationMath.Cross(
                    RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint1.PointsXYZ[5], orientation.ModuleAtPoint1.PointsXYZ[0])),
                    RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint1.PointsXYZ[7], orientation.ModuleAtPoint1.PointsXYZ[0])));
                theCube[2] = 0;
                theCube = RotationMath.Normalize(theCube);

                if (Math.Abs(theCube[1]) < 0.00001 * theCube[0])
                {
                    orientation.WallVector1 = new double[] { 0, 1 };
                }
                else
                {
                    orientation.WallVector1 = RotationMath.Normalize(new double[] { 1, -theCube[0] / theCube[1] });
                }

                // Here WallVector2 is computed only inside this vertical-first branch, unlike the
                // plan view, which computes it independently.
                if (orientation.FlagVertical2)
                {
                    double[] cornerTopoint = RotationMath.Cross(
                        RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint2.PointsXYZ[5], orientation.ModuleAtPoint2.PointsXYZ[0])),
                        RotationMath.Normalize(RotationMath.SubtractVectors(orientation.ModuleAtPoint2.PointsXYZ[7], orientation.ModuleAtPoint2.PointsXYZ[0])));
                    cornerTopoint[2] = 0;
                    cornerTopoint = RotationMath.Normalize(cornerTopoint);

                    if (Math.Abs(cornerTopoint[1]) < 0.00001 * cornerTopoint[0])
                    {
                        orientation.WallVector2 = new double[] { 0, 1 };
                    }
                    else
                    {
                        orientation.WallVector2 = RotationMath.Normalize(new double[] { 1, -cornerTopoint[0] / cornerTopoint[1] });
                    }
                }
            }
            else
            {
                // Crossing the step with Z gives a horizontal vector at right angles to the step.
                // The Halfway rotation against +Y is applied to points and boxes, and the swap
                // below puts point 1 on the left.
                double[] Vector_1 = RotationMath.Cross(RotationMath.SubtractVectors(ab_xyz_bf_2, ab_xyz_bf_1), new double[] { 0, 0, 1 });

                double[] Vector_ref = new double[] { 0, 1, 0 };
                double[] rotation_ = RotationMath.Halfway(Vector_1, Vector_ref);

                Vector1 = RotationMath.RotateVector(ab_xyz_bf_1, rotation_, false);
                Vector2 = RotationMath.RotateVector(ab_xyz_bf_2, rotation_, false);

                orientation.Point1 = new BravodexPoint(Vector1, Point1);
                orientation.Point2 = new BravodexPoint(Vector2, Point2);

                // transform the modules as well
                orientation.ModuleAtPoint1.RotatePoints(rotation_, false);
                orientation.ModuleAtPoint2.RotatePoints(rotation_, false);

                if (orientation.Point1.XYZ[0] > orientation.Point2.XYZ[0])
                {
                    double[] rotationToApply = new double[] { 0, 0, 0, 1 };

                    Vector1 = RotationMath.RotateVector(orientation.Point1.XYZ, rotationToApply, false);
                    Vector2 = RotationMath.RotateVector(orientation.Point2.XYZ, rotationToApply, false);

                    orientation.Point1 = new BravodexPoint(Vector1, Point1);
                    orientation.Point2 = new BravodexPoint(Vector2, Point2);

                    orientation.ModuleAtPoint1.RotatePoints(rotationToApply, false);
                    orientation.ModuleAtPoint2.RotatePoints(rotationToApply, false);
                }
            }

            // swap y and z so the height is shown on the second axis
            double tmp = orientation.Point1.XYZ[1];
            orientation.Point1.XYZ[1] = orientation.Point1.XYZ[2];
            orientation.Point1.XYZ[2] = tmp;

            tmp = orientation.Point2.XYZ[1];
            orientation.Point2.XYZ[1] = orientation.Point2.XYZ[2];
            orientation.Point2.XYZ[2] = tmp;


            // Box corners keep X and Z, which matches the points after their Y and Z swap.
            for (int i = 0; i < 8; i++)
            {
                orientation.ModuleAtPoint1.Points2D.Add(new double[] { orientation.ModuleAtPoint1.PointsXYZ[i][0], orientation.ModuleAtPoint1.PointsXYZ[i][2] });
                orientation.ModuleAtPoint2.Points2D.Add(new double[] { orientation.ModuleAtPoint2.PointsXYZ[i][0], orientation.ModuleAtPoint2.PointsXYZ[i][2] });
            }

            // PIPoint is the corner where the horizontal through point 1 meets the vertical
            // through point 2. For example, points (0, 0) and (4, 1) give (4, 0).
            orientation.PIPoint = new BravodexPoint(new double[] { orientation.Point2.XYZ[0], orientation.Point1.XYZ[1], 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0);
            // The side view looks along -Y, while the plan views look along +Z.
            orientation.ViewVector = new double[] { 0, -1, 0 };

            return orientation;
        }

        /// <summary>
        /// Plan view rotated so that the mean of the two normals points up
        /// </summary>
        /// <param name="Point1"></param>
        /// <param name="Point2"></param>
        /// <returns></returns>
        private BravodexOrientation GetBravodexOrientationViewAngleBetweenLines(BravodexPoint Point1, BravodexPoint Point2)
        {
            // Has the same lookup needs as the plan view: a non-empty session and both IDs
            // present.
            BravodexInternalPoint firstPoint = this.InternalPoints.First();
            BravodexInternalPoint point1 = this.InternalPoints.Find(m => m.ID == Point1.ID);
            BravodexInternalPoint point2 = this.InternalPoints.Find(m => m.ID == Point2.ID);

            double[] Relative_XYZ_BF = RotationMath.SubtractVectors(point2.XYZ_BF, point1.XYZ_BF);
            double[] Relative_Quat = RotationMath.MultiplyNormalized(firstPoint.Quat, point1.Quat);
            double[] Rotated_XYZ_BF = RotationMath.RotateVector(Relative_XYZ_BF, Relative_Quat, true);
            double[] abs_XYZ_LF = RotationMath.SubtractVectors(point2.XYZ_LF, point1.XYZ_LF);

            double[] verticalNormal = RotationMath.RotateVector(new double[] { 0, 0, 1 }, Device.ImuBFCorrectQ, true);
            double[] zeroHeadingABS = new double[] { 0, 0, 1, 0 };
            double[] up1 = RotationMath.RotateVector(RotationMath.RotateVector(verticalNormal, point1.Quat, false), zeroHeadingABS, false);
            double[] up2 = RotationMath.RotateVector(RotationMath.RotateVector(verticalNormal, point2.Quat, false), zeroHeadingABS, false);

            double[] Angle_BetweenVectors = RotationMath.Halfway(up1, up2);

            BravodexOrientation orientation = new BravodexOrientation();
            orientation.NormalPoint1 = up1;
            orientation.NormalPoint2 = up2;
            orientation.FlagVertical1 = Math.Abs(up1[2]) < 0.5;
            orientation.FlagVertical2 = Math.Abs(up2[2]) < 0.5;
            orientation.Relative_Quat = Angle_BetweenVectors;
            orientation.Relative_XYZ_BF = Rotated_XYZ_BF;
            orientation.Relative_XYZ_LF = abs_XYZ_LF;
            orientation.P2P = RotationMath.Norm(abs_XYZ_LF);

            orientation.ModuleAtPoint1.RotatePointsWithOffset(Device.ImuBFCorrectQ, point1.Quat);
            orientation.ModuleAtPoint2.RotatePointsWithOffset(Device.ImuBFCorrectQ, point2.Quat);

            double[] ab_xyz_bf_1 = new double[] { Point1.XYZ[0], Point1.XYZ[1], Point1.XYZ[2] };
            double[] ab_xyz_bf_2 = new double[] { Point2.XYZ[0], Point2.XYZ[1], Point2.XYZ[2] };

            // Sums the two normals and turns the mean onto +Z, so both surfaces are seen at the
            // same tilt. For example, normals (1,0,0) and (0,1,0) give a mean of about (0.707,
            // 0.707, 0).
            double[] meanNormal = RotationMath.Normalize(new double[] { up1[0] + up2[0], up1[1] + up2[1], up1[2] + up2[2] });
            double[] rotation_ = RotationMath.Halfway(meanNormal, new double[] { 0, 0, 1 });

            double[] Vector1 = RotationMath.RotateVector(ab_xyz_bf_1, rotation_, false);
            double[] Vector2 = RotationMath.RotateVector(ab_xyz_bf_2, rotation_, false);

            orientation.Point1 = new BravodexPoint(Vector1, Point1);
            orientation.Point2 = new BravodexPoint(Vector2, Point2);

            orientation.ModuleAtPoint1.RotatePoints(rotation_, false);
            orientation.ModuleAtPoint2.RotatePoints(rotation_, false);

            // If point 1 ends up right of point 2, the half turn is applied to points and boxes so
            // X runs from point 1 to point 2.
            if (orientation.Point1.XYZ[0] > orientation.Point2.XYZ[0])
            {
                rotation_ = new double[] { 0, 0, 0, 1 };

                Vector1 = RotationMath.RotateVector(orientation.Point1.XYZ, rotation_, false);
                Vector2 = RotationMath.RotateVector(orientation.Point2.XYZ, rotation_, false);

                orientation.Point1 = new BravodexPoint(Vector1, Point1);
                orientation.Point2 = new BravodexPoint(Vector2, Point2);

                orientation.ModuleAtPoint1.RotatePoints(rotation_, false);
                orientation.ModuleAtPoint2.RotatePoints(rotation_, false);
            }

            orientation.Point1.XYZ[2] = 0;
            orientation.Point2.XYZ[2] = 0;

            for (int i = 0; i < 8; i++)
            {
                orientation.ModuleAtPoint1.Points2D.Add(new double[] { orientation.ModuleAtPoint1.PointsXYZ[i][0], orientation.ModuleAtPoint1.PointsXYZ[i][1] });
                orientation.ModuleAtPoint2.Points2D.Add(new double[] { orientation.ModuleAtPoint2.PointsXYZ[i][0], orientation.ModuleAtPoint2.PointsXYZ[i][1] });
            }

            // Wall directions come from box edge 0 to 7 after the 2D reduction, so they are drawn
            // in the same frame as the points.
            orientation.WallVector1 = RotationMath.SubtractVectors(orientation.ModuleAtPoint1.Points2D[7], orientation.ModuleAtPoint1.Points2D[0]);
            orientation.WallVector2 = RotationMath.SubtractVectors(orientation.ModuleAtPoint2.Points2D[7], orientation.ModuleAtPoint2.Points2D[0]);

            // The test uses the last kept point in Points, not Point2, against ReferenceQuat. When
            // it returns 0, PIPoint is null.
            if (BravodexAngularResult.AngleFromYAxis(ReferenceQuat, Points.Last().Quat) != 0)
            {
                orientation.PIPoint = new BravodexPoint(PointGeometry.IntersectLines(orientation.Point1.XYZ, orientation.WallVector1, orientation.Point2.XYZ, orientation.WallVector2), BravodexPoint.BravodexPointTypeEnum.Default, 0);
            }
            else
            {
                orientation.PIPoint = null;
            }
            orientation.ViewVector = new double[] { 0, 0, 1 };

            return orientation;
        }

        /// <summary>
        /// Plan view rotated so that the line where the two surfaces meet points up
        /// </summary>
        /// <param name="Point1"></param>
        /// <param name="Point2"></param>
        /// <returns></returns>
        private BravodexOrientation GetBravodexOrientationViewAngleBetweenSurfaces(BravodexPoint Point1, BravodexPoint Point2)
        {
            // Has the same lookup needs as the plan view: a non-empty session and both IDs
            // present.
            BravodexInternalPoint firstPoint = this.InternalPoints.First();
            BravodexInternalPoint point1 = this.InternalPoints.Find(m => m.ID == Point1.ID);
            BravodexInternalPoint point2 = this.InternalPoints.Find(m => m.ID == Point2.ID);

            double[] Relative_XYZ_BF = RotationMath.SubtractVectors(point2.XYZ_BF, point1.XYZ_BF);
            double[] Relative_Quat = RotationMath.MultiplyNormalized(firstPoint.Quat, point1.Quat);
            double[] Rotated_XYZ_BF = RotationMath.RotateVector(Relative_XYZ_BF, Relative_Quat, true);
            double[] abs_XYZ_LF = RotationMath.SubtractVectors(point2.XYZ_LF, point1.XYZ_LF);

            double[] verticalNormal = RotationMath.RotateVector(new double[] { 0, 0, 1 }, Device.ImuBFCorrectQ, true);
            double[] zeroHeadingABS = new double[] { 0, 0, 1, 0 };

            double[] up1 = RotationMath.RotateVector(RotationMath.RotateVector(verticalNormal, point1.Quat, false), zeroHeadingABS, false);
            double[] up2 = RotationMath.RotateVector(RotationMath.RotateVector(verticalNormal, point2.Quat, false), zeroHeadingABS, false);
            double[] Angle_BetweenVectors = RotationMath.Halfway(up1, up2);

            BravodexOrientation orientation = new BravodexOrientation();
            orientation.NormalPoint1 = up1;
            orientation.NormalPoint2 = up2;
            orientation.FlagVertical1 = Math.Abs(up1[2]) < 0.5;
            orientation.FlagVertical2 = Math.Abs(up2[2]) < 0.5;
            orientation.Relative_Quat = Angle_BetweenVectors;
            orientation.Relative_XYZ_BF = Rotated_XYZ_BF;
            orientation.Relative_XYZ_LF = abs_XYZ_LF;
            orientation.P2P = RotationMath.Norm(abs_XYZ_LF);
            orientation.ModuleAtPoint1.RotatePointsWithOffset(Device.ImuBFCorrectQ, point1.Quat);
            orientation.ModuleAtPoint2.RotatePointsWithOffset(Device.ImuBFCorrectQ, point2.Quat);

            double[] ab_xyz_bf_1 = new double[] { Point1.XYZ[0], Point1.XYZ[1], Point1.XYZ[2] };
            double[] ab_xyz_bf_2 = new double[] { Point2.XYZ[0], Point2.XYZ[1], Point2.XYZ[2] };

            // the line where the two surfaces meet is turned to point up
            double[] rotation_ = RotationMath.Halfway(RotationMath.Normalize(RotationMath.Cross(up1, up2)), new double[] { 0, 0, 1 });

            double[] Vector1 = RotationMath.RotateVector(ab_xyz_bf_1, rotation_, false);
            double[] Vector2 = RotationMath.RotateVector(ab_xyz_bf_2, rotation_, false);

            orientation.Point1 = new BravodexPoint(Vector1, Point1);
            orientation.Point2 = new BravodexPoint(Vector2, Point2);

            orientation.ModuleAtPoint1.RotatePoints(rotation_, false);
            orientation.ModuleAtPoint2.RotatePoints(rotation_, false);

            // The normals get the same rotation as the points, so they stay in the drawing frame.
            // The swap below turns them too.
            double[] normal1 = RotationMath.RotateVector(up1, rotation_, false);
            double[] normal2 = RotationMath.RotateVector(up2, rotation_, false);

            if (orientation.Point1.XYZ[0] > orientation.Point2.XYZ[0])
            {
                rotation_ = new double[] { 0, 0, 0, 1 };

                Vector1 = RotationMath.RotateVector(orientation.Point1.XYZ, rotation_, false);
                Vector2 = RotationMath.RotateVector(orientation.Point2.XYZ, rotation_, false);

                orientation.Point1 = new BravodexPoint(Vector1, Point1);
                orientation.Point2 = new BravodexPoint(Vector2, Point2);

                orientation.ModuleAtPoint1.RotatePoints(rotation_, false);
                orientation.ModuleAtPoint2.RotatePoints(rotation_, false);

                normal1 = RotationMath.RotateVector(normal1, rotation_, false);
                normal2 = RotationMath.RotateVector(normal2, rotation_, false);
            }

            orientation.Point1.XYZ[2] = 0;
            orientation.Point2.XYZ[2] = 0;

            for (int i = 0; i < 8; i++)
            {
                orientation.ModuleAtPoint1.Points2D.Add(new double[] { orientation.ModuleAtPoint1.PointsXYZ[i][0], orientation.ModuleAtPoint1.PointsXYZ[i][1] });
                orientation.ModuleAtPoint2.Points2D.Add(new double[] { orientation.ModuleAtPoint2.PointsXYZ[i][0], orientation.ModuleAtPoint2.PointsXYZ[i][1] });
            }

            // The normals are flattened and then crossed with Z to give in-plane wall directions.
            // For example, normal (1, 0) gives wall (0, -1).
            normal1[2] = 0;
            normal2[2] = 0;
            orientation.WallVector1 = RotationMath.Cross(normal1, new double[] { 0, 0, 1 });
            orientation.WallVector2 = RotationMath.Cross(normal2, new double[] { 0, 0, 1 });

            // Same rule as the angle-between-lines view, but it tests AngleFromZAxis on the last
            // kept point.
            if (BravodexAngularResult.AngleFromZAxis(ReferenceQuat, Points.Last().Quat) != 0)
            {
                orientation.PIPoint = new BravodexPoint(PointGeometry.IntersectLines(orientation.Point1.XYZ, orientation.WallVector1, orientation.Point2.XYZ, orientation.WallVector2), BravodexPoint.BravodexPointTypeEnum.Default, 0);
            }
            else
            {
                orientation.PIPoint = null;
            }
            orientation.ViewVector = new double[] { 0, 0, 1 };

            return orientation;
        }

        /// <summary>
        /// Exports the <see cref="BravodexResult"/> session encoded as a string
        /// </summary>
        /// <param name="uuid">Unique identity, for security porpouses</param>
        /// <returns>The encoded session</returns>
        public string Export(string uuid)
        {
            // Passes the whole result and the uuid to ResultCodec.ToEncryptedJson and returns its
            // string as is.
            return ResultCodec.ToEncryptedJson(this, uuid);
        }

        /// <summary>
        /// Import the data exported with <see cref="Export(string)"/> function
        /// </summary>
        /// <param name="encoded">Encoded exported data</param>
        /// <param name="uuid">Device unique identity</param>
        /// <param name="mode"><see cref="BravodexModes"/></param>
        /// <returns>The decoded session</returns>
        public static BravodexResult Import(string encoded, string uuid, BravodexModes mode = BravodexModes.Points3D)
        {
            // Static, so a caller outside the library can obtain a result this way even though the
            // constructor is internal. The mode defaults to Points3D when none is given.
            return ResultCodec.FromEncryptedJson(encoded, uuid, mode);
        }
    }
}
