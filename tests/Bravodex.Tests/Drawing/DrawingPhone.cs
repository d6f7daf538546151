// The drawing screen as the job tests reach it: a user with a Bravodex module chosen (as pairing leaves the settings:
// registered user, FlagUseBLE, BleDeviceName and the module list), the module streaming a recording made of still
// spells and moves, the Mapper tile of the main menu opening ActivityDrawMeasurement.
using System.Reflection;
using Android.App;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Classes;
using Bravodex.Tests.Engine;
using Bravodex.Views;
using BravaFen;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;

namespace Bravodex.Tests.Drawing
{
    public static class DrawingPhone
    {
        public const double StillSeconds = 3, MoveSeconds = 2;

        /// <summary>Still at the start and after each move (dx, dy, dz in metres); the module replays it in real time.</summary>
        public static string Recording(params double[][] moves)
        {
            var rec = new Samples.Recording().Still(StillSeconds);
            foreach (double[] m in moves)
                rec.Move(m[0], m[1], m[2], MoveSeconds).Still(StillSeconds);
            return Csv(rec);
        }

        /// <summary>
        /// Recording length plus 1.5 s of slack. For example, 3 moves give (3 + 3 × 5) × 1000 +
        /// 1500 = 19500 ms.
        /// </summary>
        public static int Millis(int moves) => (int)((StillSeconds + moves * (StillSeconds + MoveSeconds)) * 1000) + 1500;

        /// <summary>A cold start with the module chosen; the Mapper tile (3D points) opens the drawing screen.</summary>
        public static Phone OpenDrawing(string recording)
        {
            Environment.SetEnvironmentVariable("BRAVODEX_MODULE_DATA", recording);
            // no web service here: its calls fail at once
            Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", NoWebService);
            Environment.SetEnvironmentVariable("BRAVODEX_LOCATION", "51.5,-0.1");
            string data = NewData();
            // The first start creates the settings, so S can be changed and saved; the second
            // start reads them back.
            ColdStart(data);
            S.FlagFirstTime = false;
            S.FlagUserRegistered = true;
            S.UserID_DB = 1;
            S.FlagUseBLE = true;
            S.FlagUsePhone = false;
            S.BleDeviceName = "Bravodex-0001";
            S.Save();
            // The module list as pairing stores it, validated just now.
            Application.Context.GetSharedPreferences(Application.Context.PackageName, Android.Content.FileCreationMode.Private).Edit()
                .PutString("BravodexModules", "[{\"SerialNumber\":\"BDX0001\",\"MAC\":\"C0:B5:D1:00:00:01\",\"Name\":\"Bravodex-0001\",\"LastValidation\":\""
                    + DateTime.Now.ToString("s") + "\",\"ModuleID\":1,\"VersionMajor\":1,\"VersionMinor\":16,\"UseFloatFormat\":true}]").Commit();
            // Cleared so the second start takes the module from the list above, not from an
            // earlier test.
            SetGlobal("SelectedModule", null);
            Phone phone = ColdStart(data);
            // The offer screen may come up first; it is closed only when shown.
            if (phone.Current is ActivityGetBravodexPro)
                Do(phone, "tap CloseGetMProButton");
            Do(phone, "tap cv_Mode_3D");
            Assert.Contains("now ActivityDrawMeasurement", Do(phone, "tap itemMaximum"));
            return phone;
        }

        /// <summary>Start, the module's recording until the point after the last move is drawn, finish.</summary>
        public static void Measure(Phone phone, int moves)
        {
            Do(phone, "tap buttonBravodex");
            // The start point plus one per move.
            Drawn(phone, moves + 1);
            Do(phone, "tap buttonSplitLeft");
        }

        /// <summary>Lets the module stream until the sketch shows that many points (a still spell each), bounded by the recording.</summary>
        public static void Drawn(Phone phone, int points) => Until(phone, () => VM.NumPoints == points, Millis(points - 1) / 1000 + 5);

        public static ViewModelDrawMeasurement VM => (ViewModelDrawMeasurement)Global("vmDM");

        const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

        /// <summary>
        /// A field is tried first, then a property. Returns null when neither exists.
        /// </summary>
        public static object Global(string name) =>
            typeof(GlobalItems).GetField(name, Static)?.GetValue(null) ?? typeof(GlobalItems).GetProperty(name, Static)?.GetValue(null);

        public static void SetGlobal(string name, object value)
        {
            FieldInfo f = typeof(GlobalItems).GetField(name, Static);
            // Throws when the name is neither a field nor a property.
            if (f != null) f.SetValue(null, value); else typeof(GlobalItems).GetProperty(name, Static).SetValue(null, value);
        }
    }
}
