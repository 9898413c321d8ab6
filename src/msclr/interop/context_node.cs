/*
 * Disposable handles for native resources, both deriving from context_node_base.
 * HGlobalStringHandle copies a managed string into unmanaged memory as null-terminated UTF-16,
 * writes that pointer into the caller's slot, and frees the memory on Dispose. NativePointerHandle
 * passes its stored pointer to Module1.amb when disposed.
 */
namespace msclr.interop
{
    using System;
    using System.Runtime.InteropServices;

    internal unsafe class NativePointerHandle : context_node_base, IDisposable
    {
        private sbyte* _ptr;

        protected virtual void Dispose(bool disposing)
        {
            Module1.amb((void*)_ptr);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class HGlobalStringHandle : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe HGlobalStringHandle(char** toObject, string fromObject)
        {
            _ip = Marshal.StringToHGlobalUni(fromObject);
            *toObject = (char*)_ip.ToPointer();
        }

        private void Release()
        {
            // Zeroing the handle after the free makes a second Dispose do nothing, so the same
            // block is never freed twice.
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
                _ip = IntPtr.Zero;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            Release();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
