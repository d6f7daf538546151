using System;

namespace ZalleVik {

  /// <summary>
  /// A unit the user can pick. Values come in SI (m, m², m³, degrees, percent), are multiplied into the unit,
  /// rounded to the Rounding step and shown with Digits decimals.
  /// </summary>
  public class Unit {
    public int Id { get; set; }
    public string UserList { get; set; }
    public bool IsHighPrecision { get; set; }
    public string Display { get; set; }
    public int Digits { get; set; }
    public float Rounding { get; set; }
    public float Multiplier { get; set; }

    /// <summary>The value in this unit as a number, rounded to the step.</summary>
    public virtual double ConvertDouble(double value) {
      return RoundToStep(value * Multiplier, (double)(decimal)Rounding, Digits);
    }

    /// <summary>The value as text; may hold HTML (fractions).</summary>
    public virtual string Convert(double value, bool showUnit = true) {
      return AddUnit(FormatNumber(ConvertDouble(value), Digits), showUnit);
    }

    public virtual string ConvertPlainText(double value, bool showUnit = true) {
      return AddUnit(FormatNumber(ConvertDouble(value), Digits), showUnit);
    }

    protected string AddUnit(string number, bool showUnit) {
      if (!showUnit || string.IsNullOrEmpty(Display))
        return number;
      return number + (Display == "°" || Display == "%" ? string.Empty : Units.SPACE) + Display;
    }

    internal static double RoundToStep(double value, double step, int digits) {
      if (step > 0)
        value = Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
      // adding 0 turns -0 into 0, so a tiny negative value does not show as "-0.00"
      return Math.Round(value, Math.Max(digits, 0), MidpointRounding.AwayFromZero) + 0d;
    }

    internal static string FormatNumber(double value, int digits) {
      string format = Units.FORMAT_OPEN;
      if (digits > 0) {
        format += Units.DOT;
        for (int i = 0; i < digits; i++)
          format += Units.ZERO_DIG;
      }
      return string.Format(format + Units.FORMAT_CLOSE, value);
    }
  }

  public class UnitLinear : Unit {
    public enum SpecialsEnum {
      FeetInches,
      Inches
    }

    public int LowerPrecisionId { get; set; }
    public bool IsImperial { get; set; }
    public bool IsSpecial { get; set; }
    public SpecialsEnum SpecialMode { get; set; }
    /// <summary>Fraction of an inch for the special modes: 16, 2, or 0 for whole inches.</summary>
    public int FracDenom { get; set; }
    public bool UseForExport { get; set; }
    public string UnitForDXF { get; set; }
    /// <summary>Smallest value the unit shows, in the unit (used with Units.UseMinVal).</summary>
    public double MinimumValue { get; set; }

    public override double ConvertDouble(double value) {
      if (IsSpecial)
        return RoundToStep(value * Multiplier, FracDenom > 0 ? 1d / FracDenom : 1d, 4);
      return base.ConvertDouble(value);
    }

    public override string Convert(double value, bool showUnit = true) {
      return ConvertText(value, showUnit, false);
    }

    public override string ConvertPlainText(double value, bool showUnit = true) {
      return ConvertText(value, showUnit, true);
    }

    private string ConvertText(double value, bool showUnit, bool plainText) {
      if (IsSpecial)
        return ConvertSpecial(value, plainText);
      double v = ConvertDouble(value);
      if (Units.UseMinVal && value != 0 && Math.Abs(v) < MinimumValue)
        return (plainText ? "<" : "&lt;") + AddUnit(FormatNumber(MinimumValue, Digits), showUnit);
      return AddUnit(FormatNumber(v, Digits), showUnit);
    }

