namespace Bravodex.Classes
{
    public static class Conversion
    {
        /// <summary>
        /// The unit systems as GlobalItems.UnitsSetPreferred sets them (its comment has the pairs the other way round):
        /// 0 - metres, 1 - centimetres, 2 - feet and inches, 3 - inches
        /// </summary>
        public enum eSystem
        {
            /// <summary>
            /// Keep these numbers in step with the option cases of GlobalItems.UnitsSetPreferred.
            /// </summary>
            Metric = 0,
            MetricMixed = 1,
            Imperial = 2,
            ImperialFractional = 3
        }
    }
}
