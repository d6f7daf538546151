/*
 * A settings row with a label and an image, inflated from a layout, with the label set in code to
 * size 24, black and a medium font. Text and TextSize pass through to the label, Image takes a
 * drawable resource id, and TriggerFlash pulses the row background green and back.
 */
using Android.Animation;
using Android.Content;
using AndroidX.Core.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Bravodex.Classes;

namespace Bravodex.Views
{
    public class SettingsImageView : RelativeLayout
    {
        Context _context;
        TextView _tv;
        ImageView _iv;

        #region Constructors
        public SettingsImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _context = context;
            Initialize(context);
        }

        public SettingsImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            _context = context;
            Initialize(context);
        }
        #endregion

        public string Text 
        {
            get { return _tv.Text; }
            set { _tv.Text = value; }
        }

        public float TextSize
        {
            get { return _tv.TextSize; }
            set { _tv.TextSize = value; }
        }

        /// <summary>
        /// Write-only: the value is a drawable resource id resolved through Context.GetDrawable.
        /// </summary>
        public int Image
        {
            set { _iv.SetImageDrawable(Context.GetDrawable(value)); }
        }

        public void TriggerFlash()
        {
            Color newColourTransparent = new Color(28, 233, 28, 0);
            Color newColourFlash = new Color(28, 233, 28, 120);
            // The same 300 ms pulse as the other settings rows, from transparent through
            // translucent green and back, ending transparent as Initialize left it.
            ObjectAnimator rowFlashAnim = ObjectAnimator.OfInt(this, "backgroundColor", (int)newColourTransparent, (int)newColourFlash, (int)newColourTransparent);
            rowFlashAnim.SetEvaluator(new ArgbEvaluator());
            rowFlashAnim.SetInterpolator(new AccelerateDecelerateInterpolator());
            rowFlashAnim.SetDuration(300);
            rowFlashAnim.Start();
        }

        private void Initialize(Context context)
        {
            SetBackgroundColor(Color.Transparent);

            // Uses the View's Context property, which is already valid because the base
            // constructor has run.
            Inflate(Context, Resource.Layout.Cell_Settings_ImageView, this);
            _tv = (TextView)FindViewById(Resource.Id.cell_settings_image_tv);
            _iv = (ImageView)FindViewById(Resource.Id.cell_settings_image_iv);

            _tv.TextSize = 24;
            _tv.SetTextColor(Color.Black);

            _tv.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
        }
    }
}
