// Stand-in for the Daldevel Hub interoperability library's exception raised when the stored
// account tokens can no longer be refreshed.
using System;

namespace Daldevel.Hub.Interoperability.Exceptions
{
    public class LucidTokensIsInvalidHubException : Exception
    {
        public LucidTokensIsInvalidHubException(string message) : base(message)
        {
        }
    }
}
