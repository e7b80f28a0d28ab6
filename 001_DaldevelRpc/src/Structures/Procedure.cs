/*
 * Describes one remotely callable method: its ID, its name and the MethodInfo it stands for. On
 * the wire the method travels as its declaring type's assembly-qualified name plus a parameter
 * signature string. Deserialize finds the method again by loading that type and matching the
 * signature.
 */
using System;
using System.Linq;
using Daldevel.Rpc.Serialization;
using System.Reflection;

namespace Daldevel.Rpc.Structures {

    internal class Procedure : ISerializable {

        public Procedure() : this(0, string.Empty, null) {
        }

        public Procedure(ushort id, string name, MethodInfo methodInfo) {

            ID = id;
            Name = name;
            MethodInfo = methodInfo;
        }

        public ushort ID { get; set; }

        public string Name { get; set; }

        internal MethodInfo MethodInfo { get; private set; }


        public void Serialize(CustomBinaryWriter writer) {

            writer.Write(ID);
            writer.Write((RpcName)Name);
            writer.Write(MethodInfo.DeclaringType.AssemblyQualifiedName);
            writer.Write(GetParameterStrings(MethodInfo));
        }

        public void Deserialize(CustomBinaryReader reader) {

            ID = reader.ReadUInt16();
            Name = reader.Read<RpcName>();
            string assemblyQualifiedName = reader.ReadString();
            string parameters = reader.ReadString();

            Type type = Type.GetType(assemblyQualifiedName);
            // The match compares parameters only, not the name, and the first public method with
            // the same list wins. If the type cannot be loaded, MethodInfo stays null.
            MethodInfo = type?.GetMethods().FirstOrDefault(m => GetParameterStrings(m) == parameters);
        }

        public override string ToString() {

            return Name;
        }

        /// <summary>
        /// Produces text such as "System.Int32 count, System.String name". A method without
        /// parameters, or a null method, gives an empty string.
        /// </summary>
        private string GetParameterStrings(MethodInfo method) {

            return string.Join(", ", method?.GetParameters().Select(p => $"{p.ParameterType} {p.Name}") ?? Array.Empty<string>());
        }
    }
}
