/*
 * Reports a database connection test as a code and an optional message. IsOk is true only for
 * TestDatabaseConnectionCode.Success, and the one-argument constructor leaves Message null.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class TestDatabaseConnectionResult
    {
        public TestDatabaseConnectionResult(TestDatabaseConnectionCode code)
        {
            Code = code;
        }

        public TestDatabaseConnectionResult(TestDatabaseConnectionCode code, string message)
        {
            Message = message;
            Code = code;
        }

        public TestDatabaseConnectionCode Code { get; set; }

        public bool IsOk => Code == TestDatabaseConnectionCode.Success;

        public string Message { get; set; }
    }
}
