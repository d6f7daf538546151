/*
 * Holds the static catalogue of linear, angle, area, volume, gradient and export units, together
 * with helpers that format inch fractions. Setup must run before use: the lists start empty, so
 * until then the Find helpers return null. Setup fills the linear list first because area and
 * volume entries look up their component linear unit by id. The fraction methods round a value to
 * halves, quarters, eighths or sixteenths. They produce small/sup/sub markup, plain "a/b" text or
 * Unicode glyphs, depending on the method and on UseUnicodeFractions.
 */
using System;
using System.Collections.Generic;

namespace ZalleVik {
  public static class Units {

    /// <summary>
    /// When true, every fraction method returns Unicode glyph forms such as "½" or
    /// superscript/subscript digits instead of markup or plain slash text.
    /// </summary>
    public static bool UseUnicodeFractions { get; set; } = false;
    public static bool UseMinVal { get; set; } = false;

    #region Data tables

    /// <summary>
    /// These lists are empty until Setup runs. Setup clears and refills them, so running it again
    /// replaces entries rather than adding duplicates.
    /// </summary>
    public static List<UnitLinear> ListLinearUnits = new List<UnitLinear>();
    public static List<UnitAngle> ListAngleUnits = new List<UnitAngle>();
    public static List<UnitArea> ListAreaUnits = new List<UnitArea>();
    public static List<UnitVolume> ListVolumeUnits = new List<UnitVolume>();
    public static List<UnitGradient> ListGradientUnits = new List<UnitGradient>();
    /// <summary>
    /// Setup replaces this with a new list that holds only the linear units marked UseForExport.
    /// </summary>
    public static List<UnitLinear> ListExportUnits = new List<UnitLinear>();

    #endregion

    /// <summary>
    /// The fraction methods return these tokens in place of a fraction when rounding gives zero or
    /// a whole unit.
    /// </summary>
    internal static string ZERO = "zero";
    internal static string ONE = "one";
    internal static string SPACE = " ";
    internal static string INCH = "\"";
    internal static string ZERO_DIG = "0";
    internal static string DOT = ".";
    internal static string QUARTER = "1/4";
    internal static string HALF = "1/2";
    internal static string THREEQUARTER = "3/4";
    internal static string TAG_SMALLSUP = "<small><sup>";
    internal static string TAG_SUPSUB = "</sup>/<sub>";
    internal static string TAG_SUBSMALL = "</sub></small>";
    internal static string FORMAT_OPEN = "{0:0";
    internal static string FORMAT_CLOSE = "}";

    #region Converter
    /// <summary>
    /// Factors that convert meters into the target unit, for example 2 m × 3.28084 = 6.56168 ft.
    /// The ft/in and inch fraction units use ConvertToInch, so their scaled values are in inches.
    /// </summary>
    public const float ConvertToFeet = 3.28084f;             //meter to feet
    public const float ConvertToInch = 39.37008f;           //meter to inches
    public const float ConvertInch2Feet = 0.0833333f;      // inches to feet
    public const float ConvertToYard = 1.0936133f;           //meters to yards
    public const float ConvertToMile = 0.0006213712f;       //meters to miles
    public const float ConvertLitreToQuart = 0.879877f;     //liter to quart
    public const float ConvertLitreToGallonUS = 0.264172f;  //liter to gallon
    #endregion



    /// <summary>
    /// Stays null until Setup creates it. With multiplier 1, one digit and rounding 0.1, it formats
    /// percentages, such as confidence and error, as given.
    /// </summary>
    public static UnitLinear LinearPercentageUnit;


    #region FindUnit

    /// <summary>
    /// These lookups use hard-coded ids and, like the other Find helpers, return null when Setup
    /// has not run or the id is not in the list.
    /// </summary>
    public static UnitLinear MeterNoDecimals() {
      return ListLinearUnits.Find(unit => unit.Id == 1004);
    }
    public static UnitLinear MeterOneDecimal() {
      return ListLinearUnits.Find(unit => unit.Id == 1003);
    }
    public static UnitLinear FeetNoDecimals() {
      return ListLinearUnits.Find(unit => unit.Id == 3002);
    }
    public static UnitLinear FeetOneDecimal() {
      return ListLinearUnits.Find(unit => unit.Id == 3001);
    }

    public static UnitLinear FindLinearWithID(int id) {
      return ListLinearUnits.Find(unit => unit.Id == id);
    }

    public static UnitAngle FindAngleWithID(int id) {
      return ListAngleUnits.Find(unit => unit.Id == id);
    }
    public static UnitAngle FindDegreesOneDecimal() {
      return FindAngleWithID(100);
    }

