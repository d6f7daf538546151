/*
 * Draws a translucent dark overlay over its whole area, with a rounded hole around a target view,
 * a rounded message box, a curved arrow from the box to the target and a "Got it" button.
 * SetTarget stores the target and its options, and once the view has a size it sorts the target
 * into a screen region, places the message box and shrinks the text until it fits. OnSizeChanged
 * feeds DoSizeCalcs, which lays out the button and then replays SetTarget with the stored
 * arguments. Touches go from OnTouch to a GestureDetector wrapping a SwipeDetector, which raises
 * OnNext/OnBack or clicks the target. FadeAway animates every paint to transparent, then hides the
 * view and raises OnDoneFading.
 */
namespace Bravodex.Views
{
    using Android.Animation;
    using Android.Content;
    using Android.Graphics;
    using Android.Text;
    using Android.Util;
    using Android.Views;
    using Bravodex.Classes;
    using System;
    using Android.Views.Animations;

    public class GuideView : View, View.IOnTouchListener, ValueAnimator.IAnimatorUpdateListener, Animator.IAnimatorListener
    {
        /// <summary>
        /// Numbering starts at 1, so Back is 2 and Traverse is 5, and no member has the value zero.
        /// </summary>
        public enum GuideAction { GotIt = 1, Back, Next, DoneFade, Traverse }

        private Context context;

        /// <summary>
        /// Both are set by OnSizeChanged and stay zero until the first layout; SetTarget and
        /// DoSizeCalcs do no geometry work while either is zero.
        /// </summary>
        private float width;   // determined by view layout passed to OnTouch
        private float height;  // determined by view layout passed to OnTouch

        /// <summary>
        /// Selects the arrow drawn in OnDraw: 0 or 1 point up, 2 or 3 point down, 4 points left, 5
        /// points right, and 100 (landscape, target in neither half) matches no arrow.
        /// </summary>
        private int targetType;
        private View targetView;
        /// <summary>
        /// Rebuilt in OnDraw from the target view padded by windowTightness, so the hole and arrows
        /// follow the target if it moves between frames.
        /// </summary>
        private RectF target;
        private float targetRX;
        private float targetRY;

        private int windowTightness;
        /// <summary>
        /// Percentages (0 to 100) along the target's width in portrait and along its height in
        /// landscape, kept so DoSizeCalcs can replay SetTarget after a resize.
        /// </summary>
        private int arrowUserP;
        private int arrowUserL;

        /// <summary>
        /// Arrow end point as percentages of the adjusted target rectangle; -1 means no arrow,
        /// because OnDraw only draws one when both are within 0 to 100. For example, 50 and 100 put
        /// the tip at the middle of the target's bottom edge.
        /// </summary>
        private int arrowX = -1;
        private int arrowY = -1;

        /// <summary>
        /// bPrevCX is two thirds of the button size in pixels and bNextCX mirrors it from the right
        /// edge; both act as side margins for the portrait message box and the Got It button, and
        /// bNextPrevCY is the vertical middle.
        /// </summary>
        private float bNextCX;
        private float bPrevCX;
        private float bNextPrevCY;
        private float bRadius;
        private float bGotItYTextOfs;

        /// <summary>
        /// Hit area and drawn rectangle of the Got It button; SetTarget may move it up under the
        /// status bar when it overlaps the target.
        /// </summary>
        private RectF bGotItRectF;

        private RectF rectText;
        private float textYOfs;

        private float gotItX1;
        private float gotItX2;
        private float gotItY1;
        private float gotItY2;

        /// <summary>
        /// Target frame grown by 6 px on every side, used only as the tap area that forwards clicks
        /// to the target view.
        /// </summary>
        private float tgtX1;
        private float tgtX2;
        private float tgtY1;
        private float tgtY2;

        private int statusBarHeight;

        private Paint paintBack;
        private Paint paintButtonBack;

        private Paint paintLines;

        private TextPaint paintButtonText;
        private TextPaint paintButtonGotItText;

        private TextPaint paintText;

        /// <summary>
        /// At 1 the arrow ends on the target edge; smaller values push the end point out by bRadius
        /// * (1 - closeness), e.g. 0.5 with bRadius 60 moves it 30 px away.
        /// </summary>
        private float closeness = 1.0f;

        private float textSizeBackNext = 100.0f;
        private float textSizeGotIt = 70.0f;
        private float textSizeText = 126.0f;

        private AnimatorSet fadeAniSet;

        private String Message = "";
        private StaticLayout MSL;
        private int TextWidth = -1;
        private int TextHeight = -1;

        /// <summary>
        /// Starts true and is cleared only by Initialize, so a view built through the JNI
        /// constructor skips OnSizeChanged, OnVisibilityChanged and OnDraw work.
        /// </summary>
        private bool NotReady = true;

        /// <summary>
        /// Set at the end of DoSizeCalcs; until then OnDraw paints only the overlay and hole.
        /// </summary>
        private bool flagReadyToDraw = false;

        private GestureDetector gestureDetect;
        private SwipeDetector swipeDetect;

        private String sGotIt;

        public EventHandler<EventArgs> OnBack;
        public EventHandler<EventArgs> OnNext;
        public EventHandler<EventArgs> OnGotIt;
        public EventHandler<EventArgs> OnDoneFading;

        private bool _tapThrough; // Whether what is tapped gets through to target view
        private bool _forceTap;   // Whether want to force location guidance

