/*
 * Common header for every message: a uint size, then a type byte, a payload offset byte and ushort
 * flags, 8 bytes in all, which is why Offset starts at 8. Subclasses call the base Serialize or
 * Deserialize first and then handle their own fields. Serialize opens the size prefix through the
 * writer instead of writing Size itself.
 */
using System;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Messages
{
    class Message : ISerializable
    {
        public Message(MessageType type)
        {
            Type = type;
            Offset = 8;
        }
        
        public uint Size { get; set; }
        public MessageType Type { get; set; }
        public byte Offset { get; set; }
        public HeaderFlags Flags { get; set; }

        public virtual void Serialize(CustomBinaryWriter writer)
        {
            writer.BeginLengthPrefix(CustomBinaryWriter.LengthType.UInt);

            writer.Write((byte)Type);
            writer.Write(Offset);
            writer.Write((ushort)Flags);
        }

        public virtual void Deserialize(CustomBinaryReader reader)
        {
            Size = reader.ReadUInt32();
            Type = (MessageType)reader.ReadByte();
            Offset = reader.ReadByte();
            Flags = (HeaderFlags)reader.ReadUInt16();
        }

        public override string ToString()
        {
            return Type.ToString();
        }
    }
}
