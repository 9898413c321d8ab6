using System;

namespace EvdeVel.Common
{
    /// <summary>
    /// Log levels, used as flags. All is a level of its own: an entry logged with All is always
    /// written, and a logger set to All alone writes every entry.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        Info = 1,
        Warning = 2,
        Error = 4,
        Debug = 8,
        All = 16
    }
}
