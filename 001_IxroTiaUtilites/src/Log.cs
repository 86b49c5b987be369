using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using IxroTia.Utilites.JetBrains;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Wrapper class around various underlying logging facilities.  For simplicity,
    /// utilizes a single level scheme rather than the multi-level scheme provided by log4net.
    /// </summary>
    /// <example>
    /// Log.Debug (this, "Completed transition from '{0}' to '{1}'", oldState, _currentState);
    /// 
    /// DataRow dr;
    /// 
    /// if (Log.IsDebugEnabled (this))
    /// {
    ///     // allows to avoid calling Properties() unnecessarily
    ///     Log.Debug (this, "Created row: {0}", Log.Properties (dr)); 
    ///     Log.Debug (this, "Row Columns: {0}", Log.Properties (dr.Columns));
    /// }
    /// 
    /// Log.Error (this, exception);
    /// Log.Error (this, exception, "Couldn't save id '{0}'", id);
    /// </example>
    public static class Log
    {
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Tracks, per message key, when it was last logged and how many repeats were suppressed
        /// since then.
        /// </summary>
        private class LogOnceEntry
        {
            public DateTime LastReported { get; set; }
            public int ReportedCount { get; set; }
        }

        public class DefaultLogConfigSearchPathProvider :
            LogConfigSearchPathProvider
        {
            public override List<string> SearchPaths
            {
                get { return new List<string> { "", "config", "..", "../config", "../..", "../../.." }; }
            }

            public override int Priority { get { return 1; } }
        }

        private const string BYPASS_ONCE_MESSAGES = "BypassOnceMessages";
        private const string DEBUG = "Debug";
        private const string WARNING = "Warning";
        private const string ERROR = "Error";
        private static bool _initialized;
        private static readonly Random _random = new Random();
        private static string[] _contextDetailExpressions;
        private static HashSet<string> _configurationErrors;
        private static string _subfolder = "";
        internal static bool? UnitTestVerboseOverride;
        private static string _logPath;
        private static Exception _lastError;
        private static readonly IDictionary<string, LogOnceEntry> _logOnce = new Dictionary<string, LogOnceEntry>();
        private static readonly IFormatProvider _logFormatProvider = new LogFormatProvider();

        /// <summary>
        /// The file is checked only once per process, so creating or deleting it takes effect only
        /// after a restart.
        /// </summary>
        private static readonly Lazy<bool> _isVerboseEnabled =
            new Lazy<bool>(() => File.Exists(@"c:/enable_verbose_logging.txt"));

        private static string GetAdditionalOccurrences(string logOnceKey)
        {
            if (logOnceKey != null)
            {
                lock (_logOnce)
                {
                    LogOnceEntry entry;

                    // The count is read and cleared under the same lock that DoOnce uses to
                    // increment it, so no suppressed occurrence is counted twice.
                    if (_logOnce.TryGetValue(logOnceKey, out entry) && entry.ReportedCount > 0)
                    {
                        int reportedCount = entry.ReportedCount;
                        entry.ReportedCount = 0; // reset after we log this once

                        return string.Format(
                            "[{0} message{1} suppressed] ",
                            reportedCount,
                            reportedCount > 1 ? "s" : "");
                    }
                }
            }

            return "";
        }

        [StringFormatMethod("pattern")]
        private static string CreateLogOnceKey(string level, object source, Exception ex, string pattern, object[] args)
        {
            string msg;

            // With no arguments the pattern is used as-is, so braces in a plain message never
            // cause a format error here.
            if (args != null && args.Length > 0)
            {
                try
                {
                    msg = string.Format(pattern, args);
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                msg = pattern;
            }

            return level + GetLoggerName(source) + "::" + msg + "::" + (ex == null ? "" : ex.Message);
        }

        private static void SafeInitialize()
        {
            lock (_syncRoot)
            {
                if (!_initialized)
                    Initialize();
            }
        }

        private static void Initialize()
        {
            // Any failure during setup is written to the console and swallowed, so a broken
            // configuration never throws out of a logging call; the flag stays set, and later
            // calls run without retrying setup.
            try
            {
                lock (_syncRoot)
                {
                    if (_initialized)
                        return;
                    // The flag is set before any work so that the Warn, Debug and Fatal calls made
                    // further down, which go through SafeInitialize, do not start a second
                    // initialization. The lock is re-entrant on the same thread, so those nested
                    // calls only see the flag and return.
                    _initialized = true;

                    var searchPaths = SearchPathsProvider.GetSearchPaths<LogConfigSearchPathProvider>().ToArray();
                    var assemblyPath = Path.GetDirectoryName(ReflectionUtil.LocalPath(typeof (Log).Assembly)) ?? "";
                    string logConfigPath = null;
                    var logConfigSearchPaths = new List<string>(searchPaths.Length);

                    // The first existing Log.config wins, in the order the providers return their
                    // paths; every candidate tried is kept for the warning below.
                    foreach (var searchPath in searchPaths)
                    {
                        var logConfigFilePath = Path.Combine(assemblyPath, searchPath, "Log.config");
                        logConfigSearchPaths.Add(logConfigFilePath);
                        if (File.Exists(logConfigFilePath))
                        {
                            logConfigPath = logConfigFilePath;
                            break;
                        }
                    }
                    // The log path must be published to GlobalContext before either configuration
                    // branch runs, because both the XML file and the default appender may expand
                    // %property{LogPath}.
                    var logPathProviders = InitializeLogPath();

                    if (logConfigPath != null)
                    {
                        Console.WriteLine("Logging configured from: " + logConfigPath);
                        // ConfigureAndWatch reloads the file whenever it changes on disk, so edits
                        // to Log.config take effect without a restart.
                        XmlConfigurator.ConfigureAndWatch(new FileInfo(logConfigPath));
                    }
                    else
                    {
                        Console.WriteLine("Logging configuration file not found. Using default logging configuration.");

                        var pattern = "%d{yyyy-MM-dd HH:mm:ss.ff} [%-4t] %-5p %c - %m%n";
                        ILayout layout = new PatternLayout(pattern);

                        var fileAppender = new RollingFileAppender()
                        {
                            Layout = layout,
                            AppendToFile = true,
                            RollingStyle = RollingFileAppender.RollingMode.Date,
                            DatePattern = "yyyyMMdd",
                        };
                        // LogPath always ends with a directory separator, so it is joined directly
                        // to the file name with no separator in the pattern.
                        var patternString = new PatternString(@"%property{LogPath}Debug-%date{yyyy-MM-dd}.log");
                        fileAppender.File = patternString.Format();
                        fileAppender.ActivateOptions();

                        var consoleAppender = new ColoredConsoleAppender()
                        {
                            Layout = layout,
                        };
                        consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors()
                        {
                            Level = Level.Verbose,
                            ForeColor = ColoredConsoleAppender.Colors.Cyan,
                        });
                        consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors()
                        {
                            Level = Level.Debug,
                            ForeColor = ColoredConsoleAppender.Colors.White,
                        });
                        consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors()
                        {
                            Level = Level.Info,
                            ForeColor = ColoredConsoleAppender.Colors.Blue | ColoredConsoleAppender.Colors.Green | ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity,
                        });
                        consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors()
                        {
                            Level = Level.Warn,
                            ForeColor = ColoredConsoleAppender.Colors.Green | ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity,
                        });
                        consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors()
                        {
                            Level = Level.Error,
                            ForeColor = ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity,
                        });
                        consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors()
                        {
                            Level = Level.Fatal,
                            ForeColor = ColoredConsoleAppender.Colors.Blue | ColoredConsoleAppender.Colors.Green | ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity,
                            BackColor = ColoredConsoleAppender.Colors.Red,
                        });

                        consoleAppender.ActivateOptions();

                        // The forwarding appender lets one root configuration feed both the
                        // console and the rolling file.
                        var appender = new ForwardingAppender();
                        appender.AddAppender(consoleAppender);
                        appender.AddAppender(fileAppender);

                        BasicConfigurator.Configure(appender);

                        var message = "Could not find logging configuration file.  Searched " +
                            string.Join("; ", logConfigSearchPaths);

                        // This runs after BasicConfigurator, so the warning goes to the appenders
                        // just built.
                        Warn(typeof(Log), message);
                    }
                    if (_lastError != null)
                    {
                        Fatal(typeof(Log), "An unexpected error occurred intializing logging.", _lastError);
                    }
                    GlobalContext.Properties["processid"] = Process.GetCurrentProcess().Id;

                    // Null means file logging was disabled in configuration; provider reporting is
                    // skipped.
                    if (logPathProviders == null)
                        return;
                    string providersString = ListUtil.ToList(
                        logPathProviders,
                        p =>
                        {
                            string logPath = string.Empty;
                            // A provider whose LogPath getter throws is still listed, with an
                            // empty path, so one bad provider cannot stop the report.
                            try
                            {
                                logPath = p.LogPath;
                            }
                            catch (Exception ex)
                            {
                                Error(typeof (Log), ex, "Could not find log path for provider {0}", p.GetType().FullName);
                            }
                            return p.GetType().FullName + " -> " + logPath;
                        }
                        );
                    Debug(
                        typeof (Log),
                        string.Format(
                            "Found {0} log path providers.\r\n{1}",
                            logPathProviders.Length,
                            providersString
                            )
                        );
                    
                    Debug(typeof(Log), "LogPath: {0}", LogPath);
                    
                    Trace.WriteLine("LogPath: " + LogPath);
                    Console.WriteLine("LogPath: " + LogPath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private static ILogPathProvider[] InitializeLogPath()
        {
            // A missing or non-boolean DisableFileLogging setting makes Boolean.Parse throw; that
            // is ignored and file logging stays enabled.
            try
            {
                if (Boolean.Parse(ConfigurationProxy.AppSettings["DisableFileLogging"]))
                {
                    return null;
                }
            }
            catch (Exception)
            {
            }
            string LogPath = null;
            _lastError = null;
            ILogPathProvider[] pathProviders = null;
            try
            {
                pathProviders = ReflectionUtil.FindAndCreateAll<ILogPathProvider>();
                if (pathProviders.Length > 0)
                {
                    // Only providers with the highest Priority are considered; if several tie, the
                    // first one returned by FindAndCreateAll wins.
                    LogPath =
                        pathProviders.Where(p => p.Priority == pathProviders.Max(prov => prov.Priority)).Select(
                            p => p.LogPath).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                _lastError = ex;
            }
            // Fallback order: highest-priority provider, then the LogPath app setting, then the
            // temp directory. Only the last case records an error to report.
            if (LogPath == null && !ConfigurationProxy.AppSettings.TryGetValue("LogPath", out LogPath))
            {
                LogPath = IoUtil.GetTempDirectory();
                Console.WriteLine("No log path providers found and no LogPath set in configuration.  Logging to: " + LogPath);
                _lastError = new Exception(string.Format(
                    "No log path provider found and LogPath not set in application configuration.  Using '{0}' by default.",
                    LogPath));
            }
            if (LogPath == null)
            {
                LogPath = "";
            }
            // Subfolder is read once here, so it must be assigned before the first logging call to
            // have any effect.
            LogPath = Path.Combine(LogPath, Subfolder);
            // Guarantees a trailing separator. For example, "D:\logs" with Subfolder "svc" becomes
            // "D:\logs\svc\".
            if (LogPath[LogPath.Length - 1] != Path.DirectorySeparatorChar)
            {
                LogPath += Path.DirectorySeparatorChar;
            }
            GlobalContext.Properties["LogPath"] = LogPath;

            _logPath = LogPath;

            // The error is kept and reported once logging is configured, so the Fatal entry lands
            // in the chosen folder.
            return pathProviders;
        }

        private static void InitializeContextDetailExpressions()
        {
            lock (_syncRoot)
            {
                if (_contextDetailExpressions == null)
                {
                    _contextDetailExpressions = new[]
                    {
                        "ContentEncoding",
                        "ContentLength",
                        "ContentType",
                        "CurrentExecutionFilePath",
                        "FilePath",
                        "Files.Count",
                        "RawUrl",
                        "RequestType",
                        "TotalBytes",
                        "UrlReferrer",
                        "UserAgent",
                        "UserHostAddress",
                        "UserHostName",
                    };
                }
            }
        }

        /// <summary>
        /// Completely disables all logging.
        /// </summary>
        public static void Disable()
        {
            // Marks the class as initialized so a later logging call does not replace the null
            // appender with the normal configuration.
            BasicConfigurator.Configure(new NullLogAppender());
            _initialized = true;
        }

        /// <summary>
        /// Allow logging to be enabled after it was disabled.
        /// </summary>
        /// <remarks>
        /// Normally, <see cref="Log.Disable"/> is applied instead when logs should be disabled.
        /// </remarks>
        public static void Enable()
        {
            // Only clears the flag; the configuration is rebuilt lazily on the next logging call.
            _initialized = false;
        }

        /// <summary>
        /// Forces logging XML config file to be reloaded.
        /// </summary>
        public static void Refresh()
        {
            // Only clears the flag; the next logging call runs Initialize again, which searches
            // for and loads the configuration file again.
            _initialized = false;
        }

        /// <summary>
        /// Determines whether <see cref="Log.Verbose"/> is enabled by checking for
        /// existance of "c:/enable_verbose_logging.txt" file.
        /// </summary>
        /// <returns></returns>
        public static bool IsVerboseEnabled()
        {
            // A test override applies only while unit tests are running and a value has been set.
            if (ExecutionEnvironment.UnitTestsRunning && UnitTestVerboseOverride.HasValue)
                return UnitTestVerboseOverride.Value;
            return _isVerboseEnabled.Value;
        }

        /// <summary>
        /// Adds a Verbose level message that is only logged if a file named
        /// "c:/enable_verbose_logging.txt" exists.  This level is useful for
        /// log statements that are appropriate when diagnosing a problem on
        /// a specific client.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void Verbose(object source, string message)
        {
            // The verbose check comes before SafeInitialize, so verbose calls made while verbose
            // logging is off never trigger initialization.
            if (!IsVerboseEnabled())
                return;
            SafeInitialize();

            GetLogger(source).Logger.Log(typeof(Log), Level.Verbose, message, null);
        }

        /// <summary>
        /// Adds a Verbose level message that is only logged if a file named
        /// "c:/enable_verbose_logging.txt" exists.  This level is useful for
        /// log statements that are appropriate when diagnosing a problem on
        /// a specific client.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        public static void Verbose(object source, string pattern, params object[] args)
        {
            if (!IsVerboseEnabled())
                return;
            SafeInitialize();

            Verbose(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args));
        }

        /// <summary>
        /// Determines whether Debug level is enabled.
        /// </summary>
        /// <param name="source"></param>
        /// <returns>true if debug is enabled; otherwise, false.</returns>
        public static bool IsDebugEnabled(object source)
        {
            SafeInitialize();

            return GetLogger(source).IsDebugEnabled;
        }

        /// <summary>
        /// Adds a Debug level message if Debug is enabled. Debug is meant for
        /// debugging purposes and messages logged at this level will not
        /// appear by default.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void Debug(object source, string message)
        {
            SafeInitialize();

            GetLogger(source).Debug(message);
        }

        /// <summary>
        /// Adds a Debug level message if Debug is enabled. Debug is meant for
        /// debugging purposes and messages logged at this level will not
        /// appear by default.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Debug(object source, Exception ex, string pattern, params object[] args)
        {
            Debug(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Adds a Debug level message if Debug is enabled. Debug is meant for
        /// debugging purposes and messages logged at this level will not
        /// appear by default.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void Debug(object source, string message, Exception ex)
        {
            SafeInitialize();

            GetLogger(source).Debug(message, ex);
        }

        /// <summary>
        /// Adds a Debug level message if Debug is enabled. Debug is meant for
        /// debugging purposes and messages logged at this level will not
        /// appear by default.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Debug(object source, string pattern, params object[] args)
        {
            SafeInitialize();

            GetLogger(source).DebugFormat(_logFormatProvider, pattern, args);
        }

        [StringFormatMethod("pattern")]
        private static bool DoDebugOnce(int expireSeconds, object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(expireSeconds, DEBUG, source, ex, pattern, args);
        }

        [StringFormatMethod("pattern")]
        private static bool DoDebugOnce(object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(DEBUG, source, ex, pattern, args);
        }

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        public static bool DebugOnce(object source, string message)
        {
            if (DoDebugOnce(source, null, message, null))
            {
                var key = CreateLogOnceKey(DEBUG, source, null, message, null);
                Debug(source, GetAdditionalOccurrences(key) + message);
                return true;
            }
            return false;
        }

        public static bool DebugOnce(int expireSeconds, object source, string message)
        {
            if (DoDebugOnce(expireSeconds, source, null, message, null))
            {
                var key = CreateLogOnceKey(DEBUG, source, null, message, null);
                Debug(source, GetAdditionalOccurrences(key) + message);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void DebugOnce(object source, Exception ex, string pattern, params object[] args)
        {
            DebugOnce(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void DebugOnce(int expireSeconds, object source, Exception ex, string pattern, params object[] args)
        {
            DebugOnce(expireSeconds, source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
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

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since the expiration time (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        public static bool DebugOnce(int expireSeconds, object source, string message, Exception ex)
        {
            if (DoDebugOnce(expireSeconds, source, ex, message, null))
            {
                var key = CreateLogOnceKey(DEBUG, source, ex, message, null);
                Debug(source, GetAdditionalOccurrences(key) + message, ex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        [StringFormatMethod("pattern")]
        public static bool DebugOnce(object source, string pattern, params object[] args)
        {
            if (DoDebugOnce(source, null, pattern, args))
            {
                var key = CreateLogOnceKey(DEBUG, source, null, pattern, args);
                Debug(source, GetAdditionalOccurrences(key) + pattern, args);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since the expiration time (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        [StringFormatMethod("pattern")]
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

        /// <summary>
        /// Determines whether Info level is enabled.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsInfoEnabled(object source)
        {
            SafeInitialize();

            return GetLogger(source).IsInfoEnabled;
        }

        /// <summary>
        /// Adds an Info level message. The Info level is meant for reporting
        /// miscellaneous information.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void Info(object source, string message)
        {
            SafeInitialize();

            GetLogger(source).Info(message);
        }

        /// <summary>
        /// Adds an Info level message. The Info level is meant for reporting
        /// miscellaneous information.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void Info(object source, string message, Exception ex)
        {
            SafeInitialize();

            GetLogger(source).Info(message, ex);
        }

        /// <summary>
        /// Adds an Info level message. The Info level is meant for reporting
        /// miscellaneous information.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Info(object source, Exception ex, string pattern, params object[] args)
        {
            Info(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Adds an Info level message. The Info level is meant for reporting
        /// miscellaneous information.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Info(object source, string pattern, params object[] args)
        {
            SafeInitialize();

            GetLogger(source).InfoFormat(_logFormatProvider, pattern, args);
        }

        /// <summary>
        /// Adds a Debug level message that is prefixed with "Notify: " for ease of log-mining and grouping
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void Notify(object source, string message)
        {
            SafeInitialize();

            GetLogger(source).Debug(NotifyPrefix + message);
        }

        /// <summary>
        /// Adds a Debug level message that is prefixed with "Notify: " for ease of log-mining and grouping
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Notify(object source, Exception ex, string pattern, params object[] args)
        {
            Notify(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Adds a Debug level message that is prefixed with "Notify: " for ease of log-mining and grouping
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void Notify(object source, string message, Exception ex)
        {
            SafeInitialize();

            GetLogger(source).Debug(NotifyPrefix + message, ex);
        }

        private static string NotifyPrefix
        {
            get
            {
                return "NOTIFY: ";
            }
        }

        /// <summary>
        /// Determines whether Warn level is enabled.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsWarnEnabled(object source)
        {
            SafeInitialize();

            return GetLogger(source).IsWarnEnabled;
        }

        /// <summary>
        /// Adds a Warn level message. The Warn level is meant for reporting
        /// situations that while not being erroneous could indicate a problem
        /// of some sort.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void Warn(object source, string message)
        {
            SafeInitialize();

            GetLogger(source).Warn(message);
        }

        /// <summary>
        /// Adds a Warn level message. The Warn level is meant for reporting
        /// situations that while not being erroneous could indicate a problem
        /// of some sort.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void Warn(object source, string message, Exception ex)
        {
            SafeInitialize();

            GetLogger(source).Warn(message, ex);
        }

        /// <summary>
        /// Adds a Warn level message. The Warn level is meant for reporting
        /// situations that while not being erroneous could indicate a problem
        /// of some sort.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Warn(object source, Exception ex, string pattern, params object[] args)
        {
            Warn(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Adds a Warn level message. The Warn level is meant for reporting
        /// situations that while not being erroneous could indicate a problem
        /// of some sort.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Warn(object source, string pattern, params object[] args)
        {
            SafeInitialize();

            GetLogger(source).WarnFormat(_logFormatProvider, pattern, args);
        }

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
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
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void WarnOnce(object source, Exception ex, string pattern, params object[] args)
        {
            WarnOnce(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void WarnOnce(int expireSeconds, object source, Exception ex, string pattern, params object[] args)
        {
            WarnOnce(expireSeconds, source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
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

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since the expiration time (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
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

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        [StringFormatMethod("pattern")]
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

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since the expiration time (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        [StringFormatMethod("pattern")]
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

        [StringFormatMethod("pattern")]
        private static bool DoWarnOnce(int expireSeconds, object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(expireSeconds, WARNING, source, ex, pattern, args);
        }

        [StringFormatMethod("pattern")]
        private static bool DoWarnOnce(object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(WARNING, source, ex, pattern, args);
        }

        /// <summary>
        /// Determines whether Error level is enabled.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsErrorEnabled(object source)
        {
            SafeInitialize();

            return GetLogger(source).IsErrorEnabled;
        }

        /// <summary>
        /// Adds an Error level message. The Error level is meant for reporting
        /// errors or other erroneous conditions. Also appends "context details"
        /// to auto provide HTTP context information and the current stack trace.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void Error(object source, string message)
        {
            SafeInitialize();

            // Non-format overloads append the raw ContextDetails, because the message is not
            // passed through string.Format.
            GetLogger(source).Error(message + GetCompleteStackTrace() + ContextDetails);
        }

        /// <summary>
        /// Adds an Error level message. The Error level is meant for reporting
        /// errors or other erroneous conditions.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void ErrorIgnoreContext(object source, string message, Exception ex)
        {
            SafeInitialize();

            GetLogger(source).Error(message + GetCompleteStackTrace(), ex);
        }


        /// <summary>
        /// Adds an Error level message. The Error level is meant for reporting
        /// errors or other erroneous conditions. Also appends "context details"
        /// to auto provide HTTP context information and the current stack trace.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void Error(object source, string message, Exception ex)
        {
            SafeInitialize();

            GetLogger(source).Error(message + GetCompleteStackTrace() + ContextDetails, ex);
        }

        /// <summary>
        /// Adds an Error level message. The Error level is meant for reporting
        /// errors or other erroneous conditions. Also appends "context details"
        /// to auto provide HTTP context information and the current stack trace.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Error(object source, Exception ex, string pattern, params object[] args)
        {
            Error(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Adds an Error level message. The Error level is meant for reporting
        /// errors or other erroneous conditions. Also appends "context details"
        /// to auto provide HTTP context information and the current stack trace.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Error(object source, string pattern, params object[] args)
        {
            SafeInitialize();

            // The stack trace and context are added to the pattern before formatting, which is why
            // the escaped ContextDetailsSafe is used here and not ContextDetails.
            GetLogger(source).ErrorFormat(
                _logFormatProvider,
                pattern + GetCompleteStackTrace() + ContextDetailsSafe,
                args);
        }

        /// <summary>
        /// Adds an Error level message. The Error level is meant for reporting
        /// errors or other erroneous conditions. Does not append context details.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void ErrorTerse(object source, string message)
        {
            SafeInitialize();

            GetLogger(source).Error(message);
        }

        /// <summary>
        /// Adds an Error level message. The Error level is meant for reporting
        /// errors or other erroneous conditions. Does not append context details.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void ErrorTerse(object source, string message, params object[] args)
        {
            SafeInitialize();

            GetLogger(source).ErrorFormat(_logFormatProvider, message, args);
        }

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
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

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="message"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since the expiration time (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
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

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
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

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since the expiration time (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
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
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        [StringFormatMethod("pattern")]
        public static bool ErrorOnce(object source, Exception ex, string pattern, params object[] args)
        {
            return ErrorOnce(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since the expiration time (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        [StringFormatMethod("pattern")]
        public static bool ErrorOnce(int expireSeconds, object source, Exception ex, string pattern, params object[] args)
        {
            return ErrorOnce(expireSeconds, source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Logs a message one time until this application is restarted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since startup (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        [StringFormatMethod("pattern")]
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

        /// <summary>
        /// Logs a message one time per configurable expiration period. If expireSeconds is not supplied, reads LogErrorOnceExpireSeconds
        /// key in web.config or app.config for expiration time; defaults to 30 minutes (1800 seconds).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="expireSeconds"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns>
        /// true indicates that it was the first occurrence of this message since the expiration time (and therefore also 
        /// indicates that the message was logged in this call); false for subsequent invocations (and 
        /// also indicates that it was not logged in this call)
        /// </returns>
        [StringFormatMethod("pattern")]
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

        [StringFormatMethod("pattern")]
        public static bool DoErrorOnce(int expireSeconds, object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(expireSeconds, ERROR, source, ex, pattern, args);
        }

        [StringFormatMethod("pattern")]
        public static bool DoErrorOnce(object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(ERROR, source, ex, pattern, args);
        }

        [StringFormatMethod("pattern")]
        private static bool DoOnce(int expireSeconds, string level, object source, Exception ex, string pattern, object[] args)
        {
            // Inside a BypassOnceMessages scope every message is logged, and no repeat tracking is
            // recorded.
            if (ContextStorage<bool>.GetValue(BYPASS_ONCE_MESSAGES))
                return true;
            string key = CreateLogOnceKey(level, source, ex, pattern, args);
            // A null key means the pattern could not be formatted with its arguments; such
            // messages are always logged rather than deduplicated.
            if (key == null)
            {
                return true;
            }

            bool logMessage;
            // The key includes level, logger name, formatted text and exception message, so the
            // same text at a different level or from a different source is tracked separately.
            lock (_logOnce)
            {
                LogOnceEntry entry;
                if (!_logOnce.TryGetValue(key, out entry))
                {
                    _logOnce[key] = new LogOnceEntry
                    {
                        LastReported = DateTime.Now,
                        ReportedCount = 0,
                    };
                    logMessage = true;
                }
                else if (entry.LastReported.AddSeconds(expireSeconds == int.MinValue
                    ? Convert.ToInt32(ConfigurationProxy.AppSettings.GetValue("LogErrorOnceExpireSeconds") ?? (object)1800) //30 minutes by default
                    : expireSeconds) < DateTime.Now)
                {
                    entry.LastReported = DateTime.Now;
                    logMessage = true;
                }
                else
                {
                    // Suppressed repeats are counted so the next logged occurrence can report how
                    // many were held back.
                    entry.ReportedCount++;
                    logMessage = false;
                }
            }
            return logMessage;
        }

        [StringFormatMethod("pattern")]
        private static bool DoOnce(string level, object source, Exception ex, string pattern, object[] args)
        {
            return DoOnce(int.MinValue, level, source, ex, pattern, args);
        }

        /// <summary>
        /// Dispose the returned value to end the scope; inside it, the Once methods log every call.
        /// </summary>
        public static IDisposable BypassOnceMessages
        {
            get
            {
                return new ContextTracker<bool>(BYPASS_ONCE_MESSAGES, true);
            }
        }

        /// <summary>
        /// Determines whether the Fatal level is enabled.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsFatalEnabled(object source)
        {
            SafeInitialize();

            return GetLogger(source).IsFatalEnabled;
        }

        /// <summary>
        /// Adds a Fatal level message. Use the Fatal level with caution as many
        /// appenders (e.g. email) are configured to send an alert for any Fatal
        /// messages.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void Fatal(object source, string message)
        {
            SafeInitialize();

            GetLogger(source).Fatal(message + GetCompleteStackTrace() + ContextDetails);
        }

        /// <summary>
        /// Adds a Fatal level message. Use the Fatal level with caution as many
        /// appenders (e.g. email) are configured to send an alert for any Fatal
        /// messages.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void Fatal(object source, string message, Exception ex)
        {
            SafeInitialize();

            GetLogger(source).Fatal(message + GetCompleteStackTrace() + ContextDetails, ex);
            return;
        }

        /// <summary>
        /// Adds a Fatal level message. Use the Fatal level with caution as many
        /// appenders (e.g. email) are configured to send an alert for any Fatal
        /// messages.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="ex"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Fatal(object source, Exception ex, string pattern, params object[] args)
        {
            Fatal(source, StringUtil.SafeFormat(_logFormatProvider, pattern, args), ex);
        }

        /// <summary>
        /// Adds a Fatal level message. Use the Fatal level with caution as many
        /// appenders (e.g. email) are configured to send an alert for any Fatal
        /// messages.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Fatal(object source, string pattern, params object[] args)
        {
            SafeInitialize();

            GetLogger(source).FatalFormat(
                _logFormatProvider,
                pattern + GetCompleteStackTrace() + ContextDetailsSafe,
                args);
        }

        /// <summary>
        /// Determines whether the Fatal level is enabled.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsConfigurationEnabled(object source)
        {
            SafeInitialize();

            return GetLogger(source).IsFatalEnabled;
        }

        /// <summary>
        /// Adds a Fatal level message. Use this level for configuration problems
        /// or other pre-condition failures so that the error messages are always
        /// presented to admin on the application start page.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public static void Configuration(object source, string message)
        {
            SafeInitialize();

            CacheConfiguration(message);

            GetLogger(source).Fatal(message + GetCompleteStackTrace() + ContextDetails);
        }

        /// <summary>
        /// Adds a Fatal level message. Use this level for configuration problems
        /// or other pre-condition failures so that the error messages are always
        /// presented to admin on the application start page.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void Configuration(object source, string message, Exception ex)
        {
            SafeInitialize();

            CacheConfiguration(message);

            GetLogger(source).Fatal(message + GetCompleteStackTrace() + ContextDetails, ex);
        }

        /// <summary>
        /// Adds a Fatal level message. Use this level for configuration problems
        /// or other pre-condition failures so that the error messages are always
        /// presented to admin on the application start page.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void Configuration(object source, string pattern, params object[] args)
        {
            SafeInitialize();

            CacheConfiguration(pattern, args);
            GetLogger(source).FatalFormat(_logFormatProvider, pattern + ContextDetailsSafe, args);
        }

        private static void CacheConfiguration(string message, params object[] args)
        {
            // Configuration messages are formatted before caching so that the same problem logged
            // twice is kept once in the set. If formatting fails, the raw pattern with its
            // arguments listed is cached instead.
            if (args.Length > 0)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch
                {
                    message = message + ": " + ListUtil.ToList(args);
                }
            }
            lock (_syncRoot)
            {
                if (_configurationErrors == null)
                {
                    _configurationErrors = new HashSet<string>();
                }
                _configurationErrors.Add(message);
            }
        }

        /// <summary>
        /// Returns Fatal messages logged with <see cref="Log.Configuration"/>.
        /// </summary>
        public static ICollection<string> ConfigurationErrors
        {
            get
            {
                // Returns a copy, so callers can enumerate it while new errors are being added;
                // null means no configuration error has been logged.
                lock (_syncRoot)
                {
                    if (_configurationErrors != null)
                        return _configurationErrors.ToList();
                    return null;
                }
            }
        }

        /// <summary>
        /// Base folder for log output configured in web.config appSettings, app.config,
        /// or <see cref="ILogPathProvider"/>.
        /// </summary>
        public static string LogPath
        {
            get
            {
                SafeInitialize();
                return _logPath;
            }
        }

        public static string CurrentLogFile
        {
            get
            {
                // The first file appender of the repository, also one nested in a forwarding
                // appender as in the built-in default configuration.
                return LogManager.GetRepository().GetAppenders().OfType<FileAppender>().First().File;
            }
        }

        public static string DebugLogPath
        {
            get
            {
                SafeInitialize();
                // Climbs from this class's logger to the nearest ancestor that has appenders,
                // usually the root, and then picks the first file appender whose file name
                // contains "Debug".
                var logger = (Logger)GetLogger(typeof(Log)).Logger;
                while (logger.Appenders.Count == 0 && logger.Parent != null)
                    logger = logger.Parent;
                return
                    logger.Appenders.OfType<FileAppender>()
                        .Where(appender => appender.File != null)
                        .Where(
                            appender =>
                                Path.GetFileName(appender.File)
                                    .Contains(DEBUG, StringComparison.InvariantCultureIgnoreCase)
                    ).Select(appender => appender.File).FirstOrDefault();
            }
        }

        /// <summary>
        /// Subfolder for log output appended to <see cref="LogPath"/>.
        /// </summary>
        public static string Subfolder
        {
            get { return _subfolder; }
            set { _subfolder = value; }
        }

        /// <summary>
        /// Checks the LogPasswordsPlainText setting in configuration and returns unsecurePassword
        /// if true; "********" otherwise.
        /// </summary>
        /// <param name="unsecurePassword"></param>
        /// <returns></returns>
        public static string SecurePassword(string unsecurePassword)
        {
            try
            {
                // Any value other than true, including a missing setting, masks the password.
                var logPasswordsPlainText = ConfigurationProxy.GetAppSetting(@"LogPasswordsPlainText", false);
                return logPasswordsPlainText ? unsecurePassword : "********";
            }
            catch (Exception ex)
            {
                Error(typeof(Log), "Error in LogPasswordsPlainText setting.  Not boolean?", ex);
                return "********";    // be safe...
            }
        }

        public static void AddAppender(object source, IAppender newAppender)
        {
            ((Logger)GetLogger(source).Logger).AddAppender(newAppender);
        }

        public static void RemoveAppender(object source, IAppender appender)
        {
            ((Logger)GetLogger(source).Logger).RemoveAppender(appender);
        }

        private static string GetLoggerName(object source)
        {
            // Sets the thread's UserName property on every logger lookup, so layouts that print it
            // reflect the current request user, or "--" if there is none. Failures are ignored.
            PopulateCurrentUserName();

            // Logger names: a null source uses this class's name, a Type uses its full name, a
            // string is used as given, and any other object uses its ToString().
            if (source == null)
                return typeof (Log).FullName;
            if (source is Type type)
                return type.FullName;
            var s = source as string;
            if (s != null)
                return s;
            return source.ToString();
        }

        private static ILog GetLogger(object source)
        {
            return LogManager.GetLogger(GetLoggerName(source));
        }

        internal static string ContextDetails
        {
            get
            {
                // Always includes the assembly version. Request details are added only when an
                // HTTP context exists, and any failure collecting them is written into the text
                // instead of thrown.
                var details = new StringBuilder(2048);
                details.AppendLine();
                details.AppendLine();
                details.AppendFormat("{0,-25}: {1}\r\n", "Version", typeof(Log).Assembly.GetName().Version);

                try
                {
                    if (HttpContext.Current != null)
                    {
                        details.Append("\r\nRequest:\r\n\r\n");
                        var request = HttpContext.Current.Request;

                        if (_contextDetailExpressions == null)
                        {
                            InitializeContextDetailExpressions();
                        }
                        foreach (var exp in _contextDetailExpressions)
                        {
                            string value;
                            try
                            {
                                // Each expression is evaluated separately, so one failing property
                                // records "<ERROR>" and the rest are still listed.
                                object o = DataBinder.Eval(request, exp);
                                value = o == null ? "<NULL>" : o.ToString();
                            }
                            catch (Exception ex)
                            {
                                value = "<ERROR> " + ex.Message;
                            }
                            details.AppendFormat("    {0,-21}: {1}\r\n", exp, value);
                        }
                        AppendContextDetails(details, "Headers", request.Headers);
                        AppendContextDetails(details, "Query", request.QueryString);
                        AppendContextDetails(details, "Form", request.Form);
                    }
                }
                catch (Exception ex)
                {
                    details.Append("An additional error occurred getting context details:\r\n\r\n" + ex);
                }

                return details.ToString();
            }
        }

        private static string ContextDetailsSafe
        {
            // ContextDetails holds request data that may contain braces; doubling them keeps that
            // text literal when it is appended to a format pattern.
            get { return ContextDetails.Replace("{", "{{").Replace("}", "}}"); }
        }

        private static void AppendContextDetails(StringBuilder details, string header, NameValueCollection values)
        {
            if (values != null && values.Count > 0)
            {
                details.Append("\r\n" + header + ":\r\n");
                foreach (var key in values.AllKeys)
                {
                    // A NameValueCollection can hold entries with a null key; these are skipped.
                    if (key == null)
                        continue;

                    // Any key containing "password", in any case, has its value masked.
                    var value = key.IndexOf("password", StringComparison.InvariantCultureIgnoreCase) > -1
                            ? "*** hidden in logs ***"
                            : values[key];

                    // Long values are cut to 43 characters plus the original length. A
                    // 120-character value becomes its first 43 characters followed by "...(120)".
                    if (value.Length > 50)
                        value = value.Substring(0, 43) + "...(" + value.Length + ")";
                    details.AppendFormat("    {0,-21}: {1}\r\n", key, value);
                }
            }
        }

        public static string GenerateUniqueKey()
        {
            // Produces two decimal digits for the year offset, the day of year in hex and a random
            // value from 256 to 2303 in hex, which is always three hex digits (100 to 8FF). For
            // example, day 45 gives "2D".
            return string.Format("{0:00}-{1:X}-{2:X}",
                DateTime.Now.Year - 2000,
                DateTime.Now.DayOfYear,
                _random.Next(256, 2304));
        }

        /// <summary>
        /// Returns the o.ToString() representation of o or the string "&lt;null&gt;" if o
        /// evaluates to null.  Useful, for example, when having to assemble multiple values 
        /// where any could be null in a sql or other string.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string Nullable(object o)
        {
            return NullValue.IsNull(o) ? @"<null>" : o.ToString();
        }

        /// <summary>
        /// If o is an IList, returns a more detailed string representation of o.
        /// Otherwise returns o.ToString().
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ToLongString(object o)
        {
            if (o == null)
                return @"<NULL>";

            var list = o as IList;
            if (list == null)
                return o.ToString();

            try
            {
                if (list.Count == 0)
                    return @"Empty(" + list.GetType().FullName + @")";

                var s = new StringBuilder(1024);
                s.AppendLine(list.Count + @" x " + list[0].GetType().FullName);
                foreach (var item in list)
                    s.AppendLine(@"  " + item);

                return s.ToString();
            }
            catch
            {
                return list.ToString();
            }
        }

        /// <summary>
        /// If o is an IList, returns string type and a count.  Otherwise returns o.ToString().
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ToString(object o)
        {
            if (o == null)
                return @"null";

            var list = o as IList;
            if (list == null)
                return o.ToString();

            try
            {
                var typeName = TypeName(list.GetType());
                return typeName + @"[" + list.Count + @"]";
            }
            catch
            {
                return list.ToString();
            }
        }

        /// <summary>
        /// If o appears to be a scalar or other "simple" type, returns its ToString().
        /// Otherwise returns its type name.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ScalarOrTypeName(object o)
        {
            if (o == null)
                return "null";

            var t = o.GetType();
            // Values whose type is in that namespace are printed directly, like scalars.
            if (ReflectionUtil.IsScalar(t) || t.Namespace == "Cube.MasterService.Data")
                return o.ToString();
            return TypeName(o);
        }

        /// <summary>
        /// Attempts to <see cref="XmlUtil.ContractSerialize"/> an object.  Returns the
        /// serialized string or the short string form of the object if an exception was encountered.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string Serialize(object o)
        {
            try
            {
                return XmlUtil.ContractSerialize(o);
            }
            catch (Exception ex)
            {
                // Serialization failures are logged and the short ToString form is returned, so
                // callers always get text.
                Error(typeof(Log), "Error serializing " + o, ex);
                return ToString(o);
            }
        }

        private static void PopulateCurrentUserName()
        {
            try
            {
                if (HttpContext.Current != null && HttpContext.Current.User != null
                    && HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    ThreadContext.Properties["UserName"] = HttpContext.Current.User.Identity.Name;
                }
                else
                {
                    ThreadContext.Properties["UserName"] = "--";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parses a log line to find the longest prefix substring that looks like it could
        /// represent a date and time, i.e. for a log entry from log4net:
        /// "2010-12-27 11:15:02 INFO System.Type -Message text..." returns the triggered
        /// time represented in this log event.  Returns DateTime.MinValue for unparseable
        /// lines.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static DateTime LineTriggeredTime(string line)
        {
            var prefix = "";
            // Words are added one at a time until the growing prefix no longer parses. For
            // example, "<date> <time> INFO ..." parses after the date and after the time, then
            // stops at "INFO" and returns the date and time. If the first word does not parse,
            // NullValue.DateTime is returned.
            var words = line.Split(' ');
            var last = NullValue.DateTime;

            foreach (var word in words)
            {
                prefix = prefix + word + ' ';
                DateTime dt;
                if (!DateTime.TryParse(prefix, out dt))
                    break;
                last = dt;
            }
            return last;
        }

        /// <summary>
        /// Using reflection, builds a log string showing the names and values of each
        /// property of an object that does not have have "Password" in its name.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="recurseLists">Whether or not to call Properties on each object in lists if the object is a list</param>
        /// <returns></returns>
        public static string Properties(object o, bool recurseLists = false)
        {
            if (o == null)
                return "\r\n" + "<null>" + "\r\n";

            var type = o.GetType();
            // Scalars are printed as their type name and value instead of listing their
            // properties.
            if (ReflectionUtil.IsScalar(type))
                return string.Format("\r\n    {0} = {1}\r\n", type.Name, o);

            try
            {
                // Any property whose name contains "Password", in any case, is left out.
                return "\r\n" + TypeDescriptor.GetProperties(o)
                                    .Cast<PropertyDescriptor>().Where(
                                        d =>
                                        !d.Name.Contains("Password",
                                                         StringComparison.InvariantCultureIgnoreCase))
                                    .Select(
                                        d =>
                                        string.Format("    {0} = {1}", d.Name, 
                                            FormatItem(o,d,recurseLists))).
                                    ToList("\r\n")
                                    + "\r\n";
            }
            catch (Exception ex)
            {
                // ErrorOnce keeps an object whose properties throw from flooding the log each time
                // it is described.
                ErrorOnce(typeof(Log), string.Format("An error occured getting Properties for {0}.", o), ex);
                return "\r\n<error>\r\n";
            }
        }

        /// <summary>
        /// Using reflection, builds a log string showing the names and values of each
        /// property of an object that does not have have "Password" in its name.
        /// Recurses into lists
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string FullProperties(object o)
        {
            return Properties(o, true);
        }

        /// <summary>
        /// Using reflection, builds a log string showing the names and values of each
        /// property of an object that does not have have "Password" in its name.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string Properties(object o)
        {
            return Properties(o, false);
        }

        /// <summary>
        /// Builds a log string for a single string value.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string Properties(string text)
        {
            return Properties(text, false);
        }

        public static string Properties<T>(IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                return "NULL";

            var separator = "\r\n\r\n";
            // Each item is described separately, and items are divided by a blank line; an empty
            // sequence gives "EMPTY".
            var stringArray = enumerable.Select(item => Properties(item)).ToArray();
            if (stringArray.Length != 0)
                return stringArray.Join(separator);

            return "EMPTY";
        }

        private static string FormatItem(object o, PropertyDescriptor propertyDescriptor, bool recurseLists=false)
        {
            var item = ReflectionUtil.SafeGetValue(o, propertyDescriptor);
            try
            {
                // List-typed properties are expanded into their items; with recurseLists, each
                // item is described through Properties. Failures fall back to the item's plain
                // ToString.
                if (propertyDescriptor.PropertyType.FullName.Contains("System.Collections.Generic.List"))
                {
                    if (recurseLists)
                    {
                        return
                            ((IEnumerable)item).Cast<object>().FoldToDelimitedList(Properties,
                                                                    ", ");
                    }
                    return
                        ((IEnumerable)item).Cast<object>().FoldToDelimitedList(i => i.ToString(),
                                                                        ", ");
                }
            }
            catch
            {
            }
            // A null property value prints as an empty string.
            if (item == null)
            {
                return string.Empty;
            }
            
            return item.ToString();
        }

        public static string Properties(DataRow row)
        {
            if (row == null)
                return "\r\n<null>\r\n";

            var columns = row.Table.Columns;
            if (columns.Count == 0)
                return "\r\n<empty>\r\n";

            try
            {
                return "\r\n" + columns.Cast<DataColumn>().Select(
                    column => string.Format("    {0} = {1}", column.ColumnName, Nullable(row[column]))).ToList("\r\n");
            }
            catch (Exception ex)
            {
                ErrorOnce(typeof(Log), string.Format("An error occured getting Properties for {0}.", row), ex);
                return "\r\n<error>\r\n";
            }
        }

        public static string Properties<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
                return "\r\n<null>\r\n";

            if (dictionary.Count == 0)
                return "\r\n<empty>\r\n";

            try
            {
                return "\r\n" + dictionary.Select(entry =>
                    string.Format("    {0} = {1}", entry.Key, Nullable(entry.Value))).ToList("\r\n");
            }
            catch (Exception ex)
            {
                ErrorOnce(typeof(Log), string.Format("An error occured getting Properties for {0}.", dictionary), ex);
                return "\r\n<error>\r\n";
            }
        }

        public static string PropertiesSimple(object o)
        {
            if (o == null)
                return @"null";

            var type = o.GetType();
            if (ReflectionUtil.IsScalar(type))
                return string.Format("{0} ({1})", o, type.Name);

            try
            {
                return "{" + TypeDescriptor.GetProperties(o)
                                    .Cast<PropertyDescriptor>().Where(
                                        d =>
                                        !d.Name.Contains("Password",
                                                         StringComparison.InvariantCultureIgnoreCase))
                                    .Select(
                                        d => string.Format("{0} = {1}", d.Name, FormatItem(o, d)))
                                    .ToList(", ") + "}";
            }
            catch (Exception ex)
            {
                ErrorOnce(typeof(Log), string.Format("An error occured getting Properties for {0}.", o), ex);
                return "error";
            }
        }

        public static string GetLogCode(object o)
        {
            return GetLogCode(o == null ? 0 : o.GetHashCode());
        }

        public static string GetLogCode(int i)
        {
            // Left-pads the base-36 value with zeros to six characters.
            return StringUtil.Pad('0', 6, MathUtil.ToBase36(i));
        }

        /// <summary>
        /// Gets a random log code as a 6 character base 36 string.
        /// </summary>
        /// <returns></returns>
        public static string GetLogCode()
        {
            // The range starts at 1, so a random code is never zero.
            return GetLogCode(MathUtil.Random(1, int.MaxValue));
        }

        public static string GetCompleteStackTrace()
        {
            return "\r\n    ---- Complete Stack Trace ----\r\n" + new StackTrace(true);
        }

        public static string LogFile(string path)
        {
            try
            {
                var logPath = LogPath;
                var now = DateTime.Now;
                var newPath = Path.Combine(
                    logPath,
                    now.ToString(@"yyyy-MM-dd HH-mm-ss-ff") + @".log"
                    );
                
                FileUtil.CopyFile(path, newPath);

                return newPath;
            }
            catch (Exception ex)
            {
                Error(typeof(Log), string.Format("An error occured logging file {0}.", path), ex);
                return null;
            }
        }

        public static string LogFileContents(string fileContents, string fileNamePrefix = "")
        {
            if (String.IsNullOrEmpty(fileContents))
                return "<empty>";
            try
            {
                if (!string.IsNullOrWhiteSpace(fileNamePrefix))
                {
                    fileNamePrefix = fileNamePrefix + '-';
                }
                var now = DateTime.Now;
                // The timestamp goes down to hundredths of a second; two writes with the same
                // prefix in the same hundredth resolve to the same file name.
                var filename = string.Format("{0}{1}.log", fileNamePrefix, now.ToString(@"yyyy-MM-dd HH-mm-ss-ff"));
                var newPath = Path.Combine(
                    LogPath,
                    filename
                    );

                File.WriteAllText(newPath, fileContents);

                return newPath;
            }
            catch (Exception ex)
            {
                // If writing the file fails, the full contents go into the error entry instead,
                // headed by the first 20 characters.
                Error(typeof(Log), string.Format("An error occured logging file contents: {0} - Writing contents here instead. \r\n{1}", fileContents.Substring(0, Math.Min(20, fileContents.Length)), fileContents), ex);
                return null;
            }
        }

        public static bool ImmediateFlush
        {
            get
            {
                // True only if every rolling file appender flushes immediately, and true when
                // there are none.
                return LogManager.GetRepository().GetAppenders().OfType<RollingFileAppender>().
                    All(buffered => buffered.ImmediateFlush);
            }
            set
            {
                foreach (var buffered in LogManager.GetRepository().GetAppenders().OfType<RollingFileAppender>())
                    buffered.ImmediateFlush = value;
            }
        }

        /// <summary>
        /// Returns the specified object's type in a generic type name friendly way, i.e. not System.Collections.Generics.List{System.String}.
        /// For non-generic types, returns Type.Name.  For generic types, e.g. returns BaseTypeName&lt;Generic1,Generic2...&gt;.
        /// </summary>
        /// <param name="o">May be a System.Type already or will return the Name of its type if otherwise.</param>
        /// <returns></returns>
        public static string TypeName(object o)
        {
            if (o == null)
                return "NULL";

            var type = o as Type;
            ICollection collection = null;
            if (type == null)
            {
                type = o.GetType();
                collection = o as ICollection;
            }
            // Generic types are shown as Name<Arg1,Arg2>, and collections also show their count,
            // for example List<String>[3].
            if (!type.IsGenericTypeDefinition && !type.IsGenericType)
                return type.Name;

            var typeArgs = type.GetGenericArguments();
            var name = StringUtil.Left(type.Name, '`') + "<" + (typeArgs.Select(t => t.Name)).ToCsv() + ">" 
                + (collection != null ? "[" + collection.Count + "]" : "");
            return name;
        }

        /// <summary>
        /// Returns the ten lines around the error line for long documents; otherwise the xml itself.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static string XmlParseExceptionContext(XmlException ex, string xml)
        {
            return xml.Length > 4096
                ? new[] {"..."}.Concat(xml.Split(new[] {"\r\n", "\r", "\n"}, StringSplitOptions.None).Skip(ex.LineNumber - 6).Take(10)).Concat(new[]
                        {
                            "..."
                        }).ToLines()
                : xml;
        }

        /// <summary>
        /// Wrap a section of code in this using(){} statement to perform quick short term timings.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IDisposable TimeCodeSection(object source, string pattern, params object[] args)
        {
            // Timing is on only with verbose logging. Otherwise null is returned, which a using
            // statement accepts.
            if (!IsVerboseEnabled())
                return null;
            return new TimeCodeSectionState(source, args.Length == 0 ? pattern : string.Format(pattern, args));
        }

        private class TimeCodeSectionState : DisposableBase
        {
            private readonly object _source;
            private readonly string _message;
            /// <summary>
            /// The key is generated when the timer starts and matches the start line to its finish
            /// line.
            /// </summary>
            private readonly string _key = GenerateUniqueKey();
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public TimeCodeSectionState(object source, string message)
            {
                _source = source;
                _message = message;
                Verbose(_source, "Starting {0}: {1}", _key, message);
            }
            protected override void Dispose(bool disposing)
            {
                _stopwatch.Stop();
                // Elapsed milliseconds are shown as seconds with one decimal; 1530 ms prints as
                // "1.5".
                Verbose(_source, "Finished {0}: {1} in {2:0.0} seconds", _key, _message, _stopwatch.ElapsedMilliseconds / 1000.0);
            }
        }

        /// <summary>
        /// Consumer composed logging in the console to show up
        /// red when logs are being outputted to the showcase console
        /// </summary>
        /// <param name="message"></param>
        public static void ConsoleTrace(string message)
        {
            // The original colors are saved so the highlight is undone after the message is
            // written.
            var originalForeground = Console.ForegroundColor;
            var originalBackground = Console.BackgroundColor;
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.White;
            Console.BackgroundColor = ConsoleColor.Red;
            Console.Write(message);
            Console.ForegroundColor = originalForeground;
            Console.BackgroundColor = originalBackground;
            Console.WriteLine();
        }

        /// <summary>
        /// Format and consumer composed logging in the console to show up
        /// red when logs are being outputted to the showcase console
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="args"></param>
        [StringFormatMethod("pattern")]
        public static void ConsoleTrace(string pattern, params object[] args)
        {
            // Unlike the logging overloads, this uses plain string.Format, so a pattern that does
            // not match its arguments throws.
            ConsoleTrace(string.Format(pattern, args));
        }
    }
}
