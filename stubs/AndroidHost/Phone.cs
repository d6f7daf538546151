// Stand-in for the phone: the host that starts the app's launcher activity on the Android stand-in (stubs/Android)
// and acts on its screen as a person would, one command at a time (see Program.cs). Tests drive the same Phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SkiaSharp;
using SkiaSharp.Views.Android;

namespace AndroidHost
{
    /// <summary>A command the phone cannot carry out (no such view, no dialog...): the app did nothing.</summary>
    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    public class Phone
    {
        const string Commands = "screen, tap ID [X Y], longtap ID, type ID TEXT, item ID N [CHILDID], scroll ID DX, swipe ID left|right, dialog positive|negative|neutral|N, back, wait MS, motion FILE, draw ID FILE.png, quit";

        readonly Assembly app;
        readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        readonly Dictionary<int, string> idNames = new Dictionary<int, string>();
        int toastsShown, intentsShown;

        /// <summary>The phone with the app (assembly Bravodex) installed.</summary>
        public Phone() : this(Assembly.Load("Bravodex")) { }

        public Phone(Assembly app)
        {
            this.app = app;
            // view ids by name both ways, from the app's Resource.Id
            Type t = app.GetType(app.GetName().Name + ".Resource+Id");
            if (t != null)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (f.GetValue(null) is int v) { ids[f.Name] = v; idNames.TryAdd(v, f.Name); }
                }
            }
        }

        /// <summary>Set by the quit command.</summary>
        public bool Quit { get; private set; }
        public Activity Current => ActivityHost.Current;

        // The phone's one UI thread: the app's callbacks and the UI queue run there, whoever calls the phone.
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly Thread ui = StartUiThread();

        static Thread StartUiThread()
        {
            var t = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                foreach (Action a in work.GetConsumingEnumerable()) a();
            }, 16 << 20) { IsBackground = true, Name = "phone UI" };
            t.Start();
            return t;
        }

        /// <summary>The UI thread's context: the app's code after an await goes on on the UI queue, as on Android.</summary>
        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiQueue.Post(() => d(state), 0);
        }

        /// <summary>Runs f on the UI thread and waits for it.</summary>
        public static T OnUi<T>(Func<T> f)
        {
            if (Thread.CurrentThread == ui) return f();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Starts the launcher activity, as the app's icon does. What a previous start left on the stand-in
        /// (activities, dialogs, queued work) goes first; what the app itself keeps in memory is the caller's to clear.</summary>
        public string Start() => OnUi(() =>
        {
            Type launcher = ActivityHost.FindLauncher(app) ?? throw new PhoneException("no activity has MainLauncher = true in " + app.GetName().Name);
            if (ActivityHost.Stack.Count > 0)
            {
                UiQueue.RemoveAll();
                foreach (Activity a in ActivityHost.Stack.ToArray()) a.Finish();
                Guard(() => { UiQueue.RunPending(0); return ""; });
                (ActivityHost.Stack as IList<Activity>)?.Clear();
            }
            UiQueue.RemoveAll();
            ActivityHost.Dialogs.Clear();
            ActivityHost.Toasts.Clear();
            ActivityHost.OutgoingIntents.Clear();
            toastsShown = intentsShown = 0;
            Quit = false;
            return Guard(() => { ActivityHost.Launch(launcher); return "started " + launcher.Name; }) + "\nnow " + Name(ActivityHost.Current);
        });

        /// <summary>Carries out one command line and then the UI queue's pending work; returns what the phone shows
        /// ("error: ..." when the command cannot be done, "crash: ..." when the app threw).</summary>
        public string Run(string line) => OnUi(() =>
        {
            string[] p = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return "";
            Activity before = ActivityHost.Current;
            Dialog dialogBefore = ActivityHost.TopDialog;
            string result = Guard(() => Do(p, line));
            result += Guard(() => { UiQueue.RunPending(0); return ""; });
            if (ActivityHost.Current != before) result += "\nnow " + Name(ActivityHost.Current);
            Dialog d = ActivityHost.TopDialog;
            if (d != null && d != dialogBefore) result += "\ndialog " + Quote(d.Title ?? d.Message);
            return result;
        });

        static string Guard(Func<string> f)
        {
            try { return f(); }
            catch (PhoneException e) { return "error: " + e.Message; }
            catch (Exception e)
            {
                // the app's part of the trace, up to where the host called in
                return "crash: " + string.Join("\n", e.ToString().Split('\n').TakeWhile(l => !l.Contains(" AndroidHost.Phone.")));
            }
        }

        string Do(string[] p, string line)
        {
            switch (p[0].ToLowerInvariant())
            {
                case "screen": return Screen();
                case "tap": return Tap(Find(Arg(p, 1)), p.Length > 2 ? new[] { Pixels(p, 2), Pixels(p, 3) } : null) ? "ok" : "ok (nothing handled the tap)";
                case "longtap":
                    // a view that takes no long tap leaves it to its parent (e.g. a list row's label), as on a phone
                    for (View at = Usable(Find(Arg(p, 1))); at != null; at = at.Parent) if (at.PerformLongClick()) return "ok";
                    return "ok (nothing handled the long tap)";
                case "type":
                    {
                        // "-": the text box the app made in code (no id) in the open dialog; a number picker turns to N
                        View target = Arg(p, 1) == "-" ? All(ActivityHost.TopDialog?.View ?? throw new PhoneException("no dialog view is open")).OfType<EditText>().FirstOrDefault()
                            ?? throw new PhoneException("the dialog has no text box") : Usable(Find(Arg(p, 1)));
                        if (target is NumberPicker np && int.TryParse(Rest(line, 2), out int n)) { np.Pick(n); return "ok"; }
                        TextView v = target as TextView ?? throw new PhoneException(p[1] + " takes no text");
                        v.RequestFocus();
                        v.Text = Rest(line, 2);
                        return "ok";
                    }
                case "item": return Item(p);
                case "dialog": return Answer(Arg(p, 1));
                case "back": ActivityHost.Back(); return "ok";
                case "wait":
                    if (!int.TryParse(Arg(p, 1), out int ms) || ms < 0) throw new PhoneException("wait MS");
                    UiQueue.RunPending(ms);
                    return "ok";
                case "draw": return Draw(Find(Arg(p, 1)), Rest(line, 2));
                case "scroll":
                    {
                        // a finger drags the view's content DX pixels (a HorizontalScrollView ruler); it stops at the start
                        View v = Usable(Find(Arg(p, 1)));
                        if (!int.TryParse(Arg(p, 2), out int dx)) throw new PhoneException("scroll ID DX");
                        v.ScrollTo(Math.Max(0, v.ScrollX + dx), v.ScrollY);
                        return "ok";
                    }
                case "swipe":
                    {
                        // a finger drags across the view's middle, 200 pixels to the left or right (e.g. the guide's next/back)
                        View v = Usable(Find(Arg(p, 1)));
                        string way = Arg(p, 2);
                        if (way != "left" && way != "right") throw new PhoneException("swipe ID left|right");
                        float x = v.Width / 2f, y = v.Height / 2f;
                        long t = UiQueue.Now;
                        v.DispatchTouchEvent(MotionEvent.Obtain(t, t, MotionEventActions.Down, x, y, 0));
                        v.DispatchTouchEvent(MotionEvent.Obtain(t, t + 150, MotionEventActions.Up, x + (way == "left" ? -200 : 200), y, 0));
                        return "ok";
                    }
                case "motion":
                    {
                        // the person moves the phone as the recording FILE says, from the next time the app starts its sensors
                        string file = Rest(line, 1);
                        if (!File.Exists(file)) throw new PhoneException("motion FILE: no file " + file);
                        System.Environment.SetEnvironmentVariable("BRAVODEX_PHONE_DATA", Path.GetFullPath(file));
                        return "ok";
                    }
                case "quit": Quit = true; return "bye";
                default: throw new PhoneException("unknown command " + p[0] + " (" + Commands + ")");
            }
        }

        static string Arg(string[] p, int i) => i < p.Length ? p[i] : throw new PhoneException("missing argument (" + Commands + ")");

        static float Pixels(string[] p, int i) => float.TryParse(Arg(p, i), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new PhoneException("tap ID [X Y]");

        /// <summary>The line after its first n words, spaces kept.</summary>
        static string Rest(string line, int n)
        {
            string s = line.TrimStart();
            for (int i = 0; i < n; i++)
            {
                int sp = s.IndexOfAny(new[] { ' ', '\t' });
                s = sp < 0 ? "" : s.Substring(sp).TrimStart();
            }
            return s;
        }

        static IEnumerable<View> All(View v)
        {
            yield return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (View c in All(g.GetChildAt(i))) yield return c;
        }

        public int Id(string name) => ids.TryGetValue(name, out int id) ? id : throw new PhoneException("no view id " + name);

        /// <summary>The view with this id name in the open dialog's view or the current activity, a shown one first.</summary>
        public View Find(string name)
        {
            int id = Id(name);
            View[] found = new[] { ActivityHost.TopDialog?.View, ActivityHost.Current?.ContentView }
                .Where(r => r != null).SelectMany(All).Where(v => v.Id == id).ToArray();
            return found.FirstOrDefault(v => v.IsShown) ?? found.FirstOrDefault() ?? throw new PhoneException(name + " is not on the screen");
        }

        View Usable(View v)
        {
            if (!v.IsShown) throw new PhoneException(NameOf(v) + " is not shown");
            if (!v.Enabled) throw new PhoneException(NameOf(v) + " is disabled");
            return v;
        }

        /// <summary>A finger taps the view's middle, or X Y (pixels from its top left corner): its touch handling, else its
        /// click; a view that takes neither (a label in a card) leaves the tap to its parent, as on a phone.</summary>
        bool Tap(View v, float[] point = null)
        {
            Usable(v);
            float x = point?[0] ?? v.Width / 2f, y = point?[1] ?? v.Height / 2f;
            for (View at = v; at != null; at = at.Parent)
            {
                long t = UiQueue.Now;
                bool down = at.DispatchTouchEvent(MotionEvent.Obtain(t, t, MotionEventActions.Down, x, y, 0));
                bool up = at.DispatchTouchEvent(MotionEvent.Obtain(t, t + 80, MotionEventActions.Up, x, y, 0));
                if (down || up) return true;
                if (at.PerformClick() || at.Clickable || at is Button) return true;
                x += at.Left - (at.Parent?.ScrollX ?? 0);
                y += at.Top - (at.Parent?.ScrollY ?? 0);
            }
            return false;
        }

        string Item(string[] p)
        {
            View list = Usable(Find(Arg(p, 1)));
            if (!int.TryParse(Arg(p, 2), out int n)) throw new PhoneException("item ID N [CHILDID]");
            View row = (list as ViewGroup)?.GetChildAt(n) ?? throw new PhoneException(p[1] + " has no row " + n);
            if (p.Length > 3)
            {
                int child = Id(p[3]);
                row = All(row).FirstOrDefault(v => v.Id == child) ?? throw new PhoneException("row " + n + " of " + p[1] + " has no " + p[3]);
            }
            return Tap(row) ? "ok" : "ok (nothing handled the tap)";
        }

        static string Answer(string which)
        {
            Dialog d = ActivityHost.TopDialog ?? throw new PhoneException("no dialog is open");
            int w = which == "positive" ? Dialog.ButtonPositive : which == "negative" ? Dialog.ButtonNegative : which == "neutral" ? Dialog.ButtonNeutral
                : int.TryParse(which, out int n) && n >= 0 ? n : throw new PhoneException("dialog positive|negative|neutral|N");
            if (w < 0 && !d.Buttons.ContainsKey(w)) throw new PhoneException("the dialog has no " + which + " button");
            if (w >= 0 && (d.Items == null || w >= d.Items.Length)) throw new PhoneException("the dialog has no item " + w);
            d.Press(w);
            return "ok";
        }

        /// <summary>Renders the view (and its children) onto a white bitmap of its size and saves it as PNG.</summary>
        static string Draw(View v, string file)
        {
            if (file.Length == 0) throw new PhoneException("draw ID FILE.png");
            if (v.Width <= 0 || v.Height <= 0) throw new PhoneException("the view has no size on the screen");
            Android.Graphics.Bitmap bitmap;
            using (var sk = new SKBitmap(v.Width, v.Height))
            {
                sk.Erase(SKColors.White);
                bitmap = sk.ToBitmap();
            }
            // View.Draw(Canvas) is internal to the stand-in (public on a phone): reached by reflection
            typeof(View).GetMethod("Draw", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(Android.Graphics.Canvas) })
                .Invoke(v, new object[] { new Android.Graphics.Canvas(bitmap) });
            using (FileStream s = File.Create(file)) bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, s);
            return "ok " + v.Width + "x" + v.Height + " " + Path.GetFullPath(file);
        }

        /// <summary>The current activity and its shown views, the open dialog, and the toasts and outgoing intents
        /// since the last screen.</summary>
        string Screen()
        {
            var sb = new StringBuilder();
            Activity a = ActivityHost.Current;
            sb.Append("activity ").Append(Name(a));
            if (ActivityHost.Stack.Count > 1) sb.Append("  (stack: ").Append(string.Join(" > ", ActivityHost.Stack.Select(Name))).Append(')');
            sb.Append('\n');
            if (a?.ContentView != null) List(sb, a.ContentView, "  ");
            Dialog d = ActivityHost.TopDialog;
            if (d != null)
            {
                sb.Append("dialog ").Append(Quote(d.Title)).Append(' ').Append(Quote(d.Message)).Append('\n');
                foreach (var b in d.Buttons.OrderBy(b => -b.Key))
                    sb.Append("  button ").Append(b.Key == Dialog.ButtonPositive ? "positive" : b.Key == Dialog.ButtonNegative ? "negative" : "neutral").Append(' ').Append(Quote(b.Value)).Append('\n');
                for (int i = 0; d.Items != null && i < d.Items.Length; i++)
                    sb.Append("  item ").Append(i).Append(' ').Append(Quote(d.Items[i])).Append(i == d.CheckedItem ? " checked" : "").Append('\n');
                if (d.View != null) List(sb, d.View, "  ");
            }
            for (; toastsShown < ActivityHost.Toasts.Count; toastsShown++) sb.Append("toast ").Append(Quote(ActivityHost.Toasts[toastsShown])).Append('\n');
            for (; intentsShown < ActivityHost.OutgoingIntents.Count; intentsShown++) sb.Append("intent ").Append(ActivityHost.OutgoingIntents[intentsShown]).Append('\n');
            return sb.ToString().TrimEnd('\n');
        }

        void List(StringBuilder sb, View v, string indent)
        {
            if (v.Visibility != ViewStates.Visible) return;
            string line = Describe(v);
            if (line != null) sb.Append(indent).Append(line).Append('\n');
            if (!(v is ViewGroup g)) return;
            bool rows = g is RecyclerView;
            for (int i = 0; i < g.ChildCount; i++)
            {
                if (rows) sb.Append(indent).Append("  row ").Append(i).Append('\n');
                List(sb, g.GetChildAt(i), rows ? indent + "    " : indent);
            }
        }

        /// <summary>One view: id name ("-" for none), type, text and state; null for an unnamed view without text.</summary>
        string Describe(View v)
        {
            idNames.TryGetValue(v.Id, out string name);
            string text = v is TextView t ? t.Text : Title(v);
            if (name == null && string.IsNullOrEmpty(text)) return null;
            var s = new StringBuilder(name ?? "-").Append(' ').Append(v.GetType().Name);
            if (!string.IsNullOrEmpty(text)) s.Append(' ').Append(Quote(text));
            else if (v is TextView h && !string.IsNullOrEmpty(h.Hint)) s.Append(" hint ").Append(Quote(h.Hint));
            if (v is CompoundButton c) s.Append(c.Checked ? " checked" : " unchecked");
            if (v is NumberPicker np) s.Append(" value=").Append(np.Value);
            if (v is ProgressBar pb && !pb.Indeterminate) s.Append(" progress=").Append(pb.Progress).Append('/').Append(pb.Max);
            if (v is RecyclerView r) s.Append(' ').Append(r.ChildCount).Append(" rows");
            if (!v.Enabled) s.Append(" disabled");
            return s.ToString();
        }

        /// <summary>The title an app's own view shows (e.g. a mode tile), when it has one.</summary>
        static string Title(View v)
        {
            try { return v.GetType().GetProperty("Title", BindingFlags.Public | BindingFlags.Instance)?.GetValue(v) as string; }
            catch (Exception) { return null; }
        }

        string NameOf(View v) => idNames.TryGetValue(v.Id, out string n) ? n : v.GetType().Name;

        static string Name(Activity a) => a == null ? "(none)" : a.GetType().Name;

        static string Quote(string s)
        {
            s = (s ?? "").Replace("\r", "").Replace("\n", "\\n");
            return "\"" + (s.Length > 120 ? s.Substring(0, 117) + "..." : s) + "\"";
        }
    }
}
