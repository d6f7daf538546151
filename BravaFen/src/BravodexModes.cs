namespace BravaFen
{
    /// <summary>
    /// Measurement mode. Saved by name (export, saved measurements). Value 0 is the calibration flow of the engine.
    /// </summary>
    public enum BravodexModes
    {
        /// <summary>
        /// Several names share each aliased value, and Enum.ToString may return any of them. A
        /// saved name can therefore differ from the one that was set, but it parses back to the
        /// same value.
        /// </summary>
        Calibration = 0,
        /// <summary>
        /// These take the values 1, 2, 3 and so on in declaration order. Inserting or reordering a
        /// member here changes the numbers of all later members, and GetDebugData writes the
        /// number.
        /// </summary>
        Space, AngleLines, AngleSurfaces, HeightDiff, Piperun, Circle, Thickness, Area2D, Volume3D, HLevel, VLevel,
        Gradient, Object, Levels, DigitalLevel,
        // the app's modes
        ANGLE_CONSTRUCTION, ANGLE_DIGI_LEVEL, ANGLE_SURVEY, AREA_FOOTPRINT, AREA_GENERIC, AREA_POLYGONAL, AREA_POLYGONAL_2D,
        AREA_RECTANGULAR_3D, AREA_RECTANGULAR_FOOTPRINT, AddHeights, AngleChain, AngleLevel, AngleProtractor, AngleTool,
        Area, Average, Avionics, BackLine, BackLineThrough, BackPostureSimple, BoxMeasurement, BravodexInspection,
        CIRCLE_CIRCLE2, CIRCLE_CIRCLE3, Calculator, CalibrateManual_Classic, CalibrationStandard, CameraOnly, Cartesian,
        CeilingSurvey, CircleCenter, CircleFit, Continuous, CopyToDxF, CountLines, Curvature, DIGITAL_LEVEL, DIM_MEASUREMENT,
        DTF, Degrees, Diagonal, DiagonalIntermediate, Diameter, DiameterBLE, DiameterOut, DiameterOutBLE, Direct,
        Distance4Point, DistanceAngle, DistanceArea, DistanceBox3D, DistanceCircle, DistanceGradient, DistanceHeight,
        DistanceIncline, DistanceInfinity, DistanceLevel, DistanceMeasure, DistanceObject, DistancePipeRun, DistancePlumb,
        DistanceSpace, DistanceThickness, Door, DoubleEdge, DualAngledLine, DualAngledLineAverage, DualAngledLineIntersection,
        DualHeight, DualVertical, ELEVATION_PLAN, Elevation, Error, FalseCeilingHeight, Flight, FlightAbove, FlightOnLine,
        FlightOnSite, FlightPoint, FlightRoute, Footing, FootingLevel, Free3D, FrontLine, FrontLineThrough, GenericConverter,
        Grade, GradeLevel, GradePercent, GradePosNeg1000, GradientDual, GradientSingle, HeightElevated, HeightMeasure,
        HeightMeasurement, Height_Floor_Ref, Help, HorizontalDistance, HorizontalTilt, Incline, Indirect,
        LaserTiltToAngle, Left, Length, Level, Levelling, Linear, MEASURE_3DPLUS, MEASURE_BPATH, MEASURE_FREE_3D,
        MEASURE_LEVELS_BANDR, MEASURE_LEVELS_DISTANCE, MEASURE_LEVELS_HEIGHT, MEASURE_LEVELS_TBANDR, MEASURE_RECTILINEAR,
        MeasureByDefinedLength, MeasureCuttingMiter, MeasureMultiMiniLength,
        MeasureMultiMiniWidths, MeasureStep, MeasureToSquare, MeasureWall, MeasureWidthFromMiddle,
        MeasureWidthNeedle, Measure_up, MeasurementImported, MeasurementImportedDrawing, Minimum, Miter, NeckAngle,
        NeckAngleSimple, NeckProfileTracing, NeckProfileTracingSimple, OBJECT_LINE, OBJECT_THICKNESS, POINT_TO_POINT,
        Perimeter, Pitch, PlumbLine, Pro, Range, Right, RightSlopeTrapezoidRectangle, RotaryLaser,
        RoughOpening, SLOPE_MEASURING, ShootHeight, ShowGradient, ShowLevel, Size, Slope, SlopeDegrees, SlopeDual, SlopeFinish,
        SlopeSingle, SlopeStart, Sonic40, Stack, Staked, StandardDistance, Straight,
        Straightback, SubtractHeights, SurveyFeatures, SurveyObjects, TF, TRACE, TRAJECTORY, TapeMedianStraightener,
        TapeNeckStraightener, TaperMeasure, TransferLine, Tripod, Trolley2D, TrolleyTweenShortcut, Vertical, VerticalAngle,
        Volume, WallSlopeCalc1, WallThickness, Width, XSection, axialRPlanLengthCalc,
        mixedRPlanVolumeCalc, mobilePoint, thirdPoint,
        /// <summary>
        /// All members after None are explicit aliases, so None does not affect the numbering
        /// above.
        /// </summary>
        None = -1,
        // one mode under two names
        // (the app starts the calibration with Measure or Standard: SensorHandler gives Standard the code 9 = Calibration)
        CMJ = Calibration, Measure = Calibration, Standard = Calibration,
        /// <summary>
        /// Aliases may refer to members declared later and may chain: Height resolves through
        /// HEIGHTDIFF to HeightDiff.
        /// </summary>
        angle = Angle, distance = OBJECT_LINE, HEIGHTDIFF = HeightDiff, PIPERUN = Piperun, VOLUME = Volume,
        // the line distance under the main menu's and the tutorial's names
        Distance = OBJECT_LINE, StandandDistanceObject = OBJECT_LINE,
        // the drawing screen's modes under each app generation's name (one settings group each: FlagPolygon*,
        // Flag3DPoints*, Flag3DTraj*); the main menu's Mapper tile (pins) measures 3D points
        MeasurePolygon = AREA_POLYGONAL_2D, PolygonMap = AREA_POLYGONAL_2D,
        /// <summary>
        /// Three names share one value, so reading a value back cannot tell which of them was used.
        /// </summary>
        Measure3DPoints = DIM_MEASUREMENT, XYZGPSPoints = DIM_MEASUREMENT, Mapper = DIM_MEASUREMENT,
        Measure3DTraverse = TRACE, XYZGPSTrajectory = TRACE,
        // the engine's names for the drawing screen's modes (BravodexResult asks for them)
        Polygon = AREA_POLYGONAL_2D, Points3D = DIM_MEASUREMENT, Trajectory3D = TRACE,
        // the main menu's single-value tiles under the names Measurement computes: the angle between the two surfaces
        // the phone is laid on (the tile's tap-back video), the height difference, the level angle, the space
        Angle = ANGLE_SURVEY, Height = HEIGHTDIFF, Inclination = ANGLE_DIGI_LEVEL, PhoneWidth = POINT_TO_POINT
    }
}
