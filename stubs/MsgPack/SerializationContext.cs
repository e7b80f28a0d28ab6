// Stand-in for MsgPack.Cli's MsgPack.Serialization (not served by NuGet): just the members that
// Daldevel.Rpc calls. The encoding itself is handed on to the served MessagePack package.
using System;
using System.IO;
using MessagePack;
using MessagePack.Resolvers;

namespace MsgPack.Serialization
{
    public class SerializationContext
    {
        public static SerializationContext Default { get; } = new SerializationContext();

        private static readonly MessagePackSerializerOptions Options =
            MessagePackSerializerOptions.Standard.WithResolver(ContractlessStandardResolverAllowPrivate.Instance);

        public MessagePackSerializer GetSerializer(Type type)
        {
            return new MessagePackSerializer(type);
        }

        public class MessagePackSerializer
        {
            private readonly Type type;

            internal MessagePackSerializer(Type type)
            {
                this.type = type;
            }

            public void Pack(Stream stream, object obj)
            {
                MessagePack.MessagePackSerializer.Serialize(type, stream, obj, Options);
            }

            /// <summary>Reads one value and leaves the stream just after it, so that values packed one after another read back in turn.</summary>
            public object Unpack(Stream stream)
            {
                var rest = new MemoryStream();
                var start = stream.Position;
                stream.CopyTo(rest);
                var reader = new MessagePackReader(new ReadOnlyMemory<byte>(rest.GetBuffer(), 0, (int)rest.Length));
                var value = MessagePack.MessagePackSerializer.Deserialize(type, ref reader, Options);
                stream.Position = start + reader.Consumed;
                return value;
            }
        }
    }
}
