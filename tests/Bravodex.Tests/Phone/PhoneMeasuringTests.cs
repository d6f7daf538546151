// (namespace PhoneMeasuring, not Phone: a namespace Bravodex.Tests.Phone would hide the host's Phone type from every test namespace)
// Job tests: the phone's own sensors as the measuring tool, on the phone stand-in host (stubs/AndroidHost).
// The sensors replay a recording (BRAVODEX_PHONE_DATA, switched with the host command "motion FILE"): the shipped ones
// under stubs/AndroidHost/recordings, or one made here in the engine tests' shape (Engine/Samples.cs).
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Widget;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Classes;
using Bravodex.Tests.Engine;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;

namespace Bravodex.Tests.PhoneMeasuring
{
    /// <summary>
    /// The same collection as ModuleJobTests: both change GlobalItems' static state.
    /// </summary>
    [Collection("GlobalItems")]
    public class PhoneMeasuringTests : IDisposable
    {
        // What the app holds in memory (measurements, where to return to...) ends with its process: each test starts
        // with the app's globals as a new process finds them, and ends on a screen that holds no sensors.
        public PhoneMeasuringTests()
        {
            // The values a new process finds; enum values are given by member name.
            foreach (var (name, value) in new (string, object)[] { ("Measurements", new List<Bravodex.Model.Measurement>()), ("AverageM", null),
                ("BravodexMode", "None"), ("eSavedMeasurementReturnTo", "Main"), ("eMeasureUsingReturnTo", "Main") })
            {
                const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                PropertyInfo p = typeof(GlobalItems).GetProperty(name, all);
                FieldInfo f = typeof(GlobalItems).GetField(name, all);
                Type type = p?.PropertyType ?? f.FieldType;
                // A string becomes a value of the member's enum type; other values are set as
                // given.
                object v = type.IsEnum ? Enum.Parse(type, (string)value) : value;
                // The property when one exists, else the field; a name matching neither throws
                // here.
                if (p != null) p.SetValue(null, v); else f.SetValue(null, v);
            }
        }

        public void Dispose()
        {
            // The next test starts with no recording and the default sensors.
            Environment.SetEnvironmentVariable("BRAVODEX_PHONE_DATA", null);
            Environment.SetEnvironmentVariable("BRAVODEX_PHONE_SENSORS", null);
        }

        static double Metres(string text)
        {
            Assert.EndsWith(" m", text);
            // The first number in the text, read with a '.' separator, for example "1.07 m" gives
            // 1.07.
            return double.Parse(Regex.Match(text, @"-?[\d.]+").Value, CultureInfo.InvariantCulture);
        }

        /// <summary>A user who set up the phone (its own job, in SettingUpThePhone...) with lengths in metres (0.01 m),
        /// on the Distance mode's screen; the app's measurements in memory end with the process.</summary>
        static Phone DistanceScreen(string recording)
        {
            Environment.SetEnvironmentVariable("BRAVODEX_PHONE_DATA", recording);
            // Calibrated, with the phone as the tool, so the start skips the setup screens.
            Phone phone = Returning(NewData(), s => { s.FlagCalibrated = true; s.FlagUsePhone = true; s.UnitID_Linear = 1002; });
            Do(phone, "tap cv_Mode_Distance");
            Assert.Contains("now UniversalBravodexActivity", Do(phone, "tap itemDist"));
            return phone;
        }


        [Fact]
        public void SettingUpThePhoneAsksTheSizeCalibratesOnSixFacesAndKeepsBoth()
        {
            string data = NewData();
            Phone phone = ColdStart(data);
            Assert.IsType<WelcomeActivity>(phone.Current);
            // The same onboarding taps as LogIn up to the unit choice.
            foreach (string id in new[] { "butNext", "butNext", "But_Next", "rbMetric", "butNext" }) Do(phone, "tap " + id);
            Assert.Contains("now CaseDimQuestionActivity", Do(phone, "tap imPhone"));
            Assert.Contains("now PhoneDimensionsActivity", Do(phone, "tap butNext"));
            Do(phone, "motion " + Recording("phone-calibrate.csv"));
            // a wider phone: the rulers turn to the saved sizes on a timer once the screen shows, so the user drags the
            // width ruler again if it jumped back
            double width = S.CaseWidth;
            string shown = Text(phone, "tvWidthValue");
            Until(phone, () =>
            {
                if (Text(phone, "tvWidthValue") == shown) Do(phone, "scroll hsvWidth 400");
                return Text(phone, "tvWidthValue") != shown;
            });
            Assert.Contains("now CalibrateActivity", Do(phone, "tap butNext"));
            // A larger saved width shows that the drag reached the settings.
            Assert.True(S.CaseWidth > width);
            // Up to 40 s: the calibration plays the recording over six faces.
            Until(phone, () => Shown(phone, "CalButton_NextStep"), 40);
            Assert.Equal(phone.Current.GetString(Resource.String.calibration_complete), Text(phone, "CalTextView_Warning"));
            Assert.Contains("now UniversalBravodexActivity", Do(phone, "tap CalButton_NextStep"));

            // the engine's calibration and the sizes are kept over a restart, and the phone is the measuring tool
            double keptWidth = S.CaseWidth;
            phone = ColdStart(data);
            Assert.IsType<MainActivity>(phone.Current);
            Assert.True(S.FlagCalibrated && S.FlagUsePhone && !S.FlagFirstTime);
            Assert.NotEqual(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 }, S.CalAccel);
            Assert.Equal(keptWidth, S.CaseWidth);
        }

