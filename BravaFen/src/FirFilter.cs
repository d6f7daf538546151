namespace BravaFen
{
    /// <summary>
    /// Linear-phase low-pass FIR filter (unit gain at 0 Hz, like the IIR filters: the engine takes gravity and
    /// the gyro bias from the filtered values, so IsEnabled stays false and the mean window is used).
    /// </summary>
    class FirFilter : FilterBase
    {
        // Cutoff, in cycles per filter length (2 Hz for a 2-second window)
        private const double CyclesPerWindow = 4;
        // FIR coefficients, newest sample first
        private readonly double[] coefficients;
        // Ring buffer of the last inputs
        private double[] inputs;
        /// <summary>
        /// Index of the slot that takes the next input.
        /// </summary>
        private int position;
        /// <summary>
        /// False until the first sample fills the whole history.
        /// </summary>
        private bool primed;

        // Constructor: Hamming-windowed sinc over the given number of samples (made odd)
        public FirFilter(double windowSamples)
        {
            // Rounded, at least 3, and odd so there is a centre tap; e.g. 200 samples give 201
            // taps.
            int length = (int)System.Math.Round(windowSamples);
            if (length < 3)
            {
                length = 3;
            }
            if (length % 2 == 0)
            {
                length++;
            }
            coefficients = new double[length];
            int middle = (length - 1) / 2;
            // Cutoff in cycles per sample, capped at the Nyquist limit of 0.5; 201 taps at 100 Hz
            // give 4/201 ≈ 0.0199, about 1.99 Hz.
            double cutoff = System.Math.Min(CyclesPerWindow / length, 0.5);
            double sum = 0.0;
            for (int i = 0; i < length; i++)
            {
                int n = i - middle;
                double sinc = n == 0 ? 2 * cutoff : System.Math.Sin(2 * System.Math.PI * cutoff * n) / (System.Math.PI * n);
                // Hamming window; length is at least 3, so length - 1 is never 0.
                double window = 0.54 - 0.46 * System.Math.Cos(2 * System.Math.PI * i / (length - 1));
                coefficients[i] = sinc * window;
                sum += coefficients[i];
            }
            for (int i = 0; i < length; i++)
            {
                // Dividing by the sum makes the taps add up to 1, the unit gain at 0 Hz.
                coefficients[i] /= sum;
            }
            Reset();
        }

        // Constructor: the given coefficients
        public FirFilter(double[] FilterCoeff)
        {
            // Used as given, without normalization; the clone keeps later changes to the caller's
            // array out.
            coefficients = (double[])FilterCoeff.Clone();
            Reset();
        }

        // Clears the series back to its initial state
        public override void Reset()
        {
            // The history is reallocated to the tap count; e.g. 201 taps give an Order of 100.
            inputs = new double[coefficients.Length];
            position = 0;
            primed = false;
            // group delay of a linear-phase FIR
            Order = (coefficients.Length - 1) / 2;

            // With IsEnabled false, GyroProcessor classifies by the mean window instead of by the
            // filter output.
            IsEnabled = false;
        }

        // Adds a new value to the series and returns the filtered value
        public override double Apply(double value)
        {
            // With a steady history and taps summing to 1, the first output equals the first
            // input.
            if (!primed)
            {
                // start from a steady history instead of zeros
                for (int i = 0; i < inputs.Length; i++)
                {
                    inputs[i] = value;
                }
                primed = true;
            }
            inputs[position] = value;

            double sum = 0.0;
            int index = position;
            for (int k = 0; k < coefficients.Length; k++)
            {
                sum += coefficients[k] * inputs[index];
                // Walks backward so tap k meets the input k samples old.
                index = index == 0 ? inputs.Length - 1 : index - 1;
            }

            // Advanced after the sum, so position points at the oldest slot for the next write.
            position = (position + 1) % inputs.Length;
            return sum;
        }
    }
}
