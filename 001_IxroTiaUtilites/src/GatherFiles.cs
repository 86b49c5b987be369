/*
 * Collects files under a directory tree that pass extension, name-prefix and timestamp filters,
 * and keeps process-wide lists of the machine's public addresses up to date. The
 * GatherDebugLogFiles overloads narrow GatherAllFiles to .log files with no prefix filter, using
 * either a caller-chosen time function or the creation-time one. NetworkAddressWatcher exposes two
 * lazily built instances, one per Network fetch method. Each instance fetches once when it is
 * built and again whenever NetworkAddressChangeNotifier raises AddressChanged, then raises
 * AddressesUpdated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxroTia.Utilites;

namespace IxroTia.Utilites
{
    public static class GatherFiles
    {
        #region Constants and Fields

        public const string IGNORE_EXTENSION = "";

        #endregion


        #region Api Methods

        public static IEnumerable<string> GatherDebugLogFiles(string logPath, DateTime date)
        {
            return GatherDebugLogFiles(logPath, date, LogTimeCompareOperator.CreationTimeComparison);
        }

        public static IEnumerable<string> GatherDebugLogFiles(string logPath, DateTime date, Func<string, DateTime> comparator)
        {
            // Passing null for includePrefixes turns name filtering off, so every .log file whose
            // time is not earlier than date is returned.
            return GatherAllFiles(logPath, ".log", date, null, comparator);
        }

        /// <summary>
        /// Searches path and every subdirectory. Returns an empty list when path does not exist.
        /// </summary>
        public static IEnumerable<string> GatherAllFiles(string path, string extension, DateTime date, List<string> includePrefixes, Func<string, DateTime> logTimeComparison)
        {
            if (!Directory.Exists(path)) return new List<string>();
            var filesForUpload = new List<string>();
            // GetFiles collects the whole tree before any filtering, so an unreadable subdirectory
            // makes the entire call fail rather than being skipped.
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories)) //Include all directories
            {
                var includeFile = true;

                if (!CollectionUtil.IsNullOrEmpty(includePrefixes))
                {
                    // Prefixes are matched against the file name only, not the directory, ignoring
                    // case; e.g. prefix "app" accepts "logs/App_1.log".
                    includeFile = includePrefixes.Any(prefix => Path.GetFileName(file).StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase));
                }

                // The extension test is case-sensitive, unlike the prefix test, so ".log" rejects
                // "x.LOG".
                if (!file.EndsWith(extension) || !includeFile) continue;

                // Only format and I/O failures from the time function are rethrown with the
                // offending path attached; any other exception propagates unchanged.
                try
                {
                    var fileLogTime = logTimeComparison.Invoke(file);
                   
                    // Files dated exactly at date are kept; only files strictly earlier are
                    // skipped.
                    if (fileLogTime.CompareTo(date) < 0) continue;
                   
                    filesForUpload.Add(file);
                }
                catch (FormatException ex)
                {
                    throw ExceptionUtil.Rethrow(ex, "An error occurred gathering log file: " + file);
                }
                catch (IOException ex)
                {
                    throw ExceptionUtil.Rethrow(ex, "An error occurred gathering log file: " + file);
                }
            }
            return filesForUpload;
        }
        #endregion
    }

    public class NetworkAddressWatcher
    {
        #region Static and Instance Methods
        public static NetworkAddressWatcher AllPublicHostNamesAndIPv4Addresses { get { return LazyAllPublicHostNamesAndIPv4AddressesWatcher.Value; } }
        public static NetworkAddressWatcher AllPublicMacAddressesWatcher { get { return LazyAllPublicMacAddressesWatcher.Value; } }

        #endregion

        #region Constructor/s
        
        private NetworkAddressWatcher(Fetcher fetcher)
        {
            _fetcher = fetcher;
            // The first fetch runs on whichever thread first reads the matching static property.
            Addresses = _fetcher();
            // The handler is never removed, so each instance follows address changes for the life
            // of the process.
            NetworkAddressChangeNotifier.Instance.AddressChanged += OnAddressChanged;
        }

        #endregion

        #region Callbacks
        
        public event EventHandler AddressesUpdated;

        #endregion

        #region Public Members
        
        /// <summary>
        /// For the MAC watcher this holds a deferred query, so each enumeration reads the network
        /// interfaces again.
        /// </summary>
        public IEnumerable<string> Addresses { get; private set; }

        #endregion

        #region Event Handlers

        private void OnAddressChanged(object sender, EventArgs e)
        {
            // After a change, a null fetch result is replaced by an empty list, so readers can
            // enumerate Addresses without a null check.
            Addresses = _fetcher() ?? new List<string>();
            EventUtil.SafeTrigger(AddressesUpdated, this);
        }
        #endregion

        #region Non-Public Members

        private delegate IEnumerable<string> Fetcher();

        #endregion

        #region Fields
        private readonly Fetcher _fetcher;
        /// <summary>
        /// Lazy in its default thread-safe mode builds at most one watcher of each kind, even when
        /// first accessed concurrently.
        /// </summary>
        private static readonly Lazy<NetworkAddressWatcher> LazyAllPublicHostNamesAndIPv4AddressesWatcher = new Lazy<NetworkAddressWatcher>(() => new NetworkAddressWatcher(Network.GetAllPublicHostNamesAndIPv4Addresses));
        private static readonly Lazy<NetworkAddressWatcher> LazyAllPublicMacAddressesWatcher = new Lazy<NetworkAddressWatcher>(() => new NetworkAddressWatcher(Network.GetAllPublicMacAddresses));
        #endregion
    }
}
