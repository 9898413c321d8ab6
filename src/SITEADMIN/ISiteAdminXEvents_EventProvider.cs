/*
 * Connects the COM connection-point events of a source object to .NET delegates for eight event
 * kinds. Each add_ method locks this instance and finds the connection point through Init on first
 * use. It then advises a new sink helper that carries one delegate and records the helper with its
 * cookie. Each remove_ method finds the first helper holding an equal delegate of its kind and
 * unadvises it; when that helper was the last one, it releases the connection point and drops the
 * list, so a later add starts over through Init. Dispose unadvises any remaining helpers in the
 * same way, and all shared fields are guarded by Monitor on this.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace SITEADMIN
{
    /// <summary>
    /// ISiteAdminXEvents_EventProvider
    /// </summary>
    sealed internal class ISiteAdminXEvents_EventProvider : 
        ISiteAdminXEvents_Event, 
        IDisposable
    {
        // Methods
        public void add_OnActivate(ISiteAdminXEvents_OnActivateEventHandler value)
        {
            // Each call gets its own sink helper and its own Advise cookie, so adding the same
            // delegate twice makes two separate connections, and remove_OnActivate must be called
            // once for each.
            int cookie;
            // Monitor.Enter sets lockTaken only once the lock is held, so the finally block exits
            // the monitor only when this call actually entered it.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                // Init sets the connection point and the helper list together, and the last remove
                // or Dispose clears them together, so a null connection point here means the list
                // must be rebuilt as well.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                ISiteAdminXEvents_SinkHelper helper = new ISiteAdminXEvents_SinkHelper();
                // Advise registers the helper with the source and returns the cookie that Unadvise
                // later needs; if it throws, the helper is never listed, while a connection point
                // found by Init stays for the next add.
                m_ConnectionPoint.Advise(helper, out cookie);
                // The cookie is kept on the helper because the remove methods and Dispose reach
                // registrations only through the list.
                helper.m_dwCookie = cookie;
                helper.m_OnActivateDelegate = value;
                // The list keeps helpers in add order, and the remove methods search it from the
                // front.
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same steps as add_OnActivate, except the delegate goes into the click slot of the new
        /// helper; the one filled slot is what remove_OnClick tests when it searches the shared
        /// list.
        /// </summary>
        public void add_OnClick(ISiteAdminXEvents_OnClickEventHandler value)
        {
            int cookie;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    // Runs only on the first add after construction, or after the last handler was
                    // removed or Dispose ran.
                    Init();
                }
                ISiteAdminXEvents_SinkHelper helper = new ISiteAdminXEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                // Only this slot is set on the helper, so the helper answers to remove_OnClick and
                // not to the other remove methods.
                helper.m_OnClickDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers an OnCreate handler; a fresh helper is advised even when other handlers
        /// already share the connection point, so three adds of any kinds leave three cookies on
        /// the source.
        /// </summary>
        public void add_OnCreate(ISiteAdminXEvents_OnCreateEventHandler value)
        {
            int cookie;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                ISiteAdminXEvents_SinkHelper helper = new ISiteAdminXEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                // The delegate is stored after Advise has returned, under the same lock that the
                // remove methods take.
                helper.m_OnCreateDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers an OnDblClick handler through a new helper and cookie, in the same sequence as
        /// the other add methods.
        /// </summary>
        public void add_OnDblClick(ISiteAdminXEvents_OnDblClickEventHandler value)
        {
            int cookie;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                ISiteAdminXEvents_SinkHelper helper = new ISiteAdminXEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnDblClickDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers an OnDestroy handler; the lock keeps the Init check and the list append atomic
        /// against concurrent adds, removes and Dispose.
        /// </summary>
        public void add_OnDestroy(ISiteAdminXEvents_OnDestroyEventHandler value)
        {
            int cookie;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                ISiteAdminXEvents_SinkHelper helper = new ISiteAdminXEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnDestroyDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers an OnDeactivate handler with its own helper and cookie.
        /// </summary>
        public void add_OnDeactivate(ISiteAdminXEvents_OnDeactivateEventHandler value)
        {
            int cookie;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                ISiteAdminXEvents_SinkHelper helper = new ISiteAdminXEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnDeactivateDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers an OnKeyPress handler with its own helper and cookie.
        /// </summary>
        public void add_OnKeyPress(ISiteAdminXEvents_OnKeyPressEventHandler value)
        {
            int cookie;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                ISiteAdminXEvents_SinkHelper helper = new ISiteAdminXEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnKeyPressDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Registers an OnPaint handler with its own helper and cookie.
        /// </summary>
        public void add_OnPaint(ISiteAdminXEvents_OnPaintEventHandler value)
        {
            int cookie;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                ISiteAdminXEvents_SinkHelper helper = new ISiteAdminXEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnPaintDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Finds the connection point for the event interface on the source and starts an empty
        /// helper list; every caller holds the lock and calls it only when m_ConnectionPoint is
        /// null.
        /// </summary>
        private void Init()
        {
            Guid guid;
            // The container is read from the weak reference's Target, so the source must still be
            // reachable elsewhere when the first handler is added.
            IConnectionPoint point = null;
            // The 16 bytes are passed as given to the Guid(byte[]) constructor, and the resulting
            // GUID selects the connection point in FindConnectionPoint.
            guid = new Guid(new byte[] { 
                0x94, 0x71, 0x56, 0x61, 0xb0, 0xb8, 0xd4, 0x11, 0x9d, 0x5c, 0, 80, 0xda, 0xc7, 0xe2, 30
             });
            ((IConnectionPointContainer) m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out point);
            m_ConnectionPoint = point;
            // A new empty list loses nothing, since Init runs only before any add or after the
            // list was nulled.
            m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Removes at most one registration: the first helper in add order whose OnActivate slot
        /// equals value.
        /// </summary>
        public void remove_OnActivate(ISiteAdminXEvents_OnActivateEventHandler value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                // The list is null before the first add and after the last handler is removed or
                // Dispose runs; in that state the call does nothing.
                if (m_aEventSinkHelpers != null)
                {
                    // count is read before any removal, so it still includes the helper that may
                    // be removed below.
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    // An empty list skips the loop, and the loop walks indexes 0 to count - 1 and
                    // stops at the first match.
                    if (0 < count)
                    {
                        while (true)
                        {
                            ISiteAdminXEvents_SinkHelper helper = (ISiteAdminXEvents_SinkHelper) m_aEventSinkHelpers[index];
                            // Delegate equality compares target and method, so a newly built
                            // delegate for the same method and object still matches; a null value
                            // never matches, because Equals(null) is false.
                            if ((helper.m_OnActivateDelegate != null) && helper.m_OnActivateDelegate.Equals(value))
                            {
                                // The helper leaves the list before Unadvise runs, so it is gone
                                // from the list even if Unadvise throws.
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // Because count was read before RemoveAt, this holds only when the
                                // removed helper was the last one. With helpers [A, B, C] and a
                                // match on B at index 1, count is 3, so only B is unadvised; with
                                // [A] alone, count is 1 and the connection point is released.
                                if (count <= 1)
                                {
                                    // Releasing the wrapper and nulling both fields returns the
                                    // provider to its starting state, so the next add calls Init
                                    // again.
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            // When nothing matches, index reaches count and the loop ends with the
                            // list unchanged.
                            index++;
                            if (index >= count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same search as remove_OnActivate over the click slot; a helper whose click slot is null
        /// is passed over by the null check before Equals runs.
        /// </summary>
        public void remove_OnClick(ISiteAdminXEvents_OnClickEventHandler value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        while (true)
                        {
                            ISiteAdminXEvents_SinkHelper helper = (ISiteAdminXEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if ((helper.m_OnClickDelegate != null) && helper.m_OnClickDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                // Unadvise uses the cookie stored by the add_OnClick call that
                                // created this helper.
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                            if (index >= count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes the first helper whose OnCreate slot equals value; a handler added twice needs a
        /// second call to remove its other helper.
        /// </summary>
        public void remove_OnCreate(ISiteAdminXEvents_OnCreateEventHandler value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        while (true)
                        {
                            ISiteAdminXEvents_SinkHelper helper = (ISiteAdminXEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if ((helper.m_OnCreateDelegate != null) && helper.m_OnCreateDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                            if (index >= count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes the first helper whose OnDblClick slot equals value, releasing the connection
        /// point if that helper was the last of any kind.
        /// </summary>
        public void remove_OnDblClick(ISiteAdminXEvents_OnDblClickEventHandler value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        while (true)
                        {
                            ISiteAdminXEvents_SinkHelper helper = (ISiteAdminXEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if ((helper.m_OnDblClickDelegate != null) && helper.m_OnDblClickDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                            if (index >= count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes the first matching OnDestroy registration, with the lock held so the count read
        /// and the RemoveAt cannot interleave with other adds or removes.
        /// </summary>
        public void remove_OnDestroy(ISiteAdminXEvents_OnDestroyEventHandler value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        while (true)
                        {
                            ISiteAdminXEvents_SinkHelper helper = (ISiteAdminXEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if ((helper.m_OnDestroyDelegate != null) && helper.m_OnDestroyDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // The list may still hold helpers of other event kinds; the
                                // connection point is kept while any remain.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                            if (index >= count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes the first matching OnDeactivate registration, in the same way as the other
        /// remove methods.
        /// </summary>
        public void remove_OnDeactivate(ISiteAdminXEvents_OnDeactivateEventHandler value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        while (true)
                        {
                            ISiteAdminXEvents_SinkHelper helper = (ISiteAdminXEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if ((helper.m_OnDeactivateDelegate != null) && helper.m_OnDeactivateDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                            if (index >= count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes the first matching OnKeyPress registration, in the same way as the other remove
        /// methods.
        /// </summary>
        public void remove_OnKeyPress(ISiteAdminXEvents_OnKeyPressEventHandler value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        while (true)
                        {
                            ISiteAdminXEvents_SinkHelper helper = (ISiteAdminXEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if ((helper.m_OnKeyPressDelegate != null) && helper.m_OnKeyPressDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                            if (index >= count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes the first matching OnPaint registration; an unmatched or null value leaves
        /// everything unchanged.
        /// </summary>
        public void remove_OnPaint(ISiteAdminXEvents_OnPaintEventHandler value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        while (true)
                        {
                            ISiteAdminXEvents_SinkHelper helper = (ISiteAdminXEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if ((helper.m_OnPaintDelegate != null) && helper.m_OnPaintDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                            if (index >= count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Holds the source only through a weak reference, so the provider does not keep it alive,
        /// and the connection point lookup waits until the first add.
        /// </summary>
        public ISiteAdminXEvents_EventProvider(object p)
        {
            // The cast throws InvalidCastException when p does not support
            // IConnectionPointContainer; false means the reference does not track resurrection.
            m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer) p, false);
        }

        /// <summary>
        /// Afterwards m_ConnectionPoint is null, so a later add would go through Init again and
        /// reconnect.
        /// </summary>
        public void Dispose()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                // Handlers still added are unadvised and the connection point is released, as the
                // remove methods do for the last handler.
                if (m_ConnectionPoint != null)
                {
                    // The list is not null here, because Init sets it together with the connection
                    // point and every path that nulls one also nulls the other.
                    foreach (ISiteAdminXEvents_SinkHelper helper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    // Released after all cookies are unadvised, in the same order the remove
                    // methods use.
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
            // Runs after the lock is released and also when nothing was connected.
            GC.SuppressFinalize(this);
        }
        #region Instance Variables

        /// <summary>
        /// Weak reference to the source object's IConnectionPointContainer, set by the constructor
        /// and read only by Init.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// One sink helper per added handler, in add order; it is null whenever m_ConnectionPoint
        /// is null.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// The source's connection point for this event interface, found by Init and released when
        /// the last helper is removed or on Dispose.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        #endregion
    }
}
