/*
 * Holds the tunable settings for the engine: mode selectors, time and distance limits, detection
 * thresholds, the filter choice and optional flight-point sampling. Each setting is a plain
 * get/set property whose default comes from its field initializer, and no setter checks ranges or
 * ordering. The constructor takes a DeviceModel and, for calibrated devices, loosens the move-time
 * limits and two speed thresholds, so any value a caller assigns afterwards wins over those
 * adjustments. BravodexModeFromCode maps integer codes to BravodexModes. The flight-point methods
 * set a flag, a step mode and a step size that DescribeFlightPoints later turns into text.
 */
namespace BravaFen
{
  public class BravodexEngineOptions
  {
    public enum QHS2ModeEnum
    {
      Normal,
      BiasOnly,
      ZVUPOnly,
      NormalWithDiff,
      SFO
    }

    /// <summary>
    /// Left uninitialized, so it starts at the enum's zero member; QHS2ModeEnum has no explicit
    /// values, which makes that Normal.
    /// </summary>
    private QHS2ModeEnum qhs2Mode;

    public QHS2ModeEnum QHS2Mode
    {
      get
      {
        return this.qhs2Mode;
      }
      set
      {
        this.qhs2Mode = value;
      }
    }

    public enum VHS2ModeEnum
    {
      Linear,
      Jerk,
      AccelMagnitude
    }

    /// <summary>
    /// Unlike qhs2Mode, this starts at an explicit member, AccelMagnitude, rather than the enum's
    /// zero member, Linear.
    /// </summary>
    private VHS2ModeEnum vhs2Mode = VHS2ModeEnum.AccelMagnitude;

    public VHS2ModeEnum VHS2Mode
    {
      get
      {
        return this.vhs2Mode;
      }
      set
      {
        this.vhs2Mode = value;
      }
    }

    /// <summary>
    /// Off by default; the two discontinuity values below keep their own defaults whether or not
    /// this flag is set.
    /// </summary>
    private bool vhs2DiscontinuityOverride = false;

    public bool VHS2DiscontinuityOverride
    {
      get
      {
        return this.vhs2DiscontinuityOverride;
      }
      set
      {
        this.vhs2DiscontinuityOverride = value;
      }
    }

    /// <summary>
    /// The setter stores any value, including zero or negatives, and does not compare it with
    /// VHS2DiscontinuityMinAStep.
    /// </summary>
    private double vhs2DiscontinuityMinVOffset = 0.05;

    public double VHS2DiscontinuityMinVOffset
    {
      get
      {
        return this.vhs2DiscontinuityMinVOffset;
      }
      set
      {
        this.vhs2DiscontinuityMinVOffset = value;
      }
    }

    private double vhs2DiscontinuityMinAStep = 3.5;

    public double VHS2DiscontinuityMinAStep
    {
      get
      {
        return this.vhs2DiscontinuityMinAStep;
      }
      set
      {
        this.vhs2DiscontinuityMinAStep = value;
      }
    }

    /// <summary>
    /// This flag and AlfHSUseNewAlgo both default to true and are set independently of each other.
    /// </summary>
    private bool abfHSUseNewAlgo = true;

    public bool AbfHSUseNewAlgo
    {
      get
      {
        return this.abfHSUseNewAlgo;
      }
      set
      {
        this.abfHSUseNewAlgo = value;
      }
    }

    private bool alfHSUseNewAlgo = true;

    public bool AlfHSUseNewAlgo
    {
      get
      {
        return this.alfHSUseNewAlgo;
      }
      set
      {
        this.alfHSUseNewAlgo = value;
      }
    }

    public enum VErrModeEnum
    {
      Deadband,
      Pause
    }

    /// <summary>
    /// Defaults to Pause, the second member, so a zeroed value would read as Deadband instead.
    /// </summary>
    private VErrModeEnum vErrMode = VErrModeEnum.Pause;

    public VErrModeEnum VErrMode
    {
      get
      {
        return this.vErrMode;
      }
      set
      {
        this.vErrMode = value;
      }
    }

    /// <summary>
    /// Latitude, Longitude and Altitude start at 0 and the constructor never sets them, so they
    /// stay 0 unless a caller assigns them.
    /// </summary>
    private double latitude;

    public double Latitude
    {
      get
      {
        return this.latitude;
      }
      set
      {
        this.latitude = value;
      }
    }

    private double longitude;

    public double Longitude
    {
      get
      {
        return this.longitude;
      }
      set
      {
        this.longitude = value;
      }
    }

