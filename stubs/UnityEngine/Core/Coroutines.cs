// Stand-in for Unity's coroutine and yield types (Unity engine core): Coroutine, YieldInstruction, WaitFor*, CustomYieldInstruction, AsyncOperation, ResourceRequest.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { public WaitForEndOfFrame() { } }
    public sealed class WaitForFixedUpdate : YieldInstruction { public WaitForFixedUpdate() { } }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside their parent) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal string m_MethodName;
        internal bool m_Done;
        internal object m_Wait;          // the yielded value
        internal int m_WaitFrame;        // frame in which it yielded
        internal float m_WaitTime;       // for WaitForSeconds: Time.time to resume at
        internal int m_FixedStamp;       // for WaitForFixedUpdate: fixed-step count at the yield

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner; m_Root = routine; m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Stack.Clear();
            m_Owner?.m_Coroutines.Remove(this);
        }

        internal bool OwnerAlive => m_Owner == null || (Object.IsAlive(m_Owner) && m_Owner.gameObject != null && m_Owner.gameObject.activeInHierarchy);

        // runs until the next yield that waits (or the end)
        internal void Step()
        {
            while (!m_Done)
            {
                if (!OwnerAlive) { Stop(); return; }
                IEnumerator top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); return; }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator nested && !(cur is CustomYieldInstruction))
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (cur is CustomYieldInstruction cy && !cy.keepWaiting) { SetWait(null); return; }
                SetWait(cur);
                return;
            }
        }
        void SetWait(object w)
        {
            m_Wait = w;
            m_WaitFrame = Time.frameCount;
            if (w is WaitForSeconds ws) m_WaitTime = Time.time + ws.m_Seconds;
            m_FixedStamp = Time.s_FixedStepCount;
        }

        internal enum Phase { FixedUpdate, Update, EndOfFrame }

        // true if the coroutine may go on in this phase
        internal bool Ready(Phase phase)
        {
            object w = m_Wait;
            switch (w)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate && Time.s_FixedStepCount > m_FixedStamp;
            }
            if (phase != Phase.Update) return false;
            switch (w)
            {
                case null: return Time.frameCount > m_WaitFrame;
                case WaitForSeconds _: return Time.frameCount > m_WaitFrame && Time.time >= m_WaitTime;
                case CustomYieldInstruction cy:
                    try { return !cy.keepWaiting; }
                    catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); return false; }
                case Coroutine co: return co.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > m_WaitFrame;
            }
        }
    }

    internal static class Scheduler
    {
        internal static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static void Start(Coroutine co)
        {
            s_Running.Add(co);
            co.Step();
        }

        internal static void Run(Coroutine.Phase phase)
        {
            var snapshot = s_Running.ToArray();
            foreach (var co in snapshot)
            {
                if (co.m_Done) continue;
                if (!co.OwnerAlive) { co.Stop(); continue; }
                if (co.Ready(phase)) co.Step();
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        internal static void Clear() { s_Running.Clear(); }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;
        internal int m_FramesLeft = 1;
        internal bool m_IsSceneLoad;
        internal Action m_OnFinish;      // work done when the operation completes (e.g. the scene activation)

        public bool isDone => m_IsDone;
        public float progress => m_Progress;
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation() { }
        /// <summary>
        /// Completion here is counted in frames rather than in work done: the operation finishes on
        /// the frames-th end-of-frame Tick. Unity finishes it when the load or request actually
        /// completes.
        /// </summary>
        internal void Schedule(int frames = 1)
        {
            m_FramesLeft = frames;
            EngineLoop.RegisterOperation(this);
        }

        // advances the operation by a frame; true when it is finished
        internal bool Tick()
        {
            if (m_IsDone) return true;
            if (m_FramesLeft > 0) m_FramesLeft--;
            // Progress is simulated. After Schedule(3), the first two ticks report 0.3 and 0.6,
            // and the third finishes the operation at 1. With the default of one frame, the first
            // tick finishes at once, so no in-between value is ever seen.
            if (m_FramesLeft > 0) { m_Progress = Math.Min(0.9f, m_Progress + 0.3f); return false; }
            if (m_IsSceneLoad && !allowSceneActivation) { m_Progress = 0.9f; return false; }
            Finish();
            return true;
        }
        internal void Finish()
        {
            if (m_IsDone) return;
            try { m_OnFinish?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            m_IsDone = true; m_Progress = 1f;
            var cb = m_Completed; m_Completed = null;
            try { cb?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        internal ResourceRequest() { }
        public Object asset => m_Asset;
    }
}
