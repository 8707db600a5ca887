/*
 * Plays one of two short sounds to report success or failure: the constructor loads both raw
 * resources into a single-stream SoundPool on the notification stream, and PlaySuccessOrFail picks
 * which loaded sample to play.
 */
namespace Gemini.Services
{
    using Android.Content;
    using Android.Media;

    public class AudioService : IAudioService
    {
        private Android.Media.SoundPool _soundPool = new SoundPool(
            1,
            global::Android.Media.Stream.Notification,
            0);

        private int _success;

        private int _fail;

        public AudioService(Context context)
        {
            _success = _soundPool.Load(context, Resource.Raw.success, 1);
            _fail = _soundPool.Load(context, Resource.Raw.failure, 1);
        }

        public void PlaySuccessOrFail(bool success)
        {
            Play(success ? _success : _fail);
        }

        private void Play(int sound)
        {
            _soundPool.Play(sound, 1.0f, 1.0f, 1, 0, 1);
        }
    }
}
