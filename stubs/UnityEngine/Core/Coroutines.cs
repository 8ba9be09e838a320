// Stand-in for Unity's coroutines and yield instructions: Coroutine, WaitForSeconds, WaitForFixedUpdate, WaitUntil,
// WaitWhile, nested IEnumerators and AsyncOperation, resumed by the engine loop after Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// A handler added after Complete has run is never called in this stub, unlike Unity, which
        /// calls a handler registered on a finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        public bool isDone { get; private set; }

        /// <summary>
        /// Jumps straight from 0 to 1 in this stub, unlike Unity, which reports values in between
        /// while the operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;

        /// <summary>
        /// Stored but never read in this stub, unlike Unity, where priority orders pending
        /// asynchronous operations.
        /// </summary>
        public int priority { get; set; }

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal CoroutinePhase phase;
        internal float resumeTime;
        internal int resumeFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            this.owner = owner;
            this.root = root;
            stack.Push(root);
        }
    }

    internal enum CoroutinePhase
    {
        Fixed,
        Update,
        EndOfFrame
    }

    internal sealed class CoroutineScheduler
    {
        readonly List<Coroutine> running = new List<Coroutine>();

        public Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            running.Add(co);
            Step(co);
            return co;
        }

        public void Stop(Coroutine co)
        {
            if (co != null)
            {
                co.done = true;
                running.Remove(co);
            }
        }

        public void Stop(MonoBehaviour owner, IEnumerator routine) =>
            running.Where(c => c.owner == (object)owner && c.root == routine).ToList().ForEach(Stop);

        public void StopAll(MonoBehaviour owner) => running.Where(c => ReferenceEquals(c.owner, owner)).ToList().ForEach(Stop);

        public void Resume(CoroutinePhase phase)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                if (!co.owner.IsAlive || !co.owner.gameObject.activeInHierarchy)
                {
                    Stop(co);
                    continue;
                }
                if (IsReady(co, phase))
                {
                    Step(co);
                }
            }
        }

        static bool IsReady(Coroutine co, CoroutinePhase phase)
        {
            switch (co.waitingFor)
            {
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return co.phase == phase && Time.frameCount >= co.resumeFrame && Time.time + 1e-5f >= co.resumeTime;
            }
        }

        void Step(Coroutine co)
        {
            co.waitingFor = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Stop(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                co.phase = CoroutinePhase.Update;
                co.resumeTime = 0f;
                co.resumeFrame = Time.frameCount + 1;
                switch (current)
                {
                    case IEnumerator nested when !(current is CustomYieldInstruction) || ((CustomYieldInstruction)current).keepWaiting:
                        co.stack.Push(nested);
                        if (current is CustomYieldInstruction)
                        {
                            return;
                        }
                        continue;
                    case CustomYieldInstruction _:
                        continue;
                    case WaitForSeconds wait:
                        co.resumeTime = Time.time + wait.seconds;
                        break;
                    case WaitForFixedUpdate _:
                        co.phase = CoroutinePhase.Fixed;
                        co.resumeFrame = 0;
                        break;
                    case WaitForEndOfFrame _:
                        co.phase = CoroutinePhase.EndOfFrame;
                        co.resumeFrame = 0;
                        break;
                    case Coroutine other when !other.done:
                        co.waitingFor = other;
                        break;
                    case AsyncOperation op when !op.isDone:
                        co.waitingFor = op;
                        break;
                    case Coroutine _:
                    case AsyncOperation _:
                        continue;
                }
                return;
            }
        }
    }
}
