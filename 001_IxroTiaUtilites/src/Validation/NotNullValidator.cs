/*
 * Fails with a "cannot be null" message naming the property when a reference-type value is null,
 * and otherwise returns the shared success result.
 */
namespace IxroTia.Utilites.Validation
{
   public class NotNullValidator<T> : ValidatorBase<T> where T : class

   {
      protected override ValidationResult GenericValidate( string name, T value )
      {
         if ( value == null )
         {
            return new ValidationResult { Success = false, ErrorMessage = string.Format("Property '{0}' cannot be null", name) };
         }

         return ValidationResult.ValidationSucess;
      }
   }
}
