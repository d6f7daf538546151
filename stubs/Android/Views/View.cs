// Stand-in for the Android platform (Mono.Android): Android.Views.View and ViewGroup with their state, events and a
// plain layout pass (sizes from layout params), enough for the app's views to run and draw.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Approximates Android's View and ViewGroup: a touch goes only to the view it is dispatched
    /// to, a layout pass stacks children at their measured sizes without gravity or weights, and
    /// drawing paints only solid background colours. The host walks measure, layout and draw
    /// itself, because Invalidate never schedules anything. The comments below mark where behaviour
    /// departs from Android.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MeasureSpecMode { Unspecified = 0, AtMost = int.MinValue, Exactly = 0x40000000 }
    public enum FocusSearchDirection { Up = 33, Down = 130 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { ApplyAttributes(attrs); }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; private set; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Context.PhoneResources;
        /// <summary>
        /// Id starts at 0 here, while Android's default is View.NO_ID (-1). FindViewById treats 0
        /// as no id.
        /// </summary>
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public bool Clickable { get; set; }
        public bool ClipToOutline { get; set; }
        public bool IsFocused { get; private set; }
        public float Alpha { get; set; } = 1;
        public int ScrollX { get; set; }
        public int ScrollY { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public int BackgroundColor { get; private set; }
        public int BackgroundResource { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right => Left + Width;
        public int Bottom => Top + Height;
        /// <summary>
        /// Each call returns a new token and never null. Android returns null for a view that is
        /// not attached, and one shared token for every view in a window.
        /// </summary>
        public IBinder WindowToken => new IBinder();
        /// <summary>
        /// A view with no parent counts as shown here. Android's isShown returns false for a view
        /// that is not attached to a window.
        /// </summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
        public Android.Views.Animations.Animation Animation { get; private set; }

        bool enabled = true;
        public virtual bool Enabled { get => enabled; set => enabled = value; }

        ViewStates visibility;
        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value) return;
                visibility = value;
                // Only this view's OnVisibilityChanged runs. Android also calls it on every
                // descendant and requests a new layout.
                OnVisibilityChanged(this, value);
            }
        }

        /// <summary>Reads the layout attributes the stand-in knows: id, size, padding, visibility, enabled, background.</summary>
        protected internal virtual void ApplyAttributes(IAttributeSet attrs)
        {
            if (attrs == null) return;
            Id = attrs.GetIdAttribute();
            string v = attrs.Get("visibility");
            if (v == "gone") visibility = ViewStates.Gone;
            else if (v == "invisible") visibility = ViewStates.Invisible;
            if (attrs.Get("enabled") == "false") enabled = false;
            if (attrs.Get("clickable") == "true") Clickable = true;
            ContentDescription = Android.Content.Res.ResourceTable.Text(attrs.Get("contentDescription"));
            int p = attrs.Dimension("padding", 0);
            PaddingLeft = attrs.Dimension("paddingLeft", attrs.Dimension("paddingStart", p));
            PaddingRight = attrs.Dimension("paddingRight", attrs.Dimension("paddingEnd", p));
            PaddingTop = attrs.Dimension("paddingTop", p);
            PaddingBottom = attrs.Dimension("paddingBottom", p);
            // A drawable background is kept only as a resource id, so Background stays null.
            // Android inflates it into a Drawable, and a bad colour throws there instead of being
            // ignored.
            string bg = attrs.Get("background");
            if (bg != null && (bg.StartsWith("#") || bg.StartsWith("@color/") || bg.StartsWith("@android:color/")))
            {
                try { BackgroundColor = Android.Content.Res.ResourceTable.ParseColor(bg); } catch (Exception) { }
            }
            else if (bg != null && bg.StartsWith("@drawable/")) BackgroundResource = Android.Content.Res.ResourceTable.Id("Drawable", bg.Substring(10));
        }

        // Events and listeners
        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;
        IOnClickListener clickListener;
        IOnLongClickListener longClickListener;
        IOnTouchListener touchListener;

        public void SetOnClickListener(IOnClickListener l) { clickListener = l; Clickable = true; }
        public void SetOnLongClickListener(IOnLongClickListener l) { longClickListener = l; }
        public void SetOnTouchListener(IOnTouchListener l) { touchListener = l; }

        /// <summary>Raises the click as a tap does (the host checks that the view is shown and enabled).</summary>
        public virtual bool PerformClick()
        {
            bool handled = false;
            // The listener and the Click handlers both run here. In Xamarin.Android the Click
            // event and SetOnClickListener share one listener slot, so whichever is set last
            // replaces the other.
            if (clickListener != null) { clickListener.OnClick(this); handled = true; }
            if (Click != null) { Click(this, EventArgs.Empty); handled = true; }
            return handled;
        }

        public bool CallOnClick() => PerformClick();

        public virtual bool PerformLongClick()
        {
            bool handled = false;
            if (longClickListener != null) handled = longClickListener.OnLongClick(this);
            if (LongClick != null)
            {
                var e = new LongClickEventArgs(true);
                LongClick(this, e);
                handled |= e.Handled;
            }
            return handled;
        }

        /// <summary>Delivers a touch event: listener, Touch event, then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // The listener runs even when the view is disabled, unlike Android. ViewGroup does not
            // override this, so touches are never routed on to children.
            if (touchListener != null && touchListener.OnTouch(this, e)) return true;
            if (Touch != null)
            {
                var a = new TouchEventArgs(true, e);
                Touch(this, a);
                if (a.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// This always returns false. Android's default performs the click on a clickable view when
        /// the finger lifts.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        // State
        public virtual void SetBackgroundColor(Color color) { BackgroundColor = color.ToArgb(); BackgroundResource = 0; }
        /// <summary>
        /// BackgroundColor is kept, so Draw still paints the old colour. On Android a new
        /// background replaces the colour.
        /// </summary>
        public virtual void SetBackgroundResource(int resid) { BackgroundResource = resid; }
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        /// <summary>
        /// This always succeeds and leaves other views focused. Android refuses views that are not
        /// focusable and moves focus away from the view that held it.
        /// </summary>
        public bool RequestFocus() { IsFocused = true; return true; }
        public bool RequestFocus(FocusSearchDirection direction) => RequestFocus();
        public void ClearFocus() { IsFocused = false; }
        public void ScrollTo(int x, int y)
        {
            int ox = ScrollX, oy = ScrollY;
            ScrollX = x; ScrollY = y;
            if (ox != x || oy != y) ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, x, y, ox, oy));
        }

        public void GetLocationInWindow(int[] location)
        {
            int x = 0, y = 0;
            for (View v = this; v != null; v = v.Parent) { x += v.Left - (v.Parent?.ScrollX ?? 0); y += v.Top - (v.Parent?.ScrollY ?? 0); }
            location[0] = x; location[1] = y;
        }

        public void GetDrawingRect(Rect outRect) { outRect.Set(ScrollX, ScrollY, ScrollX + Width, ScrollY + Height); }

        /// <summary>
        /// Both calls do nothing; a redraw happens only when the host calls Draw.
        /// </summary>
        public void Invalidate() { }
        public void PostInvalidate() { }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
            Animation = animation;
            animation?.RunAt(this);
        }

        public void ClearAnimation() { Animation = null; }
        ViewPropertyAnimator animator;
        public ViewPropertyAnimator Animate() => animator ??= new ViewPropertyAnimator(this);

        public virtual View FindViewById(int id) => id == Id && id != 0 ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        // Drawing and layout
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int w = MeasureSpec.GetSize(widthMeasureSpec), h = MeasureSpec.GetSize(heightMeasureSpec);
            if (MeasureSpec.GetMode(widthMeasureSpec) != MeasureSpecMode.Exactly) w = Math.Min(w, ContentWidth(w) + PaddingLeft + PaddingRight);
            if (MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Exactly) h = Math.Min(h, ContentHeight(w - PaddingLeft - PaddingRight) + PaddingTop + PaddingBottom);
            SetMeasuredDimension(w, h);
        }

        /// <summary>The size a wrap_content view needs for its content (a plain view takes what it is given).</summary>
        internal virtual int ContentWidth(int available) => available;
        internal virtual int ContentHeight(int width) => int.MaxValue / 4;

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }

        /// <summary>
        /// childMeasuredState is ignored and no MEASURED_STATE_TOO_SMALL bit is ever set. Android
        /// sets that bit when AtMost cuts the size.
        /// </summary>
        public static int ResolveSizeAndState(int size, int measureSpec, int childMeasuredState)
        {
            int specSize = MeasureSpec.GetSize(measureSpec);
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost: return Math.Min(size, specSize);
                case MeasureSpecMode.Exactly: return specSize;
                default: return size;
            }
        }

        /// <summary>The plain layout pass: measures with the given specs, then places the view at (left, top).</summary>
        internal void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        internal void Layout(int l, int t, int r, int b)
        {
            int ow = Width, oh = Height, ol = Left, ot = Top;
            Left = l; Top = t; Width = r - l; Height = b - t;
            bool changed = ow != Width || oh != Height;
            if (changed) OnSizeChanged(Width, Height, ow, oh);
            OnLayout(changed, l, t, r, b);
            if (changed || ol != l || ot != t) LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, ol, ot, ol + ow, ot + oh));
        }

        /// <summary>Draws the view and its children onto the canvas (used by the host's draw command).</summary>
        internal void Draw(Canvas canvas)
        {
            if (Visibility != ViewStates.Visible) return;
            // Alpha and any Background drawable are not applied; only a solid colour is painted.
            if (BackgroundColor != 0) canvas.DrawColor(new Color(BackgroundColor));
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }

        public interface IOnClickListener { void OnClick(View v); }
        public interface IOnLongClickListener { bool OnLongClick(View v); }
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                V = v; ScrollX = scrollX; ScrollY = scrollY; OldScrollX = oldScrollX; OldScrollY = oldScrollY;
            }

            public View V { get; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom;
            }

            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }
    }

    public class IBinder : Java.Lang.Object { }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        readonly List<View> children = new List<View>();
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        internal IReadOnlyList<View> Children => children;

        public virtual void AddView(View child) => AddView(child, -1);
        public void AddView(View child, int index)
        {
            // Android throws IllegalStateException for a child that still has a parent, while this
            // moves the child.
            child.Parent?.RemoveView(child);
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
            child.Parent = this;
            // Every group defaults to wrap_content for both sizes. Android gives a FrameLayout
            // match_parent for both, and a vertical LinearLayout match_parent width.
            if (child.LayoutParameters == null) child.LayoutParameters = GenerateLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent, null);
            OnChildAdded(child);
        }

        internal virtual void OnChildAdded(View child) { }

        public void AddView(View child, LayoutParams lp) { child.LayoutParameters = lp; AddView(child, -1); }
        public void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));
        public void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (View c in children) c.Parent = null; children.Clear(); }

        /// <summary>The layout params a child of this group gets from its layout attributes.</summary>
        internal virtual LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs) => new MarginLayoutParams(width, height);

        public override View FindViewById(int id)
        {
            if (id == 0) return null;
            if (id == Id) return this;
            foreach (View c in children)
            {
                View v = c.FindViewById(id);
                if (v != null) return v;
            }
            return null;
        }

        /// <summary>Stacks the children: those in a vertical linear layout one under another, the rest at the top left
        /// (with their margins); each is measured from its layout params.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Gravity, layout_gravity and layout_weight are not applied. Children stack top-left,
            // or in order along a LinearLayout's orientation.
            int w = r - l - PaddingLeft - PaddingRight, h = b - t - PaddingTop - PaddingBottom;
            bool vertical = this is Android.Widget.LinearLayout ll && ll.Orientation == Android.Widget.Orientation.Vertical;
            bool horizontal = this is Android.Widget.LinearLayout hl && hl.Orientation == Android.Widget.Orientation.Horizontal;
            int x = PaddingLeft, y = PaddingTop;
            foreach (View c in children)
            {
                if (c.Visibility == ViewStates.Gone) continue;
                LayoutParams lp = c.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                var m = lp as MarginLayoutParams;
                int ml = m?.LeftMargin ?? 0, mt = m?.TopMargin ?? 0, mr = m?.RightMargin ?? 0, mb = m?.BottomMargin ?? 0;
                int aw = Math.Max(0, (horizontal ? w - x + PaddingLeft : w) - ml - mr), ah = Math.Max(0, (vertical ? h - y + PaddingTop : h) - mt - mb);
                c.Measure(Spec(lp.Width, aw), Spec(lp.Height, ah));
                int cx = horizontal ? x + ml : PaddingLeft + ml, cy = vertical ? y + mt : PaddingTop + mt;
                c.Layout(cx, cy, cx + c.MeasuredWidth, cy + c.MeasuredHeight);
                if (vertical) y += c.MeasuredHeight + mt + mb;
                if (horizontal) x += c.MeasuredWidth + ml + mr;
            }
        }

        static int Spec(int lp, int available)
        {
            if (lp >= 0) return MeasureSpec.MakeMeasureSpec(lp, MeasureSpecMode.Exactly);
            if (lp == LayoutParams.MatchParent) return MeasureSpec.MakeMeasureSpec(available, MeasureSpecMode.Exactly);
            return MeasureSpec.MakeMeasureSpec(available, MeasureSpecMode.AtMost);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The width always comes from the spec, even for wrap_content. Android measures
            // wrap_content width from the children.
            int w = MeasureSpec.GetSize(widthMeasureSpec), h = MeasureSpec.GetSize(heightMeasureSpec);
            if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost)
            {
                // wrap content: the height the children need, stacked when vertical
                bool vertical = this is Android.Widget.LinearLayout ll && ll.Orientation == Android.Widget.Orientation.Vertical;
                int need = 0;
                foreach (View c in children)
                {
                    if (c.Visibility == ViewStates.Gone) continue;
                    LayoutParams lp = c.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    c.Measure(Spec(lp.Width, w), Spec(lp.Height, h));
                    var m = lp as MarginLayoutParams;
                    int ch = c.MeasuredHeight + (m?.TopMargin ?? 0) + (m?.BottomMargin ?? 0);
                    need = vertical ? need + ch : Math.Max(need, ch);
                }
                h = Math.Min(h, need + PaddingTop + PaddingBottom);
            }
            SetMeasuredDimension(w, h);
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // Children are not clipped to this group's bounds, unlike Android's default
            // clipChildren.
            foreach (View c in children)
            {
                canvas.Save();
                canvas.Translate(c.Left - ScrollX, c.Top - ScrollY);
                c.Draw(canvas);
                canvas.Restore();
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }
}
