using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an authentication answers.
    /// </summary>
    public class AuthenticateResult
    {
        public string Errors { get; set; }

        public string Token { get; set; }
    }
}
