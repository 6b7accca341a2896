using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CommonSL
{
    public static class ValidationExtension
    {
        /// <summary>
        /// Checks the object's DataAnnotations: empty when they all hold, else their messages.
        /// </summary>
        public static string TryValidateObject(this object entity)
        {
            var results = new List<ValidationResult>();
            if (Validator.TryValidateObject(entity, new ValidationContext(entity, null, null), results, true))
                return string.Empty;
            return string.Join(";", results.Select(r => r.ErrorMessage).ToArray());
        }
    }
}
