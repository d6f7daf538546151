/*
 * Fits parameters by damped least squares: Solve evaluates the user residual function at the start
 * point, builds a forward-difference Jacobian for the free parameters each iteration, forms the
 * normal equations and solves them with a Levenberg–Marquardt damping factor until a tolerance or
 * a limit stops it. SolveLinear does Gaussian elimination for each trial step, Clamp keeps trial
 * points inside enabled bounds, and Invert turns the last normal matrix into the covariance
 * written to the result. The caller's parameter array is overwritten only when Solve reaches its
 * end; every error return leaves it as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MPFitLib
{
    /// <summary>
    /// User function: fills fvec[0..m-1] with the residuals for the parameters a; dvec (derivatives) is not used.
    /// </summary>
    internal delegate int mp_func(double[] a, double[] fvec, IList<double>[] dvec, object prv);

    /// <summary>
    /// Levenberg–Marquardt least-squares fitter (MPFit calling shape) with a forward-difference Jacobian.
    /// </summary>
    internal static class Fitter
    {
        /// <summary>
        /// Double-precision machine epsilon; its square root, about 1.49e-8, is the default
        /// relative Jacobian step.
        /// </summary>
        private const double MachineEpsilon = 2.2204460e-16;

        /// <summary>
        /// Minimises the sum of squares of the m residuals of funct over the npar parameters in xall (updated in place).
        /// config (optional): Norm = ftol, PrevNorm = xtol, Step = gtol, Ratio = epsfcn, Iterations = maxiter, EvalCount = maxfev.
        /// pars (optional): FixedFlag, Limits[0]/[1] with LowerBound/UpperBound, StepSize.
        /// result: Params receives the residuals, Residuals the parameter errors, Covariance the covariance (when allocated).
        /// Returns a positive status on success (1 ftol, 2 xtol, 4 gtol, 5 max iterations), negative on error.
        /// </summary>
        public static int Solve(mp_func funct, int m, int npar, double[] xall, ParamInfo[] pars, FitResult config, object prv, ref FitState result, TextWriter logger)
        {
            // Input checks return -1 before the function is ever called.
            if (funct == null || xall == null || npar <= 0 || m <= 0 || xall.Length < npar)
            {
                return -1;
            }
            // Zero or negative config values fall back to defaults, and a maxEval of 0 means no
            // evaluation limit.
            double ftol = config != null && config.Norm > 0 ? config.Norm : 1e-10;
            double xtol = config != null && config.PrevNorm > 0 ? config.PrevNorm : 1e-10;
            double gtol = config != null && config.Step > 0 ? config.Step : 1e-10;
            double epsfcn = config != null && config.Ratio > 0 ? config.Ratio : MachineEpsilon;
            int maxIter = config != null && config.Iterations > 0 ? config.Iterations : 200;
            int maxEval = config != null && config.EvalCount > 0 ? config.EvalCount : 0;
            double stepScale = Math.Sqrt(Math.Max(epsfcn, MachineEpsilon));

            List<int> free = new List<int>();
            for (int i = 0; i < npar; i++)
            {
                // A parameter is free unless its ParamInfo exists and sets FixedFlag non-zero;
                // indexes past the end of pars are free.
                if (pars == null || i >= pars.Length || pars[i] == null || pars[i].FixedFlag == 0)
                {
                    free.Add(i);
                }
            }
            int nfree = free.Count;
            // Needs at least as many residuals as free parameters: m = 2 with 3 free parameters
            // gives -2.
            if (nfree == 0 || m < nfree)
            {
                return -2;
            }

            double[] x = new double[npar];
            Array.Copy(xall, x, npar);
            // The start point is clamped before the first evaluation, and this clamped copy, fixed
            // parameters included, is what gets written back at the end.
            Clamp(x, pars);
            double[] fvec = new double[m];
            double[] trial = new double[npar];
            double[] ftrial = new double[m];
            double[,] jac = new double[m, nfree];
            double[,] alpha = new double[nfree, nfree];
            double[] beta = new double[nfree];
            int nfev = 0;

            nfev++;
            // A negative return from the user function aborts with -3, leaving xall untouched.
            if (funct(x, fvec, null, prv) < 0)
            {
                return -3;
            }
            double chi2 = SumSquares(fvec);
            double origChi2 = chi2;
            // Damping starts small, close to a Gauss-Newton step.
            double lambda = 1e-3;
            int status = 5;
            int iter = 0;

            while (iter < maxIter)
            {
                iter++;
                for (int j = 0; j < nfree; j++)
                {
                    int p = free[j];
                    // Step h is the parameter's StepSize, or sqrt(epsfcn) times |x|: x = 2 with
                    // defaults gives about 2.98e-8, and x = 0 falls back to about 1.49e-8.
                    double h = pars != null && p < pars.Length && pars[p] != null && pars[p].StepSize > 0 ? pars[p].StepSize : stepScale * Math.Abs(x[p]);
                    if (h == 0)
                    {
                        h = stepScale;
                    }
                    Array.Copy(x, trial, npar);
                    trial[p] += h;
                    nfev++;
                    if (funct(trial, ftrial, null, prv) < 0)
                    {
                        return -3;
                    }
                    for (int i = 0; i < m; i++)
                    {
                        // Column j holds the change of every residual per unit change of free
                        // parameter j.
                        jac[i, j] = (ftrial[i] - fvec[i]) / h;
                    }
                }

                double gmax = 0;
                for (int a = 0; a < nfree; a++)
                {
                    beta[a] = 0;
                    for (int i = 0; i < m; i++)
                    {
                        // beta is minus J-transpose times the residuals and alpha is J-transpose
                        // J, so solving alpha·delta = beta gives the Gauss-Newton step.
                        beta[a] -= jac[i, a] * fvec[i];
                    }
                    for (int b = 0; b < nfree; b++)
                    {
                        double sum = 0;
                        for (int i = 0; i < m; i++)
                        {
                            sum += jac[i, a] * jac[i, b];
                        }
                        alpha[a, b] = sum;
                    }
                    // Scaled gradient: each component is divided by the square root of
                    // alpha[a,a]·chi2, with double.Epsilon keeping that product above zero.
                    gmax = Math.Max(gmax, Math.Abs(beta[a]) / Math.Sqrt(Math.Max(alpha[a, a] * chi2, double.Epsilon)));
                }
                // An exact fit or a scaled gradient at or below gtol stops with status 4 before a
                // step is tried in this iteration.
                if (chi2 == 0 || gmax <= gtol)
                {
                    status = 4;
                    break;
                }

                bool accepted = false;
                bool converged = false;
                // Retries the step with growing damping until chi2 does not rise or lambda reaches
                // 1e16.
                while (!accepted && lambda < 1e16)
                {
                    double[,] damped = (double[,])alpha.Clone();
                    for (int a = 0; a < nfree; a++)
                    {
                        // Damps each diagonal entry in proportion to itself, adding plain lambda
                        // where the entry is zero, so a parameter with no effect still gets a
                        // solvable row.
                        damped[a, a] += lambda * (alpha[a, a] > 0 ? alpha[a, a] : 1);
                    }
                    double[] delta = SolveLinear(damped, beta);
                    // A singular damped matrix counts as a rejection.
                    if (delta == null)
                    {
                        lambda *= 10;
                        continue;
                    }
                    Array.Copy(x, trial, npar);
                    for (int j = 0; j < nfree; j++)
                    {
                        trial[free[j]] += delta[j];
                    }
                    // Trial points are clamped before evaluation, so the step actually taken may
                    // be shorter than delta.
                    Clamp(trial, pars);
                    nfev++;
                    if (funct(trial, ftrial, null, prv) < 0)
                    {
                        return -3;
                    }
                    double newChi2 = SumSquares(ftrial);
                    // Equal chi2 is accepted too; its zero reduction then meets ftol and ends the
                    // fit with status 1.
                    if (newChi2 <= chi2)
                    {
                        double stepNorm = 0;
                        double xNorm = 0;
                        for (int j = 0; j < nfree; j++)
                        {
                            stepNorm += Math.Pow(trial[free[j]] - x[free[j]], 2);
                            xNorm += Math.Pow(x[free[j]], 2);
                        }
                        // Relative reduction: chi2 going from 4.0 to 3.0 gives 0.25, above the
                        // default ftol of 1e-10, so iteration goes on.
                        double reduction = chi2 > 0 ? (chi2 - newChi2) / chi2 : 0;
                        Array.Copy(trial, x, npar);
                        Array.Copy(ftrial, fvec, m);
                        chi2 = newChi2;
                        // Success eases damping tenfold, floored at 1e-12; rejection raises it
                        // tenfold.
                        lambda = Math.Max(lambda / 10, 1e-12);
                        accepted = true;
                        if (reduction <= ftol)
                        {
                            status = 1;
                            converged = true;
                        }
                        else if (Math.Sqrt(stepNorm) <= xtol * (Math.Sqrt(xNorm) + xtol))
                        {
                            // The step length is compared with xtol times the parameter length,
                            // plus xtol so the test still works near zero.
                            status = 2;
                            converged = true;
                        }
                    }
                    else
                    {
                        lambda *= 10;
                    }
                    // Reaching the evaluation limit ends the fit; if that trial was rejected the
                    // check below sets status 2, otherwise status keeps its last value.
                    if (maxEval > 0 && nfev >= maxEval)
                    {
                        converged = true;
                        break;
                    }
                }
                if (logger != null)
                {
                    logger.WriteLine("MPFit iteration {0}: chi2 = {1}, lambda = {2}", iter, chi2, lambda);
                }
                // Also reached when lambda passes its cap with no accepted step; both cases give
                // status 2.
                if (converged || !accepted)
                {
                    if (!accepted)
                    {
                        status = 2;
                    }
                    break;
                }
            }

            Array.Copy(x, xall, npar);

            if (result != null)
            {
                // Covariance is the inverse of the undamped alpha from the final iteration's
                // Jacobian; when it is singular the result is null and the cleared errors and
                // covariance stay zero.
                double[,] covariance = Invert(alpha);
                result.Fnorm = chi2;
                result.FnormPrev = origChi2;
                result.Iteration = iter;
                result.NumEvals = nfev;
                result.ParamCount = npar;
                result.FreeParamCount = nfree;
                // E.g. 10 residuals and 3 free parameters give 7.
                result.DegreesOfFreedom = m - nfree;
                result.FuncCount = m;
                if (result.Params != null)
                {
                    Array.Copy(fvec, result.Params, Math.Min(m, result.Params.Length));
                }
                if (result.Residuals != null)
                {
                    Array.Clear(result.Residuals, 0, result.Residuals.Length);
                }
                if (result.Covariance != null)
                {
                    Array.Clear(result.Covariance, 0, result.Covariance.Length);
                }
                for (int a = 0; covariance != null && a < nfree; a++)
                {
                    if (result.Residuals != null && free[a] < result.Residuals.Length)
                    {
                        result.Residuals[free[a]] = Math.Sqrt(Math.Max(covariance[a, a], 0));
                    }
                    for (int b = 0; result.Covariance != null && b < nfree; b++)
                    {
                        // Covariance is a row-major npar by npar array: with npar 3 and free
                        // parameters 0 and 2, the pair (2,0) lands at index 6, and fixed rows and
                        // columns stay zero.
                        if (free[a] * npar + free[b] < result.Covariance.Length)
                        {
                            result.Covariance[free[a] * npar + free[b]] = covariance[a, b];
                        }
                    }
                }
            }
            return status;
        }

        private static double SumSquares(double[] values)
        {
            double sum = 0;
            foreach (double v in values)
            {
                sum += v * v;
            }
            return sum;
        }

        private static void Clamp(double[] x, ParamInfo[] pars)
        {
            if (pars == null)
            {
                return;
            }
            for (int i = 0; i < x.Length && i < pars.Length; i++)
            {
                ParamInfo p = pars[i];
                if (p == null || p.Limits == null)
                {
                    continue;
                }
                // A bound applies only when its Limits flag is non-zero; the bound value itself
                // comes from LowerBound or UpperBound.
                if (p.Limits.Length > 0 && p.Limits[0] != 0 && x[i] < p.LowerBound)
                {
                    x[i] = p.LowerBound;
                }
                if (p.Limits.Length > 1 && p.Limits[1] != 0 && x[i] > p.UpperBound)
                {
                    x[i] = p.UpperBound;
                }
            }
        }

        // Gaussian elimination with partial pivoting; null when singular
        private static double[] SolveLinear(double[,] a, double[] b)
        {
            // Works on copies, so Invert can pass the same matrix for every column.
            int n = b.Length;
            double[,] m = (double[,])a.Clone();
            double[] r = (double[])b.Clone();
            for (int c = 0; c < n; c++)
            {
                int pivot = c;
                for (int i = c + 1; i < n; i++)
                {
                    if (Math.Abs(m[i, c]) > Math.Abs(m[pivot, c]))
                    {
                        pivot = i;
                    }
                }
                // A pivot below 1e-300 in magnitude counts as singular.
                if (Math.Abs(m[pivot, c]) < 1e-300)
                {
                    return null;
                }
                // Swaps whole rows in both the matrix and the right-hand side, keeping the system
                // equivalent.
                for (int k = 0; k < n; k++)
                {
                    double t = m[c, k];
                    m[c, k] = m[pivot, k];
                    m[pivot, k] = t;
                }
                double tr = r[c];
                r[c] = r[pivot];
                r[pivot] = tr;
                for (int i = c + 1; i < n; i++)
                {
                    double f = m[i, c] / m[c, c];
                    for (int k = c; k < n; k++)
                    {
                        m[i, k] -= f * m[c, k];
                    }
                    r[i] -= f * r[c];
                }
            }
            double[] x = new double[n];
            // Back substitution over the upper-triangular result.
            for (int i = n - 1; i >= 0; i--)
            {
                double sum = r[i];
                for (int k = i + 1; k < n; k++)
                {
                    sum -= m[i, k] * x[k];
                }
                x[i] = sum / m[i, i];
            }
            return x;
        }

        private static double[,] Invert(double[,] a)
        {
            int n = a.GetLength(0);
            double[,] inverse = new double[n, n];
            for (int c = 0; c < n; c++)
            {
                double[] unit = new double[n];
                unit[c] = 1;
                // Column c of the inverse solves a·x = unit vector c; any singular solve voids the
                // whole inverse.
                double[] column = SolveLinear(a, unit);
                if (column == null)
                {
                    return null;
                }
                for (int r = 0; r < n; r++)
                {
                    inverse[r, c] = column[r];
                }
            }
            return inverse;
        }
    }
}
