using System;
using System.Collections.Generic;

namespace BravaFen
{
    /// <summary>
    /// Geometry on measured points: centres, best-fit plane, line intersections in XY, outline area.
    /// </summary>
    internal static class PointGeometry
    {
        private const double ParallelTolerance = 1e-12;

        /// <summary>
        /// Centre of the axis-aligned bounding box of the points (0,0,0 when empty)
        /// </summary>
        public static double[] BoundingBoxCenter(List<BravodexPoint> points)
        {
            List<double[]> vectors = new List<double[]>();
            foreach (BravodexPoint point in points)
            {
                vectors.Add(point.XYZ);
            }
            return BoundingBoxCenterOfVectors(vectors);
        }

        /// <summary>
        /// Centre of the axis-aligned bounding box of the vectors (0,0,0 when empty)
        /// </summary>
        public static double[] BoundingBoxCenterOfVectors(List<double[]> vectors)
        {
            double[] center = new double[3];
            if (vectors.Count == 0)
            {
                return center;
            }
            for (int i = 0; i < 3; i++)
            {
                double min = double.MaxValue;
                double max = double.MinValue;
                foreach (double[] v in vectors)
                {
                    min = Math.Min(min, v[i]);
                    max = Math.Max(max, v[i]);
                }
                // For x from −2 to 6 the centre is 2.
                center[i] = (min + max) / 2;
            }
            return center;
        }

        /// <summary>
        /// Copies of the points shifted so that their centroid is at the origin
        /// </summary>
        public static List<BravodexPoint> CenterPointsXYZ(List<BravodexPoint> points)
        {
            double[] centroid = new double[3];
            foreach (BravodexPoint point in points)
            {
                for (int i = 0; i < 3; i++)
                {
                    // An empty list never divides and yields an empty result.
                    centroid[i] += point.XYZ[i] / points.Count;
                }
            }
            List<BravodexPoint> centered = new List<BravodexPoint>();
            foreach (BravodexPoint point in points)
            {
                centered.Add(new BravodexPoint(RotationMath.SubtractVectors(point.XYZ, centroid), point));
            }
            return centered;
        }

