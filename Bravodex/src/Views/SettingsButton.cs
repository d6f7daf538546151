/*
 * A settings row made of a main label and an optional right-hand arrow label, inflated from a
 * layout and given fixed sizes, colours and fonts in code. Its properties pass straight through to
 * the two inner TextViews, and TriggerFlash briefly pulses a translucent green background over the
 * row.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Bravodex.Classes;

namespace Bravodex.Views
{
    public class SettingsButton : RelativeLayout
    {
        Context _context;
        TextView _textMain;
        TextView _textRightArrow;
        /// <summary>
        /// Hiding uses Gone, so the arrow takes no layout space; an arrow made Invisible some other
        /// way would read as false here.
        /// </summary>
        public bool ShowRightArrow 
        {
            get { return _textRightArrow.Visibility == ViewStates.Visible; }
            set
            {
                if (value)
                {
                    _textRightArrow.Visibility = ViewStates.Visible;
                }
                else
                {
                    _textRightArrow.Visibility = ViewStates.Gone;
                }
            }
        }

        public string MainText
        {
            get { return _textMain.Text; }
            set { _textMain.Text = value; }
        }
        /// <summary>
        /// The getter returns the TextView size in pixels while the setter takes sp, so writing
        /// back a value just read enlarges the text on screens with density above 1.
        /// </summary>
        public float MainTextSize
        {
            get { return _textMain.TextSize; }
            set { _textMain.TextSize = value; }
        }

        public string RightArrowText
        {
            get { return _textRightArrow.Text; }
            set { _textRightArrow.Text = value; }
        }
        public float RightArrowTextSize
        {
            get { return _textRightArrow.TextSize; }
            set { _textRightArrow.TextSize = value; }
        }

        #region Constructors
        public SettingsButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // _context must be set before Initialize, which inflates through it.
            _context = context;
            Initialize();
        }

        public SettingsButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            _context = context;
            Initialize();
        }
        #endregion

        private void Initialize()
        {
            // A transparent background at rest matches the alpha-0 start and end colours of
            // TriggerFlash.
            SetBackgroundColor(Color.Transparent);

            Inflate(_context, Resource.Layout.Cell_Settings_Button, this);
            _textMain = (TextView)FindViewById(Resource.Id.cell_settings_button_text_main);
            _textRightArrow = (TextView)FindViewById(Resource.Id.cell_settings_button_text_arrow);

            _textMain.TextSize = 20;
            _textMain.SetTextColor(Color.Black);
            _textRightArrow.TextSize = 14;
            _textRightArrow.SetTextColor(new Color(ContextCompat.GetColor(_context, Resource.Color.bravodexBlue)));

            _textMain.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            _textRightArrow.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
        }

        public void TriggerFlash()
        {
            Color newColourTransparent = new Color(28, 233, 28, 0);
            Color newColourFlash = new Color(28, 233, 28, 120);
            // Animates setBackgroundColor from transparent to 120-alpha green and back to
            // transparent over 300 ms. ArgbEvaluator is needed because plain integer interpolation
            // of packed colours would mix the channels into unrelated colours.
            ObjectAnimator rowFlashAnim = ObjectAnimator.OfInt(this, "backgroundColor", (int)newColourTransparent, (int)newColourFlash, (int)newColourTransparent);
            rowFlashAnim.SetEvaluator(new ArgbEvaluator());
            rowFlashAnim.SetInterpolator(new AccelerateDecelerateInterpolator());
            rowFlashAnim.SetDuration(300);
            rowFlashAnim.Start();
        }

    }
}
