/*
 * Queues log lines in memory and writes them to a per-process side file, which is merged into one
 * shared main log. Initialize resolves the main log path and calls CreateLogFile, which merges any
 * earlier side file, halves an oversized main log and opens a new side file; it then starts a
 * timer. Each Log overload sends text to the debug output and, once initialized, queues a LogEntry
 * under m_lockObject. FlushLog writes the queued entries on each timer tick, or at once when
 * logNow is set. Close flushes the queue, appends the side file to the main log and deletes it.
 */
using EvdeVel.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace EvdeVel.Common
{
    public class Logger
    {
        private const string LOG_FILE_EXTENSION = ".log";
        private static string DEFAULT_LOG_FILE = "Launcher.log";
        /// <summary>
        /// Timer period in milliseconds; the LogInterval setter clamps values to the MIN and MAX
        /// constants below.
        /// </summary>
        private const int DEFAULT_LOG_INTERVAL = 10000; // 10 secs
        private const int MIN_LOG_INTERVAL = 10;
        private const int MAX_LOG_INTERVAL = 60000; // 60 secs

        /// <summary>
        /// Size limits are in kilobytes; MaxLengthInBytes multiplies by 1024, so the default is
        /// 10,485,760 bytes.
        /// </summary>
        private const int DEFAULT_MAX_FILE_LENGTH = 10240; // 10M
        private const int MAX_MAX_FILE_LENGTH = 102400; // 100M
        private const int MIN_MAX_FILE_LENGTH = 100; // 100K

        /// <summary>
        /// Buffer size in chars for the StreamWriter that FlushLog creates for each flush.
        /// </summary>
        private const int WRITE_BUFFER_SIZE = 512;

        private const string DEFAULT_LOG_LEVEL_STRING = "Error";

        /// <summary>
        /// Set only after CreateLogFile succeeds and cleared by Close. Until it is set, Log sends
        /// text to the debug output only and FlushLog does nothing.
        /// </summary>
        private static bool m_isInitialized = false;
        private static string m_logFile;

        private static int m_logInterval;
        private static int m_logLevel;

        private static FileStream m_logFileStream;
        /// <summary>
        /// Entries waiting for the next flush. Every read and write of this list happens under
        /// m_lockObject.
        /// </summary>
        private static List<LogEntry> m_logEntries = new List<LogEntry>();

        private static bool m_sendToDebug = true;
        private static int m_maxLength;
        /// <summary>
        /// Guards m_logEntries and the side-file stream. C# lock is reentrant, so Log can call
        /// FlushLog while it already holds this lock.
        /// </summary>
        private static object m_lockObject;

        /// <summary>
        /// The tick period is fixed when Initialize creates the timer, so later changes to
        /// LogInterval do not affect a running timer.
        /// </summary>
        private static Timer m_logTimer;

        private const string EXCEPTION_HEADER = "---------------- EXCEPTION START ----------------";
        private const string EXCEPTION_FOOTER = "-------- EXCEPTION END --------";
        private const string INNER_EXCEPTION_HEADER = "       ------- INNER EXCEPTION START ";
        private const string INNER_EXCEPTION_FOOTER = "       ------- INNER EXCEPTION END";

        /// <summary>
        /// Applying the defaults through LevelString gives an initial mask of LogLevel.Error only.
        /// EnableLogging stays false, so nothing reaches a file until Initialize is called.
        /// </summary>
        static Logger()
        {
            m_isInitialized = false;
            m_logFile = DefaultLogFile;
            m_logInterval = DefaultLogInterval;
            LevelString = DefaultLogLevelString;
            m_maxLength = DefaultMaxLength;
            m_lockObject = new object();
        }

        public static int DefaultLogInterval
        {
            get
            {
                return DEFAULT_LOG_INTERVAL;
            }
        }

        public static int DefaultMaxLength
        {
            get
            {
                return DEFAULT_MAX_FILE_LENGTH;
            }
        }

        public static string DefaultLogLevelString
        {
            get
            {
                return DEFAULT_LOG_LEVEL_STRING;
            }
        }

        public static string DefaultLogFile
        {
            get
            {
                return Path.Combine(Utility.GetCurrentDirectory(), DefaultLogFileName);
            }
        }

        public static string DefaultLogFileName
        {
            get
            {
                return DEFAULT_LOG_FILE;
            }
        }

        /// <summary>
        /// Defaults to false. Every file operation in this class returns early while it is false.
        /// </summary>
        public static bool EnableLogging { get; set; }


        /// <summary>
        /// When logging is disabled, none of the other arguments are applied. The setters run
        /// before Initialize(logFile), so the timer uses the clamped interval and the limits are in
        /// place before CreateLogFile truncates anything.
        /// </summary>
        public static void Initialize(bool enableLogging, string logFile, string logLevelString, int logInterval,
            int logMaxLength, string localLogFile)
        {
            EnableLogging = enableLogging;

            SendDebug = true;

            if (EnableLogging)
            {
                // Must be set before CreateLogFile runs, which merges this file into the main log
                // and then replaces it with a new per-process name.
                LocalLogFile = localLogFile;
                LevelString = logLevelString;
                LogInterval = logInterval;
                MaxLength = logMaxLength;
                Initialize(logFile);
            }
        }

        /// <summary>
        /// Does nothing when EnableLogging is false. A null or empty path falls back to the default
        /// file in the current directory. A directory path gets the default file name appended
        /// inside it.
        /// </summary>
        public static void Initialize(string logFile)
        {
            if (!EnableLogging)
                return;

            if (string.IsNullOrEmpty(logFile))
            {
                logFile = Path.Combine(Utility.GetCurrentDirectory(), DEFAULT_LOG_FILE);
            }

            if (Utility.IsDirectory(logFile))
            {
                logFile = Path.Combine(logFile, DEFAULT_LOG_FILE);
            }

            m_logFile = logFile;

            NativeMethods.OutputDebugStringA(string.Format("log file {0}.", m_logFile));

            // A second call while initialized only changes m_logFile. Merging, truncation and the
            // timer setup run only on the first call, or again after Close.
            if (!m_isInitialized)
            {
                if (CreateLogFile(LogFile))
                {
                    m_isInitialized = true;
                }

                // The first flush runs 1 second after start, then every m_logInterval
                // milliseconds. The timer is started even when CreateLogFile fails; FlushLog
                // returns early until m_isInitialized is true. A timer from an earlier
                // Initialize is disposed first.
                if (m_logTimer != null)
                {
                    m_logTimer.Dispose();
                }
                m_logTimer = new Timer(OnTimerTick, null, 1000, m_logInterval);

                // These lines are queued only if CreateLogFile succeeded. Otherwise they reach the
                // debug output only.
                ForceLog("--------------------------------");
                ForceLog("Log start.");
                ForceLog(Utility.GetLauncherVersion());
                ForceLog("--------------------------------");
            }
        }

        /// <summary>
        /// After the lock block, m_isInitialized is false. The closing lines below therefore go
        /// only to the debug output, not to the file. The timer is not disposed here; its ticks
        /// return early in FlushLog.
        /// </summary>
        public static void Close()
        {
            if (!EnableLogging)
                return;

            if (!m_isInitialized)
                return;

            // Flushes the queued entries, appends the whole side file to the main log, closes the
            // stream and deletes the side file, holding the lock that the timer's flush takes.
            lock (m_lockObject)
            {
                SaveLogFile(LogFile);
                m_isInitialized = false;
            }

            ForceLog("--------------------------------");
            ForceLog("Log end.");
            ForceLog("--------------------------------");
        }

        /// <summary>
        /// Returns the stored path as given. LogFile returns the same path with environment
        /// variables expanded and made absolute.
        /// </summary>
        public static string RawLogFile
        {
            get
            {
                return m_logFile;
            }
        }

        public static string LogFile
        {
            get
            {
                return Utility.GetFullPath(Environment.ExpandEnvironmentVariables(m_logFile));
            }
            set
            {
                m_logFile = value;
            }
        }

        /// <summary>
        /// Rebuilds a pipe-separated name list from the set bits in a fixed order. For example, a
        /// mask with the Warning and Error bits set returns "Warning|Error".
        /// </summary>
        public static string LevelString
        {
            get
            {
                IList<string> items = new List<string>();
                StringBuilder builder = new StringBuilder();

                if ((m_logLevel & (int) LogLevel.Info) > 0)
                {
                    items.Add("Info");
                }
                if ((m_logLevel & (int) LogLevel.Warning) > 0)
                {
                    items.Add("Warning");
                }
                if ((m_logLevel & (int) LogLevel.Error) > 0)
                {
                    items.Add(DEFAULT_LOG_LEVEL_STRING);
                }
                if ((m_logLevel & (int) LogLevel.Debug) > 0)
                {
                    items.Add("Debug");
                }
                if ((m_logLevel & (int)LogLevel.All) > 0)
                {
                    items.Add("All");
                }

                int index = 0;
                foreach(string item in items)
                {
                    if (index > 0)
                    {
                        builder.Append("|");
                    }
                    builder.Append(item);
                    index++;
                }

                return builder.ToString();
            }
            set
            {
                // Null or empty input leaves the current mask unchanged. Otherwise the mask is
                // rebuilt from scratch, so names not given are dropped.
                if (string.IsNullOrEmpty(value))
                    return;

                var stringArray = value.Split('|');

                int logLevel = 0;

                foreach (var s in stringArray)
                {
                    string levelName;
                    
                    // "Information" is accepted as an alias for Info. For example,
                    // "Information|Debug" sets the Info and Debug bits.
                    if (s.Equals("Information"))
                    {
                        levelName = "Info";
                    }
                    else
                    {
                        levelName = s;
                    }

                    LogLevel level;

                    // Enum.TryParse is case-sensitive here, and names it cannot parse are skipped.
                    // If every name fails, the mask becomes 0, and only LogLevel.All entries such
                    // as ForceLog still pass IsLogLevelMatch.
                    if (Enum.TryParse(levelName, out level))
                    {
                        logLevel |= (int)level;
                    }
                }

                m_logLevel = logLevel;
            }
        }

        public static int LogInterval
        {
            get
            {
                return m_logInterval;
            }
            // Clamps to the range 10 to 60000 ms; for example, 5 becomes 10. The warning goes
            // through ForceLog, so before initialization it reaches the debug output only.
            set
            {
                if (value < MIN_LOG_INTERVAL)
                {
                    ForceLog(string.Format("Log inerval  {0} is too small, set to {1}.", value, MIN_LOG_INTERVAL));
                    value = MIN_LOG_INTERVAL;
                }

                if (value > MAX_LOG_INTERVAL)
                {
                    ForceLog(string.Format("Log interval {0} is too large, set to {1}.", value, MAX_LOG_INTERVAL));
                    value = MAX_LOG_INTERVAL;
                }
                m_logInterval = value;
            }
        }

        public static int MaxLength
        {
            get
            {
                return m_maxLength;
            }
            // Clamps to the range 100 to 102400 KB; for example, 200000 becomes 102400.
            set
            {
                if (value < MIN_MAX_FILE_LENGTH)
                {
                    ForceLog(string.Format("Max Length {0} is too small, set to {1}.", value, MIN_MAX_FILE_LENGTH));
                    value = MIN_MAX_FILE_LENGTH;
                }
                if (value > MAX_MAX_FILE_LENGTH)
                {
                    ForceLog(string.Format("Max Length {0} is too large, set to {1}.", value, MAX_MAX_FILE_LENGTH));
                    value = MAX_MAX_FILE_LENGTH;
                }
                m_maxLength = value;
            }
        }

        public static string LocalLogFile { get; set; }

        private static long MaxLengthInBytes
        {
            get
            {
                return (long) m_maxLength*1024;
            }
        }

        public static bool SendDebug
        {
            get
            {
                return m_sendToDebug;
            }
            set
            {
                m_sendToDebug = value;
            }
        }

        /// <summary>
        /// Checks only for a case-insensitive ".log" suffix. It returns false whenever logging is
        /// disabled, whatever the name is.
        /// </summary>
        public static bool VerifyLogFile(string logFile)
        {
            if (!EnableLogging)
                return false;

            if (!string.IsNullOrEmpty(logFile) && logFile.ToLower().EndsWith(LOG_FILE_EXTENSION))
            {
                NativeMethods.OutputDebugStringA(string.Format("log file name: {0}", logFile));
                return true;
            }
            NativeMethods.OutputDebugStringA(string.Format("invalid log file name: {0}", logFile));
            return false;
        }

        /// <summary>
        /// Returns false, leaving m_isInitialized unset, if any step outside the two inner try
        /// blocks throws. Failures to merge or truncate are only reported to the debug output.
        /// </summary>
        public static bool CreateLogFile(string logFile)
        {
            if (!EnableLogging)
                return false;

            try
            {
                // Creates any missing parent directories as well, so AppendFile and
                // TruncateFileToLength can assume the main log exists.
                if (!File.Exists(logFile))
                {
                    FileInfo fileInfo = new FileInfo(logFile);
                    fileInfo.Directory.Create();
                    File.Create(logFile).Close();
                }

                // The merge happens before the size check, so text from the earlier side file
                // counts toward the truncation limit.
                if (!string.IsNullOrEmpty(LocalLogFile))
                {
                    try
                    {
                        AppendFile(LocalLogFile, logFile, false);
                        File.Delete(LocalLogFile);
                    }
                    catch (Exception ex)
                    {
                        NativeMethods.OutputDebugStringA(string.Format("cannot append file: {0} to {1}, error: {2}", LocalLogFile, logFile, ex.Message));
                    }
                }

                if (File.Exists(logFile))
                {
                    try
                    {
                        TruncateFileToLength(logFile, MaxLengthInBytes);
                    }
                    catch (Exception ex)
                    {
                        NativeMethods.OutputDebugStringA(string.Format("cannot truncate file: {0}, error: {1}", logFile,ex.Message));
                    }
                }

                int processId = System.Diagnostics.Process.GetCurrentProcess().Id;

                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(logFile);

                // For example, main log C:\x\Launcher.log and process 4242 give
                // C:\x\Launcher~4242.log. Each process then writes its own side file next to the
                // shared log.
                LocalLogFile = Path.Combine(Path.GetDirectoryName(logFile), fileNameWithoutExtension + "~" + processId.ToString() + LOG_FILE_EXTENSION);
                LauncherOption.Instance().LocalLogFile = LocalLogFile;

                // Opened with FileShare.None and held until Close. Other handles cannot open this
                // file meanwhile, which is why SaveLogFile reads it back through this same stream.
                m_logFileStream = new FileStream(LocalLogFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

                return true;
            }
            catch (Exception ex)
            {
                NativeMethods.OutputDebugStringA(string.Format("open log {0} failed with: {1}", logFile, ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Runs under the caller's lock. The stream overload of AppendFile reads the side file from
        /// offset 0 and then closes the stream, which lets File.Delete remove it. Clearing
        /// LocalLogFile keeps a later CreateLogFile from trying to merge a deleted file.
        /// </summary>
        private static void SaveLogFile(string logFile)
        {
            FlushLog();
            try
            {
                AppendFile(m_logFileStream, logFile, false);
                File.Delete(LocalLogFile);
                LocalLogFile = string.Empty;
            }
            catch (Exception ex)
            {
                NativeMethods.OutputDebugStringA(string.Format("Save log file failed with: {0}", ex.Message));
            }
        }

        private static void OnTimerTick(object state)
        {
            FlushLog();
        }

        /// <summary>
        /// Shared by the timer thread and Log calls made with logNow. Write errors are caught and
        /// reported to the debug output. Entries stay queued for the next attempt if the write
        /// throws before Clear.
        /// </summary>
        private static void FlushLog()
        {
            if (!EnableLogging || !m_isInitialized)
            {
                return;
            }

            try
            {
                lock (m_lockObject)
                {
                    if (m_logEntries.Count > 0)
                    {
                        // The writer is created with leaveOpen set to true, so disposing it
                        // flushes its buffer without closing the side-file stream.
                        using (StreamWriter streamWriter = new StreamWriter(m_logFileStream, Encoding.Unicode, WRITE_BUFFER_SIZE, true))
                        {
                            foreach (LogEntry entry in m_logEntries)
                            {
                                // Levels are checked again at write time. Entries queued before
                                // LevelString changed are written only if they match the current
                                // mask.
                                if (IsLogLevelMatch(entry.LogLevel))
                                {
                                    if (entry.IsMultiLine)
                                    {
                                        foreach (string log in entry.Logs)
                                        {
                                            streamWriter.WriteLine(log);
                                        }
                                        continue;
                                    }
                                    streamWriter.WriteLine(entry.Log);
                                }
                            }
                            // Also discards entries that failed the level check; they are not kept
                            // for a later flush.
                            m_logEntries.Clear();
                            m_logFileStream.Flush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NativeMethods.OutputDebugStringA(string.Format("Log write failed with: {0}", ex.Message));
            }
        }

        /// <summary>
        /// LogLevel.All works both ways: an entry at All always passes, and a mask equal to All
        /// accepts every entry. Otherwise an entry passes when it shares at least one bit with the
        /// mask.
        /// </summary>
        private static bool IsLogLevelMatch(LogLevel logLevel)
        {
            bool isLogLevelMatch = false;
            if (logLevel == LogLevel.All || m_logLevel == (int) LogLevel.All)
            {
                isLogLevelMatch = true;
            }
            else
            {
                isLogLevelMatch = (m_logLevel & (int) logLevel) != 0;
            }
            return isLogLevelMatch;
        }

        public static void LogInfo(string log)
        {
            Log(log, LogLevel.Info);
        }

        public static void LogDebugInfo(string log)
        {
            Log(log, LogLevel.Debug);
        }

        /// <summary>
        /// Error entries from here and from LogException are written to the side file at once
        /// rather than waiting for the timer.
        /// </summary>
        public static void LogErrorInfo(string log)
        {
            Log(log, LogLevel.Error, true);
        }

        /// <summary>
        /// The message is queued without a flush. The following LogException(ex) flushes
        /// immediately, so both are written together in order.
        /// </summary>
        public static void LogException(string message, Exception ex)
        {
            Log(message, LogLevel.Error);
            LogException(ex);
        }

        /// <summary>
        /// Builds one multi-line entry so the whole block is queued, and written, as a unit.
        /// </summary>
        public static void LogException(Exception ex)
        {
            if (!EnableLogging)
                return;

            IList<string> logs = new List<string>();

            logs.Add(EXCEPTION_HEADER);
            logs.Add(ex.ToString());

            // For an HTTP failure that carries a response, the server's status description is
            // added after the exception text.
            if (ex is WebException)
            {
                var webEx = (WebException)ex;

                if (webEx.Response is HttpWebResponse)
                {
                    string statusDescription = ((HttpWebResponse)webEx.Response).StatusDescription;
                    logs.Add(string.Format("Response status: {0}", statusDescription));
                }
            }

            // Only the first inner exception gets its own marked block.
            if (ex.InnerException != null)
            {
                logs.Add(INNER_EXCEPTION_HEADER);
                logs.Add(ex.InnerException.ToString());
                logs.Add(INNER_EXCEPTION_FOOTER);
            }

            logs.Add(EXCEPTION_FOOTER);

            Log(logs, LogLevel.Error, true);
        }

        public static void Log(string log)
        {
            Log(log, LogLevel.Info);
        }

        public static void ForceLog(string log)
        {
            Log(log, LogLevel.All);
        }

        public static void Log(string log, LogLevel logLevel)
        {
            Log(log, logLevel, false);
        }

        public static void Log(string log, bool logNow)
        {
            Log(log, LogLevel.Info, logNow);
        }

        public static void Log(IList<string> logs)
        {
            Log(logs, LogLevel.Info);
        }

        public static void Log(IList<string> logs, LogLevel logLevel)
        {
            Log(logs, logLevel, false);
        }

        public static void Log(IList<string> logs, bool logNow)
        {
            Log(logs, LogLevel.Info, logNow);
        }

        public static void LogFormat(string log, params object[] args)
        {
            Log(string.Format(log, args));
        }

        /// <summary>
        /// The debug output receives every message, whatever its level, even when logging is
        /// disabled. Only the side-file queue is filtered by level.
        /// </summary>
        public static void Log(string log, LogLevel logLevel, bool logNow)
        {
            LogEntry logEntry = new LogEntry(log, logLevel);
            if (m_sendToDebug)
            {
                NativeMethods.OutputDebugStringA(logEntry.Log);
            }
            if (!EnableLogging || !m_isInitialized)
            {
                return;
            }

            // Flushing inside this lock is possible because the lock is reentrant. The entry is
            // added and written before any other thread can queue something between them.
            lock (m_lockObject)
            {
                try
                {
                    if (!IsLogLevelMatch(logLevel))
                    {
                        return;
                    }
                    m_logEntries.Add(logEntry);
                    if (logNow)
                    {
                        FlushLog();
                    }
                    return;
                }
                catch (Exception ex)
                {
                    NativeMethods.OutputDebugStringA(string.Format("Log write failed with: {0}", ex.Message));
                }
                return;
            }
        }

        /// <summary>
        /// Same flow as the single-line overload, except that each line is sent to the debug output
        /// separately.
        /// </summary>
        public static void Log(IList<string> logs, LogLevel logLevel, bool logNow)
        {
            LogEntry logEntry = new LogEntry(logs, logLevel);

            if (m_sendToDebug)
            {
                foreach (string log in logEntry.Logs)
                {
                    NativeMethods.OutputDebugStringA(log);
                }
            }

            if (!EnableLogging || !m_isInitialized)
            {
                return;
            }

            lock (m_lockObject)
            {
                try
                {
                    if (!IsLogLevelMatch(logLevel))
                    {
                        return;
                    }
                    m_logEntries.Add(logEntry);
                    if (logNow)
                    {
                        FlushLog();
                    }
                    return;
                }
                catch (Exception ex)
                {
                    NativeMethods.OutputDebugStringA(string.Format("Log write failed with: {0}", ex.Message));
                }
                return;
            }
        }

        /// <summary>
        /// Returns without doing anything when either path is empty or the source file is missing
        /// or empty. A missing target file is created first.
        /// </summary>
        private static void AppendFile(string sourceFile, string targetFile, bool keepOpen, bool clearSourceStream = true)
        {
            if (!EnableLogging)
                return;

            if (!string.IsNullOrEmpty(sourceFile) && !string.IsNullOrEmpty(targetFile))
            {
                NativeMethods.OutputDebugStringA(string.Format("Append file {0} to {1}", sourceFile, targetFile));

                FileInfo sourceFileInfo = new FileInfo(sourceFile);
                FileInfo targetFileInfo = new FileInfo(targetFile);
                if (sourceFileInfo.Exists && sourceFileInfo.Length > 0)
                {
                    if (!targetFileInfo.Exists)
                    {
                        NativeMethods.OutputDebugStringA(string.Format("Creating target file {0}", targetFile));
                        targetFileInfo.Create().Close();
                    }

                    using (FileStream sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        AppendFile(sourceStream, targetFile, false, clearSourceStream);
                    }
                }
            }
        }

        /// <summary>
        /// Used both with a side file the caller opened here and with the live m_logFileStream.
        /// </summary>
        private static void AppendFile(FileStream sourceStream, string targetFile, bool keepOpen, bool clearSourceStream = true)
        {
            if (!EnableLogging)
                return;

            if (sourceStream != null)
            {
                NativeMethods.OutputDebugStringA("Append started.");

                string fileContents;
                // Rewinds first because the live side-file stream sits at its end after flushes.
                sourceStream.Position = 0;
                // Disposing the reader also disposes sourceStream. StreamReader detects the
                // byte-order mark that FlushLog's UTF-16 writer puts at offset 0, and
                // AppendAllText writes the text back out as UTF-8.
                using (StreamReader sourceReader = new StreamReader(sourceStream))
                {
                    fileContents = sourceReader.ReadToEnd();
                }

                File.AppendAllText(targetFile, fileContents);

                if (!keepOpen)
                {
                    sourceStream.Close();
                }
                else
                {
                    if (clearSourceStream)
                    {
                        sourceStream.SetLength(0);
                    }
                }
            }

            NativeMethods.OutputDebugStringA("Append done.");
        }

        /// <summary>
        /// Keeps the newest half of an oversized file. For example, a 12,582,912-byte file with a
        /// 10,485,760-byte limit keeps its last 6,291,456 bytes. The cut is at a byte offset, so it
        /// can fall in the middle of a line.
        /// </summary>
        private static void TruncateFileToLength(string file, long length)
        {
            if (!EnableLogging)
                return;

            FileInfo fileInfo = new FileInfo(file);

            if (fileInfo.Exists && fileInfo.Length > MaxLengthInBytes)
            {
                NativeMethods.OutputDebugStringA(string.Format("Truncate file {0} size from {1} to {2}", file, fileInfo.Length, MaxLengthInBytes));

                using (FileStream fstream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    lock (m_lockObject)
                    {
                        fstream.Seek(0, SeekOrigin.Begin);
                        if (fstream.Length > length)
                        {
                            // Uses integer division; for an odd length, the last byte after the
                            // copied span is dropped.
                            int bytesNeededInFile = (int)(fstream.Length / 2);
                            fstream.Position = fstream.Seek(bytesNeededInFile, SeekOrigin.Begin);

                            byte[] bytes = new byte[bytesNeededInFile];
                            fstream.Read(bytes, 0, bytesNeededInFile);

                            // The kept bytes are held in memory, so the file can be emptied and
                            // rewritten from the start through the same exclusive handle.
                            fstream.SetLength(0);
                            fstream.Position = 0;
                            fstream.Write(bytes, 0, bytesNeededInFile);
                            fstream.Flush();
                        }
                        fstream.Seek(0, SeekOrigin.End);
                        fstream.Close();
                    }
                }

                NativeMethods.OutputDebugStringA("Truncate done.");

            }
        }
    }
}
