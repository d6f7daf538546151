// Stand-in for the Android platform (Mono.Android): Android.Content, Android.Content.PM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1, ClearTop = 0x4000000, NewTask = 0x10000000, MultipleTask = 0x8000000,
        NewDocument = 0x80000, NoHistory = 0x40000000, SingleTop = 0x20000000
    }

    /// <summary>Base of activities and the application: resources, services, preferences, files.</summary>
    public class Context : Java.Lang.Object
    {
        public const string SensorService = "sensor", InputMethodService = "input_method", AudioService = "audio",
            BluetoothService = "bluetooth", LocationService = "location", PrintService = "print";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        static readonly Dictionary<string, string> serviceTypes = new Dictionary<string, string>
        {
            { SensorService, "Android.Hardware.SensorManager" }, { AudioService, "Android.Media.AudioManager" },
            { BluetoothService, "Android.Bluetooth.BluetoothManager" }, { LocationService, "Android.Locations.LocationManager" },
            { PrintService, "Android.Print.PrintManager" }, { InputMethodService, "Android.Views.InputMethods.InputMethodManager" }
        };

        public virtual Resources Resources => PhoneResources;
        internal static readonly Resources PhoneResources = new Resources();
        public virtual string PackageName => PackageManager.ManifestPackage;
        public PackageManager PackageManager { get; } = new PackageManager();
        public AssetManager Assets { get; } = new AssetManager();
        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>Folder of the phone's app data: env BRAVODEX_DATA, else a folder in the temp directory.</summary>
        internal static string DataDir
        {
            get
            {
                string d = System.Environment.GetEnvironmentVariable("BRAVODEX_DATA");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "bravodex-data");
                Directory.CreateDirectory(d);
                return d;
            }
        }

        public Java.IO.File FilesDir
        {
            get
            {
                string d = Path.Combine(DataDir, "files");
                Directory.CreateDirectory(d);
                return new Java.IO.File(d);
            }
        }

        public string GetString(int resId) => ResourceTable.GetString(resId);
        /// <summary>
        /// Only positional %n$s and %n$d become .NET placeholders, so "%2$d of %1$s" turns into
        /// "{1} of {0}". Other Java format specifiers such as %s or %.1f stay as text, where
        /// Android formats them.
        /// </summary>
        public string GetString(int resId, params Java.Lang.Object[] args) =>
            string.Format(System.Text.RegularExpressions.Regex.Replace(GetString(resId), @"%(\d+)\$[sd]", m => "{" + (int.Parse(m.Groups[1].Value) - 1) + "}"), args.Select(a => (object)a?.ToString()).ToArray());
        public Android.Graphics.Color GetColor(int resId) => new Android.Graphics.Color(ResourceTable.GetColor(resId));
        public Android.Graphics.Drawables.Drawable GetDrawable(int resId) => Android.Graphics.Drawables.Drawable.CreateFromPath(ResourceTable.File("Drawable", "drawable", resId));

        /// <summary>
        /// Every permission is granted here with no runtime check, unlike Android, which returns
        /// Denied until the user grants a dangerous permission.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;
        /// <summary>
        /// The empty body grants nothing to the other package, where Android would grant it access
        /// to the URI.
        /// </summary>
        public void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out Java.Lang.Object s) && serviceTypes.TryGetValue(name, out string tn))
                {
                    Type t = typeof(Context).Assembly.GetType(tn);
                    s = t == null ? null : (Java.Lang.Object)Activator.CreateInstance(t, true);
                    services[name] = s;
                }
                return s;
            }
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual void StartActivity(Intent intent) => Android.App.ActivityHost.Start(this, intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND",
            ActionSendMultiple = "android.intent.action.SEND_MULTIPLE", ActionChooser = "android.intent.action.CHOOSER",
            ActionMain = "android.intent.action.MAIN", CategoryDefault = "android.intent.category.DEFAULT",
            ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT",
            ExtraEmail = "android.intent.extra.EMAIL", ExtraCc = "android.intent.extra.CC",
            ExtraStream = "android.intent.extra.STREAM", ExtraIntent = "android.intent.extra.INTENT",
            ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; set; }
        internal Type Component { get; set; }
        internal Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { Extras[name] = value; return this; }
        public Intent PutParcelableArrayListExtra(string name, IList<Android.OS.IParcelable> value) { Extras[name] = value; return this; }
        public bool HasExtra(string name) => Extras.ContainsKey(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out object v) && v is bool b ? b : defaultValue;

        /// <summary>On this phone only the app's own activities resolve; other apps' intents are printed by the host.</summary>
        public Android.Content.ComponentName ResolveActivity(PackageManager pm) => new ComponentName(Package ?? Action);

        public static Intent CreateChooser(Intent target, string title)
        {
            Intent i = new Intent(ActionChooser);
            i.Extras[ExtraIntent] = target;
            i.Extras[ExtraTitle] = title;
            return i;
        }

        public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());

        public override string ToString()
        {
            string s = (Action ?? Component?.Name) + (Data != null ? " " + Data : "") + (Type != null ? " type=" + Type : "") + (Package != null ? " package=" + Package : "");
            foreach (var e in Extras)
            {
                object v = e.Value;
                string vs = v is string[] a ? string.Join(",", a) : v is System.Collections.IEnumerable en && !(v is string) ? string.Join(",", en.Cast<object>()) : v?.ToString();
                s += " " + e.Key.Replace("android.intent.extra.", "") + "=" + vs;
            }
            return s;
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string name) { ClassName = name; }
        public string ClassName { get; }
    }

    public class ClipData : Java.Lang.Object { }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>Preferences kept in a JSON file under the data folder, so settings survive a restart.</summary>
    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string file;
        Dictionary<string, object> map;

        SharedPreferences(string file)
        {
            this.file = file;
            map = new Dictionary<string, object>();
            if (File.Exists(file))
            {
                using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(file));
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    map[p.Name] = p.Value.ValueKind switch
                    {
                        System.Text.Json.JsonValueKind.String => p.Value.GetString(),
                        System.Text.Json.JsonValueKind.Number => p.Value.GetInt32(),
                        _ => (object)p.Value.GetBoolean()
                    };
                }
            }
        }

        internal static SharedPreferences Get(string name)
        {
            lock (open)
            {
                string f = Path.Combine(Context.DataDir, "shared_prefs", name + ".json");
                if (!open.TryGetValue(f, out SharedPreferences p)) open[f] = p = new SharedPreferences(f);
                return p;
            }
        }

        public string GetString(string key, string defValue) => map.TryGetValue(key, out object v) && v is string s ? s : defValue;
        /// <summary>
        /// The editor is the preferences object itself, so a PutString is seen by GetString at
        /// once, before Commit. Android keeps edits apart until commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { map[key] = value; return this; }
        public bool Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(map));
            return true;
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, Locked = 14 }
    [Flags] public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
        public int VersionCode => (int)LongVersionCode;
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public bool Enabled { get; internal set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; internal set; }
    }

    /// <summary>Package facts of the app, read from AndroidManifest.xml copied beside the app.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        static System.Xml.Linq.XElement manifest;
        static bool manifestRead;
        static System.Xml.Linq.XElement Manifest
        {
            get
            {
                if (!manifestRead)
                {
                    manifestRead = true;
                    foreach (string f in new[] { Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"), Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml") })
                        if (File.Exists(f)) { manifest = System.Xml.Linq.XDocument.Load(f).Root; break; }
                }
                return manifest;
            }
        }

        static string Attr(string name)
        {
            System.Xml.Linq.XNamespace a = "http://schemas.android.com/apk/res/android";
            return (string)Manifest?.Attribute(a + name) ?? (string)Manifest?.Attribute(name);
        }

        internal static string ManifestPackage => Attr("package") ?? "com.bravodex";

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known here, and other packages, including those named
            // in BRAVODEX_APPS, throw. Android gives the info of any installed package the app can
            // see.
            if (packageName != ManifestPackage) throw new NameNotFoundException(packageName);
            long.TryParse(Attr("versionCode"), out long code);
            return new PackageInfo { PackageName = packageName, VersionName = Attr("versionName") ?? "1.0", LongVersionCode = code == 0 ? 1 : code };
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != ManifestPackage) throw new NameNotFoundException(packageName);
            return new ApplicationInfo { Enabled = true };
        }

        /// <summary>Other apps on this phone: env BRAVODEX_APPS, "package=mime/type" pairs split by ';' (none when unset);
        /// an intent resolves to those that take its type.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            (System.Environment.GetEnvironmentVariable("BRAVODEX_APPS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Split('=')).Where(a => a.Length == 2 && intent.Type != null && a[1].Trim() == intent.Type)
                .Select(a => new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = a[0].Trim() } }).ToList();

        /// <summary>Bluetooth LE only, and not when BRAVODEX_BLUETOOTH is "none" (a phone without it).</summary>
        public bool HasSystemFeature(string name) => name == FeatureBluetoothLe && !string.Equals(System.Environment.GetEnvironmentVariable("BRAVODEX_BLUETOOTH"), "none", StringComparison.OrdinalIgnoreCase);
    }
}
