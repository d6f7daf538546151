// Job tests on the phone host, from the app's start: saves of the single-value and drawing screens reach the
// SQLite list (ActivitySavedMeasurements, SMFAdapter, sqlite-net), which filters, reverses, renames, deletes and
// restores, shares, opens, and transfers them to the Bravodex 2020 app.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidHost;
using AndroidX.RecyclerView.Widget;
using BravaFen;
using Bravodex.Activities;
using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Tests.Engine;
using Newtonsoft.Json;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;

namespace Bravodex.Tests.Saved
{
    [Collection("GlobalItems")]
    public class SavedListTests
    {
        /// <summary>
        /// GlobalItems keeps these members private and static, so the tests reach them through
        /// reflection.
        /// </summary>
        const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
        const string List = "SavedMeasurementsFullRecyclerView";

        /// <summary>
        /// A field is tried first, then a property of the same name.
        /// </summary>
        internal static object Get(string name) => typeof(GlobalItems).GetField(name, Static)?.GetValue(null) ?? typeof(GlobalItems).GetProperty(name, Static).GetValue(null);

        /// <summary>
        /// This is the app's live list: Clear and AddRange change what the screens show.
        /// </summary>
        static List<Measurement> Measurements => (List<Measurement>)Get("Measurements");

        /// <summary>A cold start past the first run; as in a new process, the saved list opens its database anew.</summary>
        internal static Phone Start(string data)
        {
            Phone phone = Returning(data);
            // A new SavedMeasurementsSQLite, so no open database carries over from an earlier
            // test.
            typeof(GlobalItems).GetField("SMFDB", Static).SetValue(null, new SavedMeasurementsSQLite());
            // The in-memory measurements are static and would otherwise survive into this start.
            Measurements.Clear();
            return phone;
        }

        /// <summary>What the engine makes of the phone moved by these steps (x, y, z in m, three a step), at rest between.</summary>
        static Measurement Measured(BravodexModes mode, params double[] steps)
        {
            var session = new Samples.Session(Samples.Options(mode));
            // Three still samples come first, so the move starts from rest.
            var recording = new Samples.Recording().Still(3);
            session.Feed(recording);
            // Steps come in x, y, z triples, so their count must be a multiple of three or steps[i
            // + 2] runs past the end. Each move spans 2 and is followed by 3 still samples.
            for (int i = 0; i < steps.Length; i += 3)
                session.Feed(recording.Move(steps[i], steps[i + 1], steps[i + 2], 2).Still(3));
            var m = new Measurement(session.Result, mode);
            m.MeasurementCompleted();
            return m;
        }

        /// <summary>Saves as the drawing screen's save button does (ActivityDrawMeasurement.SaveMeasurement).</summary>
        static void SaveDrawing(Phone phone, Measurement m, string name)
        {
            // The value shown in the list is stored as display text, and the measurement itself
            // goes in Data.
            var smf = new SavedMeasurementFull { DateTime = m.DateTime, Mode = m.Mode.ToString(), Warnings = m.FlagWarning, ValueString = Value(m), Data = m.Export() };
            // Saving opens a dialog on the current screen, so it runs on the UI thread.
            Phone.OnUi(() => ActivitySavedMeasurements.SaveEditMeasurement(phone.Current, smf, false, m));
            Assert.Contains("toast \"" + phone.Current.GetString(Resource.String.M_Saved), Run(phone, "type - " + name, "dialog positive", "screen"));
        }

        static string Value(Measurement drawn) => drawn.GetText(false, true).ToString();

        /// <summary>A column of a list as it shows.</summary>
        internal static string[] Column(Phone phone, string list, int textId) => Phone.OnUi(() =>
        {
            var r = (RecyclerView)phone.Find(list);
            // ChildCount counts only attached row views, so a list longer than the screen gives
            // fewer texts than it holds.
            return Enumerable.Range(0, r.ChildCount).Select(i => r.GetChildAt(i).FindViewById<TextView>(textId).Text).ToArray();
        });

