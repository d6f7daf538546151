// Stand-in for the Android platform (Mono.Android): Android.Animation and Android.Views.Animations. Animations end at
// once (at the next run of the UI queue), setting their final value and calling their listeners; an animation that
// repeats forever runs until cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;

namespace Android.Animation
{
    public interface ITimeInterpolator { float GetInterpolation(float input); }
    public interface ITypeEvaluator { Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue); }

    public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator
    {
        /// <summary>
        /// Android's ArgbEvaluator blends each colour channel by the fraction; here the start
        /// colour is kept until the fraction reaches 1, which matches only at the ends.
        /// </summary>
        public Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue) => fraction < 1 ? startValue : endValue;
    }

    public enum ValueAnimatorRepeatMode { Restart = 1, Reverse = 2 }

    public abstract class Animator : Java.Lang.Object
    {
        readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();
        public long StartDelay { get; set; }
        public long Duration { get; protected set; }
        public bool IsRunning { get; protected set; }
        public ITimeInterpolator Interpolator { get; private set; }
        public void SetInterpolator(ITimeInterpolator value) => Interpolator = value;
        public void AddListener(IAnimatorListener listener) => listeners.Add(listener);
        public void RemoveAllListeners() => listeners.Clear();
        internal IEnumerable<IAnimatorListener> Listeners => listeners.ToArray();
        public virtual Animator SetDuration(long duration) { Duration = duration; return this; }
        public abstract void Start();
        public abstract void Cancel();

        public interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public class ValueAnimator : Animator
    {
        public const int Infinite = -1;
        readonly List<IAnimatorUpdateListener> updates = new List<IAnimatorUpdateListener>();
        internal Java.Lang.Object[] Values = new Java.Lang.Object[0];
        ITypeEvaluator evaluator;
        int generation;

        public int RepeatCount { get; set; }
        public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;
        public Java.Lang.Object AnimatedValue { get; private set; }
        public float AnimatedFraction { get; private set; }

        public void SetEvaluator(ITypeEvaluator value) => evaluator = value;
        public void AddUpdateListener(IAnimatorUpdateListener listener) => updates.Add(listener);
        public new ValueAnimator SetDuration(long duration) { Duration = duration; return this; }

        public override void Start()
        {
            int gen = ++generation;
            IsRunning = true;
            foreach (var l in Listeners) l.OnAnimationStart(this);
            Android.OS.UiQueue.Post(() =>
            {
                if (gen != generation) return;
                // a reversing animation that repeats an odd number of times ends where it began
                bool back = RepeatMode == ValueAnimatorRepeatMode.Reverse && RepeatCount > 0 && RepeatCount % 2 == 1;
                Set(back ? 0 : 1);
                // An endless animation sets its end value once and calls OnAnimationRepeat only
                // once, then stays running; Android repeats the cycle and calls OnAnimationRepeat
                // each time.
                if (RepeatCount == Infinite) { foreach (var l in Listeners) l.OnAnimationRepeat(this); return; }
                IsRunning = false;
                foreach (var l in Listeners) l.OnAnimationEnd(this);
            }, StartDelay);
        }

        void Set(float fraction)
        {
            if (Values.Length == 0) return;
            AnimatedFraction = fraction;
            Java.Lang.Object end = fraction < 1 ? Values[0] : Values[Values.Length - 1];
            // Only the first and last values are ever used, at fraction 0 or 1, so the middle
            // keyframes of a longer value list are never applied, unlike Android.
            AnimatedValue = evaluator != null && Values.Length > 1 ? evaluator.Evaluate(fraction, Values[0], Values[Values.Length - 1]) : end;
            Apply(AnimatedValue);
            foreach (var u in updates.ToArray()) u.OnAnimationUpdate(this);
        }

        internal virtual void Apply(Java.Lang.Object value) { }

        public override void Cancel()
        {
            if (!IsRunning) return;
            generation++;
            IsRunning = false;
            foreach (var l in Listeners) l.OnAnimationCancel(this);
            foreach (var l in Listeners) l.OnAnimationEnd(this);
        }

        public interface IAnimatorUpdateListener { void OnAnimationUpdate(ValueAnimator animation); }
    }

    public class ObjectAnimator : ValueAnimator
    {
        Java.Lang.Object target;
        string property;

        public static ObjectAnimator OfObject(Java.Lang.Object target, string propertyName, ITypeEvaluator evaluator, params Java.Lang.Object[] values)
        {
            var a = new ObjectAnimator { target = target, property = propertyName, Values = values };
            a.SetEvaluator(evaluator);
            return a;
        }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values) =>
            new ObjectAnimator { target = target, property = propertyName, Values = values.Select(v => (Java.Lang.Object)v).ToArray() };

        /// <summary>
        /// Android's ofArgb attaches an ArgbEvaluator; here none is set, and since the animation
        /// jumps straight to its last value, the final colour comes out the same.
        /// </summary>
        public static ObjectAnimator OfArgb(Java.Lang.Object target, string propertyName, params int[] values) => OfInt(target, propertyName, values);

        public new ObjectAnimator SetDuration(long duration) { Duration = duration; return this; }

        /// <summary>Sets the property through its setter, as the platform does (SetX(value) or the property X).</summary>
        internal override void Apply(Java.Lang.Object value)
        {
            object v = value?.Value;
            if (target == null || v == null) return;
            string name = char.ToUpperInvariant(property[0]) + property.Substring(1);
            Type t = target.GetType();
            MethodInfo m = t.GetMethods().FirstOrDefault(x => x.Name == "Set" + name && x.GetParameters().Length == 1);
            PropertyInfo p = m == null ? t.GetProperty(name) : null;
            Type pt = m?.GetParameters()[0].ParameterType ?? (p?.CanWrite == true ? p.PropertyType : null);
            if (pt == null) return;
            if (v is Android.Graphics.Color c) v = c.ToArgb();
            object arg = pt == typeof(Android.Graphics.Color) ? new Android.Graphics.Color(Convert.ToInt32(v)) : Convert.ChangeType(v, pt);
            if (m != null) m.Invoke(target, new[] { arg }); else p.SetValue(target, arg);
        }
    }

    public class AnimatorSet : Animator
    {
        Animator[] items = new Animator[0];
        public void PlayTogether(params Animator[] items) => this.items = items;
        public new AnimatorSet SetDuration(long duration) { foreach (var a in items) a.SetDuration(duration); Duration = duration; return this; }

        public override void Start()
        {
            IsRunning = true;
            foreach (var l in Listeners) l.OnAnimationStart(this);
            foreach (var a in items) { if (Interpolator != null) a.SetInterpolator(Interpolator); a.StartDelay += StartDelay; a.Start(); }
            Android.OS.UiQueue.Post(() =>
            {
                if (!IsRunning || items.Any(a => a.IsRunning)) return;
                IsRunning = false;
                foreach (var l in Listeners) l.OnAnimationEnd(this);
            }, StartDelay);
        }

        public override void Cancel()
        {
            if (!IsRunning) return;
            IsRunning = false;
            foreach (var a in items) a.Cancel();
            foreach (var l in Listeners) l.OnAnimationCancel(this);
            foreach (var l in Listeners) l.OnAnimationEnd(this);
        }
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator : Android.Animation.ITimeInterpolator { }

    public class AccelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input * input;
    }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2 + 0.5);
    }

    /// <summary>A view animation (res/anim); it leaves the view as it was, as a finished animation does.</summary>
    public class Animation : Java.Lang.Object
    {
        internal string Name;
        internal void RunAt(View view) { }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id) =>
            new Animation { Name = Android.Content.Res.ResourceTable.Name("Animation", id) ?? Android.Content.Res.ResourceTable.Name("Anim", id) };
    }
}
