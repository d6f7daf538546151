// The phone stand-in host (stubs/AndroidHost) as the job tests drive it: a cold start of the app on a data folder,
// commands that must neither crash nor fail, and the app's settings as it holds them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Widget;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Tests.Engine;
using Xunit;

// The app's static state (GlobalItems, the unit tables, the web service URL setting) is one per process: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bravodex.Tests.Host
{
    public static class TestPhone
    {
        // What the app holds in memory ends with its process: a cold start finds no settings loaded.
        static readonly PropertyInfo Settings = typeof(GlobalItems).GetProperty("S", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>A loopback port where no web service answers: the app's web calls fail at once, never reaching the maker's host.</summary>
        public const string NoWebService = "http://127.0.0.1:9/";

        public static Phone ColdStart(string data)
        {
            // Set before the phone is built, so its start already sees this data folder.
            Environment.SetEnvironmentVariable("BRAVODEX_DATA", data);
            // Set only when empty: a ModulePhone has pointed it at its local service, and that
            // must not be overwritten.
            if (Environment.GetEnvironmentVariable("BRAVODEX_WS_URL") == null) Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", NoWebService);
            // Clearing the settings makes the start load them from the data folder. Otherwise
            // settings from an earlier start or test would carry over.
            Settings.SetValue(null, null);
            var phone = new Phone(typeof(MainActivity).Assembly);
            // The start output is checked only for "crash"; any command after it is checked for
            // "error" too.
            Assert.DoesNotContain("crash", phone.Start());
            return phone;
        }

        public static string Do(Phone phone, string command)
        {
            string output = phone.Run(command);
            // Plain, case-sensitive substring checks: any output holding either word fails the
            // test, whatever shows it.
            Assert.DoesNotContain("crash", output);
            Assert.DoesNotContain("error", output);
            return output;
        }

        /// <summary>The commands one after another; what the phone showed after each.</summary>
        public static string Run(Phone phone, params string[] commands) => string.Concat(commands.Select(c => Do(phone, c) + "\n"));

        /// <summary>Lets the phone run (UI queue, timers, radio, web calls) until done holds, for at most the seconds given.</summary>
        public static void Until(Phone phone, Func<bool> done, int seconds = 15)
        {
            // Polls in 100 ms steps, for example 15 s gives at most 150 waits. Done is checked
            // before each wait, so a condition already true costs none.
            for (int i = 0; i < seconds * 10 && !done(); i++) Do(phone, "wait 100");
            // On a timeout the failure message is the current screen.
            Assert.True(done(), Do(phone, "screen"));
        }

        public static bool Shown(Phone phone, string id)
        {
            // An id the phone cannot find counts as not shown, not as a failure.
            try { return phone.Find(id).IsShown; } catch (PhoneException) { return false; }
        }

        /// <summary>On the mode's screen: start measuring with the phone moving as its recording says, wait for the result,
        /// finish; the result the measuring screen showed.</summary>
        public static string Measure(Phone phone)
        {
            Assert.Contains("now MeasuringActivity", Do(phone, "tap buttonStartMeasurement"));
            Until(phone, () => Shown(phone, "activity_measuring_buttonFinish"));
            string result = Text(phone, "activity_measuring_textResult");
            Assert.Contains("now UniversalBravodexActivity", Do(phone, "tap activity_measuring_buttonFinish"));
            return result;
        }

        public static string Text(Phone phone, string id) => ((TextView)phone.Find(id)).Text;

        /// <summary>A user back after the first run (its own job, marked done), with these settings: a first start on the
        /// data folder, the settings saved, then a cold start.</summary>
        public static Phone Returning(string data, Action<BravodexSettings> set = null)
        {
            ColdStart(data);
            // Cleared so the second start skips the first run. It is saved before ColdStart drops
            // the settings from memory.
            S.FlagFirstTime = false;
            set?.Invoke(S);
            S.Save();
            return ColdStart(data);
        }

        /// <summary>The text of result cell i of the mode's screen (0: the newest).</summary>
        public static string Cell(Phone phone, int i)
        {
            // Depth-first search below the cell. The first view with id rvr_textResult wins; null
            // if there is none.
            var views = new Stack<Android.Views.View>(new[] { phone.Find("resultCell" + i) });
            while (views.Count > 0)
            {
                Android.Views.View v = views.Pop();
                if (v.Id == phone.Id("rvr_textResult")) return ((TextView)v).Text;
                // The loop condition ends at once for a view that is no ViewGroup.
                for (int k = 0; v is Android.Views.ViewGroup g && k < g.ChildCount; k++) views.Push(g.GetChildAt(k));
            }
            return null;
        }

        /// <summary>A recording shipped with the phone host (stubs/AndroidHost/recordings).</summary>
        public static string Recording(string name, [CallerFilePath] string here = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "../../../stubs/AndroidHost/recordings", name));

        /// <summary>The recording (every n-th sample) as a CSV file (t, accel xyz, gyro xyz), as the stand-in reads it.</summary>
        public static string Csv(Samples.Recording recording, int every = 1)
        {
            string file = Path.Combine(Path.GetTempPath(), "bravodex-rec-" + Guid.NewGuid().ToString("N") + ".csv");
            // Keeps samples 0, n, 2n and so on; every = 2 halves the rate. "R" with the invariant
            // culture round-trips each double with a '.' separator. The file has no header line.
            File.WriteAllLines(file, recording.Items.Where((s, i) => i % every == 0).Select(s => string.Join(",",
                new[] { s.Time }.Concat(s.Accel).Concat(s.Gyro).Select(v => v.ToString("R", CultureInfo.InvariantCulture)))));
            return file;
        }

        /// <summary>
        /// A new path on each call; the folder is not created here.
        /// </summary>
        public static string NewData() => Path.Combine(Path.GetTempPath(), "bravodex-host-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Read afresh on each use, so it follows whatever ColdStart and the app's start last put
        /// there.
        /// </summary>
        public static BravodexSettings S => (BravodexSettings)Settings.GetValue(null);
    }
}
