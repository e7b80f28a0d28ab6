/*
 * Default IArgumentSerializer, using MsgPack serializers from the default context. A void type
 * writes nothing and reads back null, so a void method's output holds only its by-ref values.
 */
using System;
using System.IO;
using MsgPack.Serialization;

namespace Daldevel.Rpc.Serialization {

    internal class MsgPackArgumentSerializer : IArgumentSerializer {

        public void Serialize(object obj, Type type, MemoryStream stream) {

            if (type == typeof(void)) {
                return;
            }

            var serializer = SerializationContext.Default.GetSerializer(type);
            serializer.Pack(stream, obj);
        }

        public object Deserialize(Type type, MemoryStream stream) {

            if (type == typeof(void)) {
                return null;
            }

            var serializer = SerializationContext.Default.GetSerializer(type);
            return serializer.Unpack(stream);
        }
    }
}
