using System;

namespace IxroTia.Utilites.Validation
{
   /// <summary>
   /// Validation attribute that forces validation of the attributed property using CollectionNotNullOrEmptyValidator
   /// </summary>
   [AttributeUsage(AttributeTargets.Property)]
   public class CollectionNotNullOrEmptyAttribute : ValidateAttributeBase
   {
      public override IValidator Validator
      {
         get
         {
            return new CollectionNotNullOrEmptyValidator();
         }
      }
   }
}