    private double altitude;

    public double Altitude
    {
      get
      {
        return this.altitude;
      }
      set
      {
        this.altitude = value;
      }
    }

    /// <summary>
    /// Starts at the zero value of BravodexModes; BravodexModeFromCode can turn an integer code
    /// into a value for this property.
    /// </summary>
    private BravodexModes measurementType;

    public BravodexModes MeasurementType
    {
      get
      {
        return this.measurementType;
      }
      set
      {
        this.measurementType = value;
      }
    }

    /// <summary>
    /// Starts at the zero value of ProjectionModeEnum, since neither the field nor the constructor
    /// sets it.
    /// </summary>
    private BravodexProjection2D.ProjectionModeEnum projectionMode;

    public BravodexProjection2D.ProjectionModeEnum ProjectionMode
    {
      get
      {
        return this.projectionMode;
      }
      set
      {
        this.projectionMode = value;
      }
    }

    private bool autoFinish = false;

    public bool AutoFinish
    {
      get
      {
        return this.autoFinish;
      }
      set
      {
        this.autoFinish = value;
      }
    }

    /// <summary>
    /// FL and PL each default to a minimum of 0.8 and a maximum of 3; the setters do not keep a
    /// minimum below its maximum, so a caller changing one value has to keep the pair ordered
    /// itself.
    /// </summary>
    private double minDurationFL = 0.8;

    public double MinDurationFL
    {
      get
      {
        return this.minDurationFL;
      }
      set
      {
        this.minDurationFL = value;
      }
    }

    private double minDurationPL = 0.8;

    public double MinDurationPL
    {
      get
      {
        return this.minDurationPL;
      }
      set
      {
        this.minDurationPL = value;
      }
    }

    /// <summary>
    /// SL has only a minimum here, 2, with no matching maximum property.
    /// </summary>
    private double minDurationSL = 2d;

    public double MinDurationSL
    {
      get
      {
        return this.minDurationSL;
      }
      set
      {
        this.minDurationSL = value;
      }
    }

    private double minDurationCal = 1d;

    public double MinDurationCal
    {
      get
      {
        return this.minDurationCal;
      }
      set
      {
        this.minDurationCal = value;
      }
    }

    /// <summary>
    /// Defaults to 0.1; stored independently of VErrMode, which selects between Deadband and Pause.
    /// </summary>
    private double deadBandTime = 0.1;

    public double DeadBandTime
    {
      get
      {
        return this.deadBandTime;
      }
      set
      {
        this.deadBandTime = value;
      }
    }

    private double maxDurationFL = 3d;

    public double MaxDurationFL
    {
      get
      {
        return this.maxDurationFL;
      }
      set
      {
        this.maxDurationFL = value;
      }
    }

    private double maxDurationPL = 3d;

    public double MaxDurationPL
    {
      get
      {
        return this.maxDurationPL;
      }
      set
      {
        this.maxDurationPL = value;
      }
    }

    private double statDetMeanDuration = 0.8;

    public double StatDetMeanDuration
    {
      get
      {
        return this.statDetMeanDuration;
      }
      set
      {
        this.statDetMeanDuration = value;
      }
    }

    /// <summary>
    /// The two calibration thresholds are stored separately; 1G defaults above 0G, and nothing
    /// keeps that order if either is reassigned.
    /// </summary>
    private double calThresh1G = 0.8153;

    public double CalThresh1G
    {
      get
      {
        return this.calThresh1G;
      }
      set
      {
        this.calThresh1G = value;
      }
    }

    private double calThresh0G = 0.2038;

    public double CalThresh0G
    {
      get
      {
        return this.calThresh0G;
      }
      set
      {
        this.calThresh0G = value;
      }
    }

    /// <summary>
    /// AlgoNum and AlgoVal1 through AlgoVal6 have no initializers, so all of them start at 0.
    /// </summary>
    private int algoNum;

    public int AlgoNum
    {
      get
      {
        return this.algoNum;
      }
      set
      {
        this.algoNum = value;
      }
    }

    private double algoVal1;

    public double AlgoVal1
    {
      get
      {
        return this.algoVal1;
      }
      set
      {
        this.algoVal1 = value;
      }
    }

    private double algoVal2;

    public double AlgoVal2
    {
      get
      {
        return this.algoVal2;
      }
      set
      {
        this.algoVal2 = value;
      }
    }

    private double algoVal3;

    public double AlgoVal3
    {
      get
      {
        return this.algoVal3;
      }
      set
      {
        this.algoVal3 = value;
      }
    }

