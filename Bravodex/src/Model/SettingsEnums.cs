namespace Bravodex.Model
{
    // The option values stored as int in BravodexSettings and Measurement; the values follow the code that reads them.

    public enum M3DOutputModeEnum { SaveFileOnly = 0, ShareFile = 1 }

    /// <summary>
    /// These numbers are stored as int in saved settings, so renumbering a member changes what
    /// existing settings mean.
    /// </summary>
    public enum M3DOutputFormatEnum { CSV = 0, Dxf3D = 1, Dxf2D = 2, PDF = 3 }

    // Measurement.Value: 0 radius, 1 diameter, 2 circumference, 3 area
    public enum CircleResultModeEnum { Area = 3 }

    // Measurement.Value: 0 arc length, 1 arc angle, 2 segment area, 3 chord length, 4 radius
    public enum ArcRadiusResultModeEnum { ArcLength = 0, ArcAngle = 1, ArcArea = 2, ChordLength = 3, Radius = 4 }

    /// <summary>
    /// Only 1 has a name here; other stored values still cast to this type and print as plain
    /// numbers.
    /// </summary>
    public enum IrregularShapeModeEnum { AllPoints = 1 }

    /// <summary>
    /// SingleResult is 0, so an int field that was never set reads as SingleResult.
    /// </summary>
    public enum IrregularShapeOutputEnum { SingleResult = 0 }

    public enum PolygonDigitalLevelModeEnum { FlatHorizon = 0, NotchHorizon = 1 }

    public enum PolygonModeEnum { BestFitSurface = 0, Walkaround = 1 }

    public enum PolygonOutputEnum { SingleResult = 0 }

    // twin of BravaFen.FlightPointStepMode { Time, Distance }
    public enum FlightPointsModes { TimeOption = 0 }

    // FPDistanceOption 0..3 (UtilityClass.GetFlightPointsDistance); 1 = every meter
    public enum FlightPointMetricOption { EveryMeter = 1 }

    // PrintDimensionsOrLabels: 0 nothing, 1 dimensions, 2 line numbers
    public enum EmailDrawingOptionsEnum { Dimension = 1 }

    // SquareUpStrength: 0 max, 1 medium, 2 min (UtilityClass.GetSquareUpAngle)
    public enum SquareUpStrengthEnum { Mild = 1 }

    // SensitivityLevel: 0 low, 1 medium, 2 high
    public enum DI_SensitivityModes { ModeConfident = 1 }

    // the export formats of Measurement.ExportCAD, as the export dialog passes them
    public enum CADFormat { DXF2D = 1, DXF3D = 2, CSV3D = 3, CSVNANO = 4, RAW_ARC_CIRCLE = 5 }

    // BravodexWarning.LevelDetail scale of the engine: 0 tip, 4 warning, above 8 error
    public enum ErrorLevel { MOD_OK = 0, MOD_POOR = 4, MOD_UNRELIABLE = 10 }
}
