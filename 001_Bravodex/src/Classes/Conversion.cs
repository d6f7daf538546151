namespace Bravodex.Classes
{
    public static class Conversion
    {
        /// <summary>
        /// The unit systems of GlobalItems.UnitsSetPreferred: 0 - Imperial, 1 - Imperial Civil, 2 - Metric, 3 - Metric Civil
        /// </summary>
        public enum eSystem
        {
            Imperial = 0,
            ImperialFractional = 1,
            Metric = 2,
            MetricMixed = 3
        }
    }
}
