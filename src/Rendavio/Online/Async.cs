/*
 * A one-shot completion object. Producers call EmitThen or EmitExcept, or set a value or a
 * failure; consumers subscribe to Then, Except, Finally, Updated and the MainThread events. Every
 * instance registers itself with AsyncManager when constructed, and the manager calls Update on
 * each registered task every fixed step. Once the task has triggered, Update fires the stored
 * callbacks on that thread, clears them and asks the manager to drop the task. A per-instance
 * m_lock guards both emission and update. AsyncValue adds a typed result whose setter completes
 * the task, and AsyncCounter completes once a counted number of other tasks have succeeded.
 */
using System;

namespace Rendavio.Online
{
    public class Async: ILogger
    {
        public int Id;
        /// <summary>
        /// Prefix used by the ILogger log extensions; Id 7 gives "Async[7] ".
        /// </summary>
        public string LogPrefix { get { return "Async[" + Convert.ToString(Id) + "] "; } }

        private int m_tick;
        private bool m_triggered;
        private bool m_then;
        private bool m_except;
        private object m_failedValue;

        public Async()
        {
            // Registration assigns Id and keeps the task in the manager's tables until Unregister.
            AsyncManager.Instance.Register(this);
        }

        public event Action Then;
        public event Action Except;
        public event Action Finally;
        public event Action Updated;

        public event Action MainThreadThen;
        public event Action MainThreadExcept;

        /// <summary>
        /// Shared by Update, EmitThen and EmitExcept, so an emission from another thread and the
        /// per-tick update cannot interleave.
        /// </summary>
        public object m_lock = new object();

        public void RemoveUpdatedCb()
        {
            Updated = null;

        }

        ~Async()
        {

            AsyncManager.Instance.Unregister(this);
        }

        public bool IsValid { get; set; }
        public bool IsFailed { get; set; }
        public bool Triggered
        {
            get { return m_triggered; }
        }

        public void Update()
        {
            lock (m_lock)
            {
                // Counts the Update calls made since registration.
                m_tick++;

                if (Updated != null)
                {
                    Updated();
                }
                /*In case of asynch task, the result won't arrived immediatly, so it is necessary to wait more than 1 tick, to make sure that the task is handled correctly(at least one tick) */
                if (m_tick == 1)
                    return;

                // EmitThen and EmitExcept already ran Then or Except and set them to null, so here
                // those fire only for handlers added after emission. Finally is invoked only here.
                if (m_triggered)
                {
                    if (m_then && Then != null)
                    {
                        Then();
                    }
                    if (m_except && Except != null)
                    {
                        Except();
                    }
                    if (Finally != null)
                    {
                        Finally();
                    }

                    // Clearing the handlers means nothing subscribed to these events fires twice
                    // for one task.
                    Finally = null;
                    Then = null;
                    Except = null;
                    Updated = null;

                    // The MainThread events are never raised by EmitThen or EmitExcept, so they
                    // run only here, on the thread that drives AsyncManager.Update; AsyncCounter
                    // depends on this.
                    if (m_then)
                    {
                        if (MainThreadThen != null)
                        {
                            MainThreadThen();
                        }
                            
                        MainThreadThen = null;
                    }
                    if (m_except)
                    {
                        if (MainThreadExcept != null)
                        {
                            MainThreadExcept();
                        }

                        MainThreadExcept = null;
                    }
                    // Removes the task from the manager's active set; it stays in the reference
                    // table until Unregister.
                    AsyncManager.Instance.Trigger(this);
                }
            }
        }

        public void EmitThen()
        {
            lock (m_lock)
            {
                // No cross solution
                if (m_triggered)
                {
                    return;
                }

                // The first call to EmitThen or EmitExcept wins, and later emits return without
                // effect.
                m_triggered = true;
                IsValid = true;
                IsFailed = false;

                // Then handlers registered by now run synchronously on the emitting thread, while
                // the lock is held.
                if (Then != null)
                {
                    Then();
                }
                Then = null;
                // Tells Update which branch to replay on the next tick.
                m_then = true;

                Updated = null;
            }
        }

        public void EmitExcept()
        {
            lock (m_lock)
            {
                if (m_triggered)
                    return;

                m_triggered = true;
                // IsValid is set on failure as well, so IsValid alone means finished and IsFailed
                // separates failure from success.
                IsFailed = true;
                IsValid = true;
                if (Except != null)
                {
                    Except();
                }
                Except = null;
                m_except = true;

                Updated = null;
            }
        }

        public object FailedValue
        {
            get
            {
                return m_failedValue;
            }
            set
            {
                // Setting a failure stores it and emits Except. If the task already completed, the
                // value is kept but no event fires.
                m_failedValue = value;
                IsFailed = true;
                EmitExcept();
            }
        }
    }

