/*
 * Base for a worker loop on its own thread, which subclasses drive by overriding OnTimedEvent. On
 * each pass, Run waits while paused, stops once shutdown is signalled, calls OnTimedEvent, and
 * then sleeps for the interval on an event that Stop can wake early. Three ManualResetEvents are
 * the state shared between the controlling thread and the worker: pause, shutdown and wait.
 */
using System;
using System.Threading;
using Melrovio.DallaTra.Log.core.log;

namespace Melrovio.DallaTra.Log.core.thread
{
    internal class BaseThread
    {
        /// <summary>
        /// shutdownEvent starts unset. pauseEvent starts set so Run does not block. waitEvent is
        /// set only by Stop, to cut the interval sleep short.
        /// </summary>
        private ManualResetEvent shutdownEvent = new ManualResetEvent(false);
        private ManualResetEvent pauseEvent = new ManualResetEvent(true);
        private ManualResetEvent waitEvent = new ManualResetEvent(false);

        private Thread m_Thread;
        private String m_Name;
        private int m_IntervalMiliseconds;
        private DateTime m_LastAccess;

        public BaseThread(String p_Name, int p_IntervalMilliSeconds)
        {
            m_IntervalMiliseconds = p_IntervalMilliSeconds;
            m_Name = p_Name;
            m_LastAccess = DateTime.Now;
        }
        public BaseThread(String nomeThread)
        {
            // An interval of 0 makes Run call OnTimedEvent back to back with no wait.
            m_IntervalMiliseconds = 0;
            m_Name = nomeThread;
            m_LastAccess = DateTime.Now;
        }
        public ThreadState ThreadState
        {
            // m_Thread is null until Start is called, so this and IsAlive throw
            // NullReferenceException before then.
            get { return m_Thread.ThreadState; }
        }

        public int IntervalMiliSeconds
        {
            get { return m_IntervalMiliseconds; }
            set { m_IntervalMiliseconds = value; }
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public virtual void Start()
        {
            // Each call creates a new Thread and replaces m_Thread.
            m_Thread = new Thread(new ThreadStart(Run));
            m_Thread.Start();
        }

        public virtual void Stop()
        {
            // Setting pauseEvent lets a paused loop get past its wait and see the shutdown, and
            // waitEvent ends any interval sleep, so Join waits at most for the current
            // OnTimedEvent.
            shutdownEvent.Set();
            pauseEvent.Set();
            waitEvent.Set();
            m_Thread.Join();
        }

        public virtual void StopNow()
        {
            // waitEvent is not set here, so a loop in its interval sleep keeps sleeping. Join
            // gives up after one second, and the thread may still be running.
            shutdownEvent.Set();
            pauseEvent.Set();
            m_Thread.Join(1000);
        }

        public virtual void Abort()
        {
            m_Thread.Abort();
        }

        public bool IsAlive()
        {
            return m_Thread.IsAlive;
        }

        public void Pause()
        {
            // Takes effect at the top of the next pass; an OnTimedEvent call or interval sleep
            // already in progress is not interrupted.
            pauseEvent.Reset();
        }

        public void Resume()
        {
            pauseEvent.Set();
        }

        private void Run()
        {
            while (true)
            {
                pauseEvent.WaitOne(Timeout.Infinite);

                if (shutdownEvent.WaitOne(0))
                    break;

                // Any exception from OnTimedEvent is logged and the loop keeps running.
                try
                {
                    OnTimedEvent();
                }
                catch (Exception e)
                {
                    FWLogger.getInstance().log("Thread [" + m_Name + "] failed.", LogLevel.ERROR, e);
                }
                finally
                {
                    if (m_IntervalMiliseconds > 0)
                    {
                        DateTime currentTime = DateTime.Now;
                        TimeSpan timeUsado = currentTime - m_LastAccess;

                        int tempoRestante = m_IntervalMiliseconds - (int)timeUsado.TotalMilliseconds;

                        m_LastAccess = currentTime;

                        // Elapsed time runs from the previous pass's timestamp, so the remaining
                        // time is below the interval whenever the clock moved forward. For
                        // example, an interval of 1000 with 200 ms elapsed gives 800, and since
                        // 1000 < 800 is false, the wait is the full 1000. Only a negative elapsed
                        // time, as after the clock moves back, gives a longer wait.
                        if (m_IntervalMiliseconds < tempoRestante)
                            waitEvent.WaitOne(tempoRestante);
                        else
                            waitEvent.WaitOne(m_IntervalMiliseconds);

                        // A ManualResetEvent stays signalled until reset, so without this a Set
                        // from Stop would make every later wait return at once.
                        waitEvent.Reset();
                    }
                }
            }
        }

        protected virtual void OnTimedEvent()
        {
            // Reached, and logged by Run, on every pass when a subclass does not override this.
            throw new Exception("This method should be overridden by child class");
        }

    }
}
