/*
 * Checks how units looked up in the ZalleVik.Units tables turn SI values into display text,
 * covering rounding, fraction carry, scaling across sizes, gradient styles, signs and zero. The
 * constructor fills the shared tables once and fixes the culture before any test runs. Each test
 * then fetches a unit by ID and compares the output of ConvertPlainText or Convert.
 */
using System.Globalization;
using Xunit;
using ZalleVik;
using ZUnits = ZalleVik.Units;

namespace Bravodex.Tests.Units
{
    /// <summary>Formatting through the unit tables as ZalleVik.Units.Setup() fills them (values in SI).</summary>
    public class UnitsFormatTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so the lock stops two constructors from both
        /// finding the tables empty and calling Setup twice.
        /// </summary>
        private static readonly object setupLock = new object();
        /// <summary>
        /// Inches in metres; the tests write lengths in inches and multiply, because units take SI
        /// input.
        /// </summary>
        private const double Inch = 0.0254;

        public UnitsFormatTests()
        {
            lock (setupLock)
            {
                // A null lookup means the tables have not been filled yet.
                if (ZUnits.FindLinearWithID(1001) == null)
                    ZUnits.Setup();
            }
            // In a comma-decimal culture "1.23 m" would print as "1,23 m" and every string
            // comparison would fail.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void LengthInMetres()
        {
            UnitLinear m = ZUnits.FindLinearWithID(1002);
            Assert.Equal("1.23 m", m.ConvertPlainText(1.234));
            Assert.Equal("1.23", m.ConvertPlainText(1.234, false));
            // 1.236 becomes 1.24, so values are rounded rather than truncated.
            Assert.Equal("1.24 m", m.Convert(1.236));
        }

        [Fact]
        public void FeetInchesWithFractionThatCarries()
        {
            UnitLinear ftIn = ZUnits.FindLinearWithID(5000);
            Assert.Equal("5' 3 1/2\"", ftIn.ConvertPlainText(63.5 * Inch));
            // Convert marks the fraction up with small/sup/sub tags, while ConvertPlainText writes
            // it as "1/2".
            Assert.Equal("5' 3 <small><sup>1</sup>/<sub>2</sub></small>\"", ftIn.Convert(63.5 * Inch));
            // 11.97 in: the 1/16 rounds up to a whole inch, the 12 inches to a foot
            Assert.Equal("1' 0\"", ftIn.ConvertPlainText(11.97 * Inch));
            // 71.99 in rounds to 72 in, which carries over to 6 feet and 0 inches.
            Assert.Equal("6' 0\"", ftIn.ConvertPlainText(71.99 * Inch));
            Assert.Equal("12\"", ZUnits.FindLinearWithID(5002).ConvertPlainText(11.97 * Inch));
        }

        [Fact]
        public void DynamicUnitScalesAcrossBoundaries()
        {
            UnitLinear metric = ZUnits.FindLinearWithID(10000);
            Assert.Equal("99.9 cm", metric.ConvertPlainText(0.999));
            // At 1.0 the output switches from centimetres with one decimal to metres with three;
            // 12345 becomes kilometres with two.
            Assert.Equal("1.000 m", metric.ConvertPlainText(1.0));
            Assert.Equal("12.35 km", metric.ConvertPlainText(12345));
            UnitLinear imperial = ZUnits.FindLinearWithID(10101);
            Assert.Equal("1.00 ft", imperial.ConvertPlainText(0.3048));
            Assert.Equal("11.8 in", imperial.ConvertPlainText(0.3));
        }

        [Fact]
        public void GradientAsOneInX()
        {
            // Inputs are read as percent: 100/5 gives 1:20, 100/3 gives 33.3, atan(100/100) gives
            // 45°, and 6% equals 60 mm/m.
            Assert.Equal("1:20", ZUnits.FindGradientWithID(501).Convert(5));
            Assert.Equal("1:33.3", ZUnits.FindGradientWithID(500).Convert(3));
            Assert.Equal("45.0°", ZUnits.FindGradientWithID(1000).Convert(100));
            Assert.Equal("60 mm/m", ZUnits.FindGradientWithID(201).Convert(6));
        }

        [Fact]
        public void RoundingStepNegativesAndZero()
        {
            // step: 0.5 in, half inches, 1/16
            UnitLinear halfInch = ZUnits.FindLinearWithID(3101);
            // With a 0.5 in step, 48.74 goes down to 48.5 and 48.76 goes up to 49.0.
            Assert.Equal("48.5 in", halfInch.ConvertPlainText(48.74 * Inch));
            Assert.Equal("49.0 in", halfInch.ConvertPlainText(48.76 * Inch));
            Assert.Equal("1' 0 1/2\"", ZUnits.FindLinearWithID(5001).ConvertPlainText(12.3 * Inch));
            // 0.19 in is 3.04 sixteenths, which rounds to 3/16.
            Assert.Equal("0' 0 3/16\"", ZUnits.FindLinearWithID(5000).ConvertPlainText(0.19 * Inch));

            // negatives keep their sign, a value that rounds to nothing shows no "-"
            UnitLinear m = ZUnits.FindLinearWithID(1002);
            Assert.Equal("-1.50 m", m.ConvertPlainText(-1.5));
            // -0.004 rounds to zero, so no minus sign is shown.
            Assert.Equal("0.00 m", m.ConvertPlainText(-0.004));
            Assert.Equal("-5' 3 1/2\"", ZUnits.FindLinearWithID(5000).ConvertPlainText(-63.5 * Inch));
            Assert.Equal("0' 0\"", ZUnits.FindLinearWithID(5000).ConvertPlainText(-0.01 * Inch));
            Assert.Equal("-2.00 m", ZUnits.FindLinearWithID(10001).ConvertPlainText(-2.0));
            Assert.Equal("-45.1°", ZUnits.FindAngleWithID(100).ConvertPlainText(-45.06));

            // zero
            Assert.Equal("0' 0\"", ZUnits.FindLinearWithID(5000).ConvertPlainText(0));
            Assert.Equal("0.000 m", ZUnits.FindLinearWithID(10000).ConvertPlainText(0));
            Assert.Equal("0.0%", ZUnits.FindGradientWithID(100).ConvertPlainText(0));
        }
    }
}
