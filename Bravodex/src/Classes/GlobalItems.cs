/*
 * Keeps the app's shared state in static members: the loaded settings object S, the known Bravodex
 * modules, the current measurement batch, UI sizes, fonts, unit objects and many one-shot flags
 * that screens read and set. ImportSettings must run before most other members, because they
 * dereference S without checking it. It loads settings, counts the launch, seeds the achievement
 * baseline, recomputes the skill level and resolves the unit objects. ClearMeasurements scores a
 * finished batch and feeds CalcSkillLevel, which saves skill changes through S.Save.
 * UpdateBravodexFeaturesForUser downloads entitlements into S.UserAllowedFeatures for
 * TestBravodexFeature to check, and ToString builds a plain-text diagnostic report from all of
 * this state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Util;

using AndroidX.Core.Content.PM;

using IxMilia.Dxf;

using BravaFen;

using ZalleVik;

using Bravodex.Model;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PhoneAppWebService;

using Color = Android.Graphics.Color;
using Environment = System.Environment;
using File = System.IO.File;
using FileNotFoundException = System.IO.FileNotFoundException;
using Path = System.IO.Path;

using Application = Android.App.Application;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;
using DateTime = System.DateTime;
using Task = System.Threading.Tasks.Task;


namespace Bravodex.Classes
{

  public static class GlobalItems
  {
    /// <summary>
    /// Null until ImportSettings assigns it. The private setter means only this class replaces it,
    /// and UpdateBravodexFeaturesForUser is the only method here that checks it for null before
    /// use.
    /// </summary>
    internal static BravodexSettings S { get; private set; } = null;
    internal static BravodexBluetooth mBLE = null;

    /// <summary>
    /// Denominator of both 25-point shares in CalcSkillLevel, so completing this many tutorials or
    /// modes earns the full share.
    /// </summary>
    internal const int NumBravodexModes = 26;

    internal static LocationHandler mLH = new LocationHandler();

    internal static BravaFen.BravodexModes BravodexMode = BravaFen.BravodexModes.None;

    internal static List<string> TempSaves = new List<string>();
    /// <summary>
    /// Current batch of measurements; ClearMeasurements scores it when it holds at least two and
    /// then empties it.
    /// </summary>
    internal static List<Measurement> Measurements { get; set; } = new List<Measurement>();
    internal static Measurement AverageM = null;
    /// <summary>
    /// Starts at DateTime tick zero in UTC, the smallest value, so any real measurement time
    /// compares later.
    /// </summary>
    internal static DateTime DateTimeOfLastMeasurement = new DateTime(0, DateTimeKind.Utc);
    internal static List<BravodexWarning> Warnings { get; set; } = new List<BravodexWarning>();
    internal static int WarningIndex { get; set; } = 0;

    internal static MotionMeasure Measure { get; set; } = null;

    internal static BravodexSFX SFX { get; set; } = null;

    internal static Typeface tfAvenirBook = null;
    internal static Typeface tfAvenirMedium = null;
    internal static Typeface tfAvenirBlack = null;

    internal const int logoSize = 32768;
    /// <summary>
    /// Fixed buffer filled by PrepLogoAnimation; its length caps how many bytes of the asset are
    /// kept.
    /// </summary>
    internal static byte[] logoAnimation = new byte[logoSize];
    internal static string url_tutorial;

    internal static bool FlagPrepStandardSizes = true;
    internal static int ButtonSize = 38;
    internal static int HeightDP = 640;
    internal static int WidthDP = 360;
    internal static double BatteryVoltageThreshold = 3.65;

    internal static bool FlagFlashResult = false;
    internal static bool FlagShowCritique = false;
    internal static bool FlagShowAllCritiques = false;
    internal static bool FlagGoodAverage = false;
    internal static bool FlagBadAverage = false;
    internal static bool FlagNewSkillName = false;
    internal static bool FlagNewAchievement = false;
    internal static bool FlagTutorialMode = false;
    internal static bool FlagModeBackTap = false;
    internal const int RateFirstAfterMeasurements = 5;
    internal const int RateAgainAfterMeasurements = 10;
    internal const int RateAfterUpdate = 10;

    internal static bool FlagBackFromUniversal = false;

    internal static bool FlagStartTutorial = false;
    internal static bool FlagSoundVolumeWarning = false;

    internal static bool FlagDebugDataFileReady = true;
    internal static bool FlagDebugSettingsFileReady = true;

    /// <summary>
    /// Value of the highest achievement already announced. CalcSkillLevel raises FlagNewAchievement
    /// only when a larger one appears, and ImportSettings seeds it at startup.
    /// </summary>
    internal static double LastAchievementValue = 0;

    internal static Location CurrentLocation = null;
    internal static string CountryCode = "";

    internal static TutMonitorInfo TutMon { get; set; } = new TutMonitorInfo();

    internal static List<VideoItem> TutVideoList = new List<VideoItem>();
    internal static int TutVideoListIndex = 0;

    #region Exceptions_Tracking

    /// <summary>
    /// Persisted as a JSON array under the "ExceptionList" shared-preferences key by
    /// SaveExceptionsList and restored by PrepExceptionsList.
    /// </summary>
    internal static List<string> listExceptions = new List<string>();

    #endregion

    internal static DeviceInfo DI { get; set; }

    internal static SensorHandler SH = null;
    internal static bool MainActivityShown = false;
    internal static int MainScrollY = 0;

    internal static bool FlagAPIMeasurement = false;

    internal enum MeasureUsingReturnTo
    {
      Universal, Settings, Main, FirstTime, TutMenu, DrawMeasurement,
      /// <summary>
      /// These aliases share the numeric value of Settings or Universal, so they compare equal to
      /// those members.
      /// </summary>
      SettingsMain = Settings, SettingsMenu = Settings, UniversalActivity = Universal
    };

    internal static MeasureUsingReturnTo eMeasureUsingReturnTo = MeasureUsingReturnTo.Main;
    internal static MeasureUsingReturnTo eSavedMeasurementReturnTo = MeasureUsingReturnTo.Main;

    /// <summary>
    /// Cache filled by GetSelectedModule on its first successful lookup.
    /// </summary>
    internal static BravodexModule SelectedModule { get; set; }

    internal static bool FlagTouchMeasure = false;

    internal static bool FlagTutUserTurnPopup = false;

    /// <summary>
    /// List of Bravodexs
    /// </summary>
    internal static List<BravodexModule> Bravodexs = new List<BravodexModule>();

    internal static string BravodexSerialNumber;
    internal static string BravodexMAC;

    internal static string API_AppName;

    /// <summary>
    /// ToString includes this once and then clears it.
    /// </summary>
    internal static string CurrentMeasurement { get; set; }

    public static bool flagManualDimensions = false;
    public static bool flagManualDimensionsFinished = false;
    public static int numDimensions = 0;
    public static int cntDimensions = 0;
    public static int cntPoints = 0;

    public static UnitLinear Unit_Linear = null;
    public static UnitAngle Unit_Angle = null;
    public static UnitArea Unit_Area = null;
    public static UnitVolume Unit_Volume = null;
    public static UnitGradient Unit_Gradient = null;
    public static UnitLinear Unit_LinearExport = null;

    public static bool AllowPhone = false;
    internal static bool FlagSMAddNew = false;
    internal static string FilenameExport3D = "";
    public static bool FlagEditAccount = false;
    internal static bool FlagBackToMeasureUsing = false;
    internal static ViewModelDrawMeasurement vmDM = null;
    /// <summary>
    /// ToString reads the last five saved measurements from this store.
    /// </summary>
    internal static SavedMeasurementsSQLite SMFDB = new SavedMeasurementsSQLite();
    internal static string NameFilter = "";
    internal static BravaFen.BravodexModes ModeFilter = default(BravaFen.BravodexModes);
    internal static float DimLineFactor = 2f;

    internal static int SupportCategory { get; set; } = -1;
    internal static bool FlagReturningFromMMO { get; set; } = false;
    internal static bool FlagGetMProNewUser { get; set; } = false;

    /// <summary>
    /// Loads the three Avenir typefaces from assets. If any load throws, the error is only logged,
    /// and every typeface not yet created keeps its previous value, which is null at startup.
    /// </summary>
    internal static void PrepFonts(Context context)
    {
      try
      {
        tfAvenirBook = Typeface.CreateFromAsset(context.Assets, "font/avenirBook.ttf");
        tfAvenirMedium = Typeface.CreateFromAsset(context.Assets, "font/avenirMedium.ttf");
        tfAvenirBlack = Typeface.CreateFromAsset(context.Assets, "font/avenirBlack.ttf");
      }
      catch (Exception ex)
      {
        Android.Util.Log.Debug("PrepFonts", ex.ToString());
      }
    }

    /// <summary>
    /// Copies the start of the logo GIF asset into logoAnimation with a single read of up to
    /// logoSize bytes.
    /// </summary>
    internal static void PrepLogoAnimation(Context context)
    {
      System.IO.Stream s = context.Assets.Open("bravodexTrain.gif");
      s.Read(logoAnimation, 0, logoSize);
    }

    internal static void PrepExceptionsList()
    {
      // A missing key yields an empty string, which leaves the current in-memory list untouched.
      string exceptionListJsonString = Application.Context.GetSharedPreferences(Application.Context.PackageName, FileCreationMode.Private).GetString("ExceptionList", string.Empty);
      if (!string.IsNullOrEmpty(exceptionListJsonString))
      {
        listExceptions = JsonConvert.DeserializeObject<List<string>>(exceptionListJsonString);
      }
    }

    internal static void SaveExceptionsList()
    {
      // The whole list is rewritten each time; Commit writes the preferences synchronously.
      var exceptionListJsonString = JsonConvert.SerializeObject(listExceptions);
      var editor = Application.Context.GetSharedPreferences(Application.Context.PackageName, FileCreationMode.Private).Edit();
      editor.PutString("ExceptionList", exceptionListJsonString);
      editor.Commit();
    }

    /// <summary>
    /// Looks up the module for the device name stored in settings.
    /// </summary>
    internal static BravodexModule GetSelectedModule()
    {
      return GetSelectedModule(S.BleDeviceName);
    }

    internal static BravodexModule GetSelectedModule(string name)
    {
      // Returns the cached module when there is one. Otherwise it searches Bravodexs by
      // S.BleDeviceName and caches the result, so a failed search caches null and the next call
      // searches again.
      BravodexModule module = SelectedModule;
      if (module == null)
      {
        module = Bravodexs.Find(item => item.Name == S.BleDeviceName);
        SelectedModule = module;
      }
      return module;
    }

    /// <summary>
    /// Builds a multi-section diagnostic text: app and library versions, settings, location,
    /// device, Bluetooth, permissions, modules, global flags, recent measurements, legacy data and
    /// the exception count. Each logged exception is appended only when showExceptions is true, and
    /// the call also clears CurrentMeasurement.
    /// </summary>
    internal static string ToString(bool showExceptions = false)
    {
      string s = "";
      s += "Version: " + Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
      // Produces a line such as "Version: <name> (<long code>)", with the code formatted
      // independently of culture.
      var version = PackageInfoCompat.GetLongVersionCode(Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0));
      s += $" ({version.ToString(CultureInfo.InvariantCulture)})\r\n";
      s += "BravodexLib: " + BravodexEngine.Version + "\r\n";
      s += "Timestamp: " + DateTime.Now.ToString(CultureInfo.InvariantCulture) + "\r\n";

      s += "Settings:\r\n";
      s += S.ToString();

      s += "Location info:\r\n";
      s += mLH.GetLocationInfo();

      s += "Device info:\r\n";
      s += "Device Name (DB): " + S.PhoneModel + "\n";
      s += DI.ToString();

      // Bluetooth LE support is reported in both branches; only an existing mBLE adds its own
      // details.
      if (mBLE != null)
      {
        s += "BLE info:\r\n";
        s += "BLE Supported: " + Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe).ToString(CultureInfo.InvariantCulture) + "\r\n";
        s += mBLE.GetInfo();
      }
      else
      {
        s += "BLE info: mBLE is null\r\n";
        s += "BLE Supported: " + Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe).ToString(CultureInfo.InvariantCulture) + "\r\n";
      }

      s += "\r\nPermissions:\r\n";
      // Each permission prints as the name of the Permission enum value that CheckSelfPermission
      // returns.
      s += "Bluetooth: " + Application.Context.CheckSelfPermission("android.permission.BLUETOOTH").ToString() + "\r\n";
      s += "BluetoothAdmin: " + Application.Context.CheckSelfPermission("android.permission.BLUETOOTH_ADMIN").ToString() + "\r\n";
      s += "Internet: " + Application.Context.CheckSelfPermission("android.permission.INTERNET").ToString() + "\r\n";
      s += "FineLocation: " + Application.Context.CheckSelfPermission("android.permission.ACCESS_FINE_LOCATION").ToString() + "\r\n";
      s += "WriteExtStorage: " + Application.Context.CheckSelfPermission("android.permission.WRITE_EXTERNAL_STORAGE").ToString() + "\r\n";

      s += "\r\nBravodex Devices:\r\n";
      s += Bravodexs.GetJsonString() + "\r\n\r\n";

      s += "\r\nCurrent Bravodex device: ";
      // Lookup failures are swallowed so the report still completes. A match prints its name plus
      // FLOAT/HR or INT/LR, according to UseFloatFormat.
      try
      {
        BravodexModule module = Bravodexs.Find(item => item.Name == S.BleDeviceName);
        if (module != null)
        {
          s += module.Name + " " + (module.UseFloatFormat ? "FLOAT/HR" : "INT/LR");
        }
      }
      catch (Exception) { }
      s += "\r\n";

      s += "BravodexMode: " + BravodexMode.ToString() + "\r\n";
      s += "ButtonSize: " + ButtonSize.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "HeightDP: " + HeightDP.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "WidthDP: " + WidthDP.ToString(CultureInfo.InvariantCulture) + "\r\n";

      s += "FlagFlashResult: " + FlagFlashResult.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "FlagShowCritique: " + FlagShowCritique.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "FlagShowAllCritiques: " + FlagShowAllCritiques.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "FlagGoodAverage: " + FlagGoodAverage.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "FlagBadAverage: " + FlagBadAverage.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "FlagNewSkillName: " + FlagNewSkillName.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "FlagNewAchievement: " + FlagNewAchievement.ToString(CultureInfo.InvariantCulture) + "\r\n";
      s += "FlagSoundVolumeWarn: " + FlagSoundVolumeWarning.ToString(CultureInfo.InvariantCulture) + "\r\n";

      s += "LastAchievementValue: " + LastAchievementValue.ToString("N1", CultureInfo.InvariantCulture) + "\r\n";
      s += "DateTimeOfLastMeasurement: " + DateTimeOfLastMeasurement.ToUniversalTime().ToString(CultureInfo.InvariantCulture) + "\r\n";

      s += "TutMon: " + TutMon.ToString() + "\r\n";
      s += "\n";

      // Cleared after printing, so a second report leaves out the same measurement.
      if (!string.IsNullOrEmpty(CurrentMeasurement))
      {
        s += "\nCurrent Measurement:\n";
        s += CurrentMeasurement + "\n";
        CurrentMeasurement = string.Empty;
      }
      s += "\n";

      s += "Last 5 Saved Measurements:\n";
      try
      {
        // Database errors are ignored so the rest of the report is still built.
        List<SavedMeasurementFull> list = GlobalItems.SMFDB.ListLastNMeasurements(5);
        foreach (var item in list)
        {
          s += JsonConvert.SerializeObject(item) + "\n";
        }
      }
      catch (Exception) { }

      s += "\r\nLegacy Saved Measurements:\r\n";
      try
      {
        // A missing legacy file is skipped silently; any other read failure is reported through
        // HandleException and the report continues.
        string dataString = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), SavedMeasurement.DataFileName));
        s += dataString;
      }
      catch (FileNotFoundException) { }
      catch (Exception ex) { BravodexAnalytics.HandleException("GlobalItems", "ToString", ex, null); }
      s += "\r\n\r\n";

      s += "ListExceptions.Count: " + listExceptions.Count.ToString(CultureInfo.InvariantCulture) + "\r\n";

      if (showExceptions)
      {
        foreach (var item in listExceptions)
        {
          s += "===============\r\n";
          s += item + "\r\n";
        }
      }

      return s;
    }

    /// <summary>
    /// Scores the finished batch before emptying it. A batch of zero or one measurement is cleared
    /// without being scored or saved.
    /// </summary>
    internal static void ClearMeasurements()
    {
      if (Measurements.Count >= 2)
      {
        //===================== test for good average
        if (FlagGoodAverage)
        {
          double average = 0;
          foreach (Measurement m in Measurements)
          {
            if (m.Status != MeasurementStatus.Pass && !m.FlagOnlyTips)
            {
              FlagBadAverage = true;
              FlagGoodAverage = false;
              break;
            }
            average += m.Value;
          }
          // Still true only if every measurement passed or was tips-only.
          if (FlagGoodAverage) // still...
          {
            // A good batch adds to the average-good total and marks the current mode completed;
            // both are inputs to CalcSkillLevel.
            S.NumMeasurementsAvgGood += 1;
            S.ModesCompleted.MarkMode(BravodexMode);

            Measurements[0].IsAngular();

            CalcSkillLevel();
          }
        }
        // Neither flag is reset here, so a FlagBadAverage that was already true also counts a poor
        // average.
        if (FlagBadAverage)
        {
          S.NumMeasurementsAvgPoor += 1;
        }
        // Saved even when the batch was neither good nor bad, so any counters changed above
        // persist before the list is cleared.
        S.Save();
      }
      Measurements.Clear();
    }

    /// <summary>
    /// Recomputes the skill level from settings, updates the skill name and privileges when the
    /// level changes, and checks for a new distance achievement.
    /// </summary>
    internal static void CalcSkillLevel()
    {
      bool flagSave = false;
      double newSkillLevel = 0;

      // Tutorials and modes each contribute up to 25 points. For example, 13 tutorials and all 26
      // modes give 12.5 + 25 = 37.5.
      newSkillLevel += 25 * S.TutorialsCompleted.Count() / (double)GlobalItems.NumBravodexModes;
      newSkillLevel += 25 * S.ModesCompleted.Count() / (double)(GlobalItems.NumBravodexModes);

      // Every three good averages add one point, using integer division, capped at 75. For
      // example, 90 good averages add 30, so with the example above the level becomes 67.5, which
      // is Expert.
      int n = S.NumMeasurementsAvgGood / 3;
      if (n > 75) n = 75;

      newSkillLevel += n;

      // The three parts can reach 125, so the total is clamped to 100.
      if (newSkillLevel > 100) newSkillLevel = 100;

      // Names and privileges change only when the level differs from the stored one.
      // FlagNewSkillName is raised on any change of name except a drop to Novice.
      if (newSkillLevel != S.SkillLevel)
      {
        flagSave = true;
        S.SkillLevel = newSkillLevel;
        // Above 99.95 counts as Master. Master and Expert also enable high-precision units and
        // review prompts.
        if (newSkillLevel > 99.95)
        {
          newSkillLevel = 100;
          if (S.SkillName != SkillEnum.Master)
          {
            FlagNewSkillName = true;
          }
          S.SkillName = SkillEnum.Master;
          S.FlagHighPrecisionUnits = true;
          S.FlagRateReviewAllowed = true;
        }
        else if (newSkillLevel >= 60)
        {
          if (S.SkillName != SkillEnum.Expert)
          {
            FlagNewSkillName = true;
          }
          S.SkillName = SkillEnum.Expert;
          S.FlagHighPrecisionUnits = true;
          S.FlagRateReviewAllowed = true;
        }
        else if (newSkillLevel >= 30)
        {
          if (S.SkillName != SkillEnum.Journeyman)
          {
            FlagNewSkillName = true;
          }
          S.SkillName = SkillEnum.Journeyman;
        }
        else if (newSkillLevel >= 15)
        {
          if (S.SkillName != SkillEnum.Apprentice)
          {
            FlagNewSkillName = true;
          }
          S.SkillName = SkillEnum.Apprentice;
        }
        else
        {
          S.SkillName = SkillEnum.Novice;
        }
      }

      // Checked on every call, whether or not the level changed. The flag is raised only when the
      // achievement for the good-average distance exceeds the last value announced.
      AchievementItem a = Achievement.GetAchievement(S.DistanceMeasuredAvgGood);
      if (a != null)
      {
        if (LastAchievementValue < a.Value)
        {
          FlagNewAchievement = true;
          LastAchievementValue = a.Value;
        }
      }

      // Only a skill-level change is saved; achievement state stays in memory.
      if (flagSave)
      {
        S.Save();
      }
    }

    /// <summary>
    /// Must run before any member that reads S. It loads settings, counts the launch and saves at
    /// once.
    /// </summary>
    internal static void ImportSettings()
    {
      S = BravodexSettings.Import();

      S.LaunchCount += 1;

      S.Save();

      // Seeding from the current distance stops CalcSkillLevel below from announcing an
      // achievement that was already reached before this launch.
      AchievementItem a = Achievement.GetAchievement(S.DistanceMeasuredAvgGood);
      if (a != null)
      {
        LastAchievementValue = a.Value;
      }
      else
      {
        LastAchievementValue = 0;
      }

      // CalcSkillLevel may save again if the level changed since the stored value.
      CalcSkillLevel();
      UnitsUpdate();
    }

    #region StaticMemberFunctions

    /// <summary>
    /// Refreshes the cached unit objects from the loaded settings.
    /// </summary>
    public static void UnitsUpdate()
    {
      UnitsUpdate(S);
    }

    public static void UnitsUpdate(BravodexSettings MS)
    {
      // Each ID is resolved to its unit object. An ID with no match yields null, and a null linear
      // unit makes the MetricUnits line throw.
      Unit_Linear = Units.ListLinearUnits.Find(unit => unit.Id == MS.UnitID_Linear);
      Unit_Angle = Units.ListAngleUnits.Find(unit => unit.Id == MS.UnitID_Angle);
      Unit_Area = Units.ListAreaUnits.Find(unit => unit.Id == MS.UnitID_Area);
      Unit_Volume = Units.FindVolumeWithID(MS.UnitID_Volume);
      Unit_Gradient = Units.FindGradientWithID(MS.UnitID_Gradient);
      Unit_LinearExport = Units.ListLinearUnits.Find(unit => unit.Id == MS.UnitID_LinearExport);

      // MetricUnits is derived from the linear unit rather than stored on its own.
      MS.MetricUnits = !Unit_Linear.IsImperial;
    }

    /// <summary>
    /// 0 - Imperial, 1 - Imperial Civil, 2 - Metric, 3 - Metric Civil
    /// </summary>
    /// <param name="option"></param>
    public static void UnitsSetPreferred(int option)
    {
      // Any option outside 0-3 leaves the unit IDs unchanged, yet the gradient is still reset and
      // the unit objects refreshed.
      switch (option)
      {
        case 0:
          S.UnitID_Linear = 1002;
          S.UnitID_LinearExport = 1001;
          S.UnitID_Angle = 101;
          S.UnitID_Area = 1000;
          S.UnitID_Volume = 1001;
          break;
        case 1:
          S.UnitID_Linear = 1101;
          S.UnitID_LinearExport = 1002;
          S.UnitID_Angle = 101;
          S.UnitID_Area = 1100;
          S.UnitID_Volume = 1100;
          break;
        case 2:
          S.UnitID_Linear = 5001;
          S.UnitID_LinearExport = 3000;
          S.UnitID_Angle = 101;
          S.UnitID_Area = 3000;
          S.UnitID_Volume = 3000;
          break;
        case 3:
          S.UnitID_Linear = 5003;
          S.UnitID_LinearExport = 3100;
          S.UnitID_Angle = 101;
          S.UnitID_Area = 3100;
          S.UnitID_Volume = 3100;
          break;
      }
      // Every option gets the same gradient unit.
      S.UnitID_Gradient = 100;
      UnitsUpdate();
    }

    /// <summary>
    /// Applies only when the user has not earned high-precision units and is not using a Bluetooth
    /// module. In that case linear and angle units drop to their lower-precision IDs, updating both
    /// the setting and the cached object, while area and volume stay as they are. The change is not
    /// saved here.
    /// </summary>
    public static void UnitsCheckHighPrecisionAllowed()
    {
      if (!S.FlagHighPrecisionUnits && !S.FlagUseBLE)
      {
        //linear
        if (Unit_Linear.IsHighPrecision)
        {
          S.UnitID_Linear = Unit_Linear.LowerPrecisionId;
          Unit_Linear = Units.FindLinearWithID(S.UnitID_Linear);
        }

        //angle
        if (Unit_Angle.IsHighPrecision)
        {
          S.UnitID_Angle = Unit_Angle.LowerPrecisionId;
          Unit_Angle = Units.FindAngleWithID(S.UnitID_Angle);
        }
      }
    }

    /// <summary>
    /// Clears an inconsistent measure-using choice. Phone use needs calibration, and phone and
    /// Bluetooth cannot both be on. Bluetooth needs a registered user with a positive database ID,
    /// a non-empty module list, a device name and a module of that name.
    /// </summary>
    public static void CheckValidMeasureUsing()
    {
      bool flagValid = true;

      if (S.FlagUsePhone && !S.FlagCalibrated)
      {
        // Dropping phone use for lack of calibration does not by itself mark the choice invalid,
        // so it is not saved unless another check fails.
        S.FlagUsePhone = false;
      }

      // need to make sure that there is not both "use phone" and "use BLE" selected
      if (S.FlagUsePhone && S.FlagUseBLE)
      {
        flagValid = false;
      }

      if (S.FlagUseBLE)
      {
        if (!S.FlagUserRegistered || (S.UserID_DB <= 0))
        {
          flagValid = false;
        }
        else
        {
          if (Bravodexs == null || Bravodexs.Count == 0)
          {
            flagValid = false;
          }
          else
          {
            if (string.IsNullOrEmpty(S.BleDeviceName))
            {
              flagValid = false;
            }
            else
            {
              // A module whose Name is null makes Equals throw. The catch logs the module list and
              // the device name, and treats the choice as invalid.
              try
              {
                if (Bravodexs.Find(item => item.Name.Equals(S.BleDeviceName)) == null)
                {
                  flagValid = false;
                }
              }
              catch (Exception e)
              {
                List<string> list = new List<string>();
                list.Add(Bravodexs.GetJsonString() ?? "bravodexs is NULL");
                list.Add(string.IsNullOrEmpty(S.BleDeviceName) ? "BleDeviceName is NULL" : S.BleDeviceName);
                BravodexAnalytics.HandleException("GlobalItems", "CheckValidMeasureUsing", e, list);
                flagValid = false;
              }
            }
          }
        }
      }

      // Any failed check turns off both modes and clears the device name, then saves.
      if (!flagValid)
      {
        S.FlagUseBLE = false;
        S.FlagUsePhone = false;
        S.BleDeviceName = "";
        S.Save();
      }
    }

    /// <summary>
    /// Does nothing until settings are loaded and the user has a positive database ID. By default
    /// it starts the download on a new task and returns at once; with blocking it runs on the
    /// calling thread.
    /// </summary>
    public static void UpdateBravodexFeaturesForUser(bool blocking = false)
    {
      if (S == null)
        return;

      if (S.UserID_DB <= 0)
        return;

      if (!blocking)
      {
        new Task(() =>
        {
          _UpdateBravodexFeaturesForUser();
        }).Start();
      }
      else
      {
        _UpdateBravodexFeaturesForUser();
      }
    }

    /// <summary>
    /// Fetches the user's own features, then those of each borrowed module, adds them to
    /// S.UserAllowedFeatures and saves. Any exception, including a valid_until that DateTime.Parse
    /// rejects, skips the save and is reported, leaving whatever was already added in memory.
    /// </summary>
    private static void _UpdateBravodexFeaturesForUser()
    {
      try
      {
        var service = new PhoneAppWebService.PhoneAppWebService();

        // Update the user's features
        // -------------------------------------------------------------------
        JObject jo;

        jo = service.GetUserFeatures((int)S.UserID_DB);
        // The list is cleared only when the user request returns data. On null the old entries
        // stay, and borrowed-module features are appended to them.
        if (jo != null)
        {
          Log.Debug("UpdateBravodexFeaturesForUser", jo.ToString());
          S.UserAllowedFeatures.Clear();
          foreach (var item in jo["result"])
          {
            int id = 0;
            try
            {
              // A missing or unparsable module_id leaves id at 0 instead of failing the entry.
              int.TryParse(item["module_id"].ToString(), out id);
            }
            catch (Exception) { }

            BravodexFeature nf = new BravodexFeature() { AllowedUntil = DateTime.Parse(item["valid_until"].ToString()),
                                                       ModuleID = id,
                                                       FeatureName = (string)item["feature_name"] };
            S.UserAllowedFeatures.Add(nf);
          }
        }

        // Update the user's borrowed features
        // -------------------------------------------------------------------
        List<BravodexModule> listBorrowed = Bravodexs.FindAll(item => item.Borrowed == true);
        if (listBorrowed?.Count > 0)
        {
          foreach (BravodexModule item in listBorrowed)
          {
            // Only borrowed modules with a positive ModuleID are queried.
            if (item.ModuleID > 0)
            {
              jo = service.GetModuleFeatures(item.ModuleID);
              if (jo != null)
              {
                foreach (var jitem in jo["result"])
                {
                  int id = 0;
                  try
                  {
                    int.TryParse(jitem["module_id"].ToString(), out id);
                  }
                  catch (Exception) { }
                  BravodexFeature nf = new BravodexFeature() { AllowedUntil = DateTime.Parse(jitem["valid_until"].ToString()),
                                                             ModuleID = id,
                                                             FeatureName = (string)jitem["feature_name"] };
                  S.UserAllowedFeatures.Add(nf);
                }
              }
            }
          }
        }

        S.Save();
      }
      catch (Exception ex) { BravodexAnalytics.HandleException("GlobalItems", "CheckBravodexFeaturesForUser", ex, null); }
    }

    /// <summary>
    /// Returns true only for a registered user who holds an entry named feature, or named
    /// "Developer", whose AllowedUntil is not earlier than the current local time. For example, an
    /// expired "X" entry plus a current "Developer" entry still grants "X".
    /// </summary>
    public static bool TestBravodexFeature(string feature)
    {
      // confirms that we have downloaded a valid feature name for the registered user
      bool flag = false;

      if (S.UserID_DB > 0)
      {
        foreach (BravodexFeature mf in S.UserAllowedFeatures)
        {
          if (mf.FeatureName.Equals(feature) || mf.FeatureName.Equals("Developer"))
          {
            if (mf.AllowedUntil >= DateTime.Now)
            {
              flag = true;
            }
          }
        }
      }

      return flag;
    }

    #endregion

  }
}