    private double algoVal4;

    public double AlgoVal4
    {
      get
      {
        return this.algoVal4;
      }
      set
      {
        this.algoVal4 = value;
      }
    }

    private double algoVal5;

    public double AlgoVal5
    {
      get
      {
        return this.algoVal5;
      }
      set
      {
        this.algoVal5 = value;
      }
    }

    private double algoVal6;

    public double AlgoVal6
    {
      get
      {
        return this.algoVal6;
      }
      set
      {
        this.algoVal6 = value;
      }
    }

    /// <summary>
    /// Low defaults below high (14.71905 against 17.66286), and the setters do not enforce that
    /// order.
    /// </summary>
    private double crashImpactLowThreshold = 14.71905;

    public double CrashImpactLowThreshold
    {
      get
      {
        return this.crashImpactLowThreshold;
      }
      set
      {
        this.crashImpactLowThreshold = value;
      }
    }

    private double crashImpactHighThreshold = 17.66286;

    public double CrashImpactHighThreshold
    {
      get
      {
        return this.crashImpactHighThreshold;
      }
      set
      {
        this.crashImpactHighThreshold = value;
      }
    }

    /// <summary>
    /// Same low/high pattern as the crash thresholds: 400 against 490 by default, with no ordering
    /// check.
    /// </summary>
    private double rotateTooFastLowThreshold = 400;

    public double RotateTooFastLowThreshold
    {
      get
      {
        return this.rotateTooFastLowThreshold;
      }
      set
      {
        this.rotateTooFastLowThreshold = value;
      }
    }

    private double rotateTooFastHighThreshold = 490;

    public double RotateTooFastHighThreshold
    {
      get
      {
        return this.rotateTooFastHighThreshold;
      }
      set
      {
        this.rotateTooFastHighThreshold = value;
      }
    }

    /// <summary>
    /// Defaults to 0.6; the constructor lowers it to 0.4 for a calibrated device whose UseStick is
    /// true.
    /// </summary>
    private double averageSpeedLowThreshold1 = 0.6;

    public double AverageSpeedLowThreshold1
    {
      get
      {
        return this.averageSpeedLowThreshold1;
      }
      set
      {
        this.averageSpeedLowThreshold1 = value;
      }
    }

    /// <summary>
    /// Threshold2 defaults to 0.8, above Threshold1's 0.6; the constructor changes only Threshold1.
    /// </summary>
    private double averageSpeedLowThreshold2 = 0.8;

    public double AverageSpeedLowThreshold2
    {
      get
      {
        return this.averageSpeedLowThreshold2;
      }
      set
      {
        this.averageSpeedLowThreshold2 = value;
      }
    }

    private double averageSpeedTimeAllowance = 1.5;

    public double AverageSpeedTimeAllowance
    {
      get
      {
        return this.averageSpeedTimeAllowance;
      }
      set
      {
        this.averageSpeedTimeAllowance = value;
      }
    }

    /// <summary>
    /// The two minimum distances default to 0.5 and 1.5, and each is set separately from the speed
    /// thresholds.
    /// </summary>
    private double averageSpeedMinDistance1 = 0.5;

    public double AverageSpeedMinDistance1
    {
      get
      {
        return this.averageSpeedMinDistance1;
      }
      set
      {
        this.averageSpeedMinDistance1 = value;
      }
    }

    private double averageSpeedMinDistance2 = 1.5;

    public double AverageSpeedMinDistance2
    {
      get
      {
        return this.averageSpeedMinDistance2;
      }
      set
      {
        this.averageSpeedMinDistance2 = value;
      }
    }

    private double averageSpeedMinTime = 3d;

    public double AverageSpeedMinTime
    {
      get
      {
        return this.averageSpeedMinTime;
      }
      set
      {
        this.averageSpeedMinTime = value;
      }
    }

    /// <summary>
    /// The dithering time and speed are independent; only the speed is changed by the constructor.
    /// </summary>
    private double ditheringThresholdTime = 1.5;

    public double DitheringThresholdTime
    {
      get
      {
        return this.ditheringThresholdTime;
      }
      set
      {
        this.ditheringThresholdTime = value;
      }
    }

    /// <summary>
    /// Defaults to 0.02; the constructor halves it to 0.01 for a calibrated stick device.
    /// </summary>
    private double ditheringThresholdSpeed = 0.02;

    public double DitheringThresholdSpeed
    {
      get
      {
        return this.ditheringThresholdSpeed;
      }
      set
      {
        this.ditheringThresholdSpeed = value;
      }
    }

