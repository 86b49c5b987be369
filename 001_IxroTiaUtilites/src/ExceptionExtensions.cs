using System.IO;
using System.Runtime.InteropServices;

namespace IxroTia.Utilites {
	public static class ExceptionExtensions
	{
		// These are HRESULTS added with 0x80070000 already
		private const int ERROR_SHARING_VIOLATION = 32;
		private const int ERROR_LOCK_VIOLATION = 33;

		/// <summary>
		/// Checks for the condition when a file cannot be accessed because of locking (or other sharing semantics).
		/// </summary>
		public static bool IsFileLocked(this IOException exception)
		{
			// Only the low 16 bits hold the Win32 error code, so the HRESULT's facility and
			// severity bits are masked off.
			var hr = Marshal.GetHRForException(exception) & 0xFFFF;
			return hr == ERROR_SHARING_VIOLATION || hr == ERROR_LOCK_VIOLATION;
		}
	}
}
