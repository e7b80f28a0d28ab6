/*
 * Pairs a byte array with an HttpWebResponse in one object; the parameterless constructor leaves
 * both null, to be set later through the properties.
 */
using System.Net;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WebBrowserStreamBytesResult
    {
        public WebBrowserStreamBytesResult() { }
        
        public WebBrowserStreamBytesResult(byte[] byteArray, HttpWebResponse httpResponse)
        {
            ByteArray = byteArray;     
            HttpResponse = httpResponse;
        }

        public byte[] ByteArray { get; set; }
        public HttpWebResponse HttpResponse { get; set; }
    }
}
