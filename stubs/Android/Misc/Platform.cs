// Stand-in for the Android platform (Mono.Android): Android.Text, Android.Net, Android.Webkit, Android.Provider,
// Android.Icu.Text, Android.Views.InputMethods, and the platform's Manifest and Resource constants.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION", Bluetooth = "android.permission.BLUETOOTH",
                BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN", Internet = "android.permission.INTERNET";
        }
    }

    public static class Resource
    {
        public static class Id { public const int Home = 16908332; }
        public static class Attribute { public const int StateEnabled = 16842910, StateChecked = 16842912; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1, TextFlagAutoCorrect = 0x8000, TextFlagAutoComplete = 0x10000, TextFlagImeMultiLine = 0x40000,
        TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90
    }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    /// <summary>HTML to text: line breaks and paragraphs become new lines, other tags are dropped, entities decoded.</summary>
    public static class Html
    {
        /// <summary>
        /// Flags are ignored and no styling spans are made: Android keeps bold, links and the like
        /// as spans, and in legacy mode puts a blank line after each paragraph where this gives one
        /// new line.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            string s = System.Text.RegularExpressions.Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            s = System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "");
            return new SpannableString(System.Net.WebUtility.HtmlDecode(s));
        }
    }

    public enum BreakStrategy { Simple = 0, HighQuality = 1, Balanced = 2 }

    public interface ISpanned : Java.Lang.ICharSequence { }

    /// <summary>Text with styling spans; the stand-in keeps the characters (spans are not drawn).</summary>
    public class SpannableString : Java.Lang.Object, ISpanned
    {
        readonly string s;
        public SpannableString(string source) { s = source ?? ""; Value = s; }
        public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString()) { }
        public int Length() => s.Length;
        public char CharAt(int index) => s[index];
        public IEnumerator<char> GetEnumerator() => s.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => s.GetEnumerator();
        public override string ToString() => s;
    }

    public static class TextUtils
    {
        public static Java.Lang.ICharSequence ConcatFormatted(params Java.Lang.ICharSequence[] text) =>
            new SpannableString(string.Concat(text.Select(t => t?.ToString())));
    }

    public class TextPaint : Paint
    {
        public TextPaint() { }
        public TextPaint(PaintFlags flags) : base(flags) { }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(object editable) { }
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment { AlignNormal = 0, AlignOpposite = 1, AlignCenter = 2 }
        public int Height { get; protected set; }
        public int Width { get; protected set; }
        public abstract void Draw(Canvas canvas);
    }

    /// <summary>Text broken into lines of at most the given width (at spaces, or anywhere in a word too long).</summary>
    public class StaticLayout : Layout
    {
        readonly List<string> lines = new List<string>();
        readonly TextPaint paint;
        readonly float lineHeight;

        StaticLayout(string text, TextPaint paint, int width, float add, float mult)
        {
            this.paint = paint;
            Width = width;
            foreach (string para in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in para.Split(' '))
                {
                    string t = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && TextWidth(paint, t) > width) { lines.Add(line); line = word; }
                    else line = t;
                }
                lines.Add(line);
            }
            Paint.FontMetrics fm = paint.GetFontMetrics();
            lineHeight = (fm.Descent - fm.Ascent) * mult + add;
            Height = (int)Math.Ceiling(lineHeight * lines.Count);
        }

        static int TextWidth(Paint paint, string t)
        {
            var r = new Rect();
            paint.GetTextBounds(t, 0, t.Length, r);
            return r.Width();
        }

        public override void Draw(Canvas canvas)
        {
            Paint.FontMetrics fm = paint.GetFontMetrics();
            for (int i = 0; i < lines.Count; i++) canvas.DrawText(lines[i], 0, i * lineHeight - fm.Ascent, paint);
        }

        public class Builder : Java.Lang.Object
        {
            readonly string text;
            readonly TextPaint paint;
            readonly int width;
            float add, mult = 1;
            Builder(string text, TextPaint paint, int width) { this.text = text; this.paint = paint; this.width = width; }
            public static Builder Obtain(string source, int start, int end, TextPaint paint, int width) => new Builder(source.Substring(start, end - start), paint, width);
            /// <summary>
            /// Alignment and break strategy are ignored, so lines are always drawn from the left;
            /// Android's StaticLayout honours both.
            /// </summary>
            public Builder SetAlignment(Alignment alignment) => this;
            public Builder SetBreakStrategy(BreakStrategy breakStrategy) => this;
            public Builder SetLineSpacing(float spacingAdd, float spacingMult) { add = spacingAdd; mult = spacingMult; return this; }
            public StaticLayout Build() => new StaticLayout(text, paint, width, add, mult);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string s;
        Uri(string s) { this.s = s; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => s;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object { }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public interface IWebResourceRequest { Android.Net.Uri Url { get; } bool IsForMainFrame { get; } }
    public class WebResourceError : Java.Lang.Object { }
    public class WebResourceResponse : Java.Lang.Object { }
    public class SslErrorHandler : Java.Lang.Object
    {
        /// <summary>
        /// Both do nothing here; on Android they go on with or cancel the load that hit the SSL
        /// error.
        /// </summary>
        public void Cancel() { }
        public void Proceed() { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { }
    }

    /// <summary>A web view without a browser engine: it keeps the URL (the host shows it) and reports the page
    /// finished through the UI queue.</summary>
    public class WebView : Android.Widget.FrameLayout
    {
        public WebView(Android.Content.Context context) : base(context) { }
        public WebView(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public string Url { get; private set; }
        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public void StopLoading() { }
        public void LoadUrl(string url)
        {
            Url = url;
            Android.OS.UiQueue.Post(() => { if (Url == url) WebViewClient?.OnPageFinished(this, url); }, 0);
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }

    public class MediaStore : Java.Lang.Object { }
}

namespace Android.Icu.Text
{
    public class CaseMap : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        /// <summary>
        /// Always true, and nothing is shown or hidden; on Android these report whether the request
        /// was taken.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
