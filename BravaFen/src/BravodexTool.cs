using System.Threading;

namespace BravaFen
{
    /// <summary>
    /// Base of the tools applied to a <see cref="BravodexResult"/> (square-up, merge points, SJS, wall extrapolation).
    /// A tool is saved as its description "Name:arg,arg,..." and read back by <see cref="ParseTool"/>:
    /// "SquareUpTool:range", "SJSTool:idA,idB,range", "WallExtrapolationTool:angle,distance", "MergePointsTool:idA,idB",
    /// "CornerExtrapolationTool:idA,idB", "SnapXYTool".
    /// </summary>
    public abstract class BravodexTool
    {
        private static int instanceCounter;

        public int InstanceId;

        protected BravodexTool()
        {
            // Interlocked keeps ids unique when tools are built on several threads; the first tool
            // gets 1. The wall tool stamps this id on the points it creates as ToolID.
            InstanceId = Interlocked.Increment(ref instanceCounter);
        }

        /// <summary>Order of application: tools run sorted by this code.</summary>
        internal abstract int GetToolCode();

        /// <summary>True when the tool changes which points are ignored (only one such tool per type).</summary>
        internal virtual bool ModifiesIgnoredPoints()
        {
            return false;
        }

        internal abstract string GetDescription();

        public abstract void Calculate(BravodexResult result);

        internal virtual void ResetIgnoredFlags(BravodexResult result)
        {
        }

        internal static BravodexTool ParseTool(string description, BravodexResult result)
        {
            // Splitting on both ':' and ',' leaves the name in args[0] and the arguments after it;
            // "SnapXYTool" without a colon gives a single element.
            string[] args = description.Split(':', ',');
            switch (args[0].Trim())
            {
                case "SquareUpTool":
                    return BravodexSquareUpTool.ParseArguments(args);
                case "SJSTool":
                    return BravodexSJSTool.CreateFromArguments(args, result);
                case "WallExtrapolationTool":
                    return BravodexWallExtrapolationTool.ParseArgs(args);
                case "MergePointsTool":
                    return BravodexMergePointsTool.ParseArguments(args, result);
                case "CornerExtrapolationTool":
                    return BravodexCornerExtrapolationTool.ParseArguments(args);
                case "SnapXYTool":
                    return new BravodexSnapXYTool();
            }
            // Unknown names return null, and each parser may also return null for bad arguments,
            // so callers must check the result.
            return null;
        }
    }
}
