/*
 * Key-value pair with settable properties and a parameterless constructor, so serializers needing
 * both can handle it.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class SerializableKeyValuePair<K, V>
    {
        public SerializableKeyValuePair(K key, V value)
        {
            Key = key;
            Value = value;
        }
        public SerializableKeyValuePair() { }

        public K Key { get; set; }

        public V Value { get; set; }
    }
}
