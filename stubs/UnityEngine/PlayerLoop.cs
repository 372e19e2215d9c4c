// Stand-in for the Unity engine (not Unity itself): the frame loop, coroutines and time. The host
// calls PlayerLoop.RunFrame() once a frame; nothing runs between calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        // Advances Time by the real seconds since the last frame, calls Update on live behaviours,
        // then resumes the coroutines whose wait is over. Those started during this frame go on
        // next frame.
        public static void RunFrame()
        {
            float now = (float)s_clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            Time.frameCount++;
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (behaviour)
                    behaviour.SendMessage("Update");
            }
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (!coroutine.done && !coroutine.IsWaiting())
                    coroutine.Step();
            }
            s_coroutines.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime
        {
            get { return deltaTime; }
        }

        public static float time { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator m_routine;
        private float m_resumeTime;
        // Set when the routine has ended or was stopped; a stop from inside the routine ends it
        // at its next yield.
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            m_routine = routine;
        }

        internal bool IsWaiting()
        {
            object current = m_routine.Current;
            if (current is WaitForSeconds)
                return Time.time < m_resumeTime;
            if (current is Coroutine)
                return !((Coroutine)current).done;
            if (current is AsyncOperation)
                return !((AsyncOperation)current).isDone;
            if (current is WWW)
                return !((WWW)current).isDone;
            return false;
        }

        internal void Step()
        {
            try
            {
                if (!m_routine.MoveNext())
                    done = true;
                else if (m_routine.Current is WaitForSeconds)
                    m_resumeTime = Time.time + ((WaitForSeconds)m_routine.Current).m_Seconds;
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogError(e);
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
