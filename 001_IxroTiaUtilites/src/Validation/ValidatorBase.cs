namespace IxroTia.Utilites.Validation
{
   /// <summary>
   /// Base of the typed validators: both Validate calls run GenericValidate, and a failure gets
   /// its details.
   /// </summary>
   public abstract class ValidatorBase<T> : IValidator<T>
   {
      protected abstract ValidationResult GenericValidate( string name, T value );

      public ValidationResult Validate( string name, T value )
      {
         var result = GenericValidate(name, value);
         SetDetails(value, name, result);
         return result;
      }

      public ValidationResult Validate( string name, object value )
      {
         return Validate(name, (T)value);
      }

      /// <summary>
      /// A failed result without a message is given one naming the property and its value. A
      /// passing result, such as the shared ValidationSucess, is left as it is.
      /// </summary>
      public static void SetDetails( object value, string name, ValidationResult result )
      {
         if ( result == null || result.Success || !string.IsNullOrEmpty(result.ErrorMessage) )
         {
            return;
         }
         result.ErrorMessage = string.Format("Property '{0}' has an invalid value '{1}'", name, value ?? "null");
      }
   }
}
