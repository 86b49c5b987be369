using System;

namespace IxroTia.Utilites.Validation
{
   /// <summary>
   /// Validator that calls a set of validators, one at a time, until the first validator fails.
   /// </summary>
   /// <typeparam name="T">Type of instance being validated.</typeparam>
   public class CompoundValidator<T> : IValidator<T>
   {
      private readonly IValidator<T>[] _validators;

      /// <summary>
      /// Construct CompoundValidator
      /// </summary>
      /// <param name="validators">sub validators</param>
      public CompoundValidator( params IValidator<T>[] validators )
      {
         _validators = validators;
      }

      /// <summary>
      /// Validate the value and allow / disallow
      /// </summary>
      /// <param name="name">Base name to write into context</param>
      /// <param name="value">Value to validate</param>
      /// <returns>Result</returns>
      public ValidationResult Validate( string name, T value )
      {
         // Order matters: later validators never run once one fails.
         foreach ( var thisValidator in _validators )
         {
            ValidationResult result = thisValidator.Validate(name, value);
            if ( !result.Success )
            {
               // Only the failing result gets details; on success the shared ValidationSucess
               // instance is returned untouched.
               ValidatorBase<T>.SetDetails(value, name, result);
               return result;
            }
         }
         return ValidationResult.ValidationSucess;
      }

      public ValidationResult Validate( string name, object value )
      {
         // A value of another type throws InvalidCastException.
         return Validate(name, ((T)value));
      }
   }
}
