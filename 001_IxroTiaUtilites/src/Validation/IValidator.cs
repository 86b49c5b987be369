/*
 * Validators check a named value and return a ValidationResult; the typed form extends the untyped
 * one.
 */
namespace IxroTia.Utilites.Validation
{
   public interface IValidator
   {
      ValidationResult Validate( string name, object value );
   }

   public interface IValidator<T> : IValidator
   {
      ValidationResult Validate( string name, T value );
   }
}
