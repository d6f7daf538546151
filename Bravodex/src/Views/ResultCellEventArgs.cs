/*
 * Event data pairing a cell index with a type code; Clear is 0.
 */
namespace Bravodex.Views {

    public class ResultCellEventArgs : System.EventArgs {
        public int Index { get; set; }
        public int Type { get; set; }

        public static class EventType { public const int Clear = 0; }
    }
}