        [Fact]
        public void AMeasuredLengthFollowsTheRecordingAndTheResultsAverageClearAndWarn()
        {
            Phone phone = DistanceScreen(Recording("phone-move-1m.csv"));
            // edge to edge: the 1 m slide along the phone's x axis plus the phone's width
            double edges = S.CaseWidth / 1000;
            string first = Measure(phone);
            Assert.InRange(Metres(first), 1 + edges - 0.02, 1 + edges + 0.02);
            Assert.Equal(first, Cell(phone, 0));

            // 4 s still, 0.5 m along x in 1.5 s, then 2 s still.
            Do(phone, "motion " + Csv(new Samples.Recording().Still(4).Move(0.5, 0, 0, 1.5).Still(2)));
            string second = Measure(phone);
            Assert.InRange(Metres(second), 0.5 + edges - 0.02, 0.5 + edges + 0.02);
            // The newest result takes cell 0 and the older one moves to cell 1.
            Assert.Equal((second, first), (Cell(phone, 0), Cell(phone, 1)));
            Assert.EndsWith(" 2", Text(phone, "textViewAvgLabel"));
            // The mean of 1 + w and 0.5 + w is 0.75 + w.
            Assert.InRange(Metres(Text(phone, "textViewAvgResult")), 0.75 + edges - 0.02, 0.75 + edges + 0.02);

            // results this far apart: the average is poor and warns, in the warning's own words; its warnings turn right
            // and left, and the detail screen gives each one's message
            string summary = Text(phone, "tvWarningBottom");
            Assert.Equal(phone.Current.GetString(Resource.String.itemDist) + ": " + phone.Current.GetString(Resource.String.Poor), Text(phone, "tvWarningTop"));
            // On the first warning the left arrow is hidden.
            Assert.False(Shown(phone, "buttonWarningLeft"));
            Do(phone, "tap buttonWarningRight");
            Assert.Equal(phone.Current.GetString(Resource.String.WarnAverage), Text(phone, "tvWarningBottom"));
            Do(phone, "tap buttonWarningLeft");
            Assert.Equal(summary, Text(phone, "tvWarningBottom"));
            Assert.Contains("now ActivityWarningDetail", Do(phone, "tap buttonWarningDetail"));
            Assert.Contains(phone.Current.GetString(Resource.String.WarnMsgAverage), Text(phone, "textContent"));
            Do(phone, "back");

            // clearing the newest cell leaves the first result alone in the average
            Do(phone, "tap rvr_buttonClear");
            Assert.EndsWith(" 1", Text(phone, "textViewAvgLabel"));
            // With one result left, the average text equals that result's text exactly.
            Assert.Equal(first, Text(phone, "textViewAvgResult"));
        }

