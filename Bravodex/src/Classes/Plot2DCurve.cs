/*
 * Builds a smooth SkiaSharp path through a list of points out of cubic Bezier segments.
 * CreateSpline solves the X and Y values separately with GetCubicBezierCoefficients and then adds
 * one CubicTo per gap between points. The solver makes slope and curvature continuous at inner
 * points and sets curvature to zero at both ends.
 */
using System;
using SkiaSharp;

namespace Bravodex.Classes {

    public class Plot2DCurve {
        public static SKPath CreateSpline(params SKPoint[] Points) {
            return CreateSpline(null, Points);
        }

        public static SKPath CreateSpline(SKPath AppendTo, params SKPoint[] Points) {
            int Count = Points.Length;
            if (Count == 0)
                throw new ArgumentException("No points provided.", nameof(Points));

            // With no path given, a new one starts at the first point; an existing path is joined
            // to it by a straight line.
            if (AppendTo == null) {
                AppendTo = new SKPath();
                AppendTo.MoveTo(Points[0]);
            } else {
                AppendTo.LineTo(Points[0]);
            }

            if (Count == 1)
                return AppendTo;

            // Two points are joined straight, because the solver needs at least three values.
            if (Count == 2) {
                AppendTo.LineTo(Points[1]);
                return AppendTo;
            }

            double[] Values = new double[Count];
            int i;

            for (i = 0; i < Count; i++)
                Values[i] = Points[i].X;
            
            GetCubicBezierCoefficients(Values, out double[] X0, out double[] X1);

            for (i = 0; i < Count; i++)
                Values[i] = Points[i].Y;

            GetCubicBezierCoefficients(Values, out double[] Y0, out double[] Y1);

            for (i = 0; i < Count - 1; i++) {
                AppendTo.CubicTo((float)X0[i], (float)Y0[i],
                    (float)X1[i], (float)Y1[i], Points[i + 1].X, Points[i + 1].Y);
            }

            return AppendTo;
        }

        /// <summary>
        /// Fills A[i] and B[i], the two control values of segment i, by solving 2n banded equations
        /// held as rows of C (after-diagonal coefficients, right-hand side); V = [0, 1, 0] gives A
        /// = [0.5, 1] and B = [1, 0.5].
        /// </summary>
        public static void GetCubicBezierCoefficients(double[] V, out double[] A, out double[] B) {
            int n = V.Length - 1;
            int m = n << 1;
            int i = 0;
            int j = 0;

            double[,] C = new double[m, 3];
            A = new double[n];
            B = new double[n];

            double d, e, f, g, h, a, b, t, u, v;

            // Start row: 2*A[0] - B[0] = V[0].
            d = 2;
            e = -1;
            f = V[j++];

            // Slope row B[k] + A[k+1] = 2*V[k+1]; b, t, u and v start the curvature row A[k] -
            // 2*B[k] + 2*A[k+1] - B[k+1] = 0.
            g = 1;
            h = 1;
            a = 2 * V[j++];
            b = -2;
            t = 2;
            u = -1;
            v = 0;

            while (true) {
                double k = 1 / d;
                e *= k;
                f *= k;
                // Removing A[k] and then B[k] leaves t*A[k+1] + u*B[k+1] = v, which becomes the
                // next pivot.
                b -= e;
                v -= f;

                if (b != 0) {
                    t -= b * h;
                    v -= b * a;
                }

                C[i, 0] = e;
                C[i, 1] = 0;
                C[i++, 2] = f;

                C[i, 0] = g;
                C[i, 1] = h;
                C[i++, 2] = a;

                if (i >= m - 2)
                    break;

                d = t;
                e = u;
                f = v;

                g = 1;
                h = 1;
                a = 2 * V[j++];
                b = -2;
                t = 2;
                u = -1;
                v = 0;
            }

            d = t;
            e = u;
            f = v;

            // End row -A[n-1] + 2*B[n-1] = V[n]; adding the last pivot row solves B[n-1] into a.
            g = 2;
            h = 0;
            a = V[j++];

            double k1 = 1 / d;
            e *= k1;
            f *= k1;

            g += e;
            a += f;

            a /= g;
            g = 1;

            C[i, 0] = e;
            C[i, 1] = 0;
            C[i++, 2] = f;

            C[i, 0] = g;
            C[i, 1] = h;
            C[i++, 2] = a;

            // j is n + 1 here, so the first write goes to B[n-1].
            j--;

            while (i > 0) {
                --i;
                if (i < m - 1) {
                    k1 = C[i, 1];
                    if (k1 != 0) {
                        C[i, 1] = 0;
                        C[i, 2] -= k1 * C[i + 1, 2];
                    }
                }

                B[--j] = C[i, 2];

                --i;
                k1 = C[i, 0];
                if (k1 != 0) {
                    C[i, 0] = 0;
                    C[i, 2] -= k1 * C[i + 1, 2];
                }

                A[j] = C[i, 2];
            }
        }
    }
}
