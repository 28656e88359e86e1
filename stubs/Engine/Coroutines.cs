// Stand-in of the Unity engine: coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected set; } = true;
        /// <summary>
        /// Progress is only ever 0 or 1 here, whereas Unity's AsyncOperation reports values in
        /// between while it runs.
        /// </summary>
        public virtual float progress => isDone ? 1f : 0f;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new();
        internal object wait;
        internal double resumeAt;
        internal int lastFrame;
        internal bool done;
    }

    public static partial class Engine
    {
        static readonly List<Coroutine> _coroutines = new();
        sealed class Invocation { public MonoBehaviour mb; public string name; public double due; public int frame; }
        static readonly List<Invocation> _invokes = new();

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine };
            c.stack.Push(routine);
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in _coroutines.ToArray())
                if (c.owner == (object)mb && !c.done && which(c)) Finish(c);
        }

        static void Finish(Coroutine c) { c.done = true; c.stack.Clear(); c.wait = null; }

        // Runs the coroutine up to its next wait; nested enumerators run at once, as in Unity.
        static void Step(Coroutine c)
        {
            c.lastFrame = _frame;
            c.wait = null;
            while (!c.done)
            {
                var e = c.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(c); return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                var y = e.Current;
                if (y is IEnumerator inner && y is not CustomYieldInstruction) { c.stack.Push(inner); continue; }
                c.wait = y;
                if (y is WaitForSeconds w) c.resumeAt = _time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForSeconds => _time >= c.resumeAt - 1e-6,
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            CustomYieldInstruction cy => !cy.keepWaiting,
            _ => true
        };

        // Each waiting coroutine resumes at most once a frame; one waiting on a coroutine that ends resumes in the same pass.
        static void RunCoroutines()
        {
            for (bool again = true; again;)
            {
                again = false;
                foreach (var c in _coroutines.ToArray())
                {
                    if (c.done || c.lastFrame >= _frame) continue;
                    if (!c.owner || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                    bool ready;
                    try { ready = Ready(c); }
                    catch (Exception ex) { Debug.LogException(ex); Finish(c); continue; }
                    if (!ready) continue;
                    Step(c);
                    again |= c.done;
                }
            }
            _coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour mb, string name, float time) =>
            _invokes.Add(new Invocation { mb = mb, name = name, due = _time + time, frame = _frame });

        internal static void CancelInvokes(MonoBehaviour mb, string name) =>
            _invokes.RemoveAll(i => i.mb == (object)mb && (name == null || i.name == name));

        static void RunInvokes()
        {
            foreach (var i in _invokes.ToArray())
            {
                if (i.frame >= _frame || _time < i.due - 1e-6 || !_invokes.Remove(i)) continue;
                if (!i.mb) continue;
                if (!CallMessage(i.mb, i.name))
                    Debug.LogError($"Trying to Invoke method: {i.mb.GetType().Name}.{i.name} couldn't be called.");
            }
        }
    }
}
