using System;
using System.Threading.Tasks;

///////////////////////////////////////////////////////////////////////////////
namespace IxriLor.MeteorPlugin.Util
{
	public static class ExceptionUtil
	{
		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Synonym for Exception(message, ex) that tries to execute
		/// a constructor for the original exception type of (string, exception)
		/// so that the same type of original exception is re-thrown
		/// </summary>
		public static Exception Rethrow( Exception ex, string message )
		{
			return IxroTia.Utilites.ExceptionUtil.Rethrow( ex, message );
		}
		
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Synonym for Exception(message, ex) that tries to execute
		/// a constructor for the original exception type of (string, exception)
		/// so that the same type of original exception is re-thrown
		/// </summary>
		public static Exception Rethrow( Exception ex, string message, params object[] args )
		{
			return IxroTia.Utilites.ExceptionUtil.Rethrow( ex, message, args );
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Invokes an action that ignores exceptions
		/// </summary>
		/// <param name="action">The action.</param>
		public static void Safe( Action action )
		{
			try
			{
				action();
			}
			catch { }
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Invokes a function that ignores exceptions, returning
		/// the default value for the return type if an exception occurs
		/// </summary>
		/// <param name="func">The func.</param>
		/// <returns></returns>
		public static T Safe<T>( Func<T> func )
		{
			try
			{
				return func();
			}
			catch { }
			
			return default( T );
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Looks through inner exceptions until there are no more inner
		/// exceptions
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static T FindNested<T>( Exception ex ) where T : Exception
		{
			// The first match walking inward wins, so an outer exception of type T hides any
			// deeper one; null is returned when none matches.
			while( ex != null )
			{
				T res = ex as T;
				
				if( res != null )
					return res;
				
				ex = ex.InnerException;
			}
			
			return null;
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the innermost exception in an exception chain.
		/// If exception has no InnerException, returns specified exception.
		/// </summary>
		/// <param name="ex">The ex.</param>
		/// <returns></returns>
		public static Exception InnerMost( Exception ex )
		{
			// The argument must not be null; a null here throws NullReferenceException.
			while( ex.InnerException != null )
				ex = ex.InnerException;

			return ex;
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the message of an exception including all nested exception messages
		/// </summary>
		/// <returns></returns>
		public static string BuildNestedExceptionMessage( Exception ex )
		{
			string msg = ex.Message;
			
			// Messages are joined outermost first, as in "outer ---> middle ---> inner".
			while( ( ex = ex.InnerException ) != null )
				msg += " ---> " + ex.Message;
			
			return msg;
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Log exceptions caught on tasks and note them as observed
		/// to prevent application termination
		/// </summary>
		public static void RegisterTaskParallelExceptionHandler()
		{
			TaskScheduler.UnobservedTaskException += ( sender, e ) =>
			{
				// Marking the exception observed first keeps the runtime from ending the process
				// when the task is finalized.
				e.SetObserved();
				
				// Returning true for every inner exception means Handle never rethrows; only the
				// message is logged, not the stack trace.
				e.Exception.Handle( ( ex ) =>
				{
					Log.Error(
						typeof( ExceptionUtil ),
						"Unhandled task parallel exception caught: {0}",
						ex.Message );
					
					return true;
				});
			};
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// FormatExceptionMessage
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public static string FormatExceptionMessage( Exception e )
		{
			string innerExceptionStackTrace = string.Empty;
			
			if( e.InnerException != null ) {
				// Only the direct inner exception's stack trace is added; deeper ones are left
				// out.
				innerExceptionStackTrace += "Inner Exception Stack Trace:\n\n" + e.InnerException.StackTrace;
			}
			
			return string.Format( "{0}\n{1}\n{2}", e.Message, e.StackTrace, innerExceptionStackTrace );
		}
	}
}
///////////////////////////////////////////////////////////////////////////////
