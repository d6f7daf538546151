// Job tests of the drawing screen (ActivityDrawMeasurement with ViewModelDrawMeasurement): each from the app's
// start, a Bravodex module streaming a recording of corners (still, move, still...), the screen driven through the host.
using System.Reflection;
using Android.App;
using Android.Views;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Classes;
using BravaFen;
using SkiaSharp;
using Xunit;
using ZalleVik;
using static Bravodex.Tests.Drawing.DrawingPhone;
using static Bravodex.Tests.Host.TestPhone;

namespace Bravodex.Tests.Drawing
{
    /// <summary>
    /// Every test reads and writes shared static state (globals such as mBLE and SelectedModule,
    /// plus environment variables), so the class joins the GlobalItems collection, and xUnit runs
    /// tests in one collection one at a time rather than in parallel.
    /// </summary>
    [Collection("GlobalItems")]
    public class DrawingJobTests : IDisposable
    {
        /// <summary>
        /// Runs after each test and puts the shared state back so the next test starts from the
        /// app's start with no module. Stop is looked up and invoked by reflection on whatever
        /// object mBLE holds, and the null-conditional skips it when no link was made.
        /// </summary>
        public void Dispose()
        {
            // the app's process ends: its Bluetooth link to the module goes
            object ble = Global("mBLE");
            ble?.GetType().GetMethod("Stop").Invoke(ble, null);
            SetGlobal("mBLE", null);
            SetGlobal("SelectedModule", null);
            foreach (string setting in new[] { "BRAVODEX_MODULE_DATA", "BRAVODEX_LOCATION" })
                Environment.SetEnvironmentVariable(setting, null);
            // The web service URL is set back to NoWebService rather than cleared to null like the
            // other two variables.
            Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", NoWebService);
        }

        // three sides of a 1 m square; the 3D point set mode of the Measurement model (Value, area and export follow it)
        static readonly double[][] Square = { new[] { 1.0, 0, 0 }, new[] { 0, 1.0, 0 }, new[] { -1.0, 0, 0 } };

        /// <summary>
        /// Opens the drawing screen on a recording of the three sides and measures Square.Length
        /// (3) corners, so the screen it returns holds a finished four-point measurement.
        /// </summary>
        static Phone Measured()
        {
            Phone phone = OpenDrawing(Recording(Square));
            Measure(phone, Square.Length);
            return phone;
        }

        /// <summary>
        /// A property rather than a field, so each read goes through VM again and sees the
        /// measurement as it is at that moment.
        /// </summary>
        static BravodexResult Result => VM.mMeasurement.ResultMk3;

        [Fact]
        public void APointSetShowsTheEnginesLengthAndAreaInTheUnitsAndDraws()
        {
            Phone phone = Measured();
            // Three sides give four points, the start and the end of each side, and one length per
            // side.
            Assert.Equal(4, Result.Points.Count);
            Assert.Equal(3, Result.Lengths.Count);
            Assert.Equal(Result.DistanceToDate, VM.mMeasurement.Value, 9);
            var linear = (UnitLinear)Global("Unit_Linear");
            // The first value box shows the engine's total run through the current linear unit, so
            // the text tracks both the engine and the unit setting.
            Assert.Equal(linear.Convert(Result.DistanceToDate), Text(phone, "TVValue1"));
            // the area shows off the plan view once the ends are joined
            Do(phone, "tap buttonTools");
            Do(phone, "tap button_join");
            // The area is read only after the join and the best-fit view, and must be a number
            // rather than NaN before its shown text is compared.
            Do(phone, "tap buttonBestFit");
            double area = VM.mMeasurement.GetPolygonArea();
            Assert.False(double.IsNaN(area));
            Assert.Equal(((UnitArea)Global("Unit_Area")).Convert(area), Text(phone, "TVValue2"));
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            // The host renders the canvas into a temporary PNG, which is decoded below.
            Do(phone, "draw canvasView " + png);
            using SKBitmap bmp = SKBitmap.Decode(png);
            // light lines and points on the screen's dark ground
            Assert.InRange(bmp.Pixels.Count(p => p == SKColors.White), 500, bmp.Pixels.Length / 10);
        }

