/*
 * Maps each VideoItemEnum value to what a video view needs to play it: a raw video resource turned
 * into an android.resource URI, a still drawable, pixel dimensions with their aspect ratio, an
 * instruction text from string resources and whether to loop. All the work happens once, in the
 * constructor, which switches on the requested value and fills the fields; nothing is recomputed
 * afterwards, so settings read during construction, such as GlobalItems.S.FlagUseBLE, are fixed
 * into the item. The constructor needs a Context both for the package name in the URI and for
 * reading strings. Most fields are public and writable, so callers can still change them after
 * construction.
 */
using Android.Content;
using Android.Net;
using Bravodex.Classes;

namespace Bravodex.Model
{
    /// <summary>
    /// Code to implement a video object, used for the VideoView with standard buttons from the
    /// Xamarin Video View. Enables video loops etc and setting of Video URLS etc for the warnings
    /// </summary>
    public class VideoItem
    {        
        /// <summary>
        /// EnumHAndling various video files
        /// </summary>
        #region Enumerations
        public enum VideoItemEnum
        {
            /// <summary>
            /// Only the first member has an explicit value, so the rest count up from 0 in
            /// declaration order: the phone animations are 0 to 4, the Vid members 5 to 11, the
            /// ruler animations 12 to 26 and Calibration 27. If the numeric value is ever stored or
            /// cast from an int, inserting a member anywhere but the end moves every later value
            /// onto a different video.
            /// </summary>
            AniObjectPhone = 0,
            AniSpacePhone,
            AniHeightPhone,
            AniInclinePhone,
            AniAnglePhone,

            /// <summary>
            /// Vid members, like Calibration, get 640 by 360 clips and leave LoopVideo false,
            /// whereas every Ani member uses 640 by 260 and loops.
            /// </summary>
            VidObjectSmallPhone,
            VidObjectLargePhone,
            VidSpaceSmallPhone,
            VidSpaceLargePhone,
            VidHeightPhone,
            VidInclinePhone,
            VidAnglePhone,         


            /// <summary>
            /// The ruler animations share size and looping with the phone animations; their cases
            /// differ only in the raw resource, the still image and which strings make up the text.
            /// </summary>
            AniObjectBravodexE2E,
            AniObjectBravodexP2P,
            AniSpaceBravodex,
            AniHeightBravodex,
            AniInclineBravodex,
            AniAngleBravodex,
            AniThicknessBravodex,
            AniPiperunBravodex,
            AniHLevelBravodex,
            AniVLevelBravodex,
            AniGradientBravodex,
            AniHLevelDistBravodex,
            AniVLevelDistBravodex,
            AniArea2DBravodex,
            AniVolume3DBravodex,
            /// <summary>
            /// Last member, value 27, and the only one outside the Ani and Vid groups; its case
            /// uses the SCREEN_CALIBRATION string rather than a WARNING string as its text.
            /// </summary>
            Calibration


        }       

        #endregion

        /// <summary>
        /// Raw video resource id, private and read only while building uri in the constructor, so
        /// callers reach the clip through uri rather than this id. It stays 0 when the default
        /// branch runs.
        /// </summary>
        private int vidID;

        /// <summary>
        /// The still image resource shown for the video
        /// </summary>
        public int StillID { get; private set; }

        /// <summary>
        /// The video URI handle to load the video with the appropriate ANdroid Content
        /// </summary>
        public Uri uri;

        /// <summary>
        /// Video width..
        /// </summary>
        public int width;

        /// <summary>
        /// Video height..
        /// </summary>
        public int height;

        /// <summary>
        /// Aspect ratio
        /// </summary>
        public float ratio;

        /// <summary>
        /// Set to the requested video
        /// </summary>
        public VideoItemEnum which;

        /// <summary>
        /// Instruction text shown with the video, assembled from string resources in the
        /// constructor; it stays null when the default branch runs, so a reader of this field can
        /// get null.
        /// </summary>
        public string text;

        /// <summary>
        /// The warning may contain additional text
        /// </summary>
        public bool StartTextOnly = false;

        /// <summary>
        /// Flag to indicate the video should loop
        /// </summary>
        public bool LoopVideo = false;

