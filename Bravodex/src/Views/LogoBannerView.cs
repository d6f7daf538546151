/*
 * Shows a banner whose height follows its width, with a GIF logo centered between two image
 * buttons. Initialize inflates the layout, loads the logo bytes into the GIF view and passes
 * button clicks on as the LogoBannerButtonLeft and LogoBannerButtonRight events. The Set and Clear
 * methods change each button's icon, accessibility text and visibility. RunAnimation and
 * PauseAnimation start and stop the GIF through the animating flag. OnFrameAvailable also clears
 * that flag when it stops playback after a fixed number of frames.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Felipecsl.GifImageViewLibrary;
using Bravodex.Classes;

namespace Bravodex.Views {


    public class LogoBannerView : RelativeLayout, GifImageView.IOnFrameAvailableListener {
        public ImageButton buttonLeft;
        public ImageButton buttonRight;
        GifImageView gifImageView;
        /// <summary>
        /// Counts frames passed to OnFrameAvailable. Only that method resets it, so a restart
        /// through RunAnimation or a logo click continues from the current count.
        /// </summary>
        private int gifImageViewFrameCtr;
        /// <summary>
        /// Tracks whether this class believes the GIF is playing. RunAnimation and PauseAnimation
        /// check it before starting or stopping.
        /// </summary>
        bool animating;

        public event EventHandler<EventArgs> LogoBannerButtonLeft;
        public event EventHandler<EventArgs> LogoBannerButtonRight;


        public LogoBannerView(Context context, IAttributeSet attrs) : base(context, attrs) {
            Initialize(context);
        }

        public LogoBannerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
            Initialize(context);
        }

        /// <summary>
        /// Start the animation if the pram 'restart' is false. Otherwise reset the animation and start it.
        /// </summary>
        /// <param name="restart"></param>
        public void RunAnimation(bool restart = true) {
            // With restart true (the default), the GIF is stopped and the flag cleared, so the
            // start below always runs. With false, a GIF already playing is left alone.
            if(restart) {
                // Reset
                gifImageView.StopAnimation();
                animating = false;
            }
            if(!(animating)) {
                gifImageView.StartAnimation();
                animating = true;
            }
        }

        public void PauseAnimation() {
            // Stops only when flagged as animating. If stopping throws, the error goes to
            // analytics and the flag stays set.
            if(animating) {
                try {
                    gifImageView.StopAnimation();
                    animating = false;
                } catch (Exception exc) {
                    BravodexAnalytics.HandleException("LogoBannerView", "PauseAnimation", exc);
                }
            }
        }

        public View GetButtonView(bool leftButton = true) {
            return leftButton ? buttonLeft : buttonRight;
        }

        public void ClearButtonLeft() {
            // Invisible rather than Gone, so the button still takes up its space in the layout.
            buttonLeft.Visibility = ViewStates.Invisible;
        }
        public void SetButtonleftBack() {
            buttonLeft.ContentDescription = Context.GetString(Resource.String.a11_GoBack);
            buttonLeft.SetImageDrawable(Context.GetDrawable(Resource.Drawable.ic_arrow_back_black));
            buttonLeft.Visibility = ViewStates.Visible;
        }

        public void SetButtonLeftCancel() {
            buttonLeft.ContentDescription = Context.GetString(Resource.String.a11_CancelMeasurement);
            buttonLeft.SetImageDrawable(Context.GetDrawable(Resource.Drawable.ic_close_black));
            buttonLeft.Visibility = ViewStates.Visible;
        }

        public void SetButtonLeftHelp() {
            buttonLeft.ContentDescription = Context.GetString(Resource.String.a11_Help);
            buttonLeft.SetImageDrawable(Context.GetDrawable(Resource.Drawable.help));
            buttonLeft.Visibility = ViewStates.Visible;
        }

        public void ClearButtonRight() {
            buttonRight.Visibility = ViewStates.Invisible;
        }

        public void SetButtonRightSettings() {
            buttonRight.ContentDescription = Context.GetString(Resource.String.a11_Settings);
            buttonRight.SetImageDrawable(Context.GetDrawable(Resource.Drawable.ic_settings_black));
            buttonRight.Visibility = ViewStates.Visible;
        }


        void Initialize(Context context) {
            Inflate(context, Resource.Layout.LayoutLogoBannerView, this);

            // Animated Logo - GIF
            gifImageView = FindViewById<GifImageView>(Resource.Id.gifimageview);
            buttonLeft =   FindViewById<ImageButton>(Resource.Id.buttonLeft);
            buttonRight =  FindViewById<ImageButton>(Resource.Id.buttonRight);
            // Registers this view so OnFrameAvailable receives each frame the GIF view produces.
            gifImageView.OnFrameAvailableListener = this;
            gifImageViewFrameCtr = 0;

            // Any exception while loading the logo bytes is swallowed, so construction continues.
            try {
                gifImageView.SetBytes(GlobalItems.logoAnimation);
            } catch (Exception) {
            }

            gifImageView.Click += (object sender, EventArgs e) => {
                // Reset animation when logo is clicked
                gifImageView.StopAnimation();
                gifImageView.StartAnimation();
            };
            buttonLeft.Click += (object sender, EventArgs e) => {
                // Handlers receive the banner itself as sender, not the button.
                LogoBannerButtonLeft?.Invoke(this, e);
            };
            buttonRight.Click += (object sender, EventArgs e) => {
                LogoBannerButtonRight?.Invoke(this, e);
            };
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) {
            // Only the width spec is used, and the incoming height spec is replaced. For example,
            // a width of 1000 px gives a height of 140, horizontal margins of 80 and a GIF width
            // of 420. If density times ButtonSize were 96, the vertical margins would be (140 -
            // 96) / 2 = 22.
            int size = MeasureSpec.GetSize(widthMeasureSpec);

            // Height is 14% of the width
            int height = (int)Math.Round(size * 0.14);

            heightMeasureSpec = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);

            // Position buttons at vert center of banner
            int buttonMarginVert = (int)Math.Round((size * 0.14 - (Resources.DisplayMetrics.Density * (float)GlobalItems.ButtonSize)) / (float)2);

            // Position buttons 8% of the width from left or right
            int buttonMarginHorz = (int)Math.Round(size * 0.08);

            // Change layout margins to position buttons
            (buttonLeft.LayoutParameters as RelativeLayout.LayoutParams).SetMargins(buttonMarginHorz, buttonMarginVert, 0, buttonMarginVert);
            (buttonRight.LayoutParameters as RelativeLayout.LayoutParams).SetMargins(0, buttonMarginVert, buttonMarginHorz, buttonMarginVert);

            // Set width of GIF centered in banner
            (gifImageView.LayoutParameters as RelativeLayout.LayoutParams).Width = height * 3;  // scaled from original 3:1 aspect ratio

            // Margins and the GIF width are set before the base measure so the children are
            // measured with them in this same pass.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        public Bitmap OnFrameAvailable(Bitmap bitmap) {
            try {
                // The counter is incremented before the check, so the 66th frame since the last
                // reset stops playback, zeroes the counter and clears animating, which lets a
                // later RunAnimation(false) start again.
                if(++gifImageViewFrameCtr >= 66) {
                    gifImageView.StopAnimation();
                    gifImageViewFrameCtr = 0;
                    GC.Collect();
                    animating = false;
                }
            } catch (Exception) {

            }
            // The frame is handed back to the GIF view unchanged.
            return bitmap;
        }


    }
}
