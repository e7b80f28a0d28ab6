/*
 * Holds an HTTP response's raw bytes, status code and last-modified time, and decodes the bytes as
 * UTF-8 once, on the first read of Body.
 */
using System;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class ModifiedSinceResponse
	{
		private string body;
		private bool bodySet = false;

		public string Body
		{
			get
			{
				if (this.bodySet)
				{
					return body;
				}
				try
				{
					// Flagged before decoding, so a failed decode is logged once and later reads
					// return null without retrying.
					this.bodySet = true;
					this.body = Encoding.UTF8.GetString(this.ByteArray);
				}
				catch
				{
					LogManager.LogError("ModifiedSinceResponse.ByteArray not UTF enconded");
				}

				return body;
			}
		}

		public byte[] ByteArray { get; set; }
		public DateTime LastModified { get; set; }
		public HttpStatusCode StatusCode { get; set; }
    }
}
