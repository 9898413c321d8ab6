/*
 * Carries one native handle, CompleteEvent, which starts as a zero pointer.
 */
using System;

namespace EvdeVel.Common
{
    public class MyUserState
    {
        public IntPtr CompleteEvent { get; set; } = new IntPtr();
    }
}
