// Stands in for Mono.Android's Android.Views MotionEvent and KeyEvent: one touch or key event as the host makes it.
namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            DownTime = downTime;
            EventTime = eventTime;
            Action = action;
            _x = x;
            _y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(downTime, eventTime, action, x, y);
        }

        public MotionEventActions Action { get; private set; }

        public MotionEventActions ActionMasked
        {
            get { return Action & MotionEventActions.Mask; }
        }

        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public int PointerCount
        {
            get { return 1; }
        }

        /// <summary>X relative to the view the event is dispatched to.</summary>
        public float GetX()
        {
            return _x;
        }

        public float GetY()
        {
            return _y;
        }

        public float GetX(int pointerIndex)
        {
            return _x;
        }

        public float GetY(int pointerIndex)
        {
            return _y;
        }

        public float RawX
        {
            get { return _x; }
        }

        public float RawY
        {
            get { return _y; }
        }

        public void Recycle()
        {
        }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2,
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Enter = 66,
        Del = 67,
        Menu = 82,
        Search = 84,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; private set; }
        public Keycode KeyCode { get; private set; }
    }
}
