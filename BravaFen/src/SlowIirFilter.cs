namespace BravaFen
{
    /// <summary>
    /// Fourth-order recursive filter. For a steady input, 16/68.93641214 ≈ 0.232098 equals 1 minus
    /// the denominator sum (0.767902), so the settled output is about the input.
    /// </summary>
    class SlowIirFilter : FilterBase
    {
        // Constants
        private const int NumZeros = 4;
        private const int NumPoles = 4;
        // Filter Coefficients
        private const double Gain = 68.93641214;
        // Array of input values, latest are at the end
        private double[] inputs;
        // Array of output values, latest are at the end
        private double[] outputs;
        // FIR numerator (b) coefficients
        private readonly int[] numerator = new int[] { 1, 4, 6, 4, 1 };
        // IIR denominator (a) coefficients
        private readonly double[] denominator = new double[] { -0.0503462932, 0.3599070274, -1.0458620167, 1.5042033315 };

        // Constructor
        public SlowIirFilter()
        {
            Reset();
        }

        // Clears the series back to its initial state
        public override void Reset()
        {
            // Zeroed histories mean early outputs start from zero and take several samples to
            // reach the input level.
            inputs = new double[NumZeros + 1];
            outputs = new double[NumPoles + 1];
            Order = 4;

            IsEnabled = false;
        }

        // Adds a new value to the series and shift all items back
        // and the returns the new (filtered) value.
        public override double Apply(double value)
        {
            // Shift back all the input arrays
            for (int a1 = 0; a1 < NumZeros; a1++)
            {
                inputs[a1] = inputs[(a1 + 1)];
            }

            // Insert new value
            inputs[NumZeros] = (value) / Gain;

            // Shift back all the output arrays
            for (int a2 = 0; a2 < NumPoles; a2++)
            {
                outputs[a2] = outputs[(a2 + 1)];
            }

            // Initialise the sum to 0
            outputs[NumPoles] = 0.0;
            // Calculate the filter sum
            for (int a3 = 0; a3 <= NumZeros; a3++)
            {
                outputs[NumPoles] = outputs[NumPoles] + (numerator[a3] * inputs[a3]);
            }

            // Feedback covers only the four previous outputs. The slot being summed was zeroed
            // above, so it adds nothing here.
            for (int a4 = 0; a4 < NumPoles; a4++)
            {
                outputs[NumPoles] = outputs[NumPoles] + (denominator[a4] * outputs[a4]);
            }

            // Return the filtered series
            return outputs[NumPoles];
        }
    }
}
