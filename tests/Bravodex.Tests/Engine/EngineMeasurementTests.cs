/*
 * Drives the measuring engine with synthetic module recordings through Samples.Session, then
 * checks the status sequence, the update events and the points and lengths of the result. Each
 * test builds its own session from options for one mode (Polygon, FlightRoute or Measure), feeds
 * recordings of still spells and moves, and may call engine commands in between. Still spells are
 * where points are made; moves are what the lengths measure.
 */
using System.Linq;
using BravaFen;
using Xunit;

namespace Bravodex.Tests.Engine
{
    /// <summary>
    /// The engine's jobs as the app's SensorHandler drives them: samples in, BravodexUpdate events out.
    /// </summary>
    public class EngineMeasurementTests
    {
        [Fact]
        public void OneMetreMoveGivesOnePointAndOneLengthNearOneMetre()
        {
            // Polygon mode makes one point at the start and one at each still spell after a move.
            var session = new Samples.Session(Samples.Options(BravodexModes.Polygon));
            var recording = new Samples.Recording().Still(3);
            session.Feed(recording);
            // The tag is raised between the first still spell and the move, so the point made
            // after the move carries tag 1.
            session.Engine.TagIncrement();
            session.Feed(recording.Move(1, 0, 0, 2).Still(3));

            // The statuses must follow exactly this order: waiting to start, waiting for a valid
            // pause, then waiting to restart after the point.
            Assert.Equal(new[] { StatusFlag.Waiting_to_start_moving, StatusFlag.Waiting_for_valid_pause_location, StatusFlag.Waiting_to_restart_moving },
                session.Statuses);
            Assert.Contains(session.Updates, u => u.Stationary);
            Assert.Contains(session.Updates, u => !u.Stationary);
            BravodexResult result = session.Result;
            // Two points: the start and the end of the 1 m move. The single length and the
            // distance to date must be within 2 % of 1 m.
            Assert.Equal(2, result.Points.Count);
            Assert.Single(result.Lengths);
            Assert.InRange(result.Lengths[0], 0.98, 1.02);
            Assert.InRange(result.DistanceToDate, 0.98, 1.02);
            Assert.Equal(1, result.Points[1].Tag);
            Assert.Equal(1, session.Updates.Last().TagNumber);
        }

        [Fact]
        public void DeleteLastPointPausesUntilResumeThenContinuesFromThePreviousPoint()
        {
            var session = new Samples.Session(Samples.Options(BravodexModes.Polygon));
            // The moves of 1 m and then 0.5 m, each followed by a still spell, give three points.
            var recording = new Samples.Recording().Still(3).Move(1, 0, 0, 2).Still(3).Move(0.5, 0, 0, 2).Still(3);
            session.Feed(recording);
            Assert.Equal(3, session.Result.Points.Count);

            // The delete goes through session.Do; the test expects the engine paused afterwards.
            session.Do(engine => engine.DeleteLastPoint());
            Assert.Equal(2, session.Result.Points.Count);
            Assert.Contains(session.Updates, u => u.Paused);

            // walking back while paused is not measured
            session.Feed(recording.Move(-0.5, 0, 0, 2).Still(3));
            Assert.Equal(2, session.Result.Points.Count);

            // After resuming, a 0.7 m move in Y from the kept point gives a third point. Its
            // length is 0.7, which shows the deleted point's position was not used.
            session.Engine.ResumeMeasuring();
            session.Feed(recording.Move(0, 0.7, 0, 2).Still(3));
            BravodexResult result = session.Result;
            Assert.Equal(3, result.Points.Count);
            Assert.InRange(result.Lengths[0], 0.98, 1.02);
            Assert.InRange(result.Lengths[1], 0.68, 0.72);

            // a move made after PauseMeasuring gives no point
            session.Engine.PauseMeasuring();
            // A move after PauseMeasuring still leaves three points.
            session.Feed(recording.Move(0, 0.5, 0, 2).Still(3));
            Assert.Equal(3, session.Result.Points.Count);
        }

        [Fact]
        public void IgnoredPointLeavesThePathAndComesBack()
        {
            var session = new Samples.Session(Samples.Options(BravodexModes.Polygon));
            // The walk is (0,0), (1,0), (1,1), so the corner is the middle point.
            session.Feed(new Samples.Recording().Still(3).Move(1, 0, 0, 2).Still(3).Move(0, 1, 0, 2).Still(3));
            BravodexPoint corner = session.Result.Points[1];

            session.Do(engine => engine.IgnorePoint(corner));
            BravodexResult result = session.Result;
            Assert.Equal(2, result.Points.Count);
            Assert.Equal(corner.ID, Assert.Single(result.IgnorePoints).ID);
            // Without the corner, the single leg runs from (0,0) to (1,1): about 1.414, checked in
            // the range 1.39 to 1.44.
            Assert.InRange(Assert.Single(result.Lengths), 1.39, 1.44);

            // Passing false takes the ignore back, and the two legs return.
            session.Do(engine => engine.IgnorePoint(corner, false));
            Assert.Equal(2, session.Result.Lengths.Count);
        }

        [Fact]
        public void FlightPointsEveryDistanceStepAndLengthsCloseAtPausePoints()
        {
            BravodexEngineOptions options = Samples.Options(BravodexModes.FlightRoute);
            // Flight points every 0.25 m give three inside each 1 m leg (0.25, 0.5, 0.75), so 6
            // over both legs.
            options.RequestFlightPoints_DistanceSteps(0.25);
            var session = new Samples.Session(options);
            session.Feed(new Samples.Recording().Still(3).Move(1, 0, 0, 2).Still(3).Move(0, 1, 0, 2).Still(3));

            BravodexResult result = session.Result;
            Assert.True(result.FlagFlightPoints);
            Assert.Equal(6, result.Points.Count(p => p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint));
            // Three default points (start and two pause points) still bound the lengths, so there
            // are two legs of about 1 m each.
            Assert.Equal(3, result.Points.Count(p => p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default));
            Assert.Equal(2, result.Lengths.Count);
            Assert.All(result.Lengths, l => Assert.InRange(l, 0.98, 1.02));
        }

        [Fact]
        public void CalibrationSixStillFacesCompleteTheCalibration()
        {
            // the app's CalibrateActivity starts the engine with BravodexModes.Measure
            var session = new Samples.Session(Samples.Options(BravodexModes.Measure));
            // Six still faces, tagged 1 to 6, must each raise a side status. The result must
            // switch to Calibration mode although the session was started in Measure.
            session.Feed(CalibrationFaces());

            var sides = session.Updates.Where(u => u.StatusHasChanged && (u.Status == StatusFlag.CalibrationSide || u.Status == StatusFlag.CalibrationPrimarySide))
                .Select(u => u.TagNumber).Distinct().OrderBy(t => t);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, sides);
            Assert.Contains(session.Updates, u => u.Status == StatusFlag.Calibration_data_complete);
            Assert.Equal(BravodexModes.Calibration, session.Result.Mode);
        }

        /// <summary>Flat (+Z) first, then +X, -X, +Y, -Y, -Z.</summary>
        internal static Samples.Recording CalibrationFaces()
        {
            // The opening still spell is the flat +Z face. Each Face call below is followed by its
            // own still spell, as the engine needs one still spell per side.
            var recording = new Samples.Recording().Still(3);
            foreach (double[] face in new[] { new double[] { 1, 0, 0 }, new double[] { -1, 0, 0 }, new double[] { 0, 1, 0 }, new double[] { 0, -1, 0 }, new double[] { 0, 0, -1 } })
            {
                recording.Face(face).Still(3);
            }
            return recording;
        }
    }
}
