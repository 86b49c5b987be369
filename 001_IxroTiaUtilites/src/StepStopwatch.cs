/*
 * Times labeled steps in sequence. The inner stopwatch starts on construction. Each Step stores
 * the milliseconds since the last restart and then restarts the stopwatch, so each entry holds
 * only that step's duration. FormatSteps renders the entries plus a total, and enumeration yields
 * the stored StepLabel objects in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxroTia.Utilites
{
	/// <summary>
	/// Class to monitor a sequence of steps
	/// </summary>
	public class StepStopwatch : IEnumerable<StepStopwatch.StepLabel>
	{
		private readonly Stopwatch _stopwatch = new Stopwatch();

		private readonly IList<StepLabel> _steps = new List<StepLabel>();

		public StepStopwatch()
		{
			_stopwatch.Start();
		}

		public void Start()
		{
			_stopwatch.Restart();
		}

		public void Step(string label)
		{
			_steps.Add(new StepLabel { Name = label, ElapsedMilliseconds = _stopwatch.ElapsedMilliseconds });
			_stopwatch.Restart();
		}

		public string FormatSteps(string separator = "; ", string pattern = "{0} = {1:#,##0} ms")
		{
			// With no steps the result is empty, rather than a lone Total line.
			if (0 == _steps.Count)
			{
				return String.Empty;
			}
			// One extra slot holds the Total, which is the sum of the steps, not the time since
			// construction. Example: load=120 and parse=35 give "load = 120 ms; parse = 35 ms;
			// Total = 155 ms".
			var result = new String[_steps.Count + 1];
			var i = 0;
			foreach (var step in _steps) {
				result[i++] = string.Format(pattern, step.Name, step.ElapsedMilliseconds);
			}
			result[i] = string.Format(pattern, "Total", _steps.Sum(s => s.ElapsedMilliseconds));

			return String.Join(separator, result);
		}

		public IEnumerator<StepLabel> GetEnumerator()
		{
			return _steps.GetEnumerator();
		}

		public void Clear()
		{
			// Only the recorded steps are dropped; the stopwatch keeps running, so the next step
			// includes the time already elapsed.
			_steps.Clear();
		}

		public int Count
		{
			get { return _steps.Count; }
		}

		public bool ContainsLabel(string stepLabel)
		{
			return _steps.Any(s => s.Name == stepLabel);
		}

		public void Log(string label)
		{
			Console.WriteLine("Finished {0}:\r\n\t{1}", label, FormatSteps("\r\n\t", "{0} = {1:#,##0} ms"));
		}

		#region StopWatch redirection
		public void Stop() { _stopwatch.Stop(); }

		public void Reset() { _stopwatch.Reset(); }

		public void Restart() { _stopwatch.Restart(); }

		public bool IsRunning { get { return _stopwatch.IsRunning; } }

		public TimeSpan Elapsed { get { return _stopwatch.Elapsed; } }

		public long ElapsedMilliseconds { get { return _stopwatch.ElapsedMilliseconds; } }

		public long ElapsedTicks { get { return _stopwatch.ElapsedTicks; } }
		#endregion

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public class StepLabel {
			public string Name { get; set; }
			public long ElapsedMilliseconds { get; set; }
		}
	}
}
