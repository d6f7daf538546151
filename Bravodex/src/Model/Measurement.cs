/*
 * Wraps one raw multi-point result and a measuring mode, and turns them into the figures,
 * warnings, display text, JSON and CAD files the app uses. With a result, the constructor asks the
 * result for the sub-results the mode needs (UpdateSpecificResultsMk3), and that call rebuilds the
 * warning lists (UpdateWarningsMk3). Value, Distance, GetText and the exporters then read those
 * cached sub-results together with global settings at call time. MeasurementCompleted finishes a
 * measurement by adding tools to the result and recomputing. Average builds a new instance holding
 * averaged sub-result fields from several measurements. Export and Import round-trip the state as
 * nested JSON strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using BravaFen;

using Android.Text;

using ZalleVik;

using Bravodex.Classes;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Globalization;
using AndroidX.AppCompat.App;
using BravaFen.Utils;

namespace Bravodex.Model
{
    public class Measurement
    {
        /// <summary>
        /// Alias that lets callers write MeasureStatus.Valid for MeasurementStatus.OK.
        /// </summary>
        public static class MeasureStatus { public const MeasurementStatus Valid = MeasurementStatus.OK; }

        /// <summary>
        /// Relative tolerance passed to every AverageAndTest call in Average, and the only
        /// tolerance in DemoAverage. There a value is inconsistent when it differs from the mean by
        /// more than 5% of the absolute mean, so a mean of 2.00 allows ±0.10.
        /// </summary>
        const double AVERAGE_THRESHOLD = 0.05;  //For low values - use % difference

        /// <summary>
        /// Absolute floor passed with AVERAGE_THRESHOLD to AverageAndTest for every non-angle
        /// quantity: lengths, and also gradients, areas, volumes and segment areas. How the floor
        /// and the percentage are combined is decided inside AverageAndTest.
        /// </summary>
        const double AVERAGE_MINIMUM_M = 0.02; //If <0.02m, don't worry

        /// <summary>
        /// Same floor for angle quantities: AngleLines, AngleSurface, AngleFlat, AngleNotch and
        /// ArcAngle.
        /// </summary>
        const double AVERAGE_MINIMUM_DEG = 1; //If <1deg, don't worry

        public string Name 
        {
            get; set; 
        }

        /// <summary>
        /// Set from the constructor argument or from Import, and written out again by Export.
        /// </summary>
        public bool TutMode { get; set; } = false;

        /// <summary>
        /// Raw result that every sub-result, warning and point list is read from. It is null for
        /// instances built by the value constructor, which includes every output of Average. Import
        /// sets it only for non-averaged saves that carry a "Result" key. UpdateSpecificResultsMk3,
        /// MeasurementCompleted and the path branches of Value read it without a null check, so
        /// those paths need it to be set.
        /// </summary>
        public BravodexResult ResultMk3
        {
            get; set;
        }

        /// <summary>
        /// Full consolidated list saved by UpdateWarningsMk3, so that ShowAllWarnings can bring it
        /// back after ShowWarningsForPoint has narrowed ConsolidatedWarnings to one point. It is
        /// the same list object as ConsolidatedWarnings at the moment it is saved.
        /// </summary>
        List<BravodexWarning> ConsolidatedWarningsAll;

        /// <summary>
        /// Set on every instance produced by Average or DemoAverage. It disables the per-point
        /// warning views, stops Export from writing ResultMk3, and makes Import skip loading a
        /// result.
        /// </summary>
        public bool FlagAverage { get; set; } = false;

        /// <summary>
        /// Set only by Average's final fallback, when the input list is null or empty. A list whose
        /// first entry is null gets FlagAverage without this flag.
        /// </summary>
        public bool FlagZeroAverage { get; set; } = false;

        /// <summary>
        /// Recomputed by UpdateWarningsMk3, ConsolidateWarningsForIndiMeasurements,
        /// MeasurementCompleted and the value constructor. Status is derived from it, so the two
        /// must be updated together.
        /// </summary>
        public bool FlagWarning { get; private set; } = false;

        /// <summary>
        /// True only when at least one consolidated warning exists and every consolidated warning
        /// is at TIP level. Reset to false at the start of each warning rebuild.
        /// </summary>
        public bool FlagOnlyTips { get; private set; } = false;

        /// <summary>
        /// In DemoAverage this is set when some input lies outside the 5% band. In Average it
        /// copies FlagWarning after warning consolidation.
        /// </summary>
        public bool FlagBadAverage { get; private set; } = false;

        /// <summary>
        /// Chooses which sub-results are fetched, which field Value reads, and how text, JSON and
        /// CAD output are formed. Only constructors and Import set it.
        /// </summary>
        public BravodexModes Mode { get; private set; }

        /// <summary>
        /// Flat, unconsolidated list, rebuilt by UpdateWarningsMk3. It holds the result's own
        /// warnings, then each sub-result's warnings, then any generated tips. NumErrors, IsGood
        /// and FlagWarning count this list and not the consolidated one.
        /// </summary>
        public List<BravodexWarning> Warnings = new List<BravodexWarning>();

        /// <summary>
        /// Display list produced by ConsolidateAndSort. ShowWarningsForPoint may narrow it to one
        /// point, and ShowAllWarnings restores it. WarningIdx indexes into whichever list is
        /// current.
        /// </summary>
        public List<BravodexWarning> ConsolidatedWarnings = new List<BravodexWarning>();

        /// <summary>
        /// Sub-results in the order their types were requested. Their warnings feed Warnings even
        /// when a sub-result has no typed field below, as with the distance components.
        /// </summary>
        public List<BravodexSpecificResult> SpecificResults { get; set; } = new List<BravodexSpecificResult>();

        /// <summary>
        /// Entry of ConsolidatedWarnings to show first. Reset to 0 every time that list is
        /// replaced, and moved only by the last-step lookup in UpdateWarningsMk3 and the user-guide
        /// skip in ShowWarningsForPoint.
        /// </summary>
        public int WarningIdx = 0;

        /// <summary>
        /// Local time taken at construction. Average sets it again, and Import restores it from the
        /// saved value.
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Only Import sets this true, and only ClearSavedStatus clears it.
        /// </summary>
        public bool FromSaved { get; private set; } = false;

        /// <summary>
        /// Number of ERROR-level entries in the raw Warnings list after the last rebuild. NOTICE
        /// and TIP entries are not counted.
        /// </summary>
        public int NumErrors = 0;

        /// <summary>
        /// The measurements that Average combined. It is kept only for non-plain-value averages,
        /// and Export and Import nest it recursively.
        /// </summary>
        public List<Measurement> IndiMeasurements;

        /// <summary>
        /// False while points are still being added. It decides between DistanceToDate and
        /// DistanceClosed in Value, is passed to FilterTips, turns on the last-step warning lookup,
        /// and adds DISTANCE_COMPONENTS for point-to-point. It is internal so Average can set it on
        /// the instance it builds.
        /// </summary>
        internal bool FlagCompleted = false;

        /// <summary>
        /// When true, Value returns _value as it stands, and GetText shows zeros in place of
        /// sub-result figures. Set by the value constructor. Average keeps it only for the modes it
        /// averages by Value.
        /// </summary>
        private bool _flagNoResult = false;

        /// <summary>
        /// Plain number used when _flagNoResult is set. Export writes it as invariant-culture text
        /// and Import reads it back.
        /// </summary>
        private double _value;

        /// <summary>
        /// Secondary linear figure per mode. Gradient modes use the gradient distance, rectangles
        /// use X + Y, volume uses X + Y + Z, circle and arc use ArcLength, and the digital-level
        /// angle uses 0. A 3 × 4 rectangle gives 7. Any other mode, or a missing sub-result, falls
        /// back to Value.
        /// </summary>
        public double Distance
        {
            get
            {
                switch(Mode)
                {
                    case BravodexModes.AREA_FOOTPRINT:
                    case BravodexModes.AREA_GENERIC:
                    case BravodexModes.AREA_POLYGONAL:
                        if (Gradient != null)
                        {
                            return Gradient.Distance;
                        }
                        break;
                    case BravodexModes.AREA_RECTANGULAR_3D:
                    case BravodexModes.AREA_RECTANGULAR_FOOTPRINT:
                        if(RectangleArea!=null)
                        {
                            return RectangleArea.X + RectangleArea.Y;
                        }
                        break;
                    case BravodexModes.VOLUME:
                        if (Volume != null)
                        {
                            return Volume.X + Volume.Y + Volume.Z;
                        }
                        break;
                    case BravodexModes.CIRCLE_CIRCLE3:
                    case BravodexModes.CIRCLE_CIRCLE2:
                        if(Circle!=null)
                        {
                            return Circle.ArcLength;
                        }
                        break;
                    case BravodexModes.ANGLE_DIGI_LEVEL:
                        // Digital-level angle mode returns 0 here even when Value would give an
                        // angle.
                        return 0;
                };
                // Reached when the mode is unlisted or its sub-result is null, because each
                // guarded case breaks out of the switch.
                return Value;
            }
        }

        /// <summary>
        /// Main figure for the mode, read fresh on every call from cached sub-results and the
        /// current global settings. After a settings change, the same instance can return a
        /// different quantity without any refetch. A missing sub-result yields 0, except in the
        /// path modes, which read ResultMk3 directly.
        /// </summary>
        public double Value
        {
            get
            {
                double dRet = 0;

                if (_flagNoResult)
                {
                    dRet = _value;
                }
                else
                {
                    // The mode's default auto-join setting applies only when there is no result.
                    // Once a result exists, whether a merge tool is actually on it decides. For
                    // example, with auto-join on but a completion at 3% error,
                    // MeasurementCompleted adds no merge tool, so autoJoin is false here.
                    bool autoJoin = UtilityClass.GetAutoJoin(Mode);
                    if(ResultMk3 != null)
                    {
                        autoJoin = ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool));
                    }

                    switch (Mode)
                    {
                        case BravodexModes.POINT_TO_POINT:
                            // FlagSpaceP2P picks straight point-to-point or perpendicular
                            // distance. UpdateSpecificResultsMk3 fetches only the sub-result
                            // matching the setting in force when it ran. A field that was not
                            // fetched then reads as 0 here, unless an earlier fetch filled it.
                            if (GlobalItems.S.FlagSpaceP2P)
                            {
                                if (Point2Point != null)
                                {
                                    dRet = Point2Point.Distance;
                                }
                            }
                            else
                            {
                                if (Perpendicular != null)
                                {
                                    dRet = Perpendicular.Distance;
                                }
                            }
                            break;
                        case BravodexModes.OBJECT_LINE:
                            // Same split for object lines: point-to-point under
                            // FlagObjPoint2Point, edge-to-edge otherwise.
                            if (GlobalItems.S.FlagObjPoint2Point)
                            {
                                if (Point2Point != null)
                                {
                                    dRet = Point2Point.Distance;
                                }
                            }
                            else
                            {
                                if (Edge2Edge != null)
                                {
                                    dRet = Edge2Edge.Distance;
                                }
                            }
                            break;
                        case BravodexModes.ANGLE_SURVEY:
                            if (Angle != null)
                            {
                                dRet = Angle.AngleSurface;
                            }
                            break;
                        case BravodexModes.ANGLE_CONSTRUCTION:
                            if (Angle != null)
                            {
                                dRet = Angle.AngleLines;
                            }
                            break;
                        case BravodexModes.AREA_POLYGONAL:
                        case BravodexModes.AREA_GENERIC:
                        case BravodexModes.AREA_FOOTPRINT:
                            if (Gradient != null)
                            {
                                dRet = Gradient.Gradient;
                            }
                            break;
                        case BravodexModes.HEIGHTDIFF:
                            if (Height != null)
                            {
                                dRet = Height.Distance;
                            }
                            break;
                        case BravodexModes.PIPERUN:
                            if (Piperun != null)
                            {
                                dRet = Piperun.Distance;
                            }
                            break;
                        case BravodexModes.DIM_MEASUREMENT:
                            // While measuring, this is always the running DistanceToDate. After
                            // completion, DistanceClosed is used when the points were joined or
                            // the 3D-points last-leg setting is on.
                            if(FlagCompleted)
                            {
                                if (autoJoin || GlobalItems.S.Flag3DPointsLastLeg)
                                {
                                    dRet = ResultMk3.DistanceClosed;
                                }
                                else
                                {
                                    dRet = ResultMk3.DistanceToDate;
                                }
                            }
                            else
                            {
                                dRet = ResultMk3.DistanceToDate; ;
                            }
                            break;
                        case BravodexModes.CIRCLE_CIRCLE2:
                            if (Circle != null)
                            {
                                // CircleResultMode 0, or any unknown value, gives radius; 1 gives
                                // diameter; 2 gives circumference; 3 gives area. Average and
                                // GetText use the same numbering, so a change here must be matched
                                // there.
                                switch(GlobalItems.S.CircleResultMode)
                                {
                                    case 0:
                                    default:
                                        dRet = Circle.Radius;
                                        break;
                                    case 1:
                                        dRet = Circle.Diameter;
                                        break;
                                    case 2:
                                        dRet = Circle.Circumference;
                                        break;
                                    case 3:
                                        dRet = Circle.Area;
                                        break;
                                }
                            }
                            break;
                        case BravodexModes.CIRCLE_CIRCLE3:
                            if (Circle != null)
                            {
                                // ArcResultMode 0 or unknown gives arc length; 1 arc angle; 2
                                // segment area; 3 chord length; 4 radius. Average and GetText
                                // follow the same numbering.
                                switch (GlobalItems.S.ArcResultMode)
                                {
                                    case 0:
                                    default:
                                        dRet = Circle.ArcLength;
                                        break;
                                    case 1:
                                        dRet = Circle.ArcAngle;
                                        break;
                                    case 2:
                                        dRet = Circle.SegmentArea;
                                        break;
                                    case 3:
                                        dRet = Circle.ChordLength;
                                        break;
                                    case 4:
                                        dRet = Circle.Radius;
                                        break;
                                }
                            }
                            break;
                        case BravodexModes.OBJECT_THICKNESS:
                            if (Perpendicular != null)
                            {
                                dRet = Perpendicular.Distance;
                            }
                            break;
                        case BravodexModes.AREA_RECTANGULAR_3D:
                        case BravodexModes.AREA_RECTANGULAR_FOOTPRINT:
                            if (RectangleArea != null)
                            {
                                dRet = RectangleArea.Area;
                            }
                            break;
                        case BravodexModes.VOLUME:
                            if (Volume != null)
                            {
                                dRet = Volume.Volume;
                            }
                            break;
                        // Height and B&R level modes report the vertical component. Distance and
                        // TB&R report the horizontal one.
                        case BravodexModes.MEASURE_LEVELS_HEIGHT:
                        case BravodexModes.MEASURE_LEVELS_BANDR:
                            if (Levels != null)
                            {
                                dRet = Levels.Vertical;
                            }
                            break;
                        case BravodexModes.MEASURE_LEVELS_DISTANCE:
                        case BravodexModes.MEASURE_LEVELS_TBANDR:
                            if (Levels != null)
                            {
                                dRet = Levels.Horizontal;
                            }
                            break;
                        case BravodexModes.ANGLE_DIGI_LEVEL:
                            if (Angle != null)
                            {
                                // DigitalLevelMode 0 selects the flat angle, and any other value
                                // the notch angle. Average and GetJsonObject use the same test.
                                dRet = GlobalItems.S.DigitalLevelMode == 0 ? Angle.AngleFlat : Angle.AngleNotch;
                            }
                            break;
                        case BravodexModes.DIGITAL_LEVEL:
                        // Digital level shares the 2D polygon rule, but it is governed by the
                        // polygon last-leg setting rather than the 3D one.
                        case BravodexModes.AREA_POLYGONAL_2D:
                            if(FlagCompleted)
                            {
                                if (autoJoin || GlobalItems.S.FlagPolygonLastLeg)
                                {
                                    dRet = ResultMk3.DistanceClosed;
                                }
                                else
                                {
                                    dRet = ResultMk3.DistanceToDate;
                                }
                            }
                            else
                            {
                                dRet = ResultMk3.DistanceToDate;
                            }
                            break;
                        case BravodexModes.TRAJECTORY:
                            // Trajectory always reports the running distance, whether or not it is
                            // completed.
                            dRet = ResultMk3.DistanceToDate;
                            break;
                        case BravodexModes.TRACE:
                            // Trace follows the same completed, joined or last-leg rule, using the
                            // trajectory last-leg setting.
                            if (FlagCompleted)
                            {
                                if (autoJoin || GlobalItems.S.Flag3DTrajLastLeg)
                                {
                                    dRet = ResultMk3.DistanceClosed;
                                }
                                else
                                {
                                    dRet = ResultMk3.DistanceToDate;
                                }
                            }
                            else
                            {
                                dRet = ResultMk3.DistanceToDate;
                            }
                            break;
                    }
                }
                return dRet;
            }
        }

        /// <summary>
        /// Polygon area copied from the AREA_POLYGON sub-result. Each UpdateSpecificResultsMk3 run
        /// resets it to NaN, so it stays NaN when no closed polygon was requested. The area
        /// branches of GetText hide a NaN or negative value.
        /// </summary>
        public double Area;

        /// <summary>
        /// Each of these sub-result fields is filled either by casting in UpdateSpecificResultsMk3
        /// or, in Average, with a new object holding only the averaged fields. They are never
        /// cleared, so a field set by an earlier fetch survives a later fetch that no longer
        /// requests its type.
        /// </summary>
        public BravodexCircleResult Circle;

        public BravodexAngularResult Angle;

        public BravodexGradientResult Gradient;

        public BravodexRectangleAreaResult RectangleArea;

        public BravodexVolumeResult Volume;

        public BravodexP2PResult Point2Point;

        public BravodexE2EResult Edge2Edge;

        public BravodexPerpendicularResult Perpendicular;

        public BravodexHeightDiffResult Height;

        public BravodexPiperunResult Piperun;

        public BravodexLevelsResult Levels;

        /// <summary>
        /// This class only ever assigns OK or Poor. Import overwrites it with the saved text, which
        /// may hold any MeasurementStatus name.
        /// </summary>
        public MeasurementStatus Status 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Stored only. Export writes it and Import reads it back.
        /// </summary>
        public bool FlagManualFinish { get; set; } = false;

        /// <summary>
        /// True for the construction, survey and digital-level angle modes. It adds the ANGULAR
        /// type to the fetch and makes GetText format Value as an angle.
        /// </summary>
        bool FlagAngularMeasurement = false;

        /// <summary>
        /// Mode and FlagCompleted are set before the fetch because type selection, tip filtering
        /// and the last-step lookup all read them. With forceAutoIgnore, the result's auto-ignore
        /// state is reset and forced on, and its points are recalculated before anything is read.
        /// Without it, the result's own flag is left as it is. A result with no points skips the
        /// fetch, except in digital-level angle mode, so the sub-result fields stay null and Value
        /// is 0.
        /// </summary>
        public Measurement(BravodexResult result, BravodexModes mode, bool tutMode = false, bool completed = false, bool forceAutoIgnore=false)
        {
            TutMode = tutMode;
            ResultMk3 = result;
            Mode = mode;
            FlagCompleted = completed;

            DateTime = System.DateTime.Now;

            // Derived once from the mode. Import restores it from the save instead of recomputing
            // it.
            FlagAngularMeasurement = ((mode == BravodexModes.ANGLE_CONSTRUCTION) ||
                                      (mode == BravodexModes.ANGLE_SURVEY) ||
                                      (mode == BravodexModes.ANGLE_DIGI_LEVEL));
            WarningIdx = 0;

            if (ResultMk3 != null)
            {
                if (forceAutoIgnore)
                {
                    ResultMk3.ResetAutoIgnore();
                    // forceAutoIgnore is always true inside this branch, so this assignment turns
                    // auto-ignore on.
                    ResultMk3.FlagAutoIgnore = forceAutoIgnore;
                    ResultMk3.CalculatePoints();
                }
                // The digital-level angle mode is fetched even with an empty point list, since its
                // angle does not depend on collected points.
                if (ResultMk3.Points.Count > 0 || mode == BravodexModes.ANGLE_DIGI_LEVEL)
                {
                    UpdateSpecificResultsMk3();
                }
            }
        }

        /// <summary>
        /// Builds the list of sub-result types that Mode and the current settings call for, asks
        /// ResultMk3 for each one, records them in SpecificResults and the typed fields, and then
        /// rebuilds the warnings. ResultMk3 must be non-null. updateLTCW is passed on unchanged,
        /// and decides whether the support tip check and the last-ten warning history run.
        /// </summary>
        public void UpdateSpecificResultsMk3(bool updateLTCW=false)
        {
            SpecificResults.Clear();
            Area = double.NaN;

            List<BravodexSpecificResultTypesEnum> types = new List<BravodexSpecificResultTypesEnum>();
            // A merge tool on the result marks the shape as closed, just as the mode's last-leg
            // setting does.
            bool flagJoinLegs = ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool));
            // A polygon area is requested only for a closed shape, meaning joined or with the last
            // leg shown. Otherwise Area stays NaN and no area text appears.
            if (Mode == BravodexModes.AREA_POLYGONAL_2D)
            {
                if (flagJoinLegs || GlobalItems.S.FlagPolygonLastLeg)
                {
                    types.Add(BravodexSpecificResultTypesEnum.AREA_POLYGON);
                }
            }
            
            // In PLAN projection, 3D point sets and traces get no polygon area.
            if (Mode == BravodexModes.DIM_MEASUREMENT && ResultMk3.ProjectionMode != BravodexProjection2D.ProjectionModeEnum.PLAN)
            {
                if (flagJoinLegs || GlobalItems.S.Flag3DPointsLastLeg)
                {
                    types.Add(BravodexSpecificResultTypesEnum.AREA_POLYGON);
                }
            }

            if (Mode == BravodexModes.TRACE && ResultMk3.ProjectionMode != BravodexProjection2D.ProjectionModeEnum.PLAN)
            {
                if (flagJoinLegs || GlobalItems.S.Flag3DTrajLastLeg)
                {
                    types.Add(BravodexSpecificResultTypesEnum.AREA_POLYGON);
                }
            }

            if(Mode==BravodexModes.CIRCLE_CIRCLE2 || Mode==BravodexModes.CIRCLE_CIRCLE3)
            {
                types.Add(BravodexSpecificResultTypesEnum.CIRCLE);
            }

            if (Mode == BravodexModes.OBJECT_LINE)
            {
                if (GlobalItems.S.FlagObjPoint2Point)
                {
                    types.Add(BravodexSpecificResultTypesEnum.POINT_TO_POINT_PERIMETER);
                }
                else
                {
                    types.Add(BravodexSpecificResultTypesEnum.EDGE_TO_EDGE);
                }
            }

            // Angle modes get the ANGULAR sub-result, which Value and Average read through the
            // Angle field.
            if(FlagAngularMeasurement)
            {
                types.Add(BravodexSpecificResultTypesEnum.ANGULAR);
            }

            if(Mode==BravodexModes.HEIGHTDIFF)
            {
                types.Add(BravodexSpecificResultTypesEnum.HEIGHTDIFF);
            }

            if(Mode==BravodexModes.POINT_TO_POINT)
            {
                if(GlobalItems.S.FlagSpaceP2P)
                {
                    types.Add(BravodexSpecificResultTypesEnum.POINT_TO_POINT_PERIMETER);
                }
                else
                {
                    types.Add(BravodexSpecificResultTypesEnum.PERPENDICULAR);
                }

                // Distance components are added only after completion. No typed field receives
                // them, since they fall to the default case below, but their warnings still reach
                // Warnings.
                if (FlagCompleted)
                {
                    types.Add(BravodexSpecificResultTypesEnum.DISTANCE_COMPONENTS);
                }
            }

            if (Mode == BravodexModes.OBJECT_THICKNESS)
            {
                types.Add(BravodexSpecificResultTypesEnum.PERPENDICULAR);
            }

            if(Mode==BravodexModes.PIPERUN)
            {
                types.Add(BravodexSpecificResultTypesEnum.PIPERUN);
            }

            if (Mode == BravodexModes.MEASURE_LEVELS_HEIGHT|| Mode == BravodexModes.MEASURE_LEVELS_BANDR
                || Mode == BravodexModes.MEASURE_LEVELS_DISTANCE || Mode == BravodexModes.MEASURE_LEVELS_TBANDR)
            {
                types.Add(BravodexSpecificResultTypesEnum.LEVELS);
            }

            if (Mode==BravodexModes.AREA_POLYGONAL || Mode == BravodexModes.AREA_GENERIC || Mode == BravodexModes.AREA_FOOTPRINT)
            {
                types.Add(BravodexSpecificResultTypesEnum.GRADIENT);
            }

            // FlagAuto2DA turns 3D rectangle mode into a 2D area request, so exactly one of the
            // two rectangle types is added.
            if((Mode==BravodexModes.AREA_RECTANGULAR_FOOTPRINT) ||
                ((Mode==BravodexModes.AREA_RECTANGULAR_3D) && GlobalItems.S.FlagAuto2DA))
            {
                types.Add(BravodexSpecificResultTypesEnum.RECTANGULARAREA2D);
            }

            if((Mode==BravodexModes.AREA_RECTANGULAR_3D) && (!GlobalItems.S.FlagAuto2DA))
            {
                types.Add(BravodexSpecificResultTypesEnum.RECTANGULARAREA3D);
            }

            if(Mode==BravodexModes.VOLUME)
            {
                types.Add(BravodexSpecificResultTypesEnum.VOLUME);
            }

            // Each fetched sub-result goes into SpecificResults, whether or not a typed field
            // below receives it.
            foreach(BravodexSpecificResultTypesEnum t in types)
            {
                BravodexSpecificResult r = ResultMk3.GetBravodexSpecificResult(t);
                SpecificResults.Add(r);

                switch (t)
                {
                    case BravodexSpecificResultTypesEnum.AREA_POLYGON:
                        // This cast needs the fetched result to be a BravodexPolygonAreaResult. An
                        // "as" cast to any other type gives null.
                        Area = (r as BravodexPolygonAreaResult).Area;
                        break;
                    case BravodexSpecificResultTypesEnum.CIRCLE:
                        Circle = r as BravodexCircleResult;
                        break;
                    case BravodexSpecificResultTypesEnum.POINT_TO_POINT_PERIMETER:
                        Point2Point = r as BravodexP2PResult;
                        break;
                    case BravodexSpecificResultTypesEnum.EDGE_TO_EDGE:
                        Edge2Edge = r as BravodexE2EResult;
                        break;
                    case BravodexSpecificResultTypesEnum.PERPENDICULAR:
                        Perpendicular = r as BravodexPerpendicularResult;
                        break;
                    case BravodexSpecificResultTypesEnum.HEIGHTDIFF:
                        Height = r as BravodexHeightDiffResult;
                        break;
                    case BravodexSpecificResultTypesEnum.ANGULAR:
                        Angle = r as BravodexAngularResult;
                        break;
                    case BravodexSpecificResultTypesEnum.PIPERUN:
                        Piperun = r as BravodexPiperunResult;
                        break;
                    case BravodexSpecificResultTypesEnum.LEVELS:
                        Levels = r as BravodexLevelsResult;
                        break;
                    case BravodexSpecificResultTypesEnum.GRADIENT:
                        Gradient = r as BravodexGradientResult;
                        break;
                    // Both rectangle types land in the same field, so Value, Distance and
                    // GetJsonObject need no knowledge of which was fetched.
                    case BravodexSpecificResultTypesEnum.RECTANGULARAREA2D:
                        RectangleArea = r as BravodexRectangleAreaResult;
                        break;
                    case BravodexSpecificResultTypesEnum.RECTANGULARAREA3D:
                        RectangleArea = r as BravodexRectangleAreaResult;
                        break;
                    case BravodexSpecificResultTypesEnum.VOLUME:
                        Volume = r as BravodexVolumeResult;
                        break;
                    default:
                        break;
                }
            }
            // Warnings are rebuilt last, so they include the warnings of the sub-results just
            // fetched.
            UpdateWarningsMk3(updateLTCW);
        }

        /// <summary>
        /// First resets FlagWarning, FlagOnlyTips, Status, NumErrors and Warnings. It then gathers
        /// the warnings, adds generated tips, filters, consolidates, picks the first entry to show,
        /// records history when asked, and derives the flags. Everything runs inside a catch-all,
        /// so an exception stops the method at that point and leaves the reset values and any
        /// partial lists in place.
        /// </summary>
        public void UpdateWarningsMk3(bool updateLTCW=false)
        {
            FlagWarning = false;
            FlagOnlyTips = false;
            Status = MeasurementStatus.OK;
            NumErrors = 0;
            Warnings.Clear();

            try
            {
                //First add any warnings in the main result object
                Warnings.AddRange(ResultMk3.Warnings);

                foreach (BravodexSpecificResult r in SpecificResults)
                {
                    Warnings.AddRange(r.Warnings);
                }
                // MeasurementCompleted passes true here only on the first completion, so the
                // support tip and the history are updated once per completed measurement.
                if(updateLTCW)
                {
                    if(GlobalItems.S.LastTenConsolidatedWarnings==null)
                    {
                        GlobalItems.S.LastTenConsolidatedWarnings = new List<List<BravodexWarning>>();
                    }

                    // The support tip goes into ResultMk3.Warnings as well as this list. Because
                    // of that, it comes back at the start of every later rebuild from the result,
                    // even when updateLTCW is false.
                    if(UtilityClass.ShouldTriggerSupportTip(Warnings))
                    {
                        BravodexWarning w = new BravodexWarning()
                        {
                            Level = BravodexWarning.WarningLevel.TIP,
                            LevelDetail = 0,
                            WarningType = BravodexWarning.BravodexWarningType.TIP_REPEATED_FLAGGED_ERRORS
                        };
                        Warnings.Add(w);
                        ResultMk3.Warnings.Add(w);
                    }
                }

                // The VSLE tip needs the mode to show error, an error percentage of at least 10,
                // measuring tips enabled and TipVLE on. At 12% it is added; at 9.9% it is not.
                // Unlike the support tip, it is added only to this list, so it is regenerated on
                // each rebuild.
                if (UtilityClass.GetShowError(Mode) && ResultMk3.ErrorPercentage >= 10 && GlobalItems.S.FlagMeasuringTips)
                {
                    if (GlobalItems.S.TipVLE)
                    {
                        BravodexWarning w = new BravodexWarning()
                        {
                            Level = BravodexWarning.WarningLevel.TIP,
                            LevelDetail = 0,
                            WarningType = BravodexWarning.BravodexWarningType.TIP_VSLE
                        };
                        Warnings.Add(w);
                    }
                }

                // Passes true while measuring and false once completed. FilterTips decides which
                // tips each case keeps.
                UtilityClass.FilterTips(Warnings, !FlagCompleted);

                ConsolidatedWarnings = Warnings.ConsolidateAndSort();
                // This is the same list object, saved before ShowWarningsForPoint can replace
                // ConsolidatedWarnings.
                ConsolidatedWarningsAll = ConsolidatedWarnings;
                WarningIdx = 0;

                // While measuring, display starts at the consolidated entry whose type and level
                // match the highest-priority warning of the last step. When there is no such
                // warning, or FindIndex finds no match and returns -1, display starts at index 0.
                if (!FlagCompleted)
                {
                    BravodexWarning w = Warnings.FindHighestPriorityWarningForLastStep();
                    if (w == null)
                    {
                        WarningIdx = 0;
                    }
                    else
                    {
                        WarningIdx = ConsolidatedWarnings.FindIndex(item => item.WarningType == w.WarningType && item.Level == w.Level);
                        if(WarningIdx < 0)
                        {
                            WarningIdx = 0;
                        }
                    }
                }

                // History is kept only after more than 10 single measurements. It holds at most 10
                // lists: adding the 11th removes the oldest from the front.
                if(updateLTCW && GlobalItems.S.NumSingleMeasurements > 10)
                {
                    if (GlobalItems.S.LastTenConsolidatedWarnings == null)
                    {
                        GlobalItems.S.LastTenConsolidatedWarnings = new List<List<BravodexWarning>>();
                    }

                    GlobalItems.S.LastTenConsolidatedWarnings.Add(ConsolidatedWarnings);
                    while (GlobalItems.S.LastTenConsolidatedWarnings.Count > 10)
                    {
                        GlobalItems.S.LastTenConsolidatedWarnings.RemoveAt(0);
                    }
                }

                // The summary text is built only when a user-guide tip sorts first.
                if(ConsolidatedWarnings[0].WarningType==BravodexWarning.BravodexWarningType.TIP_USER_GUIDE)
                {
                    UtilityClass.BuildSummaryString(ConsolidatedWarnings[0]);
                }

                // This counts the raw list, tips included, so a single tip is enough to make
                // Status Poor. FlagOnlyTips lets callers tell that case apart from real problems.
                FlagWarning = Warnings.Count > 0;

                if(FlagWarning)
                {
                    Status = MeasurementStatus.Poor;
                }

                int NumWarnings = ConsolidatedWarnings.Count;
                if(NumWarnings > 0)
                {
                    // The list holds only tips when the count of TIP entries equals the total
                    // count.
                    if(ConsolidatedWarnings.Count(item => item.Level == BravodexWarning.WarningLevel.TIP) == NumWarnings)
                    {
                        FlagOnlyTips = true;
                    }
                }

                // Counted on the raw list, so errors merged during consolidation are still each
                // counted.
                NumErrors = Warnings.Count(item => item.Level == BravodexWarning.WarningLevel.ERROR);
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Restores the full consolidated list and shows from its top. It does nothing for averaged
        /// instances, whose list comes from ConsolidateWarningsForIndiMeasurements.
        /// </summary>
        public void ShowAllWarnings()
        {
            if(!FlagAverage)
            {
                ConsolidatedWarnings = ConsolidatedWarningsAll;
                WarningIdx = 0;
            }
        }

        /// <summary>
        /// Narrows the display to warnings raised for one point ID, consolidated the same way as
        /// the full list. A point with no warnings shows just the first entry of the full list.
        /// When a user-guide tip comes first and other entries follow, its summary is built and
        /// display starts at index 1. It returns early when the full list was never built, and does
        /// nothing for averages or an empty full list.
        /// </summary>
        public void ShowWarningsForPoint(int pointID)
        {
            if (ConsolidatedWarningsAll == null || Warnings == null)
            {
                return;
            }
            if (!FlagAverage && ConsolidatedWarningsAll.Count > 0)
            {
                List<BravodexWarning> warningsPoint = Warnings.FindAll(item => item.PointID == pointID);
                if (warningsPoint.Count == 0)
                {
                    ConsolidatedWarnings = new List<BravodexWarning>();
                    ConsolidatedWarnings.Add(ConsolidatedWarningsAll.First());
                    WarningIdx = 0;
                }
                else
                {
                    ConsolidatedWarnings = warningsPoint.ConsolidateAndSort();
                    WarningIdx = 0;
                    if (ConsolidatedWarnings.Count > 1 && ConsolidatedWarnings[0].WarningType == BravodexWarning.BravodexWarningType.TIP_USER_GUIDE)
                    {
                        UtilityClass.BuildSummaryString(ConsolidatedWarnings[0]);
                        WarningIdx = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a measurement that has no result, whose Value is just the given number. When it
        /// is not good, it carries one NOTICE-level generic poor-result warning, so Status is Poor
        /// while NumErrors stays 0. ConsolidatedWarningsAll is never set here, so
        /// ShowWarningsForPoint returns early on such instances.
        /// </summary>
        public Measurement(double value, bool isGood, BravodexModes mode)
        {
            _flagNoResult = true;

            _value = value;
            Mode = mode;
            DateTime = System.DateTime.Now;
            FlagAngularMeasurement = ((mode == BravodexModes.ANGLE_CONSTRUCTION) ||
                                      (mode == BravodexModes.ANGLE_SURVEY) ||
                                      (mode == BravodexModes.ANGLE_DIGI_LEVEL));
            WarningIdx = 0;

            Status = isGood ? MeasurementStatus.OK : MeasurementStatus.Poor;
            FlagWarning = !isGood;
            if (!isGood)
            {
                Warnings.Add(new BravodexWarning()
                {
                    Level = BravodexWarning.WarningLevel.NOTICE,
                    LevelDetail = (int)ErrorLevel.MOD_POOR,
                    WarningType = BravodexWarning.BravodexWarningType.GENERIC_POOR_RESULT
                });
                ConsolidatedWarnings = Warnings.ConsolidateAndSort();
            }
        }

        /// <summary>
        /// GetText with its defaults: a single line and no area.
        /// </summary>
        public Java.Lang.ICharSequence Text
        {
            get
            {
                return GetText();
            }
        }

        /// <summary>
        /// Builds one comma-separated record: the value in units looked up by fixed IDs (so
        /// independent of the user's unit choices), the one-line display text in brackets, the mode
        /// name, the current time in invariant format, "W=" with the count of result warnings, a
        /// source tag, and then each result warning as [type,level,step]. The value part stays
        /// "ERROR" for the digital-level angle or circle modes when that sub-result is missing.
        /// </summary>
        public string GetMDFD()
        {
            string ret = "ERROR";

            switch (Mode)
            {
                case BravodexModes.ANGLE_CONSTRUCTION:
                case BravodexModes.ANGLE_SURVEY:
                    ret = Units.FindAngleWithID(100).ConvertPlainText(Value, true);
                    break;
                case BravodexModes.ANGLE_DIGI_LEVEL:
                    if(Angle!=null)
                    {
                        UnitAngle ua = Units.FindAngleWithID(100);
                        // Digital-level angle mode reports both the flat and notch angles, joined
                        // by a slash.
                        ret = ua.ConvertPlainText(Angle.AngleFlat, true) + "/" + ua.ConvertPlainText(Angle.AngleNotch, true);
                    }
                    break;
                case BravodexModes.AREA_RECTANGULAR_3D:
                case BravodexModes.AREA_RECTANGULAR_FOOTPRINT:
                    ret = Units.FindAreaWithID(1000).ConvertPlainText(Value, true);
                    break;
                case BravodexModes.VOLUME:
                    ret = Units.FindVolumeWithID(1100).ConvertPlainText(Value, true);
                    break;
                case BravodexModes.AREA_POLYGONAL:
                case BravodexModes.AREA_FOOTPRINT:
                case BravodexModes.AREA_GENERIC:
                    ret = Units.FindGradientWithID(100).ConvertPlainText(Value, true);
                    break;
                case BravodexModes.CIRCLE_CIRCLE2:
                case BravodexModes.CIRCLE_CIRCLE3:
                    if (Circle != null)
                    {
                        ret = Units.FindLinearWithID(1001).ConvertPlainText(Circle.Radius, true);
                    }
                    break;
                default:
                    ret = Units.FindLinearWithID(1001).ConvertPlainText(Value, true);
                    break;
            }

            // Asks GetText for one line with area allowed; GetText still drops the area when the
            // shape is not closed.
            ret += ", [" + this.GetText(false, true)?.ToString() + "]";
            int errors = 0;
            if (ResultMk3 != null && ResultMk3.Warnings != null)
            {
                errors = ResultMk3.Warnings.Count;
            }
            // This stamps the time the record is built, not the measurement's own DateTime.
            // Plain-value measurements report W=0 because they have no result.
            ret += ", " + this.Mode.ToString() + ", " + System.DateTime.Now.ToString(CultureInfo.InvariantCulture) + ", W=" + errors.ToString(CultureInfo.InvariantCulture);
            // The source tag is chosen by FlagUsePhone.
            ret += ", " + (GlobalItems.S.FlagUsePhone ? "PHONE" : "BRAVODEX");

            if (ResultMk3 != null && ResultMk3.Warnings != null)
            {
                foreach (BravodexWarning w in ResultMk3.Warnings)
                {
                    ret += ", [" + w.WarningType.ToString() + "," + w.Level.ToString() + "," + w.Step.ToString() + "]";
                }
            }

            return ret;
        }

        /// <summary>
        /// Averages plain-value measurements, taking the mode from the first one. The mean is
        /// tested against a band of 5% of its absolute value with no absolute floor. Values 1.00,
        /// 1.02 and 1.12 give a mean of 1.0467 and a band of 0.0523; 1.12 deviates by 0.0733, so
        /// the average is flagged bad. A mean of 0 gives a band of 0, so any spread at all is
        /// flagged.
        /// </summary>
        static Measurement DemoAverage(List<Measurement> measurements)
        {
            BravodexModes mode = measurements[0].Mode;

            // The value constructor leaves _flagNoResult true, so the returned instance's Value is
            // the mean stored below.
            Measurement ret = new Measurement(0, true, mode);
            ret.FlagAverage = true;

            double value = 0;
            foreach (Measurement m in measurements)
            {
                value += m.Value;
            }
            double val = value / measurements.Count;

            double thresh = System.Math.Abs(val) * AVERAGE_THRESHOLD;
            foreach (Measurement m in measurements)
            {
                if (System.Math.Abs(m.Value - val) > thresh)
                {
                    ret.FlagBadAverage = true;
                    break;
                }
            }

            ret._value = val;
            // Merges the inputs' warnings, adding the inconsistency warning only when the spread
            // test failed. This also sets FlagWarning and Status.
            ret.ConsolidateWarningsForIndiMeasurements(measurements, ret.FlagBadAverage);

            return ret;
        }

        /// <summary>
        /// Combines measurements that share the first one's mode; the other entries' modes are not
        /// checked. Plain-value inputs go to DemoAverage. Otherwise each input's matching
        /// sub-result is collected, inputs without one are skipped, each relevant field is averaged
        /// and spread-tested through AverageAndTest, and a new sub-result holding only those fields
        /// is attached to a completed instance. Settings such as FlagSpaceP2P are read at call
        /// time, not taken from the inputs.
        /// </summary>
        public static Measurement Average(List<Measurement> measurements)
        {
            Measurement ret = null;

            if (measurements != null && measurements.Count > 0)
            {
                // A null first entry cannot give a mode, so the global current mode is used and a
                // zero-valued average is returned at once.
                if (measurements[0] == null)
                {
                    ret = new Measurement(0, true, GlobalItems.BravodexMode);
                    ret.FlagAverage = true;
                    ret.DateTime = System.DateTime.Now;
                    return ret;
                }

                BravodexModes mode = measurements[0].Mode;

                if (measurements[0]._flagNoResult)
                {
                    ret = DemoAverage(measurements);
                }
                else
                {
                    // Built by the value constructor, so ResultMk3 is null and _flagNoResult is
                    // true until the end of this method decides it.
                    ret = new Measurement(0, true, mode);
                    ret.FlagCompleted = true;
                    ret.DateTime = System.DateTime.Now;
                    ret.IndiMeasurements = measurements;

                    bool noResult = false;
                    switch (mode)
                    {
                        case BravodexModes.POINT_TO_POINT:

                            if (GlobalItems.S.FlagSpaceP2P)
                            {
                                List<BravodexP2PResult> rets = new List<BravodexP2PResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Point2Point != null)
                                    {
                                        rets.Add(m.Point2Point);
                                    }
                                }
                                BravodexP2PResult r;

                                // AverageAndTest gives the mean of the selected field as Item1 and
                                // whether the set is inconsistent as Item2. The flag is attached
                                // to the new sub-result as a warning and is also copied to
                                // FlagWarning, which the consolidation below reads.
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Distance, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                r = new BravodexP2PResult();
                                r.Distance = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Point2Point = r;
                            }
                            else
                            {
                                List<BravodexPerpendicularResult> rets = new List<BravodexPerpendicularResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Perpendicular != null)
                                    {
                                        rets.Add(m.Perpendicular);
                                    }
                                }
                                BravodexPerpendicularResult r;

                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Distance, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                r = new BravodexPerpendicularResult();
                                r.Distance = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Perpendicular = r;
                            }
                            break;
                        case BravodexModes.OBJECT_LINE:
                            if(GlobalItems.S.FlagObjPoint2Point)
                            {
                                List<BravodexP2PResult> rets = new List<BravodexP2PResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Point2Point != null)
                                    {
                                        rets.Add(m.Point2Point);
                                    }
                                }
                                BravodexP2PResult r;

                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Distance, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                r = new BravodexP2PResult();
                                r.Distance = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Point2Point = r;
                            }
                            else
                            {
                                List<BravodexE2EResult> rets = new List<BravodexE2EResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Edge2Edge != null)
                                    {
                                        rets.Add(m.Edge2Edge);
                                    }
                                }
                                BravodexE2EResult r;

                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Distance, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                r = new BravodexE2EResult();
                                r.Distance = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Edge2Edge = r;
                            }
                            break;
                        case BravodexModes.ANGLE_CONSTRUCTION:
                            {
                                List<BravodexAngularResult> rets = new List<BravodexAngularResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Angle != null)
                                    {
                                        rets.Add(m.Angle);
                                    }
                                }
                                BravodexAngularResult r;

                                // Construction angles average AngleLines with the degree floor;
                                // survey angles below average AngleSurface.
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.AngleLines, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_DEG);
                                r = new BravodexAngularResult();
                                r.AngleLines = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Angle = r;
                            }
                            break;
                        case BravodexModes.ANGLE_SURVEY:
                            {
                                List<BravodexAngularResult> rets = new List<BravodexAngularResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Angle != null)
                                    {
                                        rets.Add(m.Angle);
                                    }
                                }
                                BravodexAngularResult r;

                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.AngleSurface, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_DEG);
                                r = new BravodexAngularResult();
                                r.AngleSurface = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Angle = r;
                            }
                            break;
                        // TB&R averages both level components and warns if either is inconsistent.
                        // B&R below does the same.
                        case BravodexModes.MEASURE_LEVELS_TBANDR:
                            {
                                List<BravodexLevelsResult> rets = new List<BravodexLevelsResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Levels != null)
                                    {
                                        rets.Add(m.Levels);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Horizontal, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2a = rets.AverageAndTest(
                                    item => item.Vertical, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexLevelsResult r = new BravodexLevelsResult();
                                r.Vertical = ret2a.Item1;
                                r.Horizontal = ret2.Item1;
                                r.AddAverageWarning(ret2a.Item2);
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2 || ret2a.Item2;
                                ret.Levels = r;
                            }
                            break;
                        case BravodexModes.MEASURE_LEVELS_BANDR:
                            {
                                List<BravodexLevelsResult> rets = new List<BravodexLevelsResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Levels != null)
                                    {
                                        rets.Add(m.Levels);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Horizontal, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2a = rets.AverageAndTest(
                                    item => item.Vertical, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexLevelsResult r = new BravodexLevelsResult();
                                r.Vertical = ret2a.Item1;
                                r.Horizontal = ret2.Item1;
                                r.AddAverageWarning(ret2a.Item2);
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2 || ret2a.Item2;
                                ret.Levels = r;
                            }
                            break;
                        // Polygonal gradient averages only the gradient. Generic below also
                        // averages the horizontal component, and footprint averages vertical and
                        // horizontal but not the gradient.
                        case BravodexModes.AREA_POLYGONAL:
                            {
                                List<BravodexGradientResult> rets = new List<BravodexGradientResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Gradient != null)
                                    {
                                        rets.Add(m.Gradient);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Gradient, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexGradientResult r = new BravodexGradientResult();
                                r.Gradient = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Gradient = r;
                            }
                            break;
                        case BravodexModes.AREA_GENERIC:
                            {
                                List<BravodexGradientResult> rets = new List<BravodexGradientResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Gradient != null)
                                    {
                                        rets.Add(m.Gradient);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Gradient, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2a = rets.AverageAndTest(
                                    item => item.Horizontal, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexGradientResult r = new BravodexGradientResult();
                                r.Gradient = ret2.Item1;
                                r.Horizontal = ret2a.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                r.AddAverageWarning(ret2a.Item2);
                                // Non-short-circuit OR on two bools; the result matches ||.
                                ret.FlagWarning = ret2.Item2 | ret2a.Item2;
                                ret.Gradient = r;
                            }
                            break;
                        case BravodexModes.AREA_FOOTPRINT:
                            {
                                List<BravodexGradientResult> rets = new List<BravodexGradientResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Gradient != null)
                                    {
                                        rets.Add(m.Gradient);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Vertical, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2a = rets.AverageAndTest(
                                    item => item.Horizontal, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexGradientResult r = new BravodexGradientResult();
                                r.Vertical = ret2.Item1;
                                r.Horizontal = ret2a.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                r.AddAverageWarning(ret2a.Item2);
                                ret.FlagWarning = ret2.Item2 | ret2a.Item2;
                                ret.Gradient = r;
                            }
                            break;
                        case BravodexModes.HEIGHTDIFF:
                            {
                                List<BravodexHeightDiffResult> rets = new List<BravodexHeightDiffResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Height != null)
                                    {
                                        rets.Add(m.Height);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Distance, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexHeightDiffResult r = new BravodexHeightDiffResult();
                                r.Distance = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Height = r;
                            }
                            break;
                        case BravodexModes.PIPERUN:
                            {
                                List<BravodexPiperunResult> rets = new List<BravodexPiperunResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Piperun != null)
                                    {
                                        rets.Add(m.Piperun);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Distance, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexPiperunResult r = new BravodexPiperunResult();
                                r.Distance = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Piperun = r;
                            }
                            break;
                        case BravodexModes.CIRCLE_CIRCLE2:
                            {
                                List<BravodexCircleResult> rets = new List<BravodexCircleResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Circle != null)
                                    {
                                        rets.Add(m.Circle);
                                    }
                                }
                                // Only the field chosen by CircleResultMode is averaged; the other
                                // fields of the new circle keep their defaults. Confidence is the
                                // lowest of the inputs, so one weak fit lowers the average's
                                // confidence. At least one input must carry a circle, because Min
                                // has no value for an empty list.
                                ret.Circle = new BravodexCircleResult();
                                Tuple<double, bool> ret2;
                                switch (GlobalItems.S.CircleResultMode)
                                {
                                    case 0:
                                    default:
                                        ret2 = rets.AverageAndTest(
                                            item => item.Radius, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                        ret.Circle.Radius = ret2.Item1;
                                        break;
                                    case 1:
                                        ret2 = rets.AverageAndTest(
                                            item => item.Diameter, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                        ret.Circle.Diameter = ret2.Item1;
                                        break;
                                    case 2:
                                        ret2 = rets.AverageAndTest(
                                            item => item.Circumference, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                        ret.Circle.Circumference = ret2.Item1;
                                        break;
                                    case 3:
                                        ret2 = rets.AverageAndTest(
                                            item => item.Area, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                        ret.Circle.Area = ret2.Item1;
                                        break;
                                }
                                ret.Circle.Confidence = rets.Min(item => item.Confidence);
                                ret.Circle.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                            }
                            break;
                        case BravodexModes.CIRCLE_CIRCLE3:
                            {
                                List<BravodexCircleResult> rets = new List<BravodexCircleResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Circle != null)
                                    {
                                        rets.Add(m.Circle);
                                    }
                                }
                                // Arc averaging mirrors the circle case, selected by
                                // ArcResultMode, with the degree floor used only for the arc
                                // angle.
                                ret.Circle = new BravodexCircleResult();
                                Tuple<double, bool> ret2;
                                switch (GlobalItems.S.ArcResultMode)
                                {
                                    case 0:
                                    default:
                                        ret2 = rets.AverageAndTest(
                                            item => item.ArcLength, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                        ret.Circle.ArcLength = ret2.Item1;
                                        break;
                                    case 1:
                                        ret2 = rets.AverageAndTest(
                                            item => item.ArcAngle, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_DEG);
                                        ret.Circle.ArcAngle = ret2.Item1;
                                        break;
                                    case 2:
                                        ret2 = rets.AverageAndTest(
                                            item => item.SegmentArea, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                        ret.Circle.SegmentArea = ret2.Item1;
                                        break;
                                    case 3:
                                        ret2 = rets.AverageAndTest(
                                            item => item.ChordLength, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                        ret.Circle.ChordLength = ret2.Item1;
                                        break;
                                    case 4:
                                        ret2 = rets.AverageAndTest(
                                            item => item.Radius, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                        ret.Circle.Radius = ret2.Item1;
                                        break;
                                }
                                ret.Circle.Confidence = rets.Min(item => item.Confidence);
                                ret.Circle.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                            }
                            break;
                        case BravodexModes.OBJECT_THICKNESS:
                            {
                                List<BravodexPerpendicularResult> rets = new List<BravodexPerpendicularResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Perpendicular != null)
                                    {
                                        rets.Add(m.Perpendicular);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Distance, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexPerpendicularResult r = new BravodexPerpendicularResult();
                                r.Distance = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Perpendicular = r;
                            }
                            break;
                        case BravodexModes.AREA_RECTANGULAR_3D:
                            {
                                List<BravodexRectangleAreaResult> rets = new List<BravodexRectangleAreaResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.RectangleArea != null)
                                    {
                                        rets.Add(m.RectangleArea);
                                    }
                                }
                                // The area is averaged on its own, not computed from the averaged
                                // sides. Rectangles of 2 × 3 = 6 and 2.2 × 3.2 = 7.04 give a mean
                                // area of 6.52, while the mean sides give 2.1 × 3.1 = 6.51. A
                                // spread in any of the three raises one shared warning.
                                Tuple<double, bool> ret2x = rets.AverageAndTest(
                                    item => item.X, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2y = rets.AverageAndTest(
                                    item => item.Y, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Area, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexRectangleAreaResult r = new BravodexRectangleAreaResult();
                                r.X = ret2x.Item1;
                                r.Y = ret2y.Item1;
                                r.Area = ret2.Item1;
                                r.AddAverageWarning(ret2x.Item2 || ret2y.Item2 || ret2.Item2);
                                ret.FlagWarning = ret2x.Item2 || ret2y.Item2 || ret2.Item2;
                                ret.RectangleArea = r;
                            }
                            break;
                        case BravodexModes.AREA_RECTANGULAR_FOOTPRINT:
                            {
                                List<BravodexRectangleAreaResult> rets = new List<BravodexRectangleAreaResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.RectangleArea != null)
                                    {
                                        rets.Add(m.RectangleArea);
                                    }
                                }
                                // The footprint rectangle averages only its sides; Area is left
                                // unset on the new object.
                                Tuple<double, bool> ret2x = rets.AverageAndTest(
                                    item => item.X, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2y = rets.AverageAndTest(
                                    item => item.Y, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexRectangleAreaResult r = new BravodexRectangleAreaResult();
                                r.X = ret2x.Item1;
                                r.Y = ret2y.Item1;
                                r.AddAverageWarning(ret2x.Item2 || ret2y.Item2);
                                ret.FlagWarning = ret2x.Item2 || ret2y.Item2;
                                ret.RectangleArea = r;
                            }
                            break;
                        case BravodexModes.VOLUME:
                            {
                                List<BravodexVolumeResult> rets = new List<BravodexVolumeResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Volume != null)
                                    {
                                        rets.Add(m.Volume);
                                    }
                                }
                                // All three dimensions and the volume are averaged separately,
                                // again without recomputing the volume from the averaged sides,
                                // and any inconsistency raises one shared warning.
                                Tuple<double, bool> ret2x = rets.AverageAndTest(
                                    item => item.X, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2y = rets.AverageAndTest(
                                    item => item.Y, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2z = rets.AverageAndTest(
                                    item => item.Z, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2v = rets.AverageAndTest(
                                    item => item.Volume, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexVolumeResult r = new BravodexVolumeResult();
                                r.X = ret2x.Item1;
                                r.Y = ret2y.Item1;
                                r.Z = ret2z.Item1;
                                r.Volume = ret2v.Item1;
                                r.AddAverageWarning(ret2x.Item2 || ret2y.Item2 || ret2z.Item2 || ret2v.Item2);
                                ret.FlagWarning = ret2x.Item2 || ret2y.Item2 || ret2z.Item2 || ret2v.Item2;
                                ret.Volume = r;
                            }
                            break;
                        // Both components are averaged, but only the vertical spread test counts
                        // for height mode. Distance mode below counts only the horizontal test.
                        case BravodexModes.MEASURE_LEVELS_HEIGHT:
                            {
                                List<BravodexLevelsResult> rets = new List<BravodexLevelsResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Levels != null)
                                    {
                                        rets.Add(m.Levels);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Horizontal, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2a = rets.AverageAndTest(
                                    item => item.Vertical, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexLevelsResult r = new BravodexLevelsResult();
                                r.Vertical = ret2a.Item1;
                                r.Horizontal = ret2.Item1;
                                r.AddAverageWarning(ret2a.Item2);
                                ret.FlagWarning = ret2a.Item2;
                                ret.Levels = r;
                            }
                            break;
                        case BravodexModes.MEASURE_LEVELS_DISTANCE:
                            {
                                List<BravodexLevelsResult> rets = new List<BravodexLevelsResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Levels != null)
                                    {
                                        rets.Add(m.Levels);
                                    }
                                }
                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.Horizontal, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);
                                Tuple<double, bool> ret2a = rets.AverageAndTest(
                                    item => item.Vertical, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_M);

                                BravodexLevelsResult r = new BravodexLevelsResult();
                                r.Vertical = ret2a.Item1;
                                r.Horizontal = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Levels = r;
                            }
                            break;
                        case BravodexModes.ANGLE_DIGI_LEVEL:
                            // DigitalLevelMode 0 averages the flat angle; any other value averages
                            // the notch angle.
                            if(GlobalItems.S.DigitalLevelMode==0)
                            {
                                List<BravodexAngularResult> rets = new List<BravodexAngularResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Angle != null)
                                    {
                                        rets.Add(m.Angle);
                                    }
                                }
                                BravodexAngularResult r;

                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.AngleFlat, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_DEG);
                                r = new BravodexAngularResult();
                                r.AngleFlat = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Angle = r;
                            }
                            else
                            {
                                List<BravodexAngularResult> rets = new List<BravodexAngularResult>();
                                foreach (Measurement m in measurements)
                                {
                                    if (m.Angle != null)
                                    {
                                        rets.Add(m.Angle);
                                    }
                                }
                                BravodexAngularResult r;

                                Tuple<double, bool> ret2 = rets.AverageAndTest(
                                    item => item.AngleNotch, AVERAGE_THRESHOLD, AVERAGE_MINIMUM_DEG);
                                r = new BravodexAngularResult();
                                r.AngleNotch = ret2.Item1;
                                r.AddAverageWarning(ret2.Item2);
                                ret.FlagWarning = ret2.Item2;
                                ret.Angle = r;
                            }
                            break;
                        // Path-type modes have no per-field average. The mean of the inputs' Value
                        // is stored and read back through _flagNoResult. FlagWarning stays false
                        // here, so no inconsistency warning is added for them.
                        case BravodexModes.TRAJECTORY:
                        case BravodexModes.DIM_MEASUREMENT:
                        case BravodexModes.TRACE:
                        case BravodexModes.AREA_POLYGONAL_2D:
                        case BravodexModes.DIGITAL_LEVEL:
                        default:
                            ret._value = measurements.Average(item => item.Value);
                            noResult = true;
                            break;
                    }
                    //If there's an error, replace the result with an average and add an "unreliable" warning
                    ret.ConsolidateWarningsForIndiMeasurements(measurements, ret.FlagWarning);
                    // Consolidation has already replaced FlagWarning with "any consolidated
                    // warning", so FlagBadAverage is also true when the inputs merely carried
                    // their own warnings. _flagNoResult ends true only for the Value-averaged
                    // modes, so the others read the new sub-results.
                    ret.FlagAverage = true;
                    ret.FlagBadAverage = ret.FlagWarning;

                    //Keep the plain value flag only where no combined result was built
                    ret._flagNoResult = noResult;
                }
            }
            // Reached only for a null or empty input list.
            if(ret==null)
            {
                ret = new Measurement(0, true, GlobalItems.BravodexMode);
                ret.FlagAverage = true;
                ret.FlagZeroAverage = true;
            }
            return ret;
        }

        /// <summary>
        /// Merges the consolidated warnings of every input and drops user-guide tips, since those
        /// belong to single steps. When asked, it adds an inconsistency warning: at ERROR level
        /// with the unreliable detail if any merged warning is an ERROR, and at NOTICE level
        /// otherwise. It then sets FlagWarning whenever any warning remains, with Status following
        /// it.
        /// </summary>
        void ConsolidateWarningsForIndiMeasurements(List<Measurement> measurements, bool addAverageWarning)
        {
            List<BravodexWarning> _warnings = new List<BravodexWarning>();
            foreach (Measurement m in measurements)
            {
                _warnings.AddRange(m.ConsolidatedWarnings);
            }

            //Remove step warnings
            _warnings.RemoveAll(item => item.WarningType == BravodexWarning.BravodexWarningType.TIP_USER_GUIDE);

            if (addAverageWarning)
            {
                bool containsError = _warnings.Count(item => item.Level == BravodexWarning.WarningLevel.ERROR) > 0;
                BravodexWarning w = new BravodexWarning()
                {
                    WarningType = BravodexWarning.BravodexWarningType.GENERIC_INCONSISTENT_MEASUREMENT,
                    Level = containsError ? BravodexWarning.WarningLevel.ERROR : BravodexWarning.WarningLevel.NOTICE,
                    LevelDetail = containsError ? (int)ErrorLevel.MOD_UNRELIABLE : (int)ErrorLevel.MOD_OK
                };
                _warnings.Add(w);
            }
            // An empty merge gives an empty list instead of calling ConsolidateAndSort, so the
            // index checks below need a count first.
            if (_warnings.Count == 0)
            {
                ConsolidatedWarnings = new List<BravodexWarning>();
            }
            else
            {
                ConsolidatedWarnings = _warnings.ConsolidateAndSort();
            }

            WarningIdx = 0;
            if (ConsolidatedWarnings.Count > 1 && ConsolidatedWarnings[0].WarningType == BravodexWarning.BravodexWarningType.TIP_USER_GUIDE)
            {
                UtilityClass.BuildSummaryString(ConsolidatedWarnings[0]);
            }
            FlagWarning = ConsolidatedWarnings.Count > 0;
            Status = FlagWarning ? MeasurementStatus.Poor : MeasurementStatus.OK;
        }

        public bool IsAngular()
        {
            return FlagAngularMeasurement;
        }

        /// <summary>
        /// True when the result has more than one point. Any exception in the check also returns
        /// true, which includes averaged and plain-value instances whose ResultMk3 is null.
        /// </summary>
        public bool IsMultiStep()
        {
            bool ret = false;

            try
            {
                if (ResultMk3.Points.Count > 1)
                {
                    ret = true; ;
                }
            }
            catch (Exception ex)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Only ERROR and NOTICE entries in the raw list count, so a measurement with tips alone is
        /// good here even though its Status is Poor.
        /// </summary>
        public bool IsGood()
        {
            return Warnings.Count(item => item.Level == BravodexWarning.WarningLevel.ERROR || item.Level == BravodexWarning.WarningLevel.NOTICE) == 0;
        }

        /// <summary>
        /// Copies each result point into a CAD point, picks a file base name and a share label by
        /// mode, lets a caller-supplied name override both, writes the file in the requested
        /// format, stores the path globally and passes it to the share helper. It does nothing when
        /// the result has no points.
        /// </summary>
        public void ExportCAD(AppCompatActivity aca, int format, bool open, string name = "", bool planView = true)
        {
            if (ResultMk3.Points != null && ResultMk3.Points.Count > 0)
            {
                List<BravodexCADPoint> xyz = new List<BravodexCADPoint>();

                foreach(BravodexPoint p in ResultMk3.Points)
                {
                    BravodexCADPoint cadPoint = new BravodexCADPoint();
                    cadPoint.xyz[0] = p.XYZ[0];
                    cadPoint.xyz[1] = p.XYZ[1];

                    // In 2D polygon mode, Z is not copied, so each CAD point keeps the Z it was
                    // created with. This test reads the result's own Mode, not this instance's.
                    if (ResultMk3.Mode != BravodexModes.AREA_POLYGONAL_2D)
                    {
                        cadPoint.xyz[2] = p.XYZ[2];
                    }
                    xyz.Add(cadPoint);
                }

                string fn;
                String appname;

                switch (Mode)
                {
                    case BravodexModes.DIM_MEASUREMENT:
                        fn = "Bravodex_3DDraw";
                        appname = "Bravodex3D ";
                        break;
                    case BravodexModes.TRACE:
                        fn = "Bravodex_Trace";
                        appname = "Bravodex3D ";
                        break;
                    case BravodexModes.AREA_POLYGONAL_2D:
                        fn = "Bravodex_2DDraw";
                        appname = "Bravodex ";
                        break;
                    case BravodexModes.CIRCLE_CIRCLE2:
                        fn = "Bravodex_Circle";
                        appname = "Bravodex Circle ";
                        break;
                    case BravodexModes.CIRCLE_CIRCLE3:
                        fn = "Bravodex_Arc";
                        appname = "Bravodex Arc ";
                        break;
                    default:
                        fn = "Bravodex";
                        appname = "Bravodex ";
                        break;
                }

                // The cleaned name replaces the file base only when something is left after
                // illegal characters are removed. The share label always uses the name as given.
                if (!String.IsNullOrEmpty(name))
                {
                    string fn_clean = UtilityClass.RemoveIllegalsInFilename(name);
                    if (!String.IsNullOrEmpty(fn_clean))
                    {
                        fn = fn_clean;
                    }
                    appname = name + " ";
                }

                string FilePath = "";
                // An unlisted format leaves FilePath as the empty string, which is still stored
                // and handed to ShareCAD.
                switch (format)
                {
                    case (int)CADFormat.DXF3D:
                        fn += ".DXF";
                        appname += "DXF";
                        FilePath = BravodexCAD.GenerateDXF(xyz, GlobalItems.Unit_LinearExport, fn);
                        break;
                    case (int)CADFormat.DXF2D:
                        fn += ".DXF";
                        appname += "DXF-2D";
                        FilePath = BravodexCAD.GenerateDXF2D(xyz, GlobalItems.Unit_LinearExport, fn);
                        break;
                    case (int)CADFormat.CSV3D:
                    // Both CSV formats produce the same file.
                    case (int)CADFormat.CSVNANO:
                        fn += ".CSV";
                        appname += "CSV";
                        FilePath = BravodexCAD.GenerateCSV(xyz, false, GlobalItems.Unit_LinearExport, fn);
                        break;
                    // The arc/circle format writes the fitted shape from radius and angles rather
                    // than from the points, so Circle must be set. A positive sweep passes start
                    // then finish; otherwise the two are passed swapped. A full circle spans 0 to
                    // 360.
                    case (int)CADFormat.RAW_ARC_CIRCLE:
                        fn += ".DXF";
                        appname += "DXF-2D";
                        if(Mode==BravodexModes.CIRCLE_CIRCLE3)
                        {
                            if(Circle.ArcAngleSweep>0)
                            {
                                FilePath = BravodexCAD.GenerateDXF(Circle.Radius, Circle.ArcAngleStart, Circle.ArcAngleFinish, GlobalItems.Unit_LinearExport, fn);
                            }
                            else
                            {
                                FilePath = BravodexCAD.GenerateDXF(Circle.Radius, Circle.ArcAngleFinish, Circle.ArcAngleStart, GlobalItems.Unit_LinearExport, fn);
                            }
                        }
                        else
                        {
                            FilePath = BravodexCAD.GenerateDXF(Circle.Radius, 0, 360, GlobalItems.Unit_LinearExport, fn);
                        }
                        break;
                }

                GlobalItems.FilenameExport3D = FilePath;
                UtilityClass.ShareCAD(aca, FilePath, appname);
            }
        }

        /// <summary>
        /// Marks the measurement complete and, when addTools is true, adds auto-ignore, a
        /// start-to-finish merge and square-up as the mode's settings ask. It refetches whenever
        /// anything changed, and always does so on the first completion, so the re-measure warnings
        /// and the history update run then. With addTools false, as in Import, nothing is
        /// refetched, FlagWarning stays false and Status ends OK.
        /// </summary>
        public void MeasurementCompleted(bool addTools=true)
        {
            bool firstCompleted = !FlagCompleted;

            FlagCompleted = true;
            // Cleared first, so the final Status follows the refetch or the recount, not an
            // earlier value.
            FlagWarning = false;
            if (addTools)
            {
                bool addedTool = false;

                if (firstCompleted)
                {
                    //Force the re-measure warnings to occur
                    addedTool = true;
                }

                if(UtilityClass.GetAutoIgnore(Mode))
                {
                    ResultMk3.FlagAutoIgnore = true;
                    addedTool = true;
                }
                if (UtilityClass.GetAutoJoin(Mode))
                {
                    // The merge needs an error of at most 2% and at least 3 points. At 1.5% error
                    // with 5 points the first and last points are merged; at 3% they are not, and
                    // Value then reports the running distance.
                    if (ResultMk3.ErrorPercentage <= 2 && ResultMk3.Points.Count > 2)
                    {
                        //Add automatic merge of first and last points unless disabled
                        BravodexMergePointsTool resultTool = new BravodexMergePointsTool(ResultMk3.Points[0], ResultMk3.Points.Last());
                        ResultMk3.AddTool(resultTool);
                        addedTool = true;
                    }
                }

                //Check if we need to add a square up strategy
                if(UtilityClass.GetAutoSquareUp(Mode))
                {
                    ResultMk3.AddTool(new BravodexSquareUpTool(UtilityClass.GetSquareUpAngle()));
                    addedTool = true;
                }
                // Refetching changes the sub-results and warnings, so it must run after all tools
                // are on the result.
                if (addedTool)
                {
                    UpdateSpecificResultsMk3(firstCompleted);
                }
                else
                {
                    // A later completion that added no tool recounts the existing warnings without
                    // refetching.
                    FlagWarning = Warnings.Count > 0;
                    if(FlagWarning)
                    {
                        Status = MeasurementStatus.Poor;
                    }
                }
            }
            // Final Status for every path. With addTools false it is always OK.
            Status = FlagWarning ? MeasurementStatus.Poor : MeasurementStatus.OK;
        }

        public bool IsMeasuring()
        {
            return !FlagCompleted;
        }

        /// <summary>
        /// Builds a flat JSON summary: the given mode string, the mode's figures, FlagWarning, and
        /// the warning type codes when flagged. Lengths are rounded to 4 places, angles, gradients
        /// and confidence to 2, areas to 7 and volume to 10. Levels, gradient, volume and rectangle
        /// modes write zeros when their sub-result is missing. Circle and path modes need Circle or
        /// ResultMk3 to be set.
        /// </summary>
        public JObject GetJsonObject(string modeString)
        {
            JObject ret = new JObject();

            ret.Add("Mode", modeString);

            switch (Mode)
            {
                case BravodexModes.OBJECT_LINE:
                    ret.Add("Distance", System.Math.Round(Value, 4));
                    // P2P and E2E are written as 1/0 complements taken from the current setting,
                    // not from the sub-result actually held.
                    ret.Add("P2P", GlobalItems.S.FlagObjPoint2Point?1:0);
                    ret.Add("E2E", GlobalItems.S.FlagObjPoint2Point ? 0 : 1);
                    break;
                case BravodexModes.HEIGHTDIFF:
                    ret.Add("HeightDiff", System.Math.Round(Value, 4));
                    break;
                case BravodexModes.OBJECT_THICKNESS:
                    ret.Add("Thickness", System.Math.Round(Value, 4));
                    break;
                case BravodexModes.PIPERUN:
                    ret.Add("Distance", System.Math.Round(Value, 4));
                    break;
                case BravodexModes.TRAJECTORY:
                    ret.Add("CurveLength", System.Math.Round(Value, 4));
                    break;
                case BravodexModes.ANGLE_CONSTRUCTION:
                case BravodexModes.ANGLE_SURVEY:
                    ret.Add("Angle", System.Math.Round(Value, 2));
                    break;
                case BravodexModes.ANGLE_DIGI_LEVEL:
                    ret.Add("Angle", System.Math.Round(Value, 2));
                    ret.Add("FlatHorizon", GlobalItems.S.DigitalLevelMode == 0 ? 1 : 0);
                    ret.Add("NotchHorizon", GlobalItems.S.DigitalLevelMode == 0 ? 0 : 1);
                    break;
                case BravodexModes.MEASURE_LEVELS_DISTANCE:
                case BravodexModes.MEASURE_LEVELS_HEIGHT:
                case BravodexModes.MEASURE_LEVELS_BANDR:
                case BravodexModes.MEASURE_LEVELS_TBANDR:
                    if (Levels != null)
                    {
                        ret.Add("HDistance", System.Math.Round(Levels.Horizontal, 4));
                        ret.Add("VDistance", System.Math.Round(Levels.Vertical, 4));
                    }
                    else
                    {
                        ret.Add("HDistance", 0);
                        ret.Add("VDistance", 0);
                    }
                    break;
                case BravodexModes.AREA_POLYGONAL:
                case BravodexModes.AREA_GENERIC:
                    if (Gradient != null)
                    {
                        ret.Add("HeightDiff", System.Math.Round(Gradient.Vertical, 4));
                        ret.Add("Distance", System.Math.Round(Gradient.Distance, 4));
                        ret.Add("Horizontal", System.Math.Round(Gradient.Horizontal, 4));
                        ret.Add("Gradient", System.Math.Round(Gradient.Gradient, 2));
                    }
                    else
                    {
                        ret.Add("HeightDiff", 0);
                        ret.Add("Distance", 0);
                        ret.Add("Horizontal", 0);
                        ret.Add("Gradient", 0);
                    }
                    break;
                case BravodexModes.AREA_FOOTPRINT:
                    if (Gradient != null)
                    {
                        ret.Add("Rise", System.Math.Round(Gradient.Vertical, 4));
                        ret.Add("Run", System.Math.Round(Gradient.Horizontal, 4));
                        ret.Add("Distance", System.Math.Round(Gradient.Distance, 4));
                        ret.Add("Gradient", System.Math.Round(Gradient.Gradient, 2));
                    }
                    else
                    {
                        ret.Add("Rise", 0);
                        ret.Add("Run", 0);
                        ret.Add("Distance", 0);
                        ret.Add("Gradient", 0);
                    }
                    break;
                case BravodexModes.VOLUME:
                    if (Volume != null)
                    {
                        ret.Add("X", System.Math.Round(Volume.X, 4));
                        ret.Add("Y", System.Math.Round(Volume.Y, 4));
                        ret.Add("Z", System.Math.Round(Volume.Z, 4));
                        ret.Add("Volume", System.Math.Round(Volume.Volume, 10));
                    }
                    else
                    {
                        ret.Add("X", 0);
                        ret.Add("Y", 0);
                        ret.Add("Z", 0);
                        ret.Add("Volume", 0);
                    }
                    break;
                case BravodexModes.AREA_RECTANGULAR_3D:
                case BravodexModes.AREA_RECTANGULAR_FOOTPRINT:
                    if (RectangleArea != null)
                    {
                        ret.Add("X", System.Math.Round(RectangleArea.X, 4));
                        ret.Add("Y", System.Math.Round(RectangleArea.Y, 4));
                        if (Mode != BravodexModes.AREA_RECTANGULAR_FOOTPRINT)
                        {
                            ret.Add("Area", System.Math.Round(RectangleArea.Area, 7));
                        }
                    }
                    else
                    {
                        ret.Add("X", 0);
                        ret.Add("Y", 0);
                        if (Mode != BravodexModes.AREA_RECTANGULAR_FOOTPRINT)
                        {
                            ret.Add("Area", 0);
                        }
                    }
                    break;
                case BravodexModes.POINT_TO_POINT:
                    ret.Add("Distance", System.Math.Round(Value, 4));
                    ret.Add("P2P", GlobalItems.S.FlagSpaceP2P?1:0);
                    ret.Add("Perpendicular", GlobalItems.S.FlagSpaceP2P ? 0 : 1);
                    break;
                case BravodexModes.DIM_MEASUREMENT:
                case BravodexModes.AREA_POLYGONAL_2D:
                case BravodexModes.TRACE:
                    // The points go in as a JSON string inside the object, not as a nested array.
                    // Area is added only outside PLAN projection and is NaN when no closed polygon
                    // was fetched.
                    ret.Add("Points", JsonConvert.SerializeObject(UtilityClass.Round(ResultMk3.Points.ExportXYZ(), 4)));
                    ret.Add("Projection", UtilityClass.ProjectModeString(ResultMk3.ProjectionMode));
                    ret.Add("Distance", System.Math.Round(Value, 4));
                    if (ResultMk3.ProjectionMode != BravodexProjection2D.ProjectionModeEnum.PLAN)
                    {
                        ret.Add("Area", System.Math.Round(Area, 7));
                    }

                    if(Mode == BravodexModes.TRACE)
                    {
                        //Add pause points
                        List<int> indiPointIndexes = new List<int>();
                        // Indexes count positions in the full point list, and only pause points
                        // are recorded. The key is omitted when there are none.
                        for (int i = 0; i < ResultMk3.Points.Count; i++)
                        {
                            if (ResultMk3.Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.PAUSE)
                            {
                                indiPointIndexes.Add(i);
                            }
                        }
                        if (indiPointIndexes.Count > 0)
                        {
                            ret.Add("PausePointIndexes", JsonConvert.SerializeObject(indiPointIndexes));
                        }
                    }
                    break;
                case BravodexModes.DIGITAL_LEVEL:
                    break;
                case BravodexModes.CIRCLE_CIRCLE2:
                    ret.Add("Radius", System.Math.Round(Circle.Radius, 4));
                    ret.Add("Diameter", System.Math.Round(Circle.Diameter, 4));
                    ret.Add("Circumference", System.Math.Round(Circle.Circumference, 4));
                    ret.Add("Area", System.Math.Round(Circle.Area, 7));
                    ret.Add("Confidence", System.Math.Round(Circle.Confidence, 2));
                    break;
                case BravodexModes.CIRCLE_CIRCLE3:
                    ret.Add("ArcLength", System.Math.Round(Circle.ArcLength, 4));
                    ret.Add("ArcAngle", System.Math.Round(Circle.ArcAngle, 2));
                    ret.Add("SegmentArea", System.Math.Round(Circle.SegmentArea, 7));
                    ret.Add("ChordLength", System.Math.Round(Circle.ChordLength, 4));
                    ret.Add("Radius", System.Math.Round(Circle.Radius, 4));
                    ret.Add("Confidence", System.Math.Round(Circle.Confidence, 2));
                    break;
            }
            
            ret.Add("FlagWarning", FlagWarning);
            //Add blunder points
            if (FlagWarning)
            {
                List<int> warnings = new List<int>();
                foreach (BravodexWarning w in ConsolidatedWarnings)
                {
                    if (w.WarningType != BravodexWarning.BravodexWarningType.TIP_USER_GUIDE)
                    {
                        // User-guide tips are left out. For an int-based enum, GetHashCode gives
                        // the enum's numeric value, so the list carries type codes.
                        warnings.Add(w.WarningType.GetHashCode());
                    }
                }
                ret.Add("Warnings", JToken.FromObject(warnings));
            }

            return ret;
        }

        /// <summary>
        /// Serialises the state to a JSON string. The result is included only for non-averaged
        /// instances that have one. The later flags are written as "True"/"False" text and _value
        /// as invariant-culture text. Individual measurements are exported recursively and stored
        /// as one serialised list of strings, which Import decodes and imports one by one.
        /// </summary>
        public string Export()
        {
            JObject saveFile = new JObject();

            saveFile["TutMode"] = TutMode;
            saveFile["FlagAverage"] = FlagAverage;
            saveFile["FlagWarning"] = FlagWarning;
            saveFile["FlagBadAverage"] = FlagBadAverage;
            saveFile["DateTime"] = DateTime;
            saveFile["Mode"] = Mode.ToString();

            if (!FlagAverage && ResultMk3!=null)
            {
                saveFile["Result"] = ResultMk3.Export(GlobalItems.S.UserID);
            }

            saveFile["_flagComplete"] = FlagCompleted.ToString();
            saveFile["_flagNoResult"] = _flagNoResult.ToString();
            saveFile["_value"] = _value.ToString(CultureInfo.InvariantCulture);
            saveFile["MeasurementStatus"] = Status.ToString();
            saveFile["FlagManualFinish"] = FlagManualFinish.ToString();
            saveFile["FlagAngularMeasurement"] = FlagAngularMeasurement.ToString();

            if (IndiMeasurements != null)
            {
                List<string> indis = new List<string>();
                foreach (Measurement m in IndiMeasurements)
                {
                    indis.Add(m.Export());
                }
                saveFile["IndiMeasurements"] = JsonConvert.SerializeObject(indis);
            }

            return saveFile.ToString();
        }

        /// <summary>
        /// Rebuilds an instance from Export's output through the private constructor, so nothing is
        /// fetched and the sub-result fields and warning lists stay empty until
        /// UpdateSpecificResultsMk3 runs. Nested measurements are imported recursively with empty
        /// names. The mode name is parsed case-insensitively. The result is loaded only for
        /// non-averages, and auto-ignore is switched on when the mode's default asks for it.
        /// </summary>
        public static Measurement Import(string json, string name = "")
        {
            Measurement ret = new Measurement();

            JObject saveFile = JObject.Parse(json);

            ret.Name = name;
            ret.TutMode = (bool)saveFile["TutMode"];
            ret.FlagAverage = (bool)saveFile["FlagAverage"];
            ret.FlagWarning = (bool)saveFile["FlagWarning"];
            ret.FlagBadAverage = (bool)saveFile["FlagBadAverage"];
            ret.FlagCompleted = (bool)saveFile["_flagComplete"];
            ret._flagNoResult = (bool)saveFile["_flagNoResult"];
            ret.FlagManualFinish = (bool)saveFile["FlagManualFinish"];
            ret.FlagAngularMeasurement = (bool)saveFile["FlagAngularMeasurement"];

            ret.DateTime = (DateTime)saveFile["DateTime"];
            if(saveFile.ContainsKey("IndiMeasurements"))
            {
                List<string> _indis = JsonConvert.DeserializeObject<List<string>>(saveFile["IndiMeasurements"].ToString());
                ret.IndiMeasurements = new List<Measurement>();
                foreach(string _m in _indis)
                {
                    Measurement _mi = Measurement.Import(_m);
                    ret.IndiMeasurements.Add(_mi);
                }
            }
            ret.Mode = (BravodexModes)Enum.Parse(typeof(BravodexModes), saveFile["Mode"].ToString(), true);
            if (saveFile.ContainsKey("Result") && !ret.FlagAverage)
            {
                ret.ResultMk3 = BravodexResult.Import(saveFile["Result"].ToString(), GlobalItems.S.UserID, ret.Mode);
                if (UtilityClass.GetAutoIgnore(ret.Mode))
                {
                    ret.ResultMk3.FlagAutoIgnore = true;
                }
            }
            ret._value = (double)saveFile["_value"];
            // MeasurementCompleted(false) leaves FlagWarning false and Status OK. That is why both
            // are restored from the save right after it, and the order must stay this way.
            ret.MeasurementCompleted(false);
            ret.FlagWarning = (bool)saveFile["FlagWarning"];
            ret.Status = (MeasurementStatus)Enum.Parse(typeof(MeasurementStatus), saveFile["MeasurementStatus"].ToString(), true);
            ret.FromSaved = true;
            return ret;
        }

        public void ClearSavedStatus()
        {
            FromSaved = false;
        }

        public List<double[]> GetPoints3D(bool open=true)
        {
            return ResultMk3.Points.ExportXYZ();
        }

        /// <summary>
        /// Returns labelled coordinates in the current linear unit; an index with no point leaves
        /// all three entries null. For 3D points, indexes run through Points and then IgnorePoints:
        /// with 5 points and 2 ignored, 0–4 are points, 5–6 are ignored points and 7 gives nulls.
        /// Trace indexes only pause points. Circle, arc and 2D polygon fill just X and Y, so the Z
        /// entry stays null. Other modes return all nulls.
        /// </summary>
        public string[] GetPointCoordinateStrings(int pointIdx)
        {
            string[] ret = new string[3];
            string[] labels = { "X: ","Y: ","Z: "};

            if (ResultMk3 != null)
            {
                if (Mode == BravodexModes.DIM_MEASUREMENT)
                {
                    if (pointIdx < ResultMk3.Points.Count)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            ret[i] = labels[i] + GlobalItems.Unit_Linear.ConvertPlainText(ResultMk3.Points[pointIdx].XYZ[i]);
                        }
                    }
                    else
                    {
                        int pidx = pointIdx - ResultMk3.Points.Count;
                        if (pidx < ResultMk3.IgnorePoints.Count)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                ret[i] = labels[i] + GlobalItems.Unit_Linear.ConvertPlainText(ResultMk3.IgnorePoints[pidx].XYZ[i]);
                            }
                        }
                    }
                }
                else if(Mode == BravodexModes.TRACE)
                {
                    List<BravodexPoint> sensorPoints = ResultMk3.Points.FindAll(item => item.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.PAUSE);
                    if (pointIdx < sensorPoints.Count)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            ret[i] = labels[i] + GlobalItems.Unit_Linear.ConvertPlainText(sensorPoints[pointIdx].XYZ[i]);
                        }
                    }
                }
                else if (Mode == BravodexModes.CIRCLE_CIRCLE2 || Mode == BravodexModes.CIRCLE_CIRCLE3 || Mode == BravodexModes.AREA_POLYGONAL_2D)
                {
                    if (pointIdx < ResultMk3.Points.Count)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            ret[i] = labels[i] + GlobalItems.Unit_Linear.ConvertPlainText(ResultMk3.Points[pointIdx].XYZ[i]);
                        }
                    }
                    else
                    {
                        int pidx = pointIdx - ResultMk3.Points.Count;
                        if (pidx < ResultMk3.IgnorePoints.Count)
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                ret[i] = labels[i] + GlobalItems.Unit_Linear.ConvertPlainText(ResultMk3.IgnorePoints[pidx].XYZ[i]);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The circle getters below return NaN, and the centre getter returns null, when no circle
        /// sub-result is held.
        /// </summary>
        public double GetCircleRadius()
        {
            double dRet = double.NaN;

            if (Circle != null)
            {
                dRet = Circle.Radius;
            }

            return dRet;
        }

        public double GetCircleCircumference()
        {
            double dRet = double.NaN;

            if (Circle != null)
            {
                dRet = Circle.Circumference;
            }

            return dRet;
        }

        public double GetCircleDiamter()
        {
            double dRet = double.NaN;

            if (Circle != null)
            {
                dRet = Circle.Diameter;
            }

            return dRet;
        }

        public double GetCircleArea()
        {
            double dRet = double.NaN;

            if (Circle != null)
            {
                dRet = Circle.Area;
            } 

            return dRet;
        }

        public Tuple<double, double> GetCircleCentre()
        {
            Tuple<double, double> ret;

            if (Circle != null)
            {
                ret = new Tuple<double, double>(Circle.CentreX, Circle.CentreY);
            }
            else
            {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// NaN unless a closed polygon area was fetched.
        /// </summary>
        public double GetPolygonArea()
        {
            return Area;
        }

        /// <summary>
        /// The result's last-leg length, or NaN without a result.
        /// </summary>
        public double GetLastLegStep(bool planView)
        {
            double ret = double.NaN;
            if (ResultMk3 != null)
            {
                ret = ResultMk3.LastLegLength;
            }
            return ret;
        }

        public double GetStep(bool open, bool planView, int line)
        {
            double ret = double.NaN;

            if (ResultMk3 != null)
            {
                List<double> lengths = new List<double>();
                lengths.AddRange(ResultMk3.Lengths);

                if (Mode == BravodexModes.DIM_MEASUREMENT || Mode == BravodexModes.AREA_POLYGONAL_2D)
                {
                    lengths.Add(ResultMk3.LastLegLength);
                }

                if(lengths.Count >= line)
                {
                    ret = lengths[line - 1];
                }
            }

            return ret;
        }

        public double GetRise(int line)
        {
            double ret = double.NaN;
            if (ResultMk3 != null)
            {
                if (line == 0)
                {
                    ret = ResultMk3.Points.Last().XYZ[2] - ResultMk3.Points.First().XYZ[2];
                }
                else if (line < ResultMk3.Points.Count)
                {
                    ret = ResultMk3.Points[line].XYZ[2] - ResultMk3.Points[line - 1].XYZ[2];
                }
            }
            return ret;
        }

        public double GetRun(int line)
        {
            double ret = double.NaN;
            if (ResultMk3 != null)
            {
                double dX, dY;
                if (line == 0)
                {
                    dX = ResultMk3.Points.Last().XYZ[0] - ResultMk3.Points.First().XYZ[0];
                    dY = ResultMk3.Points.Last().XYZ[1] - ResultMk3.Points.First().XYZ[1];
                    ret = System.Math.Sqrt(dX * dX + dY * dY);
                }
                else if (line < ResultMk3.Points.Count)
                {
                    dX = ResultMk3.Points[line].XYZ[0] - ResultMk3.Points[line - 1].XYZ[0];
                    dY = ResultMk3.Points[line].XYZ[1] - ResultMk3.Points[line - 1].XYZ[1];
                    ret = System.Math.Sqrt(dX * dX + dY * dY);
                }
            }
            return ret;
        }

        /// <summary>
        /// Lists one entry per leg of the result for 2D polygons, 3D points and traces. When
        /// openPoints is set and the mode's last-leg setting is on, the closing leg is added. Each
        /// entry is the number alone, "Side n: value", or the value alone. With lengths [1, 2] and
        /// the last leg on, the labels run "Side 1", "Side 2", "Side 3". Other modes return an
        /// empty list. An exception returns whatever was built before it.
        /// </summary>
        public List<string> GetSidesText(bool planView=true, bool openPoints=true, bool includeLabel=true, bool labelOnly=false)
        {
            List<string> ret = new List<string>();

            if (ResultMk3 != null)
            {
                // While measuring, the closing leg is always eligible, whatever the caller passed.
                if (FlagCompleted == false)
                {
                    openPoints = true;
                }

                if (Mode == BravodexModes.AREA_POLYGONAL_2D)
                {
                    try
                    {
                        int sideCount = 1;
                        foreach (double d in ResultMk3.Lengths)
                        {
                            if (labelOnly)
                            {
                                ret.Add(sideCount.ToString());
                            }
                            else if (includeLabel)
                            {
                                ret.Add(String.Format("Side {0}: {1}", sideCount, GlobalItems.Unit_Linear.ConvertPlainText(d)));
                            }
                            else
                            {
                                ret.Add(String.Format("{0}", GlobalItems.Unit_Linear.ConvertPlainText(d)));
                            }
                            sideCount++;
                        }
                        if (openPoints)
                        {
                            if (GlobalItems.S.FlagPolygonLastLeg)
                            {
                                double lastLength = ResultMk3.LastLegLength;
                                if (labelOnly)
                                {
                                    ret.Add(sideCount.ToString());
                                }
                                else if (includeLabel)
                                {
                                    ret.Add(String.Format("Side {0}: {1}", sideCount, GlobalItems.Unit_Linear.ConvertPlainText(lastLength)));
                                }
                                else
                                {
                                    ret.Add(String.Format("{0}", GlobalItems.Unit_Linear.ConvertPlainText(lastLength)));
                                }
                                sideCount++;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //Swallow exception
                    }
                }
                else if (Mode == BravodexModes.DIM_MEASUREMENT)
                {
                    try
                    {
                        int sideCount = 1;
                        foreach (double d in ResultMk3.Lengths)
                        {
                            if (labelOnly)
                            {
                                ret.Add(sideCount.ToString());
                            }
                            else if (includeLabel)
                            {
                                ret.Add(String.Format("Side {0}: {1}", sideCount, GlobalItems.Unit_Linear.ConvertPlainText(d)));
                            }
                            else
                            {
                                ret.Add(String.Format("{0}", GlobalItems.Unit_Linear.ConvertPlainText(d)));
                            }
                            sideCount++;
                        }
                        if (openPoints)
                        {
                            if (GlobalItems.S.Flag3DPointsLastLeg)
                            {
                                double lastLength = ResultMk3.LastLegLength;
                                if (labelOnly)
                                {
                                    ret.Add(sideCount.ToString());
                                }
                                else if (includeLabel)
                                {
                                    ret.Add(String.Format("Side {0}: {1}", sideCount, GlobalItems.Unit_Linear.ConvertPlainText(lastLength)));
                                }
                                else
                                {
                                    ret.Add(String.Format("{0}", GlobalItems.Unit_Linear.ConvertPlainText(lastLength)));
                                }
                                sideCount++;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //Swallow exception
                    }
                }
                else if (Mode == BravodexModes.TRACE)
                {
                    try
                    {
                        int sideCount = 1;
                        foreach (double d in ResultMk3.Lengths)
                        {
                            if (labelOnly)
                            {
                                ret.Add(sideCount.ToString());
                            }
                            else if (includeLabel)
                            {
                                ret.Add(String.Format("Side {0}: {1}", sideCount, GlobalItems.Unit_Linear.ConvertPlainText(d)));
                            }
                            else
                            {
                                ret.Add(String.Format("{0}", GlobalItems.Unit_Linear.ConvertPlainText(d)));
                            }
                            sideCount++;
                        }
                        if (openPoints)
                        {
                            if (GlobalItems.S.Flag3DTrajLastLeg)
                            {
                                double lastLength = ResultMk3.LastLegLength;
                                if (labelOnly)
                                {
                                    ret.Add(sideCount.ToString());
                                }
                                else if (includeLabel)
                                {
                                    ret.Add(String.Format("Side {0}: {1}", sideCount, GlobalItems.Unit_Linear.ConvertPlainText(lastLength)));
                                }
                                else
                                {
                                    ret.Add(String.Format("{0}", GlobalItems.Unit_Linear.ConvertPlainText(lastLength)));
                                }
                                sideCount++;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //Swallow exception
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds the Android display text for this measurement. The branches from levels through
        /// the footprint rectangle test the app-wide GlobalItems.BravodexMode; the later branches
        /// test this instance's Mode. So an instance whose mode differs from the current global
        /// mode falls through to its own-mode branch or to plain linear text. twoLines places a
        /// CRLF where a line split is used.
        /// </summary>
        public Java.Lang.ICharSequence GetText(bool twoLines = false, bool showArea = false)
        {
            string split = twoLines ? "\r\n" : " ";
            if(showArea)
            {
                if(ResultMk3 != null)
                {
                    // Area text is allowed only when the shape was joined by a merge tool or the
                    // mode shows its last leg.
                    if (!ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool)))
                    {
                        if(!UtilityClass.GetShowLastLeg(Mode))
                        {
                            showArea = false;
                        }
                    }
                }
            }

            // Angle modes show Value in the user's angle unit and skip every other branch.
            if (FlagAngularMeasurement)
            {
                return GlobalItems.Unit_Angle.Convert(Value).MakeISpanned();
            }
            else
            {
                if (GlobalItems.BravodexMode == BravodexModes.MEASURE_LEVELS_BANDR)
                {
                    double levH = 0;
                    double levVabs = 0;
                    double levV = 0;

                    // Plain-value instances and those without the sub-result display zeros.
                    if (!_flagNoResult && Levels != null)
                    {
                        levH = Levels.Horizontal;
                        levV = Levels.Vertical;
                        levVabs = System.Math.Abs(levV);
                    }

                    // Shows the absolute horizontal figure, then an up or down arrow picked by the
                    // sign of the vertical, then its absolute size.
                    return TextUtils.ConcatFormatted(new SpannableString("↔ "), GlobalItems.Unit_Linear.Convert(System.Math.Abs(levH), false).MakeISpanned(), new SpannableString(split + (levV >= 0 ? "⬆ " : "⬇ ")), GlobalItems.Unit_Linear.Convert(levVabs).MakeISpanned());
                }
                else if (GlobalItems.BravodexMode == BravodexModes.MEASURE_LEVELS_HEIGHT)
                {
                    double levHabs = 0;
                    double levV = 0;

                    if (!_flagNoResult && Levels != null)
                    {
                        levV = Levels.Vertical;
                        levHabs = System.Math.Abs(levV);
                    }

                    string tip = "";
                    if (levV >= 0)
                    {
                        tip = "⬆️ ";
                    }
                    else
                    {
                        tip = "⬇️ ";
                    }

                    return TextUtils.ConcatFormatted(new SpannableString(tip), GlobalItems.Unit_Linear.Convert(levHabs).MakeISpanned());
                }
                else if (GlobalItems.BravodexMode == BravodexModes.MEASURE_LEVELS_DISTANCE)
                {
                    double levH = 0;

                    if (!_flagNoResult && Levels != null)
                    {
                        levH = Levels.Horizontal;
                    }

                    string tip = "";
                    if (levH >= 0)
                    {
                        tip = "➡️ ";
                    }
                    else
                    {
                        tip = "⬅️ ";
                    }

                    return TextUtils.ConcatFormatted(new SpannableString(tip), GlobalItems.Unit_Linear.Convert(System.Math.Abs(levH)).MakeISpanned());
                }
                else if (GlobalItems.BravodexMode == BravodexModes.AREA_POLYGONAL)
                { 

                    double grad = 0;

                    if (!_flagNoResult && Gradient != null)
                    {
                        grad = Gradient.Gradient;
                    }
                    // The sign of the gradient becomes the arrow and the number shown is its
                    // magnitude. Generic and footprint below follow the same pattern, with a
                    // horizontal figure added.
                    string tip = grad >= 0 ? "⬆️ " : "⬇️ ";
                    return TextUtils.ConcatFormatted(new SpannableString(tip), GlobalItems.Unit_Gradient.Convert(System.Math.Abs(grad)).MakeISpanned());
                }
                else if (GlobalItems.BravodexMode == BravodexModes.AREA_GENERIC)
                {
                    double grad = 0;
                    double hor = 0;

                    if (!_flagNoResult && Gradient != null)
                    {
                        grad = Gradient.Gradient;
                        hor = Gradient.Horizontal;
                    }
                    string tip = grad >= 0 ? "⬆️ " : "⬇️ ";
                    string split2 = split + "↔ ";

                    return TextUtils.ConcatFormatted(new SpannableString(tip), GlobalItems.Unit_Gradient.Convert(System.Math.Abs(grad)).MakeISpanned(), new SpannableString(split2), GlobalItems.Unit_Linear.Convert(hor).MakeISpanned());
                }
                else if (GlobalItems.BravodexMode == BravodexModes.AREA_FOOTPRINT)
                {
                    double rise = 0;
                    double run = 0;

                    if (!_flagNoResult && Gradient != null)
                    {
                        rise = Gradient.Vertical;
                        run = Gradient.Horizontal;
                    }
                    string tip = rise >= 0 ? "⬆️ " : "⬇️ ";
                    string split2 = split + "↔ ";

                    return TextUtils.ConcatFormatted(new SpannableString(tip), GlobalItems.Unit_Linear.Convert(System.Math.Abs(rise)).MakeISpanned(), new SpannableString(split2), GlobalItems.Unit_Linear.Convert(run).MakeISpanned());
                }
                else if (GlobalItems.BravodexMode == BravodexModes.MEASURE_LEVELS_TBANDR)
                {
                    double vert = 0;
                    double hor = 0;

                    if (!_flagNoResult && Levels != null)
                    {
                        hor = Levels.Horizontal;
                        vert = Levels.Vertical;
                    }
                    string split2 = "↕ ";
                    string tip;

                    if (hor >= 0)
                    {
                        tip = "➡️ ";
                    }
                    else
                    {
                        tip = "⬅️ ";
                    }

                    // Shows the vertical marker and the absolute vertical, then a right or left
                    // arrow picked by the sign of the horizontal, then its absolute size.
                    return TextUtils.ConcatFormatted(new SpannableString(split2), GlobalItems.Unit_Linear.Convert(System.Math.Abs(vert)).MakeISpanned(), new SpannableString(tip), GlobalItems.Unit_Linear.Convert(System.Math.Abs(hor)).MakeISpanned());
                }
                else if (GlobalItems.BravodexMode == BravodexModes.DIM_MEASUREMENT)
                {
                    // Shows the absolute distance, then the area when allowed, defined,
                    // non-negative and the shape is closed, then the error percentage in brackets
                    // after completion if enabled. Once a result exists, a merge tool on it
                    // decides closure instead of the close-path-ends setting. Trace below follows
                    // the same rules with its own settings.
                    double dist = 0;
                    double errPt = 0;
                    double area = 0;

                    bool flagClosePathEnds = GlobalItems.S.Flag3DPointsClosePathEnds;
                    if (!_flagNoResult)
                    {
                        if (ResultMk3 != null)
                        {
                            flagClosePathEnds = ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool));
                        }
                        dist = System.Math.Abs(Value);
                        errPt = ResultMk3.ErrorPercentage;
                        area = Area;
                    }
                    ISpanned distText = GlobalItems.Unit_Linear.Convert(dist)?.MakeISpanned();
                    string areaText = String.Empty;
                    if (showArea && !double.IsNaN(area) && area >= 0)
                    {
                        if (flagClosePathEnds || GlobalItems.S.Flag3DPointsLastLeg)
                        {
                            areaText = " " + GlobalItems.Unit_Area.Convert(area)?.ToString();
                        }
                    }

                    string errorPercent = String.Empty;
                    if (GlobalItems.S.Flag3DPointsShowError && FlagCompleted)
                    {
                        errorPercent = " (" + ZalleVik.Units.LinearPercentageUnit.ConvertPlainText(errPt) + ")";
                    }

                    return TextUtils.ConcatFormatted(distText, new SpannableString(areaText), new SpannableString(errorPercent));
                }
                else if (GlobalItems.BravodexMode == BravodexModes.TRACE)
                {
                    double dist = 0;
                    double errPt = 0;
                    double area = 0;

                    bool flagClosePathEnds = GlobalItems.S.Flag3DTrajClosePathEnds;
                    if (!_flagNoResult)
                    {
                        if (ResultMk3 != null)
                        {
                            flagClosePathEnds = ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool));
                        }
                        dist = System.Math.Abs(Value);
                        errPt = ResultMk3.ErrorPercentage;
                        area = Area;
                    }
                    ISpanned distText = GlobalItems.Unit_Linear.Convert(dist)?.MakeISpanned();
                    string areaText = String.Empty;
                    if (showArea && !double.IsNaN(area) && area >= 0)
                    {
                        if (flagClosePathEnds || GlobalItems.S.Flag3DTrajLastLeg)
                        {
                            areaText = " " + GlobalItems.Unit_Area.Convert(area)?.ToString();
                        }
                    }

                    string errorPercent = String.Empty;
                    if (GlobalItems.S.Flag3DTrajShowError && FlagCompleted)
                    {
                        errorPercent = " (" + ZalleVik.Units.LinearPercentageUnit.ConvertPlainText(errPt) + ")";
                    }

                    return TextUtils.ConcatFormatted(distText, new SpannableString(areaText), new SpannableString(errorPercent));
                }
                else if (GlobalItems.BravodexMode == BravodexModes.VOLUME)
                {
                    double x1 = 0;
                    double y1 = 0;
                    double z1 = 0;
                    double vol = 0;

                    if (!_flagNoResult && Volume != null)
                    {
                        x1 = Volume.X;
                        y1 = Volume.Y;
                        z1 = Volume.Z;
                        vol = Volume.Volume;
                    }

                    // Shows the three dimensions in the volume's component unit, then the volume
                    // in the volume unit, as X x Y x, a split, Z = V.
                    ISpanned volumeText = GlobalItems.Unit_Volume.ComponentUnit.Convert(x1, false)?.MakeISpanned();
                    ISpanned areaText = GlobalItems.Unit_Volume.ComponentUnit.Convert(y1, false)?.MakeISpanned();
                    ISpanned heightText = GlobalItems.Unit_Volume.ComponentUnit.Convert(z1, false)?.MakeISpanned();
                    ISpanned volText = GlobalItems.Unit_Volume.Convert(vol).MakeISpanned();

                    return TextUtils.ConcatFormatted(volumeText, new SpannableString(" x "), areaText, new SpannableString(" x" + split), heightText, new SpannableString(" = "), volText);
                }
                else if (GlobalItems.BravodexMode == BravodexModes.AREA_RECTANGULAR_3D)
                {
                    double x1 = 0;
                    double y1 = 0;
                    double area = 0;

                    if (!_flagNoResult && RectangleArea != null)
                    {
                        x1 = RectangleArea.X;
                        y1 = RectangleArea.Y;
                        area = RectangleArea.Area;
                    }

                    ISpanned side1Text = GlobalItems.Unit_Area.ComponentUnit.Convert(x1, false)?.MakeISpanned();
                    ISpanned side2Text = GlobalItems.Unit_Area.ComponentUnit.Convert(y1, false)?.MakeISpanned();
                    ISpanned areaText = GlobalItems.Unit_Area.Convert(area).MakeISpanned();

                    // An average, or a two-line request, moves the "= area" part onto its own
                    // line.
                    return TextUtils.ConcatFormatted(side1Text, new SpannableString(" x "), side2Text, ((FlagAverage || twoLines) ? new SpannableString("\r\n= ") : new SpannableString(" = ")), areaText);
                }
                else if (GlobalItems.BravodexMode == BravodexModes.AREA_RECTANGULAR_FOOTPRINT)
                {
                    double x1 = 0;
                    double y1 = 0;

                    if (!_flagNoResult && RectangleArea != null)
                    {
                        x1 = RectangleArea.X;
                        y1 = RectangleArea.Y;
                    }

                    ISpanned side1Text = GlobalItems.Unit_Linear.Convert(x1, false)?.MakeISpanned();
                    ISpanned side2Text = GlobalItems.Unit_Linear.Convert(y1, false)?.MakeISpanned();

                    return TextUtils.ConcatFormatted(side1Text, new SpannableString(" x "), side2Text);
                }
                else if (Mode == BravodexModes.OBJECT_LINE)
                {
                    return GlobalItems.Unit_Linear.Convert(Value).MakeISpanned();
                }
                else if (Mode == BravodexModes.POINT_TO_POINT)
                {
                    return GlobalItems.Unit_Linear.Convert(Value).MakeISpanned();
                }
                else if (Mode == BravodexModes.CIRCLE_CIRCLE2)
                {
                    Java.Lang.ICharSequence ret;
                    double conf = 0;
                    // Only result mode 3, the area, uses the area unit; every other setting
                    // formats Value as a length. When enabled, confidence is appended in brackets
                    // as a percentage, and it reads 0 when no circle is held.
                    switch (GlobalItems.S.CircleResultMode)
                    {
                        case 0:
                        case 1:
                        case 2:
                        default:
                            ret = GlobalItems.Unit_Linear.Convert(Value).MakeISpanned();
                            break;
                        case 3:
                            ret = GlobalItems.Unit_Area.Convert(Value).MakeISpanned();
                            break;
                    }

                    if (!_flagNoResult && Circle != null)
                    {
                        conf = Circle.Confidence;
                    }
                    if (GlobalItems.S.FlagShowConfidence)
                    {
                        ret = TextUtils.ConcatFormatted(ret, new SpannableString(" ("), ZalleVik.Units.LinearPercentageUnit.Convert(conf).MakeISpanned(), new SpannableString(")"));
                    }

                    return ret;
                }
                else if (Mode == BravodexModes.CIRCLE_CIRCLE3)
                {
                    Java.Lang.ICharSequence ret;
                    double conf = 0;

                    // Arc result mode 1 uses the angle unit and mode 2 the area unit; the
                    // remaining modes format Value as a length.
                    switch (GlobalItems.S.ArcResultMode)
                    {
                        case 0:
                            ret = GlobalItems.Unit_Linear.Convert(Value).MakeISpanned();
                            break;
                        case 1:
                            ret = GlobalItems.Unit_Angle.Convert(Value).MakeISpanned();
                            break;
                        case 2:
                            ret = GlobalItems.Unit_Area.Convert(Value).MakeISpanned();
                            break;
                        case 3:
                        case 4:
                        default:
                            ret = GlobalItems.Unit_Linear.Convert(Value).MakeISpanned();
                            break;
                    }
                    if (!_flagNoResult && Circle != null)
                    {
                        conf = Circle.Confidence;
                    }
                    if (GlobalItems.S.FlagShowConfidence)
                    {
                        ret = TextUtils.ConcatFormatted(ret, new SpannableString(" ("), ZalleVik.Units.LinearPercentageUnit.Convert(conf).MakeISpanned(), new SpannableString(")"));

                    }

                    return ret;
                }
                else if (Mode == BravodexModes.DIGITAL_LEVEL)
                {
                    // The digital level always shows a zero perimeter and a zero area.
                    double perim = 0;
                    double area = 0;

                    return TextUtils.ConcatFormatted(GlobalItems.Unit_Linear.Convert(perim).MakeISpanned(), new SpannableString(" "), GlobalItems.Unit_Area.Convert(area).MakeISpanned());
                }
                else if (Mode == BravodexModes.AREA_POLYGONAL_2D)
                {
                    // The perimeter is closed when joined or when the last leg is shown, and
                    // running otherwise. Area and error percentage follow the same rules as the
                    // 3D-points branch, using the polygon settings.
                    double perim = 0;
                    double errPt = 0;
                    double area = 0;
                    bool flagClosePathEnds = GlobalItems.S.FlagPolygonClosePathEnds;
                    if (!_flagNoResult)
                    {
                        if (ResultMk3 != null)
                        {
                            flagClosePathEnds = ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool));
                        }
                        if (flagClosePathEnds || GlobalItems.S.FlagPolygonLastLeg)
                        {
                            perim = ResultMk3.DistanceClosed;
                        }
                        else
                        {
                            perim = ResultMk3.DistanceToDate;
                        }
                        errPt = ResultMk3.ErrorPercentage;
                        area = Area;
                    }
                    ISpanned perimText = GlobalItems.Unit_Linear.Convert(perim).MakeISpanned();
                    string areaText = String.Empty;
                    if (showArea && !double.IsNaN(area) && area >= 0)
                    {
                        if (flagClosePathEnds || GlobalItems.S.FlagPolygonLastLeg)
                        {
                            areaText = " " + GlobalItems.Unit_Area.Convert(area);
                        }
                    }
                    string errorPercent = String.Empty;
                    if (GlobalItems.S.FlagPolygonShowError && FlagCompleted)
                    {
                        errorPercent = " (" + ZalleVik.Units.LinearPercentageUnit.ConvertPlainText(errPt) + ")";
                    }
                    return TextUtils.ConcatFormatted(perimText, new SpannableString(areaText), new SpannableString(errorPercent));
                }

                // Every mode not handled above shows Value in the linear unit.
                return GlobalItems.Unit_Linear.Convert(Value).MakeISpanned();
            }
        }

        /// <summary>
        /// Used only by Import: no fetch and no timestamp, with the lists left at their field
        /// defaults.
        /// </summary>
        Measurement()
        {

        }

        /// <summary>
        /// Snapshot of which tools the result carries, a square-up strength derived from the
        /// result's square-up angle, and the mode's last-leg and error-display settings. Without a
        /// result, the new status object is returned as created.
        /// </summary>
        internal MeasurementToolStatus GetToolStatus()
        {
            MeasurementToolStatus ret = new MeasurementToolStatus();

            if (ResultMk3 != null)
            {
                ret.AutoIgnore = ResultMk3.FlagAutoIgnore;
                ret.CornerExtrapolate = ResultMk3.HasToolOfType(typeof(BravodexCornerExtrapolationTool));
                ret.JoinStartFinish = ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool));
                ret.SquareUp = ResultMk3.HasToolOfType(typeof(BravodexSquareUpTool));
                ret.SquareUpStrength = UtilityClass.GetSquareUpStrengthFromAngle(ResultMk3.GetSquareUpAngle());
                ret.WallExtrapolate = ResultMk3.HasToolOfType(typeof(BravodexWallExtrapolationTool));
                ret.ShowLastLeg = UtilityClass.GetShowLastLeg(Mode);
                ret.ShowErrorPercentage =
                    ((Mode == BravodexModes.AREA_POLYGONAL_2D) && GlobalItems.S.FlagPolygonShowError) ||
                    ((Mode == BravodexModes.DIM_MEASUREMENT) && GlobalItems.S.Flag3DPointsShowError) ||
                    ((Mode == BravodexModes.TRACE) && GlobalItems.S.Flag3DTrajShowError);
            }
            return ret;
        }
    }
}