        [Fact]
        public void PauseDeleteTheLastPointIgnoreAPointAndContinue()
        {
            Phone phone = OpenDrawing(Recording(Square));
            // buttonBravodex starts measuring on the streamed recording, and Drawn waits until
            // four points are drawn.
            Do(phone, "tap buttonBravodex");
            Drawn(phone, 4);
            Assert.Equal(4, Result.Points.Count);
            // buttonSplitRight pauses while measuring; its label then becomes the Continue string,
            // and the same button resumes later.
            Do(phone, "tap buttonSplitRight");
            Until(phone, () => VM.FlagSuspended);
            Assert.Equal(phone.Current.GetString(Resource.String.Measurement_Continue), Text(phone, "buttonSplitRight"));
            Do(phone, "tap buttonDeletePoint");
            // Until polls the screen because the point changes are checked only after the screen
            // has handled each tap.
            Until(phone, () => Result.Points.Count == 3);
            Do(phone, "tap buttonIgnorePointShowLastLeg");
            Until(phone, () => Result.IgnorePoints.Count == 1);
            Do(phone, "tap buttonSplitRight");
            Until(phone, () => !VM.FlagSuspended);
            // buttonSplitLeft stops the measurement. The four points, less the deleted one and the
            // ignored one, leave two.
            Do(phone, "tap buttonSplitLeft");
            Assert.False(VM.FlagMeasuring);
            Assert.Equal(2, Result.Points.Count);
        }

        [Fact]
        public void ToolsJoinSquareUpWithItsStrengthAutoIgnoreCornerAndClear()
        {
            Phone phone = Measured();
            Do(phone, "tap buttonTools");
            // named before they are used
            Assert.All(new[] { "button_ignorepoint", "button_extrapolate", "button_join", "button_squareup", "button_show_hide_point_warnings" }, b => Assert.NotEmpty(Text(phone, b)));
            Do(phone, "tap button_join");
            Assert.True(Result.HasToolOfType(typeof(BravodexMergePointsTool)));
            Do(phone, "tap buttonTools");
            Do(phone, "tap button_squareup");
            Assert.True(Result.HasToolOfType(typeof(BravodexSquareUpTool)));
            Do(phone, "tap buttonTools");
            // buttonSUS and then buttonSUSmin set the square-up strength, which must then match
            // UtilityClass.GetSquareUpAngle(2).
            Do(phone, "tap buttonSUS");
            Do(phone, "tap buttonSUSmin");
            Assert.Equal(UtilityClass.GetSquareUpAngle(2), Result.GetSquareUpAngle());
            Do(phone, "tap buttonTools");
            Do(phone, "tap button_autoignore");
            Assert.True(Result.FlagAutoIgnore);
            // a tapped side (the second) gets a corner extrapolation
            TapSide(phone, 1, 2);
            Assert.Equal(2, VM.SelectedLine);
            Do(phone, "tap buttonTools");
            Do(phone, "tap button_extrapolate");
            Assert.True(Result.HasToolOfType(typeof(BravodexCornerExtrapolationTool)));
            Do(phone, "tap buttonTools");
            Do(phone, "tap buttonClearTools");
            // buttonClearTools must remove all three tool kinds added above.
            Assert.False(Result.HasToolOfType(typeof(BravodexMergePointsTool)) || Result.HasToolOfType(typeof(BravodexSquareUpTool))
                || Result.HasToolOfType(typeof(BravodexCornerExtrapolationTool)));
        }

        /// <summary>
        /// A shared clock for synthetic touches. Each gesture moves it on by 1000, so one gesture's
        /// times never overlap those of an earlier one.
        /// </summary>
        static long touchTime = 100000;

        /// <summary>A finger on the sketch: down at the first point, moved through the others, up (apart from any other tap).</summary>
        static void Touch(Phone phone, params (float x, float y)[] at)
        {
            var canvas = phone.Find("canvasView");
            // Within a gesture, each move event is timed 20 after the one before, and the up event
            // comes 20 after the last move.
            long t = touchTime += 1000;
            // The touch events are dispatched through Phone.OnUi, so the view receives them on its
            // UI thread as it would a real finger.
            Phone.OnUi(() =>
            {
                canvas.DispatchTouchEvent(MotionEvent.Obtain(t, t, MotionEventActions.Down, at[0].x, at[0].y, 0));
                foreach (var p in at.Skip(1))
                    canvas.DispatchTouchEvent(MotionEvent.Obtain(t, t += 20, MotionEventActions.Move, p.x, p.y, 0));
                return canvas.DispatchTouchEvent(MotionEvent.Obtain(t, t + 20, MotionEventActions.Up, at.Last().x, at.Last().y, 0));
            });
        }