        public GuideView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize(context);
        }

        public GuideView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.Initialize(context);
        }

        /// <summary>
        /// This constructor does not call Initialize, so NotReady stays true and the paints,
        /// detector and context stay unset.
        /// </summary>
        public GuideView(IntPtr a, Android.Runtime.JniHandleOwnership b) : base(a, b)
        {
        }

        /// <summary>
        /// context must be stored before ResetPaintColours, which reads a string resource through
        /// it; the initial target rectangle is replaced in OnDraw once a target view is set.
        /// </summary>
        void Initialize(Context context)
        {
            NotReady = false;

            this.context = context;

            targetType = 1;
            target = new RectF(250, 400, 500, 750);
            targetRX = 16;
            targetRY = 16;

            this.ResetPaintColours(true);

            gestureDetect = this.MakeGestureDetector(context);
            SetOnTouchListener(this);
        }

        /// <summary>
        /// Builds a fresh SwipeDetector, wires its events and wraps it as the listener of a new
        /// GestureDetector; the previous SwipeDetector is disposed first, ignoring any exception
        /// from that disposal. Left and right swipes map to OnNext and OnBack unless _forceTap
        /// demands a tap on the target.
        /// </summary>
        GestureDetector MakeGestureDetector(Context context)
        {
            if (swipeDetect != null)
            {
                try
                {
                    swipeDetect.Dispose();
                    swipeDetect = null;
                }
                catch (Exception)
                {
                }
            }
            
            swipeDetect = new SwipeDetector(this);

            swipeDetect.OnSwipeLeft += (s, e) =>
            {
                if (!_forceTap)
                {
                    this.OnNext?.Invoke(this, e);
                }
            };

            swipeDetect.OnSwipeRight += (s, e) =>
            {
                if (!_forceTap)
                {
                    this.OnBack?.Invoke(this, e);
                }
            };

            swipeDetect.OnSingleTapEvent += (s, e) =>
            {
                float tx = e.GetX();
                float ty = e.GetY();

                try
                {
                    // A tap on Got It raises OnNext, the same event as a left swipe. Before the
                    // first size calculation bGotItRectF is null; the resulting exception lands in
                    // the general catch below.
                    if (bGotItRectF.Contains(tx, ty) && !_forceTap)
                    {
                        this.OnNext?.Invoke(this, new EventArgs());
                    }
                    else
                    {
                        // Taps inside the padded target frame are forwarded as a click only when
                        // tap-through is on; other taps do nothing.
                        if (tx >= tgtX1 && tx <= tgtX2 && ty >= tgtY1 && ty <= tgtY2 && _tapThrough)
                        {
                            targetView.CallOnClick();
                        }
                    }
                }
                catch (System.ObjectDisposedException ode)
                {
                    // After logging, geometry is recomputed; DoSizeCalcs returns at once while the
                    // size is still zero.
                    BravodexAnalytics.HandleException("GuideView", "OnTouch", ode);

                    this.DoSizeCalcs();
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("GuideView", "OnTouch", ex);

                    this.DoSizeCalcs();
                }
            };

            return new GestureDetector(context, swipeDetect);
        }

        /// <summary>
        /// Recreates all six paints, which restores opaque colours after FadeAway has animated the
        /// old ones to transparent. Text sizes come from the stored size fields, which DoSizeCalcs
        /// updates, so fitted button sizes survive a rebuild.
        /// </summary>
        public void ResetPaintColours(bool fullReset = false)
        {
            // Setup paint container: Background bar and frame
            paintBack = new Paint(PaintFlags.AntiAlias);
            paintBack.SetStyle(Paint.Style.Fill);

            paintButtonBack = new Paint(PaintFlags.AntiAlias);
            paintButtonBack.SetStyle(Paint.Style.Fill);

            paintButtonText = new TextPaint(PaintFlags.AntiAlias);
            paintButtonText.SetStyle(Paint.Style.FillAndStroke);
            paintButtonText.TextAlign = Paint.Align.Center;
            paintButtonText.SetTypeface(GlobalItems.tfAvenirMedium);
            paintButtonText.TextSize = textSizeBackNext;

            paintButtonGotItText = new TextPaint(PaintFlags.AntiAlias);
            paintButtonGotItText.SetStyle(Paint.Style.FillAndStroke);
            paintButtonGotItText.TextAlign = Paint.Align.Center;
            paintButtonGotItText.SetTypeface(GlobalItems.tfAvenirMedium);
            paintButtonGotItText.TextSize = textSizeGotIt;

            paintLines = new Paint(PaintFlags.AntiAlias);
            paintLines.SetStyle(Paint.Style.Stroke);
            // Lines and arrowheads are stroked 4 dp wide with round caps.
            paintLines.StrokeWidth = UtilityClass.ConvertDpToPixels(4, this.Resources.DisplayMetrics.Density); ;
            paintLines.StrokeCap = Paint.Cap.Round;

            paintText = new TextPaint(PaintFlags.AntiAlias);
            paintText.SetStyle(Paint.Style.FillAndStroke);
            paintText.TextAlign = Paint.Align.Center;
            paintText.SetTypeface(GlobalItems.tfAvenirMedium);
            paintText.TextSize = textSizeText;

            // Alpha is assigned after Color because assigning an ARGB colour replaces the alpha as
            // well.
            paintBack.Color = Color.Black;
            paintBack.Alpha = 160;

            paintButtonBack.Color = Color.DarkGray;
            paintButtonBack.Alpha = 160;

            paintButtonText.Color = Color.White;
            paintButtonGotItText.Color = Color.White;

            paintLines.Color = Color.White;

            paintText.Color = Color.White;

            sGotIt = context.GetString(Resource.String.textGotIt);
        }

        /// <summary>
        /// All arguments are stored before any check so that DoSizeCalcs can replay this call after
        /// a resize; a null view or a zero size leaves only the stored values changed. Portrait
        /// (width &lt; height) chooses among four vertical regions, and landscape chooses the left
        /// or right half.
        /// </summary>
        public void SetTarget(View v, string message, int arrowP, int arrowL, float _closeness, bool tapThrough = false, bool forceTap = false, float cornerRadius = 16, int windowTightness = 4)
        {
            this.targetView = v;
            this.Message = message;
            this.closeness = _closeness;
            this.windowTightness = windowTightness;
            this.arrowUserL = arrowL;
            this.arrowUserP = arrowP;
            this._tapThrough = tapThrough;
            this._forceTap = forceTap;
            this.targetRX = cornerRadius;
            this.targetRY = cornerRadius;

            if (v == null)
            {
                return;
            }

            if (width > 0 && height > 0 && width < height)
            {
                // Setup button position
                bGotItRectF = new RectF(gotItX1, gotItY1, gotItX2, gotItY2);

                // Decide where the target is located
                RectF tframe = GetTargetFrame(v, 0);

                // Quick hack to get rid of any piece of target filtering through
                tgtX1 = tframe.Left - 6;
                tgtX2 = tframe.Right + 6;
                tgtY1 = tframe.Top - 6;
                tgtY2 = tframe.Bottom + 6;

                // Example with height 2000 and bRadius 60: the middle is 1000, the large buffer 75
                // and the small one 120, so rl spans 0 to 925, rb 0 to 1075, rt 1075 to 2000 and
                // rt2 880 to 2000. A target from 100 to 300 is type 0, one from 900 to 1050 is
                // type 1, one from 1200 to 1400 is type 2, and one from 950 to 1150 falls through
                // to rt2 as type 3.
                float bufferDeltaYLarge = bRadius * 1.25f;
                float bufferDeltaYSmall = bRadius * 2.0f;

                RectF rl = new RectF() {
                    Left = 0,
                    Right = width,
                    Top = 0,
                    Bottom = bNextPrevCY - bufferDeltaYLarge
                };

                RectF rb = new RectF()
                {
                    Left = 0,
                    Right = width,
                    Top = 0,
                    Bottom = bNextPrevCY + bufferDeltaYLarge
                };

                RectF rt = new RectF() {
                    Left = 0, 
                    Right = width, 
                    Top = bNextPrevCY + bufferDeltaYLarge, 
                    Bottom = height
                };

                RectF rt2 = new RectF()
                {
                    Left = 0,
                    Right = width,
                    Top = bNextPrevCY - bufferDeltaYSmall,
                    Bottom = height
                };

                // Setup textbox position
                RectF rtext = new RectF() {
                    Left = bPrevCX + bRadius,
                    Right = bNextCX - bRadius,
                    Top = 0,
                    Bottom = height };

                // Is target in upper region?
                if (rl.Contains(tframe.Left, tframe.Top, tframe.Right, tframe.Bottom))
                {
                    // Target is high, so the arrow ends at its bottom edge and the text sits
                    // between the middle and the Got It button.
                    this.arrowX = arrowP;
                    this.arrowY = 100;

                    rtext.Top = bNextPrevCY + bRadius;
                    rtext.Bottom = bGotItRectF.Top - bRadius/2;

                    this.targetType = 0;
                }
                // Is target in upper region reaching just past the middle?
                else if (rb.Contains(tframe.Left, tframe.Top, tframe.Right, tframe.Bottom))
                {
                    this.arrowX = arrowP;
                    this.arrowY = 100;

                    rtext.Top = bNextPrevCY + bufferDeltaYSmall;
                    rtext.Bottom = bGotItRectF.Top - bRadius/3;

                    this.targetType = 1;
                }
                // Is target in bottom region?
                else if (rt.Contains(tframe.Left, tframe.Top, tframe.Right, tframe.Bottom))
                {
                    // Target is low, so the arrow ends at its top edge and the text sits between
                    // the status bar and the middle.
                    this.arrowX = arrowP;
                    this.arrowY = 0;

                    rtext.Top = statusBarHeight - bRadius / 2;
                    rtext.Bottom = bNextPrevCY - bRadius;

                    this.targetType = 2;
                }
                // Is target in top-ish region - yes, technically a bit higher than half way
                else if (rt2.Contains(tframe.Left, tframe.Top, tframe.Right, tframe.Bottom))
                {
                    this.arrowX = arrowP;
                    this.arrowY = 0;

                    rtext.Top = statusBarHeight - bRadius / 4;
                    rtext.Bottom = bNextPrevCY - bRadius*3;

                    targetType = 3;
                }
                else
                {
                    // The target fits no region, e.g. spanning 800 to 1200 in the example above;
                    // the text fills the space from below the status bar down to just above the
                    // target.
                    rtext.Top = statusBarHeight + bRadius / 6;

                    rtext.Bottom = tframe.Top - bRadius / 2;

                    this.arrowX = arrowP;
                    this.arrowY = 0;

                    this.targetType = 2;
                }

                // The text area is inset by half a radius; FitMessage builds the layout for it and
                // sets textYOfs.
                TextWidth = (int)(rtext.Width() - bRadius/2);
                TextHeight = (int)(rtext.Height() - bRadius/2);

                FitMessage(TextWidth, TextHeight);

                // Trimming textYOfs from top and bottom shrinks the box to hug the text; with 800
                // px available and 500 px of text, 150 px goes from each side.
                rtext.Top = rtext.Top + textYOfs;
                rtext.Bottom = rtext.Bottom - textYOfs;
                rectText = rtext;

                // Check that rectText does not overlap with Got It
                // Just move GotItRect if necessary - had weird problems
                // when changing rectText placement strategy.
                if (bGotItRectF.Intersects(tframe.Left, tframe.Top, tframe.Right, tframe.Bottom))
                {
                    // The button keeps its width and height but moves up to begin at the status
                    // bar height.
                    float g1 = statusBarHeight;
                    float g2 = g1 + bGotItRectF.Height();

                    bGotItRectF = new RectF(gotItX1, g1, gotItX2, g2);
                }

                // PostInvalidate queues the redraw through the view's message queue rather than
                // drawing immediately.
                this.PostInvalidate();
            }
            else
            {
                if (width > 0 && height > 0 && width >= height)
                {
                    // Decide where the target is located
                    RectF tframe = GetTargetFrame(v, 0);

                    // Quick hack to get rid of any piece of target filtering through
                    tgtX1 = tframe.Left - 6;
                    tgtX2 = tframe.Right + 6;
                    tgtY1 = tframe.Top - 6;
                    tgtY2 = tframe.Bottom + 6;

                    // rr starts two radii left of the middle, so a target crossing the centre
                    // slightly still counts as right side, and any target contained in rl is
                    // tested first.
                    RectF rl = new RectF()
                    {
                        Left = 0,
                        Right = width / 2,
                        Top = 0,
                        Bottom = height
                    };

                    RectF rr = new RectF()
                    {
                        Left = width / 2 - 2 * bRadius,
                        Right = width,
                        Top = 0,
                        Bottom = height
                    };

                    // Setup textbox position
                    RectF rtext = new RectF()
                    {
                        Left = 0,
                        Right = width,
                        Top = 3 * bRadius,
                        Bottom = height - 3 * bRadius
                    };

                    // Is target in left side region?
                    if (rl.Contains(tframe.Left, tframe.Top, tframe.Right, tframe.Bottom))
                    {
                        // Target on the left: the arrow ends on its right edge at arrowL percent
                        // down, and the text goes in the right half, raised two radii at the
                        // bottom.
                        this.arrowY = arrowL;
                        this.arrowX = 100;

                        this.targetType = 4;

                        rtext.Bottom -= 2 * bRadius;

                        rtext.Left = width / 2 + 5 * bRadius;
                        rtext.Right = width - 3 * bRadius;
                    }
                    else if (rr.Contains(tframe.Left, tframe.Top, tframe.Right, tframe.Bottom))
                    {
                        // Target in right side region?
                        this.arrowY = arrowL;
                        this.arrowX = 0;

                        this.targetType = 5;

                        rtext.Left = 3 * bRadius;
                        rtext.Right = width / 2 - 5 * bRadius;
                    }
                    else
                    {
                        // We'll be using full center bottom
                        targetType = 100;
                    }

                    TextWidth = (int)(rtext.Width() - bRadius / 2);
                    TextHeight = (int)(rtext.Height() - bRadius / 2);

                    FitMessage(TextWidth, TextHeight);

                    rtext.Top = rtext.Top + textYOfs;
                    rtext.Bottom = rtext.Bottom - textYOfs;
                    rectText = rtext;

                    this.PostInvalidate();
                }
            }
        }

        /// <summary>
        /// Clears the target, message and arrow so the next frames show a plain overlay, then
        /// animates each paint's colour to zero (fully transparent) through Paint.setColor with an
        /// ARGB evaluator. Only the 800 ms background animation, the longest, triggers redraws,
        /// which covers the shorter ones. When the set ends, OnAnimationEnd hides the view and
        /// raises OnDoneFading.
        /// </summary>
        public void FadeAway()
        {
            this.targetView = null;
            this.Message = "";

            this.arrowX = -1;
            this.arrowY = -1;

            ObjectAnimator anim1 = ObjectAnimator.OfObject(this.paintBack, "color", new ArgbEvaluator(), this.paintBack.Color.ToArgb(), 0);
            ObjectAnimator anim2 = ObjectAnimator.OfObject(this.paintButtonBack, "color", new ArgbEvaluator(), this.paintButtonBack.Color.ToArgb(), 0);
            ObjectAnimator anim3 = ObjectAnimator.OfObject(this.paintButtonText, "color", new ArgbEvaluator(), this.paintButtonText.Color.ToArgb(), 0);
            ObjectAnimator anim4 = ObjectAnimator.OfObject(this.paintButtonGotItText, "color", new ArgbEvaluator(), this.paintButtonGotItText.Color.ToArgb(), 0);
            ObjectAnimator anim5 = ObjectAnimator.OfObject(this.paintText, "color", new ArgbEvaluator(), this.paintText.Color.ToArgb(), 0);
            ObjectAnimator anim6 = ObjectAnimator.OfObject(this.paintLines, "color", new ArgbEvaluator(), this.paintLines.Color.ToArgb(), 0);
            anim1.SetDuration(800);
            anim1.SetInterpolator(new AccelerateInterpolator());

            anim2.SetDuration(600);
            anim2.SetInterpolator(new AccelerateInterpolator());

            anim3.SetDuration(600);
            anim3.SetInterpolator(new AccelerateInterpolator());

            anim4.SetDuration(600);
            anim4.SetInterpolator(new AccelerateInterpolator());

            anim5.SetDuration(500);
            anim5.SetInterpolator(new AccelerateInterpolator());

            anim6.SetDuration(500);
            anim6.SetInterpolator(new AccelerateInterpolator());

            anim1.AddUpdateListener(this);

            this.fadeAniSet = new AnimatorSet();
            this.fadeAniSet.PlayTogether(anim1, anim2, anim3, anim4, anim5, anim6);
            this.fadeAniSet.AddListener(this);
            this.fadeAniSet.Start();
        }

        public void OnAnimationCancel(Animator animation)
        {
            this.Visibility = ViewStates.Invisible;
            this.OnDoneFading?.Invoke(this, new EventArgs());
        }

        public void OnAnimationEnd(Animator animation)
        {
            this.Visibility = ViewStates.Invisible;
            this.OnDoneFading?.Invoke(this, new EventArgs());
        }

        public void OnAnimationRepeat(Animator animation)
        {
        }

        public void OnAnimationStart(Animator animation)
        {
        }

        /// <summary>
        /// Registered only on the background colour animation; each frame invalidates so the fading
        /// paints are redrawn.
        /// </summary>
        public void OnAnimationUpdate(ValueAnimator animation)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Returns the detector's result; if the detector throws, for example after being disposed
        /// while the view was hidden, a new one is built and this event is reported as not handled.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            bool tapped = false;

            // Apparently only ever need this to trigger next tutorials
            // The capturing of taps outside the target and next buttons to only present the message
            // was causing problems and what's more, it was not firing apparently in certain conditions,
            // like when the user could accidentally touch the tutorial.
            try
            {
                tapped = this.gestureDetect.OnTouchEvent(e);
            }
            catch (Exception)
            {
                this.gestureDetect = this.MakeGestureDetector(this.context);
            }

            return tapped;
        }

        /// <summary>
        /// Compares Euclidean distance with the radius, inclusive; a touch at (30, 40) against
        /// centre (0, 0) is 50 away, so a radius of 50 counts as a hit.
        /// </summary>
        private bool IsTouchWithinRadius(float tx, float ty, float cx, float cy, float radius)
        {
            bool isTouch = false;

            float tcx = (tx - cx) * (tx - cx);
            float tcy = (ty - cy) * (ty - cy);

            if (Math.Sqrt(tcx + tcy) <= radius)
            {
                isTouch = true;
            }

            return isTouch;
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {

            base.OnSizeChanged(w, h, oldw, oldh);

            // Without Initialize the paints and context are missing, so no layout work is done.
            if (this.NotReady)
                return;

            this.width = (float)w;
            this.height = (float)h;

            this.DoSizeCalcs();
        }
        
        /// <summary>
        /// Lays out the button from the current size, then replays SetTarget, which depends on
        /// bRadius, bNextPrevCY and the gotIt fields computed here. Example: if the button size
        /// converts to 120 px, bRadius is 60 and bPrevCX 80; at width 1080 and height 2000, bNextCX
        /// is 1000 and Got It spans x 640 to 1000 and y 1856 to 1982.
        /// </summary>
        private void DoSizeCalcs()
        {
            if (width == 0 || height == 0) return;

            {
                // The status bar height is read from the platform dimension; if the lookup fails
                // the previous value, initially zero, is kept.
                int resourceIdNav = this.Resources.GetIdentifier("status_bar_height", "dimen", "android");

                if (resourceIdNav > 0)
                {
                    this.statusBarHeight = this.Resources.GetDimensionPixelSize(resourceIdNav);
                }
            }

            bRadius = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, Resources.DisplayMetrics.Density) / 2;

            bPrevCX = 2 * UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, Resources.DisplayMetrics.Density) / 3;
            bNextCX = width - bPrevCX;
            bNextPrevCY = height/2;

            float bNextX2 = bNextCX;
            float bNextX1 = bNextCX - bRadius * 6;

            gotItX1 = bNextX1;
            gotItX2 = bNextX2;
            gotItY1 = height - bRadius*2.4f;
            gotItY2 = height - bRadius*0.3f;

            bGotItRectF = new RectF(gotItX1, gotItY1, gotItX2, gotItY2);

            // Passes 75% of the button's height and width, the paint and the label, then centres
            // the font's ascent-to-descent box vertically: a 126 px button with 60 px of font
            // height gives an offset of 33 px.
            UtilityClass.SetOptimalFontSize((int)(bGotItRectF.Height() * 0.75f), (int)(bGotItRectF.Width() * 0.75f), this.paintButtonGotItText, this.context.GetString(Resource.String.textGotIt));
            Paint.FontMetrics fm = paintButtonGotItText.GetFontMetrics();
            float ih = fm.Descent - fm.Ascent;
            this.bGotItYTextOfs = (bGotItRectF.Height() - ih)/2;

            // Storing the fitted sizes lets ResetPaintColours rebuild the paints without losing
            // them.
            this.textSizeBackNext = this.paintButtonText.TextSize;
            this.textSizeGotIt = this.paintButtonGotItText.TextSize;

            SetTarget(targetView, Message, arrowUserP, arrowUserL, closeness, _tapThrough, _forceTap, targetRX, windowTightness);

            // Set only after SetTarget has placed rectText, so OnDraw never draws the box before
            // it exists.
            flagReadyToDraw = true;
        }

        /// <summary>
        /// When the view becomes visible, the paints are rebuilt (undoing a fade), the gesture
        /// detector is recreated and the geometry recomputed. When it is hidden, the detector is
        /// disposed; OnTouch rebuilds it if a later event throws.
        /// </summary>
        protected override void OnVisibilityChanged(View? changedView, [Android.Runtime.GeneratedEnumAttribute] ViewStates visibility)
        {
            if (NotReady)
                return;

            base.OnVisibilityChanged(changedView, visibility);

            if (visibility == ViewStates.Visible)
            {
                this.ResetPaintColours(true);

                this.gestureDetect = this.MakeGestureDetector(this.context);

                if (width > 0 && height > 0)
                {
                    this.DoSizeCalcs();
                }
            }
            else
            {
                gestureDetect.Dispose();
            }
        }

        /// <summary>
        /// Builds a balanced, 1.1-spaced layout of the message at width tw, starting from 20 sp on
        /// short screens (HeightDP below 640) or 22 sp otherwise, and shrinks the text until the
        /// layout is shorter than th. The last layout stays in MSL for OnDraw, and textYOfs gets
        /// half the leftover height.
        /// </summary>
        private void FitMessage(int tw, int th)
        {
            bool flagGetBig = true;

            if (GlobalItems.HeightDP < 640)
            {
                this.textSizeText = (int)TypedValue.ApplyDimension(ComplexUnitType.Sp, 20, Resources.DisplayMetrics);
            }
            else
            {
                this.textSizeText = (int)TypedValue.ApplyDimension(ComplexUnitType.Sp, 22, Resources.DisplayMetrics);
            }

            this.paintText.TextSize = this.textSizeText;

            while (flagGetBig)
            {
                StaticLayout.Builder builder = StaticLayout.Builder.Obtain(Message, 0, Message.Length, paintText, tw);
                MSL = builder.SetAlignment(Layout.Alignment.AlignNormal).SetLineSpacing(0.0f, 1.1f).SetBreakStrategy(Android.Text.BreakStrategy.Balanced).Build();

                int mh = MSL.Height;

                // A non-positive th accepts the first layout without shrinking; (th - mh) / 2 is
                // integer division clamped at zero.
                if (mh < th || th <= 0)
                {
                    flagGetBig = false;
                    textYOfs = Math.Max(0, (th-mh)/2);
                }
                else
                {
                    // This branch runs only when mh >= th > 0, so n is at most 1 and each pass
                    // lowers the size by one pixel before rebuilding.
                    float n = (float)th / (float)mh;

                    if (n < 1.1f)
                        paintText.TextSize -= 1.0f;
                    else
                        paintText.TextSize = (float)Math.Round(paintText.TextSize / n);

                    MSL.Dispose();
                }
            }
        }

        /// <summary>
        /// Measures the tight glyph bounds of the text, so the height depends on the characters
        /// present rather than the font's full line height.
        /// </summary>
        private float GetTextLineHeight(String text, Paint p)
        {
            Rect b = new Rect();
            p.GetTextBounds(text, 0, text.Length, b);

            return b.Height();
        }

        /// <summary>
        /// Gives the target's bounds in this view's coordinates: both window positions are read and
        /// subtracted, removing status bar and action bar offsets, and each side grows by space.
        /// Example: target at (100, 500) in the window, overlay at (0, 80), a 200 by 100 drawing
        /// rect and space 4 give (96, 416, 304, 524).
        /// </summary>
        private RectF GetTargetFrame(View v, int space = 4)
        {
            Rect rView = new Rect();
            int[] targetPos = new int[2];

            // Throw away any offsets from status bar and action bar
            v.GetLocationInWindow(targetPos);

            int[] selfPos = new int[2];
            GetLocationInWindow(selfPos);

            targetPos[0] -= selfPos[0];
            targetPos[1] -= selfPos[1];

            v.GetDrawingRect(rView);

            return new RectF(rView.Left + targetPos[0] - space, rView.Top + targetPos[1] - space, rView.Right + targetPos[0] + space, rView.Bottom + targetPos[1] + space);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Filter out when there might have been a resize with orientation change
            if (this.NotReady)
            {
                return;
            }

            var path = new Android.Graphics.Path();
            // Even-odd filling of the full rectangle plus the rounded target rectangle leaves the
            // target area unpainted, which forms the hole.
            path.SetFillType(Android.Graphics.Path.FillType.EvenOdd);

            path.AddRect(0, 0, width, height, Android.Graphics.Path.Direction.Cw);

            if (targetView != null)
            {
                target = GetTargetFrame(targetView, windowTightness);
                
                path.AddRoundRect(target, targetRX, targetRY, Android.Graphics.Path.Direction.Cw);
            }

            canvas.DrawPath(path, paintBack);

            try
            {
                if (flagReadyToDraw)
                {
                    // With force-tap on, the Got It button is neither drawn nor accepted in the
                    // tap handler.
                    if (!_forceTap)
                    {
                        canvas.DrawRoundRect(bGotItRectF, bPrevCX / 3, bPrevCX / 3, paintButtonBack);
                        // The baseline is the button bottom minus the centring offset minus the
                        // descent, so the glyphs sit in the vertical centre.
                        float bx = bGotItRectF.Bottom - this.bGotItYTextOfs;
                        bx -= paintButtonGotItText.Descent();
                        canvas.DrawText(sGotIt, bGotItRectF.CenterX(), bx, paintButtonGotItText);
                    }

                    if (arrowX >= 0 && arrowX <= 100 && arrowY >= 0 && arrowY <= 100)
                    {
                        if (targetType == 0 || targetType == 1)
                            this.DrawArrowUpwards(canvas);
                        else if (targetType == 2 || targetType == 3)
                            this.DrawArrowDownwards(canvas);
                        else if (targetType == 4)
                            this.DrawArrowLeft(canvas);
                        else if (targetType == 5)
                            this.DrawArrowRight(canvas);
                    }

                    // The box background is drawn even when the message is empty, as after
                    // FadeAway.
                    canvas.DrawRoundRect(rectText, bRadius, bRadius, paintButtonBack);
                    if (TextWidth > 0 && TextHeight > 0 && Message.Length > 0)
                    {
                        canvas.Save();
                        // The layout's origin is moved to the box's horizontal centre to match
                        // paintText's centre alignment, and down a quarter radius from the box
                        // top.
                        canvas.Translate(this.rectText.CenterX(), this.rectText.Top + this.bRadius / 4);
                        MSL.Draw(canvas);
                        canvas.Restore();
                    }
                }
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("GuideView", "OnDraw", ex);
            }
        }

        /// <summary>
        /// Starts a quarter radius above the text box at the screen's horizontal middle and ends on
        /// the target rectangle grown by bRadius * (1 - closeness). For example, arrowX 50 on a
        /// target from 400 to 680 with closeness 1 ends at x 540. The arrowhead is aimed along the
        /// line from the last control point to the tip, which follows the curve's end tangent.
        /// </summary>
        private void DrawArrowUpwards(Canvas canvas)
        {
            // Draw line from text towards the target above
            Android.Graphics.Path p = new Android.Graphics.Path();
            p.MoveTo(width / 2, rectText.Top - bRadius / 4);

            // Draw Line from target
            float dx = bRadius * (1.0f - this.closeness);
            float dy = bRadius * (1.0f - this.closeness);
            RectF rAdjustedPosition = new RectF(target.Left - dx, target.Top - dy, target.Right + dx, target.Bottom + dx);

            float ax = rAdjustedPosition.Left + rAdjustedPosition.Width() * arrowX / 100;
            float ay = rAdjustedPosition.Top + rAdjustedPosition.Height() * arrowY / 100;

            float lDelta = rectText.Top - ay;

            float arrowHeadToX = 0;
            float arrowHeadToY = 0;

            // A tip near a side (outside 30 to 70 percent) or a gap under 100 px gets one control
            // point halfway down under the centre; otherwise the cubic curve bends from the centre
            // across to the tip's x.
            if (arrowX < 30 || arrowX > 70 || lDelta < 100)
            {
                float ccx = width / 2;
                float ccy = ay + lDelta / 2;

                p.QuadTo(ccx, ccy, ax, ay);

                arrowHeadToX = ccx;
                arrowHeadToY = ccy;
            }
            else
            {
                float ccx1 = width / 2;
                float ccx2 = ax;
                float ccy = ay + lDelta / 2;

                p.CubicTo(ccx1, ccy, ccx2, ccy, ax, ay);

                arrowHeadToX = ccx2;
                arrowHeadToY = ccy;
            }

            canvas.DrawPath(p, paintLines);

            DrawArrowHead(paintLines, canvas, arrowHeadToX, arrowHeadToY, ax, ay);
        }

        /// <summary>
        /// Mirrors DrawArrowUpwards from the bottom of the text box, but the target grows by a
        /// fixed 5% of its size instead of using closeness.
        /// </summary>
        private void DrawArrowDownwards(Canvas canvas)
        {
            Android.Graphics.Path p = new Android.Graphics.Path();
            p.MoveTo(width / 2, rectText.Bottom + bRadius / 4);

            // Draw Line from target
            float dx = target.Width() * 0.05f;
            float dy = target.Height() * 0.05f;
            RectF rAdjustedPosition = new RectF(target.Left - dx, target.Top - dy, target.Right + dx, target.Bottom + dx);

            float ax = rAdjustedPosition.Left + rAdjustedPosition.Width() * arrowX / 100;
            float ay = rAdjustedPosition.Top + rAdjustedPosition.Height() * arrowY / 100;

            float lDelta = ay - rectText.Bottom;

            float arrowHeadToX = 0;
            float arrowHeadToY = 0;

            if (arrowX < 30 || arrowX > 70 || lDelta < 100)
            {
                float ccx = width / 2;
                float ccy = rectText.Bottom + lDelta / 2;

                p.QuadTo(ccx, ccy, ax, ay);

                arrowHeadToX = ccx;
                arrowHeadToY = ccy;
            }
            else
            {
                float ccx1 = width / 2;
                float ccx2 = ax;
                float ccy = rectText.Bottom + lDelta / 2;

                p.CubicTo(ccx1, ccy, ccx2, ccy, ax, ay);

                arrowHeadToX = ccx2;
                arrowHeadToY = ccy;
            }

            canvas.DrawPath(p, paintLines);

            DrawArrowHead(paintLines, canvas, arrowHeadToX, arrowHeadToY, ax, ay);
        }

        /// <summary>
        /// Runs from the right edge of the text box at its vertical centre to the target on the
        /// right; both control points sit at the horizontal midpoint, so the curve leaves level
        /// with the box and, in the cubic case, arrives level with the tip.
        /// </summary>
        private void DrawArrowRight(Canvas canvas)
        {
            Android.Graphics.Path p = new Android.Graphics.Path();
            p.MoveTo(rectText.Right + bRadius / 4, rectText.CenterY());

            // Draw Line from target
            float dx = bRadius * (1.0f - this.closeness);
            float dy = bRadius * (1.0f - this.closeness);
            RectF rAdjustedPosition = new RectF(target.Left - dx, target.Top - dy, target.Right + dx, target.Bottom + dx);

            float ax = rAdjustedPosition.Left + rAdjustedPosition.Width() * arrowX / 100;
            float ay = rAdjustedPosition.Top + rAdjustedPosition.Height() * arrowY / 100;

            float lDelta = ax - rectText.Right;

            float arrowHeadToX = 0;
            float arrowHeadToY = 0;

            if (arrowY < 30 || arrowY > 70 || lDelta < 100)
            {
                float ccx = (ax + rectText.Right + bRadius / 4) / 2;
                float ccy = rectText.CenterY();

                p.QuadTo(ccx, ccy, ax, ay);

                arrowHeadToX = ccx;
                arrowHeadToY = ccy;
            }
            else
            {
                float ccx = (ax + rectText.Right + bRadius / 4) / 2;
                float ccy1 = rectText.CenterY();
                float ccy2 = ay;

                p.CubicTo(ccx, ccy1, ccx, ccy2, ax, ay);

                arrowHeadToX = ccx;
                arrowHeadToY = ccy2;
            }

            canvas.DrawPath(p, paintLines);

            DrawArrowHead(paintLines, canvas, arrowHeadToX, arrowHeadToY, ax, ay);
        }

        /// <summary>
        /// Mirror of DrawArrowRight for a text box to the right of the target, starting a quarter
        /// radius left of the box.
        /// </summary>
        private void DrawArrowLeft(Canvas canvas)
        {
            Android.Graphics.Path p = new Android.Graphics.Path();
            p.MoveTo(rectText.Left - bRadius / 4, rectText.CenterY());

            // Draw Line from target
            float dx = bRadius * (1.0f - this.closeness);
            float dy = bRadius * (1.0f - this.closeness);
            RectF rAdjustedPosition = new RectF(target.Left - dx, target.Top - dy, target.Right + dx, target.Bottom + dx);

            float ax = rAdjustedPosition.Left + rAdjustedPosition.Width() * arrowX / 100;
            float ay = rAdjustedPosition.Top + rAdjustedPosition.Height() * arrowY / 100;

            float lDelta = rectText.Left - ax;

            float arrowHeadToX = 0;
            float arrowHeadToY = 0;

            if (arrowY < 30 || arrowY > 70 || lDelta < 100)
            {
                float ccx = (ax + rectText.Left - bRadius / 4) / 2;
                float ccy = rectText.CenterY();

                p.QuadTo(ccx, ccy, ax, ay);

                arrowHeadToX = ccx;
                arrowHeadToY = ccy;
            }
            else
            {
                float ccx = (ax + rectText.Left - bRadius / 4) / 2;
                float ccy1 = rectText.CenterY();
                float ccy2 = ay;

                p.CubicTo(ccx, ccy1, ccx, ccy2, ax, ay);

                arrowHeadToX = ccx;
                arrowHeadToY = ccy2;
            }

            canvas.DrawPath(p, paintLines);

            DrawArrowHead(paintLines, canvas, arrowHeadToX, arrowHeadToY, ax, ay);
        }

        /// <summary>
        /// Builds a closed triangle with its apex at the tip and two 10 dp sides at 15 degrees
        /// either side of the reversed direction; from (0, 0) to (100, 0), theta is 0 and the
        /// corners lie at (100 - s·cos 15°, ∓s·sin 15°). With the stroke-style line paint the
        /// triangle is drawn as an outline.
        /// </summary>
        private void DrawArrowHead(Android.Graphics.Paint paint, Android.Graphics.Canvas canvas, float from_x, float from_y, float to_x, float to_y)
        {
            float ARR_SIZE;
            float phi;

            ARR_SIZE = UtilityClass.ConvertDpToPixels(10, Resources.DisplayMetrics.Density);

            phi = 30;

            double phi2 = Math.PI * phi / 180;

            float x_dif = to_x - from_x;
            float y_dif = to_y - from_y;

            float theta = (float)Math.Atan2(y_dif, x_dif);

            Android.Graphics.Path p = new Android.Graphics.Path();

            {
                p.SetFillType(Android.Graphics.Path.FillType.EvenOdd);
                p.MoveTo(to_x, to_y);

                {
                    p.LineTo((float)(to_x - ARR_SIZE * Math.Cos(theta - (phi2 / 2))),
                            (float)(to_y - ARR_SIZE * Math.Sin(theta - (phi2 / 2))));
                    p.LineTo((float)(to_x - ARR_SIZE * Math.Cos(theta + (phi2 / 2))),
                            (float)(to_y - ARR_SIZE * Math.Sin(theta + (phi2 / 2))));
                }

                p.Close();
            }

            canvas.DrawPath(p, paint);
        }
    }
}