    /// <summary>Feet and inches (5' 3 1/2") or inches (63 1/2") with a fraction; the marks are always shown.</summary>
    private string ConvertSpecial(double value, bool plainText) {
      double inches = Math.Abs(value) * Multiplier;
      int feet = 0;
      if (SpecialMode == SpecialsEnum.FeetInches) {
        feet = (int)Math.Floor(inches / 12d);
        inches -= feet * 12d;
      }
      int whole = (int)Math.Floor(inches);
      double frac = inches - whole;

      string fraction;
      if (FracDenom == 16)
        fraction = plainText ? Units.DecimalToFractionPlainText(frac) : Units.DecimalToFraction(frac);
      else if (FracDenom == 2)
        fraction = plainText ? Units.DecimalToFractionHalvesPlainText(frac) : Units.DecimalToFractionHalves(frac);
      else
        fraction = frac < 0.5 ? Units.ZERO : Units.ONE;

      if (fraction == Units.ONE) {
        whole++;
        fraction = Units.ZERO;
      }
      if (fraction == Units.ZERO)
        fraction = Units.INCH;
      if (SpecialMode == SpecialsEnum.FeetInches && whole == 12) {
        feet++;
        whole = 0;
      }

      string result = whole + fraction;
      if (SpecialMode == SpecialsEnum.FeetInches)
        result = feet + "'" + Units.SPACE + result;
      if (value < 0 && (feet > 0 || whole > 0 || fraction != Units.INCH))
        result = "-" + result;
      return result;
    }
  }

  /// <summary>
  /// A linear unit that picks its sub-unit by size (mm/cm/m/km or in/ft/yd/mi), with Digits significant figures,
  /// at most MaxDigits decimals in each sub-unit. BaseIdx is the home sub-unit (the one Display names).
  /// </summary>
  public class UnitDynamicLinear : UnitLinear {
    public float[] Multipliers { get; set; }
    public string[] DisplayUnits { get; set; }
    public int[] MaxDigits { get; set; }
    public int BaseIdx { get; set; }

    public override double ConvertDouble(double value) {
      return value * Multipliers[BaseIdx];
    }

    public override string Convert(double value, bool showUnit = true) {
      return ConvertPlainText(value, showUnit);
    }

    public override string ConvertPlainText(double value, bool showUnit = true) {
      int idx = BaseIdx;
      double abs = Math.Abs(value);
      // smaller sub-unit while the number is below 1, larger while it needs more digits than the significant figures
      while (abs > 0 && idx > 0 && abs * Multipliers[idx] < 1d)
        idx--;
      while (idx < Multipliers.Length - 1 && abs * Multipliers[idx] >= Math.Pow(10, Digits))
        idx++;

      double v = value * Multipliers[idx];
      int intDigits = Math.Abs(v) < 1d ? 1 : (int)Math.Floor(Math.Log10(Math.Abs(v))) + 1;
      int decimals = Math.Max(0, Math.Min(MaxDigits[idx], Digits - intDigits));
      string number = FormatNumber(RoundToStep(v, 0, decimals), decimals);
      return showUnit ? number + Units.SPACE + DisplayUnits[idx] : number;
    }
  }

  public class UnitAngle : Unit {
    public int LowerPrecisionId { get; set; }
  }

  public class UnitArea : Unit {
    /// <summary>The linear unit for the sides beside the area.</summary>
    public UnitLinear ComponentUnit { get; set; }
  }

  public class UnitVolume : Unit {
    /// <summary>The linear unit for the sides beside the volume.</summary>
    public UnitLinear ComponentUnit { get; set; }
  }

  /// <summary>A gradient; the value comes in percent.</summary>
  public class UnitGradient : Unit {
    public enum SpecialsEnum {
      OneInX,
      Degrees
    }

    public bool IsSpecial { get; set; }
    public SpecialsEnum SpecialMode { get; set; }

    public override double ConvertDouble(double value) {
      if (!IsSpecial)
        return base.ConvertDouble(value);
      if (SpecialMode == SpecialsEnum.Degrees)
        return RoundToStep(Math.Atan(value / 100d) * 180d / Math.PI, (double)(decimal)Rounding, Digits);
      return RoundToStep(100d / value, (double)(decimal)Rounding, Digits);
    }

    public override string Convert(double value, bool showUnit = true) {
      return ConvertPlainText(value, showUnit);
    }

    public override string ConvertPlainText(double value, bool showUnit = true) {
      if (IsSpecial && SpecialMode == SpecialsEnum.OneInX)
        return "1:" + FormatNumber(ConvertDouble(value), Digits);
      return base.ConvertPlainText(value, showUnit);
    }
  }
}
