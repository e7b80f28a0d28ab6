/*
 * Encodes and decodes the two halves of a call. The call-in half holds every parameter that is not
 * out, in declaration order. The call-out half holds the return value, then every by-ref
 * parameter, ref and out alike. For int F(string a, ref int b, out bool c), the input carries a
 * then b, and the output carries the int, then b, then c. Both sides must use the same signature
 * for the streams to line up.
 */
using System.IO;

namespace Daldevel.Rpc.Serialization {

    internal static class IArgumentSerializerExtensions {

        public static byte[] SerializeCallIn(this IArgumentSerializer serializer, System.Reflection.MethodInfo method, object[] parameters) {

            using (var stream = new MemoryStream()) {

                var methodParameters = method.GetParameters();

                for (int i = 0; i < methodParameters.Length; i++) {

                    var parameter = methodParameters[i];

                    // Out parameters carry no value in, so they are left out of the stream, and
                    // DeserializeCallIn skips the same slots.
                    if (parameter.IsOut) {
                        continue;
                    }

                    var type = parameter.ParameterType;

                    // A ref parameter's type is T&; its element type T is what gets serialized.
                    if (parameter.ParameterType.IsByRef) {
                        type = type.GetElementType();
                    }

                    serializer.Serialize(parameters[i], type, stream);
                }
                
                return stream.ToArray();
            }
        }

        public static void DeserializeCallIn(this IArgumentSerializer serializer, System.Reflection.MethodInfo method, byte[] data, object[] parameters) {

            using (var stream = new MemoryStream(data)) {

                var methodParameters = method.GetParameters();

                for (int i = 0; i < methodParameters.Length; i++) {

                    var parameter = methodParameters[i];

                    if (parameter.IsOut) {
                        continue;
                    }

                    var type = parameter.ParameterType;

                    if (parameter.ParameterType.IsByRef) {
                        type = type.GetElementType();
                    }

                    // Skipped out slots keep whatever the array holds, which is null for a fresh
                    // array.
                    parameters[i] = serializer.Deserialize(type, stream);
                }
            }
        }

        public static byte[] SerializeCallOut(this IArgumentSerializer serializer, System.Reflection.MethodInfo method, object result, object[] parameters) {

            using (var stream = new MemoryStream()) {

                var methodParameters = method.GetParameters();

                // A Task-returning method's task arrives un-awaited. Reading Result through
                // dynamic blocks until the task completes, and the value is serialized with the
                // task's type argument.
                if (typeof(System.Threading.Tasks.Task).IsAssignableFrom(method.ReturnType)) {
                    result = ((dynamic) result).Result;
                    serializer.Serialize(result, method.ReturnType.GetGenericArguments()[0], stream);
                } else {
                    serializer.Serialize(result, method.ReturnType, stream);
                }

                for (int i = 0; i < methodParameters.Length; i++) {

                    var parameter = methodParameters[i];

                    // Both ref and out parameters are ByRef, so both are sent back after the
                    // method has written them.
                    if (parameter.ParameterType.IsByRef) {
                        serializer.Serialize(parameters[i], parameter.ParameterType.GetElementType(), stream);
                    }
                }

                return stream.ToArray();
            }
        }

        public static object DeserializeCallOut(this IArgumentSerializer serializer, System.Reflection.MethodInfo method, byte[] data, object[] parameters) {

            using (var stream = new MemoryStream(data)) {

                var methodParameters = method.GetParameters();
                // The return value is read first, matching the order SerializeCallOut writes.
                var result = serializer.Deserialize(method.ReturnType, stream);

                for (int i = 0; i < methodParameters.Length; i++) {

                    var parameter = methodParameters[i];

                    if (parameter.ParameterType.IsByRef) {

                        var type = parameter.ParameterType;

                        if (parameter.ParameterType.IsByRef) {
                            type = type.GetElementType();
                        }

                        // The decoded value goes into the caller's parameters array at the same
                        // index.
                        parameters[i] = serializer.Deserialize(type, stream);
                    }
                }
                return result;
            }
        }
    }
}
