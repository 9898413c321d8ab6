/*
 * Adapts a COM object's connection-point event source to one pair of add and remove methods per
 * event, for OnReady, OnUIActive, OnDownloadProgress, OnFileDownloadProgress, OnError, OnFailure
 * and OnDownloadStart. The constructor only keeps a weak reference to the container. The first add
 * of any event calls Init, which finds the connection point and creates the sink list. Each add
 * then registers its own sink helper through Advise and keeps the returned cookie. Each remove
 * finds a matching sink, unadvises it, and after the last sink is gone it releases the connection
 * point so that a later add starts over.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace LegacySpider
{
    /// <summary>
    /// ComVisible(false) keeps this provider out of what COM clients can see.
    /// </summary>
    [CLSCompliant(false)]
    [ComVisible(false)]
    internal sealed class ILoaderEvents_EventProvider : ILoaderEvents_Event, IDisposable
    {
        /// <summary>
        /// Looks up the connection point through the container held in the weak reference, so the
        /// container must still be alive when the first handler is added. It sets both shared
        /// fields together, which is the state every add method depends on.
        /// </summary>
        private void Init()
        {
            IConnectionPoint connectionPoint;
            Guid eventsGuid;
            connectionPoint = null;
            // Interface ID of the outgoing event interface passed to FindConnectionPoint. The
            // container returns the matching connection point through the out parameter.
            eventsGuid = new Guid(new Byte[] {
                /* 54 D2 06 15 7C 40 06 4F A8 F1 19 3A 9B 8D BC 84 */ 
                0x54
                , 0xD2
                , 0x06
                , 0x15
                , 0x7C
                , 0x40
                , 0x06
                , 0x4F
                , 0xA8
                , 0xF1
                , 0x19
                , 0x3A
                , 0x9B
                , 0x8D
                , 0xBC
                , 0x84
            });
            ((IConnectionPointContainer)m_wkConnectionPointContainer.Target).FindConnectionPoint(ref eventsGuid, out connectionPoint);
            // A non-null m_ConnectionPoint is the only check the add methods use to decide whether
            // Init still has to run.
            m_ConnectionPoint = connectionPoint;
            // Starts a fresh sink list. After the last sink is removed this list is set to null,
            // so a re-subscription always gets an empty list here.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Registers the handler through its own new sink. Adding the same delegate twice creates
        /// two sinks with two cookies, and each one must be removed separately.
        /// </summary>
        public void add_OnReady(ILoaderEvents_OnReadyEventHandler handler)
        {
            // Locking on the provider makes adds, removes and the lazy Init run one at a time. Two
            // first subscribers therefore cannot both run Init.
            lock (this)
            {
                ILoaderEvents_SinkHelper sinkHelper;
                int cookie;
                // Happens on the very first subscription, or on the first one after the last sink
                // was removed and the connection point was released.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                sinkHelper = new ILoaderEvents_SinkHelper();
                cookie = 0;
                // Advise runs before the sink is added to the list. If Advise throws, nothing has
                // been added to the list yet.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                // The cookie is the only key Unadvise accepts, so it is stored on the sink that
                // the remove methods find later.
                sinkHelper.m_dwCookie = cookie;
                // Each sink carries exactly one delegate. The remove loops tell sinks apart by
                // which delegate field is set.
                sinkHelper.m_OnReadyDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }

        /// <summary>
        /// Removes the first sink whose OnReady delegate equals the handler. If nothing matches, or
        /// nothing was ever added, it does nothing.
        /// </summary>
        public void remove_OnReady(ILoaderEvents_OnReadyEventHandler handler)
        {
            lock (this)
            {
                int count, index;
                ILoaderEvents_SinkHelper sinkHelper;
                // The list is null before any subscription and after the last sink has been
                // removed.
                if (m_aEventSinkHelpers != null)
                {
                    // The count is read once, before the loop. This works only because the loop
                    // breaks right after removing a sink, so it never indexes past the shortened
                    // list.
                    count = m_aEventSinkHelpers.Count;
                    index = 0;
                    for (; index < count; index++)
                    {
                        sinkHelper = (ILoaderEvents_SinkHelper)m_aEventSinkHelpers[index];
                        // Delegate Equals compares the target and the method, so a separately
                        // created delegate for the same instance method still matches.
                        if (sinkHelper.m_OnReadyDelegate != null && sinkHelper.m_OnReadyDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            // The connection point is told to stop calling this sink, using the
                            // cookie stored when the sink was added.
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // The count is the size before RemoveAt. With two sinks, removing one
                            // leaves one and keeps the connection. With one sink the list is now
                            // empty, so the connection point is released and both fields go back
                            // to null.
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Stops after one match. Any duplicate registrations of the same
                            // handler stay subscribed.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as add_OnReady, with the handler stored in the sink's OnUIActive slot.
        /// </summary>
        public void add_OnUIActive(ILoaderEvents_OnUIActiveEventHandler handler)
        {
            lock (this)
            {
                ILoaderEvents_SinkHelper sinkHelper;
                int cookie;
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                sinkHelper = new ILoaderEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnUIActiveDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }

        /// <summary>
        /// Matches only sinks whose OnUIActive delegate is set. Sinks that belong to other events
        /// are skipped even when the list is shared.
        /// </summary>
        public void remove_OnUIActive(ILoaderEvents_OnUIActiveEventHandler handler)
        {
            lock (this)
            {
                int count, index;
                ILoaderEvents_SinkHelper sinkHelper;
                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    index = 0;
                    for (; index < count; index++)
                    {
                        sinkHelper = (ILoaderEvents_SinkHelper)m_aEventSinkHelpers[index];
                        // Sinks created by other add methods leave this field null, so the null
                        // check skips them.
                        if (sinkHelper.m_OnUIActiveDelegate != null && sinkHelper.m_OnUIActiveDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers a separate sink for OnDownloadProgress. Every subscription, whatever its
        /// event, shares the one connection point and sink list.
        /// </summary>
        public void add_OnDownloadProgress(ILoaderEvents_OnDownloadProgressEventHandler handler)
        {
            lock (this)
            {
                ILoaderEvents_SinkHelper sinkHelper;
                int cookie;
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                sinkHelper = new ILoaderEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnDownloadProgressDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }

        /// <summary>
        /// Removing the last sink of any event releases the shared connection point, no matter
        /// which event that sink served.
        /// </summary>
        public void remove_OnDownloadProgress(ILoaderEvents_OnDownloadProgressEventHandler handler)
        {
            lock (this)
            {
                int count, index;
                ILoaderEvents_SinkHelper sinkHelper;
                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    index = 0;
                    for (; index < count; index++)
                    {
                        sinkHelper = (ILoaderEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (sinkHelper.m_OnDownloadProgressDelegate != null && sinkHelper.m_OnDownloadProgressDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // Count 1 means this was the only sink across all seven events, not
                            // just the only OnDownloadProgress sink.
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same add scheme, storing the handler in the OnFileDownloadProgress slot.
        /// </summary>
        public void add_OnFileDownloadProgress(ILoaderEvents_OnFileDownloadProgressEventHandler handler)
        {
            lock (this)
            {
                ILoaderEvents_SinkHelper sinkHelper;
                int cookie;
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                sinkHelper = new ILoaderEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnFileDownloadProgressDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }

        /// <summary>
        /// Searches in the order sinks were added and unadvises only the first
        /// OnFileDownloadProgress match.
        /// </summary>
        public void remove_OnFileDownloadProgress(ILoaderEvents_OnFileDownloadProgressEventHandler handler)
        {
            lock (this)
            {
                int count, index;
                ILoaderEvents_SinkHelper sinkHelper;
                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    index = 0;
                    for (; index < count; index++)
                    {
                        sinkHelper = (ILoaderEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (sinkHelper.m_OnFileDownloadProgressDelegate != null && sinkHelper.m_OnFileDownloadProgressDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same add scheme, storing the handler in the OnError slot.
        /// </summary>
        public void add_OnError(ILoaderEvents_OnErrorEventHandler handler)
        {
            lock (this)
            {
                ILoaderEvents_SinkHelper sinkHelper;
                int cookie;
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                sinkHelper = new ILoaderEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnErrorDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }

        /// <summary>
        /// Removes the first sink whose OnError delegate equals the handler, releasing the
        /// connection point if it was the last sink.
        /// </summary>
        public void remove_OnError(ILoaderEvents_OnErrorEventHandler handler)
        {
            lock (this)
            {
                int count, index;
                ILoaderEvents_SinkHelper sinkHelper;
                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    index = 0;
                    for (; index < count; index++)
                    {
                        sinkHelper = (ILoaderEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (sinkHelper.m_OnErrorDelegate != null && sinkHelper.m_OnErrorDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same add scheme, storing the handler in the OnFailure slot.
        /// </summary>
        public void add_OnFailure(ILoaderEvents_OnFailureEventHandler handler)
        {
            lock (this)
            {
                ILoaderEvents_SinkHelper sinkHelper;
                int cookie;
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                sinkHelper = new ILoaderEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnFailureDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }

        /// <summary>
        /// Removes the first sink whose OnFailure delegate equals the handler.
        /// </summary>
        public void remove_OnFailure(ILoaderEvents_OnFailureEventHandler handler)
        {
            lock (this)
            {
                int count, index;
                ILoaderEvents_SinkHelper sinkHelper;
                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    index = 0;
                    for (; index < count; index++)
                    {
                        sinkHelper = (ILoaderEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (sinkHelper.m_OnFailureDelegate != null && sinkHelper.m_OnFailureDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same add scheme, storing the handler in the OnDownloadStart slot.
        /// </summary>
        public void add_OnDownloadStart(ILoaderEvents_OnDownloadStartEventHandler handler)
        {
            lock (this)
            {
                ILoaderEvents_SinkHelper sinkHelper;
                int cookie;
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                sinkHelper = new ILoaderEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnDownloadStartDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }

        /// <summary>
        /// Removes the first sink whose OnDownloadStart delegate equals the handler. If that
        /// empties the list, both shared fields are reset.
        /// </summary>
        public void remove_OnDownloadStart(ILoaderEvents_OnDownloadStartEventHandler handler)
        {
            lock (this)
            {
                int count, index;
                ILoaderEvents_SinkHelper sinkHelper;
                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    index = 0;
                    for (; index < count; index++)
                    {
                        sinkHelper = (ILoaderEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (sinkHelper.m_OnDownloadStartDelegate != null && sinkHelper.m_OnDownloadStartDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The cast throws at construction if the object is not an IConnectionPointContainer. No
        /// connection point is looked up until the first add.
        /// </summary>
        public ILoaderEvents_EventProvider(object connectionPointContainer)
        {
            // A weak, non-resurrection-tracking reference, so holding this provider does not keep
            // the container alive.
            m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer)connectionPointContainer, false);
        }

        /// <summary>
        /// Finishes cleanup by calling Finalize and then suppressing finalization.
        /// </summary>
        public void Dispose()
        {
            Finalize();
            // Keeps the runtime from queueing this object for finalization after the explicit
            // cleanup.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Target is read only inside Init, when the first handler is added.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// Holds one sink per successful add across all events, in insertion order. It is null
        /// exactly when m_ConnectionPoint is null.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Shared by every event. It is released through Marshal.ReleaseComObject when the last
        /// sink is removed.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
    }
}
