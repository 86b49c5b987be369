namespace IxroTia.Utilites.Validation
{
   public class ValidationResult
   {
      /// <summary>
      /// The shared result of every validation that passes; it is never changed.
      /// </summary>
      public static readonly ValidationResult ValidationSucess = new ValidationResult { Success = true };

      public bool Success { get; set; }

      public string ErrorMessage { get; set; }
   }
}
