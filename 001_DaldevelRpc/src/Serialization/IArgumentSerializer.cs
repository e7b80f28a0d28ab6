/*
 * Contract to write an object of a given type to a stream and to read it back by type.
 */
using System;
using System.IO;

namespace Daldevel.Rpc.Serialization
{
    public interface IArgumentSerializer
    {
        void Serialize(object obj, Type type, MemoryStream stream);

        object Deserialize(Type type, MemoryStream stream);
    }
}
