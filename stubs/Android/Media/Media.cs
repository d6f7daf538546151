// Stand-in for the Android platform (Android.Media): the phone has no speaker here, so sounds are loaded from the
// app's raw resources and played without output; volumes are the phone's (media at 10 of 15).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;

namespace Android.Media
{
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
    public enum StreamType { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
    public enum AudioUsageKind { Unknown = 0, Media = 1, Game = 14 }
    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage) { return this; }
            public Builder SetContentType(AudioContentType contentType) { return this; }
            public AudioAttributes Build() { return new AudioAttributes(); }
        }
    }

    public class AudioManager : Java.Lang.Object
    {
        internal AudioManager() { }
        public int GetStreamMaxVolume(Stream streamType) { return 15; }
        public int GetStreamVolume(Stream streamType) { return 10; }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }
    }

    public class SoundPool : Java.Lang.Object
    {
        readonly Dictionary<int, string> sounds = new Dictionary<int, string>();
        int nextSound = 1, nextStream = 1;

        SoundPool() { }

        public class Builder : Java.Lang.Object
        {
            public Builder SetAudioAttributes(AudioAttributes attributes) { return this; }
            public Builder SetMaxStreams(int maxStreams) { return this; }
            public SoundPool Build() { return new SoundPool(); }
        }

        /// <summary>Loads a raw resource; returns its sound id (0 when the resource has no file).</summary>
        public int Load(Context context, int resId, int priority)
        {
            string file = ResourceTable.File("Raw", "raw", resId);
            if (file == null) return 0;
            lock (sounds) { sounds[nextSound] = file; return nextSound++; }
        }

        /// <summary>Starts a sound; returns its stream id (0 when the sound is not loaded).</summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            lock (sounds) return sounds.ContainsKey(soundID) ? nextStream++ : 0;
        }

        public void Stop(int streamID) { }
    }
}

namespace Android.Media.Session
{
    /// <summary>The app only names this namespace in a using; the session type keeps it declared.</summary>
    public class MediaSession : Java.Lang.Object { }
}
