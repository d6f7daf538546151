// Stand-in for the Android platform (Mono.Android): Android.Util (attribute sets read from layout XML, metrics, log).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(string namespaceUri, string name);
    }

    /// <summary>The attributes of one element of a layout file.</summary>
    internal class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        internal readonly XElement Element;
        public XmlAttributeSet(XElement element) { Element = element; }
        public int AttributeCount => Element.Attributes().Count();
        public string GetAttributeName(int index) => Element.Attributes().ElementAt(index).Name.LocalName;
        public string GetAttributeValue(string namespaceUri, string name) =>
            Element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
    }

    internal static class AttributeSetExtensions
    {
        public static string Get(this IAttributeSet a, string name) => a.GetAttributeValue("http://schemas.android.com/apk/res/android", name);

        /// <summary>android:id="@+id/x" or "@id/x" as the app's Resource.Id.x.</summary>
        public static int GetIdAttribute(this IAttributeSet a)
        {
            string v = a.Get("id");
            if (v == null) return 0;
            return Android.Content.Res.ResourceTable.Id("Id", v.Substring(v.IndexOf('/') + 1));
        }

        /// <summary>A dimension in pixels ("12dp", "14sp", "3px"); match_parent/wrap_content as -1/-2.</summary>
        public static int Dimension(this IAttributeSet a, string name, int defValue)
        {
            string v = a.Get(name);
            if (v == null) return defValue;
            if (v == "match_parent" || v == "fill_parent") return -1;
            if (v == "wrap_content") return -2;
            if (v.StartsWith("@dimen/")) v = Android.Content.Res.ResourceTable.Value("dimen", v.Substring(7)) ?? "0dp";
            string num = new string(v.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            if (!float.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return defValue;
            string unit = v.Substring(num.Length);
            // Any unit but px, including pt, in and mm, and a number with no unit, is scaled by
            // density as dp; Android converts pt, in and mm by the screen's dpi, so those sizes
            // differ here.
            return (int)Math.Round(unit == "px" ? f : f * DisplayMetrics.Phone.Density);
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The stand-in phone's screen: 1080 x 1920 pixels at 420 dpi.</summary>
        internal static readonly DisplayMetrics Phone = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 2.625f, ScaledDensity = 2.625f, DensityDpi = 420, Xdpi = 420, Ydpi = 420 };
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi / 72;
                case ComplexUnitType.In: return value * metrics.Xdpi;
                case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
                default: return value;
            }
        }
    }

    public static class Log
    {
        /// <summary>Debug lines go to stderr when BRAVODEX_LOG is set, as logcat would hold them.</summary>
        public static int Debug(string tag, string msg)
        {
            // Lines are written only when that variable is set, and 0 is returned; Android writes
            // to logcat and returns the number of bytes written.
            if (!string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("BRAVODEX_LOG"))) Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}
