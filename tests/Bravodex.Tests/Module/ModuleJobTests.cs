// Job tests, from the app's start with the local web service: the Bravodex ONE paired and verified, my
// modules, module detail, a single value measured from the module's stream, a module the server blocks.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using AndroidHost;
using Bravodex.Activities;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;
using static Bravodex.Tests.Module.ModulePhone;

namespace Bravodex.Tests.Module
{
    /// <summary>
    /// The same collection name as PhoneMeasuringTests, so xunit never runs the two classes side by
    /// side.
    /// </summary>
    [Collection("GlobalItems")]
    public class ModuleJobTests : IDisposable
    {
        /// <summary>
        /// xunit builds one instance per test, so each test gets a fresh local service and data
        /// folder.
        /// </summary>
        readonly ModulePhone ws = new ModulePhone();

        public void Dispose() => ws.Dispose();

        [Fact]
        public void PairListsTheModulesInRangeAndRegistersOneAndAnothersModuleNeedsItsPin()
        {
            // Bob owns module 2 with PIN 424242. Ann owns none, so her login lands on the pair
            // screen.
            int bob = ws.User("bob@example.test");
            ws.Own(bob, 2, "424242");
            int ann = ws.User("ann@example.test");

            Phone phone = LogIn("ann@example.test");
            Assert.IsType<ActivityPairBravodex>(phone.Current); // no modules yet
            Assert.Equal(phone.Current.GetString(Resource.String.sphrase_504), Pair(phone, "Bravodex-0001"));
            // connected, read serial and firmware, registered on the server with the PIN the app keeps
            object mine = Assert.Single(Modules);
            string pin = (string)Get(mine, "Password");
            // One tuple, so a failure shows all four values at once; the PIN the app made has 6
            // characters.
            Assert.Equal(("BDX0001", "Bravodex-0001", false, 6), (Get(mine, "SerialNumber"), Get(mine, "Name"), Get(mine, "Borrowed"), pin.Length));
            Assert.Equal(ann, (int)ws.ModuleOnServer("BDX0001")["OwnerId"]);
            Assert.True(ws.PinWorks("BDX0001", pin));

            // Bob's module, added from my modules: it asks for its PIN and takes only the right one
            Do(phone, "tap bVerifyMeasureNext");
            // A second login on a new data folder. With a module on the server, it now opens my
            // modules instead of the pair screen.
            phone = LogIn("ann@example.test");
            Assert.IsType<ActivityModuleList>(phone.Current);
            Do(phone, "tap IB_Add");
            Assert.Equal(phone.Current.GetString(Resource.String.sphrase_300), Pair(phone, "Bravodex-0002"));
            // A wrong PIN first.
            Run(phone, "tap bVerifyMeasureNext", "type - 111111", "dialog positive");
            // refused by the service: the app no longer uses a module
            Until(phone, () => !S.FlagUseBLE);
            Run(phone, "tap bVerifyMeasureNext", "type - 424242", "dialog positive");
            // Bob's module with the right PIN gives the same verdict text as an own module.
            Until(phone, () => Text(phone, "tVVerifyResult") == phone.Current.GetString(Resource.String.sphrase_504));
            // The module is marked borrowed and keeps the PIN as typed, while the server owner
            // stays Bob.
            Assert.Equal((true, "424242"), (Get(Mod("BDX0002"), "Borrowed"), Get(Mod("BDX0002"), "Password")));
            Assert.Equal(bob, (int)ws.ModuleOnServer("BDX0002")["OwnerId"]);
        }

