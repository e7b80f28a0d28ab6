/*
 * Produces time-based one-time password codes and enrollment QR images. The Generate overloads
 * narrow a connection, a web connection or a credential set down to a key, time step, hash
 * algorithm and code size, and the last overload turns those into an OtpResult through OtpSharp's
 * Totp. Paths that find no usable key return the same values as GetDefaultOtpResult: code "0",
 * zero seconds and InvalidKey. Keys are read as base32 first and base64 second, while
 * GetQRCodeImage builds a one-time-password payload with QRCoder and returns bitmap bytes, or null
 * after logging any error.
 */
using Base32;
using OtpSharp;
using QRCoder;
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class OtpHelper
    {
        /// <summary>
        /// The base32 alphabet that ValidateBase32 checks each character against; trailing padding
        /// is stripped before the check.
        /// </summary>
        private const string BASE32_ENCODING_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        private const char BASE32_PADDING_CHARACTER = '=';

        public static byte[] GetQRCodeImage(string applicationName, string identity, string secret)
        {
            try
            {
                identity = ScrubAccountName(identity);

                QRCodeGenerator generator = new QRCodeGenerator();

                var otpCodeData = new QRCoder.PayloadGenerator.OneTimePassword()
                {
                    Secret = secret,
                    Issuer = applicationName,
                    Label = identity
                };

                // Error correction level M; GetGraphic(4) draws each QR module as 4 pixels in the
                // returned bitmap bytes.
                QRCodeData qrCodeData = generator.CreateQrCode(otpCodeData.ToString(), QRCodeGenerator.ECCLevel.M);
                BitmapByteQRCode qrCode = new BitmapByteQRCode(qrCodeData);
                return qrCode.GetGraphic(4);
            }
            catch (Exception ex)
            {
                BusinessManager.LogService.LogSilentError(ex);
                return null;
            }
        }

        private static string ScrubAccountName(string identity)
        {
            // Scrub "domain\" off of identity (required by google auth app, causes error otherwise)
            int delimiterIndex = identity.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase);
            if (delimiterIndex >= 0 && delimiterIndex < identity.Length)
            {
                identity = identity.Substring(delimiterIndex + 1);
            }

            return identity;
        }

        public static OtpResult Generate(CredentialsConnection credentials)
        {
            return Generate(credentials.OTPKey, credentials.OTPTimeStep, credentials.OTPHashAlgorithm, credentials.OTPCodeSize);
        }

        public static OtpResult Generate(IWebConnection webConnection)
        {
            // Sources are tried in order: a linked credential entry, then a private-vault search,
            // then a key on the web connection itself; an ID or search string that finds nothing
            // returns the default result without trying the later sources.
            if (!string.IsNullOrEmpty(webConnection.OTPCredentialId))
            {
                var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(webConnection.OTPCredentialId);
                if (connection == null)
                {
                    return GetDefaultOtpResult();
                }
                return Generate(connection.Credentials);
            }

            if (!string.IsNullOrEmpty(webConnection.OTPPrivateVaultSearchString))
            {
                var foundConnection = Daldevel.RemoteDesktopManager.Kernel.Kernel.WebBrowserService.FindOTPPrivateVaultSearch(webConnection);
                if (foundConnection == null)
                {
                    return GetDefaultOtpResult();
                }
                return Generate(foundConnection.Credentials);
            }

            if (!string.IsNullOrEmpty(webConnection.OTPKey))
            {
                return Generate(webConnection.OTPKey, webConnection.OTPTimeStep, webConnection.OTPHashAlgorithm, webConnection.OTPCodeSize);
            }

            return GetDefaultOtpResult();
        }

        public static OtpResult Generate(Connection connection, bool ignoreAddOns = false)
        {
            // Only OTP credential entries, VPN entries, TOTP data entries and web browser entries
            // can yield a code; every other type ends at the default result.
            if (connection.ConnectionType == ConnectionType.CredentialResolver && connection.Credentials.CredentialType == CredentialResolverConnectionType.OTP)
            {
                if (string.IsNullOrEmpty(connection.Credentials.OTPKey))
                {
                    return GetDefaultOtpResult();
                }
                else
                {
                    return Generate(connection.Credentials);
                }
            }
            else if (connection.ConnectionType == ConnectionType.VPN)
            {
                // A VPN entry uses its Credentials unless ignoreAddOns is set or the add-on check
                // fails, in which case the method goes on to the default result.
                if (connection.VPN?.AddOn?.Properties != string.Empty && !ignoreAddOns)
                {
                    return Generate(connection.Credentials);
                }
            }
            else if ((connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.HasType(DataEntryConnectionType.Totp)) || connection.ConnectionType == ConnectionType.WebBrowser)
            {
                // TOTP data entries and web browser entries both go through AsWebConnection, so
                // they share the web-connection lookup order above.
                return Generate(connection.AsWebConnection());
            }

            return GetDefaultOtpResult();
        }


        public static OtpResult Generate(string key, int step, OTPHashAlgorithm hashMode, OTPCodeSize codeSize)
        {
            var result = new OtpResult();

            //if null or empty there is no need to catch the exception
            if (string.IsNullOrEmpty(key))
            {
                result.Code = "0";
                result.RemainingSeconds = 0;
                result.Status = OTPResultStatus.InvalidKey; //mode invalid key
                return result;
            }
            try
            {
                // Sha1 stays the mode for any algorithm value not listed in the switch.
                OtpHashMode mode = OtpHashMode.Sha1;
                switch (hashMode)
                {
                    case OTPHashAlgorithm.SHA1:
                        mode = OtpHashMode.Sha1;
                        break;
                    case OTPHashAlgorithm.SHA256:
                        mode = OtpHashMode.Sha256;
                        break;
                    case OTPHashAlgorithm.SHA512:
                        mode = OtpHashMode.Sha512;
                        break;
                }

                // Only Eight_digit changes the size; any other value gives 6 digits.
                int size = 6; //field is not required, set default value
                if (codeSize == OTPCodeSize.Six_digit)
                { size = 6; }
                else if (codeSize == OTPCodeSize.Eight_digit)
                { size = 8; }

                // A step of 0 or less (a new entry's) uses 30 seconds, as GoogleAuthenticatorManager does.
                step = step > 0 ? step : 30;
                Totp base32Totp = null;
                // Base32 is checked first, so a key made only of base32 letters and digits is
                // decoded as base32 even when it would also be valid base64.
                if (ValidateBase32(key))
                {
                    //decoding the manual key
                    base32Totp = new Totp(Base32Encoder.Decode(key), step, mode, size);
                }
                else if (ValidateBase64(key))
                {
                    //decoding the QR key
                    base32Totp = new Totp(Convert.FromBase64String(key), step, mode, size);
                }
                // Reached when the key is neither valid base32 nor valid base64, which gives the
                // same InvalidKey result as an empty key.
                if (base32Totp == null)
                {
                    result.Code = "0";
                    result.RemainingSeconds = 0;
                    result.Status = OTPResultStatus.InvalidKey; //invalid
                    return result;
                }
                // Generate the code
                result.Code = base32Totp.ComputeTotp();

                // Calculate time remaning until code expires
                result.RemainingSeconds = base32Totp.RemainingSeconds();
                result.Status = OTPResultStatus.Success; // success
                return result;
            }
            catch (Exception ex)
            {
                BusinessManager.LogService.LogDebug("OtpHelper.Generate, Exception = " + ex.Message, DebugLevel.Error);
            }

            // Only an exception from decoding or computing reaches here; it is logged at debug
            // level and the result is returned with Error status.
            result.Status = OTPResultStatus.Error; // error
            return result;
        }

        public static OtpResult GetDefaultOtpResult()
        {
            return new OtpResult
            {
                Code = "0",
                RemainingSeconds = 0,
                Status = OTPResultStatus.InvalidKey
            };
        }

        public static bool ValidateBase32(string base32String)
        {
            // Checks if characters in base32 string are legal, ignoring any padding characters
            string inputString = base32String.ToUpperInvariant().TrimEnd(BASE32_PADDING_CHARACTER);
            // An empty string, or one made only of padding, never enters the loop and is reported
            // as valid.
            for (int i = 0; i < inputString.Length; i++)
            {
                char c = inputString[i];
                if (BASE32_ENCODING_CHARS.IndexOf(c) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool ValidateBase64(string base64String)
        {
            try
            {
                // Validity is tested by attempting the decode, so any exception, including the one
                // a null string raises, simply gives false.
                Convert.FromBase64String(base64String);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
