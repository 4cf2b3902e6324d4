/*
 * Gives applications one static event for exceptions thrown by device event handlers, and routes
 * each failure first to the log and then to that event. Handlers dispatched through
 * EventDispatcher, and PtlBattery's battery-search handlers, report their failures through
 * ReportUnhandled. The report is raised through the same dispatcher, so it runs on the thread the
 * current event mode selects.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ptl.Device.Log;
using EventDispatch;

namespace Ptl.Device
{
    public static class EventSubscriber
    {
        static EventHandler<UnhandledEventExceptionEventArgs> unhandledException;

        public static event EventHandler<UnhandledEventExceptionEventArgs> UnhandledException
        {
            // Subscribes without a lock: the combined delegate is built from a snapshot and
            // published only if the field still holds that snapshot. If another thread changed it
            // first, CompareExchange returns the newer value and the loop retries from it, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler<UnhandledEventExceptionEventArgs> current = unhandledException;
                EventHandler<UnhandledEventExceptionEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<UnhandledEventExceptionEventArgs> combined = (EventHandler<UnhandledEventExceptionEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref unhandledException, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Same retry loop as add, but using Delegate.Remove; removing a handler that is not
            // subscribed leaves the list unchanged.
            remove
            {
                EventHandler<UnhandledEventExceptionEventArgs> current = unhandledException;
                EventHandler<UnhandledEventExceptionEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<UnhandledEventExceptionEventArgs> combined = (EventHandler<UnhandledEventExceptionEventArgs>)Delegate
                        .Remove(previous, value);
                    current = Interlocked.CompareExchange(ref unhandledException, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        internal static void ReportUnhandled(UnhandledEventExceptionEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            Logger.Instance.Write(typeof(EventSubscriber).Name,
                e.Exception.ToString(), LogLevel.Error);
            // An exception from an UnhandledException handler is only logged: reported to the
            // same handler, it would come back here without end.
            if (e.SourceEventArgs is UnhandledEventExceptionEventArgs)
                return;
            try
            {
                // Copied to a local so that an unsubscribe between the null check and the dispatch
                // cannot leave a null delegate.
                EventHandler<UnhandledEventExceptionEventArgs> handler = unhandledException;
                if (handler != null)
                {
                    // The report is itself dispatched as an event.
                    EventDispatcher.Instance().RaiseGenericEvent<UnhandledEventExceptionEventArgs>(handler, null, e);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Write(typeof(EventSubscriber).Name,
                    exception.ToString(), LogLevel.Error);
            }
        }
    }
}
