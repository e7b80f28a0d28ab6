/*
 * Marks a connector class with the descriptor type it serves, whether it is for embedded use, and
 * an optional integer tag; a class may carry several of these attributes, and subclasses do not
 * inherit them.
 */
using System;

namespace Client
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ConnectorForConnectionTypeDescriptorAttribute : Attribute
    {
        public Type ConnectionTypeDescriptor { get; private set; }
        public int? CustomTag { get; private set; }
        public bool Embedded { get; private set; }
        public ConnectorForConnectionTypeDescriptorAttribute(Type connectionTypeDescriptor, bool embedded = false)
        {
            this.ConnectionTypeDescriptor = connectionTypeDescriptor;
            this.Embedded = embedded;
            this.CustomTag = null;
        }

        /// <summary>
        /// The first constructor leaves CustomTag null, so only this overload produces connectors
        /// that answer tagged requests.
        /// </summary>
        public ConnectorForConnectionTypeDescriptorAttribute(Type connectionTypeDescriptor, int customTag, bool embedded = false)
        {
            this.ConnectionTypeDescriptor = connectionTypeDescriptor;
            this.Embedded = embedded;
            this.CustomTag = customTag;
        }
    }
}
