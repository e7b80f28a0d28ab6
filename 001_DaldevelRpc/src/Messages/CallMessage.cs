/*
 * Builds and parses call messages. After the 8-byte common header come four ushorts (reserved,
 * call ID, interface ID, procedure ID), then the raw input bytes, which run to the end of the
 * message. The three-argument constructor draws a fresh call ID from a counter shared by the whole
 * process.
 */
using System;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Messages
{
    class CallMessage : Message
    {
        public CallMessage()
            : base(MessageType.Call)
        {
            // The four ushort fields add 8 bytes, so the payload starts at 16. Offset is written
            // in the header and is used on read to size the input.
            Offset += 8;
        }

        public CallMessage(
            ushort interfaceID,
            ushort procedureID,
            byte[] input)
            : this()
        {
            CallID = GetNewCallID();
            InterfaceID = interfaceID;
            ProcedureID = procedureID;
            Input = input;
        }

        public ushort Reserved { get; private set; }
        public ushort CallID { get; set; }
        public ushort InterfaceID { get; private set; }
        public ushort ProcedureID { get; private set; }
        public byte[] Input { get; private set; }

        static readonly object callIDLock = new object();
        static ushort nextCallID = 1;

        /// <summary>
        /// The lock gives concurrent callers distinct IDs. The ushort wraps from 65535 to 0 in the
        /// default unchecked context.
        /// </summary>
        public static ushort GetNewCallID()
        {
            lock (callIDLock)
            {
                return nextCallID++;
            }
        }

        public override void Serialize(CustomBinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Reserved);
            writer.Write(CallID);
            writer.Write(InterfaceID);
            writer.Write(ProcedureID);

            if (Input != null)
            {
                writer.Write(Input, 0, Input.Length);
            }
        }

        public override void Deserialize(CustomBinaryReader reader)
        {
            base.Deserialize(reader);

            Reserved = reader.ReadUInt16();
            CallID = reader.ReadUInt16();
            InterfaceID = reader.ReadUInt16();
            ProcedureID = reader.ReadUInt16();

            // Input length is whatever Size leaves past the received Offset; for example, Size 20
            // with Offset 16 gives 4 bytes. When nothing remains, Input is an empty array, never
            // null.
            int inputSize = (int)Size - Offset;

            Input = inputSize > 0 ? reader.ReadBytes(inputSize) : new byte[0];
        }

        public override string ToString()
        {
            return base.ToString() + String.Format(
                " {0} {1}.{2}", CallID.ToString().PadRight(3), InterfaceID, ProcedureID);
        }
    }
}
