/*
 * Holds only a raw video resource id, which the constructor stores unchanged; nothing else is
 * derived.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Debug = System.Diagnostics.Debug;
using Android.Widget;

namespace Bravodex.Model
{
    internal class WarningVideoItem
    {
        public int vidID;

        public WarningVideoItem(int resID)
        {
            vidID = resID;           
        }
    }
}
