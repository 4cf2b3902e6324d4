/*
 * Runs event handlers on the thread chosen by EventThreadConfiguration.Mode. The choices are the
 * thread pool, one dedicated background thread fed by a queue, a captured synchronization context,
 * or inline on the raising thread. Callers pass a handler, sender and args, which are wrapped in
 * an invocation object. That object's parameterless method becomes an EventAction, and Dispatch
 * picks the route for it. The invocation wrappers catch a handler's exception and pass it to
 * EventSubscriber.ReportUnhandled instead of letting it propagate on the dispatching thread. The
 * single shared instance starts its worker thread when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ptl.Device;
using Ptl.Device.Log;

namespace EventDispatch
{
    internal class EventDispatcher : IDisposable
    {
        public static EventDispatcher Instance() { return instance; }

        /// <summary>
        /// Created during type initialization, so the worker thread exists before the first event
        /// is raised, even if the current mode never uses it.
        /// </summary>
        static readonly EventDispatcher instance = new EventDispatcher();

        object syncRoot = new object();

        Thread thread;
        /// <summary>
        /// Holds actions for IsolatedThread mode in first-in, first-out order; it is read and
        /// written only under syncRoot.
        /// </summary>
        Queue<EventAction> queue = new Queue<EventAction>();
        /// <summary>
        /// This is an auto-reset event, so several Set calls made before the worker wakes collapse
        /// into one wake-up. That is why the worker drains the whole queue on each wake-up instead
        /// of taking one item per signal.
        /// </summary>
        AutoResetEvent signal = new AutoResetEvent(false);

        EventDispatcher()
        {
            this.thread = new Thread(this.ProcessQueue);
            this.thread.Name = this.GetType().FullName;
            // A background thread, so this endless loop does not keep the process alive at exit.
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        public void RaiseEvent(EventHandler handler, object sender, EventArgs args)
        {
            EventInvocation invocation = new EventInvocation();
            invocation.handler = handler;
            invocation.sender = sender;
            invocation.args = args;
            EventAction action = new EventAction(invocation.InvokeHandler);
            this.Dispatch(action);
        }

        public void RaiseGenericEvent<TEventArgs>(EventHandler<TEventArgs> handler, object sender, TEventArgs eventArgs) where TEventArgs : EventArgs
        {
            GenericEventInvocation<TEventArgs> invocation = new GenericEventInvocation<TEventArgs>();
            invocation.handler = handler;
            invocation.sender = sender;
            invocation.args = eventArgs;
            EventAction action = new EventAction(invocation.InvokeGenericHandler);
            this.Dispatch(action);
        }

        /// <summary>
        /// Reads the mode on every call, so changing EventThreadConfiguration.Mode affects later
        /// events without restarting anything. Actions already queued or posted keep the route they
        /// were given.
        /// </summary>
        void Dispatch(EventAction action)
        {
            ThreadCallbackHolder holder = new ThreadCallbackHolder();
            holder.callback = action;
            switch (EventThreadConfiguration.Mode)
            {
                case EventThreadMode.RandomThread:
                    ThreadPool.QueueUserWorkItem(holder.RunOnThreadPool);
                    break;
                case EventThreadMode.IsolatedThread:
                    lock (this.syncRoot)
                    {
                        this.queue.Enqueue(holder.callback);
                        this.signal.Set();
                    }
                    break;
                case EventThreadMode.CurrentThread:
                    EventThreadConfiguration.GetSyncContext().Post(holder.RunOnSyncContext, null);
                    break;
                default:
                    // Any other mode value runs the handler synchronously, before Dispatch
                    // returns.
                    holder.callback();
                    break;
            }
        }

        void ProcessQueue()
        {
            while (true)
            {
                this.signal.WaitOne();
                while (true)
                {
                    EventAction action;
                    // The lock covers only the dequeue and the action runs after it is released,
                    // so a handler that raises further events can enqueue them without blocking.
                    lock (this.syncRoot)
                    {
                        if (this.queue.Count == 0)
                            break;
                        action = this.queue.Dequeue();
                    }
                    action();
                }
            }
        }

        public void Dispose() { this.Dispose(true); GC.SuppressFinalize(this); }

        /// <summary>
        /// With disposing true, the worker is stopped and pending actions are dropped with the
        /// queue; the finalizer path only closes the wait handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.thread.Abort();
                this.thread = null;
                lock (this.syncRoot)
                {
                    this.queue.Clear();
                    this.queue = null;
                }
                this.syncRoot = null;
            }

            if (this.signal != null)
            {
                this.signal.Close();
                this.signal = null;
            }
        }
        ~EventDispatcher() { this.Dispose(false); }

        /// <summary>
        /// Captures a non-generic handler call so it fits the parameterless EventAction; a null
        /// handler makes the call do nothing.
        /// </summary>
        sealed class EventInvocation
        {
            public EventHandler handler;
            public object sender;
            public EventArgs args;

            internal void InvokeHandler()
            {
                try
                {
                    if (this.handler != null)
                        this.handler(this.sender, this.args);
                }
                catch (Exception exception)
                {
                    EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this.sender, this.args, exception));
                }
            }
        }

        /// <summary>
        /// Same as EventInvocation but for EventHandler&lt;TEventArgs&gt;, keeping the args
        /// strongly typed until the handler runs.
        /// </summary>
        sealed class GenericEventInvocation<TEventArgs> where TEventArgs : EventArgs
        {
            public EventHandler<TEventArgs> handler;
            public object sender;
            public TEventArgs args;

            internal void InvokeGenericHandler()
            {
                try
                {
                    if (this.handler != null)
                        this.handler(this.sender, this.args);
                }
                catch (Exception exception)
                {
                    EventSubscriber.ReportUnhandled(new UnhandledEventExceptionEventArgs(this.sender, this.args, exception));
                }
            }
        }

        /// <summary>
        /// Adapts an EventAction to the object-taking callback shapes that
        /// ThreadPool.QueueUserWorkItem and SynchronizationContext.Post require; both ignore the
        /// state argument.
        /// </summary>
        sealed class ThreadCallbackHolder
        {
            public EventAction callback;

            internal void RunOnThreadPool(object state)
            {
                this.callback();
            }

            internal void RunOnSyncContext(object state)
            {
                this.callback();
            }
        }

        delegate void EventAction();
    }
}
