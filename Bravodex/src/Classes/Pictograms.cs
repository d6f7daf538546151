/*
 * Plain mutable fields with no logic, holding Android image resource ids, one drawable, a counter
 * and a drawn flag.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;

namespace Bravodex.Classes
{
    internal class Pictograms
    {
        internal List<int> ImageResourceIds = new List<int>();
        /// <summary>
        /// Null until assigned; ImageCtr starts at zero and FlagHasBeenDrawn at false.
        /// </summary>
        internal Drawable PreppedDrawable;
        internal int ImageCtr;
        internal bool FlagHasBeenDrawn;
    }
}
