/*
 * A settings row pairing a label with a switch, inflated from a layout. The switch's thumb and
 * track share one colour list. Its checked-change events are raised again through CheckedChange
 * with this view as sender, so listeners subscribe to the row rather than the inner switch.
 * TriggerFlash pulses the background green like the other settings rows.
 */
using System;
using Android.Animation;
using Android.Content;
using AndroidX.Core.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Bravodex.Classes;
using static Android.Widget.CompoundButton;

namespace Bravodex.Views
{
    public class SettingsOnOffView : RelativeLayout
    {
        TextView _tv;
        Switch _sw;

        #region Constructors
        public SettingsOnOffView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public SettingsOnOffView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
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
        /// Setting Checked to a different value fires the switch's listener and therefore
        /// CheckedChange as well.
        /// </summary>
        public bool Checked
        {
            get { return _sw.Checked; }
            set { _sw.Checked = value; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        private void Initialize(Context context)
        {
            SetBackgroundColor(Color.Transparent);

            Inflate(Context, Resource.Layout.Cell_Settings_OnOffView, this);
            _tv = (TextView)FindViewById(Resource.Id.cell_settings_onoff_label);
            try
            {
                _sw = (Switch)FindViewById(Resource.Id.cell_settings_onoff_switch);
            }
            catch (Exception)
            {
            }
            _sw.CheckedChange += _sw_CheckedChange;

            _tv.TextSize = 24;
            _tv.SetTextColor(Color.Black);

            // ColorStateList uses the first state set that matches, so the order matters: checked
            // wins even when the switch is disabled, disabled comes next, and the empty set
            // matches every remaining state.
            int[][] states = new int[][] {
                new int[] { Android.Resource.Attribute.StateChecked}, // checked
                new int[] {-Android.Resource.Attribute.StateEnabled }, // disabled
                new int[] { } // unchecked
            };

            // One colour per state set above: the secondary colour when checked, light grey
            // otherwise.
            int[] thumbColors = new int[] {
                new Color(ContextCompat.GetColor(Context, Resource.Color.secondaryColor)),
                Color.LightGray,
                Color.LightGray
            };

            _sw.ThumbTintList = new ColorStateList(states, thumbColors);
            // The track reuses the thumb colours.
            _sw.TrackTintList = new ColorStateList(states, thumbColors);

            _tv.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Passes on the original event arguments but replaces the sender with this row.
        /// </summary>
        private void _sw_CheckedChange(object sender, CheckedChangeEventArgs e)
        {
            CheckedChange?.Invoke(this, e);
        }

        public void TriggerFlash()
        {
            Color newColourTransparent = new Color(28, 233, 28, 0);
            Color newColourFlash = new Color(28, 233, 28, 120);
            ObjectAnimator rowFlashAnim = ObjectAnimator.OfInt(this, "backgroundColor", (int)newColourTransparent, (int)newColourFlash, (int)newColourTransparent);
            rowFlashAnim.SetEvaluator(new ArgbEvaluator());
            rowFlashAnim.SetInterpolator(new AccelerateDecelerateInterpolator());
            rowFlashAnim.SetDuration(300);
            rowFlashAnim.Start();
        }

    }
}
