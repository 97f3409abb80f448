// Stand-in for Unity's coroutines and yield instructions (Coroutine, WaitForSeconds, WaitUntil, WaitWhile, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal bool done;
        internal int steppedFrame = -1;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop() { done = true; }

        internal bool Ready()
        {
            switch (waiting)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }

        internal void Step()
        {
            steppedFrame = Time.frameCount;
            waiting = null;
            while (!done && stack.Count > 0)
            {
                bool more;
                try { more = stack.Peek().MoveNext(); }
                catch (Exception e) { done = true; Debug.LogException(e); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object y = stack.Peek().Current;
                switch (y)
                {
                    case WaitForSeconds w: waiting = w; resumeAt = Time.time + w.seconds; return;
                    case Coroutine c: if (!c.done) { waiting = c; return; } continue;
                    case AsyncOperation a: if (!a.isDone) { waiting = a; return; } continue;
                    case IEnumerator e: stack.Push(e); continue;
                    default: return;
                }
            }
            done = true;
        }
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action work;
        internal int startFrame;
        bool finished;

        public AsyncOperation() { startFrame = Time.frameCount; }
        /// <summary>
        /// Only operations made with this constructor are added to Engine.asyncOps, so one made
        /// with the public constructor is never finished.
        /// </summary>
        internal AsyncOperation(Action work) : this() { this.work = work; Engine.asyncOps.Add(this); }

        public bool isDone { get { return finished; } }

        /// <summary>Runs the operation once a later frame has begun.</summary>
        internal bool TryFinish()
        {
            // The operation finishes at the start of the first frame after the one in which it was
            // created, whatever its work is, unlike Unity, where completion depends on the real
            // loading.
            if (finished || Time.frameCount <= startFrame) return finished;
            finished = true;
            work?.Invoke();
            return true;
        }
    }
}
