// Stands in for Mono.Android's Android.Views.ViewPropertyAnimator: the view takes the end values at once.
namespace Android.Views
{
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;

        internal ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            _view.Alpha = value;
            return this;
        }

        public ViewPropertyAnimator TranslationX(float value)
        {
            _view.TranslationX = value;
            return this;
        }

        public ViewPropertyAnimator TranslationY(float value)
        {
            _view.TranslationY = value;
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration)
        {
            // A negative duration is accepted here; Android throws IllegalArgumentException.
            return this;
        }

        public void Start()
        {
        }
    }
}
