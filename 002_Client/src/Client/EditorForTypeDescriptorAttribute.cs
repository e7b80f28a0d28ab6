/*
 * Tags a class, repeatably and without passing to subclasses, with a descriptor Type that is
 * stored unchanged in TypeDescriptor for lookup through reflection.
 */
using System;

namespace Client
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class EditorForTypeDescriptorAttribute : Attribute
    {
        public Type TypeDescriptor { get; }

        public EditorForTypeDescriptorAttribute(Type typeDescriptor)
        {
            this.TypeDescriptor = typeDescriptor;
        }
    }
}
