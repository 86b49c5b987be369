using System;

namespace IxroTia.Utilites.Validation
{
   /// <summary>
   /// An attribute that names the validator a property's value must pass.
   /// </summary>
   public abstract class ValidateAttributeBase : Attribute
   {
      public abstract IValidator Validator { get; }
   }
}
