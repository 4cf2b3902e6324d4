/*
 * Stores the mode that EventDispatcher reads to choose the thread for event handlers.
 */
using System.Threading;

namespace Ptl.Device
{
    public static class EventThreadConfiguration
    {
        static EventThreadMode mode;
        /// <summary>
        /// Set this on the thread whose context should receive events; only CurrentThread captures
        /// that context.
        /// </summary>
        public static EventThreadMode Mode { get { return mode; } set { mode = value; syncContext = mode == EventThreadMode.CurrentThread ? SynchronizationContext.Current : null; } }

        static SynchronizationContext syncContext;

        internal static SynchronizationContext GetSyncContext() { return syncContext; }
    }
}
