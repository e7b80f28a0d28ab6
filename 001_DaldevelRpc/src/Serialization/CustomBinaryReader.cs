/*
 * Binary reader that also builds ISerializable objects and arrays of them, in the format
 * CustomBinaryWriter writes.
 */
using System.IO;
using Daldevel.Rpc.Helpers;
using Daldevel.Rpc.Utils;

namespace Daldevel.Rpc.Serialization {
    internal class CustomBinaryReader : BinaryReader {

        public CustomBinaryReader(Stream input) : base(input) {
        }

        public T Read<T>() where T : ISerializable {

            // When no instance can be created, the failure is logged and default is returned
            // without reading any bytes.
            if (!TypeHelper.TryCreateInstance(out T serializable)) {

                Logger.Warning("Could not instanciate type " + typeof(T).Name);
                return default;
            }

            serializable.Deserialize(this);
            return serializable;
        }

        public T[] ReadArray<T>() where T : ISerializable, new() {

            // The count is a ushort, the same width Write(ISerializable[]) writes.
            ushort length = ReadUInt16();
            T[] array = new T[length];

            for (int i = 0; i < length; i++) {
                array[i] = Read<T>();
            }
            return array;
        }
    }
}