    /// <summary>
    /// An Async for a connection flow, with hooks for reporting steps and for asking the player for
    /// a profile name through an AsyncValue&lt;string&gt;.
    /// </summary>
    public class ConnectionCB : Async
    {
        public delegate OMS.FederatedProfile CreateNewFederatedProfileCB(string name);

        public CreateNewFederatedProfileCB CreateNewFederatedProfile = null;

        public event Action<string> StepChanged;
        public int StepCount = 0;

        public Action InitializeShop = null;
        public Action ProfileNameAsked = null;
        public Action ProfileNameSet = null;

        AsyncValue<string> m_profileName = null;

        public void SetProfileName(string name)
        {
            // Setting Value completes the AsyncValue passed to AskProfileName, so AskProfileName
            // must have run first; the field is cleared afterwards.
            m_profileName.Value = name;
            m_profileName = null;
            if (ProfileNameSet != null)
            {
                ProfileNameSet();
            }
        }

        public void EmitStepChanged(string s)
        {
            // StepCount grows on every step, even when nothing is subscribed to StepChanged.
            StepCount++;
            if (StepChanged != null)
            {
                StepChanged(s);
            }
        }

        public void AskProfileName(AsyncValue<string> ret)
        {
            m_profileName = ret;
            // Needs a ProfileNameAsked handler; the answer comes back later through
            // SetProfileName.
            ProfileNameAsked();
        }

        public void Release()
        {
        }
    }

    public class BaseAsyncValue<T, F>  : Async
    {
        T m_value = default(T);

        /// <summary>
        /// The setter stores the value and completes the task with EmitThen. A second set replaces
        /// the stored value but fires no further events.
        /// </summary>
        public T Value {
            get { return m_value; }
            set
            {
                m_value = value;
                IsValid = true;
                EmitThen();
            }
        }
    }

    public class AsyncValue<T, F> : BaseAsyncValue<T, F>
    {}

    public class AsyncValue<T> : BaseAsyncValue<T, object>
    {}

    /// <summary>
    /// Completes when Counter reaches EmitValue, which is the number of pending tasks registered
    /// through WaitOne.
    /// </summary>
    class AsyncCounter : Async
    {
        public int EmitValue { get; set; }

        public int Counter
        {
            get { return m_counter; }
        }

        public object UserValue { get; set; }

        private int m_counter = 0;
        private bool m_inWaitList = false; 

        /// <summary>
        /// A null future, an already failed counter and an already finished future add nothing to
        /// wait for, except that a failed future fails this counter at once. A pending future
        /// raises EmitValue and subscribes to its MainThread events, so its result reaches the
        /// counter during that future's Update.
        /// </summary>
        public AsyncCounter WaitOne(Async future)
        {
            if (future == null)  {

            }
            // If we are already failed, no need to register it
            else if (IsFailed) {

            }
            else if (future.IsValid && !future.IsFailed)  {

            }
            else if (future.IsFailed)
            {
                FailedValue = future.FailedValue;
            }
            else if (future.IsValid)
            {
                // Already done nothing to wait 
            }
            else
            {
                // Waiting on two pending tasks gives EmitValue 2, and the counter emits Then on
                // the second Increment.
                EmitValue++;
                future.MainThreadThen += () => {
                    Increment();
                };
                future.MainThreadExcept += () =>
                {
                    FailedValue = future.FailedValue;
                };
            }

            return this;
        }

        public void BeginWaitList()
        {
            m_inWaitList = true;
        }

        public void EndWaitList() 
        {
            m_inWaitList = false;

            // Completes a wait list whose futures all finished while it was open, or one that had
            // nothing to wait for (EmitValue 0 and counter 0).
            if (m_counter == EmitValue)
            {
                EmitThen();
            }
        }

        public AsyncCounter WaitAll(params Async[] futures) 
        {
            // A WaitAll nested inside an open wait list leaves closing to the outer caller, so the
            // completion check runs once, after every future has been counted.
            bool alreadyInWaitList = m_inWaitList;
            if (!alreadyInWaitList)
                BeginWaitList(); 

            foreach (Async async in futures)
            {
                if (async != null)
                {
                    WaitOne(async);
                }
            }
            if (!alreadyInWaitList)
                EndWaitList(); 

            return this;
        }

        /*
        * Increment the number of thens (one at a time) rather than the number of triggers in order to trigger only 
        * one event, even if this called multiple times (example: level up > gamereward, level up > challenge reward, etc)
        * 
        * Cannot rely on ICounterFuture.Increment because of multiple threads => an increment from e.g. v2 to v3 can happen before the 
        * one from v1 to v2 => that will trigger twice
        * 
        */
        public int Increment()
        {
            m_counter++;

            // Inside a wait list, completion is deferred to EndWaitList. This way a future that
            // finishes before the others are registered, for example counter 1 with EmitValue 1
            // while a second future is still being added, cannot complete the counter early.
            if (m_counter == EmitValue && !m_inWaitList)
            {
                EmitThen();
            }
            return m_counter;
        }
    }
}