        [Fact]
        public void MyModulesListsSharesRemovesAddsAndUsesOne()
        {
            int ann = ws.User("ann@example.test");
            ws.Own(ann, 1, "111111");
            ws.Own(ann, 2, "111112");

            Phone phone = LogIn("ann@example.test");
            Assert.IsType<ActivityModuleList>(phone.Current);
            // Rows follow the list's children; the order is the one the service returns.
            Assert.Equal(new[] { "BDX0001", "BDX0002" }, Rows(phone, "RV_List", "tvDeviceSerialNumber"));

            // share the second: a new phone knows no PIN, so it makes one, sets it on the server and shares it
            Run(phone, "item RV_List 1", "tap IB_Share");
            string shared = Do(phone, "screen");
            string pin = (string)Get(Mod("BDX0002"), "Password");
            Assert.Contains("BDX0002", shared);
            Assert.Contains(pin, shared);
            // Polled: the new PIN may reach the server after the share text shows.
            Until(phone, () => ws.PinWorks("BDX0002", pin));

            // remove it: the server lets it go
            Run(phone, "tap IB_Delete", "dialog positive");
            Until(phone, () => Rows(phone, "RV_List", "tvDeviceSerialNumber").SequenceEqual(new[] { "BDX0001" }));
            // OwnerId 0 on the server is a released module.
            Assert.Equal(0, (int)ws.ModuleOnServer("BDX0002")["OwnerId"]);

            // add another leads to the pair screen; back, use the one left
            Do(phone, "tap IB_Add");
            Until(phone, () => phone.Current is ActivityPairBravodex && Rows(phone, "recyclerView", "TV_DeviceListName").Length == 2);
            Do(phone, "back");
            Assert.IsType<ActivityMeasureUsing>(phone.Current); // my modules keeps no history
            Run(phone, "tap imBravodexONE", "item RV_List 0", "tap B_UseThis");
            Assert.IsType<ActivityIntroBravodexDevice>(phone.Current);
            // Assert.Same: the selected module is the list entry itself, not an equal copy.
            Assert.Same(Mod("BDX0001"), Global("SelectedModule"));
            // the choice is kept over a restart
            ColdStart(Environment.GetEnvironmentVariable("BRAVODEX_DATA"));
            Assert.Equal(("Bravodex-0001", true, false), (S.BleDeviceName, S.FlagUseBLE, S.FlagUsePhone));
        }

        [Fact]
        public void ModuleDetailReadsTheModuleSetsItsDoubleTapLevelAndANewPin()
        {
            Environment.SetEnvironmentVariable("BRAVODEX_MODULE_FW", "1.23");
            int ann = ws.User("ann@example.test");
            ws.Own(ann, 1, "111111");
            Phone phone = LogIn("ann@example.test");
            Run(phone, "item RV_List 0", "tap IB_Info");
            Assert.IsType<ActivityModuleDetail>(phone.Current);
            // The three values arrive separately, so all three are awaited together.
            Until(phone, () => Text(phone, "ModuleSettings_battvolt").Contains("3.90 V") && Text(phone, "ModuleSettings_fwversion").Contains("1.23")
                && Text(phone, "button_setdoubletaplevel").StartsWith(phone.Current.GetString(Resource.String.doubletapmedium)));

            // a new double-tap level: set, module reset, read back
            Run(phone, "tap button_setdoubletaplevel", "tap DTLevel3");
            Until(phone, () => Text(phone, "button_setdoubletaplevel").StartsWith(phone.Current.GetString(Resource.String.doubletaphigh)));

            // a new PIN goes to the server when the screen is left
            Do(phone, "tap ModuleSettings_generatePIN");
            string pin = Text(phone, "ModuleSettings_pin");
            Assert.NotEqual("111111", pin);
            Do(phone, "back");
            Until(phone, () => ws.PinWorks("BDX0001", pin));
            // The old PIN must now be refused.
            Assert.False(ws.PinWorks("BDX0001", "111111"));
        }

