namespace Belbeza.Repository.Exceptions
{
    public class ErrorMessageException : SystemException
    {
        public bool success { get; set; }
        public bool errors { get; set; }
        public int level { get; set; }
        public string errorMsg { get; set; }

        // Parameterless constructor 
        public ErrorMessageException()
        {
        }

        // Constructor to wrap an error message
        public ErrorMessageException(string errorMsg)
        {
            this.errors = true;
            this.success = false;
            this.level = 700;
            this.errorMsg = errorMsg;
        }

        // Constructor to wrap an error message
        public ErrorMessageException(bool success, string errorMsg)
        {
            this.errors = !success;
            this.success = success;
            this.level = 700;
            this.errorMsg = errorMsg;
        }


        // Constructor to wrap a list of error messages
        public ErrorMessageException(List<string> errorMsgList)
        {
            this.errors = true;
            this.success = false;
            this.level = 700;
            foreach (string errorMsg in errorMsgList)
            {
                this.errorMsg = this.errorMsg + (string.IsNullOrEmpty(this.errorMsg) ? "" : "\n");
                this.errorMsg += errorMsg;
            }
        }

        // Constructor to wrap a list of error messages
        public ErrorMessageException(bool success, List<string> errorMsgList)
        {
            this.errors = !success;
            this.success = success;
            this.level = 700;
            foreach (string errorMsg in errorMsgList)
            {
                this.errorMsg = this.errorMsg + (string.IsNullOrEmpty(this.errorMsg) ? "" : "\n");
                this.errorMsg += errorMsg;
            }
        }

        // Constructor to wrap an error message with a level
        public ErrorMessageException(int level, string errorMsg)
        {
            this.errors = true;
            this.success = false;
            this.level = level;
            this.errorMsg = errorMsg;
        }
    }
}
