/*
 * Declares the engine's status, motion, sensor, result-type and view enums; most carry alias names
 * that share a value with an earlier member, so code comparing values treats an alias and its
 * target as the same state.
 */
namespace BravaFen
{
    public enum StatusFlag
    {
        Waiting_for_valid_calibration_location,
        Waiting_for_valid_first_location,
        Waiting_to_start_moving,
        Waiting_for_valid_pause_location,
        Waiting_to_restart_moving,
        Waiting_for_valid_second_location,
        Measurement_complete,
        Calibration_data_complete,
        ResultsCalculated,
        Error,
        // the app's names for the same states
        ReadyToMeasure = Waiting_for_valid_first_location,
        WaitingFor2ndReading = Waiting_to_start_moving,
        Bravodex2Point = Waiting_for_valid_pause_location,
        BravodexMultiPoint = Waiting_for_valid_second_location,
        /// <summary>
        /// WaitingForTagData here and CalibrationSide below both equal Waiting_to_restart_moving,
        /// value 4, so the number alone cannot tell them apart.
        /// </summary>
        WaitingForTagData = Waiting_to_restart_moving,
        CalculatingResults = Measurement_complete,
        CalibrationSide = Waiting_to_restart_moving,
        CalibrationPrimarySide = Calibration_data_complete
    }

    internal enum StationaryEnum
    {
        NA,
        Moving,
        NearStationary,
        Stationary,
        /// <summary>
        /// Uncertain is value 2, the same as NearStationary.
        /// </summary>
        Uncertain = NearStationary
    }

    public enum SensorType
    {
        /// <summary>
        /// Only two values exist, ACCEL 0 and GYRO 1; the other four names repeat them.
        /// </summary>
        ACCEL,
        GYRO,
        Accel = ACCEL,
        Gyro = GYRO,
        Accelerometer = ACCEL,
        Gyroscope = GYRO
    }

    public enum BravodexSpecificResultTypesEnum
    {
        /// <summary>
        /// Seventeen distinct values, PolygonArea = 0 to DISTANCE_COMPONENTS = 16; the names after
        /// them are aliases.
        /// </summary>
        PolygonArea, Circle, Angular, PitchRoll, P2P, E2E, Perpendicular, Space, Height, Piperun, Gradient, Levels,
        RectangleArea, RectangleAreaAuto, Volume, Calibration, DISTANCE_COMPONENTS,
        AREA_POLYGON = PolygonArea, CIRCLE = Circle, ANGULAR = Angular, POINT_TO_POINT_PERIMETER = P2P, EDGE_TO_EDGE = E2E,
        PERPENDICULAR = Perpendicular, HEIGHTDIFF = Height, PIPERUN = Piperun, GRADIENT = Gradient, LEVELS = Levels,
        RECTANGULARAREA2D = RectangleArea, RECTANGULARAREA3D = RectangleAreaAuto, VOLUME = Volume, CalibrationResult = Calibration
    }

    public enum BravodexOrientationView
    {
        PlanView,
        SideView,
        GradientView,
        AngleBetweenLines,
        AngleBetweenSurfaces
    }
}
