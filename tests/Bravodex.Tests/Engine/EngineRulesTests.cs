using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;
using BravaFen;
using BravaFen.Utils;
using Xunit;

namespace Bravodex.Tests.Engine
{
    /// <summary>
    /// The rules the measuring jobs rest on: when the device counts as still, and which warnings a step gets.
    /// </summary>
    public class EngineRulesTests
    {
        private static readonly double[] Up = { 0, 0, 1 };

        [Fact]
        public void StationaryDetection()
        {
            BravodexEngineOptions options = Samples.Options(BravodexModes.Polygon);
            options.DevModel.gyroNearStaticThresh = 10;
            var session = new Samples.Session(options);

            // a half-second stop inside a move is not a pause: one point at the end, 1 m away
            var recording = new Samples.Recording().Still(3).Move(0.5, 0, 0, 1.5).Still(0.5).Move(0.5, 0, 0, 1.5).Still(3);
            session.Feed(recording);
            Assert.Equal(2, session.Result.Points.Count);
            Assert.InRange(session.Result.Lengths[0], 0.98, 1.02);

            // turning slowly to and fro on the spot: the gyro is near-stationary, not still and not moving
            for (int i = 0; i < 4; i++)
            {
                // 0.03 rad in 0.6 s peaks at 2·0.03/0.6 = 0.1 rad/s. Four back-and-forth pairs
                // take 4.8 s, about 480 samples.
                recording.Turn(Up, 0.03, 0.6).Turn(Up, -0.03, 0.6);
            }
            // Feed only sends samples added since the last call, so the first part is not
            // replayed.
            session.Feed(recording.Still(3));
            string debug = session.Engine.GetDebugData();
            Assert.Contains(",Stationary,", debug);
            // More than 100 of the roughly 480 turning samples must be logged as near-stationary.
            Assert.True(Regex.Matches(debug, "NearStationary,").Count > 100);
        }

        [Fact]
        public void WarningsAndTheirLevels()
        {
            var session = new Samples.Session(Samples.Options(BravodexModes.Polygon));
            var errors = new ConcurrentQueue<BravodexErrorArgs>();
            session.Engine.Error += (sender, e) => errors.Enqueue(e);
            var recording = new Samples.Recording().Still(3);
            // 8.8 s on the move (over MaxMoveTimeWarn), then 11 s (over MaxMoveTimeError)
            for (int i = 0; i < 4; i++)
            {
                // Directions alternate with no pause in between, so the four moves form one step
                // of 8.8 s that ends near where it began.
                recording.Move(i % 2 == 0 ? 1 : -1, 0, 0, 2.2);
            }
            recording.Still(3);
            for (int i = 0; i < 5; i++)
            {
                recording.Move(0, i % 2 == 0 ? 1 : -1, 0, 2.2);
            }
            // then a quarter turn in 0.3 s: faster than RotateTooFastHighThreshold
            recording.Still(3).Turn(Up, Math.PI / 2, 0.3).Still(3);
            session.Feed(recording);

            BravodexResult result = session.Result;
            var time = result.Warnings.Where(w => w.WarningType == BravodexWarning.BravodexWarningType.Time).OrderBy(w => w.Step).ToList();
            // Steps are numbered from 1; the spin below is step 3.
            Assert.Equal(new[] { (1, BravodexWarning.WarningLevel.Warning, 4), (2, BravodexWarning.WarningLevel.Error, 10) },
                time.Select(w => (w.Step, w.Level, w.LevelDetail)));
            BravodexWarning spin = Assert.Single(result.Warnings, w => w.WarningType == BravodexWarning.BravodexWarningType.RotationTooFast);
            Assert.Equal((3, BravodexWarning.WarningLevel.Error), (spin.Step, spin.Level));
            // Every warning names a point that exists and is flagged as having warnings.
            Assert.All(result.Warnings, w => Assert.Contains(result.Points, p => p.ID == w.PointID && p.HasWarnings));
            // The fast spin is also reported through the Error event, not only as a warning.
            Assert.Contains(errors, e => e.ErrorType == BravodexErrorArgs.BravodexErrorType.SaturationGyro);

            // grouped: a summary first (counts, level of the worst), then the worst of each type and level
            var grouped = result.Warnings.ConsolidateAndSort();
            Assert.Equal(BravodexWarning.BravodexWarningType.Summary, grouped[0].WarningType);
            // One warning (step 1) and two errors (step 2's time and the spin), so the summary
            // level is Error.
            Assert.Equal((BravodexWarning.WarningLevel.Error, 0, 1, 2), (grouped[0].Level, grouped[0].SummaryNumTips, grouped[0].SummaryNumWarnings, grouped[0].SummaryNumErrors));
            // The summary plus one entry for each of the three type-and-level pairs.
            Assert.Equal(4, grouped.Count);
            // The spin is the only warning on the last step.
            Assert.Same(spin, result.Warnings.FindHighestPriorityWarningForLastStep());
        }

        [Fact]
        public void AHardKnockWhileMovingIsAnError()
        {
            // a move that ends in a jolt: 0.5 m in 0.3 s, up to 35 m/s², over CrashImpactHighThreshold as well as the low one
            var session = new Samples.Session(Samples.Options(BravodexModes.Polygon));
            // There is no pause between the two moves, so the jolt belongs to the same step as the
            // 1 m move.
            session.Feed(new Samples.Recording().Still(3).Move(1, 0, 0, 2).Move(0.5, 0, 0, 0.3).Still(3));
            BravodexWarning knock = Assert.Single(session.Result.Warnings, w => w.WarningType == BravodexWarning.BravodexWarningType.CrashImpact);
            Assert.Equal((BravodexWarning.WarningLevel.Error, 8), (knock.Level, knock.LevelDetail));
        }

        [Fact]
        public void APathBackToItsStartGetsTheCloseTipInTheDrawingModesOnly()
        {
            // the modes as the app hands them to the engine: the drawing screen's three, and the line distance
            foreach (BravodexModes mode in new[] { BravodexModes.AREA_POLYGONAL_2D, BravodexModes.DIM_MEASUREMENT, BravodexModes.TRACE, BravodexModes.OBJECT_LINE })
            {
                var session = new Samples.Session(Samples.Options(mode));
                session.Feed(new Samples.Recording().Still(3).Move(1, 0, 0, 2).Still(3).Move(0, 1, 0, 2).Still(3)
                    .Move(-1, 0, 0, 2).Still(3).Move(0, -1, 0, 2).Still(3));
                // The square path returns to its start. Every mode here except OBJECT_LINE must
                // add the tip.
                Assert.Equal(mode != BravodexModes.OBJECT_LINE, session.Result.Warnings.Any(w => w.WarningType == BravodexWarning.BravodexWarningType.SmallErrorTip));
            }
        }
    }
}
