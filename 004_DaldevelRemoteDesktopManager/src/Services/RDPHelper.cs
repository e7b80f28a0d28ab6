/*
 * Turns RDP connection error codes into enum values and readable names. Codes that fit in Int32
 * are read as connect errors: only their low 16 bits are kept and matched against ConnectError.
 * Larger codes are looked up whole in MSConnectError. GetErrorInfo formats the chosen name
 * together with the code in hexadecimal.
 */
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class RDPHelper
    {
        /// <summary>
        /// From FreeRDP
        /// https://github.com/FreeRDP/FreeRDP/blob/master/include/freerdp/error.h
        /// </summary>
        public enum ConnectError
        {
            ERRCONNECT_PRE_CONNECT_FAILED = 0x0001,
            ERRCONNECT_CONNECT_UNDEFINED = 0x0002,
            ERRCONNECT_POST_CONNECT_FAILED = 0x0003,
            ERRCONNECT_DNS_ERROR = 0x0004,
            ERRCONNECT_DNS_NAME_NOT_FOUND = 0x0005,
            ERRCONNECT_CONNECT_FAILED = 0x0006,
            ERRCONNECT_MCS_CONNECT_INITIAL_ERROR = 0x0007,
            ERRCONNECT_TLS_CONNECT_FAILED = 0x0008,
            ERRCONNECT_AUTHENTICATION_FAILED = 0x0009,
            ERRCONNECT_INSUFFICIENT_PRIVILEGES = 0x000A,
            ERRCONNECT_CONNECT_CANCELLED = 0x000B,
            ERRCONNECT_SECURITY_NEGO_CONNECT_FAILED = 0x000C,
            ERRCONNECT_CONNECT_TRANSPORT_FAILED = 0x000D,
            ERRCONNECT_PASSWORD_EXPIRED = 0x000E,
            ERRCONNECT_PASSWORD_CERTAINLY_EXPIRED = 0x000F,
            ERRCONNECT_CLIENT_REVOKED = 0x0010,
            ERRCONNECT_KDC_UNREACHABLE = 0x0011,
            ERRCONNECT_ACCOUNT_DISABLED = 0x0012,
            ERRCONNECT_PASSWORD_MUST_CHANGE = 0x0013,
            ERRCONNECT_LOGON_FAILURE = 0x0014,
            ERRCONNECT_WRONG_PASSWORD = 0x0015,
            ERRCONNECT_ACCESS_DENIED = 0x0016,
            ERRCONNECT_ACCOUNT_RESTRICTION = 0x0017,
            ERRCONNECT_ACCOUNT_LOCKED_OUT = 0x0018,
            ERRCONNECT_ACCOUNT_EXPIRED = 0x0019,
            ERRCONNECT_LOGON_TYPE_NOT_GRANTED = 0x001A,
            ERRCONNECT_NO_OR_MISSING_CREDENTIALS = 0x001B
        }

        /// <summary>
        /// Backed by long because every value, such as 0xC000006D, is above Int32.MaxValue and
        /// would not fit an int enum.
        /// </summary>
        public enum MSConnectError : long
        {
            STATUS_NO_LOGON_SERVERS = 0xC000005E,
            STATUS_ACCESS_DENIED = 0xC0000022,
            STATUS_NO_SUCH_USER = 0xC0000064,
            STATUS_NO_TRUST_LSA_SECRET = 0xC000018A,
            STATUS_LOGON_FAILURE = 0xC000006D,
            STATUS_INSUFFICIENT_RESOURCES = 0xC000009A,
            RPC_NT_CALL_CANCELLED = 0xC0020078,
            STATUS_NO_MEMORY = 0xC0000017,
            STATUS_ACCOUNT_RESTRICTION = 0xC000006E,
            STATUS_PASSWORD_RESTRICTION = 0xC000006C,
            STATUS_INVALID_WORKSTATION = 0xC0000070,
            STATUS_WRONG_PASSWORD = 0xC000006A,
            STATUS_ACCOUNT_EXPIRED = 0xC0000193,
            STATUS_NETLOGON_NOT_STARTED = 0xC0000192,
            STATUS_PASSWORD_EXPIRED = 0xC0000071,
            STATUS_INVALID_LOGON_HOURS = 0xC000006F,
            STATUS_ACCOUNT_LOCKED_OUT = 0xC0000234,
            STATUS_ACCOUNT_DISABLED = 0xC0000072,
            STATUS_INVALID_SERVER_STATE = 0xC00000DC,
            STATUS_PASSWORD_MUST_CHANGE = 0xC0000224
        }

        public static ConnectError GetConnectError(Int64 code)
        {
            // Codes above Int32 can't be masked as an int, so they map to Int32.MaxValue, which
            // names no ConnectError member.
            if (code > Int32.MaxValue)
            {
                return (ConnectError)Int32.MaxValue;
            }
            else
            {
                return GetConnectError((Int32)code);
            }
        }

        public static ConnectError GetConnectError(Int32 code)
        {
            // Example: 0x00020009 masks to 0x0009, which is ERRCONNECT_AUTHENTICATION_FAILED.
            return (ConnectError)ExtractErrorCode(code);
        }

        public static string GetErrorInfo(Int64 code)
        {
            // This text stays as the name when neither enum defines the code.
            string errorName = MsgResources.UnknownError;

            if (code <= Int32.MaxValue)
            {
                Int32 errorCode = ExtractErrorCode((Int32)code);
                // The printed hex shows the masked value, so 0x00020009 is reported as
                // ERRCONNECT_AUTHENTICATION_FAILED (0x00000009).
                code = errorCode;

                if (Enum.IsDefined(typeof(ConnectError), errorCode))
                {
                    errorName = ((ConnectError)errorCode).ToString();
                }
            }
            else
            {
                // Large codes are matched unmasked, and the boxed long matches MSConnectError's
                // long base type. For example, 0xC000006D gives STATUS_LOGON_FAILURE (0xC000006D).
                if (Enum.IsDefined(typeof(MSConnectError), code))
                {
                    errorName = ((MSConnectError)code).ToString();
                }
            }

            // X8 pads the value to at least eight uppercase hex digits.
            return String.Format("{0} (0x{1})", errorName, code.ToString("X8"));
        }

        private static Int32 ExtractErrorCode(Int32 code)
        {
            // Keeps bits 0 to 15 and drops the upper half, so even negative inputs come out
            // between 0 and 0xFFFF.
            return code & 0xFFFF;
        }
    }
}
