// Stand-in for the Unity engine: MonoBehaviour, coroutines, Invoke and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Engine.Invocation> invokes = new List<Engine.Invocation>();

        internal override void ResetState()
        {
            base.ResetState();
            awoken = started = false;
            typeof(MonoBehaviour).GetField(nameof(coroutines), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(this, new List<Coroutine>());
            typeof(MonoBehaviour).GetField(nameof(invokes), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(this, new List<Engine.Invocation>());
        }

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            Coroutine c = StartCoroutine(routine);
            if (c != null) c.methodName = methodName;
            return c;
        }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => invokes.Add(new Engine.Invocation(methodName, Time.time + time, -1));
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal IEnumerator Root { get; }
        internal bool done;
        internal object waitingOn;
        internal int readyFrame;
        internal bool atEndOfFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        // Whether the coroutine may go on in this phase of the frame.
        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (atEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (Time.frameCount < readyFrame) return false;
            switch (waitingOn)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= w.resumeAt;
                case WaitForSecondsRealtime r: return Time.realtimeSinceStartup >= r.resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine inner: return inner.done;
                case AsyncOperation op: return op.isDone;
                // A yielded WaitForFixedUpdate lands here, so the coroutine resumes in the next
                // frame's normal phase, whereas Unity resumes it after the next FixedUpdate.
                default: return true;
            }
        }

        internal void Step()
        {
            waitingOn = null; atEndOfFrame = false;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); if (Engine.ThrowOnError) throw; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator nested && !(cur is CustomYieldInstruction)) { stack.Push(nested); continue; }
                readyFrame = Time.frameCount + 1;
                switch (cur)
                {
                    case WaitForSeconds w: w.resumeAt = Time.time + w.seconds; break;
                    case WaitForSecondsRealtime r: r.resumeAt = Time.realtimeSinceStartup + r.seconds; break;
                    case WaitForEndOfFrame _: atEndOfFrame = true; break;
                }
                waitingOn = cur;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float resumeAt;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float seconds;
        internal float resumeAt;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < resumeAt;
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// This is fixed at 0.9 until isDone, whereas Unity's progress climbs from 0 while the
        /// operation loads.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
    }
}
