// Stands in for Mono.Android's Android.Media.SoundPool: sounds are loaded (their resource ids kept) and "played"
// silently; nothing is heard.
using System.Collections.Generic;
using Android.Content;

namespace Android.Media
{
    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5,
    }

    public class SoundPool : Java.Lang.Object
    {
        private readonly List<int> _sounds = new List<int>();

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
        }

        /// <summary>The resource of each loaded sound (sound id n is index n - 1).</summary>
        public IList<int> Sounds
        {
            get { return _sounds.AsReadOnly(); }
        }

        /// <summary>The sounds played, in order, for whoever wants to check.</summary>
        public List<int> Played { get; } = new List<int>();

        public int Load(Context context, int resId, int priority)
        {
            _sounds.Add(resId);
            return _sounds.Count;
        }

        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            if (soundID < 1 || soundID > _sounds.Count)
                return 0;
            Played.Add(soundID);
            return Played.Count;
        }

        public void Release()
        {
            _sounds.Clear();
        }
    }
}
