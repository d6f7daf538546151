/*
 * Loads the app's sound effects into one SoundPool and plays them on request. It plays one-shot
 * effects by index and manages two looping timer sounds that can be stopped together. Each
 * playback checks the global sound setting first. All calls lock on the same list, so playing and
 * stopping from different threads are serialised.
 */
using Android.Content;
using Android.Media;
using System.Collections.Generic;
using static Android.Icu.Text.CaseMap;

namespace Bravodex.Classes
{
    public class BravodexSFX
    {
        private SoundPool _soundPool;
        /// <summary>
        /// Holds the stream ID of a running looping sound. Zero means not playing, which stops the
        /// timer methods from starting a second copy of the same loop.
        /// </summary>
        private int _streamID_Green = 0;
        private int _streamID_Red = 0;

        /// <summary>
        /// Holds the sample IDs returned by Load, in load order. The public Sfx fields are
        /// positions in this list, not SoundPool IDs.
        /// </summary>
        List<int> _pool = new List<int>();

        public int SfxBarFillGreen;
        public int SfxBarFillYellow;
        public int SfxBarFillRed;
        public int SfxCalConfirm;
        public int SfxClearCancel;
        public int SfxEndConfirm;
        public int SfxMovePrompt;
        public int SfxStartMeasure;
        public int SfxStepPrompt;
        public int SfxWarningNote;

        public BravodexSFX(Context context)
        {
            AudioAttributes audioAttributes = new AudioAttributes.Builder().SetUsage(AudioUsageKind.Media)
                .SetContentType(AudioContentType.Sonification).Build();

            // At most three sounds play at once, and SoundPool stops lower-priority streams beyond
            // that.
            SoundPool.Builder builder = new SoundPool.Builder()
                .SetAudioAttributes(audioAttributes)
                .SetMaxStreams(3);
            _soundPool = builder.Build();

            // Each Sfx field is set to the position of the sample just added, so callers pass
            // these indices to PlaySFX.
            _pool.Add(_soundPool.Load(context, Resource.Raw._048530_impact_smash_metal_8, 1)); SfxBarFillGreen = 0;
            _pool.Add(_soundPool.Load(context, Resource.Raw._048540_impact_smash_metal_1, 1)); SfxBarFillRed = 1;
            _pool.Add(_soundPool.Load(context, Resource.Raw._485371__breviceps__modem_receiving_loop, 1)); SfxCalConfirm = 2;
            _pool.Add(_soundPool.Load(context, Resource.Raw._524477__jackethron__click_button_pop_fancy, 1)); SfxClearCancel = 3;
            _pool.Add(_soundPool.Load(context, Resource.Raw._524600__jackethron__hard_click, 1)); SfxEndConfirm = 4;
            _pool.Add(_soundPool.Load(context, Resource.Raw._572640__developerarts0__mouse_click_20, 1)); SfxMovePrompt = 5;
            _pool.Add(_soundPool.Load(context, Resource.Raw._599478__rhodesmas__connected_01, 1)); SfxStartMeasure = 6;
            _pool.Add(_soundPool.Load(context, Resource.Raw._599493__rhodesmas__disconnected_01, 1)); SfxStepPrompt = 7;
            _pool.Add(_soundPool.Load(context, Resource.Raw._642910__matrixxx__message_01_0000, 1)); SfxWarningNote = 8;

        }

        public void PlaySFX(int sfxID)
        {
            lock (_pool)
            {
                // Indices outside the loaded list are ignored rather than throwing.
                if (sfxID >= 0 && sfxID < _pool.Count)
                {
                    // Plays once (loop 0) at full volume and normal rate.
                    if (GlobalItems.S.FlagSounds)
                        _soundPool.Play(_pool[sfxID], 1, 1, 1, 0, 1.0f);
                }
            }
        }

        public void PlayTimerGreen()
        {
            lock (_pool)
            {
                if (_streamID_Green == 0)
                {
                    if (GlobalItems.S.FlagSounds)
                        _streamID_Green = _soundPool.Play(_pool[SfxBarFillGreen], 0.9f, 0.9f, 1, -1, 1.0f);
                }
            }
        }

        public void PlayTimerRed()
        {
            lock (_pool)
            {
                if (_streamID_Red == 0)
                {
                    if (GlobalItems.S.FlagSounds)
                        _streamID_Red = _soundPool.Play(_pool[SfxBarFillRed], 1, 1, 1, -1, 1.0f);
                }
            }
        }

        public void StopTimerSFX()
        {
            lock (_pool)
            {
                // Each loop is stopped only if it was started, and its ID is reset so the matching
                // Play method can start it again.
                if (_streamID_Green != 0)
                {
                    _soundPool.Stop(_streamID_Green);
                    _streamID_Green = 0;
                }
                if (_streamID_Red != 0)
                {
                    lock (_pool)
                    {
                        _soundPool.Stop(_streamID_Red);
                        _streamID_Red = 0;
                    }
                }
            }
        }

    }
}
