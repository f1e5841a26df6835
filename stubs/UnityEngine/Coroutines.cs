// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base of the values a coroutine yields to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Waits the given number of seconds of scaled time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Waits until the end of the current frame, after all Updates.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// A running routine of a MonoBehaviour. It can be yielded by another coroutine to wait until
    /// it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Download,
            Routine
        }

        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        Wait wait;
        int yieldFrame;
        double resumeTime;
        WWW download;
        Coroutine awaited;
        bool running;
        bool stopRequested;

        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>True when the wait is over and it should resume in the coroutine step of the frame.</summary>
        internal bool ReadyInFrame()
        {
            if (finished || wait == Wait.EndOfFrame)
            {
                return false;
            }
            if (wait == Wait.Routine)
            {
                return awaited.finished;
            }
            if (Time.frameCount <= yieldFrame)
            {
                return false;
            }
            switch (wait)
            {
                case Wait.Seconds:
                    return Time.timeExact >= resumeTime;
                case Wait.Download:
                    return download.isDone;
                default:
                    return true;
            }
        }

        /// <summary>True when it waits for the end of this frame.</summary>
        internal bool ReadyAtEndOfFrame()
        {
            return !finished && wait == Wait.EndOfFrame && Time.frameCount >= yieldFrame;
        }

        /// <summary>Runs the routine up to its next yield; an exception is logged and ends it.</summary>
        internal void Resume()
        {
            bool more;
            running = true;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError("Coroutine of " + owner.GetType().Name + " failed: " + e);
                more = false;
            }
            running = false;
            if (stopRequested)
            {
                Finish(true);
                return;
            }
            if (!more)
            {
                Finish(false);
                return;
            }
            SetWait(routine.Current);
        }

        void SetWait(object yielded)
        {
            yieldFrame = Time.frameCount;
            WaitForSeconds seconds = yielded as WaitForSeconds;
            if (seconds != null)
            {
                wait = Wait.Seconds;
                resumeTime = Time.timeExact + seconds.seconds;
                return;
            }
            if (yielded is WaitForEndOfFrame)
            {
                wait = Wait.EndOfFrame;
                // Inside a frame before its end step, this frame's end; otherwise the next one's.
                yieldFrame = EngineLoop.BeforeEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                return;
            }
            WWW www = yielded as WWW;
            if (www != null)
            {
                wait = Wait.Download;
                download = www;
                return;
            }
            Coroutine other = yielded as Coroutine;
            IEnumerator nested = yielded as IEnumerator;
            if (nested != null)
            {
                other = owner.StartCoroutine(nested);
            }
            if (other != null)
            {
                wait = Wait.Routine;
                awaited = other;
                return;
            }
            wait = Wait.NextFrame;
        }

        /// <summary>Ends the routine and disposes it, so its finally blocks run.</summary>
        internal void Stop()
        {
            if (finished)
            {
                return;
            }
            if (running)
            {
                // Stopped from inside its own step: it is disposed once that step returns.
                stopRequested = true;
                return;
            }
            Finish(true);
        }

        void Finish(bool dispose)
        {
            finished = true;
            owner.coroutines.Remove(this);
            IDisposable disposable = routine as IDisposable;
            if (dispose && disposable != null)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogError("Coroutine of " + owner.GetType().Name + " failed while stopping: " + e);
                }
            }
        }
    }
}
