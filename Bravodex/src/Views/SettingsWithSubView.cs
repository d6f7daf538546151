/*
 * A settings row showing a large main text and a smaller blue subtext, inflated from a layout and
 * styled in code. The four properties pass straight through to the two TextViews, and TriggerFlash
 * briefly pulses the background translucent green.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Graphics;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using AndroidX.Core.Content;
using Android.Animation;
using Android.Views.Animations;
using Bravodex.Classes;

namespace Bravodex.Views
{
    public class SettingsWithSubView : RelativeLayout
    {
        Context _context;
        TextView _mainTV;
        TextView _subTV;

        #region Constructors
        public SettingsWithSubView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // _context is assigned first because Initialize inflates through the field, not
            // through its parameter.
            _context = context;
            Initialize(context);
        }

        public SettingsWithSubView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            _context = context;
            Initialize(context);
        }
        #endregion

        public string MainText
        {
            get { return _mainTV.Text; }
            set { _mainTV.Text = value; }
        }

        public string SubText
        {
            get { return _subTV.Text; }
            set { _subTV.Text = value; }
        }

        public float MainTextSize
        {
            get { return _mainTV.TextSize; }
            set { _mainTV.TextSize = value; }
        }

        public float SubTextSize
        {
            get { return _subTV.TextSize; }
            set { _subTV.TextSize = value; }
        }

        public void TriggerFlash()
        {
            Color newColourTransparent = new Color(28, 233, 28, 0);
            Color newColourFlash = new Color(28, 233, 28, 120);
            // Pulses from transparent to 120-alpha green and back to transparent over 300 ms; the
            // evaluator blends the ARGB channels separately.
            ObjectAnimator rowFlashAnim = ObjectAnimator.OfInt(this, "backgroundColor", (int)newColourTransparent, (int)newColourFlash, (int)newColourTransparent);
            rowFlashAnim.SetEvaluator(new ArgbEvaluator());
            rowFlashAnim.SetInterpolator(new AccelerateDecelerateInterpolator());
            rowFlashAnim.SetDuration(300);
            rowFlashAnim.Start();
        }

        private void Initialize(Context context)
        {
            SetBackgroundColor(Color.Transparent);

            Inflate(_context, Resource.Layout.Cell_Settings_WithSubView, this);
            _mainTV = (TextView)FindViewById(Resource.Id.cell_settings_with_sub_main);
            _subTV = (TextView)FindViewById(Resource.Id.cell_settings_with_sub_sub);

            // Sizes are set in sp, 50 for the main text and 40 for the subtext; reading
            // MainTextSize or SubTextSize returns pixels instead.
            _mainTV.TextSize = 50;
            _mainTV.SetTextColor(Color.Black);

            _subTV.TextSize = 40;
            _subTV.SetTextColor(new Color(ContextCompat.GetColor(context, Resource.Color.bravodexBlue)));

            _mainTV.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            _subTV.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
        }
    }
}
