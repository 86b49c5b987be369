/*
 * Runs Parallel.ForEach with at most maxParallelism bodies at once, three by default. -1 means no
 * limit, and 0 makes ParallelOptions throw.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxroTia.Utilites
{
	public class ParallelUtil
	{
		public static ParallelLoopResult ParallelForEachWithLimit<TSource>(IEnumerable<TSource> source, Action<TSource> body, int maxParallelism = 3)
		{
			var options = new ParallelOptions {MaxDegreeOfParallelism = maxParallelism};

			return Parallel.ForEach(source, options, body);
		}
	}
}
