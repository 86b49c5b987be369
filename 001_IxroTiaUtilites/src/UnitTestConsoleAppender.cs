/*
 * Console appender that passes events on only while unit tests run and a fixed build directory is
 * absent, decided once per process.
 */
using System;
using System.IO;
using log4net.Appender;
using log4net.Core;

namespace IxroTia.Utilites
{
    public class UnitTestConsoleAppender : ConsoleAppender
    {
        #region Static fields

        private static readonly bool AppendToConsole = GetAppendToConsole();

        #endregion

        #region Methods

        private static bool GetAppendToConsole()
        {
            try
            {
                // Any failure in these checks is printed and turns console output off.
                return ExecutionEnvironment.UnitTestsRunning && !Directory.Exists("C:\\BuildRepository\\SimBridge");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error identifying if we should append log messages to console.");
                Console.WriteLine(e);
                return false;
            }
        }

        protected override bool FilterEvent(LoggingEvent loggingEvent)
        {
            // When output is off, the base filter chain is not consulted at all.
            return AppendToConsole && base.FilterEvent(loggingEvent);
        }

        #endregion
    }
}
