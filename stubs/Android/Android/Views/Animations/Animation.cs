// Stands in for Mono.Android's Android.Views.Animations: view animations are not drawn; each one tells its
// listeners it started, then (after its duration, on the main looper) that it ended, unless it repeats forever.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.Views.Animations
{
    public interface IInterpolator : Android.Animation.ITimeInterpolator
    {
    }

    public abstract class BaseInterpolator : Java.Lang.Object, IInterpolator
    {
        public abstract float GetInterpolation(float input);
    }

    public class LinearInterpolator : BaseInterpolator
    {
        public override float GetInterpolation(float input)
        {
            return input;
        }
    }

    public class AccelerateInterpolator : BaseInterpolator
    {
        public override float GetInterpolation(float input)
        {
            return input * input;
        }
    }

    public class DecelerateInterpolator : BaseInterpolator
    {
        public DecelerateInterpolator()
        {
        }

        /// <summary>
        /// The factor is ignored, so the curve is always that of factor 1, where Android uses 1 -
        /// (1 - t)^(2*factor).
        /// </summary>
        public DecelerateInterpolator(float factor)
        {
        }

        public override float GetInterpolation(float input)
        {
            return 1f - (1f - input) * (1f - input);
        }
    }

    public class AccelerateDecelerateInterpolator : BaseInterpolator
    {
        public override float GetInterpolation(float input)
        {
            return (float)(Math.Cos((input + 1) * Math.PI) / 2.0) + 0.5f;
        }
    }

    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        private IAnimationListener _listener;
        private CancellationTokenSource _pending;

        public Animation()
        {
        }

        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public bool FillAfter { get; set; }
        public bool FillBefore { get; set; } = true;
        public int RepeatCount { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
        public IInterpolator Interpolator { get; set; }

        /// <summary>Between start and end.</summary>
        public bool HasStarted { get; private set; }
        public bool HasEnded { get; private set; }

        /// <summary>The anim resource this was loaded from, 0 when made in code.</summary>
        public int ResourceId { get; internal set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

        public void SetAnimationListener(IAnimationListener listener)
        {
            _listener = listener;
        }

        public void SetInterpolator(IInterpolator i)
        {
            Interpolator = i;
        }

        /// <summary>
        /// Empty here, so the resource is never loaded and Interpolator keeps its value, while
        /// Android loads it and sets it.
        /// </summary>
        public void SetInterpolator(Context context, int resID)
        {
        }

        public virtual void Start()
        {
        }

        public virtual void Cancel()
        {
            if (_pending != null)
                _pending.Cancel();
            if (HasStarted && !HasEnded)
                End();
        }

        public void Reset()
        {
            HasStarted = false;
            HasEnded = false;
        }

        /// <summary>A view started this animation: start now, end after the duration (never, when it repeats forever).</summary>
        internal void Run(View view)
        {
            if (_pending != null)
                _pending.Cancel();
            HasStarted = true;
            HasEnded = false;
            if (_listener != null)
                _listener.OnAnimationStart(this);
            if (AnimationStart != null)
                AnimationStart(this, new AnimationStartEventArgs(this));
            // Neither AnimationRepeat nor OnAnimationRepeat is ever raised, though Android raises
            // them on each repeat.
            if (RepeatCount == Infinite)
                return;
            var pending = new CancellationTokenSource();
            _pending = pending;
            long total = StartOffset + Duration * (RepeatCount + 1);
            var handler = new Handler(Looper.MainLooper);
            Task.Delay(TimeSpan.FromMilliseconds(total), pending.Token).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                    handler.Post(() =>
                    {
                        if (!pending.IsCancellationRequested && !HasEnded)
                            End();
                    });
            });
        }

        private void End()
        {
            HasEnded = true;
            if (_listener != null)
                _listener.OnAnimationEnd(this);
            if (AnimationEnd != null)
                AnimationEnd(this, new AnimationEndEventArgs(this));
        }

        public interface IAnimationListener : Android.Runtime.IJavaObject
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; private set; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; private set; }
        }

        public class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; private set; }
        }
    }

    public class AlphaAnimation : Animation
    {
        /// <summary>
        /// The alphas are ignored and nothing is drawn, while Android applies them to the view on
        /// each frame.
        /// </summary>
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }

    public class TranslateAnimation : Animation
    {
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
        {
        }
    }

    public class ScaleAnimation : Animation
    {
        public ScaleAnimation(float fromX, float toX, float fromY, float toY)
        {
        }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees)
        {
        }
    }

    public class AnimationSet : Animation
    {
        public AnimationSet(bool shareInterpolator)
        {
        }

        public void AddAnimation(Animation a)
        {
            // The child itself is not kept: only Duration grows to cover its offset plus duration,
            // where Android keeps and runs each child.
            Duration = Math.Max(Duration, a.StartOffset + a.Duration);
        }
    }

    public static class AnimationUtils
    {
        /// <summary>An animation from an anim (or animator) XML file: its duration, offset and repeat count are read.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            // A plain Animation is returned, never the subclass the XML names, and an id with no
            // file gives a bare animation where Android throws Resources.NotFoundException.
            var animation = new Animation { ResourceId = id };
            string path = Android.Content.Res.Resources.FilePath(id);
            if (path == null || !File.Exists(path))
                return animation;
            XElement root = XDocument.Load(path).Root;
            XNamespace android = Android.Util.XmlAttributeSet.AndroidNamespace;
            foreach (XElement element in root.DescendantsAndSelf())
            {
                long duration, offset;
                int repeat;
                if (long.TryParse((string)element.Attribute(android + "duration"), out duration))
                    animation.Duration = Math.Max(animation.Duration, duration);
                if (long.TryParse((string)element.Attribute(android + "startOffset"), out offset))
                    animation.StartOffset = Math.Max(animation.StartOffset, offset);
                string repeatCount = (string)element.Attribute(android + "repeatCount");
                if (repeatCount == "infinite")
                    animation.RepeatCount = Animation.Infinite;
                else if (int.TryParse(repeatCount, out repeat) && animation.RepeatCount != Animation.Infinite)
                    animation.RepeatCount = Math.Max(animation.RepeatCount, repeat);
            }
            string fillAfter = (string)root.Attribute(android + "fillAfter");
            animation.FillAfter = fillAfter == "true";
            return animation;
        }
    }
}