        /// <summary>A tap on the sketch (the host's tap ID X Y) halfway between two drawn points (the middle of a side).</summary>
        static void TapSide(Phone phone, int from, int to)
        {
            // The canvas is drawn once before its size and VM.Points are read for the tap
            // position.
            Do(phone, "draw canvasView " + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png"));
            var canvas = phone.Find("canvasView");
            // Model units are mapped to pixels by the shorter canvas side, so a 1 m drawing fits
            // the screen.
            float scale = Math.Min(canvas.Width, canvas.Height);
            double[] a = VM.Points[from].XYZ, b = VM.Points[to].XYZ;
            // The midpoint goes to the canvas centre, and Y is flipped because screen Y grows
            // downward. For example, with points (1,0) and (0,1) on a 1000 x 2000 canvas, the
            // scale is 1000 and the tap lands at (1000, 500). Invariant formatting keeps the
            // decimal point whatever the culture.
            Do(phone, FormattableString.Invariant($"tap canvasView {canvas.Width / 2f + (float)(a[0] + b[0]) / 2 * scale} {canvas.Height / 2f - (float)(a[1] + b[1]) / 2 * scale}"));
        }

        [Fact]
        public void ViewsPlanBestFitFree3DWithOrbitAndATappedLineShowsItsLength()
        {
            Phone phone = Measured();
            Do(phone, "tap buttonBestFit");
            // Each view button switches the projection mode that VM keeps.
            Assert.Equal(BravodexProjection2D.ProjectionModeEnum.BestFit, VM.mProjMode);
            Do(phone, "tap buttonPlanView");
            Assert.Equal(BravodexProjection2D.ProjectionModeEnum.PlanView, VM.mProjMode);
            TapSide(phone, 0, 1);
            Assert.Equal(1, VM.SelectedLine);
            var linear = (UnitLinear)Global("Unit_Linear");
            // The side from point 0 to point 1 is Lengths[0]. Its label sits in a private field of
            // the activity, which is read through reflection and must match the plain-text unit
            // form.
            Assert.Equal(linear.ConvertPlainText(Result.Lengths[0]),
                typeof(ActivityDrawMeasurement).GetField("SelectedLineString", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone.Current));
            // free 3D: a finger drawn across orbits the view
            Do(phone, "tap buttonFree3D");
            Assert.Equal(BravodexProjection2D.ProjectionModeEnum.Free3D, VM.mProjMode);
            double orbit = VM.mBravodexProj.OrbitRad;
            var canvas = phone.Find("canvasView");
            // A horizontal drag of a quarter of the canvas width from the centre must change
            // OrbitRad beyond 3 decimals, while the four points stay in place.
            Touch(phone, (canvas.Width / 2f, canvas.Height / 2f), (canvas.Width / 2f + canvas.Width / 4f, canvas.Height / 2f));
            Assert.NotEqual(orbit, VM.mBravodexProj.OrbitRad, 3);
            Assert.Equal(4, VM.NumPoints);
        }

        [Fact]
        public void SaveAddsTheMeasurementToTheSavedList()
        {
            Phone phone = Measured();
            Do(phone, "tap buttonSaveNew");
            // Saving asks for confirmation; the positive answer saves and raises the M_Saved
            // toast.
            Do(phone, "dialog positive");
            Assert.Contains("toast \"" + phone.Current.GetString(Resource.String.M_Saved), Do(phone, "screen"));
            Assert.Contains("now ActivitySavedMeasurements", Do(phone, "tap buttonSavedMeasurements"));
            string value = ((UnitLinear)Global("Unit_Linear")).ConvertPlainText(Result.DistanceToDate);
            // The saved list is polled until it shows the measurement's total in the current unit.
            Until(phone, () => Do(phone, "screen").Contains(value));
        }

        [Fact]
        public void ModeOptionsChangeTheSettingAndTheDrawingFollows()
        {
            Phone phone = Measured();
            bool lastLeg = S.Flag3DPointsLastLeg;
            // The options screen of this mode opens with its switch matching the current last-leg
            // setting, and tapping its label flips the setting.
            Assert.Contains("now ActivityMMOPoints3D", Do(phone, "tap buttonMMO"));
            Assert.Equal(lastLeg, ((Android.Widget.Switch)phone.Find("mSW_LastLeg")).Checked);
            Do(phone, "tap textLastLeg");
            Assert.Contains("now ActivityDrawMeasurement", Do(phone, "back"));
            Assert.Equal(!lastLeg, S.Flag3DPointsLastLeg);
            // With the setting now on (it was off), the shown value is DistanceClosed; with it now
            // off, the value is DistanceToDate.
            double shown = lastLeg ? Result.DistanceToDate : Result.DistanceClosed;
            Assert.Equal(((UnitLinear)Global("Unit_Linear")).Convert(shown), Text(phone, "TVValue1"));

            // the menu of the nine, from the settings
            Assert.Contains("now MainActivity", Do(phone, "back"));
            Assert.Contains("now ActivitySettingsMain", Do(phone, "tap buttonRight"));
            // Each of the nine option screens is reached from the settings through the MMO menu,
            // and back returns to the settings every time.
            foreach (string screen in new[] { "Object", "Space", "DigitalLevel", "Area2D", "Polygon", "Circle", "Arc", "Points3D", "Traj3D" })
            {
                Assert.Contains("now ActivityMMOMenu", Do(phone, "tap id_cv_MMO"));
                Assert.Contains("now ActivityMMO" + screen, Do(phone, "tap cardView" + screen));
                Assert.Contains("now ActivitySettingsMain", Do(phone, "back"));
            }
        }

        [Fact]
        public void ExportIsBehindTheGateAndWritesAndSharesFilesOfTheMeasurement()
        {
            Phone phone = Measured();
            // Without the subscription, Export opens the dialog titled
            // ModeRequiresSubscriptionDialogTitle instead of writing anything.
            Assert.Contains("dialog \"" + phone.Current.GetString(Resource.String.ModeRequiresSubscriptionDialogTitle), Do(phone, "tap buttonExport"));
            Do(phone, "back");
            // past the gate: the subscription, granted by this test's own call (nothing in the app or its web service grants it)
            S.UserAllowedFeatures.Add(new Bravodex.Model.BravodexFeature { FeatureName = "3d_points", AllowedUntil = DateTime.Now.AddDays(1) });
            // The intents sent so far are counted, so only those sent by the exports below are
            // checked.
            int shared = ActivityHost.OutgoingIntents.Count;
            string dir = Path.Combine(Application.Context.FilesDir.AbsolutePath, "Export");
            foreach (string format in new[] { "DXF2D", "DXF3D" })
            {
                Do(phone, "tap buttonExport");
                Do(phone, "tap rb_fileFormat" + format);
                // one LINE a side
                string dxf = File.ReadAllText(Path.Combine(dir, "Bravodex_3DDraw.DXF"));
                // Both DXF forms write to the same file name, and each time it must hold exactly
                // three LINE entities.
                Assert.Equal(3, dxf.Split('\n').Count(l => l.Trim() == "LINE"));
            }
            Do(phone, "tap buttonExport");
            Do(phone, "tap rb_fileFormatCSV");
            var unit = (UnitLinear)Global("Unit_LinearExport");
            // The CSV's first line is skipped as a header. Each row after it must be the point's
            // three coordinates in the export unit, each quoted and joined by commas.
            Assert.Equal(Result.Points.Select(p => string.Join(",", p.XYZ.Select(v => "\"" + unit.ConvertPlainText(v, false) + "\""))),
                File.ReadAllLines(Path.Combine(dir, "Bravodex_3DDraw.CSV")).Skip(1));
            foreach (string format in new[] { "PNG", "PDF" })
            {
                Do(phone, "tap buttonExport");
                Do(phone, "tap rb_fileFormat" + format);
            }
            // each file is shared through the FileProvider
            var sent = ActivityHost.OutgoingIntents.Skip(shared).ToList();
            // Five shares: two DXF files, the CSV, the PNG and the PDF.
            Assert.Equal(5, sent.Count);
            Assert.All(sent, i => Assert.Contains("fileprovider", i.ToString()));
            // The export folder must hold exactly one PDF, which must start with the %PDF
            // signature, and exactly one PNG.
            Assert.StartsWith("%PDF", File.ReadAllText(Directory.GetFiles(dir, "*.pdf").Single()));
            using SKBitmap png = SKBitmap.Decode(Directory.GetFiles(dir, "*.png").Single());
            // More than two distinct colours shows that the PNG holds a drawing rather than a
            // blank or two-tone image.
            Assert.True(png.Pixels.Distinct().Count() > 2);

            // exported in yards (Settings -> units -> export: 0.1 yd), the drawing says yards (DXF $INSUNITS 10)
            S.UnitID_LinearExport = 3021;
            // UnitsUpdate rebuilds the unit globals, so the new export unit ID takes effect before
            // the next export.
            GlobalItems.UnitsUpdate();
            Do(phone, "tap buttonExport");
            Do(phone, "tap rb_fileFormatDXF3D");
            Assert.Contains("$INSUNITS\r\n 70\r\n    10\r\n", File.ReadAllText(Path.Combine(dir, "Bravodex_3DDraw.DXF")));
        }
    }
}
