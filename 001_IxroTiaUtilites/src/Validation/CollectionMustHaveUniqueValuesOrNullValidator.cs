/*
 * Checks that a collection holds no repeated values, comparing either the elements themselves or,
 * for each named property, the values read by reflection from each element. A null collection
 * fails at once. Otherwise each property name is checked on its own, and any failing check turns
 * the whole result into one failure carrying the combined messages. Null elements and null
 * property values are dropped before comparison, so nulls may repeat freely. An element lacking a
 * named property throws instead of failing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IxroTia.Utilites.Validation
{
    // A collection of attribute usage examples:
    //
    // collection of simple values
    // ---------------------------
    // CollectionMustHaveUniqueValuesOrNull
    // 
    // collection of complex type, testing only one property.
    // ---------------------------
    // CollectionMustHaveUniqueValuesOrNull("VendorId")
    //
    // collection of complex type, testing multiple properties.
    // ---------------------------
    // CollectionMustHaveUniqueValuesOrNull("AccountId", "ContactId", "VendorID")
   //
   ///<summary>
   /// Validator for making sure that none of a collection of values (or particular properties of a collection of values)
   /// is duplicated.
   /// It only makes sense to use this validator on collection (of single values, or of complex types).
   /// Alternatively, one could have used a Generic CollectionValidator and mapped the annotation
   /// to the "CollectionMustHaveUniqueValuesOrNullValidator"
   ///</summary>
   public class CollectionMustHaveUniqueValuesOrNullValidator : ValidatorBase<System.Collections.IEnumerable>
   {
      /// <summary>
      /// Names of element properties to compare; null or empty means the elements themselves are
      /// compared.
      /// </summary>
      private readonly string[] _propertyNames;

      public CollectionMustHaveUniqueValuesOrNullValidator( params string[] propertyNames )
      {
         _propertyNames = propertyNames;
      }

      protected override ValidationResult GenericValidate( string name, IEnumerable value )
      {
         // A null collection is a failure here; only null elements or null property values are
         // tolerated.
         if ( value == null )
         {
            return
               new ValidationResult
                  {
                     Success = false
                     ,
                     ErrorMessage = string.Format("Property '{0}' cannot be null", name)
                  };
         }

         if ( _propertyNames != null && _propertyNames.Length > 0 )
         {
            // Select is lazy: the per-property checks run only when results is enumerated, and All
            // stops at the first property that fails.
            var results = _propertyNames.Select(p => ValidateOneProperty(value, name, p));
            if ( !results.All(r => r.Success) )
            {
               return
                  new ValidationResult
                     {
                        Success = false
                        ,
                        ErrorMessage =
                           string.Format(
                              "Validation of property '{0}' failed.\r\n{1}",
                              name,
                              results.FoldToLines(r => r.ErrorMessage)
                              )
                     };
            }
         }
         else
         {
            // Elements are copied to a list so the non-generic collection can be passed on as
            // IEnumerable<object>.
            var items = new List<object>();
            foreach ( var item in value )
            {
               items.Add(item);
            }

            return ValidateForUniqueness(name, items);
         }
         return ValidationResult.ValidationSucess;
      }

      private static ValidationResult ValidateOneProperty( IEnumerable value, string name, string propertyName )
      {
         var items = new List<object>();
         foreach ( var item in value )
         {
            items.Add(item);
         }
         var listOfPropertyValues =
            items.Select(
               o =>
                  {
                     // A null element yields null, which the uniqueness check later drops; a null
                     // property name yields the element itself.
                     if ( o != null && propertyName != null )
                     {
                        // The property is looked up on each element's runtime type, so elements of
                        // mixed types must each have it.
                        PropertyInfo propertyInfo = o.GetType().GetProperty(propertyName);
                        if ( propertyInfo == null )
                        {
                           // A missing property throws rather than returning a failure; because
                           // Select is lazy, the throw comes from inside ValidateForUniqueness.
                           throw new Exception(
                              string.Format(
                                 "Cannot validate property '{0}'. Collection element of type {1}  does not have property '{2}'",
                                 name,
                                 o.GetType(),
                                 propertyName
                                 )
                              );
                        }

                        object val = propertyInfo.GetValue(o, null);
                        return val;
                     }
                     return o;
                  }
               );
         return ValidateForUniqueness(propertyName, listOfPropertyValues);
      }

      private static ValidationResult ValidateForUniqueness( string propertyName, IEnumerable<object> listOfPropertyValues )
      {
         // Nulls are removed first, so for values 1, 2, 1, null, null only 1 is reported as
         // repeated.
         var results =
            listOfPropertyValues
               .Where(o => o != null)
               .DuplicateValues();

         // Each duplicate group becomes one message line with its value and the count
         // DuplicateValues reports for it.
         if ( results.Count() > 0 )
         {
            string message = string.Format(
               "Property '{0}' validation failed. Collection of values not unique. {1}",
               propertyName,
               results.FoldToLines(item => string.Format("'{0}' : not unique, {1} values are the same", item.Value, item.Count))
               );

            return new ValidationResult { ErrorMessage = message, Success = false };
         }
         return ValidationResult.ValidationSucess;
      }
   }
}
