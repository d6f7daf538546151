/*
 * Plain data holders for a least-squares fit: FitResult keeps a run's summary figures, ParamInfo
 * one parameter's bounds, flags and step settings, and FitState the working values during a fit.
 * No logic acts on them here apart from FitState's constructor, so every field keeps its default
 * until other code writes it.
 */
using System;

namespace MPFitLib
{
    internal class FitResult
    {
        public double Norm;
        public double PrevNorm;
        public double Step;
        public double Ratio;
        public double Lambda;
        public double Gradient;
        public int Iterations;
        public int EvalCount;
        public int PeggedCount;
        public int FreeCount;
        public int Status;
    }

    internal class ParamInfo
    {
        public int Index;
        public string ParamName;
        public double LowerBound;
        public double UpperBound;
        public int FixedFlag;
        public int TiedFlag;
        public double Scale;
        public double StepSize;
        /// <summary>
        /// Limits and Deltas are allocated per instance with two slots each, so callers can index 0
        /// and 1 without allocating first.
        /// </summary>
        public int[] Limits = new int[2];
        public double[] Deltas = new double[2];
    }

    internal class FitState
    {
        public double Fnorm;
        public double FnormPrev;
        public int Iteration;
        public int NumEvals;
        public int ParamCount;
        public int FreeParamCount;
        public int PeggedParamCount;
        public int DegreesOfFreedom;
        public int FuncCount;
        public double[] Params;
        public double[] Residuals;
        public double[] Covariance;
        public string ErrorMessage;

        /// <summary>
        /// Only Residuals is sized here, from the residual count; Params and Covariance stay null
        /// until assigned.
        /// </summary>
        public FitState(int residualCount)
        {
            Residuals = new double[residualCount];
        }
    }
}
