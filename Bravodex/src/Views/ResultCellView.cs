/*
 * Draws one row of a result list: a rounded background behind a text field and a clear button,
 * coloured by the state of the Measurement it shows. SetMeasurement picks a colour code and a
 * highlight flag, HighlightForWarning recomputes only the flag, and both then rebuild paintBack as
 * a copy of one of the shared static paints and invalidate. OnStart converts the static offsets to
 * pixels and rebuilds paintBack; it runs at construction and on every size change, so it also
 * restores the paint after OnStop. FlashPhase1 and FlashPhase2 build animators that move
 * paintBack's colour to the tips colour and back, and the caller starts them.
 */
using System;
using Android.App;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using System.Linq;
using Bravodex.Classes;
using Android.Graphics;
using AndroidX.Core.Widget;
using BravaFen;
using Bravodex.Model;
using AndroidX.Core.Content;
using Java.Util;
using static Android.Provider.MediaStore;
using TextView = Android.Widget.TextView;
using ImageView = Android.Widget.ImageView;

namespace Bravodex.Views
{
    public class ResultCellView : RelativeLayout, ValueAnimator.IAnimatorUpdateListener
    {
        private Context _context;
        public ImageView _buttonClear;
        public TextView _textResult;
        /// <summary>
        /// Drawable area in pixels with padding removed, set in OnSizeChanged; both stay 0 until
        /// the first layout, which keeps OnDraw from drawing.
        /// </summary>
        private float width, height;
        private int radius;
        /// <summary>
        /// Static, so shared by all cells and rewritten by each cell's OnStart from that cell's
        /// display density.
        /// </summary>
        private static int sideOfs, topOfs;
        RectF rectBack = new RectF();
        public int Index { get; set; }

        private static int _1dp;
        /// <summary>
        /// Template paints shared by all cells; paintBack is always built as a copy of one of them,
        /// so animating or disposing paintBack leaves these intact. The Soft variants are used when
        /// highlight is false.
        /// </summary>
        private static Paint paintBackGrey = new Paint(PaintFlags.AntiAlias) { Color = new Color(Application.Context.GetColor(Resource.Color.primary_grey)) };
        private static Paint paintBackYellow = new Paint(PaintFlags.AntiAlias) { Color = new Color(235, 197, 5) };
        private static Paint paintBackYellowSoft = new Paint(PaintFlags.AntiAlias) { Color = new Color(139, 117, 29) };
        private static Paint paintBackLtGrey = new Paint(PaintFlags.AntiAlias) { Color = Color.LightGray };
        private static Paint paintBackLtGreySoft = new Paint(PaintFlags.AntiAlias) { Color = new Color(169, 169, 169) };

        /// <summary>
        /// The paint actually drawn and the target of the flash animators; it is null between
        /// OnStop and the next OnStart.
        /// </summary>
        Paint paintBack;

        /// <summary>
        /// Raised when the clear button is tapped, carrying Index so the owner can tell which row
        /// it came from.
        /// </summary>
        public EventHandler<ResultCellEventArgs> ClickHandler;

        /// <summary>
        /// Colour code: 0 grey (empty or valid), 1 invalid with warnings, 2 severe warnings, 3 tips
        /// only; codes 1 and 3 use the same paints.
        /// </summary>
        private int backColour;
        /// <summary>
        /// True when the current warning applies to the shown measurement; it selects the full
        /// shade instead of the soft one.
        /// </summary>
        private bool highlight;


