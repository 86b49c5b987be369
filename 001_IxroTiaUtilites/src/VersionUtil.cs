/*
 * Wraps the Version string constructor in a try-parse pattern: any exception, including one for
 * null or malformed input, gives false and a null result.
 */
using System;

namespace IxroTia.Utilites
{
    public class VersionUtil
    {
        public static bool TryParse(string input, out Version result)
        {
            try
            {
                result = new Version(input);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }
    }
}