    public static UnitArea FindAreaWithID(int id) {
      return ListAreaUnits.Find(unit => unit.Id == id);
    }

    public static UnitVolume FindVolumeWithID(int id) {
      return ListVolumeUnits.Find(unit => unit.Id == id);
    }

    public static UnitGradient FindGradientWithID(int id) {
      return ListGradientUnits.Find(unit => unit.Id == id);
    }

    /// <summary>
    /// Checks run in order, so "mm" wins over "cm", and any string containing "m" returns 1002
    /// before the feet and inch checks; "mi" gives 1002, for example. An "ft" prefix gives 5000 if
    /// the string contains a double quote and 3000 otherwise, and "in" likewise gives 5002 or 3100.
    /// Anything else gives 1002. Matching is case-sensitive, and a null string throws.
    /// </summary>
    public static int MatchStringToId(string unitStr) {
      if (unitStr.Contains("mm")) return 1200;
      if (unitStr.Contains("cm")) return 1100;
      if (unitStr.Contains("m")) return 1002;
      if (unitStr.StartsWith("ft")) {
        if (unitStr.Contains(INCH))
          return 5000;    //ft/in
        else
          return 3000;
      }
      if (unitStr.StartsWith("in")) {
        if (unitStr.Contains(INCH))
          return 5002;    //in
        else
          return 3100;
      }
      return 1002;    //is m as default
    }

    #endregion

    #region setup units

