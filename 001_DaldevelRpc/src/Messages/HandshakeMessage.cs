/*
 * Carries the handshake payload after the common header: major and minor version bytes, the peer's
 * role flags as a ushort, and a zero from Write(0) that Deserialize reads back and discards with
 * ReadInt32. Offset stays at the header's 8.
 */
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Messages
{
    class HandshakeMessage : Message
    {
        public HandshakeMessage()
            : base(MessageType.Handshake)
        { }

        public byte VersionMajor { get; set; }
        public byte VersionMinor { get; set; }
        public RoleFlags RoleFlags { get; set; }
        
        public override void Serialize(CustomBinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(VersionMajor);
            writer.Write(VersionMinor);
            writer.Write((ushort)RoleFlags);
            writer.Write(0);
        }

        public override void Deserialize(CustomBinaryReader reader)
        {
            base.Deserialize(reader);

            VersionMajor = reader.ReadByte();
            VersionMinor = reader.ReadByte();
            RoleFlags = (RoleFlags)reader.ReadUInt16();
            reader.ReadInt32();
        }
    }
}