        /// <summary>
        /// Unit normal (z >= 0) of the least-squares plane through the points, or null for fewer than 3 distinct points.
        /// The normal is the eigenvector of the smallest eigenvalue of the scatter matrix (Jacobi rotations, at most maxSweeps).
        /// </summary>
        public static double[] FitPlaneNormal(List<double[]> points, int maxSweeps = -1)
        {
            if (points == null || points.Count < 3)
            {
                return null;
            }
            double[] mean = new double[3];
            foreach (double[] p in points)
            {
                for (int i = 0; i < 3; i++)
                {
                    mean[i] += p[i] / points.Count;
                }
            }
            double[,] a = new double[3, 3];
            foreach (double[] p in points)
            {
                for (int r = 0; r < 3; r++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        a[r, c] += (p[r] - mean[r]) * (p[c] - mean[c]);
                    }
                }
            }
            double[,] v = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            // maxSweeps ≤ 0 selects 50 sweeps.
            int sweeps = maxSweeps > 0 ? maxSweeps : 50;
            for (int sweep = 0; sweep < sweeps; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                // The loop stops once the off-diagonal sum is negligible against the trace. The
                // off == 0 test covers the all-zero matrix, where the relative test is 0 < 0.
                if (off < 1e-15 * (Math.Abs(a[0, 0]) + Math.Abs(a[1, 1]) + Math.Abs(a[2, 2])) || off == 0)
                {
                    break;
                }
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0)
                        {
                            continue;
                        }
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        // t is the smaller root of t² + 2·theta·t − 1 = 0, so |t| ≤ 1 and the
                        // rotation is at most 45°, which keeps it stable. Math.Sign(0) is 0, so
                        // theta == 0 is mapped to sign 1, giving t = 1, a 45° turn for equal
                        // diagonal entries.
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double cos = 1 / Math.Sqrt(t * t + 1);
                        double sin = t * cos;
                        // The rotation is applied to columns and then to rows (Jᵀ·A·J). The second
                        // pass must read the values written by the first.
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p];
                            double akq = a[k, q];
                            a[k, p] = cos * akp - sin * akq;
                            a[k, q] = sin * akp + cos * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k];
                            double aqk = a[q, k];
                            a[p, k] = cos * apk - sin * aqk;
                            a[q, k] = sin * apk + cos * aqk;
                        }
                        // v collects the same rotations, so its columns end as the eigenvectors
                        // matching the diagonal of a.
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p];
                            double vkq = v[k, q];
                            v[k, p] = cos * vkp - sin * vkq;
                            v[k, q] = sin * vkp + cos * vkq;
                        }
                    }
                }
            }

            int smallest = 0;
            int largest = 0;
            for (int i = 1; i < 3; i++)
            {
                if (a[i, i] < a[smallest, smallest])
                {
                    smallest = i;
                }
                if (a[i, i] > a[largest, largest])
                {
                    largest = i;
                }
            }
            double spread = a[largest, largest];
            // Coincident points leave no spread in any direction, so there is no plane.
            if (spread <= 1e-18)
            {
                return null;
            }
            // With smallest and largest distinct, the third index is 3 minus both, e.g. 3 − 0 − 2
            // = 1.
            int middle = 3 - smallest - largest;
            double[] normal;
            // A negligible middle eigenvalue means the points are collinear. The smallest
            // eigenvector is then any direction across the line, so it is not used.
            if (a[middle, middle] <= 1e-9 * spread)
            {
                // points on a line: the plane through the line that is closest to horizontal
                double[] line = new double[] { v[0, largest], v[1, largest], v[2, largest] };
                double[] up = new double[] { 0, 0, 1 };
                // Removing from up its component along the unit line direction leaves the normal
                // perpendicular to the line and nearest vertical. For line (1,0,0) this gives
                // (0,0,1). A vertical line gives a zero vector, hence the fallback.
                normal = RotationMath.SubtractVectors(up, RotationMath.ScaleVector(line, line[2]));
                if (RotationMath.Norm(normal) < 1e-9)
                {
                    normal = new double[] { 1, 0, 0 };
                }
            }
            else
            {
                normal = new double[] { v[0, smallest], v[1, smallest], v[2, smallest] };
            }
            normal = RotationMath.Normalize(normal);
            // An eigenvector's sign is arbitrary. Flipping to z ≥ 0 gives every caller the same
            // orientation.
            if (normal[2] < 0)
            {
                normal = RotationMath.ScaleVector(normal, -1);
            }
            return normal;
        }

        /// <summary>
        /// Intersection in the XY plane of the line through p1 along d1 and the line through p2 along d2
        /// (d may have 2 elements). Parallel lines give the midpoint of p1 and p2. Z is taken from p1.
        /// </summary>
        public static double[] IntersectLines(double[] p1, double[] d1, double[] p2, double[] d2)
        {
            double[] point = ComputeSnapPoint(p1, d1, p2, d2);
            if (point == null)
            {
                point = new double[] { (p1[0] + p2[0]) / 2, (p1[1] + p2[1]) / 2, p1.Length > 2 ? p1[2] : 0 };
            }
            return point;
        }

        /// <summary>
        /// Intersection in the XY plane of the line through p1 along d1 and the line through p2 along d2,
        /// or null when the lines are parallel. Z is taken from p1.
        /// </summary>
        public static double[] ComputeSnapPoint(double[] p1, double[] d1, double[] p2, double[] d2)
        {
            double cross = d1[0] * d2[1] - d1[1] * d2[0];
            double scale = Math.Sqrt(d1[0] * d1[0] + d1[1] * d1[1]) * Math.Sqrt(d2[0] * d2[0] + d2[1] * d2[1]);
            // The test compares the cross product with the product of lengths, which is the sine
            // of the angle, so it does not depend on direction length. A zero-length XY direction
            // also returns null.
            if (Math.Abs(cross) <= ParallelTolerance * scale || scale == 0)
            {
                return null;
            }
            // Solving p1 + t·d1 = p2 + s·d2 for t by Cramer's rule. With p1=(0,0), d1=(1,0),
            // p2=(2,3), d2=(0,1), t = 2 and the result is (2,0).
            double t = ((p2[0] - p1[0]) * d2[1] - (p2[1] - p1[1]) * d2[0]) / cross;
            return new double[] { p1[0] + t * d1[0], p1[1] + t * d1[1], p1.Length > 2 ? p1[2] : 0 };
        }

        /// <summary>
        /// Area in the XY plane of the outline closed from the last point back to the first,
        /// and the indices of the segments (segment i joins point i and i+1) that cross another segment.
        /// </summary>
        public static Tuple<double, List<int>> MeasureOutline(List<BravodexPoint> points)
        {
            List<int> crossing = new List<int>();
            int n = points.Count;
            if (n < 3)
            {
                return new Tuple<double, List<int>>(0, crossing);
            }
            double twiceArea = 0;
            for (int i = 0; i < n; i++)
            {
                double[] a = points[i].XYZ;
                double[] b = points[(i + 1) % n].XYZ;
                // Shoelace sum. For (0,0),(1,0),(1,1),(0,1) it is 2, giving area 1. The absolute
                // value makes the result independent of winding direction.
                twiceArea += a[0] * b[1] - b[0] * a[1];
            }
            // segments 0..n-1, the last one closes the outline
            for (int i = 0; i < n; i++)
            {
                // Starting at i + 2 skips the next segment, which shares an end point with segment
                // i.
                for (int j = i + 2; j < n; j++)
                {
                    // The first and the closing segment share point 0, so they are adjacent too.
                    if (i == 0 && j == n - 1)
                    {
                        continue;
                    }
                    if (SegmentsCross(points[i].XYZ, points[(i + 1) % n].XYZ, points[j].XYZ, points[(j + 1) % n].XYZ))
                    {
                        if (!crossing.Contains(i))
                        {
                            crossing.Add(i);
                        }
                        if (!crossing.Contains(j))
                        {
                            crossing.Add(j);
                        }
                    }
                }
            }
            crossing.Sort();
            return new Tuple<double, List<int>>(Math.Abs(twiceArea) / 2, crossing);
        }

        // proper crossing in XY (touching ends or collinear overlap do not count)
        private static bool SegmentsCross(double[] a, double[] b, double[] c, double[] d)
        {
            double o1 = Orientation(a, b, c);
            double o2 = Orientation(a, b, d);
            double o3 = Orientation(c, d, a);
            double o4 = Orientation(c, d, b);
            // Strict signs on both sides exclude touching ends and collinear overlap.
            return o1 * o2 < 0 && o3 * o4 < 0;
        }

        private static double Orientation(double[] a, double[] b, double[] c)
        {
            // Twice the signed area of triangle abc. It is positive when c lies left of a→b.
            return (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
        }
    }
}
