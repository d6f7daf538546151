// Stand-in for the Android platform (Mono.Android): LayoutInflater (reads Resources/layout/<name>.xml), Window,
// MotionEvent, GestureDetector, ViewPropertyAnimator and the small Android.Views types the app uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    public class InflateException : Java.Lang.Exception
    {
        public InflateException(string message) : base(message) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Builds the views of layout/&lt;name&gt;.xml, the name found from the id in Bravodex.Resource.Layout.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string name = ResourceTable.Name("Layout", resource);
            string file = ResourceTable.File("layout", name);
            if (file == null) throw new InflateException("Layout resource ID #0x" + resource.ToString("x") + " (" + name + ") not found");
            XElement x = XDocument.Load(file).Root;
            if (x.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(root, x);
                return root;
            }
            View v = Create(x, root);
            if (root != null && attachToRoot) { root.AddView(v); return root; }
            return v;
        }

        static readonly string[] prefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
        /// <summary>
        /// Tags are looked up ignoring case, here and in the assembly search below; Android's
        /// inflater matches class names exactly, so a wrongly cased tag works here but fails on a
        /// phone.
        /// </summary>
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        static Type FindType(string tag)
        {
            lock (types)
            {
                if (types.TryGetValue(tag, out Type t)) return t;
                Assembly mine = typeof(View).Assembly;
                if (!tag.Contains('.')) t = prefixes.Select(p => mine.GetType(p + tag)).FirstOrDefault(x => x != null);
                else
                {
                    // fully named: the app's own views by their name, platform and library views by their class name
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        t = a.GetType(tag, false, true);
                        if (t != null && typeof(View).IsAssignableFrom(t)) break;
                        t = null;
                    }
                    string simple = tag.Substring(tag.LastIndexOf('.') + 1);
                    t ??= mine.GetExportedTypes().FirstOrDefault(x => x.Name == simple && typeof(View).IsAssignableFrom(x)
                        && x.Namespace.Replace(".", "").Equals(tag.Substring(0, tag.LastIndexOf('.')).Replace(".", ""), StringComparison.OrdinalIgnoreCase));
                    t ??= mine.GetExportedTypes().FirstOrDefault(x => x.Name == simple && typeof(View).IsAssignableFrom(x));
                }
                if (t == null) throw new InflateException("Error inflating class " + tag);
                return types[tag] = t;
            }
        }

        View Create(XElement x, ViewGroup parent)
        {
            string tag = x.Name.LocalName == "view" ? (string)x.Attribute("class") : x.Name.LocalName;
            var attrs = new XmlAttributeSet(x);
            View v;
            if (tag == "include")
            {
                string layout = (string)x.Attribute("layout");
                int id = ResourceTable.Id("Layout", layout.Substring(layout.IndexOf('/') + 1));
                // An included layout whose root is merge throws here, because it is inflated with
                // no root; Android adds the merged children to the include's parent.
                v = Inflate(id, null, false);
                int newId = attrs.GetIdAttribute();
                if (newId != 0) v.Id = newId;
                if (attrs.Get("layout_width") != null) v.LayoutParameters = LayoutParamsFor(parent, attrs);
                return v;
            }
            Type t = FindType(tag);
            ConstructorInfo ci = t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            if (ci == null) throw new InflateException("Error inflating class " + tag + ": no (Context, IAttributeSet) constructor");
            try { v = (View)ci.Invoke(new object[] { context, attrs }); }
            catch (TargetInvocationException e) { throw new InflateException("Error inflating class " + tag + ": " + e.InnerException?.Message) { }; }
            v.LayoutParameters = LayoutParamsFor(parent, attrs);
            if (v is ViewGroup g) AddChildren(g, x);
            return v;
        }

        static ViewGroup.LayoutParams LayoutParamsFor(ViewGroup parent, IAttributeSet a)
        {
            int w = a.Dimension("layout_width", ViewGroup.LayoutParams.WrapContent), h = a.Dimension("layout_height", ViewGroup.LayoutParams.WrapContent);
            // With no parent the view still gets margin layout params from its layout_ attributes;
            // Android leaves the root view's layout params unset when it inflates without a root.
            ViewGroup.LayoutParams lp = parent != null ? parent.GenerateLayoutParams(w, h, a) : new ViewGroup.MarginLayoutParams(w, h);
            if (lp is ViewGroup.MarginLayoutParams m)
            {
                int all = a.Dimension("layout_margin", 0);
                m.SetMargins(a.Dimension("layout_marginLeft", a.Dimension("layout_marginStart", all)), a.Dimension("layout_marginTop", all),
                    a.Dimension("layout_marginRight", a.Dimension("layout_marginEnd", all)), a.Dimension("layout_marginBottom", all));
            }
            return lp;
        }

        void AddChildren(ViewGroup g, XElement x)
        {
            foreach (XElement c in x.Elements())
            {
                // requestFocus and tag elements are dropped; Android gives focus to the parent for
                // requestFocus and sets a keyed tag on the parent for tag.
                if (c.Name.LocalName == "requestFocus" || c.Name.LocalName == "tag") continue;
                View v = Create(c, g);
                g.AddView(v, v.LayoutParameters);
            }
        }
    }

    [Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400 }
    [Flags] public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5, AdjustResize = 0x10, AdjustPan = 0x20 }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public SoftInput SoftInputMode { get; private set; }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    /// <summary>A menu item as the host presses it (e.g. the action bar's home button, Android.Resource.Id.Home).</summary>
    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId) { ItemId = itemId; }
        public int ItemId { get; }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 0xFF }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float[] xs, ys;
        readonly int[] ids;
        MotionEvent(MotionEventActions action, long eventTime, float[] xs, float[] ys, int[] ids, int actionIndex)
        {
            ActionMasked = action; EventTime = eventTime; this.xs = xs; this.ys = ys; this.ids = ids; ActionIndex = actionIndex;
        }

        /// <summary>A one-finger event at (x, y), as the host's touches make.</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(action, eventTime, new[] { x }, new[] { y }, new[] { 0 }, 0);

        public MotionEventActions ActionMasked { get; }
        public MotionEventActions Action => ActionMasked == MotionEventActions.PointerDown || ActionMasked == MotionEventActions.PointerUp ? (MotionEventActions)((int)ActionMasked | (ActionIndex << 8)) : ActionMasked;
        public int ActionIndex { get; }
        public long EventTime { get; }
        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];
        public int GetPointerId(int pointerIndex) => ids[pointerIndex];
    }

    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down;
        public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }
        public GestureDetector(IOnGestureListener listener) { this.listener = listener; }

        /// <summary>Plain gesture reading: down, then on up a single tap (short move) or a fling.</summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    down = e;
                    return listener.OnDown(e);
                case MotionEventActions.Up:
                    if (down == null) return false;
                    float dx = e.GetX() - down.GetX(), dy = e.GetY() - down.GetY();
                    long dt = Math.Max(1, e.EventTime - down.EventTime);
                    MotionEvent d = down;
                    down = null;
                    // An up within 20 pixels of the down counts as a tap, and anything farther is
                    // a fling at any speed; Android uses the device's touch slop and a minimum
                    // fling velocity.
                    if (Math.Abs(dx) < 20 && Math.Abs(dy) < 20)
                    {
                        bool r = listener.OnSingleTapUp(e);
                        // A long press is reported only at up, after the tap; Android reports it
                        // while the finger is still held and then gives no single tap.
                        if (dt > 500) listener.OnLongPress(d);
                        // OnSingleTapConfirmed is called at once; Android waits out the double-tap
                        // timeout before calling it.
                        if (listener is SimpleOnGestureListener s) r |= s.OnSingleTapConfirmed(e);
                        return r;
                    }
                    return listener.OnFling(d, e, dx * 1000 / dt, dy * 1000 / dt);
                case MotionEventActions.Move:
                    // Scroll always reports distances of 0, where Android passes the distance
                    // moved since the last scroll.
                    return down != null && listener.OnScroll(down, e, 0, 0);
            }
            return false;
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }
    }

    /// <summary>view.Animate(): the animation ends at the next run of the UI queue, calling the listener.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        float? alpha;
        Android.Animation.Animator.IAnimatorListener listener;
        bool posted;
        int generation;

        internal ViewPropertyAnimator(View view) { this.view = view; }

        ViewPropertyAnimator Schedule()
        {
            if (!posted)
            {
                posted = true;
                int gen = generation;
                Android.OS.UiQueue.Post(() =>
                {
                    if (gen != generation) return;
                    posted = false;
                    listener?.OnAnimationStart(null);
                    // Alpha jumps to its end value with no frames in between, and the listener
                    // gets null where Android passes the animator.
                    if (alpha.HasValue) view.Alpha = alpha.Value;
                    listener?.OnAnimationEnd(null);
                }, 0);
            }
            return this;
        }

        /// <summary>
        /// Duration and delay are ignored; these calls only schedule the end of the animation.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => Schedule();
        public ViewPropertyAnimator SetStartDelay(long delay) => Schedule();
        public ViewPropertyAnimator Alpha(float value) { alpha = value; return Schedule(); }
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener l) { listener = l; return Schedule(); }
        public void Cancel() { generation++; posted = false; }
    }
}
