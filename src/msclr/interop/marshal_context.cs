/*
 * A disposable context that collects objects and disposes them together, plus helpers that turn
 * null-terminated native UTF-16 strings into managed strings. Disposing walks _clean_up_list and
 * disposes each entry that implements IDisposable, skipping the rest; the list itself is not
 * cleared. ReadNativeString and StringMarshaler.marshal_as both dereference a char** and return
 * null when the inner pointer is null.
 */
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;

    internal class context_node_base
    {
        public static bool _Needs_Context = true;
    }

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void CleanUp()
        {
            // Entries are disposed in insertion order, since the linked list is walked from its
            // first node.
            foreach (object item in _clean_up_list)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe string ReadNativeString(char** from)
        {
            char* text = *from;
            if (text == null)
            {
                return null;
            }
            // The string constructor copies characters up to the first null character.
            return new string(text);
        }

        public class ReturnMarshaler
        {
        }

        public class ArgumentMarshaler
        {
        }

        public class StringMarshaler
        {
            public static unsafe string marshal_as(char** from, LinkedList<object> cleanUpList)
            {
                char* text = *from;
                if (text == null)
                {
                    return null;
                }
                return new string(text);
            }
        }
    }
}
