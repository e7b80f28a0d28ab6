/*
 * Message type codes as sent in the header's type byte, plus a factory that turns a received type
 * into an empty message ready for Deserialize. Unknown codes yield a plain Message that reads only
 * the common header.
 */
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Messages;

namespace Daldevel.Rpc.Enums
{
    internal enum MessageType : byte
    {
        Handshake = 0x00,
        Register  = 0x0B,
        Call      = 0x15,
        Result    = 0x16
    }

    static class MessageTypeExtensions
    {
        internal static ISerializable CreateInstance(this MessageType type)
        {
            switch (type)
            {
                case MessageType.Register: return new RegisterMessage();
                case MessageType.Call: return new CallMessage();
                case MessageType.Result: return new ResultMessage();
                case MessageType.Handshake: return new HandshakeMessage();
                default: return new Message(type);
            }
        }
    }
}
