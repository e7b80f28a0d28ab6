/*
 * Exposes RTF-to-plain-text conversion as a registered service by passing the input straight to
 * RtfHelper.ToText.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class RtfHelperService : IRtfHelperService
    {        
        public string ServiceName => "RtfHelperService";

        public string ToText(string rtf)
        {
            return RtfHelper.ToText(rtf);
        }
    }
}