        [Fact]
        public void TheAngleAndHeightTilesShowDegreesAndMetres()
        {
            Phone phone = DistanceScreen(Recording("phone-move-1m.csv"));
            // laid on one surface, then tipped 30 degrees about its long side onto the other: the angle between the surfaces
            Do(phone, "tap buttonModeBack");
            Do(phone, "tap cv_Mode_Angle");
            Assert.Contains("now UniversalBravodexActivity", Do(phone, "tap itemAngle"));
            // π/6 about y is 30° in 1.5 s, then a small move of 0.03 m in x and 0.01 m in z over 1
            // s.
            Do(phone, "motion " + Csv(new Samples.Recording().Still(4).Turn(new double[] { 0, 1, 0 }, Math.PI / 6, 1.5).Move(0.03, 0, 0.01, 1).Still(2)));
            string angle = Measure(phone);
            Assert.Matches(@"^\d+°$", angle);
            Assert.InRange(double.Parse(angle.TrimEnd('°'), CultureInfo.InvariantCulture), 29, 31);
            Assert.Equal(angle, Cell(phone, 0));

            // lifted 1.2 m
            Do(phone, "tap buttonModeBack");
            Do(phone, "tap cv_Mode_2D");
            Assert.Contains("now UniversalBravodexActivity", Do(phone, "tap itemHeight"));
            // 1.2 m straight up along z in 2 s; accepted within ±0.02 m.
            Do(phone, "motion " + Csv(new Samples.Recording().Still(4).Move(0, 0, 1.2, 2).Still(2)));
            string height = Measure(phone);
            Assert.InRange(Metres(height), 1.18, 1.22);
            Assert.Equal(height, Cell(phone, 0));
        }

        [Fact]
        public void TheStillMovingIndicatorAndTimerBarFollowTheRecording()
        {
            // a slow slide (4 s) outlasts the timer bar's 3 s (60 ticks of 50 ms) for the phone
            Phone phone = DistanceScreen(Csv(new Samples.Recording().Still(4).Move(1, 0, 0, 4).Still(2)));
            Assert.Contains("now MeasuringActivity", Do(phone, "tap buttonStartMeasurement"));
            var clip = ((ImageView)phone.Find("activity_measuring_iv_ClipForeground1")).Drawable;
            var texts = new List<string>();
            int bar = 0;
            Until(phone, () =>
            {
                string t = Text(phone, "activity_measuring_textInstruction");
                // Only changes are kept, so each stretch of one text counts once.
                if (texts.LastOrDefault() != t) texts.Add(t);
                bar = Math.Max(bar, clip.Level);
                return Shown(phone, "activity_measuring_buttonFinish");
            }, 20);
            int[] order = new[] { Resource.String.instruction_steady_message, Resource.String.instruction_measuring_message, Resource.String.instruction_toolong_message }
                .Select(id => texts.IndexOf(phone.Current.GetString(id))).ToArray();
            // The three messages in this order; a message never shown has index −1 and fails. The
            // failure lists every text seen.
            Assert.True(order[0] >= 0 && order[0] < order[1] && order[1] < order[2], string.Join(" | ", texts));
            // ClipDrawable levels run 0 to 10000, so the bar must have reached at least 60%.
            Assert.InRange(bar, 6000, 10000);
            Do(phone, "tap activity_measuring_buttonFinish");
        }

        [Fact]
        public void TheAverageIsSavedToTheSavedMeasurements()
        {
            Phone phone = DistanceScreen(Recording("phone-move-1m.csv"));
            string value = Measure(phone);
            Assert.Contains("dialog", Do(phone, "tap buttonAvgSave"));
            // A random suffix makes the saved name unique to this run.
            string name = "Desk " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Do(phone, "type - " + name);
            Do(phone, "dialog positive");
            Assert.Contains("toast \"" + phone.Current.GetString(Resource.String.M_Saved), Do(phone, "screen"));
            Assert.Contains("now ActivitySavedMeasurements", Do(phone, "tap buttonAvgSaved"));
            // The saved list may fill in after the screen opens, so it is polled.
            Until(phone, () => Do(phone, "screen").Contains(name));
            Assert.Contains(value, Do(phone, "screen"));
            Do(phone, "back");
        }

        [Fact]
        public void TheNoPhoneDialogShowsOnlyWhenThePhoneCannotMeasure()
        {
            // the phone was set up; now its sensors serve 50 Hz (SensorHandler asks for 100 Hz), or it has none
            foreach (bool none in new[] { false, true })
            {
                // Set only for the second pass; Dispose clears it.
                if (none) Environment.SetEnvironmentVariable("BRAVODEX_PHONE_SENSORS", "none");
                // every = 2 halves the recording's rate for the 50 Hz case; with no sensors the
                // full rate is used.
                Phone phone = DistanceScreen(Csv(new Samples.Recording().Still(4), none ? 1 : 2));
                Assert.Contains("dialog \"" + phone.Current.GetString(Resource.String.no_phone_alert_title), Do(phone, "tap buttonStartMeasurement"));
                Assert.Contains("now ActivityMeasureUsing", Do(phone, "dialog positive"));
                // After the dialog the measure-using screen says the phone does not meet the
                // requirements.
                Assert.Equal(phone.Current.GetString(Resource.String.RequirementsNotMet), Text(phone, "tvPhoneName"));
            }
        }
    }
}
