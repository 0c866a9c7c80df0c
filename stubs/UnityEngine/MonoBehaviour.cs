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
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.coroutines) if (c.owner == this && c.root == routine) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == this) c.done = true; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float s; public WaitForSeconds(float seconds) { s = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public float waitTime { get; set; }
        // Counted in the player's simulated unscaled time, so waits end on the same frame in every run.
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        object wait;            // what the routine waits for
        float until;            // WaitForSeconds: scaled time to resume at
        int frame;              // frame of the last yield: a routine resumes in a later frame

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        // Resumes the routine if what it waits for is over (endPhase: the end-of-frame pass).
        internal void Resume(bool endPhase)
        {
            if (done || endOfFrame != endPhase || (!endPhase && frame == Time.frameCount)) return;
            if (wait is WaitForSeconds && Time.time < until) return;
            if (wait is Coroutine c && !c.done) return;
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
                wait = top.Current;
                if (wait is IEnumerator e2) { stack.Push(e2); continue; }
                if (wait is Coroutine c && c.done) continue;
                if (wait is WaitForSeconds w) until = Time.time + w.s;
                endOfFrame = wait is WaitForEndOfFrame;
                frame = Time.frameCount;
                return;
            }
        }
    }
}
