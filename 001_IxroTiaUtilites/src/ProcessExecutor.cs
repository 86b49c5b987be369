using System;
using System.Diagnostics;

namespace IxroTia.Utilites
{
    public class ProcessExecutor
    {
        /// <summary>
        /// Runs the program and waits for it; a program still running after the timeout is ended
        /// and reported with TimeoutException. Returns the exit code.
        /// </summary>
        public int ExecuteAndWait(string fileName, string arguments, int timeoutMilliseconds)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                if (!process.WaitForExit(timeoutMilliseconds))
                {
                    process.Kill();
                    throw new TimeoutException(string.Format("'{0} {1}' did not end within {2} ms.", fileName, arguments, timeoutMilliseconds));
                }
                return process.ExitCode;
            }
        }
    }
}
