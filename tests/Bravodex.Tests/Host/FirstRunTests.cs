// Job test of the start: the phone stand-in host (stubs/AndroidHost) starts the app's launcher activity; a first-time user
// is led through onboarding, the chosen units are kept over a restart, and a phone that can't measure is told so.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Widget;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Views;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;

namespace Bravodex.Tests.Host
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel. These share static state such as S,
    /// ActivityHost.Stack and environment variables.
    /// </summary>
    [Collection("GlobalItems")]
    public class FirstRunTests
    {
        [Fact]
        public void FirstStartLeadsToMeasureUsingAndTheUnitsSurviveARestart()
        {
            string data = NewData();
            Phone phone = ColdStart(data);
            Assert.Equal(new[] { "MainActivity", "WelcomeActivity" }, ActivityHost.Stack.Select(a => a.GetType().Name));
            Assert.Contains("now HowWorksActivity", Do(phone, "tap butNext"));
            Assert.Contains("now ActivityPhoneSupport", Do(phone, "tap butNext"));
            // the phone support check finds the sensors and Bluetooth LE
            Assert.Equal(phone.Current.GetString(Resource.String.Accelerometer), Text(phone, "accelText"));
            Assert.Equal(phone.Current.GetString(Resource.String.Gyroscope), Text(phone, "gyroText"));
            Assert.Equal(phone.Current.GetString(Resource.String.Bluetooth), Text(phone, "blueText"));
            Assert.Contains("now WelcomeUnitsActivity", Do(phone, "tap But_Next"));
            Do(phone, "tap rbMetric");
            // Exactly one line of the screen dump may be checked and not "unchecked". Single
            // throws on none or several.
            Assert.Contains("rbMetric RadioButton", Do(phone, "screen").Split('\n').Single(l => l.Contains("checked") && !l.Contains("unchecked")));
            Assert.Contains("now ActivityMeasureUsing", Do(phone, "tap butNext"));
            Assert.Contains("imPhone", Do(phone, "screen"));

            // metric preset (WelcomeUnits -> GlobalItems.UnitsSetPreferred(Metric)): metres, m² and m³
            phone = ColdStart(data);
            Assert.Equal((1002, 1000, 1001), (S.UnitID_Linear, S.UnitID_Area, S.UnitID_Volume));
            // Onboarding only ends once a device is set up, so a restart opens the welcome screen
            // again.
            Assert.IsType<WelcomeActivity>(phone.Current);
        }

        [Fact]
        public void AfterTheFirstRunTheMainMenuShowsTheModeTiles()
        {
            // the first run ends once the phone or a Bravodex ONE is set up (their own jobs); here it is marked done
            Phone phone = Returning(NewData());
            Assert.IsType<MainActivity>(phone.Current);
            Do(phone, "tap cv_Mode_Distance");
            var tile = (ModeMenuItem)phone.Find("itemDist");
            Assert.True(tile.IsShown);
            Assert.Equal(phone.Current.GetString(Resource.String.itemDist), tile.Title);
            Assert.Contains("itemDist ModeMenuItem \"" + tile.Title + "\"", Do(phone, "screen"));
        }

        [Fact]
        public void APhoneWithoutTheSensorsGetsNotCompatUnlessItHasBluetoothLe()
        {
            // Environment variables are process-wide. The finally block clears them so later tests
            // get a normal phone.
            Environment.SetEnvironmentVariable("BRAVODEX_PHONE_SENSORS", "none");
            try
            {
                // a Bravodex ONE can still measure for it
                Assert.IsType<WelcomeActivity>(ColdStart(NewData()).Current);
                // With no sensors and no Bluetooth LE, neither the phone nor a Bravodex ONE can
                // measure.
                Environment.SetEnvironmentVariable("BRAVODEX_BLUETOOTH", "none");
                Phone phone = ColdStart(NewData());
                Assert.IsType<NotCompatActivity>(phone.Current);
                // NotCompat is the only activity on the stack, so back leaves no current activity.
                Assert.Single(ActivityHost.Stack);
                Do(phone, "back");
                Assert.Null(phone.Current);
            }
            finally
            {
                Environment.SetEnvironmentVariable("BRAVODEX_PHONE_SENSORS", null);
                Environment.SetEnvironmentVariable("BRAVODEX_BLUETOOTH", null);
            }
        }
    }
}
