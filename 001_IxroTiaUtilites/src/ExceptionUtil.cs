using System;

namespace IxroTia.Utilites
{
    public static class ExceptionUtil
    {
        /// <summary>
        /// Synonym for Exception(message, ex) that tries to execute a constructor for the original
        /// exception type of (string, exception) so that the same type of original exception is
        /// re-thrown.
        /// </summary>
        public static Exception Rethrow(this Exception ex, string message)
        {
            // A null argument becomes a placeholder exception so the returned wrapper still
            // carries an inner exception.
            if (ex == null)
                ex = new Exception("Error rethrowing exception because original exception is <null>.");

            try
            {
                // This needs a public (string, Exception) constructor on the original type; types
                // without one land in the catch and become a plain Exception.
                return (Exception)Activator.CreateInstance(ex.GetType(), message, ex);
            }
            catch (Exception)
            {
                return new Exception(message, ex);
            }
        }

        /// <summary>
        /// As Rethrow(ex, message) with the message formatted from args; a bad pattern keeps the
        /// raw template and the formatting error in the message.
        /// </summary>
        public static Exception Rethrow(this Exception ex, string message, params object[] args)
        {
            string msg;

            try
            {
                msg = string.Format(message, args);
            }
            catch (Exception ex2)
            {
                msg = message + "\r\n\r\nAn error occurred filling in exception message details:\r\n\r\n" + ex2;
            }

            return Rethrow(ex, msg);
        }

        /// <summary>
        /// As Rethrow(ex, message) with the context object's properties added to the message, for
        /// example new { configPath }.
        /// </summary>
        public static Exception Rethrow(this Exception ex, object context, string message)
        {
            return Rethrow(ex, message + "\r\nContext: " + Log.Properties(context));
        }
    }
}
