/*
 * Plays the calibration help video full screen in portrait, with a back button that closes the
 * screen. When the shared globals are missing, the screen hands over to start-up and returns
 * before any view exists. OnResume and OnPause then start and stop playback for as long as the
 * screen is shown.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using AndroidX.AppCompat.App;

using Bravodex.Classes;
using Bravodex.Model;

namespace Bravodex.Activities
{
    /// <summary>
    /// Plays the calibration video (help of the calibration screen)
    /// </summary>
    [Activity(Label = "ActivityVideoCal", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityVideoCal : AppCompatActivity
    {
        private VideoView _videoView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without the globals, StartupPrep relaunches this screen and finishes it, so the
            // return must come before SetContentView; _videoView then stays null.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            SetContentView(Resource.Layout.activity_video_cal);

            _videoView = FindViewById<VideoView>(Resource.Id.videoView);
            _videoView.SetVideoURI(new VideoItem(this, VideoItem.VideoItemEnum.Calibration).uri);

            Button back = FindViewById<Button>(Resource.Id.buttonBack);
            back.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.back), true);
            back.Click += delegate
            {
                Finish();
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The null check covers the start-up return in OnCreate, where no video view was ever
            // found; playback starts on every resume, not only the first.
            _videoView?.Start();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Stops the video whenever the screen leaves the foreground; it is null-safe for the
            // same reason as OnResume.
            _videoView?.StopPlayback();
        }
    }
}
