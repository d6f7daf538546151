// Job tests through the phone stand-in host, from the app's start: the legacy list of saved measurements
// (SavedMeasurements.dat, as app versions before 5.3 wrote it) under settings: share, edit a title, delete, erase all,
// the date-in-e-mail switch; and its printing through the phone's PDF printer (BravodexPrintAdapter).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Print;
using AndroidHost;
using BravaFen;
using Bravodex.Model;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;
using static Bravodex.Tests.Saved.SavedListTests;

namespace Bravodex.Tests.Saved
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which matters because they all share
    /// static state: GlobalItems, the settings S and ActivityHost's intents.
    /// </summary>
    [Collection("GlobalItems")]
    public class LegacyListTests
    {
        const string Rows = "myRecyclerView";

        /// <summary>The legacy list (settings, saved measurements, legacy mode) over a file with a wall and a roof pitch.</summary>
        static Phone OpenLegacyList(DateTime taken)
        {
            // Start gives a new SQLite list object and an empty in-memory list, so nothing from an
            // earlier test shows here.
            Phone phone = Start(NewData());
            // The legacy file has to exist before the list opens, because the list reads it when
            // it opens.
            SavedMeasurement.Export(new List<SavedMeasurement>
            {
                new SavedMeasurement { Title = "Wall", Value = 2.5, UnitID = S.UnitID_Linear, BravodexMode = BravodexModes.Distance, MeasureDateTime = taken },
                new SavedMeasurement { Title = "Roof", Value = 30, UnitID = S.UnitID_Angle, BravodexMode = BravodexModes.Angle, MeasureDateTime = taken }
            });
            Assert.Contains("now SavedMeasurementsActivity", Run(phone, "tap buttonRight", "tap id_cv_SM", "tap sbAlerts"));
            return phone;
        }

        /// <summary>
        /// The share tap's output is null when nothing was sent; otherwise the share is the newest
        /// outgoing intent.
        /// </summary>
        static string Shared(Phone phone) => Do(phone, "tap ibShare") == null ? null : ActivityHost.OutgoingIntents.Last().ToString();

        [Fact]
        public void TheLegacyListSharesEditsDeletesAndErasesWithTheDateSwitch()
        {
            var taken = new DateTime(2019, 5, 4, 10, 30, 0);
            Phone phone = OpenLegacyList(taken);
            Shows(phone, Rows, Resource.Id.tvItemLabel, "Wall", "Roof");
            string wall = ZalleVik.Units.FindLinearWithID(S.UnitID_Linear).ConvertPlainText(2.5, true);
            string roof = ZalleVik.Units.FindAngleWithID(S.UnitID_Angle).ConvertPlainText(30, true);

            // share: title, value and (switch on) the date
            Run(phone, "item " + Rows + " 0", "item " + Rows + " 1");
            string sent = Shared(phone);
            // Fields are joined by tab, dash, tab; the date uses DateTime.ToString, so it follows
            // the current culture.
            Assert.Contains("Wall\t-\t" + wall + "\t-\t" + taken, sent);
            Assert.Contains("Roof\t-\t" + roof, sent);

            // the date-in-e-mail switch off: kept in the settings, the date leaves the message
            Run(phone, "back", "tap cell_settings_onoff_switch", "tap sbAlerts");
            Assert.False(S.FlagSMPrintDateTimeInEmail);
            // Coming back reloads the list off the UI thread; selecting a row before both rows
            // show could select nothing.
            Until(phone, () => Column(phone, Rows, Resource.Id.tvItemLabel).Length == 2);
            Do(phone, "item " + Rows + " 0");
            sent = Shared(phone);
            // The line break right after the value shows nothing follows it when the date switch
            // is off.
            Assert.Contains("Wall\t-\t" + wall + "\r\n", sent);
            Assert.DoesNotContain(taken.ToString(), sent);

            // edit a title (long tap) and delete the other one: the file keeps it
            Run(phone, "item " + Rows + " 0", "longtap tvItemLabel", "type - Garden wall", "dialog positive");
            Shows(phone, Rows, Resource.Id.tvItemLabel, "Garden wall", "Roof");
            Run(phone, "item " + Rows + " 1", "tap ibDelete");
            Shows(phone, Rows, Resource.Id.tvItemLabel, "Garden wall");
            // leaving the list writes the file
            Do(phone, "back");
            // The file is written in the background after leaving, so this polls until Import sees
            // the single kept entry.
            Until(phone, () => SavedMeasurement.Import().Count == 1);
            SavedMeasurement kept = SavedMeasurement.Import().Single();
            Assert.Equal(("Garden wall", 2.5, BravodexModes.Distance), (kept.Title, kept.Value, kept.BravodexMode));

            // erase all
            Assert.Contains(phone.Current.GetString(Resource.String.eraseall_finished), Run(phone, "tap sbStoredLines", "dialog positive", "screen"));
            // Erase all removes the legacy file itself, not just its entries.
            Assert.False(SavedMeasurement.HasLegacySavedMeasurements());
            Do(phone, "tap sbAlerts");
            Assert.Empty(Column(phone, Rows, Resource.Id.tvItemLabel));
        }

        [Fact]
        public void PrintingTheSelectedMeasurementsGivesAPdfWithThemOnIt()
        {
            var taken = new DateTime(2019, 5, 4, 10, 30, 0);
            Phone phone = OpenLegacyList(taken);
            Until(phone, () => Column(phone, Rows, Resource.Id.tvItemLabel).Length == 2);
            Run(phone, "item " + Rows + " 0", "item " + Rows + " 1");
            // The count is taken first so only the file from this tap is checked; Single fails if
            // the tap printed none, or more than one.
            int printed = PrintManager.PrintedFiles.Count;
            Do(phone, "tap ibPrint");
            string pdf = PrintManager.PrintedFiles.Skip(printed).Single();
            Assert.Equal(Path.Combine(Environment.GetEnvironmentVariable("BRAVODEX_DATA"), "print", "BravodexMeasurements.pdf"), pdf);

            // title, value (in its mode's unit, as the list shows it) and date of each, page number, footer
            string[] text = PdfText(pdf);
            // This is PdfText's order: footer and page number, then title, value and date for each
            // row.
            Assert.Equal(new[] { "Copyright \u00a9 " + DateTime.Now.Year + " Bravodex", "Page 1 of 1",
                "Wall", ZalleVik.Units.FindLinearWithID(S.UnitID_Linear).ConvertPlainText(2.5, true), taken.ToString(),
                "Roof", ZalleVik.Units.FindAngleWithID(S.UnitID_Angle).ConvertPlainText(30, true), taken.ToString() }, text);
        }

        /// <summary>The text of a PDF as Skia writes it: each text object's glyphs (hex, Identity-H) through the ToUnicode map.</summary>
        static string[] PdfText(string file)
        {
            // Latin1 maps each byte to one char, so string offsets are byte offsets and GetBytes
            // returns the raw stream bytes unchanged.
            string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(file));
            var streams = new List<string>();
            // The lookbehind keeps "endstream" from counting as the start of a stream.
            foreach (Match m in Regex.Matches(pdf, @"(?<!end)stream\r?\n"))
            {
                string raw = pdf.Substring(m.Index + m.Length, pdf.IndexOf("endstream", m.Index + m.Length, StringComparison.Ordinal) - m.Index - m.Length);
                // Flate streams carry a zlib header, so ZLibStream reads them; a stream that is
                // not zlib throws InvalidDataException and is kept as it is.
                try { streams.Add(new StreamReader(new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(raw)), CompressionMode.Decompress), Encoding.Latin1).ReadToEnd()); }
                catch (InvalidDataException) { streams.Add(raw); }
            }
            var map = new Dictionary<int, char>();
            // Only a ToUnicode CMap contains "endcodespacerange"; reading from there skips the
            // codespace range, so its bounds are not taken as mappings.
            foreach (string s in streams.Where(s => s.Contains("endcodespacerange")))
                foreach (Match e in Regex.Matches(s.Substring(s.IndexOf("endcodespacerange")), @"<(\w+)> <(\w+)>(?: <(\w+)>)?"))
                {
                    // "<a> <b>" maps one glyph. "<a> <b> <c>" maps a range: <0003> <0005> <0041>
                    // gives 3→A, 4→B, 5→C.
                    int a = Hex(e.Groups[1].Value), b = Hex(e.Groups[2].Value);
                    if (!e.Groups[3].Success) map[a] = (char)b;
                    else for (int g = a; g <= b; g++) map[g] = (char)(Hex(e.Groups[3].Value) + g - a);
                }
            // Each BT…ET text object becomes one string. Identity-H glyph IDs are two bytes, so
            // four hex digits each: <00030004> Tj is glyphs 3 and 4. Text objects with no Tj text
            // are dropped.
            return streams.SelectMany(s => Regex.Matches(s, @"\bBT\b(.*?)\bET\b", RegexOptions.Singleline)).Select(bt =>
                string.Concat(Regex.Matches(bt.Groups[1].Value, @"<(\w+)>\s*Tj").SelectMany(t => t.Groups[1].Value.Chunk(4))
                    .Select(c => map[Hex(new string(c))]))).Where(t => t.Length > 0).ToArray();
        }

        static int Hex(string s) => Convert.ToInt32(s, 16);
    }
}
