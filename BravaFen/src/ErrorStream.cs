/*
 * Formats an error code as a prefixed message.
 */
namespace BravaFen
{
    internal static class ErrorStream
    {
        internal enum ErrorCodes
        {
            Common_Unknown
        }

        internal static string GetError(ErrorCodes code)
        {
            // Yields "BravaFen error: Common_Unknown".
            return "BravaFen error: " + code;
        }
    }
}
