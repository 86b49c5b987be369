using System;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Captures/Buffers log messages so that they can be tested for expectations.
    /// 
    /// Usage:
    /// using (var logBuffer = new LogBuffer())
    /// {
    ///     logger.Debug("foo");
    ///     
    ///     //Assertions...
    ///     Assert.That(logBuffer.Messages, Has.One.EqualTo("foo"));
    ///     Assert.That(logBuffer.HasErrors, Is.False);
    ///     Assert.That(logBuffer.HasWarnings, Is.False);
    ///     
    ///     //Discard all messages
    ///     logBuffer.Clear();
    ///     Assert.That(logBuffer.Messages, Is.Empty);
    /// }
    /// 
    /// </summary>
    public class LogBuffer : DisposableBase
    {
        /// <summary>
        /// Set only when DoOnce.Bypass is chosen, and disposed together with the buffer in Dispose.
        /// </summary>
        private readonly IDisposable _logOnceBypasser;

        public enum DoOnce
        {
            Bypass,
            Normal
        };

        private Logger _logger;
        private MemoryAppender _appender;

        /// <summary>
        /// A null target reads the repository of Assembly.GetCallingAssembly() and adds no type
        /// filter.
        /// </summary>
        public LogBuffer()
            : this(null)
        {
        }

        public LogBuffer(Type target)
            : this(target, DoOnce.Bypass)
        {
        }
        public LogBuffer(Type target, DoOnce doOnce)
        {
            Log.Debug(this, "Bypassing Once log suppression.");
            // Attaching to the root logger lets the appender see events from every logger in that
            // repository.
            _logger = ((Hierarchy) LogManager.GetRepository(target == null ? Assembly.GetCallingAssembly() : target.Assembly)).Root;
            _appender= new MemoryAppender();

            if (doOnce == DoOnce.Bypass)
            {
                _logOnceBypasser = Log.BypassOnceMessages;
            }

            if (target != null)
            {
                // The filter is added before the appender is attached, so no unfiltered event is
                // ever captured.
                WithTypeFilter(target);
            }

            _logger.AddAppender(_appender);
        }

        /// <summary>
        /// Only calls to the logger from the current thread will be buffered.
        /// </summary>
        public LogBuffer WithCurrentThreadFilter
        {
            get
            {
                // The chain keeps a single DenyAllFilter. One is added only when none exists, and
                // any existing filters are chained after the new thread filter.
                LogUtil.InsertFilterAtHead(_appender, 
                    new ThreadLogFilter
                    {
                        Next =
                            LogUtil.HasDenyAllFilter(_appender)
                                ? null
                                : new DenyAllFilter()

                    }.MatchCurrentThread());
                // Every read of this property inserts another filter.
                return this;
            }
        }

        /// <summary>
        /// Only calls to the logger from the specified target type will be buffered.
        /// </summary>
        public LogBuffer WithTypeFilter(Type target)
        {
            // A null target throws here. Events this filter does not accept fall through to the
            // DenyAllFilter.
            LogUtil.InsertFilterAtHead(_appender,
                new LoggerMatchFilter
                {
                    AcceptOnMatch = true,
                    LoggerToMatch = target.FullName,
                    Next = LogUtil.HasDenyAllFilter(_appender) ? null : new DenyAllFilter()
                    
                });
            return this;
        }

        /// <summary>
        /// Returns an array of the buffered messages.
        /// </summary>
        public string[] Messages
        {
            get
            {
                // Returns a snapshot, so events logged later do not appear in the returned array.
                return
                    Array.ConvertAll(_appender.GetEvents(), e => e.RenderedMessage);
            }
        }

        /// <summary>
        /// This method provides your own PatternLayout for dumping where, at the time of the method call, you may not have a reference to the pattern anymore.
        /// </summary>
        public string[] GetPatternLayoutMessages(string formatPattern)
        {
            // One builder is reused for all events. It is emptied after each event, so every entry
            // holds only its own formatted text.
            var formatter =
                new PatternLayout(formatPattern);
            var sb = new System.Text.StringBuilder();
            var writer = new StringWriter(sb);
            return Array.ConvertAll(_appender.GetEvents(), e =>
            {
                formatter.Format(writer, e);
                string renderedMessage = sb.ToString();
                sb.Length = 0;
                return renderedMessage;                
            });
        }

        /// <summary>
        /// Returns true if any message was logged to the logger with the log4net.Core.Level.Error level.
        /// </summary>
        public bool HasErrors
        {
            get { return HasLevel(Level.Error); }
        }

        /// <summary>
        /// Returns true if any messages contain the supplied text
        /// </summary>
        /// <param name="text">The text to search for</param>
        public bool HasText(string text)
        {
            // The match is case-sensitive, and a null text throws ArgumentNullException.
            return _appender.GetEvents().Any(e => e.RenderedMessage.Contains(text));
        }

        /// <summary>
        /// Returns true if any message was logged to the logger with the log4net.Core.Level.Warn level.
        /// </summary>
        public bool HasWarnings
        {
            get { return HasLevel(Level.Warn); }
        }

        /// <summary>
        /// Clears the logger of any buffered messages
        /// </summary>
        public void Clear()
        {
            _appender.Clear();
        }

        private bool HasLevel(Level level)
        {
            // Levels must match exactly, so an event logged only at Fatal makes HasErrors false.
            return _appender.GetEvents().Any(e => e.Level == level);
        }

        protected override void Dispose(bool disposing)
        {
            // The finalizer path releases nothing, because the logger and appender are managed
            // objects.
            if (!disposing) return;
            // Both fields are nulled below, so a second Dispose returns here and the bypasser is
            // not disposed twice.
            if (_logger == null || _appender == null) return;
            _logger.RemoveAppender(_appender);

            if (_logOnceBypasser != null)
            {
                _logOnceBypasser.Dispose();
            }

            //Prevent use after Dispose;
            _appender = null;
            _logger = null;
            
        }
    }
}