    /// <summary>
    /// The percentage unit is created outside the lock. All list rebuilding then happens while
    /// holding the lock on ListLinearUnits, which is the only object locked, although the other
    /// lists are also changed inside it.
    /// </summary>
    public static void Setup() {

      LinearPercentageUnit = new UnitLinear {
        Id = 99999,
        IsHighPrecision = false, UserList = "0.1 %", Display = "%",
        Multiplier = 1f, IsImperial = false, IsSpecial = false, Digits = 1, Rounding = 0.1f,
      };

      lock (Units.ListLinearUnits) {
        ListLinearUnits.Clear();
        // Id ranges group the units: 1xxx metric, 3xxx decimal imperial, 5xxx fractional inches,
        // 10xxx dynamic. LowerPrecisionId points to a coarser sibling, for example 1001 to 1002,
        // and 1200 (mm) points to 1101 (cm). MinimumValue equals the rounding step.
        ListLinearUnits.Add(new UnitLinear { Id = 1001, IsHighPrecision = true, LowerPrecisionId = 1002, UserList = "0.001 m", Display = "m", Multiplier = 1f, IsImperial = false, IsSpecial = false, Digits = 3, Rounding = 0.001f, UseForExport = true, UnitForDXF = "meter", MinimumValue = 0.001 });
        ListLinearUnits.Add(new UnitLinear { Id = 1002, IsHighPrecision = false, UserList = "0.01 m", Display = "m", Multiplier = 1f, IsImperial = false, IsSpecial = false, Digits = 2, Rounding = 0.01f, UseForExport = true, UnitForDXF = "meter", MinimumValue = 0.01 });
        ListLinearUnits.Add(new UnitLinear { Id = 1003, IsHighPrecision = false, UserList = "0.1 m", Display = "m", Multiplier = 1f, IsImperial = false, IsSpecial = false, Digits = 1, Rounding = 0.1f, UseForExport = true, UnitForDXF = "meter", MinimumValue = 0.1 });
        ListLinearUnits.Add(new UnitLinear { Id = 1004, IsHighPrecision = false, UserList = "1 m", Display = "m", Multiplier = 1f, IsImperial = false, IsSpecial = false, Digits = 0, Rounding = 1f, MinimumValue = 1 });

        ListLinearUnits.Add(new UnitLinear { Id = 1100, IsHighPrecision = true, LowerPrecisionId = 1101, UserList = "0.1 cm", Display = "cm", Multiplier = 100, IsImperial = false, IsSpecial = false, Digits = 1, Rounding = 0.1f, MinimumValue = 0.1 });
        ListLinearUnits.Add(new UnitLinear { Id = 1101, IsHighPrecision = false, UserList = "1 cm", Display = "cm", Multiplier = 100, IsImperial = false, IsSpecial = false, Digits = 0, Rounding = 1, MinimumValue = 1 });

        ListLinearUnits.Add(new UnitLinear { Id = 1200, IsHighPrecision = true, LowerPrecisionId = 1101, UserList = "1 mm", Display = "mm", Multiplier = 1000, IsImperial = false, IsSpecial = false, Digits = 0, Rounding = 1, MinimumValue = 1 });

        ListLinearUnits.Add(new UnitLinear { Id = 3000, IsHighPrecision = true, LowerPrecisionId = 3001, UserList = "0.01 ft", Display = "ft", Multiplier = ConvertToFeet, IsImperial = true, IsSpecial = false, Digits = 2, Rounding = 0.01f, UseForExport = true, UnitForDXF = "feet", MinimumValue = 0.01 });
        ListLinearUnits.Add(new UnitLinear { Id = 3001, IsHighPrecision = false, UserList = "0.1 ft", Display = "ft", Multiplier = ConvertToFeet, IsImperial = true, IsSpecial = false, Digits = 1, Rounding = 0.1f, UseForExport = true, UnitForDXF = "feet", MinimumValue = 0.1 });
        ListLinearUnits.Add(new UnitLinear { Id = 3002, IsHighPrecision = false, UserList = "1 ft", Display = "ft", Multiplier = ConvertToFeet, IsImperial = true, IsSpecial = false, Digits = 0, Rounding = 1, MinimumValue = 1 });

        ListLinearUnits.Add(new UnitLinear { Id = 3100, IsHighPrecision = true, LowerPrecisionId = 3101, UserList = "0.1 in", Display = "in", Multiplier = ConvertToInch, IsImperial = true, IsSpecial = false, Digits = 1, Rounding = 0.1f, UseForExport = true, UnitForDXF = "inch", MinimumValue = 0.1 });
        ListLinearUnits.Add(new UnitLinear { Id = 3101, IsHighPrecision = false, UserList = "0.5 in", Display = "in", Multiplier = ConvertToInch, IsImperial = true, IsSpecial = false, Digits = 1, Rounding = 0.5f, MinimumValue = 0.5 });
        ListLinearUnits.Add(new UnitLinear { Id = 3102, IsHighPrecision = false, UserList = "1 in", Display = "in", Multiplier = ConvertToInch, IsImperial = true, IsSpecial = false, Digits = 0, Rounding = 1, UseForExport = true, UnitForDXF = "inch", MinimumValue = 1 });

        // Fractional inch units use FracDenom in place of Digits and Rounding. 16 gives
        // sixteenths, with a minimum of 1/16 = 0.0625; 2 gives halves; and 5010's 0 gives whole
        // inches only.
        ListLinearUnits.Add(new UnitLinear { Id = 5000, IsHighPrecision = true, LowerPrecisionId = 5001, UserList = "0' 0 ¹/₁₆\" (ft/in)", Display = "ft/in", Multiplier = ConvertToInch, IsImperial = true, IsSpecial = true, SpecialMode = UnitLinear.SpecialsEnum.FeetInches, FracDenom = 16, MinimumValue = 0.0625 });
        ListLinearUnits.Add(new UnitLinear { Id = 5001, IsHighPrecision = false, UserList = "0' 0 ½\" (ft/in)", Display = "ft/in", Multiplier = ConvertToInch, IsImperial = true, IsSpecial = true, SpecialMode = UnitLinear.SpecialsEnum.FeetInches, FracDenom = 2, MinimumValue = 0.5 });
        ListLinearUnits.Add(new UnitLinear { Id = 5002, IsHighPrecision = true, LowerPrecisionId = 5003, UserList = "0 ¹/₁₆\" (in)", Display = "in", Multiplier = ConvertToInch, IsImperial = true, IsSpecial = true, SpecialMode = UnitLinear.SpecialsEnum.Inches, FracDenom = 16, MinimumValue = 0.0625 });
        ListLinearUnits.Add(new UnitLinear { Id = 5003, IsHighPrecision = false, UserList = "0 ½\" (in)", Display = "in", Multiplier = ConvertToInch, IsImperial = true, IsSpecial = true, SpecialMode = UnitLinear.SpecialsEnum.Inches, FracDenom = 2, MinimumValue = 0.5 });
        ListLinearUnits.Add(new UnitLinear { Id = 5010, IsHighPrecision = false, UserList = "0' 1\" (ft/in)", Display = "ft/in", Multiplier = ConvertToInch, IsImperial = true, IsSpecial = true, SpecialMode = UnitLinear.SpecialsEnum.FeetInches, FracDenom = 0, MinimumValue = 1 });

        ListLinearUnits.Add(new UnitLinear { Id = 3021, IsHighPrecision = false, UserList = "0.1 yd", Display = "yd", Multiplier = ConvertToYard, IsImperial = true, IsSpecial = false, Digits = 1, Rounding = 0.1f, UseForExport = true, UnitForDXF = "yard", MinimumValue = 0.1 });
        ListLinearUnits.Add(new UnitLinear { Id = 3022, IsHighPrecision = false, UserList = "1 yd", Display = "yd", Multiplier = ConvertToYard, IsImperial = true, IsSpecial = false, Digits = 0, Rounding = 1, MinimumValue = 1 });

        // The dynamic units hold parallel arrays indexed together: multiplier, display suffix and
        // digit limit for each step. BaseIdx marks the entry that matches Display, which is meters
        // at index 2 for the metric entries and feet at index 1 for the imperial one.
        ListLinearUnits.Add(new UnitDynamicLinear {
          Id = 10000,
          IsHighPrecision = true,
          IsImperial = false,
          UserList = "1.000 metric",
          Display = "m",
          Multipliers = new float[] { 1000, 100, 1, 0.001f },
          DisplayUnits = new string[] { "mm", "cm", "m", "km", },
          MaxDigits = new int[] { 0, 1, 3, 6 },
          BaseIdx = 2,
          Digits = 4
        }
        );
        ListLinearUnits.Add(new UnitDynamicLinear {
          Id = 10001,
          IsHighPrecision = true,
          IsImperial = false,
          UserList = "1.00 metric",
          Display = "m",
          Multipliers = new float[] { 1000, 100, 1, 0.001f },
          DisplayUnits = new string[] { "mm", "cm", "m", "km", },
          MaxDigits = new int[] { 0, 1, 3, 6 },
          BaseIdx = 2,
          Digits = 3
        }
        );
        ListLinearUnits.Add(new UnitDynamicLinear {
          Id = 10101,
          IsHighPrecision = true,
          IsImperial = true,
          UserList = "1.00 imperial",
          Display = "ft",
          Multipliers = new float[] { ConvertToInch, ConvertToFeet, ConvertToYard, ConvertToMile, },
          DisplayUnits = new string[] { "in", "ft", "yd", "mi", },
          MaxDigits = new int[] { 1, 2, 2, 6 },
          BaseIdx = 1,
          Digits = 3
        }
        );


        ListAngleUnits.Clear();
        // Degrees use multiplier 1. The radian multiplier is π/180, so 90 gives about 1.571 rad.
        ListAngleUnits.Add(new UnitAngle { Id = 100, IsHighPrecision = true, LowerPrecisionId = 101, UserList = "0.1°", Display = "°", Multiplier = 1f, Digits = 1, Rounding = 0.1f });
        ListAngleUnits.Add(new UnitAngle { Id = 101, IsHighPrecision = false, UserList = "1°", Display = "°", Multiplier = 1f, Digits = 0, Rounding = 1f, });
        ListAngleUnits.Add(new UnitAngle { Id = 200, IsHighPrecision = true, LowerPrecisionId = 201, UserList = "0.001 rad", Display = "rad", Multiplier = (1f / 180f) * (float)Math.PI, Digits = 3, Rounding = 0.001f });
        ListAngleUnits.Add(new UnitAngle { Id = 201, IsHighPrecision = false, UserList = "0.01 rad", Display = "rad", Multiplier = (1f / 180f) * (float)Math.PI, Digits = 2, Rounding = 0.01f });

        ListAreaUnits.Clear();
        // Area multipliers are the squares of the linear factors: 3.28084² ≈ 10.76391, 39.37008² ≈
        // 1550.0032 and 1.0936133² ≈ 1.19599. Each ComponentUnit is looked up by id in the linear
        // list, which is already filled at this point.
        ListAreaUnits.Add(new UnitArea { Id = 1000, IsHighPrecision = false, Multiplier = 1f, Rounding = 0.001f, Digits = 3, UserList = "0.001 m²", Display = "m²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1001) });
        ListAreaUnits.Add(new UnitArea { Id = 1001, IsHighPrecision = false, Multiplier = 1f, Rounding = 0.01f, Digits = 2, UserList = "0.01 m²", Display = "m²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1002) });
        ListAreaUnits.Add(new UnitArea { Id = 1002, IsHighPrecision = false, Multiplier = 1f, Rounding = 0.1f, Digits = 1, UserList = "0.1 m²", Display = "m²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1003) });
        ListAreaUnits.Add(new UnitArea { Id = 1100, IsHighPrecision = false, Multiplier = 10000f, Rounding = 0.1f, Digits = 1, UserList = "0.1 cm²", Display = "cm²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1100) });
        ListAreaUnits.Add(new UnitArea { Id = 1101, IsHighPrecision = false, Multiplier = 10000f, Rounding = 1f, Digits = 0, UserList = "1 cm²", Display = "cm²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101) });
        ListAreaUnits.Add(new UnitArea { Id = 3000, IsHighPrecision = false, Multiplier = 10.76391f, Rounding = 0.01f, Digits = 2, UserList = "0.01 ft²", Display = "ft²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3000) });
        ListAreaUnits.Add(new UnitArea { Id = 3001, IsHighPrecision = false, Multiplier = 10.76391f, Rounding = 0.1f, Digits = 1, UserList = "0.1 ft²", Display = "ft²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3001) });
        ListAreaUnits.Add(new UnitArea { Id = 3002, IsHighPrecision = false, Multiplier = 10.76391f, Rounding = 1f, Digits = 0, UserList = "1 ft²", Display = "ft²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3002) });
        ListAreaUnits.Add(new UnitArea { Id = 3100, IsHighPrecision = false, Multiplier = 1550.0032f, Rounding = 0.1f, Digits = 1, UserList = "0.1 in²", Display = "in²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3100) });
        ListAreaUnits.Add(new UnitArea { Id = 3101, IsHighPrecision = false, Multiplier = 1550.0032f, Rounding = 1f, Digits = 0, UserList = "1 in²", Display = "in²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3102) });
        ListAreaUnits.Add(new UnitArea { Id = 3021, IsHighPrecision = false, Multiplier = 1.19599f, Rounding = 0.1f, Digits = 1, UserList = "0.1 yd²", Display = "yd²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3021) });
        ListAreaUnits.Add(new UnitArea { Id = 3022, IsHighPrecision = false, Multiplier = 1.19599f, Rounding = 1f, Digits = 0, UserList = "1 yd²", Display = "yd²", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3022) });

        ListVolumeUnits.Clear();
        // Volume multipliers are cubes or per-cubic-meter counts: 3.28084³ ≈ 35.314667 ft³,
        // 39.37008³ ≈ 61023.746 in³, 1000 l and 1000000 ml. Quarts are 1000 × 0.879877 =
        // 879.87695, and US gallons are 1000 × 0.264172 = 264.172.
        ListVolumeUnits.Add(new UnitVolume { Id = 1000, IsHighPrecision = false, Multiplier = 1f, Rounding = 0.001f, Digits = 3, UserList = "0.001 m³", Display = "m³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1001) });
        ListVolumeUnits.Add(new UnitVolume { Id = 1001, IsHighPrecision = false, Multiplier = 1f, Rounding = 0.01f, Digits = 2, UserList = "0.01 m³", Display = "m³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1002) });
        ListVolumeUnits.Add(new UnitVolume { Id = 1002, IsHighPrecision = false, Multiplier = 1f, Rounding = 0.1f, Digits = 1, UserList = "0.1 m³", Display = "m³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1003) });
        ListVolumeUnits.Add(new UnitVolume { Id = 1003, IsHighPrecision = false, Multiplier = 1f, Rounding = 1f, Digits = 0, UserList = "1 m³", Display = "m³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1004) });
        ListVolumeUnits.Add(new UnitVolume { Id = 1020, IsHighPrecision = false, Multiplier = 1f, Rounding = 0.001f, Digits = 3, UserList = "CBM", Display = "cbm", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101) });
        ListVolumeUnits.Add(new UnitVolume { Id = 1100, IsHighPrecision = false, Multiplier = 1000000.0f, Rounding = 1f, Digits = 0, UserList = "1 cm³", Display = "cm³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101) });
        ListVolumeUnits.Add(new UnitVolume { Id = 3000, IsHighPrecision = false, Multiplier = 35.314667f, Rounding = 0.01f, Digits = 2, UserList = "0.01 ft³", Display = "ft³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3000) });
        ListVolumeUnits.Add(new UnitVolume { Id = 3001, IsHighPrecision = false, Multiplier = 35.314667f, Rounding = 0.1f, Digits = 1, UserList = "0.1 ft³", Display = "ft³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3001) });
        ListVolumeUnits.Add(new UnitVolume { Id = 3002, IsHighPrecision = false, Multiplier = 35.314667f, Rounding = 1f, Digits = 0, UserList = "1 ft³", Display = "ft³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3002) });
        ListVolumeUnits.Add(new UnitVolume { Id = 3100, IsHighPrecision = false, Multiplier = 61023.746f, Rounding = 0.1f, Digits = 1, UserList = "0.1 in³", Display = "in³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3100) });
        ListVolumeUnits.Add(new UnitVolume { Id = 3101, IsHighPrecision = false, Multiplier = 61023.746f, Rounding = 1f, Digits = 0, UserList = "1 in³", Display = "in³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3102) });
        ListVolumeUnits.Add(new UnitVolume { Id = 4000, IsHighPrecision = false, Multiplier = 1000000f, Rounding = 1f, Digits = 0, UserList = "1 ml", Display = "ml", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101) });
        ListVolumeUnits.Add(new UnitVolume { Id = 4101, IsHighPrecision = false, Multiplier = 1000f, Rounding = 0.1f, Digits = 1, UserList = "0.1 l", Display = "l", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1100) });
        ListVolumeUnits.Add(new UnitVolume { Id = 4102, IsHighPrecision = false, Multiplier = 1000f, Rounding = 1f, Digits = 0, UserList = "1 l", Display = "l", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101) });

        ListVolumeUnits.Add(new UnitVolume { Id = 4501, IsHighPrecision = false, Multiplier = 879.87695f, Rounding = 0.1f, Digits = 1, UserList = "0.1 qt", Display = "qt", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3100) });
        ListVolumeUnits.Add(new UnitVolume { Id = 4502, IsHighPrecision = false, Multiplier = 879.87695f, Rounding = 1f, Digits = 0, UserList = "1 qt", Display = "qt", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3102) });
        ListVolumeUnits.Add(new UnitVolume { Id = 4601, IsHighPrecision = false, Multiplier = 264.172f, Rounding = 0.1f, Digits = 1, UserList = "0.1 gal (us)", Display = "gal", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3100) });
        ListVolumeUnits.Add(new UnitVolume { Id = 4602, IsHighPrecision = false, Multiplier = 264.172f, Rounding = 1f, Digits = 0, UserList = "1 gal (us)", Display = "gal", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3102) });

        ListVolumeUnits.Add(new UnitVolume { Id = 3021, IsHighPrecision = false, Multiplier = 1.3079505f, Rounding = 0.1f, Digits = 1, UserList = "0.1 yd³", Display = "yd³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3021) });
        ListVolumeUnits.Add(new UnitVolume { Id = 3022, IsHighPrecision = false, Multiplier = 1.3079505f, Rounding = 1f, Digits = 0, UserList = "1 yd³", Display = "yd³", ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3022) });


        ListGradientUnits.Clear();

        // The multipliers agree with a gradient given in percent. For 5 %, 5 × 0.01 = 0.05 m/m, 5
        // × 10 = 50 mm/m and 5 × 0.12 = 0.6 in/ft. The 1:X and degree entries are marked special,
        // and the degree entry sets no multiplier.
        ListGradientUnits.Add(new UnitGradient { Id = 100, IsHighPrecision = false, UserList = "0.1%", Display = "%", Multiplier = 1f, Digits = 1, Rounding = 0.1f });
        ListGradientUnits.Add(new UnitGradient { Id = 200, IsHighPrecision = false, UserList = "0.01 m/m", Display = "m/m", Multiplier = 0.01f, Digits = 2, Rounding = 0.01f });
        ListGradientUnits.Add(new UnitGradient { Id = 201, IsHighPrecision = false, UserList = "1 mm/m", Display = "mm/m", Multiplier = 10f, Digits = 0, Rounding = 1f });
        ListGradientUnits.Add(new UnitGradient { Id = 300, IsHighPrecision = false, UserList = "0.1 in/ft", Display = "in/ft", Multiplier = 0.12f, Digits = 1, Rounding = 0.1f });
        ListGradientUnits.Add(new UnitGradient { Id = 500, IsHighPrecision = false, UserList = "1:0.X", Display = string.Empty, Multiplier = 1f, IsSpecial = true, SpecialMode = UnitGradient.SpecialsEnum.OneInX, Digits = 1, Rounding = 0.1f });
        ListGradientUnits.Add(new UnitGradient { Id = 501, IsHighPrecision = false, UserList = "1:X", Display = string.Empty, Multiplier = 1f, IsSpecial = true, SpecialMode = UnitGradient.SpecialsEnum.OneInX, Digits = 0, Rounding = 1f });
        ListGradientUnits.Add(new UnitGradient { Id = 1000, IsHighPrecision = false, UserList = "0.1°", Display = "°", IsSpecial = true, SpecialMode = UnitGradient.SpecialsEnum.Degrees, Digits = 1, Rounding = 0.1f });


        // Built last, from the filled linear list. That gives eight entries: 1001, 1002, 1003,
        // 3000, 3001, 3100, 3102 and 3021.
        ListExportUnits = ListLinearUnits.FindAll(item => item.UseForExport);
      }
    }

    #endregion

    #region fractions

    /// <summary>
    /// Rounds the absolute value to the nearest half. Below 0.25 gives ZERO, below 0.75 gives a
    /// half, and anything else gives ONE. For example, 0.3 gives ½ and 0.8 gives ONE, and the sign
    /// is dropped.
    /// </summary>
    public static string DecimalToFractionHalves(double value) {
      var val = Math.Abs(value);
      string result = string.Empty;
      if (val < 0.25) {
        result = ZERO;
      } else if (val < 0.75) {
        if (UseUnicodeFractions) {
          result = "½" + "\"";
        } else {
          result = SPACE + TAG_SMALLSUP + "1" + TAG_SUPSUB + "2" + TAG_SUBSMALL + INCH;
        }
      } else {
        result = ONE;
      }
      return result;
    }

    /// <summary>
    /// Thresholds sit halfway between quarters. For example, 0.2 gives ¼, 0.4 gives ½, 0.7 gives ¾,
    /// and 0.9 or more gives ONE. As with halves, only the absolute value is used.
    /// </summary>
    public static string DecimalToFractionQuarters(double value) {
      var val = Math.Abs(value);
      string result = string.Empty;
      if (val < 0.125) {
        result = ZERO;
      } else if (val < 0.375) {
        if (UseUnicodeFractions) {
          result = "¼" + "\"";
        } else {
          result = SPACE + TAG_SMALLSUP + "1" + TAG_SUPSUB + "4" + TAG_SUBSMALL + INCH;
        }
      } else if (val < 0.625) {
        if (UseUnicodeFractions) {
          result = "½" + "\"";
        } else {
          result = SPACE + TAG_SMALLSUP + "1" + TAG_SUPSUB + "2" + TAG_SUBSMALL + INCH;
        }
      } else if (val < 0.875) {
        if (UseUnicodeFractions) {
          result = "¾" + "\"";
        } else {
          result = SPACE + TAG_SMALLSUP + "3" + TAG_SUPSUB + "4" + TAG_SUBSMALL + INCH;
        }
      } else {
        result = ONE;
      }
      return result;
    }

    /// <summary>
    /// Scales to eighths, rounds, then halves numerator and denominator while both are even. For
    /// example, 0.3 → 2.4 → 2 → 1/4. Math.Round rounds halves to even here, so 0.3125 → 2.5 → 2 →
    /// 1/4. A value of 1.0 reduces to 1/1 and returns ONE, and 0 returns ZERO. Unlike the halves
    /// and quarters methods, the sign is kept.
    /// </summary>
    public static string DecimalToFractionEighths(double value) {
      double val = value * 8d;
      val = Math.Round(val, 0);
      int div = 8;
      while (val % 2 == 0 && div % 2 == 0) {
        val /= 2;
        div /= 2;
      }
      string result = string.Empty;
      if (UseUnicodeFractions) {
        result = ConvertNumberToSuperscript((int)val) + "⁄" + ConvertNumberToSubscript(div) + INCH;
      } else {
        result = SPACE + TAG_SMALLSUP + val.ToString() + TAG_SUPSUB + div.ToString() + TAG_SUBSMALL + INCH;
      }
      if (val == 1d && div == 1) {
        result = ONE;
      }
      if (val == 0d) {
        result = ZERO;
      }
      return result;
    }

    /// <summary>
    /// Works like the eighths version with 16 as the base. For example, 0.4 → 6.4 → 6 → 3/8, and
    /// 0.03 → 0.48 → 0 → ZERO. Values of 1 or more do not wrap, so 1.5 → 24 → 3/2.
    /// </summary>
    public static string DecimalToFraction(double value) {
      double val = value * 16d;
      val = Math.Round(val, 0);
      int div = 16;
      while (val % 2 == 0 && div % 2 == 0) {
        val /= 2;
        div /= 2;
      }
      string result = string.Empty;
      if (UseUnicodeFractions) {
        result = ConvertNumberToSuperscript((int)val) + "⁄" + ConvertNumberToSubscript(div) + INCH;
      } else {
        result = SPACE + TAG_SMALLSUP + val.ToString() + TAG_SUPSUB + div.ToString() + TAG_SUBSMALL + INCH;
      }
      if (val == 1d && div == 1) {
        result = ONE;
      }
      if (val == 0d) {
        result = ZERO;
      }
      return result;
    }

    /// <summary>
    /// Uses the same thresholds as DecimalToFractionHalves, but writes " 1/2" followed by the inch
    /// mark instead of markup.
    /// </summary>
    public static string DecimalToFractionHalvesPlainText(double value) {
      var val = Math.Abs(value);
      string result = string.Empty;
      if (val < 0.25) {
        result = ZERO;
      } else if (val < 0.75) {
        if (UseUnicodeFractions) {
          result = "½" + "\"";
        } else {
          result = SPACE + HALF + INCH;
        }
      } else {
        result = ONE;
      }
      return result;
    }

    /// <summary>
    /// Uses the same thresholds as DecimalToFractionQuarters. The non-Unicode output is plain text,
    /// such as " 3/4" followed by the inch mark.
    /// </summary>
    public static string DecimalToFractionQuartersPlainText(double value) {
      var val = Math.Abs(value);
      string result = string.Empty;
      if (val < 0.125) {
        result = ZERO;
      } else if (val < 0.375) {
        if (UseUnicodeFractions) {
          result = "¼" + "\"";
        } else {
          result = SPACE + QUARTER + INCH;
        }
      } else if (val < 0.625) {
        if (UseUnicodeFractions) {
          result = "½" + "\"";
        } else {
          result = SPACE + HALF + INCH;
        }
      } else if (val < 0.875) {
        if (UseUnicodeFractions) {
          result = "¾" + "\"";
        } else {
          result = SPACE + THREEQUARTER + INCH;
        }
      } else {
        result = ONE;
      }
      return result;
    }

    /// <summary>
    /// Rounds and reduces like DecimalToFractionEighths. The non-Unicode form is a plain "n/d"
    /// string instead of markup.
    /// </summary>
    public static string DecimalToFractionEighthsPlainText(double value) {
      double val = value * 8d;
      val = Math.Round(val, 0);
      int div = 8;
      while (val % 2 == 0 && div % 2 == 0) {
        val /= 2;
        div /= 2;
      }
      string result = string.Empty;
      if (UseUnicodeFractions) {
        result = ConvertNumberToSuperscript((int)val) + "⁄" + ConvertNumberToSubscript(div) + INCH;
      } else {
        result = SPACE + val.ToString() + "/" + div.ToString() + INCH;
      }
      if (val == 1d && div == 1) {
        result = ONE;
      }
      if (val == 0d) {
        result = ZERO;
      }

      return result;
    }

    /// <summary>
    /// Rounds and reduces like DecimalToFraction, to sixteenths, and writes a plain "n/d" string
    /// when Unicode is off.
    /// </summary>
    public static string DecimalToFractionPlainText(double value) {
      double val = value * 16d;
      val = Math.Round(val, 0);
      int div = 16;
      while (val % 2 == 0 && div % 2 == 0) {
        val /= 2;
        div /= 2;
      }
      string result;
      if (UseUnicodeFractions) {
        result = ConvertNumberToSuperscript((int)val) + "⁄" + ConvertNumberToSubscript(div) + INCH;
      } else {
        result = SPACE + val.ToString() + "/" + div.ToString() + INCH;
      }
      if (val == 1d && div == 1) {
        result = ONE;
      }
      if (val == 0d) {
        result = ZERO;
      }
      return result;
    }

    /// <summary>
    /// Covers only 0 to 16, the largest numerator that 16ths rounding gives for values up to 1. Any
    /// other number, including a negative one, returns an empty string.
    /// </summary>
    private static string ConvertNumberToSuperscript(int number) {
      var nsup = "";
      switch (number) {
        case 0: nsup = "⁰"; break;
        case 1: nsup = "¹"; break;
        case 2: nsup = "²"; break;
        case 3: nsup = "³"; break;
        case 4: nsup = "⁴"; break;
        case 5: nsup = "⁵"; break;
        case 6: nsup = "⁶"; break;
        case 7: nsup = "⁷"; break;
        case 8: nsup = "⁸"; break;
        case 9: nsup = "⁹"; break;
        case 10: nsup = "¹⁰"; break;
        case 11: nsup = "¹¹"; break;
        case 12: nsup = "¹²"; break;
        case 13: nsup = "¹³"; break;
        case 14: nsup = "¹⁴"; break;
        case 15: nsup = "¹⁵"; break;
        case 16: nsup = "¹⁶"; break;
        default: break;
      }
      return nsup;
    }

    /// <summary>
    /// Subscript counterpart of ConvertNumberToSuperscript, for the denominators 1 to 16. Numbers
    /// outside 0 to 16 return an empty string.
    /// </summary>
    private static string ConvertNumberToSubscript(int number) {
      var nsup = "";
      switch (number) {
        case 0: nsup = "₀"; break;
        case 1: nsup = "₁"; break;
        case 2: nsup = "₂"; break;
        case 3: nsup = "₃"; break;
        case 4: nsup = "₄"; break;
        case 5: nsup = "₅"; break;
        case 6: nsup = "₆"; break;
        case 7: nsup = "₇"; break;
        case 8: nsup = "₈"; break;
        case 9: nsup = "₉"; break;
        case 10: nsup = "₁₀"; break;
        case 11: nsup = "₁₁"; break;
        case 12: nsup = "₁₂"; break;
        case 13: nsup = "₁₃"; break;
        case 14: nsup = "₁₄"; break;
        case 15: nsup = "₁₅"; break;
        case 16: nsup = "₁₆"; break;
        default: break;
      }
      return nsup;
    }

    #endregion
  }
}
