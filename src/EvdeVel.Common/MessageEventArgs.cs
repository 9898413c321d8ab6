using System;

namespace EvdeVel.Common
{
    /// <summary>
    /// One message, as one line read from or written to a pipe.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
