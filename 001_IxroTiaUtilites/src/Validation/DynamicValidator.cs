using System;

namespace IxroTia.Utilites.Validation
{
   /// <summary>
   /// Validator that uses a delegate to perform the validation action
   /// </summary>
   /// <typeparam name="T">Object being validated</typeparam>
   public class DynamicValidator<T> : IValidator<T>
   {
      private readonly Func<string, T, ValidationResult> _validatorFunc;

      /// <summary>
      /// Create a new DynamicValidator.
      /// </summary>
      /// <param name="validatorFunc">Function that defines the validator action</param>
      public DynamicValidator( Func<string, T, ValidationResult> validatorFunc )
      {
         _validatorFunc = validatorFunc;
      }

      /// <summary>
      /// Implicitly convert a delegate into a DynamicValidator.
      /// </summary>
      /// <param name="validatorFunc">delegate to convert</param>
      /// <returns>DynamicValidator</returns>
      public static implicit operator DynamicValidator<T>( Func<string, T, ValidationResult> validatorFunc )
      {
         return new DynamicValidator<T>(validatorFunc);
      }

      /// <summary>
      /// Implement the IValidator on a DynamicValidator.
      /// </summary>
      /// <param name="name">Basename to include in context</param>
      /// <param name="value">Value to verify</param>
      /// <returns>Result</returns>
      public ValidationResult Validate( string name, object value )
      {
         // A null value passes the cast only when T is a reference or nullable type.
         var result = _validatorFunc.Invoke(name, ((T)value));
         // The delegate's result is passed on after details are set, even on success.
         ValidatorBase<T>.SetDetails(value, name, result);
         return result;
      }

      public ValidationResult Validate( string name, T value )
      {
         var result = _validatorFunc.Invoke(name, value);
         ValidatorBase<T>.SetDetails(value, name, result);
         return result;
      }
   }
}
