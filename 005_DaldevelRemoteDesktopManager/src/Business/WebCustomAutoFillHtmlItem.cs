using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A field that the web browser fills on a login page: the element's id or name and the value.
    /// </summary>
    public class WebCustomAutoFillHtmlItem
    {
        public string FormID { get; set; }

        public string HtmlControlID { get; set; }

        public string InputType { get; set; }

        public string Name { get; set; }

        public bool Prompt { get; set; }

        public bool Secure { get; set; }

        public string SecureValue { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The value filled in: the secure one for a secure field.
        /// </summary>
        public string GetResolvedValue()
        {
            return Secure ? SecureValue : Value;
        }
    }
}