        /// <summary>
        /// Constructor for the Video Items object
        /// </summary>
        /// <param name="context">Android Activity calling the object</param>
        /// <param name="what">What video/URI to pull up</param>
        public VideoItem(Context context, VideoItemEnum what)
        {
            // which keeps the requested value even when the switch falls to default, so it can
            // name a value for which no media was set.
            which = what;
            // Cleared here so that text is null unless a case assigns it.
            text = null;
            // Every member of VideoItemEnum has its own case below; only an undefined value, such
            // as (VideoItemEnum)99, reaches default.
            switch (what)
            {
                // Each case sets the same group of fields in the same order; vidID must be set
                // before uri, because the URI string is built from it.
                case VideoItemEnum.AniObjectPhone:
                    vidID = Resource.Raw.anim_phone_object_tapback2;
                    StillID = Resource.Drawable.stilltapconvesobj4;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    // Both operands are cast to float first; integer division would turn 640/260
                    // into 2 instead of about 2.46.
                    ratio = (float)width / (float)height;
                    // Two resource strings are joined with one space; they are read once here, so
                    // the stored text does not follow later changes to the resources'
                    // configuration.
                    text = context.GetString(Resource.String.WARNING_RULER_HOLD_PHONE) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    // Set only in the Ani cases; the Vid and Calibration cases rely on the field
                    // initializer and so leave LoopVideo false.
                    LoopVideo = true;
                    break;
                // AniSpacePhone, AniHeightPhone, AniInclinePhone and AniAnglePhone differ only in
                // video and still; all four use the two-taps text followed by the engage text.
                case VideoItemEnum.AniSpacePhone:
                    vidID = Resource.Raw.anim_phone_space_tapback2;
                    StillID = Resource.Drawable.stilltabconvespace;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniHeightPhone:
                    vidID = Resource.Raw.anim_phone_height_tapback2;
                    StillID = Resource.Drawable.stilltabconveshi;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniInclinePhone:
                    vidID = Resource.Raw.anim_phone_inc_tapback2;
                    StillID = Resource.Drawable.stilltabconvesinc;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniAnglePhone:
                    vidID = Resource.Raw.anim_phone_angle_tapback2;
                    StillID = Resource.Drawable.stilltappitchin;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;


                // The end-to-end object animation shares the hold-phone text with AniObjectPhone,
                // while the point-to-point case below begins with a different prefix.
                case VideoItemEnum.AniObjectBravodexE2E:
                    vidID = Resource.Raw.anim_ruler_object;
                    StillID = Resource.Drawable.stilltab_conversion_area;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_HOLD_PHONE) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;

                // Only this case prefixes WARNING_LABEL_SMALL_BLE; the engage text after it is the
                // same one the other ruler animations end with.
                case VideoItemEnum.AniObjectBravodexP2P:
                    vidID = Resource.Raw.anim_ruler_object2;
                    StillID = Resource.Drawable.stilltab_conversion_object2;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_LABEL_SMALL_BLE) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;


