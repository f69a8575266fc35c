// Stand-in for Unity (stubs/): MonoBehaviour (script component; messages are found by name) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObjectRef == null || !gameObjectRef.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.Runs(routine)) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray()) co.Stop();
            coroutines.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < waitUntil) return true;
                waitUntil = -1f;
                return false;
            }
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator first;
        float waitScaledUntil = float.NegativeInfinity;
        Coroutine waitFor;
        List<Coroutine> waiters;
        internal bool done;
        internal int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            first = routine;
            stack.Push(routine);
        }

        internal bool Runs(IEnumerator routine) => first == routine;

        internal void Stop() { done = true; stack.Clear(); }

        /// <summary>True when the current wait is over and the coroutine may run again.</summary>
        internal bool Ready => !done && Time.time >= waitScaledUntil && (waitFor == null || waitFor.done);

        /// <summary>Runs the coroutine up to its next yield (or end).</summary>
        internal void Step()
        {
            lastStepFrame = Time.frameCount;
            waitFor = null;
            waitScaledUntil = float.NegativeInfinity;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    EngineHost.LogException(e);
                    Finish();
                    return;
                }
                if (done) return; // the step stopped its own coroutine
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null:
                        return;
                    case WaitForSeconds w:
                        waitScaledUntil = Time.time + w.seconds;
                        return;
                    case Coroutine c:
                        if (!c.done)
                        {
                            waitFor = c;
                            (c.waiters ??= new List<Coroutine>()).Add(this);
                        }
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    // Any other yielded value sets no wait, so the coroutine is ready again at its
                    // next check, unlike Unity, which holds a coroutine on, for example, an
                    // AsyncOperation until that operation completes.
                    default:
                        return;
                }
            }
            Finish();
        }

        void Finish()
        {
            done = true;
            stack.Clear();
            owner?.coroutines.Remove(this);
            if (waiters == null) return;
            // a coroutine waiting for this one resumes at once, in the same frame
            foreach (Coroutine w in waiters.ToArray())
                if (!w.done && w.waitFor == this) w.Step();
            waiters = null;
        }
    }
}
