/*
 * Reads Error entries from Windows event logs and saves them to one file. It uses the System and
 * Application logs unless names are passed in. It copies five fields of each entry into
 * serializable records. SafeSaveToFile writes the list through XmlUtil.InterLockedSerialize,
 * passing a lock name built from the output file's base name; failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;



namespace IxroTia.Utilites
{
	public class EventViewerLogExtractor
	{
		[Serializable]
		public class EventLogShortEntry
		{
			public string Message{ get; set; }
			public string Source{ get; set; }
			public long InstanceID{ get; set; }
			public short CategoryNumber { get; set; }
			public DateTime TimeWritten{ get; set; }
		}

		public static void ExtractLog(string path, string outputFileName, TimeSpan daysToInclude)
		{
			ExtractLog(path, outputFileName, daysToInclude, null);
		}

		public static void ExtractLog(string path, string outputFileName, TimeSpan daysToInclude, string[] eventLogs)
		{
			EventLog[] logs;
			if (eventLogs == null)
				logs = new EventLog[] { new EventLog("System"), new EventLog("Application") };
			else
				logs = (from logWanted in eventLogs select new EventLog(logWanted)).ToArray();

			List<EventLogShortEntry> shortLog = new List<EventLogShortEntry>();
			foreach (EventLog log in logs)
			{
				// The cutoff is DateTime.Today minus the span: a two-day span keeps entries
				// written after midnight two days before today.
				shortLog.AddRange(
						from logEntry 
						in log.Entries.Cast<EventLogEntry>() 
						where logEntry.EntryType == EventLogEntryType.Error && logEntry.TimeWritten > DateTime.Today.Add(-daysToInclude)
						select new EventLogShortEntry
						{
							CategoryNumber = logEntry.CategoryNumber,
							InstanceID = logEntry.InstanceId,
							Message = logEntry.Message,
							Source = logEntry.Source,
							TimeWritten = logEntry.TimeWritten
						}
						);
				// AddRange has already enumerated the query at this point, so disposing the log
				// does not cut the read short.
				log.Dispose();
			}

			EventLogShortEntry[] shortLogArray = shortLog.ToArray();
			SafeSaveToFile(Path.Combine(path, outputFileName), shortLog);

		}

		static void SafeSaveToFile<T>(string filePath, T obj)
		{
			try
			{
				XmlUtil.InterLockedSerialize(filePath, obj, GetMutexName(filePath));
			}
			catch (Exception ex)
			{
				Log.Error(typeof(T), string.Format("Failed to save {0} to file {1}.", typeof(T).Name, filePath), ex);
				throw;
			}
		}

		static string GetMutexName(string filePath)
		{
			// "C:\logs\errors.xml" gives "EventViewerLogExtractor_errors", so outputs with the
			// same base name in different folders share one lock name.
			return string.Format("EventViewerLogExtractor_{0}", Path.GetFileNameWithoutExtension(filePath));
		}
	}
}
