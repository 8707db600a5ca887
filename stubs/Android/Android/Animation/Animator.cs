// Stands in for Mono.Android's Android.Animation (Animator, ValueAnimator, ObjectAnimator, AnimatorSet): nothing
// is drawn frame by frame; an animator takes its start value when started and its end value after its duration
// (on the main looper), telling its listeners; one that repeats forever stays running until cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;

namespace Android.Animation
{
    public interface ITimeInterpolator : Android.Runtime.IJavaObject
    {
        float GetInterpolation(float input);
    }

    public enum ValueAnimatorRepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    public abstract class Animator : Java.Lang.Object
    {
        private readonly List<IAnimatorListener> _listeners = new List<IAnimatorListener>();
        private CancellationTokenSource _pending;

        public event EventHandler AnimationStart;

        public event EventHandler AnimationEnd;

        public event EventHandler AnimationCancel;

        public event EventHandler AnimationRepeat;

        public virtual long Duration { get; set; } = 300;
        public virtual long StartDelay { get; set; }
        public bool IsRunning { get; private set; }
        public bool IsStarted { get; private set; }
        public bool IsPaused { get; private set; }

        public virtual Animator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        /// <summary>
        /// The interpolator is dropped, unlike Android, which keeps it to shape each frame; here
        /// only the start and end values are ever applied, so it could change nothing.
        /// </summary>
        public virtual void SetInterpolator(ITimeInterpolator value)
        {
        }

        public void AddListener(IAnimatorListener listener)
        {
            _listeners.Add(listener);
        }

        public void RemoveListener(IAnimatorListener listener)
        {
            _listeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
            AnimationStart = null;
            AnimationEnd = null;
            AnimationCancel = null;
            AnimationRepeat = null;
        }

        /// <summary>Total time until the end, or -1 when it repeats forever.</summary>
        internal virtual long TotalDuration
        {
            get { return StartDelay + Duration; }
        }

