using System;

namespace Client.Translation
{
    /// <summary>
    /// Marks a view whose texts are translated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TranslatableAttribute : Attribute
    {
        public TranslatableAttribute(bool translatable)
        {
            this.Translatable = translatable;
        }

        public bool Translatable { get; }
    }
}
