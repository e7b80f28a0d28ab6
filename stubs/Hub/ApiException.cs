// Stand-in for ApiException of the Daldevel Hub client library (Daldevel.Hub.Clients): the error
// a Hub call ends with, carrying the HTTP status and the reply body.
using System;
using System.Collections.Generic;

namespace Daldevel.Hub.Clients
{
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }
}
