/*
 * Owns at most one runtime callable wrapper for an ILogoutForm pointer: Attach wraps the raw
 * pointer once, and Dispose releases the wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace msclr.com
{
    internal class ComPtr : IDisposable
    {
        private object obj_rcw;

        public ComPtr()
        {
            obj_rcw = null;
        }

        /// <summary>
        /// A second Attach throws, and a null pointer leaves the holder empty;
        /// GetUniqueObjectForIUnknown makes a wrapper not shared with other managed references, so
        /// releasing it does not disturb them.
        /// </summary>
        public unsafe void Attach(LOGOUTFORMLib.ILogoutForm* _right)
        {
            if (obj_rcw != null)
                throw new InvalidOperationException(
                    "COM::ptr.Attach");

            if (_right != null)
                obj_rcw = Marshal.GetUniqueObjectForIUnknown(
                    new IntPtr(_right));
        }

        private void ReleaseObject()
        {
            object e = obj_rcw;
            // Nulling the field after release makes repeated Dispose calls do nothing.
            if (e != null) { Marshal.ReleaseComObject(e); obj_rcw = null; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) { ReleaseObject(); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
