/*
 * Pulls Win32 error codes out of HRESULTs, for comparison with constants such as
 * ERROR_SHARING_VIOLATION.
 */
using System;
using System.Runtime.InteropServices;

namespace IxroTia.Utilites
{
    public class NativeErrorCodes
    {
        public const int ERROR_SHARING_VIOLATION = 32;

        public static int MakeErrorCodeFromHr(int hResult)
        {
            // Keeps the low 16 bits; for example, 0x80070020 gives 32.
            return 0xFFFF & hResult;
        }

        public static int GetErrorCodeForException(Exception e)
        {
           return MakeErrorCodeFromHr(Marshal.GetHRForException(e));
        }
    }
}
