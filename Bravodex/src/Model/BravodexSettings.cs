/*
 * Holds the app's persisted settings as one object whose public properties and fields are turned
 * into JSON with Newtonsoft.Json and stored under the "BravodexSettings" key of the package's
 * private shared preferences. Import reads that string back and runs a chain of upgrade steps
 * whenever the stored version code differs from the installed one. It falls back to a freshly
 * built object when nothing is stored or deserialization throws. The constructor and Reset fill in
 * defaults, and Json.NET runs the constructor before copying stored values, so anything missing
 * from the stored JSON keeps those defaults. Save runs the pending tutorial-flag merge, trims the
 * debug list and writes the JSON back, and ToString builds a multi-line diagnostic dump.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Android.App;
using Android.Content;

using AndroidX.Core.Content.PM;

using Bravodex.Classes;

using BravaFen;

using Newtonsoft.Json;

namespace Bravodex.Model
{
    /// <summary>
    /// This is the settings class that gets saved for the Bravodex
    /// project. It's a simple class whose public properties get
    /// serialized and saved to flash (using shared prefs).
    ///
    /// It's set-up to never fail no matter what (with defaults loaded).
    /// </summary>
    public class BravodexSettings
    {
        /// <summary>
        /// This is a public field rather than a property, but Json.NET serializes public fields
        /// too, so it is stored with the rest. Reset sets it back to false.
        /// </summary>
        public bool DebugMode = false;

        /// <summary>
        /// Evaluated whenever an instance is built, including during deserialization, where the
        /// stored value then replaces it. Import compares that stored number with a fresh read of
        /// the installed version code, and writes the new code back only after all upgrade steps.
        /// The long version code is cast to int.
        /// </summary>
        public int Version { get; set; } = (int)PackageInfoCompat.GetLongVersionCode(Application.Context.PackageManager.GetPackageInfo (Application.Context.PackageName, 0));
        public DateTime ShowGetMProAfterThisDate { get; set; }
        public DateTime SetupDate { get; set; }

        /// <summary>
        /// Marker checked by UpdateTutFlags: while it is true, the next UpdateTutFlags (and so the
        /// next Save) ORs the private backups below into the public tutorial flags.
        /// ResetTutorialFlags sets it to false.
        /// </summary>
        private bool _flagUpdateTutFlagsAtSave = false;

        /// <summary>
        /// Private backups of the public tutorial flags, filled by ClearTutFlagsUntilSave and read
        /// by UpdateTutFlags. Because they are not public, Json.NET's default serialization skips
        /// them, so they exist only in memory and are lost on restart.
        /// </summary>
        private bool _flagRedGreenMan = false;
        private bool _flagTutStartM1 { get; set; } = false;
        private bool _flagTutStartM2 { get; set; } = false;
        private bool _flagTutResultWhite { get; set; } = false;
        private bool _flagTutResultYellow { get; set; } = false;
        private bool _flagTutResultClear { get; set; } = false;
        private bool _flagTutAvgWhite { get; set; } = false;
        private bool _flagTutAvgYellow { get; set; } = false;
        private bool _flagTutAvgInfo { get; set; } = false;
        private bool _flagTutSave1 { get; set; } = false;
        private bool _flagTutSave2 { get; set; } = false;
        private bool _flagTutAvgClear { get; set; } = false;
        private bool _flagDrawMeasurementOverlayGuide { get; set; } = false;
        private bool _flagTutAllowSkip { get; set; } = false;

        /// <summary>
        /// Another public field that is serialized; Reset turns it off.
        /// </summary>
        public bool MeasurementCheckTestMode = false;

        /// <summary>
        /// The constructor sets this to the construction time. Reset leaves it alone, and nothing
        /// else in this class changes it.
        /// </summary>
        public DateTime DontRateBeforeDate { get; set; }
        /// <summary>
        /// Reset sets this to one minute from now, and the constructor then overwrites it with ten
        /// minutes. Import pushes it to two minutes from now on every version change.
        /// </summary>
        public DateTime ShowAdBravodexOneAfterDate { get; set; }
        /// <summary>
        /// The empty default lasts only until the constructor assigns a new Guid string. Reset
        /// never touches it, so the ID survives resets. For a stored object, the deserialized value
        /// replaces the one generated during construction.
        /// </summary>
        public string UserID { get; set; } = "";
        public string UserFirstName { get; set; } = "";
        public string UserLastName { get; set; } = "";
        public string UserEmail { get; set; } = "";
        /// <summary>
        /// Reset clears this together with the other user fields. ToString prints the names and
        /// email but not this value.
        /// </summary>
        public string UserPassword { get; set; } = "";
        public string PhoneModel { get; set; }

        /// <summary>
        /// Reset empties this same list with Clear instead of assigning a new one. ToString formats
        /// it through UtilityClass.GetListString.
        /// </summary>
        public List<VideoItem.VideoItemEnum> TutVideosSeen { get; set; } = new List<VideoItem.VideoItemEnum>();

        public int ExceptionCount;

        /// <summary>
        /// Import zeroes these three counters whenever the stored version differs from the
        /// installed one; Reset never does. ToString prints them as "FB + Seg = Tot", but the total
        /// shown is the stored ExceptionCount, not a sum worked out there.
        /// </summary>
        public int ExceptionSegmentCount;
        public int ExceptionFacebookCount;

        public int OutputFileCtr;

        /// <summary>
        /// Forced to false at the end of every Import as well as by Reset, so a saved true never
        /// carries across a restart.
        /// </summary>
        public bool FlagSaveAllCSV = false;
        /// <summary>
        /// Forced back to true at the end of every Import, whatever value was stored.
        /// </summary>
        public bool FlagKeepDebugData = true;

        // Measuring tips
        public bool TipReqSupport { get; set; }
        /// <summary>
        /// Reset turns all six tip flags back on, along with FlagMeasuringTips.
        /// </summary>
        public bool TipSquareUp { get; set; }
        public bool TipSmallError { get; set; }
        public bool TipRotate { get; set; }
        public bool TipIncAccuracy { get; set; }
        public bool TipVLE { get; set; }

        // Number of sequential launches of the app
        public int LaunchCount { get; set; }

        // Store the unique user ID for the database
        public long UserID_DB { get; set; }

        // Registration Flag
        public bool FlagUserRegistered { get; set; }

        // Calibration parameters
        public double[] CalAccel { get; set; }
        /// <summary>
        /// Like CalAccel, this holds twelve doubles. Reset writes nine values laid out as an
        /// identity 3×3 block, followed by three zeros. ToString prints every element with five
        /// decimals through PrintDoubleArray.
        /// </summary>
        public double[] CalGyro { get; set; }
        public double[] CalMag { get; set; }
        /// <summary>
        /// Reset sets these to 0.1 and 2.0. On a version change, Import restores both values if
        /// either one is below 0.01; for example, 0.005 and 3.0 become 0.1 and 2.0.
        /// </summary>
        public double CalStaticThresholdAccel { get; set; }
        public double CalStaticThresholdGyro { get; set; }

        // Algorithm Number for Filtering (-1 = Adaptive)
        public int AlgorithmNumber { get; set; }

        // Adaptive Algorithm weighting functions (for testing only)
        public double AlgorithmOne { get; set; }
        /// <summary>
        /// Reset zeroes AlgorithmOne through AlgorithmFour, and ToString prints them with three
        /// decimals.
        /// </summary>
        public double AlgorithmTwo { get; set; }
        public double AlgorithmThree { get; set; }
        public double AlgorithmFour { get; set; }

        // Case File Dimensions
        public double CaseWidth { get; set; }
        /// <summary>
        /// Reset copies the three case dimensions from GlobalItems.DI's Width, Length and Depth.
        /// Construction therefore needs GlobalItems.DI available, and later changes to it are not
        /// picked up until the next Reset.
        /// </summary>
        public double CaseLength { get; set; }
        public double CaseDepth { get; set; }

        // Video Watching Flags
        // none, color man, guide man, color results, etc...
        public bool FlagRedGreenMan { get; set; }

        public bool FlagHighPrecisionUnits { get; set; }

        public bool FlagRateReviewAllowed { get; set; }
        public bool FlagCalibrated { get; set; }
        public bool FlagHeightVector { get; set; }

        /// <summary>
        /// Cleared at the end of every Import, so a stored true never carries across a restart.
        /// </summary>
        public bool FlagAutoFinish { get; set; }
        /// <summary>
        /// For a stored version code below 20, Import copies this one flag into both FlagAuto2DA
        /// and FlagAuto3DV.
        /// </summary>
        public bool FlagAuto2D3D { get; set; }
        public bool FlagAuto2DA { get; set; }
        public bool FlagAuto3DV { get; set; }

        /// <summary>
        /// ToString prints "P2P" when this is true and "Perpendicular" when it is false. Reset sets
        /// it to false.
        /// </summary>
        public bool FlagSpaceP2P { get; set; }

        public bool Flag3DPointsClosePathEnds { get; set; }
        public bool Flag3DPointsLastLeg { get; set; }
        public bool Flag3DPointsSquareUp { get; set; }
        public bool Flag3DPointsSquareUpJoin { get; set; }
        public bool Flag3DPointsAutoIgnore { get; set; }
        
        public bool Flag3DTrajClosePathEnds { get; set; }
        public bool Flag3DTrajLastLeg { get; set; }

        public bool FlagPolygonClosePathEnds { get; set; }
        public bool FlagPolygonLastLeg { get; set; }
        public bool FlagPolygonSquareUp { get; set; }
        public bool FlagPolygonSquareUpJoin { get; set; }
        public bool FlagPolygonAutoIgnore { get; set; }

        /// <summary>
        /// On every version change, Import copies this value into FlagObjPoint2Point.
        /// </summary>
        public bool FlagUseBLE { get; set; }
        public bool FlagUseBravodexStick { get; set; }
        public bool FlagUsePhone { get; set; }
        /// <summary>
        /// Zeroed by ResetTutorialFlags, and by Import for stored version codes below 14.
        /// </summary>
        public int NumberBravodexTipScreensSeen { get; set; }

        /// <summary>
        /// These public tutorial flags are saved. ResetTutorialFlags clears them, and
        /// UpdateTutFlags can only turn them on, because it ORs each one with its private backup.
        /// </summary>
        public bool FlagTutStartM1 { get; set; }
        public bool FlagTutStartM2 { get; set; }
        public bool FlagTutResultWhite { get; set; }
        public bool FlagTutResultYellow { get; set; }
        public bool FlagTutResultClear { get; set; }
        public bool FlagTutAvgWhite { get; set; }
        public bool FlagTutAvgYellow { get; set; }
        public bool FlagTutAvgInfo { get; set; }
        public bool FlagTutSave1 { get; set; }
        public bool FlagTutSave2 { get; set; }
        public bool FlagTutAvgClear { get; set; }
        /// <summary>
        /// ResetTutorialFlags clears this flag, but it has no private backup, so UpdateTutFlags
        /// never brings it back.
        /// </summary>
        public bool FlagTutBravodexDeviceVideo { get; set; }

        // Tutorial Guide
        public bool FlagDrawMeasurementOverlayGuide { get; set; }

        // Rate Counters
        public int NumMeasurementsAvgGood { get; set; }
        public int NumMeasurementsAvgPoor { get; set; }
        public int NumMeasurementsAvgGoodReported { get; set; }
        public int NumMeasurementsAvgPoorReported { get; set; }
        public int NumMeasurementsGood { get; set; }
        public int NumMeasurementsPoor { get; set; }
        public int NumMeasurementsGoodReported { get; set; }
        public int NumMeasurementsPoorReported { get; set; }
        public int NumSingleMeasurements { get; set; }
        /// <summary>
        /// The single-measurement count at which the next rating event falls due. The constructor
        /// and Reset give 5 (a zeroed counter plus 5). On a version change, Import sets it to
        /// NumSingleMeasurements + 5, or + 10 if the user had rated.
        /// </summary>
        public int NextRateEventAt { get; set; }
        public bool FlagHappy { get; set; }
        /// <summary>
        /// Cleared by Reset, and by Import on every version change after it has been used to choose
        /// the rating gap.
        /// </summary>
        public bool FlagRated { get; set; }

        // Distance Computation Values
        public double DistanceMeasuredAvgGood { get; set; }

        /// <summary>
        /// These are stored as plain ints holding enum values, and Reset assigns them through enum
        /// casts. ToString maps ArcResultMode back to a name and prints nothing after the label for
        /// an unmatched value.
        /// </summary>
        public int ArcResultMode { get; set; }
        public int IrregularShapeOutput { get; set; }
        public int PolygonOutput { get; set; }
        public int FlightPointsMode { get; set; }

        // User's Current Competency assessment
        public double SkillLevel { get; set; }
        /// <summary>
        /// Reset sets this to Novice, with SkillLevel at 0.
        /// </summary>
        public SkillEnum SkillName { get; set; }

        /// <summary>
        /// Reset sets both filter flags to true.
        /// </summary>
        public bool FlagGyroFiltered { get; set; }
        public bool FlagAccelFiltered { get; set; }

        /// <summary>
        /// A serialized public field. Import sets it to true on every version change, and Reset
        /// sets it to false.
        /// </summary>
        public bool FlagShowWhatsNew = false;

        /// <summary>
        /// TutorialsCompleted is cleared only through ResetTutorialFlags(true), while Reset clears
        /// ModesCompleted and ModesUsed directly. For old stored version codes, Import decides
        /// FlagObjectOnly from whether TutorialsCompleted holds anything.
        /// </summary>
        public ModesTracker TutorialsCompleted { get; set; } = new ModesTracker();
        public ModesTracker ModesCompleted { get; set; } = new ModesTracker();
        public ModesTracker ModesUsed { get; set; } = new ModesTracker();

        /// <summary>
        /// Reset replaces this with a new empty list, and ToString writes it out as one JSON
        /// string.
        /// </summary>
        public List<List<BravodexWarning>> LastTenConsolidatedWarnings { get; set; } = new List<List<BravodexWarning>>();

        /// <summary>
        /// Save trims this list to its last 40 entries before serializing. Reset leaves it
        /// untouched.
        /// </summary>
        public List<string> MeasurementDataForDebug { get; set; } = new List<string>();

        // Data persisted to Android Preferences storage
        public bool[] FlagsMenuExpand { get; set; } = new bool [] {true, true, true, true, true, true};

        /// <summary>
        /// Reset writes 100.0 again, and ToString prints it with one decimal.
        /// </summary>
        public double SampleFreq { get; set; } = 100.0;

        /// <summary>
        /// The unit IDs are stored as plain numbers, and Reset writes the same values as these
        /// initializers. At the end of every Reset, GlobalItems.UnitsUpdate receives this object.
        /// ToString prints each ID next to the matching GlobalItems unit's UserList.
        /// </summary>
        public bool MetricUnits { get; set; } = true;
        public int UnitID_Linear { get; set; } = 1002;
        public int UnitID_Angle { get; set; } = 101;
        public int UnitID_Area { get; set; } = 1000;
        public int UnitID_Volume { get; set; } = 1001;
        public int UnitID_Gradient { get; set; } = 100;
        public int UnitID_LinearExport { get; set; } = 1001;

        /// <summary>
        /// Reset sets this to true, and Import does the same for stored version codes below 14.
        /// </summary>
        public bool FlagFirstTime { get; set; } = true;
        /// <summary>
        /// For old stored version codes, Import sets this to false when TutorialsCompleted holds
        /// any entry. Reset sets it to true.
        /// </summary>
        public bool FlagObjectOnly { get; set; } = true;    // new application: can only be single measurements

        public bool FlagRightHanded { get; set; } = true;
        public bool FlagSounds { get; set; } = true;
        public bool FlagMeasuringTips { get; set; } = true;
        /// <summary>
        /// ToString shows true as "P2P" and false as "E2E". Import overwrites it with FlagUseBLE on
        /// every version change.
        /// </summary>
        public bool FlagObjPoint2Point { get; set; } = true;     // P2P vs E2E for Objects (FALSE IS E2E)
        public bool Flag3DPointsShowError { get; set; } = true;
        public bool Flag3DTrajShowError { get; set; } = true;
        public bool Flag3DTrajSmoothCurves { get; set; } = true;
        public bool FlagShowConfidence { get; set; } = true;         // moved to public for serialization
        /// <summary>
        /// Reset sets this to SquareUpStrengthEnum.Mild.
        /// </summary>
        public int SquareUpStrength { get; set; } = 1;            // moved to public for serialization
        public bool FlagPolygonShowError { get; set; } = true;

        // new for whole file save
        public int PrintDimensionsOrLabels { get; set; } = 1;   // 0 = nothing printed, 1 = dim, 2 = Line#'s

        /// <summary>
        /// Reset sets this back to an empty string.
        /// </summary>
        public string BleDeviceName { get; set; } = "";                   // name of chosen BLE device (if any)

        // new for email print date and time on or off
        public bool FlagSMPrintDateTimeInEmail { get; set; } = true;

        // New Options
        public int CircleResultMode { get; set; } = 3;
        /// <summary>
        /// Reset sets this to AllPoints, and ToString prints the raw number.
        /// </summary>
        public int IrregularShapeMode { get; set; } = 1;

        // Polygon Options
        public int PolygonMode { get; set; } = 1;
        /// <summary>
        /// Reset sets this to NotchHorizon. ToString prints "FlatHorizon" only for that enum value
        /// and "NotchHorizon" for any other number.
        /// </summary>
        public int DigitalLevelMode { get; set; } = 1;

        // Flight Pts Options
        public double FPDistance { get; set; } = 0.05;
        /// <summary>
        /// Reset writes 0.05 and 0.2 again and sets FPDistanceOption to EveryMeter.
        /// </summary>
        public double FPTime { get; set; } = 0.2;
        public int FPDistanceOption { get; set; } = 1;     // set to metric by default

        /// <summary>
        /// Reset leaves this alone, so only the initializer or a stored value sets it. ToString
        /// prints it with four decimals.
        /// </summary>
        public double MaxMoveTime { get; set; } = 8.5;
        
        /// <summary>
        /// A serialized public field. Reset sets it to DI_SensitivityModes.ModeConfident, and so
        /// does Import for stored version codes below 17.
        /// </summary>
        public int SensitivityLevel;           // how reflective the measurement should be (orange, cyan, red)
        public bool FlagWarnOldSavedMeasurements { get; set; } = true;

        // Use sensor data from a VIMU (or not)
        public int VimuSensor = 0;    // -1 = use phone sensors, 0 = BravodexStick, non-zero = any db ID

        // custom reference point for yaw and pitch angles
        public double[] RefPointVector = new double[3];    // this would be the output coordinates of the DI (0,0) [or x11]

        // new to allow custom reference pt vector from file reader
        public bool FlagOverrideRefPt = false;

        // list of the features unlocked by the user and tied to API
        public List<BravodexFeature> UserAllowedFeatures { get; set; } = new List<BravodexFeature>();

        /// <summary>
        /// Reset does not touch this, and ToString appends it as it is.
        /// </summary>
        public string SensorInfo { get; set; } = string.Empty;

        // new for choose output
        public int M3DOutputMode = (int)M3DOutputModeEnum.ShareFile;
        /// <summary>
        /// Reset runs inside the constructor and sets this to an empty string, so the initializer's
        /// value never survives construction. Import fills it from UserEmail for stored version
        /// codes below 19.
        /// </summary>
        public string M3DEmailAddr = "support@measure-app.example";
        /// <summary>
        /// ToString names the four known formats and prints "????" for any other number.
        /// </summary>
        public int M3DOutputFormat = (int)M3DOutputFormatEnum.Dxf3D;


        /// <summary>
        /// Builds a default settings object. It runs both for brand-new settings and every time
        /// Json.NET deserializes stored JSON; in that case, stored values then overwrite what it
        /// set.
        /// </summary>
        public BravodexSettings()
        {
            // Start with a UserID
            UserID = Guid.NewGuid().ToString();

            // Passing false keeps construction from writing to shared preferences. UnitsUpdate
            // still runs at the end of Reset.
            Reset(false);

            // SetupDate uses local time. DaysSinceSetup measures from it, and Reset never changes
            // it.
            SetupDate = DateTime.Now;
            DontRateBeforeDate = DateTime.Now;

            // this value set to a total of 10 minutes after setup:  5 starting + 5 here
            ShowAdBravodexOneAfterDate = DateTime.Now.AddMinutes(10);
            // This is the same value Reset has just produced (0 measurements + 5), assigned again
            // after the dates.
            NextRateEventAt = 5;
        }

        // NOTE:  If reset, calibrations and default modes are lost.   So reset to what these were or what you want them to be
        public void Reset(bool save = true)
        {
            // Restores defaults for calibration, units, modes, counters, user details, tutorial
            // flags and sensor choice. It saves only when asked, but always calls
            // GlobalItems.UnitsUpdate. Among the values it leaves alone are UserID, SetupDate,
            // DontRateBeforeDate, LaunchCount, the exception counters, OutputFileCtr, MaxMoveTime,
            // SensorInfo and MeasurementDataForDebug. The calibration arrays are replaced with new
            // ones, so any reference held elsewhere keeps the old values.
            CalAccel = new double[12] {       1.0, 0.0, 0.0,
                                              0.0, 1.0, 0.0,
                                              0.0, 0.0, 1.0,
                                              0.0, 0.0, 0.0 };

            CalGyro = new double[12] {        1.0, 0.0, 0.0,
                                              0.0, 1.0, 0.0,
                                              0.0, 0.0, 1.0,
                                              0.0, 0.0, 0.0 };

            CalMag = new double[12] {        1.0, 0.0, 0.0,
                                              0.0, 1.0, 0.0,
                                              0.0, 0.0, 1.0,
                                              0.0, 0.0, 0.0 };

            CalStaticThresholdAccel = 0.1;
            CalStaticThresholdGyro = 2.0;

            AlgorithmNumber = 0;
            AlgorithmOne = 0.0;
            AlgorithmTwo = 0.0;
            AlgorithmThree = 0.0;
            AlgorithmFour = 0.0;

            SampleFreq = 100.0;

            MetricUnits = true;
            UnitID_Linear = 1002;
            UnitID_LinearExport = 1001;
            UnitID_Angle = 101;
            UnitID_Area = 1000;
            UnitID_Volume = 1001;
            UnitID_Gradient = 100;

            CaseWidth = GlobalItems.DI.Width;
            CaseLength = GlobalItems.DI.Length;
            CaseDepth = GlobalItems.DI.Depth;

            // A new bool[6] is all false, which replaces the all-true initializer. Because the
            // constructor calls Reset, even a brand-new object starts with every FlagsMenuExpand
            // entry false.
            FlagsMenuExpand = new bool[6];

            FlagFirstTime = true;
            FlagObjectOnly = true;

            FlagHighPrecisionUnits = false;
            FlagCalibrated = false;
            FlagRightHanded = true;
            FlagRateReviewAllowed = false;
            FlagSounds = true;
            FlagHeightVector = false;
            FlagSMPrintDateTimeInEmail = true;

            FlagShowWhatsNew = false;

            M3DOutputMode = (int)M3DOutputModeEnum.ShareFile;        // choose output / share
            M3DEmailAddr = string.Empty;
            M3DOutputFormat = (int)M3DOutputFormatEnum.Dxf3D;

            FlagObjPoint2Point = true;
            CircleResultMode = (int)CircleResultModeEnum.Area;
            ArcResultMode = (int)ArcRadiusResultModeEnum.ArcLength;
            IrregularShapeMode = (int)IrregularShapeModeEnum.AllPoints;
            IrregularShapeOutput = (int)IrregularShapeOutputEnum.SingleResult;

            FlagAuto2DA = false;
            FlagAuto3DV = false;
            DigitalLevelMode = (int)PolygonDigitalLevelModeEnum.NotchHorizon;
            PolygonMode = (int)PolygonModeEnum.Walkaround;
            PolygonOutput = (int)PolygonOutputEnum.SingleResult;
            FlightPointsMode = (int)FlightPointsModes.TimeOption;

            FPDistance = 0.05;
            FPTime = 0.2;
            FPDistanceOption = (int)FlightPointMetricOption.EveryMeter;

            FlagPolygonClosePathEnds = false;
            FlagPolygonLastLeg = false;
            FlagPolygonShowError = true;
            FlagPolygonSquareUp = false;
            FlagPolygonSquareUpJoin = false;   // auto-square up only if joining flight pts 180deg from sqareup
            FlagPolygonAutoIgnore = false;    // don't join points > 30 degrees off multiple of square up

            PrintDimensionsOrLabels = (int)EmailDrawingOptionsEnum.Dimension;
            Flag3DPointsClosePathEnds = false;
            Flag3DPointsLastLeg = false;
            Flag3DPointsShowError = true;
            Flag3DPointsSquareUp = false;
            Flag3DPointsSquareUpJoin = false;  // auto-square up only if joining flight pts 180deg from sqareup
            Flag3DPointsAutoIgnore = false;   // don't join points > 30 degrees off multiple of square up
            Flag3DTrajClosePathEnds = false;
            Flag3DTrajLastLeg = false;
            Flag3DTrajShowError = true;
            Flag3DTrajSmoothCurves = true;
            FlagSpaceP2P = false;      // P2P
            FlagShowConfidence = true;
            SquareUpStrength = (int)SquareUpStrengthEnum.Mild;
            FlagWarnOldSavedMeasurements = true;
            FlagDrawMeasurementOverlayGuide = false;
            FlagSaveAllCSV = false;
            FlagKeepDebugData = true;    // to help with debugging

            FlagUserRegistered = false;
            SkillName = SkillEnum.Novice;
            SkillLevel = 0.0;
            // ModesCompleted and ModesUsed are cleared in place; TutorialsCompleted is handled by
            // ResetTutorialFlags further down.
            ModesCompleted.Clear();
            ModesUsed.Clear();
            DistanceMeasuredAvgGood = 0.0;
            NumMeasurementsAvgGood = 0;
            NumMeasurementsAvgPoor = 0;
            NumMeasurementsAvgGoodReported = 0;
            NumMeasurementsAvgPoorReported = 0;
            NumMeasurementsGood = 0;
            NumMeasurementsPoor = 0;
            NumMeasurementsGoodReported = 0;
            NumMeasurementsPoorReported = 0;
            NumSingleMeasurements = 0;
            // With NumSingleMeasurements just zeroed, this gives 5.
            NextRateEventAt = NumSingleMeasurements + 5;
            FlagHappy = false;
            FlagRated = false;

            UserFirstName = "";
            UserLastName = "";
            UserEmail = "";
            UserPassword = "";
            UserID_DB = 0;
            // These are new lists rather than cleared ones, so any reference to the old lists
            // keeps its contents.
            UserAllowedFeatures = new List<BravodexFeature>();
            LastTenConsolidatedWarnings = new List<List<BravodexWarning>>();

            DebugMode = false;
            MeasurementCheckTestMode = false;

            // Passing true also clears TutorialsCompleted. The call clears the pending-merge
            // marker too, so the Save below does not OR the old tutorial backups back into the
            // cleared flags.
            ResetTutorialFlags(true);

            FlagAutoFinish = false;
            FlagAuto2D3D = false;
            FlagUsePhone = false;
            FlagUseBLE = false;
            FlagUseBravodexStick = false;
            BleDeviceName = string.Empty;
            SensitivityLevel = (int)DI_SensitivityModes.ModeConfident;
            TutVideosSeen.Clear();

            // One minute from now. The constructor overrides this with ten minutes, but a later
            // Reset(true) keeps the one-minute value.
            ShowAdBravodexOneAfterDate = DateTime.Now.AddMinutes(1);
            VimuSensor = 0;  // use bravodex stick
            RefPointVector = new double[3];
            FlagOverrideRefPt = false;

            FlagGyroFiltered = true;    // reset to original values
            FlagAccelFiltered = true;

            FlagMeasuringTips = true;
            TipReqSupport = true;
            TipSquareUp = true;
            TipSmallError = true;
            TipRotate = true;
            TipIncAccuracy = true;
            TipVLE = true;

            // The save writes the JSON with every default above. It runs before UnitsUpdate, which
            // happens whether or not saving was requested.
            if (save)
            {
                Save();
            }

            // update the logging stuff:
            GlobalItems.UnitsUpdate(this);
        }

        /// <summary>
        /// Clears the public tutorial flags, the tip-screen count and the overlay guide flag. When
        /// flagClearModes is true, it also clears TutorialsCompleted. It ends by clearing the
        /// pending-merge marker, so a later UpdateTutFlags leaves these cleared values in place.
        /// </summary>
        public void ResetTutorialFlags(bool flagClearModes = false)
        {
            // clear all the tutorial flags
            FlagRedGreenMan = false;
            FlagTutStartM1 = false;
            FlagTutStartM2 = false;
            FlagTutResultWhite = false;
            FlagTutResultYellow = false;
            FlagTutResultClear = false;
            FlagTutAvgWhite = false;
            FlagTutAvgYellow = false;
            FlagTutAvgInfo = false;
            FlagTutSave1 = false;
            FlagTutSave2 = false;
            FlagTutAvgClear = false;
            FlagTutBravodexDeviceVideo = false;
            NumberBravodexTipScreensSeen = 0;

            // clear on screen tutorial guide flags
            FlagDrawMeasurementOverlayGuide = false;

            if (flagClearModes)
            {
                TutorialsCompleted.Clear();
            }

            _flagUpdateTutFlagsAtSave = false;
        }

        /// <summary>
        /// Copies the current tutorial flags into the private backups, then clears the public ones
        /// through ResetTutorialFlags(false), which leaves TutorialsCompleted as it is. Only flags
        /// that have a backup are copied; FlagTutBravodexDeviceVideo and
        /// NumberBravodexTipScreensSeen are cleared without one.
        /// </summary>
        public void ClearTutFlagsUntilSave()
        {
            // warp advanced in the tutorial / return back

            _flagRedGreenMan = FlagRedGreenMan;
            // Each backup takes the flag's current value, overwriting any earlier backup rather
            // than merging with it.
            _flagTutStartM1 = FlagTutStartM1;
            _flagTutStartM2 = FlagTutStartM2;
            _flagTutResultWhite = FlagTutResultWhite;
            _flagTutResultYellow = FlagTutResultYellow;
            _flagTutResultClear = FlagTutResultClear;
            _flagTutAvgWhite = FlagTutAvgWhite;
            _flagTutAvgYellow = FlagTutAvgYellow;
            _flagTutAvgInfo = FlagTutAvgInfo;
            _flagTutSave1 = FlagTutSave1;
            _flagTutSave2 = FlagTutSave2;
            _flagTutAvgClear = FlagTutAvgClear;
            _flagDrawMeasurementOverlayGuide = FlagDrawMeasurementOverlayGuide;

            _flagUpdateTutFlagsAtSave = true;
            ResetTutorialFlags(false);
        }

        /// <summary>
        /// Save calls this before serializing. It does nothing unless the pending-merge marker is
        /// set. When the marker is set, it merges every backup into its public flag and then clears
        /// the marker, so the merge happens at most once per marking.
        /// </summary>
        public void UpdateTutFlags()
        {
            // check that we need to update tutFlags
            if (_flagUpdateTutFlagsAtSave)
            {
                // A flag ends true if it was true either in the backup or now. For example, backup
                // true and current false gives true, while both false stays false.
                FlagRedGreenMan = _flagRedGreenMan || FlagRedGreenMan;
                FlagTutStartM1 = _flagTutStartM1 || FlagTutStartM1;
                FlagTutStartM2 = _flagTutStartM2 || FlagTutStartM2;
                FlagTutResultWhite = _flagTutResultWhite || FlagTutResultWhite;
                FlagTutResultYellow = _flagTutResultYellow || FlagTutResultYellow;
                FlagTutResultClear = _flagTutResultClear || FlagTutResultClear;
                FlagTutAvgWhite = _flagTutAvgWhite || FlagTutAvgWhite;
                FlagTutAvgYellow = _flagTutAvgYellow || FlagTutAvgYellow;
                FlagTutAvgInfo = _flagTutAvgInfo || FlagTutAvgInfo;
                FlagTutSave1 = _flagTutSave1 || FlagTutSave1;
                FlagTutSave2 = _flagTutSave2 || FlagTutSave2;
                FlagTutAvgClear = _flagTutAvgClear || FlagTutAvgClear;
                FlagDrawMeasurementOverlayGuide = _flagDrawMeasurementOverlayGuide || FlagDrawMeasurementOverlayGuide;
                _flagUpdateTutFlagsAtSave = false;
            }
        }

        /// <summary>
        /// Loads settings from shared preferences. It uses the stored JSON when present, and a
        /// freshly built object when the string is empty or deserialization throws. When the stored
        /// version code differs from the installed one, it resets counters and rating state and
        /// applies version-gated changes in a fixed order. Import itself never saves; upgraded
        /// values reach storage only at the next Save.
        /// </summary>
        public static BravodexSettings Import()
        {
            // Nullable because it stays null when nothing is stored or deserialization throws; the
            // finally block swaps in a new object in those cases.
            BravodexSettings? mSettings = null;

            bool success = false;

            try
            {
                // get and deserialize the settings object
                string jsonString = Application.Context.GetSharedPreferences(Application.Context.PackageName, FileCreationMode.Private).GetString("BravodexSettings", string.Empty);

                // An empty string is the GetString default when the key is absent, so it means
                // nothing has been saved yet. The method then falls through to the finally block
                // with success still false.
                if (jsonString.Length > 0)
                {
                    // deserialize into the object
                    mSettings = JsonConvert.DeserializeObject<BravodexSettings>(jsonString);
                    // success is set before the upgrade steps, so an exception inside them keeps
                    // the deserialized object. Because Version is written only at the very end,
                    // those steps then run again on the next Import.
                    success = true;

                    // Read fresh here rather than from the Version initializer, because the
                    // deserialized object's Version holds the stored code.
                    int? curVersion = (int)PackageInfoCompat.GetLongVersionCode(Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0));

                    // Equal codes skip every step below. Any difference, including a lower
                    // installed code, runs them.
                    if (mSettings.Version != curVersion)
                    {
                        // reset some values on new version
                        mSettings.ExceptionCount = 0;
                        mSettings.ExceptionFacebookCount = 0;
                        mSettings.ExceptionSegmentCount = 0;
                        // Two minutes from now, replacing whatever date was stored.
                        mSettings.ShowAdBravodexOneAfterDate = DateTime.Now.AddMinutes(2);          // add another 2 minutes

                        // min requirements for measurements will be over:
                        mSettings.NextRateEventAt = mSettings.NumSingleMeasurements + 5;
                        // Rating gap example: 12 single measurements with FlagRated true gives 22,
                        // and with FlagRated false gives 17. FlagRated is then cleared, so rating
                        // state starts over on each new version.
                        if (mSettings.FlagRated)
                        {
                            mSettings.NextRateEventAt = mSettings.NumSingleMeasurements + 10;
                        }

                        mSettings.FlagRated = false;

                        // finally Start fixing the mSettings flags based on APK version:
                        if (mSettings.Version < 14)    //  version 1.0.1.2
                        {
                            // Version before Unity Activity (4.0)
                            mSettings.FlagCalibrated = false;
                            // Codes below 14 get the widest reset: calibration marked undone with
                            // default thresholds and sensitivity, the first-time flow and database
                            // ID reset, BLE and phone use off, tip counters zeroed, and
                            // registration cleared.
                            mSettings.CalStaticThresholdAccel = 0.1;
                            mSettings.CalStaticThresholdGyro = 2.0;
                            mSettings.SensitivityLevel = (int)DI_SensitivityModes.ModeConfident;

                            mSettings.FlagFirstTime = true;
                            mSettings.UserID_DB = 0;
                            mSettings.FlagUseBLE = false;
                            mSettings.FlagUsePhone = false;
                            mSettings.FlagTutBravodexDeviceVideo = false;
                            mSettings.NumberBravodexTipScreensSeen = 0;

                            // FlagObjectOnly follows whether any tutorial was completed: a
                            // non-empty TutorialsCompleted gives false, and a null or empty one
                            // gives true.
                            if (mSettings.TutorialsCompleted != null && mSettings.TutorialsCompleted.Count() > 0)
                            {
                                mSettings.FlagObjectOnly = false;
                            }
                            else
                            {
                                mSettings.FlagObjectOnly = true;
                            }

                            mSettings.FlagUserRegistered = false;
                        }
                        else if (mSettings.Version < 17)      //  version 1.0.1.5
                        {
                            // Version beteween 4.0 and 4.1
                            mSettings.FlagCalibrated = false;
                            mSettings.CalStaticThresholdAccel = 0.1;
                            mSettings.CalStaticThresholdGyro = 2.0;
                            mSettings.SensitivityLevel = (int)DI_SensitivityModes.ModeConfident;
                            mSettings.FlagUsePhone = false;

                            // Because of the else-if, only codes 14 to 16 get this narrower reset.
                            // Here FlagObjectOnly can only go from true to false, never the other
                            // way; for example, code 15 with a completed tutorial ends false.
                            if (mSettings.FlagObjectOnly && mSettings.TutorialsCompleted != null && mSettings.TutorialsCompleted.Count() > 0)
                            {
                                mSettings.FlagObjectOnly = false;
                            }
                        }

                        // From here on the checks are independent ifs, so a low code passes
                        // through every one. For example, stored 16 runs the branch above plus the
                        // 19, 20, 24 and 155 blocks, while stored 21 runs only the 24 and 155
                        // blocks. The threshold check and the FlagObjPoint2Point copy run on any
                        // version change.
                        if (mSettings.Version < 19)    //  version 1.0.1.7
                        {
                            // Version before DXF 3D File had a way to share to an email addr
                            mSettings.M3DEmailAddr = mSettings.UserEmail;       // move this to DXFEmail
                            mSettings.M3DOutputMode = (int)M3DOutputModeEnum.ShareFile;        // choose output / share
                        }

                        // Splits the old combined auto flag into the two separate flags, each
                        // starting with its value.
                        if (mSettings.Version < 20)    //  version 1.0.1.8
                        {
                            mSettings.FlagAuto2DA = mSettings.FlagAuto2D3D;
                            mSettings.FlagAuto3DV = mSettings.FlagAuto2D3D;
                        }

                        // Runs on every version change, whatever the stored code.
                        if (mSettings.CalStaticThresholdAccel < 0.01 || mSettings.CalStaticThresholdGyro < 0.01)
                        {
                            mSettings.CalStaticThresholdAccel = 0.1;
                            mSettings.CalStaticThresholdGyro = 2.0;
                        }

                        // Codes below 24 start with the overlay guide turned off.
                        if (mSettings.Version < 24)      // version > 1.0.1.12
                        {
                            mSettings.FlagDrawMeasurementOverlayGuide = false;  // touch has to occur first
                        }

                        // For codes below 155, the true entries in FlagsMenuExpand are counted.
                        // More than one clears all of them, while zero or exactly one is kept as
                        // it is. For example, [true,false,true,false,false,false] counts 2 and
                        // becomes all false.
                        if (mSettings.Version < 155)     // version > 1.5.9.5

                        {
                            int numMenus = 0;
                            foreach (var b in mSettings.FlagsMenuExpand)
                            {
                                numMenus += b ? 1 : 0;
                            }

                            if (numMenus > 1)
                            {
                                // uncheck all menus
                                for (int i = 0; i < mSettings.FlagsMenuExpand.Length; i++)
                                {
                                    mSettings.FlagsMenuExpand[i] = false;
                                }
                            }
                        }

                        // Fix for point 2 point refactor
                        if (mSettings.FlagUseBLE != mSettings.FlagObjPoint2Point)
                        {
                            // Runs on every version change. The comparison only skips assigning an
                            // equal value, so the net effect is FlagObjPoint2Point = FlagUseBLE.
                            mSettings.FlagObjPoint2Point = mSettings.FlagUseBLE;
                        }

                        // Turns on the what's-new display. Version then takes the installed code
                        // as the last step, so an exception earlier leaves the old code in place
                        // and these steps repeat next time.
                        mSettings.FlagShowWhatsNew = true;     // show whats new on new version

                        // finally, must update version variable last
                        mSettings.Version = curVersion.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // the usual test means a new one is used
                if (!success)
                {
                    // Covers both the empty-string case and an exception thrown before success was
                    // set. The new object gets a fresh UserID and all of Reset's defaults, and it
                    // is not saved here.
                    mSettings = new BravodexSettings();
                }

                // Runs on every path, including after the fallback, so debug data is kept whatever
                // the stored value says.
                mSettings.FlagKeepDebugData = true;
            }

            // Finally, default this off (or turn it off for a new regular apk release)
            mSettings.FlagSaveAllCSV = false;
            // Applied on every return path after the try block, so neither flag carries over from
            // storage.
            mSettings.FlagAutoFinish = false;

            return mSettings;
        }

        /// <summary>
        /// Writes the whole object as JSON under the same key Import reads. UpdateTutFlags runs
        /// first, so any pending tutorial merge lands in the saved JSON. Json.NET's defaults skip
        /// private members, so the backups themselves are never written.
        /// </summary>
        public void Save()
        {
            // Update the tutorial flags
            UpdateTutFlags();

            // only keeping 40 debug messages
            if (MeasurementDataForDebug.Count > 40)
            {
                // Keeps the last 40 entries by removing from the front. For example, with 55
                // entries, RemoveRange(0, 15) drops the first 15.
                MeasurementDataForDebug.RemoveRange(0, MeasurementDataForDebug.Count - 40);
            }

            //Serialize
            string jsonString = JsonConvert.SerializeObject(this);

            // Get editor
            var editor = Application.Context.GetSharedPreferences(Application.Context.PackageName, FileCreationMode.Private).Edit();

            // This key string must match the one Import looks up; if only one side changes, Import
            // finds nothing and falls back to defaults.
            editor.PutString("BravodexSettings", jsonString);

            // Commit writes synchronously, so the call blocks until preferences are stored. Its
            // boolean result is not checked.
            editor.Commit();
        }

        /// <summary>
        /// Counts whole days since SetupDate, truncated toward zero; for example, 2.9 days gives 2.
        /// </summary>
        public int DaysSinceSetup()
        {
            return (int)((DateTime.Now - SetupDate).TotalDays);
        }

        public bool IsSecretMenuAllowed()
        {
            bool flag = false;

            return flag;
        }

        /// <summary>
        /// Joins the array elements with "; " in invariant culture. The last element is appended
        /// after the loop, so the array needs at least one element. With "N3", {1, 0, 1234.5} gives
        /// "1.000; 0.000; 1,234.500", because the N format adds group separators.
        /// </summary>
        private string PrintDoubleArray(double[] da, string format = "N3")
        {
            string res = "";

            int ii = 0;
            for (; ii < da.Length - 1; ii++)
            {
                res += da[ii].ToString(format, CultureInfo.InvariantCulture) + "; ";
            }
            res += da[ii].ToString(format, CultureInfo.InvariantCulture);

            return res;
        }

        /// <summary>
        /// Builds a multi-line text dump of most settings for diagnostics, using invariant culture
        /// for numbers and booleans. Some lines read state outside this object: unit names from
        /// GlobalItems, plus the square-up angle and flight-point distance text from UtilityClass.
        /// </summary>
        public override string ToString()
        {
            string s = "";

            // Version and Setup Info
            s += "Version: " + Version + "\r\n";
            // Printed in UTC, while DaysSinceSetup below measures against local time.
            s += "SetupDate: " + SetupDate.ToUniversalTime().ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "DaysSinceSetup: " + DaysSinceSetup().ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "LaunchCount: " + LaunchCount.ToString(CultureInfo.InvariantCulture) + "\r\n";

            // Unique ID and Registration
            s += "UserID: " + UserID + "\r\n";
            s += "UserID (DB): " + UserID_DB.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "UserFirstName: " + UserFirstName + "\r\n";
            s += "UserLastName: " + UserLastName + "\r\n";
            s += "UserEmail: " + UserEmail + "\r\n";

            // Operation (SCU, P2P)
            s += "FlagUseBLE: " + FlagUseBLE.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagUseBravodexStick: " + FlagUseBravodexStick.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagUsePhone: " + FlagUsePhone.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "BLE DevName: " + BleDeviceName + "\r\n";
            s += "FlagOBjectP2P: " + ((FlagObjPoint2Point) ? "P2P" : "E2E") + "\r\n";
            s += "FlagSpaceP2P: " + ((FlagSpaceP2P) ? "P2P" : "Perpendicular") + "\r\n";

            // Modes
            s += "Flag3DPointsClosePathEnds: " + Flag3DPointsClosePathEnds.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "Flag3DPointsLastLeg: " + Flag3DPointsLastLeg.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "Flag3DPointsShowError: " + Flag3DPointsShowError.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "Flag3DPointsSquareUp: " + Flag3DPointsSquareUp.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "Flag3DPointsSquareUpJoin: " + Flag3DPointsSquareUpJoin.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "Flag3DPointsAutoIgnore: " + Flag3DPointsAutoIgnore.ToString(CultureInfo.InvariantCulture) + "\r\n";

            s += "Flag3DTrajClosePathEnds: " + Flag3DTrajClosePathEnds.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "Flag3DTrajLastLeg: " + Flag3DTrajLastLeg.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "Flag3DTrajShowError: " + Flag3DTrajShowError.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagShowConfidence: " + FlagShowConfidence.ToString(CultureInfo.InvariantCulture) + "\r\n";

            s += "FlagAuto2DA: " + FlagAuto2DA.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagAuto3DV: " + FlagAuto3DV.ToString(CultureInfo.InvariantCulture) + "\r\n";

            s += "FlagPolygonClosePathEnds: " + FlagPolygonClosePathEnds.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagPolygonLastLeg: " + FlagPolygonLastLeg.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagPolygonShowError: " + FlagPolygonShowError.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagPolygonSquareUp: " + FlagPolygonSquareUp.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagPolygonSquareUpJoin: " + FlagPolygonSquareUpJoin.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagPolygonAutoIgnore: " + FlagPolygonAutoIgnore.ToString(CultureInfo.InvariantCulture) + "\r\n";

            // Flight Points
            s += "FPDistanceOption: " + FPDistanceOption.ToString() + " (" + UtilityClass.GetFlightPointsDistanceString(GlobalItems.Unit_Linear, FPDistanceOption) + ")" + "\r\n";

            // new Text
            s += "SquareUpStrength: " + UtilityClass.GetSquareUpAngle().ToString("F1", CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagGyroFiltered: " + FlagGyroFiltered.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagAccelFiltered: " + FlagAccelFiltered.ToString(CultureInfo.InvariantCulture) + "\r\n";

            // 1 prints "Dimensions" and 2 prints "LineNumbers"; 0 or any other value falls to the
            // default, "NONE".
            s += "PrintDimensionsOrLabels: ";
            switch (PrintDimensionsOrLabels)
            {
                case 1:
                    s += "Dimensions";
                    break;
                case 2:
                    s += "LineNumbers";
                    break;
                default:
                    s += "NONE";
                    break;
            }
            s += "\r\n";

            s += "CircleResultMode: ";
            // There is no default branch, so a value outside 0 to 3 leaves the label with nothing
            // after it.
            switch (CircleResultMode)
            {
                case 0:
                    s += "Radius";
                    break;
                case 1:
                    s += "Diameter";
                    break;
                case 2:
                    s += "Circumference";
                    break;
                case 3:
                    s += "Area";
                    break;
            }
            s += "\r\n";

            s += "ArcResultMode: ";
            switch (ArcResultMode)
            {
                case (int)ArcRadiusResultModeEnum.ArcLength:
                    s += "ArcLength";
                    break;
                case (int)ArcRadiusResultModeEnum.ArcAngle:
                    s += "ArcAngle";
                    break;
                case (int)ArcRadiusResultModeEnum.ArcArea:
                    s += "ArcArea";
                    break;
                case (int)ArcRadiusResultModeEnum.ChordLength:
                    s += "ChordLength";
                    break;
                case (int)ArcRadiusResultModeEnum.Radius:
                    s += "Radius";
                    break;
            }
            s += "\r\n";

            s += "IrregularShapeMode: " + IrregularShapeMode.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "IrregularShapeOutput: " + IrregularShapeOutput.ToString(CultureInfo.InvariantCulture) + "\r\n";

            // Only BestFitSurface prints "BestFit"; every other mode value prints "PlanView".
            s += "PolygonMode: " + ((PolygonMode == (int)PolygonModeEnum.BestFitSurface) ? "BestFit" : "PlanView") + "\r\n";
            s += "DigitalLevelMode: " + ((DigitalLevelMode == (int)PolygonDigitalLevelModeEnum.FlatHorizon) ? "FlatHorizon" : "NotchHorizon") + "\r\n";

            s += "MaxMoveTime: " + MaxMoveTime.ToString("F4", CultureInfo.InvariantCulture) + "\r\n";

            // Calibrations
            s += "CalAccel: " + PrintDoubleArray(CalAccel, "N5") + "\r\n";
            // Each calibration array goes through PrintDoubleArray with five decimals, so each
            // must hold at least one element.
            s += "CalGyro: " + PrintDoubleArray(CalGyro, "N5") + "\r\n";
            s += "CalMag: " + PrintDoubleArray(CalMag, "N5") + "\r\n";
            s += "CalStaticTh ACC: " + CalStaticThresholdAccel.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "CalStaticTh GYR: " + CalStaticThresholdGyro.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "AlgorithmNumber: " + AlgorithmNumber.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "AlgorithmOne: " + AlgorithmOne.ToString("N3", CultureInfo.InvariantCulture) + "\r\n";
            s += "AlgorithmTwo: " + AlgorithmTwo.ToString("N3", CultureInfo.InvariantCulture) + "\r\n";
            s += "AlgorithmThree: " + AlgorithmThree.ToString("N3", CultureInfo.InvariantCulture) + "\r\n";
            s += "AlgorithmFour: " + AlgorithmFour.ToString("N3", CultureInfo.InvariantCulture) + "\r\n";
            s += "SampleFreq: " + SampleFreq.ToString("N1", CultureInfo.InvariantCulture) + "\r\n";

            // menu states
            s += "FlagsMenuExpand: ";
            // Every entry gets a trailing ", ", including the last one.
            foreach (var b in FlagsMenuExpand)
            {
                s += b.ToString(CultureInfo.InvariantCulture) + ", ";
            }
            s += "\r\n";

            // Units
            s += "Units:\r\n";
            // Each unit line pairs the stored ID with the current GlobalItems unit's UserList. The
            // two halves reflect different state if GlobalItems has not been updated since the ID
            // changed.
            s += "Linear: " + UnitID_Linear + " -> " + GlobalItems.Unit_Linear.UserList + "\r\n";
            s += "Angle: " + UnitID_Angle + " -> " + GlobalItems.Unit_Angle.UserList + "\r\n";
            s += "Area: " + UnitID_Area + " -> " + GlobalItems.Unit_Area.UserList + "\r\n";
            s += "Volume: " + UnitID_Volume + " -> " + GlobalItems.Unit_Volume.UserList + "\r\n";
            s += "Gradient: " + UnitID_Gradient + " -> " + GlobalItems.Unit_Gradient.UserList + "\r\n";
            s += "Export: " + UnitID_LinearExport + " -> " + GlobalItems.Unit_LinearExport.UserList + "\r\n";

            s += "MetricUnits: " + MetricUnits.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "CaseWidth: " + CaseWidth.ToString("N2", CultureInfo.InvariantCulture) + "\r\n";
            s += "CaseLength: " + CaseLength.ToString("N2", CultureInfo.InvariantCulture) + "\r\n";
            s += "CaseDepth: " + CaseDepth.ToString("N2", CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagFirstTime: " + FlagFirstTime.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagObjectOnly: " + FlagObjectOnly.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagHighPrecisionUnits: " + FlagHighPrecisionUnits.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagCalibrated: " + FlagCalibrated.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagRateReviewAllowed: " + FlagRateReviewAllowed.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagSounds: " + FlagSounds.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagHeightVector: " + FlagHeightVector.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagMeasuringTips: " + FlagMeasuringTips.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "TipReqSupport: " + TipReqSupport.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "TipSquareUp: " + TipSquareUp.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "TipSmallError: " + TipSmallError.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "TipRotate: " + TipRotate.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "TipIncAccuracy: " + TipIncAccuracy.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "TipVLE: " + TipVLE.ToString(CultureInfo.InvariantCulture) + "\r\n";

            s += "FlagUserRegistered: " + FlagUserRegistered.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagFirstTime: " + FlagFirstTime.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagObjectOnly: " + FlagObjectOnly.ToString(CultureInfo.InvariantCulture) + "\r\n";

            // Counters
            s += "NumSingleMeasurements: " + NumSingleMeasurements.ToString(CultureInfo.InvariantCulture) + "\r\n";
            // Each counter prints as "total [reported]", for example "Num.Good: 12 [3]".
            s += "Num.AvgGood: " + NumMeasurementsAvgGood.ToString(CultureInfo.InvariantCulture) + " [" + NumMeasurementsAvgGoodReported.ToString(CultureInfo.InvariantCulture) + "]" + "\r\n";
            s += "Num.AvgPoor: " + NumMeasurementsAvgPoor.ToString(CultureInfo.InvariantCulture) + " [" + NumMeasurementsAvgPoorReported.ToString(CultureInfo.InvariantCulture) + "]" + "\r\n";
            s += "Num.Good: " + NumMeasurementsGood.ToString(CultureInfo.InvariantCulture) + " [" + NumMeasurementsGoodReported.ToString(CultureInfo.InvariantCulture) + "]" + "\r\n";
            s += "Num.Poor: " + NumMeasurementsPoor.ToString(CultureInfo.InvariantCulture) + " [" + NumMeasurementsPoorReported.ToString(CultureInfo.InvariantCulture) + "]" + "\r\n";

            // More on Distance
            s += "DistanceMeasuredAvgGood: " + DistanceMeasuredAvgGood.ToString("N1", CultureInfo.InvariantCulture) + "\r\n";

            // The three trackers are written through ModesTracker.Serialize.
            s += "TutorialsCompleted: " + TutorialsCompleted.Serialize() + "\r\n";
            s += "ModesCompleted: " + ModesCompleted.Serialize() + "\r\n";
            s += "ModesUsed: " + ModesUsed.Serialize() + "\r\n";
            s += "TutVideosSeen: " + UtilityClass.GetListString(TutVideosSeen) + "\r\n";
            s += "SkillLevel: " + SkillLevel.ToString("N2", CultureInfo.InvariantCulture) + "\r\n";
            s += "SkillName: " + SkillName.ToString() + "\r\n";
            s += "DebugMode: " + DebugMode.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "MeasurementCheckTestMode: " + MeasurementCheckTestMode.ToString(CultureInfo.InvariantCulture) + "\r\n";

            // Flags
            s += "Tutorial Flags: \r\n";
            s += "FlagRedGreenMan: " + FlagRedGreenMan.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutStartM1: " + FlagTutStartM1.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutStartM2: " + FlagTutStartM2.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutResultWhite: " + FlagTutResultWhite.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutResultYellow: " + FlagTutResultYellow.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutResultClear: " + FlagTutResultClear.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutAvgWhite: " + FlagTutAvgWhite.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutAvgYellow: " + FlagTutAvgYellow.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutAvgInfo: " + FlagTutAvgInfo.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutSave1: " + FlagTutSave1.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutSave2: " + FlagTutSave2.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutAvgClear: " + FlagTutAvgClear.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagTutBravodexDeviceVideo: " + FlagTutBravodexDeviceVideo.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "NumberBravodexTipScreensSeen: " + NumberBravodexTipScreensSeen.ToString(CultureInfo.InvariantCulture) + "\r\n";

            s += "FlagDrawMeasurementOverlayGuide: " + FlagDrawMeasurementOverlayGuide.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagAutoFinish: " + FlagAutoFinish.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "Sensitivity: " + SensitivityLevel.ToString(CultureInfo.InvariantCulture) + "\r\n";

            s += "FlagHappy: " + FlagHappy.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "FlagRated: " + FlagRated.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "NextRateAt: " + NextRateEventAt.ToString(CultureInfo.InvariantCulture) + "\r\n";
            s += "ShowAdBravodexONE: " + ShowAdBravodexOneAfterDate.ToString(CultureInfo.InvariantCulture) + "\r\n";

            s += "FlagOverrideRefPt: " + FlagOverrideRefPt.ToString(CultureInfo.InvariantCulture) + "\r\n";
            // Reads indexes 0 to 2 directly, so RefPointVector must hold at least three elements;
            // the initializer and Reset both give it exactly three.
            s += "RefPtVec: " + RefPointVector[0].ToString("F3", CultureInfo.InvariantCulture) + "; " + RefPointVector[1].ToString("F3", CultureInfo.InvariantCulture) + "; " + RefPointVector[2].ToString("F3", CultureInfo.InvariantCulture) + "\r\n";

            // An empty feature list prints "[none]". Otherwise one line follows per feature,
            // giving its name, expiry date and module ID.
            s += "\r\nUserAllowedFeatures: " + ((UserAllowedFeatures.Count == 0) ? "[none]\r\n" : "\r\n");

            foreach (var feature in UserAllowedFeatures)
            {
                s += feature.FeatureName + " - " + feature.AllowedUntil.ToString(CultureInfo.InvariantCulture) + " (" + feature.ModuleID + ")\r\n";
            }

            // Mode 0 prints "SaveFileOnly", and any other value prints "Share".
            s += "3D Output Mode: " + ((M3DOutputMode == 0) ? "SaveFileOnly" : "Share") + "\r\n";
            s += "3D Output Format: ";
            switch (M3DOutputFormat)
            {
                case (int)M3DOutputFormatEnum.CSV:
                    s += "CSV";
                    break;
                case (int)M3DOutputFormatEnum.Dxf3D:
                    s += "DXF";
                    break;
                case (int)M3DOutputFormatEnum.Dxf2D:
                    s += "DXF-2D";
                    break;
                case (int)M3DOutputFormatEnum.PDF:
                    s += "PDF";
                    break;
                default:
                    s += "????";
                    break;
            }
            s += "\r\n";

            s += "3D Email Addr: " + M3DEmailAddr + "\r\n";

            s += "SensorInfo: " + SensorInfo + "\r\n";

            s += "Exceptions (FB+Seg=Tot): " + ExceptionFacebookCount.ToString(CultureInfo.InvariantCulture) + " + " + ExceptionSegmentCount.ToString(CultureInfo.InvariantCulture) + " = " + ExceptionCount.ToString(CultureInfo.InvariantCulture) + "\r\n";
            // Prints the debug entry count, then each entry prefixed with ">> ". Save trims the
            // list to 40, but more entries may have been added since the last Save.
            s += "MDFD: Count=" + MeasurementDataForDebug.Count.ToString(CultureInfo.InvariantCulture) + "\r\n";
            foreach (var item in MeasurementDataForDebug)
            {
                s += ">> " + item + "\r\n";
            }
            s += "\n";

            // The warnings are serialized as a single JSON line. The ending mixes "\n" and "\r\n"
            // line breaks.
            s += "LTCW: " + JsonConvert.SerializeObject(LastTenConsolidatedWarnings);
            s += "\n";
            s += "\n";

            s += "\r\n\r\n";

            return s;
        }
    }
}
