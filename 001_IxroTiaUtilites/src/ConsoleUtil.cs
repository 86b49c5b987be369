/*
 * Console prompts. ReadKey blocks until one of the given keys is pressed and echoes only that key.
 * ConsoleConfirm asks a y/n question line by line until it gets an answer, and prints the matching
 * message around blank lines.
 */
using System;
using System.Linq;

namespace IxroTia.Utilites
{
	public static class ConsoleUtil {
		public static ConsoleKeyInfo ReadYN() {
			return ReadKey(ConsoleKey.Y, ConsoleKey.N);
		}

		public static ConsoleKeyInfo ReadKey(params ConsoleKey[] oneOf) {
			while (true)
			{
				// Keys are read without echo, so rejected presses leave nothing on screen.
				var k = Console.ReadKey(true);
				if (oneOf.Contains(k.Key))
				{
					Console.Write(k.KeyChar);
					return k;
				}
			}
		}

		public static bool ConsoleConfirm(string question, string success, string failure) {
			// Under unit tests nothing is printed or read, and the answer is yes.
			if (ExecutionEnvironment.UnitTestsRunning) {
				return true;
			}
			Console.WriteLine();
			while (true) {
				Console.Write("{0} [y/n]? ", question);
				var response = Console.ReadLine();
				// Only lowercase "y" and "n" are accepted, so "Y" or "yes" brings the question
				// back.
				if (response == "y") {
					if (!string.IsNullOrEmpty(success)) {
						Console.WriteLine();
						Console.WriteLine("{0}", success);
					}
					Console.WriteLine();
					return true;
				}
				// The end of input (null) answers no, as nobody is left to answer.
				if (response == "n" || response == null) {
					if (!string.IsNullOrEmpty(failure)) {
						Console.WriteLine();
						Console.WriteLine("{0}", failure);
					}
					Console.WriteLine();
					return false;
				}
				Console.WriteLine("         Please enter 'y' or 'n'");
				Console.WriteLine();
			}
		}


	}
}
