// Stand-in for the Android platform (Mono.Android): Android.App activities, the application, and ActivityHost,
// the phone's activity back stack that the console host drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The app's context (Application.Context), alive for the whole run.</summary>
        public static Context Context { get; } = new Application();
        public override Context ApplicationContext => this;
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public Application Application => (Application)Android.App.Application.Context;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public ScreenOrientation RequestedOrientation { get; set; }
        public Android.Media.Stream VolumeControlStream { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        internal bool Resumed, Started;

        /// <summary>The content view set by SetContentView (the host lists and taps its views).</summary>
        public View ContentView { get; private set; }

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public void SetContentView(View view)
        {
            ContentView = view;
            view.LayoutParameters ??= new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            if (Resumed) ActivityHost.LayoutContent(this);
        }

        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void RunOnUiThread(Action action)
        {
            if (UiQueue.IsUiThread) action(); else UiQueue.Post(action, 0);
        }

        public virtual void Finish() => ActivityHost.Finish(this);
        public virtual void Recreate() => ActivityHost.Recreate(this);
        public void StartActivityForResult(Intent intent, int requestCode) => ActivityHost.Start(this, intent);

        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        /// <summary>Every permission is granted on this phone: the answer comes back at once through the queue.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            UiQueue.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()), 0);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnLowMemory() { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            View target = ContentView;
            return (target != null && target.DispatchTouchEvent(ev)) || OnTouchEvent(ev);
        }

        internal void DoCreate(Bundle b) => OnCreate(b);
        internal void DoStart() { Started = true; OnStart(); }
        internal void DoRestart() => OnRestart();
        internal void DoResume() { Resumed = true; OnResume(); OnWindowFocusChanged(true); }
        internal void DoPause() { if (Resumed) { Resumed = false; OnWindowFocusChanged(false); OnPause(); } }
        internal void DoStop() { if (Started) { Started = false; OnStop(); } }
        internal void DoDestroy() { IsDestroyed = true; OnDestroy(); }
        internal void DoSave(Bundle b) => OnSaveInstanceState(b);
    }

    public enum Result { Canceled = 0, Ok = -1 }

    /// <summary>The phone's activity stack and what the user sees: the host starts the launcher, reads the current
    /// activity, its dialogs, toasts and outgoing intents, and presses back. Starts and finishes happen through the
    /// UI queue (as the real system does them after the current callback), so run UiQueue.RunPending after acting.</summary>
    public static partial class ActivityHost
    {
        static readonly List<Activity> stack = new List<Activity>();

        static ActivityHost()
        {
            UiQueue.AfterRun = () =>
            {
                LayoutContent(Current);
                foreach (Dialog d in Dialogs.ToArray()) d.LayoutView();
            };
        }

        public static IReadOnlyList<Activity> Stack => stack;
        public static Activity Current => stack.Count == 0 ? null : stack[stack.Count - 1];

        /// <summary>Intents for other apps (web links, e-mail, share, store, system settings), in order.</summary>
        public static List<Intent> OutgoingIntents { get; } = new List<Intent>();
        /// <summary>Toast and snackbar texts shown, in order.</summary>
        public static List<string> Toasts { get; } = new List<string>();
        /// <summary>Dialogs showing now, the last one on top.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();
        /// <summary>The dialog in front: the last one shown over the current activity.</summary>
        public static Dialog TopDialog => Dialogs.LastOrDefault(d => d.Owner == null || d.Owner == Current);

        /// <summary>The activity marked MainLauncher in the app's assembly.</summary>
        public static Type FindLauncher(Assembly app) =>
            app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>Starts an activity of the app as the launcher icon does, and runs the queue until it is shown.</summary>
        public static void Launch(Type activity)
        {
            // as on the phone, .NET's personal folder (SpecialFolder.Personal / MyDocuments) is the app's files folder
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Application.Context.FilesDir.AbsolutePath);
            Start(Application.Context, new Intent(Application.Context, activity).AddFlags(ActivityFlags.NewTask));
            UiQueue.RunPending(0);
        }

        /// <summary>The back key: the top dialog is cancelled, else the activity's OnBackPressed runs.</summary>
        public static void Back()
        {
            if (TopDialog != null)
            {
                if (TopDialog.Cancelable) TopDialog.Cancel();
                return;
            }
            Current?.OnBackPressed();
        }

        internal static void Start(Context from, Intent intent)
        {
            if (intent.Component == null || !typeof(Activity).IsAssignableFrom(intent.Component))
            {
                OutgoingIntents.Add(intent);
                return;
            }
            UiQueue.Post(() => Launch(intent), 0);
        }

        static void Launch(Intent intent)
        {
            Activity below = Current;
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                int at = stack.FindLastIndex(a => a.GetType() == intent.Component);
                if (at >= 0)
                {
                    for (int i = stack.Count - 1; i >= at; i--) Destroy(stack[i], i == stack.Count - 1);
                    below = Current;
                }
            }
            Activity activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            below?.DoPause();
            stack.Add(activity);
            activity.DoCreate(null);
            if (activity.IsFinishing)
            {
                // finished in OnCreate: it never shows, the one below comes back
                Remove(activity);
                if (below != null && below == Current && !below.IsFinishing) below.DoResume();
                return;
            }
            activity.DoStart();
            activity.DoResume();
            LayoutContent(activity);
            if (below != null && stack.Contains(below))
            {
                below.DoSave(new Bundle());
                below.DoStop();
                if (IsNoHistory(below) || (below.Intent?.Flags & ActivityFlags.NoHistory) != 0) { below.IsFinishing = true; Remove(below); }
            }
        }

        static bool IsNoHistory(Activity a) => a.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;

        static void Destroy(Activity a, bool top)
        {
            a.IsFinishing = true;
            a.DoPause();
            a.DoStop();
            Remove(a);
        }

        static void Remove(Activity a)
        {
            stack.Remove(a);
            Dialogs.RemoveAll(d => d.Owner == a);
            if (!a.IsDestroyed) a.DoDestroy();
        }

        internal static void Finish(Activity a)
        {
            if (a.IsFinishing) return;
            a.IsFinishing = true;
            UiQueue.Post(() =>
            {
                if (!stack.Contains(a)) return;
                bool top = a == Current;
                a.DoPause();
                a.DoStop();
                Remove(a);
                if (top && Current != null && !Current.Resumed && !Current.IsFinishing)
                {
                    Current.DoRestart();
                    Current.DoStart();
                    Current.DoResume();
                }
            }, 0);
        }

        internal static void Recreate(Activity a)
        {
            UiQueue.Post(() =>
            {
                int at = stack.IndexOf(a);
                if (at < 0) return;
                bool top = a == Current;
                var saved = new Bundle();
                if (top) a.DoPause();
                a.DoSave(saved);
                if (top) a.DoStop();
                a.DoDestroy();
                Dialogs.RemoveAll(d => d.Owner == a);
                Activity n = (Activity)Activator.CreateInstance(a.GetType(), true);
                n.Intent = a.Intent;
                stack[at] = n;
                n.DoCreate(saved);
                n.DoStart();
                if (top) n.DoResume();
            }, 0);
        }

        /// <summary>Sizes the activity's content to the screen (below a status bar) and lays it out.</summary>
        public static void LayoutContent(Activity a)
        {
            View v = a?.ContentView;
            if (v == null) return;
            var dm = Android.Util.DisplayMetrics.Phone;
            int w = dm.WidthPixels, h = dm.HeightPixels - (int)(24 * dm.Density);
            v.Measure(View.MeasureSpec.MakeMeasureSpec(w, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(h, MeasureSpecMode.Exactly));
            v.Layout(0, 0, w, h);
        }
    }
}
