/*
 * Groups boolean settings for a measurement tool with an integer SquareUp strength. Nothing
 * enforces a range on that strength.
 */
namespace Bravodex.Model
{
    class MeasurementToolStatus
    {
        public bool AutoIgnore { get; set; }
        public bool CornerExtrapolate { get; set; }
        public bool JoinStartFinish { get; set; }
        public bool SquareUp { get; set; }
        public int SquareUpStrength { get; set; }
        public bool WallExtrapolate { get; set; }
        public bool ShowLastLeg { get; set; }
        public bool ShowErrorPercentage { get; set; }

    }
}
