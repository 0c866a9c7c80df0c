// Stand-in for Unity: MonoBehaviour (messages found by reflection, run by the frame loop in Engine.cs) and coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, running, started;         // Awake done, OnEnable done (and not disabled), Start done
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        // Counted in the player's simulated unscaled time, so waits end on the same frame in every run.
        public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int frame;              // frame of the last yield: a routine resumes in a later frame

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        // Resumes the routine in a later frame.
        internal void Resume()
        {
            if (done || frame == Time.frameCount) return;
            Step();
        }

        internal void Step()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e) { Debug.LogException(e); done = true; return; }
                if (!owner) { done = true; return; }
                if (!more) { stack.Pop(); if (stack.Count == 0) done = true; continue; }
                if (top.Current is IEnumerator e2) { stack.Push(e2); continue; }
                frame = Time.frameCount;
                return;
            }
        }
    }
}
