/*
 * Lets tests register expected log messages per level, as substrings or regexes, and consumes them
 * as matching events arrive. All state is static under one lock, so every appender instance and
 * test shares the same expectations until Clear or Close. Each event consumes at most one string
 * and one regex expectation for its level, and a level whose list empties is removed.
 */
namespace IxroTia.Utilites
{
	#region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    using log4net.Appender;
    using log4net.Core;

    #endregion
	public class UnitTestLogAppender : IAppender
	{
		#region Constants

		private static readonly object _sync = new object();

		/// <summary>
		/// Grows for the life of the process; Clear does not reset it.
		/// </summary>
		private static readonly StringBuilder _history = new StringBuilder(1024);

		#endregion

		#region Static fields

		private static IDictionary<Level, List<string>> _stringsToExpect;

		private static IDictionary<Level, List<Regex>> _regexesToExpect;

		#endregion

		#region Properties

		public string Name { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Drops all pending expectations, under the lock that DoAppend takes.
		/// </summary>
		public static void Clear()
		{
			lock (_sync)
			{
				_stringsToExpect = null;
				_regexesToExpect = null;
			}
		}

		public static void Debug(string text)
		{
			Expect(Level.Debug, text);
		}

		public static void Debug(Regex regex)
		{
			Expect(Level.Debug, regex);
		}

		public static void Info(string text)
		{
			Expect(Level.Info, text);
		}

		public static void Info(Regex regex)
		{
			Expect(Level.Info, regex);
		}

		public static void Warn(string text)
		{
			Expect(Level.Warn, text);
		}

		public static void Warn(Regex regex)
		{
			Expect(Level.Warn, regex);
		}

		public static void Error(string text)
		{
			Expect(Level.Error, text);
		}

		public static void Error(Regex regex)
		{
			Expect(Level.Error, regex);
		}

		public static void Fatal(string text)
		{
			Expect(Level.Fatal, text);
		}

		public static void Fatal(Regex regex)
		{
			Expect(Level.Fatal, regex);
		}

		private static void Expect(Level level, string text)
		{
			Expect(level, text, ref _stringsToExpect);
		}

		private static void Expect(Level level, Regex pattern)
		{
			Expect(level, pattern, ref _regexesToExpect);
		}

		/// <summary>
		/// The field is passed by ref so the dictionary created here on first use is stored back
		/// into the static field.
		/// </summary>
		private static void Expect<T>(Level level, T expectation, ref IDictionary<Level, List<T>> expectations)
		{
			lock (_sync)
			{
				if (expectations == null)
				{
					expectations = new Dictionary<Level, List<T>>(6);
				}

				List<T> existingExpectations;
				if (!expectations.TryGetValue(level, out existingExpectations))
				{
					existingExpectations = new List<T>();
					expectations[level] = existingExpectations;
				}

				// Duplicates are kept, so adding the same text twice needs two matching events.
				existingExpectations.Add(expectation);
			}
		}

		public void Close()
		{
			// Clear is static, so closing any one appender drops expectations for all of them.
			Clear();
		}

		public void DoAppend(LoggingEvent loggingEvent)
		{
			lock (_sync)
			{
				bool ignored = false;

				List<string> stringsToMatch;
				if (_stringsToExpect != null && _stringsToExpect.TryGetValue(loggingEvent.Level, out stringsToMatch))
				{
					var pending = stringsToMatch.Count;
					// A true result means the list is now empty, so the level's entry is dropped
					// and later events at this level match nothing.
					if (CheckExpectations(loggingEvent.RenderedMessage, stringsToMatch, CheckExpectation))
					{
						_stringsToExpect.Remove(loggingEvent.Level);
					}

					// An event counts as handled only when it consumed an expectation.
					ignored = stringsToMatch.Count < pending;
				}

				List<Regex> regexesToMatch;
				if (_regexesToExpect != null && _regexesToExpect.TryGetValue(loggingEvent.Level, out regexesToMatch))
				{
					var pending = regexesToMatch.Count;
					if (CheckExpectations(loggingEvent.RenderedMessage, regexesToMatch, CheckExpectation))
					{
						_regexesToExpect.Remove(loggingEvent.Level);
					}

					ignored |= regexesToMatch.Count < pending;
				}

				// The flag is named ignored, but true means an expectation was met, hence the
				// MATCHED label.
				_history.AppendLine(string.Format("{0}: {1}", ignored ? "MATCHED" : "IGNORED", loggingEvent.RenderedMessage));
			}
		}

		/// <summary>
		/// Returns true when the list is empty after this call; an empty or null message consumes
		/// nothing and returns false, while an already empty list returns true.
		/// </summary>
		private static bool CheckExpectations<T>(string text, IList<T> expectations, Func<string, T, bool> check)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}

			if (expectations.Count == 0)
			{
				return true;
			}

			// Together with lowercasing each expectation, this makes string matching
			// case-insensitive.
			text = text.ToLower();

			// Walks back from the last-added expectation and removes only the first match, so of
			// two matching entries the newer one goes.
			for (int i = expectations.Count; i-- != 0;)
			{
				if (check(text, expectations[i]))
				{
					expectations.RemoveAt(i);
					return expectations.Count == 0;
				}
			}

			return false;
		}

		private static bool CheckExpectation(string text, string expectation)
		{
			return text.Contains(expectation.ToLower());
		}

		private static bool CheckExpectation(string text, Regex expectation)
		{
			// Rebuilt from the pattern text with IgnoreCase added, so uppercase letters in the
			// pattern still match the lowercased message.
			return Regex.IsMatch(text, expectation.ToString(), expectation.Options | RegexOptions.IgnoreCase);
		}

		#endregion
	}
}
