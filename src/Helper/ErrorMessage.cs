/*
 * Holds an error reply's success, errors, level and message fields, all as strings.
 */
namespace Belbeza.Helper
{
    public class ErrorMessage
    {
        public string success { get; set; }
        public string errors { get; set; }
        public string level { get; set; }
        public string errorMsg { get; set; }
    }
}