                // From here through AniVLevelDistBravodex, every ruler case except
                // AniPiperunBravodex builds its text as the two-taps string, a space and the
                // engage string.
                case VideoItemEnum.AniSpaceBravodex:
                    vidID = Resource.Raw.anim_ruler_space2;
                    StillID = Resource.Drawable.stilltab_conversion_space2;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniHeightBravodex:
                    vidID = Resource.Raw.anim_ruler_height2;
                    StillID = Resource.Drawable.stilltoolheight;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniInclineBravodex:
                    vidID = Resource.Raw.anim_ruler_incline;
                    StillID = Resource.Drawable.stilltoolincline;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniAngleBravodex:
                    vidID = Resource.Raw.anim_ruler_angle;
                    StillID = Resource.Drawable.stilltoolangle;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniThicknessBravodex:
                    vidID = Resource.Raw.anim_ruler_thickness;
                    StillID = Resource.Drawable.stilltoolthickness;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                // AniPiperunBravodex, like the area and volume animations below, shows the engage
                // text alone, with no prefix and no joining space.
                case VideoItemEnum.AniPiperunBravodex:
                    vidID = Resource.Raw.anim_ruler_height_construction;
                    StillID = Resource.Drawable.stilltorslealt;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniHLevelBravodex:
                    vidID = Resource.Raw.anim_ruler_hlevel;
                    StillID = Resource.Drawable.stilltoollevelheight;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniVLevelBravodex:
                    vidID = Resource.Raw.anim_ruler_vlevel;
                    StillID = Resource.Drawable.stilltoollevelverty;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniGradientBravodex:
                    vidID = Resource.Raw.anim_ruler_gradient;
                    StillID = Resource.Drawable.stilltoolgradient;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniHLevelDistBravodex:
                    vidID = Resource.Raw.anim_ruler_hlevel_dist;
                    StillID = Resource.Drawable.stilltoolhlevel;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniVLevelDistBravodex:
                    vidID = Resource.Raw.anim_ruler_vlevel_dist;
                    StillID = Resource.Drawable.stilltoolvlevel;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_USE_TWO_TAPS) + " "
                                             + context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                // The area and volume animations likewise drop the two-taps prefix.
                case VideoItemEnum.AniArea2DBravodex:
                    vidID = Resource.Raw.anim_ruler_area2d;
                    StillID = Resource.Drawable.stilltoolarea;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                case VideoItemEnum.AniVolume3DBravodex:
                    vidID = Resource.Raw.anim_ruler_volume;
                    StillID = Resource.Drawable.stilltoolvolume;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 260;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_TOUCH_ENGAGE);
                    LoopVideo = true;
                    break;
                // First of the Vid cases: a height of 360 gives a ratio of 640/360, about 1.78,
                // and LoopVideo keeps its false initial value.
                case VideoItemEnum.VidAnglePhone:
                    vidID = Resource.Raw.vid_phone_angle_tapback;
                    StillID = Resource.Drawable.stilltabconvesangle;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 360;
                    ratio = (float)width / (float)height;
                    // A single resource string with no joining, as in the other Vid cases; only
                    // the large object and large space cases also fill in a placeholder.
                    text = context.GetString(Resource.String.WARNING_RULER_ENGAGE_TAPBACK);

                    break;
                // VidInclinePhone and VidHeightPhone share the engage-tapback text with
                // VidAnglePhone; their stills come from the steps_ drawables instead of the still
                // ones.
                case VideoItemEnum.VidInclinePhone:
                    vidID = Resource.Raw.vid_phone_inc_tapback;
                    StillID = Resource.Drawable.steps_inclevel;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 360;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_ENGAGE_TAPBACK);                   
                    break;
                case VideoItemEnum.VidHeightPhone:
                    vidID = Resource.Raw.vid_phone_height_tapback;
                    StillID = Resource.Drawable.steps_height;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 360;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_RULER_ENGAGE_TAPBACK);                   
                    break;
                case VideoItemEnum.VidObjectSmallPhone:
                    vidID = Resource.Raw.vid_phone_object_tapback_sb;
                    StillID = Resource.Drawable.stilltabconvobjsmall;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 360;
                    ratio = (float)width / (float)height;
                    // The small object and small space videos share WARNING_SMALL_TAPBACK as their
                    // text.
                    text = context.GetString(Resource.String.WARNING_SMALL_TAPBACK);                    
                    break;
                case VideoItemEnum.VidObjectLargePhone:
                    vidID = Resource.Raw.vid_phone_object_tapback;
                    StillID = Resource.Drawable.stilltabconvobjlarge;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 360;
                    ratio = (float)width / (float)height;
                    // The %1 placeholder in WARNING_RULER_COMP_OBJECT becomes "8" when
                    // GlobalItems.S.FlagUseBLE is true at construction and "4" otherwise; the flag
                    // is read only here, so changing it later leaves an existing item's text
                    // unchanged.
                    text = context.GetString(Resource.String.WARNING_RULER_COMP_OBJECT).Replace("%1", GlobalItems.S.FlagUseBLE ? "8" : "4");
                    break;
                case VideoItemEnum.VidSpaceSmallPhone:
                    vidID = Resource.Raw.vid_phone_space_tapback_sm;
                    StillID = Resource.Drawable.stilltabconvspacesmall;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 360;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.WARNING_SMALL_TAPBACK);                    
                    break;
                case VideoItemEnum.VidSpaceLargePhone:
                    vidID = Resource.Raw.vid_phone_space_tapback;
                    StillID = Resource.Drawable.stilltabconvspacelarge;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 360;
                    ratio = (float)width / (float)height;
                    // Same substitution as for VidObjectLargePhone; the two large cases differ
                    // only in video and still.
                    text = context.GetString(Resource.String.WARNING_RULER_COMP_OBJECT).Replace("%1", GlobalItems.S.FlagUseBLE ? "8" : "4");
                    break;
                // Calibration takes the 640 by 360 size of the Vid group and does not loop.
                case VideoItemEnum.Calibration:
                    vidID = Resource.Raw.vid_calibrate;
                    StillID = Resource.Drawable.still_tab_calibr;
                    uri = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + vidID.ToString());
                    width = 640;
                    height = 360;
                    ratio = (float)width / (float)height;
                    text = context.GetString(Resource.String.SCREEN_CALIBRATION);
                    break;
                // Leaves vidID and StillID at 0, uri null, width, height and ratio at 0, text null
                // and LoopVideo false, so the caller receives an object with no playable media
                // rather than an exception.
                default:
                    break;
            }

        }

    }
}
