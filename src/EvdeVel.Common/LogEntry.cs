/*
 * Holds one log message or a batch of them, with a level and creation time, and formats each as
 * "[time] [level] message". A single-line entry formats on every read of Log, while a multi-line
 * entry formats all its lines once in the constructor. Later changes to LogTime or LogLevel
 * therefore alter Log but not Logs.
 */
using System;
using System.Collections.Generic;

namespace EvdeVel.Common
{
    public class LogEntry
    {
        private string m_logString;
        private IList<string> m_logStrings;
        private string m_logEntryFormat = "[{0}] [{1}] {2}";
        public LogEntry(string log, LogLevel logLevel)
        {
            LogLevel = logLevel;
            m_logString = log;
            IsMultiLine = false;
            LogTime = DateTime.Now;
        }

        /// <summary>
        /// Each line gets the same timestamp and level, so "a" and "b" at Error become "[t] [Error]
        /// a" and "[t] [Error] b". Logs stays null for single-line entries.
        /// </summary>
        public LogEntry(IList<string> logs, LogLevel logLevel)
        {
            LogLevel = logLevel;
            IsMultiLine = true;
            LogTime = DateTime.Now;
            m_logStrings = new List<string>();
            foreach (var log in logs)
            {
                m_logStrings.Add(string.Format(m_logEntryFormat, LogTime, LogLevel.ToString(), log));
            }
        }

        public bool IsMultiLine { get; set; }
        public LogLevel LogLevel { get; set; }

        public string Log
        {
            get { return string.Format(m_logEntryFormat, LogTime, LogLevel.ToString(), m_logString); }
            set { m_logString = value; }
        }

        public IList<string> Logs { get { return m_logStrings; } }
        public DateTime LogTime { get; set; }
    }
}
