// Stand-in for AndroidX (AppCompat, CardView, ConstraintLayout, Core, RecyclerView, Transitions) and the Android-only
// libraries the app names (Felipecsl GifImageView, Microsoft AppCenter).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.GetColor(id).ToArgb();
    }

    /// <summary>Files shared with other apps: a content URI naming the file.</summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// This stub builds the URI straight from the file's name and absolute path and checks
        /// neither the authority nor the path, whereas AndroidX maps the file through the
        /// provider's configured paths and throws when it lies outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeDataString(file.Name) + "?path=" + Uri.EscapeDataString(file.AbsolutePath));
    }
}

namespace AndroidX.Core.Content.PM
{
    public static class PackageInfoCompat
    {
        public static long GetLongVersionCode(Android.Content.PM.PackageInfo info) => info.LongVersionCode;
    }
}

namespace AndroidX.Core.Widget
{
    public static class TextViewCompat
    {
        /// <summary>
        /// Empty in this stub, so text does not auto-size; AndroidX turns on uniform auto-sizing
        /// within the given bounds.
        /// </summary>
        public static void SetAutoSizeTextTypeUniformWithConfiguration(TextView textView, int autoSizeMinTextSize, int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit) { }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>A list: each item is created and bound by the adapter and shown as a child row (all rows at once).</summary>
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        Adapter adapter;
        public LayoutManager Manager { get; private set; }
        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter a)
        {
            adapter?.Attached.Remove(this);
            adapter = a;
            a?.Attached.Add(this);
            Rebind();
        }

        /// <summary>
        /// The manager is only stored: OnLayout always stacks rows vertically, whatever the manager
        /// or its orientation.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) => Manager = layout;
        /// <summary>
        /// The decoration is dropped here, so no dividers are drawn, unlike AndroidX, which draws
        /// each added decoration.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) { }

        internal void Rebind()
        {
            RemoveAllViews();
            if (adapter == null) return;
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                ViewHolder h = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                h.LayoutPosition = i;
                AddView(h.ItemView);
                adapter.OnBindViewHolder(h, i);
            }
            if (Width > 0) Layout(Left, Top, Right, Bottom);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // rows one under another
            int y = 0;
            for (int i = 0; i < ChildCount; i++)
            {
                View c = GetChildAt(i);
                c.Measure(View.MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.AtMost));
                c.Layout(0, y, r - l, y + c.MeasuredHeight);
                y += c.MeasuredHeight;
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Attached = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public void NotifyDataSetChanged() { foreach (var r in Attached.ToArray()) r.Rebind(); }
            /// <summary>
            /// Each item-level notification here rebuilds every row, where AndroidX updates only
            /// the rows named and can animate them.
            /// </summary>
            public void NotifyItemChanged(int position) => NotifyDataSetChanged();
            public void NotifyItemInserted(int position) => NotifyDataSetChanged();
            public void NotifyItemRemoved(int position) => NotifyDataSetChanged();
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int LayoutPosition { get; internal set; } = -1;
            public int AdapterPosition => LayoutPosition;
        }

        public abstract class LayoutManager : Java.Lang.Object { }
        public abstract class ItemDecoration : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        /// <summary>
        /// reverseLayout is ignored in this stub; AndroidX lays items out from the end when it is
        /// true.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }
        public int Orientation { get; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0, Vertical = 1;
        public DividerItemDecoration(Context context, int orientation) { }
    }
}

namespace AndroidX.Transitions
{
    public class Transition : Java.Lang.Object
    {
        public List<int> Targets { get; } = new List<int>();
        public Transition AddTarget(int targetId) { Targets.Add(targetId); return this; }
        public Transition SetDuration(long duration) => this;
    }

    public class Fade : Transition
    {
        public const int In = 1, Out = 2;
        public Fade() { }
        public Fade(int fadingMode) { }
    }

    /// <summary>Transitions end at once: the views simply take their new state.</summary>
    public static class TransitionManager
    {
        public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition) { }
        public static void BeginDelayedTransition(ViewGroup sceneRoot) { }
    }
}

namespace Felipecsl.GifImageViewLibrary
{
    /// <summary>Shows a GIF: an animation runs through its frames once at the next run of the UI queue, calling
    /// the frame listener for each frame (frames counted by SkiaSharp), then stops.</summary>
    public class GifImageView : ImageView
    {
        public GifImageView(Context context) : base(context) { }
        public GifImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        byte[] bytes;
        int generation;
        public IOnFrameAvailableListener OnFrameAvailableListener { get; set; }
        public bool IsAnimating { get; private set; }

        public void SetBytes(byte[] bytes) => this.bytes = bytes;

        public void StartAnimation()
        {
            if (bytes == null || IsAnimating) return;
            IsAnimating = true;
            int gen = ++generation;
            Android.OS.UiQueue.Post(() =>
            {
                int frames = 1;
                using (var codec = SkiaSharp.SKCodec.Create(new SkiaSharp.SKMemoryStream(bytes)))
                    if (codec != null) frames = Math.Max(1, codec.FrameCount);
                // The listener gets null here and its returned bitmap is not shown, whereas the
                // library passes each decoded frame.
                for (int i = 0; i < frames && gen == generation && IsAnimating; i++) OnFrameAvailableListener?.OnFrameAvailable(null);
                if (gen == generation) IsAnimating = false;
            }, 0);
        }

        public void StopAnimation() { IsAnimating = false; generation++; }

        public interface IOnFrameAvailableListener
        {
            Bitmap OnFrameAvailable(Bitmap bitmap);
        }
    }
}

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        /// <summary>Prints the event (no analytics service here).</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            string p = properties == null ? "" : " " + string.Join(", ", System.Linq.Enumerable.Select(properties, kv => kv.Key + "=" + kv.Value));
            Console.Error.WriteLine("[AppCenter] " + name + p);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