        /// <summary>Waits until a column of a list shows these texts: the list's work off the UI thread (database, file) has come back.</summary>
        internal static void Shows(Phone phone, string list, int textId, params string[] texts) =>
            Until(phone, () => Column(phone, list, textId).SequenceEqual(texts));

        [Fact]
        public void TheScreensSavesAreListedFilteredReversedRenamedDeletedRestoredSharedAndOpened()
        {
            Phone phone = Start(NewData());
            // Two heights: straight up by 1.0 m and by 1.1 m.
            Measurement[] heights = { Measured(BravodexModes.Height, 0, 0, 1.0), Measured(BravodexModes.Height, 0, 0, 1.1) };
            // as the drawing screen measures on the main menu's Mapper tile
            Measurement polygon = Measured(BravodexModes.Mapper, 1, 0, 0, 0, 0.5, 0);

            // the single-value screen gets the measurements back from measuring (the phone's job); "save avg" names and stores them
            Run(phone, "tap cv_Mode_2D", "tap itemHeight");
            // The measurements are put where measuring would leave them.
            Measurements.AddRange(heights);
            Run(phone, "tap buttonAvgSaved", "back");
            // The label ends with the count averaged, which is 2 here.
            Assert.EndsWith("~ 2", Text(phone, "textViewAvgLabel"));
            string average = ((Measurement)Get("AverageM")).GetText(false).ToString();
            Assert.Contains(phone.Current.GetString(Resource.String.M_Saved), Run(phone, "tap buttonAvgSave", "type - Kitchen", "dialog positive", "screen"));
            SaveDrawing(phone, polygon, "Hallway");

            Assert.Contains("now ActivitySavedMeasurements", Do(phone, "tap buttonAvgSaved"));
            // Saves are listed oldest first; the order button reverses that.
            Shows(phone, List, Resource.Id.tvName, "Kitchen", "Hallway");
            Shows(phone, List, Resource.Id.tvValue, average, Value(polygon));
            Do(phone, "tap savedMeasFullOrderButton");
            Shows(phone, List, Resource.Id.tvName, "Hallway", "Kitchen");

            // filter by mode (Height, the picker's 9th), then by name with the mode filter reset
            Run(phone, "tap savedMeasFullFilterModeButton", "type numberPickerModes 8", "dialog positive");
            Shows(phone, List, Resource.Id.tvName, "Kitchen");
            Run(phone, "tap savedMeasFullFilterModeButton", "tap resetModeButton", "tap savedMeasFullFilterNameButton", "type - hall", "dialog positive");
            Shows(phone, List, Resource.Id.tvName, "Hallway");
            // The neutral button clears the name filter, so both rows come back.
            Run(phone, "tap savedMeasFullFilterNameButton", "dialog neutral");
            Until(phone, () => Column(phone, List, Resource.Id.tvName).Length == 2);

            // rename (long tap), kept in the database
            Run(phone, "longtap tvName", "type - Big kitchen", "dialog positive");
            Shows(phone, List, Resource.Id.tvName, "Big kitchen", "Hallway");
            var db = (SavedMeasurementsSQLite)Get("SMFDB");
            // The rename is checked in the database, not only in the view.
            Assert.Equal(new[] { "Big kitchen", "Hallway" }, db.ListAll().Select(s => s.Name));

            // share as text
            Run(phone, "item " + List + " 1", "tap savedMeasFullShareButton");
            string sent = ActivityHost.OutgoingIntents.Last().ToString();
            Assert.Contains("Hallway", sent);
            // Only the first line of the multi-line value is expected in the text.
            Assert.Contains(Value(polygon).Split('\n')[0], sent);

            // delete, then restore (the delete button with nothing selected)
            Run(phone, "tap savedMeasFullDeleteButton", "dialog positive");
            Shows(phone, List, Resource.Id.tvName, "Big kitchen");
            // A delete keeps the item and counts it in NumberOfDeletedItems; ListAll leaves it
            // out.
            Assert.Equal((1, 1), (db.ListAll().Count, db.NumberOfDeletedItems));
            Run(phone, "tap savedMeasFullDeleteButton", "dialog positive");
            Until(phone, () => Column(phone, List, Resource.Id.tvName).Length == 2);

            // open: back on the single-value screen with the saved measurements
            Measurements.Clear();
            Assert.Contains("now UniversalBravodexActivity", Run(phone, "item " + List + " 0", "tap savedMeasFullOpenButton"));
            Assert.EndsWith("~ 2", Text(phone, "textViewAvgLabel"));
            // Lengths are compared in order: the open keeps the saved order of the two heights.
            Assert.Equal(heights.Select(m => m.ResultMk3.Lengths.Single()), Measurements.Select(m => m.ResultMk3.Lengths.Single()));

            // a saved drawing opens on the drawing screen: its value and its sketch
            Do(phone, "tap buttonAvgSaved");
            Shows(phone, List, Resource.Id.tvName, "Big kitchen", "Hallway");
            Assert.Contains("now ActivityDrawMeasurement", Run(phone, "item " + List + " 1", "tap savedMeasFullOpenButton"));
            // The value shows in the user's linear unit.
            Assert.Equal(ZalleVik.Units.FindLinearWithID(S.UnitID_Linear).Convert(polygon.ResultMk3.DistanceToDate), Text(phone, "TVValue1"));
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            Do(phone, "draw canvasView " + png);
            using (SkiaSharp.SKBitmap sketch = SkiaSharp.SKBitmap.Decode(png))
                Assert.InRange(sketch.Pixels.Count(p => p == SkiaSharp.SKColors.White), 500, sketch.Pixels.Length / 10);
        }

