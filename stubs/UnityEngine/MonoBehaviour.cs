// Stand-in for UnityEngine.MonoBehaviour, coroutines and their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            try { c.step(Coroutine.Phase.Update); } catch (Exception e) { Debug.LogException(e); }
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.finished = true; coroutines.Remove(routine); } }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) StopCoroutine(c); }

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool finished;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        int startframe;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        bool ready(Phase phase)
        {
            switch (waiting)
            {
                case null: return phase == Phase.Update && Time.frameCount > startframe;
                case WaitForSeconds w: return phase == Phase.Update && Time.time >= w.until;
                case WaitForSecondsRealtime w: return phase == Phase.Update && Time.realtimeSinceStartup >= w.until;
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case CustomYieldInstruction c: return phase == Phase.Update && !c.keepWaiting;
                case Coroutine c: return phase == Phase.Update && c.finished;
                case AsyncOperation a: return phase == Phase.Update && a.isDone;
                default: return phase == Phase.Update && Time.frameCount > startframe;
            }
        }

        // runs the routine until its next wait; the first call comes from StartCoroutine
        internal void step(Phase phase)
        {
            if (finished) return;
            if (!first && !ready(phase)) return;
            first = false;
            while (stack.Count > 0)
            {
                if (owner == null || owner.destroyed) { finish(); return; }
                IEnumerator top = stack.Peek();
                bool more;
                // an exception ends the whole coroutine (the engine logs it)
                try { more = top.MoveNext(); }
                catch { finish(); throw; }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waiting = y;
                if (y is WaitForSeconds ws) ws.until = Time.time + ws.seconds;
                if (y is WaitForSecondsRealtime wr) wr.until = Time.realtimeSinceStartup + wr.waitTime;
                startframe = Time.frameCount;
                return;
            }
            finish();
        }
        bool first = true;
        void finish() { finished = true; owner?.coroutines.Remove(this); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        internal float until;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
    }
}
