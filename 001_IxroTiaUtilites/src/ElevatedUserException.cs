using System;

namespace IxroTia.Utilites
{
	/// <summary>
	/// Base Exception type for exceptions that inform the calling application of a condition 
	/// that might trigger the application to attempt to gather additional user credentials 
	/// and retry the exception 
	/// </summary>
	public class ElevatedUserException : Exception
	{
		public ElevatedUserException(string message) : base(message) { }
		/// <summary>
		/// Keeps the underlying failure as InnerException, so a caller can inspect it before
		/// retrying.
		/// </summary>
		public ElevatedUserException(string message, Exception innerException) : base(message, innerException) { }
		/// <summary>
		/// Without a message, Message falls back to the framework's default Exception text.
		/// </summary>
		public ElevatedUserException() : base() { }
	}
}
