/*
 * Holds one COM interface pointer as a runtime callable wrapper that the holder owns and releases.
 * Attach takes a raw pointer once and keeps a wrapper of its own for it; Dispose releases that
 * wrapper with Marshal.ReleaseComObject and clears the field. op_Implicit reports whether a
 * wrapper is held by returning the non-null _safe_true or the null _safe_false.
 */
using System;
using System.Runtime.InteropServices;

namespace msclr
{
    internal struct _detail_class
    {
        public static string _safe_true = _detail_class.dummy_struct.dummy_string;
        public static string _safe_false = null;

        public struct dummy_struct
        {
            public static readonly string dummy_string = "";
        }
    }
}

namespace msclr.ComPointers
{
    // smart pointer class
    internal class ComPointer : IDisposable
    {
        /// <summary>
        /// The wrapper owned by this instance, or null when nothing is attached or after release.
        /// </summary>
        private object obj_rcw;

        // Constructors

        public ComPointer()
        {
            obj_rcw = null;
        }

        private void ReleaseObject()
        {
            object current = obj_rcw;

            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                // Clearing the field lets Dispose run more than once without a second release.
                obj_rcw = null;
            }
        }

        private void destroy()
        {
            Marshal.ReleaseComObject(obj_rcw);
            obj_rcw = null;
        }

        private bool valid()
        {
            return obj_rcw != null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseObject();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public string op_Implicit()
        {
            if (obj_rcw != null)
            {
                return _detail_class._safe_true;
            }

            return _detail_class._safe_false;
        }

        // Attach

        public unsafe void Attach(IAuthenticationForm* p)
        {
            if (obj_rcw != null)
            {
                // Attaching over a held wrapper throws instead of dropping the one already owned.
                throw new InvalidOperationException("COM::ptr.Attach");
            }

            // A null pointer leaves the holder empty without error.
            if (p != null)
            {
                IntPtr ptr = new IntPtr((void*)p);
                // GetUniqueObjectForIUnknown gives a wrapper not shared with other callers, so
                // releasing it later affects only this holder.
                obj_rcw = Marshal.GetUniqueObjectForIUnknown(ptr);
            }
        }

        private unsafe void assign(IAuthenticationForm* p)
        {
            if (p != null)
            {
                IntPtr ptr = new IntPtr((void*)p);
                obj_rcw = Marshal.GetUniqueObjectForIUnknown(ptr);
            }
        }
    }
}
