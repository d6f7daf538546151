// Stand-in for the Android platform (Mono.Android): Android.Widget views with their state and events, and Toast.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Approximates Android.Widget classes: text size is estimated from character counts rather
    /// than font metrics, images and spinners take a fixed 48dp, video only simulates a one-second
    /// playback, and a toast is recorded rather than shown. The comments below mark where behaviour
    /// departs from Android.
    /// </summary>
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        Java.Lang.ICharSequence text = new Java.Lang.String("");
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => text.ToString();
            set => TextFormatted = new Java.Lang.String(value);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => text;
            set
            {
                string before = text.ToString();
                text = value ?? new Java.Lang.String("");
                if (before != text.ToString())
                {
                    TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before.Length, text.ToString().Length));
                    // AfterTextChanged gets a null Editable, and no before-change event is raised.
                    // Android passes the Editable.
                    AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(null));
                }
            }
        }

        public string Hint { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        float textSize = 14 * DisplayMetrics.Phone.ScaledDensity;
        /// <summary>Set in sp (as setTextSize(float) does), read in pixels (as getTextSize does).</summary>
        public float TextSize { get => textSize; set => textSize = value * DisplayMetrics.Phone.ScaledDensity; }
        public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);
        public Typeface Typeface { get; private set; }
        public TypefaceStyle TypefaceStyle { get; private set; }
        public float LineSpacingExtra { get; private set; }
        public float LineSpacingMultiplier { get; private set; } = 1;
        public int SelectionStart { get; internal set; }

        protected internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if (attrs == null) return;
            text = new Java.Lang.String(ResourceTable.Text(attrs.Get("text")) ?? "");
            Hint = ResourceTable.Text(attrs.Get("hint"));
            string size = attrs.Get("textSize");
            if (size != null) textSize = attrs.Dimension("textSize", (int)textSize);
            string color = attrs.Get("textColor");
            if (color != null && !color.StartsWith("@drawable")) try { CurrentTextColor = ResourceTable.ParseColor(color); } catch (Exception) { }
        }

        // text measured roughly: a character is about half the text size wide, a line 1.2 text sizes high
        internal override int ContentWidth(int available)
        {
            int longest = 0;
            foreach (string l in (Text.Length > 0 ? Text : Hint ?? "").Split('\n')) longest = Math.Max(longest, l.Length);
            return (int)Math.Ceiling(longest * textSize * 0.55f) + Extra;
        }

        internal override int ContentHeight(int width)
        {
            int lines = 0, perLine = Math.Max(1, (int)((width - Extra) / (textSize * 0.55f)));
            foreach (string l in (Text.Length > 0 ? Text : Hint ?? "").Split('\n')) lines += Math.Max(1, (l.Length + perLine - 1) / perLine);
            return Math.Max((int)Math.Ceiling(lines * textSize * 1.2f * LineSpacingMultiplier + LineSpacingExtra * (lines - 1)), this is Button ? (int)(48 * DisplayMetrics.Phone.Density) : 0);
        }

        /// <summary>Room beside the text (a check box's box).</summary>
        internal virtual int Extra => this is CompoundButton ? (int)(32 * DisplayMetrics.Phone.Density) : 0;

        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(string text, BufferType type) => Text = text;
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        /// <summary>
        /// Only the first colour in the list is used, whatever the view's state. Android picks the
        /// colour that matches the current state.
        /// </summary>
        public void SetTextColor(ColorStateList colors) => CurrentTextColor = colors.Colors.Length > 0 ? colors.Colors[0] : CurrentTextColor;
        public void SetTextSize(ComplexUnitType unit, float size) => textSize = TypedValue.ApplyDimension(unit, size, DisplayMetrics.Phone);
        public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }
        public void SetTypeface(Typeface tf) => Typeface = tf;
        public void SetLineSpacing(float add, float mult) { LineSpacingExtra = add; LineSpacingMultiplier = mult; }

        /// <summary>The keyboard's action key (Done, Next...) as the host presses it.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            var e = new EditorActionEventArgs(false, actionCode, null);
            EditorAction?.Invoke(this, e);
            return e.Handled;
        }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// An out-of-range index is ignored here. Android throws IndexOutOfBoundsException.
        /// </summary>
        public void SetSelection(int index) { if (index >= 0 && index <= Text.Length) SelectionStart = index; }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        bool isChecked;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this);
            }
        }

        protected internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if (attrs != null && attrs.Get("checked") == "true") isChecked = true;
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ColorStateList ThumbTintList { get; set; }
        public ColorStateList TrackTintList { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        Android.Graphics.Drawables.Drawable drawable;
        /// <summary>The image: set directly, or made (once) from the image resource (src or SetImageResource).</summary>
        public Android.Graphics.Drawables.Drawable Drawable => drawable ??= ImageResource == 0 ? null : Context.GetDrawable(ImageResource);
        public int ImageResource { get; private set; }

        protected internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            string src = attrs?.Get("src");
            if (src != null && src.StartsWith("@drawable/")) ImageResource = ResourceTable.Id("Drawable", src.Substring(10));
        }

        /// <summary>
        /// The size is a fixed 48dp, not the drawable's intrinsic size as on Android.
        /// </summary>
        internal override int ContentWidth(int available) => (int)(48 * DisplayMetrics.Phone.Density);
        internal override int ContentHeight(int width) => (int)(48 * DisplayMetrics.Phone.Density);

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { this.drawable = drawable; ImageResource = 0; }
        public void SetImageResource(int resId) { ImageResource = resId; drawable = null; }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal override int ContentWidth(int available) => (int)(48 * DisplayMetrics.Phone.Density);
        internal override int ContentHeight(int width) => (int)(48 * DisplayMetrics.Phone.Density);
        /// <summary>
        /// Progress is not clamped to the range 0 to Max as Android's setProgress does.
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
        public Space(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal override int ContentWidth(int available) => 0;
        internal override int ContentHeight(int width) => 0;
    }

    public class VideoView : View
    {
        public VideoView(Context context) : base(context) { }
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        Android.Media.MediaPlayer.IOnCompletionListener completion;
        public Android.Net.Uri VideoUri { get; private set; }
        public bool IsPlaying { get; private set; }

        public void SetVideoURI(Android.Net.Uri uri) => VideoUri = uri;
        public void SetOnCompletionListener(Android.Media.MediaPlayer.IOnCompletionListener l) => completion = l;
        /// <summary>
        /// SeekTo does nothing, so playback position is not modelled.
        /// </summary>
        public void SeekTo(int msec) { }
        public void Pause() => IsPlaying = false;
        public void StopPlayback() { IsPlaying = false; VideoUri = null; }

        /// <summary>The video plays for a second (the clips under Resources/raw hold no frames): then the completion
        /// listener is called from the UI queue (a listener that starts it again loops it, as on a phone).</summary>
        public void Start()
        {
            if (VideoUri == null) return;
            IsPlaying = true;
            Android.OS.UiQueue.Post(() =>
            {
                if (!IsPlaying) return;
                IsPlaying = false;
                completion?.OnCompletion(null);
            }, 1000);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs?.Get("orientation") == "vertical") Orientation = Orientation.Vertical;
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public Orientation Orientation { get; set; }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs)
        {
            var lp = new LayoutParams(width, height);
            // The weight is stored but never used, because the layout pass ignores it.
            if (attrs != null && float.TryParse(attrs.Get("layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float w)) lp.Weight = w;
            return lp;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams l) Weight = l.Weight; }
            public float Weight { get; set; }
        }
    }

    public enum LayoutRules { AlignParentTop = 10, AlignParentBottom = 12, CenterHorizontal = 14 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { }
        protected RelativeLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs) => new LayoutParams(width, height);

        /// <summary>Children at the top left, moved to the bottom or the middle by their rules.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            for (int i = 0; i < ChildCount; i++)
            {
                View c = GetChildAt(i);
                if (!(c.LayoutParameters is LayoutParams lp) || lp.Rules.Count == 0) continue;
                int x = c.Left, y = c.Top;
                // Only AlignParentBottom and CenterHorizontal move a child. AlignParentTop and
                // rules that refer to sibling views leave it where the base pass put it.
                if (lp.Rules.Contains(LayoutRules.AlignParentBottom)) y = b - t - PaddingBottom - lp.BottomMargin - c.Height;
                if (lp.Rules.Contains(LayoutRules.CenterHorizontal)) x = (r - l - c.Width) / 2;
                c.Layout(x, y, x + c.Width, y + c.Height);
            }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            internal readonly List<LayoutRules> Rules = new List<LayoutRules>();
            public void AddRule(LayoutRules verb) => Rules.Add(verb);
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height, IAttributeSet attrs) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool FullScroll(FocusSearchDirection direction)
        {
            View c = GetChildAt(0);
            ScrollTo(0, direction == FocusSearchDirection.Up || c == null ? 0 : Math.Max(0, c.Height - Height));
            return true;
        }

        /// <summary>
        /// Scrolling is not limited to the child's height as Android's ScrollView does; only this
        /// method keeps ScrollY from going below 0.
        /// </summary>
        public void SmoothScrollBy(int dx, int dy) => ScrollTo(ScrollX + dx, Math.Max(0, ScrollY + dy));
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);

        public void RequestChildFocus(View child, View focused)
        {
            int y = 0;
            // This scrolls so the child's top sits at the top of the view and gives it no focus.
            // Android scrolls only as far as needed to make the child visible.
            for (View v = child; v != null && v != this; v = v.Parent) y += v.Top;
            ScrollTo(ScrollX, y);
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool SmoothScrollingEnabled { get; set; } = true;
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public int CheckedRadioButtonId { get; private set; } = -1;
        bool updating;

        internal override void OnChildAdded(View child)
        {
            if (child is RadioButton r && r.Checked) ChildChecked(r);
        }

        internal void ChildChecked(CompoundButton button)
        {
            if (updating || !button.Checked) return;
            updating = true;
            for (int i = 0; i < ChildCount; i++)
                if (GetChildAt(i) is RadioButton other && other != button) other.Checked = false;
            updating = false;
            if (CheckedRadioButtonId == button.Id) return;
            CheckedRadioButtonId = button.Id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }

        public void Check(int id)
        {
            if (id == -1) { ClearCheck(); return; }
            if (FindViewById(id) is RadioButton r) r.Checked = true;
        }

        public void ClearCheck()
        {
            updating = true;
            for (int i = 0; i < ChildCount; i++) if (GetChildAt(i) is RadioButton r) r.Checked = false;
            updating = false;
            // No CheckedChange event is raised. Android's clearCheck notifies the listener with
            // -1.
            CheckedRadioButtonId = -1;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context context) : base(context) { }
        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

        int value;
        public event EventHandler<ValueChangeEventArgs> ValueChanged;
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool WrapSelectorWheel { get; set; }
        public string[] DisplayedValues { get; private set; }
        public void SetDisplayedValues(string[] values) => DisplayedValues = values;

        public int Value
        {
            get => value;
            // This always clamps. Android wraps out-of-range values round when WrapSelectorWheel
            // is set.
            set => this.value = Math.Max(MinValue, Math.Min(MaxValue, value));
        }

        /// <summary>The user turns the wheel to a value: the value changes and ValueChanged is raised.</summary>
        public void Pick(int newValue)
        {
            int old = value;
            Value = newValue;
            if (old != value) ValueChanged?.Invoke(this, new ValueChangeEventArgs(old, value));
        }

        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(int oldVal, int newVal) { OldVal = oldVal; NewVal = newVal; }
            public int OldVal { get; }
            public int NewVal { get; }
        }
    }

    /// <summary>A toast: Show() records its text for the host (ActivityHost.Toasts).</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The duration is ignored. Cancel does not remove the text that Show recorded.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        public void Show() => Android.App.ActivityHost.Toasts.Add(text);
        public void Cancel() { }
    }
}

namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object { }
}
