// Stand-in for the Android platform (Android.Graphics.Color): an ARGB colour value, as Xamarin.Android declares it.
namespace Android.Graphics
{
    public struct Color
    {
        int argb;

        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { argb = ((a & 255) << 24) | ((r & 255) << 16) | ((g & 255) << 8) | (b & 255); }
        public Color(byte r, byte g, byte b) : this((int)r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) : this((int)r, g, b, a) { }

        public byte A { get { return (byte)(argb >> 24); } set { argb = (argb & 0x00FFFFFF) | (value << 24); } }
        public byte R { get { return (byte)(argb >> 16); } set { argb = (int)(argb & 0xFF00FFFF) | (value << 16); } }
        public byte G { get { return (byte)(argb >> 8); } set { argb = (int)(argb & 0xFFFF00FF) | (value << 8); } }
        public byte B { get { return (byte)argb; } set { argb = (int)(argb & 0xFFFFFF00) | value; } }

        public int ToArgb() { return argb; }


        public static implicit operator int(Color c) { return c.argb; }
        /// <summary>Not in Xamarin's Color; ActivityDrawMeasurement casts GetColor's result to uint for SKColor.</summary>
        public static explicit operator uint(Color c) { return unchecked((uint)c.argb); }
        public static bool operator ==(Color a, Color b) { return a.argb == b.argb; }
        public static bool operator !=(Color a, Color b) { return a.argb != b.argb; }
        public override bool Equals(object obj) { return obj is Color c && c.argb == argb; }
        public override int GetHashCode() { return argb; }
        public override string ToString() { return string.Format("#{0:X8}", argb); }

        public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
        public static Color DarkGray { get { return new Color(unchecked((int)0xFF444444)); } }
        public static Color DarkOrange { get { return new Color(unchecked((int)0xFFFF8C00)); } }
        public static Color Gray { get { return new Color(unchecked((int)0xFF888888)); } }
        public static Color GreenYellow { get { return new Color(unchecked((int)0xFFADFF2F)); } }
        public static Color LightCoral { get { return new Color(unchecked((int)0xFFF08080)); } }
        public static Color LightGray { get { return new Color(unchecked((int)0xFFCCCCCC)); } }
        public static Color Red { get { return new Color(unchecked((int)0xFFFF0000)); } }
        public static Color Transparent { get { return new Color(0); } }
        public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
        public static Color Yellow { get { return new Color(unchecked((int)0xFFFFFF00)); } }
    }
}
