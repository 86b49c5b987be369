/*
 * Writes plain-text log entries to one file per process start, and turns objects, collections and
 * stack traces into readable text. Logging calls run SafeInitialize, which once per process reads
 * the log directory from PluginConfig and picks the file name and the verbose flag. The entry then
 * goes to LogImpl, which queues the formatting and the file append on the thread pool. The *Once
 * variants share the _logOnce table: DoOnce decides whether a key may log now or is counted as
 * suppressed, and GetAdditionalOccurrences then reads and clears that count into a prefix, so the
 * two must run in that order. Configuration messages are also kept in a set that
 * ConfigurationErrors returns as a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace IxriLor.MeteorPlugin.Util
{
    // ReSharper disable LocalizableElement
    public static class Log
    {
        /// <summary>
        /// Level labels written into each line; LogImmediateImpl pads them on the right to at least
        /// five characters, so a longer label such as "Warning" pushes the source column to the
        /// right.
        /// </summary>
        private const string VERBOSE = "Verbose";
        private const string DEBUG = "Debug";
        private const string INFO = "Info";
        private const string WARNING = "Warning";
        private const string ERROR = "Error";
        private const string FATAL = "FATAL";

        /// <summary>
        /// Guards the one-time setup in SafeInitialize; Monitor locks are reentrant, so logging
        /// calls made from inside Initialize on the same thread can enter it again.
        /// </summary>
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Shared source for the random part of GenerateUniqueKey.
        /// </summary>
        private static readonly Random _random = new Random();
        /// <summary>
        /// Maps each log-once key (level, logger name, formatted text and exception message) to
        /// when it last logged and how many calls were suppressed since; every access locks on the
        /// dictionary itself.
        /// </summary>
        private static readonly IDictionary<string, LogOnceEntry> _logOnce = new Dictionary<string, LogOnceEntry>();
        /// <summary>
        /// Distinct configuration messages gathered by CacheConfiguration; being a set, the same
        /// text reported twice is stored once.
        /// </summary>
        private static readonly HashSet<string> _configurationErrors = new HashSet<string>();
        /// <summary>
        /// Serializes appends to the log file, since each entry is written from its own thread-pool
        /// work item.
        /// </summary>
        private static readonly object _logSync = new object();

        /// <summary>
        /// Per-key state for the *Once methods: DoOnce sets LastReported when it lets a message
        /// through and raises ReportedCount when it suppresses one, and GetAdditionalOccurrences
        /// reads and zeroes the count.
        /// </summary>
        private class LogOnceEntry
        {
            public DateTime LastReported { get; set; }
            public int ReportedCount { get; set; }
        }

        /// <summary>
        /// Returns a "[N message(s) suppressed] " prefix for the key and resets its count to zero,
        /// so suppressed calls are reported once, on the next message that gets through. Two
        /// suppressed calls give "[2 messages suppressed] " and one gives "[1 message suppressed]
        /// "; a null key, an unknown key or a zero count give an empty string.
        /// </summary>
        private static string GetAdditionalOccurrences(string logOnceKey)
        {
            if (logOnceKey != null)
            {
                lock (_logOnce)
                {
                    LogOnceEntry entry;
                    if (_logOnce.TryGetValue(logOnceKey, out entry))
                    {
                        if (entry.ReportedCount > 0)
                        {
                            var count = entry.ReportedCount;
                            entry.ReportedCount = 0;
                            return count <= 0
                                ? ""
                                : $"[{count} message{(count > 1 ? "s" : "")} suppressed] ";
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Builds the identity of a log-once message as level + logger name + "::" + text + "::" +
        /// exception message, so the same words from another source, level or exception are tracked
        /// apart. A Warning from type My.Type with text "disk full" and no exception gives
        /// "WarningMy.Type::disk full::".
        /// </summary>
        private static string CreateLogOnceKey(string level, object source, Exception ex, string pattern, object[] args)
        {
            string message;
            if (args != null && args.Length > 0)
                try
                {
                    // The key holds the formatted text, so calls with different argument values
                    // count as different messages.
                    message = String.Format(pattern, args);
                }
                catch
                {
                    // A null key makes DoOnce let the message through on every call.
                    return null; // Safe Format would show the parms.
                }
            else
                message = pattern;

            return level + GetLoggerName(source) + "::" + message + "::" +
                   (ex == null ? "" : ex.Message);
        }

        /// <summary>
        /// Set once, under _syncRoot, before Initialize runs; it stays true even if Initialize
        /// throws, so setup is not attempted again.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// The log file complete path.
        /// </summary>
        private static string _logFileFullPath;

        /// <summary>
        /// True when either marker file existed at initialization; read by Verbose and
        /// IsVerboseEnabled.
        /// </summary>
        private static bool _verboseEnabled;
        /// <summary>
        /// Directory taken from PluginConfig.Instance.LogDirectory at the start of Initialize.
        /// </summary>
        private static string _logPath;

        /// <summary>
        /// Runs Initialize at most once per process. The flag is set before the call because
        /// Initialize itself logs through Info and Error, which come back here; with the reentrant
        /// lock those nested calls see the flag and return instead of recursing.
        /// </summary>
        private static void SafeInitialize()
        {
            lock (_syncRoot)
            {
                if (_initialized)
                    return;
                _initialized = true;
                Initialize();
            }
        }

        /// <summary>
        /// Resolves and creates the log directory, fixes the log file name from today's date, reads
        /// the verbose flag and records the log path in a marker file under the temp directory. Any
        /// exception goes to the console only; if it happens before the file path is set, later
        /// entries end in the fallback branch of LogImmediateImpl.
        /// </summary>
        private static void Initialize()
        {
            try
            {
                // Create log dir if needed.
                _logPath = PluginConfig.Instance.LogDirectory;
                // CreateDirectory does nothing when the directory already exists.
                Directory.CreateDirectory(_logPath);

                // Create log file.
                _logFileFullPath = Path.Combine(_logPath, $"Plugin_Meteor_{DateTime.Today:yyyy-MM-dd}.log");

                // Verbose logging is on when a file named enable_verbose_logging.txt exists in the
                // log directory or at the root of C:; only its existence is checked. The check
                // runs once, so creating the file later has no effect until the process starts
                // again.
                _verboseEnabled =
                    File.Exists(Path.Combine(_logPath, "enable_verbose_logging.txt")) ||
                    File.Exists("C:/enable_verbose_logging.txt");

                // Record the log path in a temp file.
                try
                {
                    // The marker file is overwritten on each start and holds "LogPath=" followed
                    // by the directory; LogPath returns at once here because _initialized is
                    // already true.
                    var markerFullPath = Path.Combine(Path.GetTempPath(), "MeteorLleapPluginLogging.txt");
                    File.WriteAllText(markerFullPath, "LogPath=" + LogPath);
                }
                catch(Exception e)
                {
                    // A failure to write the marker is logged and initialization carries on.
                    Error(typeof (Log), "Cannot record log path to temp file.", e);
                }
                // The banner separates this process start from earlier ones, since runs on the
                // same day append to the same dated file.
                Info(typeof (Log), "\r\n\r\n*********************\r\n" +
                                   "**\r\n" +
                                   "**\r\n" +
                                   "**   Initialized logging for new instance.\r\n" +
                                   "**\r\n" +
                                   "**\r\n" +
                                   "*********************\r\n\r\n");
            }
            catch (Exception ex)
            {
                // The console is the only output left when initialization itself fails.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns at once and formats and writes on a thread-pool thread. The timestamp and thread
        /// name are therefore taken on the worker, not the caller: the name is the pool thread's
        /// name or managed id, and entries from quick successive calls can be written in a
        /// different order than they were made.
        /// </summary>
        private static void LogImpl(object source, string level, Exception ex, string message, params object[] args)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var time = DateTime.Now;
                var threadName = Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture);
                LogImmediateImpl(time, threadName, GetLoggerName(source), level, ex, message, args);
            });
        }

        /// <summary>
        /// Formats and appends one entry. When arguments are given the message is treated as a
        /// composite format string; if formatting throws, the arguments are appended to the raw
        /// text, joined by ", ".
        /// </summary>
        private static void LogImmediateImpl(DateTime time, string threadName, string source, string level, Exception ex, string message, params object[] args)
        {
            try
            {
                if (args != null && args.Length > 0)
                    try
                    {
                        message = String.Format(message, args);
                    }
                    catch
                    {
                        // Pattern "id {1}" with the single argument 5 throws on formatting and
                        // becomes "id {1}5", since nothing separates the text from the joined
                        // arguments.
                        message += string.Join(", ", args);
                    }

                // Line shape is "yyyy-MM-dd HH:mm:ss.ff [thread] Level Source - message" plus
                // CRLF, with thread and level left-aligned in columns of four and five; thread id
                // 7 at Info gives "[7   ] Info  ".
                message = $"{time:yyyy-MM-dd HH:mm:ss.ff} [{threadName,-4}] {level,-5} {source} - {message}\r\n";
                // The exception is appended through its ToString, which carries its type, message,
                // inner exceptions and stack trace, on the lines after the entry.
                if (ex != null)
                    message += ex + "\r\n";
                // Only one worker appends at a time; AppendAllText opens, writes and closes the
                // file for each entry.
                lock (_logSync)
                    File.AppendAllText(_logFileFullPath, message);

            }
            
            catch (Exception ex1)
            {
                // Any failure, including a missing or unwritable log file, sends the entry and the
                // error to an attached debugger and to the console; the entry is not retried.
                Debugger.Log(1, level, message + "\r\n\r\n" + ex1);
                Console.WriteLine(message + "\r\n\r\n" + ex1);
            }
        }

        /// <summary>
        /// Reports the flag read during initialization; it is false until initialization has run.
        /// </summary>
        public static bool IsVerboseEnabled()
        {
            return _verboseEnabled;
        }

        /// <summary>
        /// Nothing is queued unless the verbose flag is on.
        /// </summary>
        public static void Verbose(object source, string message)
        {
            if (!_verboseEnabled)
                return;
            SafeInitialize();
            LogImpl(source, VERBOSE, null, message);
        }

        /// <summary>
        /// Argument formatting for this pattern happens later, on the worker thread.
        /// </summary>
        public static void Verbose(object source, string pattern, params object[] args)
        {
            if (!_verboseEnabled)
                return;

            SafeInitialize();
            LogImpl(source, VERBOSE, null, pattern, args);
        }

        /// <summary>
        /// Always true, as are the other Is*Enabled checks here apart from IsVerboseEnabled; there
        /// is no level filter except for verbose.
        /// </summary>
        public static bool IsDebugEnabled(object source)
        {
            return true;
        }

        public static void Debug(object source, string message)
        {
            SafeInitialize();
            LogImpl(source, DEBUG, null, message);
        }

        public static void Debug(object source, Exception ex, string pattern, params object[] args)
        {
            SafeInitialize();
            LogImpl(source, DEBUG, ex, pattern, args);
        }

        public static void Debug(object source, string message, Exception ex)
        {
            SafeInitialize();
            LogImpl(source, DEBUG, ex, message);
        }

        public static void Debug(object source, string pattern, params object[] args)
        {
            SafeInitialize();
            LogImpl(source, DEBUG, null, pattern, args);
        }

        /// <summary>
        /// Key the log-once check at Debug level; the overload without expireSeconds asks DoOnce
        /// for the configured default window.
        /// </summary>
        private static bool DoDebugOnce(int expireSeconds, object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(expireSeconds, DEBUG, source, ex, pattern, args);
        }

        private static bool DoDebugOnce(object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(DEBUG, source, ex, pattern, args);
        }

        /// <summary>
        /// Logs the message the first time it is seen and again only after the expiry window has
        /// passed since it last logged; calls in between are counted, and that count is put in
        /// front of the next message written. Returns true when the entry was queued.
        /// </summary>
        public static bool DebugOnce(object source, string message)
        {
            if (DoDebugOnce(source, null, message, null))
            {
                // The key is rebuilt from the same inputs DoOnce used, so it finds the same entry;
                // it must come after DoDebugOnce, which creates the entry on first use.
                var key = CreateLogOnceKey(DEBUG, source, null, message, null);
                Debug(source, GetAdditionalOccurrences(key) + message);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The explicit expireSeconds replaces the configured default window for this check.
        /// </summary>
        public static bool DebugOnce(int expireSeconds, object source, string message)
        {
            if (!DoDebugOnce(expireSeconds, source, null, message, null))
                return false;
            var key = CreateLogOnceKey(DEBUG, source, null, message, null);
            Debug(source, GetAdditionalOccurrences(key) + message);
            return true;
        }

        /// <summary>
        /// Formats with StringUtil.SafeFormat first and passes plain text on, so the log-once key
        /// is built from the finished message and no later formatting takes place.
        /// </summary>
        public static void DebugOnce(object source, Exception ex, string pattern, params object[] args)
        {
            DebugOnce(source, StringUtil.SafeFormat(pattern, args), ex);
        }

        public static void DebugOnce(int expireSeconds, object source, Exception ex, string pattern, params object[] args)
        {
            DebugOnce(expireSeconds, source, StringUtil.SafeFormat(pattern, args), ex);
        }

        public static bool DebugOnce(object source, string message, Exception ex)
        {
            if (DoDebugOnce(source, ex, message, null))
            {
                var key = CreateLogOnceKey(DEBUG, source, ex, message, null);
                Debug(source, GetAdditionalOccurrences(key) + message, ex);
                return true;
            }
            return false;
        }

        public static bool DebugOnce(int expireSeconds, object source, string message, Exception ex)
        {
            if (!DoDebugOnce(expireSeconds, source, ex, message, null))
                return false;
            var key = CreateLogOnceKey(DEBUG, source, ex, message, null);
            Debug(source, GetAdditionalOccurrences(key) + message, ex);
            return true;
        }

        public static bool DebugOnce(object source, string pattern, params object[] args)
        {
            if (DoDebugOnce(source, null, pattern, args))
            {
                var key = CreateLogOnceKey(DEBUG, source, null, pattern, args);
                // The suppression prefix goes in front of the pattern and so passes through
                // String.Format with it; it holds no braces and leaves the placeholders intact.
                Debug(source, GetAdditionalOccurrences(key) + pattern, args);
                return true;
            }
            return false;
        }

        public static bool DebugOnce(int expireSeconds, object source, string pattern, params object[] args)
        {
            if (DoDebugOnce(expireSeconds, source, null, pattern, args))
            {
                var key = CreateLogOnceKey(DEBUG, source, null, pattern, args);
                Debug(source, GetAdditionalOccurrences(key) + pattern, args);
                return true;
            }
            return false;
        }

        public static bool IsInfoEnabled(object source)
        {
            return true;
        }

        public static void Info(object source, string message)
        {
            SafeInitialize();
            LogImpl(source, INFO, null, message);
        }

        public static void Info(object source, string message, Exception ex)
        {
            SafeInitialize();
            LogImpl(source, INFO, ex, message);
        }

        public static void Info(object source, Exception ex, string pattern, params object[] args)
        {
            SafeInitialize();
            LogImpl(source, INFO, ex, pattern, args);
        }

        public static void Info(object source, string pattern, params object[] args)
        {
            SafeInitialize();
            LogImpl(source, INFO, null, pattern, args);
        }

        /// <summary>
        /// Sets the console foreground color around the Info call and then sets it to White, not
        /// back to the previous color; the entry itself is written later to the file on a pool
        /// thread.
        /// </summary>
        public static void Info(object source, ConsoleColor color, string message)
        {
            SafeSetConsoleForegroundColor(color);
            Info(source, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        public static void Info(object source, ConsoleColor color, string message, Exception ex)
        {
            SafeSetConsoleForegroundColor(color);
            Info(source, message, ex);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        public static void Info(object source, ConsoleColor color, string pattern, params object[] args)
        {
            SafeSetConsoleForegroundColor(color);
            Info(source, pattern, args);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        /// <summary>
        /// Writes at level "NOTIFY" with text that also starts "NOTIFY: ", so the word appears in
        /// both the level column and the message; at six characters the label is wider than the
        /// five-wide level column.
        /// </summary>
        public static void Notify(object source, string message)
        {
            SafeInitialize();
            LogImpl(source, "NOTIFY", null, NotifyPrefix + message);
        }

        public static void Notify(object source, Exception ex, string pattern, params object[] args)
        {
            SafeInitialize();
            LogImpl(source, "NOTIFY", ex, NotifyPrefix + pattern, args);
        }

        public static void Notify(object source, string message, Exception ex)
        {
            SafeInitialize();
            LogImpl(source, "NOTIFY", ex, NotifyPrefix + message);
        }

        /// <summary>
        /// As part of a pattern this prefix is also passed through String.Format.
        /// </summary>
        private static string NotifyPrefix => "NOTIFY: ";

        public static bool IsWarnEnabled(object source)
        {
            return true;
        }

        /// <summary>
        /// Colors the console dark red around the call, then sets it to White.
        /// </summary>
        public static void Warn(object source, string message)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.DarkRed);
            SafeInitialize();
            LogImpl(source, WARNING, null, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        public static void Warn(object source, string message, Exception ex)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.DarkRed);
            SafeInitialize();
            LogImpl(source, WARNING, ex, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        /// <summary>
        /// This overload leaves the console color unchanged.
        /// </summary>
        public static void Warn(object source, Exception ex, string pattern, params object[] args)
        {
            SafeInitialize();
            LogImpl(source, WARNING, ex, pattern, args);
        }

        public static void Warn(object source, string pattern, params object[] args)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.DarkRed);
            SafeInitialize();
            LogImpl(source, WARNING, null, pattern, args);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        /// <summary>
        /// Warning-level counterpart of DebugOnce; since the level is part of the key, the same
        /// text sent through DebugOnce and WarnOnce is tracked separately.
        /// </summary>
        public static bool WarnOnce(object source, string message)
        {
            if (DoWarnOnce(source, null, message, null))
            {
                var key = CreateLogOnceKey(WARNING, source, null, message, null);
                Warn(source, GetAdditionalOccurrences(key) + message);
                return true;
            }
            return false;
        }

        public static bool WarnOnce(int expireSeconds, object source, string message)
        {
            if (DoWarnOnce(expireSeconds, source, null, message, null))
            {
                var key = CreateLogOnceKey(WARNING, source, null, message, null);
                Warn(source, GetAdditionalOccurrences(key) + message);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns nothing, unlike most WarnOnce overloads, so the caller cannot tell whether the
        /// entry was written.
        /// </summary>
        public static void WarnOnce(object source, Exception ex, string pattern, params object[] args)
        {
            WarnOnce(source, StringUtil.SafeFormat(pattern, args), ex);
        }

        public static void WarnOnce(int expireSeconds, object source, Exception ex, string pattern,
                                       params object[] args)
        {
            WarnOnce(expireSeconds, source, StringUtil.SafeFormat(pattern, args), ex);
        }

        public static bool WarnOnce(object source, string message, Exception ex)
        {
            if (DoWarnOnce(source, ex, message, null))
            {
                var key = CreateLogOnceKey(WARNING, source, ex, message, null);
                Warn(source, GetAdditionalOccurrences(key) + message, ex);
                return true;
            }
            return false;
        }

        public static bool WarnOnce(int expireSeconds, object source, string message, Exception ex)
        {
            if (DoWarnOnce(expireSeconds, source, ex, message, null))
            {
                var key = CreateLogOnceKey(WARNING, source, ex, message, null);
                Warn(source, GetAdditionalOccurrences(key) + message, ex);
                return true;
            }
            return false;
        }

        public static bool WarnOnce(object source, string pattern, params object[] args)
        {
            if (DoWarnOnce(source, null, pattern, args))
            {
                var key = CreateLogOnceKey(WARNING, source, null, pattern, args);
                Warn(source, GetAdditionalOccurrences(key) + pattern, args);
                return true;
            }
            return false;
        }

        public static bool WarnOnce(int expireSeconds, object source, string pattern, params object[] args)
        {
            if (DoWarnOnce(expireSeconds, source, null, pattern, args))
            {
                var key = CreateLogOnceKey(WARNING, source, null, pattern, args);
                Warn(source, GetAdditionalOccurrences(key) + pattern, args);
                return true;
            }
            return false;
        }

        private static bool DoWarnOnce(int expireSeconds, object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(expireSeconds, WARNING, source, ex, pattern, args);
        }

        private static bool DoWarnOnce(object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(WARNING, source, ex, pattern, args);
        }

        /// <summary>
        /// The only Is*Enabled check that triggers initialization.
        /// </summary>
        public static bool IsErrorEnabled(object source)
        {
            SafeInitialize();
            return true;
        }

        public static void Error(object source, string message)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, ERROR, null, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        /// <summary>
        /// Writes an Error entry with the exception along the same path as Error(source, message,
        /// ex).
        /// </summary>
        public static void ErrorIgnoreContext(object source, string message, Exception ex)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, ERROR, ex, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        public static void Error(object source, string message, Exception ex)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, ERROR, ex, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        /// <summary>
        /// The pattern is formatted here with StringUtil.SafeFormat, so the entry is queued as
        /// plain text together with the exception.
        /// </summary>
        public static void Error(object source, Exception ex, string pattern, params object[] args)
        {
            Error(source, StringUtil.SafeFormat(pattern, args), ex);
        }

        public static void Error(object source, string pattern, params object[] args)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, ERROR, null, pattern, args);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        /// <summary>
        /// Writes an Error entry exactly as Error(source, message) does.
        /// </summary>
        public static void ErrorTerse(object source, string message)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, ERROR, null, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        public static void ErrorTerse(object source, string message, params object[] args)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, ERROR, null, message, args);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        /// <summary>
        /// Error-level counterpart of DebugOnce with its own keys; returns true when the entry was
        /// queued.
        /// </summary>
        public static bool ErrorOnce(object source, string message)
        {
            if (DoErrorOnce(source, null, message, null))
            {
                var key = CreateLogOnceKey(ERROR, source, null, message, null);
                Error(source, GetAdditionalOccurrences(key) + message);
                return true;
            }
            return false;
        }

        public static bool ErrorOnce(int expireSeconds, object source, string message)
        {
            if (DoErrorOnce(expireSeconds, source, null, message, null))
            {
                var key = CreateLogOnceKey(ERROR, source, null, message, null);
                Error(source, GetAdditionalOccurrences(key) + message);
                return true;
            }
            return false;
        }

        public static bool ErrorOnce(object source, string message, Exception ex)
        {
            if (DoErrorOnce(source, ex, message, null))
            {
                var key = CreateLogOnceKey(ERROR, source, ex, message, null);
                Error(source, GetAdditionalOccurrences(key) + message, ex);
                return true;
            }
            return false;
        }

        public static bool ErrorOnce(int expireSeconds, object source, string message, Exception ex)
        {
            if (DoErrorOnce(expireSeconds, source, ex, message, null))
            {
                var key = CreateLogOnceKey(ERROR, source, ex, message, null);
                Error(source, GetAdditionalOccurrences(key) + message, ex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pre-formats the pattern and returns the result of the message-and-exception overload.
        /// </summary>
        public static bool ErrorOnce(object source, Exception ex, string pattern, params object[] args)
        {
            return ErrorOnce(source, StringUtil.SafeFormat(pattern, args), ex);
        }

        public static bool ErrorOnce(int expireSeconds, object source, Exception ex, string pattern, params object[] args)
        {
            return ErrorOnce(expireSeconds, source, StringUtil.SafeFormat(pattern, args), ex);
        }

        public static bool ErrorOnce(object source, string pattern, params object[] args)
        {
            if (DoErrorOnce(source, null, pattern, args))
            {
                var key = CreateLogOnceKey(ERROR, source, null, pattern, args);
                Error(source, GetAdditionalOccurrences(key) + pattern, args);
                return true;
            }
            return false;
        }

        public static bool ErrorOnce(int expireSeconds, object source, string pattern, params object[] args)
        {
            if (DoErrorOnce(expireSeconds, source, null, pattern, args))
            {
                var key = CreateLogOnceKey(ERROR, source, null, pattern, args);
                Error(source, GetAdditionalOccurrences(key) + pattern, args);
                return true;
            }
            return false;
        }

        private static bool DoErrorOnce(int expireSeconds, object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(expireSeconds, ERROR, source, ex, pattern, args);
        }

        private static bool DoErrorOnce(object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(ERROR, source, ex, pattern, args);
        }

        /// <summary>
        /// Core of the log-once rule. An unseen key is stored and allowed. A known key is allowed
        /// again only when more than expire seconds have passed since it last logged, which
        /// restarts the window; otherwise its suppressed count goes up and false is returned. With
        /// expire 60: calls at 0 s (logs), 10 s and 30 s (suppressed, count 2), then 61 s (logs,
        /// prefix shows 2).
        /// </summary>
        private static bool DoOnce(int expireSeconds, string level, object source, Exception ex, string pattern,
                                      object[] args)
        {
            var key = CreateLogOnceKey(level, source, ex, pattern, args);
            // A key that could not be built, because the pattern failed to format, never
            // suppresses anything.
            if (key == null)
                return true;
            lock (_logOnce)
            {
                LogOnceEntry entry;
                if (!_logOnce.TryGetValue(key, out entry))
                {
                    // The first sighting starts the window now with nothing suppressed yet.
                    _logOnce[key] = new LogOnceEntry {LastReported = DateTime.Now, ReportedCount = 0};
                    return true;
                }
                // int.MinValue is the marker sent by the overload without an explicit window; it
                // selects LorraNia.LleapConfig.Default.LogErrorOnceExpireSeconds, evaluated on
                // each call. An explicit zero or negative value lets every later call through once
                // the clock has moved on.
                var expire = expireSeconds == int.MinValue
                                 ? LorraNia.LleapConfig.Default.LogErrorOnceExpireSeconds
                                 : expireSeconds;
                // The comparison is strict, so a call exactly at the end of the window is still
                // suppressed.
                if (entry.LastReported.AddSeconds(expire) < DateTime.Now)
                {
                    entry.LastReported = DateTime.Now;
                    return true;
                }
                // The count is cleared by GetAdditionalOccurrences when the next message for this
                // key gets through.
                entry.ReportedCount++;
                return false;
            }
        }

        /// <summary>
        /// Passes int.MinValue to request the configured default window.
        /// </summary>
        private static bool DoOnce(string level, object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(Int32.MinValue, level, source, ex, pattern, args);
        }

        public static bool IsFatalEnabled(object source)
        {
            return true;
        }

        /// <summary>
        /// Colors the console red around the call, then sets it to White.
        /// </summary>
        public static void Fatal(object source, string message)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, FATAL, null, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        public static void Fatal(object source, string message, Exception ex)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, FATAL, ex, message);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        public static void Fatal(object source, Exception ex, string pattern, params object[] args)
        {
            Fatal(source, StringUtil.SafeFormat(pattern, args), ex);
        }

        public static void Fatal(object source, string pattern, params object[] args)
        {
            SafeSetConsoleForegroundColor(ConsoleColor.Red);
            SafeInitialize();
            LogImpl(source, FATAL, null, pattern, args);
            SafeSetConsoleForegroundColor(ConsoleColor.White);
        }

        public static bool IsConfigurationEnabled(object source)
        {
            return true;
        }

        /// <summary>
        /// Records the message in the configuration error set and also logs it at FATAL level.
        /// </summary>
        public static void Configuration(object source, string message)
        {
            SafeInitialize();
            CacheConfiguration(message);
            LogImpl(source, FATAL, null, message);
        }

        public static void Configuration(object source, string message, Exception ex)
        {
            SafeInitialize();
            CacheConfiguration(message);
            LogImpl(source, FATAL, ex, message);
        }

        public static void Configuration(object source, string pattern, params object[] args)
        {
            SafeInitialize();
            // The set receives the formatted text, so one pattern with different arguments adds
            // separate entries.
            CacheConfiguration(pattern, args);
            LogImpl(source, FATAL, null, pattern, args);
        }

        /// <summary>
        /// Formats when arguments are present; if formatting throws, the raw text followed by ": "
        /// and StringUtil.ToList of the arguments is stored. Calls without arguments arrive with an
        /// empty params array, so the text is stored as is.
        /// </summary>
        private static void CacheConfiguration(string message, params object[] args)
        {
            if (args.Length > 0)
                try
                {
                    message = String.Format(message, args);
                }
                catch
                {
                    message += ": " + StringUtil.ToList(args);
                }
            lock (_configurationErrors)
                _configurationErrors.Add(message);
        }

        /// <summary>
        /// Returns a copy taken under the lock; changing the returned list does not touch the set,
        /// and errors added later do not appear in it.
        /// </summary>
        public static ICollection<string> ConfigurationErrors
        {
            get
            {
                lock (_configurationErrors)
                    return _configurationErrors.ToList();
            }
        }

        /// <summary>
        /// The location where all the log files will be written.
        /// </summary>
        public static string LogPath
        {
            // Triggers initialization first, so the directory is known on first access.
            get
            {
                SafeInitialize();
                return _logPath;
            }
        }

        /// <summary>
        /// The name of the current log file.
        /// </summary>
        public static string CurrentLogFile
        {
            // Does not trigger initialization; it is null until some other call has initialized
            // logging.
            get
            {
                return _logFileFullPath;
            }
        }

        /// <summary>
        /// Masks a password for logging as eight asterisks unless the app setting
        /// LogPasswordsPlainText is true. If reading the setting throws, the error is logged and
        /// the value is masked.
        /// </summary>
        public static string SecurePassword(string unsecurePassword)
        {
            try
            {
                if (ConfigUtil.GetAppSetting("LogPasswordsPlainText", false))
                    return unsecurePassword;
            }
            catch (Exception ex)
            {
                Error(typeof (Log), "Error in LogPasswordsPlainText setting.  Not boolean?", ex);
            }
            return "********";
        }

        /// <summary>
        /// Names the source of an entry: "NULL" for null, the full type name for a Type, and for a
        /// delegate the name of its target object or, without a usable target, the full name of its
        /// method's declaring type. A string is used as is and any other object by its ToString.
        /// </summary>
        private static string GetLoggerName(object source)
        {
            if (source == null)
                return "NULL";
            var type = source as Type;
            if (type != null)
                return type.FullName;
            var callback = source as Delegate;
            if (callback != null)
            {
                // Recursing on the target names an instance-method delegate the same way its
                // object would be named.
                if (callback.Target != null && !(callback.Target is Delegate))
                    return GetLoggerName(callback.Target);
                if (callback.Method != null && callback.Method.DeclaringType != null)
                    return callback.Method.DeclaringType.FullName;
            }

            var name = source as string;
            // An object that is not a Type, delegate or string is named by its ToString, not by
            // its type.
            return name ?? source.ToString();
        }

        /// <summary>
        /// Joins the year minus 2000 as two digits, the day of the year in hex and a random hex
        /// number from 256 to 2303, which always has three hex digits (100 to 8FF). A year ending
        /// in 24, day 45 and random 300 give "24-2D-12C"; there are 2048 possible random values per
        /// day.
        /// </summary>
        public static string GenerateUniqueKey()
        {
            return $"{DateTime.Now.Year - 2000:00}-" +
                   $"{DateTime.Now.DayOfYear:X}-" +
                   $"{(_random.Next(256, 16*9*16)):X}";
        }

        public static string Nullable(object o)
        {
            return o != null ? o.ToString() : "<null>";
        }

        /// <summary>
        /// For an IList, gives a header "count x element type", taken from the first item, then
        /// each item on its own indented line; an empty list gives "Empty(" + type full name + ")".
        /// A List&lt;int&gt; of 1 and 2 gives "2 x System.Int32", "  1" and "  2". Other objects,
        /// and a list whose first item is null (GetType throws there), fall back to ToString.
        /// </summary>
        public static string ToLongString(object o)
        {
            if (o == null)
                return "<NULL>";

            var enumerable = o as IList;
            if (enumerable != null)
                try
                {
                    IList list = enumerable;
                    if (list.Count == 0)
                        return "Empty(" + enumerable.GetType().FullName + ")";


                    var sb = new StringBuilder(1024);
                    sb.AppendLine(list.Count + " x " + list[0].GetType().FullName);
                    foreach (var i in list)
                        sb.AppendLine("  " + i);
                    return sb.ToString();
                }
                catch
                {
                    return enumerable.ToString();
                }
            return o.ToString();
        }

        /// <summary>
        /// Convert a generic object to a string.
        /// </summary>
        public static string ToString(object o)
        {
            // For an IList, gives the type name from TypeName followed by the item count in
            // brackets, without listing the items; other objects use their own ToString.
            if (o == null)
                return "null";

            var enumerable = o as IList;
            if (enumerable != null)
                try
                {
                    var typeName = TypeName(enumerable.GetType());
                    return typeName + "[" + enumerable.Count + "]";
                }
                catch
                {
                    return enumerable.ToString();
                }
            return o.ToString();
        }

        /// <summary>
        /// Get the timestamp that begins a log entry line.
        /// </summary>
        public static DateTime LineTriggeredTime(string line)
        {
            // Grows a candidate one space-separated token at a time and keeps the last value
            // DateTime.TryParse accepted, stopping at the first rejection. For an entry line the
            // date and then date plus time are the candidates meant to parse, and the thread
            // column "[7" ends the loop. If the first token does not parse, DateTime.MinValue is
            // returned; parsing follows the current culture.
            string candidateDateTime = "";
            string[] tokens = line.Split(' ');
            DateTime triggerTime = DateTime.MinValue;
            foreach (string token in tokens)
            {
                candidateDateTime += token + " ";
                DateTime idt;
                if (!DateTime.TryParse(candidateDateTime, out idt))
                {
                    break;
                }
                triggerTime = idt;
            }
            return triggerTime;
        }

        /// <summary>
        /// Get text showing value objects.
        /// </summary>
        public static string Properties(object o, bool recurseLists = false)
        {
            // Null gives "<null>" and a scalar type gives one "Name = value" line. Otherwise each
            // TypeDescriptor property becomes an indented "Name = value" line, skipping any whose
            // name contains "Password" in any case. A failure is logged through ErrorOnce and
            // returns "<error>".
            if (o == null)
                return "\r\n<null>\r\n";
            var type = o.GetType();
            if (ReflectionUtil.IsScalar(type))
                return $"\r\n    {type.Name} = {o}\r\n";
            try
            {
                return
                    "\r\n" +
                    TypeDescriptor.GetProperties(o).Cast<PropertyDescriptor>()
                        .Where(d => !StringUtil.Contains(d.Name, "Password", StringComparison.InvariantCultureIgnoreCase))
                        .Select(d => $"    {d.Name} = {FormatItem(o, d, recurseLists)}")
                        .ToList(
                        "\r\n") + "\r\n";
            }
            catch (Exception ex)
            {
                ErrorOnce(typeof (Log), $"An error occured getting Properties for {o}.", ex);
                return "\r\n<error>\r\n";
            }
        }

        /// <summary>
        /// Sets recurseLists, so items of List-typed properties are expanded with Properties rather
        /// than ToString.
        /// </summary>
        public static string FullProperties(object o)
        {
            return Properties(o, true);
        }

        public static string Properties(object o)
        {
            return Properties(o, false);
        }

        /// <summary>
        /// Without this overload a string argument would bind to the IEnumerable&lt;T&gt; overload
        /// with T as char and list each character; this sends it to the object overload.
        /// </summary>
        public static string Properties(string text)
        {
            return Properties(text, false);
        }
        /// <summary>
        /// Get text showing value objects.
        /// </summary>
        public static string Properties<T>(IEnumerable<T> enumerable)
        {
            // Each item goes through the object overload and the blocks are joined by
            // StringUtil.FoldToDelimitedList with a blank line between them; null gives "NULL" and
            // no items gives "EMPTY".
            if (enumerable == null)
                return "NULL";

            var lines = enumerable.Select(item => Properties(item)).ToArray();
            return lines.Length == 0 ? "EMPTY" : StringUtil.FoldToDelimitedList(lines, "\r\n\r\n");
        }

        /// <summary>
        /// Reads the value through ReflectionUtil.SafeGetValue. When the property type's full name
        /// contains System.Collections.Generic.List, the items are joined with ", ", each by
        /// Properties when recurseLists is set and by ToString otherwise. Any exception there, such
        /// as from a null list, falls back to the value's ToString, or an empty string for null.
        /// </summary>
        private static string FormatItem(object o, PropertyDescriptor propertyDescriptor, bool recurseLists = false)
        {
            // ReSharper disable once PossibleNullReferenceException
            var value = ReflectionUtil.SafeGetValue(o, propertyDescriptor);
            try
            {
                // The check is a text match on the declared property type; a List<int> property
                // matches, while one declared as IList<int> keeps the ToString form.
                if (propertyDescriptor.PropertyType.FullName.Contains("System.Collections.Generic.List"))
                {
                    if (recurseLists)
                        return StringUtil.FoldToDelimitedList(((IEnumerable) value).Cast<object>(), Properties, ", ");
                    return StringUtil.FoldToDelimitedList(((IEnumerable) value).Cast<object>(), i => i.ToString(), ", ");
                }
            }
            catch
            {
                // ignore
            }
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Get text showing value objects.
        /// </summary>
        public static string Properties<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            // Null and empty dictionaries give "<null>" and "<empty>"; otherwise each entry
            // becomes an indented "key = value" line with null values shown as "<null>", and a
            // failure is logged through ErrorOnce and returns "<error>".
            if (dictionary == null)
                return "\r\n<null>\r\n";
            if (dictionary.Count == 0)
                return "\r\n<empty>\r\n";
            try
            {
                return
                    "\r\n" +
                    dictionary.Select(
                        entry => String.Format("    {0} = {1}", entry.Key, Nullable(entry.Value)))
                              .ToList
                        ("\r\n");
            }
            catch (Exception ex)
            {
                ErrorOnce(typeof (Log), $"An error occured getting Properties for {dictionary}.", ex);
                return "\r\n<error>\r\n";
            }
        }

        /// <summary>
        /// Captures the current call stack with file and line details where debug symbols allow;
        /// the top frame is this method itself.
        /// </summary>
        public static string GetCompleteStackTrace()
        {
            return "\r\n" +
                   "    ---- Complete Stack Trace ----\r\n" +
                   new StackTrace(true);
        }

        /// <summary>
        /// Writes the text to its own file in the log directory, named from the optional prefix, a
        /// hyphen and the current time to hundredths of a second, and returns that path. Null or
        /// empty contents give "&lt;empty&gt;" and write nothing. If writing fails, the whole text
        /// goes into the main log as an Error entry, headed by its first 20 characters, and null is
        /// returned.
        /// </summary>
        public static string LogFileContents(string fileContents, string fileNamePrefix = "")
        {
            if (string.IsNullOrEmpty(fileContents))
                return "<empty>";

            try
            {
                // Only a non-blank prefix gets the separating hyphen.
                if (!string.IsNullOrWhiteSpace(fileNamePrefix))
                    fileNamePrefix += "-";
                // "2012-07-11 19-56-13-51"
                var seconds = $"{fileNamePrefix}{DateTime.Now:yyyy-MM-dd HH-mm-ss-ff}.log";
                // LogPath initializes logging if needed, so the directory is known here.
                var filePath = Path.Combine(LogPath, seconds);
                File.WriteAllText(filePath, fileContents);
                return filePath;
            }
            catch (Exception ex)
            {
                Error(typeof(Log),
                      $"An error occured logging file contents: {fileContents.Substring(0, Math.Min(20, fileContents.Length))} - Writing contents here instead. \n{fileContents}", ex);
                return null;
            }
        }

        /// <summary>Set the foreground color in a way that is safe for a Service.</summary>
        private static void SafeSetConsoleForegroundColor(ConsoleColor color)
        {
            // Any exception from setting the color is ignored, so the logging call goes on
            // regardless of the console.
            try
            {
                Console.ForegroundColor = color;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get the name of a type, including entries of its generic arguments.
        /// </summary>
        public static string TypeName(object o)
        {
            // Accepts either a Type or an instance. Non-generic types give their short Name;
            // generic ones give the name cut at the backtick by StringUtil.Left, the short names
            // of the generic arguments joined by ToCsv in angle brackets and, for an instance that
            // is an ICollection, its count in brackets. A Type argument never gets a count, since
            // there is no instance.
            if (o == null)
                return "NULL";
            var type = o as Type;
            ICollection collection = null;
            if (type == null)
            {
                type = o.GetType();
                collection = o as ICollection;
            }

            return !type.IsGenericTypeDefinition && !type.IsGenericType
                       ? type.Name
                       : StringUtil.Left(type.Name, '`') + "<" +
                         type.GetGenericArguments().Select(t => t.Name).ToCsv() + ">" +
                         (collection != null ? "[" + collection.Count + "]" : "");
        }

        /// <summary>
        /// Writes the message in white on red between line breaks and restores the previous colors;
        /// it goes to the console only, not the log file, and runs on the calling thread.
        /// </summary>
        public static void ConsoleTrace(string message)
        {
            var color = Console.ForegroundColor;
            var background = Console.BackgroundColor;

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.White;
            Console.BackgroundColor = ConsoleColor.Red;
            Console.Write(message);
            Console.ForegroundColor = color;
            Console.BackgroundColor = background;
            Console.WriteLine();
        }

        public static void ConsoleTrace(string pattern, params object[] args)
        {
            // string.Format is used directly, so a pattern that does not fit the arguments throws
            // FormatException to the caller instead of falling back as the log methods do.
            ConsoleTrace(string.Format(pattern, args));
        }
    }
}
