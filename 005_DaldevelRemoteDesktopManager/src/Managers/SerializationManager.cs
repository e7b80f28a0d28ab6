using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// XML serialization of settings, entries and lists to strings, bytes and files. With silent
    /// set, a value that does not deserialize gives null instead of an exception.
    /// </summary>
    public static class SerializationManager
    {
        private const char BOM = '\uFEFF';

        public static bool UseConnectionLoaderManager { get; set; }

        public static bool IsEmptyXmlFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return true;
            }

            return string.IsNullOrWhiteSpace(RemoveBOM(File.ReadAllText(fileName)));
        }

        public static bool IsXml(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return RemoveBOM(value).TrimStart().StartsWith("<", StringComparison.Ordinal);
        }

        public static string RemoveBOM(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.TrimStart(BOM);
        }

        public static T LoadObjectFromBytes<T>(byte[] buffer)
        {
            return (T)LoadObjectFromBytes(buffer, typeof(T));
        }

        public static object LoadObjectFromBytes(byte[] buffer, Type type)
        {
            if (buffer == null || buffer.Length == 0)
            {
                return null;
            }

            using (var stream = new MemoryStream(buffer))
            {
                return CreateSerializer(type, null).Deserialize(stream);
            }
        }

        public static T LoadObjectFromFile<T>(string fileName, bool silent = false)
        {
            return (T)LoadObjectFromFile(fileName, typeof(T), silent);
        }

        public static object LoadObjectFromFile(string fileName, Type type, bool silent = false)
        {
            try
            {
                using (var reader = new StreamReader(fileName, Encoding.UTF8, true))
                {
                    return CreateSerializer(type, null).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                if (!silent)
                {
                    throw;
                }

                return null;
            }
        }

        public static T LoadObjectFromString<T>(string value, bool silent = false)
        {
            var result = LoadObjectFromString(value, typeof(T), silent);
            return result == null ? default(T) : (T)result;
        }

        public static T[] LoadObjectFromString<T>(string[] values, out bool success, bool silent = false)
        {
            success = true;
            var result = new List<T>();
            foreach (var value in values)
            {
                var item = LoadObjectFromString(value, typeof(T), silent);
                if (item == null)
                {
                    success = false;
                    continue;
                }

                result.Add((T)item);
            }

            return result.ToArray();
        }

        public static object LoadObjectFromString(string value, Type type, bool silent = false, Type[] extraTypes = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                using (var reader = new StringReader(RemoveBOM(value)))
                {
                    return CreateSerializer(type, extraTypes).Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                if (!silent)
                {
                    throw new XmlDeserializationException("Unable to read a " + type.Name + " from its XML.", e);
                }

                return null;
            }
        }

        /// <summary>
        /// Reads XML whose elements stand in the given default namespace.
        /// </summary>
        public static object LoadObjectFromString(string value, Type type, bool silent, string defaultNamespace)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                using (var reader = new StringReader(RemoveBOM(value)))
                {
                    return new XmlSerializer(type, defaultNamespace).Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                if (!silent)
                {
                    throw new XmlDeserializationException("Unable to read a " + type.Name + " from its XML.", e);
                }

                return null;
            }
        }

        public static byte[] SaveObjectToBytes(object value)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    CreateSerializer(value.GetType(), null).Serialize(writer, value);
                }

                return stream.ToArray();
            }
        }

        public static void SaveObjectToFile(string fileName, object value)
        {
            using (var writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
            {
                CreateSerializer(value.GetType(), null).Serialize(writer, value);
            }
        }

        public static string SaveObjectToString(object value, bool indent = false)
        {
            if (value == null)
            {
                return null;
            }

            var settings = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = false };
            using (var stringWriter = new Utf8StringWriter())
            {
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    CreateSerializer(value.GetType(), null).Serialize(writer, value);
                }

                return stringWriter.ToString();
            }
        }

        private static XmlSerializer CreateSerializer(Type type, Type[] extraTypes)
        {
            return extraTypes == null ? new XmlSerializer(type) : new XmlSerializer(type, extraTypes);
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
