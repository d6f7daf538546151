using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

using BravaFen;

using Bravodex.Activities;
using Bravodex.Classes;

namespace Bravodex.Views
{
    /// <summary>
    /// A mode tile of the main and tutorial menus: the mode's icon, title and example picture. A tile whose mode
    /// needs the Bravodex module is dimmed (overlay) while the phone is the measuring tool.
    /// </summary>
    public class ModeMenuItem : RelativeLayout
    {
        // modes the phone's own sensors can measure
        private static readonly BravodexModes[] PhoneModes =
        {
            BravodexModes.Distance, BravodexModes.PhoneWidth, BravodexModes.Angle, BravodexModes.Height, BravodexModes.Inclination,
            BravodexModes.Object, BravodexModes.DistanceObject, BravodexModes.Space, BravodexModes.DistanceSpace,
            BravodexModes.HeightMeasurement, BravodexModes.DistanceHeight, BravodexModes.Incline,
            BravodexModes.DistanceIncline, BravodexModes.DistanceAngle
        };

        // modes measured on the drawing screen (several points), the others on the single measurement page
        private static readonly BravodexModes[] DrawModes =
        {
            BravodexModes.AREA_POLYGONAL_2D, BravodexModes.AREA_POLYGONAL, BravodexModes.DIM_MEASUREMENT,
            BravodexModes.TRACE, BravodexModes.TRAJECTORY,
            BravodexModes.CIRCLE_CIRCLE2, BravodexModes.CIRCLE_CIRCLE3, BravodexModes.AngleChain, BravodexModes.Curvature,
            BravodexModes.Trolley2D, BravodexModes.TrolleyTweenShortcut
        };

        private ImageView _icon;
        private ImageView _image;
        private ImageView _iconBravodex;
        private TextView _title;
        private bool _overlay;
        private int _imageId;
        private int _iconId;

        public BravodexModes Mode { get; set; }

        /// <summary>
        /// The feature (subscription) the mode needs; none when empty
        /// </summary>
        public string SubscriptionFeature { get; set; }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public int Icon
        {
            get { return _iconId; }
            set { _iconId = value; _icon.SetImageResource(value); }
        }

        public int Image
        {
            get { return _imageId; }
            set { _imageId = value; _image.SetImageResource(value); }
        }

        public Drawable Image2
        {
            set { _image.SetImageDrawable(value); }
        }

        public ModeMenuItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // the example picture fills the tile; the mode icon and the Bravodex icon sit on top, the title at the foot
            int iconSize = UtilityClass.ConvertDpToPixels(32, context.Resources.DisplayMetrics.Density);

            // Children of a RelativeLayout are drawn in the order they are added, so the picture
            // goes in first and the icons and title added after it stay visible on top of it.
            _image = new ImageView(context);
            AddView(_image, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));

            LinearLayout top = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            _icon = new ImageView(context);
            // Both icons are square at 32 dp and sit side by side at the top.
            top.AddView(_icon, iconSize, iconSize);
            _iconBravodex = new ImageView(context);
            _iconBravodex.SetImageResource(Resource.Drawable.bravodex_icon_small);
            top.AddView(_iconBravodex, iconSize, iconSize);
            LayoutParams lpTop = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            lpTop.AddRule(LayoutRules.AlignParentTop);
            AddView(top, lpTop);

            _title = new TextView(context);
            _title.SetTypeface(GlobalItems.tfAvenirMedium, Android.Graphics.TypefaceStyle.Normal);
            LayoutParams lpTitle = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            lpTitle.AddRule(LayoutRules.AlignParentBottom);
            lpTitle.AddRule(LayoutRules.CenterHorizontal);
            AddView(_title, lpTitle);
        }

        /// <summary>
        /// Whether the phone's sensors can measure this mode (else the Bravodex module is needed)
        /// </summary>
        public bool AllowPhone()
        {
            // Any mode missing from PhoneModes counts as needing the Bravodex module.
            return PhoneModes.Contains(Mode);
        }

        public void SetBravodexIconHidden(bool hidden)
        {
            _iconBravodex.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }

        public void EnableOverlay()
        {
            _overlay = true;
            // Only the tile's opacity shows the dimming; the tile still takes clicks, and
            // ClickModeItem turns them away through _overlay.
            Alpha = 0.35f;
        }

        public void DisableOverlay()
        {
            _overlay = false;
            Alpha = 1f;
        }

        /// <summary>
        /// Starts the mode (or its tutorial) and returns 1, or tells the menu why not:
        /// -1 only the object mode is open yet, -2 the mode needs a Bravodex module and the user has none (learn more),
        /// -3 the mode needs the user's Bravodex module (choose it), -4 the mode needs a subscription.
        /// </summary>
        public int ClickModeItem(bool tutorial)
        {
            // The overlay check comes before the subscription check, so a dimmed tile never
            // reports -4.
            if (_overlay)
            {
                // When only the object mode is open, -1 is returned whatever modules the user has.
                if (GlobalItems.S.FlagObjectOnly)
                    return -1;
                return GlobalItems.Bravodexs.Count == 0 ? -2 : -3;
            }

            // An empty or null SubscriptionFeature skips the feature test altogether.
            if (!string.IsNullOrEmpty(SubscriptionFeature) && !GlobalItems.TestBravodexFeature(SubscriptionFeature))
                return -4;

            // Measurements and the average are kept only when the same mode is picked again;
            // switching modes drops them before the new mode is stored.
            if (GlobalItems.BravodexMode != Mode)
            {
                GlobalItems.ClearMeasurements();
                GlobalItems.AverageM = null;
            }
            // Set before starting the activity or tutorial so the started screen reads the chosen
            // mode.
            GlobalItems.BravodexMode = Mode;

            // The tile must sit in an Activity context, because activity is used below without a
            // null check.
            Activity activity = Context as Activity;
            if (tutorial)
            {
                UtilityClass.StartTutorial(activity, Mode);
            }
            else
            {
                GlobalItems.FlagTutorialMode = false;
                // Draw modes open the drawing screen and every other mode opens the single
                // measurement page.
                activity.StartActivity(DrawModes.Contains(Mode) ? typeof(ActivityDrawMeasurement) : typeof(UniversalBravodexActivity));
            }
            return 1;
        }
    }
}
