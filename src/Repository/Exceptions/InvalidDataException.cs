/*
 * An exception that keeps its text in its own message property; the base Message is left at its
 * default because no text is passed to the base constructor.
 */
namespace Belbeza.Repository.Exceptions
{
    public class InvalidDataException : SystemException
    {
        public string message { get; set; }

        public InvalidDataException(string _message)
        {
            message = _message;
        }
    }
}