        // Constructors
        public ResultCellView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }
        public ResultCellView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }


        // Initializations
        private void Initialize(Context context)
        {
            _context = context;

            // The layout must be inflated into this view before the FindViewById calls below can
            // find the button and text.
            Inflate(context, Resource.Layout.Cell_ResultList, this);
            SetBackgroundColor(Color.Transparent);
            backColour = 0;

            _buttonClear = FindViewById<ImageButton>(Resource.Id.rvr_buttonClear);
            _textResult = FindViewById<TextView>(Resource.Id.rvr_textResult);
            
            float scale = Resources.DisplayMetrics.Density;

            ((_buttonClear.LayoutParameters as LayoutParams)).Height = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, scale);
            ((_buttonClear.LayoutParameters as LayoutParams)).Width = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, scale);

            ((_textResult.LayoutParameters as LayoutParams)).Height = UtilityClass.ConvertDpToPixels(GlobalItems.ButtonSize, scale);
            // Text shrinks from 24 toward 14 in steps of 1 to fit the fixed height set above.
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(_textResult, 14, 24, 1, 2);

            // Only the clear button reports clicks; the Index sent is whatever the owner last
            // assigned.
            _buttonClear.Click += (s, e) =>
            {
                ResultCellEventArgs args = new ResultCellEventArgs
                {
                    Index = Index,
                    Type = ResultCellEventArgs.EventType.Clear
                };
                ClickHandler?.Invoke(this, args);
            };

            // Computes the offsets and the first paintBack, which is grey because backColour is
            // still 0.
            OnStart();
        }

        /// <summary>
        /// Returns the button height plus its top and bottom margins, converted to dp, plus 4 dp; a
        /// 48 dp button with 2 dp margins above and below gives 56.
        /// </summary>
        public float GetHeightNeededDP()
        {
            return UtilityClass.ConvertPixelsToDp(_buttonClear.LayoutParameters.Height + ((RelativeLayout.LayoutParams)_buttonClear.LayoutParameters).TopMargin + ((RelativeLayout.LayoutParams)_buttonClear.LayoutParameters).BottomMargin, Resources.DisplayMetrics) + 4;
        }

        /// <summary>
        /// Shows m and picks the background: null gives an empty grey cell with the clear button
        /// Invisible, which keeps its space. Valid or tips-only measurements get white text on
        /// grey, and the others get black text on a light grey or yellow shade. highlight is reset
        /// first, so it can only become true for an invalid measurement given a warning that
        /// applies.
        /// </summary>
        public void SetMeasurement(Measurement m, BravodexWarning warning = null)
        {
            highlight = false;

            if (m == null)
            {
                _buttonClear.Visibility = ViewStates.Invisible;
                _textResult.Text = "";

                backColour = 0; // grey
            }
            else
            {
                _buttonClear.Visibility = ViewStates.Visible;

                if (m.Status == Measurement.MeasureStatus.Valid || m.FlagOnlyTips)
                {
                    _textResult.SetTextColor(Color.White);
                    _textResult.TextFormatted = m.Text;

                    backColour = 0; // grey
                }
                else
                {
                    // not valid measurement
                    bool hasSevereWarnings = m.ConsolidatedWarnings.Count(item => item.Level == BravodexWarning.WarningLevel.Severe) > 0;
                    bool onlyTips = !hasSevereWarnings && m.Warnings.Count(item => item.Level == BravodexWarning.WarningLevel.Severe || item.Level == BravodexWarning.WarningLevel.Warning) == 0;
                    _textResult.TextFormatted = m.Text;

                    if (hasSevereWarnings)
                    {
                        backColour = 2;
                        _textResult.SetTextColor(Color.Black);    // high contrast for yellow background
                    }
                    else if (onlyTips)
                    {
                        backColour = 3;
                        _textResult.SetTextColor(Color.Black);    // high contrast for lt. grey background                        
                    }
                    else
                    {
                        backColour = 1; // light grey (measurement.invalid)
                        _textResult.SetTextColor(Color.Black);    // high contrast for lt. grey background
                    }

                    // The highlight is only evaluated for invalid measurements; a valid one stays
                    // unhighlighted even when a warning is passed.
                    if (warning != null)
                    {
                        highlight = UtilityClass.DoesWarningApplyToMeasurement(m, warning);
                    }
                }
            }

            // A fresh copy of a template paint, so the flash animators, which change this paint's
            // colour, never alter the shared templates.
            switch (backColour)
            {
                case 1:
                    paintBack = new Paint(highlight ? paintBackLtGrey : paintBackLtGreySoft);
                    break;
                case 2:
                    paintBack = new Paint(highlight ? paintBackYellow : paintBackYellowSoft);
                    break;
                case 3:
                    paintBack = new Paint(highlight ? paintBackLtGrey : paintBackLtGreySoft);
                    break;
                default:
                    paintBack = new Paint(paintBackGrey);
                    break;
            }

            // Requests OnDraw so the background is repainted with the new paint.
            Invalidate();
        }

        /// <summary>
        /// Recomputes highlight for the colour code left by the last SetMeasurement without
        /// touching the text. Unlike SetMeasurement it does not check the status, but with code 0
        /// the flag makes no difference because the grey paint has no soft variant.
        /// </summary>
        public void HighlightForWarning(Measurement m, BravodexWarning warning)
        {
            if (m == null || warning == null)
            {
                highlight = false;
            }
            else
            {
                highlight = UtilityClass.DoesWarningApplyToMeasurement(m, warning);
            }

            switch (backColour)
            {
                case 1:
                    paintBack = new Paint(highlight ? paintBackLtGrey : paintBackLtGreySoft);
                    break;
                case 2:
                    paintBack = new Paint(highlight ? paintBackYellow : paintBackYellowSoft);
                    break;
                case 3:
                    paintBack = new Paint(highlight ? paintBackLtGrey : paintBackLtGreySoft);
                    break;
                default:
                    paintBack = new Paint(paintBackGrey);
                    break;
            }

            Invalidate();
        }

        /// <summary>
        /// Converts 2 dp side, 1 dp top, 1 dp unit and 14 dp corner radius to pixels, then rebuilds
        /// paintBack from the current code and highlight; calling it after OnStop brings the paint
        /// back.
        /// </summary>
        public void OnStart()
        {
            sideOfs = UtilityClass.ConvertDpToPixels(2, _context.Resources.DisplayMetrics.Density);
            topOfs = UtilityClass.ConvertDpToPixels(1, _context.Resources.DisplayMetrics.Density);
            _1dp = UtilityClass.ConvertDpToPixels(1, _context.Resources.DisplayMetrics.Density);

            radius = UtilityClass.ConvertDpToPixels(14, _context.Resources.DisplayMetrics.Density);

            switch (backColour)
            {
                case 1:
                    paintBack = new Paint(highlight ? paintBackLtGrey : paintBackLtGreySoft);
                    break;
                case 2:
                    paintBack = new Paint(highlight ? paintBackYellow : paintBackYellowSoft);
                    break;
                case 3:
                    paintBack = new Paint(highlight ? paintBackLtGrey : paintBackLtGreySoft);
                    break;
                default:
                    paintBack = new Paint(paintBackGrey);
                    break;
            }
        }

        /// <summary>
        /// Releases paintBack; OnDraw has no paint until OnStart or a size change runs again.
        /// </summary>
        public void OnStop()
        {
            paintBack.Dispose();
            paintBack = null;
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // Stores the size inside the padding; DoSizeCalcs then reruns OnStart, which replaces
            // paintBack and so drops any colour a running flash had set on the old paint.
            width = w - PaddingLeft - PaddingRight;
            height = h - PaddingTop - PaddingBottom;

            DoSizeCalcs();
        }

        private void DoSizeCalcs()
        {
            OnStart();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Skips drawing until OnSizeChanged has supplied a positive size.
            if (width > 0 && height > 0)
            {
                try
                {
                    // The rectangle is inset from the padding: left by sideOfs plus 2 dp, top by
                    // topOfs plus 1 dp, right by twice sideOfs and bottom by twice topOfs. With no
                    // padding, a 300 by 100 px area, sideOfs 4, topOfs 2 and _1dp 2 px, it spans
                    // left 8, top 4, right 292, bottom 96.
                    rectBack = new RectF(PaddingLeft + sideOfs + _1dp + _1dp, PaddingTop + topOfs + _1dp, PaddingLeft + width - 2 * sideOfs, PaddingTop + height - 2 * topOfs);
                    canvas.DrawRoundRect(rectBack, radius, radius, paintBack);
                }
                catch (Exception e)
                {
                    // A failed draw is reported; rebuilding through DoSizeCalcs restores a missing
                    // paintBack, and PostInvalidate schedules another attempt.
                    BravodexAnalytics.HandleException("ResultCellView", "OnDraw", e);
                    DoSizeCalcs();
                    PostInvalidate();
                }
            }
        }

        /// <summary>
        /// Builds, without starting, a 500 ms accelerating animation of paintBack's colour from the
        /// current state shade to the tips background. The animator holds the paintBack present
        /// now, so if paintBack is replaced while it runs, the flash changes a paint that is no
        /// longer drawn.
        /// </summary>
        public ObjectAnimator FlashPhase1()
        {
            Java.Lang.Object backColourTo;
            switch (backColour)
            {
                case 1:
                    backColourTo = highlight ? paintBackLtGrey.Color.ToArgb() : paintBackLtGreySoft.Color.ToArgb();
                    break;
                case 2:
                    backColourTo = highlight ? paintBackYellow.Color.ToArgb() : paintBackYellowSoft.Color.ToArgb();
                    break;
                case 3:
                    backColourTo = highlight ? paintBackLtGrey.Color.ToArgb() : paintBackLtGreySoft.Color.ToArgb();
                    break;
                default:
                    backColourTo = paintBackGrey.Color.ToArgb();
                    break;
            }

            // ArgbEvaluator blends each colour channel separately, so the in-between colours lie
            // between the two end colours.
            var flash = ObjectAnimator.OfObject(paintBack, "color", new ArgbEvaluator(), backColourTo, ContextCompat.GetColor(_context, Resource.Color.tipsBackground));

            flash.SetDuration(500);
            flash.SetInterpolator(new AccelerateInterpolator());
            // Each frame calls OnAnimationUpdate, which invalidates the view; changing the Paint's
            // colour alone does not trigger a redraw.
            flash.AddUpdateListener(this);

            return flash;
        }

        /// <summary>
        /// The reverse of FlashPhase1, from the tips background back to the state shade, so running
        /// phase 1 and then phase 2 leaves the cell in its normal colour.
        /// </summary>
        public ObjectAnimator FlashPhase2()
        {
            Java.Lang.Object backColourFrom;
            switch (backColour)
            {
                case 1:
                    backColourFrom = highlight ? paintBackLtGrey.Color.ToArgb() : paintBackLtGreySoft.Color.ToArgb();
                    break;
                case 2:
                    backColourFrom = highlight ? paintBackYellow.Color.ToArgb() : paintBackYellowSoft.Color.ToArgb();
                    break;
                case 3:
                    backColourFrom = highlight ? paintBackLtGrey.Color.ToArgb() : paintBackLtGreySoft.Color.ToArgb();
                    break;
                default:
                    backColourFrom = paintBackGrey.Color.ToArgb();
                    break;
            }

            var flash = ObjectAnimator.OfObject(paintBack, "color", new ArgbEvaluator(), ContextCompat.GetColor(_context, Resource.Color.tipsBackground), backColourFrom);

            flash.SetDuration(500);
            flash.SetInterpolator(new AccelerateInterpolator());
            flash.AddUpdateListener(this);

            return flash;
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            Invalidate();
        }
    }
}
