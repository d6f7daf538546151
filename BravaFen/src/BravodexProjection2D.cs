/*
 * Turns a list of 3D BravodexPoint records into a projected list and reports it through
 * UpdatedPoints2D. UpdatePoints3D and ClearData replace the source list under pointsLock, while
 * changes to mode, orbit or elevation call Refresh, which recomputes the projection on a separate
 * task. PlanView copies the points, BestFitPlane rotates them by the fitted-plane rotation, and
 * Free3D orbits, tilts and perspective-divides them around their bounding-box center. Orbit and
 * elevation each have a committed angle plus a pending offset for a drag in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BravaFen;

namespace BravaFen
{
    public class BravodexProjection2D
    {
        /// <summary>
        /// Most names are aliases of the first three values. UpdateProjection handles only
        /// PlanView, BestFitPlane and Free3D, so Distance, EastSouth and ManageLines keep the last
        /// list and raise no event.
        /// </summary>
        public enum ProjectionModeEnum { PlanView = 0, BestFitPlane = 1, Free3D = 2, Distance = 3, EastSouth = 4, ManageLines = 5, PLAN = PlanView, FLAT = PlanView, Overhead = PlanView, Projection2DRegular = PlanView, BestFit = BestFitPlane, PlaneFit = BestFitPlane, Projection2DBestFit = BestFitPlane, SideViewXZ = BestFitPlane, FreeRotation = Free3D, MORE3DPERSPECTIVE = Free3D, Projection3D = Free3D }

        private EventHandler<List<BravodexPoint>> updatedPoints2D;
        public float Scale { get => scale; set => scale = value; }
        public event EventHandler<List<BravodexPoint>> UpdatedPoints2D
        {
            add
            {
                EventHandler<List<BravodexPoint>> oldHandler;
                EventHandler<List<BravodexPoint>> assumedHandler;
                // A compare-and-swap loop stores the combined delegate only if the field still
                // holds the value that was read. If another thread changed the field in between,
                // the combine is retried with the new value.
                do
                {
                    oldHandler = updatedPoints2D;
                    assumedHandler = (EventHandler<List<BravodexPoint>>)Delegate.Combine(oldHandler, value);
                }
                while (oldHandler != System.Threading.Interlocked.CompareExchange(ref updatedPoints2D, assumedHandler, oldHandler));
            }
            remove
            {
                EventHandler<List<BravodexPoint>> oldHandler;
                EventHandler<List<BravodexPoint>> assumedHandler;
                // Uses the same retry loop as add. Removing a handler that was never added leaves
                // the delegate unchanged.
                do
                {
                    oldHandler = updatedPoints2D;
                    assumedHandler = (EventHandler<List<BravodexPoint>>)Delegate.Remove(oldHandler, value);
                }
                while (oldHandler != System.Threading.Interlocked.CompareExchange(ref updatedPoints2D, assumedHandler, oldHandler));
            }
        }

        private float scale = 10f;
        private ProjectionModeEnum projectionMode;
        private List<BravodexPoint> points2Ds = new List<BravodexPoint>();
        private List<BravodexPoint> points3Ds = new List<BravodexPoint>();
        /// <summary>
        /// orbitRad and elevationRad hold the committed angles. The relative fields hold a drag
        /// offset that is added on top when projecting.
        /// </summary>
        private double orbitRad;
        private double relativeOrbitRad;
        private double elevationRad = 0.5235987755982988;
        private double relativeElevationRad;
        /// <summary>
        /// The bounding-box center set by ResizeScale; TransformTo3D subtracts it so the view
        /// orbits around the data.
        /// </summary>
        private double[] projectionPoint3D = new double[3];
        private readonly object pointsLock = new object();

        public List<BravodexPoint> Points2D { get => points2Ds; set => points2Ds = value; }
        /// <summary>
        /// These totals include the pending drag offset. OrbitAngle and ElevationAngle report only
        /// the committed part, in degrees.
        /// </summary>
        public double OrbitRad => orbitRad + relativeOrbitRad;
        public double ElevationRad => elevationRad + relativeElevationRad;

        public double OrbitAngle
        {
            get { return orbitRad * 180 / Math.PI; }
            set
            {
                // Converts degrees to radians. Refresh is skipped only for an exactly equal value,
                // and any pending offset is kept.
                double orbitUpdate = value * Math.PI / 180;
                if (orbitRad != orbitUpdate)
                {
                    this.orbitRad = orbitUpdate;
                    this.Refresh();
                }
            }
        }

        public double ElevationAngle
        {
            get { return elevationRad * 180 / Math.PI; }
            set
            {
                double elevationUpdate = value * Math.PI / 180;
                if (elevationRad != elevationUpdate)
                {
                    this.elevationRad = elevationUpdate;
                    this.Refresh();
                }
            }
        }

        public ProjectionModeEnum ProjectionMode
        {
            get => projectionMode;
            set
            {
                if (projectionMode != value)
                {
                    projectionMode = value;
                    this.Refresh();
                }
            }
        }

        public BravodexProjection2D(ProjectionModeEnum projectionMode = ProjectionModeEnum.PlanView,
            double orbitAngle = 0, double elevationAngle = 0)
        {
            this.projectionMode = projectionMode;
            this.orbitRad = orbitAngle * Math.PI / 180;
            this.elevationRad = elevationAngle * Math.PI / 180;
        }

        /// <summary>
        /// relativeRad replaces the pending offset rather than adding to it, so the caller passes
        /// the total offset since the drag began. Example: with a committed angle of 0.2, calls
        /// with 0.1 and then 0.3 project at 0.3 and then 0.5. A call with 0.3 and completed set to
        /// true stores 0.5 and zeroes the offset.
        /// </summary>
        public void UpdateOrbit(double relativeRad, bool completed = false)
        {
            this.relativeOrbitRad = relativeRad;
            if (completed)
            {
                this.orbitRad += this.relativeOrbitRad;
                this.relativeOrbitRad = 0;
            }
            this.Refresh();
        }

        public void UpdateElevation(double relativeRad, bool completed = false)
        {
            this.relativeElevationRad = relativeRad;
            if (completed)
            {
                this.elevationRad += this.relativeElevationRad;
                this.relativeElevationRad = 0;
            }
            this.Refresh();
        }

        public void UpdateOrbitAndElevation(double orbit, double elevation, bool completed = false)
        {
            this.relativeOrbitRad = orbit;
            this.relativeElevationRad = elevation;

            if (completed)
            {
                this.orbitRad += this.relativeOrbitRad;
                this.relativeOrbitRad = 0;
                this.elevationRad += this.relativeElevationRad;
                this.relativeElevationRad = 0;
            }

            this.Refresh();
        }

        /// <summary>
        /// Takes absolute radians, unlike the degree properties, and discards any pending offsets.
        /// </summary>
        public void SetOrbitAndElevation(double orbit, double elevation)
        {
            this.orbitRad = orbit;
            this.relativeOrbitRad = 0;
            this.elevationRad = elevation;
            this.relativeElevationRad = 0;
            this.Refresh();
        }

        /// <summary>
        /// Sets Scale to 3.6 times the largest absolute per-axis distance of any point from the
        /// bounding-box center. Example: points spanning x 0..10, with smaller ranges on y and z,
        /// give a center x of 5, a largest offset of 5 and a Scale of 18. If the list is empty or
        /// all points coincide, newScale is not positive and Scale is left unchanged.
        /// </summary>
        private void ResizeScale()
        {
            double newScale = Double.MinValue;

            double[] xyz = new double[3];
            projectionPoint3D = PointGeometry.BoundingBoxCenter(points3Ds);

            foreach (BravodexPoint BravodexPoint in points3Ds)
            {
                for (int i = 0; i < 3; i++)
                {
                    xyz[i] = BravodexPoint.XYZ[i] - projectionPoint3D[i];
                    newScale = Math.Max(newScale, Math.Abs(xyz[i]));
                }
            }

            if (newScale > 0)
                this.Scale = (float)(newScale * 3.6);
        }

        public void UpdatePoints3D(BravodexResult result)
        {
            // aPoints3D is the same list object as points3Ds.
            List<BravodexPoint> aPoints3D = this.points3Ds;
            lock (pointsLock)
            {
                points3Ds.Clear();

                foreach (BravodexPoint BravodexPoint in result.Points)
                    aPoints3D.Add(BravodexPoint);

                foreach (BravodexPoint BravodexPoint in result.IgnorePoints)
                    aPoints3D.Add(BravodexPoint);

                // The test uses the result's own mode setting, not this instance's ProjectionMode.
                if (result.ProjectionModeSetting == ProjectionModeEnum.Free3D)
                {
                    foreach (BravodexPoint BravodexPoint in result.Points2D)
                        this.points3Ds.Add(BravodexPoint);

                    foreach (BravodexPoint BravodexPoint in result.IgnorePoints2D)
                        this.points3Ds.Add(BravodexPoint);
                }
            }

            // Non-empty input is rescaled and projected asynchronously. Empty input clears
            // Points2D and raises the event at once on the calling thread.
            if (points3Ds.Count > 0)
            {
                this.ResizeScale();
                this.Refresh();
                return;
            }

            Points2D.Clear();

            updatedPoints2D?.Invoke(this, Points2D);
        }

        public void ClearData()
        {
            List<BravodexPoint> clear = points3Ds;
            lock (pointsLock)
            {
                clear.Clear();
            }
            Points2D.Clear();
            projectionPoint3D = new double[3];
            updatedPoints2D?.Invoke(this, Points2D);
        }

        /// <summary>
        /// Task.Start runs UpdateProjection on the current task scheduler, so callers return before
        /// the list is recomputed and subscribers may be called on another thread. Overlapping
        /// refreshes can finish in any order, and the last one to finish sets Points2D.
        /// </summary>
        internal void Refresh()
        {
            Task task = new Task(() => UpdateProjection());
            task.Start();
        }

        /// <summary>
        /// With rotation at 1 the 2 × 2 matrix is the identity, so X and Y are kept and Z becomes
        /// z; for example, (3, 4, 7) with z 0 becomes (3, 4, 0).
        /// </summary>
        internal static List<BravodexPoint> RotatePlanar(List<BravodexPoint> points3D, double z)
        {
            List<BravodexPoint> points2D = new List<BravodexPoint>();
            int rotation = 1;

            double[] tranTemp, p;

            foreach (BravodexPoint BravodexPoint in points3D)
            {
                tranTemp = new double[] { BravodexPoint.XYZ[0], BravodexPoint.XYZ[1] };
                p = new double[] { rotation * tranTemp[0] + -0 * tranTemp[1], 0 * tranTemp[0] + rotation * tranTemp[1], z };

                points2D.Add(new BravodexPoint(p, BravodexPoint));
            }
            return points2D;
        }

        internal static List<BravodexPoint> ClonePoints(List<BravodexPoint> points3D)
        {
            List<BravodexPoint> points3DTemp = new List<BravodexPoint>();
            foreach (BravodexPoint BravodexPoint in points3D)
            {
                // Fresh coordinate arrays keep edits to the clones away from the sources. The Quat
                // array is shared, because the copying constructor assigns it directly.
                points3DTemp.Add(new BravodexPoint(new double[] { BravodexPoint.XYZ[0], BravodexPoint.XYZ[1], BravodexPoint.XYZ[2] }, BravodexPoint));
            }
            return points3DTemp;
        }

        /// <summary>
        /// Fits the plane on centered coordinates and leaves out IgnorePoint entries, so ignored
        /// points are still transformed but do not steer the plane. The result may be null, and
        /// both callers check for that.
        /// </summary>
        private static double[] FitNormal(List<BravodexPoint> points3D)
        {
            List<BravodexPoint> centeredPoints = PointGeometry.CenterPointsXYZ(points3D);
            List<double[]> planePoints = new List<double[]>();

            foreach (BravodexPoint point in centeredPoints)
            {
                if (point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.IgnorePoint)
                    planePoints.Add(point.XYZ);
            }

            return PointGeometry.FitPlaneNormal(planePoints, -1);
        }

        /// <summary>
        /// Fewer than three points come back as unchanged clones. Otherwise each point is rotated
        /// by the RotationMath.Halfway rotation built from the fitted normal and +Z, then flattened
        /// to Z = z. If there is no normal, the method returns an empty list.
        /// </summary>
        internal static List<BravodexPoint> AlignToPlanePoints(List<BravodexPoint> points3D, double z = 0)
        {
            int pointCount = points3D.Count();
            int minPointCount = 3;

            if (pointCount < minPointCount)
                return ClonePoints(points3D);

            List<BravodexPoint> points3DTemp0 = new List<BravodexPoint>();
            List<BravodexPoint> points3DTemp1 = new List<BravodexPoint>();

            int rotate = 1;

            double[] normalVec = FitNormal(points3D);

            if (normalVec != null)
            {
                double[] unitVect = RotationMath.Halfway(normalVec, new double[] { 0, 0, 1 });

                foreach (BravodexPoint BravodexPoint in points3D)
                {
                    double[] points2d = RotationMath.RotateVector(BravodexPoint.XYZ, unitVect, false);
                    points3DTemp0.Add(new BravodexPoint(points2d, BravodexPoint));
                }
            }

            foreach (BravodexPoint point3D in points3DTemp0)
            {
                double[] points2d = new double[] { point3D.XYZ[0], point3D.XYZ[1] };
                double[] points3d = new double[] { rotate * points2d[0] + -0 * points2d[1], 0 * points2d[0] + rotate * points2d[1], z };
                points3DTemp1.Add(new BravodexPoint(points3d, point3D));
            }

            return points3DTemp1;
        }

        /// <summary>
        /// Uses the same rotation as AlignToPlanePoints but keeps the rotated Z. The same
        /// short-input and null-normal cases apply.
        /// </summary>
        internal static List<BravodexPoint> AlignToBestFit(List<BravodexPoint> points3D)
        {
            int pointCount = points3D.Count();
            int minPointCount = 3;

            if (pointCount < minPointCount)
                return ClonePoints(points3D);

            List<BravodexPoint> rotatedPoints = new List<BravodexPoint>();
            List<BravodexPoint> copiedPoints = new List<BravodexPoint>();

            double[] normalVec = FitNormal(points3D);

            if (normalVec != null)
            {
                double[] unitVect = RotationMath.Halfway(normalVec, new double[] { 0, 0, 1 });

                foreach (BravodexPoint BravodexPoint in points3D)
                {
                    double[] xyz = RotationMath.RotateVector(BravodexPoint.XYZ, unitVect, false);
                    rotatedPoints.Add(new BravodexPoint(xyz, BravodexPoint));
                }
            }

            foreach (BravodexPoint BravodexPoint in rotatedPoints)
            {
                double[] xyz = new double[] { BravodexPoint.XYZ[0], BravodexPoint.XYZ[1], BravodexPoint.XYZ[2] };
                copiedPoints.Add(new BravodexPoint(xyz, BravodexPoint));
            }

            return copiedPoints;
        }

        /// <summary>
        /// Takes the normal from the caller and has no minimum point count; a null normal returns
        /// an empty list.
        /// </summary>
        internal static List<BravodexPoint> ProjectToPlane(List<BravodexPoint> points3D, double[] normalVec)
        {
            List<BravodexPoint> rotateNormalPoints = new List<BravodexPoint>();
            List<BravodexPoint> rotateNormalPointsDimension = new List<BravodexPoint>();

            if (normalVec != null)
            {
                double[] unitVect = RotationMath.Halfway(normalVec, new double[] { 0, 0, 1 });

                foreach (BravodexPoint BravodexPoint in points3D)
                {
                    double[] xyz = RotationMath.RotateVector(BravodexPoint.XYZ, unitVect, false);
                    rotateNormalPoints.Add(new BravodexPoint(xyz, BravodexPoint));
                }
            }

            foreach (BravodexPoint BravodexPoint in rotateNormalPoints)
            {
                double[] xyz = new double[] { BravodexPoint.XYZ[0], BravodexPoint.XYZ[1], BravodexPoint.XYZ[2] };
                rotateNormalPointsDimension.Add(new BravodexPoint(xyz, BravodexPoint));
            }

            return rotateNormalPointsDimension;
        }

        /// <summary>
        /// Each point is offset from projectionPoint3D, turned about Z by the total orbit and then
        /// about Y by the total elevation. It is then divided so that screen X = y'/(Scale - x')
        /// and screen Y = z'/(Scale - x'), with the depth x' kept third. Example: zero angles, a
        /// Scale of 18 and an offset of (0, 9, 3) give (0.5, 0.1667, 0).
        /// </summary>
        private List<BravodexPoint> TransformTo3D()
        {
            double axy1 = Math.Cos(elevationRad + relativeElevationRad);
            double axy2 = Math.Sin(elevationRad + relativeElevationRad);
            double cx1 = Math.Cos(orbitRad + relativeOrbitRad);
            double cx2 = Math.Sin(orbitRad + relativeOrbitRad);

            List<BravodexPoint> newPoint3Ds = new List<BravodexPoint>();
            double[] output = new double[3];
            double[] rotx = new double[3];
            double[] roty = new double[3];

            foreach (BravodexPoint BravodexPoint in this.points3Ds)
            {
                for (int i = 0; i < 3; i++)
                    output[i] = BravodexPoint.XYZ[i] - projectionPoint3D[i];

                rotx[0] = output[0] * cx1 - output[1] * cx2;
                rotx[1] = output[0] * cx2 + output[1] * cx1;
                rotx[2] = output[2];

                roty[0] = rotx[0] * axy1 + rotx[2] * axy2;
                roty[1] = rotx[1];
                roty[2] = -rotx[0] * axy2 + rotx[2] * axy1;

                // Rotation preserves length, and a length is at most √3 times the largest per-axis
                // offset. Because Scale is 3.6 times that offset, the divisor stays positive for
                // the points ResizeScale measured.
                BravodexPoint point2D = new BravodexPoint(
                    new double[] { roty[1] / (this.Scale - roty[0]), roty[2] / (this.Scale - roty[0]), roty[0] },
                    BravodexPoint);

                newPoint3Ds.Add(point2D);
            }

            return newPoint3Ds;
        }

        /// ASYNC-/THREAD-ED FUNCTION ///

        private void UpdateProjection()
        {
            List<BravodexPoint> points = null;

            // The lock covers only the read of points3Ds. Unhandled modes leave points null, so
            // nothing is assigned or raised.
            lock (pointsLock)
            {
                switch (projectionMode)
                {
                    case ProjectionModeEnum.PlanView:
                        points = ClonePoints(points3Ds);
                        break;
                    case ProjectionModeEnum.BestFitPlane:
                        points = AlignToBestFit(points3Ds);
                        break;
                    case ProjectionModeEnum.Free3D:
                        points = TransformTo3D();
                        break;
                }
            }

            if (points == null)
                return;

            // Points2D gets a new list, so lists already passed to subscribers are not changed by
            // later projections. ClearData and an empty UpdatePoints3D do clear the current list
            // in place.
            Points2D = points;

            updatedPoints2D?.Invoke(this, Points2D);
        }
    }
}
