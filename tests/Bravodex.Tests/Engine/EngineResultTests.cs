/*
 * Checks what becomes of a finished BravodexResult built from a synthetic recording fed through
 * Samples.Session. One test exports it, imports it with the same user string, and compares mode,
 * point IDs, coordinates, lengths, warnings and square-up angle. The other switches ProjectionMode
 * on an upright rectangle and checks the lengths and flattening. It then collects orbit-view
 * redraws from UpdatedPoints2D in a concurrent queue and reads them through WaitFor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BravaFen;
using Xunit;

namespace Bravodex.Tests.Engine
{
    /// <summary>
    /// What the app does with a finished BravodexResult: save (export) and load (import) it, draw it in 2D/3D.
    /// </summary>
    public class EngineResultTests
    {
        [Fact]
        public void ExportImportsBackToTheSamePointsModeAndTools()
        {
            var session = new Samples.Session(Samples.Options(BravodexModes.Polygon));
            // Legs of 1 m along x, 1 m along y, then (-1, -1) back to the start, each 2 s between
            // 3 s holds.
            session.Feed(new Samples.Recording().Still(3).Move(1, 0, 0, 2).Still(3).Move(0, 1, 0, 2).Still(3).Move(-1, -1, 0, 2).Still(3));
            BravodexResult result = session.Result;
            double time = result.TotalTime;
            result.AddTool(new BravodexSquareUpTool(7));
            // adding a tool works the points out again: the time on the move stays as measured
            Assert.Equal(time, result.TotalTime);

            // Export and Import take the same user string.
            BravodexResult back = BravodexResult.Import(result.Export("user-1"), "user-1");

            Assert.Equal(BravodexModes.Polygon, back.Mode);
            Assert.Equal(result.Points.Select(p => p.ID), back.Points.Select(p => p.ID));
            for (int i = 0; i < result.Points.Count; i++)
            {
                Assert.Equal(result.Points[i].XYZ, back.Points[i].XYZ);
            }
            Assert.Equal(result.Lengths, back.Lengths);
            // Warnings are compared as (type, level, point ID) tuples, not as objects.
            Assert.Equal(result.Warnings.Select(w => (w.WarningType, w.Level, w.PointID)), back.Warnings.Select(w => (w.WarningType, w.Level, w.PointID)));
            Assert.Equal(7, back.GetSquareUpAngle());
        }

        [Fact]
        public void ProjectionPlanBestFitAnd3D()
        {
            // a rectangle standing up: 1 m along, 0.5 m up, 1 m back
            var session = new Samples.Session(Samples.Options(BravodexModes.Points3D));
            // The second leg goes 0.5 m straight up, so plan view collapses it to about zero
            // length.
            session.Feed(new Samples.Recording().Still(3).Move(1, 0, 0, 2).Still(3).Move(0, 0, 0.5, 2).Still(3).Move(-1, 0, 0, 2).Still(3));
            BravodexResult result = session.Result;

            Assert.Equal(BravodexProjection2D.ProjectionModeEnum.PlanView, result.ProjectionMode);
            Assert.InRange(result.Lengths[1], 0, 0.01);

            // Setting ProjectionMode recomputes Lengths; the best-fit plane of the upright
            // rectangle recovers the 0.5 m leg.
            result.ProjectionMode = BravodexProjection2D.ProjectionModeEnum.BestFitPlane;
            Assert.InRange(result.Lengths[1], 0.49, 0.51);
            Assert.All(result.Points2D, p => Assert.InRange(p.XYZ[2], -0.01, 0.01));

            // Free3D keeps true heights in Points while Points2D lies exactly at z = 0.
            result.ProjectionMode = BravodexProjection2D.ProjectionModeEnum.Free3D;
            Assert.InRange(result.Lengths[1], 0.49, 0.51);
            Assert.InRange(result.Points[2].XYZ[2], 0.49, 0.51);
            Assert.All(result.Points2D, p => Assert.Equal(0, p.XYZ[2]));

            // the 3D orbit view draws every point, and turns with the orbit
            var projection = new BravodexProjection2D(BravodexProjection2D.ProjectionModeEnum.Free3D, 30, 20);
            var drawn = new ConcurrentQueue<List<BravodexPoint>>();
            // ToArray copies each point's coordinates, so a later redraw cannot change this
            // snapshot.
            projection.UpdatedPoints2D += (sender, points) => drawn.Enqueue(points.Select(p => new BravodexPoint(p.XYZ.ToArray())).ToList());
            projection.UpdatePoints3D(result);
            List<BravodexPoint> first = WaitFor(drawn);
            projection.SetOrbitAndElevation(System.Math.PI / 2, 0);
            List<BravodexPoint> turned = WaitFor(drawn);
            // The orbit view draws both Points and Points2D, so the count is their sum.
            Assert.Equal(result.Points.Count + result.Points2D.Count, first.Count);
            Assert.NotEqual(first[1].XYZ[0], turned[1].XYZ[0], 3);
        }

        /// <summary>
        /// Polls up to 100 times at 20 ms (about 2 s) and returns the first queued redraw, or
        /// throws TimeoutException.
        /// </summary>
        private static List<BravodexPoint> WaitFor(ConcurrentQueue<List<BravodexPoint>> queue)
        {
            for (int i = 0; i < 100; i++)
            {
                if (queue.TryDequeue(out List<BravodexPoint> points))
                {
                    return points;
                }
                Thread.Sleep(20);
            }
            throw new TimeoutException("no projection update");
        }
    }
}
