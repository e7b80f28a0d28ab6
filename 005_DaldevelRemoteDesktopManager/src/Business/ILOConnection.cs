using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of ilo entries, kept on the entry.
    /// </summary>
    public class ILOConnection
    {
        public string Domain { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string Url { get; set; }

        public string UserName { get; set; }

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareType { get; set; }

        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; }

        public string CustomJavaScript { get; set; }

        public string DomainControlId { get; set; }

        public bool EnableWebBrowserExtension { get; set; }

        public EquivalentUrlItem[] EquivalentUrlItems { get; set; }

        public string OTPControlId { get; set; }

        public string PasswordControlId { get; set; }

        public string RegularExpression { get; set; }

        public string SubmitControlId { get; set; }

        public string UserNameControlId { get; set; }
    }
}
