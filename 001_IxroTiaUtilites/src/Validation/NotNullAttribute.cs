/*
 * Marks a property for checking by a NotNullValidator<object>, which fails when its value is null.
 */
using System;

namespace IxroTia.Utilites.Validation
{
   [AttributeUsage(AttributeTargets.Property)]
   public class NotNullAttribute : ValidateAttributeBase
   {
      public override IValidator Validator
      {
         get
         {
            return new NotNullValidator<object>();
         }
      }
   }
}
