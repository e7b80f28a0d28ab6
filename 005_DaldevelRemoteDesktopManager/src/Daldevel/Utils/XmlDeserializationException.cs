using System;

namespace Daldevel.Utils
{
    /// <summary>
    /// Text that should hold an object as XML could not be read back into it.
    /// </summary>
    public class XmlDeserializationException : Exception
    {
        public XmlDeserializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
