
/*
 * Kinds of tap action, and the handler signature that receives TapEventArgs.
 */
namespace Bravodex.Classes
{
    public enum TapEventAction
    {
        Down,
        SingleTapUp
    }
    public delegate void TapEventDelegate(TapEventArgs e);
}
