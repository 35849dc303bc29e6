/*
 * Collects validation errors in an exception, keyed by property name, with at most one error per
 * property. Errors can be added singly, merged from another instance or removed, and are read back
 * as a list.
 */
namespace Belbeza.Repository.Exceptions
{
    public class ValidationErrorException : SystemException
    {
        private Dictionary<string, ValidationError> errors { get; set; }

        public ValidationErrorException()
        {
            this.errors = new Dictionary<string, ValidationError>();
        }

        public void AddValidationError(string propertyName, ValidationError validationError)
        {
            // Dictionary.Add throws if this property already has an error, so a second error for
            // the same name must first be removed.
            this.errors.Add(propertyName, validationError);
        }

        public void AddValidationError(string propertyName, string errorMessage)
        {
            this.errors.Add(propertyName, new ValidationError(propertyName, errorMessage));
        }

        public void Add(ValidationErrorException errors)
        {
            if (errors != null && errors.errors != null)
            {
                // UnionBy keeps the first entry for each key, so when both instances hold the same
                // property, this instance's error wins over the merged one.
                this.errors = this.errors.UnionBy(errors.errors, k => k.Key).ToDictionary(k => k.Key, v => v.Value);
            }
        }

        public void RemoveValidationError(string propertyName)
        {
            // Removing a property that has no error does nothing.
            this.errors.Remove(propertyName);
        }


        /// <summary>
        /// Returns a new list, so changing it does not change the errors held by the exception.
        /// </summary>
        public List<ValidationError> GetValidationErrors()
        {
            return this.errors.Values.ToList();
        }
    }


    public class ValidationError
    {
        public string propertyName { get; set; }
        public string propertyValues { get; set; }
        public string propertyValue { get; set; }
        public string errorCode { get; set; }
        public string errorMessage { get; set; }

        public ValidationError() { }
        public ValidationError(string propertyName, string errorMessage)
        {
            this.propertyName = propertyName;
            this.errorMessage = errorMessage;
        }
    }
}
