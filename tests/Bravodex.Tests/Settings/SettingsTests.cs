// Job tests: settings, measuring units, measuring tips, tutorials and the in-screen guide, on the
// phone stand-in host (stubs/AndroidHost), each from the app's start past the first run (marked done as in FirstRunTests).
using System.Reflection;
using Android.App;
using Android.Widget;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Classes;
using Bravodex.Model;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;

namespace Bravodex.Tests.Settings
{
    /// <summary>
    /// Shares static app state with the other test classes in this collection, so the tests run one
    /// after another.
    /// </summary>
    [Collection("GlobalItems")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Clears the recorded phone movement so it does not carry into later tests.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("BRAVODEX_PHONE_DATA", null);

        /// <summary>A user past the first run who set up the phone as the tool (their own jobs), lengths in metres;
        /// the measurements the app keeps in memory end with its process.</summary>
        internal static Phone PhoneUser(string data, Action<BravodexSettings> more = null)
        {
            // Settings are loaded for this data folder first, so the flags below change that
            // folder's settings.
            ColdStart(data);
            S.FlagFirstTime = false;
            S.FlagUsePhone = true;
            S.FlagCalibrated = true;
            GlobalItems.UnitsSetPreferred(0);
            more?.Invoke(S);
            // Saved before the restart, because the second cold start reads them from disk.
            S.Save();
            // In-memory measurements and the average are static and survive a cold start; clearing
            // them is what the end of a process would do.
            typeof(GlobalItems).GetProperty("Measurements", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<Measurement>());
            typeof(GlobalItems).GetField("AverageM", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // With the first run marked done, the restart must land on the main menu.
            Phone phone = ColdStart(data);
            Assert.IsType<MainActivity>(phone.Current);
            return phone;
        }


        [Fact]
        public void EachSettingsCardOpensItsScreenSoundsAreKeptAndResetRestoresTheDefaults()
        {
            string data = NewData();
            // High precision is on and the unit is not the default, so the reset check below can
            // show what it keeps and what it changes.
            Phone phone = PhoneUser(data, s => { s.FlagHighPrecisionUnits = true; s.UnitID_Linear = 1101; });
            Assert.Contains("now ActivitySettingsMain", Do(phone, "tap buttonRight"));
            var cards = new (string, Type)[]
            {
                ("MU", typeof(ActivitySettingsMeasuringUnits)), ("MT", typeof(ActivityMeasuringTips)), ("MA", typeof(ActivityLoginRegister)),
                ("MO", typeof(ActivityMeasureUsing)), ("PH", typeof(PhoneDimensionsActivity)), ("CP", typeof(CalibrateActivity)),
                ("MMO", typeof(ActivityMMOMenu)), ("SM", typeof(SavedMeasurementsOptionsActivity)), ("TU", typeof(TutMenuActivity)),
                ("AC", typeof(AchievementsActivity)), ("AB", typeof(AboutActivity)), ("SP", typeof(ActivitySupportRequest)), ("TF", typeof(TellFriendActivity)),
            };
            // Each card has to open its screen and return to settings on back.
            foreach ((string card, Type screen) in cards)
            {
                Assert.Contains("now " + screen.Name, Do(phone, "tap id_cv_" + card));
                Do(phone, "back");
                Assert.IsType<ActivitySettingsMain>(phone.Current);
            }
            // the sensitivity card stays hidden (the calibration sets the sensitivity)
            Assert.False(Shown(phone, "id_cv_SE"));

            Do(phone, "tap id_cv_SN");
            Assert.False(((Switch)phone.Find("id_sw_SN")).Checked);
            Do(phone, "back");
            // A restart shows the sounds switch was saved, not just shown.
            phone = ColdStart(data);
            Assert.False(S.FlagSounds);

            Do(phone, "tap buttonRight");
            Assert.Contains("dialog \"" + phone.Current.GetString(Resource.String.titleResetSettingsPrompt), Do(phone, "tap id_cv_RD"));
            string reset = Do(phone, "dialog positive") + Do(phone, "screen");
            Assert.Contains("toast \"" + phone.Current.GetString(Resource.String.titleDefaultSettingsRestored), reset);
            // back to the main menu, which greets the (again) first-time user; high-precision units stay unlocked
            Assert.Equal(new[] { "MainActivity", "WelcomeActivity" }, ActivityHost.Stack.Select(a => a.GetType().Name));
            Assert.True(S.FlagSounds && S.FlagFirstTime && !S.FlagUsePhone && !S.FlagCalibrated && S.FlagHighPrecisionUnits);
            // The reset puts back the linear unit default while keeping the high-precision flag.
            Assert.Equal(1002, S.UnitID_Linear);
        }

        [Fact]
        public void TheMeasuringTipsSwitchesTurnTipsOffOneByOneOrAll()
        {
            string data = NewData();
            Phone phone = PhoneUser(data);
            Do(phone, "tap buttonRight");
            Assert.Contains("now ActivityMeasuringTips", Do(phone, "tap id_cv_MT"));
            Assert.True(((Switch)phone.Find("swShowRotate")).Checked);
            Do(phone, "tap swShowRotate");
            Do(phone, "tap swShowMeasuringTips");
            // with all tips off the single ones can't be changed
            Assert.StartsWith("error", phone.Run("tap swShowSquareUp"));
            Do(phone, "back");
            Assert.IsType<ActivitySettingsMain>(phone.Current);
            // kept over a restart
            ColdStart(data);
            // SquareUp was never tapped and stays on.
            Assert.True(!S.FlagMeasuringTips && !S.TipRotate && S.TipSquareUp);
        }

        [Fact]
        public void ChosenUnitsShowOnTheSettingsCardAndInTheNextResult()
        {
            // The recorded movement is what the measurement at the end reads.
            Environment.SetEnvironmentVariable("BRAVODEX_PHONE_DATA", Recording("phone-move-1m.csv"));
            Phone phone = PhoneUser(NewData());
            Do(phone, "tap buttonRight");
            Assert.Contains("now ActivitySettingsMeasuringUnits", Do(phone, "tap id_cv_MU"));
            // 0.1 cm is a high-precision unit: not open to this user yet (nor rated, skilled or on a Bravodex ONE)
            Do(phone, "item RV_LIST 4");
            // Item 4 is a high-precision unit, so picking it leaves the unit unchanged.
            Assert.Equal(1002, S.UnitID_Linear);
            Do(phone, "item RV_LIST 5");
            Do(phone, "tap RB_Angle");
            Do(phone, "item RV_LIST 3");
            Do(phone, "tap RB_Area");
            Do(phone, "item RV_LIST 4");
            Do(phone, "tap RB_Volume");
            Do(phone, "item RV_LIST 5");
            Do(phone, "tap RB_Gradient");
            Do(phone, "item RV_LIST 2");
            Assert.Contains("1 mm/m", Text(phone, "TV_MenuSub"));
            Do(phone, "back");
            Assert.Equal((1101, 201, 1101, 1100, 201), (S.UnitID_Linear, S.UnitID_Angle, S.UnitID_Area, S.UnitID_Volume, S.UnitID_Gradient));
            Assert.Equal("1 cm", Text(phone, "id_tv_MU"));

            // once allowed (e.g. after rating the app), the high-precision units can be picked
            S.FlagHighPrecisionUnits = true;
            Do(phone, "tap id_cv_MU");
            Do(phone, "item RV_LIST 4");
            Do(phone, "back");
            Assert.Equal("0.1 cm", Text(phone, "id_tv_MU"));

            Do(phone, "back");
            Do(phone, "tap cv_Mode_Distance");
            Do(phone, "tap itemDist");
            Measure(phone);
            // The 1 m recording shows in the 0.1 cm unit as three digits starting with 1, then one
            // decimal.
            Assert.Matches(@"^1\d\d\.\d cm$", Cell(phone, 0));
        }
    }
}
