// Stand-in for the Android platform (Android.Graphics.Drawables): drawables made from the app's resource files;
// an <animation-list> file gives an AnimationDrawable, a <clip> file a ClipDrawable, a <shape> file a GradientDrawable.
using System.Xml.Linq;

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The resource file the drawable was made from.</summary>
        internal string File { get; private set; }

        public int Level { get; private set; }

        public bool SetLevel(int level)
        {
            bool changed = Level != level;
            Level = level;
            return changed;
        }

        public static Drawable CreateFromPath(string pathName)
        {
            if (pathName == null) return null;
            Drawable d;
            string root = null;
            if (pathName.EndsWith(".xml"))
            {
                try { root = XDocument.Load(pathName).Root.Name.LocalName; } catch (System.Exception) { }
            }
            if (root == "animation-list") d = new AnimationDrawable();
            else if (root == "clip") d = new ClipDrawable();
            else if (root == "shape") d = new GradientDrawable();
            else d = new Drawable();
            d.File = pathName;
            return d;
        }
    }

    public class AnimationDrawable : Drawable
    {
        public bool IsRunning { get; private set; }
        public void Start() { IsRunning = true; }
        public void Stop() { IsRunning = false; }
    }

    public class ClipDrawable : Drawable { }

    public class GradientDrawable : Drawable { }
}

namespace Android.Graphics.Drawables.Shapes
{
    /// <summary>The app only names this namespace in a using; a shape type keeps it declared.</summary>
    public abstract class Shape : Java.Lang.Object { }
}
