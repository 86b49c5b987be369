using System;

namespace IxroTia.Utilites.ProcessorFramework
{
    public static class ProcessorConfig
    {
        private const string LoggedKey = "IxroTia.Utilites.Logged";

        /// <summary>
        /// Marks an exception as logged, so code further up that sees it again can skip logging it
        /// twice.
        /// </summary>
        public static void MarkLogged(Exception ex)
        {
            if (ex != null) ex.Data[LoggedKey] = true;
        }
    }
}
