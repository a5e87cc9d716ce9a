// Stand-in for the Godot 3.5 engine: Timer, SceneTreeTween with its tweeners, and the Tween node's
// enums. Time moves only through SceneTree.Step; transitions and eases are accepted and the values move
// linearly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class Timer : Node
    {
        private float timeLeft;
        private bool running;

        public float WaitTime { get; set; } = 1f;

        public bool OneShot { get; set; }

        public void Start(float timeSec = -1)
        {
            if (timeSec > 0)
            {
                WaitTime = timeSec;
            }
            timeLeft = WaitTime;
            running = true;
        }

        public void Stop()
        {
            running = false;
        }

        public bool IsStopped() => !running;

        internal override void Advance(float delta)
        {
            if (!running)
            {
                return;
            }
            timeLeft -= delta;
            if (timeLeft <= 0)
            {
                if (OneShot)
                {
                    running = false;
                }
                else
                {
                    timeLeft += WaitTime;
                }
                EmitSignal("timeout");
            }
        }
    }

    /// <summary>The old tween node; the game uses only its enums, for SceneTreeTween.</summary>
    public partial class Tween : Node
    {
        /// <summary>
        /// These enums carry only some of Godot's transition and ease types, each with Godot's
        /// value.
        /// </summary>
        public enum TransitionType { Sine = 1, Quart = 3, Expo = 5, Back = 10 }

        public enum EaseType { In = 0, Out = 1, InOut = 2 }
    }

    public abstract class Tweener : Object
    {
        protected readonly Object target;
        protected float delay;
        private float elapsed;
        private bool finished;

        protected Tweener(Object target)
        {
            this.target = target;
        }

        internal virtual void Start()
        {
            elapsed = 0;
            finished = false;
        }

        /// <summary>Moves on by delta; false once done (or its target freed), with delta cut to the time left over.</summary>
        internal bool Step(ref float delta)
        {
            if (finished)
            {
                return false;
            }
            if (target != null && !IsInstanceValid(target))
            {
                finished = true;
                return false;
            }
            elapsed += delta;
            float left = elapsed < delay ? -1 : Run(elapsed - delay);
            if (left < 0)
            {
                delta = 0;
                return true;
            }
            finished = true;
            delta = left;
            return false;
        }

        /// <summary>Does the work at the time since the delay; the time left over once done, else negative.</summary>
        protected abstract float Run(float time);
    }

    public class PropertyTweener : Tweener
    {
        private readonly string property;
        private readonly object finalValue;
        private readonly float duration;
        private object initialValue;
        private bool fromGiven;
        private bool initialPending;

        internal PropertyTweener(Object target, string property, object finalValue, float duration) : base(target)
        {
            this.property = property;
            this.finalValue = finalValue;
            this.duration = duration;
        }

        public PropertyTweener From(object value)
        {
            initialValue = value;
            fromGiven = true;
            return this;
        }

        public PropertyTweener SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public PropertyTweener SetTrans(Tween.TransitionType trans) => this;

        public PropertyTweener SetEase(Tween.EaseType ease) => this;

        internal override void Start()
        {
            base.Start();
            initialPending = !fromGiven;
        }

        protected override float Run(float time)
        {
            if (initialPending)
            {
                initialValue = target.Get(property);
                initialPending = false;
            }
            if (time < duration)
            {
                target.Set(property, Interpolate(initialValue, finalValue, time / duration));
                return -1;
            }
            target.Set(property, finalValue);
            return time - duration;
        }

        /// <summary>
        /// Only Vector2, Color and number values are interpolated here; Godot's tweener also
        /// handles other types, such as Vector3 or Rect2, which this stub passes to
        /// Convert.ToSingle.
        /// </summary>
        private static object Interpolate(object from, object to, float weight)
        {
            if (to is Vector2 v)
            {
                return ((Vector2)from).LinearInterpolate(v, weight);
            }
            if (to is Color c)
            {
                return ((Color)from).LinearInterpolate(c, weight);
            }
            float f = Convert.ToSingle(from);
            return f + (Convert.ToSingle(to) - f) * weight;
        }
    }

    public class CallbackTweener : Tweener
    {
        private readonly string method;
        private readonly Collections.Array binds;

        internal CallbackTweener(Object target, string method, Collections.Array binds) : base(target)
        {
            this.method = method;
            this.binds = binds;
        }

        public CallbackTweener SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        protected override float Run(float time)
        {
            target.Call(method, binds?.ToArray() ?? new object[0]);
            return time;
        }
    }

    public class IntervalTweener : Tweener
    {
        private readonly float time;

        internal IntervalTweener(float time) : base(null)
        {
            this.time = time;
        }

        protected override float Run(float elapsed)
        {
            return elapsed < time ? -1 : elapsed - time;
        }
    }

    public class SceneTreeTween : Object
    {
        private readonly Node boundNode;
        private readonly List<List<Tweener>> steps = new List<List<Tweener>>();
        private bool parallelEnabled;
        private bool defaultParallel;
        private int loops = 1;
        private int loopsDone;
        private int currentStep;
        private bool started;
        private bool running = true;
        private bool dead;
        private bool potentialInfinite;

        internal SceneTreeTween(Node boundNode)
        {
            this.boundNode = boundNode;
        }

        /// <summary>
        /// No check is made here that the property exists, and a path naming a subproperty, such as
        /// position:x, which Godot follows part by part, is looked up here as one member name.
        /// </summary>
        public PropertyTweener TweenProperty(Object @object, string property, object finalVal, float duration)
        {
            return Append(new PropertyTweener(@object, property, finalVal, duration));
        }

        public CallbackTweener TweenCallback(Object @object, string method, Collections.Array binds = null)
        {
            return Append(new CallbackTweener(@object, method, binds));
        }

        public IntervalTweener TweenInterval(float time)
        {
            return Append(new IntervalTweener(time));
        }

        private T Append<T>(T tweener) where T : Tweener
        {
            if (!parallelEnabled || steps.Count == 0)
            {
                steps.Add(new List<Tweener>());
            }
            steps[steps.Count - 1].Add(tweener);
            parallelEnabled = defaultParallel;
            return tweener;
        }

        public SceneTreeTween SetParallel(bool parallel = true)
        {
            defaultParallel = parallelEnabled = parallel;
            return this;
        }

        public SceneTreeTween Chain()
        {
            parallelEnabled = false;
            return this;
        }

        /// <summary>0 loops forever.</summary>
        public SceneTreeTween SetLoops(int loops = 0)
        {
            this.loops = loops;
            return this;
        }

        public SceneTreeTween SetTrans(Tween.TransitionType trans) => this;

        public SceneTreeTween SetEase(Tween.EaseType ease) => this;

        public bool IsValid() => !dead;

        public bool IsRunning() => running;

        public void Kill()
        {
            running = false;
            dead = true;
        }

        /// <summary>Stops and goes back to the start; the tweeners stay.</summary>
        public void Stop()
        {
            started = false;
            running = false;
            dead = false;
        }

        public bool CustomStep(float delta)
        {
            bool wasRunning = running;
            running = true;
            bool result = Advance(delta);
            running = running && wasRunning;
            return result;
        }

        private void StartStep()
        {
            steps[currentStep].ForEach(tweener => tweener.Start());
        }

        /// <summary>Called by SceneTree.Step; false once the tween is finished or killed.</summary>
        internal bool Advance(float delta)
        {
            if (dead)
            {
                return false;
            }
            if (!running)
            {
                return true;
            }
            if (boundNode != null)
            {
                if (!IsInstanceValid(boundNode))
                {
                    Kill();
                    return false;
                }
                if (!boundNode.IsInsideTree())
                {
                    return true;
                }
            }
            if (!started)
            {
                if (steps.Count == 0)
                {
                    Console.Error.WriteLine("SceneTreeTween started with no Tweeners.");
                    dead = true;
                    return false;
                }
                currentStep = 0;
                loopsDone = 0;
                StartStep();
                started = true;
            }
            float rest = delta;
            while (rest > 0 && running)
            {
                float stepRest = rest;
                bool active = false;
                foreach (var tweener in steps[currentStep].ToList())
                {
                    float left = rest;
                    active = tweener.Step(ref left) || active;
                    stepRest = Math.Min(left, stepRest);
                }
                rest = stepRest;
                if (active)
                {
                    continue;
                }
                currentStep++;
                if (currentStep < steps.Count)
                {
                    StartStep();
                    continue;
                }
                // Only finished is emitted here; Godot also emits step_finished as each step ends
                // and loop_finished as each round ends.
                loopsDone++;
                if (loopsDone == loops)
                {
                    running = false;
                    dead = true;
                    EmitSignal("finished");
                    break;
                }
                currentStep = 0;
                StartStep();
                // As Godot: two rounds in a row that take no time are an endless loop.
                if (loops <= 0 && rest == delta)
                {
                    if (potentialInfinite)
                    {
                        Console.Error.WriteLine("Infinite loop detected. Check set_loops() description for more info.");
                        Kill();
                        return false;
                    }
                    potentialInfinite = true;
                }
                else
                {
                    potentialInfinite = false;
                }
            }
            return !dead;
        }
    }
}
