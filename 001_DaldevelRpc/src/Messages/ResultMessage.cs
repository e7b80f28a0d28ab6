/*
 * Reply to a call, with the same layout as a call message: header, four ushorts (reserved, call
 * ID, interface ID, procedure ID) and output bytes to the end of the message. One constructor
 * carries an output payload. The other carries an Error code and no output.
 */
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;
using System;

namespace Daldevel.Rpc.Messages
{
    internal class ResultMessage : Message
    {
        public ResultMessage()
            : base(MessageType.Result)
        {
            // Every result is marked as a response. The 8 bytes of ushort fields put the payload
            // at offset 16.
            Flags |= HeaderFlags.Response;
            Offset += 8;
        }

        public ResultMessage(ushort callID, ushort interfaceID, ushort procedureID, byte[] output)
            : this()
        {
            CallID      = callID;
            InterfaceID = interfaceID;
            ProcedureID = procedureID;
            Output      = output;
        }

        public ResultMessage(ushort callID, ushort interfaceID, ushort procedureID, Error error)
            : this()
        {
            CallID              = callID;
            InterfaceID         = interfaceID;
            ProcedureID         = procedureID;
            Output              = new byte[0];

            // A failure sets bit 15 on top of the response bit and puts the error code in the low
            // byte. For Error.ProcedureID that gives 0x4000 | 0x8000 | 0x02 = 0xC002.
            Flags               |= HeaderFlags.Failure;
            Flags               = (HeaderFlags)((ushort)Flags | (byte)error);
        }

        public ushort Reserved { get; set; }

        public ushort CallID { get; set; }

        public ushort InterfaceID { get; set; }

        public ushort ProcedureID { get; set; }

        public byte[] Output { get; set; }

        public override void Serialize(CustomBinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Reserved);
            writer.Write(CallID);
            writer.Write(InterfaceID);
            writer.Write(ProcedureID);

            if (Output != null)
            {
                writer.Write(Output, 0, Output.Length);
            }
        }

        public override void Deserialize(CustomBinaryReader reader)
        {
            base.Deserialize(reader);

            Reserved            = reader.ReadUInt16();
            CallID              = reader.ReadUInt16();
            InterfaceID         = reader.ReadUInt16();
            ProcedureID         = reader.ReadUInt16();

            // Output length is Size minus the received Offset, and an empty array when nothing
            // remains.
            int outputSize      = (int)Size - Offset;
           
            Output              = outputSize > 0 ? reader.ReadBytes(outputSize) : new byte[0];
        }

        public override string ToString()
        {
            return base.ToString() + String.Format(" {0} {1}.{2}", CallID, InterfaceID, ProcedureID);
        }
    }
}
