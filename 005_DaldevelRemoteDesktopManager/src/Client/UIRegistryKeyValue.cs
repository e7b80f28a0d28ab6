/*
 * Turns a registry value's raw Data into display text, picking a format from Type. Strings pass
 * through, binary data becomes space-separated hex pairs, and DWORD and QWORD show hex followed by
 * the decimal value in brackets. Null Data, and any Type without a case, give an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Principal;
using Daldevel.RemoteDesktopManager;

namespace Client
{
    public class UIRegistryKeyValue
    {
        public object Data { get; set; }
        public string GetDataString
        {
            get
            {
                // Null is ruled out first, so every case below can call Data.ToString() without
                // its own guard.
                if (this.Data == null)
                {
                    return string.Empty;
                }

                switch (this.Type)
                {
                    case RemoteRegistryKeyValueType.REG_SZ:
                        // Only an unnamed value with empty data shows the placeholder; a named
                        // value with empty data shows an empty string.
                        if (string.IsNullOrEmpty(this.Data.ToString()) && string.IsNullOrEmpty(this.Name))
                        {
                            return "(value not set)";
                        }
                        return this.Data.ToString();
                    case RemoteRegistryKeyValueType.REG_EXPAND_SZ:
                        return this.Data.ToString();
                    case RemoteRegistryKeyValueType.REG_BINARY:
                        {
                            byte[] bytes = this.Data as byte[];
                            // Data that is not a byte array is shown like an empty one, because
                            // the as cast yields null.
                            if (bytes == null || bytes.Length == 0)
                            {
                                return "(zero-length binary value)";
                            }
                            else
                            {
                                var hexPairs = new List<string>();
                                foreach (var dataByte in bytes)
                                {
                                    // X2 gives two upper-case digits per byte, so the bytes 0x0A
                                    // and 0xFF render as "0A FF".
                                    hexPairs.Add(dataByte.ToString("X2"));
                                }

                                return String.Join(" ", hexPairs.ToArray());
                            }
                        }
                    case RemoteRegistryKeyValueType.REG_DWORD:
                        {
                            // A signed int is read as its unsigned 32-bit bit pattern; any other
                            // Data must fit an unsigned 32-bit number. For example 255 is shown as
                            // "0x000000FF (255)".
                            uint UintValue = this.Data is int ? unchecked((uint)(int)this.Data) : Convert.ToUInt32(this.Data);
                            return "0x" + UintValue.ToString("X8") + " (" + this.Data?.ToString() + ")";
                        }
                    case RemoteRegistryKeyValueType.REG_MULTI_SZ:
                        string[] strings = this.Data as string[];
                        // Entries are joined with single spaces, so { "a", "b c" } gives "a b c";
                        // Data that is not a string array gives the empty result.
                        if (strings == null || strings.Length == 0)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return String.Join(" ", strings);
                        }
                    case RemoteRegistryKeyValueType.REG_QWORD:
                        {
                            // A long keeps its 64-bit pattern, so -1 shows as 0xFFFFFFFFFFFFFFFF
                            // (-1). X8 pads to at least eight digits and wider values use more.
                            // Any other Data goes through Convert.ToUInt64, which throws for
                            // negative or non-numeric input.
                            ulong LongValue = this.Data is long ? unchecked((ulong)(long)this.Data) : Convert.ToUInt64(this.Data);
                            return "0x" + LongValue.ToString("X8") + " (" + this.Data?.ToString() + ")";
                        }
                }

                // Reached for any Type value that has no case above.
                return string.Empty;
            }
        }
        public string Name { get; set; }
        public RemoteRegistryKeyValueType Type { get; set; }
    }
}
