/*
 * Derives a legacy Bitcoin address from a private key, and looks up an address's balance and
 * transaction history over HTTP. BitcoinAddressFromPrivateKey decodes the key, which may be a
 * Base58 WIF string or raw hex, and turns it into a secp256k1 public key with BouncyCastle. It
 * then hashes that key with SHA-256 and RIPEMD-160, prefixes a zero version byte, appends a
 * four-byte double-SHA-256 checksum and Base58-encodes the result. GetBlockchainComData downloads
 * JSON address data, maps it through the private DTO classes and converts satoshi amounts to
 * coins, while GetUSDMultiplier supplies a USD price through a second request. The class is static
 * and holds only constant Base58 data.
 */
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Math;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Generate the cryptocurrency address from various private keys. See this blog for more details: https://en.bitcoin.it/wiki/Technical_background_of_version_1_Bitcoin_addresses
    /// </summary>
    public static class CryptocurrencyManager
    {
        #region Methods (public)

        /// <summary>
        /// Accepts either a WIF string or a hex private key, and a hex key always yields the
        /// compressed public key form. The 20-byte hash plus the version byte plus the checksum
        /// gives 25 bytes before encoding.
        /// </summary>
        public static string BitcoinAddressFromPrivateKey(string privateKey)
        {
            byte[] rawData;
            // IsWIFKey swallows decoding errors, so a string with characters outside the Base58
            // alphabet falls through to the hex branch.
            if (IsWIFKey(privateKey) == true)
            {
                rawData = CryptocurrencyManager.DecodeBase58(privateKey);

                // 37 bytes = 1 prefix byte + 32 key bytes + 4 checksum bytes, so GetRange(1, 37 -
                // 5 = 32) keeps exactly the key.
                if (rawData.Length == 37)
                {
                    // Removed the first byte (Signet) and the last 4 bytes (4 last bytes of the secondary SHA256 hash)
                    rawData = new List<byte>(rawData).GetRange(1, rawData.Length - 5).ToArray();

                    // This is an uncompressed public key
                    rawData = CryptocurrencyManager.GetBitcoinUncompressedPublicKey(rawData);
                }
                else if (rawData.Length == 38)
                {
                    // Removed the first byte (Signet) and the last 5 bytes (the 4 last bytes of the secondary SHA256 hash + the byte signet 01)
                    rawData = new List<byte>(rawData).GetRange(1, rawData.Length - 6).ToArray();

                    // This is a compressed public key
                    rawData = CryptocurrencyManager.GetBitcoinCompressedPublicKey(rawData);
                }
                else
                {
                    // Any decoded length other than 37 or 38 is rejected.
                    throw new System.FormatException("Incorrect WIF key");
                }
            }
            else
            {
                // Any even-length hex string is accepted here, and GetBitcoinCompressedPublicKey
                // reads its bytes as an unsigned big-endian scalar.
                rawData = StringToByteArray(privateKey);
                rawData = CryptocurrencyManager.GetBitcoinCompressedPublicKey(rawData);
            }

            // Public key → SHA-256 (32 bytes) → RIPEMD-160 (20 bytes).
            rawData = CryptocurrencyManager.ComputeSHA256Hash(rawData);
            rawData = CryptocurrencyManager.ComputeRIPEMD160(rawData);

            // Prepends the zero version byte, giving 21 bytes. EncodeBase58 turns that leading
            // zero byte into a leading '1'.
            rawData = ArrayUtils.AddAtBeginingToArray(rawData, (byte)0);

            byte[] hashed = CryptocurrencyManager.ComputeSHA256Hash(CryptocurrencyManager.ComputeSHA256Hash(rawData));

            byte[] lastFourBytes = new byte[4];
            // Array.Copy starts at index 0, so the checksum is the first four bytes of the double
            // SHA-256 of the 21-byte payload.
            Array.Copy(hashed, lastFourBytes, 4);

            // 21 + 4 = 25 bytes go to EncodeBase58.
            rawData = ArrayUtils.AddRangeToArray(rawData, lastFourBytes);

            return CryptocurrencyManager.EncodeBase58(rawData);
        }

        /// <summary>
        /// Returns true only when the string decodes as Base58 and the first decoded byte equals
        /// one of the two prefix values tested. Any exception from decoding yields false instead of
        /// propagating.
        /// </summary>
        public static bool IsWIFKey(string key)
        {
            try
            {
                byte[] decode = CryptocurrencyManager.DecodeBase58(key);

                if (decode[0] == 0x80 || decode[0] == 0xEF)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the bytes as an unsigned big integer, then repeatedly takes the remainder modulo
        /// 58 and inserts each digit at the front. Example: for {0x00, 0x3A}, the value 58 gives
        /// remainder 0 ('1') and then quotient 1 ('2'), so "21". The single leading zero byte then
        /// adds a '1', giving "121".
        /// </summary>
        public static string EncodeBase58(byte[] data)
        {
            BigInteger bi = new BigInteger(1, data);
            var sb = new System.Text.StringBuilder();

            while (bi.CompareTo(big58) >= 0)
            {
                BigInteger mod = bi.Mod(big58);
                sb.Insert(0, Digits[mod.IntValue]);
                bi = bi.Subtract(mod).Divide(big58);
            }

            // The last quotient, which is below 58, is always written, so even a zero value yields
            // one digit.
            sb.Insert(0, Digits[bi.IntValue]);

            // Each leading zero byte becomes one leading '1', because the numeric conversion loses
            // such bytes. The loop stops at the first nonzero byte.
            foreach (var b in data)
            {
                if (b != 0)
                {
                    break;
                }

                sb.Insert(0, Digits[0]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reverses EncodeBase58: it sums digit × 58^position, starting from the rightmost
        /// character, and then restores the leading zero bytes. Example: "121" → 0 + 1×58 + 0 = 58
        /// → {0x3A}, and the leading '1' adds one zero byte → {0x00, 0x3A}.
        /// </summary>
        public static byte[] DecodeBase58(string data)
        {
            BigInteger bi = BigInteger.ValueOf(0);

            for (var i = data.Length - 1; i >= 0; i--)
            {
                var index = Digits.IndexOf(data[i]);
                if (index < 0)
                {
                    // Any character missing from Digits aborts the decode with FormatException.
                    // IsWIFKey relies on this to reject non-Base58 strings.
                    throw new FormatException("Illegal character " + data[i] + " at " + i);
                }

                bi = bi.Add(BigInteger.ValueOf(index).Multiply(big58.Pow(data.Length - 1 - i)));
            }

            // BouncyCastle's ToByteArray produces signed two's-complement bytes, so a value whose
            // top bit is set gets an extra 0x00 in front. For example, 200 comes back as {0x00,
            // 0xC8}, and stripSignByte drops that extra byte.
            var bytes = bi.ToByteArray();
            var stripSignByte = bytes.Length > 1 && bytes[0] == 0 && bytes[1] >= 0x80;
            var leadingZeros = 0;

            for (var i = 0; i < data.Length && data[i] == Digits[0]; i++)
            {
                leadingZeros++;
            }

            // Result length = magnitude bytes + one zero byte per leading '1'. The magnitude is
            // copied in after the zero prefix.
            var tmp = new byte[bytes.Length - (stripSignByte ? 1 : 0) + leadingZeros];
            Array.Copy(bytes, stripSignByte ? 1 : 0, tmp, leadingZeros, tmp.Length - leadingZeros);

            return tmp;
        }

        /// <summary>
        /// Creates a new hasher on each call and disposes it after use. The output is 32 bytes.
        /// </summary>
        public static byte[] ComputeSHA256Hash(byte[] rawData)
        {
            using (SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
            {
                return sha256.ComputeHash(rawData);
            }
        }

        /// <summary>
        /// Creates a new hasher on each call and disposes it after use. The output is 20 bytes.
        /// </summary>
        public static byte[] ComputeRIPEMD160(byte[] rawData)
        {
            using (RIPEMD160 ripemd160 = RIPEMD160.Create())
            {
                return ripemd160.ComputeHash(rawData);
            }
        }

        /// <summary>
        /// Parses two hex characters into each byte, using invariant culture. For example, "0aff" →
        /// {0x0A, 0xFF}. An odd length throws here, and a non-hex pair makes byte.Parse throw
        /// FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new Exception("Invalid HEX");
            }

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return arr;
        }

        /// <summary>
        /// Multiplies the secp256k1 generator point by the key, then normalizes the result to
        /// affine coordinates so that X and Y can be read. The result is 33 bytes: prefix 2 for an
        /// even Y or 3 for an odd Y, followed by the encoded X.
        /// </summary>
        public static byte[] GetBitcoinCompressedPublicKey(byte[] privateKey)
        {
            X9ECParameters curve = SecNamedCurves.GetByName("secp256k1");

            BigInteger bigIntPrivKey = new BigInteger(1, privateKey);

            Org.BouncyCastle.Math.EC.ECPoint publicKeyPoint = curve.G.Multiply(bigIntPrivKey).Normalize();

            byte[] bytesX = publicKeyPoint.AffineXCoord.GetEncoded();
            byte opposideYByte = publicKeyPoint.AffineYCoord.TestBitZero() ? (byte)3 : (byte)2;
            return ArrayUtils.AddAtBeginingToArray(bytesX, opposideYByte);
        }

        /// <summary>
        /// Performs the same scalar multiplication as the compressed form but returns the point's
        /// GetEncoded() bytes. BitcoinAddressFromPrivateKey uses it for 37-byte WIF keys.
        /// </summary>
        public static byte[] GetBitcoinUncompressedPublicKey(byte[] privateKey)
        {
            X9ECParameters curve = SecNamedCurves.GetByName("secp256k1");

            BigInteger bigIntPrivKey = new BigInteger(1, privateKey);

            Org.BouncyCastle.Math.EC.ECPoint publicKeyPoint = curve.G.Multiply(bigIntPrivKey).Normalize();

            byte[] publicKey = publicKeyPoint.GetEncoded();

            return publicKey;
        }

        public static BlockchainLookupResult GetAddressDetails(string address, BlockchainSource source)
        {
            return CryptocurrencyManager.GetBlockchainComData(address);
        }

        /// <summary>
        /// Downloads the address data and builds one TransactionResult for each transaction that
        /// touches the address. Amounts arrive in satoshi and are divided by 100,000,000, so
        /// 150000000 → 1.5. Network or HTTP failures surface as WebClient exceptions, and null is
        /// returned only when the content itself is null.
        /// </summary>
        public static BlockchainLookupResult GetBlockchainComData(string address)
        {
            string url = string.Format("https://blockchain.info/rawaddr/{0}", address);

            using (WebClient client = new WebClient())
            {
                string content = client.DownloadString(url);

                if (content != null)
                {
                    var result = JsonConvert.DeserializeObject<BlockchainComResult>(content);

                    List<BlockchainLookupResult.TransactionResult> txs = new List<BlockchainLookupResult.TransactionResult>();

                    foreach (var item in result.txs)
                    {
                        // An input that spends a previous output owned by the address marks the
                        // transaction as outgoing.
                        BlockchainComInput input = item.inputs.FirstOrDefault(x => x.prev_out != null && x.prev_out.address == address);

                        if (input != null)
                        {
                            // The counterpart is the output whose tx_index appears among the spent
                            // output's spending_outpoints. The amount is the whole spent input
                            // value, negated.
                            var output = item.outputs.FirstOrDefault(x => input.prev_out.spending_outpoints.Any(z => z.tx_index == x.tx_index));

                            txs.Add(new BlockchainLookupResult.TransactionResult() { Hash = item.hash, Address = output.address, Date = DateUtils.FromUnixTimestamp(item.unixTimestamp), Amount = input.prev_out.value / 100000000d * -1d });
                        }
                        else
                        {
                            // When no input matches, an output paying the address marks the
                            // transaction as incoming. Transactions matching neither case are left
                            // out of the list.
                            var output = item.outputs.FirstOrDefault(x => x.address == address);
                            if (output != null)
                            {
                                // The sender comes from an input whose spent output lists this
                                // output's tx_index in spending_outpoints. When no input matches,
                                // Address is null.
                                var outputInput = item.inputs.FirstOrDefault(x => x.prev_out != null && x.prev_out.spending_outpoints.Any(z => z.tx_index == output.tx_index));
                                txs.Add(new BlockchainLookupResult.TransactionResult() { Hash = item.hash, Address = outputInput != null ? outputInput.prev_out.address : null, Date = DateUtils.FromUnixTimestamp(item.unixTimestamp), Amount = output.value / 100000000d });
                            }
                        }
                    };

                    // Balance comes from final_balance, which is in satoshi. Every lookup also
                    // makes a second HTTP request to fill USDMultiplier.
                    return new BlockchainLookupResult() { Balance = result.final_balance / 100000000d, Transactions = txs, USDMultiplier = GetUSDMultiplier() };
                }
            }

            return null;
        }

        /// <summary>
        /// Returns price_usd from the first entry of the ticker array, or 0 when that array is null
        /// or empty.
        /// </summary>
        public static double GetUSDMultiplier()
        {
            string url = "https://api.coinmarketcap.com/v1/ticker/bitcoin/";

            using (WebClient client = new WebClient())
            {
                string cryptoResult = client.DownloadString(url);

                if (cryptoResult != null)
                {
                    var result = JsonConvert.DeserializeObject<CMCCryptoDetails[]>(cryptoResult);

                    if (result != null && result.Length > 0)
                    {
                        return result[0].price_usd;
                    }
                }
            }

            return 0d;
        }
        #endregion

        #region Fields (private)

        /// <summary> Holds a string of the available digits for the Base 58 convertion </summary>
        private const string Digits = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

        /// <summary> Object count of digits </summary>
        static readonly BigInteger big58 = BigInteger.ValueOf(58);

        #endregion

        /// <summary>
        /// DTO for the address JSON. Property names follow the JSON keys, and JsonProperty maps
        /// "out", "time" and "addr" onto clearer names.
        /// </summary>
        private class BlockchainComResult
        {
            public int n_tx { get; set; }
            public double total_received { get; set; }
            public double total_sent { get; set; }
            public double final_balance { get; set; }
            public BlockchainComTxsResult[] txs { get; set; }
        }

        /// <summary>
        /// One transaction. The "time" field is a Unix timestamp, which DateUtils.FromUnixTimestamp
        /// converts.
        /// </summary>
        private class BlockchainComTxsResult
        {
            public string hash { get; set; }
            public BlockchainComInput[] inputs { get; set; }
            [JsonProperty(PropertyName = "out")]
            public BlockchainComOutput[] outputs { get; set; }
            [JsonProperty(PropertyName = "time")]
            public long unixTimestamp { get; set; }
        }

        /// <summary>
        /// value is in satoshi. spending_outpoints links this output to its spenders and is what
        /// the transaction matching relies on.
        /// </summary>
        private class BlockchainComOutput
        {
            public bool spent { get; set; }
            public long tx_index { get; set; }
            public BlockchainComOutpoint[] spending_outpoints { get; set; }
            [JsonProperty(PropertyName = "addr")]
            public string address { get; set; }

            public double value { get; set; }
        }

        private class BlockchainComOutpoint
        {
            public long tx_index { get; set; }
        }

        /// <summary>
        /// An input is represented only by the previous output it spends.
        /// </summary>
        private class BlockchainComInput
        {
            public BlockchainComOutput prev_out { get; set; }
        }

        /// <summary>
        /// Only price_usd is read from each ticker entry.
        /// </summary>
        private class CMCCryptoDetails
        {
            public double price_usd { get; set; }
        }
    }
}
