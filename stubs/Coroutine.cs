// Stand-in of the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Waits that many seconds of scaled time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits until just after the next physics step.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A wait that the coroutine checks once a frame until keepWaiting turns false.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Waits that many seconds of unscaled time, counted from the first check.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double until = -1;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                double now = Time.unscaledNow;
                if (until < 0) until = now + waitTime;
                if (now < until - 1e-7) return true;
                until = -1;
                return false;
            }
        }
    }

    /// <summary>
    /// A running routine: a stack of enumerators (a yielded IEnumerator runs nested, to its end, before
    /// the outer one goes on) and what the top one waits on.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait { Frame, Seconds, Fixed, Routine }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private bool running;
        private Wait wait;
        private int waitFrame;
        private int waitStep;
        private double until;
        private Coroutine waitOn;
        private List<Coroutine> waiters;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            // A null routine logs an error and gives null in this stub, while Unity's
            // StartCoroutine throws a NullReferenceException.
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (owner.destroyed || !EngineCore.IsLive(owner.go))
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            EngineCore.coroutines.Add(coroutine);
            owner.runningCoroutines++;
            coroutine.Step();
            return coroutine;
        }

        internal bool ReadyInFrame() => wait switch
        {
            Wait.Frame => EngineCore.frameCount > waitFrame,
            Wait.Seconds => EngineCore.frameCount > waitFrame && Time.now >= until - 1e-7,
            Wait.Routine => waitOn.done,
            _ => false,
        };

        internal bool ReadyInFixedStep() => wait == Wait.Fixed && EngineCore.fixedStepCount > waitStep;

        /// <summary>Runs the routine until it yields something to wait on, or ends.</summary>
        internal void Step()
        {
            if (done || running) return;
            running = true;
            try
            {
                while (!done)
                {
                    if (stack.Count == 0)
                    {
                        Finish();
                        return;
                    }
                    IEnumerator top = stack.Peek();
                    bool more;
                    try
                    {
                        more = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        EngineCore.ReportError(e);
                        Stop();
                        return;
                    }
                    if (done) return;
                    if (!more)
                    {
                        stack.Pop();
                        continue;
                    }

                    object yielded = top.Current;
                    if (yielded is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    if (yielded is Coroutine other)
                    {
                        if (other.done) continue;
                        wait = Wait.Routine;
                        waitOn = other;
                        (other.waiters ??= new List<Coroutine>()).Add(this);
                        return;
                    }
                    waitFrame = EngineCore.frameCount;
                    if (yielded is WaitForSeconds seconds)
                    {
                        wait = Wait.Seconds;
                        until = Time.now + seconds.seconds;
                    }
                    else if (yielded is WaitForFixedUpdate)
                    {
                        wait = Wait.Fixed;
                        waitStep = EngineCore.fixedStepCount;
                    }
                    else
                    {
                        wait = Wait.Frame;
                    }
                    return;
                }
            }
            finally
            {
                running = false;
            }
        }

        private void Finish()
        {
            Stop();
            if (waiters == null) return;
            foreach (Coroutine waiter in waiters)
            {
                if (waiter.wait == Wait.Routine && waiter.waitOn == this) waiter.Step();
            }
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            stack.Clear();
            owner.runningCoroutines--;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (owner.runningCoroutines == 0) return;
            foreach (Coroutine c in EngineCore.coroutines)
            {
                if (c.owner == owner) c.Stop();
            }
        }
    }
}
