// Stand-in for the Android platform (Mono.Android): resources resolved by name through the app's Bravodex.Resource
// classes to the files under the Resources folder (values/*.xml, layout/*.xml, drawable/*, raw/*).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    /// <summary>Looks resource ids up by name (both ways) and reads the resource files.</summary>
    internal static class ResourceTable
    {
        static Type appResource;
        static Dictionary<string, string> values;

        public static string Dir
        {
            get
            {
                string d = System.Environment.GetEnvironmentVariable("BRAVODEX_RES");
                return string.IsNullOrEmpty(d) ? Path.Combine(AppContext.BaseDirectory, "Resources") : d;
            }
        }

        static Type AppResource
        {
            get
            {
                if (appResource == null)
                {
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (a == typeof(ResourceTable).Assembly) continue;
                        appResource = a.GetType("Bravodex.Resource");
                        if (appResource != null) break;
                    }
                }
                return appResource;
            }
        }

        static IEnumerable<FieldInfo> Fields(string kind)
        {
            Type t = AppResource?.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic);
            return t == null ? Enumerable.Empty<FieldInfo>() : t.GetFields(BindingFlags.Public | BindingFlags.Static);
        }

        static readonly Dictionary<string, (Dictionary<int, string> names, Dictionary<string, int> ids)> kinds = new Dictionary<string, (Dictionary<int, string>, Dictionary<string, int>)>();

        static (Dictionary<int, string> names, Dictionary<string, int> ids) Kind(string kind)
        {
            lock (kinds)
            {
                if (!kinds.TryGetValue(kind, out var k))
                {
                    k = (new Dictionary<int, string>(), new Dictionary<string, int>());
                    foreach (FieldInfo f in Fields(kind))
                    {
                        if (!(f.GetValue(null) is int v)) continue;
                        k.names.TryAdd(v, f.Name);
                        k.ids[f.Name] = v;
                    }
                    if (AppResource != null) kinds[kind] = k;
                }
                return k;
            }
        }

        public static string Name(string kind, int id) => Kind(kind).names.TryGetValue(id, out string n) ? n : null;

        public static int Id(string kind, string name) => name != null && Kind(kind).ids.TryGetValue(name, out int v) ? v : 0;

        /// <summary>The name a resource id has in any kind, e.g. for a view id in the host's listing.</summary>
        public static string IdName(int id) => id == 0 ? null : Name("Id", id);

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    string dir = Path.Combine(Dir, "values");
                    if (Directory.Exists(dir))
                    {
                        foreach (string f in Directory.GetFiles(dir, "*.xml"))
                        {
                            foreach (XElement e in XDocument.Load(f).Root.Elements())
                            {
                                string name = (string)e.Attribute("name");
                                if (name != null) values[e.Name.LocalName.Replace("item", (string)e.Attribute("type") ?? "item") + "/" + name] = e.Value;
                            }
                        }
                    }
                }
                return values;
            }
        }

        public static string Value(string kind, string name)
        {
            if (!Values.TryGetValue(kind + "/" + name, out string v)) return null;
            if (v.StartsWith("@") && v.Contains('/'))
            {
                int i = v.IndexOf('/');
                return Value(v.Substring(1, i - 1), v.Substring(i + 1));
            }
            return v;
        }

        public static string GetString(int id)
        {
            string name = Name("String", id);
            string v = name == null ? null : Value("string", name);
            if (v == null) throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return Unescape(v);
        }

        /// <summary>Text of an attribute value from a layout: "@string/x" resolves, other text is kept (unescaped).</summary>
        public static string Text(string v)
        {
            if (v != null && v.StartsWith("@string/")) return Unescape(Value("string", v.Substring(8)) ?? "");
            return v == null ? null : Unescape(v);
        }

        static string Unescape(string v)
        {
            v = v.Trim();
            if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"') v = v.Substring(1, v.Length - 2);
            return v.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\t", "\t").Replace("\\@", "@");
        }

        public static int ParseColor(string v)
        {
            if (v == null) return 0;
            if (v.StartsWith("@color/")) return ParseColor(Value("color", v.Substring(7)));
            // Of the platform colors only white and black are known here. Any other @android:color
            // name gives 0 (transparent), where Android has a value for each.
            if (v.StartsWith("@android:color/"))
                return v.EndsWith("white") ? -1 : v.EndsWith("black") ? unchecked((int)0xFF000000) : 0;
            string h = v.Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
            uint u = Convert.ToUInt32(h, 16);
            if (h.Length == 6) u |= 0xFF000000;
            return unchecked((int)u);
        }

        public static int GetColor(int id)
        {
            string name = Name("Color", id);
            string v = name == null ? null : Value("color", name);
            if (v == null) throw new Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));
            return ParseColor(v);
        }

        /// <summary>The file of a resource in a folder kind (drawable, raw, layout, anim), found by name with any extension.</summary>
        public static string File(string folder, string name)
        {
            if (name == null) return null;
            foreach (string d in Directory.Exists(Dir) ? Directory.GetDirectories(Dir, folder + "*") : new string[0])
            {
                foreach (string f in Directory.GetFiles(d, name + ".*"))
                    if (Path.GetFileNameWithoutExtension(f) == name) return f;
            }
            return null;
        }

        public static string File(string kind, string folder, int id) => File(folder, Name(kind, id));
    }

    public class Resources : Java.Lang.Object
    {
        internal Resources() { }
        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = Android.Util.DisplayMetrics.Phone;
        public string GetString(int id) => ResourceTable.GetString(id);
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // status_bar_height gets the fixed id 1 here. GetDimensionPixelSize turns that id into
            // 24 dp scaled by density, e.g. 72 px at density 3, where Android reads the device's
            // own height.
            if (defPackage == "android" && defType == "dimen" && name == "status_bar_height") return 1;
            // a string the app's resources don't hold has no identifier (0), whatever id an old designer file names
            if (defType == "string" && ResourceTable.Value("string", name) == null) return 0;
            return ResourceTable.Id(char.ToUpper(defType[0]) + defType.Substring(1), name);
        }

        /// <summary>
        /// Any id other than 1 gives 0 here, where Android returns the dimension's size or throws
        /// NotFoundException for an unknown id.
        /// </summary>
        public int GetDimensionPixelSize(int id) => id == 1 ? (int)(24 * DisplayMetrics.Density) : 0;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public int[][] States { get; }
        public int[] Colors { get; }
        public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }
        internal static string Dir
        {
            get
            {
                string res = ResourceTable.Dir;
                string d = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(res).TrimEnd('/')), "Assets");
                return Directory.Exists(d) ? d : Path.Combine(AppContext.BaseDirectory, "Assets");
            }
        }
        public Stream Open(string fileName) => System.IO.File.OpenRead(Path.Combine(Dir, fileName));
    }
}