    private double maxBodyZRotationThreshold = 45d;

    public double MaxBodyZRotationThreshold
    {
      get
      {
        return this.maxBodyZRotationThreshold;
      }
      set
      {
        this.maxBodyZRotationThreshold = value;
      }
    }

    /// <summary>
    /// The three limits are declared in the order 1, 2, 0 with defaults 50, 80 and 1, and
    /// ExcessPitchRollOption defaults to 2.
    /// </summary>
    private double excessPitchRollLimit1 = 50d;

    public double ExcessPitchRollLimit1
    {
      get
      {
        return this.excessPitchRollLimit1;
      }
      set
      {
        this.excessPitchRollLimit1 = value;
      }
    }

    private double excessPitchRollLimit2 = 80d;

    public double ExcessPitchRollLimit2
    {
      get
      {
        return this.excessPitchRollLimit2;
      }
      set
      {
        this.excessPitchRollLimit2 = value;
      }
    }

    private double excessPitchRollLimit0 = 1d;

    public double ExcessPitchRollLimit0
    {
      get
      {
        return this.excessPitchRollLimit0;
      }
      set
      {
        this.excessPitchRollLimit0 = value;
      }
    }

    private int excessPitchRollOption = 2;

    public int ExcessPitchRollOption
    {
      get
      {
        return this.excessPitchRollOption;
      }
      set
      {
        this.excessPitchRollOption = value;
      }
    }

    /// <summary>
    /// Null until assigned; the getter returns the stored array itself, so writes through the
    /// returned array change these options.
    /// </summary>
    private double[] parameters;

    public double[] Parameters
    {
      get
      {
        return this.parameters;
      }
      set
      {
        this.parameters = value;
      }
    }

    public enum FilterTypeEnum
    {
      Standard,
      TypeB_25,
      TypeB_100
    }

    /// <summary>
    /// Defaults to TypeB_25, which makes FilterBase.CreateFilters build SwitchableIirFilter
    /// instances.
    /// </summary>
    private FilterTypeEnum filterType = FilterTypeEnum.TypeB_25;

    public FilterTypeEnum FilterType
    {
      get
      {
        return this.filterType;
      }
      set
      {
        this.filterType = value;
      }
    }

    /// <summary>
    /// Read by CreateFilters only when FilterType is Standard; null there means a FirFilter built
    /// from the sample rate instead. Every filter built from it receives the same array reference.
    /// </summary>
    private double[] filterCoeff;

    public double[] FilterCoeff
    {
      get
      {
        return this.filterCoeff;
      }
      set
      {
        this.filterCoeff = value;
      }
    }

    /// <summary>
    /// Jerk threshold and no-jerk window default to 20 and 0.6 and are not linked to VHS2Mode by
    /// any code here.
    /// </summary>
    private double jerkThreshold = 20d;

    public double JerkThreshold
    {
      get
      {
        return this.jerkThreshold;
      }
      set
      {
        this.jerkThreshold = value;
      }
    }

    private double noJerkWindow = 0.6;

    public double NoJerkWindow
    {
      get
      {
        return this.noJerkWindow;
      }
      set
      {
        this.noJerkWindow = value;
      }
    }

    /// <summary>
    /// Off by default; the property is internal, so code outside the assembly switches it only
    /// through the Request and Disable methods.
    /// </summary>
    bool flightPointsEnabled;

    internal bool FlightPointsEnabled
    {
      get
      {
        return this.flightPointsEnabled;
      }
      set
      {
        this.flightPointsEnabled = value;
      }
    }

    internal enum FlightPointStepMode
    {
      Time,
      Distance
    }

    /// <summary>
    /// stepMode starts at the enum's zero member, Time, and stepSize at 0.05; each Request method
    /// overwrites both.
    /// </summary>
    internal FlightPointStepMode stepMode;

    internal double stepSize = 0.05;

    /// <summary>
    /// Warn defaults below Error (4.2 against 6); for a calibrated device the constructor raises
    /// them to 8.5 and 10, which keeps that order.
    /// </summary>
    private double maxMoveTimeWarn = 4.2;

    public double MaxMoveTimeWarn
    {
      get
      {
        return this.maxMoveTimeWarn;
      }
      set
      {
        this.maxMoveTimeWarn = value;
      }
    }

    private double maxMoveTimeError = 6;

    public double MaxMoveTimeError
    {
      get
      {
        return this.maxMoveTimeError;
      }
      set
      {
        this.maxMoveTimeError = value;
      }
    }

