using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Runs one of six coefficient sets, chosen once at construction by the rate nearest to f. Each
    /// gain makes 16/gain match 1 minus that set's denominator sum, so a steady input passes at a
    /// gain of about 1.
    /// </summary>
    class SwitchableIirFilter : FilterBase
    {
        // Constants
        private const int NumZeros = 4;
        private const int NumPoles = 4;
        // Filter Coefficients
        private const double Gain100 = 7139.674717;
        private const double Gain200 = 95933.28499;
        private const double Gain250 = 225974.7797;
        private const double Gain400 = 1402726.871;
        private const double Gain500 = 3362734.455;
        private const double Gain800 = 21440279.74;
        private double gain;
        // IIR denominator (a) coefficients
        private double[] denominator;
        // Array of input values, latest are at the end
        private double[] inputs;
        // FIR numerator (b) coefficients
        private readonly int[] numerator = new int[] { 1, 4, 6, 4, 1 };
        // IIR denominator (a) coefficients per rate
        private const double Denominator100_0 = -0.4754955444;
        private const double Denominator100_1 = 2.2671885493;
        private const double Denominator100_2 = -4.0800349994;
        private const double Denominator100_3 = 3.2861009961;
        private const double Denominator200_0 = -0.689645242;
        private const double Denominator200_1 = 3.0193679249;
        private const double Denominator200_2 = -4.9654802217;
        private const double Denominator200_3 = 3.6355907563;
        private const double Denominator250_0 = -0.7428578687;
        private const double Denominator250_1 = 3.1954036268;
        private const double Denominator250_2 = -5.1599230905;
        private const double Denominator250_3 = 3.707306528;
        private const double Denominator400_0 = -0.8304616257;
        private const double Denominator400_1 = 3.4775244579;
        private const double Denominator400_2 = -5.4630615145;
        private const double Denominator400_3 = 3.815987276;
        private const double Denominator500_0 = -0.8618988499;
        private const double Denominator500_1 = 3.5766230918;
        private const double Denominator500_2 = -5.5672342595;
        private const double Denominator500_3 = 3.8525052595;
        private const double Denominator800_0 = -0.9112984382;
        private const double Denominator800_1 = 3.7302282941;
        private const double Denominator800_2 = -5.7264816796;
        private const double Denominator800_3 = 3.9075510774;
        private int selectedRate;
        // Array of output values, latest are at the end
        private double[] outputs;

        // Constructor
        public SwitchableIirFilter(double f)
        {
            /* Set the filter coefficients */
            /* our array of precomputed stuff */
            int[] aa = new int[] { 100, 200, 250, 400, 500, 800 };
            /* a SortedList with "difference" and "rate". The key is the "difference" */
            SortedList<double, int> list = new SortedList<double, int>();
            // The rates are tried in ascending order, so the key kept for a tied distance belongs
            // to the lower rate. For example, f = 150 is 50 from both 100 and 200 and selects 100.
            for (int i = 0; i < aa.Length; i++)
            {
                double distanceToTarget = System.Math.Abs(f - aa[i]);
                try
                {    /* exception if the difference is allready in the list, we can ignore it */
                    // A duplicate key makes Add throw, and the catch drops it. The first Add
                    // always succeeds, so the list is never empty when First is read. If every
                    // distance compares equal, as for an infinite or NaN f, only 100 is kept.
                    list.Add(distanceToTarget, aa[i]);
                }
                catch (System.Exception)
                {    /* do nothing */
                }
            }
            /* get the first item of the list, the item with the smallest difference */
            selectedRate = list.First().Value;
            /* Clears the series back to its initial state */
            Reset();
        }

        // Clears the series back to its initial state
        public override void Reset()
        {
            // selectedRate must already be set before this runs. At construction it is assigned
            // just before Reset, and it is always one of the six listed rates.
            int fi = selectedRate;
            if (200 == fi)
            {
                SetCoefficients(200);
                inputs = new double[NumZeros + 1];
                outputs = new double[NumPoles + 1];
            }
            else if (250 == fi)
            {
                SetCoefficients(250);
                inputs = new double[NumZeros + 1];
                outputs = new double[NumPoles + 1];
            }
            else if (400 == fi)
            {
                SetCoefficients(400);
                inputs = new double[NumZeros + 1];
                outputs = new double[NumPoles + 1];
            }
            else if (500 == fi)
            {
                SetCoefficients(500);
                inputs = new double[NumZeros + 1];
                outputs = new double[NumPoles + 1];
            }
            else if (800 == fi)
            {
                SetCoefficients(800);
                inputs = new double[NumZeros + 1];
                outputs = new double[NumPoles + 1];
            }
            else
            {
                // Reached for 100, and also for 0 if Reset ever ran before selectedRate was
                // assigned.
                SetCoefficients(100);
                inputs = new double[NumZeros + 1];
                outputs = new double[NumPoles + 1];
            }

            // Reset also reloads gain and denominator, so Apply never sees a null denominator
            // after construction.
            IsEnabled = false;
        }

        /// <summary>
        /// Any f other than 100, 200, 250, 400 or 500 falls into the last branch and loads the 800
        /// set.
        /// </summary>
        private void SetCoefficients(int f)
        {
            this.denominator = new double[4];
            if (100 == f)
            {
                this.gain = 7139.674717;
                this.denominator[0] = Denominator100_0;  /* the compiler optimizes the code similar as you would write "this.denominator[0] = -0.4754955444;" here */
                this.denominator[1] = Denominator100_1;
                this.denominator[2] = Denominator100_2;
                this.denominator[3] = Denominator100_3;
                // Order is the rate times 12/100 in every branch, for example 250 gives 30 and 800
                // gives 96.
                Order = 12;
            }
            else if (200 == f)
            {
                this.gain = 95933.28499;
                this.denominator[0] = Denominator200_0;
                this.denominator[1] = Denominator200_1;
                this.denominator[2] = Denominator200_2;
                this.denominator[3] = Denominator200_3;
                Order = 24;
            }
            else if (250 == f)
            {
                this.gain = 225974.7797;
                this.denominator[0] = Denominator250_0;
                this.denominator[1] = Denominator250_1;
                this.denominator[2] = Denominator250_2;
                this.denominator[3] = Denominator250_3;
                Order = 30;
            }
            else if (400 == f)
            {
                this.gain = 1402726.871;
                this.denominator[0] = Denominator400_0;
                this.denominator[1] = Denominator400_1;
                this.denominator[2] = Denominator400_2;
                this.denominator[3] = Denominator400_3;
                Order = 48;
            }
            else if (500 == f)
            {
                this.gain = 3362734.455;
                this.denominator[0] = Denominator500_0;
                this.denominator[1] = Denominator500_1;
                this.denominator[2] = Denominator500_2;
                this.denominator[3] = Denominator500_3;
                Order = 60;
            }
            else
            {
                // The feedback here sums to 0.9999992537, leaving 7.463e-7. 16/21440279.74 ≈
                // 7.4626e-7 matches it, which is why this gain is so large.
                this.gain = 21440279.74;
                this.denominator[0] = Denominator800_0;
                this.denominator[1] = Denominator800_1;
                this.denominator[2] = Denominator800_2;
                this.denominator[3] = Denominator800_3;
                Order = 96;
            }
        }

        // Adds a new value to the series and shift all items back
        // and the returns the new (filtered) value
        public override double Apply(double value)
        {
            // Shift back all the input arrays
            for (int a1 = 0; a1 < NumZeros; a1++)
            {
                inputs[a1] = inputs[(a1 + 1)];
            }

            // Insert new value
            inputs[NumZeros] = value / gain;

            // Shift back all the output arrays
            for (int a2 = 0; a2 < NumPoles; a2++) {
                // The previous latest output is left in slot NumPoles too, and it is cleared
                // before summing.
                outputs[a2] = outputs[(a2 + 1)];
            }

            // Initialise the sum to 0
            outputs[NumPoles] = 0.0;

            // Calculate the sum of input filter sums
            for (int a3 = 0; a3 <= NumZeros; a3++)
            {
                outputs[NumPoles] = outputs[NumPoles] + (numerator[a3] * inputs[a3]);
            }

            // Add the feedback of the previous outputs
            for (int a4 = 0; a4 < NumPoles; a4++)
            {
                outputs[NumPoles] = outputs[NumPoles] + (denominator[a4] * outputs[a4]);
            }

            // Return the filtered series
            return outputs[NumPoles];
        }
    }
}
