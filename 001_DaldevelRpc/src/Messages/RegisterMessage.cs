/*
 * Register message whose payload after the common header is an array of Interface. The array is
 * written with the writer's array overload and read back with ReadArray<Interface>.
 */
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Structures;
using System.Linq;

namespace Daldevel.Rpc.Messages
{
    class RegisterMessage : Message
    {
        public RegisterMessage(params Interface[] interfaces)
            : base(MessageType.Register)
        {
            Interfaces = interfaces;
        }

        /// <summary>
        /// Starting from an empty array keeps Interfaces non-null, so ToString works on an instance
        /// that was never deserialized.
        /// </summary>
        public RegisterMessage()
            : this(new Interface[0])
        { }

        public Interface[] Interfaces { get; private set; }

        public override void Serialize(CustomBinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Interfaces);
        }

        public override void Deserialize(CustomBinaryReader reader)
        {
            base.Deserialize(reader);

            Interfaces = reader.ReadArray<Interface>();
        }

        public override string ToString()
        {
            return base.ToString() + " Interfaces={ " + string.Join(", ", Interfaces.Select(i => i.Name)) + " }";
        }
    }
}
