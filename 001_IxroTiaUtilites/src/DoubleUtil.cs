/*
 * Rounds doubles half away from zero, either to a whole number or to a given number of decimal
 * places.
 */
using System;

namespace IxroTia.Utilites
{
	public class DoubleUtil
	{
		public static Int32 ArithmeticRound(double n)
		{
			// Example: 2.5 floors 3.00000001 to 3, and -2.5 ceils -3.00000001 to -3.
			if (n < 0)
				return Convert.ToInt32(Math.Ceiling(n - .50000001));
			else
				return Convert.ToInt32(Math.Floor(n + .50000001));
		}

		public static double ArithmeticRound(double n, int digits)
		{
			double d = Math.Pow(10, digits);
			if (n < 0)
				return Math.Ceiling(n * d - .50000001) / d;
			else
				return Math.Floor(n * d + .50000001) / d;
		}
	}
}
