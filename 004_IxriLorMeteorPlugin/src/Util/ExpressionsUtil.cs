using System;
using System.Linq.Expressions;

namespace IxriLor.MeteorPlugin.Util
{
	/// <summary>
	/// General-purpose helpers for working with Expressions.Expression<> in non-generic ways
	/// </summary>
	public static class ExpressionsUtil
	{
		/// <summary>
		/// Gets the name of the property.  Applicable for binding via Expression<Func<T>>
		/// </summary>
		/// <typeparam name="T">Containing object type</typeparam>
		/// <param name="selectorExpression">Expression that selects the property for which to retrieve the name</param>
		/// <exception cref="ArgumentNullException">Thrown when selectorExpression is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">Thrown when selectorExpression is not a MemberExpression</exception>
		/// <returns></returns>
		public static string GetPropertyName<T>( Expression<Func<T>> selectorExpression )
		{
			if( selectorExpression == null )
				throw new ArgumentNullException( "selectorExpression" );
			
			// Only a direct member access such as () => Foo works; a boxing conversion around a
			// value-type member makes the body a UnaryExpression, which is rejected.
			MemberExpression body = selectorExpression.Body as MemberExpression;
				
			if( body == null )
				throw new ArgumentException( "The body must be a member expression" );
			
			// The member may be a field as well as a property; both give their declared name.
			return body.Member.Name;
		}
	}
}
