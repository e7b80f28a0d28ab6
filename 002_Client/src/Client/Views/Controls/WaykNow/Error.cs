/*
 * Holds an error code and message; the message-only constructor uses code 0, and the code-only one
 * leaves Message null.
 */
namespace Client.Views.Controls.WaykNow
{
    public class Error
    {
        public Error(int code, string message)
        {
            this.Code = code;
            this.Message = message;
        }

        public Error(string message)
            : this(0, message)
        {

        }

        public Error(int code)
            : this(code, null)
        {

        }

        public int Code { get; set; }

        public string Message { get; set; }
    }
}
