/*
 * Runs a tick callback at a changeable period on its own background thread, so handlers run on
 * that thread and not on the UI thread. The worker waits on an event while the period is zero,
 * sleeps for the current period and fires Tick while it is positive, and exits once the period
 * goes negative. Change moves between these states, and Dispose sets a negative period to end the
 * thread, waits for it and then releases the event.
 */
using System;
using System.Threading;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
  /// <summary>
  /// Implements a reliable timer, supporting period changes.
  /// </summary>
  class ReliableTimer : IDisposable
  {
    #region Fields

    readonly Thread m_Thread;
    readonly AutoResetEvent m_StartEvent = new AutoResetEvent(false);
    /// <summary>
    /// 0 means stopped, a positive value is the sleep in milliseconds and any negative value ends
    /// the worker thread; reads and writes are locked on this object.
    /// </summary>
    int m_Period = 0;
    EventHandler m_TickEvent = null;

    #endregion

    /// <summary>
    /// Creates a new reliable timer.
    /// </summary>
    public ReliableTimer() : this("ReliableTimer Thread") { }
    /// <summary>
    /// Creates a new reliable timer.
    /// </summary>
    /// <param name="threadName">Specifies the thread name of the internal thread to aid in debugging.</param>
    public ReliableTimer(string threadName)
    {
      m_Thread = new Thread(new ThreadStart(ThreadMain));
      m_Thread.Name = threadName;
      m_Thread.IsBackground = true;
      m_Thread.Priority = ThreadPriority.Normal;
      // The thread starts at once but only waits on the start event until a non-zero period is
      // set.
      m_Thread.Start();
    }

    #region IDisposable Members
    public void Dispose()
    {
      // If the timer was stopped, this change from 0 also sets the start event, so the worker
      // wakes, sees the negative period and returns. Join then blocks until it has done so, which
      // can take up to one period if it was sleeping.
      Change(int.MinValue); // Use minvalue as special signal that we want to end the thread
      m_Thread.Join();
      m_StartEvent.Close();
    }
    #endregion

    #region Event Logic
    /// <summary>
    /// Main thread function, waits for activity.
    /// </summary>
    private void ThreadMain()
    {
      for (; ; )
      {
        m_StartEvent.WaitOne();
        for (; ; )
        {
          // The period is read again on each pass, so a change takes effect after the current
          // sleep, and a zero sends the thread back to waiting.
          int iCurrentTimeOut = Period;
          if (iCurrentTimeOut < 0) return;
          if (iCurrentTimeOut == 0) break;

          Thread.Sleep(iCurrentTimeOut);
          // Checked again after sleeping so that no tick fires when the timer was stopped or
          // disposed during the sleep.
          if (Period > 0)
          {
            FireTick();
          }
        }
      }
    }

    /// <summary>
    /// Fires the Tick event with the proper synchronization and exception handling.
    /// </summary>
    private void FireTick()
    {
      if (m_TickEvent != null)
      {
        try { m_TickEvent(this, EventArgs.Empty); }
        catch (ObjectDisposedException) { } // We were disposed, so swallow any exceptions
      }
    }

    /// <summary>
    /// Provides access to the reliable event logic.
    /// </summary>
    public event EventHandler Tick
    {
      // Interlocked Add/Remove so we don't need to use locks
      add
      {
        EventHandler existingHandler;
        EventHandler currentHandler = m_TickEvent;
        do
        {
          existingHandler = currentHandler;
          EventHandler newHandler = (EventHandler)Delegate.Combine(existingHandler, value);
          // The new delegate is stored only if no other thread changed the field in the meantime;
          // otherwise the loop retries with the value it found.
          currentHandler = Interlocked.CompareExchange<EventHandler>(ref m_TickEvent, newHandler, existingHandler);
        } while (ReferenceEquals(currentHandler, existingHandler) == false);
      }

      remove
      {
        EventHandler existingHandler;
        EventHandler currentHandler = m_TickEvent;
        do
        {
          existingHandler = currentHandler;
          EventHandler newHandler = (EventHandler)Delegate.Remove(existingHandler, value);
          currentHandler = Interlocked.CompareExchange<EventHandler>(ref m_TickEvent, newHandler, existingHandler);
        } while (ReferenceEquals(currentHandler, existingHandler) == false);
      }
    }
    #endregion

    #region Property Overloads

    /// <summary>
    /// Gets the current timer period or 0 if the timer is disabled.
    /// </summary>
    public int Period
    {
      get
      {
        lock (this)
        {
          return m_Period;
        }
      }
    }

    /// <summary>
    /// Changes the timer period.
    /// </summary>
    /// <param name="newPeriod">Specifies the new timer period.</param>
    public void Change(int newPeriod)
    {
      // -1 is treated as 0, so Change(-1) stops the timer.
      if (newPeriod == -1) newPeriod = 0;

      int iOldPeriod = Period;
      if (iOldPeriod == newPeriod) return;

      lock (this)
      {
        m_Period = newPeriod;
      }
      // The worker waits on the event only while stopped, so the event is set only on a change
      // from 0. For example, Change(50) from 0 wakes it, while Change(100) from 50 just updates
      // the period, which is used after the current 50 ms sleep.
      if (iOldPeriod == 0 && newPeriod != 0)
      {
        // We need to restart the thread
        m_StartEvent.Set();
      }
    }

    #endregion
  }
}
