/*
 * Bit flags for log categories, each a distinct power of two so they combine. All sets every
 * category and None sets none.
 */
using System;

namespace Daldevel.Rpc.Utils
{
    [Flags]
    public enum LogType
    {
        None = 0,
        Message = 1,
        Debug = 2,
        Trace = 4,
        Warning = 8,
        Exception = 16,
        Error = 32,
        Fatal = 64,
        All = Message | Debug | Trace | Warning | Exception | Error | Fatal,
    }
}