    /// <summary>
    /// OptionA and OptionB both default to 1.
    /// </summary>
    private int optionA = 1;

    public int OptionA
    {
      get
      {
        return this.optionA;
      }
      set
      {
        this.optionA = value;
      }
    }

    private int optionB = 1;

    public int OptionB
    {
      get
      {
        return this.optionB;
      }
      set
      {
        this.optionB = value;
      }
    }

    /// <summary>
    /// Public field set once by the constructor; nothing else in this class reads it after
    /// construction.
    /// </summary>
    public DeviceModel DevModel;

    /// <summary>
    /// Stores dm before reading it, so a null dm is stored and then throws NullReferenceException
    /// on the IsCalibrated read. UseStick is checked only inside the calibrated branch, so an
    /// uncalibrated stick device keeps DitheringThresholdSpeed 0.02 and AverageSpeedLowThreshold1
    /// 0.6.
    /// </summary>
    public BravodexEngineOptions(DeviceModel dm)
    {
      DevModel = dm;
      if (dm.IsCalibrated)
      {
        MaxMoveTimeWarn = 8.5;
        MaxMoveTimeError = 10;
        if (dm.UseStick)
        {
          DitheringThresholdSpeed = 0.01;
          AverageSpeedLowThreshold1 = 0.4;
        }
      }
    }

    /// <summary>
    /// Codes 1 and 5 both give Space. Code 4, 0, negatives, values above 16 and any other unlisted
    /// code fall through to Object, so no input throws; for example, 12 gives Volume3D and 4 gives
    /// Object.
    /// </summary>
    public static BravodexModes BravodexModeFromCode(int code)
    {
      switch (code)
      {
        case 1: case 5:
          return BravodexModes.Space;
        case 2:
          return BravodexModes.AngleLines;
        case 3:
          return BravodexModes.AngleSurfaces;
        case 6:
          return BravodexModes.HeightDiff;
        case 7:
          return BravodexModes.Piperun;
        case 8:
          return BravodexModes.Circle;
        case 9:
          return BravodexModes.Calibration;
        case 10:
          return BravodexModes.Thickness;
        case 11:
          return BravodexModes.Area2D;
        case 12:
          return BravodexModes.Volume3D;
        case 13:
          return BravodexModes.Points3D;
        case 14:
          return BravodexModes.HLevel;
        case 15:
          return BravodexModes.VLevel;
        case 16:
          return BravodexModes.Gradient;
        default:
          return BravodexModes.Object;
      }
    }

    /// <summary>
    /// Stores the step exactly as given, with no check, so zero or negative values are kept; the
    /// unit follows the parameter name, seconds.
    /// </summary>
    public void RequestFlightPoints_TimeSteps(double stepTimeSeconds)
    {
      FlightPointsEnabled = true;
      stepMode = FlightPointStepMode.Time;
      stepSize = stepTimeSeconds;
    }

    /// <summary>
    /// Same as the time variant, but with Distance mode, so stepSize is read as meters.
    /// </summary>
    public void RequestFlightPoints_DistanceSteps(double stepDistanceMeter)
    {
      FlightPointsEnabled = true;
      stepMode = FlightPointStepMode.Distance;
      stepSize = stepDistanceMeter;
    }

    /// <summary>
    /// Clears only the flag; stepMode and stepSize keep their last values until the next Request
    /// call overwrites them.
    /// </summary>
    public void DisableFlightPoints()
    {
      FlightPointsEnabled = false;
    }

    /// <summary>
    /// When disabled, returns one fixed fetched string. When enabled, joins a fetched prefix chosen
    /// by stepMode, a second fetched string, and stepSize formatted with a fetched format string.
    /// </summary>
    internal string DescribeFlightPoints()
    {
      if (FlightPointsEnabled)
      {
        string prefix;
        switch (stepMode)
        {
          case FlightPointStepMode.Distance: prefix = StringDecryptor.GetString(15682); break;
          case FlightPointStepMode.Time: prefix = StringDecryptor.GetString(15691); break;
          // Reached only if stepMode holds a value outside its two members, which is possible
          // because the field is internal and can be set directly within the assembly.
          default: prefix = StringDecryptor.GetString(15709); break;
        }
        return prefix + StringDecryptor.GetString(15717) + stepSize.ToString(StringDecryptor.GetString(15719));
      }
      else
      {
        return StringDecryptor.GetString(15684);
      }
    }
  }
}