        [Fact]
        public void TheSelectedMeasurementsGoToTheBravodex2020AppInATransferFile()
        {
            string data = NewData();
            Phone phone = Start(data);
            Measurement polygon = Measured(BravodexModes.Polygon, 1, 0, 0, 0, 0.5, 0);
            SaveDrawing(phone, polygon, "Hallway");
            Assert.Contains("now ActivitySavedMeasurements", Run(phone, "tap buttonRight", "tap id_cv_SM", "tap sbSavedMeasurements"));
            Shows(phone, List, Resource.Id.tvName, "Hallway");

            // without the Bravodex 2020 app the store is opened for it
            Run(phone, "item " + List + " 0", "tap savedMeasFullTransferButton");
            // The app is not installed here, so the intent goes to the store package.
            Assert.Contains("package=com.android.vending", ActivityHost.OutgoingIntents.Last().ToString());

            // This tells the host the receiving app is installed and takes this MIME type; the
            // finally clears it so later tests see it absent.
            Environment.SetEnvironmentVariable("BRAVODEX_APPS", "com.bravodex.m2020=bravodex/transfer");
            try
            {
                Do(phone, "tap savedMeasFullTransferButton");
                Until(phone, () => ActivityHost.OutgoingIntents.Last().Type == "bravodex/transfer");
            }
            finally { Environment.SetEnvironmentVariable("BRAVODEX_APPS", null); }
            Intent sent = ActivityHost.OutgoingIntents.Last();
            Assert.Equal(Intent.ActionView, sent.Action);
            string file = Path.Combine(data, "files", "Transfer", "Transfer.bravodexfile");
            // The file travels as an escaped path in the intent's data URI.
            Assert.Contains(Uri.EscapeDataString(file), sent.Data.ToString());
            using (ZipArchive zip = ZipFile.OpenRead(file))
            using (var reader = new StreamReader(Assert.Single(zip.Entries, e => e.Name == "Transfer_1.txt").Open()))
            {
                var tf = JsonConvert.DeserializeObject<MeasurementTransferFile>(reader.ReadToEnd());
                Assert.Equal(("Hallway", BravodexModes.Polygon, Value(polygon)), (tf.Name, Enum.Parse<BravodexModes>(tf.Mode), tf.Result));
                BravodexResult result = BravodexResult.Import(Assert.Single(tf.Measurements), S.UserID, BravodexModes.Polygon);
                Assert.Equal(polygon.ResultMk3.Lengths, result.Lengths);
            }
        }
    }
}
