using System;

namespace IxroTia.Utilites.Validation
{
   // A collection of attribute usage examples:
   //
   // collection of simple type
   // -------------------------
   // CollectionMustHaveUniqueValuesOrNull
   //
   // collection of complex type with single property to be tested
   // ------------------------------------------------------------
   // CollectionMustHaveUniqueValuesOrNull("VendorId")
   //
   // collection of a complex type with multiple properties to be tested
   // ------------------------------------------------------------------
   // CollectionMustHaveUniqueValuesOrNull("AccountId", "ContactId", "VendorID")
   //
   /// <summary>
   /// Validation attribute that forces validation of the attributed property using CollectionMustHaveUniqueValuesOrNullValidator
   /// </summary>
   [AttributeUsage(AttributeTargets.Property)]
   public class CollectionMustHaveUniqueValuesOrNullAttribute : ValidateAttributeBase
   {
      private readonly string[] _propertyNames;

      public CollectionMustHaveUniqueValuesOrNullAttribute( params string[] propertyNames )
      {
         // No names means the elements are compared directly; otherwise each named property is
         // checked on its own.
         _propertyNames = propertyNames;
      }

      public override IValidator Validator
      {
         get
         {
            // A new validator is made on each access, sharing the same name array.
            return new CollectionMustHaveUniqueValuesOrNullValidator(_propertyNames);
         }
      }
   }
}
