/*
 * Looks up X.509 certificates by thumbprint in a certificate store and keeps each one found in a
 * shared, lock-guarded table, so repeat lookups skip the store. The private-key and validity
 * checks both go through that lookup. The other helpers map a key-size enum to bits, write a
 * certificate to a PFX file, and check a distinguished name's syntax, showing any parse error to
 * the user.
 */
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class CertificateManager
	{
		/// <summary>
		/// Keyed on thumbprint alone, so a certificate cached from one store and location is
		/// returned for any later store or location. Misses are not stored.
		/// </summary>
		private static readonly Hashtable certificateCache = new Hashtable();

		public static X509Certificate2 FindCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation)
		{
			lock (certificateCache)
			{
				if (certificateCache.ContainsKey(thumbprint))
				{
					return certificateCache[thumbprint] as X509Certificate2;
				}

				var store = new X509Store(storeName, storeLocation);
				store.Open(OpenFlags.ReadOnly);

				// The false argument keeps certificates that fail chain validation, so an expired
				// certificate is still found.
				X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
				store.Close();
				if (col.Count > 0)
				{
					certificateCache[thumbprint] = col[0];
					return col[0];
				}

				return null;
			}
		}

		public static bool IsCertificateHasPrivateKey(string thumbprint)
		{
			if ((string.IsNullOrEmpty(thumbprint) == true) || (string.IsNullOrEmpty(thumbprint) == true))
			{
				return false;
			}

			var col = FindCertificate(thumbprint, StoreName.My, StoreLocation.CurrentUser);

			return (col != null && col.HasPrivateKey);
		}

		public static bool IsValidateCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation)
		{
			if ((string.IsNullOrEmpty(thumbprint) == true) || (string.IsNullOrEmpty(thumbprint) == true))
			{
				return false;
			}

			return FindCertificate(thumbprint, storeName, storeLocation) != null;
		}

		public static int KeySizeToInt(CertificateKeySize value)
		{
			switch (value)
			{
				case CertificateKeySize.K384:
					return 384;
				case CertificateKeySize.K512:
					return 512;
				case CertificateKeySize.K1024:
					return 1024;
				case CertificateKeySize.K2048:
					return 2048;
				case CertificateKeySize.K8192:
					return 8192;
				case CertificateKeySize.K16384:
					return 16384;
				// Enum values without a case of their own fall back to 4096.
				default:
					return 4096;
			}
		}

		public static void SaveToPfx(X509Certificate2 certificate, string fileName, string password)
		{
			if ((string.IsNullOrEmpty(fileName) == true) || (certificate == null))
			{
				return;
			}

			// Turning an empty password into null exports the PFX with no password instead of an
			// empty one. File.Create replaces any existing file.
			if (password == string.Empty)
			{
				password = null;
			}

			using (Stream writer = File.Create(fileName))
			{
				byte[] rawData = certificate.Export(X509ContentType.Pfx, password);
				writer.Write(rawData, 0, rawData.Length);
				writer.Close();
			}
		}

		/// <summary>
		/// A name that fails to parse shows the CryptographicException message and returns false.
		/// Other exception types are not caught.
		/// </summary>
		public static bool ValidateDN(string distinguishedName)
		{
			try
			{
				new X500DistinguishedName(distinguishedName);
				return true;
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				UIService.ShowValidationMessage(ex.Message);
			}
			return false;
		}
	}
}
