// The phone stand-in host (stubs/AndroidHost) as the job tests drive it: a cold start of the app on a data folder,
// commands that must neither crash nor fail, and the app's settings as it holds them.
using System;
using System.IO;
using System.Reflection;
using Android.Widget;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Classes;
using Bravodex.Model;
using Xunit;

// The app's static state (GlobalItems, the unit tables, the web service URL setting) is one per process: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bravodex.Tests.Host
{
    public static class TestPhone
    {
        // What the app holds in memory ends with its process: a cold start finds no settings loaded.
        static readonly PropertyInfo Settings = typeof(GlobalItems).GetProperty("S", BindingFlags.NonPublic | BindingFlags.Static);

        public static Phone ColdStart(string data)
        {
            Environment.SetEnvironmentVariable("BRAVODEX_DATA", data);
            Settings.SetValue(null, null);
            var phone = new Phone(typeof(MainActivity).Assembly);
            Assert.DoesNotContain("crash", phone.Start());
            return phone;
        }

        public static string Do(Phone phone, string command)
        {
            string output = phone.Run(command);
            Assert.DoesNotContain("crash", output);
            Assert.DoesNotContain("error", output);
            return output;
        }

        public static string Text(Phone phone, string id) => ((TextView)phone.Find(id)).Text;

        public static string NewData() => Path.Combine(Path.GetTempPath(), "bravodex-host-" + Guid.NewGuid().ToString("N"));

        public static BravodexSettings S => (BravodexSettings)Settings.GetValue(null);
    }
}