        public virtual void Start()
        {
            if (_pending != null)
                _pending.Cancel();
            // IsRunning turns true at once, even with a StartDelay, unlike Android, where it stays
            // false until the delay has passed.
            IsStarted = IsRunning = true;
            IsPaused = false;
            ApplyStart();
            foreach (IAnimatorListener listener in _listeners.ToList())
                listener.OnAnimationStart(this);
            if (AnimationStart != null)
                AnimationStart(this, EventArgs.Empty);
            long total = TotalDuration;
            if (total < 0)
                return;
            var pending = new CancellationTokenSource();
            _pending = pending;
            var handler = new Handler(Looper.MainLooper);
            Task.Delay(TimeSpan.FromMilliseconds(total), pending.Token).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                    handler.Post(() =>
                    {
                        if (!pending.IsCancellationRequested)
                            End();
                    });
            });
        }

        /// <summary>Jumps to the end values and tells the listeners it ended.</summary>
        public virtual void End()
        {
            // Does nothing on an animator that was never started, unlike Android, whose end()
            // first starts it, then applies the end value and tells the start and end listeners.
            if (!IsStarted)
                return;
            if (_pending != null)
                _pending.Cancel();
            IsStarted = IsRunning = false;
            ApplyEnd();
            foreach (IAnimatorListener listener in _listeners.ToList())
                listener.OnAnimationEnd(this);
            if (AnimationEnd != null)
                AnimationEnd(this, EventArgs.Empty);
        }

        /// <summary>Stops where it is: the listeners hear cancel, then end.</summary>
        public virtual void Cancel()
        {
            if (!IsStarted)
                return;
            if (_pending != null)
                _pending.Cancel();
            IsStarted = IsRunning = false;
            foreach (IAnimatorListener listener in _listeners.ToList())
                listener.OnAnimationCancel(this);
            if (AnimationCancel != null)
                AnimationCancel(this, EventArgs.Empty);
            foreach (IAnimatorListener listener in _listeners.ToList())
                listener.OnAnimationEnd(this);
            if (AnimationEnd != null)
                AnimationEnd(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only sets IsPaused: the scheduled End still fires on time and no pause listener is told,
        /// unlike Android, where a paused animator stops advancing until it is resumed.
        /// </summary>
        public virtual void Pause()
        {
            if (IsStarted)
                IsPaused = true;
        }

        public virtual void Resume()
        {
            IsPaused = false;
        }

        internal virtual void ApplyStart()
        {
        }

        internal virtual void ApplyEnd()
        {
        }

        public interface IAnimatorListener : Android.Runtime.IJavaObject
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationCancel(Animator animation)
        {
        }

        public virtual void OnAnimationEnd(Animator animation)
        {
        }

        public virtual void OnAnimationRepeat(Animator animation)
        {
        }

        public virtual void OnAnimationStart(Animator animation)
        {
        }
    }

    public class ValueAnimator : Animator
    {
        public const int Infinite = -1;

        private object[] _values = new object[0];

        public int RepeatCount { get; set; }
        public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;

        /// <summary>The value last applied (the start value once started, the end value once ended).</summary>
        public Java.Lang.Object AnimatedValue { get; private set; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public static ValueAnimator OfInt(params int[] values)
        {
            return new ValueAnimator { Values = values.Cast<object>().ToArray() };
        }

        public static ValueAnimator OfFloat(params float[] values)
        {
            return new ValueAnimator { Values = values.Cast<object>().ToArray() };
        }

        public void SetIntValues(params int[] values)
        {
            Values = values.Cast<object>().ToArray();
        }

        public void SetFloatValues(params float[] values)
        {
            Values = values.Cast<object>().ToArray();
        }

        public new ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        internal object[] Values
        {
            get { return _values; }
            set { _values = value ?? new object[0]; }
        }

        internal override long TotalDuration
        {
            get { return RepeatCount == Infinite ? -1 : StartDelay + Duration * (RepeatCount + 1); }
        }

        internal override void ApplyStart()
        {
            if (_values.Length > 0)
                Apply(_values[0]);
        }

        /// <summary>The end value; after an odd number of reversed repeats that is the start value.</summary>
        internal override void ApplyEnd()
        {
            if (_values.Length == 0)
                return;
            bool reversed = RepeatMode == ValueAnimatorRepeatMode.Reverse && RepeatCount % 2 == 1;
            Apply(reversed ? _values[0] : _values[_values.Length - 1]);
        }

        internal virtual void Apply(object value)
        {
            AnimatedValue = Android.Widget.JavaHolder.Wrap(value);
            if (Update != null)
                Update(this, new AnimatorUpdateEventArgs(this));
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; private set; }
        }
    }

    /// <summary>Animates a property of a target: "progress" sets Progress, or calls its setter (setProgress, as Java finds it).</summary>
    public sealed class ObjectAnimator : ValueAnimator
    {
        private Java.Lang.Object _target;
        private string _propertyName;

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
        {
            return new ObjectAnimator { _target = target, _propertyName = propertyName, Values = values.Cast<object>().ToArray() };
        }

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            return new ObjectAnimator { _target = target, _propertyName = propertyName, Values = values.Cast<object>().ToArray() };
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public Java.Lang.Object Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public new ObjectAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        internal override void Apply(object value)
        {
            SetProperty(value);
            base.Apply(value);
        }

        private void SetProperty(object value)
        {
            if (_target == null || string.IsNullOrEmpty(_propertyName))
                return;
            string name = char.ToUpperInvariant(_propertyName[0]) + _propertyName.Substring(1);
            Type type = _target.GetType();
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (property != null && property.CanWrite)
            {
                property.SetValue(_target, Convert.ChangeType(value, property.PropertyType));
                return;
            }
            MethodInfo setter = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, "Set" + name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == 1);
            if (setter != null)
                setter.Invoke(_target, new[] { Convert.ChangeType(value, setter.GetParameters()[0].ParameterType) });
        }
    }

    /// <summary>Animators played together or one after another; the set ends when the last one would.</summary>
    public sealed class AnimatorSet : Animator
    {
        private readonly List<Animator> _together = new List<Animator>();
        private readonly List<Animator> _sequence = new List<Animator>();

        public void PlayTogether(params Animator[] items)
        {
            _together.AddRange(items);
        }

        public void PlaySequentially(params Animator[] items)
        {
            _sequence.AddRange(items);
        }

        public Builder Play(Animator anim)
        {
            _together.Add(anim);
            return new Builder(this);
        }

        public override Animator SetDuration(long duration)
        {
            foreach (Animator child in _together.Concat(_sequence))
                child.Duration = duration;
            Duration = duration;
            return this;
        }

        internal override long TotalDuration
        {
            get
            {
                IEnumerable<long> together = _together.Select(a => a.TotalDuration);
                long sequence = _sequence.Any(a => a.TotalDuration < 0) ? -1 : _sequence.Sum(a => a.TotalDuration);
                if (sequence < 0 || together.Any(t => t < 0))
                    return -1;
                return StartDelay + Math.Max(sequence, together.DefaultIfEmpty(0).Max());
            }
        }

        /// <summary>
        /// Only the children's values are applied (their Update events fire); their own start and
        /// end listeners are never told and their IsStarted stays false, unlike Android, where the
        /// set starts each child.
        /// </summary>
        internal override void ApplyStart()
        {
            foreach (Animator child in _together.Concat(_sequence.Take(1)))
                child.ApplyStart();
        }

        internal override void ApplyEnd()
        {
            foreach (Animator child in _together.Concat(_sequence))
                child.ApplyEnd();
        }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly AnimatorSet _set;

            internal Builder(AnimatorSet set)
            {
                _set = set;
            }

            public Builder With(Animator anim)
            {
                _set._together.Add(anim);
                return this;
            }

            /// <summary>
            /// Before and After both just append to the sequence, which starts at the same time as
            /// the Play animator, unlike Android, where Before starts anim once the Play animator
            /// ends and After starts the Play animator once anim ends.
            /// </summary>
            public Builder Before(Animator anim)
            {
                _set._sequence.Add(anim);
                return this;
            }

            public Builder After(Animator anim)
            {
                _set._sequence.Add(anim);
                return this;
            }
        }
    }
}
