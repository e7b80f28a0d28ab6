/*
 * Carries a settable error message for a response and holds no other state.
 */
#pragma warning disable 1591

namespace RestSharp
{
    public class RestResponseBase
    {
        public string ErrorMessage { get; set; }

    }
}

#pragma warning restore 1591
