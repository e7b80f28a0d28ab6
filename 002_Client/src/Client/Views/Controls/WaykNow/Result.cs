/*
 * Outcome of a Wayk operation with an optional Error. Failure and Success are shared static
 * instances, so their settable properties are shared by every user.
 */
namespace Client.Views.Controls.WaykNow
{
    public class Result
    {
        public Result(bool succeeded, Error error)
        {
            this.Succeeded = succeeded;
            this.Error = error;
        }

        public Result(bool succeeded)
            : this(succeeded, null)
        {

        }

        /// <summary>
        /// Succeeds exactly when no error is given.
        /// </summary>
        public Result(Error error)
            : this(error == null, error)
        {

        }

        public Error Error { get; set; }

        public bool Succeeded { get; set; }

        public static readonly Result Failure = new Result(new Error(1, "Failure"));
        public static readonly Result Success = new Result(succeeded: true);
    }
}
