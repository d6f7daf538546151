// Stand-in for the Android platform (Mono.Android, AndroidX AppCompat, Material): dialogs and snackbars. A shown
// dialog is recorded in ActivityHost.Dialogs; the host reads it and answers it with Press.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; Owner = context as Activity ?? ActivityHost.Current; }
        public Context Context { get; }
        internal Activity Owner;
        public Window Window { get; } = new Window();
        public bool IsShowing => ActivityHost.Dialogs.Contains(this);
        public bool Cancelable { get; private set; } = true;
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        /// <summary>The custom view (SetView), whose views the host can list, tap and type into.</summary>
        public View View { get; internal set; }
        public string[] Items { get; internal set; }
        public int CheckedItem { get; internal set; } = -1;
        internal bool SingleChoice;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        /// <summary>Buttons by which: -1 positive, -2 negative, -3 neutral.</summary>
        public Dictionary<int, string> Buttons { get; } = new Dictionary<int, string>();
        internal readonly Dictionary<int, EventHandler<DialogClickEventArgs>> Handlers = new Dictionary<int, EventHandler<DialogClickEventArgs>>();

        public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;

        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetTitle(string title) => Title = title;
        public virtual void Show()
        {
            if (!IsShowing) ActivityHost.Dialogs.Add(this);
            LayoutView();
        }

        internal void LayoutView()
        {
            if (View != null)
            {
                View.Measure(View.MeasureSpec.MakeMeasureSpec(Android.Util.DisplayMetrics.Phone.WidthPixels * 9 / 10, MeasureSpecMode.Exactly),
                    View.MeasureSpec.MakeMeasureSpec(Android.Util.DisplayMetrics.Phone.HeightPixels * 8 / 10, MeasureSpecMode.AtMost));
                View.Layout(0, 0, View.MeasuredWidth, View.MeasuredHeight);
            }
        }

        public void Dismiss() => ActivityHost.Dialogs.Remove(this);
        /// <summary>
        /// Cancel only dismisses here, so no cancel listener runs; the platform's Cancel also
        /// notifies the cancel listener.
        /// </summary>
        public void Cancel() => Dismiss();

        /// <summary>The user presses a button (which = -1 positive, -2 negative, -3 neutral) or picks item 0..n-1.
        /// Buttons and plain items close the dialog after their handler, as on a phone.</summary>
        public void Press(int which)
        {
            if (which >= 0)
            {
                if (Items == null || which >= Items.Length) throw new ArgumentOutOfRangeException(nameof(which), "no item " + which);
                if (!SingleChoice) Dismiss();
                CheckedItem = which;
                ItemHandler?.Invoke(this, new DialogClickEventArgs(which));
                return;
            }
            if (!Buttons.ContainsKey(which)) throw new ArgumentException("the dialog has no button " + which);
            Dismiss();
            Handlers.TryGetValue(which, out var h);
            h?.Invoke(this, new DialogClickEventArgs(which));
        }
    }

    public class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context) : base(context) { }
        public void SetMessage(string message) => Message = message;
        internal void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) { Buttons[whichButton] = text; Handlers[whichButton] = handler; }

        internal static EventHandler<DialogClickEventArgs> Handler(IDialogInterfaceOnClickListener l) => l == null ? null : (s, e) => l.OnClick((IDialogInterface)s, e.Which);

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetTitle(int titleId) { d.Title = d.Context.GetString(titleId); return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetMessage(int messageId) { d.Message = d.Context.GetString(messageId); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(ButtonPositive, text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(d.Context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(ButtonNegative, text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(d.Context.GetString(textId), handler);
            public Builder SetCancelable(bool cancelable) { d.SetCancelable(cancelable); return this; }
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        /// <summary>
        /// Always present in this stub; AppCompat gives null when the theme has no action bar.
        /// </summary>
        public ActionBar SupportActionBar { get; } = new ActionBar();
    }

    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        AlertDialog(Android.Content.Context context) : base(context) { }

        public new class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Android.Content.Context context) { d = new AlertDialog(context); }
            string S(int id) => d.Context.GetString(id);
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(S(titleId));
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(S(messageId));
            public Builder SetView(View view) { d.View = view; return this; }
            public Builder SetView(int layoutResId) { d.View = LayoutInflater.From(d.Context).Inflate(layoutResId, null); return this; }
            public Builder SetCancelable(bool cancelable) { d.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(ButtonPositive, text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(S(textId), handler);
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetPositiveButton(text, Handler(listener));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(ButtonNegative, text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(S(textId), handler);
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetNegativeButton(text, Handler(listener));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(ButtonNeutral, text, handler); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(S(textId), handler);
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { d.Items = items; d.ItemHandler = handler; return this; }
            public Builder SetItems(string[] items, IDialogInterfaceOnClickListener listener) => SetItems(items, Handler(listener));
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                d.Items = items; d.CheckedItem = checkedItem; d.SingleChoice = true; d.ItemHandler = handler;
                return this;
            }

            /// <summary>
            /// Create returns the one dialog the builder made when it was constructed, so two calls
            /// give the same object; the platform builder makes a new dialog on each Create.
            /// </summary>
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>A snackbar: its text goes to ActivityHost.Toasts; one with an action is also shown as a dialog whose
    /// positive button is the action.</summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;
        readonly string text;
        readonly global::Android.Views.View parent;
        string actionText;
        Action<global::Android.Views.View> action;

        Snackbar(global::Android.Views.View parent, string text)
        {
            this.parent = parent;
            this.text = text;
            View = new global::Android.Widget.FrameLayout(parent.Context);
        }

        public global::Android.Views.View View { get; }
        public int ActionTextColor { get; private set; }

        /// <summary>
        /// The duration is ignored here, so nothing times out; Material uses it for how long the
        /// snackbar stays on screen.
        /// </summary>
        public static Snackbar Make(global::Android.Views.View view, string text, int duration) => new Snackbar(view, text);
        public static Snackbar Make(global::Android.Views.View view, int resId, int duration) => new Snackbar(view, view.Context.GetString(resId));

        public Snackbar SetAction(string text, Action<global::Android.Views.View> listener) { actionText = text; action = listener; return this; }
        public Snackbar SetAction(int resId, Action<global::Android.Views.View> listener) => SetAction(parent.Context.GetString(resId), listener);
        public Snackbar SetActionTextColor(int color) { ActionTextColor = color; return this; }
        public Snackbar SetActionTextColor(global::Android.Graphics.Color color) => SetActionTextColor(color.ToArgb());

        public void Show()
        {
            global::Android.App.ActivityHost.Toasts.Add(text);
            if (action == null) return;
            var d = new global::Android.App.Dialog(parent.Context) { Title = "Snackbar", Message = text };
            d.Buttons[global::Android.App.Dialog.ButtonPositive] = actionText;
            d.Handlers[global::Android.App.Dialog.ButtonPositive] = (s, e) => action(View);
            d.Show();
        }

        /// <summary>
        /// Empty in this stub, so an action snackbar's dialog stays in ActivityHost.Dialogs;
        /// Material's Dismiss hides the snackbar.
        /// </summary>
        public void Dismiss() { }
    }
}
