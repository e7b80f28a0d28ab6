/*
 * Contract for messages that write and read themselves with the custom binary writer and reader.
 */
namespace Daldevel.Rpc.Serialization
{
    interface ISerializable
    {
        void Serialize(CustomBinaryWriter writer);
        void Deserialize(CustomBinaryReader reader);
    }
}
