/*
 * Keeps one process-wide table of localized strings keyed by full name. LoadStrings fills it, and
 * lookups are served either with a fallback to the key or with an exception. After each load, the
 * short names of the changed keys go to a lazily created notifier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LorraNia
{
    public static class SR
    {
        #region Locale

        public const string EN_US = "en-US";

        private static readonly HashSet<string> _localesList = [EN_US];
        public static readonly string[] Locales = [EN_US];

        #endregion

        #region Lleap

        private static readonly LleapStrings _lleap = new();
        public static LleapStrings Lleap => _lleap;
        #endregion

        #region LoadStrings
        [SuppressMessage("ReSharper", "NotNullMemberIsNotInitialized")]
        private static readonly IDictionary<string, string> _strings = new Dictionary<string, string>();
        public static string LoadedString(string key)
        {
            return _strings.TryGetValue(key, out var val) ? val : key;
        }
        public static string UnsafeLoadedString(string key)
        {
            if (_strings.Count == 0)
                throw new Exception("SR was not properly initialized, locale dictionary is null");

            if (_strings.TryGetValue(key, out var val))
                return val;

            throw new Exception($"Could not find localized text for key '{key}'.");
        }

        /// <summary>
        /// Merges rather than replaces: existing keys are overwritten and keys missing from the
        /// input stay. The short name is the text after the last '.', so "Lleap.StartRecording"
        /// reports StartRecording; a key without '.' reports itself, and repeated short names
        /// collapse in the set.
        /// </summary>
        public static void LoadStrings(IDictionary<string, string> strings)
        {
            var changedProperties = new HashSet<string>();

            foreach (var kvp in strings)
            {
                _strings[kvp.Key] = kvp.Value;
                changedProperties.Add(StringUtil.Right(kvp.Key, '.'));
            }

            NotifiableLleap.BroadcastPropertiesChanged(changedProperties);
        }
        #endregion

        #region NotificationPublisher

        /// <summary>
        /// ExecutionAndPublication creates exactly one notifier, even when several threads read it
        /// for the first time at once.
        /// </summary>
        private static readonly Lazy<NotifiableLleapStrings> _notifiableLleapStrings = new(() => new NotifiableLleapStrings(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        public static NotifiableLleapStrings NotifiableLleap => _notifiableLleapStrings.Value;
        #endregion
    }
}