        /// <summary>Still 6 s, a 0.5 m slide along x in 1.5 s, still again; with sensor noise (0.02 m/s², 0.002 rad/s),
        /// as no sensor is ever exactly still.</summary>
        static string StillMoveStill()
        {
            // 1401 samples at 100 Hz, from t = 0 to 14 s. The header line is part of the file.
            var csv = new StringBuilder("t_s,ax,ay,az,gx,gy,gz\n");
            // A fixed seed gives the same noise on every run.
            var random = new Random(1);
            Func<double, double> n = a => (random.NextDouble() * 2 - 1) * a;
            for (int i = 0; i <= 1400; i++)
            {
                // f is the phase of the slide: 0 at 6 s and 1 at 7.5 s; outside 0..1 there is no
                // acceleration.
                double t = i / 100.0, f = (t - 6) / 1.5;
                // a = 2πd/T²·sin 2πf, with d = 0.5 m and T = 1.5 s, peaks near 1.40 m/s². Velocity
                // d/T·(1 − cos 2πf) is zero at both ends, and the path totals exactly 0.5 m.
                double a = f > 0 && f < 1 ? 0.5 * 2 * Math.PI / (1.5 * 1.5) * Math.Sin(2 * Math.PI * f) : 0;
                csv.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.0000},{2:0.0000},{3:0.0000},{4:0.00000},{5:0.00000},{6:0.00000}",
                    t, a + n(0.02), n(0.02), 9.81 + n(0.02), n(0.002), n(0.002), n(0.002)));
            }
            // The file sits beside the temp folders and belongs to no data folder.
            string file = NewData() + ".csv";
            File.WriteAllText(file, csv.ToString());
            return file;
        }

        [Theory]
        [InlineData("1.16", 0.5)] // float packets
        [InlineData("1.11", 0.5)] // Int16 packets
        public void MeasuresASingleValueFromTheModulesStream(string firmware, double metres)
        {
            Environment.SetEnvironmentVariable("BRAVODEX_MODULE_FW", firmware);
            Environment.SetEnvironmentVariable("BRAVODEX_MODULE_DATA", StillMoveStill());
            ws.User("ann@example.test");
            string data = NewData();
            PairedOwn("ann@example.test", data);
            // Firmware 1.16 must switch the module to float packets; 1.11 must not.
            Assert.Equal(firmware == "1.16", Get(Mod("BDX0001"), "UseFloatFormat"));
            Phone phone = Distance(data);

            Do(phone, "tap buttonStartMeasurement");
            Assert.IsType<MeasuringActivity>(phone.Current);
            // the first point, the move, the second point: the result shown
            Until(phone, () => Result(phone) != null && (double)Get(Result(phone), "Distance") > 0);
            // ±4%: 0.48 to 0.52 m for a 0.5 m slide.
            Assert.InRange((double)Get(Result(phone), "Distance"), metres * 0.96, metres * 1.04);
            Do(phone, "tap activity_measuring_buttonFinish");
        }

        static object Result(Phone phone) => phone.Current.GetType().GetField("m", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone.Current);

        /// <summary>The app started again later (the first run is over): the main menu's distance tile.</summary>
        static Phone Distance(string data)
        {
            // Ends the process first, so the start below finds no link or module in memory.
            EndProcess();
            Phone phone = ColdStart(data);
            Run(phone, "tap cv_Mode_Distance", "tap itemDist");
            Assert.IsType<UniversalBravodexActivity>(phone.Current);
            return phone;
        }

        [Fact]
        public void AModuleTheServerBlocksStopsMeasuringAndSendsTheUserToMeasureUsing()
        {
            Environment.SetEnvironmentVariable("BRAVODEX_MODULE_DATA", StillMoveStill());
            ws.User("ann@example.test");
            string data = NewData();
            PairedOwn("ann@example.test", data);
            // days pass (the app checks its own module every 3 days), the app is started again,
            Mod("BDX0001").GetType().GetProperty("LastValidation").SetValue(Mod("BDX0001"), DateTime.Now.AddDays(-4));
            Phone phone = Distance(data);
            // and the operator has blocked the module
            ws.EditState(s =>
            {
                s["Modules"][0]["IsBlocked"] = true;
                s["Modules"][0]["BlockedMessage"] = "Module reported stolen"; // the app takes the message as the verdict
            });

            Do(phone, "tap buttonStartMeasurement");
            Until(phone, () => phone.Current is ActivityMeasureUsing);
            // Measuring must be gone from the back stack, not just hidden beneath the screen
            // shown.
            Assert.DoesNotContain(ActivityHost.Stack, a => a is MeasuringActivity);
        }
    }
}
