using System.Collections;

namespace IxroTia.Utilites.Validation
{
   /// <summary>
   /// Validator for making sure that a collection has at least one element
   /// It only makes sense to use this validator on collections.
   /// Alternatively, one could have used a Generic CollectionValidator and mapped the annotation
   /// to the CollectionNotNullOrEmptyValidator
   /// </summary>
   class CollectionNotNullOrEmptyValidator : ValidatorBase<System.Collections.IEnumerable>
   {
      protected override ValidationResult GenericValidate( string name, IEnumerable value )
      {
         if ( value == null )
         {
            return new ValidationResult { Success = false, ErrorMessage = string.Format("Property '{0}' cannot be null", name) };
         }

         // Counting walks the whole collection; stopping at the first element would be enough to
         // decide.
         int count = 0;
         // The collection is enumerated once, which a one-shot sequence allows.
         foreach ( var element in value )
         {
            ++count;
         }

         if ( count == 0 )
         {
            return new ValidationResult { Success = false, ErrorMessage = string.Format("Property '{0}' cannot be empty", name) };
         }

         return ValidationResult.ValidationSucess;
      }
   }
}
